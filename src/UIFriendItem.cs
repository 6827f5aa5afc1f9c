/*
 * Renders one row of a friends list in one of three modes, which Setup picks from the friend data:
 * a banner inviting new friends, a social-network user who can be invited, or a game friend with
 * online status, stats, and challenge and gift buttons. Avatars come through the sprite cache with
 * success and failure callbacks. A failure schedules a retry with a growing delay that Update
 * counts down. Counters shared by every row stop new avatar requests once ten have failed with
 * none succeeding. When an invite or challenge is blocked, Update polls about once a second until
 * the friend can be interacted with again, then restores the button.
 */
using System;
using soccer;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DALTETEC.Core;
using Mit_Facebook.Utils;


public class UIFriendItem : MonoBehaviour
{
	private static FacebookUser lastInviteFbUser;
		
	public Button bt;
	public Image bgImage;
	public GameObject avatarRoot;
	public GameObject friendGo;
	public GameObject fbSpamGo;
	public GameObject fbUserGo;
	public GameObject giftButtonGo;
	public Image giftInactiveBg;
	public Image giftActiveBg;
	public Image giftIcon;		
	public Image avatarImage;
	public Image avatarStroke;
	public Text tfUserName;
	public Text tfExpStarsValue;
	public Text tfRankName;
	public Text tfTotalWinning;
	public Text tfOnlineStatus;
	public Text tfRecentlyOnlineStatus;
	public GameObject cashIco;
	public GameObject onlineStatusObj;
	public GameObject recentlyOnlineStatusObj;
	public Image flagIcon;
	public Text tfFbSpamLabel1;
	public Text tfFbSpamLabel2;
	public Text tfFbUserName;
	public Text tfFbUserInviteReward;
	public Button btChallenge;
	public Button btChallengeNotChallengeable;
	public Button btInvite;
	public Text tfChallenge;
	public Text tfChallengeNotChallengeable;
	public Text tfInvite;
	
	/// <summary>
	/// Filled by Setup, and its friendInfo part is replaced by UpdateStatus; NonSerialized keeps
	/// Unity from saving it with the prefab or scene.
	/// </summary>
	[NonSerialized]
	public FriendsData.UIFriendData friendData = default;
	
	/// <summary>
	/// Shared by every row: each avatar callback bumps one of these counters, even when the
	/// callback is stale for the row that receives it.
	/// </summary>
	private static int failedRequests = 0;
	private static int succededRequests = 0;
	
	/// <summary>
	/// True once at least ten avatar requests have failed with no success since the last reset. For
	/// example, 10 failures and 0 successes blocks requests, while 50 failures and 1 success does
	/// not. While this is true, Setup and RetryAvatarRequest show the default avatar instead of
	/// asking the cache.
	/// </summary>
	private static bool RequestsAreCompromized()
	{
		return failedRequests >= 10 && succededRequests == 0;
	}
	
	/// <summary>
	/// Clears both shared counters, which lets every row request avatars again.
	/// </summary>
	public static void ResetCompromizeCount()
	{
		failedRequests = 0;;
		succededRequests = 0;
	}
	
	/// <summary>
	/// Id of the user whose avatar this row last loaded: a game user id, a facebook_id, or a social
	/// user's Id. Setup compares it so that setting up the same user again skips the avatar fetch,
	/// and Signal_OnClickRelease opens the user-info panel with it.
	/// </summary>
	private string userId = String.Empty;
	/// <summary>
	/// URL of the latest avatar request. Callbacks carrying any other URL are stale and are
	/// ignored, and RetryAvatarRequest reissues this URL.
	/// </summary>
	private string avatarUrl;
	private int avatarFailReceivedAttempts;
	/// <summary>
	/// TimeManager.time of the last can-interact check, or -1 when nothing needs polling; a
	/// positive value makes Update recheck about once a second.
	/// </summary>
	private float updateCanInteractWithFriendTimer = -1;
	private int avatarFailReceivedMaxAttempts = 3;
	/// <summary>
	/// Seconds left before the next avatar retry, or -1 when no retry is pending.
	/// </summary>
	private float retryAvatarTimer = -1;
	
