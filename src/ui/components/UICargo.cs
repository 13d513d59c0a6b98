using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.industry.transport;
using meldenex.utils;

namespace meldenex.ui.components
{
    /// <summary>
    /// One cargo row of a train: resource icon, name and amount.
    /// </summary>
    public class UICargo : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI label;

        public void Setup(Cargo cargo)
        {
            label.text = TypeUtil.GetTypeString(cargo.type.ToString()) + " " + Formater.FormatNumber(cargo.amount, true);
            if (GameControl.game != null)
                icon.sprite = GameControl.game.values.resourceIcons.ResolveType(cargo.type);
        }
    }
}
