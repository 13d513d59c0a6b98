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
            Refresh();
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
