/*
 * Runs the tiers selection page for a challenge against a friend. On show it fills in the labels,
 * the player's and the challenged friend's names, levels and avatars, matches the two mode buttons
 * to GameManager's challenge gameplay type and builds the tiers scroller from
 * ConfigurationManager.tiersData. The two mode handlers switch GameplayTypeForOffgameChallenge,
 * rebuild the scroller and try to keep the selected tier index. The back button navigates at once,
 * while a page change queued in pageToGo is carried out by Update only when the animator reaches
 * the exit state. Shop popup notifications hide and restore disactivablesElements, and friend
 * avatars arrive through sprite cache callbacks.
 */
using UnityEngine;
using soccer;
using System.Collections.Generic;

/// <summary>
/// UIChallengeTiersPage class
/// Levels selection page
/// </summary>
public class UIChallengeTiersPage : MonoBehaviour
{
	/// <summary>
	/// Static, so it holds across page instances. Signal_OnBackRelease compares it with
	/// "PlayWithFriendsPage" and "LeaderboardPopup" to pick the return route, and any other value
	/// falls through to the career or main page.
	/// </summary>
	public static string backTo = string.Empty;
    public UnityEngine.UI.Button btBack;		// back button

    public Animator anim;

    public UnityEngine.UI.Text tfTitle;     // page title TextField

    /// <summary>
    /// Hash of the full animator state path, computed once. Update compares the base layer's
    /// current state against it to tell when the exit animation has finished.
    /// </summary>
    public static int pageExitId = Animator.StringToHash("Base Layer.TiersPageStart");

    public UITiersScroller tiersScroller; // scroller to manage scoller & items (positions, update & input)

    public GameObject friendAdjustRoot;
    public UnityEngine.UI.Image friendAvatarImage;
    public UnityEngine.UI.Text tfFriendName;
    public UnityEngine.UI.Text tfFriendLevel;

    public UnityEngine.UI.Image userAvatarImage;
    public UnityEngine.UI.Text tfUserName;
    public UnityEngine.UI.Text tfUserLevel;

    public ButtonStateSwapper attackerDefender;
    public ButtonStateSwapper shootingRace;

    public UnityEngine.UI.Text attackerDefenderLabel;
    public UnityEngine.UI.Text shootingRaceLabel;

    /// <summary>
    /// Forced active on show, all hidden once a shop popup has appeared, and all shown again when
    /// that popup's removal starts.
    /// </summary>
    public List<GameObject> disactivablesElements;
    /// <summary>
    /// Last friend avatar URL requested, kept so OnFriendAvatarReceived can drop replies that
    /// belong to an earlier request.
    /// </summary>
    private string friendAvatarUrl;

    /// <summary>
    /// Empty means no navigation is pending. A non-empty value makes GoToPageInternal ignore
    /// further requests until Update consumes it.
    /// </summary>
    private string pageToGo = string.Empty;

    public bool ActualTiersInfoIsActive()
    {
        return false;
    }

    public UITierItem GetActualTiers()
    {
        // Reads the scroller's current index and returns the UITierItem component on the item at
        // that position in Items().
        return tiersScroller.scrollerController.Items()[tiersScroller.scrollerController.GetActualItemIdx()].GetComponent<UITierItem>();
    }

