/*
 * Stores the saved news state: a first-start flag and the news entries already acknowledged, each
 * identified by domain, id and promo flag together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Platforms.Persistency
{
    [Serializable]
    public class PersistentNewsData
    {
        public bool IsFirstAppStart;
        public List<NewsData> AcknowledgedNews = new List<NewsData>();

        /// <summary>
        /// Adds an entry only when that exact triple is absent, so repeated calls add no
        /// duplicates; the same id under another domain or promo flag counts as separate news.
        /// </summary>
        public void AcknowledgeNews(string domain, int id, bool isPromo)
        {
            if (!IsNewsAcknowledged(domain, id, isPromo))
            {
                AcknowledgedNews.Add(new NewsData(domain, id, isPromo));
            }
        }

        public bool IsNewsAcknowledged(string domain, int id, bool isPromo)
        {
            return AcknowledgedNews.Any(n => n.Domain == domain && n.Id == id && n.IsPromo == isPromo);
        }

        public void ClearAcknowledgedNews()
        {
            AcknowledgedNews.Clear();
        }
    }

    [Serializable]
    public class NewsData
    {
        public bool IsPromo;
        public string Domain;
        public int Id;

        public NewsData(string domain, int id, bool isPromo)
        {
            Domain = domain;
            Id = id;
            IsPromo = isPromo;
        }
    }
}
