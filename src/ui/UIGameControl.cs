/*
 * Wires the HUD buttons to their panels in Awake and turns the create panel's choice into a
 * building in the game. TickUpdate is the per-tick refresh. It rewrites the cash, income, key and
 * crystal texts from the current map and game data, then ticks only the panels that are visible.
 * The remaining methods are small entry points for alerts, boosts, the resume and delete dialogs,
 * tile controls and the new-tech badge.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.ui.components;
using meldenex.ui.overlays;
using meldenex.ui.panels;

namespace meldenex.ui
{
    /// <summary>
    /// The game screen: the HUD (cash, income, keys, crystals, colonists on Mars) and every panel
    /// the game opens. A resource picked in the create panel becomes an extractor (raw material)
    /// or a factory on the selected tile.
    /// </summary>
    public class UIGameControl : MonoBehaviour
    {
        public UIWelcomeScreen welcome;
        public GameObject SpecialCashContainer;
        public TextMeshProUGUI SpecialCash;
        public UIAlert techReward;
        public GameObject TasksControl;
        public UITechTree techTree;
        public UIDailyReward dailyReward;
        public UIBuyAmount buyAmount;
        public UIOptions options;
        public UIHelp help;
        public UITasks tasks;
        public UITaskOverlays taskOverlays;
        public UIAlert zeppelinReward;
        public UICityReward cityReward;
        public UIOffline timeTravel;
        public UIChangeResourceHelp changeResourceHelp;
        public UIStore store;
        public UISuccessfulPurchase succesfulPurchase;
        public UIChangeResource changeResource;
        public UIControls controls;
        public UIMassDelete massDelete;
        public UIAlert techLevelUp;
        public GameObject SideBar;
        public GameObject TopPanel;
        public Button openControl;

        public TextMeshProUGUI cash;
        public TextMeshProUGUI income;
        public TextMeshProUGUI keys;
        public TextMeshProUGUI crystals;
        public TextMeshProUGUI newTech;
        public UICreateBuildingPanel createBuilding;
        public UIBuildingList buildingList;
        public UITVBoost tvBoost;
        public UIResume resume;
        public UIConfirm deleteConfirm;
        public UIAlert alert;
        public UIReward reward;
        public UISpaceMap spaceMap;
        public UIResetPanel resetPanel;
        public Button openSpaceMap;
        public Button openTechTree;

        void Awake()
        {
            // The create panel reports its pick through this event, and the building is made in
            // OnResourceSelected.
            createBuilding.resourceSelected += OnResourceSelected;
            openControl.onClick.AddListener(OpenCreate);
            openSpaceMap.onClick.AddListener(() => spaceMap.Open());
            openTechTree.onClick.AddListener(() => techTree.Open());
        }

        public void OpenCreate()
        {
            Tile tile = GameControl.game != null ? GameControl.game.currentTile : null;
            // The create panel opens only for an empty tile the player has access to.
            if (tile == null || tile.hasBuilding || !tile.hasAccess) return;
            createBuilding.OpenWindow();
        }

        void OnResourceSelected(ResourceType type)
        {
            // The window closes first, even when no building ends up being made.
            createBuilding.CloseWindow();
            GameControl game = GameControl.game;
            // The tile is checked again, since it may have changed or been built on while the
            // panel was open.
            if (game.currentTile == null || game.currentTile.hasBuilding) return;
            // Types in the map's raw material list become extractors; every other type is built as
            // a factory.
            if (game.map.mapValues.rawMaterials.Contains(type))
                game.Create(BuildingType.Extractor, type);
            else
                game.Create(BuildingType.Factory, type);
        }

        public void OpenDeleteConfirm()
        {
            Tile tile = GameControl.game.currentTile;
            if (tile == null || !tile.hasBuilding) return;
            deleteConfirm.title.text = "Delete " + tile.building.name + "?";
            // The confirm callback is replaced each time the dialog opens, so no handler carries
            // over from an earlier use.
            deleteConfirm.confirmed = GameControl.game.DeleteBuilding;
            deleteConfirm.OpenWindow();
        }

        public void PlayResumed(double seconds, double earnedCash)
        {
            // The time-travel panel is hidden before the resume panel opens with the offline
            // seconds and cash.
            timeTravel.gameObject.SetActive(false);
            resume.Open(seconds, earnedCash);
        }

        public void ShowAlert(string message)
        {
            alert.Open(message);
        }

        public void OnNotEnoughCola()
        {
            ShowAlert("Not enough cola! Replenishing costs 5.");
        }

        public void ShowBoost(bool show)
        {
            tvBoost.Show(show);
            if (show) tvBoost.TickUpdate();
        }

        public void UpdateTile(Tile tile)
        {
            if (tile == null)
                controls.Hide();
            else
                controls.Show(tile);
        }

        public void ClearTile()
        {
            controls.Clear();
        }

        public void UpdateNewTech(List<ResourceType> newMaterials)
        {
            // When there is nothing new, the badge text is emptied and the badge is hidden.
            newTech.text = newMaterials.Count > 0 ? newMaterials.Count.ToString() : string.Empty;
            newTech.gameObject.SetActive(newMaterials.Count > 0);
        }

        public void UpdateSpecialStore()
        {
            store.UpdateAmounts();
        }

        public void TickUpdate()
        {
            GameControl game = GameControl.game;
            // Nothing refreshes until a map is loaded.
            if (game == null || game.map == null) return;
            cash.text = Formater.FormatNumber(game.map.cash, true);
            income.text = Formater.FormatNumber(game.map.moneyPS, true) + "/s";
            // Keys and crystals are cast to int, which drops any fraction: 2.9 keys shows as 2.
            keys.text = ((int)game.map.keys).ToString();
            if (game.gameData != null) crystals.text = ((int)game.gameData.crystals).ToString();
            // The special cash text is kept current only while its container is showing.
            if (SpecialCashContainer.activeSelf) SpecialCash.text = Formater.FormatNumber(game.map.specialCash);
            // The time-travel panel is hidden on any tick where it is showing.
            if (timeTravel.gameObject.activeSelf) timeTravel.gameObject.SetActive(false);
            if (game.gameData != null && game.gameData.tvBoost) tvBoost.TickUpdate();
            // Each panel is refreshed only while it is active, so hidden panels do no work per
            // tick.
            if (controls.gameObject.activeSelf) controls.TickUpdate();
            if (createBuilding.gameObject.activeSelf) createBuilding.TickUpdate();
            if (buildingList.gameObject.activeSelf) buildingList.TickUpdate();
            if (tasks.gameObject.activeSelf) tasks.Refresh();
            if (techTree.gameObject.activeSelf) techTree.Refresh();
        }
    }
}
