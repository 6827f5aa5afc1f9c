/*
 * Slot item kinds. The only member, ITEM_1, is 1, so the default value 0 names no member.
 */
namespace SpinAndWinData
{

    public enum SlotItemType : int
    {
        ITEM_1 = 1
    }
}
