/*
 * Runs one promo popup panel: OnShow activates it, fills prices, picks language content, localizes
 * texts, starts the countdown and plays the enter animation. Closing takes two steps:
 * ClosePopupInternal sets the exiting flag and clears the animator's entering bool, and Update
 * hides the object once the animator reaches the state hashed in pageExitId. While exiting, the
 * close and action handlers ignore input, and OnShow clears the flag. Button presses go to
 * callbacks with the offer id, and the countdown works as in McPromoBtn.
 */
using System;
using System.Collections.Generic;
using soccer;
using UnityEngine;
using UnityEngine.UI;

public class McPromoPanel : MonoBehaviour, McPromoPanelInterface
{
	/// <summary>
	/// When set, OnShow jumps to the end of PopupEnter and skips the panel sound; OnHide clears it
	/// again, so it affects one showing only.
	/// </summary>
	public static bool NoEnterAnim = false;
	private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

	public Text tfTimerLabel;
	public Text tfTimer;
	public List<GameObject> languageContents;

	public ParticleSystem fxParticles;

	public List<UIData.TextToTranslate> additiveTextsToLocalize;
	public List<PriceStruct> Prices;

	public Animator anim;

	private bool timerVisible;

	/// <summary>
	/// Set from the start of a close until the next OnShow; while set, repeated close requests and
	/// clicks do nothing.
	/// </summary>
	private bool exiting;

	private string promoSystemId;
	private string offerId;
	private Action<string, int> actionBtnCallback;
	private Action<string> exitBtnCallback;
	private string langId;
	private float timerUpdateTime = -1f;


	double remainingTime = -1;
    float remainingTimeStartTime = -1;

	public void SetPromoSystemId(string promoSystemId)
	{
		this.promoSystemId = promoSystemId;
	}

	public void SetOfferId(string offerId)
	{
		this.offerId = offerId;
	}

	public string GetOfferId()
	{
		return offerId;
	}

	public void SetActionBtnCallback(Action<string, int> actionBtnCallback)
	{
		this.actionBtnCallback = actionBtnCallback;
	}

	public void SetExitBtnCallback(Action<string> exitBtnCallback)
	{
		this.exitBtnCallback = exitBtnCallback;
	}

	public bool IsActive()
	{
		return gameObject.activeInHierarchy;
	}

	public void OnUnloadBundle()
	{
		DestroyImmediate(gameObject);
	}

	public void OnOfferDeactivated()
	{
		if (exiting)
		{
			return;
		}

		ClosePopupInternal();
	}

	public void ClosePanel()
	{
		if (exiting)
		{
			return;
		}

		ClosePopupInternal();
	}

    void McPromoPanelInterface.SetPromoGfx(UIPromoGfx promoGfx)
    {
    }

	void SetupPriceStrings()
	{
		// Every price entry shows the same product, the in-app product resolved from offerId;
		// nothing is written when the configuration has no product info for it.
		for (int i = 0, n = Prices.Count; i < n; i++)
		{
			PriceStruct priceStruct = Prices[i];
			Text pLabel = priceStruct.tfPrice;
			Text pnLabel = priceStruct.tfPrevPrice;
			Text pDiscount = priceStruct.tfDiscount;
            string inappId = SoccerPromotions.Instance.GetInappProductIdForPromo(offerId);
			ProductData pData = ConfigurationManager.Instance.GetProductInfo(inappId);
			if (pData != null)
			{
				string priceText = SoccerInApps.Instance.GetPriceString(inappId);
				if (pLabel != null)
				{
					pLabel.text = priceText;
				}
				if (pnLabel != null)
				{
					int perc = pData.freePercentage;
					double price = SoccerInApps.Instance.GetLocalizedNumericPrice(inappId);
					// The previous price undoes the discount: price 4.99 with freePercentage 50
					// gives 9.98, which rounding to whole units with MidpointRounding.ToEven turns
					// into 10.
					double previousPrice = ((price * 100) / (100 - perc));
                    previousPrice = Math.Round(previousPrice, 0, MidpointRounding.ToEven);
					string symbol = JalneLio.InAppManager.GetCurrencySymbol(priceText);
					// The old price is written only when a currency symbol is found, and the
					// symbol goes on the same side as in the store price text.
					if (!string.IsNullOrEmpty(symbol))
					{
						if (JalneLio.InAppManager.CurrencySymbolComesBeforePrice(priceText))
						{
							pnLabel.text = symbol + previousPrice;
						}
						else
						{
							pnLabel.text = previousPrice + symbol;
						}
					}
				}

				if (pDiscount != null)
				{
					// Every "$" in the localized text is replaced by the percentage.
					pDiscount.text = LocalizationManager.Instance.GetLocaleString("percentage_off").Replace("$", pData.freePercentage.ToString());
				}
			}
		}
	}

