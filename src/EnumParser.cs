using System;

public static class EnumParser<T> where T : struct
{
    public static T Parse(string value)
    {
        return (T)Enum.Parse(typeof(T), value, true);
    }
}
