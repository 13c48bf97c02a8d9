// Stand-in for UnityEngine.Time: simulated clock advanced by EngineLoop (1/60 s frames, fixed steps of fixedDeltaTime).
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, unscaledTimeD, fixedTimeD, levelLoadTimeD;
        static float frameDelta, frameUnscaledDelta;
        internal static bool inFixed;

        public static float time => (float)(inFixed ? fixedTimeD : timeD);
        public static float unscaledTime => (float)unscaledTimeD;
        /// <summary>
        /// Equals the simulated unscaled clock, so it holds still within a frame; Unity reports
        /// real elapsed time, which advances between calls.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaledTimeD;
        public static float timeSinceLevelLoad => (float)((inFixed ? fixedTimeD : timeD) - levelLoadTimeD);
        public static float deltaTime => inFixed ? fixedDeltaTime : frameDelta;
        public static float unscaledDeltaTime => frameUnscaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(double seconds)
        {
            frameCount++;
            frameUnscaledDelta = (float)seconds;
            double scaled = seconds * timeScale;
            frameDelta = (float)scaled;
            timeD += scaled;
            unscaledTimeD += seconds;
        }

        // Starts the next fixed step if the fixed clock is behind the frame clock.
        internal static bool BeginFixedStep()
        {
            double step = fixedDeltaTime;
            if (step <= 0 || fixedTimeD + step > timeD + 1e-6) return false;
            fixedTimeD += step;
            inFixed = true;
            return true;
        }

        internal static void EndFixedStep() => inFixed = false;

        internal static void LevelLoaded() => levelLoadTimeD = timeD;

        internal static void ResetClock()
        {
            timeD = unscaledTimeD = fixedTimeD = levelLoadTimeD = 0;
            frameDelta = frameUnscaledDelta = 0;
            inFixed = false;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
