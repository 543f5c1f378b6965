// Stand-in for the input-mapping plug-in's controllers (Rewired): Controller, Keyboard, ControllerType, ActionElementMap, AxisRange.
using System;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick
    }

    public enum AxisRange
    {
        Full,
        Positive,
        Negative
    }

    /// <summary>
    /// A device. Its buttons are player 0's actions, read only while it is the last active controller.
    /// </summary>
    public class Controller
    {
        public Controller(ControllerType type)
        {
            this.type = type;
        }

        public ControllerType type { get; }

        /// <summary>
        /// The stand-in's devices have no hardware type: always the empty Guid.
        /// </summary>
        public Guid hardwareTypeGuid => Guid.Empty;

        public bool GetAnyButtonDown()
        {
            return IsActive() && ReInput.players.GetPlayer(0).AnyButtonDown();
        }

        public bool GetAnyButtonUp()
        {
            return IsActive() && ReInput.players.GetPlayer(0).AnyButtonUp();
        }

        private bool IsActive()
        {
            return ReInput.controllers.GetLastActiveController() == this;
        }
    }

    public class Keyboard : Controller
    {
        public Keyboard() : base(ControllerType.Keyboard)
        {
        }

        /// <summary>
        /// The stand-in keyboard's element ids are KeyCode values; an id that is no key gives KeyCode.None.
        /// </summary>
        public KeyCode GetKeyCodeById(int elementIdentifierId)
        {
            return Enum.IsDefined(typeof(KeyCode), elementIdentifierId) ? (KeyCode)elementIdentifierId : KeyCode.None;
        }
    }

    /// <summary>
    /// The binding of an action to one element of a controller.
    /// </summary>
    public class ActionElementMap
    {
        public ActionElementMap(int elementIdentifierId, AxisRange axisRange)
        {
            this.elementIdentifierId = elementIdentifierId;
            this.axisRange = axisRange;
        }

        public int elementIdentifierId { get; }

        public AxisRange axisRange { get; }
    }
}
