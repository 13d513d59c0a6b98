/*
 * Fills one inventory row from a BuildingResource. Only passengers are handled: the row shows the
 * passenger sprite and the id of the city they are for.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

using meldenex.utils;
using meldenex.resources;
using meldenex.data;
using meldenex.tasks.task;
using meldenex.ui.components;
using meldenex.ui.panels;

using meldenex.control;

namespace meldenex.ui.panels
{
    public class UIInventoryItem : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI title;
        public TextMeshProUGUI description;
        public void Setup(BuildingResource resource)
        {
            ResourceType type = resource.type;
            switch (type)
            {
                case ResourceType.Passenger:
                    title.text = "Passenger";
                    icon.sprite = GameControl.game.values.commonGraphicAssets.spritePassenger;
                    description.text = "For City " + resource.id;
                    break;
                // Any other resource type leaves the icon and texts as they were.
                default:
                    break;
            }
        }
    }
}
