/*
 * Describes a recorded race and the bookkeeping around its ghosts. RaceGameData extends the base
 * race data with per-round results, the device type and a track whose settings are encoded to a
 * string before serialization and decoded after it. RoundData holds one round's scores, checkpoint
 * times and key events. RaceInfo2 collects per-skier entries and ghost results, staging
 * replacement results as pending until CommitPending swaps them in.
 */
using System.Collections.Generic;
using Game2;
using Magic.Game.Common.User;

namespace Ghosts
{
  [ProtoBuf.ProtoContract]
  public class RaceGameData : App.Ui.RaceData
  {
    /// <summary>
    /// Set only by the full constructor and read back through GetGameMode as a GameMode.
    /// </summary>
    [ProtoBuf.ProtoMember(3)]
    private readonly int gameMode;
    /// <summary>
    /// Not serialized, so a loaded race starts at round 0.
    /// </summary>
    public int CurrentRoundIndex;
    [ProtoBuf.ProtoMember(2)]
    public int DeviceType;
    /// <summary>
    /// Filled by BeforeSerialization from track and turned back into track by AfterDeserialization;
    /// track itself is not serialized.
    /// </summary>
    [ProtoBuf.ProtoMember(4)]
    private string serializedTrack;
    private SkiSettings track;
    [ProtoBuf.ProtoMember(1)]
    public List<RoundData> Rounds = new List<RoundData>();

    public RaceGameData() {
    }

    /// <summary>
    /// The device type comes from the MagicBuildTarget returned by Client.Logger.C(); targets other
    /// than iPhone and Android are stored as DEFAULT.
    /// </summary>
    public RaceGameData(App.Ui.RaceData.DataType type, int version, App.Ui.EntrantInfo entrant, AvatarCustomization avatar, SkiSettings settings, GameMode mode) : base(type, version, entrant, avatar) {
      SetTrack(settings);
      switch (Client.Logger.C()) {
        case MagicBuildTarget.iPhone:
          DeviceType = (int) DeviceTypes.IPHONE;
          break;
        case MagicBuildTarget.Android:
          DeviceType = (int) DeviceTypes.ANDROID;
          break;
        default:
          DeviceType = (int) DeviceTypes.DEFAULT;
          break;
      }
      gameMode = (int) mode;
    }

    /// <summary>
    /// These are aliases over the same values. awm, WindAffect and TrackItemCode all return Credit,
    /// Player and awP return Entrant, and a() returns GetCurrentRound(), so they can never
    /// disagree.
    /// </summary>
    public App.Ui.TimeOffset awo { get { return TimeInfo; } }
    public App.Ui.EntrantInfo awP { get { return Entrant; } }
    public App.Ui.EntrantInfo Player { get { return Entrant; } }
    public int awm { get { return Credit; } }
    public int WindAffect { get { return Credit; } }
    public RoundData a() { return GetCurrentRound(); }
    public RaceGameData Replay { get { return this; } }
    public long TrackItemCode { get { return Credit; } }
    public int TrackTypeId { get { return DataType2; } }

    public RoundData GetCurrentRound() {
      // With no rounds it logs an empty message and returns null; otherwise CurrentRoundIndex must
      // be inside Rounds, or the list indexer throws ArgumentOutOfRangeException.
      if (Rounds.Count == 0) {
        Client.Logger.A(string.Empty);
        return null;
      }
      return Rounds[CurrentRoundIndex];
    }

    public GameMode GetGameMode() {
      return (GameMode) gameMode;
    }

    public SkiSettings GetTrack() {
      return track;
    }

    public void SetTrack(SkiSettings info) {
      // Keeps a new SkiSettings built from info instead of the caller's instance.
      track = new SkiSettings(info);
    }

    protected override void BeforeSerialization() {
      serializedTrack = SkiSettings.EncodeSettings(track);
    }

    protected override void AfterDeserialization() {
      track = SkiSettings.DecodeSettings(serializedTrack);
    }

