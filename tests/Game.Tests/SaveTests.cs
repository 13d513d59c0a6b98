/*
 * Drives whole game sessions through the Play helper and checks what survives saving and starting
 * again: buildings, task, explored areas, trains and drills, the remote save and the conflict
 * prompt, offline and pause warps, the resume ad, the TV boost and the speed-hack stop. Each test
 * starts a game in its own folder, changes state through GameControl, saves, then starts again
 * from the same folder and compares. The helpers act on GameControl.game, so they always work on
 * the game started last. The static savedCash is written by Away and must be read before the next
 * Away call.
 */
using System;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.Detectors;
using GameSparks;
using UnityEngine;
using Xunit;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.industry;
using meldenex.serialize;
using meldenex.tasks.task;

namespace Game.Tests
{
    public class SaveTests
    {
        /// <summary>
        /// Cash recorded by Away just before its save; every Away call overwrites it.
        /// </summary>
        static double savedCash;

        /// <summary>
        /// First free, reachable tile in the start area holding a raw material, in the dictionary's
        /// value order. Tiles with a building are skipped, so calling it again after a Build yields
        /// a different tile.
        /// </summary>
        static Tile Raw() => GameControl.game.map.idTiles.Values.First(t => t.hasAccess && !t.hasBuilding
            && t.area == Play.Tile(0, 0).area && GameControl.game.map.mapValues.rawMaterials.Contains(t.resource.type));

        /// <summary>
        /// Selects the tile and creates on it as the UI would; returns whatever building the tile
        /// holds afterwards.
        /// </summary>
        static Building Build(Tile tile, BuildingType type, ResourceType resource = ResourceType.NULL)
        {
            GameControl.game.OnSelectTile(tile);
            GameControl.game.Create(type, resource);
            return tile.building;
        }

        static void Seller()
        {
            // An extractor on a raw tile, switched to selling so the map earns cash each tick.
            GameControl.game.UpdateBuildingMode((ExtractorBuilding)Build(Raw(), BuildingType.Extractor), BuildingMode.Sell);
        }

        /// <summary>
        /// Every explicit save in these tests goes through here, with the last-save time moved ten
        /// seconds into the past first.
        /// </summary>
        static void Save(GameControl game)
        {
            game.map.lastTimeStamp = DateTime.Now.AddSeconds(-10);
            game.Save();
        }

        /// <summary>
        /// One-line fingerprint of a session so two sessions compare with a single string equality:
        /// cash, task index and goal, each building in tile-id order with row, column, type, level
        /// and stock, one E or - per area, then each train's id, station tile and level. The cast
        /// to TutorialTask throws if the current task is of another type.
        /// </summary>
        static string Summary(GameControl game)
        {
            Map map = game.map;
            string text = (double)map.cash + " task " + game.taskControl.index + " " + ((TutorialTask)game.taskControl.currentTask).goal;
            foreach (Tile t in map.idTiles.Values.Where(t => t.hasBuilding).OrderBy(t => t.id))
            {
                Building b = t.building;
                text += "|" + t.coords.row + "," + t.coords.col + " " + b.GetType().Name + " L" + b.level;
                if (b is ExtractorBuilding) text += " s" + ((ExtractorBuilding)b).storage.stored;
                if (b is FactoryBuilding) text += string.Concat(((FactoryBuilding)b).factoryStorages.Values.Select(s => " f" + s.stored));
                if (b is Metropolis) text += " " + ((Metropolis)b).task.resourceType + ((Metropolis)b).task.delivered;
            }
            // One character per area in idAreas value order, E when explored.
            text += "|areas " + string.Concat(map.idAreas.Values.Select(a => a.explored ? "E" : "-"));
            return text + "|trains " + string.Join(",", map.trains.Select(t => t.id + "@" + t.station.tile.id + "L" + t.level));
        }

