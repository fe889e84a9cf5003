// Stand-in for UnityEngine.PlayerPrefs (headless): typed values kept in <persistentDataPath>/PlayerPrefs.json, written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine;

public class PlayerPrefs
{
    static Dictionary<string, string[]> values_ = new Dictionary<string, string[]>();
    static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
    static readonly CultureInfo inv_ = CultureInfo.InvariantCulture;

    static string Get(string key, string type) => values_.TryGetValue(key, out var v) && v[0] == type ? v[1] : null;
    static void Set(string key, string type, string value) { values_[key] = new[] { type, value }; Save(); }

    public static int GetInt(string key) => GetInt(key, 0);
    public static int GetInt(string key, int defaultValue) => Get(key, "i") is string s ? int.Parse(s, inv_) : defaultValue;
    public static void SetInt(string key, int value) => Set(key, "i", value.ToString(inv_));
    public static float GetFloat(string key, float defaultValue = 0f) => Get(key, "f") is string s ? float.Parse(s, inv_) : defaultValue;
    public static void SetFloat(string key, float value) => Set(key, "f", value.ToString("R", inv_));
    public static string GetString(string key, string defaultValue = "") => Get(key, "s") ?? defaultValue;
    public static void SetString(string key, string value) => Set(key, "s", value ?? "");
    public static bool HasKey(string key) => values_.ContainsKey(key);
    public static void DeleteKey(string key) { if (values_.Remove(key)) Save(); }

    public static void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        System.IO.File.WriteAllText(File, JsonSerializer.Serialize(values_));
    }

    internal static void Load() =>
        values_ = System.IO.File.Exists(File)
            ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(System.IO.File.ReadAllText(File))
            : new Dictionary<string, string[]>();
}
