/*
 * Lets the player pick one of a friend's pending duels from swipeable pages of track cards, or
 * send that friend a challenge. A caller sets DuelFriendNick and mode through SelectFriend or
 * SelectChallenge before entry. OnEnter then either leaves cached duels for OnLateEnable to show,
 * or queues network requests and enters StateNetworkTransfer. When that child finishes,
 * HandleTransferResult reads each command's outcome to show the returned duels, start a duel or
 * give up. ShowDuelSelection caches the list, builds two cards per page and refreshes the swipe
 * controller; ConfirmDuel drops the cache entry and queues the accept requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Client;

using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using Api.Requests;
using App.Ui;
using Data.Models;
using i;
using UnityEngine;

using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMenuDuelChooseTrack : StateGameMenuBar
{
	public Button ButtonBack;
	public Button ButtonRandom;

	public Canvas CanvasDots;
	public Canvas CanvasPage;
	public Canvas CanvasSwipe;
	public Canvas CanvasRandom;
	public Canvas CanvasSwipeContent;

	public string DuelFriendNick;

	/// <summary>
	/// Duel id sent with DuelResponse in SendChallengeWithId mode. Set by SelectChallenge.
	/// </summary>
	public int LastDuelId;
	public Image ImageDots;

	private XmlGameOfflineProfile offlineProfile;

	private SwipeController swipeController;
	/// <summary>
	/// The duels offered to the player; OnRandomClicked picks from this list. It is reset to null
	/// in OnExit and replaced by SelectFriend or by a successful SendDuelRequest.
	/// </summary>
	private List<DuelEntry> pendingDuels = new List<DuelEntry>();

	private List<XmlAppTrack> tracks;

	/// <summary>
	/// Holds one canvas per page of two cards, cloned from CanvasPage. The pages are removed before
	/// each rebuild and on exit.
	/// </summary>
	private List<Canvas> pages = new List<Canvas>();

	/// <summary>
	/// Chosen by SelectFriend or SelectChallenge and reset to None on exit, so each entry needs a
	/// fresh call to one of them.
	/// </summary>
	private TrackMode mode = TrackMode.None;

	public StateGameMenuDuelChooseTrack()
		: base()
	{
	}

	public override void OnChildStateChanged(ControlNode node)
	{
		base.OnChildStateChanged(node);

		if (node is StateNetworkTransfer)
		{
			StateNetworkTransfer networkTransfer = node as StateNetworkTransfer;
			if (networkTransfer != null)
			{
				HandleTransferResult(networkTransfer);
			}
		}
		else if (node is StateError)
		{
			// Any StateError or StateMessage child leads to b(), the same call the back button
			// makes.
			b();
			return;
		}
		else if (node is StateMessage)
		{
			b();
			return;
		}
	}

	public override void OnExit()
	{
		State.Manager<MenuBarManager>().UnregisterState(this);

		// Clearing the nick makes the next OnEnter call b() at once, unless SelectFriend or
		// SelectChallenge runs again first.
		DuelFriendNick = null;
		pendingDuels = null;
		mode = TrackMode.None;

		if (pages != null)
		{
			foreach (Canvas page in pages)
			{
				page.Remove();
			}
		}

		swipeController = null;

		base.OnExit();
	}

	public override void OnEnter()
	{
		base.OnEnter();

		IsModal = true;

		// Without a friend nick there is nothing to show. The state calls b() before it registers
		// with the menu bar or builds its GUI.
		if (string.IsNullOrEmpty(DuelFriendNick))
		{
			b();
			return;
		}

		State.Manager<MenuBarManager>().RegisterState(this);

		A(GuiReader.A(this, "StateGameMenuDuelChooseTrack"));

		RootControl.LayoutChanged = OnLayoutChanged;

		offlineProfile = State.Manager<OfflineProfileManager>().CurrentProfile as XmlGameOfflineProfile;

		// These canvases stay hidden until ShowDuelSelection and OnLayoutChanged reveal them.
		CanvasSwipe.Visible = false;
		CanvasPage.Visible = false;
		CanvasDots.Visible = false;
		CanvasRandom.Visible = false;

		ButtonRandom.OnAction = OnRandomClicked;
		ButtonBack.OnAction = OnBackClicked;

		swipeController = null;

		switch (mode)
		{
			// Cached duels are shown later, in OnLateEnable, rather than here.
			case TrackMode.PendingSelection:
				{
					break;
				}

			case TrackMode.SendChallenge:
				{
					SendDuelRequest networkAction = new SendDuelRequest(this, DuelFriendNick);
					State.Manager<StateNetworkTransfer>().AddCommand(networkAction);
					aK<StateNetworkTransfer>();
					break;
				}

			case TrackMode.SendChallengeWithId:
				{
					// Both commands go into one transfer. HandleTransferResult later passes the
					// stats command to BeginDuel together with the duel response.
					DuelResponse networkAction = new DuelResponse(this, DuelFriendNick, LastDuelId);
					GetFriendDuelStatsRequest networkAction2 = new GetFriendDuelStatsRequest(this, DuelFriendNick);
					State.Manager<StateNetworkTransfer>().AddCommand(networkAction);
					State.Manager<StateNetworkTransfer>().AddCommand(networkAction2);
					aK<StateNetworkTransfer>();
					break;
				}

			case TrackMode.None:
				{
					break;
				}

			default:
				{
					Client.Logger.a(LogCat.GUI, mode + " is missing implementation");
					break;
				}
		}
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();

		// Only the PendingSelection path shows duels here; the network modes show them from
		// HandleTransferResult.
		if (mode == TrackMode.PendingSelection && pendingDuels != null && pendingDuels.Count > 0)
		{
			ShowDuelSelection(pendingDuels);
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		// Swiping updates only while no modal child blocks this state and the content canvas is
		// visible.
		if (!IsDisabledByModalState && swipeController != null && CanvasContent != null && CanvasContent.Visible)
		{
			swipeController.Update();
		}
	}

	public void HandleTransferResult(StateNetworkTransfer transfer)
	{
		// The transfer may hold any mix of the three request kinds, so each is looked up and
		// handled on its own. A max-challenges error calls ResolveFriendDuel and then b(); other
		// errors get no action.
		if (transfer != null)
		{
			SendDuelRequest getPendingAction = transfer.FindCommand<SendDuelRequest>();
			if (getPendingAction != null)
			{
				if (!getPendingAction.e())
				{
					pendingDuels = new List<DuelEntry>(getPendingAction.atk);

					// A successful challenge that returns an empty duel list calls b() instead of
					// showing empty pages.
					if (pendingDuels.Count >= 1)
					{
						ShowDuelSelection(pendingDuels);
					}
					else
					{
						b();
					}
				}
				else
				{
					if (getPendingAction.B() == INetworkRequest.ErrorCodes.ERROR_DUEL_MAX_CHALLENGES)
					{
						State.Manager<StateGameFriendDuel>().ResolveFriendDuel(getPendingAction.atL);
						b();
					}
				}
			}

			AcceptDuelRequest selectDuelAction = transfer.FindCommand<AcceptDuelRequest>();
			if (selectDuelAction != null)
			{
				if (!selectDuelAction.e())
				{
					// Whatever FindCommand returns for the stats request in the same transfer is
					// passed along with the accepted duel.
					State.Manager<StateGameFriendDuel>().BeginDuel(selectDuelAction.atN, transfer.FindCommand<GetFriendDuelStatsRequest>());
				}
				else
				{
					if (selectDuelAction.B() == INetworkRequest.ErrorCodes.ERROR_DUEL_MAX_CHALLENGES)
					{
						State.Manager<StateGameFriendDuel>().ResolveFriendDuel(selectDuelAction.atn);
						b();
						return;
					}
				}
			}

			DuelResponse selectRandomDuelAction = transfer.FindCommand<DuelResponse>();
			if (selectRandomDuelAction != null)
			{
				if (!selectRandomDuelAction.e())
				{
					State.Manager<StateGameFriendDuel>().BeginDuel(selectRandomDuelAction.atJ, transfer.FindCommand<GetFriendDuelStatsRequest>());
				}
				else
				{
					if (selectRandomDuelAction.B() == INetworkRequest.ErrorCodes.ERROR_DUEL_MAX_CHALLENGES)
					{
						State.Manager<StateGameFriendDuel>().ResolveFriendDuel(DuelFriendNick);
						b();
						return;
					}
				}
			}
		}
	}

	protected override void OnLayoutChanged()
	{
		base.OnLayoutChanged();

		if (swipeController == null)
		{
			return;
		}

		// Pages are laid side by side, with page i starting at i times its own width: for example
		// 0, 400 and 800 for width 400.
		for (int index = 0; index < pages.Count; index++)
		{
			Canvas page = pages[index];
			page.C(index * page.LocalRect.width);
		}

		CanvasSwipe.Visible = true;
		// The dots image shows only UvRect.width of its texture, so half of the unused width is
		// added to centre it. For example, width 200 with UV width 0.3 adds 70.
		var normImageScaleX = ImageDots.LocalRect.width * (1.0f - ImageDots.UvRect.width) * 0.5f;
		CanvasDots.C(CanvasSwipe.LocalRect.center.x - CanvasDots.LocalRect.width / 2.0f + normImageScaleX);
		CanvasDots.Visible = pages.Count > 1;
		swipeController.A();
		swipeController.a(0);
	}

	protected List<DuelEntry> GetPendingDuels(string friendNick)
	{
		XmlGameOfflineProfile xmlProfile = State.Manager<OfflineProfileManager>().CurrentProfile as XmlGameOfflineProfile;
		// The copy constructor copies the dictionary but not the lists inside it, so the returned
		// list is the same instance stored in the profile.
		Dictionary<string, List<DuelEntry>> pendingDuelSelection = new Dictionary<string, List<DuelEntry>>(xmlProfile.PendingDuelSelection.GetPendingDuels());

		if (pendingDuelSelection != null && pendingDuelSelection.ContainsKey(friendNick))
		{
			return pendingDuelSelection[friendNick];
		}

		return null;
	}

	public void SelectFriend(string friendNick)
	{
		DuelFriendNick = friendNick;

		// A cached list for this friend means a selection was stored by ShowDuelSelection earlier;
		// otherwise a new challenge is sent.
		List<DuelEntry> pendingDuel = GetPendingDuels(friendNick);
		if (pendingDuel != null)
		{
			mode = TrackMode.PendingSelection;
			pendingDuels = pendingDuel;
		}
		else
		{
			mode = TrackMode.SendChallenge;
		}
	}

	public void SelectChallenge(string friendNick, int duelId)
	{
		DuelFriendNick = friendNick;
		LastDuelId = duelId;

		mode = TrackMode.SendChallengeWithId;
	}

	protected void ShowDuelSelection(List<DuelEntry> duels)
	{
		// Caching the list lets a later SelectFriend for this friend reopen the same choice
		// without a new request.
		offlineProfile.PendingDuelSelection.AddDuel(DuelFriendNick, duels);

		if (pages != null)
		{
			foreach (Canvas page in pages)
			{
				page.Remove();
			}
		}

		pages = new List<Canvas>();

		// Each page holds two cards. For example, 5 duels give ceil(2.5) = 3 pages, and the second
		// card on the last page is hidden.
		int pageCount = (int)Math.Ceiling((double)(duels.Count / 2f));

		XmlGameEdition edition = (XmlGameEdition)State.Manager<GameArgumentsBase>().Edition;

		tracks = edition.GetTracks();

		List<DuelEntry> tracksAndDuelIds = new List<DuelEntry>(duels);

		// Card numbers start at 1 and continue across pages: page 0 shows #1 and #2, page 1 shows
		// #3 and #4.
		int currentIdIndex = 1;

		for (int index = 0; index < pageCount; index++)
		{
			Canvas page = (Canvas)CanvasPage.b(true);
			CanvasSwipeContent.AddChild(page);
			page.Visible = true;
			page.a("Content" + index);

			Canvas canvasGame0 = page.GetControlById<Canvas>("CanvasGame0");
			Canvas canvasGame1 = page.GetControlById<Canvas>("CanvasGame1");

			BindTrackCard(currentIdIndex++, canvasGame0, ref tracksAndDuelIds);
			BindTrackCard(currentIdIndex++, canvasGame1, ref tracksAndDuelIds);

			pages.Add(page);
		}

		RefreshSwipe();
	}

	protected void RefreshSwipe()
	{
		if (swipeController == null)
		{
			swipeController = new SwipeController(CanvasSwipe, AppServices.iB.aYi, SwipeController.SwipeMode.Paged);
			swipeController.axs = false;
		}

		swipeController.C();

		CanvasRandom.Visible = true;

		Rect imageRect = ImageDots.UvRect;
		// The dots UV width grows by 0.1 per page and is clamped at 1, so 3 pages give 0.3.
		imageRect.width = Mathf.Clamp01(pages.Count * 0.1f);
		ImageDots.A(imageRect);
		OnLayoutChanged();
	}

	protected void ConfirmDuel(DuelEntry duel)
	{
		if (duel != null)
		{
			// The cache entry is dropped before sending, so reopening this friend later sends a
			// new challenge.
			offlineProfile.PendingDuelSelection.RemoveDuel(DuelFriendNick);
			AcceptDuelRequest networkAction = new AcceptDuelRequest(this, DuelFriendNick, duel);
			GetFriendDuelStatsRequest networkAction2 = new GetFriendDuelStatsRequest(this, DuelFriendNick);
			State.Manager<StateNetworkTransfer>().AddCommand(networkAction);
			State.Manager<StateNetworkTransfer>().AddCommand(networkAction2);
			State.Manager<StateNetworkTransfer>().AddCommand(new XpSyncRequest(this, State.Manager<XpManager>().CurrentLevel()));
			aK<StateNetworkTransfer>();
		}
	}

	private void BindTrackCard(int number, Canvas card, ref List<DuelEntry> remainingDuels)
	{
		if (remainingDuels.Count == 0)
		{
			card.Visible = false;
			return;
		}

		DuelEntry duel = remainingDuels[0];
		// Takes duels off the front of the shared copy, so consecutive calls bind consecutive
		// duels.
		remainingDuels.RemoveAt(0);

		XmlAppTrack track = tracks.Find(candidate => candidate.Id == duel.atl);

		card.GetControlById<Button>("ButtonPlay").OnAction = button => ConfirmDuel(duel);

		Image imageTrack = card.GetControlById<Image>("ImageTrack");
		Label labelTrackName = card.GetControlById<Label>("LabelTrackName");
		Text textInfo = card.GetControlById<Text>("TextInfo");
		Label labelGameMode = card.GetControlById<Label>("LabelGameMode");
		Label labelGameCounter = card.GetControlById<Label>("LabelGameCounter");

		// The map texture is named after UnityTrack, falling back to the track Name when
		// UnityTrack is empty.
		string trackNameShort = string.IsNullOrEmpty(track.UnityTrack) ? track.Name : track.UnityTrack;
		imageTrack.A(AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/Map" + trackNameShort + ".png", true) as Texture2D);

		Weather weather = (Weather)duel.atM;
		GameMode gameMode = (GameMode)duel.atm;

		textInfo.A(Localizer.C("StateGameMenuDuelChooseTrack.TextInfo." + gameMode));

		string labelText = Localizer.C(track.Name) + ", ";
		labelText += Localizer.C(weather.ToString());

		labelTrackName.A(labelText);
		labelGameMode.A(Localizer.C("StateMenuModeSelection." + gameMode));
		string gameCounterText = Localizer.C("StateGameMenuDuelChooseTrack.LabelGameCounter");
		string idText = "#" + number;
		// The %number% placeholder in the localized template is replaced with "#" followed by the
		// card number.
		gameCounterText = gameCounterText.Replace("%number%", idText);
		labelGameCounter.A(gameCounterText);
	}

	private void OnRandomClicked(Button button)
	{
		// Random.Range with int arguments excludes the upper bound, so every index in the list can
		// be drawn.
		ConfirmDuel(pendingDuels[UnityEngine.Random.Range(0, pendingDuels.Count)]);
	}
	
	private void OnBackClicked(Button button)
	{
		b();
	}

	public enum TrackMode
	{
		None,

		PendingSelection,

		SendChallenge,

		SendChallengeWithId,
	}
}
