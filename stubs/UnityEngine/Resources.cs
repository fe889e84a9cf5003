// Stand-in for UnityEngine.Resources (headless): assets read by name from Host.ResourcesFolder; .prefab files build GameObjects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine;

public class Resources
{
    internal static readonly Dictionary<string, Object> cache_ = new Dictionary<string, Object>();
    /// <summary>
    /// Only these text extensions, .prefab and .png are looked up, so asset files of any other
    /// extension are never found here.
    /// </summary>
    static readonly string[] text_ = { ".txt", ".json", ".bytes" };

    public static Object Load(string path) => Load(path, typeof(Object));
    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

    // The asset <path>.prefab (GameObject), .txt/.json/.bytes (TextAsset) or .png (Texture2D) that fits the type;
    // the same object on every call; null when there is none.
    public static Object Load(string path, Type type)
    {
        bool go = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
        bool tex = typeof(Texture).IsAssignableFrom(type), txt = type == typeof(TextAsset), any = type == typeof(Object);
        var exts = new List<string>();
        if (go || any) exts.Add(".prefab");
        if (txt || any) exts.AddRange(text_);
        if (tex || any) exts.Add(".png");
        foreach (var ext in exts)
        {
            if (!cache_.TryGetValue(path + ext, out var obj))
            {
                string file = Path.Combine(Host.ResourcesFolder ?? ".", path + ext);
                if (!File.Exists(file)) continue;
                obj = Read(Path.GetFileName(path), ext, File.ReadAllBytes(file));
                cache_[path + ext] = obj;
            }
            if (type.IsInstanceOfType(obj)) return obj;
            if (obj is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
        }
        return null;
    }

    /// <summary>
    /// Unloads nothing and returns an operation that is already done; nothing is removed from
    /// cache_ here, unlike Unity, which frees assets no longer referenced.
    /// </summary>
    public static AsyncOperation UnloadUnusedAssets()
    {
        var op = new AsyncOperation();
        op.Done();
        return op;
    }

    internal static Object Read(string name, string ext, byte[] bytes) =>
        ext == ".prefab" ? BuildPrefab(name, new StreamReader(new MemoryStream(bytes)).ReadToEnd())
        : ext == ".png" ? Texture2D.FromPng(bytes, name)
        : (Object)new TextAsset(bytes) { name = name };

    // A prefab file names the root's component types, one a line ("MeshRenderer 6" gives a renderer 6 materials).
    // Empty public fields holding components, GameObjects, textures or materials (or arrays/lists of them) are filled.
    internal static GameObject BuildPrefab(string name, string text)
    {
        var root = new GameObject(name, true);
        foreach (var raw in text.Split('\n'))
        {
            var parts = raw.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) continue;
            Type t = FindType(parts[0]) ?? throw new InvalidDataException($"Prefab {name}: no component type {parts[0]}");
            Component c = root.GetComponent(t) ?? root.AddComponent(t);
            if (parts.Length > 1 && c is Renderer r)
            {
                var mats = new Material[int.Parse(parts[1])];
                for (int i = 0; i < mats.Length; i++) mats[i] = (Material)Make(root, $"{name} {i}", typeof(Material), null);
                r.sharedMaterials = mats;
            }
        }
        Fill(root, new List<Type>());
        return root;
    }

    static readonly Dictionary<string, Type> types_ = new Dictionary<string, Type>();

    // A Component type by full or simple name, from any loaded assembly.
    internal static Type FindType(string name)
    {
        if (types_.TryGetValue(name, out var found)) return found;
        foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type[] ts;
            try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types; }
            foreach (var t in ts)
                if (t != null && (t.FullName == name || t.Name == name && found == null) && typeof(Component).IsAssignableFrom(t)) found = t;
        }
        if (found != null) types_[name] = found;
        return found;
    }

    /// <summary>
    /// Fills empty public component, GameObject, texture and material fields, and empty arrays or
    /// lists of them with five items, with generated objects, so references a Unity prefab would
    /// leave unassigned come back filled here.
    /// </summary>
    static void Fill(GameObject go, List<Type> path)
    {
        foreach (var c in go.comps_.ToArray())
        {
            Type ct = c.GetType();
            if (path.Contains(ct) || path.Count > 8) continue;
            path.Add(ct);
            foreach (var f in ct.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.IsInitOnly) continue;
                Type ft = f.FieldType;
                object v = f.GetValue(c);
                if (Fillable(ft)) { if (v == null) f.SetValue(c, Make(go, f.Name, ft, path)); }
                else if (ft.IsArray && Fillable(ft.GetElementType()) && (v == null || ((Array)v).Length == 0))
                {
                    var a = Array.CreateInstance(ft.GetElementType(), 5);
                    for (int i = 0; i < 5; i++) a.SetValue(Make(go, f.Name + i, ft.GetElementType(), path), i);
                    f.SetValue(c, a);
                }
                else if (Object.IsList(ft) && (v == null || ((IList)v).Count == 0))
                {
                    var l = (IList)(v ?? Activator.CreateInstance(ft));
                    Type e = ft.GetGenericArguments()[0];
                    if (Fillable(e)) for (int i = 0; i < 5; i++) l.Add(Make(go, f.Name + i, e, path));
                    f.SetValue(c, l);
                }
            }
            path.Remove(ct);
        }
    }

    static bool Fillable(Type t) =>
        t == typeof(GameObject) || t == typeof(Texture) || t == typeof(Texture2D) || t == typeof(Material)
        || typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);

    // A component on a new child named after the field; a GameObject is a prefab asset of its own (outside the
    // prefab's tree, so its copies are active and not remapped) carrying a UILabel.
    static object Make(GameObject owner, string name, Type t, List<Type> path)
    {
        if (t == typeof(Texture) || t == typeof(Texture2D)) return new Texture2D(64, 64) { name = name };
        if (t == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name, mainTexture = new Texture2D(64, 64) };
        if (path != null && path.Contains(t)) return null;
        var child = new GameObject(name, true);
        if (t != typeof(GameObject)) child.transform.SetParent(owner.transform, false);
        else if (FindType("UILabel") is Type label) child.AddComponent(label);
        Object result = t == typeof(GameObject) ? child : t == typeof(Transform) ? child.transform : child.AddComponent(t);
        Fill(child, path);
        return result;
    }
}
