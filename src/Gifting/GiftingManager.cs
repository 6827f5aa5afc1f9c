using System;
using System.Collections.Generic;
using UnityEngine;
using soccer;

public class GiftingManager : MonoBehaviour
{
    public static GiftingManager Instance = null;

    public string fakeUserName;

    public int GiftCooldownSecs { get; private set; }

    private int giftAmount;

    private Dictionary<string, GiftToken> gifts = new Dictionary<string, GiftToken>();
    private Dictionary<string, GiftToken> giftRequests = new Dictionary<string, GiftToken>();
    private Dictionary<string, GiftToken> giftSuggestions = new Dictionary<string, GiftToken>();

    private Dictionary<string, DateTime> giftEndDates = new Dictionary<string, DateTime>();
    private Dictionary<string, DateTime> giftRequestEndDates = new Dictionary<string, DateTime>();

    private bool giftingPopupDisabledThisSession;
    private bool acceptingAll;

    void Awake()
    {
        Instance = this;
        GiftCooldownSecs = 86400;
        giftAmount = 0;
    }

    public void RefreshABTestedParameters()
    {
        GiftCooldownSecs = ConfigurationManager.Instance.GetGeneralParameter("giftCooldownSecs", GiftCooldownSecs);
        giftAmount = ConfigurationManager.Instance.GetGeneralParameter("giftAmount", giftAmount);
    }

    public void DisableGiftingPopupForFirstSessionAfterFirstLogin()
    {
        giftingPopupDisabledThisSession = true;
    }

    #region Cooldowns

    public void SetGiftEndDate(DateTime endDate, string friendId, bool requestingGift)
    {
        Dictionary<string, DateTime> dates = requestingGift ? giftRequestEndDates : giftEndDates;
        dates[friendId] = endDate;
        PlayerPrefs.SetString(EndDateKey(friendId, requestingGift), endDate.Ticks.ToString());
        PlayerPrefs.Save();
    }

    private DateTime GetGiftEndDate(string friendId, bool requestingGift)
    {
        Dictionary<string, DateTime> dates = requestingGift ? giftRequestEndDates : giftEndDates;
        DateTime endDate;
        if (!dates.TryGetValue(friendId, out endDate))
        {
            long ticks;
            endDate = long.TryParse(PlayerPrefs.GetString(EndDateKey(friendId, requestingGift), "0"), out ticks) ? new DateTime(ticks) : DateTime.MinValue;
            dates[friendId] = endDate;
        }
        return endDate;
    }

    private string EndDateKey(string friendId, bool requestingGift)
    {
        return PlayerData.Instance.userData.id + (requestingGift ? "_giftRequestEnd_" : "_giftEnd_") + friendId;
    }

    public bool IsFriendEnabledForGift(string friendId)
    {
        return !string.IsNullOrEmpty(friendId) && GetGiftEndDate(friendId, false) <= DateTime.Now;
    }

    public bool IsFriendEnabledForGiftRequest(string friendId)
    {
        return !string.IsNullOrEmpty(friendId) && GetGiftEndDate(friendId, true) <= DateTime.Now;
    }

    public bool IsFriendUserEnabledForGifting(friend_info friend, bool requestingGift)
    {
        if (friend == null)
        {
            return false;
        }
        return requestingGift ? IsFriendEnabledForGiftRequest(friend.facebook_id) : IsFriendEnabledForGift(friend.facebook_id);
    }

    public bool IsFacebookUserEnabledForGifting(Dalvitix_Facebook.Utils.FacebookUser user, bool requestingGift)
    {
        if (user == null)
        {
            return false;
        }
        string friendId = user.Name + "_" + user.PictureUrl;
        return requestingGift ? IsFriendEnabledForGiftRequest(friendId) : IsFriendEnabledForGift(friendId);
    }

    #endregion

    public gifting_exchange_party CreateGiftingExchangePartyFromFriendData(FriendsData.UIFriendData friendData)
    {
        gifting_exchange_party party = new gifting_exchange_party();
        if (friendData.friendInfo != null)
        {
            party.user_id = friendData.friendInfo.user_id;
            party.display_name = friendData.friendInfo.display_name;
        }
        else if (friendData.facebookUser != null)
        {
            party.user_id = friendData.facebookUser.Id;
            party.display_name = friendData.facebookUser.Name;
        }
        return party;
    }

    #region Sending

