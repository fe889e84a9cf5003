/*
 * Gives the generated table fields of ContentMap the readers they need: the root record holds the
 * whole package, and each table is fetched from it by name and turned into typed rows, a keyed
 * dictionary or one settings item. Deserialize itself only loads the texts, and its base call must
 * come first so values_ is not null before any table is read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Interlace.Amf;

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// The hand-written part of ContentMap: how its tables are read from the package (the root's
    /// values by table name) and the texts of the package's language, handed to Localisations.
    /// A table is an array of rows, each an object or an associative array; a settings table is one
    /// object of key to value, or rows of id (or name) and value. A missing table reads as empty;
    /// of two rows with one key the later wins.
    /// </summary>
    public class ContentMapHardCoded : ContentItem
    {
        public const string TEXTS_TABLE = "texts";

        public override void Deserialize()
        {
            base.Deserialize();
            IDictionary<string, object> texts = ReadSettingValues(TEXTS_TABLE);
            // With no texts the previous Localisations vocabulary stays in place.
            if (texts.Count == 0)
            {
                Log.Warning("Content has no {0}", TEXTS_TABLE);
                return;
            }
            var vocabulary = new Dictionary<string, string>();
            foreach (var pair in texts)
                vocabulary[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            Localisations.vocabulary = vocabulary;
        }

        protected T FillSettings<T>(string table) where T : ContentItem, new()
        {
            // The whole table becomes one item whose own Deserialize reads the settings as its
            // columns.
            var settings = new T();
            settings.SetValues(ReadSettingValues(table));
            return settings;
        }

        protected Dictionary<int, T> ReadInt<T>(string table) where T : ContentItem, new()
        {
            var result = new Dictionary<int, T>();
            foreach (T row in ReadRows<T>(table))
                result[row.intKey] = row;
            return result;
        }

        protected Dictionary<string, T> ReadString<T>(string table) where T : ContentItem, new()
        {
            var result = new Dictionary<string, T>();
            foreach (T row in ReadRows<T>(table))
            {
                if (row.stringKey == null)
                    Log.Warning("Content table {0}: a row without key is skipped", table);
                else
                    result[row.stringKey] = row;
            }
            return result;
        }

        private List<T> ReadRows<T>(string table) where T : ContentItem, new()
        {
            var rows = new List<T>();
            object value = GetValue(table);
            var array = value as AmfArray;
            if (array == null)
            {
                Log.Warning("Content table {0} is missing", table);
                return rows;
            }
            // Only the array's dense part holds rows; its associative part is ignored here.
            foreach (object element in array.DenseElements)
            {
                IDictionary<string, object> values = GetMembers(element);
                if (values == null)
                {
                    Log.Warning("Content table {0}: a row that is no object is skipped", table);
                    continue;
                }
                var row = new T();
                row.SetValues(values);
                rows.Add(row);
            }
            return rows;
        }

        private IDictionary<string, object> ReadSettingValues(string table)
        {
            object value = GetValue(table);
            // The table's own members come first, copied so the package stays untouched; rows then
            // add to or override them. Example: rows {id: "a", value: 1} and {name: "b", value: 2}
            // give a = 1 and b = 2.
            var result = new Dictionary<string, object>(GetMembers(value) ?? new Dictionary<string, object>());
            var array = value as AmfArray;
            if (array == null)
                return result;
            foreach (object element in array.DenseElements)
            {
                IDictionary<string, object> row = GetMembers(element);
                object key, setting;
                // A row whose id column holds null is skipped even when it has a name, since name
                // is only tried when id is absent.
                if (row == null || !(row.TryGetValue("id", out key) || row.TryGetValue("name", out key)) || key == null)
                    continue;
                // A row without a value column stores null under its key.
                row.TryGetValue("value", out setting);
                result[Convert.ToString(key, CultureInfo.InvariantCulture)] = setting;
            }
            return result;
        }

        private static IDictionary<string, object> GetMembers(object value)
        {
            // Objects give their properties and arrays their associative part; any other value has
            // no members.
            if (value is AmfObject)
                return ((AmfObject)value).Properties;
            if (value is AmfArray)
                return ((AmfArray)value).AssociativeElements;
            return null;
        }
    }
}
