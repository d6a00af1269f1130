/*
 * Builds one catalog page from a template canvas. The page canvas starts hidden, its CanvasTrack
 * slots are filled in order with TrackMenuItems for the given track data, and slots beyond the
 * data are hidden. The catalog then drives the page through ShowTracks, ScrollToSlot and Tick.
 */
using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Ghosts
{
	public class TrackPage
	{
		protected const float AutoAdvanceSeconds = 1.0f;
		protected Canvas pageCanvas;
		protected State state;
		protected List<TrackMenuItem> tracks;
		protected float autoAdvanceTimer;

		public TrackPage(State owner, Canvas template, int index, List<XmlAppTrack> trackData, Action<TrackMenuItem> onTrackSelected)
		{
			state = owner;
			pageCanvas = (Canvas)template.b(true);
			pageCanvas.Visible = false;
			pageCanvas.a("CanvasContent" + index);
			List<Canvas> trackCanvases = pageCanvas.FindAll<Canvas>("CanvasTrack");
			int trackIndex = 0;
			tracks = new List<TrackMenuItem>();
			// Slots and data pair up by position. With 4 slots and 2 tracks, slots 3 and 4 get no
			// TrackMenuItem and are hidden, so Tracks() holds only 2 items.
			foreach (Canvas trackCanvas in trackCanvases)
			{
				if (trackIndex < trackData.Count)
				{
					TrackMenuItem track = CreateTrack(trackCanvas, trackData[trackIndex], onTrackSelected);
					tracks.Add(track);
					trackIndex++;
				}
				else
				{
					trackCanvas.Visible = false;
				}
			}
		}

		public Canvas PageCanvas()
		{
			return pageCanvas;
		}

		public List<TrackMenuItem> Tracks()
		{
			return tracks;
		}

		public void ShowTracks()
		{
			foreach (TrackMenuItem track in tracks)
			{
				track.BindControls();
			}
		}

		protected virtual TrackMenuItem CreateTrack(Canvas canvas, XmlAppTrack trackData, Action<TrackMenuItem> onTrackSelected)
		{
			return new TrackMenuItem(state, canvas, trackData, onTrackSelected);
		}

		/// <summary>
		/// Computes LocalRect.x plus slot page widths; for example, x 0, width 800 and slot 2 give
		/// 1600.
		/// </summary>
		public void ScrollToSlot(int slot)
		{
			pageCanvas.C(pageCanvas.LocalRect.x + pageCanvas.LocalRect.width * (float)slot);
		}

		public void UpdateTracks()
		{
			foreach (TrackMenuItem track in tracks)
			{
				track.RefreshDisplay();
			}
		}

		/// <summary>
		/// Each call updates every track's countdown, while UpdateTournamentState runs only when
		/// the page's shared timer drops below zero, after which the timer restarts at 1.
		/// </summary>
		public void Tick()
		{
			if (tracks == null)
			{
				return;
			}
			for (int i = 0; i < tracks.Count; i++)
			{
				tracks[i].UpdateCountdown();
				autoAdvanceTimer -= Time.deltaTime;
				if (autoAdvanceTimer < 0f)
				{
					autoAdvanceTimer = 1.0f;
					tracks[i].UpdateTournamentState();
				}
			}
		}
	}
}
