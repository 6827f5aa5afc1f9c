// The main page: play buttons (free kicks, shooting race, career, friends), the user panel, customization, the timed bags bar and the special event badge.
using UnityEngine;

public class UIMainPage : MonoBehaviour
{
	public UITimedBagsBar timedBagsBar;
	public UISpecialEventBadgeBase specialEventBadge;
	public GameObject loadingGo;
	public GameObject facebookLoginButtonGo;
	public GameObject currencyBarPrefab;
	public RectTransform currencyBarPlaceholder;
	public GameObject userPanelPrefab; // the user panel (profile, leaderboards, free cash, gifts), as the tiers page has it
	public RectTransform userPanelPlaceholder;
	public UIStartPageMenu startPageMenu; // the play menu's buttons, switched off by its Awake until the page shows it

	[HideInInspector]
	public bool exiting;

	private UICurrencyBar currencyBar;
	private UIUserPanel userPanel;

	private void Signal_OnShow(UIPage page)
	{
		exiting = false;

		if (currencyBar == null)
		{
			GameObject go = Instantiate(currencyBarPrefab);
			go.GetComponent<RectTransform>().SetParent(currencyBarPlaceholder, false);
			currencyBar = go.GetComponent<UICurrencyBar>();
		}

		if (userPanel == null)
		{
			GameObject go = Instantiate(userPanelPrefab);
			go.GetComponent<RectTransform>().SetParent(userPanelPlaceholder, false);
			userPanel = go.GetComponent<UIUserPanel>();
		}
		userPanel.SetupUserPanel();
		userPanel.SetupAvatar();

		startPageMenu.gameObject.SetActive(true);
		startPageMenu.EnterStartPageMenu();
		UIBackgroundController.Instance.EnterGameModeMenu(); // the menu's inputs on (its Facebook sign-in turned them off)
		timedBagsBar.OnShow();
		SetupElements();
		ConfigureSpecialEventBadge(false);
		RefreshButtons();

		// The day's bonus that the server's trigger held back, to collect once.
		if (GameManager.FirstSessionGiftAvailable)
		{
			GameManager.FirstSessionGiftAvailable = false;
			UIRoot.Instance.ShowDailyBonusPanel(LocalizationManager.Instance.GetLocaleString("daily_comeback_title"), LocalizationManager.Instance.GetLocaleString("daily_comeback_descr"),
				GameManager.DailyBonusQuantity, GameManager.DailyBonusType == soccer.session_state.daily_bonus_enum.HARD_CURRENCY);
		}
	}

	// The user's data changed (UIManager's broadcast): its panel again.
	public void UpdateInterface()
	{
		if (userPanel != null)
			userPanel.SetupUserPanel();
	}

	public void SetupElements()
	{
		currencyBar.UpdateCurrencyBar(false);
		ToggleLoading(false);
	}

	public void ToggleLoading(bool loading)
	{
		loadingGo.SetActive(loading);
	}

	public void ConfigureSpecialEventBadge(bool animate)
	{
		SpecialEventsManager events = Manager<SpecialEventsManager>.Get();
		bool show = events.HasActiveEvent() || events.HasVisibleEvent();
		// the event's own badge when its views have one (CustomViewManager), else the page's
		UISpecialEventBadgeBase badge = events.HasActiveEvent() ? Manager<CustomViewManager>.Get().GetSpecialEventBadge(events.GetActiveEvent(false).thisEvent.customEventTag) : null;
		if (badge == null)
			badge = specialEventBadge;
		if (badge != specialEventBadge)
			specialEventBadge.gameObject.SetActive(false);
		badge.gameObject.SetActive(show);
		if (show)
			badge.OnShow();
	}

	public void RefreshButtons()
	{
		facebookLoginButtonGo.SetActive(!SoccerFacebook.Instance.IsLoggedIn);
	}

	public void PlayMultiplayerFreeKicks()
	{
		if (!CanLeave())
			return;

		GameManager.Instance.GameplayTypeForOffgame = GameManager.GameplayTypes.Penaltykick;
		GoToPageInternal("TiersPage");
	}

	public void PlayMultiplayerShootingRace()
	{
		if (!CanLeave())
			return;

		// Offline the button reads "practice" (UIStartPageMenu): the practice tier, played alone, not the race's queue.
		bool connected = ServerConnection.Instance.IsConnected() && !PlayerData.Instance.loginData.offlineMode;
		GameManager.Instance.GameplayTypeForOffgame = connected ? GameManager.GameplayTypes.TargetRace : GameManager.GameplayTypes.Practice;
		GoToPageInternal("TiersPage");
	}

	public void PlayMultiplayer1VS1Click()
	{
		if (!CanLeave())
			return;

		GoToPageInternal("TiersPage");
	}

	public void PlayCareerClick()
	{
		if (!CanLeave())
			return;

		GoToPageInternal("Career3DPage");
	}

	public void PlayWithFriendsClick()
	{
		if (!CanLeave())
			return;

		if (PlayerData.Instance.loginData.realm != soccer.create_session.realm_enum.facebook)
		{
			UIRoot.Instance.ShowFacebookInviteLoginPanel();
			return;
		}

		if (UIUserPanel.goingToGiftingPage)
		{
			UIPlayWithFriendsPage.requestedSection = GiftingManager.Instance.GetInboxGiftsBadgeCount() > 0 ? UIPlayWithFriendsPage.Sections.inboxSection : UIPlayWithFriendsPage.Sections.sendGiftSection;
			UIUserPanel.goingToGiftingPage = false;
		}
		else
		{
			UIPlayWithFriendsPage.requestedSection = UIPlayWithFriendsPage.Sections.playSection;
		}

		GoToPageInternal("PlayWithFriendsPage");
	}

	public void Signal_OnCustomizeRelease()
	{
		if (!CanLeave())
			return;

		UICustomizePage.prevPage = "MainPage";
		GoToPageInternal("HubPage");
	}

	public void GoToOpenBagPage(TimedBag bag)
	{
		ServerConnection.Instance.SendOpenReadyTimedBag(bag.slotId + 1);
		ShowOpenBagPage(bag);
	}

	// A timed bag opened, free or paid (the server's answer then in hand), shown on OpenBagPage.
	public void ShowOpenBagPage(TimedBag bag)
	{
		UIShopPopup.SelectedBagCategory = bag.data.Category;
		UIOpenBagPage.prevPage = "MainPage";
		GoToPageInternal("OpenBagPage");
	}

	bool CanLeave()
	{
		if (exiting) // the button's handler (UIStartPageMenu) asked UIRoot.IsInputValid already this frame
			return false;

		GameAudioManager.Instance.PlaySound("click", false);
		return true;
	}

	void GoToPageInternal(string pageName)
	{
		GameManager.Instance.OnChangingToPage(pageName);
		UIManager.Instance.GoToPage(pageName);
	}
}
