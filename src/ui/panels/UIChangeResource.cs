/*
 * Picker that changes a tile's raw material. Awake builds one cell for each raw material in the
 * map values, and does this only once. Open remembers the tile, sets the header icon to the tile's
 * current resource and shows the refill marker on the matching cell. Choosing a cell stores the
 * choice in selectedType, calls ChangeTileType and closes the window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.ui.components;

namespace meldenex.ui.panels
{
    public class UIChangeResource : UIWindow
    {
        public GameObject CellTemplate;
        public ScrollRect ItemsScroll;
        public VerticalLayoutGroup VList;
        public Button Close;
        public Image Icon;

        public ResourceType selectedType;
        public Tile tile;

        List<UIResourceType> _items;
        /// <summary>
        /// Loop counters shared by the loops below. len is fixed in Awake because the set of cells
        /// never changes afterwards.
        /// </summary>
        int i, len;

        public void Awake()
        {
            Close.onClick.AddListener(CloseWindow);
            _items = new List<UIResourceType>();

            // Cells come from the raw materials known when Awake runs; nothing here rebuilds them
            // later.
            foreach (ResourceType type in GameControl.game.map.mapValues.rawMaterials)
            {
                GameObject o = Instantiate(CellTemplate);
                o.transform.SetParent(VList.transform, false);
                var cell = o.GetComponent<UIResourceType>();
                cell.Setup(type);
                cell.resourceSelected += OnResourceSelected;
                _items.Add(cell);
            }
            VList.CalculateLayoutInputVertical();
            len = _items.Count;
        }

        public void Open(Tile tile)
        {
            OpenWindow();
            this.tile = tile;
            gameObject.SetActive(true);
            Icon.sprite = GameControl.game.values.resourceIcons.ResolveType(tile.resource.type);
            // Every marker is reset first, so only the current type's cell is marked. If that type
            // has no cell, no marker shows.
            ClearRefill();
            for (i = 0; i < len; i++)
            {
                if (_items[i].type == tile.resource.type)
                {
                    _items[i].refill.gameObject.SetActive(true);
                }
            }
        }

        public void Clear()
        {
            tile = null;
        }

        void ClearRefill()
        {
            for (i = 0; i < len; i++)
            {
                _items[i].refill.gameObject.SetActive(false);
            }
        }

        void OnResourceSelected(ResourceType type)
        {
            // selectedType is set before ChangeTileType runs, and tile still holds the picked tile
            // at that point.
            selectedType = type;
            GameControl.game.ChangeTileType();
            CloseWindow();
        }

        public override void CloseWindow()
        {
            gameObject.SetActive(false);
            base.CloseWindow();
        }
    }
}
