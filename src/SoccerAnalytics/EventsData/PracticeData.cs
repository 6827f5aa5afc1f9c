/*
 * Measures one practice session: OnBegin resets and stamps the native real-time clock, and OnEnd
 * stores the difference.
 */
namespace SoccerAnalytics.EventsData
{
    public class PracticeData
    {
        private float duration = 0.0f;
        private float entryTimeStamp = 0.0f;
        public float Duration { get { return duration; } }

        public void Clear()
        {
            duration = 0.0f;
            entryTimeStamp = 0.0f;
        }

        public void OnBegin()
        {
            Clear();
            entryTimeStamp = PluginsUtils.GetNativeRealtimeSinceStartup();
        }

        public void OnEnd()
        {
            // E.g. a begin at 50.0 and an end at 80.0 give 30.0; if OnBegin never ran, the stamp
            // is 0 and the result is the whole time since startup.
            duration = PluginsUtils.GetNativeRealtimeSinceStartup() - entryTimeStamp;
        }
    }
}
