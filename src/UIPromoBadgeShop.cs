/*
 * Shows a shop promo badge driven by an Animator. Enter and exit triggers slide it in or out from
 * either side and lock both buy buttons. An animation event added at runtime to the idle clip
 * unlocks them again and runs a caller-supplied action. Callers fill in localized texts, a
 * countdown timer, and price, previous-price and discount labels for one product, and set the
 * action that Signal_OnButtonClick invokes. The two interface methods have empty bodies.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JalneLio;
using UnityEngine.UI;
using GameDTO;

public class UIPromoBadgeShop : MonoBehaviour, McPromoBadgeShopInterface {

	[Serializable]
	public struct PriceStruct {
		public Text tfPrice;
		public Text tfPrevPrice;
		public Text tfDiscount;
    }
	[SerializeField]
	private Animator animator;
	[SerializeField]
	private List<UIPromoBadgeShop.PriceStruct> Prices;
	[SerializeField]
    private List<GameObject> languageContents;
    [SerializeField]
    private List<UIData.TextToTranslate> additiveTextsToLocalize;
	[SerializeField]
	private Button btBadge;
	[SerializeField]
	private Button btGetNow;
	[SerializeField]
	private Text tfTimerLabel;
	[SerializeField]
	private Text tfTimer;

	private bool timerIsVisible = false;
	private float timeAtSetup;
	private double remainingTimeAtSetup;
	private float lastUpdateTime;
	private Action idleEnterAction;
	private Action buttonAction;

	private bool idleEnterAnimationEventWasAssigned = false;

    public bool IsInIdleState { get { return animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"); } }

	/// <summary>
	/// With advanceForward true the badge enters from the right and exits to the left. Both
	/// triggers lock the buttons, which unlock again through the idle event, ForceIdleState or
	/// SetButtonUnlockedState(true).
	/// </summary>
	public void TriggerEnterAnimation(bool advanceForward) {
		if (advanceForward) {
			animator.SetTrigger("EnterFromRight");
		} else {
			animator.SetTrigger("EnterFromLeft");
		}
		LockBuyButtons();
	}

	public void TriggerExitAnimation(bool advanceForward) {
		if (advanceForward) {
			animator.SetTrigger("ExitToLeft");
		} else {
			animator.SetTrigger("ExitToRight");
		}
		LockBuyButtons();
	}

	public void ForceIdleState() {
		animator.SetTrigger("ForceIdle");
		UnlockBuyButtons();
	}

    /// <summary>
    /// Returns the length of the first controller clip whose name contains "exit" in any case, or 0
    /// if there is none. If several clips match, the order of animationClips decides which one
    /// counts.
    /// </summary>
    public float ExitAnimationDuration {
		get {
			foreach (AnimationClip ac in animator.runtimeAnimatorController.animationClips) {
				if (ac.name.ToLowerInvariant().Contains("exit")) {
					return ac.length;
				}
			}
			return 0;
		}
	}

	/// <summary>
	/// The action is replaced on every call, but the event is attached at most once per instance.
	/// It goes at time 0 of the first clip whose name ends with "idle" (any case), and only if that
	/// clip has no events yet. The flag is set even when that clip already had events. It stays
	/// false when no idle clip exists, so later calls search again.
	/// </summary>
	public void SetupIdleEnterAnimationEvent(Action action) {
		idleEnterAction = action;

		if (idleEnterAnimationEventWasAssigned) {
			return;
		}

		foreach (AnimationClip ac in animator.runtimeAnimatorController.animationClips) {
            if (ac.name.EndsWith("idle", StringComparison.InvariantCultureIgnoreCase)) {
                AnimationEvent evt = new AnimationEvent();
                evt.time = 0;
                evt.functionName = "IdleEnterAnimationEvent";
                if (ac.events.Length == 0) {
				    ac.AddEvent(evt);
                }
				idleEnterAnimationEventWasAssigned = true;
				return;
			}
		}
	}

	public void IdleEnterAnimationEvent() {
		UnlockBuyButtons();
		if (idleEnterAction != null) {
			idleEnterAction ();
		}
	}

	/// <summary>
	/// If the full language id is not defined, it falls back to its first two letters, e.g. "pt-br"
	/// becomes "pt". Each language object stays active only when the id starts with that object's
	/// name.
	/// </summary>
	public void SetupLanguageContents() {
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
	/// Zero or less, and int.MaxValue or more, both hide the timer. For example, 90 shows it and
	/// records the native realtime now, so UpdateTimer can subtract elapsed seconds. Setting
	/// lastUpdateTime to -1 forces a text refresh on the next Update.
	/// </summary>
	public void SetupTimer(double remainingTime) {
		bool timerHasValue = (remainingTime < int.MaxValue);
		timerIsVisible = (remainingTime > 0 && timerHasValue);

		if (tfTimerLabel != null) {
			tfTimerLabel.gameObject.SetActive(timerIsVisible);
			tfTimerLabel.text = LocalizationManager.Instance.GetLocaleString("promo_timeleft");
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
      SetDiscountText(Prices[i].tfDiscount, productId);
    }
	}

	public void SetupButtonAction(Action action) {
		buttonAction = action;
	}

	public void SetButtonUnlockedState(bool value) {
		if (value) {
			UnlockBuyButtons();
		}
		else {
			LockBuyButtons();
		}
	}

	private static void SetPriceText(Text tfPrice, string productId) {
		if (tfPrice != null) {
			tfPrice.text = SoccerInApps.Instance.GetPriceString(productId);
		}
	}

	private static void SetDiscountText(Text tfDiscount, string productId) {
		if (tfDiscount == null) {
			return;
		}
		int discountPercentage = 0;
		ProductData productData = ConfigurationManager.Instance.GetProductInfo(productId);
		if (productData != null) {
			discountPercentage = productData.freePercentage;
		}
		tfDiscount.text = LocalizationManager.Instance.GetLocaleString("percentage_off").Replace("$", discountPercentage.ToString());
	}

	/// <summary>
	/// Derives the pre-discount price: a price of 3.99 with a 20% discount gives 3.99 × 100 / 80 =
	/// 4.9875, rounded to 5. The text is written only when a currency symbol is found. The label
	/// must be assigned.
	/// </summary>
	private static void SetPreviousPriceText(Text tfPrevPrice, string productId) {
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

	private void Update() {
		if (timerIsVisible && tfTimer != null) {
			UpdateTimer();
		}
	}

	private void OnApplicationPause(bool paused) {
		if (!paused && timerIsVisible) {
			lastUpdateTime = -1f;
		}
	}

	/// <summary>
	/// TimeManager.time limits refreshes to about two per second, while the remaining time comes
	/// from native realtime. For example, 90 seconds set up 30.4 seconds ago leaves 59.6, shown as
	/// 59 after truncation. Once the value goes negative, the timer stops and both texts are
	/// blanked, but their objects stay active.
	/// </summary>
	private void UpdateTimer() {
		if (TimeManager.time - lastUpdateTime > 0.5f) {
			lastUpdateTime = TimeManager.time;

			double timeLeft = remainingTimeAtSetup - (PluginsUtils.GetNativeRealtimeSinceStartup() - timeAtSetup);
			if (timeLeft >= 0) {
				TimeSpan remainingTimeSpan = new TimeSpan (0, 0, (int)timeLeft);
				tfTimer.text = GameManager.Instance.GetTimeString (remainingTimeSpan, true);
			} else {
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

	public void Signal_OnButtonClick() {
		if (buttonAction != null) {
			buttonAction ();
		}
	}

	private void LockBuyButtons() {
		btBadge.interactable = false;
		btGetNow.interactable = false;
	}

	private void UnlockBuyButtons() {
		btBadge.interactable = true;
		btGetNow.interactable = true;
	}
  
  void McPromoBadgeShopInterface.SetPromoGfx(UIPromoGfx promoGfx) {
  }

  void McPromoBadgeShopInterface.SetupCustomGfx() {
  }

}
