namespace SoccerAnalytics.EventsData
{
    public class IncentivizationData
    {
        public string placement;
        public bool isClicked;
        public string type;
    }
}
