// Shows one of a button's state children ("normal", "over", "selected", "disabled") and signals its targets when it turns normal or disabled.
using UnityEngine;

public class ButtonStateSwapper : MonoBehaviour
{
	public Signal onNormal = Signal.Create<ButtonStateSwapper>();
	public Signal onDisabled = Signal.Create<ButtonStateSwapper>();

	private bool selected;
	private bool disabled;

	public void SetSelected(bool selected)
	{
		this.selected = selected;
		Refresh();
	}

	public void SetEnabled()
	{
		disabled = false;
		Refresh();
	}

	public void SetDisabled()
	{
		disabled = true;
		Refresh();
	}

	private void Refresh()
	{
		Transform disabledState = transform.Find("disabled");
		string shown = disabled && disabledState != null ? "disabled" : (selected ? "selected" : "normal");
		foreach (string state in new[] { "normal", "over", "selected", "disabled" })
		{
			Transform child = transform.Find(state);
			if (child != null)
				child.gameObject.SetActive(state == shown);
		}
		if (disabled)
			onDisabled.Invoke(this);
		else
			onNormal.Invoke(this);
	}
}
