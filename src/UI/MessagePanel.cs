using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Base of the start menu's news and promo panels: shows a message's text, image and link, and
    /// is hidden while there is none. Closing it acknowledges the message.
    /// </summary>
    public abstract class MessagePanel : MonoBehaviour
    {
        public TextMeshProUGUI BodyLabel;
        public Image HeroImage;
        public ExposedButton LinkButton;
        public ExposedButton CloseButton;

        private Uri _buttonUri;
        private bool _hasMessage;

        protected abstract void Acknowledge();

        protected void Show(bool hasMessage, string body, Uri buttonUri, Sprite heroImage)
        {
            _hasMessage = hasMessage;
            gameObject.SetActive(hasMessage);
            if (!hasMessage)
            {
                return;
            }

            _buttonUri = buttonUri;
            BodyLabel.text = body;
            HeroImage.sprite = heroImage;
            HeroImage.gameObject.SetActive(heroImage != null);
            LinkButton.gameObject.SetActive(buttonUri != null);
        }

        public void Update()
        {
            if (!_hasMessage)
            {
                return;
            }

            if (LinkButton.Clicked())
            {
                Application.OpenURL(_buttonUri.ToString());
            }

            if (CloseButton.Clicked())
            {
                Acknowledge();
            }
        }
    }
}
