// Part of the engine stand-in: Unity's serialization rules, as Instantiate, AddComponent, scene
// loading and JsonUtility need them (which fields are serialized, copying them into a clone with
// references inside the clone pointing at the clone, and the references a scene would have set).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class Serialization
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly ConcurrentDictionary<Type, FieldInfo[]> serialized = new ConcurrentDictionary<Type, FieldInfo[]>();
        static readonly ConcurrentDictionary<Type, FieldInfo[]> state = new ConcurrentDictionary<Type, FieldInfo[]>();

        internal static bool IsGameType(Type t) { return t.Assembly != engine; }

        static bool IsCollection(Type t)
        {
            return t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }

        static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (IsCollection(t)) return t.IsArray && t.GetArrayRank() != 1 ? false : !IsCollection(ElementType(t)) && IsSerializable(ElementType(t));
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)
                && !t.IsGenericTypeDefinition && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        /// <summary>Fields Unity serializes, base class fields first: public or [SerializeField], of a serializable type.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            return serialized.GetOrAdd(type, t =>
            {
                var chain = new List<Type>();
                for (Type c = t; c != null && c != typeof(object) && c != typeof(MonoBehaviour) && c != typeof(Behaviour) && c != typeof(Component) && c != typeof(Object); c = c.BaseType)
                    chain.Insert(0, c);
                return chain.SelectMany(c => c.GetFields(Declared))
                    .Where(f => (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                    .ToArray();
            });
        }

        /// <summary>What a clone copies: the serialized fields of the game's types and every field of the stand-in's own.</summary>
        static FieldInfo[] StateFields(Type type)
        {
            return state.GetOrAdd(type, t =>
            {
                var fields = new List<FieldInfo>();
                for (Type c = t; c != null && c != typeof(MonoBehaviour) && c != typeof(Behaviour) && c != typeof(Component) && c != typeof(Transform) && c != typeof(object); c = c.BaseType)
                    fields.AddRange(IsGameType(c) ? SerializedFields(c).Where(f => f.DeclaringType == c) : c.GetFields(Declared).Where(f => !f.IsInitOnly && !f.IsLiteral));
                if (typeof(Behaviour).IsAssignableFrom(t)) fields.Add(typeof(Behaviour).GetField("on", Declared));
                return fields.ToArray();
            });
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(t, true);
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static void CopyState(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in StateFields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map, 0));
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string) return v;
            // A listener on a component of the hierarchy calls the clone's, as a persistent listener does.
            if (v is Delegate d) return d.Target is Object target && map.TryGetValue(target, out Object mapped) ? Delegate.CreateDelegate(d.GetType(), mapped, d.Method) : d;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && v is IList list)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object e in list) copy.Add(Copy(e, map, depth + 1));
                return copy;
            }
            if (t.IsGenericType && v is IDictionary dict)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) copy[Copy(e.Key, map, depth + 1)] = Copy(e.Value, map, depth + 1);
                return copy;
            }
            if (t.IsValueType || depth > 10 || !t.IsDefined(typeof(SerializableAttribute), false)) return v;
            object clone = NewInstance(t);
            foreach (FieldInfo f in IsGameType(t) ? SerializedFields(t) : AllFields(t))
                f.SetValue(clone, Copy(f.GetValue(v), map, depth + 1));
            return clone;
        }

        static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (Type c = t; c != null && c != typeof(object); c = c.BaseType)
                foreach (FieldInfo f in c.GetFields(Declared))
                    if (!f.IsInitOnly) yield return f;
        }

        /// <summary>What Unity's serializer gives a new component: empty arrays and lists, empty strings, built nested classes.</summary>
        internal static void InitDefaults(object target, int depth = 0)
        {
            if (!IsGameType(target.GetType()) || depth > 10) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                if (typeof(Object).IsAssignableFrom(t)) continue;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (IsCollection(t)) f.SetValue(target, Activator.CreateInstance(t));
                else if (!t.IsValueType)
                {
                    object nested = NewInstance(t);
                    InitDefaults(nested, depth + 1);
                    f.SetValue(target, nested);
                }
            }
        }

        /// <summary>
        /// Sets each serialized reference of the game's components under the given roots that nothing
        /// set, as the scene or prefab would have: a child named after the field, a matching component
        /// on the object or its children (not on a child named after another field), one in the loaded
        /// scenes (game types, scenes only), else a blank placeholder child named after the field. Arrays
        /// stay empty, and so do the fields hidden from the inspector ([HideInInspector]), which no scene sets.
        /// </summary>
        internal static void FillReferences(IEnumerable<GameObject> roots, bool inScene)
        {
            var work = new Queue<GameObject>(roots.SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.go));
            while (work.Count > 0)
            {
                GameObject go = work.Dequeue();
                foreach (Component c in go.components.ToArray())
                {
                    if (c == null || !IsGameType(c.GetType())) continue;
                    var used = new HashSet<Object>();
                    FieldInfo[] fields = SerializedFields(c.GetType()).Where(f => typeof(Object).IsAssignableFrom(f.FieldType) && !f.IsDefined(typeof(HideInInspector), false)).ToArray();
                    foreach (FieldInfo f in fields)
                        if (f.GetValue(c) is Object o && o) used.Add(o);
                    foreach (FieldInfo f in fields)
                    {
                        if (f.GetValue(c) is Object set && set) continue;
                        Object found = Find(c, f, used, inScene, work);
                        if (found == null) continue;
                        used.Add(found);
                        f.SetValue(c, found);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike Unity, where a serialized reference nobody assigned simply stays null, this
        /// search makes up a value: a named child, a matching component, or one from the loaded
        /// scenes.
        /// </summary>
        static Object Find(Component c, FieldInfo f, HashSet<Object> used, bool inScene, Queue<GameObject> work)
        {
            Type t = f.FieldType;
            Transform named = c.go.GetComponentsInChildren<Transform>(true)
                .FirstOrDefault(x => x.go != c.go && string.Equals(x.name, f.Name, StringComparison.OrdinalIgnoreCase));
            if (named != null)
            {
                if (t == typeof(GameObject)) return named.go;
                if (typeof(Component).IsAssignableFrom(t) && named.go.GetComponent(t) is Component nc) return nc;
            }
            if (typeof(Component).IsAssignableFrom(t) && !typeof(Transform).IsAssignableFrom(t))
            {
                // A child named after another of the fields is that field's.
                var names = new HashSet<string>(SerializedFields(c.GetType()).Where(x => x != f).Select(x => x.Name), StringComparer.OrdinalIgnoreCase);
                Component own = c.go.GetComponentsInChildren(t, true).FirstOrDefault(x => !used.Contains(x) && (x.go == c.go || !names.Contains(x.name)));
                if (own != null) return own;
                if (inScene && IsGameType(t))
                {
                    Component other = Engine.Live().SelectMany(g => g.components).FirstOrDefault(x => t.IsInstanceOfType(x) && !used.Contains(x));
                    if (other != null) return other;
                }
            }
            if (t.IsAbstract || t == typeof(Object)) return null;
            // Where nothing matches, a new blank child is added under the component and queued so
            // that its own references are filled in turn. For any other concrete type, a new
            // instance named after the field is made instead. Unity would create neither.
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                var child = new GameObject(f.Name);
                child.transform.SetParent(c.transform, false);
                work.Enqueue(child);
                if (t == typeof(GameObject)) return child;
                return child.AddComponent(t);
            }
            var asset = (Object)NewInstance(t);
            asset.name = f.Name;
            return asset;
        }
    }
}
