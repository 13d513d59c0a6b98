/*
 * Holds an area's tiles, its optional city and a boost factor worked out from the city's
 * friendliness and tech boost. Adding a city or calling AreaUpdated recomputes the boost, and
 * FriendlinessChanged also opens tiles whose required level the city now meets. Ids come from a
 * static counter that Deserialize moves past any loaded id, so areas created after a load do not
 * reuse saved ids. Serialize writes the kind, coordinates, level, explored flag and city, while
 * Deserialize reads back the id, level and explored flag.
 */
using System;
using System.Collections.Generic;
using meldenex.data;
using meldenex.industry;
using meldenex.serialize;

namespace meldenex.data.location
{
    /// <summary>
    /// A square block of tiles around one city. Its boost multiplies the sale value of what is
    /// made inside it and grows with the city's friendliness and tech boost.
    /// </summary>
    public class Area : ISerializable
    {
        /// <summary>
        /// Shared by all areas and never reset here; each constructor call takes the current value
        /// and then increments it.
        /// </summary>
        public static int IDCOUNT = 0;

        public int id;
        public AreaType type;
        public int level;
        public Coords coords;
        public bool explored;
        public UnlockBuilding[] unlockBuildings;
        public Metropolis metropolis;
        public Map map;
        /// <summary>
        /// Stays 1 without a city; see UpdateBoost.
        /// </summary>
        public float boost;
        public List<Tile> tiles;

        public Area(AreaType type, int level, Coords coords)
        {
            id = IDCOUNT++;
            this.type = type;
            this.level = level;
            this.coords = coords;
            explored = false;
            boost = 1f;
            tiles = new List<Tile>();
        }

        public bool hasMetropolis
        {
            get { return metropolis != null; }
        }

        public void AddTile(Tile tile)
        {
            // The area is set even when the tile is already listed, but the tile is never added
            // twice.
            tile.area = this;
            if (!tiles.Contains(tile)) { tiles.Add(tile); }
        }

        public void AddMetropolis(Metropolis metropolis)
        {
            this.metropolis = metropolis;
            UpdateBoost();
        }

        public void AreaUpdated()
        {
            UpdateBoost();
            // The boost is computed first, and FriendlinessChanged recomputes it at the end when
            // there is a city.
            FriendlinessChanged();
        }

        /// <summary>
        /// Each friendliness level adds 10% and each tech boost level 5%: friendliness 2 and tech
        /// boost 3 give 1.35.
        /// </summary>
        public void UpdateBoost()
        {
            // Reset to 1 on every call so repeated calls do not compound; with no city it stays 1.
            boost = 1f;
            if (metropolis != null)
            {
                boost += 0.1f * metropolis.friendliness + 0.05f * metropolis.techBoost;
            }
        }

        /// <summary>
        /// Tiles whose friendliness level the city has reached become accessible; access is never
        /// taken away.
        /// </summary>
        public void FriendlinessChanged()
        {
            if (metropolis == null) { return; }

            for (int i = 0; i < tiles.Count; i++)
            {
                Tile tile = tiles[i];
                // Tiles that already have access are skipped, so OnTileUpdate runs once per tile
                // as it opens. With city friendliness 2, tiles of level 0, 1 and 2 open.
                if (!tile.hasAccess && tile.friendlinessLevel <= metropolis.friendliness)
                {
                    tile.hasAccess = true;
                    tile.OnTileUpdate();
                }
            }
            UpdateBoost();
        }

        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(Fields.Id, id);
            data.Add(Fields.AreaType, (int)type);
            data.Add(Fields.Row, coords.row);
            data.Add(Fields.Col, coords.col);
            data.Add(Fields.Level, level);
            data.Add(Fields.Value, explored);
            if (metropolis != null)
            {
                data.Add(Fields.Metropolis, metropolis.Serialize());
            }
            return data;
        }

        public void Deserialize(Dictionary<string, object> data)
        {
            object tmp;
            if (data.TryGetValue(Fields.Id, out tmp))
            {
                id = Convert.ToInt32(tmp);
                // Loading id 7 while IDCOUNT is 3 sets IDCOUNT to 8; a lower loaded id leaves the
                // counter as it is.
                if (IDCOUNT <= id) { IDCOUNT = id + 1; }
            }
            // A missing key keeps the value the constructor set.
            if (data.TryGetValue(Fields.Level, out tmp)) { level = Convert.ToInt32(tmp); }
            if (data.TryGetValue(Fields.Value, out tmp)) { explored = Convert.ToBoolean(tmp); }
        }
    }
}
