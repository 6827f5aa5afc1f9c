namespace SoccerAnalytics.EventsData
{
    public class FacebookFriendStatusData
    {
        public bool fromNotification;
        public string action;
    }
}
