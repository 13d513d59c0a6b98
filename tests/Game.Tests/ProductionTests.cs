/*
 * Checks extractor and factory production through the same paths a player uses: taps routed
 * through Engine.Tap at a tile's screen position, rows of the create panel, control-bar buttons
 * and direct GameControl calls. Play.Frames advances one-second ticks between steps. All helpers
 * reach the game through the static G, so they act on whichever game the last Play.Start built.
 * Free picks an accessible empty tile whose neighbours are all empty, which keeps other buildings
 * from feeding or draining the one under test. Build returns null when creation fails.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.industry;
using meldenex.industry.cards.effects;
using meldenex.industry.buildings;
using meldenex.industry.equipment;
using meldenex.map;
using meldenex.ui.components;
using meldenex.ui.panels;
using R = meldenex.data.ResourceType;
using static meldenex.data.BuildingMode;

namespace Game.Tests
{
    public class ProductionTests
    {
        /// <summary>
        /// Read on every use, so after Play.Start or ResetGame it refers to the new game.
        /// </summary>
        static GameControl G => GameControl.game;

        /// <summary>
        /// Checks all six directions and drops the null neighbours at the map edge.
        /// </summary>
        static Tile[] Around(Tile t) => Enumerable.Range(0, 6).Select(d => G.map.Neighboor(t, (Direction)d)).Where(n => n != null).ToArray();

        static bool Alone(Tile t) => t.hasAccess && !t.hasBuilding && Around(t).All(n => !n.hasBuilding);

        /// <summary>
        /// First throws InvalidOperationException if no isolated tile of that resource exists.
        /// </summary>
        static Tile Free(R type) => G.map.idTiles.Values.First(t => Alone(t) && t.resource.type == type);

        static void Tap(Tile tile)
        {
            // The tap goes through the camera's projection of the hex centre, so it exercises
            // input hit-testing rather than OnSelectTile. One frame lets the game handle it.
            Engine.Tap(G.touchCamera.WorldToScreen(HexTile.Position(tile.coords)));
            Play.Frames(1);
        }

        static ExtractorBuilding Build(Tile tile, BuildingType kind = BuildingType.Extractor, R type = R.NULL)
        {
            G.OnSelectTile(tile);
            G.Create(kind, type);
            // The as cast gives null when nothing was built; factories come through as well, which
            // the crafting-storage test relies on when it casts the result.
            return tile.building as ExtractorBuilding;
        }

        static UICreateBuildingType Row(R type)
        {
            G.uiGame.controls.create.onClick.Invoke();
            // Each call reopens the create panel. The result is null when the panel offers no row
            // for that resource, for example before it is unlocked.
            return G.uiGame.createBuilding.VList.gameObject.GetComponentsInChildren<UICreateBuildingType>().FirstOrDefault(r => r.type == type);
        }

        [Fact]
        public void TappedTileGetsAnExtractorThatEarns()
        {
            Play.Start();
            Tile tile = Free(R.Wood);
            Tap(tile);
            Assert.True(G.hexMap.GetView(tile).selected);
            double cash = G.map.cash, first = Row(R.Wood).baseCost;
            Row(R.Wood).button.onClick.Invoke();
            // The first extractor costs exactly the wood row's baseCost.
            Assert.Equal(cash - first, (double)G.map.cash);
            Play.Frames(45);
            Assert.True(G.map.moneyPS > 0);
            G.OnSelectTile(Free(R.Wood));
            // A second extractor of the same kind is priced higher, and that higher price is what
            // Create charges.
            double second = Row(R.Wood).baseCost;
            cash = G.map.cash;
            G.Create(BuildingType.Extractor);
            Assert.True(second > first);
            Assert.Equal(cash - second, (double)G.map.cash);
            G.map.cash = 100;
            // With only 100 cash, creation fails: Build returns null and no cash is taken.
            Assert.Null(Build(Free(R.Wood)));
            Assert.Equal(100, (double)G.map.cash);
        }

        [Fact]
        public void DepletedExtractorStopsUntilColaRefillsIt()
        {
            Play.Start();
            Tile tile = Free(R.Wood);
            // Only 12 deposits, so the extractor runs dry within three frames; after that its
            // storage stops changing.
            tile.resource.deposits = 12;
            ExtractorBuilding wood = Build(tile);
            Play.Frames(3);
            long stored = wood.storage.stored;
            Play.Frames(2);
            Assert.Equal(stored, wood.storage.stored);
            Assert.True(G.uiGame.controls.replenish.gameObject.activeSelf);
            // 4 cola is refused with a cola alert, and the warning stays red. 5 is accepted and
            // spent in full, which puts the refill price at 5.
            G.gameData.cola = 4;
            G.uiGame.controls.replenish.onClick.Invoke();
            Assert.Contains("cola", G.uiGame.alert.label.text);
            Assert.Equal(WarningType.Red, wood.warningType);
            G.gameData.cola = 5;
            G.uiGame.controls.replenish.onClick.Invoke();
            Assert.Equal(0, G.gameData.cola);
            // The warning clears, and the replenish button hides, only on the next frame.
            Play.Frames(1);
            Assert.Equal(WarningType.None, wood.warningType);
            Assert.False(G.uiGame.controls.replenish.gameObject.activeSelf);
            Assert.True(wood.storage.stored > stored);
        }

        [Fact]
        public void ModeButtonsStoreSellAndStopTheSelectedExtractor()
        {
            Play.Start();
            Tile tile = Free(R.Wood);
            Tap(tile);
            ExtractorBuilding wood = Build(tile);
            UIControls ui = G.uiGame.controls;
            // The crafting-storage buttons stay hidden for a plain extractor.
            Assert.False(ui.craftingStorage1.gameObject.activeSelf);
            ui.modeSell.onClick.Invoke();
            Play.Frames(1);
            // In sell mode each tick empties storage into income.
            Assert.Equal(0, wood.storage.stored);
            Assert.True(G.map.moneyPS > 0);
            ui.modeStore.onClick.Invoke();
            Play.Frames(1);
            // In store mode output goes to storage, so nothing is earned.
            Assert.Equal(0, G.map.moneyPS);
            // Storage was empty after selling, so one frame stores one tick of output. limit
            // divided by that, plus one, is enough frames to fill it; for example 100 / 10 + 1 =
            // 11. Once storage is full, income resumes.
            Play.Frames((int)(wood.storage.limit / wood.storage.stored) + 1);
            Assert.True(G.map.moneyPS > 0);
            ui.modeOff.onClick.Invoke();
            // Off mode flags a warning on the tile's hex view, and the following frame draws no
            // deposits.
            Assert.True(G.hexMap.GetView(wood.tile).warning);
            long deposits = wood.tile.resource.deposits;
            Play.Frames(1);
            Assert.Equal(0, G.map.moneyPS);
            Assert.Equal(deposits, wood.tile.resource.deposits);
        }

        [Fact]
        public void FactoryBesideItsIngredientsCraftsAndEarns()
        {
            Play.Start();
            Build(Free(R.Wood));
            // The factory tile and at least two of its neighbours are isolated, so the ingredient
            // extractors touch nothing else.
            Tile tile = G.map.idTiles.Values.First(t => Alone(t) && Around(t).Count(Alone) > 1);
            Tile[] near = Around(tile).Where(Alone).ToArray();
            // Both neighbours are re-typed to coal and iron, so the steel factory gets one of each
            // ingredient beside it.
            G.map.mapValues.SetBaseResource(near[0], R.Coal);
            G.map.mapValues.SetBaseResource(near[1], R.Iron);
            Build(near[0]);
            Build(near[1]);
            G.OnSelectTile(tile);
            Row(R.Steel).button.onClick.Invoke();
            FactoryBuilding steel = Assert.IsType<FactoryBuilding>(tile.building);
            G.uiGame.controls.modeSell.onClick.Invoke();
            Play.Frames(3);
            Assert.True(steel.management.lastMoneyPS > 0);
            ExtractorBuilding coal = (ExtractorBuilding)near[0].building;
            // With the coal extractor off, its storage changes only through the factory pulling
            // from it.
            G.UpdateBuildingMode(coal, Off);
            steel.factoryStorages[R.Coal].SetLevel(40);
            // At ingredient storage level 40 a single frame pulls the whole 16777219.
            coal.storage.stored = 16777219;
            Play.Frames(1);
            Assert.Equal(0, coal.storage.stored);
            steel.factoryStorages[R.Coal].SetLevel(46);
            // This stock is above int.MaxValue. At level 46 the frame must still pull some of it,
            // so the amount shrinks.
            coal.storage.stored = 20000000000;
            Play.Frames(1);
            Assert.True(coal.storage.stored < 20000000000);
        }

        [Fact]
        public void UpgradesChargeForOneOrAMultipleOfTheLevel()
        {
            Play.Start();
            Map map = G.map;
            ExtractorBuilding wood = Build(Free(R.Wood));
            double cash = map.cash, cost = wood.updateCost;
            G.uiGame.controls.upgrade.onClick.Invoke();
            // The upgrade button charges the extractor's updateCost once.
            Assert.Equal(cash - cost, (double)map.cash);
            G.SetBuyAmount(-2);
            // updateCost is read after SetBuyAmount(-2), so it already prices the multi-level
            // purchase shown in the cost label.
            Assert.Equal(Formater.FormatNumber(wood.updateCost, true), G.uiGame.controls.cost.text);
            cash = map.cash - wood.updateCost - wood.storage.updateCost;
            G.UpdateBuilding(wood);
            G.uiGame.controls.storage.onClick.Invoke();
            // After the upgrade and storage buttons in this mode, the test expects extractor level
            // 6, storage level 3, and the two updateCost values charged.
            Assert.Equal((6, 3, cash), (wood.level, wood.storage.level, (double)map.cash));
            G.CreateMap(MapAreaType.Mars);
            G.ChangeMap(MapAreaType.Mars);
            G.SetBuyAmount(1);
            ExtractorBuilding regolith = Build(Free(R.Regolith));
            // On Mars upgrades are paid in specialCash. With none, the regolith extractor stays at
            // level 1.
            G.UpdateBuilding(regolith);
            Assert.Equal(1, regolith.level);
            G.map.specialCash = 3;
            // With 3 specialCash, one level costs 1 and leaves 2.
            G.UpdateBuilding(regolith);
            Assert.Equal((2, 2.0), (regolith.level, (double)G.map.specialCash));
            G.SetBuyAmount(-1);
            // With buy amount -1 the remaining 2 buy two levels, taking the extractor from 2 to 4.
            // The next call then has nothing to spend.
            G.UpdateBuilding(regolith);
            Assert.Equal((4, 0.0), (regolith.level, (double)G.map.specialCash));
            G.UpdateBuilding(regolith);
            Assert.Equal(4, regolith.level);
        }

        [Fact]
        public void CraftingStorageButtonsRaiseAFactorysIngredientStorage()
        {
            Play.Start();
            FactoryBuilding steel = (FactoryBuilding)Build(Free(R.Coal), BuildingType.Factory, R.Steel);
            UIControls ui = G.uiGame.controls;
            // craftingStorage1 raises the iron storage; craftingStorage2 raises the coal one.
            Storage first = steel.factoryStorages[R.Iron];
            foreach (int amount in new[] { 1, 10 })
            {
                G.SetBuyAmount(amount);
                // updateCost is read after SetBuyAmount, so for an amount of 10 it is the price of
                // ten levels.
                double cash = G.map.cash, cost = first.updateCost;
                int level = first.level;
                ui.craftingStorage1.onClick.Invoke();
                Assert.Equal((level + amount, cash - cost), (first.level, (double)G.map.cash));
            }
            G.map.cash = 10;
            // With 10 cash the coal storage upgrade fails: its level stays 1 and no cash is taken.
            ui.craftingStorage2.onClick.Invoke();
            Assert.Equal(1, steel.factoryStorages[R.Coal].level);
            Assert.Equal(10, (double)G.map.cash);
        }

        [Fact]
        public void CurrentTabRaisesTheTechLevelAndUnlocksTheNext()
        {
            Play.Start();
            Tile wood = Free(R.Wood);
            G.OnSelectTile(wood);
            // Coal is not offered until the first extractor raises the tech level to 2 and shows
            // Coal as the new unlock.
            Assert.Null(Row(R.Coal));
            Build(wood);
            Assert.Equal(2, G.map.techLevel);
            Assert.Equal("Coal", G.uiGame.techLevelUp.label2.text);
            Assert.Equal("1", G.uiGame.newTech.text);
            G.OnSelectTile(Free(R.Iron));
            Assert.NotNull(Row(R.Coal));
            Build(Free(R.Iron));
            // A second extractor leaves the tech level at 2.
            Assert.Equal(2, G.map.techLevel);
            G.ResetGame();
            // ResetGame leaves Wood as the only available resource.
            Assert.Equal(new[] { R.Wood }, G.map.mapValues.resourcesAvailable);
        }

        [Fact]
        public void DeleteAsksAndMassDeleteSparesCitiesAndMarkers()
        {
            Play.Start();
            Tile tile = Build(Free(R.Wood)).tile;
            // Remove only opens the confirmation; the building stays until confirm is pressed.
            G.uiGame.controls.remove.onClick.Invoke();
            Assert.True(tile.hasBuilding);
            G.uiGame.deleteConfirm.confirm.onClick.Invoke();
            Assert.False(tile.hasBuilding);
            // Rebuilds on the freed tile so the mass-delete part has a target there.
            Build(tile);
            Tile second = Build(Free(R.Wood)).tile, unlock = G.map.idTiles.Values.First(t => t.building is UnlockBuilding);
            var mass = G.uiGame.massDelete;
            mass.Open();
            mass.AutoDelete.isOn = true;
            // With AutoDelete on, a tap deletes the extractor at once, while the city at (0,0) and
            // the unlock marker survive.
            foreach (Tile t in new[] { tile, Play.Tile(0, 0), unlock }) Tap(t);
            Assert.False(tile.hasBuilding);
            Assert.IsType<Metropolis>(Play.Tile(0, 0).building);
            Assert.IsType<UnlockBuilding>(unlock.building);
            mass.AutoDelete.isOn = false;
            // With AutoDelete off, a tap only marks the building; the confirm button then deletes
            // it.
            Tap(second);
            Assert.True(second.hasBuilding);
            mass.deleteConfirm.confirm.onClick.Invoke();
            Assert.False(second.hasBuilding);
        }

        [Fact]
        public void RenameNeedsANameAndRenamesTheSelection()
        {
            Play.Start();
            ExtractorBuilding wood = Build(Free(R.Wood));
            var controls = G.uiGame.controls;
            var rename = controls.renameBuilding;
            controls.rename.onClick.Invoke();
            // The dialog opens with the current name. Setting the text raises onValueChanged,
            // which decides whether confirm is enabled, so an empty name disables it.
            Assert.Equal(wood.name, rename.newName.text);
            rename.newName.text = "";
            Assert.False(rename.confirm.interactable);
            rename.newName.text = "Sawmill";
            rename.confirm.onClick.Invoke();
            Assert.Equal("Sawmill", wood.name);
            // The new name reaches both the building and the control-bar title.
            Assert.Equal("Sawmill", controls.title.text);
        }

        [Fact]
        public void BuildingListTabsListTheirKind()
        {
            Play.Start();
            Map map = G.map;
            Build(Free(R.Wood));
            Build(Free(R.Coal), BuildingType.Factory, R.Steel);
            Tile stop = Free(R.Iron);
            Build(stop, BuildingType.Station);
            // A train on the station makes sure the Trains tab has an entry.
            G.CreateTrain((TrainStation)stop.building);
            var list = G.uiGame.buildingList;
            list.Open();
            // Tabs and names line up by index. Single throws unless each tab lists exactly one
            // item, which holds because one of each kind was created.
            var tabs = new[] { list.Cities, list.Extractors, list.Factories, list.Stations, list.Trains };
            string[] names = { map.metropolisBuildings[0].name, map.extractorsBuildings[0].name, map.factoryBuildings[0].name, map.trainStations[0].name, map.trains[0].name };
            for (int i = 0; i < 5; i++)
            {
                tabs[i].onClick.Invoke();
                Assert.Equal(names[i], ((UIBuildingListItem)list.RList.itemsList.Single()).title.text);
            }
        }

        [Fact]
        public void ChangingATilesResourceCostsACrystal()
        {
            Play.Start();
            Tile tile = Free(R.Wood);
            G.gameData.crystals = 1;
            // Two passes. With 1 crystal the tile turns Copper and the crystal is spent. With 0
            // the tile stays Wood and the store opens instead. Both passes leave 0 crystals.
            for (int crystals = 1; crystals >= 0; crystals--)
            {
                G.BuyBooster(BoosterType.ChangeTile);
                Tap(tile);
                G.uiGame.changeResource.VList.gameObject.GetComponentsInChildren<UIResourceType>().First(c => c.type == R.Copper).button.onClick.Invoke();
                Assert.Equal(crystals == 1 ? R.Copper : R.Wood, tile.resource.type);
                Assert.Equal(crystals == 0, G.uiGame.store.gameObject.activeSelf);
                Assert.Equal(0, (int)G.gameData.crystals);
                // Resets the tile to Wood so the second pass starts from the same resource.
                G.map.mapValues.SetBaseResource(tile, R.Wood);
            }
        }

        [Fact]
        public void CardChangesProductionPriceDepositAndStorage()
        {
            Play.Start();
            ExtractorBuilding wood = Build(Free(R.Wood));
            G.UpdateBuildingMode(wood, Sell);
            Play.Frames(1);
            long made = wood.lastTickProduced, deposits = wood.tile.resource.deposits;
            double money = wood.management.lastMoneyPS;
            // The card doubles production and triples the price. The first pass runs with it, the
            // second after RemoveCard.
            wood.management.AddCard(new Card(new CardEffect[] { new Production(2f), new SellPrice(3f), new UnlimitedDeposits(), new UnlimitedStorage() }));
            for (int card = 1; card >= 0; card--)
            {
                G.UpdateBuildingMode(wood, Sell);
                Play.Frames(1);
                // With the card (card = 1), output is 2×made, income is 6×money (2×3) and deposits
                // are untouched. Without it (card = 0), the base values return and one frame takes
                // made from deposits.
                Assert.Equal(((1 + card) * made, (1 + 5 * card) * money, deposits - (1 - card) * made), (wood.lastTickProduced, wood.management.lastMoneyPS, wood.tile.resource.deposits));
                G.UpdateBuildingMode(wood, Store);
                // Filling storage to its limit and running one frame lets storage exceed the limit
                // only while UnlimitedStorage is active.
                wood.storage.StoreAmount(wood.storage.limit);
                Play.Frames(1);
                Assert.Equal(card == 1, wood.storage.stored > wood.storage.limit);
                if (card == 1) wood.management.RemoveCard();
            }
        }
    }
}
