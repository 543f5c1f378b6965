/*
 * Keeps the sibling TextMeshProUGUI showing the resolved Term: the text is set when the component
 * is enabled and again on each language change while it stays enabled.
 */
using Platforms.Settings;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

namespace Utils
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class LocalizeText : SerializedMonoBehaviour
    {
        public TranslationTerm Term;

        private TextMeshProUGUI _text;

        public void Awake()
        {
            _text = GetComponent<TextMeshProUGUI>();
        }

        public void OnEnable()
        {
            ApplyLocalization();
            // The text is refreshed on enable because language changes are not heard while the
            // component is disabled. OnDisable removes the handler again.
            PlatformSettings.OnLanguageChange += OnLanguageChange;
        }

        public void UpdateText()
        {
            // Looks up the component itself, so this works even if Awake has not run yet.
            _text = GetComponent<TextMeshProUGUI>();
            _text.text = Term.ToString();
        }

        private void ApplyLocalization()
        {
            _text.text = Term.ToString();
        }

        private void OnLanguageChange()
        {
            ApplyLocalization();
        }

        public void OnDisable()
        {
            PlatformSettings.OnLanguageChange -= OnLanguageChange;
        }
    }
}