	/// <summary>
	/// Tints are written as 0–255 channel values divided into Unity's 0–1 range; only the two
	/// online colors are public statics.
	/// </summary>
	private static Color friendBgColor = new Color(14f/255f, 23f/255f, 20f/255f,1);
	public static Color friendOnlineBgColor = new Color(1f/255f, 135f/255f, 66f/255f,1);
	public static Color avatarStrokeOnlineColor = new Color(62f/255f, 171f/255f, 52f/255f,1);
	private static Color fbBgColor = new Color(14f/255f, 23f/255f, 20f/255f,1);
	private static Color fbSpamBgColor = new Color(14f/255f, 81f/255f, 162f/255f,1);
	
	/// <summary>
	/// Resets the per-row timers and the avatar retry count, then fills the row for the first mode
	/// that matches, checked in order: banner, then social user, then game friend. Data that
	/// matches none of them leaves the mode-specific objects as they were. UpdateStatus calls this
	/// again to refresh the row.
	/// </summary>
	public void Setup(FriendsData.UIFriendData _friendData)
	{
		retryAvatarTimer = -1;
		giftButtonGo.SetActive(false);
		this.friendData = _friendData;
		
		if(this.onlineStatusObj != null)
		{
			this.onlineStatusObj.SetActive(false);
		}
		if(recentlyOnlineStatusObj)
		{
			recentlyOnlineStatusObj.SetActive(false);
		}
		// The row-wide click button is hidden for the banner, for social users and for friends who
		// can't be challenged. Otherwise it follows UILeaderboardItem.CLICKABLE, and it is toggled
		// only when its state differs.
		if(this.friendData.isFbSpamInvite || this.friendData.facebookUser != null || (this.friendData.friendInfo!=null && !this.friendData.friendInfo.challengeable))
		{
			this.bt.gameObject.SetActive(false);
		}
		else if(UILeaderboardItem.CLICKABLE && this.bt.gameObject.activeSelf == false)
		{ 
			this.bt.gameObject.SetActive(true);
		}
		else if(this.bt.gameObject.activeSelf == true && UILeaderboardItem.CLICKABLE == false)
		{
			this.bt.gameObject.SetActive(false);
		}
		updateCanInteractWithFriendTimer = -1;
		
		avatarFailReceivedAttempts = 0;
	
		if(this.friendData.isFbSpamInvite)
		{
			// Scans the invitable users and stops at the first one whose Name passes
			// CanInteractWithFriend.
			List<FacebookUser> list =PlayWithFriendsManager.Instance.GetInvitableList();
			int count = list.Count;
			
			bool canViteSomeone = false;
			for ( int i = 0; i < count; i++ )
			{
				if(PlayWithFriendsManager.Instance.CanInteractWithFriend(list[i].Name))
				{
					canViteSomeone = true;
					break;
				}	
			}
			
			this.bgImage.color = fbSpamBgColor;
			this.friendGo.SetActive(false);
			this.fbSpamGo.SetActive(true);	
			this.fbUserGo.SetActive(false);
			this.avatarRoot.SetActive(false);
			btChallenge.gameObject.SetActive(false);
			btChallengeNotChallengeable.gameObject.SetActive(false);
			btInvite.gameObject.SetActive(true);
			btInvite.interactable = true;
			this.tfInvite.text = LocalizationManager.Instance.GetLocaleString("friends_invite");
			string textValue = LocalizationManager.Instance.GetLocaleString("friends_invite_new_friends");
			this.tfFbSpamLabel1.text  = textValue;
			textValue = LocalizationManager.Instance.GetLocaleString("friends_invite_reward");
			// The localized reward text holds a '$' placeholder, which is replaced by the
			// configured facebookReferralRewardCoins value formatted with group separators.
			textValue = textValue.Replace("$", StringUtils.FormatGroupSeparator(ConfigurationManager.Instance.GetGeneralParameter("facebookReferralRewardCoins")));
			this.tfFbSpamLabel2.text = textValue;
			
			
			// Clearing both fields makes the next user set up on this reused row fetch its avatar
			// afresh, and any callback still pending for an earlier URL no longer matches.
			this.userId = string.Empty;
			this.avatarUrl = string.Empty;
			this.avatarStroke.color =  Color.white;
		}
		else if(this.friendData.facebookUser != null)
		{
			this.bgImage.color = fbBgColor;
			this.friendGo.SetActive(false);
			this.fbSpamGo.SetActive(false);	
			this.fbUserGo.SetActive(true);
			this.avatarRoot.SetActive(true);
			btChallenge.gameObject.SetActive(false);
			btChallengeNotChallengeable.gameObject.SetActive(false);
			btInvite.gameObject.SetActive(true);
			
			// The label reads as invitable only if both the Id and the Name pass
			// CanInteractWithFriend. If either is blocked, the label shows the sent text and
			// polling starts, while the button itself stays interactable.
			bool interactableNow = PlayWithFriendsManager.Instance.CanInteractWithFriend(this.friendData.facebookUser.Id);
			bool interactableNow_ = PlayWithFriendsManager.Instance.CanInteractWithFriend(this.friendData.facebookUser.Name);
			
			interactableNow &= interactableNow_;
			
			btInvite.interactable = true;
			this.tfInvite.text = interactableNow ? LocalizationManager.Instance.GetLocaleString("friends_invite") : LocalizationManager.Instance.GetLocaleString("friends_button_sent");
			
			if(!interactableNow)
			{
				// Update later rechecks this user by Name only.
				updateCanInteractWithFriendTimer = TimeManager.time;
			}
			
			this.tfFbUserName.text = this.friendData.facebookUser.Name;
			string textValue = LocalizationManager.Instance.GetLocaleString("friends_invite_reward");
			textValue = textValue.Replace("$", StringUtils.FormatGroupSeparator(ConfigurationManager.Instance.GetGeneralParameter("facebookReferralRewardCoins")));
			this.tfFbUserInviteReward.text = textValue;
			
			// The avatar is fetched only when the user changed, so rerunning Setup for the same
			// user keeps the current sprite. If the cache returns no sprite right away, or the
			// request is skipped, the default avatar shows until OnAvatarReceived supplies one.
			if(this.userId != this.friendData.facebookUser.Id)
			{
				string cacheCategory = SpriteCacheManager.TEMPORARY_CATEGORY;
				avatarUrl = this.friendData.facebookUser.PictureUrl;
				Sprite avatarSprite = null;
				if (!RequestsAreCompromized())
				{
					avatarSprite = SpriteCacheManager.Instance.GetSpriteFromCache(avatarUrl, cacheCategory, OnAvatarReceived, OnAvatarFailedReceived);
				}
				if ( avatarSprite == null )
				{
					this.avatarImage.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
				}
			}
			this.avatarStroke.color =  Color.white;
			this.userId = this.friendData.facebookUser.Id;
		}
		else if(this.friendData.friendInfo != null)
		{
			// A friend who was recently online is shown as not online, so at most one of the two
			// status badges appears.
			bool isOnline = this.friendData.friendInfo.is_online && !PlayWithFriendsManager.Instance.WasFriendRecentlyOnline( this.friendData.friendInfo.user_id);
			
			this.bgImage.color = isOnline ? friendOnlineBgColor : friendBgColor;
			this.avatarStroke.color = isOnline ? avatarStrokeOnlineColor :  Color.white;
			this.SetOnlineStatus(isOnline, PlayWithFriendsManager.Instance.WasFriendRecentlyOnline(this.friendData.friendInfo.user_id));
			this.friendGo.SetActive(true);
			this.fbSpamGo.SetActive(false);	
			this.fbUserGo.SetActive(false);
			this.avatarRoot.SetActive(true);
			btChallenge.gameObject.SetActive(this.friendData.friendInfo.challengeable);
			btChallengeNotChallengeable.gameObject.SetActive(!this.friendData.friendInfo.challengeable);
			btInvite.gameObject.SetActive(false);
			bool sentRequest = false;
			
			// --------- AVATAR -------------- //
			if(this.friendData.friendInfo.user_id != String.Empty)
			{
				sentRequest = PlayWithFriendsManager.Instance.CanInteractWithFriend(this.friendData.friendInfo.user_id);
					
				if(this.userId != this.friendData.friendInfo.user_id)
				{
					string cacheCategory = SpriteCacheManager.TEMPORARY_CATEGORY;
					avatarUrl = ServerConnection.Instance.GetAvatarUrl(this.friendData.friendInfo.user_id, ServerConnection.AvatarUrlSizeTier.Default);
					// Guests, recognised by the display-name prefix, share a single default avatar
					// URL that is kept in the permanent cache category rather than as temporary
					// per-user entries.
					if(this.friendData.friendInfo.display_name.StartsWith(ServerConnection.Instance.guestPrefix))
					{
						avatarUrl = ServerConnection.Instance.GetDefaultAvatarUrl();
						cacheCategory = SpriteCacheManager.PERMANENT_CATEGORY;
					}
					Sprite avatarSprite = null;
					if(!RequestsAreCompromized())
					{
						avatarSprite = SpriteCacheManager.Instance.GetSpriteFromCache(avatarUrl, cacheCategory, OnAvatarReceived, OnAvatarFailedReceived);
					}
					if ( avatarSprite == null )
					{
						this.avatarImage.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
					}
				}
				this.userId = this.friendData.friendInfo.user_id;
			}
			else
			{ 
				sentRequest = true;
				if(this.userId != this.friendData.friendInfo.facebook_id)
				{
					string cacheCategory = SpriteCacheManager.TEMPORARY_CATEGORY;
					this.avatarUrl = FacebookUtil.GetGraphApiPictureUrl(this.friendData.friendInfo.facebook_id, 128);
					Sprite avatarSprite = null;
					if(!RequestsAreCompromized())
					{
						avatarSprite = SpriteCacheManager.Instance.GetSpriteFromCache(this.avatarUrl, cacheCategory, OnAvatarReceived, OnAvatarFailedReceived);
					}
					if (avatarSprite == null)
					{
						this.avatarImage.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
					}
				}
				userId = this.friendData.friendInfo.facebook_id;
			}
			
			// If the friend who was just challenged is now blocked, the pending challenge is
			// cleared from GameManager and the sent effect plays at the challenge button, unless
			// the challenge came from an online notification.
			if(sentRequest == false && GameManager.Instance.ChallengingFriendInfo!=null && GameManager.Instance.ChallengingFriendInfo.user_id == this.friendData.friendInfo.user_id)
			{
				GameManager.Instance.ChallengingFriendInfo =null;
				if (!GameManager.Instance.ChallengingFromOnlineNotif)
				{
					UIRoot.Instance.PlayWithFriendsPage.GetComponent<UIPlayWithFriendsPage>().StartChallengeSentFxPrefab(this.btChallenge.transform.position);
				}
			}
			btChallenge.interactable = sentRequest;
			this.tfChallenge.text = sentRequest ? LocalizationManager.Instance.GetLocaleString("friends_challenge") : LocalizationManager.Instance.GetLocaleString("friends_button_sent");
			tfChallengeNotChallengeable.text = LocalizationManager.Instance.GetLocaleString("friends_challenge");
			
			
			// Polling starts only for challengeable friends who are currently blocked, so Update
			// can re-enable the challenge button once they can be interacted with again.
			if (this.friendData.friendInfo.challengeable && !sentRequest)
			{
				updateCanInteractWithFriendTimer = TimeManager.time;
			}
			// -------------- NAME ------------- //
			if(!this.friendData.friendInfo.display_name.StartsWith(ServerConnection.Instance.guestPrefix) )
			{
				string charLimit = ConfigurationManager.Instance.GetUsernameLimitCharacters();
				// Names of non-guests are cut by GameUtils using the configured limit string. The
				// result is written back into friendInfo, so later setups start from the shortened
				// name.
				this.friendData.friendInfo.display_name = GameUtils.GetSubstringBeforeLastOcurrenceOf(this.friendData.friendInfo.display_name, charLimit);
			}
			this.tfUserName.text = this.friendData.friendInfo.display_name;
	
			// ------------- LEVEL -------------- //
			this.tfExpStarsValue.text = this.friendData.friendInfo.level.ToString();
			
			// -------------- RANK ------------ //
			this.tfRankName.text = ConfigurationManager.Instance.GetUserRank(this.friendData.friendInfo.level);
			
			// ------------ Winnings
			this.tfTotalWinning.text = this.friendData.friendInfo.total_winnings < 9999999 ? StringUtils.FormatGroupSeparator(this.friendData.friendInfo.total_winnings) : StringUtils.FormatGroupSeparatorMK(this.friendData.friendInfo.total_winnings, "F3");
			
			// The flag sprite is looked up from the friend's country_code.
			this.flagIcon.sprite = Manager<UIData>.Get().GetCountryFlagSprite(this.friendData.friendInfo.country_code);

			SetGiftButton();

			// friendInfo is already non-null inside this branch. Eligibility comes from the friend
			// check, widened by the social-user check when facebookUser is also set, so passing
			// either check enables the gift button.
			bool enabledForGifting = true;
			if (this.friendData.friendInfo != null)
			{
				enabledForGifting = GiftingManager.Instance.IsFriendUserEnabledForGifting(this.friendData.friendInfo, false);
				
				if (this.friendData.facebookUser != null)
				{
					enabledForGifting = enabledForGifting || GiftingManager.Instance.IsFacebookUserEnabledForGifting(this.friendData.facebookUser, false);
				}
			}
			else if (this.friendData.facebookUser != null)
			{
				enabledForGifting = GiftingManager.Instance.IsFacebookUserEnabledForGifting(this.friendData.facebookUser, false);
			}
			SetGiftButtonInteractable(enabledForGifting);
		}
	}

	
	private void SetGiftButton()
	{
		giftButtonGo.SetActive(true);
	}
	
