/*
 * Runs a server-driven validation loop as a frame-polled state machine. Network replies set
 * currentState: a login reply leads to RequestGames, a list of unchecked games to RunJob or, when
 * empty, to Waiting, a checked-game reply to the next job or a new request, and a failed transfer
 * to a SLEEPTIME wait. UpdateOrdered performs a state's work only on the frame it is entered,
 * except Waiting, which counts down, and Processing, which calls HandleRetry every frame. Activate
 * reads the run settings from arguments and derives the track id.
 */
using System;
using Data.Models;
using Magic.Game.Common.User;
using UnityEngine;
using Logger = Client.Logger;

public abstract class ModeValidation : State
{
    public const int MAXJOBS = 1;
    public const int MAXRANKING = 10000;
    public const float SLEEPTIME = 10.0f; // in seconds
    public string AdminPass;
    public string AdminUser;
    public GameMode CurrentGameMode;

    public int CurrentTournamentId;
    public string CurrentTrackName;
    public Weather CurrentWeather;
    public bool EnableVisuals;
    public bool KeepDisqualified;
    public bool TestMode;
    protected int currentJobIndex;
    protected GetUncheckedGamesCommand currentUncheckedGames;
    /// <summary>
    /// State seen on the previous frame; comparing against it lets UpdateOrdered fire one-shot
    /// actions only on entry.
    /// </summary>
    protected ValidationState previousState;
    protected int rankingOffset;
    protected float sleepTimer; // in seconds
    protected ValidationState currentState;

    private int _Credit;
    public int Credit
    {
        get => _Credit;

        protected set => _Credit = value;
    }

    private int _CurrentTrackId;
    public int CurrentTrackId
    {
        get => _CurrentTrackId;

        protected set => _CurrentTrackId = value;
    }

    protected enum ValidationState
    {
        Waiting,
        RequestGames,
        Processing,
        Validating,
        RunJob
    }

    public override void HandleNetworkResponse(ControlNode o)
    {
        base.A(o);

        var networkError = o as StateNetworkTransfer;
        if (networkError != null && !networkError.HadError)
        {
            // A reply whose BatchRequest.a() is 0 is handled as the login reply and ends
            // processing of this response.
            if (networkError.BatchRequest.a() == 0)
            {
                Logger.B("login successful");
                currentState = ValidationState.RequestGames;
                return;
            }

            GetUncheckedGamesCommand responseGetUncheckedGames = networkError.FindCommand<GetUncheckedGamesCommand>();
            if (responseGetUncheckedGames != null)
            {
                if (responseGetUncheckedGames.e())
                {
                    Logger.B("getuncheckedgames returned an error");
                }

                // A non-empty list restarts at job 0 and keeps the command for RunJob; an empty
                // one waits SLEEPTIME before asking again.
                if (responseGetUncheckedGames.asG.Count > 0)
                {
                    currentJobIndex = 0;
                    currentUncheckedGames = responseGetUncheckedGames;
                    currentState = ValidationState.RunJob;
                }
                else
                {
                    Logger.B("30" + SLEEPTIME + " seconds");
                    currentState = ValidationState.Waiting;
                    sleepTimer = SLEEPTIME;
                }
            }

            SetCheckedGameCommand responseSetCheckedGame = networkError.FindCommand<SetCheckedGameCommand>();
            if (responseSetCheckedGame != null)
            {
                if (responseSetCheckedGame.e())
                {
                    Logger.a("commandsetcheckedgame failed");
                }

                // Stays on RunJob while currentJobIndex is below the job count; with no stored
                // list or the index at the end, a fresh batch is requested. If one reply holds
                // both commands, this later assignment wins.
                if (currentUncheckedGames != null && currentJobIndex < currentUncheckedGames.asG.Count)
                {
                    Logger.B("starting next validation job");
                    currentState = ValidationState.RunJob;
                }
                else
                {
                    Logger.B("requesting new unchecked games");
                    currentState = ValidationState.RequestGames;
                }
            }
        }
        else if (networkError != null && networkError.HadError)
        {
            // Any failed transfer falls back to Waiting for SLEEPTIME, after which RequestGames is
            // sent again.
            Logger.a("a network error occured");
            currentState = ValidationState.Waiting;
            sleepTimer = SLEEPTIME;
        }
    }

