/*
 * Stage banner that starts hidden and parked at x -1000. ShowAndHide waits half a second, slides
 * the text in to x 0 while fading in, and holds for the configured transition delay. It then
 * slides out to x 1000 and fades during the second half of that slide. All waits and tweens use
 * real time, so a zero timeScale does not stall it.
 */
using System.Collections;
using Platforms;
using TMPro;
using UnityEngine;
using DG.Tweening;
using Gameplay;

namespace UI {
    public class StageChangeDisplay : MonoBehaviour {
        public CanvasGroup Canvas;
        public TextMeshProUGUI Text;
        public Ease InEase;
        public Ease OutEase;
        public float InDuration;
        public float OutDuration;

        public void Awake() {
            Canvas.alpha = 0f;
            // Raycasts are never re-enabled here, so the banner does not block input.
            Canvas.blocksRaycasts = false;
            transform.localPosition = new Vector3(-1000f, transform.localPosition.y, 0f);
        }

        public IEnumerator ShowAndHide(string text) {
            yield return new WaitForSecondsRealtime(0.5f);
            Text.text = text;
            transform.localPosition = new Vector3(-1000f, transform.localPosition.y, 0f);
            transform.DOLocalMoveX(0, InDuration).SetEase(InEase).SetUpdate(true);
            Canvas.DOFade(1f, InDuration / 2).SetUpdate(true);
            yield return new WaitForSecondsRealtime(Runtime.Configuration.GetTransitionDelay);
            transform.DOLocalMoveX(1000, OutDuration).SetEase(OutEase).SetUpdate(true);
            // The fade starts halfway through the slide-out, and the coroutine ends right after
            // starting it, so callers resume before the fade finishes.
            yield return new WaitForSecondsRealtime(OutDuration / 2);
            Canvas.DOFade(0f, OutDuration / 2).SetUpdate(true);
        }
    }
}