    public void SendGiftToFriends(List<string> facebookIds, Dictionary<string, gifting_exchange_party> parties, Action onEnd)
    {
        SendToFriends(facebookIds, parties, false);
        if (onEnd != null)
        {
            onEnd();
        }
    }

    public void SendGiftRequestToFriends(List<string> facebookIds, Dictionary<string, gifting_exchange_party> parties)
    {
        SendToFriends(facebookIds, parties, true);
    }

    private void SendToFriends(List<string> facebookIds, Dictionary<string, gifting_exchange_party> parties, bool requestingGift)
    {
        if (!SoccerFacebook.Instance.IsLoggedIn)
        {
            Debug.Log("[Gifting] not signed in to Facebook: " + facebookIds.Count + (requestingGift ? " gift requests" : " gifts") + " not sent");
            OnSendFinished(false, facebookIds);
            return;
        }

        string title = LocalizationManager.Instance.GetLocaleString(requestingGift ? "gifting_request_gifts_btn_label" : "gifting_send_gifts_btn_label");
        string description = LocalizationManager.Instance.GetLocaleString(requestingGift ? "gifting_request" : "gifting_send");

        ServerConnection.Instance.DisableConnectionTimeout();
        SoccerFacebook.Instance.InviteFriends(title, description, facebookIds, (bool success, string requestId, List<string> sentIds) =>
        {
            ServerConnection.Instance.EnableConnectionTimeout();
            if (success && !requestingGift && sentIds != null)
            {
                gift_action gift = new gift_action { request_id = requestId };
                for (int i = 0; i < sentIds.Count; i++)
                {
                    gifting_exchange_party party;
                    // No other gift to that friend before the cooldown ends (the send gifts panel sets it for its own too).
                    SetGiftEndDate(DateTime.Now.AddSeconds(GiftCooldownSecs), sentIds[i], false);
                    if (parties.TryGetValue(sentIds[i], out party))
                    {
                        giftRequests.Remove(party.user_id);
                        gift.to.Add(party);
                    }
                }
                // The gifts sent, told to the game server, which hands each to its friend (GIFT_BROADCAST).
                ServerConnection.Instance.SendRequest(new req { type = req.type_enum.GIFT_ACTION, gift_action_request_data = gift });
            }
            OnSendFinished(success, sentIds);
        });
    }

    private void OnSendFinished(bool success, List<string> sentIds)
    {
        // The play-with-friends page's items of those friends set up again (their gift button off), or its failure.
        UIRoot.Instance.PlayWithFriendsPage.SendMessage(success ? "OnGiftSent" : "OnGiftSendingFailed", sentIds, SendMessageOptions.DontRequireReceiver);
        if (UIRoot.Instance.sendGiftsPanel.activeInHierarchy)
        {
            UISendGiftsPanel panel = UIRoot.Instance.sendGiftsPanel.GetComponent<UISendGiftsPanel>();
            if (success)
            {
                panel.OnServerGiftsResponseCompleted();
            }
            else
            {
                panel.DeactivateBlock();
            }
        }
        GameManager.Instance.UpdateUIForGifts();
    }

    #endregion

    #region Inbox

    public Dictionary<string, GiftToken> GetGifts()
    {
        return gifts;
    }

    public Dictionary<string, GiftToken> GetGiftRequests()
    {
        return giftRequests;
    }

    public Dictionary<string, GiftToken> GetGiftSuggestions()
    {
        return giftSuggestions;
    }

    public int GetInboxGiftsBadgeCount()
    {
        return gifts.Count + giftRequests.Count + giftSuggestions.Count;
    }

    public void UpdateGift(string requestId, string fromFacebookId, string fromUserName)
    {
        GiftToken token = new GiftToken();
        token.giftId = requestId;
        token.giftType = GiftToken.GiftType.GIFT_TYPE_GIFT;
        token.facebookId = fromFacebookId;
        token.displayName = fromUserName;
        token.amount = (uint)Mathf.Max(giftAmount, 0);
        token.date = DateTime.Now;
        token.isFake = false;
        token.userId = PlayWithFriendsManager.Instance.GetUserIdFromFbId(fromFacebookId);
        gifts[requestId] = token;
    }

    public void AddGiftRequest(string userId, GiftToken token)
    {
        token.date = DateTime.Now;
        giftRequests[userId] = token;
    }

    public void CheckIncompleteGifts()
    {
        RemoveInvalid(gifts);
        RemoveInvalid(giftRequests);
    }

