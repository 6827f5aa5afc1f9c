namespace SoccerAnalytics.EventsData
{
    public class CustomizationData
    {
        public float duration;
        public string category;
        public string placement;
    }
}
