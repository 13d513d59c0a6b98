/*
 * Edits one train's route and level. Setup binds a train and builds one stop row per route
 * station; adding or changing a stop switches the game to station select mode, and the tapped
 * station comes back through SelectTrainStation. Every route change builds a new list, hands it to
 * train.SetPath and then rebuilds all rows. Close drops the train and returns the game to tile
 * selection on the tile the controls panel shows.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.industry;
using meldenex.industry.transport;
using meldenex.map;
using meldenex.ui.components;

namespace meldenex.ui.panels
{
    /// <summary>
    /// Edits one train: its route stops (add a station by tapping it on the map, drop one, look
    /// at one), its upgrade, and removing it.
    /// </summary>
    public class UITrainPanel : MonoBehaviour
    {
        public TextMeshProUGUI Name;
        public TextMeshProUGUI level;
        public TextMeshProUGUI cost;
        public VerticalLayoutGroup VList;
        public UITrainStop stopTemplate;
        public Button addStop;
        public Button done;
        public Button upgrade;
        public Button remove;

        public Train train;

        /// <summary>
        /// Rows in the same order as train.route; UpdateStops always rebuilds them all.
        /// </summary>
        List<UITrainStop> _stops = new List<UITrainStop>();
        // The stop whose Change was pressed: the station tapped next takes its place.
        TrainStation _change;

        void Awake()
        {
            stopTemplate.gameObject.SetActive(false);
            // Clearing _change makes the next tapped station go to the end of the route.
            addStop.onClick.AddListener(() => { _change = null; GameControl.game.TrainStationSelectMode(); });
            done.onClick.AddListener(Close);
            upgrade.onClick.AddListener(() => { GameControl.game.UpdateTrain(train); TickUpdate(); });
            remove.onClick.AddListener(OnRemove);
        }

        public void Setup(Train train)
        {
            this.train = train;
            _change = null;
            gameObject.SetActive(true);
            Name.text = train.name;
            UpdateStops();
            TickUpdate();
        }

        public void TickUpdate()
        {
            if (train == null) return;
            level.text = "Level " + train.level;
            cost.text = Formater.FormatNumber(train.updateCost, true);
            upgrade.interactable = train.updateCost <= GameControl.game.map.cash;
        }

        public void SelectTrainStation(TrainStation station)
        {
            // A station already on the route is ignored, and then a pending change stays set.
            if (train == null || train.route.Contains(station)) return;
            List<TrainStation> route = new List<TrainStation>(train.route);
            int i = route.IndexOf(_change);
            // With route A, B, C and Change pressed on B, tapping D gives A, D, C; when _change is
            // null or no longer on the route, D is appended.
            if (i >= 0) { route[i] = station; } else { route.Add(station); }
            _change = null;
            train.SetPath(null, route);
            UpdateStops();
        }

        void UpdateStops()
        {
            for (int i = 0; i < _stops.Count; i++) Destroy(_stops[i].gameObject);
            _stops.Clear();
            for (int i = 0; i < train.route.Count; i++)
            {
                UITrainStop stop = Instantiate(stopTemplate);
                // False keeps the row's local layout values instead of its world position.
                stop.transform.SetParent(VList.transform, false);
                stop.gameObject.SetActive(true);
                stop.stopSelected = OnStop;
                stop.Setup(train.route[i]);
                _stops.Add(stop);
            }
        }

        void OnStop(TrainEventType type, UITrainStop stop)
        {
            switch (type)
            {
                case TrainEventType.Change:
                    _change = stop.station;
                    GameControl.game.TrainStationSelectMode();
                    break;
                case TrainEventType.DeleteStation:
                    // A route of one stop can't lose it.
                    if (train.route.Count <= 1) return;
                    List<TrainStation> route = new List<TrainStation>(train.route);
                    route.Remove(stop.station);
                    train.SetPath(null, route);
                    UpdateStops();
                    break;
                case TrainEventType.ViewStation:
                    GameControl.game.touchCamera.MoveCameraTo(HexTile.Position(stop.station.tile.coords), true);
                    break;
            }
        }

        void OnRemove()
        {
            // Each station on the route lets go of the train before the game removes it.
            for (int i = 0; i < train.route.Count; i++) train.route[i].RemoveTrain(train);
            GameControl.game.RemoveTrain(train);
            Close();
        }

        public void Close()
        {
            GameControl game = GameControl.game;
            // With train null, TickUpdate does nothing until the next Setup.
            train = null;
            gameObject.SetActive(false);
            game.touchCamera.tileSelected -= game.OnSelectTile;
            game.TileSelectMode();
            // Reselects the controls panel's tile so its buttons and texts are drawn again.
            game.OnSelectTile(game.uiGame.controls.tile);
        }
    }
}
