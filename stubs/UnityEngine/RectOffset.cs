// Stand-in for the Unity engine: the edge offsets of a GUI style (border, padding).
namespace UnityEngine
{
	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
	}
}
