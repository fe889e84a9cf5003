// Stand-in for UnityEngine.PlayerPrefs (headless): typed values read from <persistentDataPath>/PlayerPrefs.json.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine;

public class PlayerPrefs
{
    /// <summary>
    /// Filled only by Load; nothing here sets or saves a value, unlike Unity's PlayerPrefs with its
    /// setters and Save.
    /// </summary>
    static Dictionary<string, string[]> values_ = new Dictionary<string, string[]>();
    static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
    static readonly CultureInfo inv_ = CultureInfo.InvariantCulture;

    static string Get(string key, string type) => values_.TryGetValue(key, out var v) && v[0] == type ? v[1] : null;

    public static int GetInt(string key) => GetInt(key, 0);
    public static int GetInt(string key, int defaultValue) => Get(key, "i") is string s ? int.Parse(s, inv_) : defaultValue;

    internal static void Load() =>
        values_ = System.IO.File.Exists(File)
            ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(System.IO.File.ReadAllText(File))
            : new Dictionary<string, string[]>();
}
