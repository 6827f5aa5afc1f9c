/// Utility for multiple stopwatches indexed with a string
/// UNDER CONSTRUCTION - DO NOT USE
public static class SharedStopwatch
{
    /// <summary>
    /// Returns at once without creating or looking up a stopwatch for id, as Pause, Resume and Stop
    /// also do.
    /// </summary>
    public static void Start(string id, bool logOnConsole = false)
    {
        return;
    }

    public static void Pause(string id)
    {
        return;
    }

    public static void Resume(string id)
    {
        return;
    }

    public static void Stop(string id)
    {
        return;
    }

    public static long MeasureAndStop(string id, bool logOnConsole = false)
    {
        // The result is -1 for every id, as in Measure, so callers receive no elapsed time.
        long elapsedMilliseconds = -1;
        return elapsedMilliseconds;
    }

    public static long Measure(string id, bool logOnConsole = false)
    {
        long elapsedMilliseconds = -1;
        return elapsedMilliseconds;
    }
}
