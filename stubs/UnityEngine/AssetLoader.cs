// Stand-in for the engine's asset database (UnityEngine): reads the game's content from JSON files into ScriptableObjects and prefab templates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Loads folder/**/*.json: ScriptableObjects ("$type") and prefabs ("$prefab"). Fields by C# name; "@Name" is
    /// another asset, "#a/b" an object inside the same prefab, "$type" a polymorphic nested object; art given
    /// as any string is a blank asset of that name.
    /// </summary>
    public static class AssetLoader
    {
        private static readonly Dictionary<string, List<Object>> _assets = new Dictionary<string, List<Object>>();

        /// <summary>The folder read last; the localisation stand-in reads its terms (Localization.json) there.</summary>
        public static string Folder { get; private set; } = "assets";

        public static void Load(string folder)
        {
            Folder = folder;
            List<(JObject json, Object asset, GameObject prefab)> loaded = new List<(JObject, Object, GameObject)>();
            List<(object target, JObject json, GameObject root)> pending = new List<(object, JObject, GameObject)>();
            Lifecycle.Suspend();
            try
            {
                foreach (string file in Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (Path.GetFileName(file) == "Localization.json")
                    {
                        continue;
                    }
                    JObject json;
                    try
                    {
                        json = JObject.Parse(File.ReadAllText(file));
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"AssetLoader: {file}: {e.Message}");
                        continue;
                    }
                    string fileName = Path.GetFileNameWithoutExtension(file);
                    if (json["$prefab"] != null)
                    {
                        string assetName = (string)json["$prefab"];
                        GameObject root = BuildNode(json, null, assetName, pending);
                        root._isTemplate = true;
                        Lifecycle.UnregisterRoot(root);
                        Register(assetName, root);
                        continue;
                    }
                    Type type = FindType((string)json["$type"]);
                    if (type == null || !typeof(Object).IsAssignableFrom(type))
                    {
                        Debug.LogError($"AssetLoader: {file}: unknown asset type '{json["$type"]}'");
                        continue;
                    }
                    Object asset = (Object)Activator.CreateInstance(type, true);
                    asset.name = (string)json["name"] ?? fileName;
                    SerializationDefaults.Apply(asset);
                    Register(asset.name, asset);
                    loaded.Add((json, asset, null));
                }
                foreach ((JObject json, Object asset, GameObject _) in loaded)
                {
                    Populate(asset, json, null);
                }
                foreach ((object target, JObject json, GameObject root) in pending)
                {
                    Populate(target, json, root);
                }
            }
            finally
            {
                Lifecycle.Resume();
            }
            foreach ((JObject _, Object asset, GameObject _) in loaded)
            {
                Lifecycle.Invoke(asset, "Awake");
                Lifecycle.Invoke(asset, "OnEnable");
            }
        }

        /// <summary>The asset of that name and type; for a component type, that component on the prefab template of that name.</summary>
        public static T Get<T>(string name) where T : class
        {
            T found = Find(name, typeof(T)) as T;
            if (found == null)
            {
                Debug.LogWarning($"AssetLoader: no {typeof(T).Name} named '{name}'");
            }
            return found;
        }

        private static void Register(string name, Object asset)
        {
            if (!_assets.TryGetValue(name, out List<Object> list))
            {
                _assets[name] = list = new List<Object>();
            }
            list.RemoveAll(o => o.GetType() == asset.GetType());
            list.Add(asset);
        }

        private static object Find(string name, Type type)
        {
            if (!_assets.TryGetValue(name, out List<Object> list))
            {
                return null;
            }
            foreach (Object asset in list)
            {
                if (type.IsInstanceOfType(asset))
                {
                    return asset;
                }
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(type) && go.GetComponent(type) is Component c)
                {
                    return c;
                }
            }
            return null;
        }

        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Type type = Type.GetType(name, false);
            if (type != null)
            {
                return type;
            }
            string fullName = name.Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, false)).FirstOrDefault(t => t != null);
        }

        private static GameObject BuildNode(JObject json, Transform parent, string defaultName, List<(object, JObject, GameObject)> pending)
        {
            GameObject go = new GameObject((string)json["name"] ?? defaultName);
            GameObject root = parent == null ? go : parent.root.gameObject;
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            if (json["position"] is JObject position)
            {
                go.transform.localPosition = (Vector3)ReadValue(position, typeof(Vector3), root);
            }
            if (json["rotation"] != null)
            {
                // Reads a single angle and applies it about z only, whereas a Unity Transform
                // holds a full 3D rotation, so x and y tilt cannot be given here.
                go.transform.localRotation = Quaternion.Euler(0, 0, (float)json["rotation"]);
            }
            if (json["scale"] is JObject scale)
            {
                go.transform.localScale = (Vector3)ReadValue(scale, typeof(Vector3), root);
            }
            go._activeSelf = (bool?)json["active"] ?? true;
            go.layer = (int?)json["layer"] ?? 0;
            go.tag = (string)json["tag"] ?? "Untagged";
            HashSet<Component> listed = new HashSet<Component>();
            foreach (JObject entry in (json["components"] as JArray ?? new JArray()).OfType<JObject>())
            {
                Type type = FindType((string)entry["$type"]);
                if (type == null || !typeof(Component).IsAssignableFrom(type))
                {
                    Debug.LogError($"AssetLoader: prefab '{root.name}': unknown component type '{entry["$type"]}'");
                    continue;
                }
                Component existing = go._components.FirstOrDefault(c => c.GetType() == type && !listed.Contains(c));
                Component component = existing ?? go.AddComponent(type);
                listed.Add(component);
                pending.Add((component, entry, root));
            }
            foreach (JObject child in (json["children"] as JArray ?? new JArray()).OfType<JObject>())
            {
                BuildNode(child, go.transform, "GameObject", pending);
            }
            return go;
        }

        /// <summary>Sets the fields (and, on the stand-in's own types, the settable properties) named in json.</summary>
        private static void Populate(object target, JObject json, GameObject root)
        {
            Type type = target.GetType();
            FieldInfo[] fields = FieldRules.Serialized(type);
            foreach (JProperty property in json.Properties())
            {
                if (property.Name.StartsWith("$") || property.Name == "name" && target is Object)
                {
                    continue;
                }
                FieldInfo field = fields.FirstOrDefault(f => f.Name == property.Name)
                    ?? fields.FirstOrDefault(f => f.GetCustomAttributes<Serialization.FormerlySerializedAsAttribute>().Any(a => a.oldName == property.Name));
                try
                {
                    if (field != null)
                    {
                        field.SetValue(target, ReadValue(property.Value, field.FieldType, root));
                        continue;
                    }
                    PropertyInfo setter = type.Assembly == typeof(Object).Assembly ? type.GetProperty(property.Name) : null;
                    if (setter != null && setter.CanWrite)
                    {
                        setter.SetValue(target, ReadValue(property.Value, setter.PropertyType, root));
                        continue;
                    }
                    Debug.LogWarning($"AssetLoader: {type.Name} has no serialized field '{property.Name}'");
                }
                catch (Exception e)
                {
                    Debug.LogError($"AssetLoader: {type.Name}.{property.Name}: {e.Message}");
                }
            }
        }

        private static object ReadValue(JToken token, Type type, GameObject root)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return ReadReference(token, type, root);
            }
            if (type.IsEnum)
            {
                return token.Type == JTokenType.String ? Enum.Parse(type, (string)token, true) : Enum.ToObject(type, (long)token);
            }
            if (type == typeof(string) || type.IsPrimitive || type == typeof(decimal))
            {
                return token.ToObject(type);
            }
            if (type.IsArray)
            {
                return ReadArray(token, type, root);
            }
            if (token.Type != JTokenType.Object && token.Type != JTokenType.Array)
            {
                MethodInfo implicitOp = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType == typeof(int));
                return implicitOp != null ? implicitOp.Invoke(null, new object[] { (int)token }) : token.ToObject(type);
            }
            if (token is JArray pairs && typeof(IDictionary).IsAssignableFrom(type) && type.IsGenericType)
            {
                Type[] kv = type.GetGenericArguments();
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (JToken pair in pairs)
                {
                    dictionary[ReadValue(pair["Key"], kv[0], root)] = ReadValue(pair["Value"], kv[1], root);
                }
                return dictionary;
            }
            MethodInfo add = type.GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1);
            if (token is JArray list && add != null)
            {
                object collection = Activator.CreateInstance(type);
                Type itemType = add.GetParameters()[0].ParameterType;
                foreach (JToken item in list)
                {
                    add.Invoke(collection, new[] { ReadValue(item, itemType, root) });
                }
                return collection;
            }
            if (token is JObject map && typeof(IDictionary).IsAssignableFrom(type) && type.IsGenericType)
            {
                Type[] kv = type.GetGenericArguments();
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (JProperty entry in map.Properties())
                {
                    dictionary[ReadValue(new JValue(entry.Name), kv[0], root)] = ReadValue(entry.Value, kv[1], root);
                }
                return dictionary;
            }
            JObject obj = (JObject)token;
            Type concrete = obj["$type"] != null ? FindType((string)obj["$type"]) : type;
            if (concrete == null || concrete.IsAbstract || concrete.IsInterface)
            {
                Debug.LogError($"AssetLoader: cannot create {obj["$type"] ?? type.Name}");
                return null;
            }
            object value = concrete == typeof(Color) ? new Color(0, 0, 0, 1) : Activator.CreateInstance(concrete, true);
            if (!concrete.IsValueType)
            {
                SerializationDefaults.Apply(value);
            }
            Populate(value, obj, root);
            return value;
        }

        private static Array ReadArray(JToken token, Type type, GameObject root)
        {
            Type element = type.GetElementType();
            int rank = type.GetArrayRank();
            int[] lengths = new int[rank];
            JToken probe = token;
            for (int r = 0; r < rank; r++)
            {
                lengths[r] = probe is JArray a ? a.Count : 0;
                probe = lengths[r] > 0 ? probe[0] : null;
            }
            Array array = Array.CreateInstance(element, lengths);
            Fill(array, token, new int[rank], 0, element, root);
            return array;
        }

        private static void Fill(Array array, JToken token, int[] index, int dimension, Type element, GameObject root)
        {
            JArray items = (JArray)token;
            for (int i = 0; i < items.Count && i < array.GetLength(dimension); i++)
            {
                index[dimension] = i;
                if (dimension == array.Rank - 1)
                {
                    array.SetValue(ReadValue(items[i], element, root), index);
                }
                else
                {
                    Fill(array, items[i], index, dimension + 1, element, root);
                }
            }
        }

        private static object ReadReference(JToken token, Type type, GameObject root)
        {
            if (token is JObject blank && BlankAssets.IsArt(type))
            {
                Object asset = BlankAssets.Get(type, (string)blank["name"] ?? "");
                Populate(asset, blank, root);
                return asset;
            }
            string text = (string)token;
            if (text.StartsWith("#") && root != null)
            {
                Transform t = root.transform;
                foreach (string part in text.Substring(1).Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    t = t?._children.FirstOrDefault(c => c.name == part);
                }
                if (t == null)
                {
                    Debug.LogError($"AssetLoader: prefab '{root.name}' has no object '{text}'");
                    return null;
                }
                return type == typeof(GameObject) ? t.gameObject : t.gameObject.GetComponent(type);
            }
            string name = text.StartsWith("@") ? text.Substring(1) : text;
            object found = Find(name, type);
            if (found == null && BlankAssets.IsArt(type))
            {
                return BlankAssets.Get(type, name);
            }
            if (found == null)
            {
                Debug.LogWarning($"AssetLoader: no {type.Name} named '{name}'");
            }
            return found;
        }
    }

    /// <summary>Blank art (sprites, textures, sounds, videos, materials, fonts, mixers), one per type and name.</summary>
    internal static class BlankAssets
    {
        private static readonly Dictionary<(Type, string), Object> _blanks = new Dictionary<(Type, string), Object>();

        internal static bool IsArt(Type type)
        {
            return typeof(Sprite).IsAssignableFrom(type) || typeof(Texture).IsAssignableFrom(type) || type == typeof(AudioClip)
                || type == typeof(Video.VideoClip) || type == typeof(Material) || type.Name == "TMP_FontAsset"
                || type == typeof(Audio.AudioMixer) || type == typeof(Audio.AudioMixerGroup);
        }

        internal static Object Get(Type type, string name)
        {
            if (_blanks.TryGetValue((type, name), out Object asset))
            {
                return asset;
            }
            asset = type == typeof(Sprite) ? Sprite.Blank(name)
                : type == typeof(RenderTexture) ? new RenderTexture(100, 100, 0)
                : typeof(Texture).IsAssignableFrom(type) ? new Texture2D(100, 100)
                : type == typeof(Material) ? new Material(name)
                : (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            _blanks[(type, name)] = asset;
            return asset;
        }
    }

    /// <summary>
    /// Stand-in: fills what a scene would have wired in the editor. Every unassigned serialized field of a concrete
    /// Component type or GameObject becomes a new child (a UI object, with a RectTransform) named after the field (fields named *Prefab* get an inactive
    /// template instead); art fields get blank assets. A type is not placed again inside itself. A field whose type fits one of the shared
    /// components gets that component instead, as when two objects of a scene point at the same one.
    /// </summary>
    public static class Placeholders
    {
        private static readonly List<Type> _filling = new List<Type>();
        private static Component[] _shared = Array.Empty<Component>();

        public static void Fill(GameObject root, params Component[] shared)
        {
            _shared = shared;
            try
            {
                FillTree(root);
            }
            finally
            {
                _shared = Array.Empty<Component>();
            }
        }

        private static void FillTree(GameObject go)
        {
            Transform[] children = go.transform._children.ToArray();
            foreach (Component component in go._components.ToArray())
            {
                if (component.GetType().Assembly != typeof(Object).Assembly)
                {
                    FillComponent(component);
                }
            }
            foreach (Transform child in children)
            {
                FillTree(child.gameObject);
            }
        }

        private static void FillComponent(Component component)
        {
            foreach (FieldInfo field in FieldRules.Serialized(component.GetType(), false))
            {
                Type type = field.FieldType;
                if (field.DeclaringType.Assembly == typeof(Object).Assembly || Object.IsAlive(field.GetValue(component) as Object))
                {
                    continue;
                }
                if (BlankAssets.IsArt(type))
                {
                    field.SetValue(component, BlankAssets.Get(type, field.Name));
                    continue;
                }
                Component shared = _shared.FirstOrDefault(c => type.IsInstanceOfType(c));
                if (shared != null)
                {
                    field.SetValue(component, shared);
                    continue;
                }
                bool isComponent = typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters;
                if (type == component.GetType() || _filling.Contains(type) || (type != typeof(GameObject) && !isComponent))
                {
                    continue;
                }
                GameObject child = new GameObject(field.Name);
                child.EnsureRectTransform();
                if (field.Name.Contains("Prefab", StringComparison.OrdinalIgnoreCase))
                {
                    child._isTemplate = true;
                    Lifecycle.UnregisterRoot(child);
                }
                else
                {
                    child.transform.SetParent(component.transform, false);
                }
                field.SetValue(component, type == typeof(GameObject) ? child : child.AddComponent(type));
                _filling.Add(type);
                FillTree(child);
                _filling.RemoveAt(_filling.Count - 1);
            }
        }
    }
}
