/*
 * Slot machine cabinet view that holds the reels and reward spawn point and animates the pull
 * handle. AnimateSlotHandle runs in two halves: each starts a DOTween move of the knob and then
 * runs a coroutine that resizes the stick sprite's height, first toward the end pose and then back
 * to the start. Init keeps only the setting and does not store the machine.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Gameplay.Boxes.Settings;
using UnityEngine;

namespace Gameplay.Boxes {

    public class SlotMachineBox : MonoBehaviour
    {
        internal SlotMachineBoxSetting Setting;
        public List<SlotMachineReel> Reels;
        public Transform RewardSpawnPoint;

        public Transform Knob;
        public Transform KnobStartPosition;
        public Transform KnobEndPosition;

        public float StickStartHeight;
        public float StickEndHeight;
        public SpriteRenderer Stick;

        public void Init(SlotMachine machine, SlotMachineBoxSetting setting)
        {
            Setting = setting;
        }

        public IEnumerator AnimateSlotHandle(float duration)
        {

            // The tween is not awaited; the height coroutine paces each half, so knob and stick
            // finish together, e.g. a duration of 1 gives two 0.5 s halves.
            Knob.DOMove(KnobEndPosition.position, duration / 2);

            yield return LerpSpriteHeight(Stick, StickEndHeight, duration / 2);

            Knob.DOMove(KnobStartPosition.position, duration / 2);

            yield return LerpSpriteHeight(Stick, StickStartHeight, duration / 2);

        }


        private IEnumerator LerpSpriteHeight(SpriteRenderer spriteRenderer, float targetHeight, float duration)
        {
            float time = 0;
            float startHeight = spriteRenderer.size.y;

            while (time < duration)
            {
                float newHeight = Mathf.Lerp(startHeight, targetHeight, time / duration);
                Vector2 newSize = spriteRenderer.size;
                newSize.y = newHeight;
                spriteRenderer.size = newSize;

                time += Time.deltaTime;
                yield return null;
            }

            // Snaps to the exact target, because the loop exits before time/duration reaches 1 and
            // the last frame leaves a small gap.
            Vector2 finalSize = spriteRenderer.size;
            finalSize.y = targetHeight;
            spriteRenderer.size = finalSize;
        }

    }
}
