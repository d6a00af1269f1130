/*
 * Splits the tracks of the configured game type into pages of track slots, sized by how many
 * CanvasTrack controls the page template holds, and adds each page's canvas under
 * CanvasSwipeContent. The constructor builds every page at once. EnumerateActions then reveals and
 * binds the pages across frames and sets isActive only after the last page, which gates TickPages.
 * Lookups such as FindPage, FindCurrentTrack and GetAllTracks walk the pages in order, and the
 * bulk calls reach every TrackMenuItem.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Ghosts
{
	public class TrackCatalog
	{
		/// <summary>
		/// Passed to every page and, through it, to each track it creates; this class never invokes
		/// it.
		/// </summary>
		protected Action<TrackMenuItem> onTrackSelected;
		protected Canvas canvasPage;
		protected Canvas canvasSwipeContent;
		/// <summary>
		/// False until EnumerateActions reaches the last page, so TickPages does nothing while
		/// pages are still being bound.
		/// </summary>
		bool isActive;
		protected List<TrackPage> pages;
		protected Control rootControl;
		protected State state;

		public TrackCatalog(State owner, Action<TrackMenuItem> trackSelected)
		{
			onTrackSelected = trackSelected;
			state = owner;
			rootControl = owner.RootControl;
			BuildPages();
		}

		public bool IsActive()
		{
			return isActive;
		}

		public int PageCount()
		{
			return pages.Count;
		}

		/// <summary>
		/// Shows the pages one by one, binding their tracks and running the action after each, waiting
		/// four frames before each page, so the work is spread over frames instead of all at once.
		/// </summary>
		public IEnumerator EnumerateActions(Action action)
		{
			foreach (TrackPage page in pages)
			{
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				page.PageCanvas().Visible = true;
				page.ShowTracks();
				// The catalog is active once every page has its controls bound.
				isActive = page == pages[pages.Count - 1];
				if (action != null)
				{
					action();
				}
			}
		}

		/// <summary>
		/// Overridable so a subclass can supply its own page type; BuildPages calls it once per
		/// page with that page's index and slice of tracks.
		/// </summary>
		protected virtual TrackPage CreatePage(int index, List<XmlAppTrack> tracks)
		{
			return new TrackPage(state, canvasPage, index, tracks, onTrackSelected);
		}

		public void BuildPages()
		{
			canvasSwipeContent = rootControl.GetControlById<Canvas>("CanvasSwipeContent");
			Canvas canvas = rootControl.GetControlById<Canvas>("CanvasPage");
			if (canvasSwipeContent == null || canvas == null)
			{
				Client.Logger.a(LogCat.MENU, "TrackCatalog: necessary CanvasSwipeContent or CanvasPage not found", null);
			}
			XmlGameEdition edition = (XmlGameEdition)State.ar<GameArgumentsBase>().Edition;
			XmlGameUserConfig config = State.ar<UserConfigManager>().Config as XmlGameUserConfig;
			canvasPage = canvas;
			pages = new List<TrackPage>();
			// Pages and slots follow the order given by TrackStartComparer, and the list is
			// consumed from the front. With 10 tracks and 4 slots, pageTotal is ceil(2.5) = 3, the
			// pages get 4, 4 and 2 tracks, and the last page hides its two unused slots.
			List<XmlAppTrack> list = edition.GetTracksByGameType(config.GameType).ToList();
			list.Sort(new TrackStartComparer());
			List<Canvas> controlsWithPrefix = canvasPage.FindAll<Canvas>("CanvasTrack");
			int slotsPerPage = controlsWithPrefix.Count;
			int pageTotal = Mathf.CeilToInt((float)list.Count / (float)slotsPerPage);
			for (int i = 0; i < pageTotal; i++)
			{
				int count = Math.Min(slotsPerPage, list.Count);
				List<XmlAppTrack> pageTracks = list.GetRange(0, count);
				TrackPage page = CreatePage(i, pageTracks);
				list.RemoveRange(0, count);
				canvasSwipeContent.AddChild(page.PageCanvas());
				pages.Add(page);
			}
		}

		/// <summary>
		/// Matches by TrackName, so it returns the page holding any track with an equal name, not
		/// necessarily this TrackMenuItem instance.
		/// </summary>
		public TrackPage GetPageForTrack(TrackMenuItem track)
		{
			return FindPage(track.TrackName());
		}

		/// <summary>
		/// An index at or past the end gives null.
		/// </summary>
		public TrackPage GetPage(int index)
		{
			if (index < pages.Count)
			{
				return pages[index];
			}
			return null;
		}

		public TrackPage FindPage(string name)
		{
			return pages.Find((TrackPage page) => page.Tracks().Find((TrackMenuItem track) => track.TrackName().Equals(name)) != null);
		}

		public TrackPage FirstPage()
		{
			return pages[0];
		}

		/// <summary>
		/// Null when there are no pages, otherwise slot 0 of page 0.
		/// </summary>
		public TrackMenuItem FirstTrack()
		{
			if (pages.Count > 0)
			{
				return pages[0].Tracks()[0];
			}
			return null;
		}

		public List<TrackMenuItem> GetAllTracks()
		{
			List<TrackMenuItem> list = new List<TrackMenuItem>();
			foreach (TrackPage page in pages)
			{
				list.AddRange(page.Tracks());
			}
			return list;
		}

		/// <summary>
		/// Returns the first track, in page and slot order, whose tournament start is still ahead.
		/// Server time is used once it has been received and the system clock before that. Tracks
		/// without a TournamentEntry are skipped, and null comes back when none qualifies.
		/// </summary>
		public TrackMenuItem FindCurrentTrack()
		{
			DateTime nowUtc = DateTime.UtcNow;
			if (State.ar<StateServerTimeManager>().Received)
			{
				nowUtc = State.ar<StateServerTimeManager>().CurrentServerTimeUtc;
			}
			if (pages != null)
			{
				return pages.SelectMany((TrackPage page) => page.Tracks()).FirstOrDefault((TrackMenuItem track) => track.TournamentEntry != null && nowUtc < track.TournamentEntry.StartDateUtc);
			}
			return null;
		}

		/// <summary>
		/// Each page gets its own index as slot, so page 2 is offset by two page widths (see
		/// TrackPage.ScrollToSlot).
		/// </summary>
		public void UpdatePageIndices()
		{
			if (pages.Count == 0)
			{
				return;
			}
			for (int i = 0; i < pages.Count; i++)
			{
				pages[i].ScrollToSlot(i);
			}
		}

		public virtual void TickPages()
		{
			if (!isActive)
			{
				return;
			}
			for (int i = 0; i < pages.Count; i++)
			{
				pages[i].Tick();
			}
		}

		public void ResetAllTracks()
		{
			foreach (TrackMenuItem track in pages.SelectMany((TrackPage page) => page.Tracks()))
			{
				track.LoadCompetitionRank();
			}
		}

		public void ActivateAllTracks()
		{
			foreach (TrackMenuItem track in pages.SelectMany((TrackPage page) => page.Tracks()))
			{
				track.Refresh();
			}
		}
	}
}
