/*
 * Holds a slider and two progress RectTransforms as public fields; it has no behaviour of its own,
 * since Awake is empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using meldenex.control;
using meldenex.data;
using meldenex.resources;
using meldenex.tasks;
using meldenex.industry;
using meldenex.data.location;
using meldenex.ui.components;
using meldenex.ui.panels;

namespace meldenex.ui.panels
{
    public class UIOffline : MonoBehaviour
    {
        public Slider timeAmount;
        public RectTransform progress;
        public RectTransform progressBar;
        private void Awake()
        {
        }
    }
}
