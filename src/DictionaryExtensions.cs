/*
 * Formats a dictionary as one log string: entries appear in enumeration order as key, separator,
 * then the value inside the delimiter pair, so {a: 1, b: null} gives "a: [1]; b: [NULL]".
 */
using System;
using System.Collections.Generic;
using System.Text;

public static class DictionaryExtensions
{
    public static string Log<T, E>(this Dictionary<T, E> dict, string keyValueSeparator = ": ", string entrySeparator = "; ", string entryDelimiters = "[]")
    {
        StringBuilder strBuilder = new StringBuilder();
        // Null and empty dictionaries both yield "empty".
        if(dict == null || dict.Count <= 0)
            return "empty";
        else
        {
            bool first = true;

            foreach(var pair in dict)
            {
                if(!first)
                    strBuilder.Append(entrySeparator);
                first = false;
                
                strBuilder.Append(pair.Key);
                strBuilder.Append(keyValueSeparator);
                
                // The delimiters wrap each value, not the whole output, and apply only when at
                // least two characters are given; only the first two are used.
                if(!string.IsNullOrEmpty(entryDelimiters) && entryDelimiters.Length >= 2)
                    strBuilder.Append(entryDelimiters.Substring(0, 1));
    
                if(pair.Value != null)
                    strBuilder.Append(pair.Value.ToString());
                else
                    strBuilder.Append("NULL");
                
                if(!string.IsNullOrEmpty(entryDelimiters) && entryDelimiters.Length >= 2)
                    strBuilder.Append(entryDelimiters.Substring(1, 1));
            }            
        }
        
        return strBuilder.ToString();
    }
}
