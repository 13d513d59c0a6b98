using System;
using System.Collections.Generic;
using UnityEngine;
using meldenex.data;
using meldenex.data.location;
using meldenex.resources;

namespace meldenex.assets.values
{
    public class TechValues
    {
        public Dictionary<ResourceType, Resource> resources = new Dictionary<ResourceType, Resource>();
    }

    /// <summary>
    /// Placeholder sprites; no art is drawn, each sprite only carries its name.
    /// </summary>
    public class GraphicAssets
    {
        public Sprite spriteStation;
        public Sprite spritePassenger;

        public GraphicAssets(string prefix)
        {
            spriteStation = new Sprite { name = prefix + "Station" };
            spritePassenger = new Sprite { name = prefix + "Passenger" };
        }
    }

    public class ResourceIcons
    {
        Dictionary<ResourceType, Sprite> icons = new Dictionary<ResourceType, Sprite>();

        public Sprite ResolveType(ResourceType type)
        {
            Sprite sprite;
            if (!icons.TryGetValue(type, out sprite))
            {
                sprite = new Sprite { name = type.ToString() };
                icons[type] = sprite;
            }
            return sprite;
        }
    }

    /// <summary>
    /// The data of one planet: its resources, the tech tree order in which they unlock, and the
    /// state of what is unlocked, new and built on the current map.
    /// </summary>
    public class MapValues
    {
        public TechValues techValues = new TechValues();
        public GraphicAssets graphicAssets;

        public List<ResourceType> rawMaterials = new List<ResourceType>();
        public List<ResourceType> techTreeTabs = new List<ResourceType>();
        public List<ResourceType> resourcesAvailable = new List<ResourceType>();
        public List<ResourceType> newMaterials = new List<ResourceType>();
        public List<ResourceType> buildings = new List<ResourceType>();

        /// <summary>
        /// Session cash per tech point at a reset: 2,500 cash at 1,000 gives 3 points.
        /// </summary>
        public double TechGoldCost = 1000;
        /// <summary>
        /// Cash paid for one gold purchase with tech points.
        /// </summary>
        public double TechGoldValue = 100000;
        /// <summary>
        /// Colonists credited to Mars per launched rocket.
        /// </summary>
        public double SpecialCashPerRocket = 50;

        public MapValues(MapAreaType mapArea)
        {
            graphicAssets = new GraphicAssets(mapArea.ToString());
        }

        public static MapValues Earth()
        {
            MapValues v = new MapValues(MapAreaType.Earth);
            v.Common();
            v.Raw(ResourceType.Wood, 2500, 1.15, 5, 4, 5000);
            v.Raw(ResourceType.Coal, 6000, 1.15, 4, 10, 4000);
            v.Raw(ResourceType.Iron, 15000, 1.15, 4, 25, 3000);
            v.Raw(ResourceType.Sand, 30000, 1.15, 4, 30, 3000);
            v.Raw(ResourceType.Oil, 60000, 1.15, 3, 50, 2000);
            v.Raw(ResourceType.Copper, 120000, 1.15, 3, 80, 2000);
            v.Product(ResourceType.Steel, 40000, 1.12, 2, 90, ResourceType.Iron, 2, ResourceType.Coal, 1);
            v.Product(ResourceType.Glass, 80000, 1.12, 2, 120, ResourceType.Sand, 2, ResourceType.Coal, 1);
            v.Product(ResourceType.Plastic, 150000, 1.12, 2, 180, ResourceType.Oil, 2, ResourceType.Coal, 1);
            v.Product(ResourceType.BasicCircuitBoard, 300000, 1.12, 1, 450, ResourceType.Copper, 1, ResourceType.Plastic, 1);
            v.Product(ResourceType.PrintedCircuitBoard, 600000, 1.12, 1, 1200, ResourceType.BasicCircuitBoard, 1, ResourceType.Glass, 2);
            v.Product(ResourceType.Upper, 1500000, 1.12, 1, 2500, ResourceType.Steel, 2, ResourceType.PrintedCircuitBoard, 1);
            v.Product(ResourceType.Lower, 1000000, 1.12, 1, 1000, ResourceType.Steel, 2, ResourceType.Plastic, 2);
            v.techTreeTabs.AddRange(new ResourceType[] {
                ResourceType.Wood, ResourceType.Coal, ResourceType.Iron, ResourceType.Steel, ResourceType.Sand,
                ResourceType.Glass, ResourceType.Oil, ResourceType.Plastic, ResourceType.Copper,
                ResourceType.BasicCircuitBoard, ResourceType.PrintedCircuitBoard, ResourceType.Upper, ResourceType.Lower });
            v.UpdateUnlocked(1);
            return v;
        }

