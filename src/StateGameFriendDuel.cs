/*
 * Runs a friend-duel menu state. It queues network requests, reacts when child nodes (transfer,
 * track chooser, group editor, player search, replay watcher) report back through OnNodeChanged,
 * and starts races or replays from the results. A load takes two network rounds. ReloadDuelData
 * queues the duel list and the WEB and PRIVATE friend groups. When they return,
 * UpdateChallangesToCache regroups duels by opponent, and if replay or stats requests are needed a
 * second transfer runs with hasPendingDuelSync set. Every launch goes through _playDue, which
 * configures the user config, race mode and ghost data from CurrentDuel. The OfflineProfile lists
 * (DuelNicks, DuelReplays, the ignored lists) are shared by these paths, and derived classes
 * supply the view through the virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Api.Requests;
using Caching;
using Data.Models;
using Game2;

public class StateGameFriendDuel : State
{
    /// <summary>
    /// Stats for opponents who have no entry in DuelsByFriend, keyed by Player2Profile.arr or by
    /// currentOpponent. It is filled by the second transfer round and when a multiple-accept error
    /// empties an opponent's list.
    /// </summary>
    protected Dictionary<string, GetFriendDuelStatsRequest.DuelStats> openDuels = new Dictionary<string, GetFriendDuelStatsRequest.DuelStats>();

    /// <summary>
    /// Only ever decremented here, clamped at zero, when a challenge is accepted, cancelled or lost
    /// to a multiple-accept error.
    /// </summary>
    public int NewChallenges;

    protected XmlGameUserConfig UserConfig;

    /// <summary>
    /// Replaced with a new dictionary on each duel list response. Keys are the other player's
    /// nickname as the server sent it, so case-insensitive lookups use Any or FirstOrDefault on the
    /// keys rather than the indexer.
    /// </summary>
    protected Dictionary<string, List<GetFriendDuelsRequest.FriendDuelEntry>> DuelsByFriend;

    /// <summary>
    /// The duel being launched or replayed; OpenTrackChooser sets it back to null.
    /// </summary>
    protected DuelInfo CurrentDuel;

    /// <summary>
    /// Created lazily by AddGroup, holding one member list per group type.
    /// </summary>
    protected Dictionary<FriendGroup.GroupType, List<FriendGroup.FriendEntry>> GroupMembers;

    /// <summary>
    /// Set when the second round of requests is queued so the next transfer callback handles replay
    /// and stats results. It is cleared on entry and as soon as that callback starts.
    /// </summary>
    protected bool hasPendingDuelSync;

    /// <summary>
    /// True when the last _playDue launch was a replay; StartNextDuel then replays again instead of
    /// challenging.
    /// </summary>
    protected bool isWatching;

    protected string currentOpponent;

    protected string localNickname;

    protected XmlGameOfflineProfile OfflineProfile;

    /// <summary>
    /// Entry picked in StartDuelChallenge, read back when the challenge response arrives in
    /// OnNodeChanged.
    /// </summary>
    protected GetFriendDuelsRequest.FriendDuelEntry selectedDuel;

    /// <summary>
    /// Wraps the newly stored replays so they can be handed to ControlNode.A as one object.
    /// </summary>
    public class ReplayListHolder
    {
        public List<DuelReplay> Replays;

        public ReplayListHolder()
        {
        }
    }


    /// <summary>
    /// Exposes the live dictionary itself; it is null until the first AddGroup call.
    /// </summary>
    public Dictionary<FriendGroup.GroupType, List<FriendGroup.FriendEntry>> Groups
    {
        get
        {
            return GroupMembers;
        }
    }

    /// <summary>
    /// Dispatches on the runtime type of the child node that reported back. A transfer result is
    /// handled in order: friend groups, the duel list (which may start a second transfer and return
    /// early), second-round replays and stats, a duel response, then a challenge response. Several
    /// of these can arrive in the same transfer.
    /// </summary>
    public override void OnNodeChanged(ControlNode node)
    {
        base.OnNodeChanged(node);

        if (node is StateGameMenuDuelChooseTrack)
        {
            // Returning from the track chooser with no view built triggers a full rebuild and
            // reload.
            if (RootControl == null)
            {
                EnsureRootView();
                ReloadDuelData();
            }
        }
        else if (node is StateEditGroup)
        {
            var state = node as StateEditGroup;
            OnEditGroup(state);
        }
        else if (node is StateSearchPlayers)
        {
            var state = node as StateSearchPlayers;
            if (state.SelectedPlayer != null)
            {
                OpenTrackChooser(state.SelectedPlayer.aRY);
            }
        }
        else if (node is StateGameMenuFriendDuelWatch)
        {
            var state = node as StateGameMenuFriendDuelWatch;

            if (state.SelectedReplay != null)
            {
                _playReplay(state.SelectedReplay, state.SelectedReplay.OpponentNick);
            }
            else
            {
                // The nickname is lowercased before going to the hook; ResolveFriendDuel likewise
                // searches case-insensitively.
                var str = state.FriendNick.ToLower();
                OnFriendNickChosen(str);
            }
        }
        else if (node is StateNetworkTransfer)
        {
            var state = node as StateNetworkTransfer;
            if (state != null)
            {
                var result1 = state.ListCommands<FriendGroup>();
                // Group results are applied only when the whole transfer had no error;
                // ReloadDuelData has cleared GroupMembers, so each group type is added once per
                // load.
                if (!state.HadError)
                {
                    foreach (var localgu in result1)
                    {
                        AddGroup(localgu);
                    }
                }
                else if (State.ar<ModeGameRace>().au())
                {
                    b();
                }
                var result2 = state.FindCommand<GetFriendDuelsRequest>();
                if (!state.HadError && result2 != null)
                {
                    // Rebuilds DuelsByFriend before the follow-up lists are built, because both
                    // helpers read it.
                    UpdateChallangesToCache(result2.Duels);

                    // Follow-ups are replay requests for entries flagged atH where the local
                    // player is Opponent, plus stats requests for remembered nicknames that no
                    // longer have any duel entry.
                    var allchallanges = GetChallangesFromCache();
                    var allnickchallanges = GetNicknameInChallanges();
                    allchallanges.AddRange(allnickchallanges);


                    if (allchallanges.Count > 0)
                    {
                        // The early return defers the view refresh until the second round
                        // completes in the next callback.
                        hasPendingDuelSync = true;

                        foreach (var s in allchallanges)
                            State.ar<StateNetworkTransfer>().AddCommand(s);

                        State.ar<StateNetworkTransfer>().SilentError = true;
                        aK<StateNetworkTransfer>();
                        return;
                    }
                    // No follow-ups are needed, so the view is refreshed immediately.
                    RefreshView();
                }


                // Reached on the callback of the second-round transfer, because the first round
                // returned early after setting the flag.
                if (hasPendingDuelSync)
                {
                    hasPendingDuelSync = false;

                    var replaysproto = state.ListCommands<GetFriendDuelRequest>();

                    var replays = new List<DuelReplay>();

                    foreach (var r in replaysproto)
                    { 
                        var protoNum = r;

                        // Skips null requests, requests where e() is true, and replays already
                        // stored under the same FriendDuelId, so repeated syncs never duplicate
                        // DuelReplays.
                        if (protoNum == null || protoNum.e() ||
                            (OfflineProfile.DuelReplays.Find(n => n.ReplayId.Equals(protoNum.FriendDuelId))) != null)
                        { continue; }

                        replays.Add(_replayFromProto(protoNum));
                    }

                    if (replays.Count > 0)
                    {
                        ControlNode.A(new ReplayListHolder()
                        {
                            Replays = replays
                        }, true);
                    }

                    // aM on the offline profile manager runs whenever this batch contained replay
                    // requests, even if every one was skipped.
                    if (replaysproto.Count > 0)
                    {
                        State.ar<OfflineProfileManager>().aM();
                    }

                    var duelInfos = state.ListCommands<GetFriendDuelStatsRequest>();

                    foreach (var s in duelInfos)
                    {
                        // When e() is true for a stats request, that nickname is dropped from
                        // DuelNicks case-insensitively, so the next load does not query it again.
                        if (s.e())
                        {
                            var s1 = s.PlayerId;
                            if (!string.IsNullOrEmpty(s1))
                            {
                                OfflineProfile.DuelNicks.RemoveAll(n => n.Equals(s1, StringComparison.OrdinalIgnoreCase));
                            }
                        }
                        else
                        {
                            openDuels.Add(s.Stats.Player2Profile.arr, s.Stats);
                        }
                    }

                    RefreshView();
                }

                var dueScoreBoard = state.FindCommand<DuelResponse>();

                // On success BeginDuel receives atJ together with any stats request from the same
                // transfer. On the max-challenges error, ResolveFriendDuel gets atj and the method
                // returns before challenge handling.
                if (dueScoreBoard != null && !dueScoreBoard.e())
                {
                    BeginDuel(dueScoreBoard.atJ, state.FindCommand<GetFriendDuelStatsRequest>());
                }
                else if (dueScoreBoard != null && dueScoreBoard.B() == i.INetworkRequest.ErrorCodes.ERROR_DUEL_MAX_CHALLENGES)
                {
                    ResolveFriendDuel(dueScoreBoard.atj);
                    return;
                }

                var createDue = state.FindCommand<DuelChallengeRequest>();

                // A successful challenge response with aTY set turns the selected entry into
                // CurrentDuel, fills it from the response and launches it as an accepted duel.
                if (createDue != null && !createDue.e() && createDue.aTY)
                {
                    CurrentDuel = selectedDuel;
                    CurrentDuel.atD = createDue.aTy;
                    CurrentDuel.atd = createDue.aTZ;
                    CurrentDuel.ate = createDue.atA;
                    CurrentDuel.atc = createDue.aTz;
                    CurrentDuel.aUc = createDue.atB;
                    CurrentDuel.aUC = createDue.atb;
                    CurrentDuel.aUC.art = createDue.ata.Value;
                    CurrentDuel.SetSlot(createDue.aTZ);
                    CurrentDuel.credit = createDue.Credit;
                    CurrentDuel.turnDeadline = createDue.Deadline;

                    NewChallenges = Math.Max(0, NewChallenges - 1);
                    _playDue(false, true);
                }
                else if (createDue != null && createDue.B() == i.INetworkRequest.ErrorCodes.ERROR_DUEL_MULTIPLE_ACCEPT)
                {
                    DuelsByFriend[currentOpponent].Remove(selectedDuel);
                    NewChallenges = Math.Max(0, NewChallenges - 1);
                    OfflineProfile.IgnoredFriendDuels.Add(selectedDuel.atF);

                    // When the opponent has no entries left, they are moved into openDuels with
                    // the entry's won and lost counts so they still appear in the view.
                    if (DuelsByFriend[currentOpponent].Count == 0)
                    {
                        DuelsByFriend.Remove(currentOpponent);
                        var tempHa = new GetFriendDuelStatsRequest.DuelStats();
                        tempHa.Won = selectedDuel.aUb;
                        tempHa.Lost = selectedDuel.aUB;
                        openDuels.Add(currentOpponent, tempHa);
                        OnFriendDuelsCleared();
                    }
                    else
                    {
                        OnDuelRemoved();
                    }
                }
            }
        }
    }

    public override void SaveState()
    {
        // aM is called on both the user config manager and the offline profile manager before the
        // base save runs.
        State.ar<UserConfigManager>().aM();
        State.ar<OfflineProfileManager>().aM();

        base.SaveState();
    }

    public override void EnterState()
    {
        base.EnterState();

        hasPendingDuelSync = false;

        // These cached values are used by nearly every other method, so EnterState must run before
        // them.
        UserConfig = State.ar<UserConfigManager>().Config as XmlGameUserConfig;
        OfflineProfile = (XmlGameOfflineProfile)State.ar<OfflineProfileManager>().CurrentProfile;
        localNickname = State.ar<ProfileManager>().CurrentProfile.Player.Nickname;


        if (State.ar<ModeMenu>().au())
        {
            // Either continues a queued next duel flagged Ie or starts a fresh load. Both happen
            // before NextDuelInfo is cleared, which StartNextDuel relies on.
            if (State.ar<StateGameMenuDuel>().NextDuelInfo != null && State.ar<StateGameMenuDuel>().NextDuelInfo.Ie)
            {
                StartNextDuel();
            }
            else
            {
                _startTransfers();
            }
        }

        State.ar<StateGameMenuDuel>().NextDuelInfo = null;
    }

    /// <summary>
    /// Records the opponent and entry, removes the entry from the opponent's list at once, then
    /// queues an XP sync followed by the challenge request with atF and true. The result arrives in
    /// OnNodeChanged. DuelsByFriend must contain p, or the indexer throws.
    /// </summary>
    protected void StartDuelChallenge(GetFriendDuelsRequest.FriendDuelEntry o, string p)
    {
        currentOpponent = p;
        selectedDuel = o;
        DuelsByFriend[p].Remove(o);

        State.ar<StateNetworkTransfer>().AddCommand(new XpSyncRequest(this, State.ar<XpManager>().CurrentLevel()));
        State.ar<StateNetworkTransfer>().AddCommand(new DuelChallengeRequest(this, o.atF, true));

        aK<StateNetworkTransfer>();
    }

    protected virtual void OnDuelListUpdated()
    {
    }

    protected virtual void OnDataRefreshed()
    {
    }

    protected virtual void OpenGroupEditor(FriendGroup.GroupType type)
    {
        State.ar<StateEditGroup>().GroupType = type;
        aK<StateEditGroup>();
    }

    /// <summary>
    /// Counts the current opponent's entries that are not atH and whose OpponentName is the local
    /// nickname. Example: with three entries, one flagged atH and one naming someone else, the
    /// result is 1. It returns 0 when there is no opponent or no list for them.
    /// </summary>
    public int CountPendingDuels()
    {
        if (!string.IsNullOrEmpty(currentOpponent)
            && DuelsByFriend != null && DuelsByFriend.ContainsKey(currentOpponent))
        {
            return DuelsByFriend[currentOpponent].Count(t => !t.atH && t.OpponentName.Equals(localNickname));
        }
        return 0;
    }

    public bool HasDuelReplay()
    {
        // Uses an exact, case-sensitive match on currentOpponent.
        return OfflineProfile.DuelReplays.FirstOrDefault(t => t.OpponentNick.Equals(currentOpponent)) != null;
    }

    protected virtual void EnsureRootView()
    {
    }

    /// <summary>
    /// Builds the view if needed, then always calls OnDataRefreshed before OnDuelListUpdated.
    /// </summary>
    protected virtual void RefreshView()
    {
        if (RootControl == null)
        {
            EnsureRootView();
        }

        OnDataRefreshed();
        OnDuelListUpdated();
    }

    protected virtual void OnLeave()
    {
    }

    /// <summary>
    /// NextDuelInfo must be non-null here. The order of choices is: an IF duel reopens the track
    /// chooser as a challenge; while watching, the first stored replay for the opponent is
    /// replayed; otherwise the first pending challenge is accepted, or the track chooser opens for
    /// a new one.
    /// </summary>
    public void StartNextDuel()
    {
        if (State.ar<StateGameMenuDuel>().NextDuelInfo.IF)
        {
            OpenTrackChooser(currentOpponent);
        }
        else if (isWatching)
        {
            var temp = OfflineProfile.DuelReplays.FirstOrDefault(t => t.OpponentNick.Equals(currentOpponent));

            if (temp != null)
            {
                _playReplay(temp, currentOpponent);
            }
        }
        else
        {
            if (CountPendingDuels() > 0)
            {
                var temp = DuelsByFriend[currentOpponent].FirstOrDefault(t => !t.atH && t.OpponentName.Equals(localNickname));

                if (temp != null)
                {
                    StartDuelChallenge(temp, currentOpponent);
                }
            }
            else
            {
                OpenTrackChooser(currentOpponent);
            }
        }
    }

    protected virtual void OnEditGroup(StateEditGroup state)
    {
    }

    protected virtual void OnFriendNickChosen(string str)
    {
    }

    /// <summary>
    /// For each duel against o, a challenge request with false is queued when the local player is
    /// OpponentName, while the other side's name is added once to IgnoredOpenFriends when the local
    /// player is Opponent. Entries flagged atH get neither. Matching replays are removed for every
    /// entry. The transfer starts only if a request was queued. Note that DuelNicks.Remove is
    /// case-sensitive.
    /// </summary>
    protected void CancelFriendDuels(string o)
    {
        OfflineProfile.DuelNicks.Remove(o);
        var removeIt = false;

        if (DuelsByFriend.ContainsKey(o))
        {
            foreach (var t in DuelsByFriend[o])
            {
                if (!t.atH && t.OpponentName == localNickname)
                {
                    var xmlRequestDelete = new DuelChallengeRequest(this, t.atF, false);
                    State.ar<StateNetworkTransfer>().AddCommand(xmlRequestDelete);
                    removeIt = true;

                    NewChallenges = Math.Max(0, NewChallenges - 1);
                }
                else if (!t.atH && t.Opponent == localNickname)
                {
                    var findstr = OfflineProfile.IgnoredOpenFriends.Find(str => str.Equals(t.OpponentName));

                    if (string.IsNullOrEmpty(findstr))
                    {
                        OfflineProfile.IgnoredOpenFriends.Add(t.OpponentName);
                    }
                }

                OfflineProfile.DuelReplays.RemoveAll(r => r.ReplayId == t.atF);
            }
        }

        if (removeIt)
        {
            aK<StateNetworkTransfer>();
        }
    }

    public void Cleanup()
    {
    }

    /// <summary>
    /// Clears the cached collections so new results are not merged with stale ones, and so
    /// AddGroup's Dictionary.Add cannot meet an existing key. It then queues three requests and
    /// starts the transfer.
    /// </summary>
    protected virtual void ReloadDuelData()
    {
        if (DuelsByFriend != null)
        {
            DuelsByFriend.Clear();
        }

        if (openDuels != null)
        {
            openDuels.Clear();
        }

        if (GroupMembers != null)
        {
            GroupMembers.Clear();
        }

        State.ar<StateNetworkTransfer>().AddCommand(new GetFriendDuelsRequest(this));
        State.ar<StateNetworkTransfer>().AddCommand(new FriendGroup(this, FriendGroup.GroupType.WEB));
        State.ar<StateNetworkTransfer>().AddCommand(new FriendGroup(this, FriendGroup.GroupType.PRIVATE));

        aK<StateNetworkTransfer>();
    }

    public void OpenTrackChooser(string nick)
    {
        var duelId = -1;

        // Continuing a challenge passes CurrentDuel.atF, so CurrentDuel must be set here. Both
        // NextDuelInfo and CurrentDuel are cleared before switching states.
        if (State.ar<StateGameMenuDuel>().NextDuelInfo != null && State.ar<StateGameMenuDuel>().NextDuelInfo.IF)
        {
            duelId = CurrentDuel.atF;
            State.ar<StateGameMenuDuelChooseTrack>().SelectChallenge(nick, duelId);
        }
        else
        {
            State.ar<StateGameMenuDuelChooseTrack>().SelectFriend(nick);
        }

        State.ar<StateGameMenuDuel>().NextDuelInfo = null;
        CurrentDuel = null;

        aK<StateGameMenuDuelChooseTrack>();
    }

    protected virtual void OnDuelRemoved()
    {
    }

    protected virtual void OnFriendDuelsCleared()
    {
    }

    /// <summary>
    /// Updates every entry against selectedDuel.aUC.arr. Example: aUb 2 and aUB 1 with o false
    /// become 2 and 3.
    /// </summary>
    public void UpdateScores(bool o)
    {
        if (selectedDuel != null)
        {
            foreach (var v in DuelsByFriend[selectedDuel.aUC.arr])
            {
                v.aUb = o ? v.aUb + 1 : v.aUb;
                v.aUB = o ? v.aUB : v.aUB + 1;
            }
        }
    }

    /// <summary>
    /// The local player is removed from the request's own member list in place, and the list is
    /// stored under o.a(). A second group of the same type would make Add throw.
    /// </summary>
    public void AddGroup(FriendGroup o)
    {
        if (GroupMembers == null)
        {
            GroupMembers = new Dictionary<FriendGroup.GroupType, List<FriendGroup.FriendEntry>>();
        }

        var result = o.arW;

        result.RemoveAll(member => member.arx.Equals(localNickname));

        GroupMembers.Add(o.a(), result);
    }

    /// <summary>
    /// For each entry, nick is whichever side is not the local player, and wins and losses are
    /// swapped by side. Example: when the local player is Opponent with Score() 4 and Points() 2,
    /// aUb is 4 and aUB is 2; on the other side they would be 2 and 4.
    /// </summary>
    private void UpdateChallangesToCache(IEnumerable<GetFriendDuelsRequest.FriendDuelEntry> protoObject)
    {
        DuelsByFriend = new Dictionary<string, List<GetFriendDuelsRequest.FriendDuelEntry>>();
        var profileNick = State.ar<ProfileManager>().CurrentProfile.Player.Nickname;

        foreach (var dueList in protoObject)
        {
            var nick = dueList.Opponent == profileNick ? dueList.OpponentName : dueList.Opponent;
            var tempWins = dueList.Opponent == profileNick ? dueList.Score() : dueList.Points();
            var tempLoses = dueList.Opponent == profileNick ? dueList.Points() : dueList.Score();

            // Entries where the local player is Opponent and the nick is ignored are skipped
            // entirely. Any other entry from that nick lifts the ignore.
            if (dueList.Opponent == profileNick && OfflineProfile.IgnoredOpenFriends.Contains(nick))
            {
                continue;
            }

            OfflineProfile.IgnoredOpenFriends.Remove(nick);

            dueList.aUb = tempWins;
            dueList.aUB = tempLoses;

            // Entries whose atF is in IgnoredFriendDuels are left out of the grouping, but their
            // nick is still remembered in DuelNicks.
            if (!OfflineProfile.IgnoredFriendDuels.Contains(dueList.atF))
            {
                var flag = DuelsByFriend.ContainsKey(nick);
                if (!flag)
                {
                    var tempList = new List<GetFriendDuelsRequest.FriendDuelEntry>();

                    tempList.Add(dueList);
                    DuelsByFriend.Add(nick, tempList);
                }
                else
                {
                    DuelsByFriend[nick].Add(dueList);
                }
            }

            var findstr = OfflineProfile.DuelNicks.Find(str => str.Equals(nick, StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(findstr))
            {
                OfflineProfile.DuelNicks.Add(nick);
            }
        }

        // Prunes ignored ids that are absent from this response. The loop runs backwards so
        // removals do not shift indexes still to be visited.
        for (var i = OfflineProfile.IgnoredFriendDuels.Count - 1; i >= 0; i--)
        {
            var tempChallanges = OfflineProfile.IgnoredFriendDuels[i];

            if (protoObject.FirstOrDefault(t => t.atF == tempChallanges) == null)
            {
                OfflineProfile.IgnoredFriendDuels.Remove(tempChallanges);
            }
        }
    }

    /// <summary>
    /// Builds one replay request per entry flagged atH in which the local player is Opponent.
    /// </summary>
    private List<i.INetworkRequest> GetChallangesFromCache()
    {
        var transferList = new List<i.INetworkRequest>();

        foreach (var s in DuelsByFriend.Keys)
        {
            var list = DuelsByFriend[s].FindAll(dueList =>
            {
                return dueList.atH && dueList.Opponent.Equals(localNickname);
            });

            foreach (var v in list)
            {
                transferList.Add(new GetFriendDuelRequest(this, v.atF));
            }
        }

        return transferList;
    }

    /// <summary>
    /// Builds a stats request for each remembered nickname with no case-insensitive match among the
    /// DuelsByFriend keys.
    /// </summary>
    private List<i.INetworkRequest> GetNicknameInChallanges()
    {
        var transferList = new List<i.INetworkRequest>();

        foreach (var s in OfflineProfile.DuelNicks)
        {
            var str = DuelsByFriend.Keys.FirstOrDefault(t => t.Equals(s, StringComparison.OrdinalIgnoreCase));

            if (string.IsNullOrEmpty(str))
            {
                transferList.Add(new GetFriendDuelStatsRequest(this, s));
            }
        }

        return transferList;
    }

    private void _startTransfers()
    {
        EnsureRootView();
        ReloadDuelData();
    }

    /// <summary>
    /// o means watching a replay and p means accepting a challenge; SetPlayers receives !p. A track
    /// id absent from the edition stops the launch before any analytics or mode changes.
    /// </summary>
    private void _playDue(bool o, bool p = false)
    {
        isWatching = o;
        var gameEdition = (XmlGameEdition)State.ar<GameArgumentsBase>().Edition;
        var userConfig = (XmlGameUserConfig)State.ar<UserConfigManager>().Config;

        CurrentDuel.atg = o;
        CurrentDuel.SetPlayers(State.ar<XpManager>().CurrentLevel(), !p);

        userConfig.GameMode = (Magic.Game.Common.User.GameMode)CurrentDuel.atE;
        userConfig.RaceType = 10;
        userConfig.Weather = CurrentDuel.atG;
        // FirstOrDefault returns null when the track id is unknown; the duel is then not started.
        var trackDef = gameEdition.GetTracks().FirstOrDefault(t => t.Id == CurrentDuel.atf);
        if (trackDef == null)
        {
            return;
        }
        userConfig.TrackName = trackDef.Name;

        var flurryParams = State.ar<GameFlurryPluginManager>().BuildRaceDetails();

        // Sends an analytics event named for watching, or for starting a friend duel with a type
        // of accept or invite.
        if (o)
        {
            State.B("gp_duel_watch", flurryParams);
        }
        else
        {
            flurryParams.Add("type", (p ? "accept" : "invite"));
            State.B("gp_duel_start_friend", flurryParams);
        }

        if (State.ar<ModeMenu>().au())
        {
            State.ar<ModeGameRace>().Duel = CurrentDuel;

            // While StateLoading.au() holds, the method passes a callback that re-invokes itself
            // with the same arguments to Timer.A and returns without touching RaceInfo.
            if (State.ar<StateLoading>().au())
            {
                Timer.A(() =>
                {
                    _playDue(o, p);
                }, 1);
                return;
            }
            else
            {
                State.ar<StateLoading>().FallbackState = State.ar<StateGameMenuDuel>();
                State.ar<ModeMenu>().Begin();
                State.ar<StateLoading>().CanCancelDownload = false;
            }
        }
        else
        {
            State.ar<ModeGameRace>().StartDuel(CurrentDuel);
        }

        State.ar<ModeGameRace>().RaceInfo.a(null);

        // Ghost data is attached only when ate is non-empty, and it uses atc and the opponent
        // entry aUC.
        if (!string.IsNullOrEmpty(CurrentDuel.ate))
        {
            var ghostTask = new GhostRequest.GhostData();
            ghostTask.arJ = CurrentDuel.ate;
            ghostTask.arI = CurrentDuel.atc;
            ghostTask.ari = false;
            ghostTask.arj = CurrentDuel.aUC;
            State.ar<ModeGameRace>().RaceInfo.A(ghostTask);
        }

        State.ar<ModeGameRace>().RaceInfo.A(CurrentDuel.aUc);
        State.ar<ModeGameRace>().PlayerRankingInfo = CurrentDuel.aUc;
    }

    /// <summary>
    /// The local ranking entry is created if missing and always overwritten with nickname, edition,
    /// location and art 0. When stats are present and e() is false, the opponent becomes the stats'
    /// Player2Profile, keeping the previous arV, and won and lost are copied. The opponent is
    /// remembered in DuelNicks case-insensitively, becomes currentOpponent and is launched as an
    /// invite.
    /// </summary>
    public void BeginDuel(DuelInfo dueScoreBoard, GetFriendDuelStatsRequest duelInfo)
    {
        CurrentDuel = dueScoreBoard;
        var gameEdition = (XmlGameEdition)State.ar<GameArgumentsBase>().Edition;

        if (CurrentDuel.aUc == null)
        {
            var duelPlayer = new TournamentInfoRequest.RankingEntry();
            CurrentDuel.aUc = duelPlayer;
        }

        CurrentDuel.aUc.arr = State.ar<ProfileManager>().CurrentProfile.Player.Nickname;
        CurrentDuel.aUc.arp = gameEdition.ToString();
        CurrentDuel.aUc.arR = State.ar<ProfileManager>().CurrentProfile.Player.Location;
        CurrentDuel.aUc.art = 0;

        if (duelInfo != null && !duelInfo.e())
        {
            if (CurrentDuel.aUC != null)
            {
                duelInfo.Stats.Player2Profile.arV = CurrentDuel.aUC.arV;
            }

            CurrentDuel.aUC = duelInfo.Stats.Player2Profile;
            CurrentDuel.aUb = duelInfo.Stats.Won;
            CurrentDuel.aUB = duelInfo.Stats.Lost;
        }

        var findstr = OfflineProfile.DuelNicks.Find(str => str.Equals(CurrentDuel.aUC.arr, StringComparison.OrdinalIgnoreCase));

        if (string.IsNullOrEmpty(findstr))
        {
            OfflineProfile.DuelNicks.Add(CurrentDuel.aUC.arr);
        }

        currentOpponent = CurrentDuel.aUC.arr;

        _playDue(false);
    }

    /// <summary>
    /// Refreshes the view if the lowercased nick matches, case-insensitively, a key in
    /// DuelsByFriend or openDuels; otherwise it reloads everything from the server.
    /// </summary>
    public void ResolveFriendDuel(string str)
    {
        var findstr = str.ToLower();

        if (RootControl == null)
        {
            EnsureRootView();
        }

        if (DuelsByFriend != null && DuelsByFriend.Any(t => t.Key.Equals(findstr, StringComparison.OrdinalIgnoreCase)))
        {
            RefreshView();
        }
        else if (openDuels != null && openDuels.Any(t => t.Key.Equals(findstr, StringComparison.OrdinalIgnoreCase)))
        {
            RefreshView();
        }
        else
        {
            ReloadDuelData();
        }
    }

    private DuelReplay _replayFromProto(GetFriendDuelRequest proto)
    {
        // The opponent is whichever of atu and atV is not the local nickname. DuelsByFriend must
        // hold that nick, and the entry is matched by atF. The result is stored in DuelReplays, or
        // null when no entry matches.
        var nick = proto.Result.atu.atY.arr.Equals(localNickname) ? proto.Result.atV.atY.arr : proto.Result.atu.atY.arr;
        var dueSett = DuelsByFriend[nick].FirstOrDefault(item => item.atF.Equals(proto.FriendDuelId));

        if (dueSett != null)
        {
            var replay = new DuelReplay();

            replay.ReplayId = proto.FriendDuelId;
            replay.Index = dueSett.atf;
            replay.Rounds = dueSett.atG;
            replay.GameMode = dueSett.atE;
            replay.Scores = proto.Result;
            replay.OpponentNick = nick;

            OfflineProfile.DuelReplays.Add(replay);

            return replay;
        }

        return null;
    }

    /// <summary>
    /// Rebuilds a DuelInfo from a stored replay, with player one from atu as aUc and player two
    /// from atV as aUC. The ghost comes from atV's atW and atv. ath is true only when player one
    /// won and is the local nickname, compared case-insensitively.
    /// </summary>
    private void _playReplay(DuelReplay due, string nick)
    {
        if (due != null)
        {
            currentOpponent = nick;
            due.Scores.A();

            CurrentDuel = new DuelInfo();
            CurrentDuel.atF = due.ReplayId;
            CurrentDuel.atE = due.GameMode;
            CurrentDuel.atG = due.Rounds;
            CurrentDuel.atf = due.Index;
            CurrentDuel.atH = true;
            var isWatcher = due.HasPlayer1Won();
            CurrentDuel.ath = isWatcher && due.Scores.atu.atY.arr.Equals(localNickname, StringComparison.OrdinalIgnoreCase);
            CurrentDuel.aUc = due.Scores.atu.atY;
            CurrentDuel.aUC = due.Scores.atV.atY;
            CurrentDuel.ate = due.Scores.atV.atW;
            CurrentDuel.atc = due.Scores.atV.atv;

            _playDue(true, false);
        }
    }
}
