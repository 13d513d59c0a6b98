namespace meldenex.tasks.task
{
    /// <summary>
    /// A story goal met on the map; GameControl completes it when it sees the event happen.
    /// </summary>
    public class MapTask : TaskBase
    {
        public MapTaskType taskMapType;

        public MapTask(MapTaskType taskMapType, string title, string description) : base(TaskType.Map, title, description)
        {
            this.taskMapType = taskMapType;
        }
    }
}
