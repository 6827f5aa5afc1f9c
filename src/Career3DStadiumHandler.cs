using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Career3DStadiumHandler : MonoBehaviour
{
    public class OnStadiumEventArgs : EventArgs
    {
        public int id;

        public OnStadiumEventArgs(int id)
        {
            this.id = id;
        }
    }

    public event EventHandler OnUnlockStageAnimationEnded;
    public event EventHandler<OnStadiumEventArgs> OnCenterStadiumChanged;
    public event EventHandler OnMoveAnimationEnded;

    private const int MOVE_ANIMATION_ID = 1;

    public CareerStagesConfigPosExtrapolator stadiumPrefab;
    public Transform stadiumsRoot;
    public Vector3 stadiumSpacing = new Vector3(0f, 0f, 200f);
    public Vector3 cameraOffset = new Vector3(0f, 30f, -60f);
    public ParticleSystem fireworks;
    public float unlockAnimationDuration = 1.5f;

    private readonly List<int> chapterIds = new List<int>();
    private readonly Dictionary<int, CareerStagesConfigPosExtrapolator> stadiums = new Dictionary<int, CareerStagesConfigPosExtrapolator>();
    private QuantizedDragMovementHandler dragHandler;
    private Career3DStageHandler stageHandler;
    private int medalsOwned;

    public void Prewarm()
    {
        CreateStadiums(CareerManager.Instance.GetAllChaptersUIData());
    }

    public void FillInFrameDelayer(FrameDelayer frameDelayer)
    {
        CreateStadiums(CareerManager.Instance.GetAllChaptersUIData());

        FrameDelayedObjectActivationRequest request = new FrameDelayedObjectActivationRequest();
        request.ObjectsToBeActivated = new List<GameObject>();
        foreach (CareerStagesConfigPosExtrapolator stadium in stadiums.Values)
        {
            request.ObjectsToBeActivated.Add(stadium.gameObject);
        }
        frameDelayer.AddRequest(request);
    }

    void CreateStadiums(List<CareerChapterUiData> chapters)
    {
        foreach (CareerChapterUiData chapter in chapters)
        {
            if (stadiums.ContainsKey(chapter.ID))
                continue;

            CareerStagesConfigPosExtrapolator stadium = Instantiate(stadiumPrefab, stadiumsRoot);
            stadium.name = "Stadium" + chapter.ID;
            stadium.transform.position = stadiumsRoot.position + stadiumSpacing * chapterIds.Count;
            stadium.gameObject.SetActive(false);
            stadiums.Add(chapter.ID, stadium);
            chapterIds.Add(chapter.ID);
        }
    }

    public void SetMedalOwned(int stars)
    {
        medalsOwned = stars;
    }

    public bool IsChapterUnlocked(int chapterId)
    {
        CareerChapterData chapterData = CareerManager.Instance.GetChapterData(chapterId);
        return chapterData == null || chapterData.thisSessionRequiredStars <= medalsOwned;
    }

    public Transform GetStagePlaceholder(CareerStageData stageData)
    {
        CareerStagesConfigPosExtrapolator stadium;
        if (!stadiums.TryGetValue(stageData.chapterID, out stadium))
            return null;

        Transform buttonRoot = stadium.buttonRootTr;
        if (buttonRoot == null || stageData.stageIndexOfChapter >= buttonRoot.childCount)
            return stadium.transform;

        return buttonRoot.GetChild(stageData.stageIndexOfChapter);
    }

    public void Configure(QuantizedDragMovementHandler dragHandler, Career3DStageHandler stageHandler, Dictionary<int, CareerStageData> stages,
        List<CareerChapterUiData> chapters, bool dontUpdateGfx, int chapterToShow)
    {
        Free();
        this.dragHandler = dragHandler;
        this.stageHandler = stageHandler;

        CreateStadiums(chapters);

        List<QuantizedDragMovementHandler.KeyPositionDefinition> definitions = new List<QuantizedDragMovementHandler.KeyPositionDefinition>();
        for (int i = 0; i < chapterIds.Count; i++)
        {
            CareerStagesConfigPosExtrapolator stadium = stadiums[chapterIds[i]];
            stadium.gameObject.SetActive(true);
            definitions.Add(new QuantizedDragMovementHandler.KeyPositionDefinition {
                id = chapterIds[i],
                groupId = chapterIds[i],
                enabled = IsChapterUnlocked(chapterIds[i]),
                dragPosition = i,
                type = QuantizedDragMovementHandler.KeyPositionType.Primary,
                countsForAbsolute = true,
                worldPosition = stadium.transform.position + cameraOffset,
                previousHandle = new QuantizedDragMovementHandler.HandleDefinition { type = QuantizedDragMovementHandler.HandleComputeType.None },
                nextHandle = new QuantizedDragMovementHandler.HandleDefinition { type = QuantizedDragMovementHandler.HandleComputeType.None }
            });
        }

        dragHandler.OnActiveKeyPositionChanged += DragHandler_OnActiveKeyPositionChanged;
        dragHandler.OnAnimationEnded += DragHandler_OnAnimationEnded;
        dragHandler.ConfigureViaPositionDefinitions(definitions);
        dragHandler.RecomputeMinAndMaxDrags(true);
        dragHandler.Initialize(false, chapterToShow);

        stageHandler.SetupStages(stages, this, dontUpdateGfx);
    }

    void DragHandler_OnActiveKeyPositionChanged(object sender, QuantizedDragMovementHandler.OnActiveKeyPositionChangedEventArgs e)
    {
        if (OnCenterStadiumChanged != null)
        {
            OnCenterStadiumChanged(this, new OnStadiumEventArgs(e.activeKeyPositionId));
        }
    }

    void DragHandler_OnAnimationEnded(object sender, QuantizedDragMovementHandler.OnAnimationEndedEventArgs e)
    {
        if (e.animationId == MOVE_ANIMATION_ID && OnMoveAnimationEnded != null)
        {
            OnMoveAnimationEnded(this, EventArgs.Empty);
        }
    }

    public void UpdateStadiums(Dictionary<int, CareerStageData> stages, int? chapterToShow)
    {
        if (dragHandler == null)
            return;

        for (int i = 0; i < chapterIds.Count; i++)
        {
            dragHandler.SetKeyPositionEnable(chapterIds[i], IsChapterUnlocked(chapterIds[i]));
        }
        dragHandler.RecomputeMinAndMaxDrags(true);

        stageHandler.SetupStages(stages, this, false);

        if (chapterToShow.HasValue && dragHandler.GetCurrentKeyPosition() != chapterToShow.Value)
        {
            dragHandler.SetKeyPosition(chapterToShow.Value, true);
        }
    }

    public void AnimateStageUnlocking(int stars, int? chapterToUnlock)
    {
        StartCoroutine(AnimateStageUnlockingCoroutine(stars, chapterToUnlock));
    }

    IEnumerator AnimateStageUnlockingCoroutine(int stars, int? chapterToUnlock)
    {
        bool wasUnlocked = chapterToUnlock.HasValue && IsChapterUnlocked(chapterToUnlock.Value);
        medalsOwned = stars;

        if (chapterToUnlock.HasValue && !wasUnlocked && IsChapterUnlocked(chapterToUnlock.Value))
        {
            GameAudioManager.Instance.PlaySound("menu_career_unlocked", false);
            dragHandler.SetKeyPositionEnable(chapterToUnlock.Value, true);
            dragHandler.RecomputeMinAndMaxDrags(true);

            float t = 0f;
            while (t < unlockAnimationDuration)
            {
                yield return null;
                if (!Manager<Career3DManager>.Get().CoroutinePaused())
                {
                    t += TimeManager.deltaTime;
                }
            }
        }

        Manager<Career3DManager>.Get().SetFakeVisualizedChapterValue();

        if (OnUnlockStageAnimationEnded != null)
        {
            OnUnlockStageAnimationEnded(this, EventArgs.Empty);
        }
    }

    public void AnimateMoveToStage(int chapterId)
    {
        if (dragHandler == null || !dragHandler.AnimateToKeyPosition(MOVE_ANIMATION_ID, chapterId, true, null, QuantizedDragMovementHandler.Ease.InOutSin))
        {
            if (OnMoveAnimationEnded != null)
            {
                OnMoveAnimationEnded(this, EventArgs.Empty);
            }
        }
    }

    public void StartFireworks(int chapterId)
    {
        CareerStagesConfigPosExtrapolator stadium;
        if (fireworks == null || !stadiums.TryGetValue(chapterId, out stadium))
            return;

        fireworks.transform.position = stadium.transform.position;
        fireworks.gameObject.SetActive(true);
        fireworks.Play();
    }

    public void StopAllFireworks()
    {
        if (fireworks == null)
            return;

        fireworks.Stop();
        fireworks.gameObject.SetActive(false);
    }

    public List<int> GetAllStadiumsIds()
    {
        return new List<int>(chapterIds);
    }

    public int GetStadiumDragIdx(int chapterId)
    {
        return stadiums.ContainsKey(chapterId) ? chapterId : -1;
    }

    public void Free()
    {
        StopAllCoroutines();
        StopAllFireworks();
        if (dragHandler != null)
        {
            dragHandler.OnActiveKeyPositionChanged -= DragHandler_OnActiveKeyPositionChanged;
            dragHandler.OnAnimationEnded -= DragHandler_OnAnimationEnded;
            dragHandler.Free();
            dragHandler = null;
        }

        foreach (CareerStagesConfigPosExtrapolator stadium in stadiums.Values)
        {
            stadium.gameObject.SetActive(false);
        }
    }

    public void Destroy()
    {
        Free();
        foreach (CareerStagesConfigPosExtrapolator stadium in stadiums.Values)
        {
            Destroy(stadium.gameObject);
        }
        stadiums.Clear();
        chapterIds.Clear();
    }
}
