/*
 * Handles the social side of friend play. It keeps the player's friend list and Facebook invitable
 * users indexed by id, and queues incoming friend challenges, decline notices and friend-online
 * notices. Update releases those queues as notifications, at most one entry per queue per second,
 * and only while CanShowPlayWithFriendsPanel allows it. "Recently online" timestamps and
 * per-friend interaction cooldowns are kept in PlayerPrefs. Accepting a challenge runs through
 * AcceptInviteFromFriend, WaitStageThenReply and SendReply, with a QuitFromMatchMaking timeout
 * coroutine. FriendsResponseReceived must fill the friend list first, because IsFriend rejects
 * every id until then and most incoming data is dropped for non-friends.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using soccer;
using Soccer;
using SoccerNotification;

public class PlayWithFriendsManager : Manager<PlayWithFriendsManager>
{
	#region PROPERTIES

	/// <summary>
	/// Shorthand for Manager&lt;PlayWithFriendsManager&gt;.Get(), also used from inside this class.
	/// </summary>
	public static PlayWithFriendsManager Instance
	{
		get { return Manager<PlayWithFriendsManager>.Get(); }
	}

	/// <summary>
	/// Handle of the running QuitFromMatchMaking timeout. It is stopped on accept/decline,
	/// connection loss, an incoming decline from the current opponent, and before a new one starts.
	/// </summary>
	private Coroutine watingForMatching_coroutine = null;
	/// <summary>
	/// The challenge the player accepted. AcceptInviteFromFriend sets it; WaitStageThenReply,
	/// SendReply, IsCurrentOpponent and a parameterless DeclineInviteFromFriend read it;
	/// ResetPlayWithFriendsData clears it.
	/// </summary>
	private match_request currentFriendRequestData = null;
	/// <summary>
	/// Stays null until FriendsResponseReceived or ClearFriendsList creates it. IsFriend,
	/// GetFbIdFromUserId and GetUserIdFromFbId treat null as having no friends.
	/// </summary>
	private List<friend_info> friendsList = null;
	/// <summary>
	/// Keyed by user_id, or by facebook_id for friends whose user_id is empty (see
	/// FriendsResponseReceived).
	/// </summary>
	private Dictionary<string, friend_info> friendsListDictionary = new Dictionary<string, friend_info>();
	private List<Mit_Facebook.Utils.FacebookUser> invitableList = null;
	/// <summary>
	/// FriendsResponseReceived sets this to null, then points it at SoccerFacebook's
	/// InvitableFriendsById when that exists. GetInvitable handles the null case.
	/// </summary>
	private Dictionary<string, Mit_Facebook.Utils.FacebookUser> invitableListDictionary = new Dictionary<string, Mit_Facebook.Utils.FacebookUser>();

	// Per-friend cooldown to interact with a friend (to avoid spamming on challenges and gifting)
	private Dictionary<string, DateTime> friendsCooldownDictionary = null;

	/// <summary>
	/// One queued entry. It is either an incoming challenge (matchRequestData set, with
	/// accept/decline callbacks) or a decline notice (only declinedData set, matchRequestData
	/// null). accepting is true when the incoming challenge answers one the player sent.
	/// onlyOffgame holds the entry until the player is out of a match.
	/// </summary>
	public class FriendsChallengesRequestData {
		public bool accepting = false;
		public soccer.match_request matchRequestData = null;
		public System.Action<soccer.match_request> AcceptCallback = null;
		public System.Action<soccer.match_request> DeclineCallback = null;
		public match_request_declined declinedData;
		public bool onlyOffgame = false;
		public bool postponed = false;
		public bool postponedInsuffFounds = false;
	}
	[HideInInspector]
	public bool ChallengeActive = false;
	/// <summary>
	/// Seconds. In a timed match with less than this left, CanShowPlayWithFriendsPanel blocks
	/// challenges.
	/// </summary>
	private const float MAX_REPLY_TIMEOUT = 10f;
	/// <summary>
	/// Outgoing REQUEST_MATCH messages. GetRequestDone matches them by opponent and tier so that an
	/// incoming request can be flagged as a reply.
	/// </summary>
	private List<soccer.request_match> requestSentList = null;
	/// <summary>
	/// Consumed front to back by UpdateChallengesRequests; PostponeRequest puts entries back at
	/// index 0.
	/// </summary>
	List<FriendsChallengesRequestData> friendsChallengesRequestsList = null;
	/// <summary>
	/// Friends waiting for an online notice. FriendOnline adds each user_id only once.
	/// </summary>
	List<soccer.friend_online> friendsOnlineToNotifyList = null;

	/// <summary>
	/// Starts true, so online notices wait for the first friends response. SendFriendsRequest sets
	/// it and FriendsResponseReceived clears it.
	/// </summary>
	[System.NonSerialized]
	public bool IsFriendsRequesting = true;
	/// <summary>
	/// True from FriendsResponseReceived until the Facebook app-request callback returns.
	/// </summary>
	[System.NonSerialized]
	public bool IsAskingForPendingApprequests = true;

	/// <summary>
	/// TimeManager.time of the last pass that had work. The -1 start lets the first one-second
	/// check pass as soon as time is non-negative.
	/// </summary>
	float updateRequestTimer = -1;
	float updateRequestFriendOnlineTimer = -1;

	/// <summary>
	/// Set by OnChallengeRequestPostponedFromIngame. It blocks the challenge queue until Update
	/// sees the player offgame or in practice.
	/// </summary>
	bool challengeRequestPostponedFromIngame = false;

	/// <summary>
	/// Window for the PlayerPrefs stamps. Twice this value (120 by default) is also the sort key
	/// for friends not recently online.
	/// </summary>
	int recentlyOnlineCooldown = 60; // In minutes

	/// <summary>
	/// Allows one automatic friend-online notice. It is cleared once
	/// CheckForFriendRecentlyOnlineNotif runs with activity data, when a challenge notice is shown,
	/// or when a push-notification request is handled. ResetPlayWithFriendsData sets it again.
	/// </summary>
	private bool CanShowFriendRecentlyOnlineNotice = true;
	/// <summary>
	/// Threshold used by CanShowRecentlyOnlineTime.
	/// </summary>
	int canShowRecentlyOnlineTimeMinutesLimit = 5; // In minutes
	#endregion

	#region FRIENDs

	public void RemoveAllFriendOnlineNotices()
	{
		friendsOnlineToNotifyList.Clear();
	}

	/// <summary>
	/// Ignores non-friends. Marks the friend online, or offline-but-recent when recentlyOnline is
	/// true, and stamps the time in PlayerPrefs. Then refreshes any open friends page or friends
	/// leaderboard, and queues a notice if the player's setting allows it.
	/// </summary>
	public void FriendOnline(friend_online data, bool recentlyOnline)
	{
		UIRoot uiRoot = UIRoot.Instance;

		if (!IsFriend(data.user_id))
			return;

		soccer.friend_info friendInfo = GetFriend(data.user_id);
		// A recently-online friend is stored as offline, because GetFriendRecentlyOnlineDate only
		// reads the stamp while is_online is false.
		friendInfo.is_online = !recentlyOnline;

		// The stamp is written even when the friend comes online. It starts to count once the
		// friend is marked offline.
		SaveFriendRecentlyOnlineByPlayerPrefs(friendInfo);

		PlayerPrefs.Save();

		// Update PlayWithFriends if it is active
		if (uiRoot.playWithFriendsPanel.activeInHierarchy)
		{
			uiRoot.PlayWithFriendsPage.GetComponent<UIPlayWithFriendsPage>().UpdateFriendStatus(friendInfo);
		}
		// Update Leaderboard if it is active
		UIManager uiManager = Manager<UIManager>.Get();
		UIPopup frontPopup = uiManager.FrontPopup;
		// Compares the front popup with the leaderboard popup by reference.
		if (frontPopup != null && frontPopup == uiManager.GetPopup("LeaderboardPopup"))
		{
			UILeaderboardPopup leaderboardPopup = frontPopup.GetComponent<UILeaderboardPopup>();
			if (leaderboardPopup.CurrentLeaderboardCategory() == UILeaderboardPopup.LeaderboardCategories.Friends)
			{
				leaderboardPopup.UpdateFriendStatus(GetFriend(data.user_id));
			}
		}

		//Check toggle option
		if (!GameManager.ReceiveFriendsOnlineStatusEnabled) return;

		//Prevent duplicates (it shouldn't happen)
        bool stored = false;
        for(int i=0, imax = friendsOnlineToNotifyList.Count; i < imax; ++i){
            if(friendsOnlineToNotifyList[i].user_id == data.user_id){
                stored = true;
                break;
            }
        }

        // The footer is refreshed whether or not the entry was new.
        if (!stored)
			friendsOnlineToNotifyList.Add (data);

		//update footer
		FooterManager.Instance.RequestUpdate ();
	}

	/// <summary>
	/// Checks the server activity list first, then the PlayerPrefs stamp. In both sources a friend
	/// currently marked online yields false.
	/// </summary>
	public bool WasFriendRecentlyOnline(string userId)
	{
		friends_activity friendsActivityData = ServerConnection.Instance.FriendsActivityData;
		if (friendsActivityData == null)
			return false;

		List<friend_online> friendsOnlineActivityData = friendsActivityData.friend_online_activity_data;
		// With no server activity, only the PlayerPrefs stamp can answer.
		if (friendsOnlineActivityData == null || friendsOnlineActivityData.Count == 0)
		{
			// Second try: Check player prefs
			if (IsFriend(userId))
			{
				friend_info friendInfo = GetFriend(userId);
				return IsFriendRecentlyOnlineByPlayerPrefs(friendInfo);
			}
			else
			{
				return false;
			}
		}

		for (int i = 0, imax = friendsOnlineActivityData.Count; i < imax; ++i)
		{
			if (friendsOnlineActivityData[i] == null)
				continue;
			
			if (friendsOnlineActivityData[i].user_id.Equals(userId))
			{
				// An entry in the activity list counts only while the friend is marked offline.
				if (!GetFriend(friendsOnlineActivityData[i].user_id).is_online)
				{
					return true;
				}
			}
		}

		// Second try: Check player prefs
		if (IsFriend(userId))
		{
			friend_info friendInfo = GetFriend(userId);
			return IsFriendRecentlyOnlineByPlayerPrefs(friendInfo);
		}

		return false;
	}

	/// <summary>
	/// Runs once per reset. It picks a random friend marked online; failing that, it takes index 0
	/// of the server activity list if that entry is an offline friend, passing recentlyOnline true.
	/// The flag is only cleared when activity data exists, so calls before it arrives can retry.
	/// </summary>
	public void CheckForFriendRecentlyOnlineNotif()
	{
		if (CanShowFriendRecentlyOnlineNotice)
		{
			// Pick a random online friend, or the most recently online one
			friends_activity friendsActivityData = ServerConnection.Instance.FriendsActivityData;
			if (friendsActivityData != null)
			{
				List<friend_info> onlineFriends = new List<friend_info>();
				for (int i = 0, imax = friendsList.Count; i < imax; ++i)
				{
					if (!friendsList[i].is_online)
						continue;

					onlineFriends.Add(friendsList[i]);
				}

				if (onlineFriends.Count > 0)
				{
					// The upper bound is exclusive, so the index stays in 0..Count-1.
					int randomFriendIdx = UnityEngine.Random.Range(0, onlineFriends.Count);
					friend_info newOnlineFriend = onlineFriends[randomFriendIdx];

					friend_online newFriendRecentlyOnline = new friend_online();
					newFriendRecentlyOnline.user_id = newOnlineFriend.user_id;
					newFriendRecentlyOnline.display_name = newOnlineFriend.display_name;

					// Passing false marks this friend online and queues the notice.
					FriendOnline(newFriendRecentlyOnline, false);
				}
				else
				{
					List<friend_online> recentlyOnlineFriends = friendsActivityData.friend_online_activity_data;
					if (recentlyOnlineFriends.Count > 0)
					{
						if (IsFriend(recentlyOnlineFriends[0].user_id))
						{
							friend_info friendInfo = GetFriend(recentlyOnlineFriends[0].user_id);
							if (!friendInfo.is_online)
							{
								FriendOnline(recentlyOnlineFriends[0], true);
							}
						}
					}
				}

				CanShowFriendRecentlyOnlineNotice = false;
			}
		}
	}

	/// <summary>
	/// Stamps the current time for every activity entry that is a friend. PlayerPrefs.Save runs
	/// once at the end, and only if something was written.
	/// </summary>
	public void SaveFriendsRecentlyOnlineByPlayerPrefs()
	{
		bool savePlayerPrefs = false;

		friends_activity friendsActivityData = ServerConnection.Instance.FriendsActivityData;
		if (friendsActivityData != null)
		{
			List<friend_online> friendsOnlineActivityData = friendsActivityData.friend_online_activity_data;
			for (int i = 0, imax = friendsOnlineActivityData.Count; i < imax; ++i)
			{
				if (IsFriend(friendsOnlineActivityData[i].user_id))
				{
					friend_info friendInfo = GetFriend(friendsOnlineActivityData[i].user_id);
					SaveFriendRecentlyOnlineByPlayerPrefs(friendInfo);
					savePlayerPrefs = true;
				}
			}
		}

		if (savePlayerPrefs)
		{
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Stored under user_id + "_rec_online" as local year, month, day, hour and minute, separated
	/// by underscores and not zero-padded. Seconds are dropped, so parsing rounds down to the
	/// minute.
	/// </summary>
	private void SaveFriendRecentlyOnlineByPlayerPrefs(friend_info friendInfo)
    {
		string dateConcat = string.Empty;
		DateTime now = DateTime.Now;
		dateConcat = now.Year.ToString() + "_" + now.Month.ToString() + "_" + now.Day.ToString() + "_" + now.Hour + "_" + now.Minute;
		PlayerPrefs.SetString(friendInfo.user_id + "_rec_online", dateConcat);
	}

	/// <summary>
	/// Saves immediately, so a stale stamp removed during a read does not come back.
	/// </summary>
	private void DeleteFriendRecentlyOnlineByPlayerPrefs(friend_info friendInfo)
	{
		if (PlayerPrefs.HasKey(friendInfo.user_id + "_rec_online"))
		{
			PlayerPrefs.DeleteKey(friendInfo.user_id + "_rec_online");
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Same test as GetFriendRecentlyOnlineDate, with the date discarded; this can still delete an
	/// expired stamp.
	/// </summary>
	public bool IsFriendRecentlyOnlineByPlayerPrefs(friend_info friendInfo)
    {
		DateTime recentlyOnlineDate = new DateTime();
		bool ret = GetFriendRecentlyOnlineDate(friendInfo, ref recentlyOnlineDate);
		if(ret)
        {
			return true;
        }	

		return false;
	}

	/// <summary>
	/// Returns false for friends marked online or with no stamp. Otherwise it parses the five
	/// fields and compares their age with recentlyOnlineCooldown. For example, a stamp 45 minutes
	/// old gives 45 &lt; 60, so it fills recentlyOnlineDate and returns true. At 75 minutes the key
	/// is deleted and false is returned, so reading can change PlayerPrefs.
	/// </summary>
	public bool GetFriendRecentlyOnlineDate(friend_info friendInfo, ref DateTime recentlyOnlineDate)
    {
		if (friendInfo.is_online)
			return false;

		string stringDate = PlayerPrefs.GetString(friendInfo.user_id + "_rec_online", string.Empty);
		if (string.IsNullOrEmpty(stringDate))
			return false;
		
		var splitted = stringDate.Split('_');
		// Expects exactly the form written by SaveFriendRecentlyOnlineByPlayerPrefs; int.Parse
		// throws on anything else.
		DateTime dateSaved = new DateTime(int.Parse(splitted[0]), int.Parse(splitted[1]), int.Parse(splitted[2]), int.Parse(splitted[3]), int.Parse(splitted[4]), 0);

		var minutesSinceSaved = (DateTime.Now - dateSaved).TotalMinutes;
		if (minutesSinceSaved < recentlyOnlineCooldown)
		{
			recentlyOnlineDate = dateSaved;
			return true;
		}
		else
		{
			DeleteFriendRecentlyOnlineByPlayerPrefs(friendInfo);
			return false;
		}
	}

	// Mostramos el "X minutes" en la sección de tiempo sólo si pasaron más de "canShowRecentlyOnlineTimeMinutesLimit" minutos desde el log
	public bool CanShowRecentlyOnlineTime(DateTime recentlyOnlineDate)
	{
		// Strictly greater. With the 5-minute limit, a date 3 minutes ago gives false and one 6
		// minutes ago gives true.
		return (DateTime.Now - recentlyOnlineDate).TotalMinutes > canShowRecentlyOnlineTimeMinutesLimit;
	}

	/// <summary>
	/// Sort key in minutes, lower first. It is 2 × recentlyOnlineCooldown when
	/// WasFriendRecentlyOnline is false, and 0 when server data says recently online but no valid
	/// stamp exists. Otherwise it is the minutes since the stamp, which stay below the cooldown, so
	/// these friends sort before the first group.
	/// </summary>
	public double GetSortIdxForRecentlyOnlineSorting(friend_info friendInfo)
	{
		if (!PlayWithFriendsManager.Instance.WasFriendRecentlyOnline(friendInfo.user_id))
		{
			// Users that havent been online ever will be shown after the last recently online user
			return recentlyOnlineCooldown * 2;
		}
		DateTime outDateTime = DateTime.Now;
		bool hasValue = GetFriendRecentlyOnlineDate(friendInfo, ref outDateTime);
		if (!hasValue)
		{
			// If he's online he's the first one
			return 0;
		}
		return (DateTime.Now - outDateTime).TotalMinutes;
	}

	#endregion

	#region FRIENDS_CHALLENGE_REQUEST

	new void Awake()
	{
		// Runs the base manager setup first, then creates the queues and the cooldown cache that
		// Update and the public methods use without null checks.
		base.Awake();
		friendsCooldownDictionary = new Dictionary<string, DateTime>();
		friendsChallengesRequestsList = new List<FriendsChallengesRequestData>();
		requestSentList = new List<request_match>();
		friendsOnlineToNotifyList = new List<friend_online>();
	}

	// Update is called once per frame
	void Update()
	{
		// A challenge postponed during a match is released once the player is offgame or in
		// practice. Both queues are then processed every frame, with their own one-second
		// throttles.
		if (challengeRequestPostponedFromIngame)
		{
			if (GameManager.Instance.IsOffgame || GameManager.Instance.IsInPracticeGameplay)
			{
				challengeRequestPostponedFromIngame = false;
			}
		}

		UpdateChallengesRequests();
		UpdateFriendsOnlineNotifications();
	}

	/// <summary>
	/// Returns -1 before the list is loaded, which tells "not loaded" apart from zero friends
	/// online.
	/// </summary>
	public int GetFriendsOnlineNumber()
    {
		int friendOnlineCount = 0;
		if (friendsList == null)
            return -1;

		for (int i = 0, imax = friendsList.Count; i < imax; ++i)
		{
			if (friendsList[i].is_online)
			{
				friendOnlineCount++;
			}
		}
		return friendOnlineCount;
	}

	public match_request CurrentRequestData { get { return currentFriendRequestData; } }

	/// <summary>
	/// Runs at most once per second, only when the panel gate allows it, the queue is non-empty and
	/// nothing is postponed. The timer only advances when there is work, so an empty queue is
	/// rechecked on the next frame. At most one entry is shown per pass.
	/// </summary>
	void UpdateChallengesRequests ()
	{

		if (TimeManager.time - updateRequestTimer < 1f) {
			return;
		}

		if (!CanShowPlayWithFriendsPanel())
			return;

		int count = friendsChallengesRequestsList.Count;
		if (count <= 0)
        {
			return;
        }
		if (challengeRequestPostponedFromIngame)
        {
			return;
        }

		updateRequestTimer = TimeManager.time;
		for (int i = 0; i < count; i++) {
			var data = friendsChallengesRequestsList [i];
			// Despite its name, this local means "can show now". It is true when offgame, or when
			// the entry is not restricted to offgame.
			bool onlyOffgame = GameManager.Instance.IsOffgame || !data.onlyOffgame;

			// During a real match, some entries are held back even though they could show.
			if (onlyOffgame && !GameManager.Instance.IsOffgame && !GameManager.Instance.IsInPracticeGameplay)
            {
				// Decline entries have no matchRequestData, so their opponent comes from
				// declinedData.
				string dataOppId = data.matchRequestData != null ? data.matchRequestData.opponent_id : data.declinedData.opponent_id;
				if (TurnManager.Instance.OpponentId == dataOppId)
                {
                    // A challenge from the current match opponent is deferred until offgame. A
                    // decline from them is dropped, and i and count step back so the loop
                    // continues at the same position.
                    if (data.matchRequestData != null)
                    {
                        data.onlyOffgame = true;
                        onlyOffgame = false;
                    }
					else
					{
                        onlyOffgame = false;
                        friendsChallengesRequestsList.RemoveAt(i);
                        i--;
                        count--;
                    }
				}
				else if (data.matchRequestData != null)
                {
                    // Example: with an entry fee of 500 soft currency and a balance of 300, the
                    // entry is marked onlyOffgame and is not shown now.
                    int tierEntryFee = ConfigurationManager.Instance.tiersData[data.matchRequestData.tier_id].entryFee;
                    if (!PlayerData.Instance.CanAfford(CostData.CurrencyType.SoftCurrency, tierEntryFee))
                    {
                        data.onlyOffgame = true;
                        onlyOffgame = false;
                    }
                }
			}

            if (onlyOffgame)
            {
				// Shows the entry as a notification. It also cancels the automatic online notice
				// and drops any pending online notice for the same friend, so the player does not
				// get both. The break limits each pass to one entry.
				friendsChallengesRequestsList.RemoveAt(i);

				SoccerNotification.NotificationsManager.Instance.EnqueueNotification(new SoccerNotification.FriendChallangeNotifData(data, 5, -1));

				CanShowFriendRecentlyOnlineNotice = false;

				if (data.matchRequestData != null)
                {
					RemoveFriendsOnlineToNotifyList(data.matchRequestData.opponent_id);
				}

				break;
            }
		}
	}

	void RemoveFriendsOnlineToNotifyList(string userId)
    {
		int friendsOnlineCount = friendsOnlineToNotifyList.Count;
		// Iterates backwards so that RemoveAt does not shift entries not yet checked.
		for (int i = friendsOnlineCount - 1; i >= 0; i--)
		{
			if (friendsOnlineToNotifyList[i].user_id.Equals(userId))
			{
				friendsOnlineToNotifyList.RemoveAt(i);
			}
		}
	}

	#endregion

	#region FRIENDS_ONLINE

	/// <summary>
	/// Runs at most once per second, after the friends response arrives, when the panel gate allows
	/// it and the active page is not the reward or challenge-tiers page. Only while offgame, it
	/// shows the first entry that is a friend. Entries for non-friends stay queued. The footer
	/// refreshes after every pass that gets past the empty-queue check.
	/// </summary>
	void UpdateFriendsOnlineNotifications()
	{
		if (TimeManager.time - updateRequestFriendOnlineTimer < 1f)
		{
			return;
		}

		if(IsFriendsRequesting)
        {
			return;
        }

		if(!CanShowPlayWithFriendsPanel())
        {
			return;
        }

		if(UIManager.Instance.ActivePageName.Equals("RewardPage") || UIManager.Instance.ActivePageName.Equals("ChallengeTiersPage"))
        {
			return;
        }

		int count = friendsOnlineToNotifyList.Count;
		if (count <= 0)
		{
			return;
		}

		updateRequestFriendOnlineTimer = TimeManager.time;
		for (int i = 0; i < count; i++)
		{
			if(IsFriend(friendsOnlineToNotifyList[i].user_id))
            {
				soccer.friend_info friendInfo = GetFriend(friendsOnlineToNotifyList[i].user_id);
				bool onlyOffgame = GameManager.Instance.IsOffgame;

				if (onlyOffgame)
				{
					friendsOnlineToNotifyList.RemoveAt(i);

					SoccerNotification.NotificationsManager.Instance.EnqueueNotification(new SoccerNotification.FirendOnlineNotifData(friendInfo, 0, 2f));

					break;
				}
			}
		}

		FooterManager.Instance.RequestUpdate();
	}
	#endregion

	#region FRIENDS_VARIABLES

	/// <summary>
	/// TimeManager.time of the last return from matchmaking; read by CheckIfMatchedForChallenge.
	/// </summary>
	float backFromMatchMakingTimer = -1;

	public void OnConfigDataParsed()
	{
	}

	#endregion

	#region FRIENDS_LIST

	/// <summary>
	/// False until the friend list exists. Keys can be Facebook ids for friends without a user id.
	/// </summary>
	public bool IsFriend(string userId)
	{
		if (friendsList == null)
			return false;

		return friendsListDictionary.ContainsKey(userId);
	}

	/// <summary>
	/// Ids chosen by the latest SendRandomInviteRequest. Cleared on each call, and this same list
	/// object is passed to SendInviteRequest.
	/// </summary>
	List<string> FbIdsSpamInviteSent = new List<string>();


	public friend_info GetFriend(string userId)
	{
		if (friendsListDictionary.ContainsKey(userId))
		{
			return friendsListDictionary[userId];
		}

		return null;
	}

	public bool GetInvitable(string userId, ref Mit_Facebook.Utils.FacebookUser fbUser)
    {
		if (invitableListDictionary == null)
			return false;

		if (invitableListDictionary.ContainsKey(userId))
        {
			fbUser = invitableListDictionary[userId];
			return true;
        }
		return false;
    }

	/// <summary>
	/// Tries the dictionary first, then a linear scan by user_id. Returns string.Empty when the
	/// list is missing or the id is unknown.
	/// </summary>
	public string GetFbIdFromUserId(string userId)
	{
		if (friendsList == null)
			return string.Empty;

		if(friendsListDictionary.ContainsKey(userId))
        {
			return friendsListDictionary[userId].facebook_id;
		}

		for(int i = 0, imax = friendsList.Count; i < imax; ++i)
        {
			if (friendsList[i].user_id.Equals(userId))
				return friendsList[i].facebook_id;
		}

		return string.Empty;
	}

	/// <summary>
	/// Linear scan that returns the first friend with that facebook_id, or string.Empty.
	/// </summary>
	public string GetUserIdFromFbId(string facebookId)
	{
		if (friendsList == null)
			return string.Empty;

		for(int i = 0, imax = friendsList.Count; i < imax; ++i)
        {
			if(friendsList[i].facebook_id.Equals(facebookId))
            {
				return friendsList[i].user_id;
			}
		}
		return string.Empty;
	}

	#endregion

	#region FRIENDS_CHALLENGE

	/// <summary>
	/// Dereferences CurrentRequestData, so it needs an accepted challenge. DeclineInviteReceived
	/// only reaches this call when a challenge is active.
	/// </summary>
	public bool IsCurrentOpponent(string opponentId)
    {
		return CurrentRequestData.opponent_id == opponentId;
    }

	/// <summary>
	/// Shared gate for both notification queues. Any blocking condition returns false: challenges
	/// disabled, no UI root, offline mode, waiting for a connection or a download, certain
	/// tutorials, a video ad playing, matchmaking or login page, a career page that cannot be
	/// tapped, a nearly finished timed match, or a cutscene.
	/// </summary>
	public bool CanShowPlayWithFriendsPanel ()
    {
        if (UIRoot.AvoidChallenges)
            return false;

        UIRoot uiRoot = UIRoot.Instance;
		if (uiRoot == null)
			return false;
		
		if(PlayerData.Instance.loginData.offlineMode)
			return false;

		if (uiRoot.waitConnectionPanelGo.activeInHierarchy)
			return false;

		if (uiRoot.WaitingDownloadPopup.gameObject.activeInHierarchy)
			return false;
			
        if(Manager<TutorialManager>.Get().IsInState(typeof(ShootingRaceTutorial)) || Manager<TutorialManager>.Get().IsInState(typeof(GoalkeepingTutorial)))
        {
			return false;
        }

		if(SoccerVideoAds.Instance != null && SoccerVideoAds.Instance.VideoIsPlaying)
        {
			return false;
		}
		

		string uiActivePageName = UIManager.Instance.ActivePageName;
        if (uiActivePageName.Equals("MatchMakingPage") || uiActivePageName.Equals("LoginPage"))
        {
			return false;
        }

		if(uiActivePageName.Equals("Career3DPage") && !UICareer3DPage.CanTap())
        {
			return false;
        }

		if(Manager<Soccer.GameplayManager>.Get().IsGameStarted())
        {
			// Leaves the player at least MAX_REPLY_TIMEOUT seconds to answer before the turn time
			// runs out.
			if (GameManager.Instance.IsGameplayWithTime && TurnManager.Instance.RemainingTime < MAX_REPLY_TIMEOUT)
			{
				return false;
			}
		}

		if (GameManager.Instance.IsInCutScene)
			return false;

		return true;
	}

	#endregion

	#region FRIENDS_INTERACT_COOLDOWN

	/// <summary>
	/// Checks the in-memory cache first, then the PlayerPrefs key "&lt;own user
	/// id&gt;_cooldown_&lt;friendId&gt;". An expired stored value is deleted and an active one is
	/// cached. A missing key means the player can interact. Cached entries are compared on every
	/// call, so they turn true on their own once the end time passes.
	/// </summary>
	public bool CanInteractWithFriend(string friendId)
	{
		//Check if cached
		if (friendsCooldownDictionary.ContainsKey(friendId))
        {
			return DateTime.Now > friendsCooldownDictionary[friendId];
		}

		//check playerprefs
		string key = PlayerData.Instance.userData.id + "_cooldown_" + friendId;
		string endCooldown = PlayerPrefs.GetString(key, string.Empty);
		if(!string.IsNullOrEmpty(endCooldown))
        {
			// Parsed with the current culture, the same culture DateTime.ToString used when
			// SetFriendCooldown wrote the value.
			var endCooldownDate = DateTime.Parse(endCooldown);

			bool canInteract = DateTime.Now > endCooldownDate;
			if (canInteract)
			{
				PlayerPrefs.DeleteKey(key);
			}
			else
            {
				// The cache check above guarantees the key is absent, so Add cannot throw on a
				// duplicate here.
				friendsCooldownDictionary.Add(friendId, endCooldownDate);
			}

			return canInteract;
		}
		return true;
	}

	/// <summary>
	/// Writes both the cache and PlayerPrefs; PlayerPrefs.Save is not called here.
	/// </summary>
	public void SetFriendCooldown(string friendId, DateTime endDate)
    {
		if(!friendsCooldownDictionary.ContainsKey(friendId))
        {
			friendsCooldownDictionary.Add(friendId, endDate);
		}
        else
        {
			friendsCooldownDictionary[friendId] = endDate;
		}		

		PlayerPrefs.SetString(PlayerData.Instance.userData.id + "_cooldown_" + friendId, endDate.ToString());
	}

	/// <summary>
	/// Clears the cooldown in both the cache and PlayerPrefs, so the next CanInteractWithFriend
	/// call returns true.
	/// </summary>
	public void ForceCanInteractWithFriend(string friendId)
    {
		friendsCooldownDictionary.Remove(friendId);

		//playerprefs
		string key = PlayerData.Instance.userData.id + "_cooldown_" + friendId;
		PlayerPrefs.DeleteKey(key);
	}
	#endregion

	#region CHALLENGE_INVITING_FRIENDS

	/// <summary>
	/// Clears challenge state, queues, sent requests and the server activity data, so
	/// recently-online checks fall back to PlayerPrefs. It also re-enables the automatic online
	/// notice. The friend list and cooldowns are kept.
	/// </summary>
	public void ResetPlayWithFriendsData()
	{
		currentFriendRequestData = null;
		friendsChallengesRequestsList.Clear();
		friendsOnlineToNotifyList.Clear();
		requestSentList.Clear();
		ChallengeActive = false;
		challengeRequestPostponedFromIngame = false;

		ServerConnection.Instance.FriendsActivityData = null;

		CanShowFriendRecentlyOnlineNotice = true;
	}

	/// <summary>
	/// Sends a non-all-in REQUEST_MATCH and records it, so a matching incoming request is flagged
	/// as accepting.
	/// </summary>
	public void SendMatchWithFriendsRequest(string OpponentId, int tierId)
	{
		request_match matchReq = new request_match();
		matchReq.opponent_id = OpponentId;
		matchReq.tier_id = tierId;
		matchReq.is_all_in = false;

		// Request
		req requestMessage = new req();
		requestMessage.type = soccer.req.type_enum.REQUEST_MATCH;
		requestMessage.request_match_data = matchReq;

		// Send
		ServerConnection.Instance.SendRequest(requestMessage, false);

		requestSentList.Add(matchReq);
	}

	/// <summary>
	/// Returns the first sent request with the same opponent and tier, or null.
	/// </summary>
	request_match GetRequestDone(match_request data)
	{
		for (int i = 0, iMax = requestSentList.Count; i < iMax; ++i)
		{
			request_match req = requestSentList[i];
			if (req.opponent_id == data.opponent_id && req.tier_id == data.tier_id)
			{
				//found
				return req;
			}
		}
		return null;
	}

	/// <summary>
	/// Drops requests with an unknown tier or from non-friends. If the player sent the same
	/// request, the entry is marked accepting and the sent record is consumed, so one sent request
	/// matches only one reply.
	/// </summary>
	public void PlayWithFriendReceived(match_request data)
	{
		// validate the tier_id
		bool validTierId = ConfigurationManager.Instance.tiersData.ContainsKey(data.tier_id);
		if (!validTierId)
			return;

		if(!IsFriend(data.opponent_id))
        {
			return;
        }

		FriendsChallengesRequestData newData = new FriendsChallengesRequestData();
		newData.matchRequestData = data;
		newData.AcceptCallback = AcceptInviteFromFriend;
		newData.DeclineCallback = DeclineInviteFromFriend;
		newData.onlyOffgame = false;
		newData.postponed = false;

		var requestDone = GetRequestDone(data);
		newData.accepting = (requestDone != null);
		if(newData.accepting)
        {
			requestSentList.Remove(requestDone);
        }

		friendsChallengesRequestsList.Add(newData);
	}

    /// <summary>
    /// Queues the decline as an offgame notice and forgets the first request sent to that opponent.
    /// It also removes their pending challenges, invalidates their notice if one is showing, and
    /// leaves matchmaking if their challenge was the one accepted.
    /// </summary>
    public void DeclineInviteReceived(match_request_declined data)
    {
        if (!IsFriend(data.opponent_id))
        {
            return;
        }

        FriendsChallengesRequestData newData = new FriendsChallengesRequestData();
        newData.declinedData = data;
		newData.onlyOffgame = true;
        friendsChallengesRequestsList.Add(newData);

        int requestListCount = requestSentList.Count;
        for (int i = 0; i < requestListCount; i++)
        {
            request_match req = requestSentList[i];
            if (req.opponent_id == data.opponent_id)
            {
                requestSentList.RemoveAt(i);
                break;
            }
        }

        // Remove pending challenges from the same opponent
        requestListCount = friendsChallengesRequestsList.Count;
        // Iterates backwards for safe removal. The decline entry just added has no
        // matchRequestData, so it is kept.
        for (int i = requestListCount - 1; i >= 0; i--)
        {
            FriendsChallengesRequestData requestData = friendsChallengesRequestsList[i];
			if(requestData.matchRequestData != null)
            {
				if(requestData.matchRequestData.opponent_id == data.opponent_id)
				{
					friendsChallengesRequestsList.RemoveAt(i);
				}
			}
		}

		// Invalidate notif in case its being shown
		if (NotificationsManager.Instance.IsShowingNotificationOfType(NotificationType.FriendChallange))
		{
			UIFriendChallengeNotice notif = NotificationsManager.Instance.notificationPrefabs[1].GetComponent<UIFriendChallengeNotice>();
			FriendsChallengesRequestData data2 = notif.GetData();
			// Only a notice carrying a challenge from this same opponent is invalidated.
			if (data2.matchRequestData != null)
			{
				if(data2.matchRequestData.opponent_id == data.opponent_id)
				{
					notif.InvalidRequest();
				}
			}
		}

		//if request was accepted, abort mission
		bool isChallengeActive = ChallengeActive && UIManager.Instance.ActivePageName.Equals("MatchMakingPage");
		// Short-circuit evaluation keeps IsCurrentOpponent from running unless a challenge is
		// active on the matchmaking page.
		if (isChallengeActive && Instance.IsCurrentOpponent(data.opponent_id))
		{
			ServerConnection.Instance.SendQuitGameFromMatchMaking();
			ServerConnection.Instance.LeaveGameQueue("MainPage", false);
			ChallengeActive = false;

			if (watingForMatching_coroutine != null)
			{
				// Stops the matchmaking timeout so it does not run its own decline and leave the
				// queue again.
				StopCoroutine(watingForMatching_coroutine);
			}
		}
    }

	public void OnChallengeRequestPostponedFromIngame()
	{
		challengeRequestPostponedFromIngame = true;
	}

    /// <summary>
    /// Puts the entry back at the front, so the next queue pass tries it first.
    /// </summary>
    public void PostponeRequest(FriendsChallengesRequestData friendsChallengesRequestData)
    {
        string id;
        int tierId = -1;
        if (friendsChallengesRequestData.matchRequestData != null)
        {
            id = friendsChallengesRequestData.matchRequestData.opponent_id;
            tierId = friendsChallengesRequestData.matchRequestData.tier_id;
        }
        else
        {
            id = friendsChallengesRequestData.declinedData.opponent_id;
        }
        friendsChallengesRequestsList.Insert(0, friendsChallengesRequestData);
    }

	public void PostponeFriendOnlineNotice(friend_online data)
	{
		// Re-queued at the front for the next online-notice pass.
		friendsOnlineToNotifyList.Insert(0, data);
	}

	/// <summary>
	/// Setting the flag pauses online notices until FriendsResponseReceived clears it.
	/// </summary>
	public void SendFriendsRequest()
	{
		req requestMessage = new req();
		requestMessage.type = soccer.req.type_enum.FRIENDS_REQUEST;
		ServerConnection.Instance.SendRequest(requestMessage, false);

		// Needed for async process
		IsFriendsRequesting = true;
	}

	/// <summary>
	/// The connection timeout is disabled while the Facebook dialog is open and re-enabled in its
	/// callback. On success with at least one id, an invite achievement event carries the count.
	/// The callback gets invitedIds as returned.
	/// </summary>
	public void SendInviteRequest(List<string> fbUserIds, System.Action<bool, List<string>> callback)
    {
		string inviteTitle = LocalizationManager.Instance.GetLocaleString("facebook_invite_title");
		string inviteDescription = LocalizationManager.Instance.GetLocaleString("facebook_invite_msg");

        //Avoid sending peticions to our server too much
        ServerConnection.Instance.DisableConnectionTimeout();

		SoccerFacebook.Instance.InviteFriends(inviteTitle, inviteDescription, fbUserIds, (bool success, string requestId, List<string> invitedIds) =>
		{
            ServerConnection.Instance.EnableConnectionTimeout();

			//Conditions are checked before so, sending to AnalyticsEvents as soon as possible
			if (success && invitedIds != null && invitedIds.Count > 0)
            {
				Dictionary<string, object> data = new Dictionary<string, object>();
				data.Add("friendsCount", invitedIds.Count);
				AchievementsManager.Instance.AchievementEvent<invite>(data);
			}

			if (callback != null)
				callback(success, invitedIds);
		});
	}
	/// <summary>
	/// Wraps a single id in a list for the list overload.
	/// </summary>
	public void SendInviteRequest(string fbUserId, System.Action<bool, List<string>> callback)
    {
		List<string> fbUserIns = new List<string>();
		fbUserIns.Add(fbUserId);
		SendInviteRequest(fbUserIns, callback);
	}

    /// <summary>
    /// Drops empty ids before counting. Achievements and analytics fire only on success with a
    /// non-empty requestId and at least one id. The callback receives the filtered list.
    /// </summary>
    public void InviteFriendsByNativeSelector(System.Action<bool, List<string>> callback)
    {
		string inviteTitle = LocalizationManager.Instance.GetLocaleString("facebook_invite_title");
		string inviteDescription = LocalizationManager.Instance.GetLocaleString("facebook_invite_msg");

        //Avoid sending peticions to our server too much
        ServerConnection.Instance.DisableConnectionTimeout();

        SoccerFacebook.Instance.InviteFriendsByNativeSelector(inviteTitle, inviteDescription, true, (bool success, string requestId, List<string> invitedIds) =>
        {
            ServerConnection.Instance.EnableConnectionTimeout();

            //invitedIds can be not null with the missing friends that player denied
            int invitedIdsSize = 0;
            if (invitedIds != null)
                invitedIdsSize = invitedIds.Count;

            //Filter not success invitations
            List<string> effectedInvites = new List<string>();
            for(int i = 0; i < invitedIdsSize; ++i)
            {
                if (string.IsNullOrEmpty(invitedIds[i]))
                    continue;

                effectedInvites.Add(invitedIds[i]);
            }
            int effectedInvitesSize = effectedInvites.Count;

            if (success && !string.IsNullOrEmpty(requestId) && effectedInvitesSize > 0)
            {
                //Send event to AchievementManager
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("friendsCount", effectedInvitesSize);
                AchievementsManager.Instance.AchievementEvent<invite>(data);

            //Notify analytics of the friends invited
            SoccerAnalyticsEvents.Instance.OnFacebookInviteSend(effectedInvitesSize);
            }

            if (callback != null)
                callback(success, effectedInvites);
        });
    }

	public List<string> GetFbIdsSpamInviteSent()
    {
		return FbIdsSpamInviteSent;
    }

	/// <summary>
	/// Returns without calling the callback when no invitable list is loaded. It collects entries
	/// whose cooldown check passes, then draws up to 50 of them at random without replacement. For
	/// example, 80 eligible gives 50 distinct ids; 12 gives all 12 in random order.
	/// </summary>
	public void SendRandomInviteRequest(System.Action<bool, List<string>> callback)
	{
        if (invitableList == null)
            return;

        //Filter friends we can invite (not in cooldown)
        List<string> fbUserIds = new List<string>();
        FbIdsSpamInviteSent.Clear();
        for(int i = 0; i < invitableList.Count; ++i)
        {
            if(CanInteractWithFriend(invitableList[i].Name))
            {
                fbUserIds.Add(invitableList[i].Id);
            }
        }

        //Get 50
        int loopMax = fbUserIds.Count < 50 ? fbUserIds.Count : 50;
        System.Random rnd = new System.Random();
        for(int i = 0; i < loopMax; ++i)
        {
            int randomSelection = rnd.Next(0, fbUserIds.Count);
            FbIdsSpamInviteSent.Add(fbUserIds[randomSelection]);
            fbUserIds.RemoveAt(randomSelection);
        }
        SendInviteRequest(FbIdsSpamInviteSent, callback);
    }

	/// <summary>
	/// Rebuilds the friend list and its index, then the invitable list, then asks Facebook for
	/// pending app requests asynchronously, then handles any match request stored from a push
	/// notification. The index is built first because the callback and the push handling rely on
	/// IsFriend and GetUserIdFromFbId.
	/// </summary>
	public void FriendsResponseReceived(List<friend_info> friendsData)
	{
		IsFriendsRequesting = false;
        ClearFriendsList();
        invitableListDictionary = null;              

        friendsList.AddRange(friendsData);
		for (int i = 0, iMax = friendsList.Count; i < iMax; ++i)
		{
			string friendId = friendsList[i].user_id;
			// The key is user_id, or facebook_id when user_id is empty. Entries with both empty
			// are not indexed. Duplicates are logged and the first one is kept, though every entry
			// stays in friendsList.
			if (friendId != string.Empty)
			{
				if (!friendsListDictionary.ContainsKey(friendId))
				{
					friendsListDictionary.Add(friendId, friendsList[i]);
				}
				else
				{
					Debug.LogError("ERROR: friendsListDictionary already contains userId: " + friendId);
				}
			}
			else
			{
				string facebookId = friendsList[i].facebook_id;
				if(facebookId != string.Empty)
                {
					if (!friendsListDictionary.ContainsKey(facebookId))
					{
						friendsListDictionary.Add(facebookId, friendsList[i]);
					}
					else
					{
						Debug.LogError("ERROR: friendsListDictionary already contains facebookId: " + facebookId);
					}
				}
			}
		}

		if(SoccerAnalyticsEvents.Instance != null && friendsListDictionary != null)
        {
            if (SoccerFacebook.Instance.IsLoggedIn)
            {
                SoccerAnalyticsEvents.Instance.OnFacebookFriendsUpdate(friendsListDictionary.Count);
            }
        }

        invitableList = new List<Mit_Facebook.Utils.FacebookUser>();
        if (SoccerFacebook.Instance.InvitableFriendsById != null)
        {
			// Shares SoccerFacebook's dictionary object rather than building a new one.
			invitableListDictionary = SoccerFacebook.Instance.InvitableFriendsById;
            foreach (KeyValuePair<string, Mit_Facebook.Utils.FacebookUser> pair in SoccerFacebook.Instance.InvitableFriendsById)
            {
                invitableList.Add(pair.Value);
            }
        }

		IsAskingForPendingApprequests = true;
		SoccerFacebook.Instance.AskForPendingApprequests((Mit_Facebook.Utils.FacebookAppRequestResponse apprequestResponse) =>
		{			
			IsAskingForPendingApprequests = false;

			// Invites returned here are sent to the server for referral rewards.
			List<string> invitesIds = apprequestResponse.invites;
			if (invitesIds != null && invitesIds.Count > 0)
			{
				PlayWithFriendsManager.Instance.PendingRequestsSuccess(invitesIds);
			}

			// Each gift is passed to GiftingManager before the last-sent analysis that follows.
			foreach (Mit_Facebook.Utils.FacebookGiftObject giftObject in apprequestResponse.gifts)
			{
				GiftingManager.Instance.UpdateGift(giftObject.RequestId, giftObject.FromUserId, giftObject.FromUserName);
			}

			//Check last sended gift
			GiftingManager.Instance.AnalyzeLastSentGifts();
			GiftingManager.Instance.AnalyzeLastSentGiftRequests();

			foreach (Mit_Facebook.Utils.FacebookGiftObject giftRequestObject in apprequestResponse.giftRequests)
			{
				GiftToken token = new GiftToken();
				token.giftId = giftRequestObject.RequestId;
				token.giftType = GiftToken.GiftType.GIFT_TYPE_REQUEST;
				token.isFake = false;
				token.displayName = giftRequestObject.FromUserName;
				// Requests from senders not in the friend list get an empty userId and are skipped
				// below. Friends get their display name from the friend list.
				token.userId = GetUserIdFromFbId(giftRequestObject.FromUserId);
				token.facebookId = giftRequestObject.FromUserId;

				if (IsFriend(token.userId))
					token.displayName = GetFriend(token.userId).display_name;

				if (token.userId != string.Empty)
					GiftingManager.Instance.AddGiftRequest(token.userId, token);
			}

            //Notify to gifting manager that gifts data has been completed (pending scheduled refilled,...)
            GiftingManager.Instance.CheckIncompleteGifts();
            GiftingManager.Instance.Check_GiftSuggestions();
            GameManager.Instance.UpdateUIForGifts();
		});


		// Check pending match request received from push notification
		if (PluginsUtils.GetPushNotificationMatchRequest())
		{
			// Send to analytics
			if (SoccerAnalyticsEvents.Instance != null)
			{
				SoccerAnalyticsEvents.Instance.OnFacebookFriendStatusFromNotification();
			}

			if (SoccerFacebook.Instance.IsLoggedIn)
			{
				// Show player request
				if(PluginsUtils.GetMatchRequestTier() > 0)
                {
					match_request data = new match_request();
					data.is_all_in = false;
					data.is_rematch = false;
					data.opponent_id = PluginsUtils.GetMatchRequestOpponentId();
					data.opponent_name = PluginsUtils.GetMatchRequestOpponentName();
					data.tier_id = PluginsUtils.GetMatchRequestTier();
					Instance.PlayWithFriendReceived(data);

					CanShowFriendRecentlyOnlineNotice = false;
				}
				else
                {
					// Show player online if its a friend
					friend_online fData = new friend_online();
					fData.user_id = PluginsUtils.GetMatchRequestOpponentId();
					if (Instance.IsFriend(fData.user_id))
					{
						friend_info friendInData = Instance.GetFriend(fData.user_id);
						fData.display_name = friendInData.display_name;
						Instance.FriendOnline(fData, false);

						CanShowFriendRecentlyOnlineNotice = false;
					}
				}
			}

			PluginsUtils.ResetPushNotificationMatchRequest();

			// After a handled push the flag is already false, so this only shows a notice when
			// neither branch applied.
			CheckForFriendRecentlyOnlineNotif();
		}
	}

    /// <summary>
    /// Sends every id in one REWARD_FACEBOOK_REFERRALS_COLLECT request.
    /// </summary>
    public void PendingRequestsSuccess(List<string> data)
    {
        req requestMessage = new req();
        requestMessage.type = soccer.req.type_enum.REWARD_FACEBOOK_REFERRALS_COLLECT;
        for (int i = 0; i < data.Count; i++)
        {
            requestMessage.reward_facebook_referrals_data.Add(data[i]);
        }

        ServerConnection.Instance.SendRequest(requestMessage, false);
    }

	public List<friend_info> GetFriendsList ()
    {
		// Returns the field itself, so callers see later changes and can modify it.
		return friendsList;
    }

	/// <summary>
	/// Replaces both collections with new empty ones; IsFriend then returns false for every id.
	/// </summary>
	public void ClearFriendsList ()
    {
		friendsList = new List<friend_info>();
		friendsListDictionary = new Dictionary<string, friend_info>();
	}

	public List<Mit_Facebook.Utils.FacebookUser> GetInvitableList()
	{
		return invitableList;
	}

	#endregion

	#region CHALLENGE_WAIT_DOWNLOAD

	/// <summary>
	/// Gets the tier from currentFriendRequestData, set just before by AcceptInviteFromFriend.
	/// Local stages reply at once. Otherwise the bundle is preloaded and the waiting popup, which
	/// also blocks CanShowPlayWithFriendsPanel, stays up while readiness is polled each frame. The
	/// limit is the "tierMaxDownloadTime" parameter (default 30 seconds), counted in unscaled time.
	/// On timeout the challenge is declined.
	/// </summary>
	IEnumerator WaitStageThenReply(soccer.match_request matchRequestData)
	{
		// The tier id was checked against tiersData when the request was received.
		TierData tierDataF = ConfigurationManager.Instance.tiersData[currentFriendRequestData.tier_id];
		if (tierDataF == null)
			yield break;
		
		//local stages theirs assets are not downloaded for packages
		if (tierDataF.package == StagePackage.Local)
		{
			SendReply();
			yield break;
		}

		float fLoadTime = 0f;

		//Preload the stage assetbundle unless it is already being downloaded
		if(!AssetBundles2.AssetBundleManager2.IsAssetBundleDownloading(DownloadsManager.kManifestName, tierDataF.stageName.ToLower()))
		{
			AssetBundles2.AssetBundleManager2.PreLoadAssetBundle(DownloadsManager.kManifestName, tierDataF.stageName.ToLower());
		}

		//Wait until the tier is ready on the device with the timeout set up
		while (!tierDataF.IsTierRedyOnDevice())
		{
			if (fLoadTime < ConfigurationManager.Instance.GetGeneralParameter("tierMaxDownloadTime", 30))
			{
				//Avoid player tapping in the middle
				if (!UIRoot.Instance.WaitingDownloadPopup.gameObject.activeInHierarchy)
					UIRoot.Instance.WaitingDownloadPopup.gameObject.SetActive(true);
				fLoadTime += Time.unscaledDeltaTime;
				yield return null;
			}
			else
			{
				if (UIRoot.Instance.WaitingDownloadPopup.gameObject.activeInHierarchy)
					UIRoot.Instance.WaitingDownloadPopup.gameObject.SetActive(false);

				DeclineInviteFromFriend(matchRequestData);
				yield break;
			}
		}

		// One extra frame passes after the tier is ready, before the popup is hidden and the reply
		// sent.
		yield return null;

		//Assets are downloaded, we can reply
		if (UIRoot.Instance.WaitingDownloadPopup.gameObject.activeInHierarchy)
			UIRoot.Instance.WaitingDownloadPopup.gameObject.SetActive(false);
		SendReply();
	}
	#endregion

	#region CHALLENGE_ACCEPT

	/// <summary>
	/// Stores the request and ends any game in progress: a bot game ends locally, an online game
	/// sends GAME_ABORT. It then disables the bot and restarts the stage-wait coroutine, so only
	/// one wait runs. The opponent id is kept for CheckIfMatchedForChallenge.
	/// </summary>
	void AcceptInviteFromFriend(soccer.match_request matchRequestData)
	{
		currentFriendRequestData = matchRequestData;

		//send event to leave or abort the current game
		if (ServerConnection.Instance.CurrentState == ClientState.Playing)
		{
			//send abort event
			SoccerAnalyticsEvents.Instance.OnMatchAborted();
			if (GameManager.BotEnabled)
				GameManager.Instance.EndGameplay(false);
			else
			{
				req abortMsg = new req();
				abortMsg.type = soccer.req.type_enum.GAME_ABORT;
				// GameManager.BotEnabled is false in this branch, so that value is what gets
				// passed.
				ServerConnection.Instance.SendRequest(abortMsg, GameManager.BotEnabled);
			}
		}

		GameManager.BotEnabled = false;

		//Wait for the stage assetbundle before replying
		if (waitStageCo != null)
			StopCoroutine(waitStageCo);
		waitStageCo = StartCoroutine(WaitStageThenReply(matchRequestData));

		acceptInviteFromOpponentId = matchRequestData.opponent_id;
	}

	public void OnBackFromMatchMaking()
	{
		backFromMatchMakingTimer = TimeManager.time;
	}

	string acceptInviteFromOpponentId = null;

	/// <summary>
	/// Re-arms ChallengeActive when a match with the accepted opponent arrives within 2 seconds
	/// plus the estimated round trip after leaving matchmaking. For example, a 0.3-second round
	/// trip gives a 2.3-second window.
	/// </summary>
	public void CheckIfMatchedForChallenge(string oppId)
	{
		if ((TimeManager.time - backFromMatchMakingTimer) < 2 + ServerConnection.Instance.GetConnectionRTTEstimation()
			&& oppId.Equals(acceptInviteFromOpponentId) && !ChallengeActive)
		{
			ChallengeActive = true;
		}
	}

	Coroutine waitStageCo = null;

	/// <summary>
	/// Leaves career mode and remembers it, then sends REPLY_MATCH copying tier and opponent from
	/// the accepted request. It sets up the matchmaking stage, closes popups and panels, and starts
	/// gameplay. The QuitFromMatchMaking timeout uses GetMaxWaitingForMatching;
	/// OnMatchAcceptedOrDeclined or OnConnectionLost stop it.
	/// </summary>
	private void SendReply()
	{
		UIMatchMakingPage.BackToCareer = GameManager.isInCareerMode;
		if (GameManager.isInCareerMode)
		{
			UIRoot.Instance.Career3DPage.backButtonPressed = true;
			GameManager.wasInCareerModeBefore = true;
			GameManager.isInCareerMode = false;
		}

		soccer.match_request reply = new soccer.match_request();
		reply.is_all_in = false;
		reply.is_rematch = false;
		reply.tier_id = currentFriendRequestData.tier_id;
		reply.opponent_id = currentFriendRequestData.opponent_id;
		reply.opponent_name = currentFriendRequestData.opponent_name;

		// Create
		soccer.req replyMessage = new soccer.req();
		replyMessage.type = soccer.req.type_enum.REPLY_MATCH;
		replyMessage.match_request_data = reply;

		// Send
		ServerConnection.Instance.SendRequest(replyMessage);

		GameManager.BotEnabled = false;
		GameManager.Instance.CurrentTierId = currentFriendRequestData.tier_id;

		UIManager.Instance.PopPopup();
		UIRoot.Instance.RemoveAllPanelsForChallenge();

		TierData tierData = ConfigurationManager.Instance.tiersData[GameManager.Instance.CurrentTierId];
		UIMatchMakingPage.StageToLoad = tierData.stageName;
		UIMatchMakingPage.StageIsExternal = (tierData.package != StagePackage.Local);
		ChallengeActive = true;

		GameManager.Instance.StartGameplay(tierData, GameManager.Instance.CurrentTierId);

		//Take into account server delay for the connection (Load stage with data when we are sending)
		if(watingForMatching_coroutine != null)
		{
			// Stops any earlier timeout, so only one runs.
			StopCoroutine(watingForMatching_coroutine);
		}
		
		watingForMatching_coroutine = StartCoroutine(QuitFromMatchMaking(ConfigurationManager.Instance.GetMaxWaitingForMatching()));
	}

	public void OnConnectionLost()
	{
		// Stops only the timeout coroutine; ChallengeActive is left as it is.
		if (watingForMatching_coroutine != null)
		{
			StopCoroutine(watingForMatching_coroutine);
		}
	}

	public void OnMatchAcceptedOrDeclined()
	{
		if(watingForMatching_coroutine != null)
        {
			StopCoroutine(watingForMatching_coroutine);
        }
	}

	/// <summary>
	/// Defaults to the accepted request and returns if there is none. It stops the matchmaking
	/// timeout and sends DECLINE_MATCH_REQUEST. Used as the queued DeclineCallback, on download
	/// timeout, and on matchmaking timeout.
	/// </summary>
	public void DeclineInviteFromFriend(soccer.match_request matchRequestData = null)
	{
		if (matchRequestData == null)
			matchRequestData = currentFriendRequestData;

        if (matchRequestData == null)
		{
			return;
		}

		if (watingForMatching_coroutine != null)
		{
			StopCoroutine(watingForMatching_coroutine);
		}

		// The request
		soccer.decline_match_request reply = new soccer.decline_match_request();
		reply.opponent_id = matchRequestData.opponent_id;
		reply.is_rematch = false;

		// Create
		soccer.req replyMessage = new soccer.req();
		replyMessage.type = soccer.req.type_enum.DECLINE_MATCH_REQUEST;
		replyMessage.decline_match_request_data = reply;

		// Send
		ServerConnection.Instance.SendRequest(replyMessage);
	}

	/// <summary>
	/// WaitForSeconds counts scaled time. After the wait, the challenge is declined only if still
	/// active. The error feedback, leaving the queue to MainPage and the time_out analytics run
	/// either way.
	/// </summary>
	IEnumerator QuitFromMatchMaking(float timeout)
	{

		yield return new WaitForSeconds(timeout);

		if (Instance.ChallengeActive)
		{
			Instance.DeclineInviteFromFriend();
			Instance.ChallengeActive = false;
		}

		string errorMessage = LocalizationManager.Instance.GetLocaleString("feedback_no_opponents_available");

		UIRoot.Instance.ShowFeedbackNegativeMessage(errorMessage);		

		ServerConnection.Instance.SendQuitGameFromMatchMaking();
		ServerConnection.Instance.LeaveGameQueue("MainPage", false);

		//Analytics matchmaking cancel time_out
		if (SoccerAnalyticsEvents.Instance != null)
		{
			SoccerAnalyticsEvents.Instance.OnMatchMakingEnd("time_out", string.Empty);
		}
	}

	#endregion
}
