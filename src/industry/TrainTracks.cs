using meldenex.data;
using meldenex.data.location;

namespace meldenex.industry
{
    /// <summary>
    /// A piece of railway; trains find their paths over tracks and stations.
    /// </summary>
    public class TrainTracks : Building
    {
        public TrainTracks(Tile tile) : base(tile)
        {
            name = "Tracks" + id;
            type = BuildingType.Tracks;
        }
    }
}