        public static MapValues Mars()
        {
            MapValues v = new MapValues(MapAreaType.Mars);
            v.Common();
            v.Raw(ResourceType.Regolith, 5000, 1.15, 5, 20, 5000);
            v.Raw(ResourceType.Ice, 15000, 1.15, 4, 40, 4000);
            v.Raw(ResourceType.Titanium, 40000, 1.15, 3, 90, 3000);
            v.Product(ResourceType.FreighterUpper, 300000, 1.12, 1, 400, ResourceType.Titanium, 2, ResourceType.Ice, 2);
            v.Product(ResourceType.FreighterLower, 200000, 1.12, 1, 300, ResourceType.Titanium, 2, ResourceType.Regolith, 2);
            v.techTreeTabs.AddRange(new ResourceType[] {
                ResourceType.Regolith, ResourceType.Ice, ResourceType.Titanium,
                ResourceType.FreighterUpper, ResourceType.FreighterLower });
            v.UpdateUnlocked(1);
            return v;
        }

        void Common()
        {
            Add(new Resource(ResourceType.Engineer, 50000, 1.15, 1, 0, -1));
        }

        void Raw(ResourceType type, double cost, double mult, int production, double value, long deposits)
        {
            Add(new Resource(type, cost, mult, production, value, deposits));
            rawMaterials.Add(type);
        }

        void Product(ResourceType type, double cost, double mult, int production, double value, ResourceType type1, int quantity1, ResourceType type2, int quantity2)
        {
            Add(new Resource(type, cost, mult, production, value, -1, new Ingredient(type1, quantity1), new Ingredient(type2, quantity2)));
        }

        void Add(Resource resource)
        {
            techValues.resources[resource.type] = resource;
        }

        //
        //  Tech tree
        //

        /// <summary>
        /// Clamps a level to the tabs; false when the level lies past the last tab.
        /// </summary>
        public bool NormalizeTechLevel(int level, out int index)
        {
            index = Math.Max(0, Math.Min(level, techTreeTabs.Count - 1));
            return index == level;
        }

        /// <summary>
        /// Building the resource of the current tab, the newest one unlocked (techTreeTabs[level - 1]),
        /// raises the level; GameControl then shows the tab just reached at techLevel - 1.
        /// </summary>
        public bool UpdateTechLevel(int level, ResourceType type)
        {
            int index;
            if (!NormalizeTechLevel(level - 1, out index)) { return false; }
            return techTreeTabs[index] == type;
        }

        /// <summary>
        /// The tabs below the level are available (level 1: the first tab only, as the tech tree
        /// shows); those not available before and not yet built are marked new.
        /// </summary>
        public void UpdateUnlocked(int level)
        {
            List<ResourceType> available = new List<ResourceType>();
            for (int i = 0; i < techTreeTabs.Count && i < level; i++)
            {
                ResourceType type = techTreeTabs[i];
                available.Add(type);
                if (!resourcesAvailable.Contains(type) && !buildings.Contains(type) && !newMaterials.Contains(type))
                {
                    newMaterials.Add(type);
                }
            }
            newMaterials.RemoveAll(t => !available.Contains(t));
            resourcesAvailable = available;
        }

        public void UpdateAvailable(ResourceType type)
        {
            newMaterials.Remove(type);
        }

        public void SetBuilding(ResourceType type)
        {
            if (!buildings.Contains(type)) { buildings.Add(type); }
            newMaterials.Remove(type);
        }

        /// <summary>
        /// The map's buildings are gone (new game, load, reset): the tech state goes back to level 1
        /// until the map's own level is applied again.
        /// </summary>
        public void ClearBuildings()
        {
            buildings.Clear();
            resourcesAvailable.Clear();
            newMaterials.Clear();
            UpdateUnlocked(1);
        }

        //
        //  Tiles
        //

        public TileType RandomAreaTileType(int seed, int row, int col)
        {
            System.Random random = new System.Random(seed ^ (row * 7919) ^ (col * 104729));
            int roll = random.Next(10);
            if (roll < 5) { return TileType.Plain; }
            if (roll < 7) { return TileType.Grass; }
            if (roll < 9) { return TileType.Forest; }
            return TileType.Hill;
        }

        /// <summary>
        /// Any raw material of this planet, whether unlocked yet or not.
        /// </summary>
        public ResourceType GetRandomPlainResource()
        {
            return rawMaterials[UnityEngine.Random.Range(0, rawMaterials.Count)];
        }

        public void CreateResource(Tile tile)
        {
            SetBaseResource(tile, GetRandomPlainResource());
        }

        public void SetBaseResource(Tile tile, ResourceType type)
        {
            Resource resource;
            long deposits = techValues.resources.TryGetValue(type, out resource) ? resource.deposits : -1;
            tile.BaseResource(type, deposits);
        }
    }
}
