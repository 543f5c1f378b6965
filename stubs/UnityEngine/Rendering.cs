// Stand-in for the engine's rendering types (UnityEngine, UnityEngine.Rendering): sprites, textures, materials, renderers, camera, canvas; state only, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Reads the size from a PNG or JPEG header; false when the bytes are neither.</summary>
        public bool LoadImage(byte[] data)
        {
            // Unlike the engine, which decodes the pixels into the texture, this stub keeps only
            // the width and height, and no pixel data is stored.
            if (data == null || data.Length < 24)
            {
                return false;
            }
            if (data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    byte marker = data[i + 1];
                    int length = BigEndian(data, i + 2, 2);
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = BigEndian(data, i + 5, 2);
                        width = BigEndian(data, i + 7, 2);
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }

        private static int BigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }
    }

    public sealed class RenderTexture : Texture
    {
        /// <summary>
        /// depth is ignored: the engine gives the texture a depth buffer of that many bits, while
        /// this stub keeps only the size.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Sprite : Object
    {
        private readonly List<Vector2[]> _physicsShapes = new List<Vector2[]>();

        public Rect rect { get; private set; }

        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; } = 100f;

        /// <summary>The sprite's extent in local units around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(center, size);
            }
        }

        /// <summary>pivot is relative to the rect (0..1), as the engine's Sprite.Create takes it.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                rect = rect,
                pivot = Vector2.Scale(pivot, rect.size),
                pixelsPerUnit = pixelsPerUnit,
                name = texture?.name ?? "",
            };
        }

        /// <summary>Stand-in: a blank sprite of the given size in pixels, pivot at the centre.</summary>
        internal static Sprite Blank(string name, float width = 100, float height = 100)
        {
            Sprite sprite = Create(new Texture2D((int)width, (int)height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// Nothing here adds to _physicsShapes, so this stub always reports zero shapes, whereas
        /// the engine returns the shapes stored with the sprite.
        /// </summary>
        public int GetPhysicsShapeCount() => _physicsShapes.Count;

        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            physicsShape.Clear();
            physicsShape.AddRange(_physicsShapes[shapeIdx]);
            return physicsShape.Count;
        }
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id))
            {
                // Ids here count up from 1 in the order names are first asked for, so they differ
                // from the engine's ids; only equality between names carries over.
                id = _ids.Count + 1;
                _ids[name] = id;
            }
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();

        public Material(Material source)
        {
            name = source.name;
            _floats = new Dictionary<int, float>(source._floats);
            _colors = new Dictionary<int, Color>(source._colors);
        }

        internal Material(string name)
        {
            this.name = name;
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetFloat(int nameID, float value) => _floats[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => _colors[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        private Color GetColor(string name) => _colors.TryGetValue(Shader.PropertyToID(name), out Color c) ? c : Color.white;
    }

    public struct SortingLayer
    {
        private static readonly string[] _names = { "Default" };

        public int id { get; private set; }

        /// <summary>The project's sorting layers (here only Default); a layer's id is its index.</summary>
        public static SortingLayer[] layers => _names.Select((n, i) => new SortingLayer { id = i }).ToArray();

        internal static int NameToID(string name) => Math.Max(0, Array.IndexOf(_names, name));

        internal static string IDToName(int id) => id >= 0 && id < _names.Length ? _names[id] : "";
    }

    public class Renderer : Component
    {
        private Material _material;
        private bool _ownMaterial;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }

        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }

        /// <summary>Reading gives this renderer its own copy of the shared material, as the engine.</summary>
        public Material material
        {
            get
            {
                if (_material != null && !_ownMaterial)
                {
                    _material = new Material(_material) { name = _material.name + " (Instance)" };
                    _ownMaterial = true;
                }
                return _material;
            }
            set
            {
                _material = value;
                _ownMaterial = false;
            }
        }

        /// <summary>World-space box of what the renderer draws (a point at its position when nothing).</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>
        /// Empty: this renderer keeps no custom bounds, whereas the engine's ResetBounds drops
        /// bounds set by hand and returns to computed ones.
        /// </summary>
        public void ResetBounds()
        {
        }
    }

    public enum SpriteMaskInteraction
    {
        None,
        VisibleInsideMask,
        VisibleOutsideMask,
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteMaskInteraction maskInteraction { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sprite == null)
                {
                    return base.bounds;
                }
                Bounds local = sprite.bounds;
                Vector3 min = local.min;
                Vector3 max = local.max;
                Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
                world.Encapsulate(new Bounds(transform.TransformPoint(new Vector3(max.x, min.y)), Vector3.zero));
                world.Encapsulate(new Bounds(transform.TransformPoint(new Vector3(min.x, max.y)), Vector3.zero));
                world.Encapsulate(new Bounds(transform.TransformPoint(max), Vector3.zero));
                return world;
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _positions = Array.Empty<Vector3>();

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Play and Stop do nothing in this stub; no particles are emitted or simulated, unlike the
        /// engine.
        /// </summary>
        public void Play()
        {
        }

        public void Stop()
        {
        }
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;

        /// <summary>Orthographic mapping of screen pixels to world units around the camera's position.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // Always maps as an orthographic, unrotated camera, while the engine also handles
            // perspective and the camera's rotation. Example: with Screen.height 1000 and
            // orthographicSize 5, one pixel is 0.01 units.
            float unitsPerPixel = orthographicSize * 2f / Screen.height;
            Vector3 center = transform.position;
            return new Vector3(
                center.x + (position.x - Screen.width / 2f) * unitsPerPixel,
                center.y + (position.y - Screen.height / 2f) * unitsPerPixel,
                center.z + position.z);
        }
    }

    public sealed class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    /// <summary>Colour over 0..1, blended linearly between keys (white when empty, as a new gradient).</summary>
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public Color Evaluate(float time)
        {
            Color c = colorKeys.Length == 0 ? Color.white : Sample(colorKeys, k => k.time, (a, b, t) => Color.Lerp(a.color, b.color, t), k => k.color, time);
            c.a = alphaKeys.Length == 0 ? 1 : Sample(alphaKeys, k => k.time, (a, b, t) => Mathf.Lerp(a.alpha, b.alpha, t), k => k.alpha, time);
            return c;
        }

        internal static TValue Sample<TKey, TValue>(TKey[] keys, Func<TKey, float> timeOf, Func<TKey, TKey, float, TValue> lerp, Func<TKey, TValue> valueOf, float time)
        {
            TKey[] sorted = keys.OrderBy(timeOf).ToArray();
            if (time <= timeOf(sorted[0]))
            {
                return valueOf(sorted[0]);
            }
            for (int i = 1; i < sorted.Length; i++)
            {
                if (time <= timeOf(sorted[i]))
                {
                    float span = timeOf(sorted[i]) - timeOf(sorted[i - 1]);
                    return lerp(sorted[i - 1], sorted[i], span <= 0 ? 1 : (time - timeOf(sorted[i - 1])) / span);
                }
            }
            return valueOf(sorted[sorted.Length - 1]);
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
    }

    /// <summary>A curve evaluated linearly between its keys (0 when empty, clamped outside).</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = Array.Empty<Keyframe>();

        public float Evaluate(float time)
        {
            // Segments between keys are straight here, while the engine interpolates with each
            // key's tangents, so values between keys can differ.
            return keys.Length == 0 ? 0f : Gradient.Sample(keys, k => k.time, (a, b, t) => Mathf.Lerp(a.value, b.value, t), k => k.value, time);
        }
    }

    public static class Graphics
    {
        public static void ExecuteCommandBuffer(Rendering.CommandBuffer buffer)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        public static implicit operator RenderTargetIdentifier(Texture texture) => new RenderTargetIdentifier();
    }

    /// <summary>Recorded rendering commands; nothing renders here, so they do nothing.</summary>
    public class CommandBuffer : IDisposable
    {
        public void SetRenderTarget(RenderTargetIdentifier rt)
        {
        }

        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }

        public void Dispose()
        {
        }
    }
}
