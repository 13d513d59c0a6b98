using meldenex.data;

namespace meldenex.resources
{
    /// <summary>
    /// Static data of one resource: its costs, production and sale value, and for products the two
    /// ingredients one unit is made of.
    /// </summary>
    public class Resource
    {
        public ResourceType type;
        public double baseCost;
        public double baseCostMultiplier;
        public int baseProduction;
        public double baseValue;
        public long deposits;
        public Ingredient ingredient1;
        public Ingredient ingredient2;

        public Resource(ResourceType type, double baseCost, double baseCostMultiplier, int baseProduction, double baseValue, long deposits, Ingredient ingredient1 = null, Ingredient ingredient2 = null)
        {
            this.type = type;
            this.baseCost = baseCost;
            this.baseCostMultiplier = baseCostMultiplier;
            this.baseProduction = baseProduction;
            this.baseValue = baseValue;
            this.deposits = deposits;
            this.ingredient1 = ingredient1;
            this.ingredient2 = ingredient2;
        }
    }
}
