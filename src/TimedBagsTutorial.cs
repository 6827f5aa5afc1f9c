/*
 * Guides the player through opening a timed bag. Step 0 starts a delayed pointer animation; step 1
 * switches to a bag-tap animation with text; step 2 fades into an unlock-click animation and hides
 * the text. OnEnter and OnStep both end the tutorials when no bag slot is full.
 */
using UnityEngine;


public class TimedBagsTutorial : TutorialState
{
    /// <summary>
    /// Previous step, so step 1 knows whether to restart animations or fade into BagTap.
    /// </summary>
    private int oldStep;
    private bool exited;

    public override void OnEnter()
    {
        // A full-slot count of zero or less ends the tutorials before any state is set.
        if (Manager<TimedBagManager>.Get().FullSlotsNumber() <= 0)
        {
            Manager<TutorialManager>.Get().EndTutorials();
            return;
        }

        exited = false;

        if (Manager<TimedBagManager>.Get().FullSlotsNumber() <= 0)
        {
            if (Manager<TutorialManager>.Get().GetStateDone(typeof(MatchWithBotFreeKicks)))
            {
                exited = true;
                Manager<TutorialManager>.Get().EndTutorials();
            }
            else
            {
                exited = true;
                Manager<TutorialManager>.Get().GoToState(8);
            }
        }
    }

    /// <summary>
    /// Fades animations out on a normal exit, whereas OnInterrupt ends them at once.
    /// </summary>
    public override void OnExit()
    {
        SoccerAnalyticsEvents.Instance.OnTutorialStateDone();

        Manager<TutorialManager>.Get().FadeOutAllUIAnimations();
        Manager<TutorialManager>.Get().HideTutorialText();
    }

    public override void OnInterrupt()
    {
        Manager<TutorialManager>.Get().EndAllUIAnimations();
        Manager<TutorialManager>.Get().HideTutorialText();
    }

    /// <summary>
    /// Slots are checked again on every step, so the tutorials end as soon as no slot is full.
    /// </summary>
    public override void OnStep(int step)
    {
        if (Manager<TimedBagManager>.Get().FullSlotsNumber() <= 0)
        {
            Manager<TutorialManager>.Get().EndTutorials();
            return;
        }

        if (exited)
            return;

        if (step == 0)
        {
            Manager<TutorialManager>.Get().StartUIAnimation("PointMainDelayed", 1.0f, 0);

            oldStep = 0;
        }

        if (step == 1)
        {
            // Coming from step 0, the pointer animation is ended outright and BagTap starts fresh;
            // otherwise the tutorial fades into BagTap.
            if (oldStep == 0)
            {
                Manager<TutorialManager>.Get().EndAllUIAnimations();
                Manager<TutorialManager>.Get().StartUIAnimation("BagTap", 1.0f, 0);
            }
            else
            {
                Manager<TutorialManager>.Get().FadeIntoUIAnimation("BagTap");
            }

            Manager<TutorialManager>.Get().ShowTutorialText(LocalizationManager.Instance.GetLocaleString("tutorial_bags_start_01"));

            oldStep = 1;
        }
        else if (step == 2)
        {
            Manager<TutorialManager>.Get().FadeIntoUIAnimation("ClickUnlock");
            Manager<TutorialManager>.Get().HideTutorialText();

            oldStep = 2;
            
        }
    }
}
