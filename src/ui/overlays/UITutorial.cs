/*
 * Backs the tutorial overlay: the speech bubble text, its prompt line, the characters and a long
 * set of step objects held as fields. SetTutorial comes in two forms. With an action string, it
 * shows that custom prompt in ActionText. Without one, it shows the fixed tap prompt in
 * DefaultActionText. After either call exactly one prompt label is active. The step objects and
 * buttons are only exposed here; this class never toggles them itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;

namespace meldenex.ui.overlays
{
    public class UITutorial : MonoBehaviour
    {
        public Image Buddy;
        public Image Rubby;
        public Image Bubble;
        public TextMeshProUGUI TutorialText;
        public TextMeshProUGUI DefaultActionText;
        public TextMeshProUGUI ActionText;
        public Button TapClick;
        public Button MapBlock;
        public Button Skip;

        /// <summary>
        /// Step objects for the extractor and factory onboarding steps. They are plain references,
        /// and nothing in this class activates them.
        /// </summary>
        public GameObject Tutorial_SelectTileExtractor;
        public GameObject Tutorial_SelectExtractor;
        public GameObject Tutorial_SelectTileFactory;
        public GameObject Tutorial_SelectFactory;
        public GameObject Tutorial_SelectFactoryType;
        public GameObject Tutorial_Help;
        public GameObject Tutorial_ExtractorStart;
        public GameObject Tutorial_ExtractorLevel;
        public GameObject Tutorial_ExtractorSlider;
        public GameObject Tutorial_ExtractorUpgrade;
        public GameObject Tutorial_ExtractorBoost;
        public GameObject Tutorial_ExtractorStorage;
        public GameObject Tutorial_ExtractorMultiplier;

        /// <summary>
        /// Step objects for the train, city, factory and tech steps, kept in the same way as the
        /// fields above.
        /// </summary>
        public GameObject TrainTutorial_Start;
        public GameObject TrainTutorial_Station1TileSelect;
        public GameObject TrainTutorial_Station2TileSelect;
        public GameObject TrainTutorial_TracksTileSelect;
        public GameObject TrainTutorial_CreateStation;
        public GameObject TrainTutorial_Tracks;
        public GameObject TrainTutorial_CreateTrain;
        public GameObject CityTutorial_Request;
        public GameObject CityTutorial_Select;
        public GameObject CityTutorial_CityInfo;
        public GameObject CityTutorial_Friendship;
        public GameObject CityTutorial_Boost;

        public GameObject Tutorial_FactoryStart;
        public GameObject Tutorial_FactoryCraftStorage;
        public GameObject Tutorial_FactoryDestroy;

        public GameObject Tech_Start;
        public GameObject Tech_Unlocked;
        public GameObject Tech_New;
        public GameObject Tech_Carbon;
        public GameObject Tech_CoalWater;
        public GameObject Tech_Wood;
        public Button UITech_Wood;

        /// <summary>
        /// The prompt text used when a step gives no action text of its own.
        /// </summary>
        private const string TextTap = "TAP TO CONTINUE";

        /// <summary>
        /// Use this form when the step asks for a specific action; the custom text replaces the tap
        /// prompt.
        /// </summary>
        public void SetTutorial(string message, string action)
        {
            TutorialText.text = message;
            ActionText.text = action;
            ActionText.gameObject.SetActive(true);
            DefaultActionText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Use this form for steps that only need a tap; DefaultActionText is rewritten each time
        /// rather than relying on its authored text.
        /// </summary>
        public void SetTutorial(string message)
        {
            TutorialText.text = message;
            DefaultActionText.text = TextTap;
            ActionText.gameObject.SetActive(false);
            DefaultActionText.gameObject.SetActive(true);
        }
        
    }
}
