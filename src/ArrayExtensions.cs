/*
 * Formats an array as one string for logging, joining each element's ToString with the separator
 * and wrapping the result in the first two characters of delimiters, so {1, 2, 3} becomes "[1, 2,
 * 3]".
 */
using System.Text;
using UnityEngine;

public static class ArrayExtensions
{
    public static string Log<T>(this T[] array, string separator = ", ", string delimiters = "[]")
    {
        StringBuilder strBuilder = new StringBuilder();
        if(!string.IsNullOrEmpty(delimiters) && delimiters.Length >= 2)
            strBuilder.Append(delimiters.Substring(0, 1));
        
        // An empty array returns the bare word "empty" with no delimiters, and the opening
        // character already appended is discarded.
        if(array.Length <= 0)
            return "empty";
        else
        {
            for(int i = 0; i < array.Length; ++i)
            {
                if(i > 0)
                    strBuilder.Append(separator);
    
                strBuilder.Append(array[i].ToString());
            }
        }
        
        if(!string.IsNullOrEmpty(delimiters) && delimiters.Length >= 2)
            strBuilder.Append(delimiters.Substring(1, 1));

        return strBuilder.ToString();
    }
}
