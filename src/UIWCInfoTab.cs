/*
 * Fills the cup info tab for the active special event. OnShow reads the event, its event data and
 * its cup data from SpecialEventsManager, then sets the user's cup and avatar, lays out the prize
 * rows and picks the guaranteed-cards text. SetupPrizes builds stagesWithPrize, and OnShow reads
 * that list right after, so the call order matters. Clear, StopAnimations and StartAnimations work
 * on the same prizesPool rows and are driven by the popup that owns this tab, which also calls
 * Show to run OnShow without a UIPopup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIWcInfoTab : UISpecialEventCupInfoPopup {

    protected override void OnShow(UIPopup popup)
    {
        activeEvent = Manager<SpecialEventsManager>.Get().GetActiveEvent(false);
        so = Manager<SpecialEventsManager>.Get().GetEventRamData(activeEvent.thisEventId).data;
        soCup = Manager<SpecialEventsManager>.Get().GetCupRamData(activeEvent.thisEventId).data;

        // The cup uses the last entry of badgeBgs, so that array must not be empty or the index of
        // Length - 1 throws.
        UISliderElementContent cupSliderContent = new UISliderElementContent(so.Logo, 0, so.badgeBgs[so.badgeBgs.Length - 1], true);
        userCup.SetNewContent(cupSliderContent, 0);

        // The downloaded avatar is used only when it has been received and is not null; otherwise
        // the shared default sprite is shown.
        if (PlayerData.Instance.avatarReceived && PlayerData.Instance.userData.avatar != null)
        {
            userIcon.sprite = PlayerData.Instance.userData.avatar;
        }
        else
        {
            userIcon.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
        }

        coinsInfo.SetLocalizationId("special_event_coins_leaderboard");
        title.SetLocalizationId("special_event_display_cups_profile");

        // This must run before the loop below, because it rebuilds stagesWithPrize from the
        // current event.
        SetupPrizes();

        bool hadGuaranteedCards = false;
        if (stagesWithPrize.Count > 0)
        {
            // Stages are walked from last to first, so the latest prize stage with an info text
            // wins. For example, with prize stages at positions 2, 5 and 9, where only stage 5's
            // first reward has an infoTextId, stage 5's text is shown.
            for (int i = stagesWithPrize.Count - 1; i >= 0; --i)
            {
                List<SpecialEventReward> rewards = activeEvent.GetRewards(stagesWithPrize[i].stagePosition);

                // Only the first reward of each stage is checked, so each prize stage must return
                // at least one reward.
                SpecialEventReward reward = rewards[0];

                if (!string.IsNullOrEmpty(reward.infoTextId))
                {
                    guaranteedCardsTf.SetLocalizationId(reward.infoTextId, true, true);
                    hadGuaranteedCards = true;
                    break;
                }
            }
        }

        if (!hadGuaranteedCards)
        {
            guaranteedCardsTf.gameObject.SetActive(false);
        }

        exiting = false;
    }

    void SetupPrizes()
    {
        stagesWithPrize = new List<SpecialEventStageDescription>();
        // A stage is kept only when the event reports a prize for its position, and the event's
        // stage order is kept.
        foreach (SpecialEventStageDescription stage in activeEvent.thisEvent.stages)
        {
            if (activeEvent.StageHasAnyPrize(stage.stagePosition))
            {
                stagesWithPrize.Add(stage);
            }
        }

        // Pooled row i shows prize stage i, and spare rows are hidden. For example, with 4 pooled
        // rows and 6 prize stages, only the first 4 stages appear; with 2 prize stages, rows 2 and
        // 3 are switched off.
        for (int i = 0; i < prizesPool.Count; ++i)
        {
            if (i < stagesWithPrize.Count)
            {
                SpecialEventStageDescription stage = stagesWithPrize[i];

                prizesPool[i].gameObject.SetActive(true);

                // The stage's cup value is passed one lower than its enum value.
                prizesPool[i].Setup( activeEvent.GetRewards(stage.stagePosition), soCup.CupUIPrefab,
                                    so.cupSpriteLogoTransformPrefab, (int)stagesWithPrize[i].cup - 1,
                                    stagesWithPrize[i].stagePosition, so, activeEvent.ShouldReceiveCup(stage.stagePosition),
                                    true, false);
            }
            else
            {
                prizesPool[i].gameObject.SetActive(false);
            }
        }
    }

    public void Clear()
    {
        for (int i = 0; i < prizesPool.Count; ++i)
        {
            // Only rows visible in the hierarchy get OnClose, so rows hidden by SetupPrizes are
            // skipped.
            if (prizesPool[i].gameObject.activeInHierarchy)
            {
                prizesPool[i].OnClose();
            }
        }
    }

    public void StopAnimations()
    {
        // Returns at once when prizesPool is null, so the popup can switch tabs without checking
        // the pool first.
        if (prizesPool == null) { return; }

        foreach (SpecialEventCupPrizeInfo info in prizesPool)
        {
            info.StopCoroutines();
        }
    }

    public void StartAnimations()
    {
        if (prizesPool == null) { return; }

        foreach (SpecialEventCupPrizeInfo info in prizesPool)
        {
            info.RestartAnimations();
        }
    }


    public void Show()
    {
        // OnShow never reads its popup argument, so passing null is enough here.
        OnShow(null);
    }

}
