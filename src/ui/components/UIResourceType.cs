using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.data;
using meldenex.utils;

namespace meldenex.ui.components
{
    /// <summary>
    /// One resource row that reports its type when clicked: the change-tile picker's (refill marks the tile's
    /// current resource) and, with a cost, the create panel's.
    /// </summary>
    public class UIResourceType : MonoBehaviour
    {
        public UICreateBuildingType.ResourceSelected resourceSelected;

        public ResourceType type;

        public Image icon;
        public TextMeshProUGUI title;
        public Button button;
        public GameObject refill;

        void Awake()
        {
            button.onClick.AddListener(OnClick);
        }

        void OnClick()
        {
            if (resourceSelected != null)
                resourceSelected(type);
        }

        public void Setup(ResourceType type)
        {
            this.type = type;
            title.text = TypeUtil.GetTypeString(type.ToString());
            if (GameControl.game != null)
                icon.sprite = GameControl.game.values.resourceIcons.ResolveType(type);
            refill.SetActive(false);
        }
    }
}
