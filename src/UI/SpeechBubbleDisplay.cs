/*
 * Puts the given sprite into the speech bubble's content image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI {
    public class SpeechBubbleDisplay : MonoBehaviour {
        public Image Content;

        public void Init(Sprite sprite) {
            Content.sprite = sprite;
        }
    }
}
