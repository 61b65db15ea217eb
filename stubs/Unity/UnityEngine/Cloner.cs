// Stand-in for Unity's serialization as Instantiate uses it (UnityEngine): a deep copy of a GameObject
// hierarchy, new components of the same types, serialized fields copied, and references to objects
// inside the copied hierarchy remapped to their copies. Internal plumbing, no Unity API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly object Skip = new object();
        private static readonly Assembly engine = typeof(Object).Assembly;

        internal static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            EngineLoop.BeginBuild();
            try
            {
                GameObject clone = CreateTree(source, map);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
                if (parent != null) clone._transform.SetParent(parent, false);
                else if (source._transform._parent != null)
                {
                    // A copy without a parent keeps the original's place in the world.
                    clone._transform.position = source._transform.position;
                    clone._transform.rotation = source._transform.rotation;
                }
                return clone;
            }
            finally
            {
                EngineLoop.EndBuild();
            }
        }

        private static GameObject CreateTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, placeholder = source.placeholder };
            if (!source.activeSelf) go.SetActive(false);
            if (source._transform is RectTransform srt) go.AddComponent<RectTransform>().sizeDelta = srt.sizeDelta;
            go._transform.localPosition = source._transform.localPosition;
            go._transform.localEulerAngles = source._transform.localEulerAngles;
            go._transform.localScale = source._transform.localScale;
            map[source] = go;
            map[source._transform] = go._transform;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = go;
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                go.components.Add(copy);
                EngineLoop.ComponentAdded(copy);
                map[c] = copy;
            }
            foreach (Transform child in source._transform.children)
            {
                GameObject childCopy = CreateTree(child.go, map);
                childCopy._transform._parent = go._transform;
                go._transform.children.Add(childCopy._transform);
            }
            return go;
        }

        /// <summary>
        /// Fields Unity serializes on a script: public or [SerializeField], not static, readonly,
        /// const or [NonSerialized]. Stand-in components keep their whole state in fields, so all of
        /// theirs count. The engine's own bases are left out.
        /// </summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type, bool allOfStandIns)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || (allOfStandIns && t.Assembly == engine))
                        yield return f;
                }
            }
        }

        /// <summary>A [Serializable] class of the game's or a library's own (not a .NET collection).</summary>
        internal static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false)
                && type.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(type);
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType(), true))
            {
                object value = CopyValue(f.GetValue(from), map, depth);
                if (value != Skip) f.SetValue(to, value);
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type type = value.GetType();
            // Every value type is handed over whole, so a struct not marked [Serializable] keeps
            // its values in the copy, whereas Unity's serializer leaves such a field at its
            // default.
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType) return value;
            // A reference value more than seven levels below a component field is not set, so the
            // copy keeps whatever its constructor gave it, whereas Unity's serializer only stops
            // at ten levels.
            if (depth > 7 || value is Delegate) return Skip;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object v = CopyValue(array.GetValue(i), map, depth + 1);
                    if (v != Skip) copy.SetValue(v, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object v = CopyValue(item, map, depth + 1);
                    list.Add(v == Skip ? null : v);
                }
                return list;
            }
            // The copy takes the value's runtime type, so a subclass instance stays a subclass,
            // whereas Unity's field serialization rebuilds a nested object as the field's declared
            // type.
            if (IsSerializableClass(type))
            {
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                // Every instance field of a nested class is copied, private ones without
                // [SerializeField] and [NonSerialized] ones included, whereas Unity applies the
                // same field rules here as on the component itself.
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    object v = f.IsInitOnly ? Skip : CopyValue(f.GetValue(value), map, depth + 1);
                    if (v != Skip) f.SetValue(copy, v);
                }
                return copy;
            }
            return Skip;
        }
    }
}
