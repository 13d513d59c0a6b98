/*
 * Exercises the city request cycle end to end through GameControl. Each test builds a fresh game
 * with Play.Start, places buildings by selecting a tile and calling Create, advances one-second
 * ticks with Play.Frames, and invokes button onClick events in place of taps. City() reads the
 * building on tile (0,0), so every test depends on the start map putting a Metropolis there.
 * Deliver fills the current request directly through AddResource, skipping production entirely.
 * StartBesideRequest retries new games, because a given start need not have a free neighbour of
 * the requested material.
 */
using System;
using System.Linq;
using Xunit;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.industry;
using meldenex.tasks;
using meldenex.tasks.task;
using meldenex.ui.overlays;
using meldenex.ui.panels;

namespace Game.Tests
{
    public class CityTests
    {
        [Fact]
        public void ExtractorBesideTheCityCompletesItsRequest()
        {
            // The out tile is an accessible, empty neighbour of the city whose resource matches
            // the request, so an extractor built there supplies the city.
            GameControl game = StartBesideRequest(out Metropolis city, out Tile tile);
            // Reward, XP, access count and deposits are read before building, so the asserts below
            // compare against the state before the request completed.
            double reward = city.task.cashReward;
            int xp = city.task.xpReward;
            int access = game.map.idTiles.Values.Count(t => t.hasAccess);
            long deposits = city.tile.resource.deposits;
            game.OnSelectTile(tile);
            game.Create(BuildingType.Extractor);
            double cash = game.map.cash;
            // Stops at the first completed task or after 30 frames; if the task never completes,
            // the tasksDone assert below fails instead of the test hanging.
            for (int i = 0; i < 30 && city.tasksDone == 0; i++) Play.Frames(1);

            Assert.Equal(1, city.tasksDone);
            Assert.True(city.engineers > 0);
            // The city tile's own deposits stay unchanged, so completing the request did not draw
            // on them.
            Assert.Equal(deposits, city.tile.resource.deposits);
            // This is a lower bound rather than an equality, because the extractor also earns cash
            // during the frames it ran.
            Assert.True(game.map.cash >= cash + reward);
            Assert.Equal(xp, city.xp);
            Assert.Equal(3, city.friendliness);
            // Completing the request must widen the set of accessible tiles.
            Assert.True(game.map.idTiles.Values.Count(t => t.hasAccess) > access);
            // The next request asks for 30 units, and its type becomes the factory's first
            // ingredient.
            Assert.Equal(30, city.task.quantity);
            Assert.Equal(city.task.resourceType, city.factoryResource.ingredient1.type);
            UICityReward popup = game.uiGame.cityReward;
            Assert.True(popup.gameObject.activeSelf);
            Assert.Equal(reward, popup.earned);

            // After the popup is closed, a second delivery completes the task but leaves the popup
            // hidden, while a delivery 20 frames later shows it again.
            popup.Close.onClick.Invoke();
            Deliver(city);
            Assert.Equal(2, city.tasksDone);
            Assert.False(popup.gameObject.activeSelf);
            Play.Frames(20);
            Deliver(city);
            Assert.True(popup.gameObject.activeSelf);
        }

        [Fact]
        public void AdDoublesTheCityRewardOnce()
        {
            GameControl game = Play.Start();
            // On a fresh game, a single Deliver completes the first request and opens the reward
            // popup used below.
            Deliver(City());
            UICityReward popup = game.uiGame.cityReward;
            double cash = game.map.cash;
            Assert.True(popup.Double.interactable);
            popup.Double.onClick.Invoke();
            // Doubling adds earned once more, so cash rises by exactly earned. The label then
            // shows twice earned, and the button is disabled so the bonus can't be taken twice.
            Assert.Equal(cash + popup.earned, (double)game.map.cash);
            Assert.Equal(Formater.FormatNumber(popup.earned * 2, false), popup.cash.text);
            Assert.False(popup.Double.interactable);
        }

