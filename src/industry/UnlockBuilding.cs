using meldenex.data;
using meldenex.data.location;

namespace meldenex.industry
{
    /// <summary>
    /// The marker on an unexplored area's border; GameControl.UnlockArea opens the area with a key.
    /// </summary>
    public class UnlockBuilding : Building
    {
        public UnlockBuilding(Tile tile) : base(tile)
        {
            name = "Unlock" + id;
            type = BuildingType.Unlock;
        }
    }
}
