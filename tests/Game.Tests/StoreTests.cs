/*
 * Exercises paid features and menus: boosters bought with crystals or activated directly, the
 * store, daily rewards by date, the zeppelin crate, sound options and new game, the help window,
 * and the order in which Escape closes windows. Tests set static hooks such as
 * StoreService.requested, GameServer.today and SoundManager's last sounds, and put back the date
 * hook for later tests. Escape sends a real key press followed by one frame.
 */
using System;
using System.Linq;
using GameSparks;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.industry;
using meldenex.ui;
using meldenex.ui.components;
using meldenex.ui.panels;
using meldenex.ui.overlays;

namespace Game.Tests
{
    public class StoreTests
    {
        [Fact]
        public void BoostersCostCrystalsElseTheStoreOpens()
        {
            GameControl game = Play.Start();
            UIGameControl ui = game.uiGame;
            // requested is shared static state; clearing it lets the check below see only this
            // test's purchase.
            StoreService.requested.Clear();
            game.gameData.crystals = 1;
            // One crystal is too few: the store opens and no TV boost starts. Its Coins1 label
            // shows cashSession times 1000, the amount that booster pays.
            game.BuyBooster(BoosterType.DoubleProduction4);
            Assert.True(ui.store.gameObject.activeSelf);
            Assert.False(game.gameData.tvBoost);
            Assert.Equal(Formater.FormatNumber(game.map.cashSession * 1000, true), ui.store.coins1Amount.text);

            game.gameData.crystals = 3;
            // Buying from the store spends 2 of the 3 crystals, sets the boost time and shows the
            // success panel.
            ui.store.double4.onClick.Invoke();
            Assert.Equal(1, (int)game.gameData.crystals);
            Assert.Equal(14440, (double)game.gameData.boostTVTime);
            Assert.Equal("Double production for 4 Hours!", ui.succesfulPurchase.message.text);
            Assert.True(ui.succesfulPurchase.gameObject.activeSelf);

            ui.store.Open();
            // Crystal packs are requested from StoreService by product id instead of costing
            // crystals.
            ui.store.crystals24.onClick.Invoke();
            Assert.Equal(new[] { "timecrystals24" }, StoreService.requested);
            game.gameData.crystals = 5;
            // ProductionBoost leaves the crystal count unchanged.
            game.BuyBooster(BoosterType.ProductionBoost);
            Assert.Equal(5, (int)game.gameData.crystals);
        }

        [Fact]
        public void EachBoosterGivesItsEffect()
        {
            GameControl game = Play.Start();
            Map map = game.map;
            // Activates every booster from TimeCrystal through TimeCrystals100, which relies on
            // those enum values being contiguous; with the starting crystals the total is 127.
            for (BoosterType b = BoosterType.TimeCrystal; b <= BoosterType.TimeCrystals100; b++) game.ActivateBooster(b);
            Assert.Equal(127, (int)game.gameData.crystals);
            // Each coin booster must add a multiple of the cashSession read just before it; Coins1
            // turns s into s + 1000 s.
            Pays(game, BoosterType.Coins1, s => s * 1000);
            Pays(game, BoosterType.Coins2, s => s * 2000 * 1000);
            Pays(game, BoosterType.Coins3, s => s * 3000 * 1000 * 1000);
            Pays(game, BoosterType.SpecialPack1, s => s * 1000 * 1000);
            // 0.123f is a float literal, so the expected value uses its widened double, which
            // differs slightly from 0.123; the exact Equal depends on that.
            Pays(game, BoosterType.CoinsAssist, s => s * 0.123f);
            // These coin boosters raised the crystals from 127 to 131.
            Assert.Equal(131, (int)game.gameData.crystals);

            // Computed from cash before the reset: cash divided by TechGoldCost, rounded up.
            // ResetKeep must grant that many tech points, add one key and count one reset.
            double tech = Math.Ceiling(map.cash / map.mapValues.TechGoldCost);
            int keys = map.keys;
            game.ActivateBooster(BoosterType.ResetKeep);
            Assert.Equal(tech, (double)game.gameData.techPoints);
            Assert.Equal(keys + 1, (int)map.keys);
            Assert.Equal(1, map.resets);

            Tile tile = map.idTiles.Values.First(t => t.hasAccess && !t.hasBuilding && t.resource.deposits > 0);
            long deposits = tile.resource.deposits;
            // Empties the tile; InstaReplenish on the selected tile must restore the original
            // deposits.
            tile.DepleteResource((int)deposits);
            game.OnSelectTile(tile);
            game.ActivateBooster(BoosterType.InstaReplenish);
            Assert.Equal(deposits, tile.resource.deposits);

            game.BuyBooster(BoosterType.ChangeTile);
            // After ChangeTile is bought, selecting the tile through the camera opens the resource
            // picker; choosing another raw material changes the tile and costs one crystal, 131 to
            // 130.
            game.touchCamera.tileSelected(tile);
            ResourceType other = map.mapValues.rawMaterials.First(r => r != tile.resource.type);
            game.uiGame.changeResource.gameObject.GetComponentsInChildren<UIResourceType>().First(c => c.type == other).button.onClick.Invoke();
            Assert.Equal(other, tile.resource.type);
            Assert.Equal(130, (int)game.gameData.crystals);

            Metropolis city = (Metropolis)Play.Tile(0, 0).building;
            int level = city.level;
            // The city is put into upgrading before InstaUpgrade, which must raise its level by
            // one.
            city.upgrading = true;
            game.OnSelectTile(city.tile);
            game.ActivateBooster(BoosterType.InstaUpgrade);
            Assert.Equal(level + 1, city.level);

            game.ActivateBooster(BoosterType.DoubleProduction24);
            Assert.Equal(86640, (double)game.gameData.boostTVTime);
        }

