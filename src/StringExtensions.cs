/*
 * String helpers for capitalising, counting and locating characters, and for reading or building
 * separator-delimited value lists; each returns a new value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class StringExtensions
{
    public static string Capitalize(this string str)
    {
        if(string.IsNullOrEmpty(str))
            return str;
        // ToUpper follows the current culture and only the first character changes: "hello world"
        // becomes "Hello world".
        return str.Substring(0, 1).ToUpper() + str.Substring(1);        
    }
    
    public static int CountChars(this string str, params char[] chars)
    {
        if(String.IsNullOrEmpty(str))
            return 0;

        int count = 0;
        for(int i = 0; i < str.Length; ++i)
        {
            // The break counts each position once even if chars repeats a character; "a,b;c" with
            // ',' and ';' gives 2.
            for(int j = 0; j < chars.Length; ++j)
            {
                if(str[i] == chars[j])
                {
                    count++;
                    break;
                }
            }
        }
        return count;
    }
    
    public static int N_IndexOf(this String str, char character, int n)
    {
        // An n below 1 is treated as 1; in "a,b,c" the second ',' is at index 3, and asking for a
        // third gives -1.
        if (n < 1)
        {
            n = 1;
        }
        
        int count = 0;
        for (int i = 0; i < str.Length; ++i)
        {
            if (str[i] == character)
            {
                count++;
                if (count >= n)
                {
                    return i;
                }
            }
        }
        
        return -1;
    }
    
    public static List<int> GetIntsFromCSV(this string str, char separator = ',')
    {
        List<int> ints = new List<int>();

        if (str == null || str.Length == 0)
            return ints;

        string[] tokens = str.Split(separator);
        int val;
        for (int i = 0; i < tokens.Length; ++i)
        {
            // Tokens that fail to parse, such as "x" in "1, x,3", are skipped, giving [1, 3];
            // parsing follows the current culture.
            if (Int32.TryParse(tokens[i].Trim(), out val))
                ints.Add(val);
        }
        return ints;
    }

    public static List<float> GetFloatsFromCSV(this string str, char separator = ',')
    {
        List<float> floats = new List<float>();

        if (str == null || str.Length == 0)
            return floats;

        string[] tokens = str.Split(separator);
        float val;
        for (int i = 0; i < tokens.Length; ++i)
        {
            // Invariant culture makes '.' the decimal point on every device; with ';' as
            // separator, "1.5;2,000" gives [1.5, 2000].
            if (Single.TryParse(tokens[i].Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))
                floats.Add(val);
        }
        return floats;
    }

    public static string AddCSVValue<T>(this string str, T value, char separator = ',')
    {
        if (str == null)
            return null;

        // An empty string returns just the value, so no leading separator appears.
        if (str.Length == 0)
            return value.ToString();

        StringBuilder strBuilder = new StringBuilder(str);
        strBuilder.Append(separator);
        strBuilder.Append(value.ToString());

        return strBuilder.ToString();
    }
}
