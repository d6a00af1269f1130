/*
 * Adds optional share controls to the race summary. The base outcome callbacks set m_ParentReady:
 * true after a lost duel or a personal best, false after a friend duel. OnOpen clears the flag
 * before base.OnOpen and reads it right after, so only a callback fired during that call can keep
 * the share canvas visible. The share button fills the shared StateFbPost's message and story and
 * opens it; a successful post grants the share bonus, and an inventory update for "bfp" hides the
 * share canvas.
 */
using Client;
using Magic.Game.Common.User;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;

using System.Collections.Generic;

public class StateGameMobileRaceSummary : StateGameRaceSummary
{
    #region fields

	/// <summary>
	/// Share button.
	/// </summary>
	[OptionalField]
	public Button ButtonShare = null;

    /// <summary>
    /// Milieage price label.
    /// </summary>
    [OptionalField]
    public Label LabelPrice = null;

	/// <summary>
	/// Buttons canvas.
	/// </summary>
	[OptionalField]
	public Canvas CanvasShare = null;

    /// <summary>
    /// Whether the outcome reached during OnOpen allows sharing; read only in OnOpen.
    /// </summary>
    private bool m_ParentReady;

    #endregion

    #region methods

    /// <inheritdoc />
    protected override void OnDuelLost()
    {
		base.OnDuelLost();
		m_ParentReady = true;
	}

	/// <inheritdoc />
	protected override void OnPersonalBest()
	{
		base.OnPersonalBest();
		m_ParentReady = true;
	}

	/// <inheritdoc />
	protected override void OnFriendDuel()
	{
		base.OnFriendDuel();
		m_ParentReady = false;
	}

	/// <inheritdoc />
	protected override List<string> GetExtraLayouts()
    {
		var result = base.GetExtraLayouts();
		// Facebook layouts are added only when the edition enables Facebook and the player's
		// social network is Facebook. The gift variant is used when the "bfp" item carries bonus
		// coins.
		var useFb = Edition.IsFacebookEnabled() && State.GetManager<ProfileManager>().CurrentProfile.Player.SocialNetworkType == SocialNetworkType.SN_FACEBOOK;
		var coins = State.GetManager<EconomyManager>().GetBonusCoinsForItem("bfp");
		if (useFb)
		{
			result.Add("fb");
			var actionId = coins > 0 ? "fbsharegift" : "fbshare";
			result.Add(actionId);
		}
		
        return result;
    }

	/// <inheritdoc />
	public override void OnOpen()
	{
		m_ParentReady = false;
		base.OnOpen();

		if (ButtonShare != null)
		{
			ButtonShare.OnClicked = ButtonShare_Clicked;
		}

		if (CanvasShare != null)
		{
			// The compound AND can only switch the canvas off: it stays visible only if it was
			// active, the outcome allowed sharing and no text message is shown.
			CanvasShare.IsActive &= m_ParentReady;
			CanvasShare.IsActive &= !TextMessage.IsActive;
		}

        if (LabelPrice != null)
        {
            // The price label shows the "bfp" bonus coin count formatted by the economy manager.
            int count = State.GetManager<EconomyManager>().GetBonusCoinsForItem("bfp");
            LabelPrice.Set(State.GetManager<EconomyManager>().GetItemPrice(count, true));
        }
	}

	/// <inheritdoc />
	public override void HandleEvent(object eventId, ref bool unregister)
	{
		base.HandleEvent(eventId, ref unregister);

		if (eventId is IabManager.InventoryUpdate)
		{
			IabManager.InventoryUpdate inventoryUpdate = eventId as IabManager.InventoryUpdate;
			// A purchase record for "bfp" hides the share canvas; other SKUs leave it as it is.
			if (inventoryUpdate.Record.Sku == "bfp" && CanvasShare != null)
			{
				CanvasShare.IsActive = false;
			}
		}
	}

