/// <summary>Loading of project files named by their path (the package's file mappings).</summary>
public static class F
{
	public static class PathUtility
	{
		/// <summary>The asset at the project path (e.g. "Assets/Resources/Splash01.png").</summary>
		public static UnityEngine.Object Import(string path)
		{
			return RuntimeFlags.PathUtility.LoadFromResources(path);
		}
	}
}
