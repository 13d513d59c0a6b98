/*
 * Reward popup shown after a metropolis task. It shows the cash earned and either the next
 * ingredient with its amount or a message that the quests are complete, then calls PlayFantastic.
 * The Double button offers a rewarded ad only when one is ready. DoubleEarned redraws the cash at
 * twice the amount stored by Open. The animator's popup flag is set on open and cleared on close.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.control.platforms;
using meldenex.data;
using meldenex.tasks.task;
using meldenex.utils;
using Debug = UnityEngine.Debug;

namespace meldenex.ui.panels
{
    public class UICityReward : UIWindow
    {
        public Animator animator;
        public Button Close;
        public Button Double;
        public TextMeshProUGUI cash;
        public Image Icon1;
        public TextMeshProUGUI Amount1;

        public double earned;

        public void Awake()
        {
            Close.onClick.AddListener(CloseWindow);
            Double.onClick.AddListener(OnDouble);
        }

        /// <summary>
        /// The button is disabled after one press whether or not an ad was shown, so doubling can
        /// be tried once per opening.
        /// </summary>
        void OnDouble()
        {
            if (AndroidAdsControl.ads.AdAvailable)
            {
                AndroidAdsControl.ads.ShowAd(AdRewardType.MetropolisReward);
            }
            Double.interactable = false;
        }

        public void Open(double earned, MetropolisTask metropolisTask)
        {
            OpenWindow();
            gameObject.SetActive(true);

            cash.text = Formater.FormatNumber(earned, true);
            // Enabled again on each Open only if an ad is ready at that moment.
            Double.interactable = AndroidAdsControl.ads.AdAvailable;

            animator.SetBool("popup", true);
            // A resourceType of None means no task follows, so text replaces the icon. Otherwise
            // the icon comes from the metropolis's first factory ingredient, not from the task's
            // resourceType.
            if (metropolisTask.resourceType != ResourceType.None)
            {
                Icon1.gameObject.SetActive(true);
                Icon1.sprite = GameControl.game.values.resourceIcons.ResolveType(metropolisTask.metropolis.factoryResource.ingredient1.type);
                Amount1.text = Formater.FormatNumber(metropolisTask.metropolis.factoryResource.ingredient1.quantity, true);
            }
            else
            {
                Icon1.gameObject.SetActive(false);
                Amount1.text = "Quests Complete!";
            }
            GameControl.game.PlayFantastic();
            this.earned = earned;
        }

        /// <summary>
        /// Uses the amount stored at Open: 1500 earned shows 3000. It passes false to the
        /// formatter, where Open passes true.
        /// </summary>
        public void DoubleEarned()
        {
            cash.text = Formater.FormatNumber(earned * 2, false);
        }
        public override void CloseWindow()
        {
            base.CloseWindow();
            animator.SetBool("popup", false);
            gameObject.SetActive(false);
        }
    }
}
