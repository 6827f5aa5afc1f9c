/*
 * Fills a promo panel for one promotion id. RefreshContents looks up the promotion's remaining
 * time and in-app product id, then sets localized texts, a countdown timer, price, previous-price
 * and discount labels, and any custom graphics. Setting prices also locks or unlocks all three
 * buttons according to whether the product is available. Button clicks pass the promotion id to
 * the actions given in SetupActions. SetPromotionId has to run first so that these lookups and
 * callbacks use a real id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JalneLio;
using UnityEngine.UI;
using GameDTO;

public class UIPromoGfx : MonoBehaviour {

  [Serializable]
  public struct PriceStruct {
    public Text tfPrice;
    public Text tfPrevPrice;
    public Text tfDiscount;
    /// <summary>
    /// When true, the discount shows as a bare percentage such as "20%" instead of the localized
    /// "percentage_off" string.
    /// </summary>
    public bool shortDiscrountText;
  }

  [SerializeField]
  private List<PriceStruct> Prices;
  [SerializeField]
  private List<GameObject> languageContents;
  [SerializeField]
  private List<UIData.TextToTranslate> additiveTextsToLocalize;
  [SerializeField]
  private Button btPromoArea;
  [SerializeField]
  private Button btGetNow;
  [SerializeField]
  private Button btClose;
  [SerializeField]
  private Text tfTimerLabel;
  [SerializeField]
  private Text tfTimer;
  [SerializeField]
  private McPromoCustomGfxAbstractBehaviour customGfx;

  private System.Action<string> actionPromoArea = null;
  private System.Action<string> actionGetNow = null;
  private System.Action<string> actionClose = null;
  private string promoId;
  private string langId;
  private bool timerIsVisible = false;
  private float timeAtSetup;
  private double remainingTimeAtSetup;
  private float lastUpdateTime;

  // Setups

  public void SetPromotionId (string promotionID) {
    // A null or empty id is ignored and the previous id is kept.
    if (!string.IsNullOrEmpty(promotionID)) {
      promoId = promotionID;
    }
  }

  public void RefreshContents() {
    SetupLanguageContents();
    SetupTimer(SoccerPromotions.Instance.GetBadgeRemainingTimeForPromo(promoId));
    SetupPrices(SoccerPromotions.Instance.GetInappProductIdForPromo(promoId));
    SetupCustomGfx();
  }

  // Helpers

  private void SetupLanguageContents() {
    // If the full id is not defined, only its first two letters are matched against the names of
    // the language objects.
    string langId = LocalizationManager.Instance.CurrentLangId.ToLower();
    if (!LocalizationManager.Instance.LanguageIsDefined(langId, true)) {
      langId = langId.Substring(0, 2);
    }
    foreach (GameObject tts in languageContents) {
      tts.SetActive(langId.StartsWith(tts.name));
    }
    foreach (UIData.TextToTranslate tt in additiveTextsToLocalize) {
      tt.tfText.text = LocalizationManager.Instance.GetLocaleString(tt.translationId); ;
    }
  }

  /// <summary>
  /// The timer is hidden for values of zero or less and for int.MaxValue or more. Otherwise the
  /// setup time is stored, and lastUpdateTime of -1 forces the first refresh at once.
  /// </summary>
  private void SetupTimer(double remainingTime) {
    bool timerHasValue = (remainingTime < int.MaxValue);
    timerIsVisible = (remainingTime > 0 && timerHasValue);

    if (tfTimerLabel != null) {
      tfTimerLabel.gameObject.SetActive(timerIsVisible);
      tfTimerLabel.text = LocalizationManager.Instance.GetLocaleString ("promo_timeleft");
    }

    if (tfTimer != null) {
      tfTimer.gameObject.SetActive(timerIsVisible);
      tfTimer.text = string.Empty;
    }

    if (timerIsVisible) {
      timeAtSetup = PluginsUtils.GetNativeRealtimeSinceStartup();
      remainingTimeAtSetup = remainingTime;
      lastUpdateTime = -1f;
    }
  }

  public void SetupPrices(string productId) {
    for (int i = 0; i < Prices.Count; i++) {
      SetPriceText(Prices[i].tfPrice, productId);
      SetPreviousPriceText(Prices[i].tfPrevPrice, productId);
      SetDiscountText(Prices[i].tfDiscount, productId, !Prices[i].shortDiscrountText);
    }
  }

  /// <summary>
  /// Each call sets the interactable state of all three buttons from product availability,
  /// overriding any earlier LockBuyButtons or UnlockBuyButtons. Because SetupPrices calls this once
  /// per price entry, the same result is reapplied for each entry.
  /// </summary>
  private void SetPriceText(Text tfPrice, string productId) {
    if (tfPrice != null) {
      tfPrice.text = SoccerInApps.Instance.GetPriceString(productId);
    }
    if (SoccerInApps.Instance.IsProductAvailable (productId)) {
      UnlockBuyButtons();
    } else {
      LockBuyButtons();
    }
  }

  private void SetDiscountText(Text tfDiscount, string productId, bool showFullText) {
    if (tfDiscount == null) {
      return;
    }
    int discountPercentage = 0;
    ProductData productData = ConfigurationManager.Instance.GetProductInfo(productId);
    if (productData != null) {
      discountPercentage = productData.freePercentage;
    }
    if (showFullText) {
      tfDiscount.text = LocalizationManager.Instance.GetLocaleString("percentage_off").Replace("$", discountPercentage.ToString());
    }
    else {
      tfDiscount.text = discountPercentage.ToString() + "%";
    }
  }

  /// <summary>
  /// Uses price × 100 / (100 − discount), rounded, so a 25% discount on 6 gives 8. The label is
  /// hidden when the discount is zero or less, and it must be assigned.
  /// </summary>
  private void SetPreviousPriceText(Text tfPrevPrice, string productId) {
    int discountPercentage = 0;
    ProductData productData = ConfigurationManager.Instance.GetProductInfo(productId);
    if (productData != null) {
      discountPercentage = productData.freePercentage;
    }
    if (discountPercentage <= 0) {
      tfPrevPrice.gameObject.SetActive(false);
      return;
    }

    tfPrevPrice.gameObject.SetActive(true);

    string priceString = SoccerInApps.Instance.GetPriceString(productId);
    string currencySymbol = InAppManager.GetCurrencySymbol(priceString);
    double price = SoccerInApps.Instance.GetLocalizedNumericPrice(productId);
    double prevPrice = price * 100.0 / (100 - discountPercentage);
    prevPrice = Math.Round(prevPrice);

    if (!string.IsNullOrEmpty(currencySymbol)) {
      if (InAppManager.CurrencySymbolComesBeforePrice(priceString)) {
        tfPrevPrice.text = currencySymbol + prevPrice;
      }
      else {
        tfPrevPrice.text = prevPrice + currencySymbol;
      }
    }
  }

  /// <summary>
  /// Each button is shown only when its action is non-null, but a null action leaves the stored
  /// action in place. A hidden button's earlier action therefore stays set.
  /// </summary>
  public void SetupActions(System.Action<string> actPromoArea, System.Action<string> actGetNow, System.Action<string> actClose) {
    if (btPromoArea != null) {
      btPromoArea.gameObject.SetActive(actPromoArea != null);
    }
    if (actPromoArea != null) {
      actionPromoArea = actPromoArea;
    }

    if (btGetNow != null) {
      btGetNow.gameObject.SetActive(actGetNow != null);
    }
    if (actGetNow != null) {
      actionGetNow = actGetNow;
    }

    if (btClose != null) {
      btClose.gameObject.SetActive(actClose != null);
    }
    if (actClose != null) {
      actionClose = actClose;
    }
  }

  /// <summary>
  /// Hides the previous close button and swaps in the new one, showing it only if a close action is
  /// stored. A listener is added on every call, so passing the same button twice registers the
  /// click handler twice.
  /// </summary>
  public void SetupCloseButton(Button newBtClose) {
    if (newBtClose == null) {
      return;
    }

    if (btClose != null) {
      btClose.gameObject.SetActive(false);
    }
    btClose = newBtClose;
    btClose.gameObject.SetActive(actionClose != null);
    btClose.onClick.AddListener(Signal_OnCloseClick);
  }

  /// <summary>
  /// Delegates to the assigned custom graphics behaviour, if there is one.
  /// </summary>
  public void SetupCustomGfx() {
    if (customGfx != null) {
      customGfx.SetupCustomGfx();
    }
  }

  private void Update() {
    if (timerIsVisible && tfTimer != null) {
      UpdateTimer();
    }
  }

  /// <summary>
  /// On resume, resets the gate so the next Update refreshes the countdown without waiting half a
  /// second.
  /// </summary>
  private void OnApplicationPause(bool paused) {
    if (!paused && timerIsVisible) {
      lastUpdateTime = -1f;
    }
  }

  /// <summary>
  /// Refreshes at most about every half second of TimeManager.time. For example, 300 seconds set up
  /// 100.7 seconds ago shows 199 seconds. A negative result stops the timer and blanks both texts.
  /// </summary>
  private void UpdateTimer() {
    if (TimeManager.time - lastUpdateTime > 0.5f) {
      lastUpdateTime = TimeManager.time;

           double timeLeft = remainingTimeAtSetup - (PluginsUtils.GetNativeRealtimeSinceStartup() - timeAtSetup);
          if (timeLeft >= 0) {
              TimeSpan remainingTimeSpan = new TimeSpan(0, 0, (int)timeLeft);
              tfTimer.text = GameManager.Instance.GetTimeString(remainingTimeSpan, true);
          }
          else {
              timerIsVisible = false;
              if (tfTimer != null) {
                  tfTimer.text = string.Empty;
              }
              if (tfTimerLabel != null) {
                  tfTimerLabel.text = string.Empty;
              }
          }
    }
  }

  public void Signal_OnPromoAreaClick() {
    if (actionPromoArea != null) {
      actionPromoArea(promoId);
    }
  }

  public void Signal_OnGetNowClick() {
    if (actionGetNow != null) {
      actionGetNow(promoId);
    }
  }

  public void Signal_OnCloseClick() {
    if (actionClose != null) {
      actionClose(promoId);
    }
  }

  // Public methods

  public void RefreshPrices() {
    // Does nothing until a promotion id has been set.
    if (string.IsNullOrEmpty(promoId)) {
      return;
    }
    SetupPrices(SoccerPromotions.Instance.GetInappProductIdForPromo(promoId));
  }

  /// <summary>
  /// Unassigned buttons are skipped. The close button is locked together with the buy buttons.
  /// </summary>
  public void LockBuyButtons() {
    if (btPromoArea != null) {
      btPromoArea.interactable = false;
    }
    if (btGetNow != null) {
      btGetNow.interactable = false;
    }
    if (btClose != null) {
      btClose.interactable = false;
    }
  }

  public void UnlockBuyButtons() {
    if (btPromoArea != null) {
      btPromoArea.interactable = true;
    }
    if (btGetNow != null) {
      btGetNow.interactable = true;
    }
    if (btClose != null) {
      btClose.interactable = true;
    }
  }

}
