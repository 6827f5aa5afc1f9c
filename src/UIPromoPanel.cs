/*
 * Runs a promo popup panel whose texts, countdown and buy label come from PromoManager config
 * keyed by the promo id, with per-language content objects enabled by name. The promo id, and any
 * bundle id, are set before OnShow, which activates the object, fills the price and localized
 * texts and plays the enter animation. Closing only sets the exiting flag and the animator bool.
 * Update keeps the countdown ticking once a second and asks PromoManager to remove the panel, by
 * object name, once the animator reaches PopupStart.
 */
using System.Collections.Generic;
using System;
using DALTETEC.Core;
using UnityEngine;
using UnityEngine.UI;

public class UIPromoPanel : MonoBehaviour, UIPromoPanelInterface
{
    /// <summary>
    /// Static switch shared by all panels: when set, OnShow skips the sound and jumps to the end of
    /// PopupEnter; OnHide clears it.
    /// </summary>
    public static bool NoEnterAnim = false;
    private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

    public Text tfPrevPrice;
    public Text tfPrice;
    public Text tfTimerLabel;
    public Text tfTimer;
    public Text tfBuy;
    public Text tfBallAccuracy;
    public Text tfBallTime;
    public List<GameObject> languageContents;
    public ParticleSystem fxParticles;
    public Animator anim;

    private float promoEndUpdateTimer = -1.0f;
    private string promoId;
    private string bundleId;
    /// <summary>
    /// Stays -1 until OnBuyClick records the chosen button index.
    /// </summary>
    private int boughtItemIdx = -1;
    private string langId;
    private bool hasCountdownTimerVisible = false;
    private bool exiting;

    public void OnUnloadPromo()
    {
        DestroyImmediate(gameObject);
    }

    public string GetPromoId()
    {
        return promoId;
    }

    public void SetPromoId(string value)
    {
        promoId = value;
    }

    public string GetBundleId()
    {
        return bundleId;
    }

    public void SetBundleId(string value)
    {
        bundleId = value;
    }

    public bool IsActive()
    {
        return gameObject.activeSelf;
    }

    public int GetBoughtItemIdx()
    {
        return boughtItemIdx;
    }

    public void Initialize()
    {
    }

    private void SetupPriceStrings()
    {
        if (!String.IsNullOrEmpty(promoId))
        {
            string price = "66.6";
            double priceDouble = 66.6;
            tfPrice.text = price + "X";

            // The previous price is rebuilt from the current price and the configured discount
            // percentage, then rounded: a price of 30 with a discount of 25 gives 30 * 100 / 75 =
            // 40.
            double prevPrice = priceDouble * 100.0d / (100 - ConfigurationManager.Instance.GetPromoDiscountValue(promoId));
            prevPrice = System.Math.Round(prevPrice, 0);

            var currency = "X";
            if (!String.IsNullOrEmpty(currency))
            {
                tfPrevPrice.text = prevPrice + currency;
            }
        }

    }

    public void OnBuyClick(int btnIdx)
    {
        boughtItemIdx = btnIdx;

        // The button index selects the config key; for example, index 2 reads purchase_id_2.
        string productId = PromoManager.Instance.GetConfigData(promoId, "purchase_id_" + boughtItemIdx);
        if (!String.IsNullOrEmpty(productId))
        {
        }
    }

    public void OnShow()
    {
        if (fxParticles != null)
        {
            // Passes the panel's sibling index to the particle effect component, which must sit on
            // the same object as fxParticles.
            fxParticles.GetComponent<UIDisableFxForPanelOrPopup>().siblingIdx = transform.GetSiblingIndex();
        }

        gameObject.SetActive(true);

        SetupPriceStrings();

        hasCountdownTimerVisible = PromoManager.Instance.GetConfigData(promoId, "panel_countdown_visible") == "1";

        langId = LocalizationManager.Instance.CurrentLangId.ToLower();
        if (!LocalizationManager.Instance.LanguageIsDefined(langId, true))
        {
            langId = langId.Substring(0, 2);
        }

        int len = languageContents.Count;
        for (int i = 0; i < len; ++i)
        {
            languageContents[i].SetActive(langId.StartsWith(languageContents[i].name));
        }

        if (tfTimer != null)
        {
            tfTimer.text = string.Empty;
        }
        tfTimerLabel.text = hasCountdownTimerVisible ? PromoManager.Instance.GetConfigData(promoId, "timeleft_" + langId) : string.Empty;

        tfBuy.text = PromoManager.Instance.GetConfigData(promoId, "panel_buy_btn_label_" + langId);

        if (!NoEnterAnim)
        {
            GameAudioManager.Instance.PlaySound("menu_panel");
        }

        if (NoEnterAnim)
        {
            // Normalized time 1.0 starts PopupEnter at its final frame, so the panel appears
            // already open.
            anim.Play("PopupEnter", 0, 1.0f);
        }
        else
        {
            anim.Play("PopupStart");
        }

        anim.SetBool("entering", true);
        exiting = false;
    }

    public void OnHide()
    {
        NoEnterAnim = false;
        gameObject.SetActive(false);
    }

    private void ClosePopupInternal()
    {
        if (exiting) return;

        exiting = true;
        anim.SetBool("entering", false);
    }

    protected void OnBackButtonAction()
    {
        // Ignored once exiting, so back presses during the exit animation don't replay the click
        // sound.
        if (exiting) return;
        OnCloseClick();
    }

    public void OnCloseClick()
    {
        GameAudioManager.Instance.PlaySound("click");
        ClosePopupInternal();
    }

    void Update()
    {
        if (hasCountdownTimerVisible)
        {
            if (tfTimer != null)
            {
                // Same once-per-second countdown as the promo button: whole seconds by truncation,
                // and both texts are cleared when the elapsed time is negative.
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

        if (exiting)
        {
            // Exit detection uses the entry state's hash; removal goes through PromoManager, with
            // the GameObject's name as the key.
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {
                PromoManager.Instance.RemovePromoPanel(gameObject.name);
            }
        }
    }
}
