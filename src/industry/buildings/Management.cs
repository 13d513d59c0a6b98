/*
 * Turns an extractor's output into money and holds the multipliers that cards and upgrades set.
 * Sales add to moneyPS until GetMoneyPS reads and clears it. CalculateProduction applies the
 * production boost to raw output.
 */
using meldenex.industry.equipment;
using meldenex.resources;
using meldenex.industry.cards;

using meldenex.control;

namespace meldenex.industry.buildings
{
    public class Management
    {
        public ExtractorBuilding building;

        public double moneyPS;
        public double lastMoneyPS;

        public Resource resource;

        /* Card & modifiers */
        public float sellBoost;
        public float upgradeSellBoost;
        public float productionBoost;
        private Card card;
        /**/

        public Management(ExtractorBuilding building, Resource resource)
        {
            this.building = building;
            this.resource = resource;
            sellBoost = 1.0f;
            upgradeSellBoost = 1.0f;
            productionBoost = 1.0f;
        }

        public void SetLevel(int level)
        {
            // Each level adds half a percent to sale value; level 20 gives 1.1.
            upgradeSellBoost = 1.0f + (level * 0.005f);
        }

        public double SellAmount(long amount)
        {
            // Value is amount times base value times the upgrade and area boosts. sellBoost is
            // applied separately in SellProduct.
            return (amount * resource.baseValue) * upgradeSellBoost * building.tile.area.boost;
        }

        public void AddCard(Card card)
        {
            this.card = card;
            card.Activate(building);
        }

        public void RemoveCard()
        {
            // Needs a card added through AddCard first.
            card.Deactivate(building);
            card = null;
        }

        public void SellProduct(long productionPS)
        {
            this.moneyPS += SellAmount(productionPS) * sellBoost;
        }

        public double GetMoneyPS()
        {
            // Returns the money gathered since the previous call and starts the next period at
            // zero.
            lastMoneyPS = moneyPS;
            moneyPS = 0;
            return lastMoneyPS;
        }

        public long CalculateProduction(long productionPS)
        {
            // The cast truncates toward zero.
            return (long)(productionPS * productionBoost);
        }
    }
}   
