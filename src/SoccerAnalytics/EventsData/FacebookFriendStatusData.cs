namespace SoccerAnalytics.EventsData
{
    public class FacebookFriendStatusData
    {
        public FacebookFriendStatusData(bool fromNotification, string action)
        {
            this.fromNotification = fromNotification;
            this.action = action;
        }

        public bool fromNotification { get; private set; }

        public string action { get; private set; }
    }
}
