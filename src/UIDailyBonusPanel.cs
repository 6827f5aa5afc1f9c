/*
 * Shows a currency reward popup and credits the reward to the player. The static Setup stores the
 * title, text, amount, currency type and icon index for every instance, and OnShow reads them to
 * fill the labels and icon and start the entry animation. Collecting, by button or back action,
 * calls the server, plays an effect, credits the player once and starts a delayed close. Update
 * then removes the panel when the animator reaches the tracked state, and OnForcedRemove credits
 * the reward if the panel goes away uncollected.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using GameDTO;
using GamePB;

public class UIDailyBonusPanel : MonoBehaviour
{
    public Text tfTitle;
    public Text tfDescr;
    public Text tfRewardDescr;
    public Button collectBtn;
    public Text tfCollect;
    public Animator anim;
    public Image iconProduct;
    public GameObject collectFxPlaceholder;
    public ParticleSystem collectFxPrefab;
    /// <summary>
    /// Set once closing starts; later collect presses return early and Update begins watching the
    /// animator state.
    /// </summary>
    private bool exiting;
    private GameObject prizeGo;
    /// <summary>
    /// Full-path hash compared in Update with the current state of animator layer 0.
    /// </summary>
    static private int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
    /// <summary>
    /// Static, so the values from Setup are shared by all instances and stay until the next Setup
    /// call.
    /// </summary>
    static private string title;
    static private string descr;
    static private int amount;
    static private bool isHardCurrency;
    static private int productIdx;
    private ParticleSystem collectFxParticleSystem;
    /// <summary>
    /// Cleared by OnShow; lets collect and forced removal credit the reward at most once per
    /// showing.
    /// </summary>
    private bool collected;

    static public void Setup(string _title, string _descr, int _amount, bool _isGold, int _productIdx)
    {
        title = _title;
        descr = _descr;
        amount = _amount;
        isHardCurrency = _isGold;
        productIdx = _productIdx;
    }

    public void OnShow()
    {
        tfTitle.text = title;
        tfDescr.text = descr;
        // Example: amount 50 with soft currency gives "50 " followed by the localized menu_coins
        // string.
        tfRewardDescr.text = amount.ToString() + " " + (isHardCurrency ? LocalizationManager.Instance.GetLocaleString("menu_cash") : LocalizationManager.Instance.GetLocaleString("menu_coins"));

        // DestroyImmediate removes the previous icon at once, before the new one is parented. Only
        // the first child is removed.
        if (iconProduct.transform.childCount > 0)
            DestroyImmediate(iconProduct.transform.GetChild(0).gameObject);
        // productIdx indexes the icon prefab list that matches the currency type, so it must be
        // within that list's range.
        GameObject go = (GameObject) Instantiate(isHardCurrency ? Manager<UIData>.Get().hardCurrencyIconGos[productIdx] : Manager<UIData>.Get().softCurrencyIconGos[productIdx]);
        go.transform.SetParent(iconProduct.transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        // The Image stops drawing itself, so only the instantiated icon shows; its sprite is still
        // assigned below.
        iconProduct.enabled = false;
        iconProduct.sprite = isHardCurrency ? Manager<UIData>.Get().hardCurrencyIcons[productIdx] : Manager<UIData>.Get().softCurrencyIcons[productIdx];

        tfCollect.text = LocalizationManager.Instance.GetLocaleString("menu_collect");
        collectBtn.gameObject.SetActive(true);
        collected = false;
        anim.Play("PopupStart");
        anim.SetBool("entering", true);
        exiting = false;
    }

    protected void OnBackButtonAction()
    {
        Signal_OnCollectRelease();
    }

    void OnForcedRemove()
    {
        // Player didn't collect but we still need to add the bonus
        if (!collected)
        {
            collected = true;
            if (isHardCurrency)
                PlayerData.Instance.AddHardCurrency(amount);
            else
                PlayerData.Instance.AddSoftCurrency(amount);
            GameManager.CheckUserInfoUpdateDataDelayed();
        }
    }
    
    public void Signal_OnCollectRelease()
    {
        if (exiting)
            return;
        ServerConnection.Instance.CollectDailyBonus();

        GameAudioManager.Instance.PlaySound("menu_button_collect");

        // The effect is created on the first collect and reused on later showings.
        if (collectFxParticleSystem == null)
        {
            collectFxParticleSystem = (ParticleSystem)Instantiate(collectFxPrefab);
            collectFxParticleSystem.transform.SetParent(collectFxPlaceholder.transform);
            collectFxParticleSystem.transform.localPosition = Vector3.zero;
            collectFxParticleSystem.transform.localRotation = Quaternion.identity;
        }
        collectFxParticleSystem.Play();
        collectBtn.gameObject.SetActive(false);

        // StartCoroutine runs the coroutine up to its first yield at once, so exiting is already
        // true when this returns and a repeated press is ignored.
        StartCoroutine(ClosePopupInternalDelayed(1.0f));

        if (!collected)
        {
            collected = true;
            if (isHardCurrency)
                PlayerData.Instance.AddHardCurrency(amount);
            else
                PlayerData.Instance.AddSoftCurrency(amount);
            GameManager.CheckUserInfoUpdateDataDelayed();
            
            // DontRequireReceiver keeps the broadcast from raising an error when nothing under
            // UIManager handles UpdateInterface.
            UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
        }
    }

    private IEnumerator ClosePopupInternalDelayed(float delay)
    {
        exiting = true;
        // WaitForSeconds counts scaled time, so with a time scale of zero the exit flag is never
        // cleared here.
        yield return new WaitForSeconds(delay);
        anim.SetBool("entering", false);

    }
    private void ClosePopupInternal()
    {
        if (exiting)
            return;

        exiting = true;
        anim.SetBool("entering", false);
    }

    void Update()
    {
        if (exiting)
        {
            // Checked every frame while exiting; removal and the feedback message follow once
            // layer 0 is in the tracked state.
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {
                UIRoot.Instance.RemoveDailyBonusPanel();
                UIRoot.Instance.ShowFeedbackMessage(LocalizationManager.Instance.GetLocaleString("daily_comeback_title"), LocalizationManager.Instance.GetLocaleString("daily_comeback_descr"), 0.58f);
            }
        }
    }
}
