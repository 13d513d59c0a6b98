/*
 * Terrain, area kinds and the six neighbour directions; LaunchPad casts 0 to 5 to Direction.
 */
namespace meldenex.data.location
{
    public enum TileType { Plain, Grass, Forest, Hill }

    public enum AreaType { StartArea, MetropolisArea }

    public enum Direction { East, NorthEast, NorthWest, West, SouthWest, SouthEast }
}
