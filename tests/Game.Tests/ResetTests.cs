/*
 * Covers prestige resets, spending tech points, launch pads and rockets, travel between Earth and
 * Mars, and the fabricator, including state that must survive Save followed by Play.Start on the
 * same folder. Build selects a tile, creates a building and returns whatever the tile holds. Pad
 * sets cash high, places an Upper factory west and a Lower factory east of tile (0,3) with the pad
 * between them, stores the given part counts in those factories and runs one frame. Factory reads
 * the factory on a given side of a pad.
 */
using System;
using System.Linq;
using Xunit;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.industry;
using meldenex.industry.buildings;
using meldenex.ui;
using meldenex.ui.panels;
using UnityEngine.UI;

namespace Game.Tests
{
    public class ResetTests
    {
        [Fact]
        public void ResetGivesTechPointsAndANewMapWithAKey()
        {
            GameControl game = Play.Start();
            UIGameControl ui = game.uiGame;
            Map old = game.map;
            game.CreateMap(MapAreaType.Mars);
            Map mars = game.maps[MapAreaType.Mars];
            // The test expects a session cash of 2500 to yield 3 tech points on reset.
            old.cashSession = 2500.0;
            int keys = old.keys;
            ui.openTechTree.onClick.Invoke();
            // Tab 3 is selected before resetting, to show that the reset returns the tree to tab
            // 0.
            ui.techTree.selectedTab = 3;
            ui.techTree.reset.onClick.Invoke();

            Map map = game.map;
            Assert.NotSame(old, map);
            Assert.Equal(3, (double)game.gameData.techPoints);
            // The replacement map starts with 2000000 cash, one reset recorded and one extra key.
            Assert.Equal(2000000, (double)map.cash);
            Assert.Equal(1, map.resets);
            Assert.Equal(keys + 1, (int)map.keys);
            Assert.True(ui.techReward.gameObject.activeSelf);
            Assert.Equal("3", ui.techReward.label.text);
            Assert.Equal(0, ui.techTree.selectedTab);

            game.gameData.crystals = 10;
            // ResetKeep keeps the same map object yet adds 2000 tech points (3 becomes 2003), and
            // the reset count and keys still rise.
            game.BuyBooster(BoosterType.ResetKeep);
            Assert.Same(map, game.map);
            Assert.Equal(2003, (double)game.gameData.techPoints);
            Assert.Equal(2, map.resets);
            Assert.Equal(keys + 2, (int)map.keys);

            game.ChangeMap(MapAreaType.Mars);
            int tiles = mars.idTiles.Count;
            mars.AddKey();
            // The Mars map created before the resets is still there, and unlocking one of its
            // areas adds tiles.
            game.UnlockArea(mars.idAreas.Values.First(a => !a.explored).unlockBuildings.First(u => u != null));
            Assert.True(mars.idTiles.Count > tiles);
        }

        [Fact]
        public void TechPointsBuyBoostGoldKeyAndColonists()
        {
            GameControl game = Play.Start();
            Map map = game.map;
            UITechTree tree = game.uiGame.techTree;
            game.uiGame.openTechTree.onClick.Invoke();
            Button[] buttons = { tree.boost, tree.gold, tree.key, tree.colonists };
            // Joining every affected value into one string lets a single comparison prove that
            // nothing changed. 9 points is below every button's price.
            Func<string> state = () => $"{(double)game.gameData.techPoints} {map.boostLevels} {(double)map.cash} {(int)map.keys} {(double)map.specialCash}";
            game.gameData.techPoints = 9.0;
            string before = state();
            foreach (var b in buttons) b.onClick.Invoke();
            Assert.Equal(before, state());
            double cash = map.cash;
            int keys = map.keys;

            game.gameData.techPoints = 1000.0;
            // The key is priced at the current keysSession, before the buttons run.
            double keyCost = game.values.GetKeyBaseCost(map.keysSession);
            foreach (var b in buttons) b.onClick.Invoke();
            // In button order the deductions are 10.2 for boost, 10 for gold, keyCost for the key
            // and 10 for colonists. The comparison uses 6 decimal places to allow for
            // floating-point error.
            Assert.Equal(1000 - 10.2 - 10 - keyCost - 10, (double)game.gameData.techPoints, 6);
            Assert.Equal(2, map.boostLevels);
            Assert.Equal(cash + 100000, (double)map.cash);
            Assert.Equal(keys + 1, (int)map.keys);
            Assert.Equal(100, (double)map.specialCash);
        }

