using meldenex.data;

namespace meldenex.resources
{
    /// <summary>
    /// An inventory entry: a resource bound for the building (city) with the given id.
    /// </summary>
    public class BuildingResource
    {
        public ResourceType type;
        public int id;
    }
}
