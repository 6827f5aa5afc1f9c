/*
 * Two free-kick tutorial states: the main one only makes sure the main page is showing, while the
 * unlocked one points at it, shows the unlock popup at one step and hands over to the main state
 * on exit.
 */
using UnityEngine;

public class FreeKicksTutorialMain : TutorialState 
{
	public override void OnEnter () 
	{
		// Navigation is skipped while the bag-opening menu is up, so that menu is not replaced by
		// the main page.
		if (!UIRoot.Instance.MainPage.gameObject.activeInHierarchy && !UIRoot.Instance.OpenBagMenu.gameObject.activeInHierarchy)
		{
			UIManager.Instance.GoToPage("MainPage");
		}
	}

	public override void OnExit () 
	{
	}

	public override void OnInterrupt () 
	{
	}

	public override void OnStep (int step) 
	{
	}
}

public class FreeKicksUnlocked : TutorialState 
{
	public override void OnEnter () 
	{
		Manager<TutorialManager>.Get().StartUIAnimation("PointMain");
	}

	public override void OnExit () 
	{
		Manager<TutorialManager>.Get().FadeOutAllUIAnimations();
		// A normal exit moves on to FreeKicksMain, but an interrupt only ends the animations and
		// stays put.
		Manager<TutorialManager>.Get().GoToState((int)TutorialManager.FreeKicksState.FreeKicksMain);
	}

	public override void OnInterrupt () 
	{
		Manager<TutorialManager>.Get().EndAllUIAnimations();
	}

	public override void OnStep (int step) 
	{
		switch (step)
		{
		// Step 9 is the only step that acts; every other step is ignored.
		case 9:
		{
			UIManager.Instance.PushPopup("FreeKicksUnlockedPopup");
			break;
		}
		}
	}
}
