// Stand-in for UnityEngine.Input (one pointer seen as both touch and mouse, plus keys), with Touch, TouchPhase and KeyCode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        static bool down, wasDown;
        static Vector2 pos, lastPos;
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

        // Stand-in: the single finger (and mouse button 0) is down or up at this screen position from the next frame on.
        public static void SetPointer(bool isDown, Vector2 screenPos)
        {
            down = isDown;
            pos = screenPos;
        }

        // Stand-in: the key is down during the next frame only.
        public static void PressKey(KeyCode key) => keysDown.Add(key);

        public static int touchCount => down || wasDown ? 1 : 0;

        public static Touch GetTouch(int index)
        {
            if (index != 0 || touchCount == 0) throw new ArgumentException("Index out of bounds.");
            TouchPhase phase = !down ? TouchPhase.Ended : !wasDown ? TouchPhase.Began : pos != lastPos ? TouchPhase.Moved : TouchPhase.Stationary;
            return new Touch
            {
                fingerId = 0,
                position = pos,
                rawPosition = pos,
                deltaPosition = wasDown ? pos - lastPos : Vector2.zero,
                deltaTime = Time.unscaledDeltaTime,
                tapCount = 1,
                phase = phase
            };
        }

        public static Touch[] touches => touchCount == 0 ? Array.Empty<Touch>() : new[] { GetTouch(0) };

        public static Vector3 mousePosition => new Vector3(pos.x, pos.y, 0);
        public static bool GetMouseButton(int button) => button == 0 && down;
        public static bool GetMouseButtonDown(int button) => button == 0 && down && !wasDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && !down && wasDown;

        public static bool GetKeyDown(KeyCode key) => key == KeyCode.Mouse0 ? GetMouseButtonDown(0) : keysDown.Contains(key);
        public static bool GetKey(KeyCode key) => key == KeyCode.Mouse0 ? GetMouseButton(0) : keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => key == KeyCode.Mouse0 ? GetMouseButtonUp(0) : keysUp.Contains(key);
        public static bool anyKeyDown => keysDown.Count > 0 || GetMouseButtonDown(0);
        public static bool anyKey => keysDown.Count > 0 || down;

        internal static void EndFrame()
        {
            wasDown = down;
            lastPos = pos;
            keysUp.Clear();
            keysUp.UnionWith(keysDown);
            keysDown.Clear();
        }

        internal static void ResetState()
        {
            down = wasDown = false;
            pos = lastPos = Vector2.zero;
            keysDown.Clear();
            keysUp.Clear();
        }
    }
}
