// Stand-in for the input-mapping plug-in's Player (Rewired): action states set by the player program.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Each action has one value: a button is 1 or 0, an axis -1..1. A button reads as pressed
    /// while the value is not 0; Down/Up are true in the frame the pressed state changed.
    /// </summary>
    public class Player
    {
        private readonly Dictionary<int, float> _values = new Dictionary<int, float>();
        private readonly Dictionary<int, int> _changedFrames = new Dictionary<int, int>();

        public ControllerHelper controllers { get; } = new ControllerHelper();

        public bool GetButton(int actionId)
        {
            return GetAxis(actionId) != 0f;
        }

        public bool GetButtonDown(int actionId)
        {
            return GetButton(actionId) && ChangedThisFrame(actionId);
        }

        public bool GetButtonUp(int actionId)
        {
            return !GetButton(actionId) && ChangedThisFrame(actionId);
        }

        public bool GetAnyButton()
        {
            return _values.Values.Any(v => v != 0f);
        }

        public float GetAxis(int actionId)
        {
            return _values.TryGetValue(actionId, out float value) ? value : 0f;
        }

        /// <summary>
        /// Stand-in for the player program: presses or releases a button action.
        /// </summary>
        public void SetButton(int actionId, bool down)
        {
            SetAxis(actionId, down ? 1f : 0f);
        }

        /// <summary>
        /// Stand-in for the player program: sets an axis action's value.
        /// </summary>
        public void SetAxis(int actionId, float value)
        {
            if ((GetAxis(actionId) != 0f) != (value != 0f))
            {
                _changedFrames[actionId] = Time.frameCount;
            }

            _values[actionId] = value;
        }

        internal bool AnyButtonDown()
        {
            return _values.Keys.Any(GetButtonDown);
        }

        internal bool AnyButtonUp()
        {
            return _values.Keys.Any(GetButtonUp);
        }

        private bool ChangedThisFrame(int actionId)
        {
            return _changedFrames.TryGetValue(actionId, out int frame) && frame == Time.frameCount;
        }

        public class ControllerHelper
        {
            public MapHelper maps { get; } = new MapHelper();

            public class MapHelper
            {
                /// <summary>
                /// The stand-in maps every action onto every controller: the element id is the action id.
                /// </summary>
                public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
                {
                    return controller == null ? null : new ActionElementMap(actionId, AxisRange.Full);
                }
            }
        }
    }
}
