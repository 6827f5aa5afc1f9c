namespace SoccerAnalytics.EventsData
{
    public class IncentivizationData
    {
        public IncentivizationData(string type, string placement, bool isClicked)
        {
            this.type = type;
            this.placement = placement;
            this.isClicked = isClicked;
        }

        public string type { get; private set; }

        public string placement { get; private set; }

        public bool isClicked { get; private set; }
    }
}
