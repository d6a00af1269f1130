// Stand-in for the Unity engine: flags that keep an object out of saving and the editor.
namespace UnityEngine
{
	[System.Flags]
	public enum HideFlags
	{
		DontSave = 4,
		HideAndDontSave = 13
	}
}
