/*
 * Checks a fresh start and the per-frame clock: the start area and the areas around it, the
 * starting cash and welcome screen, the frames on which the local autosave and the remote save
 * happen, and that the example program runs and prints.
 */
using System;
using System.IO;
using System.Linq;
using GameSparks;
using Xunit;
using meldenex.control;
using meldenex.data.location;
using meldenex.industry;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewGameBuildsTheStartArea()
        {
            GameControl game = Play.Start();
            Map map = game.map;
            Area start = Play.Tile(0, 0).area;
            Assert.True(start.explored);
            // The start area, found through tile (0,0), has 169 tiles with the city at its origin.
            Assert.Equal(169, map.idTiles.Values.Count(t => t.area == start));
            Assert.IsType<Metropolis>(Play.Tile(0, 0).building);
            Area[] others = map.idAreas.Values.Where(a => a != start).ToArray();
            Assert.Equal(4, others.Length);
            Assert.All(others, a => Assert.False(a.explored));
            // Each of the four other areas is locked and has exactly one unlock building.
            Assert.All(others, a => Assert.Single(a.unlockBuildings, u => u != null));
            Assert.Equal(2000000, (double)map.cash);
            Assert.NotNull(game.taskControl.currentTask);
            Assert.True(game.uiGame.welcome.gameObject.activeSelf);
            Play.Frames(5);
            Assert.False(game.uiGame.welcome.gameObject.activeSelf);
        }

        [Fact]
        public void EachFrameIsOneTickWithAutosaveAndRemoteSave()
        {
            GameControl game = Play.Start();
            // Compared by reference: SaveString stays the same object for 28 frames and is
            // replaced on the 29th, which is when the autosave happens.
            string saved = meldenex.serialize.SaveLoadManager.SaveString;
            game.map.lastTimeStamp = DateTime.Now.AddSeconds(-60);
            Play.Frames(28);
            Assert.Same(saved, meldenex.serialize.SaveLoadManager.SaveString);
            Play.Frames(1);
            Assert.NotSame(saved, meldenex.serialize.SaveLoadManager.SaveString);
            // 62 more frames pass without a remote save; the 92nd sends SAVE_GAME and the server
            // then reports stored data.
            Play.Frames(62);
            Assert.DoesNotContain(GameServer.SAVE_GAME, GameServer.events);
            Play.Frames(1);
            Assert.Contains(GameServer.SAVE_GAME, GameServer.events);
            Assert.True(Play.Server(GameServer.LOAD_GAME).GetBoolean("hasData"));
        }

        [Fact]
        public void ExampleRunsAndPrintsTheCash()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Console.Out is restored in finally even if Main throws, so later tests print
            // normally.
            Console.SetOut(output);
            try { Example.Program.Main(new[] { "65" }); }
            finally { Console.SetOut(console); }
            Assert.Contains("second 65: map Earth, cash ", output.ToString());
        }
    }
}
