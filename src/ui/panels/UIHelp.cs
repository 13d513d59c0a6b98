/*
 * Runs a tabbed help window in which each of ten toggles shows its own page when switched on.
 * ShowPage hides every page, activates the chosen one, recalculates the list layout and scrolls
 * back to the top. Open also works as a switch: it shows the requested page when the window is
 * hidden and closes the window when it is already shown.
 */
using System; 

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

using meldenex.control;
using meldenex.data;
using meldenex.tasks;
using meldenex.resources;
using meldenex.industry;
using meldenex.data.location;
using meldenex.ui.components;
using meldenex.utils;

namespace meldenex.ui.panels
{
    public class UIHelp : UIWindow
    {
        public Button Close;
        public ScrollRect HelpScroll;
        public VerticalLayoutGroup VList;

        public Toggle HowToPlay;
        public Toggle Hints;
        public Toggle MainScreen;
        public Toggle Create;
        public Toggle Extractor;
        public Toggle Factory;
        public Toggle Transportation;
        public Toggle Cities;
        public Toggle Fabricator;
        public Toggle Progress;
        

        public GameObject PageHowToPlay;
        public GameObject PageHints;
        public GameObject PageMainScreen;
        public GameObject PageCreate;
        public GameObject PageExtractor;
        public GameObject PageFactory;
        public GameObject PageTransportation;
        public GameObject PageCities;
        public GameObject PageFabricator;
        public GameObject PageProgress;
        /// <summary>
        /// Page objects collected in Awake so HidePages can loop over them; their order does not
        /// matter, since every one is hidden.
        /// </summary>
        private GameObject[] pages;
        /// <summary>
        /// Loop index for HidePages, kept as a field.
        /// </summary>
        private int pageIndex;
        private int pageCount;
    public void Awake()
        {
            Close.onClick.AddListener(CloseWindow);
            pages = new GameObject[]
            {
                PageHowToPlay,
                PageHints,
                PageMainScreen,
                PageCreate,
                PageExtractor,
                PageFactory,
                PageTransportation,
                PageCities,
                PageFabricator,
                PageProgress
            };
            pageCount = pages.Length;
            // Each listener reacts only when its toggle turns on; a toggle turning off does
            // nothing, so only the newly selected toggle changes the page.
            HowToPlay.onValueChanged.AddListener((bool on) => {
                if (on)
                    ShowPage(HelpType.HowToPlay);
            });
            Hints.onValueChanged.AddListener((bool on) => {
                if (on)
                    ShowPage(HelpType.Hints);
            });
            MainScreen.onValueChanged.AddListener((bool on) => {
                if (on)
                    ShowPage(HelpType.MainScreen);
            });
            Create.onValueChanged.AddListener((bool on) => {
                if (on)
                    ShowPage(HelpType.Create);
            });
            Extractor.onValueChanged.AddListener((bool on) => {
                if (on)
                    ShowPage(HelpType.Extractor);
            });
            Factory.onValueChanged.AddListener((bool on) => {
                if (on)
                    ShowPage(HelpType.Factory);
            });
            Transportation.onValueChanged.AddListener((bool on) => {
                if (on)
                    ShowPage(HelpType.Transportation);
            });
            Cities.onValueChanged.AddListener((bool on) => {
                if (on)
                    ShowPage(HelpType.Cities);
            });
            Fabricator.onValueChanged.AddListener((bool on) => {
                if (on)
                    ShowPage(HelpType.Fabricator);
            });
            Progress.onValueChanged.AddListener((bool on) => {
                if (on)
                    ShowPage(HelpType.Progress);
            });
        }
        /// <summary>
        /// When the window is already open, the type argument is ignored and the window closes. The
        /// page is chosen before activation, so the window appears with the right content.
        /// </summary>
        public void Open(HelpType type = HelpType.HowToPlay)
        {
            if (!gameObject.activeSelf)
            {
                ShowPage(type);
                gameObject.SetActive(true);
                OpenWindow();
            }
            else
                CloseWindow();
        }
        private void ShowPage(HelpType type)
        {
            // Hiding all pages first leaves exactly one visible for a listed HelpType; a value not
            // in the switch leaves every page hidden.
            HidePages();
            switch (type)
            {
                case HelpType.HowToPlay:
                    this.PageHowToPlay.SetActive(true);
                    break;
                case HelpType.Hints:
                    this.PageHints.SetActive(true);
                    break;
                case HelpType.MainScreen:
                    this.PageMainScreen.SetActive(true);
                    break;
                case HelpType.Create:
                    this.PageCreate.SetActive(true);
                    break;
                case HelpType.Extractor:
                    this.PageExtractor.SetActive(true);
                    break;
                case HelpType.Factory:
                    this.PageFactory.SetActive(true);
                    break;
                case HelpType.Transportation:
                    this.PageTransportation.SetActive(true);
                    break;
                case HelpType.Cities:
                    this.PageCities.SetActive(true);
                    break;
                case HelpType.Fabricator:
                    this.PageFabricator.SetActive(true);
                    break;
                case HelpType.Progress:
                    this.PageProgress.SetActive(true);
                    break;
            }
            // Layout is recalculated for the newly visible page before scrolling; a normalized
            // position of 1 is the top of a vertical scroll rect.
            VList.CalculateLayoutInputVertical();
            this.HelpScroll.verticalNormalizedPosition = 1;
        }
        private void HidePages()
        {
            // Counts down from the last page to index 0, deactivating each one.
            for (pageIndex = this.pageCount - 1; pageIndex >= 0; --pageIndex)
            {
                this.pages[pageIndex].SetActive(false);
            }
        }
        public override void CloseWindow()
        {
            base.CloseWindow();
            gameObject.SetActive(false);
        }
    }
}
