/*
 * Shows the tech point total and one tech tree tab at a time, and sends tech point purchases and
 * the game reset to GameControl. Every action ends in Refresh, which wraps the tab index into
 * range and marks tabs below the map's tech level as unlocked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.data;
using meldenex.utils;

namespace meldenex.ui.panels
{
    /// <summary>
    /// Tech points and what they buy (production boost, gold, a key, colonists), and the tech
    /// tree tabs in unlock order, reached ones marked.
    /// </summary>
    public class UITechTree : UIWindow
    {
        public TextMeshProUGUI techPoints;
        public TextMeshProUGUI tab;
        public Button nextTab;
        public Button boost;
        public Button gold;
        public Button key;
        public Button colonists;
        public Button reset;
        public Button close;

        public int selectedTab;

        void Awake()
        {
            // The index grows without bound here; Refresh brings it back into range.
            nextTab.onClick.AddListener(() => { selectedTab++; Refresh(); });
            boost.onClick.AddListener(() => Buy(TechSpecialType.Boost));
            gold.onClick.AddListener(() => Buy(TechSpecialType.Gold));
            key.onClick.AddListener(() => Buy(TechSpecialType.Key));
            colonists.onClick.AddListener(() => Buy(TechSpecialType.Colonists));
            // The window closes before the reset starts.
            reset.onClick.AddListener(() => { CloseWindow(); GameControl.game.ResetGame(); });
            close.onClick.AddListener(CloseWindow);
        }

        public void Open()
        {
            OpenWindow();
            Refresh();
        }

        public void SelectFirstTab()
        {
            selectedTab = 0;
            Refresh();
        }

        void Buy(TechSpecialType type)
        {
            GameControl.game.TechSpecialBoost(type);
            Refresh();
        }

        public void Refresh()
        {
            GameControl game = GameControl.game;
            if (game == null || game.map == null || game.gameData == null) return;
            techPoints.text = Formater.FormatNumber(game.gameData.techPoints, true);
            int count = game.map.mapValues.techTreeTabs.Count;
            // With no tabs the label is blanked and selectedTab is left as it is.
            if (count == 0) { tab.text = string.Empty; return; }
            // With 3 tabs, index 3 wraps to 0, so the button cycles 1/3, 2/3, 3/3, 1/3.
            selectedTab = selectedTab % count;
            ResourceType type = game.map.mapValues.techTreeTabs[selectedTab];
            // With techLevel 2 the first two tabs get (unlocked), e.g. 2/3 followed by the tab's
            // type name.
            tab.text = (selectedTab + 1) + "/" + count + " " + TypeUtil.GetTypeString(type.ToString()) + (selectedTab < game.map.techLevel ? " (unlocked)" : string.Empty);
        }
    }
}
