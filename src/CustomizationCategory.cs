public static class CustomizationCategory
{
    public const int Jersey = 2;
    public const int Shorts = 3;
}
