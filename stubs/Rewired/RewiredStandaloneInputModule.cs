// Stand-in for the input-mapping plug-in's UI input module (Rewired.Integration.UnityUI): the EventSystem's module; the stand-in EventSystem delivers the events.
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : BaseInputModule
    {
        /// <summary>
        /// Whether the pointer drives the UI; the game turns it off while a gamepad is in use.
        /// </summary>
        public bool allowMouseInput = true;
    }
}
