/*
 * A serializable pair of strings, set together by the constructor.
 */
using UnityEngine;

[System.Serializable]
public struct StringTuple
{
    public string First;
    public string Second;

    public StringTuple(string first, string second)
    {
        First = first;
        Second = second;
    }
}
