/*
 * Controls the menu background and logo for each off-game page through an FSMObject state machine
 * keyed by States. Awake caches the singleton and components and registers enter, exec and exit
 * handlers per state. Start puts the machine in None, and LateUpdate ticks it every frame. Enter
 * handlers toggle background, logo and hub objects and start fades. Exec handlers advance those
 * fades using TimeManager.time, and a fade stops when its start time is set to -1. Also pauses or
 * resumes the background camera and forwards hub button presses to the hub page.
 */
using UnityEngine;
using UnityEngine.UI;
using DALTETEC.Core;

public class UIBackgroundController : MonoBehaviour {
	/// <summary>
	/// Assigned in Awake, so the last instance to wake becomes the shared one.
	/// </summary>
	public static UIBackgroundController Instance = null;

	// -- PUBLIC INSPECTOR DATA
	public GameObject background;  	// Assign background star in inspector
	public GameObject backgroundBags; // Assign background bags in inspector

	public CanvasGroup logoCanvasGroup;
	public GameObject ScrollPlayerArea;

	public GameObject rewardElementsGO;
	public GameObject matchmakingElementsGO;
	public GameObject hubElementsGO;

	private CanvasGroup backgroundCanvas;

	private Image backgroundImage;

	/// <summary>
	/// Offgame_CharacterPage is registered with no handlers, so entering it changes nothing on
	/// screen.
	/// </summary>
	public enum States : int {
		None = 0,
		Offgame_MainPage,			// Main page
		Offgame_OtherPage,			// Other pages: exchange, shop, rankings
		Offgame_CustomizePage,		// Customization page
		Offgame_OpenBagPage,		// Bag showing animation
		Offgame_HubPage,			// Hub between matches
		Offgame_ChallengeTiersPage, // Friends matches Reward
		Offgame_CharacterPage,
		Offgame_PlayWithFriendsPage
	};
	
	/// <summary>
	/// Handlers are registered in Awake and run from LateUpdate, so State changes take effect
	/// through its callbacks.
	/// </summary>
	private FSMObject<UIBackgroundController, States> fsm;	

	public States State {
		get { 
			return (this.fsm.State); 
		}
		
		// Setting the current state again skips the assignment, so this setter never re-enters the
		// same state.
		set {
			if (value != this.fsm.State) {
				this.fsm.State = value;
			}
		}
	}

	/// <summary>
	/// Lazily fetched from the Canvas world camera. While it stays null, the lookup is retried on
	/// every call.
	/// </summary>
	Camera bgCamera;

	public void ResumeRendering() {
		if( bgCamera == null ) {
			bgCamera = GetComponent<Canvas>().worldCamera;
		}

		if( bgCamera != null ) {
			bgCamera.enabled = true;
		}
	}

	public void PauseRendering() {
		if( bgCamera == null ) {
			bgCamera = GetComponent<Canvas>().worldCamera;
		}

		if( bgCamera != null ) {
			bgCamera.enabled = false;
		}
	}

	/// <summary>
	/// Hides the background and logo objects. ReEnableElementsForFPS turns both back on whatever
	/// their earlier state was.
	/// </summary>
	public void DisableElementsForFPS()
	{
		background.SetActive(false);
		logoCanvasGroup.gameObject.SetActive(false);
	}
	
	public void ReEnableElementsForFPS()
	{
		background.SetActive(true);
		logoCanvasGroup.gameObject.SetActive(true);
	}

	public void ExitGameModeMenu() {
	}

	/// <summary>
	/// Both this and EnterGameModeMenu only re-enable UIRoot inputs.
	/// </summary>
	public void HideGameModeMenu() {
		UIRoot.InputsEnabled = true;
	}

	public void EnterGameModeMenu() {

		UIRoot.InputsEnabled = true;
	}

	public void Signal_OnSwipePlayerStart() {
	}

	public void Signal_OnSwipePlayerEnd() {
	}		

