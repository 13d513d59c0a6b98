/*
 * Base class for every building on a tile. It hands out ids from a static counter, keeps the level
 * and mode, and raises warnings through the tile's update event. It also defines tick, production,
 * crafting and resource hooks that do nothing until a subclass overrides them. Leveling and
 * loading both end in the overridable UpdateValues, where subclasses recompute derived values such
 * as costs.
 */
using System;
using System.Collections.Generic;
using meldenex.data;
using meldenex.data.location;
using meldenex.control;
using meldenex.resources;
using UnityEngine;
using meldenex.serialize;

namespace meldenex.industry
{
	public class Building : ITickable, ISerializable
	{
        public static int IDCOUNT = 0;

        public int id = 0;
		public Tile tile;

        public string name;

		public BuildingType type; 
        public BuildingMode mode;
        public WarningType warningType;

		public bool warning;

		public int baseLevel;
		public int level; 

		public double updateCost;
		
		public Building(Tile tile)
		{
            id = Building.IDCOUNT++;

            this.tile = tile;
			baseLevel = 1;
			level = baseLevel;
			warning = false;
            warningType = WarningType.None;
            // A new building starts at level 1 in Store mode with no warning.
            mode = BuildingMode.Store;
		}

        public virtual void SetWarning(WarningType type)
        {
            // Acts only when the warning type changes, so repeated calls do not fire the tile
            // event again. Passing None clears the warning flag.
            if (warningType != type)
            {
                warning = type != WarningType.None;
                warningType = type;

                if (tile.tileUpdated != null)
                {
                    tile.tileUpdated();
                }
            }
        }
		
		public virtual void TickUpdate()
		{
		}

		public virtual void UpdateValues()
		{
		}
		
		public virtual ResourceType GetProductionType()
		{
			return ResourceType.NULL;
		}
		
		public virtual bool HasCraftingRequirement(ResourceType type)
		{
			return false;
		}

        public virtual long CraftingRequiredAmount(ResourceType type)
        {
            return 0;
        }

		public virtual void AddResource(ResourceType type, long amount)
		{
		}

        /// <summary>
        /// level is reset to the new baseLevel, so any difference between the two is dropped;
        /// baseLevel 3 plus 2 gives level 5.
        /// </summary>
        public virtual void IncreaseLevel(int buyAmount)
        {
            baseLevel += buyAmount;
            level = baseLevel;

            UpdateValues();
        }

        //  Data
        public virtual Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(Fields.Id, id);
            data.Add(Fields.Name, name);
            data.Add(Fields.TileId, tile.id);
            data.Add(Fields.BaseLevel, baseLevel);
            data.Add(Fields.Level, level);
            data.Add(Fields.Mode, (int)mode);


            return data;
        }

        public virtual void Deserialize(Dictionary<string, object> data)
        {
            object tmp = null;
            if (data.TryGetValue(Fields.Id, out tmp))
            {
                id = Convert.ToInt32(tmp);
            }
            if (data.TryGetValue(Fields.Name, out tmp))
            {
                name = tmp.ToString();
            }
            if (data.TryGetValue(Fields.BaseLevel, out tmp))
            {
                // Saved levels below 1 are raised to 1.
                baseLevel = Mathf.Max(1, Convert.ToInt32(tmp));
            }
            if (data.TryGetValue(Fields.Level, out tmp))
            {
                level = Mathf.Max(1, Convert.ToInt32(tmp));
            }
            if (data.TryGetValue(Fields.Mode, out tmp))
            {
                mode = (BuildingMode)Convert.ToInt32(tmp);
            }
            // A building loaded in Off mode shows the Off warning. UpdateValues then runs with the
            // restored level.
            if(mode == BuildingMode.Off)
            {
                SetWarning(WarningType.Off);
            }
            UpdateValues();
        }
    }
}
