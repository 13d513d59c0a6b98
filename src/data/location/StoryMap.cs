/*
 * Builds and tracks a story map as a grid of 13×13-tile areas, keyed by area coordinates. InitMap
 * creates the start area at (0,0) and explores it. ExploreArea fills in an area's tiles, puts a
 * metropolis on its centre tile and calls AddArea for its four neighbours. AddArea registers new
 * areas and, through SetUnlockBuildings, puts unlock buildings on the edge tiles of unexplored
 * areas that face an explored one. Areas are held twice, in the per-row dictionary 'areas' for
 * lookup by coordinates and in idAreas for lookup by id, and SetArea keeps both in step.
 * Deserialize restores areas in two passes around the base map load, and Serialize writes the area
 * list back under Fields.Areas.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using meldenex.assets;
using meldenex.control;
using meldenex.data.location;
using meldenex.industry;
using meldenex.industry.cards;
using meldenex.resources;
using meldenex.serialize;
using DG.Tweening;
using meldenex.industry.equipment;
using TMPro;

namespace meldenex.data.location
{
    public class StoryMap : Map
    {
        //
        //  Static objects queried by multiple scripts
        //
        public const short AREA_WIDTH = 13;
        /// <summary>
        /// Area side lengths in tiles; area (r, c) is centred on tile (r * AREA_WIDTH, c *
        /// AREA_HEIGHT).
        /// </summary>
        public const short AREA_HEIGHT = 13;
        /// <summary>
        /// 13 / 2 is integer division, so both half-sizes are 6, and an area covers its centre plus
        /// 6 tiles each way, 13 in all.
        /// </summary>
        public static short AREA_HWIDTH = (short)Mathf.FloorToInt(AREA_WIDTH / 2);
        public static short AREA_HHEIGHT = (short)Mathf.FloorToInt(AREA_HEIGHT / 2);
		//
		//  Constructor
		//
		public StoryMap(int seed, MapAreaType mapArea) : base(seed, mapArea)
        {
            // Picks the per-planet value tables. Only Earth and Mars are handled here, and the
            // line after the switch reads mapValues.
            switch (mapArea)
            {
                case MapAreaType.Earth:
                    mapValues = GameControl.game.values.earthValues;
				break;
                case MapAreaType.Mars:
                    mapValues = GameControl.game.values.marsValues;
                    break;
            }

            // The special limit starts at a thousand times the planet's tech gold cost.
            lastSpecialLimit = mapValues.TechGoldCost * 1000;
		}

        public override void InitMap()
        {
            // The start area is level 1 at area coordinates (0,0). Exploring it at once creates
            // its tiles and metropolis and adds the four level-2 neighbours.
            AddArea(AreaType.StartArea, 1, 0, 0);
            Area area = GetArea(0, 0);
            ExploreArea(area);
        }

        public void ExploreArea(Area area)
        {
            // A second call does nothing, so neighbour creation and level changes happen once per
            // area.
            if (area.explored) { return; }
            
            area.explored = true;

            //  Clean previous unlock buildings
            if (area.unlockBuildings != null)
            {
                // While this area was locked, its unlock buildings sat on its own edge tiles;
                // exploring removes them from those tiles. A slot is null where no unlock building
                // was placed.
                for (int i = 0; i < 4; i++)
                {
                    UnlockBuilding unlockBuilding = area.unlockBuildings[i];
                    if (unlockBuilding != null)
                    {
                        unlockBuilding.tile.DeleteBuilding();
                    }
                }
            }
            // Example for area (1, 0): centre tile (13, 0), rows 7 to 19 and columns -6 to 6. The
            // end bounds are exclusive, hence the + 1.
            int centerRow = area.coords.row * AREA_WIDTH;
            int centerCol = area.coords.col * AREA_HEIGHT;
            int rowStart = centerRow - AREA_HWIDTH;
            int rowEnd = centerRow + AREA_HWIDTH + 1;

            int colStart = centerCol - AREA_HHEIGHT;
            int colEnd = centerCol + AREA_HHEIGHT + 1;


			for (int row = rowStart; row < rowEnd; row++)
            {
                for (int col = colStart; col < colEnd; col++)
                {
                    // Only missing tiles are created, so edge tiles already made by
                    // SetUnlockBuildings are kept.
                    Dictionary<int, Tile> tileRow = GetRow(row);
                    if (!tileRow.ContainsKey(col))
                    {
                        TileType tileType = GetTileType(row, col);
                        Tile createTile;
                        // Only start-area tiles get a resource. It is a random plain resource
                        // type, created with 1 deposit and then reset through
                        // mapValues.SetBaseResource. Tiles in other areas are created without one.
                        if (area.type == AreaType.StartArea)
                        {
                            ResourceType resourceType = mapValues.GetRandomPlainResource();

                            createTile = CreateTile(tileType, new Coords(row, col), new TileResource(resourceType, 1));
                            mapValues.SetBaseResource(createTile, resourceType);
                        }
                        else
                        {
                            createTile = CreateTile(tileType, new Coords(row, col), null);
                        }
                        // Each new tile is registered both with the area and with the map's tile
                        // store.
                        area.AddTile(createTile);
                        SetTile(createTile);
                    }
                }
            }

            //  Initializes starting area and connected ones
            Tile centerTile = GetTile(centerRow, centerCol);

            // The metropolis is placed once per area. It uses LoadTask(true) here, while
            // Deserialize uses LoadTask(false) when it rebuilds a saved one.
            if (!area.hasMetropolis)
            {
                area.AddMetropolis(new Metropolis(centerTile));
                area.metropolis.LoadTask(true);

                // Set after CreateTile, which gives every tile a random friendliness of 1 to 5.
                centerTile.friendlinessLevel = 0;
                AddBuilding(centerTile, area.metropolis, false);
            }

            switch (area.type)
            {
                // Neighbours of the start area are level 2; neighbours of any other area are one
                // level above it. AddArea leaves the level of an area that already exists
                // untouched.
                case AreaType.StartArea:
                    AddArea(AreaType.MetropolisArea, 2, area.coords.row, area.coords.col - 1); //Left
                    AddArea(AreaType.MetropolisArea, 2, area.coords.row, area.coords.col + 1); //Right
                    AddArea(AreaType.MetropolisArea, 2, area.coords.row - 1, area.coords.col); //Up
                    AddArea(AreaType.MetropolisArea, 2, area.coords.row + 1, area.coords.col); //Down
                    // Only the start area's metropolis starts with friendliness 2.
                    area.metropolis.friendliness = 2;
                    break;
                default:
                    AddArea(AreaType.MetropolisArea, area.level + 1, area.coords.row, area.coords.col - 1); //Left
                    AddArea(AreaType.MetropolisArea, area.level + 1, area.coords.row, area.coords.col + 1); //Right
                    AddArea(AreaType.MetropolisArea, area.level + 1, area.coords.row - 1, area.coords.col); //Up
                    AddArea(AreaType.MetropolisArea, area.level + 1, area.coords.row + 1, area.coords.col); //Down
                    break;
            }

            // Every other area that shares the explored area's level moves up one. For example,
            // exploring a level-2 area turns the remaining level-2 areas into level 3.
            foreach (KeyValuePair<int, Area> entry in idAreas)
            {
                if (entry.Value == area) continue;
                if (entry.Value.level == area.level) entry.Value.level = area.level + 1;
            }
            area.AreaUpdated();
        }

        public override void SetArea(Area area)
        {
            // GetAreaRow creates the row dictionary if needed. An area already stored at the same
            // coordinates or id is replaced.
            GetAreaRow(area.coords.row)[area.coords.col] = area;
            idAreas[area.id] = area;
            area.map = this;
        }

        public void SetUnlockBuildings(Area area)
        {
            // Slots are 0 left, 1 right, 2 top, 3 bottom. Unlike in ExploreArea, rowEnd and colEnd
            // here are the inclusive edge row and column. For area (0, 0) the unlock tiles are
            // (0,-6), (0,6), (-6,0) and (6,0), the middle of each edge.
            if (area.unlockBuildings == null) { area.unlockBuildings = new UnlockBuilding[4]; }
            int centerRow = area.coords.row * AREA_WIDTH;
            int centerCol = area.coords.col * AREA_HEIGHT;
            int rowStart = centerRow - AREA_HWIDTH;
            int rowEnd = centerRow + AREA_HWIDTH;

            int colStart = centerCol - AREA_HHEIGHT;
            int colEnd = centerCol + AREA_HHEIGHT;

            //  Prepare buildings locations
            Area left = GetArea(area.coords.row, area.coords.col - 1);
            // A building is placed only where the neighbour exists and is explored, so a locked
            // area shows unlock points only on sides that face explored land.
            if (left != null && left.explored)
            {
                Tile leftTile = GetTile(centerRow, colStart);
                // The edge tile may not exist yet, because an area's tiles are only created when
                // it is explored. It is created here and registered with the map and the area.
                if (leftTile == null)
                {
                    TileType tileType = GetTileType(centerRow, colStart);
                    leftTile = CreateTile(tileType, new Coords(centerRow, colStart));
                    SetTile(leftTile);
                    area.AddTile(leftTile);
                }
                // An unlock building already on the tile is reused, so calling this again for the
                // same area does not stack buildings.
                if (leftTile.hasBuilding && leftTile.building is UnlockBuilding)
                {
                    area.unlockBuildings[0] = leftTile.building as UnlockBuilding;
                }
                else
                {
                    area.unlockBuildings[0] = new UnlockBuilding(leftTile);
                    AddBuilding(leftTile, area.unlockBuildings[0], true);
                }
            }

            Area right = GetArea(area.coords.row, area.coords.col + 1);
            if (right != null && right.explored)
            {
                Tile rightTile = GetTile(centerRow, colEnd);
                if (rightTile == null)
                {
                    TileType tileType = GetTileType(centerRow, colEnd);
                    rightTile = CreateTile(tileType, new Coords(centerRow, colEnd));
                    SetTile(rightTile);
                    area.AddTile(rightTile);
                }
                if (rightTile.hasBuilding && rightTile.building is UnlockBuilding)
                {
                    area.unlockBuildings[1] = rightTile.building as UnlockBuilding;
                }
                else
                {
                    area.unlockBuildings[1] = new UnlockBuilding(rightTile);
                    AddBuilding(rightTile, area.unlockBuildings[1], true);
                }
            }

            Area top = GetArea(area.coords.row - 1, area.coords.col);
            if (top != null && top.explored)
            {
                Tile topTile = GetTile(rowStart, centerCol);
                if (topTile == null)
                {
                    TileType tileType = GetTileType(rowStart, centerCol);
                    topTile = CreateTile(tileType, new Coords(rowStart, centerCol));
                    SetTile(topTile);
                    area.AddTile(topTile);
                }
                if (topTile.hasBuilding && topTile.building is UnlockBuilding)
                {
                    area.unlockBuildings[2] = topTile.building as UnlockBuilding;
                }
                else
                {
                    area.unlockBuildings[2] = new UnlockBuilding(topTile);
                    AddBuilding(topTile, area.unlockBuildings[2], true);
                }
            }

            Area bottom = GetArea(area.coords.row + 1, area.coords.col);
            if (bottom != null && bottom.explored)
            {
                Tile bottomTile = GetTile(rowEnd, centerCol);
                if (bottomTile == null)
                {
                    TileType tileType = GetTileType(rowEnd, centerCol);
                    bottomTile = CreateTile(tileType, new Coords(rowEnd, centerCol));
                    SetTile(bottomTile);
                    area.AddTile(bottomTile);
                }
                if (bottomTile.hasBuilding && bottomTile.building is UnlockBuilding)
                {
                    area.unlockBuildings[3] = bottomTile.building as UnlockBuilding;
                }
                else
                {
                    area.unlockBuildings[3] = new UnlockBuilding(bottomTile);
                    AddBuilding(bottomTile, area.unlockBuildings[3], true);
                }
            }
        }

        /// <summary>
        /// GetAreaRow adds an empty row dictionary as a side effect, even on a miss. Returns null
        /// when no area is at the coordinates.
        /// </summary>
        public override Area GetArea(int row, int col)
        {
            Dictionary<int, Area> areaRow = GetAreaRow(row);

            if (!areaRow.ContainsKey(col))
            {
                return null;
            }

            return GetAreaRow(row)[col];
        }

        public override Area GetAreaById(int aid)
        {
            // Assumes the id is registered; nothing here handles a missing one.
            return idAreas[aid];
        }

        public override Area GetAreaByLevel(int level)
        {
            // Returns the first area with that level in idAreas enumeration order, or null if none
            // matches. Several areas can share a level.
            foreach (KeyValuePair<int, Area> entry in idAreas)
            {
                Area area = entry.Value;
                if (area.level == level) { return area; }
            }
            return null;
        }

        public void AddArea(AreaType type, int level, int row, int col)
        {
            // An existing explored area is left alone. An unexplored one only gets its unlock
            // buildings refreshed, for example after a neighbour next to it has been explored.
            Area area = GetArea(row, col);

            if (area != null) //Already exist
            {
                if (!area.explored)
                {
                    SetUnlockBuildings(area);
                }
                return;
            }
            else //New
            {
                // A new area is registered before SetUnlockBuildings runs, because that method
                // looks up neighbours by coordinates.
                area = new Area(type, level, new Coords(row, col));
                SetArea(area);
            }

            SetUnlockBuildings(area);
        }

        public override Tile CreateTile(TileType type, Coords coords, TileResource manualResource = null)
        {
            Tile tile = base.CreateTile(type, coords, manualResource);

            // Integer Random.Range excludes the upper bound, so every tile gets 1 to 5.
            tile.friendlinessLevel = UnityEngine.Random.Range(1, 6);

            return tile;
        }

        private TileType GetTileType(int row, int col)
        {
            // Tile types come from mapValues, using the map seed and the tile coordinates.
            return mapValues.RandomAreaTileType(seed, row, col);
        }

        protected Dictionary<int, Area> GetAreaRow(int row)
        {
            if (!areas.ContainsKey(row))
            {
                areas[row] = new Dictionary<int, Area>();
            }

            return areas[row];
        }

        public override void Deserialize(Dictionary<string, object> data)
        {
            int count, row, col;
            Tile tile;
            Dictionary<string, object> e, m;
            object tmp, m_tmp;
            List<object> l;
            Area a;

            // First pass: each area is rebuilt with level 0 plus its saved data and registered
            // before base.Deserialize, so it can be found by id and coordinates while the base map
            // is read.
            if (data.TryGetValue(Fields.Areas, out tmp))
            {
                l = tmp as List<object>;
                count = l.Count;

                for (int i = 0; i < count; i++)
                {
                    e = l[i] as Dictionary<string, object>;

                    AreaType type = (AreaType)Convert.ToInt32(e[Fields.AreaType]);
                    row = Convert.ToInt32(e[Fields.Row]);
                    col = Convert.ToInt32(e[Fields.Col]);

                    a = new Area(type, 0, new Coords(row, col));
                    a.Deserialize(e);
                    SetArea(a);
                }
            }

            base.Deserialize(data);

            // The second pass runs after the base load because it needs tiles from idTiles and the
            // unlocked area count.
            if (data.TryGetValue(Fields.Areas, out tmp))
            {
                l = tmp as List<object>;
                // Every unexplored area gets the same level, one above the number of unlocked
                // areas; 3 unlocked gives level 4.
                int nextLevel = unlockedAreas + 1;
                count = l.Count;

                for (int i = 0; i < count; i++)
                {
                    e = l[i] as Dictionary<string, object>;

                    a = GetAreaById(Convert.ToInt32(e[Fields.Id]));

                    if (!a.explored) //If not explored, increment level
                    {
                        a.level = nextLevel;
                        SetUnlockBuildings(a);
                    }

                    // A saved metropolis is rebuilt on its saved tile, restored, attached to the
                    // area, placed on the tile and registered in idBuildings under its restored
                    // id.
                    if (e.TryGetValue(Fields.Metropolis, out m_tmp))
                    {
                        m = m_tmp as Dictionary<string, object>;
                        tile = idTiles[Convert.ToInt32(m[Fields.TileId])];

                        Metropolis metropolis = new Metropolis(tile);
                        metropolis.Deserialize(m);

                        a.AddMetropolis(metropolis);
                        metropolis.LoadTask(false);
                        AddBuilding(tile, metropolis, true);

                        a.UpdateBoost();

                        idBuildings[metropolis.id] = metropolis;
                    }
                    // Called for every area, with or without a metropolis.
                    a.FriendlinessChanged();
                }
            }

            DeserializeFinalize(data);
        }

        public override Dictionary<string, object> Serialize()
        {
            // Areas are written, in idAreas order, as a list of their own serialized dictionaries.
            // Deserialize reads them back by type, row, col and id.
            Dictionary<string, object> data = base.Serialize();

            List<object> list = new List<object>();

            foreach (KeyValuePair<int, Area> entry in idAreas)
            {
                list.Add(entry.Value.Serialize());
            }

            data[Fields.Areas] = list;

            return data;
        }
    }
}
