/*
 * Runs the spin-and-win wheel popup. It builds a random ten-slot prize layout for either the free
 * wheel or the gold wheel, starts a spin, and stops the wheel when OnSpinResult brings the
 * server's result. OnShow resets the panel and lays out the wheel. Signal_OnSpinRelease either
 * spends a free or daily spin, which sends a request and starts the wheel, or starts a purchase.
 * OnWheelEnd starts EndSpinCoroutine, which shows the prize, waits until a collect, open-bag or
 * share handler sets prizeCollected, and may rotate the panel to the other wheel mode. Update
 * watches Animator states for the enter and exit animations, enforces a ten-second wait for the
 * server result, rewrites an off-wheel result into a slot, and manages particle lifetimes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GamePB;
using DALTETEC.Core;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Implements SoccerInAppsPricesRefreshListener so that RefreshPrices is called while OnShow has
/// registered the panel and OnHide has not yet removed it.
/// </summary>
public class UIWheelPanel : MonoBehaviour, SoccerInAppsPricesRefreshListener {
  /// <summary>
  /// Full-path Animator state hashes that Update compares against. Being in PopupEnter with
  /// normalizedTime at or past 1 means the panel has fully appeared. Reaching PopupStart while
  /// exiting means the exit has finished and the panel can be removed.
  /// </summary>
  private static int pageEnterId = Animator.StringToHash("Base Layer.PopupEnter");
  private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

  [HideInInspector] public UICurrencyBar currencyBar;

  public Material maskMaterial;

  public Image wheelMask;

  public Image goldButtonMask;

  public GameObject WheelParticles_Free;

  public GameObject WheelParticles_Gold;

  public SpinWheelGlowController GlowController_Free;

  public SpinWheelGlowController GlowController_Gold;

  public Text tfSpinGoldUp;

  public RectTransform tfSpinGoldUpRT;

  public Text tfSpinGoldDisabledUp;

  public RectTransform tfSpinGoldDisabledUpRT;

  public Text tfSpinFreeUp;

  public Text tfSpinFreeDisabledUp;

  public Text tfSpinGoldDown;

  public Text tfSpinGoldDisabledDown;

  public Text tfSpinFreeDown;

  public Text tfSpinFreeDisabledDown;

  public Text tfRibbonFree;

  public Text tfRibbonGold;

  public GameObject BgMain;

  public GameObject WheelBase_Free;

  public GameObject WheelBase_Gold;

  public GameObject currencyBarPrefab;

  public RectTransform currencyBarPlaceholder;

  public Button btBack;

  public Button btInfo;

  public Animator anim;

  public Animation panelAnim;

  public Animation raysPulseAnim;

  public Animation panelStrokePulseAnim;

  public Text tfTitle;

  public Text tfTitleGlow;

  public Text tfTitleGold;

  public Text tfTitleGoldGlow;

  public UISpinAndWinWheel spinAndWinWheel;

  public Button btSpin;

  public Button btSpinFree;

  public UIWheelLights freeWheelLights;

  public UIWheelLights premiumWheelLights;

  public Image[] raysImages;

  public Image[] arcLightImages;

  public Image[] feedbackPrizeRays;

  public Image bg;

  public Image bgStroke;

  public Image wheelArc;

  public Image wheelArc2;

  public Image wheelArcGlow;

  public Image wheelArcGlow2;

  public Image wheelArcInternalGlow;

  public Image wheelArcInternalGlow2;

  public Image wheelBase;

  public Image wheelBase2;

  public Image arrow;

  public Image prizeFeedbackBg;

  public Image prizeFeedbackStroke;

  public Image buttonReleasedEffectGlow;

  public Color bgColor;

  public Color bgStrokeColor;

  public Color bgRaysColor;

  public Color wheelArcColor;

  public Color wheelArcGlowColor;

  public Color wheelArcGlowColorFree;

  public Color arcLightsColor;

  public Color prizeFeedbackBgColor;

  public Color prizeFeedbackStrokeColor;

  public Color feedbackPrizeRaysColor;

  public Color bgColorFree;

  public Color bgStrokeColorFree;

  public Color bgRaysColorFree;

  public Color wheelArcColorFree;

  public Color arcLightsColorFree;

  public Color prizeFeedbackBgColorFree;

  public Color prizeFeedbackStrokeColorFree;

  public Color feedbackPrizeRaysColorFree;

  public GameObject bottomFeedbackGo;

  public GameObject bottomFeedbackFreeGo;

  public ParticleSystem prizeStarsFx;

  public ParticleSystem prizeCoinsFx;

  public ParticleSystem prizeGoldFx;

  public ParticleSystem prizeBagFx;

  public GameObject prizeFeedbackGo;

  public Image prizeFeedbackIcon;

  public Image prizePopupStroke;

  public Image prizePopupBodyBg;

  public Image prizePopupTitleBg;

  public Text tfPrizeFeedbackTitle;

  public Text tfPrizeFeedbackDescr;

  public Text tfPrizeFeedbackValue;

  [Header("prize panel")]
  public GameObject collectBtn;

  public Button collectLayer;

  public Text tfCollect;

  public Button OpenBtn;

  public Text tfOpenBtn;

  public Animation spinBtnReleasedAnim;

  public GameObject spinBadgeGo;

  public Text tfSpinBadge;

  public AudioClip wheelAudioClip;

  public GameObject collectFxPlaceholder;

  public GameObject collectAndShareFxPlaceholder;

  public ParticleSystem collectFxPrefab;

  public Color backGroundColorFree;

  public Color backGroundColorGold;

  public GameObject goldAdditionalGlow;

  /// <summary>
  /// When set, the next OnShow jumps straight to the end of the enter animation instead of playing
  /// it. The failure and timeout paths set it before re-running OnShow, and OnHide clears it.
  /// </summary>
  public static bool NoEnterAnim = false;

  /// <summary>
  /// Set once ClosePopupInternal starts the exit. It blocks a second close, stops
  /// OnFreeSpinAvailable from rotating the panel, and switches Update from panel rotation to exit
  /// detection.
  /// </summary>
  private bool exiting;

  /// <summary>
  /// True while Update should still watch for the end of the enter animation, so that
  /// OnWheelPanelAppeared is sent only once per show.
  /// </summary>
  private bool checkIfEnterFinished;

  /// <summary>
  /// Records that OnStartRemoveWheelPanel was already sent, so the failure, timeout and OnDisable
  /// paths do not send it a second time.
  /// </summary>
  private bool startRemoveMsgSent;

  /// <summary>
  /// Number of wheel slots. Every slot index and every modulo in the layout and override code is
  /// taken against this value.
  /// </summary>
  private int totItems = 10;

  private bool isInitialized;

  private List<SpinAndWinData.SpinPrize> spinPrizesList;

  /// <summary>
  /// Prize for each wheel slot, indexed by slot, as produced by RandomizePrizeList. Slots that no
  /// placement phase filled keep a default, empty prize.
  /// </summary>
  private List<SpinAndWinData.SpinPrize> spinPrizesOnWheel;

  /// <summary>
  /// Wheel angle captured in StartWheel. Update measures the window for rewriting an off-wheel
  /// result from this angle.
  /// </summary>
  private float wheelRotOnStartSpin;

  /// <summary>
  /// Whether the current wheel is the free wheel. OnShow and the panel rotation set it, and it
  /// chooses the enabled spin button, the prize tables and the achievement's isGold flag.
  /// </summary>
  private bool freeSpin;

  private PanelRotState panelRotState;

  /// <summary>
  /// Target mode for a running panel rotation. UpdatePanelRotation copies it into freeSpin halfway
  /// through.
  /// </summary>
  private bool panelRotToFreeSpin;

  /// <summary>
  /// Result reported by the server. StopWheel matches it against the wheel, and the prize panel,
  /// the share text, the bag page and the achievement event read it.
  /// </summary>
  private SpinAndWinData.SpinPrize wantedSpinPrize;

  /// <summary>
  /// Cleared by StartWheel and set by StopWheel(bool). While it is false and the wheel is turning,
  /// Update counts toward the ten-second timeout.
  /// </summary>
  private bool spinResponceReceived;

  /// <summary>
  /// Time the star effect was started, or -1 when no star effect is being tracked. prizeFxTimer
  /// works the same way for the type-specific prize effect.
  /// </summary>
  private float prizeStarFxTimer = -1f;

  private float prizeFxTimer = -1f;

  private ParticleSystem prizeFx;

  /// <summary>
  /// Set when the server's prize is on none of the wheel slots. Update then rewrites a slot with
  /// that prize while the wheel is in a safe angle window and stops on it.
  /// </summary>
  private bool haveToOverrideWheelItemResult;

  /// <summary>
  /// True from the spin press until UnfreezeButtons. It keeps UpdateInterface from overwriting the
  /// badge that was decremented ahead of the server, and keeps OnFreeSpinAvailable from rotating
  /// the panel mid-request.
  /// </summary>
  private bool spinRequested;

  /// <summary>
  /// Marks a gold spin that used the last daily spin while a free spin was pending.
  /// EndSpinCoroutine then rotates the panel to the free wheel after the prize.
  /// </summary>
  private bool freeSpinAvailableAfterGoldSpinCredit;

  private AudioSource wheelAudioSource;

  /// <summary>
  /// Running EndSpinCoroutine. It is cleared before the coroutine's final cosmetic wait, so a later
  /// OnShow does not stop that tail.
  /// </summary>
  private Coroutine spinCoroutine;

  /// <summary>
  /// Real-time clock value taken when the wheel starts, used for the ten-second response timeout.
  /// </summary>
  private float wheelStartTimer;

  private Vector2 goldSpinBtnLabelDefaultPos;

  /// <summary>
  /// Offset between the pressed-state and normal gold button labels, captured once in
  /// PageInitialize. OnShow re-applies it each time the normal label moves.
  /// </summary>
  private Vector2 goldSpinBtnLabelDownOffset;

  /// <summary>
  /// Target scale that Update eases both spin buttons toward. It is 0.96 while spinning and 1
  /// otherwise.
  /// </summary>
  private Vector3 spinBtnScale = Vector3.one;

  /// <summary>
  /// Cleared when the prize panel opens. The collect, open-bag and share handlers set it, which
  /// lets EndSpinCoroutine leave its wait loop. It also blocks a double collect.
  /// </summary>
  private bool prizeCollected;

  private ParticleSystem collectFxParticleSystem;

  /// <summary>
  /// Taken from OnSpinResult's isBag argument. OnBackButtonAction uses it to choose between
  /// collecting and opening a bag.
  /// </summary>
  private bool bagFound;

  public GameObject footer;

  private bool pageInitialized;

  /// <summary>
  /// Visual mode last applied by SetupWheelGfx. The lights and arrow read it, while freeSpin holds
  /// the logical mode; both match once SetupWheelGfx has run.
  /// </summary>
  private bool isFreeSpin;

  public GameObject ShineBtnEffect_Free;

  public GameObject ShineBtnEffect_Gold;

  /// <summary>
  /// Entry point for the server result. It rebuilds wantedSpinPrize from the arguments and hands
  /// control to StopWheel, which stops the wheel on a matching slot or arms the override in Update.
  /// </summary>
  public void OnSpinResult(string type, int amount, bool freeSpin, bool isBag, SpinAndWinBagReward bagReward = null) {
    wantedSpinPrize = new SpinAndWinData.SpinPrize();
    wantedSpinPrize.type = type;
    wantedSpinPrize.amount = amount;
    // isBag on the prize is true only when a bag reward object is passed, while bagFound follows
    // the isBag argument on its own.
    wantedSpinPrize.isBag = false;
    bagFound = isBag;
    if (bagReward != null) {
      wantedSpinPrize.isBag = true;
      wantedSpinPrize.spinAndWinBagReward = bagReward;
    }

    StopWheel(freeSpin);
  }

  /// <summary>
  /// Handles a failed spin request. It tells the active page the panel was removed and re-runs
  /// OnShow with NoEnterAnim set, which rebuilds the wheel without replaying the popup animation.
  /// It then silences the wheel audio. The wheel audio source is created in the first OnShow, so
  /// this needs an earlier show.
  /// </summary>
  public void OnSpinResultFail() {
    UIWheelPanel.NoEnterAnim = true;
    if (!startRemoveMsgSent)
      UIManager.Instance.ActivePage.SendMessage("OnStartRemoveWheelPanel", SendMessageOptions.DontRequireReceiver);
    UIManager.Instance.ActivePage.SendMessage("OnWheelPanelRemoved", SendMessageOptions.DontRequireReceiver);
    OnShow();
    wheelAudioSource.Stop();
    GameAudioManager.Instance.StopSound("menu_roulette_wheel_music");
  }

  /// <summary>
  /// Locks all input while the wheel spins: both spin buttons, the currency bar plus buttons, and
  /// the back and info buttons, which are also hidden. The footer is hidden too.
  /// </summary>
  public void FreezeButtons() {
    btSpinFree.interactable = false;
    btSpin.interactable = false;
    currencyBar.DisableSoftCurrencyPlusButton();
    currencyBar.DisableHardCurrencyPlusButton();
    btBack.interactable = false;
    btBack.gameObject.SetActive(false);
    btInfo.interactable = false;
    btInfo.gameObject.SetActive(false);
    footer.SetActive(false);
  }

  /// <summary>
  /// Re-enables only the spin button that matches freeSpin. Because SetupWheelGfx also hides the
  /// other button, the player can never press the wrong mode.
  /// </summary>
  public void UnfreezeButtons() {
    btSpinFree.interactable = freeSpin;
    btSpin.interactable = !freeSpin;
    currencyBar.EnableSoftCurrencyPlusButton();
    currencyBar.EnableHardCurrencyPlusButton();
    btBack.interactable = true;
    btBack.gameObject.SetActive(true);
    btInfo.interactable = true;
    btInfo.gameObject.SetActive(true);

    // Sets the footer's default clip to double speed, then switches the footer off and on so it is
    // shown again after FreezeButtons hid it.
    Animation footerAnim = footer.GetComponent<Animation>();
    footerAnim[footerAnim.clip.name].speed = 2f;
    footer.SetActive(false);
    footer.SetActive(true);
    // Clearing this ends the request window, so UpdateInterface may refresh the spin badge from
    // player data again.
    spinRequested = false;
  }

  /// <summary>
  /// Rotates the panel to the free wheel only when the panel is idle: no prize sequence running,
  /// the wheel not turning, no spin pending and not closing. Otherwise EndSpinCoroutine picks up
  /// the free spin later.
  /// </summary>
  public void OnFreeSpinAvailable() {
    if (spinCoroutine == null && !spinAndWinWheel.IsRotating && !spinRequested && !exiting) StartPanelRot(true);
  }

  /// <summary>
  /// Starts the visual spin before the server answers: music, looping wheel audio, blinking lights,
  /// pulses and locked input. The wheel angle and the clock are recorded for the override window
  /// and the timeout.
  /// </summary>
  public void StartWheel() {
    this.prizeFeedbackIcon.color = Color.white;
    GameAudioManager.Instance.PlaySound("menu_roulette_wheel_music", 1f, true);
    GameAudioManager.Instance.Play3DSound(wheelAudioSource);
    spinBtnReleasedAnim.gameObject.SetActive(true);

    if (isFreeSpin) {
      freeWheelLights.StartBlinkAllEffect(.15f);
    }
    else {
      premiumWheelLights.StartBlinkAllEffect(.15f);
    }

    raysPulseAnim.Play();
    panelStrokePulseAnim.Play();

    currencyBar.updateInterfaceEnabled = false;
    FreezeButtons();

    // The buttons ease to 96% size in Update, so the button appears pressed while the wheel turns.
    spinBtnScale = (Vector3.one) * .96f;

    // The angle must be read before spinAndWinWheel.StartWheel changes it, because Update builds
    // the override window from this starting value.
    wheelRotOnStartSpin = spinAndWinWheel.WheelRotation;
    spinAndWinWheel.StartWheel();
    wheelStartTimer = PluginsUtils.GetNativeRealtimeSinceStartup();
    spinResponceReceived = false;

    if (isFreeSpin) {
      GlowController_Free.PerformPatternForSeconds(SpinWheelGlowController.ActivateTypes.AllToghether, 7f, .065f);
    }
    else {
      GlowController_Gold.PerformPatternForSeconds(SpinWheelGlowController.ActivateTypes.AllToghether, 7f, .065f);
    }
  }

  /// <summary>
  /// Stops the wheel on the given slot directly, without any prize matching.
  /// </summary>
  public void StopWheel(int idx) {
    this.prizeFeedbackIcon.color = Color.white;
    spinAndWinWheel.StopOnItemType(idx);
  }

  /// <summary>
  /// Finds the first slot whose prize has the same type and amount as wantedSpinPrize. When it
  /// finds one, the wheel is told to stop there. When no slot matches, the stop is left to Update,
  /// which rewrites a slot later.
  /// </summary>
  public void StopWheel(bool freeSpin) {
    UIWheelItem[] items = spinAndWinWheel.GetWheelItems();
    int idx = -1;
    for (int i = 0; i < totItems; i++) {
      SpinAndWinData.SpinPrize wheelItemSpinPrize = items[i].GetSpinPrize();
      if (wheelItemSpinPrize.type.Equals(wantedSpinPrize.type) && wheelItemSpinPrize.amount == wantedSpinPrize.amount) {
        idx = i;
        break;
      }
    }

    haveToOverrideWheelItemResult = false;
    // For a prize that is not on the wheel, importantPrize is taken from the configuration: it is
    // true only if a prize with the same type and amount sits in the top category. If no such
    // prize exists, it stays false.
    if (idx < 0) {
      haveToOverrideWheelItemResult = true;
      bool importantPrize = false;
      List<SpinAndWinData.SpinPrize> resultsList = freeSpin ? ConfigurationManager.Instance.GetSpinPrizesFree() : ConfigurationManager.Instance.GetSpinPrizes();
      int maxCat = freeSpin ? ConfigurationManager.Instance.SpinPrizeFreeMaxCat : ConfigurationManager.Instance.SpinPrizeMaxCat;
      for (int i = 0; i < resultsList.Count; i++) {
        SpinAndWinData.SpinPrize spinPrize = resultsList[i];
        if (spinPrize.type.Equals(wantedSpinPrize.type) && spinPrize.amount == wantedSpinPrize.amount) {
          importantPrize = (spinPrize.cat == maxCat);
          break;
        }
      }

      wantedSpinPrize.importantPrize = importantPrize;
    }
    else {
      spinAndWinWheel.StopOnItemType(idx);
    }

    // Set on both branches, so the ten-second timeout in Update stops counting as soon as any
    // result arrives.
    spinResponceReceived = true;
  }

  public void OnWheelLerpToResultStarted() {
    GameAudioManager.Instance.StopSound("menu_roulette_wheel_music");
  }

  /// <summary>
  /// Called when the wheel has settled. The arrow animates, and the prize sequence runs in
  /// EndSpinCoroutine, whose handle is kept so that StopSpinCoroutine can cancel it.
  /// </summary>
  public void OnWheelEnd() {
    this.prizeFeedbackIcon.color = Color.white;
    arrow.GetComponent<Animation>().Play();
    spinCoroutine = StartCoroutine(this.EndSpinCoroutine());
  }

  /// <summary>
  /// Hardware back handling, checked in order. While the wheel turns, or when neither the back
  /// button nor the prize panel is visible, the game quits. A visible back button closes the panel.
  /// A visible prize panel collects the prize, or opens the bag when the result was a bag.
  /// </summary>
  protected void OnBackButtonAction() {
    if (spinAndWinWheel.IsRotating || (!btBack.gameObject.activeInHierarchy && prizeFeedbackGo.activeInHierarchy == false)) {
      SoccerBackButton.Instance.QuitGame();
    }
    else if (btBack.gameObject.activeInHierarchy) {
      Signal_OnBackRelease();
    }
    else if (prizeFeedbackGo.activeInHierarchy && !bagFound) {
      Signal_OnCollectPrizeRelease();
    }
    else if (prizeFeedbackGo.activeInHierarchy && bagFound) {
      Signal_OnOpenBagReleaseRelease();
    }
  }

  /// <summary>
  /// Resets the panel to a fresh state for each show. It localises labels, plays or skips the enter
  /// animation, prepares the gold price label and the currency bar, decides free or gold mode,
  /// rebuilds the wheel layout and graphics, stops any pending prize sequence, and re-enables
  /// input.
  /// </summary>
  public void OnShow() {
    SoccerInApps.Instance.AddListener(this);
    // One-time setup. It creates the wheel audio source and the collect effect, and captures the
    // label positions used further down.
    if (!pageInitialized) {
      PageInitialize();
    }

    this.prizeFeedbackIcon.color = Color.white;

    ServerConnection.Instance.keepReconnectionOnSpinAndWin = true;

    tfTitle.text = LocalizationManager.Instance.GetLocaleString("spin_title");
    tfTitleGold.text = tfTitle.text;
    tfTitleGlow.text = tfTitle.text;
    tfTitleGoldGlow.text = tfTitle.text;
    tfCollect.text = LocalizationManager.Instance.GetLocaleString("menu_collect");

    tfRibbonFree.text = LocalizationManager.Instance.GetLocaleString("spin_ribbon_free");
    tfRibbonGold.text = LocalizationManager.Instance.GetLocaleString("spin_ribbon_gold");

    tfOpenBtn.text = LocalizationManager.Instance.GetLocaleString("timed_bag_open");

    wheelArcInternalGlow.gameObject.SetActive(false);
    wheelArcInternalGlow2.gameObject.SetActive(false);
    
    checkIfEnterFinished = true;
    startRemoveMsgSent = false;
    
    // Playing PopupEnter at normalizedTime 1 jumps to its final frame, so the page is told right
    // away that the panel appeared and Update no longer waits for it.
    if (UIWheelPanel.NoEnterAnim) {
      anim.Play("PopupEnter", 0, 1f);
      UIManager.Instance.ActivePage.SendMessage("OnWheelPanelAppeared", SendMessageOptions.DontRequireReceiver);
      checkIfEnterFinished = false;
    }
    else {
      // Normal entry starts from PopupStart. Update sends OnWheelPanelAppeared once the Animator
      // reaches the end of PopupEnter.
      anim.Play("PopupStart");
      GameAudioManager.Instance.PlaySound("menu_big_panel_open", false);
      
      var promotions = SoccerPromotions.Instance;
      if (promotions != null) {
        promotions.TriggerPromotionEvent("ENTER_MINIGAME");
        var spinPromoEvent = "ENTER_MINIGAME_$";
        spinPromoEvent = spinPromoEvent.Replace("$", "SPIN");
        promotions.TriggerPromotionEvent(spinPromoEvent);
      }
    }
    
    anim.SetBool("entering", true);
    btBack.interactable = true;
    exiting = false;

    #region update_package localization

    bottomFeedbackFreeGo.transform.Find("tfText").GetComponent<Text>().text =
        LocalizationManager.Instance.GetLocaleString("spin_free_bottom_descr");
    bottomFeedbackGo.transform.Find("tfText").GetComponent<Text>().text =
        LocalizationManager.Instance.GetLocaleString("spin_bottom_descr");

    #endregion

    // The price is shown only when the test flag is on and the spin product is available.
    // Otherwise the gold button shows only the spin label, moved 15 units down to sit where the
    // two-line layout would be centred.
    String requestCurrencyCode = SoccerInApps.Instance.GetSpinProductId();

    bool showGoldSpinPrice = false;
    if (SoccerABTests.Instance.ShowGoldSpinPrice) {
      showGoldSpinPrice = SoccerInApps.Instance.IsProductAvailable(requestCurrencyCode);
    }

    if (showGoldSpinPrice) SetGoldWheelPriceText();
    else {
      tfSpinGoldUp.text = LocalizationManager.Instance.GetLocaleString("spin_button");
      tfSpinGoldDown.gameObject.SetActive(false);
      tfSpinGoldUpRT.anchoredPosition = goldSpinBtnLabelDefaultPos - new Vector2(0, 15);
    }

    tfSpinGoldDisabledUp.text = tfSpinGoldUp.text;
    tfSpinGoldDisabledDown.text = tfSpinGoldDown.text;
    tfSpinGoldDisabledDown.gameObject.SetActive(showGoldSpinPrice);
    // Keeps the pressed-state label at the same offset from the normal label that PageInitialize
    // captured, whichever position the normal label ended up in.
    tfSpinGoldDisabledUpRT.anchoredPosition = tfSpinGoldUpRT.anchoredPosition + goldSpinBtnLabelDownOffset;

    tfSpinFreeUp.text = LocalizationManager.Instance.GetLocaleString("spin_button");
    tfSpinFreeDisabledUp.text = LocalizationManager.Instance.GetLocaleString("spin_button");
    tfSpinFreeDown.text = LocalizationManager.Instance.GetLocaleString("spin_free_button");
    tfSpinFreeDisabledDown.text = LocalizationManager.Instance.GetLocaleString("spin_free_button");

    // The currency bar is instantiated only once and kept across shows. It is placed as the first
    // child of its placeholder so it draws behind its siblings.
    if (currencyBar == null) {
      var go = Instantiate(currencyBarPrefab);
      var trans = go.GetComponent<RectTransform>();
      trans.SetParent(currencyBarPlaceholder, false);
      trans.localPosition = Vector3.zero;
      trans.localScale = Vector3.one;
      currencyBar = go.GetComponent<UICurrencyBar>();
      currencyBar.transform.SetAsFirstSibling();
    }

    currencyBar.updateInterfaceEnabled = true;
    currencyBar.UpdateCurrencyBar(false);

    if (isFreeSpin) {
      freeWheelLights.StartCircularEffect(.08f);
    }
    else {
      premiumWheelLights.StartCircularEffect(.08f);
    }

    // The wheel's slot objects are created once, and later shows only reset and refill them.
    if (!isInitialized) {
      spinAndWinWheel.Initialize(totItems);
      isInitialized = true;
    }

    // The free wheel is chosen only when a free spin is flagged and no daily spins remain, so
    // daily gold spins are always used up before the free one.
    freeSpin = GameManager.FreeSpinAvailable && PlayerData.Instance.GetDailySpinLeft() <= 0;

    arrow.sprite = isFreeSpin ? Manager<UIData>.Get().freeSpinArrow : Manager<UIData>.Get().premiumSpinArrow;
    arrow.GetComponent<Animation>().Play();

    // A previous result override, a pending request or an unfinished prize sequence must not carry
    // into the new show, so all three are cleared before the wheel is rebuilt.
    haveToOverrideWheelItemResult = false;
    spinRequested = false;
    StopSpinCoroutine();

    // Order matters here. SetupWheelGfx sets isFreeSpin and the buttons for the chosen mode, and
    // SetupWheelItemsConfiguration then draws a new random layout for that mode.
    spinAndWinWheel.Reset();
    SetupWheelGfx(freeSpin);
    SetupWheelItemsConfiguration(freeSpin);
    GameUtils.Reset(panelAnim);
    panelAnim.Stop();
    panelRotState = PanelRotState.Normal;
    prizeFeedbackGo.SetActive(false);
    raysPulseAnim.Stop();
    GameUtils.Reset(raysPulseAnim);
    panelStrokePulseAnim.Stop();
    GameUtils.Reset(panelStrokePulseAnim);
    spinBtnReleasedAnim.gameObject.SetActive(false);

    collectBtn.gameObject.SetActive(true);
    collectLayer.interactable = true;
    GameUtils.Reset(collectBtn.GetComponent<Animation>());

    // Called last, after freeSpin is final, so that the right spin button is enabled.
    UnfreezeButtons();

    #region update_package localization

    bottomFeedbackFreeGo.transform.Find("tfBagsDescr").GetComponent<Text>().text =
        LocalizationManager.Instance.GetLocaleString("spin_and_win_bags_open_immediately");
    bottomFeedbackGo.transform.Find("tfBagsDescr").GetComponent<Text>().text =
        LocalizationManager.Instance.GetLocaleString("spin_and_win_bags_open_immediately");

    #endregion
  }

  /// <summary>
  /// Fills the two-line gold button: the spin label on top and the price below, where "$" in the
  /// localised text is replaced by the store price string. The top label returns to its captured
  /// default position.
  /// </summary>
  public void SetGoldWheelPriceText() {
    tfSpinGoldUp.text = LocalizationManager.Instance.GetLocaleString("spin_button");
    tfSpinGoldDown.text = LocalizationManager.Instance.GetLocaleString("spin_button_price");
    tfSpinGoldDown.text = tfSpinGoldDown.text.Replace("$", SoccerInApps.Instance.GetPriceString(SoccerInApps.Instance.GetSpinProductId()));
    tfSpinGoldDown.gameObject.SetActive(true);

    tfSpinGoldUpRT.anchoredPosition = goldSpinBtnLabelDefaultPos;
  }

  /// <summary>
  /// Undoes OnShow. It drops the price listener and the reconnection flag, silences the wheel, and
  /// resets NoEnterAnim so the next show animates again. It also asks every UI receiver to refresh
  /// its bag badges.
  /// </summary>
  public void OnHide() {
    UIWheelPanel.NoEnterAnim = false;

    SoccerInApps.Instance.RemoveListener(this);

    ServerConnection.Instance.keepReconnectionOnSpinAndWin = false;
    wheelAudioSource.Stop();
    GameAudioManager.Instance.StopSound("menu_roulette_wheel_music");

    //Update bag badges to include selection from the wheel
    UIManager.Instance.BroadcastMessage("UpdateBagBadges", SendMessageOptions.DontRequireReceiver);

    UIRoot.Instance.RemoveInfoWheelPanel();
  }

  /// <summary>
  /// Price refresh callback from the in-app listener. It rewrites the gold button price label.
  /// </summary>
  public void RefreshPrices() {
    SetGoldWheelPriceText();
  }
  
  /// <summary>
  /// Collects a currency prize once. Setting prizeCollected releases EndSpinCoroutine's wait,
  /// re-enables currency bar updates and broadcasts an interface refresh. It then spawns flying
  /// coins or cash from the prize icon.
  /// </summary>
  public void Signal_OnCollectPrizeRelease() {
    if (!UIRoot.IsInputValid) {
      return;
    }

    // Repeated taps after the first are ignored, because prizeCollected stays true until the next
    // prize panel opens.
    if (prizeCollected) {
      return;
    }

    arrow.GetComponent<Animation>().Play();

    prizeCollected = true;
    GameAudioManager.Instance.PlaySound("menu_button_collect", false);
    this.currencyBar.updateInterfaceEnabled = true;
    UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
    collectFxParticleSystem.Play();
    collectLayer.interactable = false;
    collectBtn.gameObject.SetActive(false);

    // The amount of flying items is read from the sprite name's third '_'-separated field, so a
    // name like a_b_3 gives 3. A sprite name with fewer fields, or without a number there, makes
    // the parse throw. Coins spawn two more than that amount.
    var icon = prizeFeedbackIcon.GetComponentInChildren<Image>();
    if (icon != null) {
      UICoinsFeedback.Instance.CollectedColor(icon);
      string prizeSpriteName = icon.sprite.name;
      var strTab = prizeSpriteName.Split('_');
      int qty = int.Parse(strTab[2]);

      if (icon.sprite.name.Contains("coins")) {
        UICoinsFeedback.Instance.SpawnCoins(qty + 2, icon.transform.position, 0.1f);
      }
      else if (icon.sprite.name.Contains("cash")) {
        UICoinsFeedback.Instance.SpawnCash(qty, icon.transform.position, 0.1f);
      }
    }
  }

  /// <summary>
  /// Opens a bag prize. It marks the prize collected, hides the prize panel, passes the bag reward
  /// and its category to the bag page through static fields, navigates there, and starts closing
  /// this panel.
  /// </summary>
  public void Signal_OnOpenBagReleaseRelease() {
    if (!UIRoot.IsInputValid) return;

    GameAudioManager.Instance.PlaySound("click", false);

    arrow.GetComponent<Animation>().Play();

    prizeCollected = true;
    GameAudioManager.Instance.PlaySound("menu_button_collect", false);
    collectFxParticleSystem.Play();
    OpenBtn.interactable = false;
    OpenBtn.gameObject.SetActive(false);
    prizeFeedbackGo.SetActive(false);
    UIOpenBagPage.FromSpinAndWin = true;
    // These static fields must be set before GoToPage, so the bag page can read the reward this
    // spin produced.
    UIOpenBagPage.LastSpinEnadWinBagReward = wantedSpinPrize.spinAndWinBagReward;
    UIShopPopup.SelectedBagCategory = wantedSpinPrize.spinAndWinBagReward.bagCategory;
    UIManager.Instance.GoToPage("OpenBagPage");
    GameManager.Instance.OnChangingToPage("OpenBagPage", false);
    ClosePopupInternal();
  }

  /// <summary>
  /// Handles the spin press. It resets the arrow and collect button, and stops early when the
  /// network is unreachable or the server cannot take a request. Then one of three paths runs: a
  /// free spin, a daily gold spin, or a purchase of a gold spin. Only the first two start the wheel
  /// right away.
  /// </summary>
  public void Signal_OnSpinRelease() {
    if (!UIRoot.IsInputValid) {
      return;
    }

    GameUtils.Reset(arrow.GetComponent<Animation>());
    arrow.GetComponent<Animation>().Stop();
    collectBtn.gameObject.SetActive(true);
    collectLayer.interactable = true;
    GameUtils.Reset(collectBtn.GetComponent<Animation>());
    GameAudioManager.Instance.PlaySound("menu_roulette_click", false);

    // Returning here leaves spinRequested false and the input unlocked, so the player can try
    // again.
    if (Application.internetReachability == NetworkReachability.NotReachable ||
      !ServerConnection.Instance.CanSendRequest()) {
       GameManager.Instance.OnNetworkNotReachable();
       return;
    }

    freeSpinAvailableAfterGoldSpinCredit = false;

    spinRequested = true;
    int dailySpinLeft = PlayerData.Instance.GetDailySpinLeft();
    // The free spin is requested and the wheel starts at once. The result arrives later through
    // OnSpinResult or OnSpinResultFail.
    if (freeSpin) {
      ServerConnection.Instance.SpinRequest();
      StartWheel();
    }
    else if (dailySpinLeft > 0) {
      // When this press uses the last daily spin while a free spin is pending, the flag tells
      // EndSpinCoroutine to rotate to the free wheel afterwards. For example, dailySpinLeft 1 with
      // a free spin available sets it, and dailySpinLeft 2 does not.
      freeSpinAvailableAfterGoldSpinCredit =
          GameManager.FreeSpinAvailable && dailySpinLeft == 1;

      UpdateSpinBadge(dailySpinLeft - 1);
      ServerConnection.Instance.SpinRequest();
      StartWheel();
    }
    else {
      // With no free or daily spin left, the spin product is bought. The wheel is not started
      // here.
      string spinProductId = SoccerInApps.Instance.GetSpinProductId();
      SoccerInApps.Instance.PurchaseProduct(spinProductId);
    }

    // The analytics event is sent on all three paths, including the purchase path.
    if (SoccerAnalyticsEvents.Instance != null) {
      SoccerAnalyticsEvents.Instance.OnSpinAndWinSpin();
    }
  }

  /// <summary>
  /// Closes the popup from the back button. The dismissal analytics event is sent only while the
  /// free wheel is showing.
  /// </summary>
  public void Signal_OnBackRelease() {
    if (!UIRoot.IsInputValid) return;

    if (SoccerAnalyticsEvents.Instance != null && freeSpin) {
      SoccerAnalyticsEvents.Instance.OnSpinAndWinDismissed();
    }

    btBack.interactable = false;
    GameAudioManager.Instance.PlaySound("click", false);
    ClosePopupInternal();
  }

  /// <summary>
  /// Opens the info panel for the current mode.
  /// </summary>
  public void Signal_OnInfoRelease() {
    if (!UIRoot.IsInputValid) return;

    GameAudioManager.Instance.PlaySound("click", false);
    UIRoot.Instance.ShowInfoWheelPanel(freeSpin);
  }

  public void Signal_OnFacebookShareRelease() {
    if (!UIRoot.IsInputValid) return;

    StartCoroutine("CollectAndShare");
  }

  /// <summary>
  /// Builds the share text from the formatted amount and a localised name, where "$n" in the
  /// template is replaced. It marks the prize collected so EndSpinCoroutine can continue, then
  /// waits 1.5 seconds and shares, logging in to Facebook first if needed. Types without a case
  /// here, such as timed bags, leave the name empty.
  /// </summary>
  private IEnumerator CollectAndShare() {
    var prizeQnt = wantedSpinPrize.amount.FormatGroupSeparator();
    var prizeName = string.Empty;
    switch (wantedSpinPrize.type) {
      case "cash":
        prizeName = LocalizationManager.Instance.GetLocaleString("menu_cash");
        break;
      case "coins":
        prizeName = wantedSpinPrize.amount > 1
            ? LocalizationManager.Instance.GetLocaleString("menu_coins")
            : LocalizationManager.Instance.GetLocaleString("menu_coin");
        break;
      case "bag_vip":
        prizeName = wantedSpinPrize.amount == 1
            ? LocalizationManager.Instance.GetLocaleString("menu_vip_bag")
            : LocalizationManager.Instance.GetLocaleString("menu_vip_bags");
        break;
      case "bag_premium":
        prizeName = wantedSpinPrize.amount == 1
            ? LocalizationManager.Instance.GetLocaleString("menu_premium_bag")
            : LocalizationManager.Instance.GetLocaleString("menu_premium_bags");
        break;
      case "bag_common":
        prizeName = wantedSpinPrize.amount == 1
            ? LocalizationManager.Instance.GetLocaleString("menu_standard_bag")
            : LocalizationManager.Instance.GetLocaleString("menu_standard_bags");
        break;
    }

    var shareMessage = LocalizationManager.Instance.GetLocaleString("fb_share_spin_and_win");
    shareMessage = shareMessage.Replace("$n", prizeQnt + " " + prizeName);

    GameAudioManager.Instance.PlaySound("click", false);

    // Collection happens before the share attempt, so the prize is credited whether or not the
    // share succeeds.
    prizeCollected = true;
    GameAudioManager.Instance.PlaySound("menu_button_collect", false);
    currencyBar.updateInterfaceEnabled = true;
    UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
    collectLayer.interactable = false;
    collectBtn.gameObject.SetActive(false);

    // The wait lets the collect sound and interface refresh play out before the login or share
    // flow takes over.
    yield return new WaitForSeconds(1.5f);
    if (!SoccerFacebook.Instance.IsLoggedIn) {
      UIRoot.Instance.PrepareShareForFacebookAcquisition(true, shareMessage, "won_spin_prize");

      // When not logged in, the share is prepared and login starts. The collect button comes back
      // when login finishes, and on a failed login the prepared share is cancelled.
      LoginManager.Instance.LoginWithFacebook(LoginManager.ConnectionSituation.FacebookFromShare,
        (success) => {
          collectBtn.gameObject.SetActive(true);
          collectLayer.interactable = true;
          GameUtils.Reset(collectBtn.GetComponent<Animation>());
          if (!success) {
            UIRoot.Instance.PrepareShareForFacebookAcquisition(false, string.Empty, "won_spin_prize");
          }
        });

      UIRoot.Instance.ShowWaitConnectionPanel(false);
    }
    else {
      // When already logged in, the collect button is restored only if posting fails.
      SoccerFacebook.SafeFeed(
        shareMessage,
        (success) => {
          if (!success) {
            collectBtn.gameObject.SetActive(true);
            collectLayer.interactable = true;
            GameUtils.Reset(collectBtn.GetComponent<Animation>());
          }
        }
      );
    }
  }

  /// <summary>
  /// Moves all slots back to their local origin, then sends four consecutive slots 5000 units down,
  /// starting four slots after startItemIdx. For example, startItemIdx 7 gives (7 + 4) % 10 = 1, so
  /// slots 1, 2, 3 and 4 are moved away.
  /// </summary>
  private void CullWheelItems(int startItemIdx) {
    var items = spinAndWinWheel.GetWheelItems();
    int firstCulledItemIdx = (startItemIdx + 4) % totItems;
    for (int i = 0; i < totItems; i++) {
      items[i].transform.localPosition = Vector3.zero;
    }

    // The index wraps, so a start near the end continues from slot 0: starting at 8 moves slots 8,
    // 9, 0 and 1.
    for (int i = 0; i < 4; i++) {
      var itemPos = 5000 * Vector3.down;
      items[(firstCulledItemIdx + i) % totItems].transform.localPosition = itemPos;
    }
  }

  /// <summary>
  /// Applies the culling to the item index it is given.
  /// </summary>
  private void OnActualItemChanged(int itemIdx) {
    CullWheelItems(itemIdx);
  }

  /// <summary>
  /// Prize sequence after the wheel stops. It highlights the winning slot, picks the effect, name
  /// and icon for the prize type, and shows the prize panel after 1.5 seconds. It then waits frame
  /// by frame until a handler sets prizeCollected, closes the panel, and may rotate to the other
  /// wheel mode before unlocking input.
  /// </summary>
  private IEnumerator EndSpinCoroutine() {
    prizeCollected = false;

    wheelArcInternalGlow.gameObject.SetActive(true);
    wheelArcInternalGlow2.gameObject.SetActive(true);

    btSpinFree.interactable = false;
    btSpin.interactable = false;

    wheelAudioSource.Stop();
    GameAudioManager.Instance.PlaySound("menu_roulette_end", false);
    spinBtnReleasedAnim.gameObject.SetActive(false);

    // This local totItems is the wheel's actual item count. An index one lap past the end is
    // brought back by a single subtraction, for example 12 becomes 2 with ten items.
    int wheelItemIdx = spinAndWinWheel.CurrentIdx;
    int totItems = spinAndWinWheel.GetWheelItems().Length;

    if (wheelItemIdx >= totItems) {
      wheelItemIdx -= totItems;
    }

    var prizeWheelItem = spinAndWinWheel.GetWheelItems()[wheelItemIdx];
    prizeWheelItem.PlayBlinkAnim();

    tfPrizeFeedbackTitle.text = LocalizationManager.Instance.GetLocaleString("spin_prize_feedback_title");
    tfPrizeFeedbackDescr.text = LocalizationManager.Instance.GetLocaleString("spin_prize_feedback_descr");

    var descr = LocalizationManager.Instance.GetLocaleString("spin_prize_feedback_value");
    descr = descr.Replace("$Q", wantedSpinPrize.amount.FormatGroupSeparator());

    string prizeName = string.Empty;
    // The star effect and the hard currency icon are the defaults for any type not listed below.
    // "bucks" is handled exactly like "cash".
    Sprite prizeSprite = Manager<UIData>.Get().hardCurrencyIcons[2];

    prizeFx = prizeStarsFx;
    switch (wantedSpinPrize.type) {
      case "cash":
      case "bucks":
        prizeFx = prizeCoinsFx;
        prizeName = LocalizationManager.Instance.GetLocaleString("menu_cash");
        prizeSprite = Manager<UIData>.Get().hardCurrencyIcons[2];
        break;
      case "coins":
        prizeFx = prizeGoldFx;
        prizeName = wantedSpinPrize.amount > 1
            ? LocalizationManager.Instance.GetLocaleString("menu_coins")
            : LocalizationManager.Instance.GetLocaleString("menu_coin");
        prizeSprite = Manager<UIData>.Get().softCurrencyIcons[2];
        break;
      case "bag_vip":
        prizeFx = prizeBagFx;
        prizeName = wantedSpinPrize.amount == 1
            ? LocalizationManager.Instance.GetLocaleString("menu_promo_vip_bag")
            : LocalizationManager.Instance.GetLocaleString("menu_promo_vip_bags");
        prizeSprite = Manager<UIData>.Get().VipBagSpriteBig;
        break;
      case "bag_premium":
        prizeFx = prizeBagFx;
        prizeName = wantedSpinPrize.amount == 1
            ? LocalizationManager.Instance.GetLocaleString("menu_promo_champion_bag")
            : LocalizationManager.Instance.GetLocaleString("menu_promo_champion_bags");
        prizeSprite = Manager<UIData>.Get().PremiumBagSpriteBig;
        break;
      case "bag_common":
        prizeFx = prizeBagFx;
        prizeName = wantedSpinPrize.amount == 1
            ? LocalizationManager.Instance.GetLocaleString("menu_promo_premium_bag")
            : LocalizationManager.Instance.GetLocaleString("menu_promo_premium_bags");
        prizeSprite = Manager<UIData>.Get().CommonBagSpriteBig;
        break;

      case "timed_bag_common":
        prizeFx = prizeBagFx;
        prizeName = wantedSpinPrize.amount == 1
            ? LocalizationManager.Instance.GetLocaleString("timed_bag_timedcommon")
            : LocalizationManager.Instance.GetLocaleString("menu_standard_bags");
        prizeSprite = Manager<UIData>.Get().GetTimedBadSprite(wantedSpinPrize.spinAndWinBagReward.bagCategory);
        break;

      case "timed_bag_premium":
        prizeFx = prizeBagFx;
        prizeName = wantedSpinPrize.amount == 1
            ? LocalizationManager.Instance.GetLocaleString("timed_bag_timedpremium")
            : LocalizationManager.Instance.GetLocaleString("menu_standard_bags");
        prizeSprite = Manager<UIData>.Get().GetTimedBadSprite(wantedSpinPrize.spinAndWinBagReward.bagCategory);
        break;

      case "timed_bag_vip":
        prizeFx = prizeBagFx;
        prizeName = wantedSpinPrize.amount == 1
            ? LocalizationManager.Instance.GetLocaleString("timed_bag_timedvip")
            : LocalizationManager.Instance.GetLocaleString("menu_standard_bags");
        prizeSprite = Manager<UIData>.Get().GetTimedBadSprite(wantedSpinPrize.spinAndWinBagReward.bagCategory);
        break;
    }

    descr = descr.Replace("$D", prizeName);
    tfPrizeFeedbackValue.text = descr;
    prizeFeedbackIcon.sprite = prizeSprite;

    prizeStarsFx.gameObject.SetActive(false);
    prizeStarsFx.gameObject.SetActive(true);
    prizeStarsFx.Play();
    prizeStarFxTimer = TimeManager.time;

    if (isFreeSpin) {
      freeWheelLights.StartTurnOnAllLights();
    }
    else {
      premiumWheelLights.StartTurnOnAllLights();
    }

    GameAudioManager.Instance.PlaySound("menu_roulette_win", false);

    // Only cash, coins and bucks prizes get the collect button. Every other type, bags included,
    // gets the open button instead.
    if (wantedSpinPrize.type.Equals("cash") || wantedSpinPrize.type.Equals("coins") ||
        wantedSpinPrize.type.Equals("bucks")) {
      collectBtn.gameObject.SetActive(true);
      OpenBtn.gameObject.SetActive(false);
    }
    else {
      collectBtn.gameObject.SetActive(false);
      OpenBtn.gameObject.SetActive(true);
      OpenBtn.interactable = true;
    }

    // The achievement event is sent after the pause, just before the prize panel appears.
    yield return new WaitForSeconds(1.5f);
    SendShotAchievementEvent(wantedSpinPrize);

    prizeFeedbackGo.SetActive(true);
    prizeFeedbackGo.GetComponent<Animation>().Play("wheel_prize_panel_enter");
    prizeFx.gameObject.SetActive(false);
    prizeFx.gameObject.SetActive(true);
    prizeFx.Play();
    prizeFxTimer = TimeManager.time;

    yield return new WaitForSeconds(0.25f);
    prizeWheelItem.PlayZoomAnim();

    raysPulseAnim.Stop();
    GameUtils.Reset(raysPulseAnim);
    raysPulseAnim.GetComponent<CanvasGroup>().alpha = 1f;

    panelStrokePulseAnim.Stop();
    GameUtils.Reset(panelStrokePulseAnim);
    panelStrokePulseAnim.GetComponent<CanvasGroup>().alpha = 1f;

    yield return new WaitForSeconds(0.75f);
    prizeWheelItem.StopBlinkAnim();

    // The sequence does not continue until the collect, open-bag or share handler sets
    // prizeCollected. OnShow's StopSpinCoroutine is what ends this wait if the panel is reset
    // meanwhile.
    while (!prizeCollected) {
      yield return new WaitForEndOfFrame();
    }

    yield return new WaitForSeconds(1.0f);

    prizeFeedbackGo.GetComponent<Animation>().Play("wheel_prize_panel_exit");

    yield return new WaitForSeconds(0.75f);
    // Switching the free bottom feedback off and on again shows it anew after a free spin.
    if (freeSpin) {
      bottomFeedbackFreeGo.SetActive(false);
      bottomFeedbackFreeGo.SetActive(true);
    }

    if (isFreeSpin) {
      freeWheelLights.StartCircularEffect(.08f);
    }
    else {
      premiumWheelLights.StartCircularEffect(.08f);
    }

    // The free spin has just been used and is no longer flagged, so the panel rotates back to the
    // gold wheel. The waits let the first half of the rotation play before input is unlocked.
    if (freeSpin && !GameManager.FreeSpinAvailable) {
      yield return new WaitForSeconds(0.16f);
      StartPanelRot(false);
      GameManager.FreeSpinAvailable = false;
      yield return new WaitForSeconds(0.32f);
    }

    UnfreezeButtons();
    spinBtnScale = Vector3.one;

    //Handle second coroutine free spin
    if (GameManager.FreeSpinAvailable && !freeSpin && PlayerData.Instance.GetDailySpinLeft() <= 0) {
      // A free spin flagged during a gold spin, with no daily spins left, or the last-daily-spin
      // flag from Signal_OnSpinRelease, rotates the panel to the free wheel. UnfreezeButtons runs
      // again after the rotation so the newly shown button is enabled.
      StartPanelRot(true);
      yield return new WaitForSeconds(0.32f);
      UnfreezeButtons();
    }
    else if (freeSpinAvailableAfterGoldSpinCredit) {
      freeSpinAvailableAfterGoldSpinCredit = false;
      StartPanelRot(true);
      yield return new WaitForSeconds(0.32f);
      UnfreezeButtons();
    }

    // Cleared before the final wait. From here on OnFreeSpinAvailable may rotate the panel, and
    // StopSpinCoroutine no longer cancels the remaining cleanup.
    spinCoroutine = null;

    yield return new WaitForSeconds(1.5f);

    // Final cleanup after 1.5 seconds: the prize panel is hidden, the collect button is reset for
    // the next spin, and the inner arc glow is switched off.
    prizeFeedbackGo.SetActive(false);
    collectBtn.gameObject.SetActive(true);
    collectLayer.interactable = true;
    GameUtils.Reset(collectBtn.GetComponent<Animation>());
    
    wheelArcInternalGlow.gameObject.SetActive(false);
    wheelArcInternalGlow2.gameObject.SetActive(false);
  }

  /// <summary>
  /// Sends the spin achievement event with the prize details. isGold is the opposite of freeSpin.
  /// The bag category, as an int, and the timed flag are added only when the prize carries a bag
  /// reward.
  /// </summary>
  private void SendShotAchievementEvent(SpinAndWinData.SpinPrize wantedSpinPrize) {
    var achievementData = new Dictionary<string, System.Object>();
    achievementData.Add("isGold", !freeSpin);
    achievementData.Add("amount", wantedSpinPrize.amount);
    achievementData.Add("cat", wantedSpinPrize.cat);
    achievementData.Add("importantPrize", wantedSpinPrize.importantPrize);
    achievementData.Add("isBag", wantedSpinPrize.isBag);
    achievementData.Add("type", wantedSpinPrize.type);
    if (wantedSpinPrize.spinAndWinBagReward != null) {
      achievementData.Add("bagCategory", (int) wantedSpinPrize.spinAndWinBagReward.bagCategory);
      achievementData.Add("isTimed", wantedSpinPrize.spinAndWinBagReward.IsTimed);
    }
    AchievementsManager.Instance.AchievementEvent<GamePB.spin>(achievementData);
  }

  /// <summary>
  /// Applies the free or gold look: it sets isFreeSpin, the arrow, particles, wheel base,
  /// background and arc colours, title, ray and light colours, and which spin button and bottom
  /// feedback are visible. The inner glow images take the outer arc glow colour.
  /// </summary>
  private void SetupWheelGfx(bool isFree) {
    isFreeSpin = isFree;

    arrow.sprite = isFreeSpin ? Manager<UIData>.Get().freeSpinArrow : Manager<UIData>.Get().premiumSpinArrow;
    arrow.GetComponent<Animation>().Play();

    WheelParticles_Free.SetActive(isFree);
    WheelParticles_Gold.SetActive(!isFree);

    WheelBase_Free.SetActive(isFree);
    WheelBase_Gold.SetActive(!isFree);

    goldAdditionalGlow.SetActive(!isFree);

    foreach (Transform child in BgMain.transform) {
      var image = child.GetComponent<Image>();
      if (image != null) {
        image.color = isFree ? backGroundColorFree : backGroundColorGold;
      }
    }

    btSpin.gameObject.SetActive(!isFree);
    btSpinFree.gameObject.SetActive(isFree);

    bottomFeedbackGo.SetActive(!isFree);
    bottomFeedbackFreeGo.SetActive(isFree);

    bg.color = isFree ? bgColorFree : bgColor;
    bgStroke.color = isFree ? bgStrokeColorFree : bgStrokeColor;
    wheelArc.color = isFree ? wheelArcColorFree : wheelArcColor;
    wheelArc2.color = wheelArc.color;
    wheelArcGlow.color = isFree ? wheelArcGlowColorFree : wheelArcGlowColor;
    wheelArcGlow2.color = wheelArcGlow.color;
    wheelArcInternalGlow.color = wheelArcGlow.color;
    wheelArcInternalGlow2.color = wheelArcGlow.color;
    buttonReleasedEffectGlow.color = isFreeSpin
      ? new Color32(0x35, 0xd6, 0x4a, 0xff)
      : new Color32(0xff, 0xec, 0x51, 0xff);

    // Both titles are switched off before one is turned back on, so the active title is re-enabled
    // on every call, even when the mode has not changed.
    tfTitle.gameObject.SetActive(false);
    tfTitleGold.gameObject.SetActive(false);

    tfTitle.gameObject.SetActive(isFree);
    tfTitleGold.gameObject.SetActive(!isFree);

    var bgRaysColor = isFree ? bgRaysColorFree : this.bgRaysColor;
    for (int i = 0; i < raysImages.Length; i++) {
      raysImages[i].color = bgRaysColor;
    }

    var arcLightsColor = isFree ? arcLightsColorFree : this.arcLightsColor;
    for (int i = 0; i < arcLightImages.Length; i++) {
      arcLightImages[i].color = arcLightsColor;
    }

    var feedbackPrizeRaysColor = isFree ? feedbackPrizeRaysColorFree : this.feedbackPrizeRaysColor;
    for (int i = 0; i < feedbackPrizeRays.Length; i++) {
      feedbackPrizeRays[i].color = feedbackPrizeRaysColor;
    }

    // The spin badge is refreshed only for the gold wheel. In free mode its previous state is left
    // as it was.
    if (!freeSpin) {
      UpdateSpinBadge(PlayerData.Instance.GetDailySpinLeft());
    }

    spinBtnScale = Vector3.one;
    collectBtn.gameObject.SetActive(true);
    collectLayer.interactable = true;
    GameUtils.Reset(collectBtn.GetComponent<Animation>());
  }

  /// <summary>
  /// Looks for a free slot whose two ring neighbours are not of the same kind as the prize. A bag
  /// next to a bag, or cash next to cash, is the only blocked pairing, and empty slots count as no
  /// prize. On a conflict it steps to the next candidate in wheelItemIdxs, wrapping around, and
  /// writes the new position back through the ref parameters.
  /// </summary>
  private bool CheckNeighbour(string prizeTypeToAdd, List<int> wheelItemIdxs, List<SpinAndWinData.SpinPrize> resList,
      ref int randomIdx, ref int wheelItemIdx) {
    bool success = true;
    // Runs at most Count + 1 checks. It returns false, with the refs pointing at the slot found,
    // as soon as one check passes. It returns true only when every check found a conflict, and
    // callers treat true as a failed placement.
    for (int i = 0; i <= wheelItemIdxs.Count; i++) {
      int sideIdx = wheelItemIdx - 1;
      if (sideIdx < 0) {
        sideIdx = totItems - 1;
      }

      int side2Idx = wheelItemIdx + 1;
      if (side2Idx >= totItems) {
        side2Idx = 0;
      }

      string sidePrize = string.Empty;
      if (resList[sideIdx].type != null) {
        sidePrize = resList[sideIdx].type;
      }

      string side2Prize = string.Empty;
      if (resList[side2Idx].type != null) {
        side2Prize = resList[side2Idx].type;
      }

      // Only the prefixes "bag" and "cash" are compared. Types such as "coins" or
      // "timed_bag_common" never conflict.
      if (prizeTypeToAdd.StartsWith("bag") && (sidePrize.StartsWith("bag") || side2Prize.StartsWith("bag")) ||
          prizeTypeToAdd.StartsWith("cash") && (sidePrize.StartsWith("cash") || side2Prize.StartsWith("cash"))) {
        randomIdx++;
        if (randomIdx >= wheelItemIdxs.Count) {
          randomIdx = 0;
        }

        wheelItemIdx = wheelItemIdxs[randomIdx];
      }
      else {
        success = false;
        break;
      }
    }

    return success;
  }

  /// <summary>
  /// Draws a random prize from the category pool and places it in a random free slot. It returns
  /// false when the category is missing or empty, or when the neighbour check finds no usable slot.
  /// On success the slot leaves wheelItemIdxs.
  /// </summary>
  private bool AssignPrizeItem(int category, bool assignOnFirstSection,
      Dictionary<int, List<SpinAndWinData.SpinPrize>> spinPrizesByCategory,
      ref List<int> wheelItemIdxs, ref List<SpinAndWinData.SpinPrize> resList, int itemsSetupped,
      bool checkingNeighbour = false) {
    if (!spinPrizesByCategory.ContainsKey(category)) return false;
    var prizesByCat = spinPrizesByCategory[category];
    int nOfMatchingPrizes = prizesByCat.Count;
    if (nOfMatchingPrizes == 0) return false;
    int randomIdx = UnityEngine.Random.Range(0, nOfMatchingPrizes);
    var selectedSpinPrize = prizesByCat[randomIdx];
    // The prize is taken out of its category pool before a slot is tried, so a failed placement
    // does not put it back.
    prizesByCat.RemoveAt(randomIdx);

    int rIdx = wheelItemIdxs.Count - 1;
    // The free slot list starts with slots 8, 9, 0, 1, 2, so limiting the draw to the first
    // entries places the prize in that section. The limit is 4 - itemsSetupped: with none placed
    // it allows list positions 0 to 4, and with two placed it allows 0 to 2.
    if (assignOnFirstSection) {
      rIdx = Mathf.Min(4 - itemsSetupped, rIdx);
    }

    randomIdx = UnityEngine.Random.Range(0, rIdx + 1);
    int wheelItemIdx = wheelItemIdxs[randomIdx];
    bool success = true;
    // With checking on, the neighbour check may move randomIdx and wheelItemIdx to another
    // candidate. The later RemoveAt uses the moved randomIdx, so the slot actually filled is the
    // one removed.
    if (checkingNeighbour) {
      string prizeTypeToAdd = selectedSpinPrize.type;
      if (CheckNeighbour(prizeTypeToAdd, wheelItemIdxs, resList, ref randomIdx, ref wheelItemIdx)) {
        success = false;
      }
    }

    if (success) {
      resList[wheelItemIdx] = selectedSpinPrize;
      wheelItemIdxs.RemoveAt(randomIdx);
      return true;
    }
    else {
      return false;
    }
  }

  /// <summary>
  /// Builds the ten-slot layout in phases. First, each category from maxCat down to 0 places a
  /// randomly chosen quantity of prizes. Then categories marked -1 offer their leftovers in random
  /// order. Then remaining slots are filled category by category, first respecting the bag and cash
  /// neighbour rule and then ignoring it.
  /// </summary>
  private List<SpinAndWinData.SpinPrize> RandomizePrizeList(
      List<SpinAndWinData.SpinPrize> spinPrizesList,
      Dictionary<int, SpinAndWinData.SpinPrizeProbability> spinPrizeProbabilities, int maxCat,
      int wheelItemOnFirstSectionRandomMin, int wheelItemOnFirstSectionRandomMax) {
    List<SpinAndWinData.SpinPrize> resList = new List<SpinAndWinData.SpinPrize>();
    for (int i = 0; i < totItems; i++) {
      resList.Add(new SpinAndWinData.SpinPrize());
    }

    // Free slots in draw order. The first five entries, 8, 9, 0, 1 and 2, form the section that
    // AssignPrizeItem can restrict high-category prizes to.
    var wheelItemIdxs = new List<int>();
    wheelItemIdxs.Add(8);
    wheelItemIdxs.Add(9);
    wheelItemIdxs.Add(0);
    wheelItemIdxs.Add(1);
    wheelItemIdxs.Add(2);
    wheelItemIdxs.Add(3);
    wheelItemIdxs.Add(4);
    wheelItemIdxs.Add(5);
    wheelItemIdxs.Add(6);
    wheelItemIdxs.Add(7);
    var stragglerQueue = new List<SpinAndWinData.SpinPrize>();

    var spinPrizesByCategory = new Dictionary<int, List<SpinAndWinData.SpinPrize>>();
    for (int i = 0; i < spinPrizesList.Count; i++) {
      var spinPrize = spinPrizesList[i];
      int cat = spinPrize.cat;
      if (!spinPrizesByCategory.ContainsKey(cat)) {
        spinPrizesByCategory.Add(cat, new List<SpinAndWinData.SpinPrize>());
      }

      // Each prize is flagged important when it is in the top category. The flag is set on the
      // configuration's prize objects themselves.
      spinPrize.importantPrize = (spinPrize.cat == maxCat);
      spinPrizesByCategory[cat].Add(spinPrize);
    }

    int itemsSetupped = 0;
    // The upper bound gets + 1 because integer Random.Range excludes its maximum, so for example
    // min 1 and max 2 yields 1 or 2.
    int itemsLeftFirstSection = UnityEngine.Random.Range(wheelItemOnFirstSectionRandomMin, wheelItemOnFirstSectionRandomMax + 1);
    for (int category = maxCat; category >= 0; category--) {
      int prizeQuantity;

      var prizeProb = spinPrizeProbabilities[category];
      // option1 is chosen with option1Chance percent probability. With option1Chance 30, a roll
      // from 0 to 29 picks option1 and a roll from 30 to 99 picks option2.
      int r = prizeProb.option1Chance;
      if (UnityEngine.Random.Range(0, 100) < r) {
        prizeQuantity = prizeProb.option1;
      }
      else {
        prizeQuantity = prizeProb.option2;
      }

      // The chosen quantity is written back into the passed dictionary. The fill loops below skip
      // any category whose quantity is 0.
      prizeProb.quantity = prizeQuantity;
      spinPrizeProbabilities[category] = prizeProb;

      if (prizeQuantity > 0) {
        for (int a = 0; a < prizeQuantity; a++) {
          // The first-section limit applies only while the counter is positive and never to
          // category 0. Failed attempts do not count, but they still use up a prize from the pool.
          if (AssignPrizeItem(category, itemsLeftFirstSection > 0 && category > 0, spinPrizesByCategory, ref wheelItemIdxs, ref resList, itemsSetupped, true)) {
            itemsLeftFirstSection--;
            itemsSetupped++;
          }
        }
      }
      else if (prizeQuantity == -1) {
        // A quantity of -1 moves every remaining prize of the category into the straggler queue.
        // Other non-positive values add nothing in this pass.
        var leftovers = spinPrizesByCategory[category];
        int leftoversCount = leftovers.Count;
        for (int j = 0; j < leftoversCount; j++) {
          stragglerQueue.Add(leftovers[j]);
        }
      }
    }

    // The queue is shuffled, and then stragglers are also drawn at random positions below.
    GameUtils.Shuffle(stragglerQueue);

    // Each straggler gets one attempt at a random free slot, with the neighbour check. It leaves
    // the queue either way, and a placed straggler is also removed from its category pool. The
    // loop ends when the queue is empty or all slots are filled.
    if (itemsSetupped < totItems) {
      bool retry = true;
      while (retry) {
        if (stragglerQueue.Count == 0) {
          retry = false;
        }
        else {
          int r = UnityEngine.Random.Range(0, stragglerQueue.Count);
          var spinPrize = stragglerQueue[r];
          stragglerQueue.RemoveAt(r);
          int rs = UnityEngine.Random.Range(0, wheelItemIdxs.Count);
          int wheelItemIdx = wheelItemIdxs[rs];
          bool success = true;

          string prizeTypeToAdd = spinPrize.type;
          if (CheckNeighbour(prizeTypeToAdd, wheelItemIdxs, resList, ref rs, ref wheelItemIdx)) {
            success = false;
          }

          if (success) {
            resList[wheelItemIdx] = spinPrize;
            wheelItemIdxs.RemoveAt(rs);
            itemsSetupped++;
            spinPrizesByCategory[spinPrize.cat].Remove(spinPrize);
          }
        }

        if (itemsSetupped >= totItems) {
          retry = false;
        }
      }
    }

    // Fill pass that respects the neighbour rule. Each round places at most one prize, trying
    // categories from 0 upward and skipping quantity 0.
    while (itemsSetupped < totItems) {
      int category = 0;
      for (; category <= maxCat; category++) {
        if (spinPrizeProbabilities[category].quantity == 0) {
          continue;
        }

        if (AssignPrizeItem(category, false, spinPrizesByCategory, ref wheelItemIdxs, ref resList, itemsSetupped, true)) {
          itemsSetupped++;
          break;
        }
      }

      // Ends the pass when a round places nothing, where category reaches maxCat + 1. Because the
      // test is >=, it also ends right after a placement from maxCat itself.
      if (category >= maxCat) {
        break;
      }
    }

    // Last fill pass, without the neighbour check. It repeats until a full round from 0 to maxCat
    // places nothing or all slots are filled.
    while (itemsSetupped < totItems) {
      int category = 0;
      for (; category <= maxCat; category++) {
        if (spinPrizeProbabilities[category].quantity == 0) {
          continue;
        }

        if (AssignPrizeItem(category, false, spinPrizesByCategory, ref wheelItemIdxs, ref resList, itemsSetupped, false)) {
          itemsSetupped++;
          break;
        }
      }

      // Reached only when no category placed a prize in this round. Slots still unfilled keep
      // their default, empty prize.
      if (category > maxCat) {
        break;
      }
    }

    // The list is indexed by wheel slot, with exactly totItems entries.
    return resList;
  }

  /// <summary>
  /// Lays out the wheel for a mode: it reads the prize tables, probabilities, top category and
  /// first-section range for that mode, draws a random layout, and pushes the background colour,
  /// glow colour and prize of every slot into the wheel.
  /// </summary>
  private void SetupWheelItemsConfiguration(bool isFree) {
    //Define prizes
    spinPrizesList = isFree ? ConfigurationManager.Instance.GetSpinPrizesFree() : ConfigurationManager.Instance.GetSpinPrizes();

    //Define probabilities
    var prizeProbabilities = isFree ? ConfigurationManager.Instance.GetSpinPrizeProbabilitiesFree() : ConfigurationManager.Instance.GetSpinPrizeProbabilities();
    int maxCat = isFree ? ConfigurationManager.Instance.SpinPrizeFreeMaxCat : ConfigurationManager.Instance.SpinPrizeMaxCat;
    int wheelItemOnFirstSectionRandomMin = isFree ?
      ConfigurationManager.Instance.WheelItemOnFirstSectionFreeRandomMin :
      ConfigurationManager.Instance.WheelItemOnFirstSectionRandomMin;
    int wheelItemOnFirstSectionRandomMax = isFree ?
      ConfigurationManager.Instance.WheelItemOnFirstSectionFreeRandomMax :
      ConfigurationManager.Instance.WheelItemOnFirstSectionRandomMax;

    //Define prizes on the wheel
    spinPrizesOnWheel = RandomizePrizeList(spinPrizesList, prizeProbabilities, maxCat, wheelItemOnFirstSectionRandomMin, wheelItemOnFirstSectionRandomMax);

    //Setup wheel background colors and glow lights
    var spinWheelWedgeColors = new List<Color>();

    // Two alternating wedge colours per mode.
    if (isFree) {
      spinWheelWedgeColors.Add(new Color32(0x11, 0x17, 0x12, 178));
      spinWheelWedgeColors.Add(new Color32(0x28, 0x7c, 0x4a, 178));
    }
    else {
      spinWheelWedgeColors.Add(new Color32(182, 0, 0, 178));
      spinWheelWedgeColors.Add(new Color32(105, 0, 0, 178));
    }

    var wheelItemsConfig = new List<Color>();
    for (int i = 0; i < totItems; i++) {
      wheelItemsConfig.Add(spinWheelWedgeColors[i % spinWheelWedgeColors.Count]);
    }

    var glowColor = isFree ? new Color32(0x06, 0xd4, 0x3a, 0xff) : new Color32(0xff, 0x00, 0x00, 0xff);

    // Random offset from 0 to 4. Because the colours alternate with period two, an odd offset
    // swaps which colour starts at slot 0: offset 3 gives slot 0 the colour of index 3, which is
    // the second colour.
    var initialSetupOffset = UnityEngine.Random.Range(0, 5);

    for (int i = 0; i < totItems; i++) {
      spinAndWinWheel.SetupWheelItemBgColor(i, wheelItemsConfig[(i + initialSetupOffset) % wheelItemsConfig.Count]);
      spinAndWinWheel.SetupWheelItemGlowColor(i, glowColor);
      spinAndWinWheel.SetupWheelItem(i, spinPrizesOnWheel[i]);
    }
  }

  /// <summary>
  /// Starts the exit only once. Setting entering to false hands the Animator to its exit
  /// transition, and Update removes the panel when the exit state is reached.
  /// </summary>
  private void ClosePopupInternal() {
    if (exiting) {
      return;
    }

    GameAudioManager.Instance.PlaySound("menu_big_panel_close", false);

    exiting = true;
    anim.SetBool("entering", false);

    // Flagged before sending, so OnDisable and the failure paths know not to send
    // OnStartRemoveWheelPanel again.
    startRemoveMsgSent = true;
    UIManager.Instance.ActivePage.SendMessage("OnStartRemoveWheelPanel", SendMessageOptions.DontRequireReceiver);
  }

  /// <summary>
  /// Starts the first half of the panel flip. UpdatePanelRotation swaps the wheel's mode when this
  /// half ends.
  /// </summary>
  private void StartPanelRot(bool toFreeSpin) {
    panelRotState = PanelRotState.Rotating;
    panelAnim.Play("tier_rot_to_infoes");
    panelRotToFreeSpin = toFreeSpin;
    GameAudioManager.Instance.PlaySound("menu_big_panel_close", false);
  }

  /// <summary>
  /// Drives the two-half panel flip from Update. When the first clip reaches its end, the second
  /// clip starts and the wheel is rebuilt for the target mode while it is turned away. The state
  /// returns to Normal when the second clip ends.
  /// </summary>
  private void UpdatePanelRotation() {
    if (panelRotState == PanelRotState.Rotating) {
      if (panelAnim.IsPlaying("tier_rot_to_infoes")) {
        if (panelAnim["tier_rot_to_infoes"].normalizedTime >= 1) {
          panelAnim.Play("tier_rot_to_infoes2");

          // The order matches OnShow: reset the wheel and set freeSpin first, then the layout and
          // graphics, and only then unfreeze, so the correct button is enabled.
          spinAndWinWheel.Reset();
          freeSpin = panelRotToFreeSpin;
          SetupWheelItemsConfiguration(panelRotToFreeSpin);
          SetupWheelGfx(panelRotToFreeSpin);
          UnfreezeButtons();
        }
      }
      else {
        if (panelAnim.IsPlaying("tier_rot_to_infoes2")) {
          // The rotation counts as finished only when the second clip has played to normalizedTime
          // 1.
          if (panelAnim["tier_rot_to_infoes2"].normalizedTime >= 1) {
            panelRotState = PanelRotState.Normal;
          }
        }
      }
    }
  }

  /// <summary>
  /// Shows the badge with the count only for positive values. Zero or a negative value hides it.
  /// </summary>
  private void UpdateSpinBadge(int value) {
    int boardValue = value; //Badge can contain values higher than 2
    spinBadgeGo.SetActive(boardValue > 0);
    if (boardValue > 0) {
      tfSpinBadge.text = boardValue.ToString();
    }
  }

  /// <summary>
  /// Cancels a running prize sequence. Because that sequence may have left currency bar updates
  /// disabled, they are switched back on.
  /// </summary>
  private void StopSpinCoroutine() {
    if (spinCoroutine != null) {
      StopCoroutine(spinCoroutine);
      spinCoroutine = null;
      currencyBar.updateInterfaceEnabled = true;
    }
  }

  /// <summary>
  /// Forced removal triggers the same leave-minigame promotion events as a normal exit, then runs
  /// OnHide.
  /// </summary>
  private void OnForcedRemove() {
    var promotions = SoccerPromotions.Instance;
    if (promotions != null) {
      promotions.TriggerPromotionEvent("LEAVE_MINIGAME");
      var spinPromoEvent = "LEAVE_MINIGAME_$";
      spinPromoEvent = spinPromoEvent.Replace("$", "SPIN");
      promotions.TriggerPromotionEvent(spinPromoEvent);
    }

    OnHide();
  }

  /// <summary>
  /// Refreshes the badge from player data, except while a spin request is pending and the badge
  /// already shows the decremented count.
  /// </summary>
  private void UpdateInterface() {
    if (!spinRequested) {
      UpdateSpinBadge(PlayerData.Instance.GetDailySpinLeft());
    }
  }

  /// <summary>
  /// Whenever the panel is disabled, the active page is told it was removed. It is also told the
  /// removal started, unless ClosePopupInternal already said so.
  /// </summary>
  private void OnDisable() {
    if (UIManager.Instance != null && UIManager.Instance.ActivePage != null) {
      if (!startRemoveMsgSent) {
        UIManager.Instance.ActivePage.SendMessage("OnStartRemoveWheelPanel", SendMessageOptions.DontRequireReceiver);
      }

      UIManager.Instance.ActivePage.SendMessage("OnWheelPanelRemoved", SendMessageOptions.DontRequireReceiver);
    }
  }

  /// <summary>
  /// Runs on the first OnShow only. It speeds up the flip clips, creates the looping wheel audio
  /// source, captures the gold label's default position and its pressed-state offset, and creates
  /// the collect effect under its placeholder.
  /// </summary>
  private void PageInitialize() {
    panelAnim["tier_rot_to_infoes"].speed = 1.5f;
    panelAnim["tier_rot_to_infoes2"].speed = 1.5f;

    // Created here rather than at load, so any path that stops wheel audio depends on OnShow
    // having run first.
    wheelAudioSource = gameObject.AddComponent<AudioSource>();
    wheelAudioSource.playOnAwake = false;
    wheelAudioSource.clip = wheelAudioClip;
    wheelAudioSource.loop = true;
    wheelAudioSource.volume = 1f;

    // Captured before OnShow moves the label, so both values come from the scene layout.
    goldSpinBtnLabelDefaultPos = tfSpinGoldUpRT.anchoredPosition;
    goldSpinBtnLabelDownOffset = tfSpinGoldDisabledUpRT.anchoredPosition - tfSpinGoldUpRT.anchoredPosition;

    collectFxParticleSystem = Object.Instantiate(collectFxPrefab) as ParticleSystem;
    collectFxParticleSystem.transform.SetParent(collectFxPlaceholder.transform);
    collectFxParticleSystem.transform.localPosition = Vector3.zero;
    collectFxParticleSystem.transform.localRotation = Quaternion.identity;

    pageInitialized = true;
  }

  /// <summary>
  /// Per-frame work: button shine, enter completion, easing of the button scale, wheel audio pitch,
  /// the response timeout, the result override, exit completion or panel rotation, and particle
  /// lifetimes.
  /// </summary>
  private void Update() {
    ShineBtnEffect_Free.SetActive(btSpinFree.interactable);
    ShineBtnEffect_Gold.SetActive(btSpin.interactable);
    // Sends OnWheelPanelAppeared once, when the Animator is in PopupEnter at or past its last
    // frame.
    if (checkIfEnterFinished && !exiting) {
      if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageEnterId) {
        if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1) {
          UIManager.Instance.ActivePage.SendMessage("OnWheelPanelAppeared", SendMessageOptions.DontRequireReceiver);
          checkIfEnterFinished = false;
        }
      }
    }

    // Eases the scale by deltaTime × 20 of the remaining gap each frame. At 60 fps that is about a
    // third of the gap per frame. The free button copies the gold button's scale.
    btSpin.transform.localScale = Vector3.Lerp(btSpin.transform.localScale, spinBtnScale, TimeManager.deltaTime * 20);
    btSpinFree.transform.localScale = btSpin.transform.localScale;

    if (spinAndWinWheel.IsRotating) {
      // The audio pitch follows the wheel speed as a fraction of its maximum, from 1 at full speed
      // down toward 0 as it stops.
      var rotVelRatio = spinAndWinWheel.RotVel / spinAndWinWheel.RotMaxVel;
      wheelAudioSource.pitch = rotVelRatio;

      // If no server result has arrived more than ten real seconds after the start, the panel is
      // reset without its enter animation, the audio stops, and the network error flow runs.
      if (!spinResponceReceived) {
        float elapsedTime = PluginsUtils.GetNativeRealtimeSinceStartup() - wheelStartTimer;
        if (elapsedTime > 10) {
          UIWheelPanel.NoEnterAnim = true;
          
          if (!startRemoveMsgSent)
            UIManager.Instance.ActivePage.SendMessage("OnStartRemoveWheelPanel", SendMessageOptions.DontRequireReceiver);
          UIManager.Instance.ActivePage.SendMessage("OnWheelPanelRemoved", SendMessageOptions.DontRequireReceiver);
          OnShow();

          wheelAudioSource.Stop();
          GameAudioManager.Instance.StopSound("menu_roulette_wheel_music");
          GameManager.Instance.OnNetworkNotReachable();
        }
      }
    }

    // Waits until the wheel angle falls strictly between the two bounds before rewriting a slot.
    // With a start angle of 0 the bounds are 126 and 234. With a start angle of 200 they are 326 %
    // 360 and 434 % 360, which gives a window of 74 to 326.
    if (haveToOverrideWheelItemResult) {
      float expectedResult = (wheelRotOnStartSpin + 90f + 36f) % 360;
      float expectedResult2 = (wheelRotOnStartSpin + 270f - 36f) % 360;

      float thresholdRotInf = Mathf.Min(expectedResult, expectedResult2);
      float thresholdRotMax = Mathf.Max(expectedResult, expectedResult2);

      if (spinAndWinWheel.WheelRotation > thresholdRotInf && spinAndWinWheel.WheelRotation < thresholdRotMax) {
        UIWheelItem[] items = spinAndWinWheel.GetWheelItems();
        // The slot four ahead of the current one is rewritten. CullWheelItems given the same index
        // moves slots +4 to +7 away, and this slot is one of them.
        int idx = spinAndWinWheel.CurrentIdx + 4;
        if (idx >= totItems) {
          idx -= totItems;
        }

        //Avoid wrong position pre switch when bag or cash quantity variates
        if (wantedSpinPrize.type.StartsWith("bag") || wantedSpinPrize.type.StartsWith("cash")) {
          // For a bag or cash prize, the scan walks forward from that slot, wrapping around, to
          // the first slot whose neighbours are not of the same kind. If every slot conflicts, idx
          // stays at current + 4.
          for (int i = 0; i < totItems; i++) {
            int index = idx + i;
            if (index >= totItems) {
              index -= totItems;
            }

            int sideIdx = index - 1;
            if (sideIdx < 0) {
              sideIdx = totItems - 1;
            }

            int side2Idx = index + 1;
            if (side2Idx >= totItems) {
              side2Idx = 0;
            }

            string sidePrize = string.Empty;
            if (items[sideIdx].GetSpinPrize().type != null) {
              sidePrize = items[sideIdx].GetSpinPrize().type;
            }

            string side2Prize = string.Empty;
            if (items[side2Idx].GetSpinPrize().type != null) {
              side2Prize = items[side2Idx].GetSpinPrize().type;
            }

            if (!(wantedSpinPrize.type.StartsWith("bag") && (sidePrize.StartsWith("bag") || side2Prize.StartsWith("bag")) ||
                wantedSpinPrize.type.StartsWith("cash") && (sidePrize.StartsWith("cash") || side2Prize.StartsWith("cash")))) {
              idx = index;
              break;
            }
          }
        }

        // The chosen slot takes the server's prize, the wheel is told to stop on it, and the
        // override is cleared so it runs only once per spin.
        items[idx].Setup(wantedSpinPrize, idx);
        spinAndWinWheel.StopOnItemType(idx);
        haveToOverrideWheelItemResult = false;
      }
    }

    // During exit, reaching the PopupStart state counts as the end of the exit animation. The
    // leave events are triggered and the panel is removed.
    if (exiting) {
      if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId) {
        var promotions = SoccerPromotions.Instance;
        if (promotions != null) {
          promotions.TriggerPromotionEvent("LEAVE_MINIGAME");
          var spinPromoEvent = "LEAVE_MINIGAME_$";
          spinPromoEvent = spinPromoEvent.Replace("$", "SPIN");
          promotions.TriggerPromotionEvent(spinPromoEvent);
        }

        UIRoot.Instance.RemoveWheelPanel();
      }
    }
    else {
      UpdatePanelRotation();
    }

    // The panel counts as behind when a panel or popup has a higher sibling index, which means it
    // is drawn above this one.
    var mySiblingIndex = transform.GetSiblingIndex();
    var getBehind = UIRoot.Instance.SiblingIndexPanel > mySiblingIndex ||
        UIRoot.Instance.SiblingIndexPopup > mySiblingIndex;

    // The effect is tracked for one main duration after it starts. While tracked, it is stopped
    // and cleared when the panel is behind, and resumed when it is in front again. After that time
    // it stops and the timer returns to -1.
    if (prizeFxTimer > 0) {
      if (TimeManager.time - prizeFxTimer > prizeFx.main.duration) {
        if (prizeFx.isPlaying) {
          prizeFx.Stop();
        }

        prizeFxTimer = -1;
      }
      else {
        if (getBehind) {
          prizeFx.Stop();
          prizeFx.Clear();
        }
        else if (!prizeFx.isPlaying) {
          prizeFx.Play();
        }
      }
    }

    if (prizeStarFxTimer > 0) {
      if (TimeManager.time - prizeStarFxTimer > prizeStarsFx.main.duration) {
        if (prizeStarsFx.isPlaying) {
          prizeStarsFx.Stop();
        }

        prizeStarFxTimer = -1;
      }
      else {
        if (getBehind) {
          prizeStarsFx.Stop();
          prizeStarsFx.Clear();
        }
        else if (!prizeStarsFx.isPlaying) {
          prizeStarsFx.Play();
        }
      }
    }
  }

  /// <summary>
  /// Normal means no flip is running. Rotating lasts from StartPanelRot until the second flip clip
  /// ends.
  /// </summary>
  private enum PanelRotState {
    Normal,
    Rotating
  }
}
