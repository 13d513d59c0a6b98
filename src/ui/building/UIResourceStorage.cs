using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;

namespace meldenex.ui.building
{
    /// <summary>
    /// Storage bar: the fill is stored / limit and the label reads "stored / limit".
    /// </summary>
    public class UIResourceStorage : MonoBehaviour
    {
        public Image bar;
        public TextMeshProUGUI label;

        public void SetStorage(double stored, double limit)
        {
            bar.fillAmount = limit > 0 ? (float)(stored / limit) : 0f;
            label.text = Formater.FormatNumber(stored, true) + " / " + Formater.FormatNumber(limit, true);
        }
    }
}
