/*
 * Edits a name: the confirm button, enabled only while the input is non-empty, raises confirmed,
 * and the close button hides the dialog.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace meldenex.ui.panels
{
    public class UIRenameBuilding : MonoBehaviour
    {
        public delegate void Confirmed();
        public Confirmed confirmed;

        public InputField newName;
        public Button confirm;
        public Button close;
        
        private void Awake()
        {
            if (confirm != null)
            {
                confirm.onClick.AddListener(() => {
                    confirmed();
                });
            }
            if (close != null)
            {
                close.onClick.AddListener(() => {
                    OnClose();
                });
            }
            newName.onValueChanged.AddListener(OnChange);
        }
        private void OnChange(string text)
        {
            confirm.interactable = text.Length > 0;
        }
        /// <summary>
        /// Only fills the field. Setting text fires onValueChanged when it changes, which updates
        /// the confirm button, and the caller must activate the object.
        /// </summary>
        public void Open(string name)
        {
            newName.text = name;
        }
        private void OnClose()
        {
            gameObject.SetActive(false);
        }
    }
}
