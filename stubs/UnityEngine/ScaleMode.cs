// Stand-in for the Unity engine: how GUI.DrawTexture fits a texture into a rectangle.
namespace UnityEngine
{
	public enum ScaleMode
	{
		ScaleAndCrop = 1
	}
}
