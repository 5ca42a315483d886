// Stand-in for UnityEngine (Unity engine): Time, simulated and advanced by Engine.Step.
namespace UnityEngine
{
    public static class Time
    {
        static float scaledTime, scaledDelta, unscaled, unscaledDelta, levelLoad;
        internal static float fixedTime;
        internal static bool inFixedStep;

        public static float time
        {
            get { return inFixedStep ? fixedTime : scaledTime; }
        }

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : scaledDelta; }
        }

        public static float unscaledTime
        {
            get { return unscaled; }
        }

        public static float unscaledDeltaTime
        {
            get { return unscaledDelta; }
        }

        /// <summary>
        /// In this stub it equals unscaledTime and moves only when Advance runs, unlike Unity,
        /// where it follows the real clock even within a frame.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return unscaled; }
        }

        public static float timeSinceLevelLoad
        {
            get { return time - levelLoad; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDelta = dt;
            unscaled += dt;
            scaledDelta = dt * timeScale;
            scaledTime += scaledDelta;
        }

        internal static void LevelLoaded()
        {
            levelLoad = scaledTime;
        }

        internal static void Reset()
        {
            scaledTime = scaledDelta = unscaled = unscaledDelta = levelLoad = fixedTime = 0f;
            inFixedStep = false;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
