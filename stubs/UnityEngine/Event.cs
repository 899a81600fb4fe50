// Stand-in for the Unity engine: the IMGUI event (Event.current) and its kinds. The mouse position
// is kept in GUI coordinates of the screen and read back through GUI.matrix, groups and scroll views.
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12, ContextClick = 16,
        TouchDown = 30, TouchUp = 31, TouchMove = 32, TouchStationary = 35,
    }

    public enum FocusType { Keyboard = 1, Passive = 2 }

    public sealed class Event
    {
        internal Vector2 _muis, _delta;

        public static Event current { get; internal set; }

        public EventType type { get; set; }
        public int button { get; internal set; }
        public KeyCode keyCode { get; internal set; }
        public char character { get; internal set; }
        public bool shift { get; internal set; }

        // Where the mouse is in the coordinates the drawing code uses right now.
        public Vector2 mousePosition => GuiLus.Lokaal(_muis);

        public Vector2 delta => GuiLus.Lokaal(_delta) - GuiLus.Lokaal(Vector2.zero);

        public void Use() => type = EventType.Used;
    }
}
