/*
 * Sends a finished duel's result to the server and hands the answers to other states. Enter has
 * SendRaceData queue commands on StateNetworkTransfer and then pushes that state. When the
 * transfer reports back, HandleTransferResult copies ranking, invitation count and duel outcome
 * into other states, broadcasts a DuelMessage, and pops this state. StateGameRaceFinishedDuel
 * reads HadError afterwards to choose between going back to the duel menu and drawing its next
 * step.
 */
using UnityEngine;

public class StateGameRaceSendDuel : State
{
    #region Public Members
    /// <summary>
    /// Set only inside HandleTransferResult, so it means nothing until a transfer result has
    /// arrived.
    /// </summary>
    public bool HadError;
    #endregion

    #region API
    /// <summary>
    /// Reception of an event from other state
    /// </summary>
    /// <param name="o"></param>
    public override void HandleTransferResult(ControlNode o)
    {
        base.HandleTransferResult(o);

        // Reset first so that a failure from an earlier send does not carry over to this result.
        HadError = false;

        StateNetworkTransfer transfer = o as StateNetworkTransfer;
        // A node that is not a StateNetworkTransfer counts as an error, the same as a failed
        // transfer.
        if (transfer != null && !transfer.HadError)
        {
            // Update ranking data
            StateGameRaceRanking rankingState = State.GetState<StateGameRaceRanking>();
            Data.Models.RankingData answerData = transfer.FindCommand<Data.Models.RankingData>();
            // SendRaceData asks for RankingData only on the public-duel branch, so this is null
            // after a friend duel.
            if (answerData != null)
            {
                rankingState.Ranking = answerData.Ranking;
                rankingState.RankingInt = answerData.RankingInt;

                // Transform previous ranking into int
                State.GetState<StateGameMenuPublicDuel>().RankingInt =
                    answerData.RankingInt;
            }

            // Do we have new duel challenges ? Yeah display modal message !
            Api.Requests.GetInvitationCountRequest answerDataDuel = transfer.FindCommand<
                Api.Requests.GetInvitationCountRequest>();
            // The popup shows only when the count grows. With 2 stored and 3 from the server, it
            // shows 3 and stores 3; a later answer of 3 shows nothing.
            if (answerDataDuel != null && answerDataDuel.InvitationCount > State.GetState<StateGameMenuFriendDuel>().NewChallenges)
            {
                State.GetState<StateGameMenuFriendDuel>().NewChallenges = answerDataDuel.InvitationCount;

                // Show message
                StateNotificationPopup.NotificationEntry info = new StateNotificationPopup.NotificationEntry();
                info.message = Client.Localizer.Get("StateNotificationPopup.TextDesc.DuelInvitation");
                // The %c% placeholder in the localized text becomes the invitation count.
                info.message = info.message.Replace("%c%", answerDataDuel.InvitationCount.ToString());
                info.iconName = Client.Localizer.Get("StateNotificationPopup.IconPath.DuelInvitation");
                GetState<StateNotificationPopup>().Enqueue(info);
            }

            // Get control commands
            Api.Requests.SendDuelRequest answerDataNewSend = transfer.FindCommand<
                Api.Requests.SendDuelRequest>();
            if (answerDataNewSend != null)
            {
                // Accepted fills both IsWon and the broadcast's duelId.
                GetState<ModeGameRace>().Duel.IsWon = answerDataNewSend.Accepted;
                GetState<ModeGameRace>().Duel.shouldShowDuelResult = true;
                ControlNode.Broadcast(new DuelMessage
                {
                    duelId = answerDataNewSend.Accepted
                }, true);
            }

            // Get control commands
            Api.Requests.SendFriendDuelRequest answerDataResultSend = transfer.FindCommand<
                Api.Requests.SendFriendDuelRequest>();
            if (answerDataResultSend != null)
            {
                // Stored even when Result is null; StateGameRaceFinishedDuel.Show then treats the
                // duel as having no friend result.
                GetState<StateGameRaceFinishedDuel>().FriendDuelResult = answerDataResultSend.Result;
                if (answerDataResultSend.Result != null)
                {
                    GetState<ModeGameRace>().Duel.IsWon = answerDataResultSend.Result.Won;
                    GetState<ModeGameRace>().Duel.shouldShowDuelResult = true;
                    // With hasFriendResult set, StateGameRaceFinishedDuel.ProcessObject records a
                    // friend result and marks the duel as a challenge.
                    ControlNode.Broadcast(new DuelMessage
                    {
                        hasFriendResult = true,
                        duelId = answerDataResultSend.Result.Won
                    }, true);
                }
            }

        }
        else
        {
            HadError = true;
        }

        // Runs on every path, after HadError has its final value.
        PopState();
    }