        [Fact]
        public void PartsBecomeRocketsThatCarryColonistsToMarsOnceADay()
        {
            GameControl game = Play.Start();
            UIGameControl ui = game.uiGame;
            LaunchPad pad = Pad(game, 3, 4);
            // With 3 uppers and 4 lowers, the pad forms 3 rockets and 1 lower is left over.
            Assert.Equal(3, pad.rockets);
            Assert.Equal(1, pad.lowerParts);

            game.OnSelectTile(pad.tile);
            ui.controls.launch.onClick.Invoke();
            // The first launch attempt leaves the rockets in place and creates no Mars map.
            Assert.Equal(3, pad.rockets);
            Assert.False(game.maps.ContainsKey(MapAreaType.Mars));

            // After a day is taken off the timers, the launch spends all 3 rockets and creates
            // Mars with 150 specialCash.
            game.ReduceTimeBuildings(24 * 3600);
            ui.controls.launch.onClick.Invoke();
            Assert.Equal(0, pad.rockets);
            Assert.Equal(3, (double)game.map.rocketsLaunched);
            Assert.Equal(150, (double)game.maps[MapAreaType.Mars].specialCash);
            // The reset panel opens only on the next frame, showing 3 rockets and 150.
            Assert.False(ui.resetPanel.gameObject.activeSelf);
            Play.Frames(1);
            Assert.True(ui.resetPanel.gameObject.activeSelf);
            Assert.Equal("3", ui.resetPanel.rocketsAmount.text);
            Assert.Equal("150", ui.resetPanel.techpointsAmount.text);

            // One new upper plus the leftover lower forms one rocket. A second launch within the
            // day adds no specialCash.
            Factory(pad, Direction.West).storage.StoreAmount(1);
            Play.Frames(1);
            ui.controls.launch.onClick.Invoke();
            Assert.Equal(1, pad.rockets);
            Assert.Equal(150, (double)game.maps[MapAreaType.Mars].specialCash);
            game.OnSelectTile(pad.tile);
            game.DeleteBuilding();
            Factory(pad, Direction.West).storage.StoreAmount(1);
            Play.Frames(1);
            // After the pad is deleted, the west factory keeps its part, since nothing pulls it
            // any more.
            Assert.Equal(1, Factory(pad, Direction.West).storage.stored);
        }

        [Fact]
        public void LaunchPadKeepsRocketsAndItsFactoriesAcrossARestart()
        {
            string folder = Play.NewFolder();
            GameControl game = Play.Start(folder);
            // lastLaunch is captured so the reload can be checked for the exact same time.
            DateTime last = Pad(game, 3, 4).lastLaunch;
            game.map.lastTimeStamp = DateTime.Now.AddSeconds(-60);
            game.Save();

            game = Play.Start(folder);
            LaunchPad pad = Assert.IsType<LaunchPad>(Play.Tile(0, 3).building);
            Assert.Equal(3, pad.rockets);
            Assert.Equal(1, pad.lowerParts);
            Assert.Equal(last, pad.lastLaunch);
            Factory(pad, Direction.West).storage.StoreAmount(2);
            Play.Frames(1);
            // Two more uppers meet the single leftover lower, giving a fourth rocket with 1 upper
            // left over.
            Assert.Equal(4, pad.rockets);
            Assert.Equal(1, pad.upperParts);
        }

        [Fact]
        public void SpaceMapGoesToMarsWithItsColonistsAndBackToEarth()
        {
            GameControl game = Play.Start();
            UIGameControl ui = game.uiGame;
            Map earth = game.map;
            // An Earth building that must still be on its tile after the round trip.
            Building extractor = Assert.IsType<ExtractorBuilding>(Build(game, Play.Tile(2, 2), BuildingType.Extractor));
            UISpaceMap space = ui.spaceMap;
            ui.openSpaceMap.onClick.Invoke();
            Play.Frames(1);
            // The Mars button stays disabled while no Mars map exists.
            Assert.False(space.mars.interactable);
            space.close.onClick.Invoke();

            game.CreateMap(MapAreaType.Mars);
            Map mars = game.maps[MapAreaType.Mars];
            mars.specialCash = 150.0;
            ui.openSpaceMap.onClick.Invoke();
            Assert.True(space.mars.interactable);
            space.mars.onClick.Invoke();
            // Choosing Mars closes the space map, shows the Mars map and shows its specialCash.
            Assert.False(space.gameObject.activeSelf);
            Assert.Same(mars, game.hexMap.shown);
            Assert.True(ui.SpecialCashContainer.activeSelf);
            Assert.Equal("150", ui.SpecialCash.text);
            double earthCash = earth.cash;
            Play.Frames(3);

            ui.openSpaceMap.onClick.Invoke();
            space.earth.onClick.Invoke();
            Assert.Same(earth, game.map);
            Assert.Same(earth, game.hexMap.shown);
            Assert.Same(extractor, Play.Tile(2, 2).building);
            // Earth's cash is unchanged after three frames on Mars.
            Assert.Equal(earthCash, (double)earth.cash);
            Assert.False(ui.SpecialCashContainer.activeSelf);
        }