    public override string CreateSerializedString() {
      var serialized = base.CreateSerializedString();
      // Length counts characters, so 2048 characters are logged as size=2kB.
      Client.Logger.B(LogCat.PHYSICS, "RaceGameData size=" + serialized.Length / 1024f + "kB", null);
      return serialized;
    }

    public override string ToString() {
      var txt = base.ToString();
      foreach (RoundData round in Rounds)
        txt += round.ToString();
      return txt;
    }

    public static bool TryLoad(string json, out RaceGameData result) {
      result = App.Ui.RaceData.CreateFromString<RaceGameData>(json);
      return result != null;
    }

    /// <summary>
    /// Sums over all rounds; an empty Rounds yields 0, as do the other totals below.
    /// </summary>
    public int TotalPoints() {
      int num = 0;
      foreach (RoundData round in Rounds)
        num += round.Points;
      return num;
    }

    public int TotalFinalTime() {
      int num = 0;
      foreach (RoundData round in Rounds)
        num += round.FinalTime;
      return num;
    }

    /// <summary>
    /// Because it starts from 0, rounds with zero or negative values never lower the result, and an
    /// empty Rounds gives 0.
    /// </summary>
    public int MaxJumpDistance() {
      int num = 0;
      foreach (RoundData round in Rounds) {
        if (num < round.GetMaxJumpDistance())
          num = round.GetMaxJumpDistance();
      }
      return num;
    }

    public int MaxTopSpeed() {
      int num = 0;
      foreach (RoundData round in Rounds) {
        if (num < round.GetTopSpeed())
          num = round.GetTopSpeed();
      }
      return num;
    }

    public int TotalDistance() {
      int num = 0;
      foreach (RoundData round in Rounds)
        num += round.Distance;
      return num;
    }

    /// <summary>
    /// A round with FinalTime 0 or less counts as unfinished; an empty Rounds returns true.
    /// </summary>
    public bool AllFinished() {
      foreach (RoundData round in Rounds) {
        if (round.FinalTime <= 0)
          return false;
      }
      return true;
    }

    /// <summary>
    /// These are the values DeviceType stores as an int, so changing them alters the meaning of
    /// serialized races.
    /// </summary>
    [ObfuscatorSkipTypeAttribute]
    public enum DeviceTypes {
      DEFAULT = 0,
      IPHONE = 1,
      ANDROID = 2,
    }
  }

  /// <summary>
  /// One round of a race. The protected MaxJumpDistance and TopSpeed fields are serialized like the
  /// public ones but are reached through their getters and setters.
  /// </summary>
  [ProtoBuf.ProtoContract]
  public class RoundData {
    [ProtoBuf.ProtoMember(2)]
    public int Points;
    [ProtoBuf.ProtoMember(3)]
    public int Distance;
    [ProtoBuf.ProtoMember(4)]
    public int FinalTime;
    [ProtoBuf.ProtoMember(6)]
    public int LaneIndex;
    [ProtoBuf.ProtoMember(7)]
    public int Placement;
    [ProtoBuf.ProtoMember(8)]
    protected int MaxJumpDistance;
    [ProtoBuf.ProtoMember(9)]
    protected int TopSpeed;
    [ProtoBuf.ProtoMember(1)]
    public List<int> CheckPointTimes = new List<int>();
    [ProtoBuf.ProtoMember(5)]
    public KeyEventStream KeyEvents = new KeyEventStream();

    public RoundData() {
    }

    /// <summary>
    /// Aliases of the fields: LL reads and writes FinalTime, and SkierIndex and TrackId both return
    /// LaneIndex.
    /// </summary>
    public int LL { get { return FinalTime; } set { FinalTime = value; } }
    public KeyEventStream Ll { get { return KeyEvents; } }
    public int LM { get { return Placement; } }
    public int LK { get { return Points; } }
    public List<int> Lj { get { return CheckPointTimes; } }
    public int SkierIndex { get { return LaneIndex; } }
    public int TrackId { get { return LaneIndex; } }

    public int GetMaxJumpDistance() {
      return this.MaxJumpDistance;
    }

