// The scene file's part that the engine stand-in cannot guess: list templates, the daily-reward slots, the help's pages hidden, popups closed.
using System.Collections.Generic;
using UnityEngine;
using meldenex.control;
using meldenex.ui;
using meldenex.ui.components;
using meldenex.ui.panels;

namespace Example
{
    /// <summary>
    /// Builds the game's object graph over one save folder. It resets the engine, points the
    /// persistent data path at the folder and adds GameControl. It then gives the UI its row
    /// templates, eight daily-reward slots, hidden help pages and closed popups before handing the
    /// game back. The templates live under one inactive holder, which Build creates before any
    /// Template call.
    /// </summary>
    public static class Scene
    {
        /// <summary>Starts a fresh scene over the given save folder and builds the game's objects in it.</summary>
        public static GameControl Build(string dataPath)
        {
            // Reset runs before anything is created. The data path is set ahead of adding
            // GameControl, so the component is added with the save folder already in place.
            Engine.Reset();
            Application.persistentDataPath = dataPath;
            GameControl game = new GameObject("GameControl").AddComponent<GameControl>();
            UIGameControl ui = game.uiGame;
            templates = new GameObject("Templates");
            templates.SetActive(false);

            ui.createBuilding.CellTemplate = Template<UICreateBuildingType>();
            ui.changeResource.CellTemplate = Template<UIResourceType>();
            ui.buildingList.CityTemplate = Template<UIBuildingListCity>();
            ui.buildingList.ExtractorTemplate = Template<UIBuildingListExtractorItem>();
            ui.buildingList.FacrtoryTemplate = Template<UIBuildingListFactoryItem>();
            ui.buildingList.StationTemplate = Template<UIBuildingListStation>();
            ui.buildingList.TrainTemplate = Template<UIBuildingListTrainItem>();

            Transform slots = new GameObject("DailyRewardSlots").transform;
            // Slot 0 is the panel's existing current-reward slot and seven new slots follow,
            // giving eight in all with indices 0 to 7.
            ui.dailyReward.rewards = new List<UIDailyRewardSlot>() { ui.dailyReward.currentReward };
            for (int i = 1; i < 8; i++) ui.dailyReward.rewards.Add(new GameObject("Slot" + i).AddComponent<UIDailyRewardSlot>());
            // All slots share one parent; false keeps their local positions rather than their
            // world positions.
            foreach (UIDailyRewardSlot slot in ui.dailyReward.rewards) slot.transform.SetParent(slots, false);

            UIHelp help = ui.help;
            // All ten help pages start inactive.
            foreach (GameObject page in new[] { help.PageHowToPlay, help.PageHints, help.PageMainScreen, help.PageCreate, help.PageExtractor,
                help.PageFactory, help.PageTransportation, help.PageCities, help.PageFabricator, help.PageProgress }) page.SetActive(false);

            // Each entry is deactivated by itself. Nested objects such as the mass-delete panel's
            // own confirm and the task overlays are listed separately, because turning off a
            // parent leaves a child's own active flag set.
            foreach (Component popup in new Component[] { ui.techReward, ui.dailyReward, ui.options, ui.help, ui.zeppelinReward,
                ui.cityReward, ui.timeTravel, ui.changeResourceHelp, ui.store, ui.succesfulPurchase, ui.changeResource,
                ui.massDelete, ui.techLevelUp, ui.techTree, ui.createBuilding, ui.buildingList, ui.resume, ui.deleteConfirm,
                ui.alert, ui.tasks, ui.controls, ui.taskOverlays.ZeppelinCrate, ui.taskOverlays.Tutorial, ui.massDelete.deleteConfirm, ui.reward, ui.spaceMap, ui.resetPanel })
            {
                popup.gameObject.SetActive(false);
            }
            return game;
        }

        /// <summary>
        /// Holds the inactive holder that Template parents into; Build sets it before the first
        /// Template call.
        /// </summary>
        static GameObject templates;

        /// <summary>An active row under the inactive holder, as a prefab is: its copies are live rows.</summary>
        static GameObject Template<T>() where T : Component
        {
            // The template is named after the component type, for example "UIBuildingListCity".
            GameObject template = new GameObject(typeof(T).Name);
            template.transform.SetParent(templates.transform, false);
            template.AddComponent<T>();
            return template;
        }
    }
}
