/*
 * Puts dictionary helpers in the System.Collections.Generic namespace so they are in scope
 * wherever Dictionary is: get-or-create, filtering of values, an enum-keyed dictionary with a
 * comparer built on an int conversion, and a string-to-object alias.
 */
using System.Collections.Generic;

namespace System.Collections.Generic
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// On a miss, stores a new default-constructed value, so later calls with the same key
        /// return that same instance.
        /// </summary>
        public static ValueType GetOrSet<KeyType, ValueType>(this Dictionary<KeyType, ValueType> dictionary, KeyType key) where ValueType : new()
        {
            if (dictionary.ContainsKey(key))
                return dictionary[key];

            var newValue = new ValueType();
            dictionary.Add(key, newValue);

            return newValue;
        }

        /// <summary>
        /// Keeps the dictionary's enumeration order and returns an empty array when nothing
        /// matches.
        /// </summary>
        public static ValueType[] FilterValues<KeyType, ValueType>(this Dictionary<KeyType, ValueType> dictionary, Predicate<ValueType> compare)
        {
            var items = new List<ValueType>();

            foreach (var value in dictionary.Values)
                if (compare(value))
                    items.Add(value);

            return items.ToArray();
        }
    }

    public class EnumDictionary<TKey, TValue> : Dictionary<TKey, TValue> where TKey : struct
    {
        public EnumDictionary() : base(new FastEnumIntEqualityComparer<TKey>())
        {
        }
    }

    /// <summary>
    /// Equality and hash both go through EnumInt32ToInt.Convert, so two keys are equal exactly when
    /// their converted ints match.
    /// </summary>
    struct FastEnumIntEqualityComparer<TEnum> : IEqualityComparer<TEnum> where TEnum : struct
    {
        int ToInt(TEnum en)
        {
            return EnumInt32ToInt.Convert(en);
        }

        public bool Equals(TEnum firstEnum, TEnum secondEnum)
        {
            return ToInt(firstEnum) == ToInt(secondEnum);
        }

        public int GetHashCode(TEnum firstEnum)
        {
            return ToInt(firstEnum);
        }
    }

    public class StringDic : Dictionary<string, object> { }
}
