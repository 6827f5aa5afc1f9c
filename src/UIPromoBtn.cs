/*
 * Drives a promo button that shows a localized label, per-language content objects and an optional
 * countdown, all read from PromoManager config for the stored promo id. SetPromoId must come
 * before Setup, which picks the language and the texts; Update then refreshes the countdown about
 * once a second.
 */
using System.Collections.Generic;
using System;
using DALTETEC.Core;
using UnityEngine;
using UnityEngine.UI;

public class UIPromoBtn : MonoBehaviour, UIPromoBtnInterface
{
    public Text tfLabel;
    public Text tfTimerLabel;
    public Text tfTimer;
    public List<GameObject> languageContents;
    public ParticleSystem fxParticles;

    private float promoEndUpdateTimer = -1.0f;
    private bool hasCountdownTimerVisible = false;
    private string promoId;
    private string langId;

    public string GetPromoId()
    {
        return promoId;
    }

    public void SetPromoId(string value)
    {
        promoId = value;
    }

    public void Initialize()
    {
        // Resetting to -1 makes the next Update refresh the timer at once instead of waiting a
        // full second.
        promoEndUpdateTimer = -1.0f;
        if (tfTimer != null)
        {
            tfTimer.text = string.Empty;
        }
    }

    public void Setup()
    {
        hasCountdownTimerVisible = PromoManager.Instance.GetConfigData(promoId, "btn_countdown_visible") == "1";

        langId = LocalizationManager.Instance.CurrentLangId.ToLower();
        if (!LocalizationManager.Instance.LanguageIsDefined(langId, true))
        {
            // Falls back to the first two letters when the full id has no language defined; each
            // content object is then enabled when the id starts with its name.
            langId = langId.Substring(0, 2);
        }

        int len = languageContents.Count;
        for (int i = 0; i < len; ++i)
        {
            languageContents[i].SetActive(langId.StartsWith(languageContents[i].name));
        }

        tfLabel.text = PromoManager.Instance.GetConfigData(promoId, "btn_label_" + langId);
        tfTimerLabel.text = hasCountdownTimerVisible ? PromoManager.Instance.GetConfigData(promoId, "timeleft_" + langId) : string.Empty;
    }

    public void OnClick()
    {
    }

    void Update()
    {
        if (hasCountdownTimerVisible && tfTimer != null)
        {
            // Refreshes at most once per second of TimeManager.time. Elapsed seconds are
            // truncated, so 75.9 becomes 75 and a 0:01:15 timespan; a negative value clears both
            // the timer and its label.
            if (TimeManager.time - promoEndUpdateTimer > 1.0f)
            {
                promoEndUpdateTimer = TimeManager.time;

                float elapse = GameManager.Instance.GetPromoElapseTime();
                if (elapse >= 0)
                {
                    TimeSpan timespan = new TimeSpan(0, 0, (int)elapse);
                    tfTimer.text = GameManager.Instance.GetTimeString(timespan, true);
                }
                else
                {
                    tfTimer.text = string.Empty;
                    tfTimerLabel.text = string.Empty;
                }
            }
        }
    }

}
