/*
 * Defines the effects a card applies to a building. Each effect pairs Activate, which switches a
 * modifier on, with Deactivate, which restores its default. Production and SellPrice replace a
 * Management boost with their own value and reset it to 1. The two unlimited effects toggle flags
 * on the tile resource or on the extractor storage. A null building is ignored, and the base
 * CardEffect does nothing.
 */
using UnityEngine;
using meldenex.control;
using meldenex.data;
using meldenex.industry.buildings;
using meldenex.resources;

using meldenex.industry.cards.effects;
using meldenex.industry.equipment;

namespace meldenex.industry.cards.effects
{
    public class CardEffect
    {
        public CardEffectType type;

        public CardEffect(CardEffectType type)
        {
            this.type = type;
        }

        public virtual void Activate(Building building)
        {
        }

        public virtual void Deactivate(Building building)
        {
        }
    }

    public class Production : CardEffect
	{
        public float productionBoost;

        public Production(float productionBoost) : base(CardEffectType.Production)
		{
            this.productionBoost = productionBoost;
        }

        public override void Activate(Building building)
        {
            // Applies to any ExtractorBuilding, including subclasses. The boost is set, not
            // multiplied, so a second Production effect overwrites the first, and deactivating
            // either resets it to 1.
            if (building != null)
            {
                if (building is ExtractorBuilding)
                {
                    (building as ExtractorBuilding).management.productionBoost = productionBoost;
                }
            }
        }

        public override void Deactivate(Building building)
        {
            if (building != null)
            {
                if (building is ExtractorBuilding)
                {
                    (building as ExtractorBuilding).management.productionBoost = 1.0f;
                }
            }
        }
    }

    public class SellPrice : CardEffect
    {
        public float sellBoost;

        public SellPrice(float sellBoost) : base(CardEffectType.SellPrice)
        {
            this.sellBoost = sellBoost;
        }

        public override void Activate(Building building)
        {
            // Same rule as Production: sellBoost is replaced by this value and set back to 1 on
            // deactivation.
            if (building != null)
            {
                if (building is ExtractorBuilding)
                {
                    (building as ExtractorBuilding).management.sellBoost = sellBoost;
                }
            }
        }

        public override void Deactivate(Building building)
        {
            if (building != null)
            {
                if (building is ExtractorBuilding)
                {
                    (building as ExtractorBuilding).management.sellBoost = 1.0f;
                }
            }
        }
    }

    public class UnlimitedDeposits : CardEffect
    {
        public UnlimitedDeposits() : base(CardEffectType.Deposits)
        {
        }

        public override void Activate(Building building)
        {
            if (building != null)
            {
                // Checks the type field rather than the class, so only buildings whose type is
                // Extractor are affected. The flag goes on the tile's active resource.
                if (building.type == BuildingType.Extractor)
                {
                    building.tile.resource.unlimited = true;
                }
            }
        }

        public override void Deactivate(Building building)
        {
            if (building != null)
            {
                if (building.type == BuildingType.Extractor)
                {
                    building.tile.resource.unlimited = false;
                }
            }
        }
    }

    public class UnlimitedStorage : CardEffect
    {
        public UnlimitedStorage() : base(CardEffectType.Storage)
        {
        }

        public override void Activate(Building building)
        {
            if (building != null)
            {
                // Same type check as UnlimitedDeposits; the cast expects a building whose type is
                // Extractor to be an ExtractorBuilding.
                if (building.type == BuildingType.Extractor)
                {
                    (building as ExtractorBuilding).storage.unlimited = true;
                }
            }
        }

        public override void Deactivate(Building building)
        {
            if (building != null)
            {
                if (building.type == BuildingType.Extractor)
                {
                    (building as ExtractorBuilding).storage.unlimited = false;
                }
            }
        }
    }
}
