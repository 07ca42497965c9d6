// Stand-in for the engine's Time (UnityEngine): the clock that EngineHost advances each frame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // Unity caps deltaTime at Time.maximumDeltaTime; here the host's dt is scaled and used
            // as given.
            deltaTime = dt * timeScale;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }
        internal static void LevelLoaded() { timeSinceLevelLoad = 0f; }
        internal static void ResetClock() { time = deltaTime = unscaledTime = unscaledDeltaTime = timeSinceLevelLoad = 0f; frameCount = 0; timeScale = 1f; }
    }
}
