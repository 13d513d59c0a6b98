/*
 * Builds and refreshes a scrolling list of buildable rows, one per resource in the map's
 * resourcesAvailable, plus two fixed rows for a fabricator and a launch pad that show only when a
 * matching resource is listed. Resource rows are recycled through a private pool parked under a
 * hidden child object, and UpdateItems rebuilds the whole list each time OpenWindow runs.
 * TickUpdate passes the current cash to every shown row, using a count cached at the end of
 * UpdateItems, so it touches no listed rows until the list has been built. Tapping a row hides the
 * panel and passes the choice on, either through the resourceSelected delegate or straight to
 * GameControl.game.Create.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using DG.Tweening;
using TMPro;
using meldenex.ui.components;
using meldenex.utils;
using meldenex.control;
using meldenex.data;
using meldenex.resources;
using meldenex.tasks;
using meldenex.industry;
using meldenex.data.location;
using meldenex.ui.panels;

namespace meldenex.ui.panels
{
    public class UICreateBuildingPanel : UIVisible
    {
        /// <summary>
        /// Receives the resource type from a tapped resource row; OnResourceSelected forwards it
        /// only when something is subscribed.
        /// </summary>
        public UICreateBuildingType.ResourceSelected resourceSelected;

        public UI_ScrollRectOcclusion occlusion;
        public GameObject CellTemplate;
        public UICreateBuildingType CreateFabricator;
        public UICreateBuildingType CreateLauncher;

        public ScrollRect ItemsScroll;
        public VerticalLayoutGroup VList;
        public Button Close;

        /// <summary>
        /// _pool holds inactive rows ready for reuse; _items holds the rows currently listed, in
        /// display order.
        /// </summary>
        private List<UICreateBuildingType> _pool;
        private List<UICreateBuildingType> _items;
        /// <summary>
        /// Hidden parent for pooled rows, and for the fabricator and launcher rows while they are
        /// not shown, so they stay out of VList's layout.
        /// </summary>
        private GameObject _poolStorage;
        /// <summary>
        /// Loop counter and cached row count for TickUpdate; len is set only at the end of
        /// UpdateItems, so it matches _items after each rebuild.
        /// </summary>
        private int i;
        private int len;

        public void Awake()
        {
            _pool = new List<UICreateBuildingType>();
            _items = new List<UICreateBuildingType>();

            _poolStorage = new GameObject("PoolStorate");
            _poolStorage.transform.SetParent(transform, false);

            // The two fixed rows are wired once here and never enter _pool, so Clear and
            // ReturnSlot leave their handlers in place; they start parked in pool storage until
            // UpdateItems shows them.
            CreateFabricator.resourceSelected += OnCreateFabricator;
            CreateFabricator.type = ResourceType.NULL;
            CreateFabricator.transform.SetParent(_poolStorage.transform, false);

            CreateLauncher.resourceSelected += OnCreateLauncher;
            CreateLauncher.type = ResourceType.NULL;
            CreateLauncher.transform.SetParent(_poolStorage.transform, false);

            Close.onClick.AddListener(CloseWindow);
        }
        public override void OpenWindow()
        {
            base.OpenWindow();
            gameObject.SetActive(true);
            UpdateItems();
        }
        public override void CloseWindow()
        {
            gameObject.SetActive(false);
            base.CloseWindow();
        }
        public void TickUpdate()
        {
            // Cash is read once per tick, so every row receives the same value within one tick.
            double money = GameControl.game.map.cash;
            for (i = 0; i < len; i++)
            {
                _items[i].TickUpdate(money);
            }
            // The fixed rows are not in _items, so they are updated here, and only while shown.
            if (CreateFabricator.gameObject.activeSelf)
            {
                CreateFabricator.TickUpdate(money);
            }
            if (CreateLauncher.gameObject.activeSelf)
            {
                CreateLauncher.TickUpdate(money);
            }
        }
        public void UpdateItems()
        {
            // Returning all current rows first means every row below comes from the pool or from a
            // fresh instance; pooled rows that are not reused stay hidden.
            Clear();
            UICreateBuildingType row;

            // show available
            bool hasElectronic = false;
            bool hasRocket = false;
            foreach (ResourceType type in GameControl.game.map.mapValues.resourcesAvailable)
            {
                row = GetSlot();
                row.Setup(type);
                // Subscribing here does not stack handlers, because ReturnSlot removed this one
                // when the row was pooled and fresh instances start without it.
                row.resourceSelected += OnResourceSelected;
                _items.Add(row);

                // Either circuit board type unlocks the fabricator row; any of the four rocket
                // part types unlocks the launch pad row.
                if (type == ResourceType.BasicCircuitBoard || type == ResourceType.PrintedCircuitBoard)
                {
                    hasElectronic = true;
                }
                switch (type)
                {
                    case ResourceType.Upper:
                    case ResourceType.FreighterUpper:
                    case ResourceType.Lower:
                    case ResourceType.FreighterLower:
                        hasRocket = true;
                        break;
                    default:
                        break;
                }
            }
            if (hasElectronic)
            {
                // Reparenting after the resource rows and moving to the last sibling keeps the
                // fabricator row below every resource row.
                this.CreateFabricator.transform.SetParent(VList.transform, false);
                this.CreateFabricator.transform.SetAsLastSibling();
                this.CreateFabricator.gameObject.SetActive(true);

                // The cost depends on how many fabricators the map already has; with two built,
                // the value comes from GetFabricatorBaseCost(2).
                this.CreateFabricator.baseCost = GameControl.game.values.GetFabricatorBaseCost(GameControl.game.map.fabricatorBuildings.Count);
                this.CreateFabricator.cost.text = Formater.FormatNumber(CreateFabricator.baseCost, true);
            }
            else if (this.CreateFabricator.gameObject.activeSelf)
            {
                // Parked again only if it was showing; a row that is already hidden is left where
                // it is.
                this.CreateFabricator.transform.SetParent(_poolStorage.transform, false);
                this.CreateFabricator.gameObject.SetActive(false);
            }

            // create launch pad
            if (hasRocket)
            {
                // Moved after the fabricator block, so when both are shown the launch pad row ends
                // up last.
                this.CreateLauncher.transform.SetParent(VList.transform, false);
                this.CreateLauncher.transform.SetAsLastSibling();
                this.CreateLauncher.gameObject.SetActive(true);

                this.CreateLauncher.baseCost = GameControl.game.values.GetLaunchPadBaseCost(GameControl.game.map.launchBuildings.Count);
                this.CreateLauncher.cost.text = Formater.FormatNumber(CreateLauncher.baseCost, true);
            }
            else if (this.CreateLauncher.gameObject.activeSelf)
            {
                this.CreateLauncher.transform.SetParent(_poolStorage.transform, false);
                this.CreateLauncher.gameObject.SetActive(false);
            }
            // occlusion.Init runs last, after the rows, their order and the layout input are
            // final.
            VList.CalculateLayoutInputVertical();
            len = _items.Count;
            occlusion.Init();
        }
        /// <summary>
        /// Hands every listed row back to the pool and then empties _items; the fixed rows are not
        /// touched.
        /// </summary>
        public void Clear()
        {
            int i;
            int l = _items.Count;
            for (i = 0; i < l; i++)
            {
                ReturnSlot(_items[i]);
            }
            _items.Clear();
        }
        /// <summary>
        /// The tapped row's type is ignored: the panel hides and a fabricator is requested with
        /// ResourceType.NULL. The launcher handler below follows the same pattern.
        /// </summary>
        private void OnCreateFabricator(ResourceType type)
        {
            gameObject.SetActive(false);
            GameControl.game.Create(BuildingType.Fabricator, ResourceType.NULL);
        }
        private void OnCreateLauncher(ResourceType type)
        {
            gameObject.SetActive(false);
            GameControl.game.Create(BuildingType.LaunchPad, ResourceType.NULL);
        }
        /// <summary>
        /// Without a subscriber the tap does nothing and the panel stays open.
        /// </summary>
        private void OnResourceSelected(ResourceType type)
        {
            if (resourceSelected != null)
            {
                gameObject.SetActive(false);
                resourceSelected(type);
            }
        }
        private UICreateBuildingType GetSlot()
        {
            UICreateBuildingType row;
            // Reuses the oldest pooled row first, reparenting it into VList and reactivating it;
            // otherwise a new row is instantiated from CellTemplate and parented without keeping
            // its world position.
            if (this._pool.Count > 0)
            {
                row = this._pool[0];
                this._pool.RemoveAt(0);
                row.gameObject.transform.SetParent(this.VList.transform);
                row.gameObject.SetActive(true);
                return row;
            }
            else
            {
                GameObject go = Instantiate(CellTemplate);
                go.transform.SetParent(this.VList.transform, false);
                return go.GetComponent<UICreateBuildingType>();
            }
        }
        private void ReturnSlot(UICreateBuildingType item)
        {
            // Unhooking here is what lets UpdateItems subscribe again without duplicates.
            item.resourceSelected -= OnResourceSelected;
            item.transform.SetParent(_poolStorage.transform, false);
            item.gameObject.SetActive(false);
            this._pool.Add(item);
        }
    }
}
