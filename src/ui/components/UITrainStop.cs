/*
 * One stop row in a train's route editor. It shows the station's name and a station icon picked by
 * the current map area. Its change, delete and view buttons report the action and this row through
 * stopSelected. The warning marker is hidden on Awake and again on every Setup, so a caller has to
 * turn it on after setting the row up.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.data;
using meldenex.industry;

namespace meldenex.ui.components
{
    public class UITrainStop : MonoBehaviour
    {
        public delegate void StopSelected(TrainEventType type, UITrainStop stop);

        /// <summary>
        /// Called with no null check; assign it before the row's buttons can be clicked.
        /// </summary>
        public StopSelected stopSelected;

        public Image stationIcon;
        public Image warning;
        public TextMeshProUGUI label;
        public Button changeStation;
        public Button deleteStation;
        public Button View;

        public TrainStation station;

        void Awake()
        {
            changeStation.onClick.AddListener(() => { stopSelected(TrainEventType.Change, this); });
            deleteStation.onClick.AddListener(() => { stopSelected(TrainEventType.DeleteStation, this); });
            View.onClick.AddListener(() => { stopSelected(TrainEventType.ViewStation, this); });
            ShowWarning(false);
        }

        public void Setup(TrainStation station)
        {
            this.station = station;
            label.text = station.name;
            ShowWarning(false);
            // Only Earth and Mars set the icon; any other area keeps the sprite left from before.
            switch (GameControl.game.map.mapArea)
            {
                case MapAreaType.Earth:
                    stationIcon.sprite = GameControl.game.values.earthValues.graphicAssets.spriteStation;
                    break;
                case MapAreaType.Mars:
                    stationIcon.sprite = GameControl.game.values.marsValues.graphicAssets.spriteStation;
                    break;
            }
        }

        /// <summary>
        /// Drops only the station reference; the label and icon keep their old content until the
        /// next Setup.
        /// </summary>
        public void Clear()
        {
            station = null;
        }

        public void ShowWarning(bool show)
        {
            warning.gameObject.SetActive(show);
        }
    }
}
