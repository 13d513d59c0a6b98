/*
 * Builds one train row per train of a station from a hidden template. It also keeps a pool of
 * cargo rows that the train rows take and give back. Rows report events through OnTrainEvent,
 * which either upgrades the train through the game or opens the train editor. Each Setup call
 * replaces all existing rows.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.industry;
using meldenex.industry.transport;

namespace meldenex.ui.components
{
    /// <summary>
    /// A station's trains, one UITrainControl row each, and the pool of cargo rows those rows
    /// borrow. Upgrading a train goes to the game, editing opens the train panel.
    /// </summary>
    public class UIStation : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public VerticalLayoutGroup VList;
        public UITrainControl trainTemplate;
        public UICargo cargoTemplate;

        List<UITrainControl> _trains;
        List<UICargo> _pool;

        /// <summary>
        /// The lazy setup lets Setup, Clear and the pool work before Awake has run, as on an object
        /// that starts inactive.
        /// </summary>
        void Init()
        {
            if (_trains != null) return;
            _trains = new List<UITrainControl>();
            _pool = new List<UICargo>();
            // The templates stay hidden; only their clones are shown.
            trainTemplate.gameObject.SetActive(false);
            cargoTemplate.gameObject.SetActive(false);
        }

        void Awake()
        {
            Init();
        }

        public void Setup(TrainStation station)
        {
            Init();
            Clear();
            title.text = station.name;
            for (int i = 0; i < station.trains.Count; i++)
            {
                UITrainControl row = Instantiate(trainTemplate);
                row.transform.SetParent(VList.transform, false);
                row.gameObject.SetActive(true);
                row.trainSelected = OnTrainEvent;
                // The row receives this station so that it can draw cargo rows from the pool.
                row.Setup(this, station.trains[i]);
                _trains.Add(row);
            }
            VList.CalculateLayoutInputVertical();
        }

        public void TickUpdate()
        {
            if (_trains == null) return;
            for (int i = _trains.Count - 1; i >= 0; i--)
            {
                _trains[i].TickUpdate();
            }
        }

        public void Clear()
        {
            Init();
            for (int i = 0; i < _trains.Count; i++)
            {
                _trains[i].Clear();
                Destroy(_trains[i].gameObject);
            }
            _trains.Clear();
        }

        public UICargo GetCargo()
        {
            Init();
            UICargo cargo;
            if (_pool.Count > 0)
            {
                // Rows are taken from the end of the pool; a fresh clone is made only when the
                // pool is empty.
                cargo = _pool[_pool.Count - 1];
                _pool.RemoveAt(_pool.Count - 1);
            }
            else
            {
                cargo = Instantiate(cargoTemplate);
            }
            cargo.gameObject.SetActive(true);
            return cargo;
        }

        public void ReturnCargo(UICargo cargo)
        {
            Init();
            cargo.gameObject.SetActive(false);
            // Pooled rows are parented to the station itself, so destroying a train row does not
            // destroy cargo rows it has given back.
            cargo.transform.SetParent(transform, false);
            _pool.Add(cargo);
        }

        void OnTrainEvent(UITrainControl row, TrainEventType type)
        {
            switch (type)
            {
                // Any event kind other than Update and Edit is ignored here.
                case TrainEventType.Update:
                    GameControl.game.UpdateTrain(row.train);
                    row.TickUpdate();
                    break;
                case TrainEventType.Edit:
                    GameControl.game.uiGame.controls.train.Setup(row.train);
                    break;
            }
        }
    }
}