	/// <summary>
	/// Without an Image, only the CanvasGroup alpha is faded, so the start color is black carrying
	/// the current alpha. The update runs immediately so the first frame of the fade applies at
	/// once.
	/// </summary>
	private void StartBgColorInterp(Color endColor, float duration)
	{
		interpBgColorStartTime = TimeManager.time;

		if( backgroundImage == null )
		{
			interpBgColorStartValue = new Color( 0, 0, 0, backgroundCanvas.alpha );
		}
		else
		{
			interpBgColorStartValue = backgroundImage.color;
		}
		interpBgColorFinalValue = endColor;
		interpBgColorDuration = duration;

		UpdateBgColorInterp();
	}

	private void UpdateBgColorInterp()
	{
		// A start time of 0 or less means no fade is running. Since the field defaults to 0,
		// nothing fades before the first start.
		if( interpBgColorStartTime > 0 )
		{
			// Linear progress clamped to 0..1. For example, with duration 0.5, after 0.25 s t is
			// 0.5 and the color sits halfway between start and target.
			float t = Mathf.Clamp01( (TimeManager.time - interpBgColorStartTime) / interpBgColorDuration );
			Color color = interpBgColorStartValue + (interpBgColorFinalValue - interpBgColorStartValue) * t;
			if( backgroundImage == null )
			{
				backgroundCanvas.alpha = color.a;
			}
			else
			{
				backgroundImage.color = color;
			}

			// Marks the fade finished so later exec calls leave the color alone.
			if( t >= 1 )
				interpBgColorStartTime = -1;
		}
	}

	/// <summary>
	/// Same scheme as the background fade, applied to the logo CanvasGroup alpha.
	/// </summary>
	private void StartLogoColorInterp(float endAlpha, float duration)
	{
		interpLogoAlphaStartTime = TimeManager.time;
		interpLogoAlphaStartValue = logoCanvasGroup.alpha;
		interpLogoAlphaFinalValue = endAlpha;
		interpLogoAlphaDuration = duration;

		UpdateLogoColorInterp();
	}

	private void UpdateLogoColorInterp()
	{
		if( interpLogoAlphaStartTime > 0 )
		{
			float t = Mathf.Clamp01( (TimeManager.time - interpLogoAlphaStartTime) / interpLogoAlphaDuration );
			logoCanvasGroup.alpha = interpLogoAlphaStartValue + (interpLogoAlphaFinalValue - interpLogoAlphaStartValue) * t;
			// Keeps the resulting alpha within the 0..1 range a CanvasGroup accepts.
			logoCanvasGroup.alpha = Mathf.Clamp01(logoCanvasGroup.alpha);

			if( t >= 1 )
				interpLogoAlphaStartTime = -1;
		}
	}

	/// <summary>
	/// Shared fade state. The start times hold -1, or the default 0, when idle.
	/// </summary>
	private float interpBgColorStartTime;
	private float interpBgColorDuration;
	private Color interpBgColorStartValue;
	private Color interpBgColorFinalValue;

	private float interpLogoAlphaStartTime;
	private float interpLogoAlphaDuration;
	private float interpLogoAlphaStartValue;
	private float interpLogoAlphaFinalValue;

	/// <summary>
	/// Fades the background to white over 0.5 s but sets the logo fully opaque at once. Its exec
	/// does not advance the logo fade.
	/// </summary>
	public void OnOffgameMainPageEnter(UIBackgroundController self, float fTime) {
		background.SetActive(true);

		logoCanvasGroup.gameObject.SetActive(true);

		StartBgColorInterp(new Color(1, 1, 1, 1), 0.5f);
		logoCanvasGroup.alpha = (1);
	}

    public void OnOffgameMainPageExec (UIBackgroundController self, float fTime) {
        UpdateBgColorInterp();
	}

    public void OnOffgameMainPageExit (UIBackgroundController self, float fTime) {
		
	}
		
	//-----------------------------------------------------
	// STATUS AS CUSTOMIZE PAGE 
	//-----------------------------------------------------
	public void OnOffgameCustomizePageEnter (UIBackgroundController self, float fTime) {
		
		background.SetActive(true);
		logoCanvasGroup.gameObject.SetActive(true);

		StartBgColorInterp(new Color(1, 1, 1, 1), 0.5f);
		StartLogoColorInterp(0f, 0f);			
	}