        [Fact]
        public void SavedGameLoadsTheSameInANewScene()
        {
            string folder = Play.NewFolder();
            GameControl game = Play.Start(folder);
            game.uiGame.taskOverlays.Tutorial.TapClick.onClick.Invoke();
            Tile raw = Raw();
            Building extractor = Build(raw, BuildingType.Extractor);
            Build(Raw(), BuildingType.Factory, ResourceType.Steel);
            game.CreateTrain((TrainStation)Build(Raw(), BuildingType.Station));
            // Gives the map a key, then unlocks the first unexplored area through its first
            // non-null unlock building; the summary shows this as the second E.
            game.map.AddKey();
            game.UnlockArea(game.map.idAreas.Values.First(a => !a.explored).unlockBuildings.First(u => u != null));
            // Ten frames let production and the task move on before the save.
            Play.Frames(10);
            game.OnSelectTile(raw);
            // Upgrades the selected extractor, which the summary must then show as level 2.
            game.UpdateBuilding(extractor);
            game.gameData.AddDrill(raw.resource.type);
            Save(game);
            // Taken after the save, so it describes exactly what was written.
            string saved = Summary(game);
            Assert.Contains("task 2 CityRequest", saved);
            Assert.Contains("ExtractorBuilding L2 s", saved);
            // Start area and the unlocked area explored, the next one not; this depends on idAreas
            // order.
            Assert.Contains("|areas EE-", saved);

            // A new Map object proves the state came from loading, not from the old session.
            GameControl again = Play.Start(folder, 1);
            Assert.NotSame(game.map, again.map);
            Assert.Equal(saved, Summary(again));
            // Drills live in gameData, so they are checked apart from the summary.
            Assert.Equal(1, again.gameData.GetDrills(raw.resource.type));

            string save = PlayerPrefs.GetString("saveData");
            // Two saves half a second apart after backdating the last save by 5.6 s; the stored
            // string must then differ from the one read before.
            again.map.lastTimeStamp = DateTime.Now.AddSeconds(-5.6);
            again.Save();
            System.Threading.Thread.Sleep(500);
            again.Save();
            // NotEqual's first argument is evaluated before the assignment, so old and new strings
            // are compared and save keeps the new one.
            Assert.NotEqual(save, save = PlayerPrefs.GetString("saveData"));
            // Stores only the first half of the save and starts again; the stored broken string
            // must be left as it was.
            PlayerPrefs.SetString("saveData", save.Substring(0, save.Length / 2));
            Play.Start(folder, 1);
            Assert.Equal(save.Substring(0, save.Length / 2), PlayerPrefs.GetString("saveData"));
        }

        [Fact]
        public void OptionsSaveSendsARemoteSaveThatAFreshInstallLoads()
        {
            string folder = Play.NewFolder();
            GameControl game = Play.Start(folder);
            game.map.cash = 1234;
            Save(game);
            game.uiGame.options.Open();
            // The options save button sends the remote save and sets its label to Saved.
            game.uiGame.options.SaveGame.onClick.Invoke();
            Assert.Equal("Saved", game.uiGame.options.LastSaveLabel.text);
            int seed = game.map.seed;

            string fresh = Play.NewFolder();
            // Copies only gameserver.json into an empty folder, as on a fresh install; seed and
            // cash must be loaded from it.
            File.Copy(Path.Combine(folder, "gameserver.json"), Path.Combine(fresh, "gameserver.json"));
            game = Play.Start(fresh, 1);
            Assert.Equal(seed, game.map.seed);
            Assert.Equal(1234, (double)game.map.cash);
        }

        [Fact]
        public void SavesFarApartAskWhichToLoadAndNearOnesLoadTheNewer()
        {
            string folder = Play.NewFolder();
            GameControl game = Play.Start(folder);
            game.map.cash = 1000;
            Save(game);
            // The remote copy holds 1000 cash.
            game.SaveRemote();
            game.map.cash = 5000;
            // Moving the start timestamp 200 s back before the local 5000 save puts the two saves
            // far enough apart that the next start asks which to load.
            game.gameData.startTimeStamp = game.gameData.startTimeStamp.AddSeconds(-200);
            Save(game);

            game = Play.Start(folder, 1);
            Assert.True(game.uiGame.welcome.Conflict.activeSelf);
            // Choosing Local loads 5000 and hides the prompt.
            game.uiGame.welcome.Local.onClick.Invoke();
            Assert.Equal(5000, (double)game.map.cash);
            Assert.False(game.uiGame.welcome.Conflict.activeSelf);

            game = Play.Start(folder, 1);
            // Starting again, Remote loads the 1000 copy.
            game.uiGame.welcome.Remote.onClick.Invoke();
            Assert.Equal(1000, (double)game.map.cash);

            game.map.cash = 7000;
            // A 90 s shift keeps the saves close, so the next start loads the newer 7000 without
            // asking.
            game.gameData.startTimeStamp = game.gameData.startTimeStamp.AddSeconds(-90);
            Save(game);
            game = Play.Start(folder, 1);
            Assert.False(game.uiGame.welcome.Conflict.activeSelf);
            Assert.Equal(7000, (double)game.map.cash);
        }

