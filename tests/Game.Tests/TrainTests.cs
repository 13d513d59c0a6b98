/*
 * Builds rail lines on the map and checks trains frame by frame: routes set through the panel or
 * by taps, one tile of movement per frame, loading and delivering cargo, dropping a stop, path
 * loss and renewal on track changes, upgrades, renaming, passenger tasks, the station panel and
 * saving. Buildings are placed by selecting a tile and calling Create. The current train,
 * extractor and factory are kept in instance fields that At and Until read; xUnit makes a new
 * instance per test, so they never carry over. Until runs frames up to a limit, then asserts.
 */
using System;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.industry;
using meldenex.industry.transport;
using meldenex.map;
using meldenex.resources;
using meldenex.tasks;
using meldenex.ui.components;
using meldenex.ui.panels;

namespace Game.Tests
{
    public class TrainTests
    {
        ExtractorBuilding ex;
        FactoryBuilding factory;
        Train train;
        /// <summary>
        /// Read through GameControl.game each time, so it follows the game started last.
        /// </summary>
        static UIControls Ui => GameControl.game.uiGame.controls;

        [Fact]
        public void TrainRunsToAStationTappedInSelectModeAndBack()
        {
            Play.Start();
            // Stations at columns -3 and 1 of row 3, tracks at -2 to 0.
            TrainStation[] s = Line(3, -3, 3);
            TapNewTrain(s[0], s[1]);
            Assert.Equal(s, train.route);
            Assert.True(train.hasPath);
            // One tile per frame: out to column 1 where the train stands at s[1], back to -3 where
            // it stands at s[0]; on track tiles its station is null.
            foreach (int col in new[] { -2, -1, 0, 1, 0, -1, -2, -3 })
            {
                Play.Frames(1);
                Assert.Equal(col, train.currentTile.coords.col);
                Assert.Equal(col == 1 ? s[1] : col == -3 ? s[0] : null, train.station);
            }
        }

        [Fact]
        public void TrainTakesTheExtractorsStockToTheFactoryBesideItsOtherStation()
        {
            GameControl game = Play.Start();
            TrainStation[] s = Line(3, -3, 3);
            // Coal sits west of s[0] and iron at its north-west neighbour; the steel factory at
            // (3,2) is just east of s[1].
            ExtractorBuilding coal = Raw(Play.Tile(3, -4), ResourceType.Coal), iron = Raw(game.map.Neighboor(s[0].tile, Direction.NorthWest), ResourceType.Iron);
            factory = (FactoryBuilding)Build(Play.Tile(3, 2), BuildingType.Factory, ResourceType.Steel);
            TapNewTrain(s[0], s[1]);
            Play.Frames(3);
            // Switching both extractors off after three frames freezes their stock, so the amounts
            // read next are the whole stock to be carried.
            game.UpdateBuildingMode(coal, BuildingMode.Off);
            game.UpdateBuildingMode(iron, BuildingMode.Off);
            long c = coal.storage.stored, i = iron.storage.stored;
            // Reach s[1], return to s[0] to load, then go back to s[1] to unload into the factory.
            At(1);
            At(0);
            At(1);
            Assert.True(c > 0 && i > 0);
            Assert.Equal(c, factory.factoryStorages[ResourceType.Coal].stored);
            Assert.Equal(i, factory.factoryStorages[ResourceType.Iron].stored);
        }

        [Fact]
        public void LoadsUpToTheLimitAndCarriesNoneOnceTheTargetIsGone()
        {
            GameControl game = Play.Start();
            Freight();
            // Twice the limit, so one load can't take all of it.
            ex.storage.StoreAmount(train.weightLimit * 2);
            Until(() => train.weight > 0);
            Assert.Equal(train.weightLimit, train.weight);
            Assert.Equal(factory, train.cargo.Single().target);
            // Deleting the target: at s[1] the cargo is dropped, and back at s[0] nothing is
            // loaded.
            game.OnSelectTile(factory.tile);
            game.DeleteBuilding();
            At(1);
            Assert.Empty(train.cargo);
            At(0);
            Assert.Equal(0, train.weight);
        }

