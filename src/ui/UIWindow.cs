using UnityEngine;
using meldenex.control;

namespace meldenex.ui
{
    /// <summary>
    /// Base of every popup: opening shows it and puts it on the game's open-window list, closing
    /// hides it and takes it off, so the back key closes the newest window first.
    /// </summary>
    public class UIWindow : MonoBehaviour
    {
        public virtual void OpenWindow()
        {
            gameObject.SetActive(true);
            if (GameControl.game != null)
                GameControl.game.OpenWindow(this);
        }

        public virtual void CloseWindow()
        {
            gameObject.SetActive(false);
            if (GameControl.game != null)
                GameControl.game.CloseWindow(this);
        }

        // A window hidden any other way (ActivateBooster hides the store, UIConfirm only hides
        // itself) leaves the open-window list too.
        void OnDisable()
        {
            if (GameControl.game != null) GameControl.game.CloseWindow(this);
        }
    }
}
