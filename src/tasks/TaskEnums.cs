/*
 * Kinds of task, reward and map goal used by tasks.
 */
namespace meldenex.tasks
{
    public enum TaskType { Tutorial, Map, Metropolis }

    public enum TaskRewardType { Gold, TimeCrystal }

    public enum MapTaskType { PassengerTransfer, AreaUnlock }
}