        [Fact]
        public void OnceTheCityAsksForSomethingElseTheStopIsDroppedAndTheExtractorKeepsItsStock()
        {
            Play.Start();
            Metropolis city = (Metropolis)Play.Tile(0, 0).building;
            ResourceType asked = city.task.resourceType;
            // The requested resource is mined at (0,-5), beside the station at (0,-4); the line
            // ends at (0,-1), beside the city.
            ex = Raw(Play.Tile(0, -5), asked);
            TrainStation[] s = Line(0, -4, 2);
            TapNewTrain(s[0], s[1]);
            Until(() => city.tasksDone == 1);
            At(0);
            // Stock at this point; once the train leaves without it, the next visits must find the
            // stock grown.
            long stored = ex.storage.stored;
            Until(() => train.station == null);
            Assert.DoesNotContain(train.cargo, c => c.type == asked);
            At(1);
            At(0);
            Assert.True(ex.storage.stored > stored);
            // The serialized stops are empty, so the stop was dropped.
            Assert.Equal("", train.Serialize()[Fields.Stops]);
        }

        [Fact]
        public void ChangeReplacesItsStopAndAStopAddedMidTripKeepsTheHeading()
        {
            Play.Start();
            TrainStation[] s = Line(3, -3, 3);
            // Extends the line east to a third station c at (3,5).
            for (int col = 2; col <= 4; col++) Build(Play.Tile(3, col), BuildingType.Tracks);
            TrainStation c = (TrainStation)Build(Play.Tile(3, 5), BuildingType.Station);
            NewTrain(s[0], s[1]);
            // The second stop row's change button, then a tap on c, replaces s[1] with c.
            Ui.train.VList.gameObject.GetComponentsInChildren<UITrainStop>()[1].changeStation.onClick.Invoke();
            Tap(c.tile);
            Assert.Equal(new[] { s[0], c }, train.route);
            Until(() => train.station == null);
            // s[1] is added while travelling; the next station reached is still c, then s[1].
            Ui.train.addStop.onClick.Invoke();
            Tap(s[1].tile);
            Assert.Equal(new[] { s[0], c, s[1] }, train.route);
            Until(() => train.station != null);
            Assert.Equal(c, train.station);
            Until(() => train.station == s[1]);
        }

        [Fact]
        public void TrackChangesDropAndRenewThePath()
        {
            GameControl game = Play.Start();
            TrainStation[] s = Line(3, -3, 3);
            NewTrain(s[0], s[1]);
            // Removing the track at (3,0) loses the path within three frames; rebuilding it
            // restores the path on the next frame.
            game.OnSelectTile(Play.Tile(3, 0));
            game.DeleteBuilding();
            Play.Frames(3);
            Assert.False(train.hasPath);
            Build(Play.Tile(3, 0), BuildingType.Tracks);
            Play.Frames(1);
            Assert.True(train.hasPath);
            // train now refers to a new train from s[1] to a station at (-3,3) with no track to
            // it, which finds no path.
            NewTrain(s[1], (TrainStation)Build(Play.Tile(-3, 3), BuildingType.Station));
            Play.Frames(3);
            Assert.False(train.hasPath);
        }

        [Fact]
        public void UpgradeChargesItsCostAndANewTrainNeedsTheCash()
        {
            GameControl game = Play.Start();
            TrainStation[] s = Line(3, -3, 1);
            NewTrain(s[0], s[1]);
            // The upgrade must charge exactly updateCost and raise weightLimit.
            double cash = game.map.cash, cost = train.updateCost;
            long limit = train.weightLimit;
            Ui.train.upgrade.onClick.Invoke();
            Assert.Equal(cash - cost, (double)game.map.cash);
            Assert.True(train.weightLimit > limit);
            Play.Frames(1);
            game.OnSelectTile(s[0].tile);
            // Buy amount 10 changes the quoted cost to GetStorageUpdateCost for that amount at the
            // train's level.
            game.SetBuyAmount(10);
            Assert.Equal(game.values.GetStorageUpdateCost(10, train.level), train.updateCost);
            // With cash 10 the new-train button adds no train and takes no cash.
            game.map.cash = 10;
            game.OnSelectTile(s[1].tile);
            Ui.newTrain.onClick.Invoke();
            Assert.Single(game.map.trains);
            Assert.Equal(10, (double)game.map.cash);
        }

