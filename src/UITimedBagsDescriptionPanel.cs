// The description of timed bags: how slots are filled by matches and how long each bag takes to open.
using UnityEngine;
using UnityEngine.UI;

public class UITimedBagsDescriptionPanel : MonoBehaviour
{
	public Text tfSlotsUsed;

	public void OnShow()
	{
		TimedBagManager manager = Manager<TimedBagManager>.Get();
		tfSlotsUsed.text = manager.FullSlotsNumber() + "/" + manager.BagsSlots.Count;
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void OnHide()
	{
	}

	public void Signal_OnCloseRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveTimedBagDescriptionPanel();
	}
}
