/*
 * Fetches a queue of news messages and one promo message from a web content API at the base URI,
 * filtered by platform, language, player segment and game version, and exposes one active news
 * item and one active promo, each with a change event. Init stores the URI and a version matcher,
 * runs the first refresh and refreshes again whenever the language changes. Acknowledging the
 * active news item records its ID for the session and in persistent progress data, then advances
 * the queue. Network and parse failures are logged and leave an empty news queue or no new promo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using FluentUri;
using I2.Loc;
using Newtonsoft.Json.Linq;
using Platforms.Settings;
using static Platforms.Runtime;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

namespace Platforms.News
{
    public static class NewsSystem
    {
        /// <summary>
        /// Must stay "en" to agree with the literal en in the deep filter built in BuildRequestUri,
        /// which limits returned translations to the current language and English.
        /// </summary>
        private const string FallbackLanguageCode = "en";

        /// <summary>
        /// IDs dismissed during this run; unlike the persisted record, these hide even always_show
        /// messages.
        /// </summary>
        private static readonly HashSet<int> _sessionAcknowledgedNews = new();

        private static string _baseUri;
        private static VersionMatcher _versionMatcher;
        private static Queue<NewsItem> _newsQueue;
        private static bool _isRefreshing;

        public static NewsItem ActiveNewsItem { get; private set; }
        public static PromoItem ActivePromoItem { get; private set; }

        /// <summary>
        /// Must run before any other member, because refresh, acknowledgement and the image
        /// requests read _baseUri and _versionMatcher.
        /// </summary>
        public static void Init(string baseUri)
        {
            Debug.Log("Init@NewsSystem: baseUri=" + baseUri);
            _baseUri = baseUri;
            _versionMatcher = new VersionMatcher(Application.version);
            Refresh();
            PlatformSettings.OnLanguageChange += OnLanguageChange;
        }

        private static void OnLanguageChange()
        {
            Refresh();
        }

        public static event Action<NewsItem> OnActiveNewsItemChanged;
        public static event Action<PromoItem> OnActivePromoItemChanged;

        public static void ClearAcknowledgedNews()
        {
            _sessionAcknowledgedNews.Clear();
            ProgressData.NewsData.ClearAcknowledgedNews();
        }

        /// <summary>
        /// Requires an active news item, since with none, reading ActiveNewsItem.ID throws. After
        /// recording, the next queued item becomes active, or null when the queue is empty.
        /// </summary>
        public static void AcknowledgeCurrentNewsItem()
        {
            _sessionAcknowledgedNews.Add(ActiveNewsItem.ID);
            // Passes false where promo acknowledgement passes true.
            ProgressData.NewsData.AcknowledgeNews(_baseUri, ActiveNewsItem.ID, false);
            TryActivateNextNewsItem();
        }

        public static void AcknowledgePromoItem(PromoItem promoItem)
        {
            ProgressData.NewsData.AcknowledgeNews(_baseUri, promoItem.ID, true);
            // Subscribers are notified with null so they can hide the promo; RefreshAsync will not
            // bring it back while it reads as acknowledged.
            ActivePromoItem = null;
            OnActivePromoItemChanged?.Invoke(ActivePromoItem);
        }

        public static bool IsPromoItemAcknowledged(PromoItem promoItem)
        {
            // A null promo counts as acknowledged, which stops RefreshAsync from activating the
            // result of a failed or empty promo fetch.
            if (promoItem == null) return true;
            return ProgressData.NewsData.IsNewsAcknowledged(_baseUri, promoItem.ID, true);
        }

        public static bool IsNewsAcknowledgedInSession(int id)
        {
            return _sessionAcknowledgedNews.Contains(id);
        }

        public static bool IsNewsAcknowledged(string domain, int id)
        {
            // The session set is checked first; the domain only affects the persisted lookup.
            return IsNewsAcknowledgedInSession(id) || ProgressData.NewsData.IsNewsAcknowledged(domain, id, false);
        }

        /// <summary>
        /// Fire-and-forget entry point for Init and the language event; exceptions are logged here
        /// because an async void method has no task to carry them to a caller.
        /// </summary>
        public static async void Refresh()
        {
            try
            {
                await RefreshAsync();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static async Task RefreshAsync()
        {
            // The flag is set before the awaits and is reset in finally, so a call that overlaps an
            // awaited fetch returns at once.
            if (_isRefreshing) return;
            _isRefreshing = true;
            try
            {
                // The queue is replaced as a whole, so whatever item was active is dropped and the
                // head of the fresh queue becomes active, raising the change event even when it is
                // the same message.
                _newsQueue = await GetNews();
                TryActivateNextNewsItem();

                // News is activated before the promo request starts, so news appears without
                // waiting on the promo.
                var promoItem = await GetPromo();
                // Each fetch builds a new PromoItem, so the reference check passes on every
                // refresh and an unacknowledged promo is reassigned and announced again; a null or
                // acknowledged result leaves the current promo in place.
                if (promoItem != ActivePromoItem && !IsPromoItemAcknowledged(promoItem))
                {
                    ActivePromoItem = promoItem;
                    OnActivePromoItemChanged?.Invoke(ActivePromoItem);
                }

            }
            finally
            {
                _isRefreshing = false;
            }
        }

        private static void TryActivateNextNewsItem()
        {
            // An empty queue sets ActiveNewsItem to null, and the event still fires with null.
            ActiveNewsItem = _newsQueue.TryDequeue(out var item) ? item : null;
            OnActiveNewsItemChanged?.Invoke(ActiveNewsItem);
        }

        private static async Task<Queue<NewsItem>> GetNews()
        {
            try
            {
                return await GetNewsInternal();
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to fetch news. Reason:");
                Debug.LogException(e);
                // An empty queue lets TryActivateNextNewsItem clear the active item.
                return new Queue<NewsItem>();
            }
        }

        private static async Task<PromoItem> GetPromo()
        {
            try
            {
                return await GetPromoInternal();
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to fetch promo. Reason:");
                Debug.LogException(e);
                return null;
            }
        }

        private static string GetPlaytestSettings()
        {
            // Fixed value that the request filter matches against each item's playtest settings.
            return "Release";
        }

        private static async Task<Queue<NewsItem>> GetNewsInternal()
        {
            // Lowercased so it compares with the language codes in the response; the same code is
            // sent in the request filters.
            var languageCode = LocalizationManager.CurrentLanguageCode.ToLower();
            var data = await SendRequest("news_message", "news_message_translation", languageCode);
            var newsMessages = data["data"]
                .Where(item =>
                {
                    // Example: an always_show message acknowledged in an earlier run still passes,
                    // but once dismissed in this session it is dropped; a message whose
                    // game_version fails to match is dropped either way.
                    return item != null && !IsNewsAcknowledgedInSession((int)item["id"])
                        && ((bool)item["always_show"] || !IsNewsAcknowledged(_baseUri, (int)item["id"]))
                        && MatchesGameVersion(item);
                })
                .ToArray();

            var news = new Queue<NewsItem>();
            foreach (var newsMessage in newsMessages)
            {
                var translations = newsMessage["news_message_translation"];
                // The current-language translation is used only when both header and body are
                // filled, otherwise the English one. If neither exists, translation is null and
                // the indexing below throws, which GetNews logs before returning an empty queue.
                var translation = translations
                                      .FirstOrDefault(trans =>
                                          (string)trans["language_code"] == languageCode &&
                                          !string.IsNullOrEmpty((string)trans["header"]) &&
                                          !string.IsNullOrEmpty((string)trans["body"])) ??
                                  translations
                                      .FirstOrDefault(trans => (string)trans["language_code"] == FallbackLanguageCode);

                // Supplies the hero image and link when the chosen translation leaves them empty.
                var fallbackTranslation = translations.FirstOrDefault(trans => (string)trans["language_code"] == FallbackLanguageCode);

                var heroImage = (string)translation["hero_image"];
                if (string.IsNullOrEmpty(heroImage)) heroImage = (string)fallbackTranslation["hero_image"];
                // Images download one message at a time, before the item is queued.
                Sprite assetImage = await GetImageAsset(heroImage);

                var url = (string)translation["url"];
                if (string.IsNullOrEmpty(url)) url = (string)fallbackTranslation["url"];
                // A malformed URL makes new Uri throw, which ends the whole fetch through GetNews.
                var buttonUri = string.IsNullOrEmpty(url) ? null : new Uri(url);

                news.Enqueue(new NewsItem
                (
                    (int)newsMessage["id"],
                    languageCode,
                    (string)translation["header"],
                    (string)translation["body"],
                    buttonUri,
                    assetImage
                ));
            }

            return news;
        }

        private static async Task<PromoItem> GetPromoInternal()
        {
            var languageCode = LocalizationManager.CurrentLanguageCode.ToLower();
            var data = await SendRequest("promo_message", "translations", languageCode);
            // The promo response's data is read as a single object, not a list.
            var promoMessage = data["data"];
            if (promoMessage == null) return null;
            if (!MatchesGameVersion(promoMessage)) return null;

            var translations = promoMessage["translations"];
            if (translations == null) return null;

            // Only a non-empty body is required here; First throws when no English entry exists,
            // and GetPromo turns that into no promo.
            var translation = translations
                                  .FirstOrDefault(trans =>
                                      (string)trans["language_code"] == languageCode &&
                                      !string.IsNullOrEmpty((string)trans["body"])) ??
                              translations
                                  .First(trans => (string)trans["language_code"] == FallbackLanguageCode);

            var fallbackTranslation = translations.First(trans => (string)trans["language_code"] == FallbackLanguageCode);

            var heroImage = (string)translation["hero_image"];
            if (string.IsNullOrEmpty(heroImage)) heroImage = (string)fallbackTranslation["hero_image"];
            Sprite assetImage = await GetImageAsset(heroImage);

            var url = (string)translation["url"];
            if (string.IsNullOrEmpty(url)) url = (string)fallbackTranslation["url"];
            var buttonUri = string.IsNullOrEmpty(url) ? null : new Uri(url);

            return new PromoItem
            (
                (int)promoMessage["identifier"],
                languageCode,
                (string)translation["body"],
                buttonUri,
                assetImage
            );
        }

        private static async Task<JObject> SendRequest(string collection, string translationCollection, string languageCode)
        {
            var requestUri = BuildRequestUri(collection, translationCollection, languageCode);
            var unityWebRequest = UnityWebRequestHelper.Get(requestUri);
            await unityWebRequest.SendWebRequest();

            if (unityWebRequest.result != UnityWebRequest.Result.Success)
            {
                throw new Exception($"WebRequest was not successful. Result: {unityWebRequest.result}" +
                                    $"\nRequest Uri: {requestUri}");
            }

            var result = JObject.Parse(unityWebRequest.downloadHandler.text);
            unityWebRequest.Dispose();
            return result;
        }

        private static Uri BuildRequestUri(string collection, string translationCollection, string languageCode)
        {
            // Picks the player segment, so items for all_players and for this player's segment are
            // returned.
            var firstTimePlayer = ProgressData.NewsData.IsFirstAppStart ? "first_time_players" : "existing_players";
            var platform = GetPlatformString();
            var playtestSettings = GetPlaytestSettings();
            // Each condition in the filter passes when the field matches or is unset: platform,
            // playtest settings and language; player_segment must be all_players or this player's
            // segment. Example: a Steam build with code de gets items whose platforms include
            // Steam or are null, with translations limited to de and en.
            return FluentUriBuilder.From(_baseUri)
                .Path("items/" + collection)
                .QueryParam("deep", "{\"" + translationCollection + "\": " +
                                    "{\"_filter\": { \"_or\": [ " +
                                    "{ \"language_code\": { \"_eq\": \"" + languageCode + "\" } }, " +
                                    "{ \"language_code\": { \"_eq\": \"en\" } } ] } } }")
                .QueryParam("fields[]", "*")
                .QueryParam("fields[]", translationCollection + ".*")
                .QueryParam("filter", "{\"_and\": [ " +
                                      "{\"_or\":[" +
                                      "{\"platforms\":{\"platform_id\":{\"identifier\":{\"_in\":[\"" + platform + "\"]}}}}" +
                                      ",{\"platforms\":{\"_null\":true}}]}," +
                                      "{\"_or\":[{\"playtest_settings\":{\"playtest_settings_id\":{\"identifier\":{\"_in\":[\"" + playtestSettings + "\"]}}}},{\"playtest_settings\":{\"_null\":true}}]},"+
                                      "{\"_or\":[{\"languages\":{\"language_code\":{\"_in\":[\"" + languageCode + "\"]}}}" +
                                      ",{\"languages\":{\"_null\":true}}]}," +
                                      "{ \"player_segment\": { \"_in\": [" +
                                      "\"all_players\" , \"" + firstTimePlayer + "\"]}}" +
                                      "]}")
                .ToUri();
        }

        private static bool MatchesGameVersion(JToken item)
        {
            // A missing or empty game_version means the item applies to every version.
            if (!item.TryGetValue("game_version", out string version)) return true;
            if (string.IsNullOrEmpty(version)) return true;
            return _versionMatcher.Matches(version);
        }

        private static string GetPlatformString()
        {
            // Editor runs query as Editor, and every other build as Steam.
            if (Application.isEditor) return "Editor";
            else return "Steam";
        }

        /// <summary>
        /// A failed download gives no sprite. The texture starts at 1x1 and keeps that size if
        /// LoadImage cannot decode the data. The pivot is passed in pixels, and Sprite.Create
        /// expects a normalized pivot.
        /// </summary>
        private static async Task<Sprite> GetImageAsset(string key)
        {
            // No key means no request and no image.
            if (string.IsNullOrEmpty(key)) return null;

            Uri assetUri = FluentUriBuilder.From(_baseUri)
                .Path("assets/" + key)
                .ToUri();

            var request = UnityWebRequestHelper.Get(assetUri);
            try
            {
                await request.SendWebRequest();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }

            if (request.result != UnityWebRequest.Result.Success) return null;

            Texture2D texture = new(1, 1);
            texture.LoadImage(request.downloadHandler.data);
            // The sprite rect covers the whole decoded texture.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                new Vector2(texture.width / 2f, texture.height / 2f));
        }
    }

    /// <summary>
    /// Immutable promo data built by GetPromoInternal; the ID comes from the message's identifier
    /// field.
    /// </summary>
    public class PromoItem
    {
        public PromoItem(int id, string language, string body, Uri buttonUri, Sprite heroImage)
        {
            ID = id;
            Language = language;
            Body = body;
            ButtonUri = buttonUri;
            HeroImage = heroImage;
        }

        public int ID { get; }
        public string Language { get; }
        public string Body { get; }
        public Uri ButtonUri { get; }
        public Sprite HeroImage { get; }

        public override string ToString()
        {
            // Logs the image size rather than the sprite itself.
            var heroImageDebug = HeroImage != null
                ? $"HeroImage dimensions: {HeroImage.rect.width}x{HeroImage.rect.height}"
                : "HeroImage: null";

            return $"{nameof(ID)}: {ID}, {nameof(Language)}: {Language}, {nameof(Body)}: {Body}, {nameof(ButtonUri)}: {ButtonUri}, {heroImageDebug}";
        }
    }
}