	/// <summary>
	/// Turns the gift button on or off and swaps its two backgrounds. The icon is tinted 1.0 on
	/// every channel when active, and 0.5 on every channel including alpha when inactive, which
	/// leaves it grey and half transparent.
	/// </summary>
	public void SetGiftButtonInteractable(bool interactable)
	{
		giftButtonGo.GetComponent<Button>().interactable = interactable;
		Color giftIconTint = giftIcon.color;
		if (interactable)
		{
			giftIconTint.r = 1.0f;
			giftIconTint.g = 1.0f;
			giftIconTint.b = 1.0f;
			giftIconTint.a = 1.0f;
			giftInactiveBg.gameObject.SetActive(false);
			giftActiveBg.gameObject.SetActive(true);
		}
		else
		{
			giftIconTint.r = 0.5f;
			giftIconTint.g = 0.5f;
			giftIconTint.b = 0.5f;
			giftIconTint.a = 0.5f;
			giftInactiveBg.gameObject.SetActive(true);
			giftActiveBg.gameObject.SetActive(false);
		}
		giftIcon.color = giftIconTint;
	}
	
	public FriendsData.UIFriendData GetUIFriendData()
	{
		return this.friendData;
	}
	
	/// <summary>
	/// Replaces only the friendInfo part of the data and reruns Setup. Because userId is kept, the
	/// avatar is refetched only if the id changed.
	/// </summary>
	public void UpdateStatus(friend_info _newInfo)
	{
		this.friendData.friendInfo = _newInfo;
		this.Setup(this.friendData);
	}
	
