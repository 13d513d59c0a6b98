/*
 * Event kinds a train row reports, and the task overlays the game can show.
 */
namespace meldenex.ui.components
{
    public enum TrainEventType
    {
        Update,
        Edit,
        Change,
        DeleteStation,
        ViewStation
    }
}

namespace meldenex.ui.overlays
{
    public enum TaskOverlayType
    {
        Crate,
        Tutorial
    }
}
