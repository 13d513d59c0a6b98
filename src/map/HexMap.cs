/*
 * Holds the screen-side state of a Map. One HexTile view is kept per tile, alongside train
 * markers, short-lived cargo movements, the selection, a cloud count and the zeppelin. UpdateMap
 * adds views for new tiles, and a different map clears everything first. TickUpdate moves train
 * markers to their trains' tiles, counts down cargo movements, advances the zeppelin and recounts
 * clouds. Loading and unloading in Train reach AddCargo, which turns a cargo item into a movement
 * between the train's tile and the building's tile.
 */
using System.Collections.Generic;
using UnityEngine;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.industry;
using meldenex.industry.transport;

namespace meldenex.map
{
    /// <summary>
    /// The map on screen: one HexTile per tile, the selection, the trains, the cargo moving
    /// between buildings, the clouds over tiles without access and the zeppelin.
    /// </summary>
    public class HexMap : MonoBehaviour
    {
        public class TrainView
        {
            public Train train;
            public string name;
            public Vector3 position;
        }

        /// <summary>
        /// This is a struct, so any change must be written back into the list.
        /// </summary>
        public struct MovingCargo
        {
            public ResourceType type;
            public long amount;
            public Vector3 from;
            public Vector3 to;
            public int ticksLeft;
        }

        /// <summary>
        /// Each movement shows for two ticks.
        /// </summary>
        public const int CargoTicks = 2;

        public int clouds;
        public Zeppelin zeppelin = new Zeppelin();
        public Map shown;
        public Tile selected;
        public Dictionary<Tile, HexTile> tiles = new Dictionary<Tile, HexTile>();
        public Dictionary<Train, TrainView> trains = new Dictionary<Train, TrainView>();
        public List<MovingCargo> cargo = new List<MovingCargo>();

        public void UpdateMap(Map source)
        {
            // Switching maps releases every view. The same map keeps its views and adds only tiles
            // not seen before.
            if (shown != source) Clear();
            shown = source;
            foreach (KeyValuePair<int, Dictionary<int, Tile>> row in source.tiles)
            {
                foreach (KeyValuePair<int, Tile> cell in row.Value)
                {
                    // Null cells are skipped, and existing views are kept.
                    if (cell.Value != null && !tiles.ContainsKey(cell.Value))
                        tiles[cell.Value] = new HexTile(cell.Value);
                }
            }
            CountClouds();
        }

        public void Clear()
        {
            foreach (HexTile view in tiles.Values) view.Release();
            tiles.Clear();
            trains.Clear();
            cargo.Clear();
            shown = null;
            selected = null;
            clouds = 0;
        }

        public void SetSelected(Tile tile)
        {
            HexTile view;
            // The previous view is unflagged before the new one is flagged, so at most one view
            // shows as selected.
            if (selected != null && tiles.TryGetValue(selected, out view)) view.selected = false;
            selected = tile;
            if (tile != null && tiles.TryGetValue(tile, out view)) view.selected = true;
        }

        public HexTile GetView(Tile tile)
        {
            HexTile view;
            return tile != null && tiles.TryGetValue(tile, out view) ? view : null;
        }

        public void TickUpdate()
        {
            foreach (TrainView view in trains.Values) Place(view);
            // Iterating backwards keeps RemoveAt from skipping items.
            for (int i = cargo.Count - 1; i >= 0; i--)
            {
                MovingCargo c = cargo[i];
                c.ticksLeft--;
                if (c.ticksLeft <= 0) cargo.RemoveAt(i);
                else cargo[i] = c;
            }
            zeppelin.TickUpdate();
            CountClouds();
        }

        void CountClouds()
        {
            clouds = 0;
            foreach (HexTile view in tiles.Values)
            {
                if (view.cloud) clouds++;
            }
        }

        public void ShowZeppelin()
        {
            // The zeppelin appears at the camera's current position.
            zeppelin.Show(GameControl.game.touchCamera.position);
        }

        public void AddTrain(Train train)
        {
            TrainView view;
            if (!trains.TryGetValue(train, out view))
            {
                view = new TrainView();
                view.train = train;
                trains[train] = view;
            }
            // An existing view is repositioned too.
            Place(view);
        }

        public void RemoveTrain(Train train)
        {
            trains.Remove(train);
        }

        public void UpdateTrain(Train train)
        {
            TrainView view;
            if (trains.TryGetValue(train, out view)) Place(view);
        }

        void Place(TrainView view)
        {
            view.name = view.train.name;
            // A train with no tile keeps its last marker position.
            if (view.train.currentTile != null) view.position = HexTile.Position(view.train.currentTile.coords);
        }

        public void AddCargo(bool loading, Train train, Cargo item, int index)
        {
            // Falls back to the origin when the train has no tile.
            Vector3 at = train.currentTile != null ? HexTile.Position(train.currentTile.coords) : Vector3.zero;
            // Loading moves from the source building to the train, and unloading from the train to
            // the target.
            Building other = loading ? item.source : item.target;
            // A building with no tile makes the movement start and end at the train.
            Vector3 there = other != null && other.tile != null ? HexTile.Position(other.tile.coords) : at;
            Move(item.type, item.amount, loading ? there : at, loading ? at : there);
        }

        public void AddDirectCargo(Building from, Building to, ResourceType type, long amount)
        {
            // A null endpoint adds no movement.
            if (from == null || to == null) return;
            Move(type, amount, HexTile.Position(from.tile.coords), HexTile.Position(to.tile.coords));
        }

        void Move(ResourceType type, long amount, Vector3 from, Vector3 to)
        {
            MovingCargo c = new MovingCargo();
            c.type = type;
            c.amount = amount;
            c.from = from;
            c.to = to;
            c.ticksLeft = CargoTicks;
            cargo.Add(c);
        }
    }

    /// <summary>
    /// The zeppelin that crosses the screen now and then; a tap on it drops the crate. It leaves
    /// again after VisibleTicks ticks.
    /// </summary>
    public class Zeppelin
    {
        public const int VisibleTicks = 30;
        public const float Radius = 1.5f;

        public bool visible;
        public Vector3 position;
        public int ticksLeft;

        public void Show(Vector3 at)
        {
            position = at;
            visible = true;
            ticksLeft = VisibleTicks;
        }

        public void Hide()
        {
            visible = false;
        }

        public void TickUpdate()
        {
            // The countdown runs only while the zeppelin is visible and hides it on reaching 0,
            // after 30 ticks.
            if (visible && --ticksLeft <= 0) Hide();
        }

        public bool Hit(Vector3 point)
        {
            float dx = point.x - position.x;
            float dy = point.y - position.y;
            // The hit test uses only x and y, inside a circle of radius 1.5, and never hits while
            // the zeppelin is hidden.
            return visible && dx * dx + dy * dy <= Radius * Radius;
        }
    }
}