	/// <summary>
	/// Shows the online badge when online; otherwise the recently-online badge appears only if
	/// recentlyOnline is true. Either badge object may be unassigned, and a missing one is skipped.
	/// </summary>
	public void SetOnlineStatus(bool online, bool recentlyOnline)
	{
		if(online)
		{
			if(this.onlineStatusObj != null)
			{
				this.onlineStatusObj.SetActive(true);
				this.tfOnlineStatus.text = LocalizationManager.Instance.GetLocaleString("friend_online");
			}
			if(this.recentlyOnlineStatusObj != null)
			{
				this.recentlyOnlineStatusObj.SetActive(false);
			}
		}
		else
		{
			if(this.onlineStatusObj != null)
			{
				this.onlineStatusObj.SetActive(false);
			}
			if(this.recentlyOnlineStatusObj != null)
			{
				this.recentlyOnlineStatusObj.SetActive(recentlyOnline);
				if(recentlyOnline)
				{
					this.tfRecentlyOnlineStatus.text = LocalizationManager.Instance.GetLocaleString("friend_recently_online");
				}
			}
		}
	}
	
	/// <summary>
	/// Every success counts toward the shared counter, including stale ones. The sprite is applied
	/// and the retry count reset only when the URL still matches this row, because a reused row can
	/// receive callbacks meant for an earlier user.
	/// </summary>
	void OnAvatarReceived(Sprite avatarSprite, string requestedUrl)
	{
		succededRequests++;

		if(this.avatarUrl != requestedUrl)
		{
			return;
		}
		
		avatarFailReceivedAttempts = 0;
		
		this.avatarImage.sprite = avatarSprite;
	}
	
