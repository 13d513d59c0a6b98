/*
 * Finds a path between two tiles by A* on the hex map, where each step costs 1 and every tile
 * between start and end must hold TrainTracks. The open list is scanned for the lowest cost plus
 * estimate, and the path is rebuilt from the from links once end is picked; it is null when either
 * tile is null or end can't be reached.
 */
using System;
using System.Collections.Generic;
using meldenex.data.location;
using meldenex.industry;

namespace meldenex.utils
{
    /// <summary>
    /// Shortest path over track and station tiles between two tiles, both ends included.
    /// </summary>
    public class AStar
    {
        Map map;

        public AStar(Map map)
        {
            this.map = map;
        }

        public List<Tile> FindPath(Tile start, Tile end)
        {
            if (start == null || end == null) { return null; }
            List<Tile> open = new List<Tile>() { start };
            Dictionary<Tile, Tile> from = new Dictionary<Tile, Tile>();
            Dictionary<Tile, int> cost = new Dictionary<Tile, int>() { { start, 0 } };
            HashSet<Tile> closed = new HashSet<Tile>();
            while (open.Count > 0)
            {
                int best = 0;
                for (int i = 1; i < open.Count; i++)
                {
                    if (cost[open[i]] + Estimate(open[i], end) < cost[open[best]] + Estimate(open[best], end)) { best = i; }
                }
                Tile tile = open[best];
                if (tile == end)
                {
                    List<Tile> path = new List<Tile>() { end };
                    // start has no from entry, so the walk stops there: with from[E]=T and
                    // from[T]=S the path is S, T, E. start equal to end gives just end.
                    while (from.TryGetValue(tile, out tile)) { path.Insert(0, tile); }
                    return path;
                }
                open.RemoveAt(best);
                closed.Add(tile);
                for (int i = 0; i < 6; i++)
                {
                    Tile next = map.Neighboor(tile, (Direction)i);
                    if (next == null || closed.Contains(next)) { continue; }
                    // The end tile is accepted whatever it holds, so a path can finish on a
                    // station.
                    if (next != end && !(next.hasBuilding && next.building is TrainTracks)) { continue; }
                    int c = cost[tile] + 1;
                    int old;
                    // Only a strictly cheaper route replaces a known one.
                    if (cost.TryGetValue(next, out old) && old <= c) { continue; }
                    cost[next] = c;
                    from[next] = tile;
                    if (!open.Contains(next)) { open.Add(next); }
                }
            }
            return null;
        }

        // A hex step changes row and column by at most one each, so this never overestimates.
        static int Estimate(Tile a, Tile b)
        {
            return Math.Max(Math.Abs(a.coords.row - b.coords.row), Math.Abs(a.coords.col - b.coords.col));
        }
    }
}
