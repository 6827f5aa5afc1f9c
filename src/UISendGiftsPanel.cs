/*
 * Runs a popup where the player picks friends to send gifts to, or to request gifts from, out of a
 * searchable two-column list that reuses a fixed set of row objects. OnShow and the tab, search
 * and completion handlers all restart the FillScroller coroutine. It waits for friend data,
 * filters and sorts entries into scrollerEntries, builds the check-state map
 * friendInviteDictionary, sizes the panel and prepares the row pool. As the list scrolls,
 * Signal_OnActualItemChanged recycles pooled rows and binds them to entry pairs, reading checks
 * from that same map. Check state lives in boolWrap objects shared with a map keyed by a string
 * id, so choices survive refilters within one tab; Send caps the checked entries and blocks input
 * until OnServerGiftsResponseCompleted, while closing sets exiting and Update removes the panel
 * once the animator reaches the exit state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using soccer;
using System.Linq;
using Mit_Facebook.Utils;

public class UISendGiftsPanel: MonoBehaviour {

  public Animator anim;
  public RectTransform bgMain;

  public ButtonStateSwapper btFriendsTab;
  public ButtonStateSwapper btAllFriendsTab;

  public Button btRequest;
  public Button btSend;
  public Button btInvite;
  public Text tfInviteFriendsBtnLabel;

  public Text tfTitle;
  public Text tfSelectAll;
  public Text tfRequestBtnLabel;
  public Text tfSendBtnLabel;
  public GameObject noResultsGo;
  public Text tfNoResults;

  public GameObject FriendInviteCouplePrefab;
  public RectTransform itemsParent;

  public UIToggleGameObjectSwapper selectAllCheck;
  public GameObject selectAllDisabled;

  public Scrollbar scrollBar;
  public ScrollRect scrollRect;
  public ScrollerController scrollerController;
  public GameObject loadingFillScroller;

  public Text tfSearch;
  public GameObject removeSearchFocusGo;
  public GameObject focusOnSearchGo;
  public Button btGiveFocusToInputSearch;
  public InputField searchInputField;

  public Button blockBtn;

  public GameObject lensGO;

  /// <summary>
  /// PlayerPrefs key under which showCounter, the number of times OnShow has run, persists between
  /// sessions.
  /// </summary>
  private const string k_count = "send_gift_count";

  /// <summary>
  /// Copy of the scroller's out-of-scroll deactivation setting, taken in OnShow; FillScroller turns
  /// the setting off while building and puts this value back when it ends or is stopped.
  /// </summary>
  private bool disactivateItemsOutOfScroll;
  /// <summary>
  /// Number of extra pooled rows kept above and below the visible ones, so the pool holds the
  /// visible count plus twice this.
  /// </summary>
  private int scrollerPlus = 5;
  /// <summary>
  /// Visible row count as a fraction, viewport height divided by row pitch; it is truncated
  /// wherever it is used as a count.
  /// </summary>
  private float howManyItemsOnScreen;
  /// <summary>
  /// Size of the row pool, set by FillScroller; -1 until the first fill.
  /// </summary>
  private int howManyItemsOnScroller = -1;
  /// <summary>
  /// True while FillScroller runs; select-all, send, invite and row recycling are ignored
  /// meanwhile, and Update shows the spinner.
  /// </summary>
  private bool fillingScroller;
  private Coroutine fillScrollerCoroutine;
  /// <summary>
  /// Filtered, sorted entries; row n shows entries 2n and 2n+1.
  /// </summary>
  private List<FriendsData.UIFriendData> scrollerEntries;

  /// <summary>
  /// Row index last laid out by Signal_OnActualItemChanged; -1, set by FillScroller, forces a full
  /// layout of the pool on the next call.
  /// </summary>
  private int prevActualItemIdx = -1;
  // el diccionari de l'usuari i de valor de check, amb data primitiva bool per canviar-lo des del dataprovider i que es llegeixi des del scroller
  //bool necesita aquesta classe per evitar que fonametni aquèst diccionari agafi referencies de dades.
  private Dictionary<string, boolWrap> savedFriendInviteDictionary;
  /// <summary>
  /// Keyed by the entry objects of the current scrollerEntries and rebuilt on every fill, so a
  /// lookup with an entry from an earlier fill finds nothing and reads as unchecked. Only entries
  /// that can be selected get a key.
  /// </summary>
  private Dictionary<FriendsData.UIFriendData, boolWrap> friendInviteDictionary;

  // variables de control
  private bool checkIfEnterFinished = false;
  /// <summary>
  /// Set by ClosePopupInternal; every signal handler returns early once it is true, and Update
  /// removes the panel when the exit state is reached.
  /// </summary>
  private bool exiting = false;
  /// <summary>
  /// Set when a send or request is made outside the play-with-friends page; it suppresses the
  /// dismiss analytics event on close.
  /// </summary>
  private bool wasSendedRequest = false;
  /// <summary>
  /// Only suppresses the opening sound in OnShow; OnHide sets it back to false.
  /// </summary>
  public static bool NoEnterAnim = false;
  private int showCounter;

  /// <summary>
  /// Which tab is active; AllFriends also lists invitable users, Friends lists game friends only.
  /// </summary>
  private FriendsCategories FriendsCategory = FriendsCategories.AllFriends;
  private string searchStr = "";
  /// <summary>
  /// True while the search label shows the localized placeholder instead of being blank for typing.
  /// </summary>
  private bool searchStrSetToDefault = false;

  /// <summary>
  /// Chooses request mode or send mode for the title, the eligibility checks and which server call
  /// Send makes.
  /// </summary>
  private bool requestingGift = false;


  // Pool Variables
  private bool selectItemsWithLimit = true;

  public UISendGiftsPanel() {
  }

  /// <summary>
  /// Resets the panel for a new showing and starts the first fill; requestingGift picks request
  /// mode. Saved choices are dropped and the tab returns to AllFriends, so nothing carries over
  /// from an earlier showing.
  /// </summary>
  public void OnShow(bool requestingGift = false) {

    showCounter += 1;
    PlayerPrefs.SetInt(k_count, showCounter);
    PlayerPrefs.Save();

    wasSendedRequest = false;
    this.requestingGift = requestingGift;

    //Training tabs texts
    string btText = LocalizationManager.Instance.GetLocaleString("gifting_football_friends_tab");
    // Each tab button has normal, over and selected states holding separate labels, so all three
    // are set.
    btFriendsTab.transform.Find("normal/tfLabel").GetComponent<Text>().text = btText;
    btFriendsTab.transform.Find("over/tfLabel").GetComponent<Text>().text = btText;
    btFriendsTab.transform.Find("selected/tfLabel").GetComponent<Text>().text = btText;
    btText = LocalizationManager.Instance.GetLocaleString("gifting_all_friends_tab");
    btAllFriendsTab.transform.Find("normal/tfLabel").GetComponent<Text>().text = btText;
    btAllFriendsTab.transform.Find("over/tfLabel").GetComponent<Text>().text = btText;
    btAllFriendsTab.transform.Find("selected/tfLabel").GetComponent<Text>().text = btText;

    searchStr = "";
    searchInputField.text = "";
    tfSearch.text = LocalizationManager.Instance.GetLocaleString("friends_search");
    searchStrSetToDefault = true;
    focusOnSearchGo.SetActive(false);
    btGiveFocusToInputSearch.gameObject.SetActive(true);

    tfTitle.text = requestingGift ? LocalizationManager.Instance.GetLocaleString("gifting_request_gifts_btn_label") : LocalizationManager.Instance.GetLocaleString("gifting_send_gifts_btn_label");
    tfSelectAll.text = LocalizationManager.Instance.GetLocaleString("friends_invite_propose_select_all");
    tfSendBtnLabel.text = LocalizationManager.Instance.GetLocaleString("gifting_send");
    tfRequestBtnLabel.text = LocalizationManager.Instance.GetLocaleString("gifting_request");
    selectAllCheck.IsOn = true;

    btSend.gameObject.SetActive(!requestingGift);
    btRequest.gameObject.SetActive(requestingGift);
    btInvite.gameObject.SetActive(false);

    tfInviteFriendsBtnLabel.text = LocalizationManager.Instance.GetLocaleString("friends_invite_propose_title");

    // Clears the input block that an earlier send may have left on.
    DeactivateBlock();

    if (!NoEnterAnim) {
        GameAudioManager.Instance.PlaySound("menu_panel");
    }
    // Update clears this flag when the enter animation finishes; FillScroller waits on it before
    // revealing the list.
    checkIfEnterFinished = true;
    anim.Play("PopupStart");
    anim.SetBool("entering", true);
    exiting = false;

    // Captured before any fill starts, while the scroller still holds its configured value.
    disactivateItemsOutOfScroll = scrollerController.disactivateItemsOutOfScroll;

    StopFillScrollerCoroutine();

    savedFriendInviteDictionary = new Dictionary<string, boolWrap>();
    selectItemsWithLimit = true;
    loadingFillScroller.SetActive(false);

    FriendsCategory = FriendsCategories.AllFriends;
    SetupSections();
  }

  /// <summary>
  /// Stops any fill in progress, which also restores the scroller setting that the fill changed.
  /// </summary>
  public void OnHide() {
      StopFillScrollerCoroutine();
      NoEnterAnim = false;
  }

  public void ActivateBlock() {
    blockBtn.gameObject.SetActive(true);
  }

  public void DeactivateBlock() {
    blockBtn.gameObject.SetActive(false);
  }

  /// <summary>
  /// Called when the server finishes a send or request. Each checked entry gets a cooldown ending
  /// GiftCooldownSecs from now. For invitables it is keyed by name plus picture URL, and for game
  /// friends by facebook_id, the same forms Send used for its eligibility checks. The selection is
  /// then reset to the capped select-all state and the list refilled, which reruns the eligibility
  /// filters.
  /// </summary>
  public void OnServerGiftsResponseCompleted() {
    DeactivateBlock();

    foreach(KeyValuePair<FriendsData.UIFriendData, boolWrap> pair in friendInviteDictionary) {
      if(pair.Value.value) {
        string id = "";
        if(pair.Key.facebookUser != null) {
          id = pair.Key.facebookUser.Name + "_" + pair.Key.facebookUser.PictureUrl;
        } else if(pair.Key.friendInfo != null) {
          id = pair.Key.friendInfo.facebook_id;
        }

        GiftingManager.Instance.SetGiftEndDate(DateTime.Now.AddSeconds(GiftingManager.Instance.GiftCooldownSecs), id, requestingGift);
      }
    }

    GameAudioManager.Instance.PlaySound("menu_stats_upgrade_ready");

    // Reseteamos el estado del select all a true y reseteamos el scroller ya que se ha terminado de mandar el gift a los invitables
    selectItemsWithLimit = true;
    // The limit flag is restored first so that ToggleSelectAllFriends and the next fill apply the
    // cap again.
    selectAllCheck.IsOn = true;
    ToggleSelectAllFriends();

    StopFillScrollerCoroutine();
    fillScrollerCoroutine = StartCoroutine(FillScroller());
  }

  /// <summary>
  /// Key for savedFriendInviteDictionary: user_id and facebook_id for game friends, name and
  /// picture URL for invitables, and empty if the entry has neither.
  /// </summary>
  private string GetFriendDataToUniqueId(FriendsData.UIFriendData friendData) {
    if(friendData.friendInfo != null) {
      return friendData.friendInfo.user_id + "_" + friendData.friendInfo.facebook_id;
    } else if(friendData.facebookUser != null) {
      return friendData.facebookUser.Name + "_" + friendData.facebookUser.PictureUrl;
    } else {
      return "";
    }
  }

  /// <summary>
  /// Syncs the buttons and the select-all box with the map. With no selectable entries only the
  /// Invite button shows and select-all is greyed. Otherwise select-all reads on when every entry
  /// is checked or the checked count has reached the limit. With limit 50 and 60 entries, 50
  /// checked shows on and 49 shows off.
  /// </summary>
  private void CheckSelectAllStatus () {
    int friendsLimit = ConfigurationManager.Instance.GetGeneralParameter("inviteFriendsLimit", 50);
    if(friendInviteDictionary.Count == 0) {
      selectAllCheck.gameObject.SetActive(false);
      selectAllDisabled.SetActive(true);
      tfSelectAll.color = new Color(0.7f,0.7f,0.7f,1f);
      btSend.gameObject.SetActive(false);
      btRequest.gameObject.SetActive(false);
      btInvite.gameObject.SetActive(true);
    } else {
      selectAllCheck.gameObject.SetActive(true);
      selectAllDisabled.SetActive(false);
      tfSelectAll.color = new Color(1,1,1,1);
      btInvite.gameObject.SetActive(false);
      // check if it is necessary select all
      bool allChecked = true;
      bool someChecked = false;
      int totChecked = 0;
      foreach (KeyValuePair<FriendsData.UIFriendData, boolWrap> checkboxStatus in friendInviteDictionary) {
        if (checkboxStatus.Value.value == true) {
          someChecked = true;
          totChecked += 1;
        } else {
          allChecked = false;
        }
      }
      btSend.gameObject.SetActive(!requestingGift);
      btRequest.gameObject.SetActive(requestingGift);
      btInvite.gameObject.SetActive(false);
      // Send and request stay visible but can be pressed only while at least one entry is checked.
      btSend.interactable = someChecked;
      btRequest.interactable = someChecked;
      selectAllCheck.IsOn = allChecked ? true : (totChecked < friendsLimit ? false : true);
    }
  }

  /// <summary>
  /// Called by a list item when its check changes. Both maps usually hold the same boolWrap, so the
  /// two writes agree; the second keeps the choice when only the saved map has the id.
  /// </summary>
  public void OnFriendCheckChanged(FriendsData.UIFriendData friendData, bool value) {

    if(friendInviteDictionary.ContainsKey(friendData)) {
      friendInviteDictionary[friendData].value = value;
    }

    // guardar en persistencia
    string friendUniqueId = GetFriendDataToUniqueId(friendData);
    if(savedFriendInviteDictionary.ContainsKey(friendUniqueId)) {
      savedFriendInviteDictionary[friendUniqueId].value = value;
    }

    CheckSelectAllStatus();
  }

  /// <summary>
  /// Switching tabs clears the saved choices and the search, so the new list starts from the capped
  /// default selection.
  /// </summary>
  public void Signal_OnFriendsTabRelease() {
    if (exiting) { return; }
    selectItemsWithLimit = true;

    savedFriendInviteDictionary.Clear();
    searchStr = "";
    searchInputField.text = "";

    GameAudioManager.Instance.PlaySound("click");

    FriendsCategory = FriendsCategories.Friends;

    SetupSections();
  }

  public void Signal_OnAllFriendsTabRelease() {
    if (exiting) { return; }
    selectItemsWithLimit = true;
    
    savedFriendInviteDictionary.Clear();
    searchStr = "";
    searchInputField.text = "";

    GameAudioManager.Instance.PlaySound("click");

    FriendsCategory = FriendsCategories.AllFriends;
    SetupSections();
  }

  /// <summary>
  /// Back-key path; it behaves the same as pressing the back button.
  /// </summary>
  protected void OnBackButtonAction() {
    if (exiting) { return; }
    this.Signal_OnBackRelease();
  }

  public void Signal_OnBackRelease() {
    if (exiting) { return; }
    GameAudioManager.Instance.PlaySound("click");
    ClosePopupInternal();
  }

  /// <summary>
  /// Ignored while filling, because the map is being rebuilt at that time.
  /// </summary>
  private void Signal_OnSelectAllSwitch(bool isOn) {

    if (exiting) { return; }

    if (fillingScroller) {
      return;
    }

    GameAudioManager.Instance.PlaySound("click");

    ToggleSelectAllFriends();
  }

  /// <summary>
  /// Applies the select-all box to every entry in the map, capped at inviteFriendsLimit (default
  /// 50) when turning on, then refreshes the checks shown on pooled rows. Which entries fall inside
  /// the cap follows the dictionary's enumeration order.
  /// </summary>
  private void ToggleSelectAllFriends() {

    // Inicializamos el número que válidas como seleccionadas a 0
    int totSelectedSaveInvites = 0;
    // El límite de invitaciones, desde la configuración si no a 50
    int friendsLimit = ConfigurationManager.Instance.GetGeneralParameter("inviteFriendsLimit", 50);

    bool isSelectAllSelected = selectAllCheck.IsOn;

    // Iteramos para todos los datos recogidos
    foreach (KeyValuePair<FriendsData.UIFriendData, boolWrap> friendData in friendInviteDictionary) {

      // Seleccionamos si mantener el valor del, con actual mediante el switch que sea
      bool isSelected = isSelectAllSelected;

      // Si hay más de 49 seleccionados, se deselecciona el actual
      if (isSelectAllSelected && totSelectedSaveInvites + 1 > friendsLimit) {
        isSelected = false;
      }

      // Si se ha seleccionado, el contador se incrementa
      if (isSelected) {
        totSelectedSaveInvites += 1;
      }

      // Se seleccionan en el diccionario todos o ninguno
      friendData.Value.value = isSelectAllSelected;

      // The line above wrote the box state. Entries built by FillScroller share their boolWrap
      // with the saved map, so when the id is found the write below replaces that state with the
      // capped value: with limit 50 and 60 entries, the last 10 visited end unchecked.
      string friendUniqueId = GetFriendDataToUniqueId(friendData.Key);
      if(savedFriendInviteDictionary.ContainsKey(friendUniqueId)) {
        savedFriendInviteDictionary[friendUniqueId].value = isSelected;
      }
    }

    // Enabled from the box state, not from the capped count.
    bool anySelected = isSelectAllSelected && friendInviteDictionary.Count>0;
    btSend.interactable = anySelected;
    btRequest.interactable = anySelected;

    // Se deselecciona también en el GetItem from pool, es decir los que ya se han creado.
    List<GameObject> scrollerChildren = scrollerController.ItemsPool();
    int scrollerChildrenCount = scrollerChildren.Count;
    for (int i = 0; i < scrollerChildrenCount; ++i) {

      UISendGiftCouple couple = scrollerChildren[i].GetComponent<UISendGiftCouple>();

      FriendsData.UIFriendData friendData = couple.SendGiftItem1.friendData;
      bool isSelected = false;
      if(friendInviteDictionary.ContainsKey(friendData)) {
        isSelected = friendInviteDictionary[friendData].value;
      }
      couple.SendGiftItem1.SetCheckActive(isSelected);

      friendData = couple.SendGiftItem2.friendData;
      isSelected = false;
      if(friendInviteDictionary.ContainsKey(friendData)) {
        isSelected = friendInviteDictionary[friendData].value;
      }
      couple.SendGiftItem2.SetCheckActive(isSelected);
    }
  }

  /// <summary>
  /// Collects every checked entry that GiftingManager still allows in this mode, keyed by
  /// facebookUser.Id for invitables or facebook_id for game friends, and sends them in one call.
  /// Dictionary.Add throws if two checked entries give the same key. Nothing happens when none
  /// qualify; otherwise the block button stays on until OnServerGiftsResponseCompleted.
  /// </summary>
  public void Signal_OnSendRequestRelease() {
    if (exiting) { return; }
    if (fillingScroller) {
      return;
    }

    GameAudioManager.Instance.PlaySound("click");

    Dictionary <string,gifting_exchange_party> friendIdsWithGiftsList = new Dictionary <string,gifting_exchange_party>();
    List<string> crossFriendIdsList = new List<string>();

    foreach (KeyValuePair<FriendsData.UIFriendData, boolWrap> checkboxStatus in friendInviteDictionary) {
      if(checkboxStatus.Value.value) {
        // Eligibility is checked with name plus picture URL, while the list passed on holds
        // facebookUser.Id.
        if(checkboxStatus.Key.facebookUser != null) {
          string friendId = checkboxStatus.Key.facebookUser.Name + "_" + checkboxStatus.Key.facebookUser.PictureUrl;

          if(requestingGift) {
            if(GiftingManager.Instance.IsFriendEnabledForGiftRequest(friendId)){
              crossFriendIdsList.Add(checkboxStatus.Key.facebookUser.Id);
              friendIdsWithGiftsList.Add(checkboxStatus.Key.facebookUser.Id, GiftingManager.Instance.CreateGiftingExchangePartyFromFriendData(checkboxStatus.Key));
            }
          } else {
            if(GiftingManager.Instance.IsFriendEnabledForGift(friendId)){
              crossFriendIdsList.Add(checkboxStatus.Key.facebookUser.Id);
              friendIdsWithGiftsList.Add(checkboxStatus.Key.facebookUser.Id, GiftingManager.Instance.CreateGiftingExchangePartyFromFriendData(checkboxStatus.Key));
            }
          }      

        } else if(checkboxStatus.Key.friendInfo != null) {
          string friendId = checkboxStatus.Key.friendInfo.facebook_id;

          if(requestingGift) {
            if(GiftingManager.Instance.IsFriendEnabledForGiftRequest(friendId)){
              crossFriendIdsList.Add(friendId);
              friendIdsWithGiftsList.Add(friendId, GiftingManager.Instance.CreateGiftingExchangePartyFromFriendData(checkboxStatus.Key));
            }
          } else {
            if(GiftingManager.Instance.IsFriendEnabledForGift(friendId)){
              crossFriendIdsList.Add(friendId);
              friendIdsWithGiftsList.Add(friendId, GiftingManager.Instance.CreateGiftingExchangePartyFromFriendData(checkboxStatus.Key));
            }
          }
        }
      }
    }

    if (crossFriendIdsList.Count > 0) {

      ActivateBlock();

      // cap requests, already have the check, but just in case
      int inviteFriendsLimit = ConfigurationManager.Instance.GetGeneralParameter("inviteFriendsLimit", 50);
      // A limit of zero or below disables the cap. Above the limit, random entries are removed
      // from both the list and the map until the count equals it; for example, 53 ids with limit
      // 50 lose three picked at random.
      if (inviteFriendsLimit > 0 ) {
        while (crossFriendIdsList.Count > inviteFriendsLimit) {
          int indexRemove = UnityEngine.Random.Range(0,crossFriendIdsList.Count);
          string friendIdToRemove = crossFriendIdsList[indexRemove];
          friendIdsWithGiftsList.Remove(friendIdToRemove);
          crossFriendIdsList.RemoveAt(indexRemove);
        }
      }
      SoccerAnalyticsEvents.Instance.OnGiftActionBegin();
      if(requestingGift) {
        GiftingManager.Instance.SendGiftRequestToFriends(crossFriendIdsList, friendIdsWithGiftsList);
      } else {
        // Only sends pass the analytics end callback; requests do not.
        GiftingManager.Instance.SendGiftToFriends(crossFriendIdsList, friendIdsWithGiftsList,SoccerAnalyticsEvents.Instance.OnGiftActionEnd);
      }
      // Counts the popup as used only when it is not open over the play-with-friends page, which
      // also keeps the dismiss event from firing on close.
      if(SoccerAnalyticsEvents.Instance != null && UIManager.Instance.ActivePageName != "PlayWithFriendsPage") {
        wasSendedRequest = true;
        SoccerAnalyticsEvents.Instance.OnUIIncentivizationPopupClick("send_gift");
      }
    }

  }

  /// <summary>
  /// Clears the search and refills at once rather than waiting for Update to notice the change.
  /// </summary>
  public void Signal_OnClearInputSearch() {
    if (exiting) { return; }
    GameAudioManager.Instance.PlaySound("click");
    searchStr = "";
    searchInputField.text = "";

    StopFillScrollerCoroutine();
    fillScrollerCoroutine = StartCoroutine(FillScroller());
  }

  public void Signal_OnGiveFocusToInputSearch() {
    if (exiting) { return; }
    GameAudioManager.Instance.PlaySound("click");
    // Selects the input field through a synthetic event for the current EventSystem, which gives
    // it keyboard focus.
    searchInputField.OnSelect(new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
  }

  public void Signal_OnInviteFriendsRelease () {
    if (exiting) { return; }
    if (fillingScroller) {
      return;
    }
    // Opens the native friend picker; ignored while filling.
    PlayWithFriendsManager.Instance.InviteFriendsByNativeSelector(null);
  }

  /// <summary>
  /// Marks the active tab and restarts the fill; any running fill is stopped first so two never run
  /// at once.
  /// </summary>
  private void SetupSections() {
    btFriendsTab.SetSelected(FriendsCategory == FriendsCategories.Friends);
    btAllFriendsTab.SetSelected(FriendsCategory == FriendsCategories.AllFriends);
    StopFillScrollerCoroutine();
    fillScrollerCoroutine = StartCoroutine(FillScroller());
  }

  /// <summary>
  /// Reads the field itself rather than the argument, trimmed, and refills only when that differs
  /// from the current search, so whitespace-only edits do nothing. Update calls this every frame
  /// the text differs.
  /// </summary>
  public void Signal_OnInputFieldChangeText(string str) {
    string searchInpStr = searchInputField.text.Trim();
    if(!searchStr.Equals(searchInpStr)) {
      searchStr = searchInpStr;
      StopFillScrollerCoroutine();
      fillScrollerCoroutine = StartCoroutine(FillScroller());
    }
  }

  public void Signal_OnInputFieldEndEdit(string str) {
    string searchInpStr = searchInputField.text.Trim();
    if(!searchStr.Equals(searchInpStr)) {
      searchStr = searchInpStr;
      StopFillScrollerCoroutine();
      fillScrollerCoroutine = StartCoroutine (FillScroller());
    }
  }

  // Esta função se llama desde el abilitador y activador de couples cuando se cambia la primera y última vuelta de la lista
  private void Signal_OnActualItemChanged(int idx) {

    // Rows outside 0 to ceil(entries/2)-1 are parked at row -5 under the scroller's parent and
    // deactivated. Other rows are placed at their index and bound to entries 2n and 2n+1, with the
    // second item hidden when 2n is the last entry. For example, 5 entries make 3 rows, and row 2
    // shows only entry 4.
    if (fillingScroller) {
      return;
    }

    // First call after a fill: the whole pool is laid out from idx-5 to idx-5+poolsize-1; for
    // example, idx 8 with 15 pooled rows covers rows 3 to 17.
    if (prevActualItemIdx < 0) {
      for(int i = 0; i < howManyItemsOnScroller; ++i) {
        int ii = i;

        int iddd = idx + i - scrollerPlus;

        GameObject couple = scrollerController.GetItemFromPool(ii, false);

        if( iddd < 0 || iddd >= Mathf.CeilToInt(scrollerEntries.Count * 0.5f)) {
          couple.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
          couple.transform.SetParent(scrollerController.transform.parent, false);
          if(couple.activeSelf) {
            couple.SetActive(false);
          }
        } else {
          couple.transform.localPosition = scrollerController.IdxToLocalPosition(iddd);
          int coupleIdx = iddd * 2;

          UISendGiftCouple sendGiftCouple = couple.GetComponent<UISendGiftCouple>();

          bool checkActive = false;
          if(friendInviteDictionary.ContainsKey(scrollerEntries[(coupleIdx)])) {
            checkActive = friendInviteDictionary[scrollerEntries[(coupleIdx)]].value;
          }
          sendGiftCouple.SendGiftItem1.Setup(scrollerEntries[(coupleIdx)], checkActive);
          if (coupleIdx >= scrollerEntries.Count - 1) {
            sendGiftCouple.SendGiftItem2.gameObject.SetActive(false);
          } else {
            sendGiftCouple.SendGiftItem2.gameObject.SetActive(true);

            checkActive = false;
            if(friendInviteDictionary.ContainsKey(scrollerEntries[(coupleIdx+1)])) {
              checkActive = friendInviteDictionary[scrollerEntries[(coupleIdx+1)]].value;
            }
            sendGiftCouple.SendGiftItem2.Setup(scrollerEntries[(coupleIdx+1)], checkActive);
          }

          if(!couple.activeSelf) {
            couple.SetActive(true);
          }
        }
      }
    } else if(prevActualItemIdx > idx) {
      // Scrolling back: each step moves the last pooled row to the front and binds it to the row
      // just above the covered range. Going from row 10 to 8 turns the range 5..19 into 3..17 by
      // adding rows 4 and then 3.
      for(int i = 0;i < prevActualItemIdx - idx; ++i) {
        GameObject lastCouple = scrollerController.GetItemFromPool(howManyItemsOnScroller - 1, false);
        scrollerController.ItemsPool().RemoveAt(howManyItemsOnScroller - 1);
        scrollerController.ItemsPool().Insert(0, lastCouple);

        int inv = prevActualItemIdx -i - scrollerPlus - 1;

        if( inv < 0 || inv >= Mathf.CeilToInt(scrollerEntries.Count * 0.5f)) {
          lastCouple.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
          lastCouple.transform.SetParent(scrollerController.transform.parent, false);
          if(lastCouple.activeSelf) {
            lastCouple.SetActive(false);
          }
        } else {
          lastCouple.transform.localPosition = scrollerController.IdxToLocalPosition(inv);
          int coupleIdx = inv * 2;

          UISendGiftCouple sendGiftCouple = lastCouple.GetComponent<UISendGiftCouple>();

          bool checkActive = false;
          if(friendInviteDictionary.ContainsKey(scrollerEntries[(coupleIdx)])) {
            checkActive = friendInviteDictionary[scrollerEntries[(coupleIdx)]].value;
          }
          sendGiftCouple.SendGiftItem1.Setup(scrollerEntries[(coupleIdx)], checkActive);
          if (coupleIdx >= scrollerEntries.Count - 1) {
            sendGiftCouple.SendGiftItem2.gameObject.SetActive(false);
          } else {
            sendGiftCouple.SendGiftItem2.gameObject.SetActive(true);

            checkActive = false;
            if(friendInviteDictionary.ContainsKey(scrollerEntries[(coupleIdx+1)])) {
              checkActive = friendInviteDictionary[scrollerEntries[(coupleIdx+1)]].value;
            }
            sendGiftCouple.SendGiftItem2.Setup(scrollerEntries[(coupleIdx+1)], checkActive);
          }

          if(!lastCouple.activeSelf) {
            lastCouple.SetActive(true);
          }
        }
      }
    } else if(idx > prevActualItemIdx) {
      // Scrolling forward: each step moves the first pooled row to the end and binds it to the row
      // just below the covered range. With 5 visible rows, going from 8 to 10 turns the range
      // 3..17 into 5..19 by adding rows 18 and 19.
      for(int i = 0;i < (idx - prevActualItemIdx); ++i) {

        GameObject firstCouple = scrollerController.GetItemFromPool(0, false);
        scrollerController.ItemsPool().RemoveAt(0);
        scrollerController.ItemsPool().Add(firstCouple);

        int inv = prevActualItemIdx + i + (int) howManyItemsOnScreen + scrollerPlus;

        if( inv < 0 || inv >= Mathf.CeilToInt(scrollerEntries.Count * 0.5f)) {
          firstCouple.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
          firstCouple.transform.SetParent(scrollerController.transform.parent, false);
          if(firstCouple.activeSelf) {
            firstCouple.SetActive(false);
          }
        } else {
          firstCouple.transform.localPosition = scrollerController.IdxToLocalPosition(inv);
          int coupleIdx = inv * 2;

          UISendGiftCouple sendGiftCouple = firstCouple.GetComponent<UISendGiftCouple>();

          bool checkActive = false;
          if(friendInviteDictionary.ContainsKey(scrollerEntries[(coupleIdx)])) {
            checkActive = friendInviteDictionary[scrollerEntries[(coupleIdx)]].value;
          }
          sendGiftCouple.SendGiftItem1.Setup(scrollerEntries[(coupleIdx)], checkActive);
          if (coupleIdx >= scrollerEntries.Count - 1) {
            sendGiftCouple.SendGiftItem2.gameObject.SetActive(false);
          } else {
            sendGiftCouple.SendGiftItem2.gameObject.SetActive(true);

            checkActive = false;
            if(friendInviteDictionary.ContainsKey(scrollerEntries[(coupleIdx+1)])) {
              checkActive = friendInviteDictionary[scrollerEntries[(coupleIdx+1)]].value;
            }
            sendGiftCouple.SendGiftItem2.Setup(scrollerEntries[(coupleIdx+1)], checkActive);
          }

          if(!firstCouple.activeSelf) {
            firstCouple.SetActive(true);
          }
        }
      }
    }
    prevActualItemIdx = idx;
  }

  /// <summary>
  /// Game friends with a user_id come first (rank 0), then invitables (rank 1), then game friends
  /// with an empty user_id (rank 2), each group sorted by display name or Facebook name.
  /// </summary>
  private void SortScrollEntriesList(ref List<FriendsData.UIFriendData> aList) {

    aList = aList.
      OrderBy(o=>{
        if(o.friendInfo != null) {
          return o.friendInfo.user_id != "" ? 0 : 2; // Los miembros soccer primero
        } else {
          return 1; //Los invitables los ultimos
        }
      }).
      ThenBy(o=>(o.friendInfo != null) ? o.friendInfo.display_name : o.facebookUser.Name).
      ToList(); 
  }

  /// <summary>
  /// Rebuilds the list data, the selection state and the row pool, then reveals the list. It hides
  /// the list and first waits until the friends manager stops fetching.
  /// </summary>
  private IEnumerator FillScroller() {
    fillingScroller = true;

    scrollerController.snappingOn = false;
    scrollerController.disactivateItemsOutOfScroll = false;
    scrollBar.gameObject.SetActive(false);
    itemsParent.gameObject.SetActive(false);
    noResultsGo.SetActive(false);
    prevActualItemIdx = -1;

    // Both lists may be incomplete while these requests are running.
    while(PlayWithFriendsManager.Instance.IsFriendsRequesting || PlayWithFriendsManager.Instance.IsAskingForPendingApprequests) {
      yield return null;
    }

    int cc = 0;
    string searchStrLower = searchStr == "" ? "" : searchStr.ToLower();

    scrollerEntries = new List<FriendsData.UIFriendData>();

    // Se rellenan el array con la informacion de datos, la cual será el origen para el scroller.

    //Process friends first
    List<soccer.friend_info> friendsList = PlayWithFriendsManager.Instance.GetFriendsList();
    if(friendsList == null) {
      friendsList = new List<soccer.friend_info>();
    }

    List<FacebookUser> invitableList = PlayWithFriendsManager.Instance.GetInvitableList();
    if(invitableList == null) {
      invitableList = new List<FacebookUser>();
    }

    int totFriends = friendsList.Count;
    int totInvitables = invitableList.Count;

    for(int i = 0; i < totFriends; i++) {
      friend_info item = friendsList[i];
      // Search is a case-insensitive substring match on the name, and an empty search keeps
      // everyone; GiftingManager then drops those not allowed in this mode.
      if(searchStr == "" || item.display_name.ToLower().Contains(searchStrLower)) {
        if(GiftingManager.Instance.IsFriendUserEnabledForGifting(item, requestingGift)) {
          FriendsData.UIFriendData uifriendData = new FriendsData.UIFriendData();
          uifriendData.friendInfo = item;
          scrollerEntries.Add(uifriendData);
        }
      }
    } 

    // Then FB invetables
    if(FriendsCategory == FriendsCategories.AllFriends) {
      for(int i = 0; i < totInvitables; i++) {
        FacebookUser item = invitableList[i];
        if(searchStr == "" || item.Name.ToLower().Contains(searchStr.ToLower())) {
          if(GiftingManager.Instance.IsFacebookUserEnabledForGifting(item, requestingGift)) {
            FriendsData.UIFriendData uifriendData = new FriendsData.UIFriendData();
            uifriendData.facebookUser = item;
            scrollerEntries.Add(uifriendData);
          }
        }
      }
    }

    SortScrollEntriesList(ref scrollerEntries);

    int totScrollerEntries = scrollerEntries.Count;

    int totSelected = 0;
    int selectLimit = ConfigurationManager.Instance.GetGeneralParameter("inviteFriendsLimit", 50);

    bool existsSomeFriendInteractable = false;

    // Reconstruimos el diccionario usado como checkbuttons del popup y lo que define si el item esta seleccionado o no, es una clase que permite paso por referencia (propiedad del lenguaje),
    // Es lo que realmente hay.

    friendInviteDictionary = new Dictionary<FriendsData.UIFriendData, boolWrap>();

    for(int i = 0; i < totScrollerEntries; i++) {
      FriendsData.UIFriendData friendData = scrollerEntries[i];

      // Game friends with an empty user_id are listed but get no map entry, so they cannot be
      // checked or sent to.
      bool interactable = true;
      if(friendData.friendInfo != null) {
        if(friendData.friendInfo.user_id == "") {
          interactable = false;
        } else{
          existsSomeFriendInteractable = true;
        }
      }

      if(friendData.facebookUser != null) {
        existsSomeFriendInteractable = true;
      }

      if(interactable) {
        bool checkActiveToAdd = false;
        // New ids are checked in sort order up to the limit while the limit flag is on, or all of
        // them once it is off. An id already in the saved map keeps its stored choice, which is
        // how checks survive a search refilter.
        if(!selectItemsWithLimit || (selectItemsWithLimit && totSelected + 1 <= selectLimit)) {
          checkActiveToAdd = true;
          totSelected++;
        }
        string friendUniqueId = GetFriendDataToUniqueId(friendData);
        if(!savedFriendInviteDictionary.ContainsKey(friendUniqueId)) {
          savedFriendInviteDictionary.Add(friendUniqueId,new boolWrap());
          savedFriendInviteDictionary[friendUniqueId].value = checkActiveToAdd;
        }
        friendInviteDictionary.Add(friendData, savedFriendInviteDictionary[friendUniqueId]);
      }
    }

    // With no selectable entry at all, the list is emptied so that the no-results message and the
    // Invite button show.
    if(!existsSomeFriendInteractable) {
      scrollerEntries.Clear();
      friendInviteDictionary.Clear();
      savedFriendInviteDictionary.Clear();
      totScrollerEntries = 0;
    }

    int totCouples = Mathf.CeilToInt(totScrollerEntries * 0.5f);

    //calc bgMain size:
    float yOffset = 250;
    // Panel height comes from the unfiltered friend and invitable counts, clamped between 6
    // entries and what fits on screen, then halved into rows. A screen of 1500 canvas units with
    // itemSize 100 and itemsSpace 20 fits 2*(int)(1000/120)=16 entries. With 9 friends that gives
    // 5 rows and a height of 250+500+80+2*itemsMargin.
    float panelScreenMargin = 250;
    int numMinFriends = 6;
    Vector3[] screenFourCornersArray = new Vector3[4];
    RectTransform screenRectTransform = GetComponent<RectTransform>();
    screenRectTransform.GetWorldCorners(screenFourCornersArray);
    float screenHeight = screenFourCornersArray[1].y - screenFourCornersArray[0].y; // Height of rect in canvas scale.
    // World corners include the root canvas scale, so heights are divided by it to get canvas
    // units.
    float scaleCoeff = UIRoot.Instance.GetComponent<RectTransform>().localScale.y;
    int howManyItemsMax = 2*(int)( (screenHeight/scaleCoeff - panelScreenMargin - yOffset)/(scrollerController.itemSize + scrollerController.itemsSpace));
    int totScrollerEntriesAux = Mathf.CeilToInt(0.5f * Mathf.Clamp(totInvitables + totFriends,numMinFriends,howManyItemsMax));
    float bgMainSizeHeight = yOffset + scrollerController.itemSize*totScrollerEntriesAux + scrollerController.itemsSpace*(totScrollerEntriesAux-1) + scrollerController.itemsMargin + scrollerController.itemsMargin;

    bgMain.sizeDelta = new Vector2(bgMain.sizeDelta.x,bgMainSizeHeight);


    //calc height of itemsParent viewPort
    Vector3[] fourCornersArray = new Vector3[4];
    RectTransform rectTransform = itemsParent.parent.GetComponent<RectTransform>();
    rectTransform.GetWorldCorners(fourCornersArray);
    float height = fourCornersArray[1].y - fourCornersArray[0].y; // Height of rect in canvas scale.

    //scaleCoeff set above

    howManyItemsOnScreen = (height/scaleCoeff) / (scrollerController.itemSize + scrollerController.itemsSpace);

    // A 600-unit viewport with itemSize 100 and itemsSpace 20 holds 5 rows, and the bar shows only
    // when there are more rows than that.
    bool scrollBarVisible = (int) (howManyItemsOnScreen) < totCouples;

    int howMany = totCouples;
    int howManyChild = scrollerController.ItemsPoolSize();

    // Visible rows plus five above and five below; 5 visible rows give a pool of 15.
    howManyItemsOnScroller = (int) howManyItemsOnScreen + scrollerPlus + scrollerPlus;

    //Init to center or adjust to up:
    if(totCouples >= numMinFriends*0.5f) {   
      // With at least three rows the offset centres the first row in the viewport; with fewer it
      // is based on the row count.
      scrollerController.offset = (int) ((height*0.5f/scaleCoeff) - ( 0.5f*scrollerController.itemSize + 0.5f*scrollerController.itemsSpace));
    } else {
      scrollerController.offset = (int) ((totCouples - 1) * 0.5f * ( scrollerController.itemSize + scrollerController.itemsSpace ));
    }

    //Fill Data Scroller DataProvider part!!!
    int tot = Mathf.Max(howManyItemsOnScroller, totCouples);

    int itemCount = 0;

    // Se cargan los hijos de snapping scroller, se detectan.

    for(int i = 0; i < tot;++i) {
      // Only the first poolsize iterations get an object: pooled children are reused and the rest
      // are created from the prefab. After every four objects, and before the last row, it waits a
      // frame so building does not freeze the UI.
      itemCount++;
      int ii = i;
      if(ii < howManyItemsOnScroller) {
        GameObject item;
        if( ii < howManyChild) {
          item = scrollerController.GetItemFromPool(ii, true);
          cc++;
        } else {
          item = (GameObject)Instantiate(FriendInviteCouplePrefab, scrollerController.transform.localPosition , Quaternion.identity);
          item.name = "item"+itemCount;
          item.transform.SetParent(itemsParent, false);
          RectTransform rect = item.GetComponent<RectTransform>();
          rect.anchoredPosition = default(Vector2);
          rect.localScale = Vector3.one;
          rect.sizeDelta = new Vector2(rect.sizeDelta.x,scrollerController.itemSize);
          cc++;
        }
      }

      //Wait x iterations to create whole list without freeze but slowly enough to be visible in iPad
      if(ii < (howMany - 1) && cc > 3) {
        yield return new WaitForEndOfFrame();
        cc = 0;
      }
    }

    // Walks pool indices from the top down to the row count, detaching each, so short lists keep
    // no spare rows.
    for(int i = howManyChild - 1; i >= howMany; --i) {
      scrollerController.DeattachChild(i);
    }

    noResultsGo.SetActive(howMany == 0);

    if(noResultsGo.activeSelf) {
      // The empty-list message appears when there is no data at all or no search; otherwise the
      // text reports that the search found no match.
      if(totInvitables + totFriends == 0 || searchStr == "") {
        tfNoResults.text = requestingGift ? LocalizationManager.Instance.GetLocaleString("gifting_request_empty"): LocalizationManager.Instance.GetLocaleString("gifting_send_empty");
      } else {
        tfNoResults.text = LocalizationManager.Instance.GetLocaleString("gifting_no_friends_found");
      }
    }

    //scrollbar
    RectTransform itemsParentRectTransform = scrollerController.GetComponent<RectTransform>();
    // Leaves room on the right for the scroll bar when it is shown.
    itemsParentRectTransform.offsetMax = new Vector2(scrollBarVisible ? -20 : -3, itemsParentRectTransform.offsetMax.y);

    //avoid concurrent state problems, wait until entering is finished:
    while(checkIfEnterFinished) {
      // The scroller is set up only after the popup has finished animating in.
      yield return new WaitForEndOfFrame();
    }

    fillingScroller = false;

    itemsParent.gameObject.SetActive(true);

    //Setup ScrollBar
   
    scrollBar.gameObject.SetActive(scrollBarVisible);
    scrollBar.transform.Find("Sliding Area/Handle").gameObject.SetActive(scrollBarVisible);

    // The drag range runs from row 0 to the last row that still fills the screen; 12 rows with 5
    // visible allow rows 0 to 7.
    scrollerController.Init(howMany, 0);
    if (itemCount > 0) {
      scrollerController.SetupMinMaxDragIdx(0f, Mathf.Max(0, totCouples - (int)howManyItemsOnScreen));
      scrollerController.SetScrollActualItemIdx(0);
    }
    scrollerController.snappingOn = true;
    scrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;

    CheckSelectAllStatus();

    if(selectItemsWithLimit) {
      // After the first capped fill the box is forced on and the limit flag cleared, so later
      // refills check new ids without the cap.
      selectAllCheck.IsOn = true;
      selectItemsWithLimit = false;
    }
  }

  /// <summary>
  /// A stopped coroutine never reaches its own cleanup, so this clears the filling flag and
  /// restores the scroller setting.
  /// </summary>
  private void StopFillScrollerCoroutine() {
    if(fillScrollerCoroutine != null) {
      StopCoroutine(fillScrollerCoroutine);
      fillScrollerCoroutine = null;
      fillingScroller = false;
      scrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;
    }
  }

  /// <summary>
  /// Begins closing: stops filling, records a dismiss when nothing was sent, and sets exiting so
  /// Update waits for the exit state before removal.
  /// </summary>
  private void ClosePopupInternal() {

    if (exiting) { return; }

    StopFillScrollerCoroutine();
    
    if(!wasSendedRequest && SoccerAnalyticsEvents.Instance != null) {
      SoccerAnalyticsEvents.Instance.OnUIIncentivizationPopupDismiss("send_gift");
    }

    exiting = true;
    anim.SetBool("entering", false);
  }

  // default methods

  void Awake() {
    // Loads the show counter and creates an empty map so handlers that read it before the first
    // fill find no entries.
    showCounter = PlayerPrefs.GetInt(k_count, 0);

    friendInviteDictionary = new Dictionary<FriendsData.UIFriendData, boolWrap>();
  }

  // Es necesario, como lo recargo cada vez que entro, tengo que asegurarme que entre dentro del popup antes de hacer comprobaciones.
  void Update() {
    // Polls the search text each frame, since typing may not raise the change signal, and keeps
    // the placeholder, clear button and lens in step with focus and text. It also detects the end
    // of the enter animation, spins the loading icon at 150 degrees per second of master time
    // while filling, and removes the panel once exiting reaches the exit state.
    if(searchInputField.text.Trim() != searchStr) {
      Signal_OnInputFieldChangeText(searchInputField.text);
    }
    
    removeSearchFocusGo.SetActive(searchStr != "");
    lensGO.SetActive(searchStr == "");

    if(searchInputField.isFocused) {
      if(searchStrSetToDefault) {
        tfSearch.text = "";
        searchStrSetToDefault = false;
        focusOnSearchGo.SetActive(true);
        btGiveFocusToInputSearch.gameObject.SetActive(false);
      }
    } else if(!searchStrSetToDefault) {
      tfSearch.text = LocalizationManager.Instance.GetLocaleString("friends_search");
      searchStrSetToDefault = true;
      focusOnSearchGo.SetActive(false);
      btGiveFocusToInputSearch.gameObject.SetActive(true);
    }

    if(checkIfEnterFinished && !exiting) {
      if(anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageEnterId) {
        if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1) {
          checkIfEnterFinished = false;
        }
      }
    }

    if(fillingScroller) {
      if(!loadingFillScroller.activeInHierarchy) {
        loadingFillScroller.SetActive(true);
      }
      loadingFillScroller.transform.Rotate(-Vector3.forward , TimeManager.Instance.MasterSource.DeltaTime*150, Space.World);
    } else {
      if(loadingFillScroller.activeInHierarchy) {
        loadingFillScroller.SetActive(false);
      }
    }

    if(exiting) {
      if(anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId) {
        UIRoot.Instance.RemoveSendGiftsPanel();
      }
    }
  }

  /// <summary>
  /// Controls whether FillScroller adds invitable users after game friends.
  /// </summary>
  public enum FriendsCategories {
    NONE = -1,
    Friends = 0,
    AllFriends = 1
  };

  /// <summary>
  /// Compared against the animator's fullPathHash in Update to detect the end of the enter
  /// animation and the exit state.
  /// </summary>
  static int pageEnterId = Animator.StringToHash("Base Layer.PopupEnter");
  static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

  /// <summary>
  /// Reference holder that lets both check maps share one flag per friend, so writing through
  /// either map updates the other.
  /// </summary>
  class boolWrap {
    public bool value;
  }
}