	/// <summary>
	/// A matching failure schedules a retry after 0.5 × attempts² seconds: 0.5 s after the first
	/// failure and 2 s after the second. The third failure reaches the maximum of 3 and sets the
	/// default avatar with no further retry.
	/// </summary>
	void OnAvatarFailedReceived( string requestedUrl)
	{
		failedRequests++;

		if(this.avatarUrl != requestedUrl)
		{
			return;
		}
		
		avatarFailReceivedAttempts++;
		if(avatarFailReceivedAttempts >= this.avatarFailReceivedMaxAttempts)
		{
			this.avatarImage.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
			return;
		}
		
		retryAvatarTimer = 0.5f*Mathf.Pow(avatarFailReceivedAttempts, 2);
	}
	
	/// <summary>
	/// Update calls this when the retry delay runs out. It reissues the request for the stored
	/// avatarUrl and picks the permanent category for guests, as Setup does. Rows without
	/// friendInfo, or with an empty display name, don't retry.
	/// </summary>
	private void RetryAvatarRequest()
	{
		if(retryAvatarTimer > 0 || friendData.friendInfo == null || String.IsNullOrEmpty(friendData.friendInfo.display_name))
			return;
		
		string cacheCategory = SpriteCacheManager.TEMPORARY_CATEGORY;
		if(friendData.friendInfo.display_name.StartsWith(ServerConnection.Instance.guestPrefix))
		{
			cacheCategory = SpriteCacheManager.PERMANENT_CATEGORY;
		}
		Sprite avatarSprite = null;
		if(!RequestsAreCompromized())
		{
			avatarSprite = SpriteCacheManager.Instance.GetSpriteFromCache(this.avatarUrl, cacheCategory, OnAvatarReceived, OnAvatarFailedReceived);
		}
		if ( avatarSprite == null )
		{
			this.avatarImage.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
		}
	}

