/*
 * Holds one drop-down row: its label, an optional value string and a check mark. It sends clicks
 * back to its owning UIDropDown by index.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDropDownItem : MonoBehaviour {

	public UIDropDown dropdown;
	public int idx;

	public Text tfLabel;
	public GameObject checkGo;

	string valueStr;

	public void Setup(string str, string valueStr = "")
	{
		tfLabel.text = str;
		this.valueStr = valueStr;
	}

	public void SetSelected(bool value)
	{
		// The check mark is optional.
		if (checkGo != null) checkGo.SetActive(value);
	}

	public void Signal_OnItemClick()
	{
		// The index comes from AddItem, so it matches the item's position in the dropdown's list.
		dropdown.Signal_OnItemClick(idx);
	}

	public string GetText()
	{
		return tfLabel.text;
	}

	public string GetValueStr()
	{
		return valueStr;
	}

}
