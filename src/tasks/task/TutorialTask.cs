/*
 * Runs one tutorial step. Activating it shows the tutorial overlay with the step's text and hooks
 * the overlay's tap button; deactivating it unhooks the button and hides the overlay. IsDone never
 * reports a Tap step as done, and OnTap ignores every other goal. So Tap steps end by a tap, and
 * the rest end by the map check.
 */
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.ui.overlays;

namespace meldenex.tasks.task
{
    /// <summary>
    /// A tutorial step shown in the tutorial overlay. A Tap step ends with a tap on the overlay;
    /// the others end once the map shows what they ask for (checked by TaskControl.CheckTasks).
    /// </summary>
    public class TutorialTask : TaskBase
    {
        public enum Goal { Tap, BuildExtractor, CityRequest, BuildFactory }

        public Goal goal;
        public string action;

        public TutorialTask(Goal goal, string description, string action) : base(TaskType.Tutorial, "Tutorial", description)
        {
            this.goal = goal;
            this.action = action;
        }

        public bool IsDone()
        {
            if (GameControl.game == null || GameControl.game.map == null) { return false; }
            Map current = GameControl.game.map;
            // A step counts only while the Earth area is the loaded map.
            if (current.mapArea != MapAreaType.Earth) { return false; }
            switch (goal)
            {
                case Goal.BuildExtractor:
                    return current.extractorsBuildings.Count > 0;
                case Goal.BuildFactory:
                    return current.factoryBuildings.Count > 0;
                case Goal.CityRequest:
                    // Any city that has finished at least one request completes the step.
                    for (int i = 0; i < current.metropolisBuildings.Count; i++)
                    {
                        if (current.metropolisBuildings[i].tasksDone > 0) { return true; }
                    }
                    return false;
            }
            // A Tap goal falls through to here and is never done.
            return false;
        }

        public override void Activate()
        {
            base.Activate();
            UITutorial tutorial = Overlay();
            // Without an overlay the task still becomes active; only the display is skipped.
            if (tutorial == null) { return; }

            GameControl.game.uiGame.taskOverlays.Show(TaskOverlayType.Tutorial);
            // A Tap step shows no action label.
            if (goal == Goal.Tap) { tutorial.SetTutorial(description); }
            else { tutorial.SetTutorial(description, action); }

            if (tutorial.TapClick != null)
            {
                // Removing the listener first keeps repeated activations from stacking duplicate
                // listeners.
                tutorial.TapClick.onClick.RemoveListener(OnTap);
                tutorial.TapClick.onClick.AddListener(OnTap);
            }
        }

        public override void Deactivate()
        {
            base.Deactivate();
            UITutorial tutorial = Overlay();
            if (tutorial == null) { return; }

            if (tutorial.TapClick != null) { tutorial.TapClick.onClick.RemoveListener(OnTap); }
            tutorial.gameObject.SetActive(false);
        }

        void OnTap()
        {
            if (goal == Goal.Tap) { Complete(); }
        }

        static UITutorial Overlay()
        {
            if (GameControl.game == null || GameControl.game.uiGame == null || GameControl.game.uiGame.taskOverlays == null) { return null; }
            return GameControl.game.uiGame.taskOverlays.Tutorial;
        }
    }
}
