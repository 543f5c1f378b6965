using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Gameplay;
using I2.Loc;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace Utils
{
    /// <summary>
    /// Helpers shared by gameplay and UI: random picks, number formatting, the save format of
    /// settings references, and small engine conveniences.
    /// </summary>
    public static class ExtensionMethods
    {
        private static readonly string[] CompactSuffixes = { "", "K", "M", "B", "T" };

        /// <summary>
        /// Maps a 0..1 volume to mixer decibels; 0 (or less) gives -80 dB, which is silence.
        /// </summary>
        public static float PercentageToDecibel(this float percentage)
        {
            return percentage <= 0.0001f ? -80f : 20f * (float)Math.Log10(percentage);
        }

        /// <summary>
        /// A uniform number between minimum and maximum from the engine's random generator.
        /// </summary>
        public static double GetRandomNumber(this double minimum, double maximum)
        {
            return minimum + (maximum - minimum) * UnityEngine.Random.Range(0f, 1f);
        }

        public static bool Compare(this double value, double compareValue, EComparisonType comparison)
        {
            switch (comparison)
            {
                case EComparisonType.Equal: return value == compareValue;
                case EComparisonType.NotEqual: return value != compareValue;
                case EComparisonType.Greater: return value > compareValue;
                case EComparisonType.GreaterOrEqual: return value >= compareValue;
                case EComparisonType.Less: return value < compareValue;
                case EComparisonType.LessOrEqual: return value <= compareValue;
                default: return false;
            }
        }

        public static bool Compare(this int value, double compareValue, EComparisonType comparison)
        {
            return Compare((double)value, compareValue, comparison);
        }

        /// <summary>
        /// Throws for an empty list, like indexing it would.
        /// </summary>
        public static T RandomItem<T>(this IEnumerable<T> items, Random rnd)
        {
            IList<T> list = items as IList<T> ?? items.ToList();
            return list[rnd.Next(list.Count)];
        }

        /// <summary>
        /// Default for an empty sequence; without a generator the engine's random is used.
        /// </summary>
        public static T RandomOrDefault<T>(this IEnumerable<T> items, Random rnd = null)
        {
            IList<T> list = items as IList<T> ?? items.ToList();
            if (list.Count == 0)
            {
                return default;
            }

            return list[rnd != null ? rnd.Next(list.Count) : UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Weighted pick: each item is chosen with probability weight / total. The weight of each
        /// item is read once; items weighing zero or less are never picked, and default is
        /// returned when no item has a weight.
        /// </summary>
        public static T RandomItemProbability<T>(this IEnumerable<T> items, Func<T, double> probability, Random rnd)
        {
            var weighted = items.Select(i => (Item: i, Weight: probability(i))).Where(w => w.Weight > 0).ToList();
            double total = weighted.Sum(w => w.Weight);
            if (total <= 0)
            {
                return default;
            }

            double roll = rnd.NextDouble() * total;
            foreach (var entry in weighted)
            {
                roll -= entry.Weight;
                if (roll < 0)
                {
                    return entry.Item;
                }
            }

            return weighted[weighted.Count - 1].Item;
        }

        /// <summary>
        /// Fisher-Yates shuffle in place.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, Random rnd)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = rnd.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>
        /// Short display form: up to one decimal, with K, M, B or T from a thousand on, e.g. 2.5,
        /// 950, 1.2K, 3M.
        /// </summary>
        public static string ToCompactNumberString(this double value)
        {
            double abs = Math.Abs(value);
            int suffix = 0;
            while (abs >= 1000 && suffix < CompactSuffixes.Length - 1)
            {
                abs /= 1000;
                suffix++;
            }

            string text = abs.ToString("0.#", CultureInfo.InvariantCulture) + CompactSuffixes[suffix];
            return value < 0 && text != "0" ? "-" + text : text;
        }

        public static string ToCompactNumberString(this int value)
        {
            return ((double)value).ToCompactNumberString();
        }

        /// <summary>
        /// Save format of a configured asset: its Index in the configuration array, -1 for none.
        /// Needs GameConfiguration.PreLoadInit to have numbered the arrays.
        /// </summary>
        public static void WriteSetting(this BinaryWriter writer, ScriptableObjectGUID setting)
        {
            writer.Write(setting != null ? setting.Index : -1);
        }

        /// <summary>
        /// Reads what WriteSetting wrote; null for none or an index the array no longer has.
        /// </summary>
        public static T ReadSetting<T>(this BinaryReader reader, IList<T> settings) where T : ScriptableObjectGUID
        {
            int index = reader.ReadInt32();
            return index >= 0 && index < settings.Count ? settings[index] : null;
        }

        /// <summary>
        /// Skips one entry written by WriteSetting.
        /// </summary>
        public static void ReadEmptySetting(this BinaryReader reader)
        {
            reader.ReadInt32();
        }

        public static void Write(this BinaryWriter writer, Vector2Int value)
        {
            writer.Write(value.x);
            writer.Write(value.y);
        }

        public static Vector2Int ReadVector2Int(this BinaryReader reader)
        {
            int x = reader.ReadInt32();
            int y = reader.ReadInt32();
            return new Vector2Int(x, y);
        }

        /// <summary>
        /// Runs a coroutine to its end within this call, nested coroutines included. Wait
        /// instructions are not waited for.
        /// </summary>
        public static void ExecuteCoroutineSynchronously(this IEnumerator coroutine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(coroutine);
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                }
                else if (top.Current is IEnumerator nested && !(top.Current is CustomYieldInstruction))
                {
                    stack.Push(nested);
                }
            }
        }

        /// <summary>
        /// Translates the term "Enums/{type}/{value}". A missing translation gives the term, or
        /// the value's name when fallbackToName is set.
        /// </summary>
        public static string ToLocalizedString(this Enum value, bool fallbackToName = false)
        {
            string term = "Enums/" + value.GetType().Name + "/" + value;
            string translation = LocalizationManager.GetTranslation(term);
            if (string.IsNullOrEmpty(translation))
            {
                return fallbackToName ? value.ToString() : term;
            }

            return translation;
        }

        public static string ToLocalizedString(this bool value)
        {
            return LocalizationManager.GetTranslation(value ? "Buttons/Yes" : "Buttons/No");
        }

        public static void DestroyAllChildren(this Transform parent)
        {
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                Object.Destroy(parent.GetChild(i).gameObject);
            }
        }

        public static void DestroyAllChildrenExceptOne(this Transform parent, GameObject keep)
        {
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                GameObject child = parent.GetChild(i).gameObject;
                if (child != keep)
                {
                    Object.Destroy(child);
                }
            }
        }

        public static void SetLayerRecursive(this Transform root, int layer)
        {
            root.gameObject.layer = layer;
            for (int i = 0; i < root.childCount; i++)
            {
                root.GetChild(i).SetLayerRecursive(layer);
            }
        }

        /// <summary>
        /// 2D counterpart of the 3D engine's explosion force: pushes away from position, full
        /// strength at the centre fading to none at radius; upwardsModifier lifts the direction.
        /// </summary>
        public static void AddExplosionForce(this Rigidbody2D body, float strength, Vector3 position, float radius, float upwardsModifier, ForceMode2D mode)
        {
            Vector2 direction = body.position - (Vector2)position;
            float distance = direction.magnitude;
            if (distance >= radius)
            {
                return;
            }

            direction.y += upwardsModifier;
            body.AddForce(direction.normalized * (strength * (1 - distance / radius)), mode);
        }

        public static void ToggleLayer(this Camera camera, int layer, bool show)
        {
            camera.cullingMask = show ? camera.cullingMask | (1 << layer) : camera.cullingMask & ~(1 << layer);
        }

        /// <summary>
        /// Takes the sprite's physics shape as the collider's paths; a sprite without one gets its
        /// bounds as a rectangle.
        /// </summary>
        public static void UpdateShapeToSprite(this PolygonCollider2D collider, Sprite sprite)
        {
            int shapeCount = sprite.GetPhysicsShapeCount();
            if (shapeCount == 0)
            {
                Bounds b = sprite.bounds;
                collider.pathCount = 1;
                collider.SetPath(0, new List<Vector2>
                {
                    new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.min.y),
                    new Vector2(b.max.x, b.max.y), new Vector2(b.min.x, b.max.y)
                });
                return;
            }

            collider.pathCount = shapeCount;
            var path = new List<Vector2>();
            for (int i = 0; i < shapeCount; i++)
            {
                sprite.GetPhysicsShape(i, path);
                collider.SetPath(i, path);
            }
        }

        /// <summary>
        /// Columns and rows the grid's active children fill, for a grid that wraps at its width.
        /// An unsized grid counts as one row.
        /// </summary>
        public static Vector2Int GetColumnAndRowCount(this GridLayoutGroup grid)
        {
            int count = 0;
            for (int i = 0; i < grid.transform.childCount; i++)
            {
                if (grid.transform.GetChild(i).gameObject.activeSelf)
                {
                    count++;
                }
            }

            if (count == 0)
            {
                return new Vector2Int(0, 0);
            }

            float width = grid.GetComponent<RectTransform>().rect.width;
            float step = grid.cellSize.x + grid.spacing.x;
            int columns = width > 0 && step > 0 ? Mathf.Clamp(Mathf.FloorToInt((width + grid.spacing.x) / step), 1, count) : count;
            return new Vector2Int(columns, Mathf.CeilToInt(count / (float)columns));
        }

        /// <summary>
        /// Scrolls vertically so the item sits in the middle of the viewport, as far as the content
        /// allows.
        /// </summary>
        public static void FocusOnItem(this ScrollRect scrollRect, RectTransform item)
        {
            RectTransform content = scrollRect.content;
            RectTransform viewport = scrollRect.viewport != null ? scrollRect.viewport : scrollRect.GetComponent<RectTransform>();
            float hiddenHeight = content.rect.height - viewport.rect.height;
            if (hiddenHeight <= 0)
            {
                return;
            }

            float itemFromTop = content.rect.yMax - content.InverseTransformPoint(item.position).y;
            float offset = itemFromTop - viewport.rect.height / 2;
            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(1 - offset / hiddenHeight);
        }

        public static bool Contains(this LayerMask mask, int layer)
        {
            return (mask.value & (1 << layer)) != 0;
        }

        /// <summary>
        /// False when the token is no object, lacks the key or holds null there.
        /// </summary>
        public static bool TryGetValue(this JToken token, string key, out string value)
        {
            value = null;
            if (token is JObject obj && obj.TryGetValue(key, out JToken found) && found.Type != JTokenType.Null)
            {
                value = (string)found;
                return true;
            }

            return false;
        }
    }
}
