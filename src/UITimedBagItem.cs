// A timed bag slot of the bags bar: the bag's icon, its opening countdown or ready state, and its info panel on a tap.
using System;
using UnityEngine;
using UnityEngine.UI;

public class UITimedBagItem : MonoBehaviour
{
	public Image icon;
	public GameObject emptyGo;
	public GameObject startGo;
	public GameObject readyGo;
	public Text tfTimer;
	public Animation appearAnim;

	TimedBag bag;

	public void Setup(TimedBag timedBag, bool animate)
	{
		bag = timedBag;
		bool empty = bag == null;
		emptyGo.SetActive(empty);
		icon.gameObject.SetActive(!empty);

		if (empty)
		{
			SetupStatus(false, false);
			tfTimer.gameObject.SetActive(false);
			return;
		}

		icon.sprite = Manager<UIData>.Get().GetTimedBadSprite(bag.data.Category);
		bool canStart = bag.state == TimedBag.TimedBagState.collected && !Manager<TimedBagManager>.Get().IsThereBagOpening();
		SetupStatus(canStart, bag.state == TimedBag.TimedBagState.ready);
		tfTimer.gameObject.SetActive(bag.state == TimedBag.TimedBagState.waiting);

		if (animate && appearAnim != null)
			appearAnim.Play();
	}

	public void SetupStatus(bool canStart, bool ready)
	{
		startGo.SetActive(canStart);
		readyGo.SetActive(ready);
	}

	void Update()
	{
		if (bag == null || bag.state != TimedBag.TimedBagState.waiting)
			return;

		float seconds = Mathf.Max(0f, Manager<TimedBagManager>.Get().CurrentOpeningBagTimer());
		tfTimer.text = GameManager.Instance.GetTimeString(TimeSpan.FromSeconds(seconds), true);
	}

	public void Signal_OnBagRelease()
	{
		if (bag == null || !UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.ShowInfoTimedBagPanel(bag, this);
	}
}
