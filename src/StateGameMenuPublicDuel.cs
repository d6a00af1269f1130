/*
 * Shows the public duel menu: on entry it either fetches a pending public duel or fetches the
 * online ranking, and draws one row per ranking entry. Requests are queued on StateNetworkTransfer
 * before that state is entered. Results come back through OnNetworkTransferHandled, which either
 * starts the duel from a DuelInfoResponse or stores the rankings and redraws. The ranking is
 * reused for up to CACHE_SLEEP seconds before it is fetched again. Starting a duel writes mode,
 * weather and track into the user config and race mode, and schedules itself again through Timer
 * while StateLoading is still downloading.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Magic;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using BuildConfiguration;
using Data.Models;
using Game2;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMenuPublicDuel : State
{
	private const Int32 CACHE_SLEEP = 10 * 60; // 10 minutes * 60 seconds

	public Canvas CanvasContent;
	public Button ButtonStart;
	public Canvas CanvasRank;

	private XmlUserConfig m_Config;
	private Single m_LastUpdate;
	private String m_PlayerId;

	private DuelInfo2 m_Duel;
	/// <summary>
	/// The setter stamps m_LastUpdate so DownloadRankings can age the cache. For example, a list
	/// set at time 100 is still used at 700, because the difference of 600 is not above 600, and is
	/// fetched again at 701.
	/// </summary>
	public List<TournamentInfoRequest.RankingEntry> RankingInt
	{
		get { return m_RankingInt; }
		set
		{
			m_LastUpdate = Client.Logger.Now;
			m_RankingInt = value;
		}
	}
	private List<TournamentInfoRequest.RankingEntry> m_RankingInt;

	/// <summary>
	/// Rows cloned from CanvasRank for entries 1 onward are kept here so that RefreshView can
	/// remove them before drawing again.
	/// </summary>
	private List<Canvas> m_ActiveRowListInt = new List<Canvas>();

	public override void OnNetworkTransferHandled(ControlNode from)
	{
		base.OnNetworkTransferHandled(from);

		if( from is StateNetworkTransfer )
		{
			var network =  from as StateNetworkTransfer;
			// When the transfer failed, the view is redrawn from whatever ranking is already
			// cached, which draws nothing if there is none.
			if( network != null && !network.HadError )
			{
				var betInfo = network.FindCommand<DuelInfoResponse>();
				if( betInfo != null && !betInfo.HasError() )
				{
					m_Duel = betInfo.Duel;

					// m_Duel must be assigned before this call, because StartDuel reads every duel
					// setting from it.
					StartDuel();
				}

				var infoRanking = network.FindCommand<RankingData>();
				if( infoRanking != null && !infoRanking.HasError() )
				{
					RankingInt = infoRanking.Rankings;

					RefreshView();
					CanvasContent.Update();
				}
			}
			else
			{
				RefreshView();
				CanvasContent.Update();
			}
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();

		// Cleared so that a duel from an earlier visit cannot be started again.
		m_Duel = null;

		m_Config = State.Get<UserConfigManager>().Config;

		m_PlayerId = State.Get<ProfileManager>().CurrentProfile.Player.Nickname;

		var objects = GuiReader.Load(this, "StateGameMenuPublicDuel", null);
		base.LoadItems(objects);

		CanvasRank.IsVisible = false;

		ButtonStart.OnClick = OnClickStart;

		// A pending public duel from StateGameMenuDuel takes priority over the ranking.
		// NextDuelInfo is cleared afterwards on every path, so it is used only once.
		if(State.Get<StateGameMenuDuel>().NextDuelInfo != null
			&& State.Get<StateGameMenuDuel>().NextDuelInfo.Public)
		{
			// default start state configure the duel automagically, this way we are leaving where we are
			DownloadDuelInfo();
		} 
		else if( !this.DownloadRankings() )
		{
			// DownloadRankings returned false, so the cache is fresh and the view is drawn from it
			// directly.
			RefreshView();
		}

		State.Get<StateGameMenuDuel>().NextDuelInfo = null;
	}


	/// <summary>
	/// Linear search by nickname. It returns -1 when the player is absent, so no row is
	/// highlighted.
	/// </summary>
	private Int32 GetPlayerRankingIndex(List<TournamentInfoRequest.RankingEntry> playersRanking)
	{
		var ret = -1;
		for( var i = 0; i < playersRanking.Count; i++ )
		{
			if( playersRanking[i].Name == m_PlayerId )
			{
				ret = i;
				break;
			}
		}

		return ret;
	}

	private void RefreshView()
	{
		if( RankingInt == null )
			return;

		var playerIndex = GetPlayerRankingIndex( RankingInt );

		foreach( var canvas in m_ActiveRowListInt )
		{
			canvas.Remove();
		}

		m_ActiveRowListInt.Clear();

		var playersNumber = RankingInt.Count;

		CanvasRank.IsVisible = playersNumber > 0;

		var offset = CanvasRank.AnchorOffset;
		// The loop starts at 1 because CanvasRank itself shows entry 0. Each clone sits one row
		// height below the previous one; with an anchor offset of 10 and a height of 30, rows land
		// at 40, 70 and so on.
		for( var i = 1; i < playersNumber; i++)
		{
			var rowCanvas = CanvasRank.Clone(true) as Canvas;
			rowCanvas.IsVisible = true;
			if( rowCanvas != null ) {

				offset = offset + CanvasRank.Height;  
				
				rowCanvas.SetAnchorOffset( offset );
				rowCanvas.Active = i< playersNumber;

				if( rowCanvas.HasController() )
					FillPlayerData(rowCanvas,
						RankingInt[i],
						playerIndex == i);

				CanvasRank.Parent.Add( rowCanvas );
				
				m_ActiveRowListInt.Add( rowCanvas );
			}
		}

		if( playersNumber > 0 )
		{
			CanvasRank.IsVisible = true;

			FillPlayerData(CanvasRank,
				RankingInt[0],
				playerIndex == 0);
		}
	}

	/// <summary>
	/// Each named child control is filled only if it exists. A rank index of 0 or less shows "--"
	/// and a value of 0 or less shows "0". The name is passed to the localizer with itself as
	/// fallback, and its label alpha is forced to 1.
	/// </summary>
	private void FillPlayerData(Control canvasRanking,
		TournamentInfoRequest.RankingEntry rankData,
		Boolean highlight )
	{
		var imageHighlight = canvasRanking.GetControlById<Image>("ImageHighlight");
		if (imageHighlight != null)
		{
			imageHighlight.IsVisible = highlight;
		}

		var labelRank = canvasRanking.GetControlById<Label>("LabelRank");
		if( labelRank != null ) {
			if( rankData.Index > 0 )
				labelRank.SetText( rankData.Index.ToString() );
			else
				labelRank.SetText( "--" );
		}

		var imageFlag = canvasRanking.GetControlById<Image>("ImageFlag");
		if( imageFlag != null ) {

			imageFlag.SetTexture( GetLocationFlag( rankData ) );
		}

		labelRank = canvasRanking.GetControlById<Label>("LabelName");
		if( labelRank != null ) {
			var tempColor = labelRank.Color;
			tempColor.a = 1;
			labelRank.SetColor(tempColor);

			labelRank.SetText( Client.Localizer.Translate( rankData.Name, rankData.Name ) );
		}

		labelRank = canvasRanking.GetControlById<Label>("LabelResult");
		if( labelRank != null ) {
			if( rankData.Value > 0 )
				labelRank.SetText( rankData.Value.ToString() );
			else
				labelRank.SetText( "0" );
		}
	}

	/// <summary>
	/// The edition is looked up by the entry's App. If no edition matches, the INT flag is used.
	/// </summary>
	private Texture2D GetLocationFlag( TournamentInfoRequest.RankingEntry itemData )
	{
		var edition = AppConfigStore.GetSection<XmlAppSectionEditions>().GetEdition( itemData.App );

		var flagIndex = itemData.Location;

		if (edition != null)
		{
			return GetLocationFlag(edition, flagIndex);
		}

		return AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/Avatar/Flag/INT.png", true) as Texture2D;
	}

	/// <summary>
	/// An edition with locations maps the entry's Location index to a flag name; otherwise the
	/// edition's own Flag is used. An empty name falls back to INT.
	/// </summary>
	private Texture2D GetLocationFlag(XmlAppEdition edition, Int32 flagIndex)
	{
		var flagName = String.Empty;
		if (edition != null)
		{
			if (edition.Locations.Length > 0)
			{
				flagName = edition.GetLocationFlag(flagIndex);
			}
			else
			{
				flagName = edition.Flag;
			}
		}
		return AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/Avatar/Flag/" + (flagName.Length > 0 ? flagName : "INT") + ".png", true) as Texture2D;
	}

	/// <summary>
	/// Returns true when a request was queued and the transfer state entered. The caller must then
	/// wait for OnNetworkTransferHandled instead of redrawing.
	/// </summary>
	private Boolean DownloadRankings()
	{
		var diffTime = Client.Logger.Now - m_LastUpdate;
		if( RankingInt == null || diffTime > CACHE_SLEEP)
		{
			var duelRanking = new RankingData(
				this,
				State.Get<ModeGameRace>().GetMaxGhostCount(),
				RankingData.RankingKind.ONLINE
				);

			State.Get<StateNetworkTransfer>().AddCommand(duelRanking);
			Enter<StateNetworkTransfer>();

			return true;
		}

		return false;
	}

	private void DownloadDuelInfo()
	{
		// The duel info request and an XP sync carrying the current level go out in the same
		// transfer.
		State.Get<StateNetworkTransfer>().AddCommand(new DuelInfoResponse(this));
		State.Get<StateNetworkTransfer>().AddCommand(new XpSyncRequest(this, State.Get<XpManager>().CurrentLevel()));
		Enter<StateNetworkTransfer>();
	}

	private void StartDuel()
	{
		var edition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;

		State.Get<ModeGameRace>().Duel = m_Duel;
		m_Config.GameMode = (GameMode)m_Duel.m_Mode;
		m_Config.RaceType = 9;
		m_Config.Weather = m_Duel.m_Weather;

		// trackDef is null when the edition has no track with the duel's track id; the duel is
		// then not started.
		var trackDef = edition.GetTracks()
			.FirstOrDefault( CanUseTrack );

		if( trackDef == null )
			return;

		m_Config.TrackName = trackDef.Name;

		var details = State.Get<GameFlurryPluginManager>().BuildRaceDetails();
		State.LogEvent("gp_duel_start_public", details);

		var raceInfo = new GhostRequest.GhostData();
		raceInfo.m_Track       = m_Duel.m_Track;
		raceInfo.m_GameMode    = m_Duel.m_GameMode;
		raceInfo.Multiplayer   = false;
		raceInfo.Experience    = m_Duel.m_ExpInfo;
		raceInfo.Experience.Money = m_Duel.m_Money.Value;

		// Set before the download check, so it is in place both on the immediate path and on a
		// timer retry.
		State.Get<StateLoading>().FallbackState = State.Get<StateGameMenuDuel>();
		if( State.Get<StateLoading>().IsDownloading() )
		{
			// Each retry runs StartDuel from the top, so the config and duel writes above are
			// repeated until loading has finished.
			Timer.Add( AfterWaiting, 1 );
			return;
		}	
	
		// The race info and ranking are applied only once loading is idle.
		State.Get<ModeMenu>().Begin();
		State.Get<StateLoading>().CanCancelDownload = false;
		State.Get<ModeGameRace>().RaceInfo.Apply(raceInfo);
		State.Get<ModeGameRace>().RaceInfo.Apply(m_Duel.m_Ranking);
		State.Get<ModeGameRace>().PlayerRankingInfo = m_Duel.m_Ranking;
	}

	private void OnClickStart(Button obj)
	{
		DownloadDuelInfo();
	}

	private Boolean CanUseTrack(XmlAppTrack track)
	{
		return track.Id == m_Duel.m_TrackId;
	}

	private void AfterWaiting()
	{
		this.StartDuel();
	}
}
