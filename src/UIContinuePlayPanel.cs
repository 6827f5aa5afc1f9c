// Shown when a mini game runs out of time or lives without the stars needed: the player ends it and gets its result.
using UnityEngine;

public class UIContinuePlayPanel : MonoBehaviour
{
	public void OnShow()
	{
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void OnHide()
	{
	}

	public void Signal_OnGiveUpRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveContinuePlayPanel();
		Manager<Soccer.GameplayManager>.Get().ShowEndMinigame(0);
	}
}
