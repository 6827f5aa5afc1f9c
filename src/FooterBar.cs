/*
 * Drives a bottom navigation bar of four tab buttons (main, friend, customize, shop) in a Unity
 * UI. updateStatus picks the highlighted tab from the state field and refreshes the friend,
 * customize and shop badges. It also enables or disables tabs using the connection and login flags
 * held on FooterManager.Instance. Release signals do nothing while UIRoot.inputsEnabled is false;
 * otherwise they raise one of four events, which FooterManager.Setup clears through Reset and
 * binds to the current page's handler. Before raising the shop event, the shop signals write a
 * section name into the static UIShopScrollerPage.areaToBeShownAtStartup.
 */
using soccer;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FooterBar : MonoBehaviour
{
    public enum FooterStatus
    {
        main,
        friend,
        customize,
        shop,

        /// <summary>
        /// Any value outside the four tab values, such as otherPage, falls to the default case in
        /// updateStatus and leaves no tab highlighted.
        /// </summary>
        otherPage = 100
    };

    public FooterStatus state;
    public Button BtnMain;
    public Button BtnFriend;
    public Button BtnCustomize;
    public Button BtnShop;

    public Color NormalColor;
    public Color HighLightColor;

    public UIShopButton shopButton;

    public GameObject friendsOnlineBadgeGo;
    public Text tfFriendOnlineBadge;

    public GameObject customizeBadgeGo;
    public Text tfCustomizeBadge;

    [Header("rewardAnimation")]
    public Image HomeIcon;
    public GameObject HomeGlow;
    public UIPromoBadgeController promoBadgeController;

    /// <summary>
    /// The tab currently drawn in highlight colors; HighlightButton reads it to restore that tab
    /// before painting a new one.
    /// </summary>
    private Button hightlightButton;

    void Start()
    {
        // The bar starts hidden; FooterManager.Setup activates it before calling updateStatus.
        gameObject.SetActive(false);

        if (SoccerPromotions.Instance != null)
        {
            SoccerPromotions.Instance.RegisterPromoBadgeController(promoBadgeController);
        }
    }

    /// <summary>
    /// Clears every subscriber of the four click events, so a later Setup attaches one page's
    /// handlers without the previous page's handlers still firing.
    /// </summary>
    public void Reset()
    {
        // remove all listeners
        OnHomeClickEventHandler = null;
        OnfriendClickEventHandler = null;
        OnCustomizeClickEventHandler = null;
        OnShopClickEventHandler = null;
    }

    #region HOME
    public event System.EventHandler OnHomeClickEventHandler;
    #endregion

    #region FRIEND
    public event System.EventHandler OnfriendClickEventHandler;
    #endregion

    #region CUSTOMIZE
    public event System.EventHandler OnCustomizeClickEventHandler;
    #endregion

    #region SHOP
    public event System.EventHandler OnShopClickEventHandler;
    #endregion

    /// <summary>
    /// A null argument keeps the stored state and only refreshes highlight, badges and
    /// interactivity, which is how FooterManager.RequestUpdate calls it.
    /// </summary>
    public void updateStatus(FooterStatus? status = null)
    {
        if (status != null)
        {
            state = (FooterStatus)status;
        }

        switch (state)
        {
            case FooterStatus.main:
                HighlightButton(BtnMain);
                break;
            case FooterStatus.friend:
                HighlightButton(BtnFriend);
                break;
            case FooterStatus.customize:
                HighlightButton(BtnCustomize);
                break;
            case FooterStatus.shop:
                HighlightButton(BtnShop);
                break;
            default:
                HighlightButton(null);
                break;
        }

        // The customize badge is hidden only when this call explicitly switches to the customize
        // tab: updateStatus(customize) passes false, while a later updateStatus() with state still
        // customize passes true and may show it again.
        updateCustomizeButton(!(state == FooterStatus.customize && (status != null)));

        updateFriendButton();
        updateShopButton();

        // Reads isConnected from FooterManager.Instance, so FooterManager must assign it before
        // this runs.
        UpdateBtnsForConnectionState(FooterManager.Instance.isConnected);
    }

    public void Signal_OnHomeButtonRelease()
    {
        if (!UIRoot.inputsEnabled)
        {
            return;
        }

        if (OnHomeClickEventHandler != null)
        {
            OnHomeClickEventHandler(this, null);
        }
    }

    public void Signal_OnFriendButtonRelease()
    {
        if (!UIRoot.inputsEnabled)
        {
            return;
        }

        if (OnfriendClickEventHandler != null)
        {
            OnfriendClickEventHandler(this, null);
        }

        // Marks the guest friend badge as seen; for a guest, updateFriendButton shows the badge
        // only while this flag is false, so it is hidden here at once instead of at the next
        // refresh.
        Manager<UserPlayerPrefsHandler>.Get().GuestFriendBadgeShown = true;

        if (!FooterManager.Instance.isLogged)
        {
            friendsOnlineBadgeGo.SetActive(false);
        }
    }

    public void Signal_OnCustomizeButtonRelease()
    {
        if (!UIRoot.inputsEnabled)
        {
            return;
        }

        if (OnCustomizeClickEventHandler != null)
        {
            OnCustomizeClickEventHandler(this, null);
        }
    }

    public void Signal_OnShopButtonRelease()
    {
        if (!UIRoot.inputsEnabled)
        {
            return;
        }
        // When the new-deal bubble is showing, the shop section is chosen by priority: Pom first,
        // then common store promos, then official-kit promos; if none qualify the section field is
        // left unchanged.
        if (UIPromoSmallBadgeStateManager.Instance != null && UIPromoSmallBadgeStateManager.Instance.IsBubbleNewDealVisible())
        {
            bool existsActivePom = (SoccerPom.Instance.ExistsActivePromo || SoccerPom.Instance.ShouldShowExtraBadgeForPendingRequest);
            bool existsActiveStorePromo = (FooterBar.GetActiveCommonPromos().Count > 0 || SoccerTierPromotions.Instance.ShouldShowExtraBadgeForPendingRequest);
            bool existsActiveKitPromo = SoccerStoreChanges.Instance.GetPromoIdsWithStoreChangesForOfficialKits().Count > 0;
            if (existsActivePom)
            {
                ForcePomSectionInShop();
            }
            else if (existsActiveStorePromo)
            {
                ForcePromoSectionInShop();
            }
            else if (existsActiveKitPromo)
            {
                FooterBar.ForceOfficialKitsSectionInShop();
            }
        }
        // Checked after the deal choice, so a visible new-kit bubble overrides it and sets Kits.
        if (UIPromoSmallBadgeStateManager.Instance != null && UIPromoSmallBadgeStateManager.Instance.IsBubbleNewKitVisible())
        {
            ForceOfficialKitsSectionInShop();
        }

        // Raised only after the section field is written, so subscribers run with the section
        // already chosen.
        if (OnShopClickEventHandler != null)
        {
            OnShopClickEventHandler(this, null);
        }
    }

    /// <summary>
    /// Collects active promotion ids that are neither tied to official-kit store changes nor
    /// excluded by IsPomOrNoBubblePromo; with none left the list is empty and
    /// existsActiveStorePromo depends only on the tier-promotion flag.
    /// </summary>
    static private List<string> GetActiveCommonPromos()
    {
        List<string> promoIds = new List<string>();
        List<string> promosForKits = SoccerStoreChanges.Instance.GetPromoIdsWithStoreChangesForOfficialKits();
        foreach (string promoId in SoccerPromotions.Instance.GetAllActivePromoIds())
        {
            if (promosForKits.Contains(promoId) || IsPomOrNoBubblePromo(promoId))
            {
                continue;
            }
            promoIds.Add(promoId);
        }
        return promoIds;
    }

    /// <summary>
    /// A promo is excluded if it is the active Pom promo, is flagged as a no-new-deal promo, or
    /// IsTimeframePromo reports it; any one of the three is enough.
    /// </summary>
    static private bool IsPomOrNoBubblePromo(string promoId)
    {
        bool isPomPromo = SoccerPom.Instance.ExistsActivePromo && SoccerPom.Instance.GetActivePromoId().Equals(promoId);
        bool isNoBubblePromo = UIPromoSmallBadgeStateManager.Instance.IsNoNewDealPromo(promoId);
        bool isExtraTimePromo = SoccerPromotions.Instance.PromoExtraData.IsTimeframePromo(promoId);
        return isPomPromo || isNoBubblePromo || isExtraTimePromo;
    }

    public void Signal_OnShopButtonReleasePromo()
    {
        if (!UIRoot.inputsEnabled)
        {
            return;
        }

        Signal_OnShopButtonRelease();
    }

    /// <summary>
    /// Sets Kits regardless of which bubbles are visible and skips the priority choice made in
    /// Signal_OnShopButtonRelease.
    /// </summary>
    public void Signal_OnShopButtonReleaseOfficialKit(int kitId)
    {
        if (!UIRoot.inputsEnabled)
        {
            return;
        }
        FooterBar.ForceOfficialKitsSectionInShop();
        if (OnShopClickEventHandler != null)
        {
            OnShopClickEventHandler(this, null);
        }
    }

    static private void ForcePomSectionInShop()
    {
        UIShopScrollerPage.areaToBeShownAtStartup = "Pom";
    }

    static private void ForcePromoSectionInShop()
    {
        UIShopScrollerPage.areaToBeShownAtStartup = "Promo";
    }

    static private void ForceOfficialKitsSectionInShop()
    {
        UIShopScrollerPage.areaToBeShownAtStartup = "Kits";
    }

    /// <summary>
    /// The main tab is not touched, so it stays usable offline; the other three follow isConnected.
    /// </summary>
    public void UpdateBtnsForConnectionState(bool isConnected)
    {
        BtnShop.interactable = isConnected;
        BtnFriend.interactable = isConnected;
        BtnCustomize.interactable = isConnected;
        if (UIPromoSmallBadgeStateManager.Instance != null)
        {
            UIPromoSmallBadgeStateManager.Instance.RefreshUI(isConnected);
        }
    }

    private void GoToPageInternal(string pageName)
    {
    }

    /// <summary>
    /// Restores the previous tab with NormalColor as its resting color, then paints the new one
    /// with HighLightColor for every state; passing null only clears the old highlight.
    /// </summary>
    private void HighlightButton(Button button)
    {
        if (hightlightButton != null)
        {
            ColorBlock colorBlc;
            colorBlc = new ColorBlock();
            colorBlc.highlightedColor = HighLightColor;
            colorBlc.normalColor = NormalColor;
            colorBlc.pressedColor = HighLightColor;
            colorBlc.disabledColor = HighLightColor;
            colorBlc.colorMultiplier = 1f;
            hightlightButton.colors = colorBlc;
        }

        hightlightButton = button;

        if (hightlightButton != null)
        {
            ColorBlock colorBlc;
            colorBlc = new ColorBlock();
            colorBlc.highlightedColor = HighLightColor;
            colorBlc.normalColor = HighLightColor;
            colorBlc.pressedColor = HighLightColor;
            colorBlc.disabledColor = HighLightColor;
            colorBlc.colorMultiplier = 1f;
            hightlightButton.colors = colorBlc;
        }
    }

    /// <summary>
    /// Logged-in users see the online-friends count, hidden at zero; guests see a fixed "1" until
    /// they press the friend tab once, after which the badge stays hidden.
    /// </summary>
    private void updateFriendButton()
    {
        if (FooterManager.Instance.isLogged)
        {
            int friendsOnlineNumber = PlayWithFriendsManager.Instance.GetFriendsOnlineNumber();
            friendsOnlineBadgeGo.SetActive(friendsOnlineNumber > 0);
            tfFriendOnlineBadge.text = friendsOnlineNumber.ToString();
        } 
        else if (!Manager<UserPlayerPrefsHandler>.Get().GuestFriendBadgeShown)
        {
            friendsOnlineBadgeGo.SetActive(true);
            tfFriendOnlineBadge.text = "1";
        } 
        else
        {
            friendsOnlineBadgeGo.SetActive(false);
        }
    }

    private void updateCustomizeButton(bool show)
    {
        if (FooterManager.Instance.isConnected && show)
        {
            // Sums possible ball upgrades and possible stat upgrades; for example 2 and 1 show
            // "3", while a sum of 0 hides the badge. The badge is also hidden offline or when show
            // is false.
            int availableCount = Manager<BallsManager>.Get().GetPossibleBallUpgradeCount() + Soccer.SkillsManager.Instance.GetPossibleStatUpgradeCount();
            customizeBadgeGo.SetActive(availableCount > 0);
            tfCustomizeBadge.text = availableCount.ToString();
        }
        else
        {
            customizeBadgeGo.SetActive(false);
        }
    }

    private void updateShopButton()
    {
        shopButton.Setup();
    }
}
