/*
 * Tutorial state with no behaviour of its own. On exit it reports completion to analytics and
 * moves to FreeKicksUnlocked.
 */
using UnityEngine;
using Soccer;
using Soccer.Goalkeeper;
using Soccer.Player;
using Soccer.Lighting;
using DALTETEC.Math;
using Soccer.Cameras;

public class MatchWithBotShootingRace : TutorialState  {
	
	public MatchWithBotShootingRace ():base() {
		
	}
	
	public override void OnEnter() {
	}
	
	public override void OnExit() {
		SoccerAnalyticsEvents.Instance.OnTutorialStateDone();

        Manager<TutorialManager>.Get().GoToState(typeof(FreeKicksUnlocked));
	}
	
	public override void OnInterrupt() {
	}
	
	public override void OnStep(int step) {
	}
}
