public static class ItemSlot
{
    public const int OUTFIT = 2;
}
