/*
 * Shows the reward for a task. Open displays the task's first reward, or an empty reward slot, and
 * calls GameControl's PlayFantastic; closing hides the window and has GameControl load the current
 * task. Subclasses can override Open, OnCloseWindow and the empty OnWatchAd hook.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using GameSparks.Core;
using GameSparks;
using GameSparks.Api;

using meldenex.utils;
using meldenex.resources;
using meldenex.data;
using meldenex.data.location;
using meldenex.control;
using meldenex.tasks;
using meldenex.tasks.task;
using meldenex.ui.components;
using meldenex.ui.panels;
using DG.Tweening;
using meldenex.control.platforms;

namespace meldenex.ui.panels
{
    public class UIReward : UIWindow
    {
        public Button Close;
        public Button Close2;
        public UITaskReward Reward1;
        public GameObject AdBG;
        public Button WatchAd;
        public TextMeshProUGUI WatchAdLabel;
        public void Awake()
        {
            Close.onClick.AddListener(OnCloseWindow);
            // Close2 and WatchAd are optional and are wired only when assigned.
            if (Close2 != null)
            {
                Close2.onClick.AddListener(OnCloseWindow);
            }
            if (WatchAd != null)
            {
                WatchAd.onClick.AddListener(OnWatchAd);
            }
        }
        protected virtual void OnWatchAd()
        {
        }

        public virtual void Open(TaskBase currentTask)
        {
            // A null task does nothing, and the window stays closed.
            if (currentTask != null)
            {
                OpenWindow();
                if (currentTask.hasReward)
                {
                    Reward1.Setup(currentTask.rewards[0]);
                    // AdBG is hidden only when there is a reward; otherwise its state is left as
                    // is.
                    AdBG.SetActive(false);
                }
                else
                {
                    Reward1.Setup(null);
                }
                GameControl.game.PlayFantastic();
                gameObject.SetActive(true);
            }
        }
        public virtual void OnCloseWindow()
        {
            CloseWindow();
            gameObject.SetActive(false);
            GameControl.game.LoadCurrentTask();
        }
    }
}
