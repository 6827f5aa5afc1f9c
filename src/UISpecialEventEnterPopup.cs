/*
 * Shows an entry popup for the current active special event: it fills the texts, colors, timer,
 * logo and entry button state from the event and its data asset, then plays an opening animation
 * driven by the animator's "entering" bool. Closing only clears that bool; Update waits until the
 * animator reaches the state hashed as pageExitId, then pops the popup and, if the close came from
 * the enter button, either sends an entry request or starts a ticket purchase. A particle effect
 * from the event data is created on show, played near the end of the opening animation, and
 * destroyed on exit or forced close.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISpecialEventEnterPopup : MonoBehaviour
{
    /// <summary>
    /// Static flag set true by Update once an entry click has been handled at the end of the close
    /// animation, whether an entry request or a purchase was started.
    /// </summary>
    public static bool ShouldShowProgressPage = false;

    public Animator anim;

    public LocalizedText eventName;
    public LocalizedText desc;

    public GameObject endsInPanel;
    public LocalizedText endLabel;
    public CountdownShower endTimmer;

    public GameObject requiresPanel;
    public LocalizedText requiresLabel;
    public LocalizedText requiresValue;

    public Image logo;


    public Button enterBtn;
    public Button lockedButton;
    public CanvasGroup enterBtnCanvas;
    public LocalizedText btEnterText;
    public GameObject firstEntryPanel;
    public LocalizedText firstEntry;
    public Text btEnterValue;

    public GameObject enterCashGo;
    public Transform uiParticlePlaceHolder;
    public Canvas eventImageCanvas;

    public LocalizedText customLabel;

    public GameObject freeEntryGO;
    public GameObject costEntryGO;

    private ActiveEventState activeEvent;

    private SpecialEventDataSO so;

    /// <summary>
    /// Set by ClosePopupInternal and cleared only in OnShow; it blocks repeated close requests and
    /// a late Enter press once closing has begun.
    /// </summary>
    private bool exiting;

    /// <summary>
    /// True from OnShow until the opening animation reaches 90 percent, when the particle effect
    /// starts.
    /// </summary>
    private bool entering;

    /// <summary>
    /// Lets a reshow of the same event skip SetupUi; it is cleared when the active event changes so
    /// the new event's data asset is applied.
    /// </summary>
    private bool setupedUi = false;

    private bool entryClicked = false;

    private Animator lockedButtonAnimator;
    static int lockedId = Animator.StringToHash("Base Layer.locked_feedback");
    /// <summary>
    /// Update treats reaching this state while exiting as the end of the close animation; it is the
    /// same state OnShow plays on opening.
    /// </summary>
    static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

    private ParticleSystem uiParticleEffect;

    void OnShow(UIPopup popup)
    {
        // If the progress page is already showing, the popup deactivates at once with no animation
        // and no PopPopup.
        if (UIManager.Instance.ActivePageName == "SpecialEventProgressPage") {
            ForceClosing();
            return;
        }

        // Compared before reassigning activeEvent so that a different event forces SetupUi to run
        // again with its own colors and logo.
        if (Manager<SpecialEventsManager>.Get().GetActiveEvent(false) != activeEvent) {
            setupedUi = false;
            so = null;
        }
        activeEvent = Manager<SpecialEventsManager>.Get().GetActiveEvent(false);
        so = Manager<SpecialEventsManager>.Get().GetEventRamData(activeEvent.thisEventId).data;

        // The effect is created once per instance while the field is null; exit or forced close
        // destroys it and nulls the field, so the next show creates a fresh one.
        if (uiParticleEffect == null && so.eventUIEffect != null && uiParticlePlaceHolder != null) {
            uiParticleEffect = Instantiate(so.eventUIEffect, uiParticlePlaceHolder).GetComponent<ParticleSystem>();
        }

        btEnterValue.text = ConfigurationManager.Instance.GetProductInfo(activeEvent.thisEvent.ticketProductId).price.ToString();
        eventName.SetLocalizationId(activeEvent.thisEvent.nameId);
        string label = activeEvent.thisEvent.customEnterLabel;
        if (string.IsNullOrEmpty(label)) {
            customLabel.gameObject.SetActive(false);
        }
        else {
            if (!customLabel.gameObject.activeInHierarchy) {
                customLabel.gameObject.SetActive(true);
            }
            customLabel.SetLocalizationId(label);
        }
        desc.SetLocalizationId(activeEvent.thisEvent.enterPopupDescription);
        endLabel.SetLocalizationId("special_event_ends_in");
        endTimmer.SetRemainigTime(activeEvent.secsToUIEnd);

        // Example: player level 4 with minEntryLevel 5 disables Enter, shows the locked button,
        // fades the button to half alpha and shows the requires panel with the level label
        // followed by 5.
        if (PlayerData.Instance.userData.level < activeEvent.thisEvent.minEntryLevel) {
            enterBtn.interactable = false;
            lockedButton.gameObject.SetActive(true);
            lockedButtonAnimator = lockedButton.GetComponent<Animator>();
            if (lockedButtonAnimator) {
                lockedButtonAnimator.enabled = true;
            }

            Animation anim = enterBtn.GetComponent<Animation>();
            if (anim != null) {
                anim.enabled = false;
            }
            enterBtnCanvas.alpha = 0.5f;

            requiresPanel.SetActive(true);
            requiresLabel.SetLocalizationId("menu_requires");
            requiresValue.SetText(LocalizationManager.Instance.GetLocaleString("level_label") + " " + activeEvent.thisEvent.minEntryLevel);
            firstEntryPanel.SetActive(false);
        }
        else {
            enterBtn.interactable = true;
            lockedButton.gameObject.SetActive(false);
            Animation anim = enterBtn.GetComponent<Animation>();
            if (anim != null) {
                anim.enabled = true;
            }
            enterBtnCanvas.alpha = 1;
            requiresPanel.SetActive(false);
            // The first entry panel shows only when the event is not level-locked and a free
            // ticket is available.
            firstEntryPanel.SetActive(activeEvent.freeTicketAvalable);
        }

        // This choice ignores the level lock, so a locked player can still see the free entry
        // display.
        if (activeEvent.freeTicketAvalable) {
            freeEntryGO.SetActive(true);
            costEntryGO.SetActive(false);
        }
        else {
            btEnterText.SetLocalizationId("special_event_join_pay");
            enterCashGo.SetActive(true);
            btEnterValue.gameObject.SetActive(true);
            freeEntryGO.SetActive(false);
            costEntryGO.SetActive(true);
        }

        if (!setupedUi)
            SetupUi();
        anim.Play("PopupStart");
        anim.SetBool("entering", true);
        entering = true;

        // Inputs are re-enabled here because ClosePopupInternal turns them off and only the cancel
        // path in Update turns them back on.
        UIRoot.InputsEnabled = true;
        exiting = false;
        entryClicked = false;

        GameAudioManager.Instance.PlaySound("menu_panel");

        // The seen marker is raised to 2 only from 1 or below, so a higher value already stored is
        // never lowered.
        if (Manager<SpecialEventsManager>.Get().GetEventSeen(activeEvent.thisEventId) <= 1) {
            Manager<SpecialEventsManager>.Get().SetEventSeen(activeEvent.thisEventId, 2);
        }
        

    }

    private void SetupUi() {
        logo.sprite = so.Logo;
        eventName.color = so.Text1Color;
        eventName.GetComponent<Outline>().effectColor = so.TextOutline;
        desc.color = so.Text1Color;
        endLabel.color = so.Text1Color;
        endTimmer.GetComponent<Text>().color = so.Text2Color;

        setupedUi = true;
    }

    public void ForceClosing() {

        HideEventParticles();

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Only starts the close: it stops and clears particles, disables input and clears the animator
    /// bool, while Update finishes the work once the exit state is reached.
    /// </summary>
    private void ClosePopupInternal() {
        if (exiting)
            return;

        if (uiParticleEffect != null) {
            uiParticleEffect.Stop();
            uiParticleEffect.Clear();
        }

        exiting = true;
        UIRoot.InputsEnabled = false;
        anim.SetBool("entering", false);
    }

    public void Signal_OnCloseRelease() {
        GameAudioManager.Instance.PlaySound("click");
        ClosePopupInternal();
    }

    public void Signal_OnEnterRelease() {
        if (exiting)
            return;
        // Marks this close as an entry; the entry request or purchase is deferred until the close
        // animation has finished.
        entryClicked = true;
        GameAudioManager.Instance.PlaySound("click");
        ClosePopupInternal();
    }

    public void Signal_OnLockedRelease() {
        if (lockedButtonAnimator) {
            if (!GameUtils.IsPlaying(lockedButtonAnimator, "locked_feedback")) {
                lockedButtonAnimator.Play(lockedId);
            }
        }
    }


    protected void OnBackButtonAction()
    {
        Signal_OnCloseRelease();
    }


    void HideEventParticles()
    {
        if (uiParticleEffect) {

            uiParticleEffect.Stop();
            uiParticleEffect.Clear();
            Destroy(uiParticleEffect.gameObject);
            uiParticleEffect = null;
        }
    }

    void Update() {
        // While the event is missing or no longer ongoing this runs every frame, and the exiting
        // guard in ClosePopupInternal makes the repeats do nothing.
        if (activeEvent == null || !activeEvent.IsInOngoingState(false)) {
            ClosePopupInternal();
        }
        if (exiting) {
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId) {
                Manager<UIManager>.Get().PopPopup();
                if (uiParticleEffect != null) {
                    Destroy(uiParticleEffect.gameObject);
                    uiParticleEffect = null;
                }
                if (entryClicked) {
                    bool probuct = false;

                    ProductData data = ConfigurationManager.Instance.GetProductInfo(activeEvent.thisEvent.ticketProductId);
                    if (data != null) {
                        probuct = PlayerData.Instance.OwnProduct(data.productId);
                    }
                    // A free ticket or an owned ticket product sends an entry request, and the
                    // owned product's quantity is decremented only when no free ticket is used;
                    // otherwise a purchase of the ticket product starts.
                    if (activeEvent.freeTicketAvalable || probuct) {
                        if (SoccerAnalyticsEvents.Instance != null) {
                            SoccerAnalyticsEvents.Instance.OnCupEventStart_Free();
                        }
                        if (!activeEvent.freeTicketAvalable) {
                            PlayerData.Instance.GetProductInfo(data.productId).quantity--;
                        }
                        ServerConnection.Instance.SpecialEventEntryRequest();

                    }
                    else {
                        GameManager.Instance.BuyProductByPurchaseId(activeEvent.thisEvent.ticketProductId, -1, 0.2f);
                    }
                    ShouldShowProgressPage = true;
                }
                else {
                    // On a plain close input is given back here, since ClosePopupInternal disabled
                    // it.
                    UIRoot.InputsEnabled = true;
                }

            }
        }
        if (entering) {
            // Checks layer 0 progress: at 0.9 of the opening clip the entering phase ends and the
            // particle effect begins playing.
            if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= .9) {
                entering = false;
                if (uiParticleEffect != null) {
                    uiParticleEffect.Play();
                }

            }
        }
    }
}