        /// <summary>
        /// Reads cashSession, activates the booster and expects the old value plus coins(old
        /// value).
        /// </summary>
        static void Pays(GameControl game, BoosterType booster, Func<double, double> coins)
        {
            double s = game.map.cashSession;
            game.ActivateBooster(booster);
            Assert.Equal(s + coins(s), (double)game.map.cashSession);
        }

        [Fact]
        public void DailyRewardCountsDaysInARow()
        {
            DateTime day = new DateTime(2030, 1, 10);
            // The lambda captures the local day, so each later AddDays takes effect at the next
            // start.
            GameServer.today = () => day;
            string folder = Play.NewFolder();
            // A folder's first start shows no daily reward; the second start on the same day shows
            // reward 1.
            Assert.False(Play.Start(folder).uiGame.dailyReward.gameObject.activeSelf);

            GameControl game = Play.Start(folder);
            UIDailyReward panel = game.uiGame.dailyReward;
            double s = game.map.cashSession;
            Assert.Equal("1", panel.currentReward.title.text);
            Assert.Equal(Formater.FormatNumber(s * 0.123f, true), panel.currentReward.desc.text);
            // Collecting pays 0.123f of cashSession, and another start on the same day hides the
            // panel.
            panel.Collect.onClick.Invoke();
            Assert.Equal(s + s * 0.123f, (double)game.map.cashSession);
            Assert.False(Play.Start(folder).uiGame.dailyReward.gameObject.activeSelf);

            day = day.AddDays(1);
            // One day later the streak is at 2, day 1 reads Collected! and day 3 shows its amount.
            panel = Play.Start(folder).uiGame.dailyReward;
            Assert.Equal("2", panel.currentReward.title.text);
            Assert.Equal("Collected!", panel.rewards.Single(r => r.title.text == "1").desc.text);
            Assert.Equal("x 1", panel.rewards.Single(r => r.title.text == "3").desc.text);

            // Two days later the streak has broken and starts again at 1.
            day = day.AddDays(2);
            Assert.Equal("1", Play.Start(folder).uiGame.dailyReward.currentReward.title.text);
            // Puts the real date back for later tests.
            GameServer.today = () => DateTime.Today;
        }

        [Fact]
        public void DayEightColaIsKeptAtTheNextStartAndPaysAReplenish()
        {
            DateTime day = new DateTime(2030, 1, 10);
            GameServer.today = () => day;
            string folder = Play.NewFolder();
            // This first start only creates the save, since a folder's first start shows no
            // reward.
            GameControl game = Play.Start(folder);
            // Eight starts on consecutive days, each collecting; the day advances after each
            // collect.
            for (int i = 0; i < 8; i++, day = day.AddDays(1))
            {
                game = Play.Start(folder);
                game.map.lastTimeStamp = DateTime.Now.AddSeconds(-6);
                game.uiGame.dailyReward.Collect.onClick.Invoke();
            }
            GameServer.today = () => DateTime.Today;
            // After eight collected days the cola count is 10, and it survives a restart.
            Assert.Equal(10, game.gameData.cola);
            game = Play.Start(folder);
            Assert.Equal(10, game.gameData.cola);
            Tile tile = game.map.idTiles.Values.First(t => t.hasAccess && t.resource.deposits > 0);
            tile.DepleteResource((int)tile.resource.deposits);
            game.OnSelectTile(tile);
            // Replenishing the depleted selected tile spends 5 cola and refills its deposits.
            game.uiGame.controls.replenish.onClick.Invoke();
            Assert.Equal(5, game.gameData.cola);
            Assert.True(tile.resource.deposits > 0);
        }

        [Fact]
        public void ZeppelinDropsACrateOfCash()
        {
            GameControl game = Play.Start();
            // Hidden after 58 frames; after the 59th, a tap at the screen centre opens the crate
            // overlay on the next frame.
            Play.Frames(58);
            Assert.False(game.hexMap.zeppelin.visible);
            Play.Frames(1);
            Engine.Tap(new Vector2(Screen.width / 2, Screen.height / 2));
            Play.Frames(1);
            Assert.True(game.uiGame.taskOverlays.ZeppelinCrate.gameObject.activeSelf);
            double s = game.map.cashSession;
            // Two frames later the crate has paid 0.08f of the cashSession read before, and the
            // reward label shows that amount.
            Play.Frames(2);
            Assert.Equal(s + s * 0.08f, (double)game.map.cashSession);
            Assert.Equal(Formater.FormatNumber(s * 0.08f, true), game.uiGame.zeppelinReward.label.text);
            Assert.True(game.uiGame.zeppelinReward.gameObject.activeSelf);
            // Showing the Crate overlay type brings up the same ZeppelinCrate object.
            game.uiGame.taskOverlays.Show(TaskOverlayType.Crate);
            Assert.True(game.uiGame.taskOverlays.ZeppelinCrate.gameObject.activeSelf);
        }

