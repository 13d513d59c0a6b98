/*
 * Save keys for train state, part of the shared Fields partial class.
 */
namespace meldenex.data
{
    public static partial class Fields
    {
        public const string TrainPathI = "trainPathI";
        public const string TrainRouteI = "trainRouteI";
        public const string TrainAtStation = "trainAtStation";
    }
}
