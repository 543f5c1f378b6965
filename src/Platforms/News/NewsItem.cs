/*
 * Immutable news entry holding a numeric id, language, header and body text, a button link and a
 * hero sprite. All values are fixed at construction through get-only properties.
 */
using System;
using UnityEngine;

namespace Platforms.News
{
    public class NewsItem
    {
        public NewsItem(int id, string language, string header, string body, Uri buttonUri, Sprite heroImage)
        {
            ID = id;
            Language = language;
            Header = header;
            Body = body;
            ButtonUri = buttonUri;
            HeroImage = heroImage;
        }

        public int ID { get; }
        public string Language { get; }
        public string Header { get; }
        public string Body { get; }
        public Uri ButtonUri { get; }
        public Sprite HeroImage { get; }
    }
}
