/*
 * Shows how long the player was away and what was earned, and offers an ad tagged ResumePlay;
 * DoubleAmount relabels the earnings at twice the stored amount.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using meldenex.control;
using meldenex.data;
using meldenex.resources;
using meldenex.tasks;
using meldenex.industry;
using meldenex.data.location;
using meldenex.ui.components;
using meldenex.ui.panels;
using meldenex.control.platforms;

namespace meldenex.ui.panels
{
    public class UIResume : UIWindow
    {
        public Button watchAd;
        public Button close;

        public TextMeshProUGUI TimeLabel;
        public TextMeshProUGUI EarningLabel;

        public double amount;
        private void Start()
        {
            this.close.onClick.AddListener(CloseWindow);
            this.watchAd.onClick.AddListener(OnDouble);
        }
        private void OnDouble()
        {
            if (AndroidAdsControl.ads.AdAvailable)
            {
                AndroidAdsControl.ads.ShowAd(AdRewardType.ResumePlay);
            }
            // Disabled after any tap, whether or not an ad was shown, so the button works once per
            // opening.
            this.watchAd.interactable = false;
        }
        public void Open(double seconds, double amount)
        {
            OpenWindow();
            // Whole minutes padded to two digits: 125 seconds gives 02 and 7200 gives 120.
            this.TimeLabel.text = "You were away for " + Mathf.Floor((float)seconds/60).ToString("00") + " minutes";
            this.EarningLabel.text = Formater.FormatNumber(amount,false);
            this.amount = amount;
            // Offered only when something was earned and an ad is available.
            this.watchAd.interactable = amount > 0 && AndroidAdsControl.ads.AdAvailable;
            GameControl.game.PlayFantastic();
            gameObject.SetActive(true);
        }
        public void DoubleAmount()
        {
            // Only the label changes; amount stays the same, so repeated calls still show twice
            // the original.
            this.EarningLabel.text = Formater.FormatNumber(this.amount * 2, false);
        }
        public override void CloseWindow()
        {
            base.CloseWindow();
            gameObject.SetActive(false);
        }
    }
}
