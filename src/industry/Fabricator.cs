/*
 * A building that accepts only engineers and the two circuit-board types. It keeps a stock of
 * each, capped at an amount that scales with its level. Neighbours ask CraftingRequiredAmount how
 * much more it takes, and AddResource clamps each delivery to that gap. Stock is saved by the
 * resource's integer value and loaded back only into the three known keys.
 */
using System;
using System.Collections.Generic;
using meldenex.assets;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;

namespace meldenex.industry
{
    /// <summary>
    /// Takes engineers and circuit boards from its neighbours up to what its level requires and
    /// keeps them; it makes nothing.
    /// </summary>
    public class Fabricator : Building
    {
        /// <summary>
        /// Always holds exactly the three accepted types; HasCraftingRequirement checks key
        /// presence only.
        /// </summary>
        public Dictionary<ResourceType, long> stock;

        public Fabricator(Tile tile) : base(tile)
        {
            stock = new Dictionary<ResourceType, long>();
            stock[ResourceType.Engineer] = 0;
            stock[ResourceType.BasicCircuitBoard] = 0;
            stock[ResourceType.PrintedCircuitBoard] = 0;

            name = "Fabric" + id;
            type = BuildingType.Fabricator;
        }

        /// <summary>
        /// Per level: 100 engineers, 50 basic and 25 printed circuit boards.
        /// </summary>
        public long RequiredAmount(ResourceType type)
        {
            switch (type)
            {
                // At level 3 it needs 300 engineers, 150 basic and 75 printed boards; any other
                // type needs 0.
                case ResourceType.Engineer: return 100L * level;
                case ResourceType.BasicCircuitBoard: return 50L * level;
                case ResourceType.PrintedCircuitBoard: return 25L * level;
            }
            return 0;
        }

        public override bool HasCraftingRequirement(ResourceType type)
        {
            return stock.ContainsKey(type);
        }

        public override long CraftingRequiredAmount(ResourceType type)
        {
            if (!stock.ContainsKey(type)) { return 0; }
            // Clamped at 0, so a stock above the requirement reports no need rather than a
            // negative one. At level 2 with 120 engineers stored, it needs 80.
            return Math.Max(0, RequiredAmount(type) - stock[type]);
        }

        public override void AddResource(ResourceType type, long amount)
        {
            if (!stock.ContainsKey(type) || amount <= 0) { return; }
            // Only the shortfall is kept: 500 offered against a gap of 80 adds 80, and the other
            // 420 are not stored.
            stock[type] += Math.Min(amount, CraftingRequiredAmount(type));
        }

        public override void UpdateValues()
        {
            // Upgrade cost comes from the fabricator base cost with growth 1.15, the buy amount
            // for the current level and the level itself.
            updateCost = Values.CalculateValueBulk(GameControl.game.values.GetFabricatorBaseCost(0), 1.15, GameControl.game.GetBuyAmount(level), level);
        }

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> data = base.Serialize();
            Dictionary<string, object> saved = new Dictionary<string, object>();
            foreach (KeyValuePair<ResourceType, long> entry in stock)
            {
                // Each key is the enum integer as a string, so Engineer is "2" and
                // BasicCircuitBoard is "13".
                saved.Add(((int)entry.Key).ToString(), entry.Value);
            }
            data.Add(Fields.BuildingStock, saved);
            return data;
        }

        public override void Deserialize(Dictionary<string, object> data)
        {
            base.Deserialize(data);

            object tmp;
            Dictionary<string, object> saved;
            if (data.TryGetValue(Fields.BuildingStock, out tmp) && (saved = tmp as Dictionary<string, object>) != null)
            {
                // The keys are copied into a list before any values are assigned, so the
                // dictionary is not changed while its own key collection is being walked. Saved
                // keys for other types are ignored.
                List<ResourceType> types = new List<ResourceType>(stock.Keys);
                foreach (ResourceType t in types)
                {
                    if (saved.TryGetValue(((int)t).ToString(), out tmp)) { stock[t] = Convert.ToInt64(tmp); }
                }
            }
        }
    }
}