    public void SetMaxJumpDistance(int value) {
      this.MaxJumpDistance = value;
    }

    public int GetTopSpeed() {
      return this.TopSpeed;
    }

    public void SetTopSpeed(int value) {
      this.TopSpeed = value;
    }

    public override string ToString() {
      string str = "RaceGameDataSingleRound:";
      // A null KeyEvents reports a count of 0 instead of throwing.
      int count = this.KeyEvents != null ? this.KeyEvents.GetStateEventList().Count : 0;
      str = str + " KeyEventsCount=" + count;
      str = str + " LaneIdx=" + this.LaneIndex;
      str = str + " CheckPointTimes.Count=" + this.CheckPointTimes.Count;
      str = str + " Distance=" + this.Distance;
      str = str + " FinalTime=" + this.FinalTime;
      str = str + " TopSpeed=" + this.GetTopSpeed();
      str = str + " MaxJumpDistance=" + this.GetMaxJumpDistance();
      return str;
    }
  }

  /// <summary>
  /// Tracks the skiers of one race and the ghost results shown for it. Results can be replaced at
  /// once through ReplaceResults and its aliases, or staged with SetPending and AddPending and
  /// swapped in by CommitPending. SetRank pushes a leader rank to every entry that overrides it.
  /// </summary>
  public class RaceInfo2 {
    public bool IsComplete;
    public TournamentInfoRequest.RankingEntry LeaderRank;
    private bool hasPending;
    public List<GhostRequest.GhostData> Results = new List<GhostRequest.GhostData>();
    private List<RaceInfo2.RaceEntry> entries = new List<RaceInfo2.RaceEntry>();
    private List<GhostRequest.GhostData> pendingResults = new List<GhostRequest.GhostData>();

    public RaceInfo2() {
    }

    public bool IsDuelInfo;
    /// <summary>
    /// Many members below only forward. Init() and B() commit pending results. The list overloads
    /// replace results. Single-ghost overloads add one result, and rank overloads call SetRank.
    /// SetJson and Add stage pending ghosts.
    /// </summary>
    public bool Wait { get { return IsComplete; } set { IsComplete = value; } }
    public bool Lo { get { return IsComplete; } }
    public List<GhostRequest.GhostData> LO { get { return Results; } }
    public TournamentInfoRequest.RankingEntry Rank { get { return LeaderRank; } }
    public TournamentInfoRequest.RankingEntry RankInfo { get { return LeaderRank; } }
    public TournamentInfoRequest.RankingEntry PlayerRankingInfo { get { return LeaderRank; } }
    public void Init() { CommitPending(); }
    public void Init(List<GhostRequest.GhostData> ghosts) { ReplaceResults(ghosts); }
    public void B() { CommitPending(); }
    public void a(List<GhostRequest.GhostData> ghosts) { ReplaceResults(ghosts); }
    public void SetGhosts(List<GhostRequest.GhostData> ghosts) { ReplaceResults(ghosts); }
    public void SetOpponents(List<GhostRequest.GhostData> ghosts) { ReplaceResults(ghosts); }
    public void SetReplays(List<GhostRequest.GhostData> ghosts) { ReplaceResults(ghosts); }
    public void SetReplay(GhostRequest.GhostData ghost) { AddResult(ghost); }
    public void A(GhostRequest.GhostData ghost) { AddResult(ghost); }
    public void Apply(GhostRequest.GhostData ghost) { AddResult(ghost); }
    public void A(TournamentInfoRequest.RankingEntry rank) { SetRank(rank); }
    public void Apply(TournamentInfoRequest.RankingEntry rank) { SetRank(rank); }
    public void SetJson(List<GhostRequest.GhostData> ghosts) { SetPending(ghosts); }
    public void Add(GhostRequest.GhostData ghost) { AddPending(ghost); }

    public int GetEntryCount() {
      return entries.Count;
    }

