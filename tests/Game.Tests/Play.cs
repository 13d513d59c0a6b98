/*
 * Provides the shared harness for the test classes. Each start clears recorded server events and
 * builds the scene over a save folder. One frame is one engine tick, and tiles are read from the
 * map of the static current game.
 */
using System.IO;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;
using Xunit;
using meldenex.control;
using meldenex.data.location;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Builds the example's scene over a fresh save folder and runs one-second frames.</summary>
    public static class Play
    {
        public static string NewFolder()
        {
            // The random name gives every start an empty folder. Only passing an earlier folder
            // back in makes a start reload a save.
            string folder = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static GameControl Start(string folder = null, int frames = 2)
        {
            GameServer.events.Clear();
            GameControl game = Example.Scene.Build(folder ?? NewFolder());
            Frames(frames);
            return game;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.RunFrame(1f);
        }

        public static GSData Server(string eventKey)
        {
            GSData data = null;
            // data is set only if the callback runs before Send returns; otherwise the method
            // returns null.
            new LogEventRequest().SetEventKey(eventKey).Send(r => data = r.ScriptData);
            return data;
        }

        /// <summary>
        /// Reads whichever game the last Play.Start built, indexed by row and then column.
        /// </summary>
        public static Tile Tile(int row, int col) => GameControl.game.map.tiles[row][col];
    }
}
