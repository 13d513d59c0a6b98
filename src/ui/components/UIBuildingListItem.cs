/*
 * Rows of the recyclable building list. The base row keeps a building and its tile and fills the
 * title, level and detail texts on each TickUpdate. When selected, it moves the camera to the tile
 * and selects that tile. Each subclass supplies a typed Setup and builds the detail line in Info.
 * The train row differs: it follows a train rather than a building and takes its tile from
 * wherever the train currently is.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.data.location;
using meldenex.industry;
using meldenex.industry.transport;
using meldenex.map;
using meldenex.utils;

namespace meldenex.ui.components
{
    /// <summary>
    /// Row of the building list: name, level and a line of detail; its button selects the tile
    /// and moves the camera there.
    /// </summary>
    public class UIBuildingListItem : RecyclableListView.RecyclableListItemBase
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI level;
        public TextMeshProUGUI info;
        public Button select;

        protected Building target;
        protected Tile tile;

        void Awake()
        {
            select.onClick.AddListener(OnSelect);
        }

        protected void Show(Building target)
        {
            // The target must be set before TickUpdate, which does nothing without one.
            this.target = target;
            tile = target.tile;
            TickUpdate();
        }

        public virtual void TickUpdate()
        {
            // A cleared row keeps its last texts.
            if (target == null) return;
            title.text = target.name;
            level.text = "Level " + target.level;
            info.text = Info();
        }

        /// <summary>
        /// Called only from TickUpdate after the target check, so overrides can assume a target.
        /// </summary>
        protected virtual string Info()
        {
            return string.Empty;
        }

        public override void Clear()
        {
            // Dropping both references stops a recycled row from selecting its old tile.
            target = null;
            tile = null;
        }

        void OnSelect()
        {
            if (tile == null || GameControl.game == null) return;
            // The camera moves before the tile is selected.
            GameControl.game.touchCamera.MoveCameraTo(HexTile.Position(tile.coords), true);
            GameControl.game.OnSelectTile(tile);
        }
    }

    public class UIBuildingListCity : UIBuildingListItem
    {
        public void Setup(Metropolis metropolis)
        {
            Show(metropolis);
        }

        protected override string Info()
        {
            Metropolis city = target as Metropolis;
            return "Friendliness " + city.friendliness + ", tech boost " + city.techBoost;
        }
    }

    public class UIBuildingListExtractorItem : UIBuildingListItem
    {
        public void Setup(ExtractorBuilding extractor)
        {
            Show(extractor);
        }

        protected override string Info()
        {
            ExtractorBuilding extractor = target as ExtractorBuilding;
            return TypeUtil.GetTypeString(extractor.resource.type.ToString()) + " " + Formater.FormatNumber(extractor.storage.stored, true) + " / " + Formater.FormatNumber(extractor.storage.limit, true);
        }
    }

    public class UIBuildingListFactoryItem : UIBuildingListItem
    {
        public void Setup(FactoryBuilding factory)
        {
            Show(factory);
        }

        protected override string Info()
        {
            FactoryBuilding factory = target as FactoryBuilding;
            return TypeUtil.GetTypeString(factory.resource.type.ToString()) + " " + Formater.FormatNumber(factory.storage.stored, true);
        }
    }

    public class UIBuildingListStation : UIBuildingListItem
    {
        public void Setup(TrainStation station)
        {
            Show(station);
        }

        protected override string Info()
        {
            return (target as TrainStation).trains.Count + " trains";
        }
    }

    public class UIBuildingListTrainItem : UIBuildingListItem
    {
        public Train train;

        public void Setup(Train train)
        {
            this.train = train;
            TickUpdate();
        }

        public override void TickUpdate()
        {
            if (train == null) return;
            // The tile follows the train on every tick, so selecting the row goes to where the
            // train is now.
            tile = train.currentTile;
            title.text = train.name;
            level.text = "Level " + train.level;
            info.text = train.route.Count + " stops, " + Formater.FormatNumber(train.weight, true) + " / " + Formater.FormatNumber(train.weightLimit, true);
        }

        public override void Clear()
        {
            // The base call clears the tile. Dropping the train as well makes TickUpdate stop.
            base.Clear();
            train = null;
        }
    }
}
