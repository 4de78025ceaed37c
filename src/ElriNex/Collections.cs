/*
 * Static helpers for generic collections and for Dictionary<string, object> data stores. The
 * helpers cover random selection across one or several collections, null-tolerant add, remove,
 * count and index operations, and order-sensitive deep equality for IList and IDictionary with an
 * optional type-converting fallback. Typed getters read a key, convert the stored value with
 * Convert.ChangeType when its type differs, and by default write the converted value back so later
 * reads return it directly. The average and max helpers reduce a sequence through a caller-given
 * float selector.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace ElriNex
{

public static class Collections
{
    static public bool IsNullOrEmpty<T>(ICollection<T> collection)
    {
        if(collection == null || collection.Count == 0)
            return true;
        else
            return false;
    }

    /// <summary>
    /// The integer Random.Range excludes its upper bound, so r lies in 0..Count-1; an IList is
    /// indexed directly.
    /// </summary>
    static public T RandomSelect<T>(ICollection<T> collection)
    {
        int r = UnityEngine.Random.Range(0,collection.Count);

        if(collection is IList<T>)
            return (collection as IList<T>)[r];

        int i = 0;
        T selected = default(T);
        // Other collections are walked to the end, and the entry seen at position r is kept.
        foreach(T entry in collection)
        {
            if(i == r)
                selected = entry;
            i++;
        }

        return selected;
    }

    /// <summary>
    /// Picks uniformly across every element of all non-null collections. With sizes 2 and 3 and r =
    /// 3, the first collection is skipped, r becomes 1, and index 1 of the second collection is
    /// returned.
    /// </summary>
    static public T RandomSelectAny<T>(params ICollection<T>[] collections)
    {
        if(collections == null || collections.Length == 0)
            return default(T);

        int count = 0;
        for(int i = 0; i < collections.Length; i++)
        {
            if(collections[i] == null)
                continue;

            count += collections[i].Count;
        }

        int r = UnityEngine.Random.Range(0,count);

        for(int i = 0; i < collections.Length; i++)
        {
            if(collections[i] == null)
                continue;

            // r falls outside this collection, so its size is subtracted and the search moves to
            // the next collection.
            if(r >= collections[i].Count)
            {
                r -= collections[i].Count;
            }
            else
            {
                if(collections[i] is IList<T>)
                    return (collections[i] as IList<T>)[r];

                int j = 0;
                T selected = default(T);
                foreach(T entry in collections[i])
                {
                    if(j == r)
                        selected = entry;
                    j++;
                }
                return selected;
            }
        }

        // Reached when every collection is null or the total count is zero.
        return default(T);
    }

    /// <summary>
    /// Only the first non-null, non-empty collection is sampled; later ones are never considered,
    /// and default(T) is returned when none qualifies.
    /// </summary>
    static public T RandomSelectFirst<T>(params ICollection<T>[] collections)
    {
        for(int i = 0; i < collections.Length; i++)
        {
            if(collections[i] != null && collections[i].Count > 0)
            {
                return RandomSelect<T>(collections[i]);
            }
        }

        return default(T);
    }

    static public T[] AsArray<T>(ICollection<T> collection)
    {
        if(collection == null)
            return null;

        // Entries are copied in enumeration order; a null collection gives null rather than an
        // empty array.
        T[] a = new T[collection.Count];
        int c = 0;
        foreach(T entry in collection)
        {
            a[c++] = entry;
        }
        return a;
    }

    /// <summary>
    /// Returns the same target instance. With ignoreDuplicates, Contains also sees entries added
    /// earlier in this call, so repeats inside source are skipped too.
    /// </summary>
    static public ICollection<T> AddRange<T>(
        ICollection<T> target,
        IEnumerable<T> source,
        bool ignoreDuplicates = false)
    {
        if(target == null)
            throw new ArgumentNullException("target is null");

        if(source == null)
            return target;

        foreach(T entry in source)
        {
            if(ignoreDuplicates && target.Contains(entry))
                continue;

            target.Add(entry);
        }

        return target;
    }

    static public ICollection<T> RemoveAll<T>(ICollection<T> target, IEnumerable<T> remEntries)
    {
        if(target == null)
            throw new ArgumentNullException("target");

        if(remEntries == null)
            return target;

        foreach(T entry in remEntries)
        {
            // Loops until Contains is false, so every occurrence is removed, not just the first.
            while(target.Contains(entry))
                target.Remove(entry);
        }

        return target;
    }

    static public bool Contains<T>(ICollection<T> collection, T entry) where T : IEquatable<T>
    {
        if(collection == null)
            return false;

        return collection.Contains(entry);
    }

    static public int CountOf<T>(ICollection<T> collection, T entry)
    {
        if(collection == null)
        {
            return 0;
        }

        int count = 0;
        foreach(T e in collection)
        {
            // Equality is tested with e.Equals(entry), called on the stored element.
            if(e.Equals(entry))
                count++;
        }

        return count;
    }

    /// <summary>
    /// Returns the zero-based position in enumeration order, or -1 when the entry is absent or the
    /// collection is null.
    /// </summary>
    static public int IndexOf<T>(ICollection<T> collection, T entry) where T : IEquatable<T>
    {
        if(collection == null)
            return -1;

        int i = 0;
        foreach(T e in collection)
        {
            if(e.Equals(entry))
                return i;

            i++;
        }

        return -1;
    }

    /// <summary>
    /// Compares elements pairwise by index, so order matters. Nested lists and dictionaries are
    /// compared recursively when deepCompare is set; other entries use Equals and then
    /// ConvertEquals when tryConversion is set, so int 1 and long 1 count as equal.
    /// </summary>
    static public bool SameContents(IList a, IList b, bool deepCompare = true, bool tryConversion = true)
    {
        if(object.ReferenceEquals(a, b))
            return true;
        else if(a == null || b == null)
        {
            return false;
        }
        else if(a.Count != b.Count)
            return false;

        for(int i = 0; i < a.Count; i++)
        {
            object aEntry = a[i];
            object bEntry = b[i];

            if(object.ReferenceEquals(aEntry, bEntry))
            {
                continue;
            }
            else if(aEntry == null || bEntry == null)
            {
                return false;
            }

            if(deepCompare)
            {
                if(aEntry is IList && bEntry is IList)
                {
                    if(SameContents(aEntry as IList, bEntry as IList, true, tryConversion))
                        continue;
                    else
                        return false;
                }
                else if(aEntry is IDictionary && bEntry is IDictionary)
                {
                    if(SameContents(aEntry as IDictionary, bEntry as IDictionary, true, tryConversion))
                        continue;
                    else
                        return false;
                }
            }

            // Nested collections that did not both match a branch above fall through to plain
            // Equals here.
            if(!aEntry.Equals(bEntry))
            {
                if(tryConversion && ConvertEquals(aEntry, bEntry))
                {
                    continue;
                }
                else
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Equal counts combined with every key of a being found in b means both dictionaries hold the
    /// same key set; values are then compared with the same rules as the list overload.
    /// </summary>
    static public bool SameContents(IDictionary a, IDictionary b, bool deepCompare = true, bool tryConversion = true)
    {
        if(object.ReferenceEquals(a, b))
            return true;
        else if(a == null || b == null)
        {
            return false;
        }

        if(a.Count != b.Count)
            return false;

        // Keys are taken as objects in the loop, so any key type is compared.
        foreach(object key in a.Keys)
        {
            if(!b.Contains(key))
                return false;

            object aEntry = a[key];
            object bEntry = b[key];

            if(object.ReferenceEquals(aEntry, bEntry))
            {
                continue;
            }
            else if(aEntry == null || bEntry == null)
            {
                return false;
            }

            if(deepCompare)
            {
                if(aEntry is IList && bEntry is IList)
                {
                    if(SameContents(aEntry as IList, bEntry as IList, true, tryConversion))
                        continue;
                    else
                        return false;
                }
                else if(aEntry is IDictionary && bEntry is IDictionary)
                {
                    if(SameContents(aEntry as IDictionary, bEntry as IDictionary, true, tryConversion))
                        continue;
                    else
                        return false;
                }
            }

            if(!aEntry.Equals(bEntry))
            {
                if(tryConversion && ConvertEquals(aEntry, bEntry))
                {
                    continue;
                }
                else
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Converts each value to the other's type with the invariant culture and compares. The string
    /// "1.5" and the double 1.5 match because the double becomes "1.5". Values of the same type
    /// always return false here.
    /// </summary>
    static public bool ConvertEquals(object aValue, object bValue)
    {
        Type aType = aValue.GetType();
        Type bType = bValue.GetType();

        if(aType != bType)
        {
            try
            {
                IFormatProvider aProv = CultureInfo.InvariantCulture;
                object aAsBType = Convert.ChangeType(bValue, aType, aProv);
                if(aValue.Equals(aAsBType))
                    return true;

                object bAsAType = Convert.ChangeType(aValue, bType, aProv);
                if(bValue.Equals(bAsAType))
                    return true;
            }
            catch(Exception)
            {
                // It is safe to ignore a failed conversion, this
                // method returns a failure by returning false.
            }
        }

        return false;
    }

    /// <summary>
    /// Entries already of type T are cast; others go through Convert.ChangeType, and a failed
    /// conversion throws out of this method. When no provider is given, the invariant culture is
    /// used.
    /// </summary>
    static public T[] ConvertArray<T>(ICollection collection, IFormatProvider formatProvider = null)
    {
        if(collection == null)
            return null;

        if(formatProvider == null)
            formatProvider = CultureInfo.InvariantCulture;

        T[] a = new T[collection.Count];
        int c = 0;
        foreach(object entry in collection)
        {
            if(entry is T)
            {
                a[c++] = (T)entry;
            }
            else
            {
                a[c++] = (T)Convert.ChangeType(entry, typeof(T), formatProvider);
            }
        }

        return a;
    }

    static public List<T> ConvertList<T>(ICollection collection, IFormatProvider formatProvider = null)
    {
        if(collection == null)
            return null;

        if(formatProvider == null)
            formatProvider = CultureInfo.InvariantCulture;

        List<T> list = new List<T>();
        foreach(object entry in collection)
        {
            if(entry is T)
            {
                list.Add((T)entry);
            }
            else
            {
                list.Add((T)Convert.ChangeType(entry, typeof(T), formatProvider));
            }
        }

        return list;
    }

    static public object GetObject(Dictionary<string, object> dataStore, string key)
    {
        if(dataStore == null || !dataStore.ContainsKey(key))
            return null;

        return dataStore[key];
    }

    /// <summary>
    /// A stored T[] is returned as is. Any other ICollection is converted, and by default the
    /// converted array replaces the stored value so later calls return it directly. Other non-null
    /// types throw.
    /// </summary>
    static public T[] GetArray<T>(Dictionary<string, object> dataStore, string key, bool storeConverted = true)
    {
        if(dataStore == null || !dataStore.ContainsKey(key))
            return null;

        object entry = dataStore[key];
        if(entry == null)
            return null;

        if(entry is T[])
            return (T[])entry;

        if(entry is ICollection)
        {
            T[] converted = ConvertArray<T>(entry as ICollection);
            if(storeConverted)
                dataStore[key] = converted;

            return converted;
        }

        throw new Exception(
            "Collections::GetArray - found " +
            entry+" ("+entry.GetType().Name+")"+
            " with key "+key+" but it could not be converted to "+
            typeof(T).Name+"[]");
    }

    static public List<T> GetList<T>(Dictionary<string, object> dataStore, string key, bool storeConverted = true)
    {
        if(dataStore == null
            || !dataStore.ContainsKey(key))
        {
            return null;
        }

        object entry = dataStore[key];
        if(entry == null)
            return null;

        if(entry is List<T>)
            return (List<T>)entry;

        // A T[] is copied into a new List, so changing the list does not change the array unless
        // the list is stored back.
        if(entry is T[])
        {
            List<T> converted = new List<T>((T[])entry);
            if(storeConverted)
                dataStore[key] = converted;
            return converted;
        }

        if(entry is ICollection)
        {
            List<T> converted = ConvertList<T>(entry as ICollection);
            if(storeConverted)
                dataStore[key] = converted;
            return converted;
        }

        throw new Exception(
            "Collections::GetList - found " +
            entry+" ("+entry.GetType().Name+")"+
            " with key "+key+" but it could not be converted to List<"+
            typeof(T).Name+">");
    }

    static public Dictionary<T, U> GetDictionary<T, U>(Dictionary<string, object> dataStore, string key, bool storeConverted = true)
    {
        if(dataStore == null
            || !dataStore.ContainsKey(key))
        {
            return null;
        }

        object entry = dataStore[key];
        if(entry == null)
            return null;

        // Only an exact Dictionary<T, U> is returned as is; any other IDictionary is rebuilt
        // through ConvertDictionary.
        if(entry is Dictionary<T, U>)
            return (Dictionary<T, U>)entry;

        if(entry is IDictionary)
        {
            Dictionary<T, U> converted = ConvertDictionary<T, U>((IDictionary)entry);
            if(storeConverted)
                dataStore[key] = converted;
            return converted;
        }

        throw new Exception(
            "Collections::GetDictionary - found " +
            entry+" ("+entry.GetType().Name+")"+
            " with key "+key+". Could not convert to Dictionary<"+
            typeof(T).Name+","+typeof(U).Name+">.");
    }

    static public double? GetDouble(Dictionary<string, object> dataStore, string key, bool storeConverted = true)
    {
        if(dataStore == null || !dataStore.ContainsKey(key))
            return null;

        object entry = dataStore[key];
        if(entry is double)
            return (double)entry;

        // This ChangeType overload takes no format provider, so string parsing follows the current
        // culture, unlike ConvertArray, which defaults to the invariant culture.
        object converted = Convert.ChangeType(entry, typeof(double));
        if(storeConverted)
            dataStore[key] = converted;
        return (double)converted;
    }

    static public float? GetFloat(Dictionary<string, object> dataStore, string key, bool storeConverted = true)
    {
        if(dataStore == null || !dataStore.ContainsKey(key))
            return null;

        object entry = dataStore[key];
        if(entry is float)
            return  (float)entry;

        object converted = Convert.ChangeType(entry, typeof(float));
        if(storeConverted)
            dataStore[key] = converted;
        return (float)converted;
    }

    static public long? GetLong(Dictionary<string, object> dataStore, string key, bool storeConverted = true)
    {
        if(dataStore == null || !dataStore.ContainsKey(key))
            return null;

        object entry = dataStore[key];
        if(entry is long)
            return (long)entry;

        object converted = Convert.ChangeType(entry, typeof(long));
        if(storeConverted)
            dataStore[key] = converted;
        return (long)converted;
    }

    static public int? GetInt(Dictionary<string, object> dataStore, string key, bool storeConverted = true)
    {
        if(dataStore == null || !dataStore.ContainsKey(key))
            return null;

        object entry = dataStore[key];
        if(entry is int)
            return (int)entry;

        // Convert rounds rather than truncates, so a stored double 2.7 is returned as 3 and then
        // stored as an int.
        object converted = Convert.ChangeType(entry, typeof(int));
        if(storeConverted)
            dataStore[key] = converted;
        return (int)converted;
    }

    static public string GetString(Dictionary<string, object> dataStore, string key, bool storeConverted = true)
    {
        if(dataStore == null || !dataStore.ContainsKey(key))
            return null;

        object entry = dataStore[key];
        if(entry is string)
            return  (string)entry;

        object converted = Convert.ChangeType(entry, typeof(string));
        if(storeConverted)
            dataStore[key] = converted;
        return (string)converted;
    }

    static public bool? GetBool(Dictionary<string, object> dataStore, string key, bool storeConverted = true)
    {
        if(dataStore == null || !dataStore.ContainsKey(key))
            return null;

        object entry = dataStore[key];
        if(entry is bool)
            return  (bool)entry;

        // A stored string such as "true" or "False" converts through Boolean parsing.
        object converted = Convert.ChangeType(entry, typeof(bool));
        if(storeConverted)
            dataStore[key] = converted;
        return (bool)converted;
    }

    /// <summary>
    /// Keys and values are converted separately. When two source keys convert to the same T, the
    /// later one overwrites the earlier: the keys 1 and "1" converted to string both become "1".
    /// </summary>
    static public Dictionary<T, U> ConvertDictionary<T, U>(IDictionary dict)
    {
        if(dict == null)
            return null;

        Dictionary<T, U> converted = new Dictionary<T, U>();
        foreach(DictionaryEntry kv in dict)
        {
            object keyObj = kv.Key;
            object valObj = kv.Value;

            T convertedKey = default(T);
            U convertedValue = default(U);

            if(keyObj is T)
            {
                convertedKey = (T)keyObj;
            }
            else
            {
                convertedKey = (T)Convert.ChangeType(keyObj, typeof(T));
            }

            if(valObj is U)
            {
                convertedValue = (U)valObj;
            }
            else
            {
                convertedValue = (U)Convert.ChangeType(valObj, typeof(U));
            }

            converted[convertedKey] = convertedValue;
        }

        return converted;
    }

    /// <summary>
    /// Returns 0 for a null or empty sequence; otherwise the mean of the selector, so 2, 4 and 9
    /// give 5.
    /// </summary>
    static public float GetAverage<T>(IEnumerable<T> a, Func<T, float> t2val)
    {
        if(a == null)
            return 0.0f;

        int c = 0;
        float sum = 0.0f;
        foreach(T e in a)
        {
            sum += t2val(e);
            c++;
        }

        if(c == 0)
            return 0.0f;

        return sum/c;
    }

    static public T GetMax<T>(IEnumerable<T> a, Func<T, float> t2val)
    {
        if(a == null)
            return default(T);

        T max = default(T);
        int c = 0;
        float maxVal = 0.0f;
        foreach(T e in a)
        {
            float val = t2val(e);
            // The first element always sets the baseline, so a sequence whose values are all
            // negative still yields its true maximum; ties keep the earliest element.
            if(c == 0 || val > maxVal)
            {
                max = e;
                maxVal = val;
            }
            c++;
        }

        return max;
    }
}

} // NS ElriNex
