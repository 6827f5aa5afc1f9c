/*
 * Stores the slot item type it shows and writes that type's enum name into its label.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISlotItem : MonoBehaviour 
{
    public Text tfLabelTemp;

    public SpinAndWinData.SlotItemType itemType;

    public void Setup(SpinAndWinData.SlotItemType _itemType)
    {
        this.itemType = _itemType;
        this.tfLabelTemp.text = this.itemType.ToString();
    }
}