    private void RemoveInvalid(Dictionary<string, GiftToken> tokens)
    {
        List<string> invalid = new List<string>();
        foreach (KeyValuePair<string, GiftToken> pair in tokens)
        {
            if (!pair.Value.IsValid())
            {
                invalid.Add(pair.Key);
            }
        }
        for (int i = 0; i < invalid.Count; i++)
        {
            tokens.Remove(invalid[i]);
        }
    }

    public void Check_GiftSuggestions()
    {
        giftSuggestions.Clear();
        if (giftingPopupDisabledThisSession || string.IsNullOrEmpty(fakeUserName) || giftAmount <= 0)
        {
            return;
        }
        if (gifts.Count > 0 || giftRequests.Count > 0 || !GameManager.FirstSessionGiftAvailable)
        {
            return;
        }

        GiftToken token = new GiftToken();
        token.giftId = "suggestion_" + PlayerData.Instance.userData.id;
        token.giftType = GiftToken.GiftType.GIFT_TYPE_SUGGESTION;
        token.displayName = fakeUserName;
        token.amount = (uint)giftAmount;
        token.date = DateTime.Now;
        token.isFake = true;
        token.userId = string.Empty;
        giftSuggestions[token.giftId] = token;
    }

    public void AnalyzeLastSentGifts()
    {
        RemoveExpired(giftEndDates);
    }

    public void AnalyzeLastSentGiftRequests()
    {
        RemoveExpired(giftRequestEndDates);
    }

    private void RemoveExpired(Dictionary<string, DateTime> dates)
    {
        List<string> expired = new List<string>();
        foreach (KeyValuePair<string, DateTime> pair in dates)
        {
            if (pair.Value <= DateTime.Now)
            {
                expired.Add(pair.Key);
            }
        }
        for (int i = 0; i < expired.Count; i++)
        {
            dates.Remove(expired[i]);
        }
    }

    public void UpdateLastRequests(session_state data)
    {
        RemoveInvalid(giftRequests);
        GameManager.Instance.UpdateUIForGifts();
    }

    public void OnAcceptAll()
    {
        if (acceptingAll)
        {
            return;
        }
        acceptingAll = true;

        int coins = 0;
        foreach (KeyValuePair<string, GiftToken> pair in gifts)
        {
            coins += (int)pair.Value.amount;
        }
        foreach (KeyValuePair<string, GiftToken> pair in giftSuggestions)
        {
            coins += (int)pair.Value.amount;
        }
        if (coins > 0)
        {
            PlayerData.Instance.AddSoftCurrency(coins);
        }
        gifts.Clear();
        giftSuggestions.Clear();
        GameManager.FirstSessionGiftAvailable = false;

        List<string> facebookIds = new List<string>();
        Dictionary<string, gifting_exchange_party> parties = new Dictionary<string, gifting_exchange_party>();
        foreach (KeyValuePair<string, GiftToken> pair in giftRequests)
        {
            if (!facebookIds.Contains(pair.Value.facebookId))
            {
                facebookIds.Add(pair.Value.facebookId);
                parties[pair.Value.facebookId] = pair.Value.GetOtherParty();
            }
        }
        if (facebookIds.Count > 0)
        {
            SendToFriends(facebookIds, parties, false);
        }

        GameManager.Instance.UpdateUIForGifts();

        // The inbox section's coins and its list again, whose end lets the next accept-all in (ResetCoroutineData).
        UIPlayWithFriendsInboxSection inbox = UIRoot.Instance.PlayWithFriendsPage.inboxSection;
        if (coins > 0)
        {
            inbox.StartAcceptAllCoinsAnim();
        }
        inbox.RefillScroller();
    }

    public void ResetCoroutineData()
    {
        acceptingAll = false;
    }

    #endregion

    #region Server

    public void GiftResponseReceived(gift_action_result data)
    {
        GameManager.Instance.UpdateUIForGifts();
    }

    // A friend's gift, handed on by the game server: into the inbox, from the friend's Facebook id.
    public void OnGiftReceived(gift_action data)
    {
        if (data != null && data.from != null)
        {
            UpdateGift(data.request_id, PlayWithFriendsManager.Instance.GetFbIdFromUserId(data.from.user_id), data.from.display_name);
        }
        GameManager.Instance.UpdateUIForGifts();
    }

    #endregion
}
