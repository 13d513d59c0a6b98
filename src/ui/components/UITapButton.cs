/*
 * Adds nothing to Unity's Button; it is a separate component type.
 */
using UnityEngine.UI;

namespace meldenex.ui.components
{
    public class UITapButton : Button
    {
    }
}
