// Stand-in for the Unity engine: the GUI event the current OnGUI pass handles.
namespace UnityEngine
{
	public sealed class Event
	{
		// Unity's numbers for the kinds of event the stand-in sends.
		internal const EventType MouseDown = (EventType)0;
		internal const EventType MouseUp = (EventType)1;
		internal const EventType KeyDown = (EventType)4;
		internal const EventType Repaint = (EventType)7;
		internal const EventType Used = (EventType)12;

		public static Event current { get; internal set; }

		public EventType type { get; set; }

		public KeyCode keyCode { get; set; }

		public char character { get; set; }

		// In GUI coordinates: pixels from the top-left corner.
		public Vector2 mousePosition { get; set; }

		public void Use()
		{
			this.type = Used;
		}

		// Asked only for key events, which every control sees as they are.
		public EventType GetTypeForControl(int controlID)
		{
			return this.type;
		}
	}
}
