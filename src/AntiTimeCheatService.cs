public static class AntiTimeCheatService
{
    public static bool isActive;
    public static bool canChangeTimeScale;
}
