using UnityEngine;
using meldenex.data.location;
using meldenex.industry;

namespace meldenex.map
{
    /// <summary>
    /// The view of one map tile: where it sits, whether cloud covers it, and the short label it
    /// shows (the building and its level, else the resource). It follows the tile's events.
    /// </summary>
    public class HexTile
    {
        /// <summary>
        /// Set while a map is loading: tiles then refresh without the build effect.
        /// </summary>
        public static bool Loading;

        public const float Width = 2.22f;
        public const float Height = 1.92f;

        public Tile tile;
        public Vector3 position;
        public string label;
        public bool cloud;
        public bool selected;
        public bool warning;
        public int effects;

        public HexTile(Tile tile)
        {
            this.tile = tile;
            position = Position(tile.coords);
            tile.tileUpdated += Refresh;
            tile.buildingUpgraded += Refresh;
            Refresh();
        }

        public static Vector3 Position(Coords coords)
        {
            return new Vector3(coords.col * Width, coords.row * Height, 0f);
        }

        public void Refresh()
        {
            Building building = tile.building;
            cloud = !tile.hasAccess;
            warning = building != null && building.warning;
            if (building != null)
                label = building.type + " " + building.level;
            else
                label = tile.resource != null ? tile.resource.type.ToString() : string.Empty;
            if (!Loading) effects++;
        }

        public void Release()
        {
            tile.tileUpdated -= Refresh;
            tile.buildingUpgraded -= Refresh;
        }
    }
}
