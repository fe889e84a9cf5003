// Stand-in for UnityEngine.GameObject (headless): name, layer, active state, a Transform first, components and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum PrimitiveType { Cube = 3 }

public sealed class GameObject : Object
{
    [ThreadStatic] internal static GameObject constructing_;
    internal readonly List<Component> comps_ = new List<Component>();
    internal bool activeSelf_ = true, asset_, keep_;

    public int layer;
    /// <summary>
    /// Any string is accepted here, whereas Unity throws when a tag is set that is not defined in
    /// the project.
    /// </summary>
    public string tag = "Untagged";

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, false) { }

    // An asset (a loaded prefab) lives outside the scene: no messages, no updates, not cleared by scene loads.
    internal GameObject(string name, bool asset)
    {
        this.name = name;
        asset_ = asset;
        Attach(typeof(Transform));
        if (!asset) Host.roots_.Add(this);
    }

    public GameObject gameObject => this;
    public Transform transform => (Transform)comps_[0];
    public bool activeSelf => activeSelf_;
    public bool activeInHierarchy
    {
        get
        {
            for (Transform t = transform; t != null; t = t.parent_)
                if (!t.go_.activeSelf_) return false;
            return true;
        }
    }

    public void SetActive(bool value)
    {
        if (activeSelf_ == value) return;
        bool was = activeInHierarchy;
        activeSelf_ = value;
        if (was != activeInHierarchy) Activate(!was);
    }

    // Runs Awake/OnEnable (or OnDisable) down the active part of the tree.
    internal void Activate(bool on)
    {
        if (asset_) return;
        foreach (var c in comps_.ToArray())
            if (c is MonoBehaviour m && !m.destroyed_) { if (on) m.Wake(); else m.Sleep(); }
        foreach (var ch in transform.children_.ToArray())
            if (ch.go_.activeSelf_) ch.go_.Activate(on);
    }

    internal Component Attach(Type type)
    {
        var prev = constructing_;
        constructing_ = this;
        Component c;
        try { c = (Component)Activator.CreateInstance(type, true); }
        finally { constructing_ = prev; }
        c.go_ = this;
        comps_.Add(c);
        if (c is MonoBehaviour m && !asset_) Host.behaviours_.Add(m);
        return c;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
        Component c = Attach(type);
        if (c is MonoBehaviour m && !asset_ && activeInHierarchy) m.Wake();
        return c;
    }

    public T GetComponent<T>()
    {
        foreach (var c in comps_) if (c is T t) return t;
        return default;
    }

    public Component GetComponent(Type type)
    {
        foreach (var c in comps_) if (type.IsInstanceOfType(c)) return c;
        return null;
    }

    public T[] GetComponents<T>()
    {
        var list = new List<T>();
        foreach (var c in comps_) if (c is T t) list.Add(t);
        return list.ToArray();
    }

    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Collect(list, includeInactive, true);
        return list.Count > 0 ? list[0] : default;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Collect(list, includeInactive, false);
        return list.ToArray();
    }

    bool Collect<T>(List<T> list, bool includeInactive, bool first)
    {
        if (!includeInactive && !activeInHierarchy) return false;
        foreach (var c in comps_)
            if (c is T t) { list.Add(t); if (first) return true; }
        foreach (var ch in transform.children_)
            if (ch.go_.Collect(list, includeInactive, first) && first) return true;
        return false;
    }

    public T GetComponentInParent<T>()
    {
        for (Transform t = transform; t != null; t = t.parent_)
        {
            if (!t.go_.activeInHierarchy) continue;
            T c = t.go_.GetComponent<T>();
            if (c != null) return c;
        }
        return default;
    }

    // Calls the named method (private ones too) on every MonoBehaviour of an active object.
    public void SendMessage(string methodName, object value = null)
    {
        // A method is looked up first with one parameter, which gets value, then with none; where
        // no component has either, nothing is logged, whereas Unity's default options log an error
        // for a message without a receiver.
        if (!activeInHierarchy) return;
        foreach (var c in comps_.ToArray())
            if (c is MonoBehaviour m && !m.destroyed_)
            {
                var mi = Messages.Find(m.GetType(), methodName, 1);
                if (mi != null) Host.Call(m, mi, new[] { value });
                else Host.Call(m, Messages.Find(m.GetType(), methodName, 0));
            }
    }

    /// <summary>
    /// The type argument is ignored and a cube is always made, whereas Unity builds the primitive
    /// that was asked for.
    /// </summary>
    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        var go = new GameObject("Cube");
        go.AddComponent<MeshFilter>().sharedMesh = Mesh.Cube();
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
        go.AddComponent<BoxCollider>();
        return go;
    }
}
