// Stand-in plumbing (not in Unity): Object.Instantiate's copy of a hierarchy (plain re-implementation for the host).
// Every GameObject and component of the original's hierarchy is cloned. Serialized fields are copied by
// value: in the game's types, public or [SerializeField] fields of a type Unity can serialize; in the
// stand-ins' own types, every field not marked [NonSerialized]. References to objects inside the original
// hierarchy point at their clones; arrays, lists and [Serializable] classes/structs are deep-copied;
// other references are shared. Awake/OnEnable on the clone run after every field is copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>
    /// Copies a hierarchy as Unity's Instantiate does, except for the game's fields that hold plain
    /// [Serializable] classes. Here, one instance reached through two fields becomes one shared
    /// clone, whereas Unity serializes such classes inline and gives each field its own copy. A
    /// null field of such a class stays null here, whereas Unity fills it with a new instance.
    /// </summary>
    internal static class Cloner
    {
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly HashSet<Type> coreTypes = new HashSet<Type>
        {
            typeof(object), typeof(ValueType), typeof(Object), typeof(Component), typeof(Behaviour),
            typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform),
        };
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
        static readonly Dictionary<Type, bool> refCache = new Dictionary<Type, bool>();

        internal static void ClearCaches() { fieldCache.Clear(); refCache.Clear(); }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                object copy = New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                ((Object)copy).name = original.name + "(Clone)";
                return (Object)copy;
            }

            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            GameObject clone = Shell(src, map);
            foreach (var kv in new List<KeyValuePair<object, object>>(map))
                if (kv.Key is Component c) CopyComponent(c, (Component)kv.Value, map);
            clone.name = src.name + "(Clone)";

            Transform st = src.transform, ct = clone.transform;
            if (parent != null) Engine.Reparent(ct, parent);
            if (pos.HasValue)
            {
                ct.rotation = rot.Value;
                ct.position = pos.Value;
            }
            else if (parent == null || worldSpace)
            {
                Vector3 ls = st.lossyScale, ps = parent != null ? parent.lossyScale : Vector3.one;
                ct.rotation = st.rotation;
                ct.localScale = new Vector3(ps.x == 0 ? 0 : ls.x / ps.x, ps.y == 0 ? 0 : ls.y / ps.y, ps.z == 0 ? 0 : ls.z / ps.z);
                ct.position = st.position;
            }

            foreach (var kv in map)
                if (kv.Key is GameObject g) ((GameObject)kv.Value).m_ActiveSelf = g.m_ActiveSelf;
            Engine.HierarchyChanged(clone);
            return (Object)map[original];
        }

        static GameObject Shell(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, false) { tag = src.tag, layer = src.layer };
            if (src.transform is RectTransform) go.ReplaceTransform((Transform)Activator.CreateInstance(typeof(RectTransform), true));
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.m_Components.ToArray())
            {
                if (c is Transform || c.m_Destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_GameObject = go;
                go.m_Components.Add(n);
                if (n is MonoBehaviour mb) Engine.AddBehaviourSilently(mb);
                map[c] = n;
            }
            foreach (Transform child in src.transform.m_Children.ToArray())
                Engine.Reparent(Shell(child.gameObject, map).transform, go.transform);
            return go;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Transform st)
            {
                var dt = (Transform)dst;
                dt.m_LocalPosition = st.m_LocalPosition;
                dt.m_LocalRotation = st.m_LocalRotation;
                dt.m_LocalScale = st.m_LocalScale;
                if (st is RectTransform sr && dt is RectTransform dr)
                {
                    dr.m_AnchorMin = sr.m_AnchorMin; dr.m_AnchorMax = sr.m_AnchorMax; dr.m_Pivot = sr.m_Pivot;
                    dr.m_AnchoredPosition = sr.m_AnchoredPosition; dr.m_SizeDelta = sr.m_SizeDelta;
                }
                return;
            }
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            CopyFields(src, dst, map, 0);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object r) ? r : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || depth > 10) return v;
            if (v is Array a)
            {
                if (a.Rank != 1) return a.Clone();
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (IsList(t))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            if (t.IsValueType)
            {
                if (!HasRefs(t)) return v;
                object ns = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, ns, map, depth + 1);
                return ns;
            }
            if (IsSerializableClass(t))
            {
                object n = New(t);
                map[v] = n;
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }

        static object New(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsSerializableClass(Type t) =>
            !t.IsAbstract && !t.IsInterface && t.IsDefined(typeof(SerializableAttribute), false)
            && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && !(t.Namespace ?? "").StartsWith("System");

        static bool HasRefs(Type t)
        {
            if (refCache.TryGetValue(t, out bool r)) return r;
            refCache[t] = false;
            foreach (FieldInfo f in Fields(t))
            {
                Type ft = f.FieldType;
                if (ft.IsPrimitive || ft.IsEnum || ft == typeof(string)) continue;
                if (ft.IsValueType && !HasRefs(ft)) continue;
                r = true;
                break;
            }
            refCache[t] = r;
            return r;
        }

        // Unity's rule for the game's fields: can this field type be serialized?
        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && !IsCollection(t.GetElementType()) && Serializable(t.GetElementType());
            if (IsList(t)) return !IsCollection(t.GetGenericArguments()[0]) && Serializable(t.GetGenericArguments()[0]);
            if (t.Assembly == stubs) return t.IsValueType || IsSerializableClass(t);
            return IsSerializableClass(t) || t.IsValueType && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        static bool IsCollection(Type t) => t.IsArray || IsList(t);

        static List<FieldInfo> Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && !coreTypes.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (t.Assembly == stubs) { list.Add(f); continue; }
                    if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (!Serializable(f.FieldType)) continue;
                    list.Add(f);
                }
            fieldCache[type] = list;
            return list;
        }
    }
}
