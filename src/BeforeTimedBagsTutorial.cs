/*
 * Tutorial state that starts the "PointMainDelayed" UI animation on entry and ends every tutorial
 * UI animation when it is left or interrupted; its steps do nothing.
 */
using UnityEngine;

public class BeforeTimedBagsTutorial : TutorialState 
{
	public override void OnEnter () 
	{
		Manager<TutorialManager>.Get().StartUIAnimation("PointMainDelayed");
	}

	public override void OnExit () 
	{
		Manager<TutorialManager>.Get().EndAllUIAnimations();
	}

	public override void OnInterrupt () 
	{
		Manager<TutorialManager>.Get().EndAllUIAnimations();
	}

	public override void OnStep (int step) 
	{
	}
}
