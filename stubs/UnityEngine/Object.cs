// Stand-in for UnityEngine.Object (headless): fake null, deferred Destroy, DontDestroyOnLoad, Instantiate as a deep clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal bool destroyed_;
    string name_ = "";

    public virtual string name { get => name_; set => name_ = value; }

    static bool IsNull(Object o) => o is null || o.destroyed_;
    public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);
    public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed_;
    public override int GetHashCode() => base.GetHashCode();
    public override string ToString() => $"{name} ({GetType().Name})";

    public static void Destroy(Object obj) => Destroy(obj, 0f);

    public static void Destroy(Object obj, float t)
    {
        if (IsNull(obj)) return;
        if (t > 0f) Host.delayed_.Add((Time.time + t, obj));
        else Host.destroyQueue_.Add(obj);
    }

    public static void DontDestroyOnLoad(Object target)
    {
        if (target is Component c) target = c.gameObject;
        if (target is GameObject g) g.keep_ = true;
    }

    public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

    public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
        (T)Clone(original, original is Component c ? c.gameObject : original as GameObject, parent, worldPositionStays);

    public static Object Instantiate(Object original) => Clone(original, original is Component c ? c.gameObject : original as GameObject, null, true);

    static Object Clone(Object original, GameObject go, Transform parent, bool stays)
    {
        if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        if (go == null)
        {
            var copy = (Object)original.MemberwiseClone();
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            return copy;
        }
        GameObject root = CloneTree(go, map);
        root.name = go.name + "(Clone)";
        foreach (var pair in new List<KeyValuePair<object, object>>(map))
            if (pair.Key is Component src) CopyFields(src, pair.Value, map);
        if (parent != null) root.transform.SetParent(parent, stays);
        if (root.activeInHierarchy) root.Activate(true);
        return (Object)map[original];
    }

    static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
    {
        var dst = new GameObject(src.name, false);
        map[src] = dst;
        dst.layer = src.layer;
        dst.tag = src.tag;
        dst.activeSelf_ = src.activeSelf_;
        Transform st = src.transform, dt = dst.transform;
        dt.localPos_ = st.localPos_; dt.localRot_ = st.localRot_; dt.localScale_ = st.localScale_;
        map[st] = dt;
        for (int i = 1; i < src.comps_.Count; i++)
        {
            Component sc = src.comps_[i];
            Component dc = dst.Attach(sc.GetType());
            if (sc is Behaviour sb) ((Behaviour)dc).enabled_ = sb.enabled_;
            map[sc] = dc;
        }
        foreach (Transform child in st.children_)
        {
            GameObject c = CloneTree(child.gameObject, map);
            c.transform.parent_ = dt;
            dt.children_.Add(c.transform);
            Host.roots_.Remove(c);
        }
        return dst;
    }

    static readonly Dictionary<Type, FieldInfo[]> fields_ = new Dictionary<Type, FieldInfo[]>();
    static readonly Type[] core_ = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };

    // Fields below the engine's core types; the core state (tree, lifecycle) is set up by CloneTree.
    static FieldInfo[] Fields(Type t)
    {
        lock (fields_)
        {
            if (fields_.TryGetValue(t, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (Type b = t; b != null && Array.IndexOf(core_, b) < 0; b = b.BaseType)
                foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    list.Add(f);
            return fields_[t] = list.ToArray();
        }
    }

    // Value data, Object references (remapped inside the cloned tree), arrays, lists and [Serializable]
    // classes are copied; other references (caches, delegates) keep the fresh object's initial value.
    static void CopyFields(object src, object dst, Dictionary<object, object> map)
    {
        // Every instance field below the core types is copied, private and [NonSerialized] ones
        // included, unlike Unity's Instantiate, which copies only serialized fields and leaves the
        // rest at the new object's initial values.
        foreach (var f in Fields(src.GetType()))
        {
            object v = f.GetValue(src);
            if (v == null || v is Delegate) continue;
            Type t = v.GetType();
            if (t.IsValueType || v is string || v is Object || t.IsArray || IsList(t) || Serializable(t))
                f.SetValue(dst, Copy(v, map));
        }
    }

    static readonly MethodInfo clone_ = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    static bool Serializable(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
    internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

    static object Copy(object v, Dictionary<object, object> map)
    {
        if (v == null || v is string || v.GetType().IsValueType) return v;
        if (map.TryGetValue(v, out var m)) return m;
        if (v is Object) return v;
        Type t = v.GetType();
        if (t.IsArray)
        {
            var a = (Array)v;
            var r = Array.CreateInstance(t.GetElementType(), a.Length);
            map[v] = r;
            for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map), i);
            return r;
        }
        if (IsList(t))
        {
            var l = (IList)Activator.CreateInstance(t);
            map[v] = l;
            foreach (var e in (IList)v) l.Add(Copy(e, map));
            return l;
        }
        // An array or list is copied whatever its element type, and non-[Serializable] class
        // objects inside it are shared with the original, whereas Unity's Instantiate does not
        // serialize such collections at all.
        if (!Serializable(t) || v is Delegate) return v;
        object o = clone_.Invoke(v, null);
        map[v] = o;
        CopyFields(v, o, map);
        return o;
    }
}
