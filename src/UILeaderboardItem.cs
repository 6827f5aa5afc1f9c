/*
 * Displays one leaderboard row, either as a plain ranked entry or, when set up as a friend, with
 * online status and challenge buttons. Setup is the entry point: it runs Init once, resolves
 * friend info, switches the layout groups, shows the rank badge through SetRank and fills the
 * name, level, rank title and winnings texts. The avatar is fetched separately by RetrieveData,
 * which acts only when Setup found the row now shows a different user; the sprite cache reports
 * back to OnAvatarReceived or OnAvatarFailedReceived, and the failure path re-requests up to a
 * fixed attempt limit. When a friend cannot be challenged yet, a timestamp is kept and Update
 * polls about once a second until the challenge button can be re-enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using soccer;
using DALTETEC.Core;

public class UILeaderboardItem : MonoBehaviour
{
	public Image bg2Image;
	
	// Important ranks (from 1 to 3)
	public GameObject importantRankGo;
	public Text tfImportantRank;
	public Image importantRankImage;
	
	// Medium ranks
	public GameObject mediumRankGo;
	public Text tfMediumRank;

	// Normal ranks
	public GameObject normalRankGo;
	public Text tfNormalRank;

	
	// -- Avatar & other stuff --
	public GameObject avatarGo;
	public Image avatarImage;
	public Text tfUserName;
	public Image userFlag;
	public Text tfExpStarsValue;
	public Text tfRankName;
	public Text tfTotalWinning;

	// -- Friends only fields --
	public Text tfOnlineStatus;
	public Text tfRecentlyOnlineStatus;
	// -- Triple lines fields --
	public Text tfUserNameTripleLine;
	public Text tfExpStarsValueTripleLine;
	public Text tfRankNameTripleLine;
	public Text tfTotalWinningTripleLine;
	public Button bt;

	// -- Online --
	public GameObject onlineStatusGroup;

	// -- Recently online --
	public GameObject recentlyOnlineStatusGroup;

	// -- Groups --
	public GameObject rankGroup;
	public GameObject rankBG;
	public GameObject rankImportantBG;
	public GameObject tripleLinesGroup;
	public GameObject doubleLinesGroup;
	public GameObject winningsRightGroup;
	public GameObject challengeBtnsGroup;
	public Button btChallenge;
	public Button btChallengeNotChallengeable;
	public Text tfChallenge;
	public Text tfChallengeNotChallengeable;
	
	public RectTransform contentRootRectTransform;

	/// <summary>
	/// SetRank indexes this by rank minus one, so it needs a sprite for each of ranks 1 to 3.
	/// </summary>
	public Sprite[] ranksSprites;
	public Sprite userBG;
	public Sprite defaultBG;
	
	[HideInInspector]
	public leaderboard_entry leaderboardEntry;
	private bool isPlayer = false;
	/// <summary>
	/// Setup raises this only for non-player rows whose user or Facebook id differs from the last
	/// one shown, and RetrieveData clears it. A reused row that shows the same user again keeps its
	/// avatar and makes no new request.
	/// </summary>
	private bool mustRequestAvatar = false;
	private string avatarUrl;
	/// <summary>
	/// These ids remember the user last shown and start empty, so the first Setup with a non-empty
	/// id counts as a change of user.
	/// </summary>
	private string userId = string.Empty;
	private string facebookId = string.Empty;
	
	private friend_info friendInfo;
	/// <summary>
	/// Returns null when the row was not set up as a friend or the entry was not found among the
	/// friends.
	/// </summary>
	public friend_info ItemFriendInfo()
	{
		return friendInfo;
	}

	/// <summary>
	/// Holds the time of the last challenge-availability check. Update polls only while it is above
	/// zero, so -1 means no polling.
	/// </summary>
	private float updateCanInteractWithFriendTimer = -1.0f;
	
	/// <summary>
	/// The name label's original left offset. Each layout change is computed from this base so that
	/// repeated setups don't keep shifting the label.
	/// </summary>
	private float userNameOffsetMinX;

	private bool initialized = false;

	/// <summary>
	/// Must read the offset before any Setup moves the label, which is why Setup calls it once
	/// behind the initialized flag.
	/// </summary>
	private void Init()
	{
		// We store the default position value here
		userNameOffsetMinX = tfUserName.GetComponent<RectTransform>().offsetMin.x;

		initialized = true;
	}
	
	/// <summary>
	/// Refreshes a friend row with new status data. It mirrors the friend branch of Setup but picks
	/// the online text from is_online, and it leaves the rank badge, texts and avatar untouched.
	/// </summary>
	public void UpdateFriendStatus(friend_info statusInfo)
	{
		friendInfo = statusInfo;

		if (onlineStatusGroup != null)
		{
			onlineStatusGroup.SetActive(friendInfo.is_online);
		}
		if (recentlyOnlineStatusGroup != null)
		{
			recentlyOnlineStatusGroup.SetActive(PlayWithFriendsManager.Instance.WasFriendRecentlyOnline(friendInfo.user_id));
		}
		
		rankGroup.SetActive(leaderboardEntry.rank != 0);
		// Follows rankGroup's activity in the hierarchy, so it also turns off when a parent of the
		// rank group is inactive.
		rankBG.SetActive(rankGroup.activeInHierarchy);
		tripleLinesGroup.SetActive(leaderboardEntry.rank != 0);
		// Exactly one layout is shown: triple lines for a ranked friend, double lines when the
		// rank is 0.
		doubleLinesGroup.SetActive(!tripleLinesGroup.activeSelf);
		winningsRightGroup.SetActive(false);
		challengeBtnsGroup.SetActive(friendInfo != null);
		if (tfOnlineStatus != null)
		{
			tfOnlineStatus.text = LocalizationManager.Instance.GetLocaleString(friendInfo.is_online ? "friend_online" : "friend_offline");
		}
		if (challengeBtnsGroup.activeSelf)
		{
			bool canChallenge = false;
			btChallenge.gameObject.SetActive(friendInfo.challengeable);
			btChallengeNotChallengeable.gameObject.SetActive(!friendInfo.challengeable);
			// An empty user_id leaves canChallenge false, so the challenge button stays
			// non-interactive.
			if (friendInfo.user_id != string.Empty)
			{
				canChallenge = PlayWithFriendsManager.Instance.CanInteractWithFriend(friendInfo.user_id);
			}
			btChallenge.interactable = canChallenge;
			tfChallenge.text = canChallenge ? LocalizationManager.Instance.GetLocaleString("friends_challenge") : LocalizationManager.Instance.GetLocaleString("friends_button_sent");
			tfChallengeNotChallengeable.text = LocalizationManager.Instance.GetLocaleString("friends_challenge");	// Since it's not challengeable, we don't need to indicate that you have sent a request
			if (!canChallenge)
			{
				// Starting the timer lets Update re-enable the button once CanInteractWithFriend
				// turns true.
				updateCanInteractWithFriendTimer = TimeManager.time;
			}
			// If this friend is the game manager's current challenge target but cannot be
			// challenged now, that pending target is cleared.
			if (!canChallenge && GameManager.Instance.ChallengingFriendInfo != null && GameManager.Instance.ChallengingFriendInfo.user_id == friendInfo.user_id)
			{
				GameManager.Instance.ChallengingFriendInfo = null;
			}
		}
	}
	
	public void Setup(leaderboard_entry _leaderboardEntry, bool _isPlayer, bool setupAsFriend)
	{
		if (!initialized)
		{
			Init();
		}
		
		leaderboardEntry = _leaderboardEntry;
		// Both resets matter for reused rows: neither the previous friend's info nor a running
		// availability poll should carry over.
		friendInfo = null;	// Start clear and set up later from setup-friend
		updateCanInteractWithFriendTimer = -1.0f;

		rankImportantBG.SetActive(false);
	
		if (setupAsFriend)
		{
			// Friends are looked up by user_id when one is present and by facebook_id otherwise.
			if (leaderboardEntry.user_id != string.Empty)
			{
				if (PlayWithFriendsManager.Instance.IsFriend(leaderboardEntry.user_id))
				{
					friendInfo = PlayWithFriendsManager.Instance.GetFriend(leaderboardEntry.user_id);
				}
			}
			else
			{
				if (PlayWithFriendsManager.Instance.IsFriend(leaderboardEntry.facebook_id))
				{
					friendInfo = PlayWithFriendsManager.Instance.GetFriend(leaderboardEntry.facebook_id);
				}
			}
		}
		
		// Friends without a server user id get no click button. For every other row the button's
		// visibility follows the static CLICKABLE flag.
		if (friendInfo != null && friendInfo.user_id == string.Empty )
		{
			bt.gameObject.SetActive(false);
		}
		else if (CLICKABLE&& !bt.gameObject.activeSelf)
		{
			bt.gameObject.SetActive(true);
		}
		else if (bt.gameObject.activeSelf && !CLICKABLE)
		{
			bt.gameObject.SetActive(false);
		}
		
		this.isPlayer = _isPlayer;
		
		this.bg2Image.sprite = this.isPlayer ? this.userBG : this.defaultBG;
		this.bg2Image.color = Color.white;
		
		// Non-friend rows always use the same layout: rank shown, double lines and winnings on the
		// right, with no status or challenge controls.
		if (!setupAsFriend)
		{
			
			if (onlineStatusGroup != null)
			{
				onlineStatusGroup.SetActive(false);
			}
			if (recentlyOnlineStatusGroup != null)
			{
				recentlyOnlineStatusGroup.SetActive(false);
			}
			rankGroup.SetActive(true);
			rankBG.SetActive(true);
			rankImportantBG.SetActive(false);
			tripleLinesGroup.SetActive(false);
			doubleLinesGroup.SetActive(true);
			winningsRightGroup.SetActive(true);
			challengeBtnsGroup.SetActive(false);
		}
		else
		{
			// For friend rows the rank decides the layout; a rank of 0 gives double lines and no
			// rank badge.
			rankGroup.SetActive(leaderboardEntry.rank != 0);
			rankBG.SetActive(leaderboardEntry.rank != 0);
			tripleLinesGroup.SetActive(leaderboardEntry.rank != 0);
			doubleLinesGroup.SetActive(!tripleLinesGroup.activeSelf);
			winningsRightGroup.SetActive(false);
			challengeBtnsGroup.SetActive(friendInfo != null);
			if (tfOnlineStatus != null)
			{
				// Both status labels get fixed texts here; only the active state of their groups
				// decides which one is visible.
				tfOnlineStatus.text = LocalizationManager.Instance.GetLocaleString("friend_online");
			}
			if (tfRecentlyOnlineStatus != null)
			{
				tfRecentlyOnlineStatus.text = LocalizationManager.Instance.GetLocaleString("friend_recently_online");
			}
			if (challengeBtnsGroup.activeSelf)
			{
				bool canChallenge = false;
				
				if (onlineStatusGroup != null)
				{
					onlineStatusGroup.SetActive(friendInfo.is_online);
				}
				if (recentlyOnlineStatusGroup != null)
				{
					recentlyOnlineStatusGroup.SetActive(PlayWithFriendsManager.Instance.WasFriendRecentlyOnline(friendInfo.user_id));
				}
				btChallenge.gameObject.SetActive(friendInfo.challengeable);
				btChallengeNotChallengeable.gameObject.SetActive(!friendInfo.challengeable);
				if (friendInfo.user_id != string.Empty)
				{
					canChallenge = PlayWithFriendsManager.Instance.CanInteractWithFriend(friendInfo.user_id);
				}
				btChallenge.interactable = canChallenge;
				tfChallenge.text = canChallenge ? LocalizationManager.Instance.GetLocaleString("friends_challenge") : LocalizationManager.Instance.GetLocaleString("friends_button_sent");
				tfChallengeNotChallengeable.text = LocalizationManager.Instance.GetLocaleString("friends_challenge");	// Since it's not challengeable, we don't need to indicate that you have sent a request
				if (!canChallenge)
				{
					updateCanInteractWithFriendTimer = TimeManager.time;
				}
				if (!canChallenge && GameManager.Instance.ChallengingFriendInfo != null && GameManager.Instance.ChallengingFriendInfo.user_id == friendInfo.user_id)
				{
					GameManager.Instance.ChallengingFriendInfo = null;
				}
			}
		}
		
		// SetRank runs only when the rank group is showing, which excludes friend rows with rank
		// 0.
		if (rankGroup.activeSelf)
		{
			SetRank((int)leaderboardEntry.rank);
		}
		
		// Guest names are kept whole. Other names are cut before the last occurrence of the
		// configured limit characters.
		if (leaderboardEntry.display_name.StartsWith(ServerConnection.Instance.guestPrefix) == false)
		{
			string limitCharacters = ConfigurationManager.Instance.GetUsernameLimitCharacters();
			leaderboardEntry.display_name = GameUtils.GetSubstringBeforeLastOcurrenceOf(leaderboardEntry.display_name, limitCharacters);
		}
		
		if (this.isPlayer)
		{
			this.mustRequestAvatar = false;

			if (PlayerData.Instance.avatarReceived)
			{
				this.avatarImage.sprite = PlayerData.Instance.userData.avatar;
			}
			else
			{
				this.avatarImage.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
			}
		}
		else
		{
			// For example, when a row that showed user A is reused for user B, the default avatar
			// is shown and a request is flagged. Setting it up again for A keeps the current
			// sprite.
			if (this.userId != leaderboardEntry.user_id || this.facebookId != leaderboardEntry.facebook_id)
			{
				this.avatarImage.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
				this.mustRequestAvatar = true;
			}
		}
		
		this.userId = leaderboardEntry.user_id;
		this.facebookId = leaderboardEntry.facebook_id;
		
		// The player's own row uses the local level; other rows use the level returned by
		// LevelPerceptionManager for that user.
		string lvl = this.isPlayer ? PlayerData.Instance.userData.level.ToString() : Manager<LevelPerceptionManager>.Get().GetVisiblePlayerLevel(leaderboardEntry.user_id, leaderboardEntry.level).ToString();
		string rank = this.isPlayer ? ConfigurationManager.Instance.GetUserRank(PlayerData.Instance.userData.level) : ConfigurationManager.Instance.GetUserRank(leaderboardEntry.level);
		// For example, 1234567 goes through FormatGroupSeparator. 25000000 goes through
		// FormatGroupSeparatorMK("F2"), and any comma in the result is then turned into a dot.
		string winnings = leaderboardEntry.winnings < 9999999 ? leaderboardEntry.winnings.FormatGroupSeparator() : leaderboardEntry.winnings.FormatGroupSeparatorMK("F2");
		if (leaderboardEntry.winnings >= 10000000)
		{
			winnings = winnings.Replace(',', '.');
		}
		
		if (doubleLinesGroup.activeSelf)
		{
			RectTransform rectTransform = tfUserName.GetComponent<RectTransform>();
			
			// With a country code, the flag is shown and the name label returns to its stored
			// offset. Without one, the flag is hidden and the label's left edge moves 50 units
			// left of that same base.
			if (!string.IsNullOrEmpty(leaderboardEntry.country_code))
			{
				rectTransform.offsetMin = new Vector2(userNameOffsetMinX, rectTransform.offsetMin.y);
				SetupFlagImage(Manager<UIData>.Get().GetCountryFlagSprite(leaderboardEntry.country_code));
			}
			else
			{
				userFlag.gameObject.SetActive(false);
				rectTransform.offsetMin = new Vector2(userNameOffsetMinX - 50, rectTransform.offsetMin.y);
			}

			tfUserName.text = leaderboardEntry.display_name;
			// The player's name is white; every other name uses the RGB 65, 221, 115 tint.
			tfUserName.color = this.isPlayer ? Color.white : new Color(65/255.0F, 221/255.0F, 115/255.0F, 1);
			tfExpStarsValue.text = lvl;
			tfRankName.text = rank;
			tfTotalWinning.text = winnings;
		}
		else if (tripleLinesGroup.activeSelf)
		{
			tfUserNameTripleLine.text = leaderboardEntry.display_name;
			tfUserNameTripleLine.color = this.isPlayer ? Color.white : new Color(65/255.0F, 221/255.0F, 115/255.0F, 1);
			tfExpStarsValueTripleLine.text = lvl;
			tfRankNameTripleLine.text = rank;
			tfTotalWinningTripleLine.text = winnings;
		}
	}
	
	/// <summary>
	/// Rows are reused, so the avatar scale is first reset to 1.15, and only ranks above 100 shrink
	/// it to 1.1. Rank 2 shows ranksSprites[1] with the important background, 57 shows "57" in the
	/// medium label, and 250 shows "250" in the normal label.
	/// </summary>
	public void SetRank(int rank)
	{
		this.avatarGo.transform.localScale = Vector3.one * 1.15f; // revert from the last item
		
		if ( rank <= 3 )
		{
			this.importantRankGo.SetActive(true);
			this.rankImportantBG.SetActive(true);
			this.normalRankGo.SetActive(false);
			this.mediumRankGo.SetActive(false);
			
			this.importantRankImage.sprite = this.ranksSprites[rank - 1];
		}
		else if ( rank <= 100 )
		{
			this.importantRankGo.SetActive(false);
			this.rankImportantBG.SetActive(false);
			this.normalRankGo.SetActive(false);
			this.mediumRankGo.SetActive(true);
			
			this.tfMediumRank.text = rank.ToString();
		}
		else
		{
			this.avatarGo.transform.localScale = Vector3.one * 1.1f;
			this.rankImportantBG.SetActive(false);
			this.importantRankGo.SetActive(false);
			this.mediumRankGo.SetActive(false);
			this.normalRankGo.SetActive(true);
			
			this.tfNormalRank.text = (rank <= 100 ? "#" : string.Empty) + rank.ToString();
		}
	}
	
	/// <summary>
	/// Hides only the important and normal rank objects; the medium rank object keeps its state.
	/// </summary>
	public void HideRank()
	{
		this.importantRankGo.SetActive(false);
		this.normalRankGo.SetActive(false);
	}
	
	public void HideWinningsGroup()
	{
		if (winningsRightGroup != null)
		{
			this.winningsRightGroup.SetActive(false);
		}
	}
	
	private int avatarFailReceivedAttempts;
	private int avatarFailReceivedMaxAttempts = 7;

	/// <summary>
	/// Guest entries with a user id use the default avatar URL in the permanent cache category.
	/// Entries without a user id use the Facebook Graph picture URL at size 128. A null result from
	/// the cache puts the default avatar in place.
	/// </summary>
	public void RetrieveData()
	{
		if (mustRequestAvatar == false)
		{
			return;
		}

		// Resetting the counter gives each fresh request the full set of retries in
		// OnAvatarFailedReceived.
		avatarFailReceivedAttempts = 0;
		string category = SpriteCacheManager.TEMPORARY_CATEGORY;
		if (leaderboardEntry.user_id != string.Empty)
		{
			avatarUrl = ServerConnection.Instance.GetAvatarUrl(leaderboardEntry.user_id, ServerConnection.AvatarUrlSizeTier.Small);
			if (leaderboardEntry.display_name.StartsWith(ServerConnection.Instance.guestPrefix))
			{
				avatarUrl = ServerConnection.Instance.GetDefaultAvatarUrl();
				category = SpriteCacheManager.PERMANENT_CATEGORY;
			}
		}
		else
		{
			avatarUrl = Mit_Facebook.Utils.FacebookUtil.GetGraphApiPictureUrl(leaderboardEntry.facebook_id, 128);
		}

		Sprite spr = SpriteCacheManager.Instance.GetSpriteFromCache(avatarUrl, category, OnAvatarReceived, OnAvatarFailedReceived);

		if (spr == null)
		{
			this.avatarImage.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
		}

		// Clearing the flag stops repeated calls from issuing the same request again.
		this.mustRequestAvatar = false;
	}

	public void SetAvatar(Sprite sprite)
	{
		this.avatarImage.sprite = sprite;
	}
	
	private void OnPlayerAvatarReceived()
	{
		if (this.isPlayer)
		{
			this.avatarImage.sprite = PlayerData.Instance.userData.avatar;
		}
	}
	
	private void SetupFlagImage(Sprite sprite)
	{
		this.userFlag.gameObject.SetActive(true);
		this.userFlag.sprite = sprite;
	}
	
	/// <summary>
	/// Replies are ignored for the player's row and for any URL other than the current avatarUrl.
	/// This stops a late answer meant for a previous user of a reused row from replacing the
	/// avatar.
	/// </summary>
	private void OnAvatarReceived(Sprite avatarSprite, string requestedUrl)
	{
		if (this.isPlayer)
		{
			return;
		}

		if (avatarUrl != requestedUrl)
		{
			return;
		}

		avatarFailReceivedAttempts = 0;
		this.avatarImage.sprite = avatarSprite;
	}

	/// <summary>
	/// Each failure is counted. The seventh failure sets the default avatar and stops, so there are
	/// at most seven requests: the first one plus six retries. Each retry rebuilds the URL from the
	/// current entry and passes this method again as its failure callback.
	/// </summary>
	private void OnAvatarFailedReceived(string requestedUrl)
	{
		avatarFailReceivedAttempts++;
		if (avatarFailReceivedAttempts >= avatarFailReceivedMaxAttempts)
		{
			this.avatarImage.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
			return;
		}
		string category = SpriteCacheManager.TEMPORARY_CATEGORY;
		if (leaderboardEntry.user_id != string.Empty)
		{
			avatarUrl = ServerConnection.Instance.GetAvatarUrl(leaderboardEntry.user_id, ServerConnection.AvatarUrlSizeTier.Small);
			if (leaderboardEntry.display_name.StartsWith(ServerConnection.Instance.guestPrefix))
			{
				avatarUrl = ServerConnection.Instance.GetDefaultAvatarUrl();
				category = SpriteCacheManager.PERMANENT_CATEGORY;
			}
		}
		else
		{
			avatarUrl = Mit_Facebook.Utils.FacebookUtil.GetGraphApiPictureUrl(leaderboardEntry.facebook_id, 128);
		}
		
		Sprite spr = SpriteCacheManager.Instance.GetSpriteFromCache(avatarUrl, category, OnAvatarReceived, OnAvatarFailedReceived);
		
		if (spr == null)
		{
			this.avatarImage.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
		}
	}

	/// <summary>
	/// This flag is static and shared by every row. Setup reads it, so a change takes effect only
	/// on each row's next Setup.
	/// </summary>
	public static bool CLICKABLE = true;

	/// <summary>
	/// The user info panel opens only when the device has connectivity and the server connection
	/// can send. Otherwise the game manager's network handler runs instead.
	/// </summary>
	public void Signal_OnClickRelease()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable || !ServerConnection.Instance.CanSendRequest())
		{
			// Internet lost
			GameManager.Instance.OnNetworkNotReachable();
			return;
		}
		
		GameAudioManager.Instance.PlaySound("click", false);
		UIRoot.Instance.ShowUserInfoPanel(leaderboardEntry.user_id);
	}
	
	/// <summary>
	/// A non-challengeable friend gets a feedback message before any network check. Otherwise the
	/// challenge target is stored, the challenge page's back target is set to the leaderboard
	/// popup, and the game navigates to that page and pops the current popup.
	/// </summary>
	public void Signal_OnChallengeRelease()
	{
		GameAudioManager.Instance.PlaySound("click", false);
		
		if (!friendInfo.challengeable)
		{
			UIRoot.Instance.ShowFeedbackMessage(LocalizationManager.Instance.GetLocaleString("friend_not_challengeable_title"), LocalizationManager.Instance.GetLocaleString("friend_not_challengeable_descr"), 0.58f, null);
			return;
		}
		if (Application.internetReachability == NetworkReachability.NotReachable || !ServerConnection.Instance.CanSendRequest())
		{
			// Internet lost
			GameManager.Instance.OnNetworkNotReachable();
			return;
		}
		
		GameManager.Instance.ChallengingFromOnlineNotif = false;
		GameManager.Instance.ChallengingFriendInfo = friendInfo;
		UIChallengeTiersPage.backTo = "LeaderboardPopup";
		GameManager.Instance.OnChangingToPage("ChallengeTiersPage", false);
		UIManager.Instance.GoToPage("ChallengeTiersPage");
		Manager<UIManager>.Get().PopPopup();
	}
	
	/// <summary>
	/// Falls back to the stored userId when there is no friend info or its user_id is null.
	/// </summary>
	public void Signal_OnFriendRelease()
	{
		if (friendInfo != null && friendInfo.user_id != null)
		{
			UIRoot.Instance.ShowUserInfoPanel(friendInfo.user_id);
		}
		else
		{
			UIRoot.Instance.ShowUserInfoPanel(userId);
		}
	}
	
	/// <summary>
	/// Polls at most once a second. For example, with the timer set at 10.0, the check runs once
	/// time exceeds 11.0; if the friend still can't be challenged, the timer moves to that time and
	/// polling goes on. Success sets -1, which ends the polling.
	/// </summary>
	private void Update()
	{
		if (updateCanInteractWithFriendTimer > 0.0f)
		{
			if ((TimeManager.time - updateCanInteractWithFriendTimer) > 1.0f)
			{
				updateCanInteractWithFriendTimer = TimeManager.time;
				bool canChallenge = PlayWithFriendsManager.Instance.CanInteractWithFriend(friendInfo.user_id);
				if (canChallenge)
				{
					btChallenge.interactable = true;
					tfChallenge.text = LocalizationManager.Instance.GetLocaleString("friends_challenge");
					updateCanInteractWithFriendTimer = -1;
				}
			}
		}
	}
}
