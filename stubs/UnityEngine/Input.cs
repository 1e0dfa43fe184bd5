// Stand-in for the Unity engine's Input, Touch and TouchPhase: touches and mouse state set by the host through EngineHost.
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

    public struct Touch
    {
        public Touch(int fingerId, Vector2 position, TouchPhase phase)
        {
            this.fingerId = fingerId;
            this.position = position;
            this.phase = phase;
            deltaPosition = Vector2.zero;
        }

        public int fingerId { get; }
        public Vector2 position { get; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; }
    }

    public static class Input
    {
        internal static Touch[] current = new Touch[0];
        internal static Touch[] pending = new Touch[0];
        internal static Vector3 mouse;
        internal static bool mouseHeld;
        internal static bool mouseHeldLastFrame;
        internal static bool mouseDown;
        internal static bool mouseUp;

        public static Touch[] touches
        {
            get { return (Touch[])current.Clone(); }
        }

        public static int touchCount
        {
            get { return current.Length; }
        }

        public static Vector3 mousePosition
        {
            get { return mouse; }
        }

        public static bool GetMouseButton(int button)
        {
            // Only button 0 (the left button) can report true here, and buttons 1 and 2 always
            // give false, unlike Unity, which also tracks the right and middle buttons.
            return button == 0 && mouseHeld;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && mouseDown;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && mouseUp;
        }

        internal static void Clear()
        {
            current = new Touch[0];
            pending = new Touch[0];
            mouse = Vector3.zero;
            mouseHeld = mouseHeldLastFrame = mouseDown = mouseUp = false;
        }

        internal static void BeginFrame()
        {
            current = pending;
            pending = new Touch[0];
            mouseDown = mouseHeld && !mouseHeldLastFrame;
            mouseUp = !mouseHeld && mouseHeldLastFrame;
            mouseHeldLastFrame = mouseHeld;
        }

        internal static void EndFrame()
        {
            current = new Touch[0];
            mouseDown = mouseUp = false;
        }
    }
}
