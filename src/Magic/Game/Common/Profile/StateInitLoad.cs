using System.Collections.Generic;
using System.Linq;

namespace Magic.Game.Common.Profile
{
	/// <summary>
	/// Init state that loads the package's pre-cached and local bundles one after another and
	/// closes when all are loaded.
	/// </summary>
	public class StateInitLoad : global::State
	{
		private List<string> bundles = new List<string>();

		public override void Start()
		{
			base.Start();
			XmlAppPackage package = GetManager<ApplicationArguments>().Package;
			bundles = package == null ? new List<string>() : package.GetBundles(Client.Logger.GetBuildTarget(),
				type => type == XmlAppBundleImport.DeployType.PRECACHED || type == XmlAppBundleImport.DeployType.LOCALFILE, 0)
				.Where(b => b != null).Select(b => b.Id).ToList();
		}

		public override void OnEnter()
		{
			base.OnEnter();
			LoadNext(null);
		}

		/// <summary>Requests the bundle after the given one (the first one for null); closes after the last.</summary>
		protected void LoadNext(string previous)
		{
			int next = previous == null ? 0 : bundles.IndexOf(previous) + 1;
			if (next >= bundles.Count)
			{
				Close();
				return;
			}
			string name = bundles[next];
			GetManager<AssetBundleManager>().RequestBundle(this, name, () => LoadNext(name), () => loadFailed(name));
		}

		/// <summary>A bundle the app needs could not be loaded: the app cannot go on.</summary>
		protected virtual void loadFailed(string path)
		{
			MagicApplication.Exit("could not load bundle " + path);
		}
	}
}
