/*
 * Runs the rewarded-video popup through its loading, unavailable, reward and thank-you screens.
 * Callers pick a screen with OnShow(state). Button signals and the back action start the exit
 * animation, and Update removes the panel through UIRoot once the animator returns to PopupStart.
 * Collecting the reward adds soft currency. The collected flag makes sure the amount is added only
 * once, whether it comes from the collect button, a forced removal or leaving the off-game menus.
 * Update also closes the thank-you screen after 8 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DALTETEC.Core;

public class UIWatchVideoPanel : MonoBehaviour 
{
    public enum States
    {
        LOADING,
        NEGATIVE,
        REWARD,
        THANKS_FOR_WATCH,
        NONE
    }

    public Text tfTitle;
    public GameObject loadingGo;
    public GameObject negativeGo;
    public GameObject rewardGo;
    public GameObject thanksGo;
    public Text tfLoading;
    public GameObject loadingIcon;
    public Text tfNegativeFeedback;
    public Text tfNegativeClose;
    public Text tfRewardDescr;
    public Text tfRewardPrizeDescr;
    public Text tfRewardWantMore;
    public Transform iconProductTransform;
    public Text tfWatchAnotherBtn;
    public Button watchAnotherBtn;
    public Text tfCollectBtn;
    public Button collectBtn;
    public Button rewardCloseBtn;
    public Animation rewardBtnIconAnimation;

    public GameObject thanksLoadingIcon;
    public GameObject collectFxPlaceholder;
    public ParticleSystem collectFxPrefab;
    private ParticleSystem collectFxParticleSystem;

    public Animator anim;
    private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
    private bool exiting;

    /// <summary>
    /// NONE means the popup is not on screen. OnShow plays the entry animation only from NONE or
    /// while exiting, so moving between screens of a visible popup does not replay it.
    /// </summary>
    private States State = States.NONE;
    private bool collected;
    private int rewardPrizeAmount;
    /// <summary>
    /// Holds the TimeManager.time at which the thank-you screen was shown. It is -1 when no timer
    /// is running.
    /// </summary>
    private float thanksTimer = -1f;

    public void OnShow(States state, int prizeAmount = 0)
    {
        if (state == States.LOADING)
        {
            loadingGo.SetActive(true);
            negativeGo.SetActive(false);
            rewardGo.SetActive(false);
            thanksGo.SetActive(false);
            
            tfTitle.text = LocalizationManager.Instance.GetLocaleString("video_ads_loading_title");
            tfLoading.text = LocalizationManager.Instance.GetLocaleString("video_ads_loading_looking");

            GameAudioManager.Instance.PlaySound("menu_panel");
        }
        else if (state == States.NEGATIVE)
        {   
            loadingGo.SetActive(false);
            negativeGo.SetActive(true);
            rewardGo.SetActive(false);
            thanksGo.SetActive(false);
            
            tfTitle.text = LocalizationManager.Instance.GetLocaleString("video_ads_not_available_title");
            tfNegativeFeedback.text = LocalizationManager.Instance.GetLocaleString("video_ads_not_available_text");
            tfNegativeClose.text = LocalizationManager.Instance.GetLocaleString("video_ads_not_available_close");

            GameAudioManager.Instance.PlaySound("menu_panel");
        }
        else if (state == States.REWARD)
        {
            // Not show any newsfeed while showing the reward panel
            UIManager.Instance.ActivePage.SendMessage("IgnoreNewsFeedUrgent", SendMessageOptions.DontRequireReceiver);

            rewardPrizeAmount = prizeAmount;
            collected = false;

            loadingGo.SetActive(false);
            negativeGo.SetActive(false);
            rewardGo.SetActive(true);
            thanksGo.SetActive(false);

            // Removes the prize icon left by an earlier reward showing, only the first child,
            // before a new one is created.
            if (iconProductTransform.childCount > 0)
            {
                DestroyImmediate(iconProductTransform.GetChild(0).gameObject);
            }
            
            tfTitle.text = LocalizationManager.Instance.GetLocaleString("video_ads_reward_title");
            tfRewardDescr.text = LocalizationManager.Instance.GetLocaleString("freecoins_reward_descr");
            tfRewardPrizeDescr.text = StringUtils.FormatGroupSeparator(rewardPrizeAmount) + " " + LocalizationManager.Instance.GetLocaleString("menu_cash");
            tfRewardWantMore.text = LocalizationManager.Instance.GetLocaleString("video_ads_more_text");
            GameObject prize = GameObject.Instantiate(Manager<UIData>.Get().softCurrencyIconGos[0]) as GameObject;
            prize.transform.SetParent(iconProductTransform);
            prize.transform.localPosition = Vector3.zero;
            prize.transform.localScale = Vector3.one;

            rewardBtnIconAnimation.enabled = true;
            // The icon animation is re-enabled and reset each time, because Update may have turned
            // it off while free coins were disabled.
            GameUtils.Reset(rewardBtnIconAnimation);
            
            // The collect button shows first. Watch another, close and want more appear only after
            // CollectCoroutine has waited.
            watchAnotherBtn.gameObject.SetActive(false);
            tfWatchAnotherBtn.text = LocalizationManager.Instance.GetLocaleString("video_ads_watch_another_button");
            
            collectBtn.gameObject.SetActive(true);
            tfCollectBtn.text = LocalizationManager.Instance.GetLocaleString("menu_collect");

            rewardCloseBtn.gameObject.SetActive(false);
            tfRewardWantMore.gameObject.SetActive(false);

            GameAudioManager.Instance.PlaySound("menu_congratulation_panel");
        }
        else if (state == States.THANKS_FOR_WATCH)
        {
            loadingGo.SetActive(false);
            negativeGo.SetActive(false);
            rewardGo.SetActive(false);
            thanksGo.SetActive(true);

            thanksTimer = TimeManager.time;
        }

        // exiting is cleared after this check, so showing again during the exit animation cancels
        // the exit and replays the entry.
        if (State == States.NONE || exiting)
        {
            anim.Play("PopupStart");
            anim.SetBool("entering", true);
        }

        exiting = false;
        State = state;
    }

    public void OnHide()
    {
        State = States.NONE;
    }

    public void OnNofityFreeCoinsFinishedSuccessfully()
    {
        if (State == States.LOADING)
        {
            // Back method
            UIRoot.Instance.RemoveWatchVideoPanel();
        }
    }

    /// <summary>
    /// On the reward screen, back means close once watch another is visible. Before that, back
    /// collects, so the reward cannot be skipped.
    /// </summary>
    protected void OnBackButtonAction()
    {
        if (State == States.LOADING)
        {
            Signal_OnCloseOnLoadingRelease();
        }
        else if (State == States.NEGATIVE)
        {
            Signal_OnCloseOnNegativeRelease();
        }
        else if (State == States.REWARD && watchAnotherBtn.gameObject.activeSelf)
        {
            Signal_OnCloseOnRewardRelease();
        }
        else if (State == States.REWARD && !watchAnotherBtn.gameObject.activeSelf)
        {
            Signal_OnCollectRelease();
        }
    }

    /// <summary>
    /// Grants an uncollected reward when the panel is removed from outside.
    /// </summary>
    private void OnForcedRemove()
    {
        if (State == States.REWARD && !collected)
        {
            collected = true;
            PlayerData.Instance.AddSoftCurrency(rewardPrizeAmount);
        }
    }

    public void Signal_OnCloseOnLoadingRelease()
    {
        if (exiting)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("menu_click");

        ClosePopupInternal();
    }

    public void Signal_OnCloseOnNegativeRelease()
    {
        if (exiting)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("menu_click");

        ClosePopupInternal();
    }

    public void Signal_OnCloseOnRewardRelease()
    {
        if (exiting)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("menu_click");

        ClosePopupInternal();
    }

    public void Signal_OnCollectRelease()
    {
        if (exiting)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("menu_button_collect");

        SoccerVideoAds.Instance.ResetPortraitOrientation();

        // Waits 0.7 seconds before the follow-up buttons appear, while the collect effect plays.
        StartCoroutine(CollectCoroutine(0.7f));
    }

    public void Signal_WatchAnotherRelease()
    {
        if (exiting)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click");

        SoccerVideoAds.Instance.PlayVideo(SoccerVideoAds.Placement.FreeCoins);
    }

    private IEnumerator CollectCoroutine(float delay)
    {
        if (collectFxParticleSystem == null)
        {
            // The effect is created once under its placeholder and reused on later collects.
            collectFxParticleSystem = Instantiate(collectFxPrefab);
            collectFxParticleSystem.transform.SetParent(collectFxPlaceholder.transform);
            collectFxParticleSystem.transform.localPosition = Vector3.zero;
            collectFxParticleSystem.transform.localRotation = Quaternion.identity;
        }
        collectFxParticleSystem.Play();

        collectBtn.gameObject.SetActive(false);
        // The currency is added and the interface refreshed only once per reward showing. The
        // effect and the button hiding happen on every call.
        if (!collected)
        {
            collected = true;
            PlayerData.Instance.AddSoftCurrency(rewardPrizeAmount);
            UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
        }

        yield return new WaitForSeconds(delay);

        watchAnotherBtn.gameObject.SetActive(true);
        rewardCloseBtn.gameObject.SetActive(true);
        tfRewardWantMore.gameObject.SetActive(true);
    }

    private void ClosePopupInternal()
    {
        if (exiting)
        {
            return;
        }

        exiting = true;
        anim.SetBool("entering", false);
    }

    void Awake()
    {}

    void Update()
    {
        // Normal behaviour applies only off-game and outside MatchMakingPage. Otherwise the else
        // branch settles any pending reward and removes the panel at once.
        if (!UIManager.Instance.ActivePageName.Equals("MatchMakingPage") && GameManager.Instance.IsOffgame)
        {
            if (loadingIcon.activeSelf)
            {
                UIRoot.loadingRotZ += (TimeManager.Instance.MasterSource.DeltaTime * 150f) % 360f;
                loadingIcon.transform.eulerAngles = new Vector3(0, 0, -UIRoot.loadingRotZ);
            }

            if (SoccerVideoAds.Instance != null && watchAnotherBtn.gameObject.activeSelf)
            {
                bool freeCoinsEnabled = SoccerVideoAds.Instance.VideoAdsFreeCoinsEnabled;
                // Keeps the watch-another icon animation in step with whether free-coin videos are
                // enabled right now.
                if (freeCoinsEnabled && !rewardBtnIconAnimation.enabled)
                {
                    rewardBtnIconAnimation.enabled = true;
                    GameUtils.Reset(rewardBtnIconAnimation);
                }
                else if (rewardBtnIconAnimation.enabled && !freeCoinsEnabled)
                {
                    GameUtils.Reset(rewardBtnIconAnimation);
                    rewardBtnIconAnimation.enabled = false;
                }
            }

            // Check wait timeout
            if (State == States.THANKS_FOR_WATCH && TimeManager.time - thanksTimer > 8)
            {
                UIRoot.loadingRotZ += (TimeManager.Instance.MasterSource.DeltaTime * 150f) % 360f;
                thanksLoadingIcon.transform.eulerAngles = new Vector3(0, 0, -UIRoot.loadingRotZ);

                // Back method
                UIRoot.Instance.RemoveWatchVideoPanel();
                thanksTimer = -1f;
            }

            if (exiting)
            {
                if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
                {
                    UIRoot.Instance.RemoveWatchVideoPanel();
                }
            }
        }
        // Special cases (tutorial completing + force "offline") and watchVideo panel...
        // We need to force the correct behaviour.
        else
        {
            if (State == States.REWARD && !collected)
            {
                collected = true;
                // This path adds the currency only for a positive amount, but it marks the reward
                // collected either way.
                if (rewardPrizeAmount > 0)
                    PlayerData.Instance.AddSoftCurrency(rewardPrizeAmount);
            }
            UIRoot.Instance.RemoveWatchVideoPanel();
        }
    }
}
