/*
 * Case-insensitive Hashtable of named arguments, with typed getters that return the caller's
 * default when a key is missing or its value's ToString() does not parse. Keys compare ordinally
 * ignoring case, so "Mode" and "MODE" are one entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace FISCA
{
    public class ArgDictionary : Hashtable
    {
        [SuppressMessage("Microsoft.Compatibility", "CA1305:SpecifyIFormatProvider", MessageId = "System.Int32.TryParse(System.String,System.Int32@)")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "")]
        public ArgDictionary() : base(StringComparer.OrdinalIgnoreCase) { }
        /// <summary>
        /// Items alternate key, value: ("a", 1, "b", true) adds a→1 and b→true. An odd count throws
        /// IndexOutOfRangeException on the missing value, and a key repeated (ignoring case) throws
        /// from Hashtable.Add.
        /// </summary>
        public ArgDictionary(params object[] keyValuePair) : base(StringComparer.OrdinalIgnoreCase)
        {
            for (int i = 0; i < keyValuePair.Length; i += 2)
                Add(keyValuePair[i], keyValuePair[i + 1]);
        }

        public string TryGetString(string key, string defaultValue)
        {
            // A key that is present with a null value makes ToString throw NullReferenceException;
            // the parsing getters behave the same way.
            if (ContainsKey(key)) return this[key].ToString();

            return defaultValue;
        }

        public int TryGetInteger(string key, int defaultValue)
        {
            int value;
            // Parsing uses the current culture: "12" gives 12, while "12.5" or "abc" gives
            // defaultValue.
            if (ContainsKey(key) && int.TryParse(this[key].ToString(), out value))
                return value;

            return defaultValue;
        }

        public decimal TryGetDecimal(string key, decimal defaultValue)
        {
            decimal value;
            if (ContainsKey(key) && decimal.TryParse(this[key].ToString(), out value))
                return value;

            return defaultValue;
        }

        public bool TryGetBoolean(string key, bool defaultValue)
        {
            bool value;
            // bool.TryParse accepts only "True" or "False" in any letter case; "1" or "yes" give
            // defaultValue.
            if (ContainsKey(key) && bool.TryParse(this[key].ToString(), out value))
                return value;

            return defaultValue;
        }

        public DateTime TryGetDateTime(string key, DateTime defaultValue)
        {
            DateTime value;
            if (ContainsKey(key) && DateTime.TryParse(this[key].ToString(), out value))
                return value;

            return defaultValue;
        }

        public List<T> TryGetList<T>(string key)
        {
            // Returns the stored list itself when the value is a List<T> or a subclass of it.
            // Otherwise, including a missing key, it returns a new empty list that is not stored.
            if (ContainsKey(key) && this[key] is List<T>)
                return this[key] as List<T>;
            else
                return new List<T>();
        }

        public void SetValue(object key, object value)
        {
            // Replaces an existing value where Add would throw.
            if (ContainsKey(key))
                this[key] = value;
            else
                Add(key, value);
        }
    }
}
