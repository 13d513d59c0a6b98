/*
 * Tile-picking mode for changing a resource. Open hides the side bar, the top panel and the
 * controls, then listens for tile taps. A tap on a tile with no building opens the change resource
 * window for that tile and ends the mode. Taps on tiles that have a building are ignored, and the
 * mode stays on. OnClose stops listening and shows the hidden interface again.
 */
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.data.location;

namespace meldenex.ui.panels
{
    public class UIChangeResourceHelp : MonoBehaviour
    {
        public Button Close;

        public void Awake()
        {
            Close.onClick.AddListener(OnClose);
        }

        public void Open()
        {
            gameObject.SetActive(true);
            GameControl.game.touchCamera.tileSelected += OnTileSelected;
            GameControl.game.uiGame.SideBar.gameObject.SetActive(false);
            GameControl.game.uiGame.TopPanel.gameObject.SetActive(false);
            GameControl.game.uiGame.controls.gameObject.SetActive(false);
        }

        void OnTileSelected(Tile tile)
        {
            if (!tile.hasBuilding)
            {
                GameControl.game.uiGame.changeResource.Open(tile);
                OnClose();
            }
        }

        /// <summary>
        /// Undoes each step of Open, whether it is reached by the Close button or by a tile being
        /// picked.
        /// </summary>
        void OnClose()
        {
            gameObject.SetActive(false);
            GameControl.game.touchCamera.tileSelected -= OnTileSelected;
            GameControl.game.uiGame.SideBar.gameObject.SetActive(true);
            GameControl.game.uiGame.TopPanel.gameObject.SetActive(true);
            GameControl.game.uiGame.controls.gameObject.SetActive(true);
        }
    }
}
