/*
 * Shows the player's cities, extractors, factories, stations or trains in a recycling scroll list,
 * one tab at a time. The list gets its rows through CreateItem and StoreItem. It fills them
 * through onItemLoaded, which looks up the map collection for the selected type by row index. Each
 * type has its own template and pool, so a reused row is always of the class its Setup cast
 * expects. SetItems clears the list while selectedType still names the old tab, so StoreItem puts
 * the outgoing rows back into their own pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.data;
using meldenex.ui.components;
using Random = UnityEngine.Random;

namespace meldenex.ui.panels
{
    public class UIBuildingList : UIVisible, RecyclableListView.IListItemPool
    {
        public GameObject CityTemplate;
        public GameObject ExtractorTemplate;
        public GameObject FacrtoryTemplate;
        public GameObject StationTemplate;
        public GameObject TrainTemplate;

        public Button Cities;
        public Button Extractors;
        public Button Factories;
        public Button Stations;
        public Button Trains;

        public RecyclableListView.RecyclableList RList;
        public Button Close;

        /// <summary>
        /// Picks the template, the pool and the map collection that every switch below uses. It
        /// starts as Extractor on each Awake.
        /// </summary>
        BuildingType selectedType;

        /// <summary>
        /// Idle rows, one pool per tab, matched to the templates in CreateItem. A row never moves
        /// from one pool to another.
        /// </summary>
        List<UIBuildingListItem> _poolC;
        List<UIBuildingListItem> _poolE;
        List<UIBuildingListItem> _poolF;
        List<UIBuildingListItem> _poolS;
        List<UIBuildingListItem> _poolT;

        public void Awake()
        {
            _poolC = new List<UIBuildingListItem>();
            _poolE = new List<UIBuildingListItem>();
            _poolF = new List<UIBuildingListItem>();
            _poolS = new List<UIBuildingListItem>();
            _poolT = new List<UIBuildingListItem>();

            Cities.onClick.AddListener(() => { SetItems(BuildingType.Metropolis); });
            Extractors.onClick.AddListener(() => { SetItems(BuildingType.Extractor); });
            Factories.onClick.AddListener(() => { SetItems(BuildingType.Factory); });
            Stations.onClick.AddListener(() => { SetItems(BuildingType.Station); });
            // The train tab is keyed by BuildingType.Tracks; every switch in this class uses that
            // value for train rows.
            Trains.onClick.AddListener(() => { SetItems(BuildingType.Tracks); });

            selectedType = BuildingType.Extractor;

            RList.onItemLoaded += OnItemLoaded;

            Close.onClick.AddListener(CloseWindow);
        }

        /// <summary>
        /// item.Index is the row's position in the selected map collection. The cast to the row
        /// subclass holds only because the row was built from that same type's template.
        /// </summary>
        void OnItemLoaded(RecyclableListView.RecyclableListItemBase item)
        {
            UIBuildingListItem row = item as UIBuildingListItem;
            switch (selectedType)
            {
                case BuildingType.Metropolis:
                    (row as UIBuildingListCity).Setup(GameControl.game.map.metropolisBuildings[item.Index]);
                    break;
                case BuildingType.Extractor:
                    (row as UIBuildingListExtractorItem).Setup(GameControl.game.map.extractorsBuildings[item.Index]);
                    break;
                case BuildingType.Factory:
                    (row as UIBuildingListFactoryItem).Setup(GameControl.game.map.factoryBuildings[item.Index]);
                    break;
                case BuildingType.Station:
                    (row as UIBuildingListStation).Setup(GameControl.game.map.trainStations[item.Index]);
                    break;
                case BuildingType.Tracks:
                    (row as UIBuildingListTrainItem).Setup(GameControl.game.map.trains[item.Index]);
                    break;
            }
        }

        /// <summary>
        /// Refreshes only the rows the list currently holds, walking from last to first.
        /// </summary>
        public void TickUpdate()
        {
            for (int i = RList.itemsList.Count - 1; i >= 0;i--) {
                (RList.itemsList[i] as UIBuildingListItem).TickUpdate();
            }
        }

        /// <summary>
        /// Works as a toggle: calling Open while the panel is visible closes it. Otherwise the rows
        /// are rebuilt from the map's current counts.
        /// </summary>
        public void Open()
        {
            if (gameObject.activeSelf)
            {
                CloseWindow();
                return;
            }
            gameObject.SetActive(true);
            UpdateItems();
            OpenWindow();
        }

        /// <summary>
        /// Clear has to run before selectedType changes, because StoreItem chooses the pool from
        /// selectedType.
        /// </summary>
        public void SetItems(BuildingType type)
        {
            Clear();
            selectedType = type;
            UpdateItems();
        }

        public void Clear()
        {
            RList.Clear();
        }

        /// <summary>
        /// Create receives only a count and this pool; each row's content is filled later in
        /// OnItemLoaded.
        /// </summary>
        void UpdateItems()
        {
            switch (selectedType)
            {
                case BuildingType.Metropolis:
                    RList.Create(GameControl.game.map.metropolisBuildings.Count, this);
                    break;
                case BuildingType.Extractor:
                    RList.Create(GameControl.game.map.extractorsBuildings.Count, this);
                    break;
                case BuildingType.Factory:
                    RList.Create(GameControl.game.map.factoryBuildings.Count, this);
                    break;
                case BuildingType.Station:
                    RList.Create(GameControl.game.map.trainStations.Count, this);
                    break;
                case BuildingType.Tracks:
                    RList.Create(GameControl.game.map.trains.Count, this);
                    break;
            }
        }

        /// <summary>
        /// Clearing on close lets the next Open start with an empty list built from fresh counts.
        /// </summary>
        public override void CloseWindow()
        {
            base.CloseWindow();
            Clear();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns null if selectedType matches none of the five cases.
        /// </summary>
        public RecyclableListView.RecyclableListItemBase CreateItem()
        {
            UIBuildingListItem item = null;
            switch (selectedType)
            {
                case BuildingType.Metropolis:
                    item = GetItem(_poolC, CityTemplate);
                    break;
                case BuildingType.Extractor:
                    item = GetItem(_poolE, ExtractorTemplate);
                    break;
                case BuildingType.Factory:
                    item = GetItem(_poolF, FacrtoryTemplate);
                    break;
                case BuildingType.Station:
                    item = GetItem(_poolS, StationTemplate);
                    break;
                case BuildingType.Tracks:
                    item = GetItem(_poolT, TrainTemplate);
                    break;
            }
            return item;
        }

        /// <summary>
        /// The row is reset before it is pooled, so a reused row starts empty.
        /// </summary>
        public void StoreItem(RecyclableListView.RecyclableListItemBase item)
        {
            item.Clear();
            switch (selectedType)
            {
                case BuildingType.Metropolis:
                    _poolC.Add(item as UIBuildingListItem);
                    break;
                case BuildingType.Extractor:
                    _poolE.Add(item as UIBuildingListItem);
                    break;
                case BuildingType.Factory:
                    _poolF.Add(item as UIBuildingListItem);
                    break;
                case BuildingType.Station:
                    _poolS.Add(item as UIBuildingListItem);
                    break;
                case BuildingType.Tracks:
                    _poolT.Add(item as UIBuildingListItem);
                    break;
            }
        }

        /// <summary>
        /// Reuses the row that has waited longest, at index 0. If the pool is empty, it creates a
        /// new row from the template, without a parent. The template must carry a
        /// UIBuildingListItem component, or the result is null.
        /// </summary>
        UIBuildingListItem GetItem(List<UIBuildingListItem> pool, GameObject template)
        {
            UIBuildingListItem item;
            if (pool.Count > 0)
            {
                item = pool[0];
                pool.RemoveAt(0);
                return item;
            }
            GameObject go = Instantiate(template);
            item = go.GetComponent<UIBuildingListItem>();
            return item;
        }
    }
}
