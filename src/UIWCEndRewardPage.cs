/*
 * Shows the end screen of a championship special event and, when there is one, lets the player
 * collect the reward. On show it resolves the event and its color data, hides the content behind a
 * spinner and asks WclManager for new standings, and Update repeats that request every six seconds
 * until an answer comes. OnLeaderboardUpdate fills the top three, the profile, the reward and the
 * bottom text. It then does one of three things: it sends an award request whose reply arrives in
 * OnRewardResponse, it shows the leaderboard layout with no reward, or it shows an award that has
 * already arrived with a collect button. Collecting credits the currency, and 1.5 seconds later an
 * out-then-in animation switches to the leaderboard layout. The static flags carry the award state
 * from one showing to the next, and canGoBack and shouldCollectReward decide what the back action
 * does.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class UIWCEndRewardPage : MonoBehaviour, ISpecialEventStateListener {
	
	/// <summary>
	/// When this is set and AwardConsumed is false, the next show queues an award request that is
	/// sent once the leaderboard arrives. It is cleared on that show and again when the request
	/// goes out.
	/// </summary>
	public static bool SendServerRequest;

	/// <summary>
	/// Lets OnLeaderboardUpdate show a waiting award without sending a request. The award branch
	/// and OnRewardResponse both set it to false and set AwardConsumed to true, and that blocks
	/// award requests on later shows.
	/// </summary>
	public static bool AwardReceived = false;
	public static bool AwardConsumed = false;

	/// <summary>
	/// Chooses the "Starting" clip with a delayed sound instead of "Idle". Signal_OnShow sets it
	/// back to true, so setting it to false skips the entrance for only one show.
	/// </summary>
	public static bool AnimateEntrance = true;

	public Animator anim;
	public UICustomVerticalGroup verticalGroup;
	public GameObject rootGo;
	public GameObject loadingGO;

	[Header("Particle Effects")]
	public ParticleSystem fireworksEffect;
	public ParticleSystem downfallWithFireworksEffect;
	public ParticleSystem downfallEffect;

	public Transform fireworksPlaceholder;
	public Transform downfallPlaceholder;
	/// <summary>
	/// Maps a country code to the gradient that StartDownfall uses as the particle start color. The
	/// first list entry is the fallback when no code matches.
	/// </summary>
	[System.Serializable]
	private struct CountryColors {
		public string countryCode;
		public UnityEngine.Gradient colors;
	}
	[SerializeField]
	private List<CountryColors> countryColors;

	[Header("Top panel Section")]
	public GameObject currencyBarPrefab;
	public Transform currencyBarPlaceholder;
	public LocalizedText eventName;
	public LocalizedText endLabel;
	public Image[] logoBgs;
	public Transform uiParticlePlaceHolder;

	[Header("Content")]
	public Image logo;
	public Image logoSmall;
	public GameObject logoContainer;
	public GameObject logoSmallContainer;
	public Sprite FinalSprite;
	public Sprite GroupSprite;
	public GameObject topEmptySpace;
	public UIElasticInAndOut inAndOutAnimation;

	[SerializeField]
	private Canvas top3Canvas;
	[Header("Top 3 Section")]
	[SerializeField]
	private Top3Info[] top3Info = new Top3Info[3];
	/// <summary>
	/// One slot per leaderboard position. SetupTop3 fills the slots from index 0 and stops at the
	/// shorter of this array and the country list.
	/// </summary>
	[System.Serializable]
	private struct Top3Info {
		public Image flag;
		public LocalizedText countryName;
	}

	[Header("Leaderboard Section")]
	public GameObject leaderboardContainer;

	[Header("Profile Section")]
	public Text countryRank;
	public Image userFlag;
	public LocalizedText userCountry;
	public Image userAvatar;
	public Text userRank;
	public Text userPoints;
	public GameObject loadingAvatar;
	public GameObject noContribution;
	public GameObject yesContribution;

	[Header("Reward Section")]
	public GameObject rewardContainer;
	public Text wonCashCount;

	public ParticleSystem collectFxPrefab;
	public Button collectButton;

	public Image cashIcon;
	public Sprite cashSprite;
	public Sprite coinSprite;

	[Header("Bottom Text Section")]
	public GameObject bottomTextContainer;
	public GameObject timerContainer;
	public GameObject noWaitForNextPhaseContainer;
	public LocalizedText firstPartTf;
	public CountdownShower endTimer;
	public LocalizedText secondPartTf;

	public bool ShowCollect;

	public UIElasticInAndOut btBackAnimation;

	
	/// <summary>
	/// The event whose OnEventStateUpdated this page listens to. registered makes sure the handler
	/// is added once, and it is removed when a different active event appears.
	/// </summary>
	private ActiveEventState activeEvent;
	private SpecialEventDataSO so;
	private UICurrencyBar currencyBar;
	private bool registered = false;

	[SerializeField]
	private WclCountryRankPanel rankPanel;


	/// <summary>
	/// A value of -1 means idle, and a value of 0 or more counts the seconds since a request.
	/// Update retries the leaderboard request once this timer passes 6, while
	/// rewardRequestOngoingTimer is only set and cleared.
	/// </summary>
	private float leaderboardsRequestOngoingTimer = -1f;
	private float rewardRequestOngoingTimer = -1f;

	private string avatarUrl;
	private bool isGuest = false;

	private ParticleSystem collectFx;

	private int prizeAmount;
	private ParticleSystem fireworksRef;
	private ParticleSystem fireworksDownfallRef;
	private ParticleSystem downfallRef;

	/// <summary>
	/// Set from outside through SetVisibleEvent, or filled on show from the active or visible event
	/// but only while it is still null, so an earlier value carries over to later shows. It must be
	/// non-null by the time Signal_OnShow sets eventName.
	/// </summary>
	private SpecialEventDescription visibleEvent;

	private bool isCash;
	private string winningCountry;

	/// <summary>
	/// Only the first leaderboard update after this page asks for one rebuilds it. updateSubscribed
	/// stops the handler from being added twice.
	/// </summary>
	private bool updateRequested = false;
	private bool updateSubscribed = false;

	/// <summary>
	/// These choose what OnLeaderboardUpdate does after it fills the sections. Signal_OnShow sets
	/// at most one of them, and Signal_OnHide clears both.
	/// </summary>
	private bool requestAwardPending = false;
	private bool setupNoRewardPending = false;

	/// <summary>
	/// While this is true, the back action collects instead of leaving.
	/// </summary>
	private bool shouldCollectReward = false;

	private bool canGoBack = false;

	public void OnEventUpdate(object sender, System.EventArgs e) {		
		//Nothing to do here, anything in this method is going to be ignored while we are in this screen
	}


	void Awake(){
		// Subscribed once for the component's lifetime. When the countdown ends while the page is
		// active, it behaves like a back press, so it collects a pending reward or leaves when
		// leaving is allowed.
		endTimer.OnCountdownEnded += EndTimer_OnCountdownEnded;
	}


	void EndTimer_OnCountdownEnded (object sender, System.EventArgs e)
	{
		if (gameObject.activeInHierarchy) {
			Signal_OnBackRelease ();
		}		
	}


	/// <summary>
	/// Runs each time the page is shown. The event and so must be resolved before SetupUi, which
	/// reads visibleEvent for the sprites and so for the colors.
	/// </summary>
	protected void Signal_OnShow(UIPage page){
		canGoBack = false;
		WclManager.Get().ToggleUpdateGraphic(enabled: true);

		if(!updateSubscribed)
		{
			WclManager.Get().OnLeaderboardUpdate += OnLeaderboardUpdate;
			updateSubscribed = true;
		}

		bool hasActiveEvent = SpecialEventsManager.Get().HasActiveEvent();

		// When a different event becomes active, drop the old handler and its color data so the
		// block below binds to the new event.
		if (hasActiveEvent && SpecialEventsManager.Get().GetActiveEvent() != activeEvent) {
			if (activeEvent != null) activeEvent.OnEventStateUpdated -= OnEventUpdate;
			registered = false;
			so = null;
		}

		// Clears a timer value stored by UIWCBufferRewardPage, and saves the preferences only when
		// a nonzero value was there.
		if(PlayerPrefs.GetInt(UIWCBufferRewardPage.RANDOM_TIMER_PREF_NAME, 0) != 0) {
			PlayerPrefs.DeleteKey(UIWCBufferRewardPage.RANDOM_TIMER_PREF_NAME);
			PlayerPrefs.Save();
		}
		
		if(AnimateEntrance) {
			anim.Play("Starting");
			GameAudioManager.Instance.PlaySoundDelayed("menu_big_panel_close", 0.2f);
		} else {
			anim.Play("Idle");
		}
		
		UIBackgroundController.Instance.logoCanvasGroup.gameObject.SetActive(false);

		if (hasActiveEvent) {
			activeEvent = SpecialEventsManager.Get().GetActiveEvent();
			so = SpecialEventsManager.Get().GetEventRamData(activeEvent.thisEventId).data;
			if (visibleEvent == null) {
				visibleEvent = activeEvent.thisEvent;
			}
			if (!registered) {
				registered = true;
				activeEvent.OnEventStateUpdated += OnEventUpdate;
			}
		} else if (SpecialEventsManager.Get().HasVisibleEvent()) {
			if (visibleEvent == null) {
				visibleEvent = SpecialEventsManager.Get().GetVisibleEvent().thisEvent;
			}
			// Without an active event, the color data is requested with this page as owner. If it
			// is not in RAM yet, so is left unchanged and OnEventRamDataLoaded applies the colors
			// later.
			var soResponse = SpecialEventsManager.Get().GetEventRamData(visibleEvent.id, this);
			if (soResponse.dataState == SpecialEventsManager.RamDataResponse<SpecialEventDataSO>.DataState.InRam) {
				so = soResponse.data;
			}
		}

		eventName.SetLocalizationId(visibleEvent.nameId, true, false);

		SetupUi();

		// The currency bar is created on the first show only. It is parented with
		// worldPositionStays set to false so it takes the placeholder's layout, and its plus
		// buttons are turned off.
		if (currencyBar == null) {
			GameObject currencyBarGo = GameObject.Instantiate(currencyBarPrefab) as GameObject;
			RectTransform rect = currencyBarGo.GetComponent<RectTransform>();
			rect.SetParent(currencyBarPlaceholder, false);
			rect.localPosition = Vector3.zero;
			rect.localScale = Vector3.one;
			
			currencyBar = currencyBarGo.GetComponent<UICurrencyBar>();
			currencyBar.DisableSoftCurrencyPlusButton();
			currencyBar.DisableHardCurrencyPlusButton();
		}
		
		currencyBar.gameObject.SetActive(true);
		currencyBar.updateInterfaceEnabled = true;
		currencyBar.UpdateCurrencyBar();


		AnimateEntrance = true;

		// Both branches hide the content, start the retry timer and request the leaderboard. They
		// differ only in what happens when it arrives. For example, with SendServerRequest false
		// and AwardReceived true, both pending flags end up false, so the AwardReceived branch
		// shows the collect layout.
		if (SendServerRequest && !AwardConsumed) {
			DisableAll();
			requestAwardPending = true;
			setupNoRewardPending = false;
			leaderboardsRequestOngoingTimer = 0;			
			updateRequested = true;
			WclManager.Get().OnRequestLeaderboardUpdate();
			SendServerRequest = false;
		} else {
			DisableAll();
			requestAwardPending = false;
			setupNoRewardPending = !AwardReceived;
			leaderboardsRequestOngoingTimer = 0;
			updateRequested = true;
			WclManager.Get().OnRequestLeaderboardUpdate();
		}
		rankPanel.gameObject.SetActive(true);
		ShowCollect = false;

		UIRoot.InputsEnabled = true;
	}

	/// <summary>
	/// Gives back this page's claim on the event's RAM data, stops listening and clears the pending
	/// flags, so nothing queued runs on a later show.
	/// </summary>
	protected void Signal_OnHide(UIPage page){
		if (visibleEvent != null) {
			SpecialEventsManager.Get().RemoveEventRamData(visibleEvent.id, this);
		}
		if(updateSubscribed)
		{
			WclManager.Get().OnLeaderboardUpdate -= OnLeaderboardUpdate;
			updateSubscribed = false;
		}
		requestAwardPending = false;
		setupNoRewardPending = false;
	}

	/// <summary>
	/// Ignored while the page is inactive or when no request from this page is outstanding.
	/// Clearing updateRequested and the timer first makes later updates, such as replies to
	/// retries, do nothing. The three branches below are exclusive and are checked in order.
	/// </summary>
	private void OnLeaderboardUpdate()
	{
		if(!gameObject.activeInHierarchy || !updateRequested ) {
			return;
		}

		updateRequested = false;
		leaderboardsRequestOngoingTimer = -1f;

		SetupTop3();
		SetupProfileAndContribution();
		SetupReward();
		SetupBottomText();

		// Award path: the content stays hidden while the award request runs, and OnRewardResponse
		// completes the layout. The reward timer is started but never leads to a retry.
		if( gameObject.activeInHierarchy && requestAwardPending )
		{
			requestAwardPending = false;
			DisableAll();
			rewardRequestOngoingTimer = 0f;
			ServerConnection.Instance.SpecialEventAwardRequest();
			SendServerRequest = false;
		}
		else
		if(gameObject.activeInHierarchy && setupNoRewardPending ) {
			// No-reward path: the leaderboard layout is shown and back is allowed. Fireworks play
			// only if the stored flag for this event id says they have not been seen.
			setupNoRewardPending = false;
			ActivateAll();
			ConfigureWithoutCollect();
			canGoBack = true;
			shouldCollectReward = false;
			StartDownfall();
			if (!Manager<UserPlayerPrefsHandler>.Get().GetWorldChampionshipSawFireworks(visibleEvent.id)) {
				StartFireworks();
			}
			
			inAndOutAnimation.MovementOut = false;
			inAndOutAnimation.outThenIn = false;
			inAndOutAnimation.StartAnimation();
		}
		else
		if( gameObject.activeInHierarchy && AwardReceived )
		{
			//Reception of the result if we were actually looking for that result
			requestAwardPending = false;
			setupNoRewardPending = false;
			ActivateAll();
			inAndOutAnimation.MovementOut = false;
			inAndOutAnimation.outThenIn = false;
			ConfigureWithCollect();
			RefreshReward();
			canGoBack = false;
			shouldCollectReward = true;
			inAndOutAnimation.StartAnimation();
			StartFireworks();
			// Consuming the award here stops the next show from offering it again or requesting
			// it.
			AwardReceived = false;
			AwardConsumed = true;
		}		
	}

	
	/// <summary>
	/// Does nothing unless UIRoot reports input as both valid and enabled.
	/// </summary>
	public void Signal_OnCollectRelease () {
		if(!UIRoot.IsInputValid) return;
		if(!UIRoot.InputsEnabled) return;
		CollectReward();
	}

	private void CollectReward()
	{
		// Allows leaving from now on and disables the button, so a second press cannot credit the
		// prize twice.
		shouldCollectReward = false;
		canGoBack = true;

		GameAudioManager.Instance.PlaySound("menu_button_collect");
		
		collectButton.interactable = false;
		
		// The effect is created lazily under the collect button and reused on later collects.
		if (collectFx == null) {
			collectFx = Instantiate(collectFxPrefab);
			collectFx.transform.SetParent(collectButton.transform);
			collectFx.transform.localPosition = Vector3.zero;
			collectFx.transform.localRotation = Quaternion.identity;
		}
		
		collectFx.Play();
		
		// Cash pays prizeAmount as hard currency with 3 icons, anything else pays soft currency
		// with 6 coins. The bar's hard-currency lerp is enabled in both branches.
		if (isCash) {
			UICoinsFeedback.Instance.SpawnCash(3, cashIcon.transform.position, 0.1f);
			UICoinsFeedback.Instance.CollectedColor(cashIcon);
			
			currencyBar.updateInterfaceEnabled = true;
			currencyBar.LerpingHardCurrencyEnabled = true;
			
			PlayerData.Instance.AddHardCurrency(prizeAmount);
		} else {
			UICoinsFeedback.Instance.SpawnCoins(6, cashIcon.transform.position, 0.1f);
			UICoinsFeedback.Instance.CollectedColor(cashIcon);
			
			currencyBar.updateInterfaceEnabled = true;
			currencyBar.LerpingHardCurrencyEnabled = true;
			
			PlayerData.Instance.AddSoftCurrency(prizeAmount);
		}
		
		// Every component under the UIManager object that has an UpdateInterface method refreshes
		// itself, and the others are skipped.
		UIManager.Instance.gameObject.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);

		// Stops the fireworks sound coroutine and its loop before the delayed switch to the
		// leaderboard layout starts.
		StopAllCoroutines();

		GameAudioManager.Instance.StopSound("menu_career_fireworks");
		StartCoroutine(SignalChange(1.5f));
	}

	public void Signal_OnBackRelease () {
		if(!UIRoot.IsInputValid) return;
		if(!UIRoot.InputsEnabled) return;

		// Collecting comes before leaving, so the first back press or the end of the countdown
		// only collects.
		if (shouldCollectReward) {
			CollectReward();
			return;
		}

		if (!canGoBack) return;

		// Destroy any existing effects when user presses the back button
		if (fireworksRef != null) {
			Destroy(fireworksRef.gameObject);
			fireworksRef = null;
		}
		if (fireworksDownfallRef != null) {
			Destroy(fireworksDownfallRef.gameObject);
			fireworksDownfallRef = null;
		}
		if (downfallRef != null) {
			Destroy(downfallRef.gameObject);
			downfallRef = null;
		}
		if (collectFx != null) {
			Destroy(collectFx.gameObject.gameObject);
			collectFx = null;
		}

		// Releases the cup RAM data kept for this event before going back to the main page.
		if (visibleEvent != null) {
			SpecialEventsManager.Get().RemoveCupRamData(visibleEvent.id);
		}


		GameAudioManager.Instance.PlaySound("click");
		StopAllCoroutines();
		GameAudioManager.Instance.StopSound("menu_career_fireworks");
		Manager<UIManager>.Get().GoToPage("MainPage");
		GameManager.Instance.OnChangingToPage("MainPage",false);
	}

	/// <summary>
	/// Takes effect on the next show, because Signal_OnShow keeps a value that is already set.
	/// </summary>
	public void SetVisibleEvent(SpecialEventDescription desc) {
		visibleEvent = desc;
	}

	/// <summary>
	/// Disables and re-enables all the page (except for the loading/spinner layer).
	/// Useful to keep the top UI of the Page and display a spinner in the middle while 
	/// we wait for the server to send us the leaderboard response.
	/// </summary>
	private void DisableAll()
	{
		rootGo.SetActive(false);		
		loadingGO.SetActive(true);
	}

	private void ActivateAll()
	{
		rootGo.SetActive(true);		
		loadingGO.SetActive(false);
	}

	/// <summary>
	/// The tags "world_group_phase" and "world_final_phase" choose the logo sprite and the
	/// localized end label. Any other tag clears the label and leaves the sprites as they are.
	/// </summary>
	private void SetupUi() {
		var finalType = visibleEvent.customEventTag;
		if (finalType == "world_group_phase") {
			logoSmall.sprite = GroupSprite;
			logo.sprite = GroupSprite;

			endLabel.SetLocalizationId("world_group_ended", true, true);
		} else if (finalType == "world_final_phase") {
			logoSmall.sprite = FinalSprite;
			logo.sprite = FinalSprite;

			endLabel.SetLocalizationId("world_finals_ended", true, true);
		} else {
			endLabel.text = string.Empty;
		}
		
		SetupLogoBgColors();
	}

	/// <summary>
	/// When so is null the colors stay as they are, and OnEventRamDataLoaded calls this again once
	/// the data arrives. eventName must have an Outline component.
	/// </summary>
	private void SetupLogoBgColors() {
		if (so != null) {
			if(logoBgs != null) {
				foreach(Image img in logoBgs) {
					img.color = so.LogoBgColor;
				}
			}
			
			eventName.color = so.Text1Color;
			eventName.GetComponent<Outline>().effectColor = so.TextOutline;
			
			endLabel.color = so.Text1Color;
			endLabel.color = so.Text1Color;
			
			endTimer.GetComponent<Text>().color = so.Text2Color;
		}
	}

	/// <summary>
	/// A null or empty list leaves the previous slots and winningCountry untouched. With 2
	/// countries and 3 slots, only slots 0 and 1 change and slot 2 keeps its old content. Country
	/// codes double as localization ids.
	/// </summary>
	private void SetupTop3() {

		var countries = WclManager.Get().GetLeaderboardCountries();
		if (countries == null || countries.Count <= 0) return;
		winningCountry = countries[0].country_code;
		for(int i = 0; i < top3Info.Length && i < countries.Count; ++i) {
			top3Info[i].countryName.SetLocalizationId(countries[i].country_code, true, true);
			top3Info[i].flag.sprite = UIData.Get().GetCountryFlagSprite(countries[i].country_code);


		}
	}

	/// <summary>
	/// The spinner is turned on first. A cached sprite shows at once, otherwise the default shows
	/// until a callback arrives.
	/// </summary>
	private void SetupProfileAndContribution() {
		loadingAvatar.SetActive(true);

		PlayerData.UserData userData = PlayerData.Instance.userData;

		string avatarCategory = SpriteCacheManager.TEMPORARY_CATEGORY;
		avatarUrl = ServerConnection.Instance.GetAvatarUrl(userData.id, ServerConnection.AvatarUrlSizeTier.Small);
		// A guest, meaning a user name that starts with the guest prefix, gets the default avatar
		// URL in the permanent cache category.
		if(userData.user_name.StartsWith(ServerConnection.Instance.guestPrefix)) {
			isGuest = true;
			avatarUrl = ServerConnection.Instance.GetDefaultAvatarUrl();
			avatarCategory = SpriteCacheManager.PERMANENT_CATEGORY;
		}

		if(userData.id.Equals(PlayerData.Instance.userData.id)) {
			avatarCategory = SpriteCacheManager.PERMANENT_CATEGORY;
		}

		Sprite s = SpriteCacheManager.Instance.GetSpriteFromCache(avatarUrl, avatarCategory, OnAvatarReceived, OnAvatarFailedReceived);
		if(!s) {
			userAvatar.sprite = UIData.Get().DefaultAvatarSprite;
		} else {
			userAvatar.sprite = s;
		}


		userFlag.sprite = UIData.Get().GetCountryFlagSprite(WclManager.Get().userCountry.country_code);
		userFlag.gameObject.SetActive(true);

		// Ranks are shown with a "#" prefix. Exactly one contribution panel is shown, depending on
		// whether winnings are zero.
		countryRank.text = "#" + WclManager.Get().userCountry.rank;
		string countryName = LocalizationManager.Instance.GetLocaleString(WclManager.Get().userCountry.country_code);
		
		userCountry.text = countryName;
		userRank.text = "#" + WclManager.Get().userData.rank;
		userPoints.text = WclManager.Get().userData.winnings.ToString();
		yesContribution.gameObject.SetActive(WclManager.Get().userData.winnings != 0);
		noContribution.gameObject.SetActive(WclManager.Get().userData.winnings == 0);
	}

	/// <summary>
	/// Reads the prize from WclManager. OnRewardResponse can later replace it with the amount the
	/// server awards.
	/// </summary>
	private void SetupReward() {
		prizeAmount = WclManager.Get().GetRewardPrize();
		isCash = WclManager.Get().GetRewardIsCash();

		RefreshReward();
		
	}

	/// <summary>
	/// Resets the reward panel for a new award: it sets the icon for the currency type, restores
	/// the icon to white, turns the collect button back on and stops any running collect effect.
	/// </summary>
	private void RefreshReward() {
		if (isCash) {
			cashIcon.sprite = cashSprite;
		} else {
			cashIcon.sprite = coinSprite;
		}
		cashIcon.color = Color.white;
		
		wonCashCount.text = prizeAmount.ToString();
		
		collectButton.interactable = true;
		if (collectFx != null) {
			collectFx.Stop();
		}
	}

	/// <summary>
	/// In the group phase with an active event, this counts down to activeEvent.secsToStart, and
	/// the end of that countdown acts as a back press. The final phase shows the no-wait message
	/// instead.
	/// </summary>
	private void SetupBottomText() {
		var finalType = visibleEvent.customEventTag;
		if (finalType == "world_group_phase") {
			if (activeEvent != null) {
				timerContainer.SetActive(true);
				endTimer.SetRemainigTime(activeEvent.secsToStart);
				noWaitForNextPhaseContainer.SetActive(false);
			} else {
				timerContainer.SetActive(false);
			}
		} else if (finalType == "world_final_phase") {
			timerContainer.SetActive(false);
			noWaitForNextPhaseContainer.SetActive(true);
		} else {
			endLabel.text = string.Empty;
		}
	}

	/// <summary>
	/// Collect layout: the large logo and the reward are shown, and the leaderboard and bottom text
	/// are hidden. The vertical group is then laid out again because its children changed.
	/// </summary>
	private void ConfigureWithCollect() {
		if (!logoContainer.activeInHierarchy) {
			logoContainer.SetActive(true);
		}
		if (logoSmallContainer.activeInHierarchy) {
			logoSmallContainer.SetActive(false);
		}
		if (leaderboardContainer.activeInHierarchy) {
			leaderboardContainer.SetActive(false);
		}
		if (!rewardContainer.activeInHierarchy) {
			rewardContainer.SetActive(true);
		}
		if (bottomTextContainer.activeInHierarchy) {
			bottomTextContainer.SetActive(false);
		}
		if (!topEmptySpace.activeInHierarchy) {
			topEmptySpace.SetActive(true);
		}

		verticalGroup.RefreshLayout();
	}

	/// <summary>
	/// The reverse of ConfigureWithCollect: the small logo, the leaderboard and the bottom text are
	/// shown. It also plays the back button's entrance animation.
	/// </summary>
	private void ConfigureWithoutCollect() {
		if (logoContainer.activeInHierarchy) {
			logoContainer.SetActive(false);
		}
		if (!logoSmallContainer.activeInHierarchy) {
			logoSmallContainer.SetActive(true);
		}
		if (!leaderboardContainer.activeInHierarchy) {
			leaderboardContainer.SetActive(true);
		}
		if (rewardContainer.activeInHierarchy) {
			rewardContainer.SetActive(false);
		}
		if (!bottomTextContainer.activeInHierarchy) {
			bottomTextContainer.SetActive(true);
		}
		if (topEmptySpace.activeInHierarchy) {
			topEmptySpace.SetActive(false);
		}

		verticalGroup.RefreshLayout();

		btBackAnimation.StartAnimation();
	}

	/// <summary>
	/// SignalChange registers this handler and it removes itself, so it runs once per out-then-in
	/// cycle. It swaps the layout while the content is out of view and replaces the fireworks with
	/// a downfall.
	/// </summary>
	private void OnOutAnimationEnded() {
		ConfigureWithoutCollect();
		inAndOutAnimation.OnOutAnimationEndListeners -= OnOutAnimationEnded;
		if (fireworksRef != null) {
			Destroy (fireworksRef.gameObject);
			fireworksRef = null;
		}
		if (fireworksDownfallRef != null) {
			Destroy (fireworksDownfallRef.gameObject);
			fireworksDownfallRef = null;
		}
		StartDownfall();
	}

	/// <summary>
	/// The sound coroutine is timed from the fireworks' main duration. The event id is stored as
	/// seen, so the no-reward paths skip fireworks on later shows.
	/// </summary>
	private void StartFireworks() {		
		fireworksRef = Instantiate(fireworksEffect, fireworksPlaceholder);

		if (downfallWithFireworksEffect != null) {
			fireworksDownfallRef = Instantiate(downfallWithFireworksEffect, fireworksPlaceholder);
			fireworksDownfallRef.Play();
		}
		
		fireworksRef.Play();
		StartCoroutine (FireworksSound (fireworksRef.main.duration, 0.6f));

		Manager<UserPlayerPrefsHandler>.Get().SetWorldChampionshipSawFireworks(visibleEvent.id);
	}

	/// <summary>
	/// The start color comes from the winning country's gradient, or from entry 0 when no entry
	/// matches, so countryColors must not be empty. When several entries share a code, the last one
	/// wins.
	/// </summary>
	private void StartDownfall() {
		if (downfallEffect != null) {
			downfallRef = Instantiate(downfallEffect, fireworksPlaceholder);
			UnityEngine.Gradient gradient = countryColors[0].colors;
			foreach (var cc in countryColors) {
				if (cc.countryCode == winningCountry) {
					gradient = cc.colors;
				}
			}
			var main = downfallRef.main;
			main.startColor = gradient;
			downfallRef.Play();
		}
	}

	/// <summary>
	/// Waits before starting the out-then-in animation, which gives the collect effect time to
	/// play.
	/// </summary>
	private IEnumerator SignalChange(float seconds) {
		yield return new WaitForSeconds(seconds);
		inAndOutAnimation.OnOutAnimationEndListeners += OnOutAnimationEnded;
		inAndOutAnimation.MovementOut = true;
		inAndOutAnimation.outThenIn = true;
		inAndOutAnimation.StartAnimation();
	}

	/// <summary>
	/// Plays one burst every 2.7 seconds. For example, a duration of 6 gives count = ceil(6 / 2.7)
	/// = 3: the first burst plays after 0.6 seconds and leaves 2, then the bursts near 2.7 and 5.4
	/// seconds of elapsed time bring it to 1 and 0. The last burst uses the 0.4f overload. The
	/// initial wait does not count toward totalElapsed.
	/// </summary>
	private IEnumerator FireworksSound(float totalDuration, float initialWaitTime) {
		float fireworksDuration = 2.7f;
		float totalElapsed = 0f;
		float remainingToFireworks = fireworksDuration;
		int count = Mathf.CeilToInt (totalDuration / fireworksDuration);

		GameAudioManager.Instance.PlaySound("menu_career_crowd", false);

		//Wait a bit to play the first firework (no crowd playing during that time)
		yield return new WaitForSeconds(initialWaitTime);
		count--;
		GameAudioManager.Instance.PlaySound("menu_cup_fireworks", false);

		while (totalElapsed <= totalDuration) {
			if (remainingToFireworks <= 0) {
				count--;
				GameAudioManager.Instance.StopSound("menu_career_fireworks");
				//play a loud one if it's the last one
				if (count <= 0) {
					GameAudioManager.Instance.PlaySound("menu_career_fireworks", 0.4f);
				} else {
					GameAudioManager.Instance.PlaySound("menu_career_fireworks", false);
				}
				remainingToFireworks = fireworksDuration;
			} else {
				remainingToFireworks -= Time.deltaTime;
			}
			totalElapsed += Time.deltaTime;
			yield return null;
		}

		GameAudioManager.Instance.PlaySound("menu_career_crowd", false);
	}

	public void OnRewardResponse(soccer.seasonal_leaderboard_result leaderboardResult )
	{
		// The award is marked consumed whatever the result. A null result or a missing award falls
		// back to the no-reward layout.
		AwardReceived = false;
		AwardConsumed = true;

		rewardRequestOngoingTimer = -1f;
		ActivateAll();
		if(leaderboardResult != null && leaderboardResult.award != null) 
		{
			// The award amount is cast to int.
			prizeAmount = (int)leaderboardResult.award.amount;
			isCash = leaderboardResult.award.type == soccer.leaderboard_award.result_type.CASH;


			inAndOutAnimation.MovementOut = false;
			inAndOutAnimation.outThenIn = false;
			inAndOutAnimation.StartAnimation();

			ConfigureWithCollect();
			RefreshReward();
			canGoBack = false;
			shouldCollectReward = true;
			StartFireworks();
		}
		else 
		{
			if (!Manager<UserPlayerPrefsHandler>.Get().GetWorldChampionshipSawFireworks(visibleEvent.id)) {
				StartFireworks();
			}
			
			
			inAndOutAnimation.MovementOut = false;
			inAndOutAnimation.outThenIn = false;
			inAndOutAnimation.StartAnimation();

			ConfigureWithoutCollect();
			canGoBack = true;
			shouldCollectReward = false;
			StartDownfall();

		}		
	}

	#region Avatars

	/// <summary>
	/// Replies for any URL other than the one requested last are ignored, so a slow earlier request
	/// cannot overwrite the current avatar.
	/// </summary>
	private void OnAvatarReceived(Sprite avatarSprite,string requestedUrl) {
		if(avatarUrl != requestedUrl)
			return;
		userAvatar.sprite = avatarSprite;
		userAvatar.gameObject.SetActive(true);
		if (loadingAvatar != null) {
			loadingAvatar.SetActive(false);
		}
	}

	private void OnAvatarFailedReceived(string requestedUrl) {
		if(avatarUrl != requestedUrl)
			return;
		userAvatar.sprite = UIData.Get().DefaultAvatarSprite;
		userAvatar.gameObject.SetActive(true);
		if (loadingAvatar != null) {
			loadingAvatar.SetActive(false);
		}
	}

	#endregion

	private void Update()
	{
		// With no reply, the leaderboard is requested again at about 6 seconds, 12 seconds and so
		// on. This continues until OnLeaderboardUpdate or OnDisable sets the timer to -1.
		if (leaderboardsRequestOngoingTimer >= 0.0f) {
			leaderboardsRequestOngoingTimer += Time.deltaTime;
			if( leaderboardsRequestOngoingTimer > 6.0f )
			{
				leaderboardsRequestOngoingTimer = 0.0f;
				WclManager.Get().OnRequestLeaderboardUpdate();
			}
		}

		//No check for "rewardRequestOngoingTimer" because in fact we never retry the call, simply redirect to "No Reward" 
	}

	/// <summary>
	/// Stops both timers, so a hidden page does not keep retrying.
	/// </summary>
	void OnDisable() {
		leaderboardsRequestOngoingTimer = -1f;
		rewardRequestOngoingTimer = -1f;
	}

	/// <summary>
	/// Callback for the RAM data request made with this page as owner. Data for any other event id
	/// is ignored.
	/// </summary>
	public void OnEventRamDataLoaded(int eventId, SpecialEventDataSO scriptableObject) {
		if (visibleEvent != null && visibleEvent.id == eventId) {
			so = scriptableObject;
			SetupLogoBgColors();
		}
	}

	public void OnCupRamDataLoaded(SpecialEventCupSO scriptableObject) { }
}
