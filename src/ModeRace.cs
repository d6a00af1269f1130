/*
 * Holds the shared race state: track, weather, mode, replay and pause flags, the time scale and a
 * server credit with an expiry. LoadTrack resets credit, time scale and game mode and disables Lod
 * until OnLateEnable turns it back on. Pause and time scale both drive Unity's Time.timeScale, and
 * two static tables map RaceType to RaceData.DataType and to GhostType.
 */
using App.Ui;
using Magic.Game.Common.User;
using UnityEngine;
using Logger = Client.Logger;

public abstract partial class ModeRace : ModePlay
{
    /// <summary>
    /// Equals 660 and is exposed as RaceTimeMax; IsCreditValid demands more remaining credit time
    /// than this, so a credit is accepted only while it can still cover a full race.
    /// </summary>
    private const float MaxRaceTime = 60f * 11f;

    public GameMode CurrentGameMode;

    public int CurrentTournamentId;
    public int CurrentTrackId;
    public string CurrentTrackName;
    public Weather CurrentWeather;

    /// <summary>
    /// Remembered race speed, restored when SetPaused(false) runs after a pause.
    /// </summary>
    private float timeScaleRace = 1;

    /////////////////////////////////////////////////////////////////////////////////

    private int _Credit;
    public int Credit
    {
        get => _Credit;

        protected set
        {
            _Credit = value;
        }
    }

    private float _CreditExpireTimestamp;
    public float CreditExpireTimestamp
    {
        get => _CreditExpireTimestamp;

        protected set => _CreditExpireTimestamp = value;
    }

    /// <summary>
    /// Credit validity time, negative if credit has expired
    /// </summary>
    public float CreditValidityTime => CreditExpireTimestamp - Logger.J();

    public abstract void StartRace();

    /// <summary>
    /// Credit and its expiry are zeroed, so the old credit is gone until SetCredit supplies a new
    /// one.
    /// </summary>
    public override void LoadTrack()
    {
        base.a();

        CurrentGameMode = GameMode.DEFAULT;

        Credit = 0;
        CreditExpireTimestamp = 0;
        timeScaleRace = 1;

        Lod.Enabled = false;
    }

    protected override void OnLateEnable()
    {
        base.OnLateEnable();

        Lod.CameraTransform = null;
        Lod.Enabled = true;
    }

    private RaceType _CurrentRaceType;
    public RaceType CurrentRaceType
    {
        get => _CurrentRaceType;

        protected set => _CurrentRaceType = value;
    }

    private bool _IsReplay;
    public bool IsReplay
    {
        get => _IsReplay;

        protected set => _IsReplay = value;
    }

    private bool _IsPaused;

    public bool IsPaused
    {
        get => _IsPaused;

        protected set => _IsPaused = value;
    }

    /// <summary>
    /// Maximum race time
    /// </summary>
    public float RaceTimeMax => MaxRaceTime;

    /// <summary>
    /// Returns true when credit is valid
    /// </summary>
    public bool IsCreditValid => CreditValidityTime > MaxRaceTime;

    public virtual void SetReplay(bool fIsReplay)
    {
        IsReplay = fIsReplay;
    }

    /// <summary>
    /// The expiry is stored as duration plus the current Logger.J() reading, so CreditValidityTime
    /// begins at duration. Example: duration 700 keeps IsCreditValid true until J has advanced by
    /// 40.
    /// </summary>
    public virtual void SetCredit(int newCredit, float duration)
    {
        Credit = newCredit;
        CreditExpireTimestamp = duration + Logger.J();
    }

    /// <summary>
    /// Example: after SetTimeScale(0.5), pausing sets Time.timeScale to 0 and unpausing restores
    /// 0.5.
    /// </summary>
    public virtual void SetPaused(bool paused)
    {
        IsPaused = paused;
        Time.timeScale = IsPaused ? 0 : timeScaleRace;
    }

    /// <summary>
    /// Takes effect on Time.timeScale at once, also while IsPaused is set.
    /// </summary>
    public void SetTimeScale(float timeScale)
    {
        timeScaleRace = timeScale;
        Time.timeScale = timeScale;
    }

    /// <summary>
    /// FRIENDMATCH shares the closed-tournament type and PRIVATETOURNAMENT maps to qualifying; any
    /// other unlisted type is logged and yields DATATYPE_NONE.
    /// </summary>
    public static RaceData.DataType ConvertToDataType(RaceType raceType)
    {
        switch (raceType)
        {
            case RaceType.TRAINING:
                return RaceData.DataType.DATATYPE_TRAINING;
            case RaceType.QUALIFYING:
                return RaceData.DataType.DATATYPE_QUALIFYING;
            case RaceType.TOURNAMENT:
                return RaceData.DataType.DATATYPE_TOURNAMENT;
            case RaceType.TOURNAMENT_CLOSED:
            case RaceType.FRIENDMATCH:
                return RaceData.DataType.DATATYPE_TOURNAMENT_CLOSED;
            case RaceType.CASH:
                return RaceData.DataType.DATATYPE_CASH;
            case RaceType.PRIVATETOURNAMENT:
                return RaceData.DataType.DATATYPE_QUALIFYING;
            case RaceType.DUEL_PUBLIC:
            case RaceType.DUEL_FRIEND:
                return RaceData.DataType.DATATYPE_DUEL;
            default:
                var text = "ConvertRaceTypeToDataType(): RaceType '" + raceType + "' not supported";
                Logger.a(text);
                break;
        }

        return RaceData.DataType.DATATYPE_NONE;
    }

    /// <summary>
    /// TOURNAMENT_CLOSED counts as a tournament ghost; every other unlisted type returns UNDEFINED
    /// without logging.
    /// </summary>
    public static GhostType GetGhostType(RaceType raceType)
    {
        switch (raceType)
        {
            case RaceType.TRAINING:
                return GhostType.TRAINING;
            case RaceType.QUALIFYING:
                return GhostType.QUALIFYING;
            case RaceType.TOURNAMENT:
            case RaceType.TOURNAMENT_CLOSED:
                return GhostType.TOURNAMENT;
            case RaceType.PRIVATETOURNAMENT:
                return GhostType.PRIVATETOURNAMENT;
        }

        return GhostType.UNDEFINED;
    }

    public enum GhostType
    {
        UNDEFINED = -1,
        TRAINING = 0,
        QUALIFYING,
        TOURNAMENT,
        PRIVATETOURNAMENT,
        SAVED,
        QUANTITY,
        /// <summary>
        /// Alias with the same value as PRIVATETOURNAMENT, which is 3.
        /// </summary>
        PRIVATE_TOURNAMENT = PRIVATETOURNAMENT
    }
}
