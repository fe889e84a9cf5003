// Stand-in for UnityEngine.AssetBundle (headless): a zip whose entries are assets (text -> TextAsset, .png -> Texture2D, .prefab -> GameObject).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine;

public class AssetBundle : Object
{
    readonly Dictionary<string, Object> assets_ = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

    public static AssetBundle LoadFromMemory(byte[] binary)
    {
        var bundle = new AssetBundle();
        try
        {
            using var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read);
            foreach (var e in zip.Entries)
            {
                if (e.Name.Length == 0) continue;
                string ext = Path.GetExtension(e.Name).ToLowerInvariant(), name = Path.GetFileNameWithoutExtension(e.Name);
                using var s = e.Open();
                var ms = new MemoryStream();
                s.CopyTo(ms);
                // Folders inside the zip are dropped from the key, so a later entry with the same
                // file name and extension replaces an earlier one.
                bundle.assets_[name + ext] = Resources.Read(name, ext, ms.ToArray());
            }
        }
        catch (InvalidDataException) { return null; }
        return bundle;
    }

    // The asset with that name (without extension) and type, or null.
    public T LoadAsset<T>(string name) where T : Object
    {
        foreach (var pair in assets_)
            if (string.Equals(Path.GetFileNameWithoutExtension(pair.Key), name, StringComparison.OrdinalIgnoreCase) && pair.Value is T t) return t;
        return null;
    }

    public void Unload(bool unloadAllLoadedObjects)
    {
        if (unloadAllLoadedObjects) foreach (var a in assets_.Values) a.destroyed_ = true;
        assets_.Clear();
        destroyed_ = true;
    }
}
