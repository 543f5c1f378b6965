using Platforms.News;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Start menu panel for the active promo; hidden while there is none. Closing it acknowledges
    /// the promo for good.
    /// </summary>
    public class PromoPanel : MonoBehaviour
    {
        public TextMeshProUGUI BodyLabel;
        public Image HeroImage;
        public ExposedButton LinkButton;
        public ExposedButton CloseButton;

        private PromoItem _item;

        public void Init(PromoItem item)
        {
            _item = item;
            gameObject.SetActive(item != null);
            if (item == null)
            {
                return;
            }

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
                NewsSystem.AcknowledgePromoItem(_item);
            }
        }
    }
}
