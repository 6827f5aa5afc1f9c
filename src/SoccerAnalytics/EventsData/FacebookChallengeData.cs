namespace SoccerAnalytics.EventsData
{
    public class FacebookChallengeData
    {
        public string action;
        public bool isFreeKicks;
        public int tier_id;
        public bool isSender;
        public string placement;
        public bool isOffgame;
        public bool isPostponed;
    }
}
