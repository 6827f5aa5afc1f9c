namespace SoccerAnalytics.EventsData
{
    public class FacebookDetailsData
    {
        public FacebookDetailsData(int friendsCount, int invitableCount)
        {
            this.friendsCount = friendsCount;
            this.invitableCount = invitableCount;
        }

        public int friendsCount { get; private set; }

        public int invitableCount { get; private set; }
    }
}
