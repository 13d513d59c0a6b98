/*
 * Fills one daily reward slot's icon, title and description from the given values.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace meldenex.ui.components
{
    public class UIDailyRewardSlot : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI title;
        public TextMeshProUGUI desc;

        public void Setup(Sprite icon, string title, string desc)
        {
            this.icon.sprite = icon;
            this.title.text = title;
            this.desc.text = desc;
        }
    }
}
