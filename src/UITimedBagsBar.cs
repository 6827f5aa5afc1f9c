// The main page's bar of timed bag slots, one item per slot of the timed bags manager.
using UnityEngine;

public class UITimedBagsBar : MonoBehaviour
{
	public UITimedBagItem[] slots;

	public void OnShow()
	{
		TimedBagManager manager = Manager<TimedBagManager>.Get();
		gameObject.SetActive(TimedBagManager.AreTimedBagsEnabled);

		for (int i = 0; i < slots.Length; i++)
			slots[i].Setup(i < manager.BagsSlots.Count ? manager.BagsSlots[i] : null, false);
	}
}
