/*
 * Shows the selected tile and the actions that fit it. Show stores the tile, picks the visible
 * buttons from the building's class or type, and fills the texts at once; TickUpdate then
 * refreshes texts, affordability and the visible station and train panels. Handlers fetch the
 * building again through Selected at click time and check its class before calling
 * GameControl.game, so a building of the wrong kind makes them do nothing. Clear forgets the tile;
 * Hide also deactivates the panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.industry;
using meldenex.industry.transport;
using meldenex.ui.components;
using meldenex.utils;

namespace meldenex.ui.panels
{
    /// <summary>
    /// The selected tile: what stands on it (name, level, upgrade cost, storage) and the actions
    /// that fit it. A free tile with access can be built on; a station lists its trains.
    /// </summary>
    public class UIControls : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI level;
        public TextMeshProUGUI cost;
        public TextMeshProUGUI info;

        public Button create;
        public Button station;
        public Button tracks;
        public Button upgrade;
        public Button storage;
        public Button modeStore;
        public Button modeSell;
        public Button modeOff;
        public Button craftingStorage1;
        public Button craftingStorage2;
        public Button remove;
        public Button unlock;
        public Button boost;
        public Button newTrain;
        public Button launch;
        public Button replenish;
        public Button rename;
        public UIRenameBuilding renameBuilding;

        public UIStation stationView;
        public UITrainPanel train;

        public Tile tile;

        void Awake()
        {
            // Handlers read tile when clicked, so these one-time bindings follow whatever tile
            // Show last received.
            create.onClick.AddListener(() => GameControl.game.uiGame.OpenCreate());
            station.onClick.AddListener(() => Build(BuildingType.Station));
            tracks.onClick.AddListener(() => Build(BuildingType.Tracks));
            upgrade.onClick.AddListener(() => { if (Selected() != null) GameControl.game.UpdateBuilding(Selected()); });
            storage.onClick.AddListener(() => { if (Selected() is ExtractorBuilding) GameControl.game.UpdateStorage(Selected() as ExtractorBuilding); });
            modeStore.onClick.AddListener(() => Mode(BuildingMode.Store));
            modeSell.onClick.AddListener(() => Mode(BuildingMode.Sell));
            modeOff.onClick.AddListener(() => Mode(BuildingMode.Off));
            craftingStorage1.onClick.AddListener(() => { if (Selected() is FactoryBuilding) GameControl.game.UpdateCraftingStorage1(Selected() as FactoryBuilding); });
            craftingStorage2.onClick.AddListener(() => { if (Selected() is FactoryBuilding) GameControl.game.UpdateCraftingStorage2(Selected() as FactoryBuilding); });
            remove.onClick.AddListener(() => { if (Selected() != null) GameControl.game.ConfirmDeleteBuilding(); });
            unlock.onClick.AddListener(() => { if (Selected() is UnlockBuilding) GameControl.game.UnlockArea(Selected() as UnlockBuilding); });
            boost.onClick.AddListener(() => { if (Selected() is Metropolis) GameControl.game.BoostMetropolis(Selected() as Metropolis); });
            launch.onClick.AddListener(Launch);
            replenish.onClick.AddListener(() => { if (tile != null) GameControl.game.ReplenishDeposits(tile); });
            newTrain.onClick.AddListener(OnNewTrain);
            rename.onClick.AddListener(OpenRename);
            // OnRenamed runs when the rename dialog confirms, taking the text typed into its
            // newName field.
            renameBuilding.confirmed += OnRenamed;
            train.gameObject.SetActive(false);
            renameBuilding.gameObject.SetActive(false);
        }

        void OpenRename()
        {
            renameBuilding.gameObject.SetActive(true);
            renameBuilding.Open(GameControl.game.GetBuildingName());
        }

        void OnRenamed()
        {
            GameControl.game.SetBuildingName(renameBuilding.newName.text);
            renameBuilding.gameObject.SetActive(false);
        }

        Building Selected()
        {
            // Null when no tile is selected or the tile holds no building; hasBuilding is checked
            // first, so the building field of an empty tile is never returned.
            return tile != null && tile.hasBuilding ? tile.building : null;
        }

        void Mode(BuildingMode mode)
        {
            if (Selected() is ExtractorBuilding) GameControl.game.UpdateBuildingMode(Selected() as ExtractorBuilding, mode);
        }

        void Build(BuildingType type)
        {
            // The same test that makes free true in Show, so a stale click on a tile that has
            // since been built on does nothing.
            if (tile != null && !tile.hasBuilding && tile.hasAccess)
                GameControl.game.Create(type);
        }

        void Launch()
        {
            LaunchPad pad = Selected() as LaunchPad;
            if (pad == null) return;
            // TimeSpan.Days counts whole days: a launch 23 hours ago gives 0 and no reset panel,
            // 30 hours ago gives 1; LaunchRockets runs either way.
            if (pad.rockets > 0 && (System.DateTime.Now - pad.lastLaunch).Days >= 1)
                GameControl.game.uiGame.resetPanel.Open(pad);
            GameControl.game.LaunchRockets(pad);
        }

        void OnNewTrain()
        {
            TrainStation trainStation = Selected() as TrainStation;
            if (trainStation == null) return;
            Train created = GameControl.game.CreateTrain(trainStation);
            // When the game creates no train, nothing else changes; otherwise the train goes on
            // the map, the station list is redrawn to include it and the editor opens on it.
            if (created == null) return;
            GameControl.game.AddMapTrain(created);
            stationView.Setup(trainStation);
            train.Setup(created);
        }

        public void Show(Tile tile)
        {
            // Compared before this.tile is replaced, so the train editor closes only when a
            // different tile is shown; showing the same tile again keeps it open.
            if (tile != this.tile) train.gameObject.SetActive(false);
            this.tile = tile;
            gameObject.SetActive(true);
            Building selected = Selected();
            bool free = selected == null && tile.hasAccess;
            // A Metropolis gets none of the upgrade, storage or mode buttons even when it counts
            // as an ExtractorBuilding; it gets boost instead.
            bool producer = selected is ExtractorBuilding && !(selected is Metropolis);
            bool factory = selected != null && selected.type == BuildingType.Factory;
            create.gameObject.SetActive(free);
            station.gameObject.SetActive(free);
            tracks.gameObject.SetActive(free);
            upgrade.gameObject.SetActive(producer);
            storage.gameObject.SetActive(producer);
            modeStore.gameObject.SetActive(producer);
            modeSell.gameObject.SetActive(producer);
            modeOff.gameObject.SetActive(producer);
            craftingStorage1.gameObject.SetActive(factory);
            craftingStorage2.gameObject.SetActive(factory);
            // Metropolis and Unlock buildings can't be removed, and Unlock buildings can't be
            // renamed either.
            remove.gameObject.SetActive(selected != null && selected.type != BuildingType.Metropolis && selected.type != BuildingType.Unlock);
            rename.gameObject.SetActive(selected != null && selected.type != BuildingType.Unlock);
            unlock.gameObject.SetActive(selected is UnlockBuilding);
            boost.gameObject.SetActive(selected is Metropolis);
            newTrain.gameObject.SetActive(selected is TrainStation);
            launch.gameObject.SetActive(selected is LaunchPad);
            stationView.gameObject.SetActive(selected is TrainStation);
            if (selected is TrainStation) stationView.Setup(selected as TrainStation);
            // Fills the texts now instead of waiting for the next tick.
            TickUpdate();
        }

        public void TickUpdate()
        {
            // Before any Show, or after Clear, there is nothing to refresh.
            if (tile == null) return;
            // Checked every tick since depletion can change while the panel is open, with or
            // without a building on the tile.
            replenish.gameObject.SetActive(tile.resource != null && tile.resource.depleted);
            Building selected = Selected();
            if (selected == null)
            {
                // Empty tile: the title is the resource name when there is one, and info says
                // Locked when the tile has no access.
                title.text = tile.resource != null ? TypeUtil.GetTypeString(tile.resource.type.ToString()) : string.Empty;
                level.text = string.Empty;
                cost.text = string.Empty;
                info.text = tile.hasAccess ? string.Empty : "Locked";
                return;
            }
            title.text = selected.name;
            level.text = "Level " + selected.level;
            cost.text = Formater.FormatNumber(selected.updateCost, true);
            // Rechecked every tick, so the button turns on as soon as cash reaches the cost.
            upgrade.interactable = GameControl.game.map.cash >= selected.updateCost;
            ExtractorBuilding producer = selected as ExtractorBuilding;
            // Only extractors show storage, as stored / limit; other buildings get an empty info
            // line.
            info.text = producer != null ? "Storage " + Formater.FormatNumber(producer.storage.stored, true) + " / " + Formater.FormatNumber(producer.storage.limit, true) : string.Empty;
            if (stationView.gameObject.activeSelf) stationView.TickUpdate();
            if (train.gameObject.activeSelf) train.TickUpdate();
        }

        public void Clear()
        {
            tile = null;
            title.text = string.Empty;
            level.text = string.Empty;
            cost.text = string.Empty;
            info.text = string.Empty;
            // Buttons, the train editor and the active state are left as they are; Hide
            // deactivates the panel after this.
            stationView.Clear();
        }

        public void Hide()
        {
            Clear();
            gameObject.SetActive(false);
        }
    }
}
