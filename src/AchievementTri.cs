/*
 * Base for achievements whose progress comes from game events. Subclasses override the empty On*,
 * Apply and ResetRace hooks, pass progress to the shared AchievementManager, then call UpdateStage
 * and call Trigger when it returns true. The race mode, the three race states, the manager, the
 * platform flag and skier are static, so every subclass shares them; SetSkier replaces skier for
 * all of them. Apply(XmlAppTriggeredAchievement) has to run first, because it sets xml and id and
 * then runs LoadConfig and Refresh. Stage is the stage of the first config window whose range
 * accepts GetValue().
 */
using System.Collections.Generic;
using AchievementsAndAds;
using App.Ui;
using Client;
using Controls;
using Physics;

[ObfuscatorSkipType(Wild="AchievementTri*", Fields=false, Properties=false, Methods=false, Comment="Class is instantiated by composed name, so everything but the class name can be obfuscated")]
public abstract class AchievementTri : AchievementKey
{
    protected static bool isMobile;
    protected static AchievementManager manager;
    protected static ModeGameRace raceMode;
    protected static List<State> raceStates;
    protected static SkierPhysic skier;
    /// <summary>
    /// Both start at aWF. UpdateStage moves stage and keeps the stage it replaced in previousStage.
    /// </summary>
    protected AchievementLevel stage = AchievementLevel.aWF;
    protected AchievementLevel previousStage = AchievementLevel.aWF;
    /// <summary>
    /// Holds the negation of the manager's IsAchievementEnabled answer, recomputed by
    /// UpdateOpenState. OnEvent returns it, and overriding handlers stop when it is false.
    /// </summary>
    protected bool isOpen = true;
    /// <summary>
    /// Derived in Apply from xml.Id; every manager call for this achievement is keyed by it.
    /// </summary>
    protected int id;
    protected XmlAppTriggeredAchievement xml;

    protected AchievementTri() { }

    /// <summary>
    /// Runs once for the whole hierarchy, before the first subclass instance exists. skier stays
    /// null until SetSkier is called.
    /// </summary>
    static AchievementTri()
    {
        raceMode = State.ar<ModeGameRace>();

        raceStates = new List<State>();
        raceStates.Add(State.ar<StateGameRaceRacing>());
        raceStates.Add(State.ar<StateGameRaceFinished>());
        raceStates.Add(State.ar<StateGameRaceFinishedDuel>());

        manager = State.ar<AchievementManager>();
        skier = null;
        isMobile = Logger.GetPlatform() == MagicPlatform.MOBILE;
    }

    public bool CheckTracksOwned()
    {
        return isOpen;
    }

    /// <summary>
    /// Returns false as soon as any of the three race states answers au(), and true when none does.
    /// </summary>
    public bool IsOutsideRace()
    {
        foreach (State item in raceStates)
        {
            if (item.au())
            {
                return false;
            }
        }

        return true;
    }

    public int GetId()
    {
        return id;
    }

    public string GetName()
    {
        return xml.Name;
    }

    public int GetWeatherId()
    {
        return xml.WeatherId;
    }

    public bool ShouldSendToServer()
    {
        return !xml.DontSendToServer;
    }

    public virtual int GetValue()
    {
        return manager.GetValue(id);
    }

    public AchievementConfig.AchievementWindow GetCurrentWindow()
    {
        return manager.Config.FindFirstWindow(this);
    }

    public bool HasMultipleWindows()
    {
        return manager.Config.FindWindows(this).Count > 1;
    }

    public AchievementLevel GetStage()
    {
        return stage;
    }

    public AchievementLevel GetPreviousStage()
    {
        return previousStage;
    }

    public virtual bool UpdateStage()
    {
        return this.UpdateStage(this.GetValue());
    }

    /// <summary>
    /// Takes the first window from FindWindows whose IsValueInRange accepts value. With no windows,
    /// no match, or a match at the current stage, it returns false and leaves both stages alone.
    /// Example: stage aWF and value 5, where the second window accepts 5 and has another stage:
    /// previousStage becomes aWF, stage becomes that window's stage, and true is returned.
    /// </summary>
    protected virtual bool UpdateStage(int value)
    {
        List<AchievementConfig.AchievementWindow> list = manager.Config.FindWindows(this);
        if (list.Count > 0)
        {
            AchievementConfig.AchievementWindow window = list.Find((AchievementConfig.AchievementWindow candidate) => candidate.IsValueInRange(value));
            if (window != null && window.Stage != stage)
            {
                previousStage = stage;
                stage = window.Stage;
                return true;
            }
        }

        return false;
    }