    private void Signal_OnShow(UIPage page)
    {
        UIBackgroundController.Instance.ResumeRendering();

        tfTitle.text = LocalizationManager.Instance.GetLocaleString("tiers_challenge_title");
        attackerDefenderLabel.text = LocalizationManager.Instance.GetLocaleString("tiers_challenge_freekicks");
        shootingRaceLabel.text = LocalizationManager.Instance.GetLocaleString("tiers_challenge_shootout");

        // Until player data is ready, the name and level show dash placeholders.
        if(PlayerData.Instance.dataPlayerReady)
        {
            tfUserName.text = PlayerData.Instance.userData.diplay_name;
            tfUserLevel.text = PlayerData.Instance.userData.level.ToString();
        }
        else
        {
            tfUserName.text = "---";
            tfUserLevel.text = "-";
        }
        if(PlayerData.Instance.avatarReceived)
        {
            SetupAvatarImage(PlayerData.Instance.userData.avatar);
        }
        else
        {
            SetupAvatarImage(Manager<UIData>.Get().DefaultAvatarSprite);
        }

        for ( int i = 0, totElem = disactivablesElements.Count; i < totElem; ++i)
        {
            if(!disactivablesElements[i].activeSelf)
            {
                disactivablesElements[i].SetActive(true);
            }
        }

        attackerDefender.SetEnabled();
        attackerDefender.SetSelected(GameManager.Instance.GameplayTypeForOffgameChallenge == GameManager.GameplayTypes.Penaltykick);

        shootingRace.SetEnabled();
        shootingRace.SetSelected(GameManager.Instance.GameplayTypeForOffgameChallenge == GameManager.GameplayTypes.TargetRace);

        friend_info challengingFriendInfo = GameManager.Instance.ChallengingFriendInfo;

        if(challengingFriendInfo != null)
        {
            // Normal friends use a per-user avatar URL in the temporary cache category. Display
            // names that start with the guest prefix switch to the shared default avatar URL in
            // the permanent category.
            string requestCategory = SpriteCacheManager.TEMPORARY_CATEGORY;
            friendAvatarUrl = ServerConnection.Instance.GetAvatarUrl(challengingFriendInfo.user_id, ServerConnection.AvatarUrlSizeTier.Default);
            if(challengingFriendInfo.display_name.StartsWith(ServerConnection.Instance.guestPrefix))
            {
                friendAvatarUrl = ServerConnection.Instance.GetDefaultAvatarUrl();
                requestCategory = SpriteCacheManager.PERMANENT_CATEGORY;
            }

            // When the cache has nothing yet, the default sprite is shown. OnFriendAvatarReceived
            // swaps in the real avatar later if its URL still matches friendAvatarUrl.
            Sprite cachedSpriteValue = SpriteCacheManager.Instance.GetSpriteFromCache(friendAvatarUrl, requestCategory, OnFriendAvatarReceived, OnFriendAvatarFailedReceived);
            if(cachedSpriteValue == null)
            {
                friendAvatarImage.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
            }
            // For non-guest names, the display name and the configured string are passed to
            // GameUtils.GetSubstringBeforeLastOcurrenceOf. The result is written back into the
            // friend_info object held by GameManager, so later readers of ChallengingFriendInfo
            // see the shortened name.
            if(!challengingFriendInfo.display_name.StartsWith(ServerConnection.Instance.guestPrefix))
            {
                string guestPrefixUsername = ConfigurationManager.Instance.GetUsernameLimitCharacters();
                challengingFriendInfo.display_name = GameUtils.GetSubstringBeforeLastOcurrenceOf(challengingFriendInfo.display_name,guestPrefixUsername);
            }
            tfFriendName.text = challengingFriendInfo.display_name;
            tfFriendLevel.text = challengingFriendInfo.level.ToString();

            UpdateFriendAlignment();
        }

        // Copies the challenge mode into GameplayTypeForOffgame before the scroller is built, so
        // both fields agree.
        GameManager.Instance.GameplayTypeForOffgame = GameManager.Instance.GameplayTypeForOffgameChallenge;
        UITiersPage.ShowMoreExpensiveTier = false;

        tiersScroller.gameObject.SetActive(true);
        tiersScroller.InitScroller(ConfigurationManager.Instance.tiersData, false);

        // Normalized time 1 jumps straight to the end of the enter animation. Clearing pageToGo
        // afterwards lets a new navigation request be queued.
        anim.Play("TiersPageEnter", 0, 1f);
        anim.SetBool("entering", true);
        pageToGo = string.Empty;
    }

    private void Signal_OnHide(UIPage page)
    {
    }

    /// <summary>
    /// Signal_OnBackRelease
    /// Back released
    /// </summary>
    public void Signal_OnBackRelease()
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click");

