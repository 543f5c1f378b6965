/*
 * A flash overlay that starts invisible. ShowAndHide sets it fully opaque and fades it out over
 * half a second.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace UI {
    public class RoomEnterScreen : MonoBehaviour {
        public CanvasGroup Canvas;

        public void Awake() {
            Canvas.alpha = 0f;
        }

        public IEnumerator ShowAndHide() {
            Canvas.alpha = 1f;
            Canvas.DOFade(0f, 0.5f);
            // The coroutine waits the same 0.5 s, so a caller yielding on it resumes once the fade
            // is done.
            yield return new WaitForSeconds(0.5f);
        }
    }
}
