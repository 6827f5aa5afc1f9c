// A page of the UI: a child of the UIManager found by its name; signals its targets when entered, shown and hidden.
using UnityEngine;

public class UIPage : MonoBehaviour
{
	public Signal onEnter = Signal.Create<UIPage>();
	public Signal onShow = Signal.Create<UIPage>();
	public Signal onHide = Signal.Create<UIPage>();

	internal void Show()
	{
		gameObject.SetActive(true);
		onEnter.Invoke(this);
		onShow.Invoke(this);
	}

	internal void Hide()
	{
		onHide.Invoke(this);
		gameObject.SetActive(false);
	}
}