        [Fact]
        public void KeyUnlocksAnAreaWithItsCityAndMarkers()
        {
            GameControl game = Play.Start();
            Area area = game.map.idAreas.Values.First(a => !a.explored);
            // unlockBuildings can hold null entries, so the first non-null marker is taken.
            UnlockBuilding marker = area.unlockBuildings.First(u => u != null);
            game.OnSelectTile(marker.tile);
            // Without a key the unlock button has no effect: the area stays unexplored and the
            // marker keeps its tile.
            game.uiGame.controls.unlock.onClick.Invoke();
            Assert.False(area.explored);
            Assert.Same(marker, marker.tile.building);

            game.map.AddKey();
            game.OnSelectTile(marker.tile);
            game.uiGame.controls.unlock.onClick.Invoke();
            // Keys are 0 after one AddKey and one unlock, which traces back to a start with no
            // keys and a cost of one key per area.
            Assert.Equal(0, (int)game.map.keys);
            Assert.True(area.explored);
            Assert.False(marker.tile.hasBuilding);
            // Single throws unless the area holds exactly one Metropolis tile, and that building
            // must be area.metropolis.
            Assert.Same(area.metropolis, area.tiles.Single(t => t.building is Metropolis).building);
            Area[] next = game.map.idAreas.Values.Where(a => !a.explored).ToArray();
            Assert.Equal(6, next.Length);
            // Every area still unexplored must show at least one marker that is actually placed on
            // its tile.
            Assert.All(next, a => Assert.Contains(a.unlockBuildings, u => u != null && u.tile.building == u));
        }

        [Fact]
        public void StoryStepsPayAndResumeWithCitiesAfterRestart()
        {
            GameControl game = StartBesideRequest(out Metropolis city, out Tile tile);
            UITutorial overlay = game.uiGame.taskOverlays.Tutorial;
            Assert.True(overlay.gameObject.activeSelf);
            // The overlay first shows the first task's description with the default action text. A
            // tap then switches it to the extractor instruction.
            Assert.Equal(game.taskControl.tasks[0].description, overlay.TutorialText.text);
            Assert.Equal("TAP TO CONTINUE", overlay.DefaultActionText.text);
            overlay.TapClick.onClick.Invoke();
            Assert.Equal("BUILD AN EXTRACTOR", overlay.ActionText.text);

            game.OnSelectTile(tile);
            game.Create(BuildingType.Extractor);
            Play.Frames(1);
            // One frame after the extractor goes up, the task index is 2. The loop then waits up
            // to 30 frames for it to move on, which the factory instruction below depends on.
            Assert.Equal(2, game.taskControl.index);
            for (int i = 0; i < 30 && game.taskControl.index == 2; i++) Play.Frames(1);
            Assert.Equal("BUILD A FACTORY", overlay.ActionText.text);
            game.OnSelectTile(game.map.idTiles.Values.First(t => t.hasAccess && !t.hasBuilding));
            game.Create(BuildingType.Factory, ResourceType.Steel);
            Play.Frames(1);

            // The cast throws InvalidCastException if the current task is not a MapTask.
            MapTask unlock = (MapTask)game.taskControl.currentTask;
            Assert.Equal(MapTaskType.AreaUnlock, unlock.taskMapType);
            Assert.False(overlay.gameObject.activeSelf);
            Assert.True(game.uiGame.TasksControl.activeSelf);
            Assert.Equal(unlock.title, game.uiGame.tasks.title.text);
            double cash = game.map.cash;
            Area area = game.map.idAreas.Values.First(a => !a.explored);
            game.map.AddKey();
            game.UnlockArea(area.unlockBuildings.First(u => u != null));
            // Exactly 50000 more cash is expected, so the unlock task's reward is the only cash
            // added by the unlock.
            Assert.Equal(cash + 50000, (double)game.map.cash);
            UIReward reward = game.uiGame.reward;
            Assert.True(reward.gameObject.activeSelf);
            Assert.Same(unlock.rewards[0], reward.Reward1.entry);
            reward.Close.onClick.Invoke();
            Assert.False(reward.gameObject.activeSelf);
            Assert.Equal("All aboard", game.uiGame.tasks.title.text);
            // Boxed values are compared element by element after the reload, so each must keep
            // both its value and its type across save and load.
            object[] progress = { city.friendliness, city.xp, city.tasksDone, city.task.resourceType, city.task.quantity, city.task.delivered };
            game.map.lastTimeStamp = DateTime.Now.AddSeconds(-60);
            game.Save();

            // The reload reads Application.persistentDataPath, so this step depends on Save having
            // written the first game there.
            game = Play.Start(UnityEngine.Application.persistentDataPath);
            city = City();
            Assert.Equal(progress, new object[] { city.friendliness, city.xp, city.tasksDone, city.task.resourceType, city.task.quantity, city.task.delivered });
            // After loading, the factory's ingredient quantity must equal what is still missing
            // from the city's request.
            Assert.Equal(city.task.Remaining(), city.factoryResource.ingredient1.quantity);
            Assert.True(game.map.idAreas[area.id].metropolis.task.active);
            MapTask passengers = (MapTask)game.taskControl.currentTask;
            Assert.Equal(MapTaskType.PassengerTransfer, passengers.taskMapType);
            int crystals = game.gameData.crystals;
            // A passenger delivery pays 2 time crystals, shows them as the reward entry, and
            // leaves no current task.
            game.PassengerDelivered(City());
            Assert.Equal(crystals + 2, (int)game.gameData.crystals);
            Assert.Equal(TaskRewardType.TimeCrystal, game.uiGame.reward.Reward1.entry.rewardType);
            Assert.Null(game.taskControl.currentTask);
        }

