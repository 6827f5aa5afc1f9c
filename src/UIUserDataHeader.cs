/*
 * Renders a player's profile header (avatar, flag, level, name, id) and a horizontal slider of the
 * event cups that player has won. FillData resets the view, requests the avatar from the sprite
 * cache, and builds the cup list. Cups are sorted by badge quantity and grouped into tuples of
 * three. Event data for the first tuples is requested up front, and the slider is populated once
 * the first batch arrives. After that, the slider's in/out callbacks load event data for tuples
 * that scroll into view, and Update releases data for tuples that have fully scrolled out.
 * Coroutines animate the zoomed avatar, the cup cover fade, the "+N" counter and the right-edge
 * gradient.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DALTETEC.Data;
using soccer;
using DALTETEC.Math;

/// <summary>
/// Listens for special-event RAM data through ISpecialEventStateListener; OnHide and ResetEventData
/// must unregister every requested event id so the manager stops calling back into this header.
/// </summary>
public class UIUserDataHeader : MonoBehaviour, ISpecialEventStateListener {

    public Button closePanelButton;

    [Header ("User Section")]
    public Image avatarImage;
    public GameObject flagRoot;
    public Image userFlag;
    public Text tfName;
    public Text tfLevel;
    public RectTransform userImageRoot;
    public Image officialKitImage;
    public Text tfUserId;
    public GameObject loadingEventCups;
    public GameObject loadingAvatar;
    public GameObject btZoom;

    [Header("Cup Section")]
    public GameObject noCupsRoot;
    public LocalizedText noCupsText;
    /// <summary>
    /// Inserted into a rich-text size tag that wraps the user id label in FillData.
    /// </summary>
    string sizeInfo = "32";

    public GameObject scrollerRoot;
    public GameObject rightShadow;

    /// <summary>
    /// Indexed by cup quantity minus one, clamped to the array bounds, so quantity 3 picks index 2
    /// and quantity 0 falls back to index 0.
    /// </summary>
    public Color[] badgeColors;

    public LocalizedText cupsCountText;
    public GameObject cupInformationRoot;
    public CanvasGroup cupCanvasGroup;
    public float timeToCupFadeIn = 1f;
    public Sprite loadingCupSprite;

    /// <summary>
    /// Cached in Awake from cupsCountText and rightShadow; the text and gradient coroutines move
    /// these transforms.
    /// </summary>
    private RectTransform cupsCountRT;
    private RectTransform gradientRT;
    private UISliderComponent scrollerController;

    /// <summary>
    /// Resting anchored positions recorded in Awake; ResetData restores them and the slide
    /// animations ease relative to them.
    /// </summary>
    private Vector2 cupCountOriginalPosition;
    private Vector2 gradientOriginalPosition;


    private float cupsCountAnimDuration = 0.3f;
    /// <summary>
    /// Scroll offsets whose absolute x is at most this many units count as "at the start", which
    /// brings the "+N" counter back in.
    /// </summary>
    private float cupCountDisappearThreshold = 10f;
    public float gradientDisappearThreshold = 10f;

    /// <summary>
    /// Guards that stop a slide coroutine from being started twice; the coroutine loops also exit
    /// early when their flag is cleared.
    /// </summary>
    private bool animatingOut = false;
    private bool animatingIn = false;
    private bool animatingGradientOut = false;
    private bool animatingGradientIn = false;

    [Header("User Zoomed Image Section")]
    public GameObject zoomedImageRoot;
    public RectTransform zoomedImageContent;
    public Image zoomedImage;
    public RectTransform iconMask;
    public CanvasGroup closeButtonCanvasGroup;
    public CanvasGroup bgClickableCanvasGroup;
    /// <summary>
    /// World position of the zoomed content recorded in Awake; zoom-in animates toward it and
    /// zoom-out animates away from it.
    /// </summary>
    private Vector3 zoomedImageStartPosition;

    private bool animatingZoomed = false;
    private float zoomedImageAnimDuration = 0.25f;
    private float closeButtonzoomedImageAnimDuration = 0.1f;

    /// <summary>
    /// Kept from FillData because the zoom handler and FillCupEvent read user_id from it later.
    /// </summary>
    private soccer.user_data userData;
    private bool isGuest = false;
    /// <summary>
    /// The URL of the latest avatar request; avatar callbacks whose requested URL differs are
    /// ignored as stale.
    /// </summary>
    private string avatarUrl;

    private bool zoomedImageOpen = false;

    public bool ZoomedImageOpen {
        get { return zoomedImageOpen;}
    }

    private CanvasGroup zoomedImageCanvasGroup;

    [Header("Cup Information Popup Section")]
    public LocalizedText tfEventName;
    public Image eventImage;
    public LocalizedText tfWonTheCup;
    public Image descriptionBgImage;
    private bool closingCupInfo;
    /// <summary>
    /// Starts as the raw cup count and is decremented whenever a cup has no event description or no
    /// loaded event data, so it tracks how many cups the slider should show.
    /// </summary>
    private int receivedCupsCount = 0;
    private bool cupPresentationOpen = false;
    public Animator CupPopupAnimator;

    /// <summary>
    /// Received cups ordered gold, silver, then bronze, each group by descending id; built in
    /// InitializeCups.
    /// </summary>
    List<product_info> allReceivedCups = null;
    /// <summary>
    /// Hash of the animator state that Update compares against to hide the cup information root
    /// while closingCupInfo is set.
    /// </summary>
    private static readonly int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

    /// <summary>
    /// How many cups must have their event data before FillCupEvent first populates the slider.
    /// </summary>
    private const int FIRST_ITERATION_AMOUNT = 6;
    /// <summary>
    /// Raised when a tuple is marked deallocatable; Update then releases that tuple's event data.
    /// </summary>
    private bool removeFlag = false;
    /// <summary>
    /// True until the first batch of event data has arrived; while true, AddCupToList counts
    /// arrivals down instead of updating slider logos.
    /// </summary>
    private bool waitingFirstIteration = true;
    private int remainingForFirstIteration = 0;
    /// <summary>
    /// Each SliderElementTuple holds at most this many cups, so event data is requested and
    /// released three cups at a time.
    /// </summary>
    private const int MAX_ELEMENTS_PER_TUPLE = 3;
    private List<SliderElementTuple> elementsTuple;
    /// <summary>
    /// Event ids requested after the first batch; a late data response is applied to the slider
    /// only if its id is still in this list.
    /// </summary>
    private List<int> elementsWaitingForResponse;

    /// <summary>
    /// Tears down the slider and any open cup presentation, then unregisters this listener for
    /// every event id in every tuple; it does not clear the tuples themselves.
    /// </summary>
    public void OnHide() {
        if (scrollerController) {
            scrollerController.StopLightAnimation();
            scrollerController.DestroyElements();
        }
        if (cupPresentationOpen) {
            UIRoot.Instance.RemoveCupPresentation(true);
        }
        if (elementsTuple != null) {
            for (int i = 0; i < elementsTuple.Count; ++i) {
                for (int j = 0; j < elementsTuple[i].count; ++j) {
                    Manager<SpecialEventsManager>.Get().RemoveEventRamData(elementsTuple[i].ids[j], this);
                }
            }
        }
    }

    /// <summary>
    /// Returns the header to its loading state: spinners on, default avatar, empty texts, zoom and
    /// cup popups hidden, slide flags cleared, counter and gradient back at their original
    /// positions. It relies on Awake having cached the slider and original positions.
    /// </summary>
    public void ResetData() {
        if (loadingAvatar != null) {
            loadingAvatar.SetActive(true);
        }
        if (loadingEventCups != null) {
            loadingEventCups.SetActive(true);
        }

        avatarImage.sprite = DALTETEC.Data.Manager<UIData>.Get().DefaultAvatarSprite;
        officialKitImage.gameObject.SetActive(false);
        flagRoot.SetActive(false);
        zoomedImageContent.gameObject.SetActive(false);

        scrollerController.gameObject.SetActive(false);

        tfLevel.text = string.Empty;
        tfName.text = string.Empty;
			
        noCupsText.text = string.Empty;
        cupsCountText.gameObject.SetActive(false);
        noCupsRoot.SetActive(true);
        cupsCountText.GetComponent<RectTransform>().anchoredPosition = cupCountOriginalPosition;
        rightShadow.GetComponent<RectTransform>().anchoredPosition = gradientOriginalPosition;

        if (zoomedImageRoot) {
            zoomedImageRoot.SetActive(false);
        }
        zoomedImageContent.gameObject.SetActive(false);
        animatingZoomed = false;
        cupInformationRoot.SetActive(false);
        btZoom.SetActive(false);
        isGuest = false;

        if (closePanelButton != null)
            closePanelButton.enabled = true;

        animatingOut = false;
        animatingIn = false;
        animatingGradientIn = false;
        animatingGradientOut = false;
        // Unregisters any previous user's event requests before new ones are made.
        ResetEventData();
    }

    /// <summary>
    /// Unregisters every tuple's event ids from the events manager and empties the tuple list;
    /// elementsWaitingForResponse is cleared later by InitializeCups.
    /// </summary>
    private void ResetEventData() {
        if (elementsTuple != null) {
            for (int i = 0; i < elementsTuple.Count; ++i) {
                for ( int j = 0; j < elementsTuple[i].count; ++j) {
                    Manager<SpecialEventsManager>.Get().RemoveEventRamData(elementsTuple[i].ids[j],this);
                }
            }
            elementsTuple.Clear();
        }
    }


    /// <summary>
    /// Entry point for showing a user. It resets the view, loads the small avatar, fills flag,
    /// level and names, and then starts cup loading.
    /// </summary>
    public void FillData (user_data userData) {
        ResetData();
        this.userData = userData;
        zoomedImageOpen = false;


        // Avatars of other players go into the temporary cache category; guests and the local
        // player use the permanent one.
        string category = SpriteCacheManager.TEMPORARY_CATEGORY;

        avatarUrl = ServerConnection.Instance.GetAvatarUrl(userData.user_id, ServerConnection.AvatarUrlSizeTier.Small);
        // Guests are recognised by the configured display-name prefix, and they get the default
        // avatar URL instead of a per-user one.
        if (userData.display_name.StartsWith(ServerConnection.Instance.guestPrefix)) {
            isGuest = true;
            avatarUrl = ServerConnection.Instance.GetDefaultAvatarUrl();
            category = SpriteCacheManager.PERMANENT_CATEGORY;
        } 

        if (userData.user_id.Equals(PlayerData.Instance.userData.id)) {
            category = SpriteCacheManager.PERMANENT_CATEGORY;
        }

        // A cached sprite comes back at once; otherwise this returns null and one of the two
        // callbacks fires later with the requested URL.
        Sprite avatarSprite = SpriteCacheManager.Instance.GetSpriteFromCache(avatarUrl, category, OnAvatarReceived, OnAvatarFailedReceived);

        if (!avatarSprite) {
            avatarImage.sprite = DALTETEC.Data.Manager<UIData>.Get().DefaultAvatarSprite;
            btZoom.SetActive(false);
        } else {
            avatarImage.sprite = avatarSprite;
        }

        flagRoot.SetActive(true);
        userFlag.sprite = DALTETEC.Data.Manager<UIData>.Get().GetCountryFlagSprite(userData.country_code);


        // The level shown comes from the level perception manager for this user id, not directly
        // from userData.level.
        tfLevel.text = DALTETEC.Data.Manager<LevelPerceptionManager>.Get().GetVisiblePlayerLevel(userData.user_id, userData.level).ToString();

        string displayName = userData.display_name;
        // Non-guest names are cut before the last occurrence of the configured limit string for
        // the name label, while the id label below keeps the full display_name.
        if (!userData.display_name.StartsWith(ServerConnection.Instance.guestPrefix)) {
            string usernameLimitCharacters = ConfigurationManager.Instance.GetUsernameLimitCharacters();
            displayName = GameUtils.GetSubstringBeforeLastOcurrenceOf(displayName, usernameLimitCharacters); 
        } 

        tfUserId.text = "<size=" + sizeInfo + ">"+ LocalizationManager.Instance.GetLocaleString("profile_id") + ": " + userData.display_name + "</size>";
        tfName.text =  displayName;

        InitializeCups(userData.cups);
    }

    /// <summary>
    /// Builds the ordered cup list and the tuples, then requests event data for the first two
    /// tuples. For example, with 7 known cups, tuples hold cups 0–2, 3–5 and 6. The first 6 are
    /// marked in view, and the first two tuples (6 cups) are requested.
    /// </summary>
    private void InitializeCups(List<product_info> cupsInfo) {

        allReceivedCups = new List<product_info>();
        receivedCupsCount = cupsInfo.Count;
        // Only cups whose quantity is exactly 3, 2 or 1 are copied into allReceivedCups; null
        // entries and any other quantity are left out.
        InsertByColor(allReceivedCups, cupsInfo, 3); // 3 Gold
        InsertByColor(allReceivedCups, cupsInfo, 2); // 2 Silver
        InsertByColor(allReceivedCups, cupsInfo, 1); // 1 Bronze

        if (elementsTuple == null) {
            elementsTuple = new List<SliderElementTuple>();
        }else {
            elementsTuple.Clear();
        }

        if (elementsWaitingForResponse == null) {
            elementsWaitingForResponse = new List<int>();
        } else {
            elementsWaitingForResponse.Clear();
        }

        // With no cups at all, FillCupEvent shows the empty state straight away because no data
        // request will ever finish the first batch.
        if (receivedCupsCount == 0) {
            FillCupEvent();
        }

        // Drops cups without an event description; the index steps back after RemoveAt so the
        // element shifted into slot i is also checked.
        for (int i = 0; i< allReceivedCups.Count; ++i) {
            SpecialEventDescription eventDescription = Manager<SpecialEventsManager>.Get().GetEventFromCupItemId(allReceivedCups[i].id);
            if (eventDescription == null) {
                receivedCupsCount -= 1;
                allReceivedCups.RemoveAt(i);
                --i;
            }
        }

        // The number of data arrivals needed before the first fill, e.g. 4 cups gives 4 and 10
        // cups gives 6.
        int firstIterationAmount = Mathf.Min(receivedCupsCount, FIRST_ITERATION_AMOUNT);
        waitingFirstIteration = true;
        remainingForFirstIteration = firstIterationAmount;

        for (int i = 0; i < allReceivedCups.Count; ++i) {
            SpecialEventDescription eventDescription = Manager<SpecialEventsManager>.Get().GetEventFromCupItemId(allReceivedCups[i].id);
            if (eventDescription == null) {
                receivedCupsCount -= 1;
            } else {
                // Cups past the first batch start flagged as out of view. Every tuple entry starts
                // with null event data, which AddCupToList fills in later.
                InsertEmptyTuple(eventDescription.id, i >= firstIterationAmount, allReceivedCups[i].quantity);
            }
        }

        // Only the first two tuples (up to six cups) get their event data requested here; later
        // tuples are requested from OnElementIsIn when they scroll into view.
        int buffer = 2;
        for (int i = 0; i < buffer; ++i) {
            if (i < elementsTuple.Count) {
                RequestCupSO(elementsTuple[i]);
            }
        }
    }

    /// <summary>
    /// Asks the events manager for each event in the tuple. Data already in RAM is applied at once;
    /// for any other non-error state, the manager is expected to call OnEventRamDataLoaded later.
    /// Requests made after the first batch are recorded in elementsWaitingForResponse so that their
    /// responses are applied.
    /// </summary>
    private void RequestCupSO(SliderElementTuple elementTuple) {
        for (int i = 0; i < elementTuple.count; ++i) {
            int eventID = elementTuple.ids[i];
            SpecialEventsManager.RamDataResponse<SpecialEventDataSO> response = Manager<SpecialEventsManager>.Get().GetEventRamData(eventID, this);
            switch (response.dataState) {
                case SpecialEventsManager.RamDataResponse<SpecialEventDataSO>.DataState.Error:
                    break;
                case SpecialEventsManager.RamDataResponse<SpecialEventDataSO>.DataState.InRam:
                    if (!waitingFirstIteration && !elementsWaitingForResponse.Contains(eventID)) {
                        elementsWaitingForResponse.Add(eventID);
                    }
                    AddCupToList(eventID, response.data);
                    break;
                default:
                    if (!waitingFirstIteration && !elementsWaitingForResponse.Contains(eventID)) {
                        elementsWaitingForResponse.Add(eventID);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// During the first batch, it stores the data and counts down to the first fill. Afterwards, it
    /// applies data only for ids still awaited, which skips responses for cups that scrolled out in
    /// the meantime.
    /// </summary>
    private void AddCupToList(int eventID, SpecialEventDataSO data) {
        if (waitingFirstIteration) {
            remainingForFirstIteration -= 1;  
            SetSOForEvent(eventID, data);
            if (remainingForFirstIteration <= 0) {
                waitingFirstIteration = false;
                FillCupEvent();
            }
        }else {
            if (elementsWaitingForResponse.Contains(eventID)) {
                SetSOForEvent(eventID, data);
                scrollerController.SetLogoForElement(eventID, data.Logo);
            }
        }
    }

    /// <summary>
    /// Shows the empty state or the slider. It fills the first two tuples with real logos and the
    /// rest with the loading sprite, then starts the cover fade and the light animation.
    /// </summary>
    private void FillCupEvent() {
        if (loadingEventCups != null) {
            loadingEventCups.SetActive(false);
        }
        
        int i = receivedCupsCount;

        // The "no cups" text is only filled in when viewing the local player; other users get the
        // empty root with blank text.
        if (i == 0) {
            noCupsRoot.SetActive(true);
            if (userData.user_id == PlayerData.Instance.userData.id) {
                noCupsText.text = LocalizationManager.Instance.GetLocaleString("no_events_cup_info");
            }
            cupsCountText.gameObject.SetActive(false);
            scrollerController.gameObject.SetActive(false);
            rightShadow.SetActive(false);
            return;
        }
        
        noCupsRoot.SetActive(false);
        cupsCountText.gameObject.SetActive(true);
        scrollerController.gameObject.SetActive(true);
        rightShadow.SetActive(true);
        // When every cup fits on screen, scrolling, the counter and the gradient are turned off.
        // Otherwise the counter shows the overflow: 8 cups with 5 visible elements gives "+3".
        if (i <= scrollerController.GetMaxVisibleElements()) {
            rightShadow.SetActive(false);
            cupsCountText.gameObject.SetActive(false);
            scrollerController.SetHorizontalScroll(false);
        } else {
            rightShadow.SetActive(true);
            cupsCountText.gameObject.SetActive(true);
            cupsCountText.text = "+" + (i - scrollerController.GetMaxVisibleElements());
            scrollerController.SetHorizontalScroll(true);
        }
        List<UISliderElementContent> sliderFinalContent = new List<UISliderElementContent>();


        int firstIterCups = 2;
        for (int j=0; j < firstIterCups; ++j) {
            if (j < elementsTuple.Count) {
                for (int k= 0; k < elementsTuple[j].count; ++k) {
                    // The final constructor argument is true only for quantity 3.
                    Color c = badgeColors[Mathf.Clamp(elementsTuple[j].quantities[k] - 1, 0, badgeColors.Length-1)];
                    if (elementsTuple[j].eventDataSo[k] == null) {
                        // A cup in the first two tuples without loaded data is left out and not
                        // counted, so the count passed to Populate matches what was added.
                        receivedCupsCount--; 
                    } else {
                        UISliderElementContent e = new UISliderElementContent(elementsTuple[j].eventDataSo[k].Logo, elementsTuple[j].ids[k], c, elementsTuple[j].quantities[k] == 3);
                        sliderFinalContent.Add(e);
                    }
                }
            }
        }
       
        scrollerController.Populate(sliderFinalContent, receivedCupsCount);

        sliderFinalContent.Clear();
        
        // Later tuples get placeholder logos; OnElementIsIn swaps in the real logo once their
        // event data is loaded.
        for (int j = firstIterCups; j < elementsTuple.Count; ++j) {
            if (j < elementsTuple.Count) {
                for (int k = 0; k < elementsTuple[j].count; ++k) {
                    Color c = badgeColors[Mathf.Clamp(elementsTuple[j].quantities[k] - 1, 0, badgeColors.Length - 1)];
                    UISliderElementContent e = new UISliderElementContent(loadingCupSprite, elementsTuple[j].ids[k], c, elementsTuple[j].quantities[k]== 3);
                    sliderFinalContent.Add(e);
                }
            }
        }

        scrollerController.AddElements(sliderFinalContent);

        

        

        StartCoroutine(AnimateCupFadeIn());

        scrollerController.StartLightAnimation();
    }

    public void PrintInfo() {
        for (int i = 0; i < elementsTuple.Count; ++i) {
            SliderElementTuple tuple = elementsTuple[i];
            for (int j = 0; j < tuple.count; ++j) {
              
            }
        }
    }

    /// <summary>
    /// Appends an event to the last tuple, starting a new tuple when the last one already holds
    /// three. Because SliderElementTuple is a struct, the updated copy must be written back to the
    /// list.
    /// </summary>
    private void InsertEmptyTuple(int eventId, bool isOut, int quantity) {
        if (elementsTuple.Count <= 0) {
            elementsTuple.Add( new SliderElementTuple(new List<int>(), new List<bool>(), new List<SpecialEventDataSO>(), new List<int>(), 0));
        }
        SliderElementTuple lastTuple = elementsTuple[elementsTuple.Count-1];
        if (lastTuple.count == MAX_ELEMENTS_PER_TUPLE) {
            elementsTuple.Add(new SliderElementTuple(new List<int>(), new List<bool>(), new List<SpecialEventDataSO>(), new List<int>(), 0));
            lastTuple = elementsTuple[elementsTuple.Count - 1];
        }

        lastTuple.ids.Add(eventId);
        lastTuple.isOut.Add(isOut);
        lastTuple.quantities.Add(quantity);
        lastTuple.eventDataSo.Add(null);
        lastTuple.count += 1;
        elementsTuple[elementsTuple.Count - 1] = lastTuple;
    }

    /// <summary>
    /// Stores loaded data for the first tuple entry with this id and marks it in view. The struct
    /// copy is written back, although the list fields it changes are shared references.
    /// </summary>
    private void SetSOForEvent(int eventId, SpecialEventDataSO so) {
        for (int i = 0; i < elementsTuple.Count; ++i) {
            for (int j = 0; j < elementsTuple[i].count; ++j) {
                if (elementsTuple[i].ids[j] == eventId) {
                    SliderElementTuple tuple = elementsTuple[i];
                    tuple.eventDataSo[j] = so;
                    if (so != null) {
                        tuple.isOut[j] = false;
                    }
                    
                    elementsTuple[i] = tuple;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Opens the zoomed avatar. It requests the large avatar, shows the small sprite until the
    /// large one arrives, and skips starting the animation while another zoom animation is running.
    /// </summary>
    public void Signal_OnZoomReleased() {
        if (!UIRoot.IsInputValid) return;
        if (!UIRoot.InputsEnabled) return;

        GameAudioManager.Instance.PlaySound("click", false);
        zoomedImageOpen = true;
        // Replacing avatarUrl here makes any still-pending small-avatar callback fail the URL
        // check and be ignored.
        avatarUrl = ServerConnection.Instance.GetAvatarUrl(userData.user_id,
            ServerConnection.AvatarUrlSizeTier.Large);

        string category = SpriteCacheManager.TEMPORARY_CATEGORY;
        if (userData.user_id.Equals(PlayerData.Instance.userData.id)) {
            category = SpriteCacheManager.PERMANENT_CATEGORY;
        }

        Sprite avatarSprite = SpriteCacheManager.Instance.GetSpriteFromCache(avatarUrl, category, OnZoomedAvatarReceived, OnZoomedAvatarFailedReceived);
        if (!avatarSprite) {
            zoomedImage.sprite = avatarImage.sprite;
        } else {
            zoomedImage.sprite = avatarSprite;
        }

        if (!animatingZoomed) {
            StartCoroutine(AnimateZoomedImageIn());
        }
    }

    /// <summary>
    /// Closes the zoomed avatar and re-enables the panel close button; the state flag is cleared
    /// even when an animation is already running.
    /// </summary>
    public void Signal_OnZoomObjectClosed() {
        if (closePanelButton != null)
            closePanelButton.enabled = true;
        zoomedImageOpen = false;
        GameAudioManager.Instance.PlaySound("click", false);

        if (!animatingZoomed) {
            StartCoroutine(AnimateZoomedImageOut());
        }
    }


    /// ISpecialEvent State Listener

    public void OnEventRamDataLoaded(int eventId, SpecialEventDataSO scriptableObject) {
        // Data arriving from the events manager follows the same path as data that was already in
        // RAM.
        AddCupToList(eventId, scriptableObject);
    }

    public void OnCupRamDataLoaded(SpecialEventCupSO scriptableObject) {
    }


    /// <summary>
    /// Shows the received avatar only if it matches the latest request; the zoom button is enabled
    /// only for non-guests.
    /// </summary>
    void OnAvatarReceived(Sprite avatarSprite, string requestedUrl) {
        if (avatarUrl != requestedUrl) {
            return;
        }
        btZoom.SetActive(!isGuest);
        avatarImage.sprite = avatarSprite;
        avatarImage.gameObject.SetActive(true);
        if (loadingAvatar != null) {
            loadingAvatar.SetActive(false);
        }
    }

    /// <summary>
    /// Swaps in the large avatar for the zoomed view if it is still the latest request.
    /// </summary>
    void OnZoomedAvatarReceived(Sprite avatarSprite, string requestedUrl) {
        if (avatarUrl != requestedUrl) {
            return;
        }
        zoomedImage.sprite = avatarSprite;
    }
    void OnZoomedAvatarFailedReceived(string requestedUrl) {
        if (avatarUrl != requestedUrl) {
            return;
        }
    }

    /// <summary>
    /// Falls back to the default avatar and hides the spinner if this failure belongs to the latest
    /// request.
    /// </summary>
    void OnAvatarFailedReceived(string requestedUrl) {
        if (avatarUrl != requestedUrl) {
            return;
        }
        avatarImage.sprite = DALTETEC.Data.Manager<UIData>.Get().DefaultAvatarSprite;
        avatarImage.gameObject.SetActive(true);
        if (loadingAvatar != null) {
            loadingAvatar.SetActive(false);
        }
    }

    /// <summary>
    /// Eases the cup canvas group alpha from 1 down to 0 over timeToCupFadeIn with a cubic ease-in.
    /// Horizontal scrolling is held off meanwhile and restored afterwards, and then the slider is
    /// allowed to update.
    /// </summary>
    IEnumerator AnimateCupFadeIn() {
        float time = 0f;

        float startAlpha = 1f;
        float finalAlpha = 0f;

        cupCanvasGroup.alpha = startAlpha;

        bool lastHorizontal = scrollerController.GetHorizontalScroll();
        scrollerController.SetHorizontalScroll(false);

        while (time <= timeToCupFadeIn) {
            cupCanvasGroup.alpha = DALTETECEasing.EaseInCubic(time, startAlpha, finalAlpha - startAlpha, timeToCupFadeIn);
            time += Time.deltaTime;

            yield return null;
        }

        cupCanvasGroup.interactable = true;
        cupCanvasGroup.alpha = finalAlpha;

        scrollerController.canBeUpdated = true;
        scrollerController.SetHorizontalScroll(lastHorizontal);
    }


    /// <summary>
    /// Grows the avatar from the header image to its full zoomed position and size. The background
    /// fades in over the second half, then the close button fades in over 0.1 s. animatingZoomed
    /// stays true until the end so that zoom taps do not start an overlapping animation.
    /// </summary>
    IEnumerator AnimateZoomedImageIn() {
        zoomedImageRoot.SetActive(true);
        zoomedImageContent.gameObject.SetActive(true);

        if (closePanelButton != null)
            closePanelButton.enabled = false;


        closeButtonCanvasGroup.interactable = false;
        closeButtonCanvasGroup.alpha = 0f;

        bgClickableCanvasGroup.interactable = false;
        bgClickableCanvasGroup.alpha = 0f;

        zoomedImageCanvasGroup.alpha = 0f;

        Vector3 startPosition = zoomedImageStartPosition;

        float time = 0f;
        zoomedImageContent.position = userImageRoot.position;

        // The starting scale makes the zoomed image match the header image on screen, e.g. a
        // 100-wide root at scale 1 over a 400-wide zoomed image gives 0.25.
        float ratioWidth = userImageRoot.rect.width * userImageRoot.localScale.x / zoomedImage.rectTransform.rect.width;
        float ratioHeight = userImageRoot.rect.height * userImageRoot.localScale.y / zoomedImage.rectTransform.rect.height;
        zoomedImageContent.localScale = new Vector3(ratioWidth, ratioHeight, 1f);

        // The mask grows by a factor of 1.7, e.g. from 100 to 170 units; zoom-out divides by the
        // same factor to shrink it back.
        float maskFinalWidth = iconMask.rect.width * 1.7f;
        float maskFinalHeight = iconMask.rect.height * 1.7f;

        float maskInitialWidth = iconMask.rect.width;
        float maskInitialHeight = iconMask.rect.height;

        animatingZoomed = true;
        while (time < zoomedImageAnimDuration) {
            // The zoomed image's alpha is raised only during the first 5% of the progress and
            // pinned to 1 afterwards.
            if ((time / zoomedImageAnimDuration) <= 0.05) {
                zoomedImageCanvasGroup.alpha = DALTETECEasing.EaseInQuad(time, 0f, 1f, 0.05f);
            } else {
                if (zoomedImageCanvasGroup.alpha != 1f) {
                    zoomedImageCanvasGroup.alpha = 1f;
                }
            }
            float newX = DALTETECEasing.EaseInQuad(time, userImageRoot.position.x, startPosition.x - userImageRoot.position.x, zoomedImageAnimDuration);
            float newY = DALTETECEasing.EaseOutQuad(time, userImageRoot.position.y, startPosition.y - userImageRoot.position.y, zoomedImageAnimDuration);
            zoomedImageContent.position = new Vector3(newX, newY, zoomedImageContent.position.z);

            float newScaleX = DALTETECEasing.EaseInQuad(time, ratioWidth, 1f - ratioWidth, zoomedImageAnimDuration);
            float newScaleY = DALTETECEasing.EaseInQuad(time, ratioHeight, 1f - ratioHeight, zoomedImageAnimDuration);
            zoomedImageContent.localScale = new Vector3(newScaleX, newScaleY, 1f);

            float newMaskWidth = DALTETECEasing.EaseInQuad(time, maskInitialWidth, maskFinalWidth - maskInitialWidth, zoomedImageAnimDuration);
            float newMaskHeight = DALTETECEasing.EaseInQuad(time, maskInitialHeight, maskFinalHeight - maskInitialHeight, zoomedImageAnimDuration);
            iconMask.sizeDelta = new Vector2(newMaskWidth, newMaskHeight);

            // The background fades over the second half by re-basing the normalised progress, so
            // 0.75 of the way through passes 0.25 of a 0.5 duration.
            if ((time / zoomedImageAnimDuration) >= 0.5f) {
                bgClickableCanvasGroup.alpha = DALTETECEasing.EaseOutQuad(time / zoomedImageAnimDuration - 0.5f, 0f, 1f, 0.5f);
            }

            time += Time.deltaTime;
            yield return null;
        }

        // Snaps to exact end values, since the frame-stepped loop stops just short of the
        // duration.
        zoomedImageCanvasGroup.alpha = 1f;
        zoomedImageContent.position = zoomedImageStartPosition;
        zoomedImageContent.localScale = new Vector3(1f, 1f, 1f);

        iconMask.sizeDelta = new Vector2(maskFinalWidth, maskFinalHeight);

        time = 0f;
        while (time < closeButtonzoomedImageAnimDuration) {
            closeButtonCanvasGroup.alpha = DALTETECEasing.EaseOutQuad(time, 0f, 1f, closeButtonzoomedImageAnimDuration);


            time += Time.deltaTime;
            yield return null;
        }
        closeButtonCanvasGroup.alpha = 1f;
        closeButtonCanvasGroup.interactable = true;
        bgClickableCanvasGroup.interactable = true;
        bgClickableCanvasGroup.alpha = 1f;

        yield return null;
        animatingZoomed = false;
    }

    /// <summary>
    /// Reverses the zoom: the close button fades out first, then the image moves back over the
    /// header image and shrinks to the header size. The mask shrinks by 1.7, and the image fades
    /// out over the last quarter.
    /// </summary>
    IEnumerator AnimateZoomedImageOut() {
        closeButtonCanvasGroup.interactable = false;
        bgClickableCanvasGroup.interactable = false;
        animatingZoomed = true;
        float time = 0f;

        Vector3 startPosition = zoomedImageStartPosition;
        Vector3 startScale = zoomedImageContent.localScale;

        float ratioWidth = userImageRoot.rect.width * userImageRoot.localScale.x / zoomedImage.rectTransform.rect.width;
        float ratioHeight = userImageRoot.rect.height * userImageRoot.localScale.y / zoomedImage.rectTransform.rect.height;

        float maskStartWidth = iconMask.rect.width;
        float maskStartHeight = iconMask.rect.height;

        float maskFinalWidth = iconMask.rect.width / 1.7f;
        float maskFinalHeight = iconMask.rect.height / 1.7f;

        while (time < closeButtonzoomedImageAnimDuration) {
            closeButtonCanvasGroup.alpha = DALTETECEasing.EaseOutQuad(time, 1f, -1f, closeButtonzoomedImageAnimDuration);


            time += Time.deltaTime;
            yield return null;
        }
        closeButtonCanvasGroup.alpha = 0f;
        bgClickableCanvasGroup.alpha = 0f;

        time = 0f;
        while (time < zoomedImageAnimDuration) {
            float newX = DALTETECEasing.EaseOutQuad(time, startPosition.x, userImageRoot.position.x - startPosition.x, zoomedImageAnimDuration);
            float newY = DALTETECEasing.EaseInQuad(time, startPosition.y, userImageRoot.position.y - startPosition.y, zoomedImageAnimDuration);
            zoomedImageContent.position = new Vector3(newX, newY, zoomedImageContent.position.z);

            float newScaleX = DALTETECEasing.EaseOutQuad(time, startScale.x, ratioWidth - startScale.x, zoomedImageAnimDuration);
            float newScaleY = DALTETECEasing.EaseOutQuad(time, startScale.y, ratioHeight - startScale.y, zoomedImageAnimDuration);
            zoomedImageContent.localScale = new Vector3(newScaleX, newScaleY, 1f);

            float newMaskWidth = DALTETECEasing.EaseOutQuad(time, maskStartWidth, maskFinalWidth - maskStartWidth, zoomedImageAnimDuration);
            float newMaskHeight = DALTETECEasing.EaseOutQuad(time, maskStartHeight, maskFinalHeight - maskStartHeight, zoomedImageAnimDuration);
            iconMask.sizeDelta = new Vector2(newMaskWidth, newMaskHeight);


            if ((time / zoomedImageAnimDuration) >= 0.75) {
                zoomedImageCanvasGroup.alpha = DALTETECEasing.EaseOutQuad(time / zoomedImageAnimDuration - 0.75f, 1f, -1f, 0.25f);
            }

            time += Time.deltaTime;

            yield return null;
        }

        zoomedImageCanvasGroup.alpha = 0f;
        // The end pose matches the start pose of zoom-in; the content is then hidden and moved
        // back to its zoomed position.
        zoomedImageContent.position = userImageRoot.position;
        zoomedImageContent.localScale = new Vector3(ratioWidth, ratioHeight, 1f);

        iconMask.sizeDelta = new Vector2(maskFinalWidth, maskFinalHeight);

        animatingZoomed = false;

        zoomedImageContent.gameObject.SetActive(false);
        zoomedImageRoot.SetActive(false);

        if (closePanelButton != null)
            closePanelButton.enabled = true;

        zoomedImageContent.position = zoomedImageStartPosition;

        yield return null;
    }

    /// <summary>
    /// Slides the "+N" counter right until it is one text width past its original x. Each frame
    /// eases from the current position toward that target, so the remaining distance is recomputed
    /// every step, and y is forced to 0.
    /// </summary>
    IEnumerator AnimateTextOut() {
        animatingOut = true;
        float t = 0f;

        while (animatingOut && t <= cupsCountAnimDuration) {
            cupsCountRT.anchoredPosition = new Vector2(DALTETECEasing.EaseInQuad(t, cupsCountRT.anchoredPosition.x, (cupsCountRT.rect.width - (cupsCountRT.anchoredPosition.x - cupCountOriginalPosition.x)), cupsCountAnimDuration), 0f);
            yield return null;
            t += Time.deltaTime;
        }
        animatingOut = false;
    }

    /// <summary>
    /// Slides the counter back toward its original x with an ease-out; clearing animatingIn ends
    /// the loop early.
    /// </summary>
    IEnumerator AnimateTextIn() {
        animatingIn = true;
        float t = 0f;

        while (animatingIn && t <= cupsCountAnimDuration) {
            cupsCountRT.anchoredPosition = new Vector2(DALTETECEasing.EaseOutQuad(t, cupsCountRT.anchoredPosition.x, cupCountOriginalPosition.x - cupsCountRT.anchoredPosition.x, cupsCountAnimDuration), 0f);
            yield return null;
            t += Time.deltaTime;
        }
        animatingIn = false;
    }

    /// <summary>
    /// Waits until Awake has recorded a non-zero original position, then slides the gradient right
    /// by its rect height. It snaps to original x plus height when done.
    /// </summary>
    IEnumerator AnimateGradientOut() {
        while (gradientOriginalPosition == Vector2.zero) {
            yield return null;
        }
        animatingGradientOut = true;
        float t = 0f;

        while (animatingGradientOut && t <= cupsCountAnimDuration) {
            gradientRT.anchoredPosition = new Vector2(
                DALTETECEasing.EaseInQuad(
                    t,
                    gradientRT.anchoredPosition.x,
                    gradientRT.rect.height,
                    cupsCountAnimDuration),
                0f
                );
            yield return null;
            t += Time.deltaTime;
        }
        animatingGradientOut = false;
        gradientRT.anchoredPosition = new Vector2(gradientOriginalPosition.x + gradientRT.rect.height, 0f);
    }

    /// <summary>
    /// Slides the gradient back to its original x over twice the counter duration (0.6 s), then
    /// snaps to it exactly.
    /// </summary>
    IEnumerator AnimateGradientIn() {        
        while (gradientOriginalPosition == Vector2.zero) {
            yield return null;
        }
        animatingGradientIn = true;
        float t = 0f;

        while (animatingGradientIn && t <= cupsCountAnimDuration * 2f) {
            gradientRT.anchoredPosition = new Vector2(
                DALTETECEasing.EaseOutQuad(
                    t,
                    gradientRT.anchoredPosition.x,
                    gradientOriginalPosition.x - gradientRT.anchoredPosition.x,
                    cupsCountAnimDuration * 2f),
                0f
                );
            yield return null;
            t += Time.deltaTime;
        }
        animatingGradientIn = false;
        gradientRT.anchoredPosition = new Vector2(gradientOriginalPosition.x, 0f);
    }

    void SetPlayerOfficialKitSprite(Sprite sprite) {
        officialKitImage.sprite = sprite;
    }

    /// <summary>
    /// Shows the local player's official kit logo using the first equipped OUTFIT item reported by
    /// the player customization data.
    /// </summary>
    void SetupLocalPlayerOfficialKitLogo() {
        var playerCustomizationDataManager = DALTETEC.Data.Manager<PlayerCustomizationDataManager>.Get();
        if (playerCustomizationDataManager.HasOfficialKit(ItemSlot.OUTFIT)) {
            officialKitImage.gameObject.SetActive(true);
            SetPlayerOfficialKitSprite(DALTETEC.Data.Manager<CharacterCustomizationManager>.Get().GetCustomizationItem(playerCustomizationDataManager.GetOfficialKitEquippedItems(ItemSlot.OUTFIT)[0]).model.officialKitSprite);
        }
    }

    /// <summary>
    /// Appends, sorted by descending id, every non-null cup whose quantity equals colorQuantity.
    /// Calling it for 3, 2 and then 1 gives gold, silver, bronze order.
    /// </summary>
    void InsertByColor(List<product_info> sliderFinalContent, List<product_info> inputList, int colorQuantity) {
        List<product_info> citiesWithSameColor = new List<product_info>();
        for (int i = 0; i < inputList.Count; ++i) {
            if (inputList[i] == null || inputList[i].quantity != colorQuantity) {
                continue;
            }
            citiesWithSameColor.Add(inputList[i]);
        }
        if (citiesWithSameColor.Count > 0) {
            citiesWithSameColor = citiesWithSameColor.OrderByDescending(x => x.id).ToList();
            for (int i = 0; i < citiesWithSameColor.Count; ++i) {
                sliderFinalContent.Add(citiesWithSameColor[i]);
            }
        }
    }

    /// <summary>
    /// Uses the user's equipped items when there are any. If not, it falls back to the official kit
    /// of the first OUTFIT item in the opponent customization data.
    /// </summary>
    void SetupPlayerOfficialKitLogo() {
        
        if (userData.equipped_items.Count > 0) {
            CustomizationItemData officialKitCustomizationItemdata;
            if (IsOfficialKitEquipped(userData.equipped_items, out officialKitCustomizationItemdata) && officialKitCustomizationItemdata.model != null) {
                officialKitImage.gameObject.SetActive(true);
                SetPlayerOfficialKitSprite(officialKitCustomizationItemdata.model.officialKitSprite);
            }
        } else if (DALTETEC.Data.Manager<OpponentCustomizationDataManager>.Get().HasOfficialKit(ItemSlot.OUTFIT)) {
            officialKitImage.gameObject.SetActive(true);
            SetPlayerOfficialKitSprite(DALTETEC.Data.Manager<CharacterCustomizationManager>.Get().GetCustomizationItem(DALTETEC.Data.Manager<OpponentCustomizationDataManager>.Get().GetOfficialKitEquippedItems(ItemSlot.OUTFIT)[0]).model.officialKitSprite);
        }
    }

    /// <summary>
    /// Returns the first item in any OUTFIT slot whose model has an official kit; the slot's items
    /// come as a comma-separated id string.
    /// </summary>
    bool IsOfficialKitEquipped(List<customization_info> equippedItems, out CustomizationItemData officialKitEquippedItem) {
        var customizationManager = DALTETEC.Data.Manager<CharacterCustomizationManager>.Get();
        for (int i = 0; i < equippedItems.Count; ++i) {
            if (equippedItems[i].slot_id == ItemSlot.OUTFIT) {
                List<int> customizationItemsInsideSlot = ConvertCsv(equippedItems[i].equipped_items);
                foreach (int customizationItemId in customizationItemsInsideSlot) {
                    if (customizationManager.GetCustomizationItem(customizationItemId).model != null &&
                        customizationManager.GetCustomizationItem(customizationItemId).model.HasOfficialKit()) {
                        officialKitEquippedItem = customizationManager.GetCustomizationItem(customizationItemId);
                        return true;
                    }
                }
            }
        }
        officialKitEquippedItem = null;
        return false;
    }

    /// <summary>
    /// Splits on commas, trims each part and keeps only parts that parse as integers, so "12, x,7"
    /// gives [12, 7]; a null string gives null.
    /// </summary>
    List<int> ConvertCsv(string csv) {
        if (csv == null)
            return null;

        string[] arrayItems = csv.Split(',');

        List<int> ret = new List<int>();
        {
            int n;
            for (int i = 0; i < arrayItems.Length; ++i) {
                if (int.TryParse(arrayItems[i].Trim(), out n)) {
                    ret.Add(n);
                }
            }
        }

        return ret;
    }
    /// <summary>
    /// Marks the element out of view and shows the loading sprite, and stops waiting for its data.
    /// The all-out check then runs for every tuple: a tuple with no element in view is flagged so
    /// that Update releases its event data.
    /// </summary>
    private void OnElementIsOut(UISliderElement elementOut) {
        int id = elementOut.Content.eventId;
        for (int i = 0; i < elementsTuple.Count; ++i) {
            for (int j = 0; j < elementsTuple[i].count; ++j) {
                if (elementsTuple[i].ids[j] == id) {
                    elementsTuple[i].isOut[j] = true;
                    scrollerController.SetLogoForElement(id, loadingCupSprite);

                    if (elementsWaitingForResponse.Contains(id)) {
                        
                        elementsWaitingForResponse.Remove(id);
                    }
                    break;
                }
            }

            bool allOut = true;
            for (int j = 0; j < elementsTuple[i].count; ++j) {
                if (!elementsTuple[i].isOut[j]) {
                    allOut = false;
                    break;
                }
            }

            if (allOut) {
                SliderElementTuple tuple = elementsTuple[i];
                tuple.canBeDeallocated = true;
                elementsTuple[i] = tuple;
                removeFlag = true;
            }
        }
    }

    /// <summary>
    /// Marks the element in view and cancels any pending release of its tuple. If its data is
    /// missing, the whole tuple is requested again; otherwise the stored logo is restored.
    /// </summary>
    private void OnElementIsIn(UISliderElement elementIn) {
        int id = elementIn.Content.eventId;
        for (int i = 0; i < elementsTuple.Count; ++i) {
            for (int j = 0; j < elementsTuple[i].count; ++j) {
                if (elementsTuple[i].ids[j] == id) {
                    SliderElementTuple tuple = elementsTuple[i];
                    tuple.isOut[j] = false;
                    tuple.canBeDeallocated = false;
                    if (tuple.eventDataSo[j] == null) {
                        RequestCupSO(elementsTuple[i]);
                    } else {
                        scrollerController.SetLogoForElement(id, tuple.eventDataSo[j].Logo);
                    }

                    elementsTuple[i] = tuple;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Opens the cup presentation, mapping the stored quantity (clamped to 0–4) onto
    /// SpecialEventCup and passing the event's stored data, which may be null.
    /// </summary>
    private void OnCupClicked(UISliderElementContent content ) {
        if (!UIRoot.IsInputValid) return;
        if (!UIRoot.InputsEnabled) return;
        cupPresentationOpen = true;
        int id = content.eventId;
        for (int i = 0; i < elementsTuple.Count; ++i) {
            for (int j = 0; j < elementsTuple[i].count; ++j) {
                if (elementsTuple[i].ids[j] == id) {
                    UIRoot.Instance.ShowCupPresentation((SpecialEventCup)Mathf.Clamp(elementsTuple[i].quantities[j],0,4), content.eventId, elementsTuple[i].eventDataSo[j]);
                }
            }
        }
    }

    /// <summary>
    /// Reacts only while the "+N" counter is active, which is when there are more cups than visible
    /// slots. The counter shows near the scroll start and hides beyond the threshold. The gradient
    /// slides out once the position is at least gradientDisappearThreshold below the slider's
    /// maximum x, and back in otherwise. Each slide starts only when the gradient is not already at
    /// its target.
    /// </summary>
    private void OnScrollerMoved(Vector2 newPosition) {
        if (cupsCountText.IsActive()) {
            if (Mathf.Abs(newPosition.x) <= cupCountDisappearThreshold) {
                if (animatingOut) {
                    StopCoroutine(AnimateTextOut());
                    animatingOut = false;
                }
                if (!animatingIn) {
                    StartCoroutine(AnimateTextIn());
                }
            } else {
                if (animatingIn) {
                    StopCoroutine(AnimateTextIn());
                    animatingIn = false;

                }
                if (!animatingOut) {
                    StartCoroutine(AnimateTextOut());
                }
            }
            if (newPosition.x <= scrollerController.GetMaxPosition().x - gradientDisappearThreshold) {
                if (animatingGradientIn) {
                    StopCoroutine(AnimateGradientIn());
                    animatingGradientIn = false;
                }
                if (!animatingGradientOut) {
                    if (gradientRT.anchoredPosition.x != new Vector2(gradientOriginalPosition.x + gradientRT.rect.height, 0f).x) {
                        StartCoroutine(AnimateGradientOut());
                    }
                        
                }
            } else {
                if (animatingGradientOut) {
                    StopCoroutine(AnimateGradientOut());
                    animatingGradientOut = false;
                }
                if (!animatingGradientIn) {
                    if (gradientRT.anchoredPosition.x != gradientOriginalPosition.x) {
                        StartCoroutine(AnimateGradientIn());
                    }

                }
            }
        }

    }


    #region Unity Event Callback Methods
    /// <summary>
    /// Caches components, subscribes to slider events and records original positions; ResetData and
    /// FillData depend on these having been set.
    /// </summary>
    void Awake() {
        cupsCountRT = cupsCountText.GetComponent<RectTransform>();
        gradientRT = rightShadow.GetComponent<RectTransform>();
        scrollerController = scrollerRoot.GetComponent<UISliderComponent>();

        scrollerController.SliderMovedListeners += OnScrollerMoved;
        scrollerController.ElementClickedListeners += OnCupClicked;
        scrollerController.ElementIsOutListeners += OnElementIsOut;
        scrollerController.ElementIsInListeners += OnElementIsIn;

        zoomedImageStartPosition = zoomedImageContent.position;
        zoomedImageCanvasGroup = zoomedImageContent.GetComponent<CanvasGroup>();
        gradientOriginalPosition = gradientRT.anchoredPosition;
        cupCountOriginalPosition = cupsCountRT.anchoredPosition;
    }

    void Update() {
        // Spins active loading indicators about -forward by 150 degrees per second of master-clock
        // time.
        float timeToRotate = TimeManager.Instance.MasterSource.DeltaTime * 150f;
        if (loadingAvatar != null && loadingAvatar.activeSelf) {
            loadingAvatar.transform.Rotate(-Vector3.forward, timeToRotate, Space.Self);
        }
        if (loadingEventCups != null && loadingEventCups.activeSelf) {
            loadingEventCups.transform.Rotate(-Vector3.forward, timeToRotate, Space.Self);
        }

        if (closingCupInfo) {
            if (CupPopupAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId) {
                cupInformationRoot.SetActive(false);
            }
        }

        // Clears stored event data and unregisters every tuple flagged as deallocatable. The flag
        // is then raised again if any flagged tuple remains.
        if (removeFlag) {
            for (int i =0; i < elementsTuple.Count; ++i) {
                if (elementsTuple[i].canBeDeallocated) {
                    SliderElementTuple tuple = elementsTuple[i];
                    for (int j = 0; j < elementsTuple[i].count; ++j) {
                        tuple.eventDataSo[j] = null;
                        elementsTuple[i] = tuple;

                        Manager<SpecialEventsManager>.Get().RemoveEventRamData(elementsTuple[i].ids[j], this);
                    }
                    tuple.canBeDeallocated = false;
                    elementsTuple[i] = tuple;
                    removeFlag = false;

                }
            }
            for (int i = 0; i < elementsTuple.Count; ++i) {
                if (elementsTuple[i].canBeDeallocated) {
                    removeFlag = true;
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// A value type, so changes to count or canBeDeallocated must be written back into
    /// elementsTuple. The four lists are parallel, indexed by position within the tuple, and shared
    /// by reference between copies.
    /// </summary>
    private struct SliderElementTuple {
        public List<int> ids;
        public List<bool> isOut;
        public List<SpecialEventDataSO> eventDataSo;
        public List<int> quantities;
        public int count;
        public bool canBeDeallocated;
        public SliderElementTuple(List<int> ids, List<bool> isOut, List<SpecialEventDataSO> eventDataSo, List<int> quantities, int count, bool canBeDeallocated = false) {
            this.ids = ids;
            this.eventDataSo = eventDataSo;
            this.isOut = isOut;
            this.count = count;
            this.canBeDeallocated = canBeDeallocated;
            this.quantities = quantities;
        }


    }



}
