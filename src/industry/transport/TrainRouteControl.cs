using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using meldenex.control;
using meldenex.data.location;

namespace meldenex.industry.transport
{
    /// <summary>
    /// Runs as a coroutine for the whole game: each frame, every train of the current map that has
    /// a route of two or more stations but no path is given one to its next station.
    /// </summary>
    public static class TrainRouteControl
    {
        public static IEnumerator TryToFindPath()
        {
            while (true)
            {
                yield return null;
                try
                {
                    FindPaths();
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
        }

        static void FindPaths()
        {
            if (GameControl.game == null || GameControl.game.map == null) { return; }
            Map map = GameControl.game.map;
            List<Train> trains = map.trains;
            for (int i = trains.Count - 1; i >= 0; i--)
            {
                Train train = trains[i];
                if (train.hasPath || train.route.Count < 2) { continue; }
                List<Tile> path = map.FindPath(train.currentTile, train.NextStation().tile);
                if (path != null) { train.SetPath(path, train.route); }
            }
        }
    }
}
