/*
 * Drives the 3D career map: it loads the stadium and stage scenes, shows and hides them, and plays
 * the post-match progress animation. Loading goes through the frame delayer when one is assigned,
 * otherwise through a wait on asset bundle downloads, and both routes end in
 * Career3DPage.ShowCareer. The progress animation is a chain of steps (First to Fourth) linked by
 * events from the stadium and stage handlers, and it ends in EndShowProgress.
 * progressAnimationData carries the state of the running animation and is null when none is
 * running. The fake and current visualized chapter fields decide which chapter the UI reports
 * while the camera moves between stadiums. Stadium weather and connection loss are handled here
 * too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Soccer;
using Soccer.Lighting;
using UnityEngine;

/// <summary>
/// Singleton through Manager&lt;T&gt;. It registers as a connection listener in Start, so a
/// connection lost outside a requested disconnect can tear the career down.
/// </summary>
public class Career3DManager : Manager<Career3DManager>, IConnectionStateListener {
    /// <summary>
    /// Read only in Awake; when true, both handlers prewarm before the first load.
    /// </summary>
    private static readonly bool PREWARM = false;
    public QuantizedDragMovementHandler quantizedDragMovementHandler;

    public Career3DStadiumHandler career3DStadiumHandler;

    public Career3DStageHandler career3DStageHandler;

    public QuantizedDragMovementFollower career3DCamera;

    public Canvas playerLabelCanvas;
    public UIPlayerLabel uiPlayerLabel;

    public FrameDelayer frameDelayer;

    private CanvasGroup playerLabelCanvasGroup;

    private ProgressAnimationData progressAnimationData;

    /// <summary>
    /// The chapter whose stadium the stadium handler last reported as centered; it is written only
    /// by Career3DStadiumHandler_OnCenterStadiumChanged.
    /// </summary>
    private int? currentVisualizedChapter;

    /// <summary>
    /// While set, this overrides currentVisualizedChapter in GetCurrentVisualizedChapter so the UI
    /// shows the chapter a progress animation is moving to; EndShowProgress clears it.
    /// </summary>
    private int? fakeVisualizedChapter;
    /// <summary>
    /// Computed in AnimateProgressSecond and applied later by SetFakeVisualizedChapterValue.
    /// </summary>
    private int? newValueForFakeVisualizedChapter;

    /// <summary>
    /// Holds a chapter id, not a stage id. OnShowCareer and UpdateStadiums use it to choose which
    /// stadium to show, and EndCareer clears it.
    /// </summary>
    private int? stageToShow;

    /// <summary>
    /// When true and a progress animation exists, SetupPlayerLabel puts the label on the stage the
    /// player stood on before the win rather than on the current stage.
    /// </summary>
    private bool playerLabelAnimationCount;

    /// <summary>
    /// StartCareer defers loading while this is false.
    /// </summary>
    private bool hasFocus = true;

    /// <summary>
    /// While true, the label move and fade coroutines stop advancing time; ShowLinkPrizePopup sets
    /// it and OnLinkPrizePopupClosed clears it.
    /// </summary>
    private bool coroutinePaused;

    public event EventHandler<OnPlayerLabelSettedEventArgs> OnPlayerLabelSetted;
    public event EventHandler<OnCurrentVisualizedChapterChangedEventArgs> OnCurrentVisualizedChapterChanged;

    /// <summary>
    /// Set as soon as StartCareer runs, even when loading is deferred, so EndCareer still cleans
    /// up.
    /// </summary>
    bool isLoaded;
    bool isShowing;
    /// <summary>
    /// Set when the final-prize popup must close before AnimateStadiumCompletedExult may run.
    /// </summary>
    bool animateStadiumCompletedExultPending;
    bool isHiding;
    /// <summary>
    /// Asks OnApplicationFocus to call StartCareer again on the next focus gain.
    /// </summary>
    bool restartCompletely;
    /// <summary>
    /// Stops the download wait coroutine and the frame delayer completion handler from showing the
    /// career after AbortLoading.
    /// </summary>
    bool loadingAborted;

    /// <summary>
    /// The label's world scale is the stage instance scale times this factor.
    /// </summary>
    public float playerLabelScaleFactor = 0.01785f;

    /// <summary>
    /// Subscribes to the handler events that link the steps of the progress animation. Both
    /// handlers must be assigned, while frameDelayer may be absent.
    /// </summary>
    private void Awake() {
        base.Awake();
        isLoaded = false;
        if (playerLabelCanvas != null) {
            playerLabelCanvasGroup = playerLabelCanvas.GetComponent<CanvasGroup>();
        }

        career3DStadiumHandler.OnUnlockStageAnimationEnded += Career3DStadiumHandler_OnAnimationEnded;
        career3DStadiumHandler.OnCenterStadiumChanged += Career3DStadiumHandler_OnCenterStadiumChanged;
        career3DStadiumHandler.OnMoveAnimationEnded += Career3DStadiumHandler_OnMoveAnimationEnded;
        career3DStageHandler.OnStageUpdateAnimationEnded += Career3DStageHandler_OnStageUpdateAnimationEnded;
        career3DStageHandler.OnStageUnlockAnimationEnded += Career3DStageHandler_OnStageUnlockAnimationEnded;

        if (frameDelayer != null) {
            frameDelayer.OnAllCurrentRequestsFulfilled += FrameDelayer_OnAllCurrentRequestsFulfilled;
            frameDelayer.OnAllCurrentRequestsFailed += FrameDelayer_OnAllCurrentRequestsFailed;
        }

        if (PREWARM) {
            career3DStadiumHandler.Prewarm();
            career3DStageHandler.Prewarm();
        }

        setCameraFov(career3DCamera.GetComponent<Camera>());
    }

    void setCameraFov(Camera camera) {
        // narrow screens need a wider field of view
        if (camera.aspect < 0.56) {
            camera.fieldOfView = 68f; //default 60
        }
    }

    /// <summary>
    /// Frame delayed loading failed: the career is torn down, and restartCompletely makes the next
    /// focus gain retry StartCareer from scratch.
    /// </summary>
    void FrameDelayer_OnAllCurrentRequestsFailed(object sender, EventArgs e) {
        EndCareer(true);
        restartCompletely = true;
    }

    void Start() {
        ServerConnection.Instance.Subscribe(this);
    }

    /// <summary>
    /// A deferred or failed start is retried here, and the flag is cleared first so that a start
    /// which defers again can set it afresh.
    /// </summary>
    void OnApplicationFocus(bool gotFocus) {
        hasFocus = gotFocus;

        if (gotFocus && restartCompletely) {
            restartCompletely = false;
            StartCareer();
        }
    }

    /// <summary>
    /// Returns true only when there is no frame delayer and downloads are idle, so the caller may
    /// show the career at once. False means showing happens later, through
    /// FrameDelayer_OnAllCurrentRequestsFulfilled or WaitAssetBundlesCoroutine, or waits for focus.
    /// </summary>
    public bool StartCareer() {
        isLoaded = true;
        // Weather is recomputed on every start attempt, including ones that defer.
        ComputeWeatherForStadiums();
        if (!hasFocus && frameDelayer != null) {
            restartCompletely = true;
            return false;
        }

        GameManager.isInCareerMode = true;

        // Input stays off until OnShowCareer enables it.
        quantizedDragMovementHandler.SetUserInteractable(false);
        loadingAborted = false;

        // Chapters up to the current one get a session requirement equal to the player's current
        // stars, so their requirement always counts as met. Later chapters keep their configured
        // requirement. Example: with 40 stars in chapter 3, chapters 1 to 3 require 40 this
        // session and chapter 4 keeps its own value. Chapter IDs are compared, not list positions.
        List<int> chaptersIds = CareerManager.Instance.GetChapterIdsList();
        int currentChapter = CareerManager.Instance.GetStageData(CareerManager.Instance.GetCurrentStageId()).chapterID;
        for (int i = 0; i < chaptersIds.Count; i++) {
            CareerChapterData chapterData = CareerManager.Instance.GetChapterData(chaptersIds[i]);
            if (chapterData.ID <= currentChapter) {
                chapterData.thisSessionRequiredStars = CareerManager.Instance.GetPlayerStars();
            } else {
                chapterData.thisSessionRequiredStars = chapterData.requiredStars;
            }
        }

        if (frameDelayer != null) {
            cameraWasPaused = false;
            quantizedDragMovementHandler.TempBypassUserInteraction(false);
            career3DCamera.gameObject.SetActive(true);
            // This loading flag stays on until the fulfilled handler or the download coroutine
            // clears it.
            UIFader.Instance.loading = true;

            // The label canvas and every handler's objects are queued for activation spread over
            // frames, and the frame delayer's completion event continues the load.
            var r = new FrameDelayedObjectActivationRequest();
            r.ObjectsToBeActivated = new List<GameObject>();
            r.ObjectsToBeActivated.Add(playerLabelCanvas.gameObject);

            frameDelayer.AddRequest(r);
            career3DStadiumHandler.FillInFrameDelayer(frameDelayer);
            career3DStageHandler.instantiator.FillInFrameDelayer(frameDelayer);
            Manager<GameplayManager>.Get().FillInFrameDelayer(frameDelayer);
            return false;
        } else {
            if (TiersAndStadiumsDownloadsManager.Get().GetState() == AssetBundleDownloadsManager.DownloadManagerState.Idle) {
                return true;
            } else {
                StartCoroutine(WaitAssetBundlesCoroutine());
                return false;
            }
        }
    }

    /// <summary>
    /// GameplayManager is told the delayer finished even after an abort; only showing the career is
    /// skipped.
    /// </summary>
    void FrameDelayer_OnAllCurrentRequestsFulfilled(object sender, EventArgs e) {
        Manager<GameplayManager>.Get().OnFrameDelayerEnded();
        if (loadingAborted) {
            return;
        }

        if (TiersAndStadiumsDownloadsManager.Get().GetState() == AssetBundleDownloadsManager.DownloadManagerState.Idle) {
            UIFader.Instance.loading = false;
            UIRoot.Instance.Career3DPage.ShowCareer();
        } else {
            StartCoroutine(WaitAssetBundlesCoroutine());
        }
    }

    /// <summary>
    /// Polls once per frame end and feeds the mandatory download percentage to the loader bar. The
    /// bar and the fader are reset even when aborted, but the career is shown only when not
    /// aborted.
    /// </summary>
    IEnumerator WaitAssetBundlesCoroutine() {
        while (!loadingAborted && TiersAndStadiumsDownloadsManager.Get().GetState() != AssetBundleDownloadsManager.DownloadManagerState.Idle) {
            Manager<UILoader>.Get().SetProgressBar(true, TiersAndStadiumsDownloadsManager.Get().GetMandatoryPercentage());
            yield return new WaitForEndOfFrame();
        }

        Manager<UILoader>.Get().SetProgressBar(false, 0.0f);
        UIFader.Instance.loading = false;
        if (loadingAborted) {
            yield break;
        }

        UIRoot.Instance.Career3DPage.ShowCareer();
    }

    public bool IsLoaded() {
        return isLoaded;
    }

    /// <summary>
    /// Clears restartCompletely so a later focus gain does not restart a cancelled load.
    /// </summary>
    public void AbortLoading() {
        restartCompletely = false;
        loadingAborted = true;
        career3DCamera.gameObject.SetActive(false);
    }

    /// <summary>
    /// With dontUpdateGfx true, medals, the current stage and the label alpha are left as they
    /// were, but the stadiums are still configured and the camera and input are re-enabled.
    /// </summary>
    public void OnShowCareer(bool dontUpdateGfx) {
        isHiding = false;
        // This subscription is removed again in OnHideCareer.
        career3DStageHandler.OnStagesChaged += Career3DStageHandler_OnStagesChaged;
        playerLabelAnimationCount = true;
        uiPlayerLabel.FillData();
        // Prefers the chapter the user last centered and falls back to the chapter of the player's
        // current stage.
        int chapterToShow = stageToShow ?? CareerManager.Instance.GetStageData(CareerManager.Instance.GetCurrentStageId()).chapterID;
        if (!dontUpdateGfx) {
            career3DStadiumHandler.SetMedalOwned(CareerManager.Instance.GetPlayerStars());
            career3DStageHandler.currentStage = CareerManager.Instance.GetCurrentStageId();
            if (playerLabelCanvasGroup != null) {
                playerLabelCanvasGroup.alpha = 1f;
            }
        }

        career3DStadiumHandler.Configure(quantizedDragMovementHandler, career3DStageHandler, CareerManager.Instance.StagesData,
            CareerManager.Instance.GetAllChaptersUIData(), dontUpdateGfx, chapterToShow);

        cameraWasPaused = false;
        quantizedDragMovementHandler.TempBypassUserInteraction(false);
        career3DCamera.gameObject.SetActive(true);
        career3DCamera.SetHandler(quantizedDragMovementHandler);

        LightingManager.Instance.SetState(LightStates.Career);
        // Background UI rendering stays paused while the 3D map is visible; EndCareer resumes it.
        UIBackgroundController.Instance.PauseRendering();

        UICareer3DPage.canTap = true;
        coroutinePaused = false;

        quantizedDragMovementHandler.SetUserInteractable(true);

        isShowing = true;
    }

    void Career3DStageHandler_OnStagesChaged(object sender, EventArgs e) {
        SetupPlayerLabel();
    }

    public void OnUpdateCareer(bool animate = true) {
        StartCoroutine(ShowProgress(animate));
    }

    /// <summary>
    /// A running progress animation is cut short with force, so that prize delivery and stadium
    /// state still reach their final values before the scene is freed.
    /// </summary>
    public void OnHideCareer() {
        if (!isShowing) {
            return;
        }

        isHiding = true;
        if (progressAnimationData != null) {
            StopAllCoroutines();
            EndShowProgress(true);
        }

        cameraWasPaused = false;
        quantizedDragMovementHandler.TempBypassUserInteraction(false);
        career3DCamera.gameObject.SetActive(false);
        career3DStadiumHandler.Free();
        career3DStageHandler.OnStagesChaged -= Career3DStageHandler_OnStagesChaged;
        playerLabelCanvas.gameObject.SetActive(false);

        isShowing = false;
    }

    /// <summary>
    /// Does nothing unless StartCareer ran. Otherwise it hides if still showing, destroys the
    /// stadium and stage instances, leaves career mode, and asks for unused assets to be unloaded.
    /// </summary>
    public void EndCareer(bool forced) {
        if (!isLoaded) {
            return;
        }

        if (isShowing && !isHiding) {
            OnHideCareer();
        }

        UIBackgroundController.Instance.ResumeRendering();
        career3DStadiumHandler.Destroy();
        career3DStageHandler.instantiator.Destroy();
        GameManager.isInCareerMode = false;
        GameManager.wasInCareerModeBefore = false;
        stageToShow = null;

        Manager<ResourcesUnloaderManager>.Get().RequestUnloadUnusedAssets(false, 0.85f);
        isLoaded = false;
    }

    public void SetUserDragEnabled(bool enabled) {
        quantizedDragMovementHandler.SetUserInteractable(enabled);
    }

    /// <summary>
    /// Puts the label over the chosen stage's placeholder, scaled from that stage, or hides it when
    /// that stage has no in-game instance. It then raises OnPlayerLabelSetted with the stage and
    /// its chapter either way.
    /// </summary>
    public void SetupPlayerLabel() {
        int stageId = (playerLabelAnimationCount && progressAnimationData != null) ? progressAnimationData.playerIsOnStageId
            : CareerManager.Instance.GetCurrentStageId();
        Career3DStageInstance stageInstance = career3DStageHandler.GetInGameStage(stageId);
        if (stageInstance == null) {
            playerLabelCanvas.gameObject.SetActive(false);
        } else {
            playerLabelCanvas.gameObject.SetActive(true);
            playerLabelCanvas.transform.position = stageInstance.playerLabelPlaceholder.position;
            playerLabelCanvas.transform.localScale = stageInstance.transform.localScale * playerLabelScaleFactor;
        }

        if (OnPlayerLabelSetted != null) {
            OnPlayerLabelSetted(this, new OnPlayerLabelSettedEventArgs(stageId, CareerManager.Instance.GetStageData(stageId).chapterID));
        }
    }

    /// <summary>
    /// Needs progressAnimationData, because it reads stageWonId. It flips the friend labels on the
    /// new current stage and on the stage before it, then moves the player label to the new stage
    /// over 1 second.
    /// </summary>
    public void AnimatePlayerLabel() {
        playerLabelAnimationCount = true;

        Career3DStageInstance stageInstance = career3DStageHandler.GetInGameStage(CareerManager.Instance.GetCurrentStageId());
        Career3DStageInstance previousStageInstance = stageInstance != null
            ? career3DStageHandler.GetInGameStage(CareerManager.Instance.GetPreviousStageId(stageInstance.GetId())) : null;

        // A link prize makes MovePlayerLabelCoroutine open the prize popup halfway through the
        // move.
        bool linkPrizeIsActivated = CareerManager.Instance.GetStageData(progressAnimationData.stageWonId).specialPrizeType == CareerManager.CareerPrizeTypes.link;

        if (stageInstance != null) {
            if (stageInstance.gameObject.activeInHierarchy) {
                stageInstance.ToggleFriendLabelPosition();
            }

            if (previousStageInstance.gameObject.activeInHierarchy) {
                previousStageInstance.ToggleFriendLabelPosition();
            }

            playerLabelCanvas.gameObject.SetActive(true);
            StartCoroutine(MovePlayerLabelCoroutine(stageInstance.playerLabelPlaceholder.position, playerLabelCanvas.transform.localScale,
                stageInstance.transform.localScale * playerLabelScaleFactor, 1f, linkPrizeIsActivated));
        }
    }

    void PlaceFriendsOnStage(int stageId, List<soccer.friend_progress> friendProgressList) {
    }

    /// <summary>
    /// Friend visuals are rebuilt by the stage instantiator, and the career page updates its
    /// friends above and below.
    /// </summary>
    public void PlaceFriends(Dictionary<int, List<soccer.friend_progress>> friendsProgressData) {
        career3DStageHandler.instantiator.RefreshFriends();
        UIRoot.Instance.Career3DPage.UpdateFriendsAboveAndBelow();

    }

    /// <summary>
    /// With duration 1, the link prize popup opens once t passes 0.5, the target stage animates to
    /// current at t of 0.6 or more, and at t of 1 or more the label snaps to its destination.
    /// EndShowProgress then follows after 0.25 seconds. While coroutinePaused is set, t does not
    /// advance.
    /// </summary>
    public IEnumerator MovePlayerLabelCoroutine(Vector3 destPosition, Vector3 startScale, Vector3 destScale, float duration, bool activatePrize) {
        var t = 0.0f;
        var startPosition = playerLabelCanvas.transform.position;
        var currentNextStageTime = duration * 0.6f;
        var nextStageCurrented = false;
        var prizePopupShown = false;

        while (true) {
            yield return null;

            if (coroutinePaused) {
                continue;
            }

            t += TimeManager.deltaTime;

            if (t > duration / 2f && activatePrize && !prizePopupShown) {
                prizePopupShown = true;
                ShowLinkPrizePopup();
                // The popup sets coroutinePaused, so this skip holds the label in place until the
                // popup closes.
                continue;
            }

            if (t >= duration) {
                playerLabelCanvas.transform.position = destPosition;
                playerLabelCanvas.transform.localScale = destScale;
                // This covers a frame that jumps past both the 60 percent mark and the end, so the
                // stage is still made current once.
                if (!nextStageCurrented) {
                    GameAudioManager.Instance.PlaySound("menu_career_circle_light_level", false);
                    career3DStageHandler.AnimateStageToCurrent(progressAnimationData.stageToMoveTo.Value);
                }

                yield return new WaitForSeconds(0.25f);
                EndShowProgress(false);
                break;
            } else {
                playerLabelCanvas.transform.position = Vector3.Lerp(startPosition, destPosition, t / duration);
                playerLabelCanvas.transform.localScale = Vector3.Lerp(startScale, destScale, t / duration);
                if (!nextStageCurrented && t >= currentNextStageTime) {
                    career3DStageHandler.AnimateStageToCurrent(progressAnimationData.stageToMoveTo.Value);
                    nextStageCurrented = true;
                }
            }
        }
    }

    /// <summary>
    /// Shows the won stage's prize and pauses the label coroutines. prizePopupOpened stops a forced
    /// EndShowProgress from delivering the prize a second time.
    /// </summary>
    void ShowLinkPrizePopup() {
        UIPrizeAcquiredPanel.Setup(LocalizationManager.Instance.GetLocaleString("prize_acquired_panel_title"),
            LocalizationManager.Instance.GetLocaleString("prize_acquired_panel_description"),
            CareerManager.Instance.GetStageData(progressAnimationData.stageWonId).specialPrizeID,
            CareerManager.Instance.GetStageData(progressAnimationData.stageWonId).specialPrizeAmount, true);
        UIRoot.Instance.ShowPrizeAcquiredPanel();
        if (progressAnimationData != null) {
            progressAnimationData.prizePopupOpened = true;
        }

        coroutinePaused = true;
    }

    /// <summary>
    /// Ignored while hiding, since the forced end has already settled the animation. If the popup
    /// came from the final-prize path, the chain continues with the exult step.
    /// </summary>
    public void OnLinkPrizePopupClosed() {
        if (isHiding) {
            return;
        }

        coroutinePaused = false;
        if (progressAnimationData != null) {
            progressAnimationData.prizeTaken = true;
        }

        if (animateStadiumCompletedExultPending) {
            AnimateStadiumCompletedExult();
        }
    }

    public bool CoroutinePaused() {
        return coroutinePaused;
    }

    public void AnimatePlayerLabelWhenChangedStadium() {
        StartCoroutine(FadeOutPlayerLabelCoroutine(0.5f));
    }

    /// <summary>
    /// Fades the label from its current alpha to 0, then returns it to the current stage by
    /// clearing playerLabelAnimationCount. The camera moves to the target stage's chapter, and
    /// OnCurrentVisualizedChapterChanged is raised only if that chapter differs from the one shown
    /// (the fake value if set, otherwise the centered one). Without a canvas group the fade is
    /// skipped and only the move and event logic run.
    /// </summary>
    public IEnumerator FadeOutPlayerLabelCoroutine(float duration) {
        if (playerLabelCanvasGroup != null) {
            var t = duration;
            float startAlpha = playerLabelCanvasGroup.alpha;

            GameAudioManager.Instance.PlaySound("menu_labelplayer_fadeout", false);

            while (true) {
                yield return null;

                if (coroutinePaused) {
                    continue;
                }

                t -= TimeManager.deltaTime;
                if (t <= 0.0f) {
                    playerLabelCanvasGroup.alpha = 0f;
                    playerLabelAnimationCount = false;
                    SetupPlayerLabel();

                    stageToShow = CareerManager.Instance.GetStageData(progressAnimationData.stageToMoveTo.Value).chapterID;
                    career3DStadiumHandler.AnimateMoveToStage(stageToShow.Value);

                    if ((fakeVisualizedChapter.HasValue && fakeVisualizedChapter.Value != stageToShow.Value)
                        || (!fakeVisualizedChapter.HasValue && currentVisualizedChapter != stageToShow.Value)) {
                        if (OnCurrentVisualizedChapterChanged != null) {
                            OnCurrentVisualizedChapterChanged(this, new OnCurrentVisualizedChapterChangedEventArgs(stageToShow.Value));
                        }
                    }

                    fakeVisualizedChapter = stageToShow.Value;
                    break;
                } else {
                    // Example: with duration 0.5 and 0.2 seconds left, the fraction is (0.5 - 0.2)
                    // / 0.5 = 0.6, so alpha becomes 40 percent of its start value.
                    playerLabelCanvasGroup.alpha = Mathf.Lerp(startAlpha, 0.0f, (duration - t) / duration);
                }
            }
        } else {
            stageToShow = CareerManager.Instance.GetStageData(progressAnimationData.stageToMoveTo.Value).chapterID;
            career3DStadiumHandler.AnimateMoveToStage(stageToShow.Value);

            if ((fakeVisualizedChapter.HasValue && fakeVisualizedChapter.Value != stageToShow.Value)
                || (!fakeVisualizedChapter.HasValue && currentVisualizedChapter != stageToShow.Value)) {
                if (OnCurrentVisualizedChapterChanged != null) {
                    OnCurrentVisualizedChapterChanged(this, new OnCurrentVisualizedChapterChangedEventArgs(stageToShow.Value));
                }
            }

            fakeVisualizedChapter = stageToShow.Value;
        }
    }

    /// <summary>
    /// This is the last step after a stadium change: it fades the label in from 0, waits 0.15
    /// seconds, and ends the progress animation. Without a canvas group it ends at once.
    /// </summary>
    public IEnumerator FadeInPlayerLabelCoroutine(float duration) {
        if (playerLabelCanvasGroup != null) {
            var t = duration;
            float startAlpha = 0f;

            GameAudioManager.Instance.PlaySound("menu_labelplayer_fadein", false);

            while (true) {
                yield return null;

                if (coroutinePaused) {
                    continue;
                }

                t -= TimeManager.deltaTime;
                if (t <= 0.0f) {
                    playerLabelCanvasGroup.alpha = 1f;
                    yield return new WaitForSeconds(0.15f);
                    EndShowProgress(false);
                    break;
                } else {
                    playerLabelCanvasGroup.alpha = Mathf.Lerp(startAlpha, 1f, (duration - t) / duration);
                }
            }
        } else {
            EndShowProgress(false);
        }
    }

    /// <summary>
    /// During a progress animation the target stage is unlocked with step 5, and the end of that
    /// unlock fades the label back in. Otherwise the move came from AnimateToPlayerStage or a
    /// similar call, so tapping and dragging are turned back on.
    /// </summary>
    void Career3DStadiumHandler_OnMoveAnimationEnded(object sender, EventArgs e) {
        if (progressAnimationData != null) {
            career3DStageHandler.AnimateStageUnlock(progressAnimationData.stageToMoveTo.Value, 5);
        } else {
            UICareer3DPage.canTap = true;
            quantizedDragMovementHandler.SetUserInteractable(true);
        }
    }

    /// <summary>
    /// State of one progress animation. The manager holds it in progressAnimationData, which is
    /// null when no animation is running.
    /// </summary>
    public class ProgressAnimationData {
        public int playerIsOnStageId;
        public int stageWonId;
        public int starsWon;
        public bool prizePopupOpened;
        public bool prizeTaken;
        /// <summary>
        /// Null means the player does not move on, so AnimateProgressThird and
        /// AnimateProgressFourth end the animation straight away.
        /// </summary>
        public int? stageToMoveTo;
    }

    public class OnPlayerLabelSettedEventArgs : EventArgs {
        public int playerLabelStageId;
        public int playerLabelChapterId;

        public OnPlayerLabelSettedEventArgs(int playerLabelStageId, int playerLabelChapterId) {
            this.playerLabelStageId = playerLabelStageId;
            this.playerLabelChapterId = playerLabelChapterId;
        }
    }

    public class OnCurrentVisualizedChapterChangedEventArgs : EventArgs {
        public int currentVisualizedChapter;

        public OnCurrentVisualizedChapterChangedEventArgs(int currentVisualizedChapter) {
            this.currentVisualizedChapter = currentVisualizedChapter;
        }
    }

    class CareerUpdateData {
        public bool won;
        public CareerStageData playedStage;
        public int starsWon;
    }

    /// <summary>
    /// If the career is already on we just update the players progress.
    /// </summary>
    CareerUpdateData careerUpdateData;

    /// <summary>
    /// We pass it to the career page as we can't know if career was already open
    /// in the Back ground controller
    /// </summary>
    public void UpdateCareerUpdateData(CareerStageData playedStage, bool won, int starsWon) {
        // Reports for the same playedStage are merged, keeping the best result: for example (won,
        // 2 stars) followed by (lost, 3 stars) gives won with 3 stars. A different stage replaces
        // the data.
        if (careerUpdateData == null || careerUpdateData.playedStage != playedStage) {
            careerUpdateData = new CareerUpdateData {
                playedStage = playedStage,
                won = won,
                starsWon = starsWon
            };
        } else {
            careerUpdateData.won = careerUpdateData.won || won;
            careerUpdateData.starsWon = Math.Max(careerUpdateData.starsWon, starsWon);
        }
    }

    /// <summary>
    /// The whole body runs in the first step and then ends. It disables input, applies a pending
    /// win to CareerManager, and either starts the animation chain or ends progress at once.
    /// </summary>
    IEnumerator ShowProgress(bool animate) {
        UICareer3DPage.canTap = false;
        quantizedDragMovementHandler.SetUserInteractable(false);
        if (careerUpdateData != null && careerUpdateData.won) {
            // Taken before WonAtStage so the label animation starts from the stage the player
            // stood on.
            int playerLabelStageId = CareerManager.Instance.GetCurrentStageId();
            CareerStageData playedStage = careerUpdateData.playedStage;
            CareerManager.Instance.WonAtStage(playedStage.ID, careerUpdateData.starsWon, true);
            // Cleared so the same win is not applied again on a later update.
            this.careerUpdateData = null;

            if (animate) {
                progressAnimationData = new ProgressAnimationData {
                    playerIsOnStageId = playerLabelStageId,
                    stageWonId = playedStage.ID,
                    starsWon = playedStage.starsWon,
                    prizePopupOpened = false,
                    prizeTaken = false,
                    stageToMoveTo = null
                };

                // The target is the stage that was next and locked, if it is now playable.
                // Otherwise it is the first stage after a starred last stage of a chapter, when
                // the next chapter's session requirement is met. Otherwise stageToMoveTo stays
                // null.
                if (CareerManager.Instance.NextStageWasLocked && CareerManager.Instance.GetStageData(CareerManager.Instance.NextStageWas) != null
                    && CareerManager.Instance.GetStageData(CareerManager.Instance.NextStageWas).IsStagePlayable()) {
                    progressAnimationData.stageToMoveTo = CareerManager.Instance.NextStageWas;
                    SoccerAnalyticsEvents.Instance.OnCareerLevelUp(CareerManager.Instance.NextStageWas);
                } else {
                    CareerStageData currentStage = CareerManager.Instance.GetStageData(playerLabelStageId);
                    CareerChapterData currentChapter = CareerManager.Instance.GetChapterData(currentStage.chapterID);
                    CareerStageData nextStage = CareerManager.Instance.GetNextStage(currentStage);

                    //If we are in a completing tier star and want to go the next one
                    if (nextStage != null && currentStage.stars > 0 && currentStage == currentChapter.stages[currentChapter.stages.Count - 1]
                        && CareerManager.Instance.GetChapterData(nextStage.chapterID).thisSessionRequiredStars <= CareerManager.Instance.GetPlayerStars()) {
                        progressAnimationData.stageToMoveTo = nextStage.ID;
                    }
                }

                AnimateProgressFirst();
            } else {
                // Without animation, any special prize panel is set up and then force-removed at
                // once rather than shown.
                if (CareerManager.Instance.GetStageData(playedStage.ID).specialPrizeType != CareerManager.CareerPrizeTypes.none) {
                    UIPrizeAcquiredPanel.Setup(LocalizationManager.Instance.GetLocaleString("prize_acquired_panel_title"),
                        LocalizationManager.Instance.GetLocaleString("prize_acquired_panel_description"),
                        CareerManager.Instance.GetStageData(playedStage.ID).specialPrizeID,
                        CareerManager.Instance.GetStageData(playedStage.ID).specialPrizeAmount, true);
                    UIPrizeAcquiredPanel.OnForcedRemove();
                }

                EndShowProgress(true);
            }
        } else {
            // A quit that costs a life takes exactly one life, because the flag is cleared
            // straight after.
            if (UICareer3DPage.LifeLostQuitting) {
                CareerManager.Instance.Health = CareerManager.Instance.Health - 1;
                UICareer3DPage.LifeLostQuitting = false;
            }

            EndShowProgress(false);
        }

        yield break;
    }

    /// <summary>
    /// With force, a special prize that was neither shown nor taken still goes through the panel's
    /// forced removal, and fireworks stop. In both modes, career data, medals, stadiums and the
    /// label are brought to their final state and input comes back on.
    /// </summary>
    void EndShowProgress(bool force) {
        if (force) {
            if (progressAnimationData != null && CareerManager.Instance.GetStageData(
                progressAnimationData.stageWonId).specialPrizeType != CareerManager.CareerPrizeTypes.none) {
                if (!progressAnimationData.prizePopupOpened && !progressAnimationData.prizeTaken) {
                    UIPrizeAcquiredPanel.Setup(LocalizationManager.Instance.GetLocaleString("prize_acquired_panel_title"),
                        LocalizationManager.Instance.GetLocaleString("prize_acquired_panel_description"),
                        CareerManager.Instance.GetStageData(progressAnimationData.stageWonId).specialPrizeID,
                        CareerManager.Instance.GetStageData(progressAnimationData.stageWonId).specialPrizeAmount, true);
                    UIPrizeAcquiredPanel.OnForcedRemove();
                }
            }

            career3DStadiumHandler.StopAllFireworks();
        }

        Career3DStageInstance autoOpenTierPopupOnShowStageInstance = null;

        fakeVisualizedChapter = null;
        
        // The auto-open target has to be read before progressAnimationData is cleared below, and
        // only a forward move (target id above the won id) qualifies.
        if (progressAnimationData != null && progressAnimationData.stageToMoveTo != null && progressAnimationData.stageWonId < progressAnimationData.stageToMoveTo.Value) {
            autoOpenTierPopupOnShowStageInstance = career3DStageHandler.GetInGameStage(progressAnimationData.stageToMoveTo.Value);
        }
        
        this.progressAnimationData = null;
        CareerManager.Instance.UpdateCareerDataAfterMatch(false);
        career3DStadiumHandler.SetMedalOwned(CareerManager.Instance.GetPlayerStars());

        career3DStageHandler.currentStage = CareerManager.Instance.GetCurrentStageId();

        career3DStadiumHandler.UpdateStadiums(CareerManager.Instance.StagesData, this.stageToShow);

        SetupPlayerLabel();
        careerUpdateData = null;
        UICareer3DPage.canTap = true;
        quantizedDragMovementHandler.SetUserInteractable(true);

        // The tier popup opens automatically only when the animation ended normally.
        if (!force && autoOpenTierPopupOnShowStageInstance != null && CareerManager.CAREER_TIER_POPUP_AUTO_OPEN) {
            autoOpenTierPopupOnShowStageInstance.Signal_OnSelected();
        }
    }

    /// <summary>
    /// Records a win at the current stage and runs the full animation chain. stageToMoveTo reads
    /// the current stage after WonAtStage, so it targets whatever stage that call leaves as
    /// current.
    /// </summary>
    public void FakeProgressAnimation(int starsWon) {
        UICareer3DPage.canTap = false;
        quantizedDragMovementHandler.SetUserInteractable(false);

        int currentStageId = CareerManager.Instance.GetCurrentStageId();

        CareerManager.Instance.WonAtStage(currentStageId, starsWon, true);

        progressAnimationData = new ProgressAnimationData {
            playerIsOnStageId = currentStageId,
            stageWonId = currentStageId,
            starsWon = starsWon,
            prizeTaken = false,
            stageToMoveTo = CareerManager.Instance.GetCurrentStageId()
        };

        AnimateProgressFirst();
    }

    // First

    void AnimateProgressFirst() {
        // The end of this stage update animation arrives in
        // Career3DStageHandler_OnStageUpdateAnimationEnded.
        career3DStageHandler.AnimateStageUpdate(progressAnimationData.stageWonId, progressAnimationData.starsWon);
    }

    // Second

    void AnimateStadiumCompletedExult() {
        // Fireworks and the completion text run only when the won stage is its chapter's last and
        // had no stars before the game; any other win goes straight to AnimateProgressSecond.
        animateStadiumCompletedExultPending = false;
        CareerStageData stageData = CareerManager.Instance.GetStageData(progressAnimationData.stageWonId);
        CareerChapterData chapterData = CareerManager.Instance.GetChapterData(stageData.chapterID);
        CareerChapterUiData chapterUiData = CareerManager.Instance.GetChapterUIData(stageData.chapterID);
        if (stageData == chapterData.stages[chapterData.stages.Count - 1] && CareerManager.Instance.StageStarsBeforeGame <= 0) {
            career3DStadiumHandler.StartFireworks(chapterData.ID);
            string completedText = LocalizationManager.Instance.GetLocaleString(chapterUiData.TextUiId + "_completed");
            // A localized text with at least two lines supplies both lines of the final text;
            // otherwise the chapter title in upper case is used with a blank second line.
            string[] lines = completedText.Split('\n');

            if (lines.Length >= 2) {
                UIRoot.Instance.Career3DPage.AnimateFinalText(lines[0], lines[1], 1.5f);
            } else {
                UIRoot.Instance.Career3DPage.AnimateFinalText(LocalizationManager.Instance.GetLocaleString(chapterUiData.TextUiId).ToUpper(), " ", 1.5f);
            }
        } else {
            AnimateProgressSecond();
        }
    }

    public void AnimateProgressSecond() {
        career.SendCareerAchievementEvent("AnimateProgress");
        career3DStadiumHandler.StopAllFireworks();
        // Null when there is no target. The value is saved so SetFakeVisualizedChapterValue can
        // apply it, and the stadium unlock animation that follows gets it along with the player's
        // star count.
        int? newValueForFakeVisualizedChapter = progressAnimationData.stageToMoveTo != null
            ? CareerManager.Instance.GetStageData(progressAnimationData.stageToMoveTo.Value).chapterID : (int?) null;
        this.newValueForFakeVisualizedChapter = newValueForFakeVisualizedChapter;
        career3DStadiumHandler.AnimateStageUnlocking(CareerManager.Instance.GetPlayerStars(), newValueForFakeVisualizedChapter);
    }

    // Third

    public void AnimateProgressThird() {
        // Unlocks the target with step 3, which brings
        // Career3DStageHandler_OnStageUnlockAnimationEnded to AnimateProgressFourth.
        if (progressAnimationData.stageToMoveTo != null) {
            career3DStageHandler.AnimateStageUnlock(progressAnimationData.stageToMoveTo.Value, 3);
        } else {
            EndShowProgress(false);
        }
    }

    // Fourth

    public void AnimateProgressFourth() {
        if (progressAnimationData.stageToMoveTo != null) {
            // Inside the same chapter the link animates and the label slides to the new stage; a
            // chapter change fades the label out and moves the camera to the other stadium.
            if (CareerManager.Instance.GetStageData(progressAnimationData.stageToMoveTo.Value).chapterID
                == CareerManager.Instance.GetStageData(progressAnimationData.stageWonId).chapterID) {
                career3DStageHandler.AnimateLinkToState(progressAnimationData.stageWonId, 1f, true);
                AnimatePlayerLabel();
            } else {
                AnimatePlayerLabelWhenChangedStadium();
            }
        } else {
            EndShowProgress(false);
        }
    }

    /// <summary>
    /// Ignored while a progress animation runs. Input comes back in
    /// Career3DStadiumHandler_OnMoveAnimationEnded.
    /// </summary>
    public void AnimateToPlayerStage() {
        if (progressAnimationData != null) {
            return;
        }

        UICareer3DPage.canTap = false;
        quantizedDragMovementHandler.SetUserInteractable(false);

        career3DStadiumHandler.AnimateMoveToStage(CareerManager.Instance.GetStageData(CareerManager.Instance.GetCurrentStageId()).chapterID);
    }

    public void SetFakeVisualizedChapterValue() {
        // The event is raised only when the new value differs from the chapter currently shown.
        // The field is assigned even when the new value is null, which hands control back to
        // currentVisualizedChapter.
        if (newValueForFakeVisualizedChapter != null
            && ((fakeVisualizedChapter != null && fakeVisualizedChapter.Value != newValueForFakeVisualizedChapter.Value)
                || (fakeVisualizedChapter == null && currentVisualizedChapter != newValueForFakeVisualizedChapter.Value))
            && OnCurrentVisualizedChapterChanged != null) {
            OnCurrentVisualizedChapterChanged(this, new OnCurrentVisualizedChapterChangedEventArgs(newValueForFakeVisualizedChapter.Value));
        }

        fakeVisualizedChapter = newValueForFakeVisualizedChapter;
    }

    public ProgressAnimationData GetAnimation() {
        return progressAnimationData;
    }

    /// <summary>
    /// The fake chapter wins over the centered chapter while it is set.
    /// </summary>
    public int? GetCurrentVisualizedChapter() {
        if (fakeVisualizedChapter != null) {
            return fakeVisualizedChapter;
        }

        return currentVisualizedChapter;
    }

    public void SetNormalizedPosition(float pos) {
        quantizedDragMovementHandler.SetAbsoluteNormalizedPosition(pos, true, true);
    }

    public void SetPositionOnStadium() {
        quantizedDragMovementHandler.AnimateToClosestKeyPositionOfType(10, QuantizedDragMovementHandler.KeyPositionType.Primary, false, true, 0.5f,
            QuantizedDragMovementHandler.Ease.InOutSin);
    }

    /// <summary>
    /// A final prize on a stage that had no stars before the game opens the popup first, and the
    /// exult step waits for OnLinkPrizePopupClosed; every other case runs the exult step now.
    /// </summary>
    void Career3DStageHandler_OnStageUpdateAnimationEnded(object sender, Career3DStageHandler.OnStageAnimationEndedEventArgs e) {
        if (CareerManager.Instance.GetStageData(progressAnimationData.stageWonId).specialPrizeType == CareerManager.CareerPrizeTypes.final
            && CareerManager.Instance.StageStarsBeforeGame <= 0) {
            animateStadiumCompletedExultPending = true;
            ShowLinkPrizePopup();
        } else {
            AnimateStadiumCompletedExult();
        }
    }

    void Career3DStageHandler_OnStageUnlockAnimationEnded(object sender, Career3DStageHandler.OnStageAnimationEndedEventArgs e) {
        // Step 3 is the one AnimateProgressThird requests. Any other step, such as the 5 used
        // after a stadium move, fades the label back in.
        if (e.stepId == 3) {
            AnimateProgressFourth();
        } else {
            StartCoroutine(FadeInPlayerLabelCoroutine(0.5f));
        }
    }

    /// <summary>
    /// The end of the stadium unlock started in AnimateProgressSecond moves the chain to its third
    /// step.
    /// </summary>
    void Career3DStadiumHandler_OnAnimationEnded(object sender, EventArgs e) {
        AnimateProgressThird();
    }

    void Career3DStadiumHandler_OnCenterStadiumChanged(object sender, Career3DStadiumHandler.OnStadiumEventArgs e) {
        currentVisualizedChapter = e.id;
        // Remembering the centered chapter lets OnShowCareer and UpdateStadiums return to it, and
        // the event is raised even if the chapter is unchanged.
        stageToShow = e.id;
        if (OnCurrentVisualizedChapterChanged != null) {
            OnCurrentVisualizedChapterChanged(this, new OnCurrentVisualizedChapterChangedEventArgs(e.id));
        }
    }

    /// <summary>
    /// Set only when PauseRendering itself turned the camera off, so ResumeRendering turns back on
    /// only what it paused. Code that toggles the camera directly resets it to false.
    /// </summary>
    bool cameraWasPaused;

    public void ResumeRendering() {
        if (cameraWasPaused) {
            cameraWasPaused = false;
            quantizedDragMovementHandler.TempBypassUserInteraction(false);
            career3DCamera.gameObject.SetActive(true);
        }
    }

    public void PauseRendering() {
        if (career3DCamera.gameObject.activeSelf) {
            career3DCamera.gameObject.SetActive(false);
            cameraWasPaused = true;
            quantizedDragMovementHandler.TempBypassUserInteraction(true);
        }
    }

    /// <summary>
    /// Skipped for players below the weather minimum level. A shared timestamp in PlayerPrefs
    /// forces new weather when it is missing or older than CareerUpdateInterval hours; for example,
    /// an interval of 6 means more than 21600 seconds.
    /// </summary>
    void ComputeWeatherForStadiums() {
        if (PlayerData.Instance.userData.level < WeatherManager.Instance.minLevel) {
            return;
        }

        int lastWeatherTimeStamp = PlayerPrefs.GetInt("LastCareerWeatherUpdateTimestamp", -1);
        bool updateWeather = lastWeatherTimeStamp == -1
                             || (int)GameUtils.ConvertToUnixTimestamp(DateTime.UtcNow) - lastWeatherTimeStamp >
                             WeatherManager.Instance.CareerUpdateInterval * 3600f;

        if (updateWeather) {
            PlayerPrefs.SetInt("LastCareerWeatherUpdateTimestamp", (int)GameUtils.ConvertToUnixTimestamp(DateTime.UtcNow));
            PlayerPrefs.Save();
        }

        Dictionary<int, CareerChapterUiData> worldMap = CareerManager.Instance.GetChaptersList();
        List<StadiumPersonalization.StadiumConfiguration> stadiumConfigurations = Manager<StadiumPersonalization>.Get().GetAllStadiumConfigurations();
        if (stadiumConfigurations == null) {
            return;
        }
        foreach (var kvp in worldMap) {
            StadiumPersonalization.StadiumConfiguration stadiumConfiguration = Manager<StadiumPersonalization>.Get().GetStadiumConfiguration(kvp.Value.configurationId);
            // Stored weather (or Sunny when none is stored) is kept when no update is due and a
            // stored value exists, or when there is no weather table entry for the chapter.
            // Otherwise a random weather is drawn and stored, which also happens for a stadium
            // with no stored value even when no update is due.
            if ((!updateWeather && PlayerPrefs.HasKey("Stadium" + stadiumConfiguration.id + "LastWeather"))
                || WeatherManager.Instance.CareeWPS == null || !WeatherManager.Instance.CareeWPS.ContainsKey(kvp.Value.ID)) {
                if (PlayerPrefs.HasKey("Stadium" + stadiumConfiguration.id + "LastWeather")) {
                    string lastWeatherType = PlayerPrefs.GetString("Stadium" + stadiumConfiguration.id + "LastWeather");
                    stadiumConfiguration.weatherCondition = WeatherManager.WeatherFromString(lastWeatherType);
                }else{
                    stadiumConfiguration.weatherCondition = WeatherManager.WeatherType.Sunny;
                }
            } else {
                stadiumConfiguration.weatherCondition = WeatherManager.Instance.GetWeatherTypeFromRandomList(WeatherManager.Instance.CareeWPS[kvp.Value.ID]);
                PlayerPrefs.SetString("Stadium" + stadiumConfiguration.id + "LastWeather", stadiumConfiguration.weatherCondition.ToString());
                PlayerPrefs.Save();
            }
        }
    }

    public void OnConnectionAcquired() {

    }

    /// <summary>
    /// Only a loss that was not requested and happens in career mode forces the career down and
    /// returns to the main page.
    /// </summary>
    public void OnConnectionLost(bool requested) {
        if (!requested && GameManager.isInCareerMode) {
            EndCareer(true);
            UIManager.Instance.GoToPage("MainPage");
            UIRoot.Instance.RemovePanelsConnectionLost(true);
        }
    }
}
