namespace SoccerAnalytics.EventsData
{
    public class GiftingData
    {
        public int NumFriendsInInbox { get; set; }
        public int NumSuggestedFriendsinInbox { get; set; }
        public int NumSuggestedInvitableFriendsInInbox { get; set; }
        public UIPlayWithFriendsPage.Sections LastPlayWithFriendsSection { get; set; }
        public int NumGiftsSentToFriends { get; set; }
        public int NumGiftsSentToSuggestedFriends { get; set; }
        public int NumGiftsSentToSuggestedInvitableFriends { get; set; }
        public int NumGiftsAccepted { get; set; }
        public int AmountOfAcceptedGifts { get; set; }
        public int NumFreeGiftsAccepted { get; set; }
        public int AmountOfAcceptedFreeGifts { get; set; }
        public int NumRequestedFriends { get; set; }
        public int NumAcceptedRequestsFromFriends { get; set; }
    }
}
