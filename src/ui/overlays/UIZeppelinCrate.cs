/*
 * Plays the crate drop. The crate falls in from above and bounces to rest, then 0.3 seconds later
 * the overlay hides and the game hands out the zeppelin reward.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;

namespace meldenex.ui.overlays
{
    public class UIZeppelinCrate : MonoBehaviour
    {
        public Image Crate;

        public void Show()
        {
            gameObject.SetActive(true);
            // From() makes the given point the start and the crate's placed position the end. The
            // start height is half the screen height minus 128; on a 1920-high screen that is 832.
            Crate.rectTransform.DOAnchorPos(new Vector2(0, Screen.height / 2 - 128), 1.0f, true).From().SetEase(Ease.OutBounce).OnComplete(OnCrateReady);
        }

        void OnCrateReady()
        {
            DOVirtual.DelayedCall(0.3f, OnShowReward);
        }

        void OnShowReward()
        {
            gameObject.SetActive(false);
            GameControl.game.ZeppelinReward();
        }
    }
}
