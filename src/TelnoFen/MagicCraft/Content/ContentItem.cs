using System;
using System.Collections.Generic;
using System.Globalization;

namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// One record of the content package: its values by column name, read into typed fields by
    /// the Deserialize of each row class. A column that is missing or null reads as 0 (numbers) or
    /// null (strings); numbers and numeric strings convert, invariant culture.
    /// </summary>
    public class ContentItem
    {
        public int intKey;
        public string stringKey;

        protected IDictionary<string, object> values_;

        public void SetValues(IDictionary<string, object> values)
        {
            values_ = values;
            Deserialize();
        }

        /// <summary>
        /// Reads the columns; a row class overrides it and calls it before and after its own reads.
        /// An item given no values reads every column as missing.
        /// </summary>
        public virtual void Deserialize()
        {
            if (values_ == null)
                values_ = new Dictionary<string, object>();
        }

        protected object GetValue(string name)
        {
            object value;
            return values_.TryGetValue(name, out value) ? value : null;
        }

        protected int TryGetInt(string name)
        {
            object value = GetValue(name);
            try
            {
                if (value is string)
                    return (int)Math.Round(double.Parse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture));
                return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                Log.Warning("Content value {0} = '{1}' is not an int", name, value);
                return 0;
            }
        }

        protected float TryGetFloat(string name)
        {
            object value = GetValue(name);
            try
            {
                return value == null ? 0f : Convert.ToSingle(value, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                Log.Warning("Content value {0} = '{1}' is not a number", name, value);
                return 0f;
            }
        }

        protected string TryGetString(string name)
        {
            object value = GetValue(name);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
