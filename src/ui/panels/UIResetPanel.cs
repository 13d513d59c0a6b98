/*
 * Shows how many rockets a launch pad sent and the points they earned, appearing one second after
 * Open is called.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

using meldenex.utils;
using meldenex.control;
using meldenex.tasks;
using meldenex.resources;
using meldenex.industry;
using meldenex.data;
using meldenex.data.location;
using meldenex.ui.components;

namespace meldenex.ui.panels
{
    public class UIResetPanel : MonoBehaviour
    {
        public TextMeshProUGUI rocketsAmount;
        public TextMeshProUGUI techpointsAmount;
        public Button Close;

        public void Awake()
        {
            Close.onClick.AddListener(OnClose);
        }
        public void Open(LaunchPad launchPad)
        {
            // Only on Earth is a value earned, rockets times SpecialCashPerRocket, so 5 rockets at
            // 20 each give 100; other map areas show 0.
            double colonists = 0;
            switch (GameControl.game.map.mapArea)
            {
                case MapAreaType.Earth:
                    colonists = launchPad.rockets * GameControl.game.map.mapValues.SpecialCashPerRocket;
                    break;
                default:
                    break;
            }
            this.rocketsAmount.text = Formater.FormatNumber(launchPad.rockets, true);
            this.techpointsAmount.text = Formater.FormatNumber(colonists, true);
            // The labels are set at once, but the panel activates after a one-second delay that
            // ignores time scale.
            DOVirtual.DelayedCall(1, () =>
            {
                this.gameObject.SetActive(true);
            }, true);
            
        }
        private void OnClose()
        {
            this.gameObject.SetActive(false);
        }
    }
}
