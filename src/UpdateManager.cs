using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using Logger = Client.Logger;

/// <summary>
/// Checks the client against the update server's version history ("VersionHistory.xml" under
/// UpdateBaseUrl), downloaded with WWW. The history lists content versions, newest anywhere:
/// <code>&lt;VersionHistory&gt;&lt;Version number="6" mainbundle="5"&gt;&lt;Bundle name="Track1" size="1234"/&gt;&lt;/Version&gt;...&lt;/VersionHistory&gt;</code>
/// number is the content version (the numbering of BuildInfo.MainBundleVersion), mainbundle the
/// main bundle version that content needs. A bundle is served at UpdateBaseUrl/number/name from
/// the newest version that lists it.
/// </summary>
public class UpdateManager : State
{
	public enum SetOnlineModeResult
	{
		/// <summary>No usable version history.</summary>
		FAILED,
		SUCCESS,
		/// <summary>The newest content needs a newer main bundle (a new app).</summary>
		MAINBUNDLEUPDATE_REQUIRED,
		/// <summary>Newer content appeared since this client took its version: restart to load it.</summary>
		RESTART_REQUIRED
	}

	private class BundleInfo
	{
		public int Version;

		public int Size;

		public string Url;
	}

	private WWW download;

	private bool started;

	private bool versionCheckFinished;

	private SetOnlineModeResult onlineModeResult = SetOnlineModeResult.FAILED;

	private int clientVersion = -1;

	private readonly Dictionary<string, BundleInfo> bundles = new Dictionary<string, BundleInfo>();

	/// <summary>
	/// The update server's base address: the "-updateserver" argument, or the one the local
	/// settings select.
	/// </summary>
	public static string UpdateBaseUrl
	{
		get
		{
			string url = Logger.Param("-updateserver");
			if (string.IsNullOrEmpty(url))
			{
				url = Magic_Application.DlcManager.UpdateBaseUrl;
			}
			return url.TrimEnd('/');
		}
	}

	/// <summary>A value that differs per request, so no cache answers it.</summary>
	public static string ah()
	{
		return DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>The content version the client runs: the newest in the history, else the shipped one.</summary>
	public int ClientVersion
	{
		get { return this.clientVersion >= 0 ? this.clientVersion : State.ar<ApplicationArguments>().BuildInfo.MainBundleVersion; }
	}

	/// <summary>Whether the client runs newer content than it shipped with.</summary>
	public bool IsUpdated()
	{
		return this.clientVersion > State.ar<ApplicationArguments>().BuildInfo.MainBundleVersion;
	}

	/// <summary>
	/// True when no download is running (the first one starts here). With the update manager off
	/// in the settings it is always true.
	/// </summary>
	public override bool IsInitialized()
	{
		if (!Logger.GetSettings().GsEnableUpdateManager)
		{
			return true;
		}
		if (!this.started)
		{
			this.DownloadVersionHistory();
		}
		if (this.download != null && this.download.isDone)
		{
			this.ReadVersionHistory(this.download);
			this.download.Dispose();
			this.download = null;
		}
		return this.download == null;
	}

	/// <summary>Whether the last download gave a version history.</summary>
	public bool IsVersionCheckFinished()
	{
		return this.versionCheckFinished;
	}

	public SetOnlineModeResult GetOnlineModeResult()
	{
		return this.onlineModeResult;
	}

	/// <summary>Starts downloading the version history, unless a download is running.</summary>
	public void DownloadVersionHistory()
	{
		this.started = true;
		if (this.download == null)
		{
			string url = UpdateManager.UpdateBaseUrl + "/VersionHistory.xml?r=" + UpdateManager.ah();
			Logger.B(LogCat.STREAMING, "downloading version history " + url, null);
			this.download = new WWW(url);
		}
	}

	/// <summary>The game server refused the client version: the history is checked again.</summary>
	public void aK()
	{
		this.versionCheckFinished = false;
		this.onlineModeResult = SetOnlineModeResult.FAILED;
		this.DownloadVersionHistory();
	}

	/// <summary>Where and in which version the update server has the bundle; false when it has none.</summary>
	public bool GetBundleInfo(string name, out string url, out int version, out int sizeBytes)
	{
		BundleInfo info;
		if (name != null && this.bundles.TryGetValue(name, out info))
		{
			url = info.Url;
			version = info.Version;
			sizeBytes = info.Size;
			return true;
		}
		url = null;
		version = -1;
		sizeBytes = 0;
		return false;
	}

	private void ReadVersionHistory(WWW www)
	{
		if (www.error != null)
		{
			Logger.a(LogCat.STREAMING, "version history download failed: " + www.error, null);
			return;
		}
		XmlDocument document = new XmlDocument();
		document.XmlResolver = null;
		try
		{
			document.LoadXml(www.text);
		}
		catch (XmlException e)
		{
			Logger.a(LogCat.STREAMING, "version history unreadable: " + e.Message, null);
			return;
		}
		int newest = -1;
		int newestMainBundle = 0;
		this.bundles.Clear();
		foreach (XmlElement versionNode in document.GetElementsByTagName("Version"))
		{
			int number = UpdateManager.ReadInt(versionNode, "number");
			if (number > newest)
			{
				newest = number;
				newestMainBundle = UpdateManager.ReadInt(versionNode, "mainbundle");
			}
			foreach (XmlElement bundleNode in versionNode.GetElementsByTagName("Bundle"))
			{
				string name = bundleNode.GetAttribute("name");
				BundleInfo known;
				if (!this.bundles.TryGetValue(name, out known) || known.Version < number)
				{
					this.bundles[name] = new BundleInfo
					{
						Version = number,
						Size = UpdateManager.ReadInt(bundleNode, "size"),
						Url = UpdateManager.UpdateBaseUrl + "/" + number + "/" + name
					};
				}
			}
		}
		if (newest < 0)
		{
			Logger.a(LogCat.STREAMING, "version history lists no version", null);
			return;
		}
		if (newestMainBundle > State.ar<ApplicationArguments>().BuildInfo.MainBundleVersion)
		{
			this.onlineModeResult = SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED;
		}
		else if (this.clientVersion >= 0 && newest > this.clientVersion)
		{
			this.onlineModeResult = SetOnlineModeResult.RESTART_REQUIRED;
		}
		else
		{
			this.onlineModeResult = SetOnlineModeResult.SUCCESS;
			this.clientVersion = newest;
		}
		this.versionCheckFinished = true;
	}

	private static int ReadInt(XmlElement element, string attribute)
	{
		int value;
		int.TryParse(element.GetAttribute(attribute), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		return value;
	}
}
