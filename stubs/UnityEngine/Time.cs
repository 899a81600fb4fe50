// Stand-in for the Unity engine: Time, advanced by the player loop with the real clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch _klok = Stopwatch.StartNew();
        static double _vorige = -1;

        public static float realtimeSinceStartup => (float)_klok.Elapsed.TotalSeconds;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        // Start of a frame; the step is capped at 1/3 s as the engine's maximumDeltaTime does.
        internal static void Vooruit()
        {
            double nu = _klok.Elapsed.TotalSeconds;
            float stap = _vorige < 0 ? 0.02f : (float)(nu - _vorige);
            _vorige = nu;
            unscaledDeltaTime = stap;
            deltaTime = stap > 0.333f ? 0.333f : stap;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
            frameCount++;
        }
    }
}
