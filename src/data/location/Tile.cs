/*
 * Holds one map tile: its coordinates, terrain type, the building on it, the resources it offers
 * and change events for listeners. Ids come from a static counter that goes up by one for each
 * constructed tile, and Deserialize can overwrite them from saved data. The class of the building
 * on the tile sets its flags: an extractor marks production and a factory marks crafting. With a
 * factory present, the resource property switches from the base resource to the crafting one.
 * Serialize writes more fields than Deserialize reads; type, coordinates and resource are not
 * restored here.
 */
using System;
using UnityEngine;
using meldenex.control;
using meldenex.data;
using meldenex.resources;
using meldenex.serialize;
using System.Collections.Generic;
using meldenex.industry;

namespace meldenex.data.location
{
    public class Tile : ISerializable
    {
        public static int IDCOUNT = 0;
        
        public int id = 0;
        public Area area;

        public Building building;
        public bool hasAccess;
        public bool hasBuilding;
        public bool hasProduction;
        public bool hasCrafting;
        public bool modified;

        public TileResource baseResource;
        public TileResource craftingResource;

        public TileType type;
        public Coords coords;
        public int graphicVariation;

        public int friendlinessLevel;

        public Tile(TileType type, Coords coords, TileResource manualResource = null)
        {
            this.type = type;
            this.coords = coords;

            id = IDCOUNT++;

            hasAccess = false;
            hasBuilding = false;
            hasProduction = false;
            hasCrafting = false;
            modified = false;

            // Integer Random.Range excludes the maximum, so the variation is 1 or 2.
            graphicVariation = UnityEngine.Random.Range(1, 3);
            baseResource = manualResource;
        }

        public TileResource resource
        {
            get
            {
                // A factory building makes the crafting resource the active one. Once the building
                // is deleted, the tile falls back to the base resource.
                if (hasCrafting)
                {
                    return craftingResource;
                }
                return baseResource;
            }
        }

        //
        //	Events
        //
        public delegate void TileUpdated();
        public TileUpdated tileUpdated;

        public delegate void BuildingUpgraded();
        public BuildingUpgraded buildingUpgraded;

        public void AddBuilding(Building building)
        {
            this.building = building;
            hasBuilding = true;
            // DeleteBuilding does not clear modified, so it stays true after the building is gone.
            modified = true;
            hasProduction = building is ExtractorBuilding;
            hasCrafting = building is FactoryBuilding;

            OnTileUpdate();
        }

        public void DeleteBuilding()
        {
            building = null;
            hasBuilding = false;
            hasProduction = false;
            hasCrafting = false;

            OnTileUpdate();
        }

        public void BaseResource(ResourceType type, long deposits)
        {
            baseResource = new TileResource(type, deposits);
        }

        public void CraftingResource(ResourceType type)
        {
            // Crafting resources are created with deposits of -1.
            craftingResource = new TileResource(type, -1);
        }

        //
        //  Map handling
        //

        public void ReplenishDepletedResource()
        {
            // Works on the active resource, so with a factory present the crafting resource's type
            // is the one reapplied. mapValues is reached through the tile's area and map.
            area.map.mapValues.SetBaseResource(this, resource.type);
            resource.depleted = false;
        }

        public bool DepleteResource(int amount)
        {
            // Returns the depleted flag as it stands after the deduction.
            resource.DepleteResource(amount);

            return resource.depleted;
        }

        public void OnTileUpdate()
        {
            // The callbacks run only when something is subscribed.
            if(tileUpdated != null)
            {
                tileUpdated();
            }
        }

        public void OnBuildingUpgrade()
        {
            if (buildingUpgraded != null)
            {
                buildingUpgraded();
            }
        }

        //
        //	Serialization
        //

        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            // Generic keys are reused: AreaType holds the area id, Type the base resource, Value
            // the graphic variation, Value2 hasAccess and IsFull modified. Both area and
            // baseResource must be set.
            data.Add(Fields.Id, id);
            data.Add(Fields.AreaType, area.id);
            data.Add(Fields.Type, baseResource.Serialize());
            data.Add(Fields.TileType, (int)type);
            data.Add(Fields.Row, coords.row);
            data.Add(Fields.Col, coords.col);
            data.Add(Fields.Value, graphicVariation);
            data.Add(Fields.Value2, hasAccess);
            data.Add(Fields.IsFull, modified);
            data.Add(Fields.Friendliness, friendlinessLevel);

            return data;
        }

        public void Deserialize(Dictionary<string, object> data)
        {
            object tmp = null;

            if (data.TryGetValue(Fields.Id, out tmp))
            {
                id = Convert.ToInt32(tmp);
            }
            if (data.TryGetValue(Fields.Value, out tmp))
            {
                graphicVariation = Convert.ToInt32(tmp);
            }
            if (data.TryGetValue(Fields.Value2, out tmp))
            {
                hasAccess = Convert.ToBoolean(tmp);
            }
            if (data.TryGetValue(Fields.IsFull, out tmp))
            {
                modified = Convert.ToBoolean(tmp);
            }
            if (data.TryGetValue(Fields.Friendliness, out tmp))
            {
                friendlinessLevel = Convert.ToInt32(tmp);
            }
        }
    }
}