    /// <summary>
    /// State is entering
    /// </summary>
    public override void Enter()
    {
        base.Enter();

        // Commands are queued before StateNetworkTransfer is pushed, so they are in place when the
        // transfer starts.
        ModeGameRace mode = GetState<ModeGameRace>();

        // State is going to be shown : fill the commands list to be sent to the server
        SendRaceData();

        // Send requests
        PushState<StateNetworkTransfer>();

        // Update mode data
        mode.SetCredit(0, 0f);
        // Credit and ghosts are cleared only after SendRaceData has built its commands.
        mode.RaceInfo.SetGhosts(null);
    }
    #endregion

    #region Virtual Members
    /// <summary>
    /// Fill the list of commands to be sent to the server
    /// </summary>
    protected virtual void SendRaceData()
    {
        ModeGameRace mode = GetState<ModeGameRace>();
        Ghosts.RaceGameData record = mode.RaceWorld.GetData().Record;
        // A zero credit is logged, but the result is still sent.
        if (record.Credit == 0)
        {
            Client.Logger.Error("Credit in race data is 0", null);
        }

        Data.Models.DuelInfo data = mode.Duel;
        // Both conditions must hold. A public race whose Duel is not a DuelInfo2 is sent as a
        // friend duel.
        if (mode.CurrentRaceType == Magic.Game.Common.User.RaceType.DUEL_PUBLIC && data is Data.Models.DuelInfo2)
        {
            Data.Models.DuelInfo2 pdata = data as Data.Models.DuelInfo2;
            // With duel key "k" and a total time of 61234 this gives "(k,61234)".
            string reward = "(" + pdata.CurrentDuel.Key + "," + record.TotalFinalTime() + ")";

            // Send results to server
            Api.Requests.SendDuelRequest commandSend = new Api.Requests.SendDuelRequest(this,
                data.UserNickname, record.Credit, record.CreateSerializedString(), reward);

            State.GetState<StateNetworkTransfer>().AddCommand(commandSend);

            // Get new duel data
            XmlGameEdition edition = (XmlGameEdition)GetState<GameArgumentsBase>().Edition;
            Data.Models.RankingData.RankingKind target = Data.Models.RankingData.RankingKind.ItemKind;
            // Ranks by location when the edition has at least one location, otherwise by item
            // kind.
            if (edition.Locations.Length > 0)
            {
                target = Data.Models.RankingData.RankingKind.Location;
            }
            Data.Models.RankingData command = new Data.Models.RankingData(
                this, mode.GetMaxGhostCount(), target);
            // Get number of games
            State.GetState<StateNetworkTransfer>().AddCommand(command);
        }
        else
        {
            string reward = "(time_ms," + record.TotalFinalTime() + ")";

            // Send results to server
            Api.Requests.SendFriendDuelRequest commandSend = new Api.Requests.SendFriendDuelRequest(this,
                data.UserNickname, record.Credit, record.CreateSerializedString(), reward, false);

            State.GetState<StateNetworkTransfer>().AddCommand(commandSend);
        }

        // Added on both branches, so every send also asks for the invitation count.
        State.GetState<StateNetworkTransfer>().AddCommand(new Api.Requests.GetInvitationCountRequest(this));
    }
    #endregion

    #region Event data
    /// <summary>
    /// Broadcast after a send succeeds. duelId carries the won or accepted flag, not an identifier.
    /// </summary>
    public class DuelMessage
    {
        public bool hasFriendResult;
        public bool duelId;
    }
    #endregion
}
