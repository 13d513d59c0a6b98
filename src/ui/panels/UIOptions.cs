/*
 * Runs the options window. Awake wires the buttons, the sound and music toggles and the new-game
 * confirmation, and builds the version label from LoadManager.VER. Open fills the stats text with
 * resets, lifetime cash and session cash and syncs both toggles to SoundManager's mute state
 * before showing itself. Starting a new game goes through a confirmation step, and three press
 * handlers open external links.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using GameSparks;
using GameSparks.Api;
using meldenex.control;
using meldenex.data;
using meldenex.resources;
using meldenex.tasks;
using meldenex.industry;
using meldenex.data.location;
using meldenex.ui.components;
using meldenex.ui.panels;
using meldenex.utils;
using meldenex.serialize;

namespace meldenex.ui.panels
{
    public class UIOptions : UIWindow
    {
        public Toggle toggleSFX;
        public Toggle toggleMusic;
        public Button Close;
        public Button NewGame;
        public Button SaveGame;
        public TextMeshProUGUI LastSaveLabel;
        public TextMeshProUGUI Stats;
        public TextMeshProUGUI version;

        public UIConfirm newGameConfirm;

        public PressHandler Contact;
        public PressHandler Twitter;
        public PressHandler FB;

        public void Awake()
        {
            Close.onClick.AddListener(CloseWindow);
            NewGame.onClick.AddListener(OpenNewGameConfirm);
            SaveGame.onClick.AddListener(OnSaveGame);

            Contact.OnPress.AddListener(OnContact);
            Twitter.OnPress.AddListener(OnTwitter);
            FB.OnPress.AddListener(OnFB);
            
            version.text = "Rocket Valley Tycoon " + LoadManager.VER;

            toggleSFX.onValueChanged.AddListener(OnSFXToggle);
            toggleMusic.onValueChanged.AddListener(OnMusicToggle);
            newGameConfirm.confirmed += OnNewGame;
            // The confirmation starts hidden and is shown only by the New Game button.
            newGameConfirm.gameObject.SetActive(false);
        }

        private void OnSaveGame()
        {
            GameControl.game.SaveRemote();
        }

        private void OpenNewGameConfirm()
        {
            this.newGameConfirm.gameObject.SetActive(true);
        }
        /// <summary>
        /// A toggle that is on means muted, matching how Open copies GetSoundMuted into isOn.
        /// </summary>
        private void OnSFXToggle(bool value)
        {
            SoundManager.SetSoundMuted(value);
        }
        private void OnMusicToggle(bool value)
        {
            SoundManager.SetMusicMuted(value);
        }
        public void Open()
        {
            OpenWindow();
            this.Stats.text = "Resets: " + GameControl.game.map.resets +
                "\nLife time cash:" + Formater.FormatNumber(GameControl.game.map.lifeTimeCash, true) +
                "\nCash Session:" + Formater.FormatNumber(GameControl.game.map.cashSession, true);
            // Setting isOn fires onValueChanged when the value changes, which writes the same mute
            // state back to SoundManager.
            this.toggleSFX.isOn = SoundManager.GetSoundMuted();
            this.toggleMusic.isOn = SoundManager.GetMusicMuted();
            gameObject.SetActive(true);
        }
        private void OnContact()
        {
            Application.OpenURL("mailto:info@examplestudio.example?subject=Rocket%20Valley%20Tycoon");
        }
        private void OnTwitter()
        {
            Application.OpenURL("https://twitter.com/ExampleStudio");
        }
        private void OnFB()
        {
            Application.OpenURL("https://www.facebook.com/examplestudio/");
        }
        /// <summary>
        /// Reached only through newGameConfirm.confirmed, never directly from the button.
        /// </summary>
        private void OnNewGame()
        {
            newGameConfirm.gameObject.SetActive(false);
            GameControl.game.NewGame();
            CloseWindow();
        }
        public override void CloseWindow()
        {
            base.CloseWindow();
            gameObject.SetActive(false);
        }
    }
}