        [Fact]
        public void TechPointsBoostTheCityAreaSales()
        {
            GameControl game = Play.Start();
            Metropolis city = City();
            game.OnSelectTile(game.map.idTiles.Values.First(t => t.hasAccess && !t.hasBuilding));
            game.Create(BuildingType.Extractor);
            ExtractorBuilding extractor = game.map.extractorsBuildings[0];
            // Baseline sale value for 100 units, measured before any boost.
            double sale = extractor.management.SellAmount(100);
            game.OnSelectTile(city.tile);
            game.uiGame.controls.boost.onClick.Invoke();
            // With no tech points the boost button changes neither the city's boost nor the sale
            // price.
            Assert.Equal(0, city.techBoost);
            Assert.Equal(sale, extractor.management.SellAmount(100));

            // Tech points are set to exactly the first boost level's cost, so a purchase must
            // leave 0.
            game.gameData.techPoints = game.values.GetTechCost(1, 0);
            game.uiGame.controls.boost.onClick.Invoke();
            Assert.Equal(0, (double)game.gameData.techPoints);
            Assert.Equal(1, city.techBoost);
            Assert.True(extractor.management.SellAmount(100) > sale);
        }

        [Fact]
        public void CityUpgradeEndsOnTimeOrByBooster()
        {
            GameControl game = Play.Start();
            Metropolis city = City();
            while (!city.upgrading) Deliver(city);
            Play.Frames(1);
            Assert.True(city.upgrading);
            // Moving upgradeEnd to now lets the next frame finish the upgrade, taking the city to
            // level 2.
            city.upgradeEnd = DateTime.Now;
            Play.Frames(1);
            Assert.False(city.upgrading);
            Assert.Equal(2, city.level);

            while (!city.upgrading) Deliver(city);
            game.OnSelectTile(city.tile);
            game.gameData.crystals = 100;
            // The InstaUpgrade booster spends crystals and finishes the running upgrade at once,
            // without any frame in between.
            game.BuyBooster(BoosterType.InstaUpgrade);
            Assert.True(game.gameData.crystals < 100);
            Assert.False(city.upgrading);
            Assert.Equal(3, city.level);
        }

        /// <summary>A new game whose city asks for the raw material of a free neighbour it can reach.</summary>
        static GameControl StartBesideRequest(out Metropolis city, out Tile tile)
        {
            // Up to 30 fresh games are tried before giving up.
            for (int tries = 0; tries < 30; tries++)
            {
                GameControl game = Play.Start();
                city = City();
                // The casts of 0 through 5 to Direction cover the six hex neighbours.
                for (int d = 0; d < 6; d++)
                {
                    tile = game.map.Neighboor(city.tile, (Direction)d);
                    if (tile.hasAccess && !tile.hasBuilding && tile.resource.type == city.task.resourceType) return game;
                }
            }
            // Thrown when none of the 30 starts offered a matching free neighbour.
            throw new Exception("no start city asked for a neighbour's material");
        }

        /// <summary>
        /// The cast throws if tile (0,0) holds no Metropolis.
        /// </summary>
        static Metropolis City() => (Metropolis)Play.Tile(0, 0).building;

        /// <summary>
        /// Adds exactly the remaining amount of the requested type, so one call completes the
        /// current request.
        /// </summary>
        static void Deliver(Metropolis city) => city.AddResource(city.task.resourceType, city.task.Remaining());
    }
}
