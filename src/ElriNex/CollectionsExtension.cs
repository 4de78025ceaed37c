/*
 * Extension-method wrappers that forward to Collections, plus an in-place list shuffle and a
 * membership test. The wrappers add no checks of their own, so null handling and exceptions are
 * those of the Collections methods they call. AddRange and RemoveAll return the same target they
 * change, so calls can be chained.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex
{

public static class IEnumerableExtensions
{
    public static float Average<T>(this IEnumerable<T> a, Func<T, float> t2val)
    {
        // Returns 0 for a null or empty sequence, as GetAverage does.
        return Collections.GetAverage<T>(a, t2val);
    }

    public static T Max<T>(this IEnumerable<T> a, Func<T, float> t2val)
    {
        return Collections.GetMax<T>(a, t2val);
    }
}


///////////////////////////////////////////////////////////////////////
// For ICollection
///////////////////////////////////////////////////////////////////////
public static class ICollectionExtensions
{
    public static T[] AsArray<T>(this ICollection<T> collection)
    {
        return Collections.AsArray(collection);
    }

    public static T RandomSelect<T>(this ICollection<T> collection)
    {
        return Collections.RandomSelect(collection);
    }

    public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
    {
        return Collections.IsNullOrEmpty(collection);
    }

    public static ICollection<T> AddRange<T>(
        this ICollection<T> target,
        IEnumerable<T> source,
        bool ignoreDuplicates = false)
    {
        // The same target instance is returned; a null target throws ArgumentNullException from
        // Collections.AddRange.
        Collections.AddRange(target, source, ignoreDuplicates);
        return target;
    }

    public static ICollection<T> RemoveAll<T>(this ICollection<T> target, IEnumerable<T> source)
    {
        // Removes every occurrence of each entry in source, and returns the target itself.
        Collections.RemoveAll(target, source);
        return target;
    }

    public static int CountOf<T>(this ICollection<T> collection, T entry)
    {
        return Collections.CountOf(collection, entry);
    }
}


///////////////////////////////////////////////////////////////////////
// For IList
///////////////////////////////////////////////////////////////////////
public static class IListExtensions
{
    /// <summary>
    /// Fisher–Yates shuffle in place. The integer Random.Range excludes its upper bound, so k
    /// ranges over 0..n and an element may stay where it is. The same list instance is returned.
    /// </summary>
    public static IList<T> Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = UnityEngine.Random.Range(0,n+1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
        return list;
    }
}

///////////////////////////////////////////////////////////////////////
// For data dictionaries
///////////////////////////////////////////////////////////////////////
public static class DictionaryExtensions
{
    public static int? GetInt(this Dictionary<string, object> dataStore, string key, bool storeConverted = true)
    {
        // By default the converted value is written back into dataStore, so this read can change
        // the dictionary.
        return Collections.GetInt(dataStore, key, storeConverted);
    }

    public static float? GetFloat(this Dictionary<string, object> dataStore, string key, bool storeConverted = true)
    {
        return Collections.GetFloat(dataStore, key, storeConverted);
    }

    public static string GetString(this Dictionary<string, object> dataStore, string key, bool storeConverted = true)
    {
        return Collections.GetString(dataStore, key, storeConverted);
    }
}

///////////////////////////////////////////////////////////////////////
// For any value
///////////////////////////////////////////////////////////////////////
public static class ObjectExtensions
{
    /// <summary>
    /// True if the value equals one of the candidates.
    /// </summary>
    public static bool In<T>(this T value, params T[] candidates)
    {
        // Array.IndexOf uses default equality, so value types compare by value and null matches a
        // null candidate.
        return Array.IndexOf(candidates, value) >= 0;
    }
}

} // NS ElriNex
