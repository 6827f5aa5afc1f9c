/*
 * Collects the analytics event names as string constants, so callers refer to a symbol instead of
 * retyping a literal. C# inlines const values at each use, so code in another assembly keeps the
 * old string until it is recompiled. Several constant names differ from the strings they hold, so
 * search logs by the string value, not by the identifier.
 */
using UnityEngine;

namespace SoccerAnalytics.Utils
{
	public static class EventsIds
	{
		public const string Achievement = "achievement";
		public const string CareerLevelUp = "career_level_up";
		public const string Customization = "character_customisation";
		public const string FacebookChallenge = "facebook_challenge";
		public const string FacebookDetails = "facebook_details";
		/// <summary>
		/// The sent value is friends_status_notifications, not a name built from facebook.
		/// </summary>
		public const string FacebookFriendStatus = "friends_status_notifications";
		public const string FacebookInviteAccepted = "facebook_invite_accepted";
		public const string FacebookInviteSent = "facebook_invite_sent";
		public const string FacebookLogin = "facebook_login";
		public const string FreeCoins = "free_coins";
		/// <summary>
		/// The sent value is revenue, so event data for purchases appears under that name.
		/// </summary>
		public const string InAppPurchase = "revenue";
		public const string Incentivization = "incentivization";
		public const string MatchFreeKicks = "client_match_free_kicks";
		public const string MatchMaking = "match_making_result";
		public const string MatchPractice = "match_practice";
		public const string MatchShootingRace = "client_match_shooting_race";
		public const string Offer = "offer";
		public const string ShopVisit = "shop_visit";
		public const string SpinWin = "spin_win";
		public const string SportBags = "sport_bags";
		public const string Tutorial = "tutorial";
		public const string Upgrade = "upgrade";
		public const string VideoAds = "video_ads";
		public const string GiftAction = "gift_action";
		public const string PrizeRedeemed = "prize_redeemed";
		public const string CupEventProgress = "cup_event_progress";
	}
}
