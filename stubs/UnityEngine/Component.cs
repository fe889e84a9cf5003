// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (headless): messages found by reflection and cached.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class Component : Object
{
    internal GameObject go_;

    public Component() { go_ = GameObject.constructing_; }

    public GameObject gameObject => go_;
    public Transform transform => go_?.transform;
    public string tag { get => go_.tag; set => go_.tag = value; }
    public override string name { get => go_ != null ? go_.name : base.name; set { if (go_ != null) go_.name = value; else base.name = value; } }

    public T GetComponent<T>() => go_.GetComponent<T>();
    public Component GetComponent(Type type) => go_.GetComponent(type);
    public T[] GetComponents<T>() => go_.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => go_.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go_.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => go_.GetComponentInParent<T>();
    public void SendMessage(string methodName, object value = null) => go_.SendMessage(methodName, value);
}

public class Behaviour : Component
{
    internal bool enabled_ = true;

    public bool enabled
    {
        get => enabled_;
        set
        {
            if (enabled_ == value) return;
            enabled_ = value;
            if (this is MonoBehaviour m && m.awoken_ && !go_.asset_) { if (value) m.Wake(); else m.Sleep(); }
        }
    }

    public bool isActiveAndEnabled => enabled_ && go_ != null && go_.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken_, started_, enabledCalled_;

    internal void Wake()
    {
        if (destroyed_ || !go_.activeInHierarchy) return;
        var m = Messages.Of(GetType());
        if (!awoken_) { awoken_ = true; Host.Call(this, m[Messages.Awake]); }
        if (enabled_ && !enabledCalled_ && !destroyed_ && go_.activeInHierarchy)
        {
            enabledCalled_ = true;
            Host.Call(this, m[Messages.OnEnable]);
        }
    }

    internal void Sleep()
    {
        if (!enabledCalled_) return;
        enabledCalled_ = false;
        Host.Call(this, Messages.Of(GetType())[Messages.OnDisable]);
    }
}

// Per-type cache of the message methods (private ones and those of base classes too).
internal static class Messages
{
    internal const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, LateUpdate = 4, FixedUpdate = 5, OnDisable = 6,
        OnDestroy = 7, OnApplicationQuit = 8, OnApplicationPause = 9, OnApplicationFocus = 10;
    static readonly string[] names_ = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "FixedUpdate", "OnDisable",
        "OnDestroy", "OnApplicationQuit", "OnApplicationPause", "OnApplicationFocus" };
    static readonly Dictionary<Type, MethodInfo[]> types_ = new Dictionary<Type, MethodInfo[]>();
    static readonly Dictionary<(Type, string, int), MethodInfo> methods_ = new Dictionary<(Type, string, int), MethodInfo>();

    internal static MethodInfo[] Of(Type t)
    {
        if (types_.TryGetValue(t, out var ms)) return ms;
        ms = new MethodInfo[names_.Length];
        for (int i = 0; i < ms.Length; i++) ms[i] = Find(t, names_[i], i >= Messages.OnApplicationPause ? 1 : 0);
        return types_[t] = ms;
    }

    internal static MethodInfo Find(Type type, string name, int argc)
    {
        if (methods_.TryGetValue((type, name, argc), out var found)) return found;
        for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (mi.Name == name && mi.GetParameters().Length == argc && !mi.ContainsGenericParameters) { found = mi; break; }
        return methods_[(type, name, argc)] = found;
    }
}