	/// <summary>
	/// Builds a one-entry gift request keyed by the recipient's facebook id, taken from friendInfo
	/// when present and otherwise from the social user. It is sent only if that recipient is
	/// eligible. The analytics begin event is logged before sending, and the end event is passed as
	/// the completion callback.
	/// </summary>
	public void Signal_OnSendGiftRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

		if (Application.internetReachability == NetworkReachability.NotReachable || !ServerConnection.Instance.CanSendRequest())
		{
			GameManager.Instance.OnNetworkNotReachable();
			return;
		}
        GameAudioManager.Instance.PlaySound("click");

		// ------ SEND GIFT ------ //
		
		string userFacebookId = string.Empty;
		List <string>  facebookIds = new List <string>();
		Dictionary<string, gifting_exchange_party> gifts = new Dictionary<string, gifting_exchange_party>();
		gifting_exchange_party gift = GiftingManager.Instance.CreateGiftingExchangePartyFromFriendData(this.friendData);
		bool enabledForGifting = false;
		if (this.friendData.friendInfo != null)
		{
			enabledForGifting = GiftingManager.Instance.IsFriendUserEnabledForGifting(this.friendData.friendInfo, false);
			userFacebookId = this.friendData.friendInfo.facebook_id;
		}
		else if (this.friendData.facebookUser != null)
		{
			enabledForGifting = GiftingManager.Instance.IsFacebookUserEnabledForGifting(this.friendData.facebookUser, false);
			userFacebookId = this.friendData.facebookUser.Id;
		}

