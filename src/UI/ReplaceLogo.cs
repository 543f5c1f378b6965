/*
 * Shows a language-specific logo. The sprite is chosen once in Start and again each time the
 * platform settings raise their language-change event, which the component listens to only while
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI {
    public class ReplaceLogo : MonoBehaviour {
        public Image Image;
        public Sprite DefaultLogo;
        public Sprite ChineseLogo;
        public Sprite JapaneseLogo;
        
        public void Start() {
            PickLogo();
        }

        /// <summary>
        /// Subscribing in OnEnable and unsubscribing in OnDisable keeps the static event from
        /// updating a disabled or destroyed logo.
        /// </summary>
        protected void OnEnable() {
            Platforms.Settings.PlatformSettings.OnLanguageChange += OnLanguageChange;
        }

        protected void OnDisable() {
            Platforms.Settings.PlatformSettings.OnLanguageChange -= OnLanguageChange;
        }
        
        private void OnLanguageChange() {
            PickLogo();
        }

        private void PickLogo() {
            // The code must match exactly. "ja" gets the Japanese sprite and both Chinese codes
            // share one sprite. Any other code, including a plain "zh", falls back to the default.
            switch (Platforms.Runtime.Settings.ActiveSettings.LanguageCode) {
                case "ja":
                    Image.sprite = JapaneseLogo;
                    return;
                case "zh-CN" or "zh-TW":
                    Image.sprite = ChineseLogo;
                    return;
                default:
                    Image.sprite = DefaultLogo;
                    return;
            }
        }
    }
}
