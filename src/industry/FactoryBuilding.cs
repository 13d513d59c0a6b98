/*
 * A factory builds on the extractor. Its constructor marks the tile's resource as crafted, creates
 * one storage per recipe ingredient, and clears depletion and the warning. Produce turns stored
 * ingredients into produced units, limited by boosted production and by whichever ingredient runs
 * short first; storing or selling the output is left to the extractor logic. Neighbours learn what
 * it takes through HasCraftingRequirement and CraftingRequiredAmount and deliver with AddResource.
 * Saves add the product type and each ingredient storage, keyed by the ingredient's enum integer.
 */
using System;
using System.Collections.Generic;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.industry.buildings;
using meldenex.resources;

namespace meldenex.industry
{
    /// <summary>
    /// Crafts its product from the two ingredients kept in its own storages, then stores or sells
    /// it like an extractor. The tile's crafting resource never runs out.
    /// </summary>
    public class FactoryBuilding : ExtractorBuilding
    {
        /// <summary>
        /// The same recipe object that was passed to the base; Produce reads its ingredients from
        /// it.
        /// </summary>
        public Resource factoryResource;
        public Dictionary<ResourceType, Storage> factoryStorages;

        public FactoryBuilding(Tile tile, Resource resource) : base(tile, resource)
        {
            tile.CraftingResource(resource.type);
            factoryResource = resource;

            factoryStorages = new Dictionary<ResourceType, Storage>();
            // An absent ingredient gets no storage, and Craftable and Consume then treat it as no
            // limit and no cost. If both ingredients share a type, a single storage serves both.
            if (resource.ingredient1 != null) { factoryStorages[resource.ingredient1.type] = new Storage(resource.ingredient1.type); }
            if (resource.ingredient2 != null) { factoryStorages[resource.ingredient2.type] = new Storage(resource.ingredient2.type); }

            // Set after the base constructor, which overrides whatever the base set.
            depleted = false;
            SetWarning(WarningType.None);

            type = BuildingType.Factory;
        }

        /// <summary>
        /// Makes as many units as both ingredient stocks allow, at most production x level with the
        /// card, game and map boosts; for Steel (2 Iron + 1 Coal) 7 Iron and 5 Coal make 3.
        /// </summary>
        public override void Produce()
        {
            if (mode == BuildingMode.Off) { return; }

            // The game boost multiplier is cut to a whole number before use, so 1.5 counts as 1.
            // With a production result of 10, multiplier 2 and map boost 1.5, the amount is 30
            // before the ingredient caps.
            long amount = (long)(management.CalculateProduction(resource.baseProduction * level) * (int)GameControl.game.gameData.boostMultiplier * (float)tile.area.map.boost);
            amount = Math.Min(amount, Craftable(factoryResource.ingredient1));
            amount = Math.Min(amount, Craftable(factoryResource.ingredient2));
            // Nothing is consumed when production rounds to zero or an ingredient cannot cover a
            // single unit.
            if (amount <= 0) { return; }

            Consume(factoryResource.ingredient1, amount);
            Consume(factoryResource.ingredient2, amount);
            // Each ingredient loses amount times its quantity, so 3 steel removes 6 iron and 3
            // coal.
            produced += amount;
        }

        long Craftable(Ingredient ingredient)
        {
            // A missing ingredient or a non-positive quantity sets no cap; long.MaxValue leaves
            // the other bound to decide.
            if (ingredient == null || ingredient.quantity <= 0) { return long.MaxValue; }
            return factoryStorages[ingredient.type].stored / ingredient.quantity;
        }

        void Consume(Ingredient ingredient, long amount)
        {
            if (ingredient == null) { return; }
            factoryStorages[ingredient.type].RemoveAmount(amount * ingredient.quantity);
        }

        public override bool HasCraftingRequirement(ResourceType type)
        {
            return factoryStorages.ContainsKey(type);
        }

        public override long CraftingRequiredAmount(ResourceType type)
        {
            Storage s;
            if (!factoryStorages.TryGetValue(type, out s)) { return 0; }
            // Returns the room left in the storage, never negative; a type it does not store needs
            // 0.
            return Math.Max(0, s.limit - s.stored);
        }

        public override void AddResource(ResourceType type, long amount)
        {
            Storage s;
            // Types without a storage are dropped; what happens to excess is up to
            // Storage.StoreAmount.
            if (factoryStorages.TryGetValue(type, out s)) { s.StoreAmount(amount); }
        }

        public override void UpdateValues()
        {
            // The base values are updated first, then each ingredient storage recomputes its own.
            base.UpdateValues();
            foreach (Storage s in factoryStorages.Values) { s.UpdateValues(); }
        }

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> data = base.Serialize();
            data.Add(Fields.Type, (int)resource.type);

            Dictionary<string, object> storages = new Dictionary<string, object>();
            foreach (KeyValuePair<ResourceType, Storage> entry in factoryStorages)
            {
                storages.Add(((int)entry.Key).ToString(), entry.Value.Serialize());
            }
            data.Add(Fields.BuildingFactoryStorages, storages);
            return data;
        }

        public override void Deserialize(Dictionary<string, object> data)
        {
            base.Deserialize(data);

            object tmp;
            Dictionary<string, object> storages;
            if (data.TryGetValue(Fields.BuildingFactoryStorages, out tmp) && (storages = tmp as Dictionary<string, object>) != null)
            {
                // Only storages the recipe created are filled. Saved entries for other types are
                // ignored, and a storage with no saved entry keeps its current contents.
                foreach (KeyValuePair<ResourceType, Storage> entry in factoryStorages)
                {
                    if (storages.TryGetValue(((int)entry.Key).ToString(), out tmp) && tmp is Dictionary<string, object>)
                    {
                        entry.Value.Deserialize(tmp as Dictionary<string, object>);
                    }
                }
            }
        }
    }
}
