/*
 * Shows how much TV boost time remains, rewritten from the game data on every TickUpdate. The
 * button opens the store. Show switches between the play graphic and the countdown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.utils;

namespace meldenex.ui.components
{
    public class UITVBoost : UIVisible, ITickable
    {
        public GameObject Play;
        public TextMeshProUGUI Time;
        public Button OpenTV;

        void Awake()
        {
            OpenTV.onClick.AddListener(OnTV);
        }

        void OnTV()
        {
            GameControl.game.uiGame.store.Open();
        }

        public void TickUpdate()
        {
            Time.text = Formater.FormatTimeSingle(GameControl.game.gameData.boostTVTime);
        }

        /// <summary>
        /// Exactly one of the two children is active: true shows the countdown, and false shows the
        /// play graphic.
        /// </summary>
        public void Show(bool show)
        {
            Play.gameObject.SetActive(!show);
            Time.gameObject.SetActive(show);
        }
    }
}
