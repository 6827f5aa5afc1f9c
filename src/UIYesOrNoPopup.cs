// A yes-or-no question popup: localized title, description and buttons; the answer goes to the asker's callback.
using UnityEngine;
using UnityEngine.UI;

public class UIYesOrNoPopup : MonoBehaviour
{
	public delegate void YesOrNoResponse(bool yes);

	public Text tfTitle;
	public Text tfDescr;
	public Text tfYes;
	public Text tfNo;

	YesOrNoResponse callback;

	public void Configure(string titleId, string descrId, string yesId, string noId, YesOrNoResponse callback)
	{
		this.callback = callback;
		SetText(tfTitle, titleId);
		SetText(tfDescr, descrId);
		SetText(tfYes, yesId);
		SetText(tfNo, noId);
	}

	static void SetText(Text text, string localeId)
	{
		if (text != null && !string.IsNullOrEmpty(localeId))
			text.text = LocalizationManager.Instance.GetLocaleString(localeId);
	}

	public void Signal_OnYesRelease()
	{
		Answer(true);
	}

	public void Signal_OnNoRelease()
	{
		Answer(false);
	}

	void Answer(bool yes)
	{
		if (!UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		UIManager.Instance.RemovePopupFromStack("YesOrNoPopup");
		YesOrNoResponse response = callback;
		callback = null;
		if (response != null)
			response(yes);
	}
}
