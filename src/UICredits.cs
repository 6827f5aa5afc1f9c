// The credits panel: the credits text scrolled up from the start.
using UnityEngine;

public class UICredits : MonoBehaviour
{
	public RectTransform content;

	public void OnShow()
	{
		content.anchoredPosition = Vector2.zero;
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void Signal_OnCloseRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveCreditsPanel();
	}
}
