// Stand-in for the engine's serializer (UnityEngine): which fields serialize, the defaults it leaves, Instantiate's deep copy, and JsonUtility on Newtonsoft.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>The engine's field rules: public or [SerializeField] instance fields, not static, readonly or [NonSerialized]; Odin's [OdinSerialize] ones too when asked.</summary>
    internal static class FieldRules
    {
        private static readonly Dictionary<(Type, bool), FieldInfo[]> _cache = new Dictionary<(Type, bool), FieldInfo[]>();
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static bool IsOdin(FieldInfo f) => f.GetCustomAttributes(true).Any(a => a.GetType().Name == "OdinSerializeAttribute");

        /// <summary>Serialized fields of the type and its bases; withOdin adds [OdinSerialize] fields.</summary>
        internal static FieldInfo[] Serialized(Type type, bool withOdin = true)
        {
            if (_cache.TryGetValue((type, withOdin), out FieldInfo[] fields))
            {
                return fields;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if (withOdin && IsOdin(f) || !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    {
                        list.Add(f);
                    }
                }
            }
            fields = list.ToArray();
            _cache[(type, withOdin)] = fields;
            return fields;
        }

        /// <summary>Fields Instantiate copies: serialized ones, and on the stand-in's own types every field not [NonSerialized].</summary>
        internal static IEnumerable<FieldInfo> Copied(Type type)
        {
            IEnumerable<FieldInfo> fields = Serialized(type);
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                if (t.Assembly == typeof(Object).Assembly)
                {
                    fields = fields.Concat(t.GetFields(Flags).Where(f => !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && !f.IsLiteral));
                }
            }
            return fields.Distinct();
        }

        /// <summary>A plain [Serializable] class the engine would create for an empty field.</summary>
        internal static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && !t.IsGenericType
                && !(t.Namespace ?? "").StartsWith("System") && !typeof(Delegate).IsAssignableFrom(t)
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
    }

    /// <summary>What the engine's deserializer leaves in fields it creates: empty lists/arrays, "" strings, new [Serializable] objects.</summary>
    internal static class SerializationDefaults
    {
        internal static void Apply(object target, int depth = 0)
        {
            if (target == null || depth > 7)
            {
                return;
            }
            foreach (FieldInfo f in FieldRules.Serialized(target.GetType(), false))
            {
                if (f.GetValue(target) != null)
                {
                    continue;
                }
                Type t = f.FieldType;
                object value = null;
                if (t == typeof(string))
                {
                    value = "";
                }
                else if (t.IsArray && t.GetArrayRank() == 1)
                {
                    value = Array.CreateInstance(t.GetElementType(), 0);
                }
                else if (FieldRules.IsList(t))
                {
                    value = Activator.CreateInstance(t);
                }
                else if (FieldRules.IsSerializableClass(t))
                {
                    value = Activator.CreateInstance(t, true);
                    Apply(value, depth + 1);
                }
                if (value != null)
                {
                    f.SetValue(target, value);
                }
            }
        }
    }

    /// <summary>Instantiate: clones a GameObject tree, copying fields and pointing references inside the tree at the clones.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3 position, Quaternion rotation, bool placed = false)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)CopyValue(original, new Dictionary<object, object>(), 0, true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Lifecycle.Suspend();
            GameObject clone;
            try
            {
                clone = CloneObject(source, map);
                foreach (KeyValuePair<object, object> pair in map.ToArray())
                {
                    if (pair.Key is Component c && c is not Transform)
                    {
                        CopyFields(c, pair.Value, map, 0);
                    }
                }
                clone.name = source.name + "(Clone)";
                if (parent == null)
                {
                    clone.transform.localPosition = source.transform.position;
                    clone.transform.localRotation = source.transform.rotation;
                }
                else
                {
                    // With worldSpace true this keeps the clone's current world pose, which at
                    // this point is the source's local pose; Unity keeps the source's world pose,
                    // so the two differ when the source has a parent.
                    clone.transform.SetParent(parent, worldSpace);
                }
                if (placed)
                {
                    clone.transform.position = position;
                    clone.transform.rotation = rotation;
                }
                Lifecycle.Refresh(clone);
            }
            finally
            {
                Lifecycle.Resume();
            }
            return (Object)map[original];
        }

        private static GameObject CloneObject(GameObject source, Dictionary<object, object> map)
        {
            GameObject clone = new GameObject(source.name);
            map[source] = clone;
            clone._activeSelf = source._activeSelf;
            clone.layer = source.layer;
            clone.tag = source.tag;
            if (source.transform is RectTransform)
            {
                clone.EnsureRectTransform();
            }
            Transform st = source.transform;
            Transform ct = clone.transform;
            CopyFields(st, ct, map, 0);
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            map[st] = ct;
            foreach (Component c in source._components)
            {
                if (c is Transform || c._destroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = clone;
                clone._components.Add(copy);
                Lifecycle.Register(copy);
                map[c] = copy;
            }
            foreach (Transform child in st._children)
            {
                if (!child._destroyed)
                {
                    CloneObject(child.gameObject, map).transform.SetParent(ct, false);
                }
            }
            return clone;
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            Type type = from.GetType();
            IEnumerable<FieldInfo> fields = from is Transform
                ? type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.DeclaringType == typeof(RectTransform))
                : FieldRules.Copied(type);
            foreach (FieldInfo f in fields)
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth + 1, false));
            }
        }

        /// <summary>Deep copy of a serialized value: engine objects are remapped into the clone or kept as references.</summary>
        private static object CopyValue(object value, Dictionary<object, object> map, int depth, bool copyObject)
        {
            switch (value)
            {
                case null:
                    return null;
                case Delegate:
                    return null;
                case string or Type:
                    return value;
                case Object o when !copyObject:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), Enumerable.Range(0, array.Rank).Select(array.GetLength).ToArray());
                    int[] index = new int[array.Rank];
                    foreach (object item in array)
                    {
                        newArray.SetValue(CopyValue(item, map, depth + 1, false), index);
                        for (int r = array.Rank - 1; r >= 0 && ++index[r] == array.GetLength(r); r--)
                        {
                            if (r > 0)
                            {
                                index[r] = 0;
                            }
                        }
                    }
                    return newArray;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || depth > 10)
            {
                return value;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList newList = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    newList.Add(CopyValue(item, map, depth + 1, false));
                }
                return newList;
            }
            if (value is IDictionary dictionary && type.IsGenericType)
            {
                IDictionary newDictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in dictionary)
                {
                    newDictionary[CopyValue(entry.Key, map, depth + 1, false)] = CopyValue(entry.Value, map, depth + 1, false);
                }
                return newDictionary;
            }
            if (copyObject || type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System"))
            {
                object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
                CopyFields(value, copy, map, depth);
                return copy;
            }
            return value;
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        /// <summary>
        /// Newtonsoft here also reads a top-level array or primitive and fills Dictionary fields,
        /// whereas Unity's JsonUtility needs an object at the top level and skips dictionaries.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, _settings);

        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, _settings);

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            return obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, _settings);
        }

        /// <summary>The engine's rules: public and [SerializeField] instance fields only, never properties.</summary>
        private sealed class FieldContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return FieldRules.Serialized(objectType, false).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }
    }
}