        [Fact]
        public void RenameGoesToTheTrainWhileItsPanelIsOpen()
        {
            GameControl game = Play.Start();
            TrainStation[] s = Line(3, -3, 1);
            NewTrain(s[0], s[1]);
            // With the train panel open, the name goes to the train, its panel label and its map
            // view.
            game.SetBuildingName("Express");
            Assert.Equal("Express", train.name);
            Assert.Equal("Express", Ui.train.Name.text);
            Assert.Equal("Express", game.hexMap.trains[train].name);
        }

        [Fact]
        public void PassengerDeliveredPaysAndCompletesTheTask()
        {
            GameControl game = Play.Start();
            // Jumps to task index 4 and loads it, then unlocks area (0,1) with a key so the line
            // from (0,1) to (0,12) can be built.
            game.taskControl.index = 4;
            game.taskControl.LoadCurrentTask();
            game.map.AddKey();
            game.UnlockArea(game.map.idAreas.Values.Single(a => a.coords.row == 0 && a.coords.col == 1).unlockBuildings.First(u => u != null));
            TaskBase task = game.taskControl.currentTask;
            TrainStation[] s = Line(0, 1, 10);
            NewTrain(s[0], s[1]);
            int crystals = game.gameData.crystals;
            double cash = 0, expected = 0;
            // Up to 40 frames; cash and 1% of cashSession are read before each frame, so after the
            // loop they belong to the frame that completed the task, whose cash gain must match to
            // 0 decimal places, and the task must also pay 2 crystals.
            for (int i = 0; i < 40 && !task.completed; i++)
            {
                cash = game.map.cash;
                expected = game.map.cashSession * 0.01;
                Play.Frames(1);
            }
            Assert.True(task.completed);
            Assert.Equal(expected, game.map.cash - cash, 0);
            Assert.Equal(crystals + 2, (int)game.gameData.crystals);
        }

        [Fact]
        public void StationRowsListCargoAndStopsShowTheirStations()
        {
            GameControl game = Play.Start();
            Freight();
            Until(() => train.weight > 0);
            game.OnSelectTile(train.route[0].tile);
            // The selected station lists exactly one train row, with one cargo row per cargo
            // entry.
            UITrainControl row = Ui.stationView.gameObject.GetComponentsInChildren<UITrainControl>().Single();
            Assert.Equal(train.cargo.Count, row.VList.gameObject.GetComponentsInChildren<UICargo>().Length);
            Assert.True(row.buttonUpdateTrain.interactable);
            // With no cash, the row's upgrade button turns off after a frame.
            game.map.cash = 0;
            Play.Frames(1);
            Assert.False(row.buttonUpdateTrain.interactable);
            // Edit opens the train panel, whose stop labels follow the route's station names.
            row.buttonEditTrain.onClick.Invoke();
            UITrainStop[] stops = Ui.train.VList.gameObject.GetComponentsInChildren<UITrainStop>();
            Assert.Equal(train.route.Select(st => st.name), stops.Select(st => st.label.text));
        }

        [Fact]
        public void SaveAndLoadKeepRoutePositionCargoAndStops()
        {
            GameControl game = Play.Start();
            Freight();
            Until(() => train.weight > 0);
            game.OnSelectTile(train.route[0].tile);
            // A second, empty train from the same station, so the save holds two.
            Ui.newTrain.onClick.Invoke();
            // Each train as its current tile id plus its serialized fields in JSON;
            // GameControl.game is read at call time, so the second call describes the reloaded
            // game.
            Func<string> trains = () => string.Join("\n", GameControl.game.map.trains.Select(t => t.currentTile.id + JsonSerializer.Serialize(t.Serialize())));
            string before = trains();
            game.map.lastTimeStamp = DateTime.Now.AddSeconds(-60);
            game.Save();
            Play.Start(Application.persistentDataPath, 1);
            Assert.Equal(before, trains());
        }