    public void OnOffgameCustomizePageExec (UIBackgroundController self, float fTime) {
        UpdateBgColorInterp();
        UpdateLogoColorInterp();
	}

    public void OnOffgameCustomizePageExit (UIBackgroundController self, float fTime) {
		
	}
		
	//-----------------------------------------------------
	// STATUS AS OTHER PAGE (Exchange, Shop, Rankings)
	//-----------------------------------------------------	
	public void OnOffgameOtherPageEnter (UIBackgroundController self, float fTime) {

		background.SetActive(true);
		logoCanvasGroup.gameObject.SetActive(true);
		StartBgColorInterp(new Color(1, 1, 1, 1), 0.5f);
		StartLogoColorInterp(0f, 0f);			
	}

    public void OnOffgameOtherPageExec (UIBackgroundController self, float fTime) {
        UpdateBgColorInterp();
        UpdateLogoColorInterp();
    }

    public void OnOffgameOtherPageExit (UIBackgroundController self, float fTime) {
		
	}
		
	//-----------------------------------------------------
	// STATUS AS Challenge Tiers page
	//-----------------------------------------------------	
	public void OnOffgameChallengeTiersPageEnter (UIBackgroundController self, float fTime) {
		// Records whether the logo was visible, so the exit handler can restore it after this page
		// forces it active.
		logoWasActive = logoCanvasGroup.gameObject.activeInHierarchy;
		
		background.SetActive(true);
		
		logoCanvasGroup.gameObject.SetActive(true);
		logoCanvasGroup.alpha = 0;
		
		StartBgColorInterp(new Color(1, 1, 1, 1), 0.5f);
		StartLogoColorInterp(0f, 0f);			
	}
	
    public void OnOffgameChallengeTiersPageExec (UIBackgroundController self, float fTime) {
		UpdateBgColorInterp();
		UpdateLogoColorInterp();
	}
	
    public void OnOffgameChallengeTiersPageExit (UIBackgroundController self, float fTime) {
		logoCanvasGroup.gameObject.SetActive(logoWasActive);
	}

	//-----------------------------------------------------
	// STATUS AS OPEN BAG PAGE 
	//-----------------------------------------------------	
	public void OnOffgameOpenBagPageEnter (UIBackgroundController self, float fTime) {
		
		// Swaps the normal background for the bags background. The exit handler swaps them back.
		background.SetActive(false);
		backgroundBags.SetActive(true);
		
		logoCanvasGroup.gameObject.SetActive(true);
		logoCanvasGroup.alpha = 0;
		
		StartBgColorInterp(new Color(1, 1, 1, 1), 0.5f);
		StartLogoColorInterp(0f, 0f);			
	}

    public void OnOffgameOpenBagPageExec (UIBackgroundController self, float fTime) {
        UpdateBgColorInterp();
        UpdateLogoColorInterp();
	}

    public void OnOffgameOpenBagPageExit (UIBackgroundController self, float fTime) {
		backgroundBags.SetActive(false);
		background.SetActive(true);
	}		
	
	//-----------------------------------------------------
	// STATUS AS HUB PAGE 
	//-----------------------------------------------------	
	public void OnOffgameHubPageEnter (UIBackgroundController self, float fTime) {

			// The hub state shows hub elements and hides the logo, with no fades. Its exit hides
			// the hub elements again.
			hubElementsGO.SetActive(true);
			logoCanvasGroup.gameObject.SetActive(false);
	}

    public void OnOffgameHubPageExec (UIBackgroundController self, float fTime) {
    }

    public void OnOffgameHubPageExit (UIBackgroundController self, float fTime) {
		
			hubElementsGO.SetActive(false);
	}

	public void OnPlayWithFriendsPageEnter(UIBackgroundController self, float fTime) {

	}

