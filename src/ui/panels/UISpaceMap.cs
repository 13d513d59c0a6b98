/*
 * Lets the player switch between Earth and Mars; tapping a planet calls ChangeMap and closes the
 * window. The animator runs only while the window is open.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

using meldenex.ui.components;
using meldenex.data;
using meldenex.resources;
using meldenex.utils;
using meldenex.control;
using meldenex.industry;

namespace meldenex.ui.panels
{
    public class UISpaceMap : UIWindow
    {
        public Animator animator;
        public UITapButton earth;
        public UITapButton mars;
        public Button close;

        private void Start()
        {
            close.onClick.AddListener(CloseWindow);

            earth.onClick.AddListener(() => {
                SetMap(MapAreaType.Earth);
            });
            mars.onClick.AddListener(() => {
                SetMap(MapAreaType.Mars);
            });
        }
        private void SetMap(MapAreaType mapArea)
        {
            GameControl.game.ChangeMap(mapArea);
            CloseWindow();
        }
        public void Open ()
        {
            OpenWindow();
            animator.enabled = true;
            this.gameObject.SetActive(true);
            // Mars is enabled only when the maps dictionary holds a non-null Mars entry; Earth is
            // always enabled.
            this.mars.interactable = GameControl.game.maps.ContainsKey(MapAreaType.Mars) && GameControl.game.maps[MapAreaType.Mars] != null;
        }
        public override void CloseWindow()
        {
            base.CloseWindow();
            this.gameObject.SetActive(false);
            animator.enabled = false;
        }
    }
}