    /// <summary>
    /// An entry that overrides rank also makes its ghost's arj the LeaderRank.
    /// </summary>
    public RaceInfo2.RaceEntry AddEntry(GhostRequest.GhostData ghost, int skierId, bool overridesRank) {
      var entry = new RaceInfo2.RaceEntry(ghost, skierId, overridesRank);
      entries.Add(entry);
      if (overridesRank)
        LeaderRank = ghost.arj;
      return entry;
    }

    public void AddResult(GhostRequest.GhostData ghost) {
      // Ghosts with a null or empty arJ are dropped.
      if (!string.IsNullOrEmpty(ghost.arJ))
        Results.Add(ghost);
    }

    public void ClearAll() {
      entries.Clear();
      Results.Clear();
      pendingResults.Clear();
      hasPending = false;
    }

    public RaceInfo2.RaceEntry GetEntry(int index) {
      return entries[index];
    }

    /// <summary>
    /// Returns the first entry with that SkierId; a negative id or no match logs an error and
    /// returns -1.
    /// </summary>
    public int FindEntryIndex(int skierId) {
      if (skierId >= 0) {
        for (int i = 0; i < entries.Count; i++) {
          if (entries[i].SkierId == skierId)
            return i;
        }
      }
      Client.Logger.Error("RaceInfo: index for skier found.", null);
      return -1;
    }

    /// <summary>
    /// When no entry matches, it logs and returns a new RankingEntry rather than null.
    /// </summary>
    public TournamentInfoRequest.RankingEntry GetRankOfSkier(int skierId) {
      if (skierId >= 0) {
        foreach (RaceInfo2.RaceEntry entry in entries) {
          if (entry.SkierId == skierId)
            return entry.Result.arj;
        }
      }
      Client.Logger.Error("RaceInfo: no rank info found for skier.", null);
      return new TournamentInfoRequest.RankingEntry();
    }

    /// <summary>
    /// Acts only if SetPending has run since the last commit, ReplaceResults or ClearAll.
    /// SetPending clears ghosts added earlier with AddPending, so only those added after it are
    /// committed. Committed ghosts bypass AddResult, so ones with an empty arJ are kept.
    /// </summary>
    public void CommitPending() {
      if (hasPending) {
        hasPending = false;
        Results.Clear();
        Results.AddRange(pendingResults);
        pendingResults.Clear();
      }
    }

    public void AddPending(GhostRequest.GhostData ghost) {
      pendingResults.Add(ghost);
    }

    public void SetPending(List<GhostRequest.GhostData> ghosts) {
      pendingResults.Clear();
      // Marks pending even for a null list, so the next commit empties Results.
      hasPending = true;
      if (ghosts == null)
        return;
      pendingResults.AddRange(ghosts);
    }

    public void ClearEntries() {
      entries.Clear();
    }

    public void ReplaceResults(List<GhostRequest.GhostData> ghosts) {
      // Discards anything staged, so a later CommitPending does nothing until SetPending is called
      // again.
      pendingResults.Clear();
      hasPending = false;
      Results.Clear();
      if (ghosts == null)
        return;
      foreach (GhostRequest.GhostData ghost in ghosts)
        AddResult(ghost);
    }

    public void SetRank(TournamentInfoRequest.RankingEntry rank) {
      LeaderRank = rank;
      // Only entries created with overridesRank receive the new rank.
      foreach (RaceInfo2.RaceEntry entry in entries) {
        if (entry.OverridesRank)
          entry.Result.arj = rank;
      }
    }

    public class RaceEntry {
      public GhostRequest.GhostData Result;
      public RaceGameData RaceData;
      public bool OverridesRank;
      public int SkierId;

      public RaceEntry(GhostRequest.GhostData ghost, int skierId, bool overridesRank) {
        Result = ghost;
        SkierId = skierId;
        OverridesRank = overridesRank;
        RaceGameData.TryLoad(ghost.arJ, out RaceData);
        // When ari is set, both the entrant name and the rank entry's arr show the localized
        // "Trainer" text.
        if (Result.ari) {
          RaceData.Entrant.Name = Client.Localizer.C("Trainer");
          Result.arj.arr = Client.Localizer.C("Trainer");
        }
      }
    }
  }
}
