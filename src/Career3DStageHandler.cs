using System;
using System.Collections.Generic;
using UnityEngine;

public class Career3DStageHandler : MonoBehaviour
{
    public class OnStageAnimationEndedEventArgs : EventArgs
    {
        public int stageId;
        public int stepId;

        public OnStageAnimationEndedEventArgs(int stageId, int stepId)
        {
            this.stageId = stageId;
            this.stepId = stepId;
        }
    }

    public event EventHandler<OnStageAnimationEndedEventArgs> OnStageUpdateAnimationEnded;
    public event EventHandler<OnStageAnimationEndedEventArgs> OnStageUnlockAnimationEnded;
    public event EventHandler OnStagesChaged;

    public Career3DStageInstantiator instantiator;

    public ParticleSystem bronzeParticle;
    public ParticleSystem silverParticle;
    public ParticleSystem goldParticle;
    public ParticleSystem unlockParticle;

    [NonSerialized]
    public int currentStage;

    public void Prewarm()
    {
        foreach (int stageId in CareerManager.Instance.StagesData.Keys)
        {
            instantiator.GetOrCreate(stageId);
        }
    }

    public Career3DStageInstance GetInGameStage(int stageId)
    {
        return instantiator.GetInstance(stageId);
    }

    public void SetupStages(Dictionary<int, CareerStageData> stages, Career3DStadiumHandler stadiumHandler, bool keepConfigured)
    {
        foreach (CareerStageData stageData in stages.Values)
        {
            if (keepConfigured && instantiator.IsConfigured(stageData.ID))
                continue;

            instantiator.Setup(stageData, stadiumHandler.GetStagePlaceholder(stageData), stageData.ID == currentStage,
                !stadiumHandler.IsChapterUnlocked(stageData.chapterID));
        }

        if (OnStagesChaged != null)
        {
            OnStagesChaged(this, EventArgs.Empty);
        }
    }

    public void AnimateStageUpdate(int stageId, int stars)
    {
        Career3DStageInstance stageInstance = GetInGameStage(stageId);
        if (stageInstance == null)
        {
            StageInstance_OnMedalAnimationEnded(null, new Career3DStageInstance.OnStageEventEventArgs(stageId, 0));
            return;
        }

        stageInstance.OnMedalAnimationEnded += StageInstance_OnMedalAnimationEnded;
        stageInstance.AnimateMedalsReceived(stars, bronzeParticle, silverParticle, goldParticle);
    }

    void StageInstance_OnMedalAnimationEnded(object sender, Career3DStageInstance.OnStageEventEventArgs e)
    {
        if (sender != null)
        {
            ((Career3DStageInstance)sender).OnMedalAnimationEnded -= StageInstance_OnMedalAnimationEnded;
        }

        if (OnStageUpdateAnimationEnded != null)
        {
            OnStageUpdateAnimationEnded(this, new OnStageAnimationEndedEventArgs(e.stageId, e.stepId));
        }
    }

    public void AnimateStageUnlock(int stageId, int step)
    {
        Career3DStageInstance stageInstance = GetInGameStage(stageId);
        if (stageInstance == null)
        {
            StageInstance_OnUnlockAnimationEnded(null, new Career3DStageInstance.OnStageEventEventArgs(stageId, step));
            return;
        }

        stageInstance.OnUnlockAnimationEnded += StageInstance_OnUnlockAnimationEnded;
        stageInstance.AnimateStageUnlocked(unlockParticle, step);
    }

    void StageInstance_OnUnlockAnimationEnded(object sender, Career3DStageInstance.OnStageEventEventArgs e)
    {
        if (sender != null)
        {
            ((Career3DStageInstance)sender).OnUnlockAnimationEnded -= StageInstance_OnUnlockAnimationEnded;
        }

        if (OnStageUnlockAnimationEnded != null)
        {
            OnStageUnlockAnimationEnded(this, new OnStageAnimationEndedEventArgs(e.stageId, e.stepId));
        }
    }

    public void AnimateStageToCurrent(int stageId)
    {
        if (stageId == currentStage)
            return;

        Career3DStageInstance previousStage = GetInGameStage(currentStage);
        if (previousStage != null && previousStage.gameObject.activeInHierarchy)
        {
            previousStage.AnimateToNonCurrentStage();
        }

        Career3DStageInstance nextStage = GetInGameStage(stageId);
        if (nextStage != null && nextStage.gameObject.activeInHierarchy)
        {
            nextStage.AnimateToCurrentStage();
        }

        currentStage = stageId;
    }

    public void AnimateLinkToState(int stageId, float state, bool animate)
    {
        Career3DStageInstance stageInstance = GetInGameStage(stageId);
        Transform link = stageInstance != null ? stageInstance.transform.Find("link") : null;
        StateMaterialChanger linkChanger = link != null ? link.GetComponent<StateMaterialChanger>() : null;
        if (linkChanger == null)
            return;

        linkChanger.ChangeState((int)(state >= 1f ? Career3DStageInstance.StageState.On : Career3DStageInstance.StageState.Off));
    }
}
