namespace SoccerAnalytics.EventsData
{
    public class GiftingData
    {
        public int NumFriendsInInbox { get; private set; }
        public int NumSuggestedFriendsinInbox { get; private set; }
        public int NumSuggestedInvitableFriendsInInbox { get; private set; }
        public int NumGiftsSentToFriends { get; private set; }
        public int NumGiftsSentToSuggestedFriends { get; private set; }
        public int NumGiftsSentToSuggestedInvitableFriends { get; private set; }
        public int NumGiftsAccepted { get; private set; }
        public int AmountOfAcceptedGifts { get; private set; }
        public int NumFreeGiftsAccepted { get; private set; }
        public int AmountOfAcceptedFreeGifts { get; private set; }
        public int NumRequestedFriends { get; private set; }
        public int NumAcceptedRequestsFromFriends { get; private set; }
        public UIPlayWithFriendsPage.Sections LastPlayWithFriendsSection { get; set; }

        public void OnInbox(int friendsEntries, int suggestedEntries)
        {
            NumFriendsInInbox = friendsEntries;
            NumSuggestedFriendsinInbox = suggestedEntries;
        }

        public void Clear()
        {
            NumFriendsInInbox = 0;
            NumSuggestedFriendsinInbox = 0;
            NumSuggestedInvitableFriendsInInbox = 0;
            NumGiftsSentToFriends = 0;
            NumGiftsSentToSuggestedFriends = 0;
            NumGiftsSentToSuggestedInvitableFriends = 0;
            NumGiftsAccepted = 0;
            AmountOfAcceptedGifts = 0;
            NumFreeGiftsAccepted = 0;
            AmountOfAcceptedFreeGifts = 0;
            NumRequestedFriends = 0;
            NumAcceptedRequestsFromFriends = 0;
        }
    }
}
