// Stand-in for UnityEngine's Time and Input: simulated time that the frame loop advances by a fixed
// step, and keys and touches that the host sets for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now, unscaledNow;
        internal static int frames;
        // The frame a yield or Invoke belongs to: between frames (host calls) it is the last one.
        internal static int stamp => EngineHost.inFrame ? frames : frames - 1;
        static float delta = EngineHost.FrameStep, unscaledDelta = EngineHost.FrameStep, scale = 1f;

        public static float time => (float)now;
        public static float deltaTime => delta;
        public static float unscaledTime => (float)unscaledNow;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float realtimeSinceStartup => (float)unscaledNow;
        public static int frameCount => frames;

        public static float timeScale
        {
            get => scale;
            set => scale = value < 0f ? 0f : value;
        }

        internal static void Advance(float step)
        {
            frames++;
            unscaledDelta = step;
            delta = step * scale;
            now += delta;
            unscaledNow += step;
        }

        internal static void Reset()
        {
            now = unscaledNow = 0;
            frames = 0;
            scale = 1f;
            delta = unscaledDelta = EngineHost.FrameStep;
        }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), nextKeys = new HashSet<KeyCode>();
        static int touches, nextTouches;

        // A key pressed by the host is down, held and released within one frame.
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keys.Contains(key);
        public static int touchCount => touches;

        internal static void Press(KeyCode key) => nextKeys.Add(key);
        internal static void Touch(int count) => nextTouches = count;

        internal static void BeginFrame()
        {
            keys.Clear();
            keys.UnionWith(nextKeys);
            nextKeys.Clear();
            touches = nextTouches;
            nextTouches = 0;
        }

        internal static void EndFrame()
        {
            keys.Clear();
            touches = 0;
        }

        internal static void Reset()
        {
            EndFrame();
            nextKeys.Clear();
            nextTouches = 0;
        }
    }
}
