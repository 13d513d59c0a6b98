/*
 * Welcome overlay that handles a save conflict. It shows the coins and time of the local save and
 * of the remote save, and lets the player keep one. Choosing one calls LoadMapData, with true for
 * the remote save and false for the local one, then hides the conflict panel. The welcome screen
 * itself stays open until Close is called. Open always starts with the conflict panel hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;

namespace meldenex.ui.overlays
{
    public class UIWelcomeScreen : MonoBehaviour
    {
        public GameObject Conflict;

        public TextMeshProUGUI LocalCoins;
        public TextMeshProUGUI LocalTime;
        public Button Local;

        public TextMeshProUGUI RemoteCoins;
        public TextMeshProUGUI RemoteTime;
        public Button Remote;

        void Awake()
        {
            Conflict.SetActive(false);
            Local.onClick.AddListener(OnLocal);
            Remote.onClick.AddListener(OnRemote);
        }

        public void Open()
        {
            gameObject.SetActive(true);
            Conflict.SetActive(false);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The values arrive already formatted as strings; this method only copies them into the
        /// labels.
        /// </summary>
        public void ShowConflict(string localCoins, string localTime, string remoteCoins, string remoteTime)
        {
            Conflict.gameObject.SetActive(true);
            LocalCoins.text = localCoins;
            LocalTime.text = localTime;
            RemoteCoins.text = remoteCoins;
            RemoteTime.text = remoteTime;
        }

        void OnLocal()
        {
            GameControl.game.LoadMapData(false);
            Conflict.gameObject.SetActive(false);
        }

        void OnRemote()
        {
            GameControl.game.LoadMapData(true);
            Conflict.gameObject.SetActive(false);
        }
    }
}
