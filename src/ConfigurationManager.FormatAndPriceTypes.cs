/*
 * Declares a text-case option enum and a bracket-and-cost price entry that sorts by bracket.
 */
using System;
using UnityEngine;
using Ionic.Zip;
using System.Collections.Generic;

public partial class ConfigurationManager : MonoBehaviour
{
    public enum StringFormatExtraction
    {
        None = 0,
        ForceCapitalize,
        ForceUppercase,
        ForceLowercase,
        ForceLowercaseCapitalized
    }

    public class IncrementalPriceData : IComparable<IncrementalPriceData>
    {
        public uint bracket;
        public uint cost;

        public int CompareTo(IncrementalPriceData other)
        {
            // Orders entries by ascending bracket: comparing bracket 5 with bracket 2 gives 3, so
            // the bracket 2 entry sorts first.
            return ((int)bracket - (int)other.bracket);
        }
    }
}
