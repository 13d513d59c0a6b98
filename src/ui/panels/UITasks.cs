using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.tasks;
using meldenex.ui.components;

namespace meldenex.ui.panels
{
    /// <summary>
    /// The current task: its title, what to do and its reward.
    /// </summary>
    public class UITasks : UIWindow
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI description;
        public UITaskReward reward;
        public Button close;

        void Awake()
        {
            close.onClick.AddListener(CloseWindow);
        }

        public override void OpenWindow()
        {
            base.OpenWindow();
            if (GameControl.game != null && GameControl.game.taskControl != null)
            {
                GameControl.game.taskControl.taskUpdated -= OnTaskUpdated;
                GameControl.game.taskControl.taskUpdated += OnTaskUpdated;
            }
            Refresh();
        }

        /// <summary>
        /// GameControl has paid a finished story task and moved on already: the tasks button
        /// shows once the tutorial is over, and a map task's reward is shown.
        /// </summary>
        void OnTaskUpdated(TaskBase task)
        {
            if (task.type == TaskType.Metropolis) return;
            GameControl game = GameControl.game;
            TaskBase current = game.taskControl.currentTask;
            game.uiGame.TasksControl.SetActive(current != null && current.type != TaskType.Tutorial);
            if (task.type == TaskType.Map) game.uiGame.reward.Open(task);
        }

        public void Refresh()
        {
            TaskBase task = GameControl.game != null && GameControl.game.taskControl != null ? GameControl.game.taskControl.currentTask : null;
            title.text = task != null ? task.title : string.Empty;
            description.text = task != null ? task.description : string.Empty;
            reward.Setup(task != null && task.hasReward ? task.rewards[0] : null);
        }
    }
}
