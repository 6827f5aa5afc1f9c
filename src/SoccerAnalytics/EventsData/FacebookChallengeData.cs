namespace SoccerAnalytics.EventsData
{
    public class FacebookChallengeData
    {
        public string action { get; private set; }

        public bool isFreeKicks { get; private set; }

        public int tier_id { get; private set; }

        public bool isSender { get; private set; }

        public string placement { get; private set; }

        public bool isOffgame { get; private set; }

        public bool isPostponed { get; private set; }

        public void OnPlacement(string placement)
        {
            this.placement = placement;
        }

        public void OnSent(bool isFreeKicks, int tierId)
        {
            action = "sent";
            isSender = true;
            this.isFreeKicks = isFreeKicks;
            tier_id = tierId;
        }
    }
}
