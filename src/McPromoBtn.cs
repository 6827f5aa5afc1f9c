/*
 * Drives one promo button: a caller configures it through the setters, then Setup picks the
 * language content, localizes texts and starts the countdown. The countdown keeps a remaining time
 * and the realtime at which it was read, and Update subtracts the time passed since then,
 * refreshing the text every half second. On expiry the timer is hidden and the label moves down.
 * OnEnable and resuming from pause re-read the time from SoccerPromotions. Clicks reach the
 * callback with the offer id only when the button is enabled and the input and tutorial checks
 * pass.
 */
using System;
using System.Collections.Generic;
using soccer;
using UnityEngine;
using UnityEngine.UI;

public class McPromoBtn : MonoBehaviour, McPromoBtnInterface
{
	private string clickSndName = "click";

	public UIPromoBadgeController.BadgeType badgeType;
	public Text tfLabel;
	public Text tfTimerLabel;
	public Text tfTimer;
	public List<GameObject> languageContents;

	public ParticleSystem fxParticles;

    public List<UIData.TextToTranslate> additiveTextsToLocalize;
    
    private string promoSystemId;
    private string offerId;

    private bool isEnabled = false;
    private Action<string> clickCallback;
	private Transform transformForSiblingIndex;
	/// <summary>
	/// -1 makes the next Update refresh the text at once, since the elapsed check then exceeds 0.5.
	/// </summary>
	private float timerUpdateTime = -1f;

	bool timerVisible;
	double remainingTime = -1;
	float remainingTimeStartTime = -1;

    private Vector2 labelPos;

	private void SetupTimer()
	{
		bool visible = SoccerPromotions.Instance.GetBadgeHasVisibleTimerForPromo(promoSystemId, offerId);
		// The value is scaled by 0.001 into the seconds that Update hands to TimeSpan, so 90000
		// becomes 90.
		double remTime = SoccerPromotions.Instance.GetBadgeRemainingTimeForPromo(promoSystemId, offerId) * 0.001f;

		timerUpdateTime = -1f;
		timerVisible = visible;
		tfTimer.gameObject.SetActive(timerVisible);
		if (tfTimerLabel != null)
		{
			tfTimerLabel.gameObject.SetActive(timerVisible);
		}

		if (timerVisible)
		{
			// Paired with remainingTime: Update subtracts the realtime passed since this moment
			// rather than counting down frame by frame.
			remainingTimeStartTime = PluginsUtils.GetNativeRealtimeSinceStartup();
			remainingTime = remTime;
		}

		SetLabelLayout();
	}

	private void SetLabelLayout()
	{
		if (tfLabel != null)
		{
			// Without a timer the label sits 10 units below the position saved in Awake, taking
			// the space the timer used.
			tfLabel.GetComponent<RectTransform>().anchoredPosition = timerVisible ? labelPos : labelPos - new Vector2(0,10);
		}
	}

	public void SetBadgeType(global::UIPromoBadgeController.BadgeType badgeType)
	{
		this.badgeType = badgeType;
	}

	public void SetPromoSystemId(string promoSystemId)
	{
		this.promoSystemId = promoSystemId;
	}

	public string GetPromoSystemId()
	{
		return promoSystemId;
	}

	public void SetOfferId(string offerId)
	{
		this.offerId = offerId;
	}

	public string GetOfferId()
	{
		return offerId;
	}

	public void SetClickCallback(Action<string> clickCallback)
	{
		this.clickCallback = clickCallback;
	}

	public void SetClickSoundName(string clickSndName)
	{
		this.clickSndName = clickSndName;
	}

	public void SetTransformForSiblingIndex(Transform transformForSiblingIndex)
	{
		this.transformForSiblingIndex = transformForSiblingIndex;
	}

	public void Setup()
	{
		// transformForSiblingIndex must be set before Setup when fxParticles is assigned, because
		// its sibling index is read here.
		if (fxParticles != null)
		{
			// Adjusts the particles of the promo panel siblings
			fxParticles.GetComponent<UIDisableFxForPanelOrPopup>().siblingIdx = transformForSiblingIndex.GetSiblingIndex();
		}

		// Looks for an exact match of the language and server id
		string langId = LocalizationManager.Instance.CurrentLangId.ToLower();

		// If there's no exact match, it truncates the language code to 2 chars and
        // tries that for a close match
		if (!LocalizationManager.Instance.LanguageIsDefined(langId))
		{
			// For example, an undefined "pt-br" falls back to "pt".
			langId = langId.Substring(0, 2);
		}

		for (int i = 0, n = languageContents.Count; i < n; i++)
		{
			// Each child whose name is a prefix of langId is shown and every other one hidden, so
			// a child named "pt" shows for both "pt" and "pt-br".
			languageContents[i].SetActive(langId.StartsWith(languageContents[i].name));
		}

		if (tfTimerLabel != null)
		{
			tfTimerLabel.text = LocalizationManager.Instance.GetLocaleString("promo_timeleft");
		}
		SetupTimer();
        
        for (int i = 0, n = additiveTextsToLocalize.Count; i < n; ++i)
        {
            additiveTextsToLocalize[i].tfText.text = LocalizationManager.Instance.GetLocaleString(additiveTextsToLocalize[i].translationId);
        }
    }

    public void SetEnabled(bool value)
    {
        isEnabled = value;
    }

    public bool IsActive()
    {
        return gameObject.activeInHierarchy;
    }

    public void OnUnloadBundle()
    {
        DestroyImmediate(gameObject);
    }

    public void OnClick()
    {
        // Clicks are dropped silently until SetEnabled(true), while UI input is blocked or
        // invalid, and until the timed bags tutorial is done.
        if (!isEnabled)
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

		if (!Manager<TutorialManager>.Get().GetStateDone(typeof(OpenTimedBagsTutorial)))
		{
			return;
		}

        // An empty name set through SetClickSoundName turns the click sound off.
        if (clickSndName.Length > 0)
        {
            GameAudioManager.Instance.PlaySound(clickSndName);
        }

        if (clickCallback != null)
        {
            clickCallback(offerId);
        }
    }
	
	void OnApplicationPause(bool paused)
	{
		// On resume the remaining time is read again from the promotion data and the start time is
		// reset.
		if (!paused)
		{
			SetupTimer();
		}
	}

	void OnEnable()
	{
		SetupTimer();
	}

	void Awake()
	{
		if (tfLabel != null)
		{
			labelPos = tfLabel.transform.localPosition;
		}
	}

	void Update()
	{
		if (timerVisible && tfTimer != null)
		{
			// Refreshes at most twice per second of TimeManager.time.
			if (TimeManager.time - timerUpdateTime > 0.5f)
			{
				timerUpdateTime = TimeManager.time;
				double timer = remainingTime - (PluginsUtils.GetNativeRealtimeSinceStartup() - remainingTimeStartTime);
				// For example, remainingTime 90 read 30.4 s ago gives 59.6, shown as 59 seconds; a
				// negative or too large value ends the display instead.
				if (timer >= 0 && timer < int.MaxValue)
				{
					TimeSpan ts = new TimeSpan(0, 0, (int)timer);
					tfTimer.text = GameManager.Instance.GetTimeString(ts);
				}
				else
				{
					timerVisible = false;
					tfTimer.gameObject.SetActive(false);
					if (tfTimerLabel != null)
					{
						tfTimerLabel.text = string.Empty;
					}
					SetLabelLayout();
				}
			}
		}
	}
}