		if (enabledForGifting)
		{
			facebookIds.Add(userFacebookId);
			gifts.Add(userFacebookId, gift);

			SoccerAnalyticsEvents.Instance.OnGiftActionBegin();
			GiftingManager.Instance.SendGiftToFriends(facebookIds, gifts, SoccerAnalyticsEvents.Instance.OnGiftActionEnd);
		}
	}

	/// <summary>
	/// Plays the page's shared sent effect at the gift button's position.
	/// </summary>
	public void TriggerGiftSentFx()
	{
		UIRoot.Instance.PlayWithFriendsPage.GetComponent<UIPlayWithFriendsPage>().StartChallengeSentFxPrefab(this.giftButtonGo.transform.position);
	}

	/// <summary>
	/// Opens the user-info panel for userId, the id this row last loaded an avatar for.
	/// </summary>
	public void Signal_OnClickRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

		if (Application.internetReachability == NetworkReachability.NotReachable || !ServerConnection.Instance.CanSendRequest())
		{
			GameManager.Instance.OnNetworkNotReachable();
			return;
		}
        GameAudioManager.Instance.PlaySound("click");

		UIRoot.Instance.ShowUserInfoPanel(userId);
	}
	
	/// <summary>
	/// The not-challengeable message is checked before the network, so it appears even without a
	/// connection. If the friends page is open, its scroll position is saved and the panel removed
	/// before the switch. The challenged friend is stored in GameManager so that a later Setup can
	/// recognise it and play the sent effect.
	/// </summary>
	public void Signal_OnChallengeRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

        GameAudioManager.Instance.PlaySound("click");
		if (!friendData.friendInfo.challengeable) {
			UIRoot.Instance.ShowFeedbackMessage(LocalizationManager.Instance.GetLocaleString("friend_not_challengeable_title"), LocalizationManager.Instance.GetLocaleString("friend_not_challengeable_descr"), 0.58f, null);
			return;
		}
		
		if(Application.internetReachability == NetworkReachability.NotReachable || !ServerConnection.Instance.CanSendRequest())
		{
			GameManager.Instance.OnNetworkNotReachable();
			return;
		}
		if(UIRoot.Instance.PlayWithFriendsPage.gameObject.activeInHierarchy)
        {
            UIRoot.Instance.PlayWithFriendsPage.GetComponent<UIPlayWithFriendsPage>().SaveScrollerActualItemIdx();
            UIRoot.Instance.RemovePlayWithFriendsPanel();
        }
		
		GameManager.Instance.ChallengingFromOnlineNotif = false;
		GameManager.Instance.ChallengingFriendInfo = this.friendData.friendInfo;
		UIChallengeTiersPage.backTo = "PlayWithFriendsPage";
		GameManager.Instance.OnChangingToPage("ChallengeTiersPage");
		if (SoccerAnalyticsEvents.Instance != null)		
			SoccerAnalyticsEvents.Instance.OnUIFacebookChallengeClick("play_with_friends");
		UIManager.Instance.GoToPage("ChallengeTiersPage");
	}
	
	/// <summary>
	/// Opens the native invite selector through PlayWithFriendsManager with a null argument; this
	/// row's own user is not passed.
	/// </summary>
	public void Signal_OnInviteRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

        GameAudioManager.Instance.PlaySound("click");
		
		if(Application.internetReachability == NetworkReachability.NotReachable || !ServerConnection.Instance.CanSendRequest())
		{
			GameManager.Instance.OnNetworkNotReachable();
			return;
		}
		PlayWithFriendsManager.Instance.InviteFriendsByNativeSelector(null);
	}
		
	/// <summary>
	/// The retry timer is set to -1 before retrying, so a new failure inside RetryAvatarRequest can
	/// schedule a fresh delay.
	/// </summary>
	void Update()
	{
		if(retryAvatarTimer>0)
		{
			retryAvatarTimer-=Time.deltaTime;
			if(retryAvatarTimer<=0)
			{
				retryAvatarTimer = -1;
				RetryAvatarRequest();
			}
		}
		
		// The poll timestamp is refreshed before each check, so a friend who is still blocked is
		// checked again about a second later. Once the friend can be interacted with, polling
		// stops by resetting the timer to -1.
		if(updateCanInteractWithFriendTimer > 0 && TimeManager.time - updateCanInteractWithFriendTimer >1)
		{
			updateCanInteractWithFriendTimer = TimeManager.time;
			if(this.friendData.facebookUser != null)
			{
				bool interactableNow = PlayWithFriendsManager.Instance.CanInteractWithFriend(this.friendData.facebookUser.Name);
				if(interactableNow)
				{
					btInvite.interactable = true;
					this.tfInvite.text = LocalizationManager.Instance.GetLocaleString("friends_invite");
					// Re-enabling one user's invite also asks the page to refresh its banner
					// invite buttons.
					UIRoot.Instance.PlayWithFriendsPage.GetComponent<UIPlayWithFriendsPage>().UpdateFbSpamInviteBtns();
					updateCanInteractWithFriendTimer = -1;
				}
			}
			else if(this.friendData.friendInfo != null)
			{ 
				bool interactableNow = PlayWithFriendsManager.Instance.CanInteractWithFriend(this.friendData.friendInfo.user_id);
				if(interactableNow)
				{
					btChallenge.interactable = true;
					this.tfChallenge.text = LocalizationManager.Instance.GetLocaleString("friends_challenge");
					updateCanInteractWithFriendTimer = -1;
				}
			}
			else
			{
				// Rows with neither a social user nor friendInfo have nothing to poll, so polling
				// stops.
				updateCanInteractWithFriendTimer = -1;
			}
		}
    }
}