        // Route order: the friends page comes first, then career mode (current or previous), and
        // only otherwise the main page. On the main page, a "LeaderboardPopup" origin also reopens
        // that popup without its enter animation.
        if(backTo.Equals("PlayWithFriendsPage"))
        {
            UIPlayWithFriendsPage.requestedSection = UIPlayWithFriendsPage.Sections.playSection;
            GameManager.Instance.OnChangingToPage("PlayWithFriendsPage", false);
            UIManager.Instance.GoToPage("PlayWithFriendsPage");
        }
        else
        {
            if (GameManager.isInCareerMode || GameManager.wasInCareerModeBefore)
            {
                GameManager.Instance.OnChangingToPage("Career3DPage", false);
                UIManager.Instance.GoToPage("Career3DPage");
            }
            else
            {
                GameManager.Instance.OnChangingToPage("MainPage", false);
                UIManager.Instance.GoToPage("MainPage");
                if(backTo.Equals("LeaderboardPopup"))
                {
                    UILeaderboardPopup.NoEnterAnim = true;
                    UIManager.Instance.PushPopup("LeaderboardPopup");
                }
            }
        }
    }


    /// <summary>
    /// Queues a page change and keeps only the first request until Update consumes it. Clearing
    /// "entering" starts the exit animation, and GameManager is told about the change before the
    /// page actually switches.
    /// </summary>
    private void GoToPageInternal(string pageName)
    {
        if ( pageToGo != string.Empty )
        {
            return;
        }
        pageToGo = pageName;
        anim.SetBool("entering", false);
        GameManager.Instance.OnChangingToPage(pageToGo, false);
    }

    private void Update()
    {
        if (pageToGo != string.Empty)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {
                // pageToGo is cleared before GoToPage so the switch fires only once, even if the
                // animator stays in the exit state for several frames.
                string pageName = pageToGo;
                pageToGo = string.Empty;

                UIManager.Instance.GoToPage(pageName);
            }
        }
    }

    public void Signal_OnShootingRaceRelease()
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click");

        // The index is captured before InitScroller rebuilds the items and restored only if it is
        // still inside the new item count. For example, index 4 with 3 items keeps whatever
        // position InitScroller set.
        int lastIdx = tiersScroller.scrollerController.GetActualItemIdx();
        GameManager.Instance.GameplayTypeForOffgameChallenge = GameManager.GameplayTypes.TargetRace;
        attackerDefender.SetSelected(false);
        shootingRace.SetSelected(true);
        GameManager.Instance.GameplayTypeForOffgame = GameManager.Instance.GameplayTypeForOffgameChallenge;

        tiersScroller.InitScroller(ConfigurationManager.Instance.tiersData, false);

        if(lastIdx < tiersScroller.scrollerController.scrollTotItems)
        {
            tiersScroller.scrollerController.SetScrollActualItemIdx(lastIdx);
        }
    }

    public void Signal_OnFreeKicksRelease()
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click");

        // Same flow as the shooting race handler, selecting Penaltykick instead of TargetRace.
        int lastIdx = tiersScroller.scrollerController.GetActualItemIdx();
        GameManager.Instance.GameplayTypeForOffgameChallenge = GameManager.GameplayTypes.Penaltykick;
        attackerDefender.SetSelected(true);
        shootingRace.SetSelected(false);
        GameManager.Instance.GameplayTypeForOffgame = GameManager.Instance.GameplayTypeForOffgameChallenge;

        tiersScroller.InitScroller(ConfigurationManager.Instance.tiersData, false);

        if(lastIdx < tiersScroller.scrollerController.scrollTotItems)
        {
            tiersScroller.scrollerController.SetScrollActualItemIdx(lastIdx);
        }
    }

    public void OnLoadingPopupClose()
    {
        tiersScroller.gameObject.SetActive(true);
    }

    private void OnShopPopupAppearing()
    {
        
    }

    private void OnShopPopupAppeared()
    {
        for ( int i = 0, totElem = disactivablesElements.Count; i < totElem; ++i)
        {
            disactivablesElements[i].SetActive(false);
        }
    }

    private void OnShopPopupRemoved()
    {
    }

    private void OnStartRemoveShopPopup()
    {
        for ( int i = 0, totElem = disactivablesElements.Count; i < totElem; ++i)
        {
            disactivablesElements[i].SetActive(true);
        }
    }

    /// <summary>
    /// Forwards the refresh to the UITierItem on every scroller item, so each item must carry that
    /// component.
    /// </summary>
    private void OnRefreshTiersDownloads()
    {
        GameObject[] items = tiersScroller.scrollerController.Items();

        foreach(GameObject item in items)
        {
            item.GetComponent<UITierItem>().OnRefreshTiersDownloads();
        }
    }

    private void SetupAvatarImage(Sprite sprite)
    {
        this.userAvatarImage.sprite = sprite;
    }

    private void UpdateFriendAlignment()
    {
    }

    /// <summary>
    /// A reply for a different URL is ignored, for example one requested for a friend shown before
    /// the current one.
    /// </summary>
    private void OnFriendAvatarReceived(Sprite avatarSprite, string requestedUrl)
    {
        if(friendAvatarUrl != requestedUrl)
        {
            return;
        }
        friendAvatarImage.sprite = avatarSprite;
    }

    private void OnFriendAvatarFailedReceived(string requestedUrl)
    {
    }
}
