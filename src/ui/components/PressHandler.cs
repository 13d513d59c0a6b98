using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace meldenex.ui.components
{
    /// <summary>
    /// A pressable area (a link label): a click raises OnPress.
    /// </summary>
    public class PressHandler : MonoBehaviour, IPointerClickHandler
    {
        public UnityEvent OnPress = new UnityEvent();

        public void Press()
        {
            OnPress.Invoke();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Press();
        }
    }
}
