/*
 * Extends List<T> with helpers that read, format, reorder or grow a list; the inserting and
 * shuffling methods change the list in place, while the range and formatting methods build new
 * lists or strings and leave the source untouched.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class ListExtensions
{
    public static int GetNumberOfNullValues<T>(this List<T> list) where T : class
    {
        if(list == null)
        {
            return 0;
        }
        int count = 0;
        for(int i = 0; i < list.Count; i++)
        {
            if(list[i] == null)
            {
                count++;
            }
        }
        return count;
    }

    public static string Log<T>(this List<T> list, string separator = ", ", string delimiters = "[]")
    {
        StringBuilder strBuilder = new StringBuilder();
        if(!string.IsNullOrEmpty(delimiters) && delimiters.Length >= 2)
            strBuilder.Append(delimiters.Substring(0, 1));
        
        // An empty list returns "empty" with no delimiters, even though the opening one was
        // already appended.
        if(list.Count <= 0)
            return "empty";
        else
        {
            for(int i = 0; i < list.Count; ++i)
            {
                if(i > 0)
                    strBuilder.Append(separator);
    
                strBuilder.Append(list[i].ToString());
            }
        }
        
        if(!string.IsNullOrEmpty(delimiters) && delimiters.Length >= 2)
            strBuilder.Append(delimiters.Substring(1, 1));

        return strBuilder.ToString();
    }
    
    
    // ------------------------------------- INSERTIONS ------------------------------------- //
    public static int InsertSort<T>(this List<T> list, T item) where T : IComparable
    {
        if(list.Count == 0)
        {
            list.Add(item);
            return 0;
        }
        
        // Inserts before the first element strictly greater than item, so equal items land after
        // existing equals: inserting 3 into [1, 3, 3, 5] puts it at index 3 and returns 3; an
        // unsorted list stays unsorted.
        for(int i = 0; i < list.Count; ++i)
        {
            if(list[i].CompareTo(item) > 0)
            {
                list.Insert(i, item);
                return i;
            }
        }
        
        list.Add(item);
        return list.Count - 1;
    }
    
    public static void InsertIfNotPresent<T>(this List<T> list, T item)
    {
        for(int i = 0; i < list.Count; ++i)
        {
            if(list[i].Equals(item))
                return;
        }
        list.Add(item);
    }
    
    
    // ------------------------------------- SUBLISTS ------------------------------------- //
    public static List<T> SubList<T>(this List<T> list, int maxItems)
    {
        if(list == null)
            return null;
        
        List<T> subList = new List<T>();
        
        // A negative maxItems makes count negative, so an empty list is returned.
        int count = Math.Min(list.Count, maxItems);
        for(int i = 0; i < count; ++i)
        {
            subList.Add(list[i]);
        }
        
        return subList;
    }
    
    public static List<T> SubList<T>(this List<T> list, int startIdx, int maxItems)
    {
        if(list == null)
            return null;
        // A negative start is clamped to 0 and a start at or past the end gives an empty list;
        // with five items, startIdx 3 and maxItems 4, count is min(5, 7) = 5, giving items 3 and
        // 4.
        if(startIdx < 0)
            startIdx = 0;
        
        List<T> subList = new List<T>();
        
        int count = Math.Min(list.Count, startIdx + maxItems);
        for(int i = startIdx; i < count; ++i)
        {
            subList.Add(list[i]);
        }
        
        return subList;
    }
    
    // ------------------------------------- OBSCENE UTILITIES ------------------------------------- //
    public static string CreateCSV<T>(this List<T> list, char separator = ',')
    {
        // A null list returns null while an empty list returns an empty string; values are neither
        // quoted nor escaped.
        if(list == null)
            return null;
        
        StringBuilder strBuilder = new StringBuilder();
        for(int i = 0; i < list.Count; i++)
        {
            if(i > 0)
            {
                strBuilder.Append(separator);
            }
            
            strBuilder.Append(list[i].ToString());
        }
        
        return strBuilder.ToString();
    }
    
    public static void Shuffle<T>(this List<T> list, int randomSeed)
    {
        System.Random rng = new System.Random(randomSeed);
        int n = list.Count;

        // Fisher–Yates shuffle: each position from the end swaps with a random index at or below
        // it, and the fixed seed makes the same seed and list length give the same permutation.
        for(int i = n - 1; i > 0; i--)
        {
            int k = rng.Next(0, i + 1);
            
            T value = list[i];
            list[i] = list[k];
            list[k] = value;
        }
    }
    
    public static T GetLastItem<T>(this List<T> list)
    {
        if(list == null || list.Count == 0)
            return default(T);
        return list[list.Count - 1];
    }
    
    public static T GetRandomItem<T>(this List<T> list)
    {
        if(list == null || list.Count <= 0)
            return default(T);
        
        // The int overload of Range excludes its maximum, so idx stays within 0 to Count - 1; it
        // draws from Unity's shared random state, not a seeded generator.
        int idx = UnityEngine.Random.Range(0, list.Count);
        return list[idx];
    }
}
