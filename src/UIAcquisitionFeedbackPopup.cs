/*
 * Shows a reward or purchase result popup and credits currency when the reward is collected. Each
 * static Setup overload stores the title, the description and either item or currency details in
 * static fields, which the next OnShow reads to choose the icon, background and texts. Pressing
 * continue plays the collect effects, spawns coin or cash feedback based on the icon sprite's
 * name, credits the wallet once and schedules the close. Update then runs any extra callback and
 * removes the popup once the animator reaches the exit state. OnForcedRemove credits the wallet if
 * continue has not already done so.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DALTETEC.Core;

public class UIAcquisitionFeedbackPopup : MonoBehaviour
{
    public Text tfPurchaseCompleted;

    public Text tfAward;

    public Text tfPurchase;

    public Button continueBtn;

    public Text tfContinue;

    public Animator anim;

    public Image bgSquaredImage;

    public Image iconProduct;

    public GameObject raysRoot;

    public ParticleSystem itemParticles;

    public Color squaredBgColor;

    public Color itemSquaredBgColor;

    public GameObject collectFxPlaceholder;

    public ParticleSystem collectFxPrefab;

    private bool exiting = false;

    /// <summary>
    /// Static, so this data outlives popup instances and must be set by Setup before OnShow.
    /// </summary>
    private static string title;
    private static string descr;
    private static int amount;
    private static bool isHardCurrency;
    private static int productIdx;
    private static bool isSoftOrHardCurrency;
    /// <summary>
    /// Cleared after currency is credited, so the continue path and OnForcedRemove between them
    /// credit at most once per Setup.
    /// </summary>
    private static bool updateWallet;

    private ParticleSystem collectFxParticleSystem;

    /// <summary>
    /// Item overload: marks the popup as non-currency, so no wallet credit happens even though
    /// updateWallet is set.
    /// </summary>
    public static void Setup(string _title, string _descr, int _productIdx)
    {
        isSoftOrHardCurrency = false;
        title = _title;
        descr = _descr;
        updateWallet = true;
        productIdx = _productIdx;
    }

    /// <summary>
    /// Currency overload: _isGold selects hard currency, and _productIdx picks the icon prefab from
    /// the hard or soft currency icon list.
    /// </summary>
    public static void Setup(string _title, string _descr, int _amount, bool _isGold, int _productIdx, bool _updateWallet)
	{
		isSoftOrHardCurrency = true;
        title = _title;
        descr = _descr;
        amount = _amount;
        isHardCurrency = _isGold;
        productIdx = _productIdx;
        updateWallet = _updateWallet;
	}

	public void OnShow()
	{
        tfPurchaseCompleted.text = title;
        tfAward.text = descr;

        // DestroyImmediate removes the previous icon right away, so GetChild(0) later finds the
        // newly created one.
        if (iconProduct.transform.childCount > 0)
        {
            DestroyImmediate(iconProduct.transform.GetChild(0).gameObject);
        }
       
        if (isSoftOrHardCurrency)
        {
            itemParticles.gameObject.SetActive(false);
            raysRoot.SetActive(true);

            bgSquaredImage.color = squaredBgColor;
            // The amount with group separators, followed by the localized coins or cash word.
            tfPurchase.text = StringUtils.FormatGroupSeparator(amount) + " " + ((!isHardCurrency) ? LocalizationManager.Instance.GetLocaleString("menu_coins") : LocalizationManager.Instance.GetLocaleString("menu_cash"));

            // The currency icon is a prefab instance placed under iconProduct, so the image itself
            // is hidden.
            iconProduct.enabled = false;
            GameObject icon = (GameObject)Instantiate(isHardCurrency ? Manager<UIData>.Get().hardCurrencyIconGos[productIdx] : Manager<UIData>.Get().softCurrencyIconGos[productIdx]);
            icon.transform.SetParent(iconProduct.transform);
            icon.transform.localPosition = Vector3.zero;
            icon.transform.localScale = Vector3.one;
        }
        else
        {
            itemParticles.gameObject.SetActive(true);
            raysRoot.SetActive(false);
            bgSquaredImage.color = itemSquaredBgColor;

            iconProduct.enabled = true;
        }

        iconProduct.color = Color.white;
        // Sizes the icon to its sprite's pixel rect, which requires iconProduct to have a sprite.
        iconProduct.GetComponent<RectTransform>().sizeDelta = new Vector2(iconProduct.sprite.rect.width, iconProduct.sprite.rect.height);

        tfContinue.text = LocalizationManager.Instance.GetLocaleString("menu_collect");
        continueBtn.gameObject.SetActive(true);

        GameAudioManager.Instance.PlaySound("menu_congratulation_panel");
        GameAudioManager.Instance.PlaySound("menu_panel", 0.5f);

        anim.Play("PopupStart");
        anim.SetBool("entering", true);

        exiting = false;

	}

    /// <summary>
    /// Clears the particles on the shop scroller page when that page is the front popup.
    /// </summary>
    public void OnHide()
    {
        UIManager uim = UIManager.Instance;
        if (uim.FrontPopup != null)
        {
            if (uim.FrontPopup.name == "ShopScrollerPage")
            {
                uim.FrontPopup.GetComponent<UIShopScrollerPage>().ClearAllParticles();
            }
        }
    }

    protected void OnBackButtonAction()
	{
        Signal_OnContinueRelease();
	}

    /// <summary>
    /// Credits any pending currency when the popup is removed without continue being pressed.
    /// </summary>
    private void OnForcedRemove()
    {
        if (updateWallet && isSoftOrHardCurrency)
        {
            if (isHardCurrency)
            {
                PlayerData.Instance.AddHardCurrency(amount);
            }
            else
            {
                PlayerData.Instance.AddSoftCurrency(amount);
            }

            updateWallet = false;

            GameManager.CheckUserInfoUpdateDataDelayed();
        }
    }

    public void Signal_OnContinueRelease()
	{
        // The delayed close below sets exiting, so later presses are ignored.
        if (exiting) return;
        GameAudioManager.Instance.PlaySound("menu_button_collect");

        bool dailyRewardCollectFound = false;

        // The free-coins reward is recognised by comparing the title with its localized string; it
        // sends an analytics event and uses a slightly shorter close delay.
        if (SoccerAnalyticsEvents.Instance != null && title == LocalizationManager.Instance.GetLocaleString("freecoins_reward_title"))
        {
            SoccerAnalyticsEvents.Instance.OnUIFreeCoinsCollectClick(amount);

            dailyRewardCollectFound = true;
        }

        // The collect effect is created once per popup and then reused.
        if (collectFxParticleSystem == null)
        {
            collectFxParticleSystem = Instantiate(collectFxPrefab);
            collectFxParticleSystem.transform.SetParent(collectFxPlaceholder.transform);
            collectFxParticleSystem.transform.localPosition = Vector3.zero;
            collectFxParticleSystem.transform.localRotation = Quaternion.identity;
        }
        collectFxParticleSystem.Play();

        continueBtn.gameObject.SetActive(false);

        float delay = 1.4f;
        if (dailyRewardCollectFound)
        {
            delay = 1.3f;
        }

        StartCoroutine(ClosePopupInternalDelayed(delay));

        if (isSoftOrHardCurrency && !isHardCurrency)
        {
            // Expects the sprite name of the icon's Image to have an integer as its third
            // underscore-separated part; int.Parse throws otherwise. For example, a third part of
            // 3 spawns coins with 5 and cash with 3.
            Image img = iconProduct.transform.GetChild(0).GetComponentInChildren<Image>();
            UICoinsFeedback.Instance.CollectedColor(img);

            if (img != null && img.sprite.name.Contains("coins"))
            {
                string[] splittedName = img.sprite.name.Split('_');
                int index = int.Parse(splittedName[2]);
                UICoinsFeedback.Instance.SpawnCoins(index + 2, iconProduct.transform.position, 0.1f);
            }
        }
        else if (isSoftOrHardCurrency && isHardCurrency)
        {
            Image img = iconProduct.transform.GetChild(0).GetComponentInChildren<Image>();
            UICoinsFeedback.Instance.CollectedColor(img);
            if (img != null && img.sprite.name.Contains("cash"))
            {
                string[] splittedName = img.sprite.name.Split('_');
                int index = int.Parse(splittedName[2]);

                UICoinsFeedback.Instance.SpawnCash(index, iconProduct.transform.position, 0.1f);
            }
        }

        if (updateWallet && isSoftOrHardCurrency)
        {
            if (isHardCurrency)
            {
                PlayerData.Instance.AddHardCurrency(amount);
            }
            else
            {
                PlayerData.Instance.AddSoftCurrency(amount);
            }

            updateWallet = false;

            GameManager.CheckUserInfoUpdateDataDelayed();
        }

        // Tells every listener under UIManager to refresh; a missing receiver is not an error.
        UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
        UIShopPopup.buyingObject = false;
    }

    /// <summary>
    /// Sets exiting at once, before the delay, so input is blocked while the effects play.
    /// </summary>
    IEnumerator ClosePopupInternalDelayed(float delay)
    {
        exiting = true;
        yield return new WaitForSeconds(delay);
        anim.SetBool("entering", false);
    }

    void ClosePopupInternal()
	{
        if (exiting) return;

        exiting = true;
        anim.SetBool("entering", false);
    }

	/// <summary>
	/// Once the popup is closing and the animator is back at PopupStart, runs the extra callback
	/// once and removes the popup.
	/// </summary>
	void Update()
	{
        if (exiting)
		{
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
			{
                if (extracallback != null)
                {
                    extracallback();
                    extracallback = null;
                }

                UIRoot.Instance.RemoveAcquisitionFeedback();
            }
        }
	}

    Action extracallback = null;
    public void SetExtraCallback(Action callback)
    {
        extracallback = callback;
    }

    private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
}
