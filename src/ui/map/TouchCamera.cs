/*
 * Keeps the camera position and size as plain fields and does the screen-to-world maths itself.
 * Each mouse-up becomes a tap, which runs through ScreenToWorld and then, if needed, TileAt.
 */
using System.Collections.Generic;
using UnityEngine;
using meldenex.control;
using meldenex.data.location;
using meldenex.map;

namespace meldenex.ui.map
{
    /// <summary>
    /// The map camera: an orthographic view over the hex layout (col * 2.22, row * 1.92). A tap
    /// hits the zeppelin if it is there, else, while mapMode is on, selects the nearest tile.
    /// </summary>
    public class TouchCamera : MonoBehaviour
    {
        public delegate void TileSelected(Tile tile);

        public TileSelected tileSelected;

        public bool mapMode;
        public Vector3 position;
        public float orthographicSize = DefaultSize;

        public const float DefaultSize = 13f;

        public Rect CameraRect
        {
            get
            {
                float halfHeight = orthographicSize;
                // orthographicSize is half the visible height, and the width follows the screen's
                // aspect ratio.
                float halfWidth = halfHeight * Screen.width / Screen.height;
                return new Rect(position.x - halfWidth, position.y - halfHeight, halfWidth * 2, halfHeight * 2);
            }
        }

        void Update()
        {
            if (!Input.GetMouseButtonUp(0)) return;
            Tap(Input.mousePosition);
        }

        public void Tap(Vector2 screen)
        {
            Vector3 world = ScreenToWorld(screen);
            GameControl game = GameControl.game;
            // The zeppelin is tested even when mapMode is off.
            if (game != null && game.hexMap != null && game.hexMap.zeppelin.Hit(world))
            {
                game.DropCrate();
                return;
            }
            if (!mapMode) return;
            Tile tile = TileAt(world);
            if (tile != null && tileSelected != null)
                tileSelected(tile);
        }

        public Tile TileAt(Vector3 world)
        {
            if (GameControl.game == null || GameControl.game.map == null) return null;
            // Rounding picks the nearest row and column index. Tiles are looked up by row, then by
            // column, and a gap in either gives null.
            int row = Mathf.RoundToInt(world.y / HexTile.Height);
            int col = Mathf.RoundToInt(world.x / HexTile.Width);
            Dictionary<int, Tile> cells;
            Tile tile;
            if (!GameControl.game.map.tiles.TryGetValue(row, out cells) || !cells.TryGetValue(col, out tile)) return null;
            return tile;
        }

        public Vector3 ScreenToWorld(Vector2 screen)
        {
            // This is world units per pixel. With size 13 on a 1300-pixel-high screen the scale is
            // 0.02, so a tap 100 pixels right of centre lands 2 units right of position.
            float scale = 2 * orthographicSize / Screen.height;
            return new Vector3(position.x + (screen.x - Screen.width / 2f) * scale, position.y + (screen.y - Screen.height / 2f) * scale, 0f);
        }

        public Vector2 WorldToScreen(Vector3 world)
        {
            // The inverse scale, so that WorldToScreen undoes ScreenToWorld.
            float scale = Screen.height / (2 * orthographicSize);
            return new Vector2(Screen.width / 2f + (world.x - position.x) * scale, Screen.height / 2f + (world.y - position.y) * scale);
        }

        public void MoveCameraTo(Vector3 target, bool animate)
        {
            // Only x and y move; z is kept.
            position = new Vector3(target.x, target.y, position.z);
        }

        public void ResetZoom()
        {
            orthographicSize = DefaultSize;
        }
    }
}
