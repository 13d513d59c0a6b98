/*
 * Yes-or-no dialog. Confirm calls the confirmed callback if one is set, then closes; close only
 * closes. Either button may be left unassigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.data;

namespace meldenex.ui.panels
{
    public class UIConfirm : UIWindow
    {
        public delegate void Confirmed();

        /// <summary>
        /// Never cleared by this class, so an old callback stays in place until a caller replaces
        /// it.
        /// </summary>
        public Confirmed confirmed;

        public TextMeshProUGUI title;
        public Button confirm;
        public Button close;

        void Awake()
        {
            if (confirm != null)
            {
                confirm.onClick.AddListener(OnConfirm);
            }
            if (close != null)
            {
                close.onClick.AddListener(CloseWindow);
            }
        }

        public override void OpenWindow()
        {
            base.OpenWindow();
            gameObject.SetActive(true);
        }

        void OnConfirm()
        {
            if (confirmed != null)
            {
                confirmed();
            }
            CloseWindow();
        }

        /// <summary>
        /// Only deactivates the dialog; unlike OpenWindow, it does not call the base method.
        /// </summary>
        public override void CloseWindow()
        {
            gameObject.SetActive(false);
        }
    }
}
