// A feedback message popup: title, message over a dimmed background, and an optional action when it is closed.
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIFeedbackMessage : MonoBehaviour
{
	private static string title;
	private static string message;
	private static Action onClose;

	public Text tfTitle;
	public Text tfMessage;
	public Image background;

	public static void Setup(string titleText, string msg, Action pFun)
	{
		title = titleText;
		message = msg;
		onClose = pFun;
	}

	public void OnShow(float bgAlpha)
	{
		tfTitle.text = title;
		tfMessage.text = message;
		Color color = background.color;
		background.color = new Color(color.r, color.g, color.b, bgAlpha);
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void Signal_OnCloseRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveFeedbackMessage();
		Action action = onClose;
		onClose = null;
		if (action != null)
			action();
	}
}
