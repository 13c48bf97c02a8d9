// Stand-in for UnityEngine.Input (one pointer seen as both touch and mouse, plus keys), with Touch, TouchPhase and KeyCode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended }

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
        Escape = 27,
        Mouse0 = 323
    }

    public static class Input
    {
        static bool down, wasDown;
        static Vector2 pos, lastPos;
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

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
            // tapCount is always 1 in this stub, where Unity counts quick repeated taps; deltaTime
            // is the unscaled frame time, not the time since the touch last changed.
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

        public static Vector3 mousePosition => new Vector3(pos.x, pos.y, 0);
        /// <summary>
        /// Only button 0 is ever down in this stub; Unity also reports the other mouse buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && down;
        public static bool GetMouseButtonDown(int button) => button == 0 && down && !wasDown;

        public static bool GetKeyDown(KeyCode key) => key == KeyCode.Mouse0 ? GetMouseButtonDown(0) : keysDown.Contains(key);

        internal static void EndFrame()
        {
            wasDown = down;
            lastPos = pos;
            keysDown.Clear();
        }

        internal static void ResetState()
        {
            down = wasDown = false;
            pos = lastPos = Vector2.zero;
            keysDown.Clear();
        }
    }
}
