using Platforms.News;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Start menu panel for the active news item; hidden while there is none. Closing it
    /// acknowledges the item, and NewsSystem then raises the next one.
    /// </summary>
    public class NewsPanel : MonoBehaviour
    {
        public TextMeshProUGUI HeaderLabel;
        public TextMeshProUGUI BodyLabel;
        public Image HeroImage;
        public ExposedButton LinkButton;
        public ExposedButton CloseButton;

        private NewsItem _item;

        public void Init(NewsItem item)
        {
            _item = item;
            gameObject.SetActive(item != null);
            if (item == null)
            {
                return;
            }

            HeaderLabel.text = item.Header;
            BodyLabel.text = item.Body;
            HeroImage.sprite = item.HeroImage;
            HeroImage.gameObject.SetActive(item.HeroImage != null);
            LinkButton.gameObject.SetActive(item.ButtonUri != null);
        }

        public void Update()
        {
            if (_item == null)
            {
                return;
            }

            if (LinkButton.Clicked())
            {
                Application.OpenURL(_item.ButtonUri.ToString());
            }

            if (CloseButton.Clicked())
            {
                NewsSystem.AcknowledgeCurrentNewsItem();
            }
        }
    }
}
