/*
 * Get serves a type from memory, or else from its file, or else from a new default instance, and
 * caches whichever it got. Store replaces the cached object and rewrites the file at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// Keeps saved objects, one per type, as JSON files (public fields) under
    /// Application.persistentDataPath, and the loaded objects in memory. Init drops the loaded ones.
    /// </summary>
    public static class RuntimePersistanceManager
    {
        static readonly JsonSerializerOptions options_ = new JsonSerializerOptions { IncludeFields = true };
        static readonly Dictionary<Type, object> loaded_ = new Dictionary<Type, object>();

        public static void Init()
        {
            loaded_.Clear();
        }

        internal static object Get(Type type)
        {
            object data;
            if (!loaded_.TryGetValue(type, out data))
            {
                string path = GetPath(type);
                if (File.Exists(path))
                {
                    try
                    {
                        data = JsonSerializer.Deserialize(File.ReadAllText(path), type, options_);
                    }
                    catch (JsonException e)
                    {
                        // An unreadable file is only logged. Data stays null, so the default
                        // instance below takes its place, and the file stays until the next Store.
                        Log.Warning("Saved {0} is unreadable: {1}", type.Name, e.Message);
                    }
                }
                // Needs a parameterless constructor. The default is cached but not written to
                // disk.
                loaded_[type] = data = data ?? Activator.CreateInstance(type);
            }
            return data;
        }

        internal static void Store(object data)
        {
            loaded_[data.GetType()] = data;
            string path = GetPath(data.GetType());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(data, data.GetType(), options_));
        }

        static string GetPath(Type type)
        {
            // The file is keyed by Type.Name alone, so same-named types in different namespaces
            // share one file.
            return Path.Combine(Application.persistentDataPath, type.Name + ".json");
        }
    }
}
