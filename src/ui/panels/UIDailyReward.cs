/*
 * Shows the daily reward strip. ShowDailyReward opens the window and sets each of eight slots'
 * icon, day number and caption from the slot's position among its siblings and the length of the
 * streak. Collect asks GameControl to claim the reward and then closes the window.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

using meldenex.control;
using meldenex.resources;
using meldenex.data;
using meldenex.utils;
using meldenex.industry;
using meldenex.tasks;
using meldenex.ui.components;

using System.Collections.Generic;

namespace meldenex.ui.panels
{
    public class UIDailyReward : UIWindow
    {

        public Sprite RewardGold;
        public Sprite RewardCrystal;
        public Sprite RewardCola;
        public Button Close;
        public Button Collect;
        public UIDailyRewardSlot currentReward;
        [SerializeField]
        public List<UIDailyRewardSlot> rewards;

        public void Awake()
        {
            Close.onClick.AddListener(CloseWindow);
            Collect.onClick.AddListener(OnCollect);
        }

        private void OnCollect()
        {
            GameControl.game.gameSparks.CheckDailyReward(true);
            CloseWindow();
        }
        public void ShowDailyReward(int daysInARow)
        {
            OpenWindow();
            gameObject.SetActive(true);
            // Moves the current-reward marker to the streak position; the slot captions below are
            // chosen by sibling index, which is read after this move.
            currentReward.transform.SetSiblingIndex(daysInARow);
            // The cash bonus is 0.123 of cashSession, so 1000 gives 123; only a cash slot on the
            // current day shows it.
            string cashBonus = Formater.FormatNumber(GameControl.game.map.cashSession * 0.123f, true);
            string desc;
            Sprite icon;
            bool isCash;
            string title;
            UIDailyRewardSlot slot;
            // Reads rewards[0] to rewards[7], so the list needs at least eight slots.
            for (int i = 0; i < 8; i++)
            {
                slot = rewards[i];
                int sibling = slot.transform.GetSiblingIndex();
                // Positions 2 and 5 give crystals, position 7 gives cola, and all others give
                // cash. With daysInARow 3, slots 0 to 2 read Collected!, slot 3 is cash and shows
                // the bonus, and slot 5 shows x 2 under the title 6.
                if (sibling == 2 || sibling == 5)
                {
                    icon = RewardCrystal;
                    desc = (sibling == 2) ? "x 1" : "x 2";
                    isCash = false;
                }
                else if (sibling == 7)
                {
                    icon = RewardCola;
                    desc = "10";
                    isCash = false;
                }
                else
                {
                    icon = RewardGold;
                    desc = "Bonus!";
                    isCash = true;
                }
                title = (sibling + 1).ToString();
                if (sibling < daysInARow)
                {
                    slot.Setup(icon, title, "Collected!");
                }
                else if (sibling == daysInARow && isCash)
                {
                    slot.Setup(icon, title, cashBonus);
                }
                else
                {
                    slot.Setup(icon, title, desc);
                }
            }
        }
        public override void CloseWindow()
        {
            base.CloseWindow();
            gameObject.SetActive(false);
        }
    }
}