    public void OnPlayWithFriendsPageExec(UIBackgroundController self, float fTime) {
    }

    public void OnPlayWithFriendsPageExit(UIBackgroundController self, float fTime) {
	}

	/// <summary>
	/// No-op handler used for the None state's exec and exit.
	/// </summary>
	void VoidFun(UIBackgroundController self, float fTime) {}

	/// <summary>
	/// Enter handler of None: hides both background and logo.
	/// </summary>
	void OnOffgameHideAllEnter(UIBackgroundController self, float fTime)
	{
		background.SetActive(false);
		logoCanvasGroup.gameObject.SetActive(false);
	}

	//-----------------------------------------------
	// BUTTONS
	//-----------------------------------------------
	public void OnHubPageGoalkeeperRelease() {
		// Forwards a hub button press to the hub page with the goalkeeper slot. The next method
		// does the same for the striker.
		UIRoot.Instance.HubPage.Signal_OnKitsRelease(UICustomizePage.SlotEnum.goalkeaper);
	}

	public void OnHubPageStrikerRelease() {
		UIRoot.Instance.HubPage.Signal_OnKitsRelease(UICustomizePage.SlotEnum.striker);
	}

	// --- UNIY MESSAGES

	void Awake() {
		Instance = this;

		// When the background has no Image, fades fall back to the CanvasGroup alpha. Matchmaking
		// and hub elements start hidden.
		backgroundImage = background.GetComponent<Image>();
		backgroundCanvas = background.GetComponent<CanvasGroup>();
		matchmakingElementsGO.SetActive (false);
		hubElementsGO.SetActive(false);
		
		#region FSM
		
		this.fsm.timeSource = TimeManager.Instance.MasterSource;
		// Handler order is enter, exec, an unused null slot, then exit.
		this.fsm.AddState(States.None, 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function(OnOffgameHideAllEnter), 
		  	new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function(VoidFun), 
			null, 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function(VoidFun));
		
		this.fsm.AddState(States.Offgame_MainPage, 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameMainPageEnter), 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameMainPageExec), 
			null, 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameMainPageExit));
		
		this.fsm.AddState(States.Offgame_CustomizePage, 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameCustomizePageEnter), 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameCustomizePageExec), 
			null, 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameCustomizePageExit));
		
		this.fsm.AddState(States.Offgame_OtherPage, 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameOtherPageEnter), 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameOtherPageExec), 
			null, 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameOtherPageExit));

		this.fsm.AddState(States.Offgame_OpenBagPage, 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameOpenBagPageEnter), 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameOpenBagPageExec), 
			null, 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameOpenBagPageExit));
		
		this.fsm.AddState(States.Offgame_HubPage, 
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameHubPageEnter), 
		  	new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameHubPageExec), 
			null, 
		  	new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function (OnOffgameHubPageExit));


		this.fsm.AddState(States.Offgame_PlayWithFriendsPage,
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function(OnPlayWithFriendsPageEnter),
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function(OnPlayWithFriendsPageExec),
			null,
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function(OnPlayWithFriendsPageExit));

		this.fsm.AddState(States.Offgame_ChallengeTiersPage,
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function(OnOffgameChallengeTiersPageEnter),
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function(OnOffgameChallengeTiersPageExec),
			null,
			new FSMObject<UIBackgroundController, UIBackgroundController.States>.Function(OnOffgameChallengeTiersPageExit));

		this.fsm.AddState(States.Offgame_CharacterPage, 
			null, 
			null, 
			null, 
			null);

				
		#endregion
		
	}
	
	void Start() {
		// Starts in None, whose enter handler hides the background and logo.
		this.fsm.State = States.None;
	}
	
	/// <summary>
	/// Written on entering the challenge tiers state and read on leaving it.
	/// </summary>
	private bool logoWasActive;	

	/// <summary>
	/// Ticking here, after all Update calls, runs the current state's exec handler, which advances
	/// any running fades.
	/// </summary>
	void LateUpdate() {
		this.fsm.Update();
	}    
}
