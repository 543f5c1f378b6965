/*
 * Scrolls a scrollbar each frame from player 0's scrolling input axis, clamped to 0..1.
 */
using Platforms;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace UI {
    public class ScrollingList : MonoBehaviour {
        private const int UIScrollingActionId = 3;

        public Scrollbar Scrollbar;

        public void Update() {
            float scrollDelta = ReInput.players.GetPlayer(0).GetAxis(UIScrollingActionId);
            // The step scales with unscaled frame time, the user's scroll speed and twice the
            // handle size, so longer content (a smaller handle) moves by a smaller fraction. E.g.
            // axis 1, 0.02 s, speed 1 and size 0.25 move the bar by 0.01.
            Scrollbar.value = Mathf.Clamp01(Scrollbar.value 
                                            + scrollDelta * Time.unscaledDeltaTime
                                            * Runtime.Settings.ActiveSettings.ScrollSpeed
                                            * Scrollbar.size * 2);
        }
    }
}
