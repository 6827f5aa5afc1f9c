namespace SoccerAnalytics.EventsData
{
    public class FacebookDetailsData
    {
        public int friendsCount;
        public int invitableCount;
    }
}
