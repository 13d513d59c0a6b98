/*
 * Draws one train's row in a station panel: its name, its current tile, how full its storage is,
 * the upgrade cost, the capacity gain and a list of cargo. The cargo rows are UICargo views
 * borrowed from the owning UIStation. Setup must run first, because TickUpdate reads the station
 * and train it stores. Each tick hands every borrowed view back to the station and borrows fresh
 * ones, so the list follows the current contents of train.cargo. Both buttons report through
 * trainSelected.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.industry.transport;
using meldenex.utils;

namespace meldenex.ui.components
{
    public class UITrainControl : MonoBehaviour
    {
        public delegate void TrainEvent(UITrainControl train, TrainEventType type);

        /// <summary>
        /// The Awake listeners call this without a null check, so a subscriber must be attached
        /// before either button can be pressed.
        /// </summary>
        public TrainEvent trainSelected;

        public ScrollRect ItemsScroll;
        public VerticalLayoutGroup VList;
        public TextMeshProUGUI labelTrain;
        public TextMeshProUGUI labelCoords;
        public TextMeshProUGUI labelUpdateCost;
        public TextMeshProUGUI labelStorageGain;
        public Button buttonUpdateTrain;
        public Button buttonEditTrain;
        public ui.building.UIResourceStorage storage;

        public Train train;
        UIStation station;
        List<UICargo> _cargo;

        void Awake()
        {
            _cargo = new List<UICargo>();
            buttonUpdateTrain.onClick.AddListener(() =>
            {
                trainSelected(this, TrainEventType.Update);
            });
            buttonEditTrain.onClick.AddListener(() =>
            {
                trainSelected(this, TrainEventType.Edit);
            });
        }

        internal void Setup(UIStation station, Train train)
        {
            this.station = station;
            this.train = train;
            labelTrain.text = train.name;
            TickUpdate();
        }

        public void Clear()
        {
            if (_cargo != null)
            {
                for (int i = 0, len = _cargo.Count; i < len; i++)
                {
                    station.ReturnCargo(_cargo[i]);
                }
                _cargo.Clear();
            }
        }

        public void TickUpdate()
        {
            labelCoords.text = train.currentTile.coords.ToString();
            storage.SetStorage(train.weight, train.weightLimit);
            labelUpdateCost.text = Formater.FormatNumber(train.updateCost, true);
            // Gain is the limit at the level reached after the current buy amount, minus today's
            // limit. For example, a limit of 100 now and 160 at the target level shows "+60".
            labelStorageGain.text = "+" + Formater.FormatNumber(GameControl.game.values.GetTrainLimit(train.level + GameControl.game.GetBuyAmount(train.level)) - train.weightLimit, true);
            // The upgrade button is enabled only while map cash covers updateCost; an exact match
            // counts.
            buttonUpdateTrain.interactable = train.updateCost <= GameControl.game.map.cash;
            // The previous tick's views go back to the station first, so the rows don't pile up.
            Clear();
            if (train.cargo.Count > 0)
            {
                UICargo c;
                // Walks from the last cargo entry to the first, so VList shows the cargo in
                // reverse order.
                for (int i = train.cargo.Count - 1; i >= 0; i--)
                {
                    // If getting or setting up a view throws, that entry is skipped and the rest
                    // of the cargo is still listed.
                    try
                    {
                        c = station.GetCargo();
                        c.Setup(train.cargo[i]);
                        c.gameObject.transform.SetParent(VList.transform, false);
                        _cargo.Add(c);
                    }
                    catch (Exception)
                    {
                    }
                }
                // Rebuilds the vertical layout after new children were parented.
                VList.CalculateLayoutInputVertical();
            }
        }
    }
}
