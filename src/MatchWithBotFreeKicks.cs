/*
 * Tutorial state with no behaviour of its own. On exit it routes to BeforeTimedBagsTutorial unless
 * TimedBagsTutorial is already done, and otherwise ends the tutorials.
 */
using UnityEngine;
using Soccer;
using Soccer.Goalkeeper;
using Soccer.Player;
using Soccer.Lighting;
using DALTETEC.Math;
using Soccer.Cameras;

public class MatchWithBotFreeKicks :TutorialState {

    public MatchWithBotFreeKicks () :base()
    {

    }

    public override void OnEnter() {
    }

    public override void OnExit() {
		SoccerAnalyticsEvents.Instance.OnTutorialStateDone();

		if(!Manager<TutorialManager>.Get().GetStateDone(typeof(TimedBagsTutorial))) {
            Manager<TutorialManager>.Get().GoToState(typeof(BeforeTimedBagsTutorial));
        }
        else {
			Manager<TutorialManager>.Get().EndTutorials ();
        }
    }

    public override void OnInterrupt() {
    }

    public override void OnStep(int step) {
    }
}