        // Extractor, station, 3 tracks, station, factory of a product made from the extractor's resource, east along a row.
        void Freight()
        {
            // First tile in dictionary order within rows 2 to 4 and columns -5 to 0 whose resource
            // is an ingredient of some product.
            Tile e = GameControl.game.map.idTiles.Values.First(t => t.coords.row >= 2 && t.coords.row <= 4 && t.coords.col >= -5 && t.coords.col <= 0 && Product(t) != null);
            ex = (ExtractorBuilding)Build(e, BuildingType.Extractor);
            // Factory at col + 6, just east of the second station, which Line with 3 tracks from
            // col + 1 puts at col + 5.
            factory = (FactoryBuilding)Build(Play.Tile(e.coords.row, e.coords.col + 6), BuildingType.Factory, Product(e).type);
            TrainStation[] s = Line(e.coords.row, e.coords.col + 1, 3);
            NewTrain(s[0], s[1]);
        }

        static ExtractorBuilding Raw(Tile tile, ResourceType type)
        {
            // Sets the tile's base resource before building, so the extractor mines that type.
            tile.BaseResource(type, -1);
            return (ExtractorBuilding)Build(tile, BuildingType.Extractor);
        }

        static Resource Product(Tile raw)
        {
            ResourceType t = raw.resource.type;
            // First resource naming t as either ingredient; null when none, which Freight's search
            // uses to skip the tile.
            return GameControl.game.map.mapValues.techValues.resources.Values.FirstOrDefault(r => r.ingredient1 != null && (r.ingredient1.type == t || r.ingredient2.type == t));
        }

        // A station at (row, col), `tracks` tracks east of it and a station after them.
        static TrainStation[] Line(int row, int col, int tracks)
        {
            for (int c = col + 1; c <= col + tracks; c++) Build(Play.Tile(row, c), BuildingType.Tracks);
            // Tracks first, then the west and east stations; the west one is element 0.
            return new[] { (TrainStation)Build(Play.Tile(row, col), BuildingType.Station), (TrainStation)Build(Play.Tile(row, col + tracks + 1), BuildingType.Station) };
        }

        static Building Build(Tile tile, BuildingType type, ResourceType resource = ResourceType.NULL)
        {
            GameControl.game.OnSelectTile(tile);
            GameControl.game.Create(type, resource);
            return tile.building;
        }

        // What the station's new-train button and choosing a station in the train panel do.
        void NewTrain(TrainStation a, TrainStation b)
        {
            GameControl.game.OnSelectTile(a.tile);
            Ui.newTrain.onClick.Invoke();
            // The panel opened by the new-train button holds the train; it is kept before the
            // second station is chosen.
            train = Ui.train.train;
            Ui.train.SelectTrainStation(b);
        }

        // The same by taps: the station, its new-train button, the panel's add-stop button, the other station.
        void TapNewTrain(TrainStation a, TrainStation b)
        {
            Tap(a.tile);
            Ui.newTrain.onClick.Invoke();
            train = Ui.train.train;
            Ui.train.addStop.onClick.Invoke();
            Tap(b.tile);
        }

        void At(int station)
        {
            // Indexes the train's route, not the Line array, and waits until the train stands
            // there.
            Until(() => train.station == train.route[station]);
        }

        static void Tap(Tile tile)
        {
            // Converts the tile's hex position to screen space and taps it, then lets one frame
            // handle the tap.
            Engine.Tap(GameControl.game.touchCamera.WorldToScreen(HexTile.Position(tile.coords)));
            Play.Frames(1);
        }

        static void Until(Func<bool> done)
        {
            // Checks before each frame, so a condition already true runs no frame; after 60 frames
            // the final assert fails the test if it still isn't met.
            for (int i = 0; i < 60 && !done(); i++) Play.Frames(1);
            Assert.True(done());
        }
    }
}
