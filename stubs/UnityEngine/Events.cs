// Stand-in for the engine's UnityEvent (UnityEngine.Events): the code adds no listener, so Invoke calls nothing.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        public void Invoke()
        {
        }
    }
}
