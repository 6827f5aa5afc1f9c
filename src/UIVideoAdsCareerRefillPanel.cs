/*
 * Runs a popup that offers a rewarded video ad as a career refill. OnShow resets the texts and
 * buttons and plays the entry animation. The watch button starts a coroutine on GameManager that
 * requests the ad and polls flags set by the three ad callbacks, then swaps the play button for a
 * continue button on success. Closing clears the animator's "entering" flag, and Update removes
 * the panel once the base layer reaches the PopupStart state. A close without any watch attempt is
 * reported as a refusal.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using soccer;

public class UIVideoAdsCareerRefillPanel : MonoBehaviour {

    public Text tfTitle;
    public Text tfDescr;
    public GameObject playButton;
    public Text tfPlay;
    public GameObject continueButton;
    public Text tfContinue;
    public RectTransform waitingPanelIconLoadingPlaceholder;
    public RectTransform waitingPanelTextPlaceholder;
    public Animator anim;

    /// <summary>
    /// Full-path hash that Update compares with the current base-layer state to tell when the exit
    /// animation has ended.
    /// </summary>
    private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
    /// <summary>
    /// Set by ClosePopupInternal and cleared by OnShow; while true, close and watch presses are
    /// ignored.
    /// </summary>
    private bool exiting;
    /// <summary>
    /// Stays false only if the player never pressed watch; it decides whether closing reports a
    /// refusal.
    /// </summary>
    private bool hasSeenVideoAd;

    /// <summary>
    /// Non-null while an ad request is pending; both button handlers return early while it is set.
    /// </summary>
    private Coroutine watchVideoAdsForCareerRefillCoroutine;
    /// <summary>
    /// Written by the ad callbacks and polled by the coroutine: "received" ends the wait,
    /// "successfully" picks continue or retry.
    /// </summary>
    private bool videoAdsResponseReceived;
    private bool videoAdsResponseSuccessfully;

    public void OnShow() {
        tfTitle.text = LocalizationManager.Instance.GetLocaleString("video_ads_career_title");
        tfDescr.text = LocalizationManager.Instance.GetLocaleString("video_ads_career_info");
        tfPlay.text = LocalizationManager.Instance.GetLocaleString("video_ads_bt_confirm");
        tfContinue.text = LocalizationManager.Instance.GetLocaleString("menu_continue");

        playButton.SetActive(true);
        tfDescr.gameObject.SetActive(true);
        continueButton.SetActive(false);

        GameAudioManager.Instance.PlaySound("menu_panel", false);

        anim.Play("PopupStart");
        anim.SetBool("entering", true);

        exiting = false;

        // Reset on every showing so each popup reports refusal on its own.
        hasSeenVideoAd = false;

        SoccerAnalyticsEvents.Instance.OnVideoAdsPopupShown(SoccerVideoAds.Placement.CareerLife);
    }

    public void OnHide() {
        if (watchVideoAdsForCareerRefillCoroutine != null) {
            StopCoroutine(watchVideoAdsForCareerRefillCoroutine);
            watchVideoAdsForCareerRefillCoroutine = null;
        }

        UIRoot.Instance.RemoveWaitingPanel();
    }

    public void OnVideoAdsReward() {
        videoAdsResponseReceived = true;
        videoAdsResponseSuccessfully = true;
        hasSeenVideoAd = true;
    }

    /// <summary>
    /// Leaves the success flag false, so the coroutine restores the play button and the original
    /// description.
    /// </summary>
    public void OnVideoAdsNotAvailable() {
        videoAdsResponseReceived = true;

        playButton.SetActive(true);
        tfDescr.gameObject.SetActive(true);
        continueButton.SetActive(false);
    }

    public void OnVideoAdsSkipped() {
        videoAdsResponseReceived = true;

        playButton.SetActive(true);
        tfDescr.gameObject.SetActive(true);
        continueButton.SetActive(false);
    }

    protected void OnBackButtonAction() {
        if (!UIRoot.InputsEnabled) { return; }

        Signal_OnCloseRelease();
    }

    public void Signal_OnCloseRelease() {
        if (exiting) { return; }

        // Closing is refused while an ad request is still pending.
        if (watchVideoAdsForCareerRefillCoroutine != null) { return; }

        GameAudioManager.Instance.PlaySound("click", false);

        ClosePopupInternal();
    }

    public void Signal_OnWatchVideoRelease() {
        if (exiting) { return; }

        if (watchVideoAdsForCareerRefillCoroutine != null) { return; }

        GameAudioManager.Instance.PlaySound("click", false);

        tfDescr.gameObject.SetActive(false);
        playButton.SetActive(false);

        UIRoot.Instance.ShowWaitingPanel(LocalizationManager.Instance.GetLocaleString("feedback_please_wait"), true, 0f);

        // Marked at the press, so closing after a skipped or unavailable ad reports no refusal.
        hasSeenVideoAd = true;

        watchVideoAdsForCareerRefillCoroutine = GameManager.Instance.StartCoroutine(WatchVideoAdsForCareerRefillCoroutine());
    }

    private IEnumerator WatchVideoAdsForCareerRefillCoroutine() {
        float requestTime = PluginsUtils.GetNativeRealtimeSinceStartup();

        // Cleared before PlayVideo so a response from an earlier request cannot end this wait.
        videoAdsResponseReceived = false;
        videoAdsResponseSuccessfully = false;

        SoccerVideoAds.Instance.PlayVideo(SoccerVideoAds.Placement.CareerLife);

        bool waiting = true;

        while (waiting) {
            if (videoAdsResponseReceived) {
                waiting = false;
            }
            else {
                // After more than one second without a response, the waiting panel is shown again
                // if something hid it, along with hiding the description and play button.
                if (PluginsUtils.GetNativeRealtimeSinceStartup() - requestTime > 1 && !UIRoot.Instance.waitingPanelGo.activeSelf) {
                    tfDescr.gameObject.SetActive(false);
                    playButton.SetActive(false);
                    UIRoot.Instance.ShowWaitingPanel(LocalizationManager.Instance.GetLocaleString("feedback_please_wait"), true, 0f);
                }
            }

            yield return null;
        }

        UIRoot.Instance.RemoveWaitingPanel();

        // On success only continue is shown, with the reward text; otherwise play is shown again
        // with the original info text.
        playButton.SetActive(!videoAdsResponseSuccessfully);
        continueButton.SetActive(videoAdsResponseSuccessfully);

        tfDescr.gameObject.SetActive(true);
        tfDescr.text = videoAdsResponseSuccessfully ? LocalizationManager.Instance.GetLocaleString("ads_career_reward_feedback") : LocalizationManager.Instance.GetLocaleString("video_ads_career_info");

        // Cleared last, so the buttons accept input again only after the UI is restored.
        watchVideoAdsForCareerRefillCoroutine = null;
    }

    private void ClosePopupInternal() {
		if(exiting) {return;}
        exiting = true;

        anim.SetBool("entering", false);

        SoccerAnalyticsEvents.Instance.OnVideoAdsPopupDismissed();

        if (!hasSeenVideoAd) {
            SoccerVideoAds.Instance.OnCareerRefillVideoRefused();
        }
    }

    private void Update() {
        // Keeps UICareer3DPage.canTap false every frame while this panel exists.
        if (UICareer3DPage.canTap) {
            UICareer3DPage.canTap = false;
        }

        if (exiting) {
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId) {
                UIRoot.Instance.RemoveVideoAdsCareerRefillPanel();
            }
        }
    }
}
