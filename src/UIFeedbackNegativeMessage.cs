// A short negative feedback message over the UI, gone after a few seconds.
using UnityEngine;
using UnityEngine.UI;

public class UIFeedbackNegativeMessage : MonoBehaviour
{
	private static string message;

	public Text tfMessage;
	public float duration = 2f;

	private float hideTime;

	public static void Setup(string msg)
	{
		message = msg;
	}

	public void OnShow()
	{
		tfMessage.text = message;
		hideTime = Time.realtimeSinceStartup + duration;
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void OnHide()
	{
		hideTime = 0f;
	}

	void Update()
	{
		if (hideTime > 0f && Time.realtimeSinceStartup >= hideTime)
			UIRoot.Instance.RemoveFeedbackNegativeMessage();
	}
}
