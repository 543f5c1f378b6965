using Platforms.News;

namespace UI
{
    /// <summary>
    /// Start menu panel for the active promo; hidden while there is none. Closing it acknowledges
    /// the promo for good.
    /// </summary>
    public class PromoPanel : MessagePanel
    {
        private PromoItem _item;

        public void Init(PromoItem item)
        {
            _item = item;
            Show(item != null, item?.Body, item?.ButtonUri, item?.HeroImage);
        }

        protected override void Acknowledge()
        {
            NewsSystem.AcknowledgePromoItem(_item);
        }
    }
}
