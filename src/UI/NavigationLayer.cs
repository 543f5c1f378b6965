using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Marks a screen or popup as a navigation layer. The most recently enabled layer that is
    /// still active is the current one, so closing a popup returns to the layer below. Each time a
    /// layer becomes current, OnLayerSelected is sent to its GameObject on its next Update, after
    /// every OnEnable of that frame has run.
    /// </summary>
    public class NavigationLayer : MonoBehaviour
    {
        private static readonly List<NavigationLayer> _layers = new List<NavigationLayer>();
        private static NavigationLayer _lastSelected;

        public static NavigationLayer CurrentLayer => _layers.Count > 0 ? _layers[_layers.Count - 1] : null;

        public static bool IsCurrentLayer(GameObject layerObject)
        {
            NavigationLayer current = CurrentLayer;
            return current != null && current.gameObject == layerObject;
        }

        public void OnEnable()
        {
            _layers.Remove(this);
            _layers.Add(this);
        }

        public void OnDisable()
        {
            _layers.Remove(this);
            if (_lastSelected == this)
            {
                _lastSelected = null;
            }
        }

        public void Update()
        {
            if (CurrentLayer == this && _lastSelected != this)
            {
                _lastSelected = this;
                gameObject.SendMessage("OnLayerSelected");
            }
        }
    }
}
