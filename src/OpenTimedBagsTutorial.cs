/*
 * Guides the player through opening a timed bag. Update advances from step 0 once a bag is ready,
 * and OnStep shows the cooldown text, then the tap animation, then clears the animations. Entering
 * or stepping with no full slots ends the tutorials at once. On exit, control goes to state 8
 * unless MatchWithBotFreeKicks is already done, in which case the tutorials end.
 */
using Soccer;
using UnityEngine;

public class OpenTimedBagsTutorial : TutorialState {
    public OpenTimedBagsTutorial () :base(){
    }

	public void Update(){
		// Only step 0 waits on a ready bag; later steps are advanced elsewhere.
		if (Manager<TutorialManager>.Get().IsInStep(0) &&
            Manager<TimedBagManager>.Get().IsThereBagReady())
        {
			Manager<TutorialManager>.Get().Step();
		}
	}

	public override void OnEnter() {
        // With no filled bag slot there is nothing to open, so the tutorials end before any text
        // is shown.
        if(Manager<TimedBagManager>.Get().FullSlotsNumber() <= 0)
        {
            Manager<TutorialManager>.Get().EndTutorials();
            return;
        }
    }

    public override void OnExit() {
		SoccerAnalyticsEvents.Instance.OnTutorialStateDone();

        SoccerPromotions.Instance.RequestPromoSystemRestart();
        Manager<TutorialManager>.Get().FadeOutAllUIAnimations();
        Manager<TutorialManager>.Get().HideTutorialText();

        // The choice of next state depends on whether MatchWithBotFreeKicks has been completed.
        if(Manager<TutorialManager>.Get().GetStateDone(typeof(MatchWithBotFreeKicks)))
        {
			Manager<TutorialManager>.Get().EndTutorials();
        }
        else
        {
            Manager<TutorialManager>.Get().GoToState(8);
        }
    }

    public override void OnInterrupt() {
        Manager<TutorialManager>.Get().EndAllUIAnimations();
        Manager<TutorialManager>.Get().HideTutorialText();
    }

    public override void OnStep(int step) {
        // Re-checked on every step, since the slots may have emptied after entry.
        if(Manager<TimedBagManager>.Get().FullSlotsNumber() <= 0)
        {
            Manager<TutorialManager>.Get().EndTutorials();
            return;
        }

        if(step == 0) {
            Manager<TutorialManager>.Get().ShowTutorialText(LocalizationManager.Instance.GetLocaleString("tutorial_bags_cooldown"));
        }
        if(step == 1) {
            Manager<TutorialManager>.Get().HideTutorialText();
            Manager<TutorialManager>.Get().FadeIntoUIAnimation("BagTap");
        }
        if(step == 2) {
            Manager<TutorialManager>.Get().EndAllUIAnimations();
        }
    }
}
