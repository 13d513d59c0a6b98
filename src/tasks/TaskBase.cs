/*
 * Holds a task's text, rewards and active and completed flags. Subclasses override Activate and
 * Deactivate to show or hide their own UI around these flags.
 */
using System.Collections.Generic;
using meldenex.control;

namespace meldenex.tasks
{
    /// <summary>
    /// A goal shown to the player. Completing an active task raises TaskControl.taskUpdated once.
    /// </summary>
    public class TaskBase
    {
        public TaskType type;
        public string title;
        public string description;

        public bool hasReward { get { return rewards.Count > 0; } }
        public List<TaskEntry> rewards = new List<TaskEntry>();

        public bool active;
        public bool completed;

        public TaskBase(TaskType type, string title, string description)
        {
            this.type = type;
            this.title = title;
            this.description = description;
        }

        public void AddReward(TaskRewardType rewardType, double amount)
        {
            rewards.Add(new TaskEntry(rewardType, amount));
        }

        public virtual void Activate()
        {
            active = true;
        }

        public virtual void Deactivate()
        {
            active = false;
        }

        public virtual void Complete()
        {
            // Completing a task that was never activated, or one already completed, does nothing.
            if (!active || completed) { return; }

            completed = true;
            // Deactivate runs before listeners hear of the completion, so a subclass has already
            // torn down its UI by then.
            Deactivate();
            GameControl.game.taskControl.OnTaskUpdated(this);
        }
    }
}
