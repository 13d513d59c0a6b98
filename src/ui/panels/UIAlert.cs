/*
 * Message popup with two layouts: plain text in label, or an icon with its text in label2. Each
 * Open hides the element the other layout uses. Closing runs the base close and then deactivates
 * the popup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.data;

namespace meldenex.ui.panels
{
    public class UIAlert : UIWindow
    {
        public TextMeshProUGUI label;
        public Image icon;
        public TextMeshProUGUI label2;
        public Button Close;

        public void Awake()
        {
            Close.onClick.AddListener(CloseWindow);
        }

        public void Open(string message)
        {
            OpenWindow();
            label.gameObject.SetActive(true);
            icon.gameObject.SetActive(false);
            label.text = message;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// label stays hidden in this layout, so the message is written to label2 beside the icon.
        /// </summary>
        public void Open(Sprite msgIcon, string message)
        {
            OpenWindow();
            label.gameObject.SetActive(false);
            icon.gameObject.SetActive(true);
            icon.sprite = msgIcon;
            label2.text = message;
            gameObject.SetActive(true);
        }

        public override void CloseWindow()
        {
            base.CloseWindow();
            gameObject.SetActive(false);
            
        }
    }
}