	/// <inheritdoc />
	public override void OnChildClosed(ControlNode node)
	{
		base.OnChildClosed(node);
		// A post that went out earns the share bonus shown beside the button, once.
		if (node is StateFbPost && (node as StateFbPost).WasSuccess)
		{
			State.GetManager<EconomyManager>().GrantBonusForItem(EconomyManager.BONUS_FB_POST);
		}
	}

	/// <summary>
	/// Method describes reaction on pressing of faceboock button.
	/// </summary>
	protected void PostResultToFeed()
	{
		StateFbPost fbPost = State.GetManager<StateFbPost>();
		
		fbPost.ConfirmMessage = null;
		
		if (RaceMode.IsDuel)
		{
			// The difference is competition time minus the player's final time, in milliseconds.
			// For example, 62000 − 60500 = 1500 gives "1.500". Without a record it stays 0 and
			// posts "0.000".
			var dif = 0;

			if (CurrentRecord != null)
				dif = RaceMode.Duel.CompetitionData.CompetitionTimeMs - CurrentRecord.TotalFinalTime();

			var time = dif * 0.001f;

			if (IsFriendDuel)
			{
				fbPost.PostMessage = Localizer.GetText("StateGameRaceSummary.PostFriendDuel");
				fbPost.PostMessage = fbPost.PostMessage.Replace("%t%", Localizer.GetText(RaceMode.CurrentTrackName));
				fbPost.PostMessage = fbPost.PostMessage.Replace("%w%", Localizer.GetText(RaceMode.CurrentWeather.ToString()));
				fbPost.Story = "friendDuelWon";
			}
			else
			{
				fbPost.PostMessage = Localizer.GetText("StateGameRaceSummary.PostPublicDuel");
				fbPost.Story = "publicDuelWon";
			}

			fbPost.PostMessage = fbPost.PostMessage.Replace("%p%", RaceMode.Duel.CompetitionData.UserName);
			fbPost.PostMessage = fbPost.PostMessage.Replace("%s%", time.ToString("0.000"));
		}
		else
		{
			// Only training, tournament and qualifying races choose a new message text here.
			if (RaceMode.CurrentRaceType == RaceType.TRAINING)
			{
				fbPost.PostMessage = Localizer.GetText("StateGameRaceSummary.PostBestTimeTraining");
			}
			else if (RaceMode.CurrentRaceType == RaceType.TOURNAMENT)
			{
				fbPost.PostMessage = Localizer.GetText("StateGameRaceSummary.PostBestTimeTournament");
			}
			else if (RaceMode.CurrentRaceType == RaceType.QUALIFYING)
			{
				fbPost.PostMessage = Localizer.GetText("StateGameRaceSummary.PostBestTimeQualification");
			}

			// %time% is replaced only when a record exists; the weather and track placeholders
			// below are replaced either way.
			if (CurrentRecord != null)
			{
				fbPost.PostMessage = fbPost.PostMessage.Replace("%time%", ModeGameRace.FormatLapTime(CurrentRecord.TotalFinalTime()));
			}	

			fbPost.PostMessage = fbPost.PostMessage.Replace("%w%", Localizer.GetText(RaceMode.CurrentWeather.ToString()));
			fbPost.PostMessage = fbPost.PostMessage.Replace("%t%", Localizer.GetText(RaceMode.CurrentTrackName));
			fbPost.Story = "personalBest";
		}

		// The %mode% placeholder is filled for duel and non-duel posts alike.
		var ptMode = StateGamePt.ToPtMode(RaceMode.CurrentGameMode, RaceMode.CurrentTrackTypeIsParallel);
		fbPost.PostMessage = fbPost.PostMessage.Replace("%mode%", Localizer.GetText("StateMenuModeSelection." + ptMode));

		GotoState<StateFbPost>();
	}

	/// <summary>
	/// Method describes reaction on pressing of the button.
	/// </summary>
	/// <param name="button">Button.</param>
	private void ButtonShare_Clicked(Button button)
	{
		PostResultToFeed();
	}
	#endregion
}
