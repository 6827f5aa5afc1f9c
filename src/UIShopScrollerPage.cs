/*
 * Runs the shop popup. On show it pauses the current page and background rendering, sets up a
 * footer and builds the scroller's sections from the configured shop sections, matching each to a
 * prefab by name. Navigation actions record a target page through GoToPageInternal, then start
 * closing through ClosePopupInternal, which sets exiting. Update then resumes rendering, pops the
 * popup and goes to the recorded page once. Bag purchases check connectivity and funds, then
 * either buy the bag or open the bag page directly. Signal_OnHide undoes the setup done on show,
 * and static fields carry startup options into the next opening.
 */
using Soccer;
using Soccer.Lighting;
using System;
using System.Collections.Generic;
using soccer;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UIShopScrollerPage : MonoBehaviour,FooterHandlerInterface
{
	/// <summary>
	/// Passed to the scroller as the initial area and reported to analytics; Signal_OnShow sets it
	/// back to null at its end, so each value serves one opening.
	/// </summary>
	public static string areaToBeShownAtStartup;
	public static BagData.BagCategory SelectedBagCategory;
	/// <summary>
	/// Decides which footer Signal_OnShow uses and whether OnBackButtonAction goes back or home;
	/// Signal_OnHide resets it to true.
	/// </summary>
	public static bool shopOpenedFromFooter = true;
	
	public GameObject footerBarGeneric;
	
	public Animator anim;
	
	/// <summary>
	/// Set by ClosePopupInternal and cleared at the end of Signal_OnShow; while it is true Update
	/// resumes rendering and pops the popup, and most input handlers return early.
	/// </summary>
	[System.NonSerialized]
	public
	static bool exiting = false;

	/// <summary>
	/// When true the enter animation is played from normalized time 1, so it shows its end pose at
	/// once; Signal_OnHide clears it.
	/// </summary>
	public static bool NoEnterAnim = false;

	public static int pageEnterId = Animator.StringToHash("Base Layer.MainPageEnter");
	public static int pageExitId = Animator.StringToHash("Base Layer.MainPageStart");

    public GameObject currencyBarPrefab;
    public RectTransform currencyBarPlaceholder;
   
    public Button customizeButton;
    public Button playWithFriendButton;

    public UIRoyaleScroller shopScroller;
    public Text tfTitle;

    [UnityEngine.SerializeField]
    public List<UIScrollableArea> ShopSectionsPrefabs;
    /// <summary>
    /// Used for any shop section whose prefab name matches no entry in ShopSectionsPrefabs; such
    /// sections get no spacing value.
    /// </summary>
    public UIScrollableArea deafultFallbackShopSection;

	[UnityEngine.SerializeField]
	public List<UIShopPurchaseItem> ShopItemsPrefabs;
	public UIShopPurchaseItem deafultFallbackShopItem;

	[HideInInspector]
	public UICurrencyBar currencyBar;
	
	public RectTransform inputBlocker;

	/// <summary>
	/// Empty means no navigation is pending; GoToPageInternal ignores requests while it holds a
	/// page, so the first request wins until Update or the next show clears it.
	/// </summary>
	private string pageToGo = string.Empty;

	/// <summary>
	/// Finds the first prefab whose object name equals the given name; a null name, a null list or
	/// no match gives the fallback item.
	/// </summary>
	public UIShopPurchaseItem GetPurchaseItemPrefab(string name)
	{
		if (name == null || ShopItemsPrefabs == null)
			return deafultFallbackShopItem;
		for (int i = 0; i < ShopItemsPrefabs.Count; i++)
		{
			if (name.Equals(ShopItemsPrefabs[i].name))
				return ShopItemsPrefabs[i];
		}
		return deafultFallbackShopItem;
	}

    public void OnCurrencyReleased(ProductData currentData)
    {
        SoccerInApps.Instance.PurchaseProduct(currentData.id);
    }

	/// <summary>
	/// Ignored while closing; with no network it defers to GameManager and stops before any sound
	/// or purchase.
	/// </summary>
	public void Signal_OnBuyBagRelease(ProductData currentData)
	{
		if (exiting)
			return;

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			GameManager.Instance.OnNetworkNotReachable();
			return;
		}

		GameAudioManager.Instance.PlaySound("click");

        // Any currency string other than "cash" counts as coins, so "gems" would be checked
        // against COINS.
        CostData.CurrencyType currencyBeingUsed = currentData.currency == "cash" ? CostData.CurrencyType.CASH : CostData.CurrencyType.COINS;
		int neededCurrency = currentData.price;

		// If the player cannot pay, the description panel closes and the shop scrolls over 0.3 to
		// the "Coins" or "Cash" section instead of buying.
		if (PlayerData.Instance.CanAfford(currencyBeingUsed, neededCurrency) == false)
		{
			UIRoot.Instance.RemoveShopBagsDescriptionPanel();
			UIRoot.Instance.ShopScrollerPage.shopScroller.AnimateTo(currencyBeingUsed == CostData.CurrencyType.COINS ? "Coins" : "Cash", 0.3f);
			return;
		}
		GameManager.Instance.BoughtAPromoBag = false;
        BagData data = ConfigurationManager.Instance.GetBagInfo(currentData.productId);
		// Overwritten with the bag's real category further down, before any purchase is made.
		UIShopPopup.SelectedBagCategory = BagData.BagCategory.premium;
        PlayerData.ProductInfo itemInInventory = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(data.category).id);
		PlayerData.ProductInfo itemInSavedInventory = null;

		// Only the common, premium and vip categories fill the second lookup; any other category
		// leaves it null.
		switch (data.category)
		{
			case BagData.BagCategory.common:
                itemInSavedInventory = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.common).id);
				break;
			case BagData.BagCategory.premium:
                itemInSavedInventory = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.premium).id);
				break;
            case BagData.BagCategory.vip:
                itemInSavedInventory = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.vip).id);
		        break;
		}

		// Only whether the total is zero matters below, so any stock greater than zero skips the
		// purchase.
		int quantityinInventory = 0;
		if (itemInInventory != null)
			quantityinInventory += itemInInventory.quantity;

		if (itemInSavedInventory != null)
			quantityinInventory += itemInSavedInventory.quantity;

		UIShopPopup.SelectedBagCategory = data.category;
		UIOpenBagPage.hasBoughtBag = true;

		// With none in stock the bag is bought through GameManager; otherwise the bag page opens
		// straight away to use the stock.
		if (quantityinInventory == 0)
		{
			switch (data.category)
			{
				case BagData.BagCategory.common:
					GameManager.Instance.BuyBag(BagData.BagCategory.common);
					break;
				case BagData.BagCategory.premium:
					GameManager.Instance.BuyBag(BagData.BagCategory.premium);
					break;
                case BagData.BagCategory.vip:
                    GameManager.Instance.BuyBag(BagData.BagCategory.vip);
		            break;
			}
		}
		else
		{
			OnBagBought();
		}
	}

    /// <summary>
    /// Does the same steps as OnBagBought but goes to the given page and leaves
    /// UIOpenBagPage.isInCareer untouched.
    /// </summary>
    public void GoToPageFromSection(string pageName)
    {

        UIRoot.Instance.RemoveShopBagsDescriptionPanel();
        UIManager.Instance.ActivePage.SendMessage("IgnoreNewsFeedUrgent", SendMessageOptions.DontRequireReceiver);

        // The current page is saved as the bag page's return page unless it is the bag page
        // itself, so the return page is never the bag page.
        if (UIManager.Instance.ActivePage.name != "OpenBagPage")
            UIOpenBagPage.prevPage = UIManager.Instance.ActivePage.name;

        UIRoot.Instance.OpenBagMenu.backClose = true;
        UIRoot.Instance.OpenBagMenu.Hide();
        UIRoot.Instance.OpenBagMenu.gameObject.SetActive(false);

        GoToPageInternal(pageName);
        ClosePopupInternal();

    }

	/// <summary>
	/// Runs directly after a purchase or when stock already exists; it hides the bag menu and
	/// queues OpenBagPage before closing the shop.
	/// </summary>
	public void OnBagBought()
	{
		UIRoot.Instance.RemoveShopBagsDescriptionPanel();
		UIManager.Instance.ActivePage.SendMessage("IgnoreNewsFeedUrgent", SendMessageOptions.DontRequireReceiver);

		if (UIManager.Instance.ActivePage.name != "OpenBagPage")
			UIOpenBagPage.prevPage = UIManager.Instance.ActivePage.name;

		UIOpenBagPage.isInCareer = false;

				UIRoot.Instance.OpenBagMenu.backClose = true;
				UIRoot.Instance.OpenBagMenu.Hide();
				UIRoot.Instance.OpenBagMenu.gameObject.SetActive(false);

		GoToPageInternal("OpenBagPage");
		ClosePopupInternal();
	}

    public void ClearAllParticles()
    {
        // Passing true includes inactive children, so particles on hidden items are cleared as
        // well.
        UIShopBagItem[] shopBagItems = shopScroller.GetComponentsInChildren<UIShopBagItem>(true);
        for (int j = 0; j < shopBagItems.Length; j++)
            shopBagItems[j].starParticle.Clear();

        UIShopBallItem[] shopBallItems = shopScroller.GetComponentsInChildren<UIShopBallItem>(true);
        for (int j = 0; j < shopBallItems.Length; j++)
            shopBallItems[j].starParticle.Clear();

        UIShopCurrencyItem[] shopCurrencyItems = shopScroller.GetComponentsInChildren<UIShopCurrencyItem>(true);
        for (int j = 0; j < shopCurrencyItems.Length; j++)
            shopCurrencyItems[j].starParticle.Clear();
    }

	/// <summary>
	/// Only records the target and tells GameManager about it; the real page change waits for
	/// Update after exiting is set.
	/// </summary>
	private void GoToPageInternal(string pageName)
	{
		if (pageToGo != string.Empty)
			return;
		// When the page being left is the hub, its skills and balls panels are removed if they are
		// showing.
		if (UIManager.Instance.ActivePageName == "HubPage")
		{
			if (UIRoot.Instance.skillsPanel.activeInHierarchy)
			{
				UIRoot.Instance.RemoveSkillsPanel();
			}

			if (UIRoot.Instance.ballsPanel.activeInHierarchy)
			{
				UIRoot.Instance.RemoveBallsPanel();
			}
		}

		pageToGo = pageName;
		GameManager.Instance.OnChangingToPage(pageName, false);
	}

	/// <summary>
	/// Starts the close: a reward page is reset, the active page is told that the big panel is
	/// going away, and clearing the animator's entering flag matches the check in Signal_OnShow.
	/// </summary>
	private void ClosePopupInternal()
	{
		if (UIManager.Instance.ActivePageName == "RewardPage")
		{
			UIRoot.Instance.ResetRewardPageComingBackFromShop();
		}

		UIManager.Instance.ActivePage.SendMessage("OnStartRemoveBigPanel", SendMessageOptions.DontRequireReceiver);
		GameAudioManager.Instance.PlaySound("menu_big_panel_close");
	    exiting = true;
		anim.SetBool("entering", false);
	}
	
	public void OnShow()
	{
		Signal_OnShow(GetComponent <UIPopup>());
	}
	
	void Signal_OnShow(UIPopup page)
	{
		UIManager.Instance.PauseCurrentPage();
		
		// The 3D scene stays visible under the special event cup reward page; on every other page
		// it is hidden.
		if (UIManager.Instance.ActivePageName != "SpecialEventCupRewardPage")
		{
			UI3DManager.Get().HideScene(true);
		}
		
		LightingManager.Instance.SetState(LightStates.None);
		AssetBundleDownloadsManager.ResumeAssetBundles();
		
		CustomizationDownloadsManager.Get().SetUpdateListenersImmediately(true);
		GameAudioManager.Instance.StopSound("lucky_ball_ready");
		// The generic footer bar is used when the shop was not opened from the footer or over the
		// in-game page; otherwise the shared footer is set up in shop mode.
		if (!shopOpenedFromFooter || UIManager.Instance.ActivePageName == "IngamePage")
		{
			footerBarGeneric.SetActive(true);
			((FooterHandlerInterface)this).OnHide();
		}
		else
		{
			footerBarGeneric.SetActive(false);
			((FooterHandlerInterface)this).Setup();
		}

		tfTitle.text = LocalizationManager.Instance.GetLocaleString("menu_shop");

		// If entering is still set the popup is already shown, so the rebuild and the static
		// resets below are skipped.
		if (anim.GetBool("entering"))
			return;

		// The currency bar is created on the first show only and reused after that.
		if (currencyBar == null)
		{
			GameObject bar = Instantiate(currencyBarPrefab) as GameObject;
			RectTransform rect = bar.GetComponent <RectTransform>();
			rect.SetParent(currencyBarPlaceholder, false);
			rect.localPosition = Vector3.zero;
			rect.localScale = Vector3.one;
			currencyBar = bar.GetComponent <UICurrencyBar>();
		}

	    currencyBar.gameObject.SetActive(true);
		currencyBar.UpdateCurrencyBar(false);
		currencyBar.LerpingHardCurrencyEnabled = true;
		currencyBar.LerpingSoftCurrencyEnabled = true;

		anim.SetBool("entering", true);

        if (NoEnterAnim)
        {
            anim.Play("MainPageEnter", 0, 1);
        }
        else
        {
		anim.Play("MainPageStart");
        }

		// Rendering stays paused while the shop is open; Update resumes it after a close, and the
		// back handler resumes the 3D view early.
		UI3DManager.Get().PauseRendering();
		Manager<Career3DManager>.Get().PauseRendering();
		UIBackgroundController.Instance.PauseRendering();

		List<UIRoyaleScroller.ScrollableAreaConfiguration> sectionsConfigurations = new List<UIRoyaleScroller.ScrollableAreaConfiguration>();

        List<ShopSectionData> allShopSections = ConfigurationManager.Instance.GetAllShopSections();
		// Null sections and sections without a prefab name are skipped. A section naming a prefab
		// absent from the list uses the fallback, or is dropped if the fallback is null.
		for (int i = 0; i < allShopSections.Count; i++)
		{
			if (allShopSections[i] != null && !String.IsNullOrEmpty(allShopSections[i].sectionPrefabName))
			{
				bool prefabFound = false;
				for (int j = 0; j < ShopSectionsPrefabs.Count; j++)
				{
					if (allShopSections[i].sectionPrefabName.Equals(ShopSectionsPrefabs[j].name))
					{
						UIRoyaleScroller.ScrollableAreaConfiguration sectionConfiguration = new UIRoyaleScroller.ScrollableAreaConfiguration()
						{
							name = allShopSections[i].sectionID,
							prefab = ShopSectionsPrefabs[j],
							data = allShopSections[i],
							spacing = allShopSections[i].spaceBelow,
						};
                        sectionsConfigurations.Add(sectionConfiguration);
						prefabFound = true;
						break;
					}
				}

				if (!prefabFound && deafultFallbackShopSection != null)
				{
					UIRoyaleScroller.ScrollableAreaConfiguration sectionConfiguration = new UIRoyaleScroller.ScrollableAreaConfiguration()
					{
						name = allShopSections[i].sectionID,
						prefab = deafultFallbackShopSection,
						data = allShopSections[i],
					};
					sectionsConfigurations.Add(sectionConfiguration);
				}
			}
		}

		shopScroller.Configure(sectionsConfigurations, areaToBeShownAtStartup);

		UIRoot.Instance.ActivateParticleCamera();

		if (SoccerAnalyticsEvents.Instance != null)
		{
			string areaBeingShown = areaToBeShownAtStartup;
			// With no requested area, analytics gets the name of the first configured section.
			if (string.IsNullOrEmpty(areaBeingShown))
				areaBeingShown = sectionsConfigurations[0].name;
			SoccerAnalyticsEvents.Instance.OnUIShopEnter(areaBeingShown);
		}
		
		SoccerPromotions promo = SoccerPromotions.Instance;
		if (promo != null)
		{
			promo.TriggerPromotionEvent("ENTER_SHOP");
			promo.OnEnteringShop();
		}

		// These resets run only after a full rebuild, making the shop ready for new navigation and
		// input.
		areaToBeShownAtStartup = null;
		pageToGo = string.Empty;
		exiting = false;
	}
	
	void Signal_OnHide(UIPopup popup)
	{
		CustomizationDownloadsManager.Get().DisableAllUpdateListenersImmediately();
		UIManager.Instance.ResumeCurrentPage();
		
		if (anim.GetBool("entering"))
			anim.SetBool("entering", false);
		
		// The scroller's content is deleted so that the next show builds it again from the
		// configuration.
		shopScroller.DeleteAll();
        NoEnterAnim = false;
		
		UIRoot.Instance.RemoveShopBagsDescriptionPanel();
		
		UIRoot.Instance.DeActivateParticleCamera();

        ((FooterHandlerInterface)this).OnHide();

		SoccerPromotions promo = SoccerPromotions.Instance;
		if (promo != null)
		{
			promo.OnExitingShop();
		}
		// Unlike the call to OnExitingShop just above, these two calls run without a null check on
		// their instances.
		SoccerAnalyticsEvents.Instance.OnUIShopExit();
		SoccerPromotions.Instance.OnLeavingShop();

		footerBarGeneric.SetActive(false);
		shopOpenedFromFooter = true;
	}
	
	/// <summary>
	/// Needs inputs enabled and no close in progress, then leaves for the hub page.
	/// </summary>
	public void Signal_OnCustomizeRelease()
	{
		if (!UIRoot.InputsEnabled)
			return;
		
		if (exiting)
			return;

		GameAudioManager.Instance.PlaySound("click");
		
		GoToPageInternal("HubPage");
		ClosePopupInternal();
	}

	/// <summary>
	/// Checks only input validity, not exiting; it sends equipped items to the server before
	/// leaving for the main page.
	/// </summary>
	public void Signal_OnHomeRelease()
	{
		if (!UIRoot.IsInputValid)
			return;
		
		ServerConnection.Instance.SendEquippedItems();
		GameAudioManager.Instance.PlaySound("click");
		GoToPageInternal("MainPage");
		ClosePopupInternal();
	}

	public void PlayWithFriendsClick()
	{
		if (exiting)
			return;

		GameAudioManager.Instance.PlaySound("click");
		// Players outside the Facebook realm get the login panel and stay in the shop; the others
		// return to their earlier friends section.
		bool loggedInFacebook = PlayerData.Instance.loginData.realm == soccer.create_session.realm_enum.realm_facebook;
		if (!loggedInFacebook)
		{
			GameAudioManager.Instance.PlaySound("menu_click");
			UIRoot.Instance.ShowFacebookInviteLoginPanel();
        }
		else
		{
			UIPlayWithFriendsPage.requestedSection = UIPlayWithFriendsPage.prevSectionBeforeShop;
			GoToPageInternal("PlayWithFriendsPage");
			ClosePopupInternal();
		}
	}
	
	public void Signal_OnBackRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		// Over the reward, in-game or cup reward pages no page change is queued and the popup just
		// closes; over other pages the current page is queued again.
		if (UIManager.Instance.ActivePageName != "RewardPage" && UIManager.Instance.ActivePageName != "IngamePage"
		    && UIManager.Instance.ActivePageName != "SpecialEventCupRewardPage")
		{
			if (UIManager.Instance.ActivePageName == "PlayWithFriendsPage")
			{
				UIPlayWithFriendsPage.requestedSection = UIPlayWithFriendsPage.prevSectionBeforeShop;
			}

			if (UIManager.Instance.ActivePageName != "SpecialEventCupRewardPage")
			{
				UI3DManager.Get().ResumeRendering();
			}

			GoToPageInternal(UIManager.Instance.ActivePageName);

		}

		ClosePopupInternal();
	}

	/// <summary>
	/// When exiting is set, this brings back rendering, pops the popup and performs the queued page
	/// change.
	/// </summary>
	private void Update()
	{
		if (exiting)
		{
			UI3DManager.Get().ResumeRendering();
			Manager<Career3DManager>.Get().ResumeRendering();
			UIBackgroundController.Instance.ResumeRendering();
			Manager<UIManager>.Get().PopPopup();
			if (pageToGo != string.Empty)
			{
				string newPage = pageToGo;

				// By resseting the pageToGo var and doing this at the begining of the update, we make sure that the GoToPage only goes accomplished once.
				pageToGo = string.Empty;

				UIManager.Instance.GoToPage(newPage);
			}
		}
	}

	/// <summary>
	/// Builds the section list the same way Signal_OnShow does, but hands it to RefreshData without
	/// a startup area.
	/// </summary>
	public void RefreshItems()
	{
		List<UIRoyaleScroller.ScrollableAreaConfiguration> sectionsConfigurations = new List<UIRoyaleScroller.ScrollableAreaConfiguration>();

		List<ShopSectionData> allShopSections = ConfigurationManager.Instance.GetAllShopSections();
		for (int i = 0; i < allShopSections.Count; i++)
		{
			if (allShopSections[i] != null && !String.IsNullOrEmpty(allShopSections[i].sectionPrefabName))
			{
				bool prefabFound = false;
				for (int j = 0; j < ShopSectionsPrefabs.Count; j++)
				{
					if (allShopSections[i].sectionPrefabName.Equals(ShopSectionsPrefabs[j].name))
					{
						UIRoyaleScroller.ScrollableAreaConfiguration sectionConfiguration = new UIRoyaleScroller.ScrollableAreaConfiguration()
						{
							name = allShopSections[i].sectionID,
							prefab = ShopSectionsPrefabs[j],
							data = allShopSections[i],
							spacing = allShopSections[i].spaceBelow,
						};
						sectionsConfigurations.Add(sectionConfiguration);
						prefabFound = true;
						break;
					}
				}

				if (!prefabFound && deafultFallbackShopSection != null)
				{
					UIRoyaleScroller.ScrollableAreaConfiguration sectionConfiguration = new UIRoyaleScroller.ScrollableAreaConfiguration()
					{
						name = allShopSections[i].sectionID,
						prefab = deafultFallbackShopSection,
						data = allShopSections[i],
					};
					sectionsConfigurations.Add(sectionConfiguration);
				}
			}
		}

		shopScroller.RefreshData(sectionsConfigurations);
	}
	
	public void UpdateCurrencyBar()
	{
		// Runs only while the shop is active and its bar exists, and it updates the bar twice,
		// with true and with false.
		if (gameObject.activeInHierarchy && currencyBar != null)
		{
			currencyBar.UpdateInterfaceCurrency(true);
            currencyBar.UpdateInterfaceCurrency(false);
		}
	}
	
	/// <summary>
	/// The input blocker and the global input flag always change together, so one state tells the
	/// other.
	/// </summary>
	public void SetShopInteraction(bool enabled)
	{
		if (enabled)
		{
			inputBlocker.gameObject.SetActive(false);
			UIRoot.inputsEnabled = true;
		}
		else
		{
			inputBlocker.gameObject.SetActive(true);
			UIRoot.inputsEnabled = false;
		}
	}

	public bool GetShopInteraction()
	{
		// Reads the blocker's state in the hierarchy, so it reports true whenever the shop itself
		// is inactive.
		return !inputBlocker.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Ignored while closing; a shop not opened from the footer goes back to the page below, while
	/// one opened from the footer goes home.
	/// </summary>
	protected void OnBackButtonAction()
	{
		if (exiting)
			return;
		
		if (!shopOpenedFromFooter)
		{
			Signal_OnBackRelease();
		}
		else
		{
			Signal_OnHomeRelease();
		}
	}

	#region FooterHandlerInterface implement

	void FooterHandlerInterface.Initialize()
	{
	}
	
	/// <summary>
	/// Without a FooterManager nothing happens; with one, the shared footer's customize and friend
	/// buttons become this page's buttons.
	/// </summary>
	void FooterHandlerInterface.Setup()
	{
		if (FooterManager.Instance != null)
		{
			FooterManager.Instance.HideBar();
			
			footerBarGeneric.SetActive(false);
			
			FooterManager.Instance.Setup(gameObject,FooterBar.FooterStatus.shop);
			customizeButton = FooterManager.Instance.Footer.BtnCustomize;
			playWithFriendButton = FooterManager.Instance.Footer.BtnFriend;
		}
	}
	
	void FooterHandlerInterface.OnHide()
	{
		// The footer stays visible while the reward page is active.
		if (!UIRoot.Instance.RewardPage.gameObject.activeInHierarchy)
		{
			FooterManager.Instance.HideBar();
		}
	}
	void FooterHandlerInterface.OnFriendClick(object sender, EventArgs e)
	{
		PlayWithFriendsClick();
	}
	
	void FooterHandlerInterface.OnCustomizeClick(object sender, EventArgs e)
	{
		Signal_OnCustomizeRelease();
	}
	
	void FooterHandlerInterface.OnHomeClick(object sender, EventArgs e)
	{
		Signal_OnHomeRelease();
	}
	
	/// <summary>
	/// Does nothing when the shop button is clicked.
	/// </summary>
	void FooterHandlerInterface.OnShopClick(object sender, EventArgs e)
	{
	}

	#endregion
}
