/*
 * Drives a delete mode. Open switches the game into delete selection and locks openControl. Each
 * selected tile with a deletable building is highlighted and then deleted at once or after
 * confirmation, depending on AutoDelete. CloseWindow restores tile selection, reselects the last
 * tile and unlocks openControl. Every deletion is logged with its building type and coordinates,
 * and then the game is saved.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

using meldenex.control;
using meldenex.data;
using meldenex.utils;
using meldenex.resources;
using meldenex.tasks;
using meldenex.industry;
using meldenex.data.location;
using meldenex.ui.panels;
using TMPro;

using System;
using System.Collections.Generic;

namespace meldenex.ui.panels
{
    public class UIMassDelete : UIWindow
    {
        public Toggle AutoDelete;
        public Button close;

        public UIConfirm deleteConfirm;
        private Tile _tile;

        private void Awake()
        {
            deleteConfirm.confirmed += OnDeleteConfirm;
            close.onClick.AddListener(CloseWindow);
        }
        public void Open()
        {
            // Calling Open while the window is shown closes it instead.
            if (!this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(true);
                GameControl.game.SelectNone();
                GameControl.game.DeleteSelectMode();
                GameControl.game.uiGame.openControl.interactable = false;
                OpenWindow();
            }
            else
                CloseWindow();
        }
        public void OnSelectTile(Tile tile)
        {
            // Stored even when nothing is deleted, so CloseWindow reselects whichever tile was
            // tapped last.
            _tile = tile;
            // hasBuilding is checked first, so CanDelete can read _tile.building; metropolis and
            // unlock buildings are never deleted.
            if (tile.hasBuilding && CanDelete())
            {
                GameControl.game.OnHighlightTile(tile);
                if (AutoDelete.isOn)
                {
                    DeleteBuilding();
                }
                else
                {
                    // The confirmation acts on _tile as it stands at the moment of confirming.
                    deleteConfirm.gameObject.SetActive(true);
                }
            }
        }
        private bool CanDelete()
        {
            switch(this._tile.building.type)
            {
                case BuildingType.Metropolis:
                case BuildingType.Unlock:
                    return false;
                default:
                    return true;
            }
        }
        private void OnDeleteConfirm()
        {
            deleteConfirm.gameObject.SetActive(false);
            DeleteBuilding();
        }
        private void DeleteBuilding()
        {
            // Coordinates are logged as a single row,col string, such as 4,7 for row 4 and column
            // 7.
            GameControl.game.gameSparks.LogEvent("Delete", new Dictionary<string, object>()
            {
                {"Building Type", _tile.building.type },
                {"Coords", _tile.coords.row + "," + _tile.coords.col}
            });
            GameControl.game.map.DeleteBuilding(_tile);
            GameControl.game.Save();
        }
        public override void CloseWindow()
        {
            base.CloseWindow();
            gameObject.SetActive(false);
            GameControl.game.TileSelectMode();
            if (_tile != null)
                GameControl.game.OnSelectTile(_tile);
            this._tile = null;
            GameControl.game.uiGame.openControl.interactable = true;
        }
    }
}
