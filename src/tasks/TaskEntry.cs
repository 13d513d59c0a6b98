namespace meldenex.tasks
{
    /// <summary>
    /// One reward of a task: what is paid and how much.
    /// </summary>
    public class TaskEntry
    {
        public TaskRewardType rewardType;
        public double amount;

        public TaskEntry(TaskRewardType rewardType, double amount)
        {
            this.rewardType = rewardType;
            this.amount = amount;
        }
    }
}
