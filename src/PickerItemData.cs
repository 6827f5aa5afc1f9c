using UnityEngine;

public class PickerItemData
{
    public int id;
    public GameObject prefab;
    public int xValue;
}
