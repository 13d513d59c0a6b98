/*
 * Builds the list of story tasks for the current mode and walks through it by index. The mode and
 * index are read from ObscuredPrefs when the control is created and are written back whenever they
 * change. LoadCurrentTask must then be called to activate the task at that index. Tasks report
 * their own completion back through OnTaskUpdated to the taskUpdated listeners, and advancing is
 * left to NextTask.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using meldenex.data;
using meldenex.tasks.task;

namespace meldenex.tasks
{
    /// <summary>
    /// The story task chain: tutorial steps, then map goals. The index of the current task is kept
    /// in ObscuredPrefs, so LoadCurrentTask resumes where the player left off.
    /// </summary>
    public class TaskControl
    {
        public const string TaskIndexKey = "taskIndex";
        public const string TaskModeKey = "taskMode";

        public delegate void TaskUpdated(TaskBase task);
        public TaskUpdated taskUpdated;

        public TaskBase currentTask;
        public List<TaskBase> tasks;
        public MapType mode;
        public int index;

        public TaskControl()
        {
            // Defaults to Story mode at index 0 when nothing is saved. The stored index is not
            // checked against the list here.
            mode = (MapType)ObscuredPrefs.GetInt(TaskModeKey, (int)MapType.Story);
            index = ObscuredPrefs.GetInt(TaskIndexKey, 0);
            tasks = CreateTasks(mode);
        }

        /// <summary>
        /// Starts the chain of a new game in this mode from its first task.
        /// </summary>
        public void SetMode(MapType mode)
        {
            if (currentTask != null) { currentTask.Deactivate(); }
            // Nothing is activated here; LoadCurrentTask has to follow to start the first task.
            currentTask = null;

            this.mode = mode;
            tasks = CreateTasks(mode);
            index = 0;
            SaveIndex();
        }

        public void LoadCurrentTask()
        {
            // An index outside the list leaves no current task. That happens after the last task,
            // or in any mode other than Story, where the list is empty.
            TaskBase task = (index >= 0 && index < tasks.Count) ? tasks[index] : null;
            if (currentTask != null && currentTask != task) { currentTask.Deactivate(); }

            currentTask = task;
            // A task that is already completed stays current but is not activated again.
            if (currentTask != null && !currentTask.completed) { currentTask.Activate(); }
        }

        public void NextTask()
        {
            if (currentTask != null) { currentTask.Deactivate(); }
            // The index stops at tasks.Count, one past the last task. With six tasks, index 5
            // becomes 6 and then stays at 6, and LoadCurrentTask finds nothing.
            if (index < tasks.Count) { index++; }
            SaveIndex();
            LoadCurrentTask();
        }

        /// <summary>
        /// Completes the current tutorial step once the map shows what it asks for; cities call
        /// this on every tick.
        /// </summary>
        public void CheckTasks()
        {
            TutorialTask tutorial = currentTask as TutorialTask;
            if (tutorial != null && tutorial.active && tutorial.IsDone())
            {
                tutorial.Complete();
            }
        }

        public void OnTaskUpdated(TaskBase task)
        {
            if (taskUpdated != null) { taskUpdated(task); }
        }

        void SaveIndex()
        {
            ObscuredPrefs.SetInt(TaskIndexKey, index);
            // The mode is saved with the index so that the constructor rebuilds the same list the
            // index points into.
            ObscuredPrefs.SetInt(TaskModeKey, (int)mode);
        }

        static List<TaskBase> CreateTasks(MapType mode)
        {
            List<TaskBase> list = new List<TaskBase>();
            // Only Story mode has tasks; other modes get an empty list.
            if (mode != MapType.Story) { return list; }

            list.Add(new TutorialTask(TutorialTask.Goal.Tap,
                "Welcome, Mayor! The city in the middle asks for resources. Deliver them and it pays you and grows friendlier.", ""));
            list.Add(new TutorialTask(TutorialTask.Goal.BuildExtractor,
                "Tap a tile with a raw material next to the city and build an extractor on it.", "BUILD AN EXTRACTOR"));
            list.Add(new TutorialTask(TutorialTask.Goal.CityRequest,
                "An extractor next to the city sends it what it asks for. Complete the city's first request.", "COMPLETE A CITY REQUEST"));
            list.Add(new TutorialTask(TutorialTask.Goal.BuildFactory,
                "Factories turn two materials into a product worth more. Build a factory next to its ingredients.", "BUILD A FACTORY"));

            MapTask unlock = new MapTask(MapTaskType.AreaUnlock, "New lands", "Use a key to unlock a neighbouring area.");
            unlock.AddReward(TaskRewardType.Gold, 50000);
            list.Add(unlock);

            MapTask passengers = new MapTask(MapTaskType.PassengerTransfer, "All aboard", "Carry passengers by train from one city to another.");
            passengers.AddReward(TaskRewardType.TimeCrystal, 2);
            list.Add(passengers);

            return list;
        }
    }
}