    public override void Activate()
    {
        base.a();

        Credit = 0;

        // Arguments are read only when Logger.G() is true; otherwise the current field values
        // stay.
        if (Logger.G())
        {
            EnableVisuals = false;
            CurrentTrackName = Logger.E("trackname");
            // A missing track name stops the application and returns before the track id lookup.
            if (CurrentTrackName == null)
            {
                Logger.a("argument 'trackname' missing");
                Application.Quit();
                return;
            }

            int weather;
            if (int.TryParse(Logger.E("weather"), out weather))
            {
                CurrentWeather = (Weather) weather;
            }
            else
            {
                CurrentWeather = Weather.DEFAULT;
            }

            int gameMode;
            if (int.TryParse(Logger.E("gamemode"), out gameMode))
            {
                CurrentGameMode = (GameMode) gameMode;
            }
            else
            {
                CurrentGameMode = GameMode.DEFAULT;
            }

            // A missing or non-numeric value leaves -1, which makes SendValidationRequest query by
            // track, weather and game mode instead of by tournament.
            int tournamentId;
            if (int.TryParse(Logger.E("tournamentid"), out tournamentId))
            {
                CurrentTournamentId = tournamentId;
            }
            else
            {
                CurrentTournamentId = -1;
            }

            // The admin account the validation logs in with, when given.
            AdminUser = Logger.E("adminuser") ?? AdminUser;
            AdminPass = Logger.E("adminpass") ?? AdminPass;

            string LogFileName = Logger.E("log");

            if (!string.IsNullOrEmpty(LogFileName))
            {
                RuntimeFlags.LogFile.A(LogFileName, true);
            }

            string armed = Logger.E("armed");
            // "0" keeps disqualified games and "1" does not; both leave TestMode off, and any
            // other value, or none, quits.
            if (armed != null && armed.Equals("0"))
            {
                TestMode = false;
                KeepDisqualified = true;
            }
            else if (armed != null && armed.Equals("1"))
            {
                TestMode = false;
                KeepDisqualified = false;
            }
            else
            {
                Logger.a("argument 'armed=[0/1]' missing");
                Application.Quit();
                return;
            }
        }

        // Runs whether or not arguments were read, using whatever CurrentTrackName holds.
        CurrentTrackId = ar<GameArgumentsBase>().GetTrackIdByName(CurrentTrackName);

        rankingOffset = 0;
        string str = "loading track " + CurrentTrackName + " weather=" + CurrentWeather + " tournamentid=" +
                     CurrentTournamentId + " testmode=" + TestMode;
        Logger.B(str);
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        // oPrev is the prior frame's state, captured before previousState is overwritten, so a
        // state set since the last frame reads as newly entered.
        ValidationState oPrev = previousState;

        previousState = currentState;

        switch (currentState)
        {
            case ValidationState.Waiting:
                // Counts down only when sleepTimer is positive; with the timer at 0 the machine
                // stays in Waiting until a network reply moves it. Example: with SLEEPTIME 10,
                // about 10 seconds of frame time pass before RequestGames.
                if (sleepTimer > 0)
                {
                    sleepTimer -= Time.deltaTime;
                    if (sleepTimer <= 0)
                    {
                        currentState = ValidationState.RequestGames;
                    }
                }

                break;

            case ValidationState.RequestGames:
            {
                if (currentState != oPrev)
                {
                    SendValidationRequest();
                }
            }
            break;

            case ValidationState.Processing:
                HandleRetry();
                break;

            case ValidationState.Validating:
                if (currentState != oPrev)
                {
                    SubmitResult();
                }

                break;

            case ValidationState.RunJob:
                // Setting RunJob again while already in RunJob does not repeat ValidateJob,
                // because the state does not differ from the previous frame.
                if (currentState != oPrev)
                {
                    ValidateJob(currentUncheckedGames.asG[currentJobIndex]);
                }

                break;

            default:
                // Thrown for any value outside ValidationState.
                throw new ArgumentOutOfRangeException();
        }
    }

    public abstract void SubmitResult();
    public abstract void StartValidation();
    public abstract void ValidateJob(GetUncheckedGamesCommand.ValidationJob uncheckedGame);

    public abstract void HandleRetry();

    /// <summary>
    /// Uses the tournament query when CurrentTournamentId is above -1, otherwise the track query;
    /// both pass MAXRANKING and rankingOffset, which Activate resets to 0.
    /// </summary>
    public virtual void SendValidationRequest()
    {
        ar<StateNetworkTransfer>().AddCommand(CurrentTournamentId > -1
            ? new GetUncheckedGamesCommand(this, CurrentTournamentId, MAXRANKING, rankingOffset, 1, 1)
            : new GetUncheckedGamesCommand(this, CurrentTrackId, (int) CurrentWeather, MAXRANKING, rankingOffset, 1, 1,
                CurrentGameMode));
        aK<StateNetworkTransfer>();
    }
}