	public virtual void OnShow()
	{
		// The panel has no child (not instantiated)
		// so we don't want to show it yet.
		if (transform.childCount == 0)
		{
			return;
		}
        
		if (fxParticles != null)
		{
			// Adjusts the particles of the promo panel siblings
			fxParticles.GetComponent<UIDisableFxForPanelOrPopup>().siblingIdx = transform.GetSiblingIndex();
		}

		gameObject.SetActive(true);

		SetupPriceStrings();

		// Looks for an exact match of the language and server id
		langId = LocalizationManager.Instance.CurrentLangId.ToLower();

		// If there's no exact match, it truncates the language code to 2 chars and
		// tries that for a close match
		if (!LocalizationManager.Instance.LanguageIsDefined(langId))
		{
			langId = langId.Substring(0, 2);
		}

		for (int i = 0, n = languageContents.Count; i < n; i++)
		{
			languageContents[i].SetActive(langId.StartsWith(languageContents[i].name));
		}

		SetupTimer();
        
        for (int i = 0, n = additiveTextsToLocalize.Count; i < n; ++i)
        {
            additiveTextsToLocalize[i].tfText.text = LocalizationManager.Instance.GetLocaleString(additiveTextsToLocalize[i].translationId);
        }

		if (!NoEnterAnim)
		{
			GameAudioManager.Instance.PlaySound("menu_panel");
		}

		// Playing PopupEnter on layer 0 at normalized time 1 starts at the end of the entry, so
		// the panel appears already entered.
		if (NoEnterAnim)
		{
			anim.Play("PopupEnter", 0, 1);
		}
		else
		{
			anim.Play("PopupStart");
		}

		// ClosePopupInternal reverses this pair by setting exiting and clearing entering.
		anim.SetBool("entering", true);
		exiting = false;
    }

	public void OnClose()
	{
		ClosePopupInternal();
	}
    
    public void OnHide()
    {
		NoEnterAnim = false;
		gameObject.SetActive(false);
    }

	private void SetupTimer()
	{
		if (tfTimerLabel != null)
		{
			tfTimerLabel.text = LocalizationManager.Instance.GetLocaleString("promo_timeleft");
		}

		if (tfTimer != null)
		{
			tfTimer.text = string.Empty;
		}

		// Unlike McPromoBtn, the remaining time here is looked up by offer id alone.
		timerVisible = SoccerPromotions.Instance.GetBadgeHasVisibleTimerForPromo(promoSystemId, offerId);
		if (tfTimer != null)
		{
			tfTimer.gameObject.SetActive(timerVisible);
		}
		if (tfTimerLabel != null)
		{
			tfTimerLabel.gameObject.SetActive(timerVisible);
		}
        
		if (timerVisible)
		{
			remainingTimeStartTime = PluginsUtils.GetNativeRealtimeSinceStartup();
			remainingTime = SoccerPromotions.Instance.GetBadgeRemainingTimeForPromo(offerId) * 0.001f;
		}

		// Resets the throttle so the next Update writes the text immediately.
		timerUpdateTime = -1f;
	}

	private void ClosePopupInternal()
	{
		if (exiting)
        {
            return;
        }

		exiting = true;
		// Clearing entering lets the animator leave the popup; Update completes the close when it
		// reaches the state at pageExitId.
		anim.SetBool("entering", false);
	}

	protected void OnBackButtonAction()
	{
		if (exiting)
        {
            return;
        }

		OnCloseClick();
	}

	public void OnCloseClick()
	{
		if (exiting)
        {
            return;
        }

		if (!UIRoot.IsInputValid)
        {
            return;
        }

		GameAudioManager.Instance.PlaySound("click");

		// The click only notifies the owner; the panel stays open until ClosePanel, OnClose or
		// OnOfferDeactivated starts the exit.
		if (exitBtnCallback != null)
        {
            exitBtnCallback(offerId);
        }
	}

	public void OnBtnClick(int btnIdx)
	{
		if (exiting)
		{
			return;
		}

		if (!UIRoot.inputsEnabled)
		{
			return;
		}

		if (!UIRoot.IsInputValid)
		{
			return;
		}

		// Action buttons do nothing until the timed bags tutorial is done, as in
		// McPromoBtn.OnClick.
		if (!Manager<TutorialManager>.Get().GetStateDone(typeof(OpenTimedBagsTutorial)))
		{
			return;
		}

		if (actionBtnCallback != null)
        {
            actionBtnCallback(offerId, btnIdx);
        }
	}
	
	void OnApplicationPause(bool paused)
	{
		if (!paused)
		{
			// On resume the countdown is rebuilt from the promotion data with a fresh start time.
			SetupTimer();
		}
	}

	void Update()
	{
		if (timerVisible && tfTimer != null)
		{
			if (TimeManager.time - timerUpdateTime > 0.5f)
			{
				timerUpdateTime = TimeManager.time;

                double timer = remainingTime - (PluginsUtils.GetNativeRealtimeSinceStartup() - remainingTimeStartTime);
                if (timer >= 0 && timer < int.MaxValue)
                {
                    TimeSpan ts = new TimeSpan(0, 0, (int)timer);
                    tfTimer.text = GameManager.Instance.GetTimeString(ts);
                }
                else
                {
                    // On expiry the texts are cleared but the timer objects stay active, whereas
                    // McPromoBtn hides them.
                    timerVisible = false;
                    tfTimer.text = string.Empty;
                    if (tfTimerLabel != null)
                    {
                        tfTimerLabel.text = string.Empty;
                    }
                }
			}
		}

		if (exiting)
		{
			// Polled every frame while exiting; the panel is deactivated once layer 0 is in the
			// PopupStart state of Base Layer.
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
			{
				OnHide();
			}
		}
	}

	[Serializable]
	public struct PriceStruct
	{
		public Text tfPrice;
		public Text tfPrevPrice;
		public Text tfDiscount;
	}
}
