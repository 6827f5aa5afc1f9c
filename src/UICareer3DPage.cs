/*
 * Drives the 3D career page. Showing it wires events once, prepares the currency bar, health UI
 * and friend labels, then either starts the career through Career3DManager or checks whether a
 * health refill is due. Update does nothing until ShowCareer sets careerAvailable; its first run
 * ends the loader, may play the crowd sound and lays out the progress-bar stage points. Later runs
 * follow the focused chapter and the medal counter. Leaving goes through GoToPageInternal, which
 * only records the target and flips the animator; Update performs the page change once the
 * animator reaches the exit state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class UICareer3DPage : MonoBehaviour, IConnectionStateListener {

	/// <summary>
	/// Update compares the animator's full path hash with pageExitId to detect that the exit
	/// transition has reached the MainPageStart state.
	/// </summary>
	public static int pageEnterId = Animator.StringToHash("Base Layer.MainPageEnter");
	public static int pageExitId = Animator.StringToHash("Base Layer.MainPageStart");

	/// <summary>
	/// One-shot flags set before the page is shown and read while it is shown; Signal_OnHide clears
	/// all of them except fromMain, which Update clears once it has used it.
	/// </summary>
	public static bool LifeLostQuitting = false;
	public static bool NoEnterAnim = false;
	public static bool fromMain = false;
	public static bool FromReward = false;

	/// <summary>
	/// Empty means no exit is pending; GoToPageInternal sets it and CheckChangePageAnimationEnded
	/// empties it after changing page.
	/// </summary>
	private string pageToGo;
	private bool exiting = false;
	public bool backButtonPressed = false;
	/// <summary>
	/// Shared with the drag handler through CanTap; shop popups turn it off and back on, and
	/// ResetViewOnPlayer does nothing while it is false.
	/// </summary>
	public static bool canTap = false;

	public Animator anim;

	public GameObject currencyBarPrefab;
	public RectTransform currencyBarPlaceholder;

	[HideInInspector]
	public UICurrencyBar currencyBar;
	public GameObject backButton;
	public Career3DProgressBar progressBar;
	public AnimatedTextUpdater MedalsCounterText;
	public GameObject FullscreenPanel;
	public CanvasGroup FullscreenPanelCanvasGroup;
	public Text stageText;
	public Text completedText;
	public CareerTextAnimator stageTextAnimator;
	public Transform completedTextTransform;
	public CanvasGroup completedTextCanvasGroup;
	public CareerTextAnimator completedTextAnimator;
	public ParticleSystem FxPrefab;
	public Transform fxPlaceHolder;
	public RectTransform healthBarAnchor;

	private ParticleSystem FxInstance;
    private bool careerAvailable;
	protected ulong bucksOnEnter;
	protected ulong coinsOnEnter;
	protected int starsOnEnter;
	private bool firstUpdate;

	public UICareerFriend[] friendsAboveUi;
	public UICareerFriend[] friendsBellowUi;

	private CareerChapterUiData currentChapter;

	private bool pageInitialized = false;

	/// <summary>
	/// Time before which the crowd sound must not restart, or -1 when no such wait is pending.
	/// </summary>
	public float enteringCareerSoundTimer = -1f;

	/// <summary>
	/// Runs once per component, guarded by pageInitialized in Signal_OnShow, so repeated shows do
	/// not stack handlers on the manager and its drag events.
	/// </summary>
	void PageInitialize() {
		Manager<Career3DManager>.Get ().OnPlayerLabelSetted += UICareer3DPage_OnPlayerLabelSetted;
		Manager<Career3DManager>.Get().quantizedDragMovementHandler.SetCustomInteractionEnabledEvaluation(CanTap);
		Manager<Career3DManager>.Get().quantizedDragMovementHandler.OnDragBegin += QuantizedDragMovementHandler_OnDragBegin;
		Manager<Career3DManager>.Get().quantizedDragMovementHandler.OnMovementEnded += QuantizedDragMovementHandler_OnMovementEnded;
		Manager<Career3DManager>.Get().quantizedDragMovementHandler.OnPositionChanged += QuantizedDragMovementHandler_OnPositionChanged;
		ServerConnection.Instance.Subscribe (this);
		pageInitialized = true;
	}

	void Update()
	{
        // careerAvailable stays false between show and ShowCareer, so nothing below runs while
        // StartCareer has refused the career.
        if(!careerAvailable)
        {
            return;
        }

		CareerChapterUiData currentFocusChapter = GetCurrentVisualizedChapter();

		// Friend labels are rebuilt only when the focused chapter changes (compared by reference),
		// not on every frame.
		if (currentFocusChapter != currentChapter) {
			currentChapter = currentFocusChapter;
			UpdateFriendsAboveAndBelow ();
		}

		if(firstUpdate)
		{
			firstUpdate = false;
			Manager<UILoader>.Get().LoadingEnd();

			if (fromMain) {
				fromMain = false;

				// Example: at time 10 with a 2 s clip the timer becomes 12.3, so a re-entry at
				// time 11 stays silent; once time passes 12.3 the check below resets the timer to
				// -1.
				if (enteringCareerSoundTimer < 0f || TimeManager.time > enteringCareerSoundTimer) {
					GameAudioManager.Instance.PlaySoundDelayed ("menu_career_crowd", 0.3f);
					enteringCareerSoundTimer = TimeManager.time + GameAudioManager.Instance.GetAudioClip ("menu_career_crowd").length + 0.3f;
				}
			}

			// One normalized position per stadium, in the order returned by GetAllStadiumsIds,
			// converted through each stadium's drag index so the bar points line up with drag
			// positions.
			List<float> stagesProgressPosition = new List<float> ();
			List<int> stagesId = Manager<Career3DManager>.Get ().career3DStadiumHandler.GetAllStadiumsIds ();
			for (int i = 0; i < stagesId.Count; ++i) {
				stagesProgressPosition.Add(
					Manager<Career3DManager>.Get().quantizedDragMovementHandler.GetAbsoluteNormalizedDragPosition(
						Manager<Career3DManager>.Get().career3DStadiumHandler.GetStadiumDragIdx(stagesId[i])
					)
				);
			}
			progressBar.SetupPoints (stagesProgressPosition);
		}

		if (enteringCareerSoundTimer >= 0f && TimeManager.time > enteringCareerSoundTimer)
			enteringCareerSoundTimer = -1f;

		if(CheckChangePageAnimationEnded())
			return;

		UpdateMedals();
	}

	private void Signal_OnShow(UIPage page)
	{
		if (pageInitialized == false) {
			PageInitialize();
		}

		careerAvailable = false;
		firstUpdate = true;

		// Exit state is reset on every show so that an exit request from an earlier visit cannot
		// fire on this one.
		pageToGo = string.Empty;
		exiting = false;
		backButtonPressed = false;

		if(UIManager.Instance.PreviousPageName == "IngamePage")
		{
			GameManager.Instance.SetupForOffgame(true);
		}

		// The currency bar is instantiated once and reused; SetParent with false keeps the
		// prefab's local layout, and position and scale are then forced to zero and one.
		if (currencyBar == null)
        {
            GameObject currencyBarGameObject = GameObject.Instantiate(currencyBarPrefab);
            RectTransform currencyBarRectTransform = currencyBarGameObject.GetComponent<RectTransform>();
            currencyBarRectTransform.SetParent(currencyBarPlaceholder, false);
            currencyBarRectTransform.localPosition = Vector3.zero;
            currencyBarRectTransform.localScale = Vector3.one;

			currencyBar = currencyBarGameObject.GetComponent<UICurrencyBar>();
        }

		currencyBar.UpdateCurrencyBar (false);

		coinsOnEnter = PlayerData.Instance.userData.softCurrency;
		bucksOnEnter = PlayerData.Instance.userData.hardCurrency;

		FullscreenPanel.SetActive (false);

		ChapterTitleLabel[] chapterTitleLabels = GetComponentsInChildren<ChapterTitleLabel>();
		foreach (ChapterTitleLabel chapterTitleLabel in chapterTitleLabels) {
			chapterTitleLabel.Initialize(this);
		}

		MedalsCounterText.SetIntegerCounter(CareerManager.Instance.GetPlayerStars());

		bool showCareer = true;

		UIRoot.Instance.careerHealthUI.Attach(healthBarAnchor, Vector3.right * 5f);
		UIRoot.Instance.careerHealthUI.Reset();
		UIRoot.Instance.careerHealthUI.EnableHealthUpdate(true);

		if (GameManager.isInCareerMode == false)
		{
			// Outside career mode, StartCareer decides whether the page is shown now; inside
			// career mode the career is always shown.
			showCareer = Manager<Career3DManager>.Get().StartCareer();
		}
		else if( CareerManager.Instance.IsInfiniteMatchesActive() == false )
		{
			// && binds before ||, so the refill panel opens at zero health, or at one health when
			// LifeLostQuitting is set. Example: Health 1 with LifeLostQuitting false shows
			// nothing.
			if( CareerManager.Instance.Health <= 0 || LifeLostQuitting == true && CareerManager.Instance.Health == 1 )
			{
				UIRoot.Instance.ShowCareerRefillPanel(true);
			}
		}

		if(showCareer)
			ShowCareer();

		UpdateFriendsAboveAndBelow ();

		if( SoccerFacebook.Instance.IsLoggedIn && CareerManager.Instance.FriendsLabelsEnabled == true )
		{
			CareerManager.Instance.MakeCareerFriendsProgressRequest();
		}
	}

	public void ShowCareer()
	{
		career.SendCareerAchievementEvent("CareerUpdate");
		Manager<Career3DManager>.Get ().OnShowCareer(FromReward);
		anim.SetBool("entering", true);

		// NoEnterAnim jumps MainPageEnter to normalized time 1, its last frame, instead of playing
		// the start animation.
		if(NoEnterAnim == true)
		{
			anim.Play("MainPageEnter",0,1f);
		}
		else
		{
			anim.Play("MainPageStart");
		}

		if(FromReward)
		{
			Manager<Career3DManager>.Get ().OnUpdateCareer(true);
		}

		careerAvailable = true;

		if (SoccerAnalyticsEvents.Instance != null)
			SoccerAnalyticsEvents.Instance.OnUICareerPageEnter();
	}

	private void Signal_OnHide(UIPage page)
	{
		careerAvailable = false;
		NoEnterAnim = false;
		LifeLostQuitting = false;
		FromReward = false;

		Manager<Career3DManager>.Get ().OnHideCareer();

		// backButtonPressed is also set by both currency plus buttons, so hiding after any of
		// those ends the career and stops health updates as well.
		if(backButtonPressed == true)
		{
			Manager<Career3DManager>.Get ().EndCareer(false);
			UIRoot.Instance.careerHealthUI.EnableHealthUpdate(false);
		}
		else
		{
			GameAudioManager.Instance.StopSound("menu_career_unlocked");
		}

		UIFriendsGroup.currentOpened = -1;
	}

	private void OnPlayerAvatarReceived()
	{
		Manager<Career3DManager>.Get ().uiPlayerLabel.FillData ();
	}

	public void OnConnectionToServerDone()
	{
		// Re-runs the whole show path after a reconnection, which reapplies the career start and
		// health checks; PageInitialize is skipped because it has already run.
		Signal_OnShow(gameObject.GetComponent<UIPage>());
	}

	void OnShopPopupAppearing()
	{
		// The currency bar is hidden and taps are blocked while the shop popup covers the page;
		// the skills panel gets the same message only if it is active.
		currencyBar.gameObject.SetActive(false);
		canTap = false;

		if(UIRoot.Instance.skillsPanel.activeSelf == true)
			UIRoot.Instance.skillsPanel.SendMessage("OnShopPopupAppearing",SendMessageOptions.DontRequireReceiver);
	}

	void OnShopPopupAppeared()
	{
		if(UIRoot.Instance.skillsPanel.activeSelf == true)
			UIRoot.Instance.skillsPanel.SendMessage("OnShopPopupAppeared",SendMessageOptions.DontRequireReceiver);
	}

	void OnShopPopupRemoved()
	{
		currencyBar.gameObject.SetActive(true);
		currencyBar.UpdateCurrencyBar(false);
		canTap = true;
    }

	private void OnSoftCurrencyPlusRelease()
    {
		if(exiting == true)
			return;

		backButtonPressed = true;
 		UIManager.Instance.PushPopup("ShopScrollerPage"); 
    }

    private void OnHardCurrencyPlusRelease()
    {
		if(exiting == true)
			return;

		backButtonPressed = true;
 		UIManager.Instance.PushPopup("ShopScrollerPage"); 
    }

    public void Signal_OnBackRelease()
	{
		// Back does nothing while input is invalid or while the tier panel is active in the
		// hierarchy.
		if( UIRoot.IsInputValid == false )
			return;

		if (UIRoot.Instance.careerTierPanel.activeInHierarchy)
			return;
		
		backButtonPressed = true;
		GameAudioManager.Instance.PlaySound("click");
		GoToPageInternal("MainPage");
	}

	private void OnConnectionLost()
	{
	}

	private bool CheckChangePageAnimationEnded()
	{
		if (pageToGo != string.Empty)
		{
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
			{
				string pageToGoCached = pageToGo;
				pageToGo = string.Empty;
				UIManager.Instance.GoToPage(pageToGoCached);

				return true;
			}
		}

		return false;
	}

	private void UpdateMedals()
	{
		MedalsCounterText.AnimateIntegerCounter(CareerManager.Instance.GetPlayerStars(), 0f);
	}

	private void GoToPageInternal(string pageName)
	{
		// First request wins: while an exit is pending, later calls are ignored until Update
		// changes page.
		if (pageToGo != string.Empty)
			return;

		pageToGo = pageName;
		exiting = true;

		// Clearing entering lets the animator leave the page; Update finishes the page change once
		// the exit state is reached.
		anim.SetBool("entering", false);

		GameManager.Instance.OnChangingToPage(pageName, false);
	}

	private IEnumerator AnimateFinalTextCoroutine(string stageName, string completedName, float delay)
	{
		GameAudioManager.Instance.FadeOutMusic (0.15f);

		if (delay > 0f)
		{
			yield return new WaitForSeconds (delay);
		}

		FullscreenPanel.SetActive (true);
		stageText.gameObject.SetActive (false);
		completedText.gameObject.SetActive (false);

		// t grows only after each yield, so the first frame shows alpha 0 and each later frame
		// lerps by the elapsed TimeManager time.
		FullscreenPanelCanvasGroup.alpha = 0f;

		float t = 0f;
		float bgAnimationDuration = 0.2f;
		while (t < bgAnimationDuration)
		{
			FullscreenPanelCanvasGroup.alpha = Mathf.Lerp (0f, 1f, t / bgAnimationDuration);
			yield return null;
			t += TimeManager.deltaTime;
		}

		// Stage Completed Text Animation
		stageTextAnimator.AnimateStageCompletedText (stageName, 0.6f, 2.7f, 0.35f);
		yield return new WaitForSeconds( 0.3f );

		completedTextAnimator.AnimateLateralExit (completedName, 0.45f, 2.8f);

		t = 0f;
		float completedAnimationDuration = 0.8f;
		while (t < completedAnimationDuration)
		{
			completedTextCanvasGroup.alpha = DALTETEC.Math.DALTETECEasing.EaseInQuint (t, 0f, 1f, completedAnimationDuration);
			completedTextTransform.localScale = Vector3.one * DALTETEC.Math.DALTETECEasing.EaseInQuint (t, 8f, -7f, completedAnimationDuration);

			// The effect is spawned once, near the end of the zoom: with the 0.8 s duration, when
			// t passes 0.76 s. A non-null FxInstance keeps later frames from spawning it again.
			if (FxInstance == null && t > completedAnimationDuration * 0.95f)
			{
				FxInstance = GameObject.Instantiate(FxPrefab, fxPlaceHolder);
				FxInstance.transform.localPosition = Vector3.zero;
				FxInstance.transform.localScale = Vector3.one;
				FxInstance.gameObject.layer = fxPlaceHolder.gameObject.layer;

				// Only the root and its direct children get the placeholder's layer; deeper
				// descendants keep their own.
				for (int i = 0; i < FxInstance.transform.childCount; ++i)
				{
					FxInstance.transform.GetChild(i).gameObject.layer = fxPlaceHolder.gameObject.layer;
				}

				FxInstance.Play();
			}

			yield return null;
			t += TimeManager.deltaTime;
		}
		// Final values are set after the loop because t on the last frame stops short of the
		// duration.
		completedTextCanvasGroup.alpha = 1f;
		completedTextTransform.localScale = Vector3.one;

		yield return new WaitForSeconds( 2.2f );

		GameAudioManager.Instance.FadeInMusic ("interface", 1f, 0.4f, 0f, 0f);

		t = 0f;
		bgAnimationDuration = 0.5f;
		while (t < bgAnimationDuration)
		{
			FullscreenPanelCanvasGroup.alpha = Mathf.Lerp (1f, 0f, t / bgAnimationDuration);
			yield return null;
			t += TimeManager.deltaTime;
		}

		yield return new WaitForSeconds( 0.4f );

		FullscreenPanel.SetActive (false);
		stageText.gameObject.SetActive (false);
		completedText.gameObject.SetActive (false);

		// The effect is destroyed and the field cleared, so the next run spawns a fresh instance.
		if (FxInstance != null)
		{
			GameUtils.DestroyChildren(FxInstance.transform, true);
			GameObject.Destroy (FxInstance);
			FxInstance = null;
		}

		Manager<Career3DManager>.Get ().AnimateProgressSecond ();
	}

	public bool IsCareerProgressCoroutineActive()
	{
		return false;
	}

	public static bool CanTap()
	{
		return canTap;
	}

	public CareerChapterUiData GetCurrentVisualizedChapter()
	{
		int? chapterFocused = Manager<Career3DManager>.Get ().GetCurrentVisualizedChapter();
		if (!chapterFocused.HasValue)
			return null;

		return CareerManager.Instance.GetChapterUIData(chapterFocused.Value);
	}

	public void ResetViewOnPlayer()
	{
		if (!canTap)
			return;

		progressBar.Show ();
		progressBar.Hide ();
		Manager<Career3DManager>.Get ().AnimateToPlayerStage ();
	}

	public void AnimateFinalText(string stageName, string completedName, float delay)
	{
		StartCoroutine (AnimateFinalTextCoroutine (stageName, completedName, delay));
	}

	public void UpdateFriendsAboveAndBelow()
	{
		if (!Manager<Career3DManager>.Get ().GetCurrentVisualizedChapter ().HasValue)
			return;
		
		if (!Manager<Career3DManager>.Get ().GetCurrentVisualizedChapter ().HasValue)
			return;

		CareerChapterData chapter = CareerManager.Instance.GetChapterData (Manager<Career3DManager>.Get ().GetCurrentVisualizedChapter ().Value);
		if (chapter == null)
			return;

		List<CareerStageData> stages = chapter.stages;

		// With no stages, all three slots on each side are shown without calling Setup, so they
		// keep whatever they displayed last.
		if( stages == null || stages.Count <= 0)
		{
			for (int i = 0; i < 3; ++i) {
				friendsAboveUi [i].gameObject.SetActive (true);
				friendsBellowUi [i].gameObject.SetActive (true);
			}
			return;
		}

		int lastStageId = stages[(stages.Count - 1)].ID;
		int firstStageId = stages[0].ID;
        List<soccer.friend_progress> friendsAbove = CareerManager.Instance.GetFriendsAbove (lastStageId);
		List<soccer.friend_progress> friendsBellow = CareerManager.Instance.GetFriendsBelow (firstStageId);

		// Slots above take friends from the end of the list: with five friends, slots 0, 1 and 2
		// get indices 4, 3 and 2. Slots below fill in list order, so with two friends slot 2 is
		// hidden.
		for (int i = 0; i < 3; ++i) {
			if (friendsAbove.Count > i) {
				friendsAboveUi [i].gameObject.SetActive (true);
				friendsAboveUi [i].Setup (friendsAbove [friendsAbove.Count - 1 - i]);
			} else {
				friendsAboveUi [i].gameObject.SetActive (false);
			}
			if (friendsBellow.Count > i) {
				friendsBellowUi [i].gameObject.SetActive (true);
				friendsBellowUi [i].Setup (friendsBellow [i]);
			} else {
				friendsBellowUi [i].gameObject.SetActive (false);
			}
		}
	}

	private void QuantizedDragMovementHandler_OnPositionChanged (object sender, QuantizedDragMovementHandler.OnPositionChangedEventArgs e)
	{
		progressBar.SetNormalizedPosition(Manager<Career3DManager>.Get().quantizedDragMovementHandler.GetAbsoluteNormalizedDragPosition());
	}

	private void QuantizedDragMovementHandler_OnMovementEnded (object sender, EventArgs e)
	{
		progressBar.Hide();
	}

	private void QuantizedDragMovementHandler_OnDragBegin (object sender, EventArgs e)
	{
		progressBar.Show ();
	}

	private void UICareer3DPage_OnPlayerLabelSetted (object sender, Career3DManager.OnPlayerLabelSettedEventArgs e)
	{
		int playerChapterDragIdx = Manager<Career3DManager>.Get().career3DStadiumHandler.GetStadiumDragIdx (e.playerLabelChapterId);
		// A negative index from GetStadiumDragIdx leaves the fill unchanged; otherwise the bar
		// fills to the normalized drag position of the player's chapter.
		if (playerChapterDragIdx >= 0)
			progressBar.SetFillPercentage (Manager<Career3DManager>.Get().quantizedDragMovementHandler.GetAbsoluteNormalizedDragPosition(playerChapterDragIdx));
	}

	public void OnConnectionAcquired()
	{
	}

	public void OnConnectionLost(bool requested)
	{
		// Health updates stop on connection loss; OnConnectionToServerDone re-runs Signal_OnShow,
		// which turns them back on.
		UIRoot.Instance.careerHealthUI.EnableHealthUpdate(false);
	}
}