        [Fact]
        public void OptionsKeepMutesAndStartANewGame()
        {
            string folder = Play.NewFolder();
            GameControl game = Play.Start(folder);
            UIOptions options = game.uiGame.options;
            options.Open();
            // lastSound is static; clearing it shows whether PlayFantastic plays anything.
            SoundManager.lastSound = null;
            game.PlayFantastic();
            Assert.Equal("fantastic", SoundManager.lastSound);
            // Turning both toggles on mutes effects and music after one frame, so nothing is
            // recorded.
            options.toggleSFX.isOn = options.toggleMusic.isOn = true;
            Play.Frames(1);
            SoundManager.lastSound = SoundManager.lastMusic = null;
            game.PlayFantastic();
            Assert.Null(SoundManager.lastSound);

            // The mutes persist: the restarted game plays no music and both toggles are still on.
            game = Play.Start(folder);
            Assert.Null(SoundManager.lastMusic);
            options = game.uiGame.options;
            options.Open();
            Assert.True(options.toggleSFX.isOn && options.toggleMusic.isOn);
            Assert.StartsWith("Resets: 0\n", options.Stats.text);
            Assert.EndsWith("Cash Session:" + Formater.FormatNumber(game.map.cashSession, true), options.Stats.text);

            foreach (PressHandler link in new[] { options.Contact, options.Twitter, options.FB }) link.Press();
            Assert.Equal(3, Application.openedURLs.Count);

            Map old = game.map;
            // New game asks first: the map is replaced only after confirm.
            options.NewGame.onClick.Invoke();
            Assert.Same(old, game.map);
            options.newGameConfirm.confirm.onClick.Invoke();
            Assert.NotSame(old, game.map);
        }

        [Fact]
        public void HelpShowsOnePageAndOpenToggles()
        {
            GameControl game = Play.Start();
            UIHelp help = game.uiGame.help;
            // Closes the tasks window open at start, so Escape reaches only the windows the test
            // opens.
            game.uiGame.tasks.CloseWindow();
            help.Open(HelpType.Cities);
            Assert.True(help.gameObject.activeSelf && help.PageCities.activeSelf);
            Assert.False(help.PageHints.activeSelf || help.PageHowToPlay.activeSelf);
            Escape();
            Assert.False(help.gameObject.activeSelf);
            help.Open(HelpType.Cities);
            help.Hints.isOn = true;
            Assert.True(help.PageHints.activeSelf);
            Assert.False(help.PageCities.activeSelf || help.PageHowToPlay.activeSelf);
            // Calling Open again, here with Progress, leaves the window closed.
            help.Open(HelpType.Progress);
            Assert.False(help.gameObject.activeSelf);
        }

        [Fact]
        public void EscapeClosesTheNewestWindowThenMinimizes()
        {
            GameControl game = Play.Start();
            PlatformServices.Device.minimizeRequested = false;
            game.uiGame.tasks.CloseWindow();
            game.OnSelectTile(game.map.idTiles.Values.First(t => t.hasAccess && !t.hasBuilding));
            // Tracks on the selected tile give the remove button something to delete.
            game.Create(BuildingType.Tracks);
            game.uiGame.store.Open();
            game.uiGame.controls.remove.onClick.Invoke();
            Assert.True(game.uiGame.deleteConfirm.gameObject.activeSelf);
            // Escape closes the newest window first, the delete prompt, then the store; only with
            // no window left does it request minimizing.
            Escape();
            Assert.False(game.uiGame.deleteConfirm.gameObject.activeSelf);
            Assert.True(game.uiGame.store.gameObject.activeSelf);
            Escape();
            Assert.False(game.uiGame.store.gameObject.activeSelf);
            Assert.False(PlatformServices.Device.minimizeRequested);
            Escape();
            Assert.True(PlatformServices.Device.minimizeRequested);
        }

        [Fact]
        public void TvBoostButtonOpensTheStoreAsAWindow()
        {
            GameControl game = Play.Start();
            game.uiGame.tasks.CloseWindow();
            game.uiGame.tvBoost.OpenTV.onClick.Invoke();
            Assert.True(game.uiGame.store.gameObject.activeSelf);
            Escape();
            Assert.False(game.uiGame.store.gameObject.activeSelf);
        }

        static void Escape()
        {
            // The key press is handled during the next frame.
            Engine.PressKey(KeyCode.Escape);
            Play.Frames(1);
        }
    }
}
