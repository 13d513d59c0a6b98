/*
 * Keeps at most one task overlay active. Each Show first hides the overlay that was showing
 * before, then activates the one that matches the type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace meldenex.ui.overlays
{
    public class UITaskOverlays : MonoBehaviour
    {
        public UIZeppelinCrate ZeppelinCrate;
        public UITutorial Tutorial;
        public GameObject NoSpecialCash;

        GameObject current;

        public void Show(TaskOverlayType type)
        {
            if(current!=null) {
                current.SetActive(false);
                current = null;
            }
            // Only Crate and Tutorial map to an overlay; any other type leaves everything hidden,
            // so Show then works as hide-all.
            switch (type)
            {
                case TaskOverlayType.Crate:
                    current = ZeppelinCrate.gameObject;
                    break;
                case TaskOverlayType.Tutorial:
                    current = Tutorial.gameObject;
                    break;
            }
            if (current != null)
            {
                current.SetActive(true);
            }
        }
    }
}
