// Stand-in for the Unity engine: Time, advanced by the headless frame loop.
namespace UnityEngine
{
    public static class Time
    {
        static float scaledTime, realTime, fixedTimeValue, frameDelta, unscaledFrameDelta;
        static bool inFixedStep;

        public static float time { get { return inFixedStep ? fixedTimeValue : scaledTime; } }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        public static float unscaledDeltaTime { get { return unscaledFrameDelta; } }
        public static float smoothDeltaTime { get { return frameDelta; } }
        public static float fixedTime { get { return fixedTimeValue; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        const float maximumDeltaTime = 0.3333333f;
        public static float realtimeSinceStartup { get { return realTime; } }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledFrameDelta = dt;
            realTime += dt;
            frameDelta = Mathf.Min(dt, maximumDeltaTime) * timeScale;
            scaledTime += frameDelta;
        }
        internal static void BeginFixedStep() { fixedTimeValue += fixedDeltaTime; inFixedStep = true; }
        internal static void EndFixedStep() { inFixedStep = false; }
        internal static void Reset()
        {
            scaledTime = realTime = fixedTimeValue = frameDelta = unscaledFrameDelta = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
