using System.IO;
using UnityEngine;

/// <summary>
/// What the build shipped with: the version of its main bundles and its source revision, read
/// from Assets/Resources/BuildInfo.txt ("MainBundleVersion=3", "SvnRevision=1234" lines). Without
/// that file the main bundle version is the one in the local settings.
/// </summary>
public class BuildInfo
{
	private static BuildInfo current;

	public int MainBundleVersion;

	public string SvnRevision = string.Empty;

	/// <summary>
	/// The running build's info.
	/// </summary>
	public static BuildInfo A()
	{
		if (BuildInfo.current == null)
		{
			BuildInfo info = new BuildInfo();
			info.MainBundleVersion = Client.Logger.GetArguments().GsEditorMainBundleVersion;
			TextAsset asset = Resources.Load("BuildInfo") as TextAsset;
			if (asset != null)
			{
				using (StringReader reader = new StringReader(asset.text))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						int separator = line.IndexOf('=');
						if (separator < 0)
						{
							continue;
						}
						string value = line.Substring(separator + 1).Trim();
						switch (line.Substring(0, separator).Trim())
						{
							case "MainBundleVersion":
								info.MainBundleVersion = Client.Logger.ParseInt(value, info.MainBundleVersion, 10);
								break;
							case "SvnRevision":
								info.SvnRevision = value;
								break;
						}
					}
				}
			}
			BuildInfo.current = info;
		}
		return BuildInfo.current;
	}
}
