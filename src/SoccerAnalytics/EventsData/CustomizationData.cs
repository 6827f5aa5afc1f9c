namespace SoccerAnalytics.EventsData
{
    public class CustomizationData
    {
        float entryTimeStamp;

        public float duration { get; private set; }

        public string category { get; private set; }

        public string placement { get; private set; }

        public void OnEnter(string placement)
        {
            this.placement = placement;
            category = string.Empty;
            duration = 0.0f;
            entryTimeStamp = PluginsUtils.GetNativeRealtimeSinceStartup();
        }

        public void OnExit(string category)
        {
            this.category = category;
            duration = PluginsUtils.GetNativeRealtimeSinceStartup() - entryTimeStamp;
        }
    }
}
