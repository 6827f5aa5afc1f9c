public enum CustomizationSlotType
{
    Ball = 1,
    Stadium,
    Gloves,
    Outfit
}
