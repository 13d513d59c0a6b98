/*
 * Pairs a resource type with an integer quantity, as the city uses for its remaining request.
 */
using meldenex.data;

namespace meldenex.resources
{
    public class Ingredient
    {
        public ResourceType type;
        public int quantity;

        public Ingredient(ResourceType type, int quantity)
        {
            this.type = type;
            this.quantity = quantity;
        }
    }
}
