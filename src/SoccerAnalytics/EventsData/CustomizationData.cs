namespace SoccerAnalytics.EventsData
{
    public class CustomizationData
    {
        public float duration { get; set; }

        public string category { get; set; }

        public string placement { get; set; }
    }
}