        /// <summary>
        /// Starts a game with a selling extractor, runs two frames, records cash, backdates the
        /// last save by the given seconds, saves through SaveLoadManager and returns the game
        /// started again from that folder, which is where the time-away warp is applied.
        /// </summary>
        static GameControl Away(double seconds)
        {
            string folder = Play.NewFolder();
            GameControl game = Play.Start(folder);
            Seller();
            Play.Frames(2);
            savedCash = game.map.cash;
            game.map.lastTimeStamp = DateTime.Now.AddSeconds(-seconds);
            SaveLoadManager.Save();
            return Play.Start(folder, 1);
        }

        [Fact]
        public void LoadAfterTimeAwayWarpsUpToTwelveHours()
        {
            GameControl game = Away(7200);
            // 7200 s away gives a 7200 s warp whose earnings are added to the saved cash and shown
            // as 120 minutes.
            Assert.Equal(7200, game.warp.seconds);
            Assert.True(game.warp.earnedCash > 0);
            Assert.Equal(savedCash + game.warp.earnedCash, (double)game.map.cash);
            Assert.Equal("You were away for 120 minutes", game.uiGame.resume.TimeLabel.text);
            Assert.False(game.uiGame.timeTravel.gameObject.activeSelf);

            // Twenty hours away is capped at 43200 s, twelve hours.
            Assert.Equal(43200, Away(20 * 3600).warp.seconds);
            // 30 s away gives no warp and no resume panel.
            game = Away(30);
            Assert.Equal(0, game.warp.seconds);
            Assert.False(game.uiGame.resume.gameObject.activeSelf);
        }

        [Fact]
        public void PauseLongerThanThirtySecondsWarps()
        {
            GameControl game = Play.Start();
            int warps = 0;
            game.warp.warpEvent += t => warps++;
            Engine.Pause(true);
            // Backdated while paused, so resuming sees a 100 s pause: one warp event of 100 s.
            game.gameData.lastPauseTime = DateTime.Now.AddSeconds(-100);
            Engine.Pause(false);
            Assert.Equal(1, warps);
            Assert.Equal(100, game.warp.seconds);
            Engine.Pause(true);
            // A 30 s pause raises no further event.
            game.gameData.lastPauseTime = DateTime.Now.AddSeconds(-30);
            Engine.Pause(false);
            Assert.Equal(1, warps);
        }

        [Fact]
        public void AdOnResumeDoublesOfflineEarningsOnce()
        {
            GameControl game = Away(3600);
            Play.Frames(1);
            double cash = game.map.cash, earned = game.warp.earnedCash;
            // The ad adds the offline earnings a second time and disables its button, so it pays
            // once.
            game.uiGame.resume.watchAd.onClick.Invoke();
            Assert.Equal(cash + earned, (double)game.map.cash);
            Assert.False(game.uiGame.resume.watchAd.interactable);
        }

        [Fact]
        public void TvBoostDoublesIncomeUntilItRunsOutAlsoAfterARestart()
        {
            string folder = Play.NewFolder();
            GameControl game = Play.Start(folder);
            Seller();
            game.gameData.crystals = 10;
            game.BuyBooster(BoosterType.DoubleProduction4);
            Assert.True(game.uiGame.tvBoost.Time.gameObject.activeSelf);
            // Cuts the remaining boost to 2 so it runs out inside the loop.
            game.gameData.boostTVTime = 2;
            Save(game);
            game = Play.Start(folder, 1);
            Assert.True(game.uiGame.tvBoost.Time.gameObject.activeSelf);
            // Cash rises by moneyPS each frame, doubled while boost time remains: with 2 left,
            // frames 0 and 1 add 2 × moneyPS, frame 2 adds 1 ×, and the timer is hidden
            // afterwards.
            for (int i = 0; i < 3; i++)
            {
                double cash = game.map.cash;
                Play.Frames(1);
                Assert.Equal(cash + (i < 2 ? 2 : 1) * game.map.moneyPS, (double)game.map.cash);
            }
            Assert.False(game.uiGame.tvBoost.Time.gameObject.activeSelf);
        }

        [Fact]
        public void SpeedHackStopsTheGame()
        {
            GameControl game = Play.Start();
            Seller();
            // Once a speed hack is reported, three frames must add no cash and the server events
            // must record it.
            SpeedHackDetector.ReportSpeedHack();
            double cash = game.map.cash;
            Play.Frames(3);
            Assert.Equal(cash, (double)game.map.cash);
            Assert.Contains("Speed Hack", GameServer.events);
        }
    }
}
