using TMPro;
using UnityEngine;
using meldenex.control;
using meldenex.tasks;

namespace meldenex.ui.components
{
    /// <summary>
    /// A task's reward: amount and kind (gold or time crystals); no reward hides the row.
    /// </summary>
    public class UITaskReward : MonoBehaviour
    {
        public TextMeshProUGUI amount;

        public TaskEntry entry;

        public void Setup(TaskEntry entry)
        {
            this.entry = entry;
            gameObject.SetActive(entry != null);
            if (entry == null) return;
            string kind = entry.rewardType == TaskRewardType.Gold ? " Gold" : " Time Crystals";
            amount.text = Formater.FormatNumber(entry.amount, true) + kind;
        }
    }
}
