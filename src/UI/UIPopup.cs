// A popup of the UI: a child of the UIManager found by its name, stacked over the page; signals its targets when shown and hidden.
using UnityEngine;

public class UIPopup : MonoBehaviour
{
	public Signal onEnter = Signal.Create<UIPopup>();
	public Signal onShow = Signal.Create<UIPopup>();
	public Signal onHide = Signal.Create<UIPopup>();

	internal void Show()
	{
		gameObject.SetActive(true);
		transform.SetAsLastSibling();
		onEnter.Invoke(this);
		onShow.Invoke(this);
	}

	internal void Hide()
	{
		onHide.Invoke(this);
		gameObject.SetActive(false);
	}
}