        [Fact]
        public void FabricatorFillsFromCityAndFactoryAndKeepsItsStock()
        {
            string folder = Play.NewFolder();
            GameControl game = Play.Start(folder);
            Map map = game.map;
            map.cash = 1e8;
            UICreateBuildingPanel panel = game.uiGame.createBuilding;
            Tile fabTile = map.Neighboor(Play.Tile(0, 0), Direction.East);
            // Access is forced so that the tile east of the city can take a building.
            fabTile.hasAccess = true;
            game.OnSelectTile(fabTile);
            game.uiGame.OpenCreate();
            // The fabricator option stays hidden until BasicCircuitBoard is unlocked; the panel is
            // reopened to refresh it.
            Assert.False(panel.CreateFabricator.gameObject.activeSelf);
            Unlock(map, ResourceType.BasicCircuitBoard);
            panel.CloseWindow();
            game.uiGame.OpenCreate();
            Assert.True(panel.CreateFabricator.gameObject.activeSelf);
            Assert.False(panel.CreateLauncher.gameObject.activeSelf);
            panel.CreateFabricator.button.onClick.Invoke();
            Fabricator fab = Assert.IsType<Fabricator>(fabTile.building);

            Tile boardTile = map.Neighboor(fabTile, Direction.East);
            Build(game, boardTile, BuildingType.Factory, ResourceType.BasicCircuitBoard);
            ((FactoryBuilding)boardTile.building).storage.StoreAmount(30);
            ((Metropolis)Play.Tile(0, 0).building).storage.StoreAmount(150);
            Play.Frames(2);
            // Of the city's 150, the fabricator takes 100 Engineer, while all 30 boards are taken.
            Assert.Equal(100, fab.stock[ResourceType.Engineer]);
            Assert.Equal(30, fab.stock[ResourceType.BasicCircuitBoard]);
            map.lastTimeStamp = DateTime.Now.AddSeconds(-60);
            game.Save();

            game = Play.Start(folder);
            // Both buildings lie in row 0, so they are found again by column after the reload.
            fab = Assert.IsType<Fabricator>(Play.Tile(0, fabTile.coords.col).building);
            Assert.Equal(100, fab.stock[ResourceType.Engineer]);
            Assert.Equal(30, fab.stock[ResourceType.BasicCircuitBoard]);
            FactoryBuilding boards = (FactoryBuilding)Play.Tile(0, boardTile.coords.col).building;
            boards.storage.StoreAmount(50);
            Play.Frames(1);
            // Of 50 new boards, stock rises only to 50 and the factory keeps 30, so 20 were
            // pulled.
            Assert.Equal(50, fab.stock[ResourceType.BasicCircuitBoard]);
            Assert.Equal(30, boards.storage.stored);
            fab.IncreaseLevel(1);
            Storage engineers = ((Metropolis)Play.Tile(0, 0).building).storage;
            engineers.SetLevel(60);
            engineers.stored = 3000000000;
            Play.Frames(1);
            // After one fabricator level, Engineer stock reaches 200 from a very large city stock.
            Assert.Equal(200, fab.stock[ResourceType.Engineer]);

            Unlock(game.map, ResourceType.Upper);
            Play.Tile(0, 3).hasAccess = true;
            game.OnSelectTile(Play.Tile(0, 3));
            game.uiGame.OpenCreate();
            // Once Upper is unlocked, the panel at (0,3) offers the launcher.
            Assert.True(game.uiGame.createBuilding.gameObject.activeSelf && game.uiGame.createBuilding.CreateLauncher.gameObject.activeSelf);
        }

        static void Unlock(Map map, ResourceType type)
        {
            while (!map.mapValues.resourcesAvailable.Contains(type)) map.IncreaseTechLevel();
        }

        static Building Build(GameControl game, Tile tile, BuildingType type, ResourceType resource = ResourceType.NULL)
        {
            game.OnSelectTile(tile);
            game.Create(type, resource);
            return tile.building;
        }

        /// <summary>
        /// The cast throws if the neighbour on that side is not a factory.
        /// </summary>
        static FactoryBuilding Factory(LaunchPad pad, Direction side) => (FactoryBuilding)pad.tile.area.map.Neighboor(pad.tile, side).building;

        static LaunchPad Pad(GameControl game, long uppers, long lowers)
        {
            // High cash ensures none of the three builds fails for lack of money.
            game.map.cash = 1e8;
            Tile tile = Play.Tile(0, 3);
            Build(game, game.map.Neighboor(tile, Direction.West), BuildingType.Factory, ResourceType.Upper);
            Build(game, game.map.Neighboor(tile, Direction.East), BuildingType.Factory, ResourceType.Lower);
            LaunchPad pad = (LaunchPad)Build(game, tile, BuildingType.LaunchPad);
            Factory(pad, Direction.West).storage.StoreAmount(uppers);
            Factory(pad, Direction.East).storage.StoreAmount(lowers);
            Play.Frames(1);
            return pad;
        }
    }
}
