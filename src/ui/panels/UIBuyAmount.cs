/*
 * Cycles a buy multiplier through Amounts on each tap, shows it as x1, x10 or x100, and hands the
 * count to the running game.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;

namespace meldenex.ui.panels
{
    /// <summary>
    /// How many levels one upgrade buys: a tap steps through x1, x10, x100.
    /// </summary>
    public class UIBuyAmount : MonoBehaviour
    {
        public static readonly int[] Amounts = { 1, 10, 100 };

        public Button button;
        public TextMeshProUGUI label;

        public int index;

        void Awake()
        {
            button.onClick.AddListener(Next);
        }

        public void Next()
        {
            // Wraps past the end: from index 2 the next tap gives 0, back to x1.
            index = (index + 1) % Amounts.Length;
            OnChange();
        }

        public void OnChange()
        {
            label.text = "x" + Amounts[index];
            if (GameControl.game != null)
                GameControl.game.SetBuyAmount(Amounts[index]);
        }

        public void ResetUI()
        {
            // Only the label is reset here; the game is not told, unlike OnChange.
            index = 0;
            label.text = "x" + Amounts[index];
        }
    }
}
