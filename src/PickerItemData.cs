// An item offered in a reward picker section: its id, the prefab that shows it and its amount.
using UnityEngine;

public class PickerItemData
{
	public int id;
	public GameObject prefab;
	public int xValue;
}
