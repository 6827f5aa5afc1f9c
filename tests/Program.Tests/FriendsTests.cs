using System;
using System.IO;
using System.Linq;
using System.Threading;
using Host;
using soccer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Friends (9) through the booted game, signed in with Facebook, and a friend on a plain TLS client signed in with its own
// Facebook token: the sign-in to the play-with-friends page, a challenge, gifts. Each test has its own player data, where the
// Facebook stand-in keeps the game's Facebook user and PlayerPrefs the facebook realm.
public class FriendsTests : IDisposable
{
    readonly string persistentDataPath = Application.persistentDataPath;

    public FriendsTests()
    {
        FreshStart.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "Program-friends-" + Guid.NewGuid().ToString("N"));
    }

    public void Dispose()
    {
        HeadlessLoop.Reset();
        string path = Application.persistentDataPath;
        Application.persistentDataPath = persistentDataPath;
        Directory.Delete(path, true);
    }

    static void Frames(Func<bool> done, int limit = 3000)
    {
        for (int frame = 0; frame < limit && !done(); frame++)
        {
            HeadlessLoop.Frame();
            Thread.Sleep(10);
        }
        Assert.True(done());
    }

    // The friend: a client's session signed in as a Facebook user (the Facebook stand-in's token, "id|name"); its user id.
    static string SignIn(OnlineTests.Player friend, string name, string facebookId = "200000000000001")
    {
        friend.Send(new req { type = req.type_enum.CREATE_SESSION, create_session_data = new create_session { realm = create_session.realm_enum.FACEBOOK, authentication_token = facebookId + "|" + name, client_version = ServerConnection.CLIENT_VERSION } });
        return friend.Next(req.type_enum.SESSION_STATE_RESPONSE).session_state_data.user_id;
    }

    // The game's guest signs in from the main page's Facebook button.
    static void SignInTheGame()
    {
        Assert.Equal("page MainPage, popup none", Steps.Do("UIStartPageMenu.Signal_LoginFacebook"));
        Assert.Equal(create_session.realm_enum.FACEBOOK, PlayerData.Instance.loginData.realm);
    }

    static UIFriendItem FriendItem(string userId)
    {
        return Array.Find(UnityEngine.Object.FindObjectsOfType<UIFriendItem>(), item => item.GetUIFriendData().friendInfo != null && item.GetUIFriendData().friendInfo.user_id == userId);
    }

    // A guest asked to sign in for its friends signs in with Facebook: the play-with-friends page lists its friend online, who
    // hears that the player is; its back and its footer's home lead to the main page; the next start signs in as the same
    // Facebook user.
    [Fact]
    public void AGuestSignsInWithFacebookAndFindsItsFriendOnlineOnThePlayWithFriendsPage()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot()))
        using (var friend = new OnlineTests.Player(server.Port))
        {
            string friendId = SignIn(friend, "Friend");
            string me;
            using (var boot = new Boot(server))
            {
                Assert.Null(boot.Failure);
                Assert.Equal("page MainPage, popup none", Steps.Do("UIUserPanel.Signal_OnGiftClick"));
                Assert.True(UIRoot.Instance.facebookInviteLoginPanel.activeSelf);
                Assert.Equal("page MainPage, popup none", Steps.Do("UIFacebookInviteLoginPanel.Signal_OnLoginRelease"));
                Assert.Equal(create_session.realm_enum.FACEBOOK, PlayerData.Instance.loginData.realm);
                me = PlayerData.Instance.userData.id;
                Assert.Equal(me, friend.Next(req.type_enum.FRIEND_ONLINE).friend_online_data.user_id);

                Assert.Equal("page PlayWithFriendsPage, popup none", Steps.Do("UIUserPanel.Signal_OnGiftClick"));
                Assert.Equal("page PlayWithFriendsPage, popup none", Steps.Do("UIPlayWithFriendsPage.Signal_OnPlaySectionRelease"));
                UIFriendItem item = FriendItem(friendId);
                Assert.Equal("Friend", item.tfUserName.text);
                Assert.True(item.onlineStatusObj.activeSelf);
                Assert.True(item.btChallenge.gameObject.activeSelf);
                Assert.Equal("page MainPage, popup none", Steps.Do("UIPlayWithFriendsPage.Signal_OnBackRelease"));
                Assert.Equal("page PlayWithFriendsPage, popup none", Steps.Do("UIUserPanel.Signal_OnGiftClick"));
                Assert.Equal("page MainPage, popup none", Steps.Do("FooterBar.Signal_OnHomeButtonRelease"));
            }
            FreshStart.Reset();
            using (var boot = new Boot(server))
            {
                Assert.Null(boot.Failure);
                Assert.Equal(create_session.realm_enum.FACEBOOK, PlayerData.Instance.loginData.realm);
                Assert.Equal(me, PlayerData.Instance.userData.id);
            }
        }
    }

    // The gift button's page, its play section, the friend item's challenge in the first tier of the challenge tiers page: the
    // request the friend gets.
    static match_request Challenge(OnlineTests.Player friend)
    {
        Steps.Do("UIUserPanel.Signal_OnGiftClick");
        Steps.Do("UIPlayWithFriendsPage.Signal_OnPlaySectionRelease");
        Assert.Equal("page ChallengeTiersPage, popup none", Steps.Do("UIFriendItem.Signal_OnChallengeRelease"));
        Assert.Equal("page PlayWithFriendsPage, popup none", Steps.Do("UITierItem.Signal_OnPressed"));
        return friend.Next(req.type_enum.MATCH_REQUEST).match_request_data;
    }

    // The friend item's challenge in a tier of the challenge tiers page reaches the friend; its acceptance comes back as the notice
    // of the answer, which accepted pairs the two in the challenged tier.
    [Fact]
    public void AChallengeToAFriendAcceptedPairsBothInTheChallengedTier()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot()))
        using (var friend = new OnlineTests.Player(server.Port))
        using (var boot = new Boot(server))
        {
            Assert.Null(boot.Failure);
            string friendId = SignIn(friend, "Friend");
            SignInTheGame();
            string me = PlayerData.Instance.userData.id;
            match_request challenge = Challenge(friend);
            Assert.Equal(me, challenge.opponent_id);

            friend.Send(new req { type = req.type_enum.REPLY_MATCH, match_request_data = new match_request { opponent_id = me, tier_id = challenge.tier_id } });
            UIFriendChallengeNotice notice = null;
            Frames(() => (notice = UnityEngine.Object.FindObjectOfType<UIFriendChallengeNotice>()) != null);
            Assert.True(notice.GetData().accepting);
            Steps.Do("UIFriendChallengeNotice.Signal_OnAcceptRelease");
            friend.Send(new req { type = req.type_enum.ENTER_GAME_QUEUE, enter_game_queue_request_data = new enter_game_queue_request { tier_id = challenge.tier_id, opponent_id = me, is_challenge = true, game_type = enter_game_queue_request.game_type_enum.MULTIPLAYER } });
            game_starting starting = friend.Next(req.type_enum.GAME_STARTING).game_starting_data;
            Assert.Equal(me, starting.opponent_id);
            Assert.Equal(challenge.tier_id, starting.game_metadata.tier_id);
            friend.Send(new req { type = req.type_enum.start_game });
            Frames(() => UIManager.Instance.ActivePageName == "IngamePage");
            Assert.Equal(friendId, TurnManager.Instance.OpponentId);
        }
    }

    // A friend's decline of the player's challenge shows as its notice, with nothing to accept.
    [Fact]
    public void AFriendsDeclineOfTheChallengeShowsAsANoticeWithNothingToAccept()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot()))
        using (var friend = new OnlineTests.Player(server.Port))
        using (var boot = new Boot(server))
        {
            Assert.Null(boot.Failure);
            SignIn(friend, "Friend");
            SignInTheGame();
            string me = PlayerData.Instance.userData.id;
            Challenge(friend);

            friend.Send(new req { type = req.type_enum.DECLINE_MATCH_REQUEST, decline_match_request_data = new decline_match_request { opponent_id = me } });
            UIFriendChallengeNotice notice = null;
            Frames(() => (notice = UnityEngine.Object.FindObjectOfType<UIFriendChallengeNotice>()) != null);
            Assert.Null(notice.GetData().matchRequestData);
            Assert.Equal("Friend", notice.tfName.text);
            Assert.False(notice.btAccept.interactable);
            Assert.Equal("page PlayWithFriendsPage, popup none", Steps.Do("UIFriendChallengeNotice.Signal_OnDeclineRelease"));
        }
    }

    // Two friends' gifts reach the inbox section: one accepted pays its coins, accept all the other's and empties the list. The
    // friend item's gift reaches that friend once (its gift button dimmed, the friend gone from the send gifts panel); the panel's
    // select all unticks the other friend, whom its send then misses, and ticks it again: its gift reaches it.
    [Fact]
    public void FriendsGiftsAreAcceptedFromTheInboxAndAFriendIsSentOneGift()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot()))
        using (var friend = new OnlineTests.Player(server.Port))
        using (var other = new OnlineTests.Player(server.Port))
        using (var boot = new Boot(server))
        {
            Assert.Null(boot.Failure);
            string friendId = SignIn(friend, "Friend");
            SignIn(other, "Other", "200000000000002");
            SignInTheGame();
            string me = PlayerData.Instance.userData.id;
            foreach (OnlineTests.Player sender in new[] { friend, other })
            {
                sender.Send(new req { type = req.type_enum.GIFT_ACTION, gift_action_request_data = new gift_action { request_id = "gift" + sender.UserId, to = { new gifting_exchange_party { user_id = me, display_name = "Me" } } } });
                sender.Next(req.type_enum.GIFT_ACTION_RESPONSE);
            }
            Frames(() => GiftingManager.Instance.GetInboxGiftsBadgeCount() == 2);

            Assert.Equal("page PlayWithFriendsPage, popup none", Steps.Do("UIUserPanel.Signal_OnGiftClick"));
            UIPlayWithFriendsInboxSection inbox = UIRoot.Instance.PlayWithFriendsPage.inboxSection;
            Assert.True(inbox.gameObject.activeInHierarchy);
            UIGiftRequestItem[] gifts = UnityEngine.Object.FindObjectsOfType<UIGiftRequestItem>();
            Assert.Equal(new[] { "Friend", "Other" }, Array.ConvertAll(gifts, gift => gift.tfName.text).OrderBy(name => name));
            int amount = ConfigurationManager.Instance.GetGeneralParameter("giftAmount", 0);
            Assert.Equal(amount.ToString(), gifts[0].tfAmount.text);
            ulong coins = PlayerData.Instance.userData.softCurrency;
            Steps.Do("UIGiftRequestItem.Signal_OnAcceptRelease");
            Assert.Equal(coins + (ulong)amount, PlayerData.Instance.userData.softCurrency);
            Steps.Do("UIPlayWithFriendsInboxSection.Signal_OnAcceptAllRelease");
            Assert.Equal(coins + 2 * (ulong)amount, PlayerData.Instance.userData.softCurrency);
            Assert.Equal(0, GiftingManager.Instance.GetInboxGiftsBadgeCount());
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<UIGiftRequestItem>());
            Assert.False(inbox.acceptAllButton.activeSelf);

            Steps.Do("UIPlayWithFriendsPage.Signal_OnPlaySectionRelease");
            UIFriendItem item = FriendItem(friendId);
            string tap = "UIFriendItem#" + (Array.IndexOf(UnityEngine.Object.FindObjectsOfType<UIFriendItem>(), item) + 1) + ".Signal_OnSendGiftRelease";
            Steps.Do(tap);
            Assert.Equal(me, friend.Next(req.type_enum.GIFT_BROADCAST).gift_action_request_data.from.user_id);
            Assert.False(item.giftButtonGo.GetComponent<Button>().interactable);
            Steps.Do(tap);

            Steps.Do("UIPlayWithFriendsPage.Signal_OnSendSectionRelease");
            Steps.Do("UIPlayWithFriendsSendSection.Signal_OnSendClick");
            Steps.Do("frames:150"); // the panel's entrance, before which its list is not filled
            UISendGiftItem listed = Assert.Single(UnityEngine.Object.FindObjectsOfType<UISendGiftItem>());
            Assert.Equal("Other", listed.tfUserName.text);
            Steps.Do("UIToggleGameObjectSwapper.OnToggleClick");
            Assert.False(listed.check.isOn);
            Steps.Do("UISendGiftsPanel.Signal_OnSendRequestRelease");
            Assert.True(GiftingManager.Instance.IsFriendEnabledForGift("200000000000002"));
            Steps.Do("UIToggleGameObjectSwapper.OnToggleClick");
            Steps.Do("UISendGiftsPanel.Signal_OnSendRequestRelease");
            Assert.Equal(me, other.Next(req.type_enum.GIFT_BROADCAST).gift_action_request_data.from.user_id);
            Assert.False(GiftingManager.Instance.IsFriendEnabledForGift("200000000000002"));
            Assert.Null(friend.Poll(req.type_enum.GIFT_BROADCAST));
        }
    }
    // The leaderboard's Friends tab lists the friend online; its row's challenge opens the challenge tiers page, whose back brings
    // the leaderboard again; a tier's challenge from the row reaches the friend.
    [Fact]
    public void ALeaderboardFriendsRowChallengesTheFriendAndTheChallengePagesBackReturnsToTheLeaderboard()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot()))
        using (var friend = new OnlineTests.Player(server.Port))
        using (var boot = new Boot(server))
        {
            Assert.Null(boot.Failure);
            string friendId = SignIn(friend, "Friend");
            SignInTheGame();
            Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
            Steps.Do("UIUserPanel.Signal_OnLeaderboardsClick");
            Steps.Do("UILeaderboardPopup.Signal_OnCategoryRelease:Friends");
            UILeaderboardItem[] rows = UnityEngine.Object.FindObjectsOfType<UILeaderboardItem>();
            int n = Array.FindIndex(rows, r => r.leaderboardEntry.user_id == friendId);
            Assert.Equal(2, rows.Length);
            Assert.True(rows[n].btChallenge.gameObject.activeInHierarchy && rows[n].onlineStatusGroup.activeSelf);
            string row = "UILeaderboardItem#" + (n + 1);
            Assert.Equal("page ChallengeTiersPage, popup none", Steps.Do(row + ".Signal_OnChallengeRelease"));
            Assert.Equal("page MainPage, popup LeaderboardPopup", Steps.Do("UIChallengeTiersPage.Signal_OnBackRelease"));
            Steps.Do(row + ".Signal_OnChallengeRelease");
            Assert.Equal("page MainPage, popup LeaderboardPopup", Steps.Do("UITierItem.Signal_OnPressed"));
            Assert.Equal(PlayerData.Instance.userData.id, friend.Next(req.type_enum.MATCH_REQUEST).match_request_data.opponent_id);
        }
    }
}
