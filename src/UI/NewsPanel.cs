using Platforms.News;
using TMPro;

namespace UI
{
    /// <summary>
    /// Start menu panel for the active news item; hidden while there is none. Closing it
    /// acknowledges the item, and NewsSystem then raises the next one.
    /// </summary>
    public class NewsPanel : MessagePanel
    {
        public TextMeshProUGUI HeaderLabel;

        public void Init(NewsItem item)
        {
            Show(item != null, item?.Body, item?.ButtonUri, item?.HeroImage);
            if (item != null)
            {
                HeaderLabel.text = item.Header;
            }
        }

        protected override void Acknowledge()
        {
            NewsSystem.AcknowledgeCurrentNewsItem();
        }
    }
}
