using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.data;

namespace meldenex.ui.panels
{
    /// <summary>
    /// Confirms a booster that was bought or activated, with what it gave.
    /// </summary>
    public class UISuccessfulPurchase : UIWindow
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI message;
        public Button close;

        void Awake()
        {
            close.onClick.AddListener(CloseWindow);
        }

        public void Open(BoosterType booster, string message)
        {
            title.text = booster.ToString();
            this.message.text = message;
            OpenWindow();
        }
    }
}