    public XmlAppTriggeredAchievement GetXml()
    {
        return xml;
    }

    /// <summary>
    /// Default text is the window's FromValue as a string; FromValue 25 gives "25".
    /// </summary>
    public virtual string FormatValue(AchievementConfig.AchievementWindow window)
    {
        return string.Empty + window.FromValue;
    }

    /// <summary>
    /// A null argument is only logged, and xml and id keep their earlier values.
    /// </summary>
    public virtual void Apply(XmlAppTriggeredAchievement achievement)
    {
        if (achievement == null)
        {
            Logger.a(LogCat.ACHIEVEMENTS, "Achievement xml is null");
        }
        else
        {
            xml = achievement;
            id = Logger.A(xml.Id, 0, 10);
            // LoadConfig runs before Refresh, so the stage is computed against any window values a
            // subclass has just written.
            this.LoadConfig();
            this.Refresh();
        }
    }

    /// <summary>
    /// skier is static, so the new skier applies to every achievement, while only this instance's
    /// ResetRace runs here.
    /// </summary>
    public void SetSkier(SkierPhysic newSkier)
    {
        skier = newSkier;
        this.ResetRace();
    }

    public void Refresh()
    {
        this.ResetStage();
        this.UpdateOpenState();
    }

    /// <summary>
    /// Both stages go back to aWF before recomputing, so after a refresh previousStage is aWF even
    /// if stage moves.
    /// </summary>
    protected virtual void ResetStage()
    {
        stage = AchievementLevel.aWF;
        previousStage = AchievementLevel.aWF;
        this.UpdateStage(this.GetValue());
    }

    public virtual void OnRaceStatus(RaceStatusEvent statusEvent)
    {
    }

    public virtual void OnCheckpoint(CheckpointInfo checkpoint)
    {
    }

    public virtual void OnCrash(CrashEvent crash)
    {
    }

    public virtual void OnTick()
    {
    }

    /// <summary>
    /// A config-change message reloads windows and recomputes stage and open state. The returned
    /// isOpen lets overrides stop early when it is false.
    /// </summary>
    public virtual bool OnEvent(object message)
    {
        if (message is AchievementConfig.AchievementConfigChangedMessage)
        {
            this.LoadConfig();
            this.Refresh();
        }

        return isOpen;
    }

    public virtual void LoadConfig()
    {
    }

    public virtual void OnCameraCommand(CameraCommand command)
    {
    }

    public virtual void Apply(Cl raceEnd)
    {
    }

    public virtual void Apply(AdCounter.RaceResult result)
    {
    }

    public virtual void OnStateChanged(ControlNode previous, ControlNode next)
    {
    }

    public virtual void OnScore(ScoreEvent score)
    {
    }

    /// <summary>
    /// True only when a skier is set, its E() is false and the race world chain down to D() is
    /// non-null. Overrides use this as a guard before they read skier or raceMode.
    /// </summary>
    public virtual bool OnRaceUpdate()
    {
        return skier != null && !((ISkier)skier).E() && raceMode != null && raceMode.RaceWorld != null && raceMode.RaceWorld.D() != null;
    }

    public virtual void ResetRace()
    {
    }

    /// <summary>
    /// At stage aWF the value is replaced with null through StoreValue. At other stages the amount
    /// by which GetValue() exceeds the first window's FromValue is passed as a negative number:
    /// value 7 with FromValue 5 passes -2, and a value at or below FromValue passes nothing.
    /// </summary>
    protected void ResetProgress()
    {
        if (stage == AchievementLevel.aWF)
        {
            manager.StoreValue(id, null);
        }
        else
        {
            int num = this.GetValue() - manager.Config.FindFirstWindow(this).FromValue;
            if (num > 0)
            {
                manager.GetStoredValue(id, -num);
            }
        }
    }

    /// <summary>
    /// The manager is told first, and the open state is read again afterwards so later events see
    /// the manager's current answer.
    /// </summary>
    public virtual void Trigger()
    {
        manager.OnAchievementTriggered(this);
        this.UpdateOpenState();
    }

    /// <summary>
    /// Logs only when the open state actually flips.
    /// </summary>
    protected void UpdateOpenState()
    {
        bool flag = isOpen;
        isOpen = !State.ar<AchievementManager>().IsAchievementEnabled(this);
        bool flag2 = flag != isOpen;
        if (flag2)
        {
            Logger.A(LogCat.ACHIEVEMENTS, string.Concat("Changed status of ", xml.Name, " to ", isOpen));
        }
    }
}
