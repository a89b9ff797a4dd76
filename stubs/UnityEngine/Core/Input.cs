// Stand-in for Unity: Input with touches and keys fed by EngineHost (one press or release per frame).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal enum EventKind
        {
            Down,
            Move,
            Up,
            Key
        }

        private struct InputEvent
        {
            public EventKind kind;
            public Vector2 position;
            public KeyCode key;
        }

        private sealed class Finger
        {
            public int id;
            public Vector2 position;
            public Vector2 previous;
            public TouchPhase phase;
        }

        private static readonly Queue<InputEvent> pending = new Queue<InputEvent>();
        private static readonly List<Finger> fingers = new List<Finger>();
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static Vector3 lastMousePosition;
        private static bool buttonDown;
        private static bool buttonUp;
        private static Touch[] touchArray = new Touch[0];

        public static Vector3 mousePosition { get { return lastMousePosition; } }

        /// <summary>
        /// Only button 0 is ever reported, held while any touch has not ended. Buttons 1 and 2,
        /// which Unity reports for the right and middle mouse buttons, always give false here, and
        /// the same holds for GetMouseButtonDown and GetMouseButtonUp.
        /// </summary>
        public static bool GetMouseButton(int button)
        {
            return button == 0 && fingers.Exists(finger => finger.phase != TouchPhase.Ended);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && buttonDown;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && buttonUp;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static int touchCount { get { return touchArray.Length; } }
        public static Touch[] touches { get { return (Touch[])touchArray.Clone(); } }

        public static Touch GetTouch(int index)
        {
            return touchArray[index];
        }

        internal static void Enqueue(EventKind kind, Vector2 position, KeyCode key)
        {
            pending.Enqueue(new InputEvent { kind = kind, position = position, key = key });
        }

        internal static void BeginFrame()
        {
            fingers.RemoveAll(finger => finger.phase == TouchPhase.Ended);
            foreach (Finger finger in fingers)
            {
                finger.previous = finger.position;
                finger.phase = TouchPhase.Stationary;
            }
            buttonDown = false;
            buttonUp = false;
            keysDown.Clear();
            while (pending.Count > 0 && apply(pending.Peek()))
            {
                pending.Dequeue();
            }
            touchArray = fingers.ConvertAll(finger => new Touch
            {
                fingerId = finger.id,
                position = finger.position,
                deltaPosition = finger.phase == TouchPhase.Began ? Vector2.zero : finger.position - finger.previous,
                phase = finger.phase
            }).ToArray();
            if (fingers.Count > 0)
            {
                lastMousePosition = fingers[0].position;
            }
        }

        private static bool apply(InputEvent inputEvent)
        {
            bool endedThisFrame = fingers.Exists(finger => finger.phase == TouchPhase.Ended);
            switch (inputEvent.kind)
            {
                case EventKind.Down:
                    if (endedThisFrame)
                    {
                        return false;
                    }
                    buttonDown |= fingers.Count == 0;
                    fingers.Add(new Finger { id = fingers.Count, position = inputEvent.position, previous = inputEvent.position, phase = TouchPhase.Began });
                    return true;
                case EventKind.Move:
                    if (fingers.Count == 0)
                    {
                        lastMousePosition = inputEvent.position;
                        return true;
                    }
                    if (endedThisFrame)
                    {
                        return false;
                    }
                    Finger last = fingers[fingers.Count - 1];
                    last.position = inputEvent.position;
                    if (last.phase != TouchPhase.Began)
                    {
                        last.phase = last.position == last.previous ? TouchPhase.Stationary : TouchPhase.Moved;
                    }
                    return true;
                case EventKind.Up:
                    if (fingers.Exists(finger => finger.phase == TouchPhase.Began))
                    {
                        return false;
                    }
                    foreach (Finger finger in fingers)
                    {
                        finger.phase = TouchPhase.Ended;
                    }
                    buttonUp |= fingers.Count > 0;
                    return true;
                default:
                    if (keysDown.Contains(inputEvent.key))
                    {
                        return false;
                    }
                    keysDown.Add(inputEvent.key);
                    return true;
            }
        }

        internal static void Clear()
        {
            pending.Clear();
            fingers.Clear();
            keysDown.Clear();
            buttonDown = false;
            buttonUp = false;
            touchArray = new Touch[0];
            lastMousePosition = Vector3.zero;
        }
    }
}
