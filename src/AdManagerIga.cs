using System.Collections.Generic;
using System.Text;
using AchievementsAndAds;
using Magic.Game.Common.User;
using UnityEngine;

/// <summary>
/// The in-house in-game advertising (IGA) service: holds the ads per location id (read from the
/// ad contents asset by AdManager), hands out their textures and click links, counts impressions
/// and menu views, and sends the counts to the server ("stats_diga") with the next transfer.
/// </summary>
public class AdManagerIga : State
{
	/// <summary>The ad contents file on the ad server (the update server named by -updateserver).</summary>
	public const string AdContentsResource = "adcontents";

	/// <summary>The counts kept besides the per-ad impressions.</summary>
	public class Statistics
	{
		/// <summary>How often the main menu was shown since the last send.</summary>
		public readonly AdCounter MenuViews = new AdCounter();

		public AdCounter a()
		{
			return this.MenuViews;
		}
	}

	/// <summary>Builds the race records the ad statistics and achievements take.</summary>
	public class ResultBuilder
	{
		public AdCounter.RaceResult GetGameResultPacket(int trackId, int tournamentId, int weather, GameMode mode, RaceType type, int timeMs, int distance, int starts, int finished, int trickGestures, int topSpeed, int jumpDistance, int points, int replay)
		{
			return new AdCounter.RaceResult(trackId, tournamentId, weather, mode, type, timeMs, distance, starts, finished, trickGestures, topSpeed, jumpDistance, points, replay);
		}
	}

	public class AdvertisementAdapter
	{
		private readonly ResultBuilder resultBuilder = new ResultBuilder();

		public ResultBuilder GetResultBuilder()
		{
			return this.resultBuilder;
		}
	}

	private AdManager adManager;

	private WWW contentsDownload;

	private bool autoReload;

	private readonly Statistics statistics = new Statistics();

	private readonly AdvertisementAdapter adapter = new AdvertisementAdapter();

	/// <summary>True once the ad contents are loaded.</summary>
	public bool IsInitialized
	{
		get { return this.adManager != null; }
	}

	public override void OnEnter()
	{
		base.OnEnter();
		if (this.adManager == null && this.contentsDownload == null)
		{
			this.contentsDownload = new WWW(UpdateManager.UpdateBaseUrl + "/" + AdContentsResource + ".xml");
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (this.adManager == null && this.contentsDownload != null && this.contentsDownload.isDone)
		{
			// No ad contents on the server: no ads.
			this.adManager = new AdManager(this.contentsDownload.error == null ? this.contentsDownload.text : string.Empty);
			this.contentsDownload = null;
			this.adManager.StartDownloads();
		}
		if (this.adManager != null)
		{
			this.adManager.Update();
		}
	}

	/// <summary>The texture of the ad at the location, or null while it has none.</summary>
	public Texture2D b(int locationId)
	{
		AdManager.AdContent content = this.GetContent(locationId);
		return content != null ? content.Texture : null;
	}

	/// <summary>The link the ad at the location opens, or null.</summary>
	public string C(int locationId)
	{
		AdManager.AdContent content = this.GetContent(locationId);
		return content != null ? content.ClickUrl : null;
	}

	/// <summary>Counts one impression of the ad at the location.</summary>
	public void D(int locationId)
	{
		AdManager.AdContent content = this.GetContent(locationId);
		if (content != null)
		{
			content.Impressions++;
		}
	}

	/// <summary>While on, each ListenAds fetches again the ads that have no texture yet.</summary>
	public void EnableAutoReload(bool enable)
	{
		this.autoReload = enable;
	}

	public void ListenAds()
	{
		if (this.autoReload && this.adManager != null)
		{
			this.adManager.StartDownloads();
		}
	}

	public void OnFinishRace()
	{
		this.ListenAds();
	}

	/// <summary>A server command about a finished game went through: the ads may be refreshed.</summary>
	public void aL()
	{
		this.ListenAds();
	}

	public Statistics GetStatistics()
	{
		return this.statistics;
	}

	public Statistics aM()
	{
		return this.GetStatistics();
	}

	public AdvertisementAdapter GetAdvertisementAdapter()
	{
		return this.adapter;
	}

	/// <summary>
	/// Queues the counts so far ("views=N;location,resource,impressions,clicks;...") for the next
	/// server transfer and starts counting afresh. Nothing is sent when nothing was counted.
	/// </summary>
	public void SendStatistics()
	{
		List<AdCounter.GW> ads = this.adManager != null ? this.adManager.CollectStats() : new List<AdCounter.GW>();
		int views = this.statistics.MenuViews.A();
		bool counted = views > 0;
		StringBuilder data = new StringBuilder("views=" + views);
		foreach (AdCounter.GW ad in ads)
		{
			data.Append(";" + ad.aQj + "," + ad.aQK + "," + ad.aQk + "," + ad.aQJ);
			counted |= ad.aQk > 0 || ad.aQJ > 0;
		}
		if (!counted)
		{
			return;
		}
		string edition = State.ar<GameArgumentsBase>().Edition.Id;
		State.ar<StateNetworkTransfer>().AddCommand(new Game2.StatsDigaRequest(this, data.ToString(), edition));
		this.statistics.MenuViews.A(0);
		if (this.adManager != null)
		{
			this.adManager.ResetStats();
		}
	}

	public void am()
	{
		this.SendStatistics();
	}

	private AdManager.AdContent GetContent(int locationId)
	{
		return this.adManager != null ? this.adManager.GetContent(locationId) : null;
	}
}
