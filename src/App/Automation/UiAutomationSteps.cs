/*
 * Builds the ordered list of UI automation steps for a scripted run of the game and reacts to
 * steps as they are reported back. A(AutomationContext) first stores the context and three action
 * delegates in fields. It then concatenates per-area step lists: an initial delay, inventory
 * grants, options, practice training, registration, a world cup qualification and exit. The
 * training, qualification and registration builders copy those fields into the steps they create,
 * so the fields must be set before any builder runs. A(TestAction, int) inspects a step's label,
 * builds follow-up steps only when StepTargetChecker.A reports true, and passes them to the
 * inherited A(List<TestAction>).
 */
using System.Collections.Generic;
using Testing;

namespace App.Automation
{
	public class UiAutomationSteps : AutomationStepBase {
		/// <summary>
		/// Set by A(AutomationContext) and read only while RegistrationSteps builds its text
		/// inputs, so the results of its B(), a() and A() calls are fixed into the steps at build
		/// time.
		/// </summary>
		private AutomationContext automationContext;
		/// <summary>
		/// The three delegates are created once per A(AutomationContext) call, and every
		/// qualification and training step that uses one shares the same instance.
		/// </summary>
		private System.Action printDifference;
		private System.Action takeSnapshot;
		/// <summary>
		/// Bound at creation to the instance State.ar&lt;StateGameRaceRacing&gt;() returns when A
		/// runs, not to whatever it would return when the step executes.
		/// </summary>
		private System.Action startRace;
		
		/// <summary>
		/// Order matters: the delegates and context are assigned first because the builders copy
		/// these fields into their steps. Assigning them afterwards would leave null actions in the
		/// steps and a null context dereference in RegistrationSteps.
		/// </summary>
		public override List<TestAction> A(AutomationContext context)
		{
			this.startRace = new System.Action(State.ar<StateGameRaceRacing>().StartRace);
			this.takeSnapshot = new System.Action(TakeSnapshot);
			this.printDifference = new System.Action(PrintDifference);
			this.automationContext = context;
			// Blocks are appended in run order, and each menu block closes with back clicks that
			// lead toward the main menu, where the next block's first step is tagged to begin.
			// Moving a block means checking its first step's state against where the previous
			// block ends.
			List<TestAction> li = new List<TestAction>();
			li.AddRange(this.InitialDelaySteps());
			li.AddRange(this.InventorySteps());
			li.AddRange(this.OptionsSteps());
			li.AddRange(this.PracticeSteps());
			li.AddRange(this.RegistrationSteps());
			li.AddRange(this.WorldCupSteps());
			li.AddRange(this.ExitSteps());
			return li;
		}
		
		/// <summary>
		/// Returns true when the message contains any one of a fixed set of substrings, matched
		/// case-sensitively by string.Contains; a null message throws instead of returning false.
		/// </summary>
		public override bool A(string message)
		{
			return message.Contains("CreateFromString failed.") || message.Contains("Number overflow.") || message.Contains("Exception of type 'ProtoBuf.ProtoException' was thrown.") || message.Contains("CreateSkier: ghost could not be created, invalid ski data") || message.Contains("X=") || message.Contains("Physic is asynchron!") || message.Contains("There is no DetailTexture with index") || message.Contains("There is no ColorblendTexture with index") || message.Contains("error, no banner found for non-removeable slot") || message.Contains("could not find bannerId for group") || message.Contains("error, adgroup for slot -1 is null") || message.Contains("$FBUnity");
		}
		
		private List<TestAction> DuelSteps()
		{
			List<TestAction> li = new List<TestAction>();
			li.Add(new ButtonClickStep(typeof(StateGameMenuMain), "ButtonPlay", "clicked play", 60f));
			li.Add(new ButtonClickStep(typeof(StateGameMenuModeSelection), "ButtonPlayDUEL", "play duel", 60f));
			li.Add(new ButtonClickStep(typeof(StateGameMenuDuel), "ButtonFriendDuel", "entering friend duel", 60f));
			li.Add(new ButtonClickStep(typeof(StateGameMenuDuel), "ButtonBack", "leaving friend duel gui", 60f));
			li.Add(new ButtonClickStep(typeof(StateGameMenuDuel), "ButtonPublicDuel", "entering public duel", 60f));
			li.Add(new ButtonClickStep(typeof(StateGameMenuDuel), "ButtonBack", "leaving public duel", 60f));
			li.Add(new ButtonClickStep(typeof(StateGameMenuDuel), "ButtonBack", "leaving duel", 60f));
			li.Add(new ButtonClickStep(typeof(StateGameMenuModeSelection), "ButtonBack", "leaving duel, back to main", 60f));
			return li;
		}
		
		/// <summary>
		/// Waits on the main menu with a delay of 5f, raises an escape key through
		/// SimulateEscapeKey, then clicks ButtonOk on a step tagged StateConfirm.
		/// </summary>
		private List<TestAction> ExitSteps()
		{
			List<TestAction> li = new List<TestAction>();
			li.Add(new DelayStep(typeof(StateGameMenuMain), 5f, "delaying", 30f));
			li.Add(new ActionStep(typeof(StateGameMenuMain), new System.Action(SimulateEscapeKey), "simulating keyescape event", 30f));
			li.Add(new ButtonClickStep(typeof(StateConfirm), "ButtonOk", "confirming exit", 60f));
			return li;
		}
		
		/// <summary>
		/// Opens settings, clicks ButtonLanguage six times, ButtonVibration once, and ButtonMusic
		/// and ButtonSound twice each, then leaves with ButtonBack.
		/// </summary>
		private List<TestAction> OptionsSteps()
		{
			return new List<TestAction>(new TestAction[]
			{
				new ButtonClickStep(typeof(StateGameMenuMain), "ButtonSettings", "clicking settings button", 60f),
				new ButtonClickStep(typeof(StateGameOptions), "ButtonLanguage", "clicking language button", 60f),
				new ButtonClickStep(typeof(StateGameOptions), "ButtonLanguage", "clicking language button", 60f),
				new ButtonClickStep(typeof(StateGameOptions), "ButtonLanguage", "clicking language button", 60f),
				new ButtonClickStep(typeof(StateGameOptions), "ButtonLanguage", "clicking language button", 60f),
				new ButtonClickStep(typeof(StateGameOptions), "ButtonLanguage", "clicking language button", 60f),
				new ButtonClickStep(typeof(StateGameOptions), "ButtonLanguage", "clicking language button", 60f),
				new ButtonClickStep(typeof(StateGameOptions), "ButtonVibration", "clicking vibration button", 60f),
				new ButtonClickStep(typeof(StateGameOptions), "ButtonMusic", "clicking music button", 60f),
				new ButtonClickStep(typeof(StateGameOptions), "ButtonMusic", "clicking music button", 60f),
				new ButtonClickStep(typeof(StateGameOptions), "ButtonSound", "clicking sound button", 60f),
				new ButtonClickStep(typeof(StateGameOptions), "ButtonSound", "clicking sound button", 60f),
				new ButtonClickStep(typeof(StateGameMenuMain), "ButtonBack", "clicking back button, back to main menu", 60f)
			});
		}
		
		/// <summary>
		/// Walks the profile, login, signup and terms screens, then fills the four register fields
		/// from automationContext; password and confirmation each take their own a() result,
		/// evaluated while the list is built. It finishes by cancelling the bonus message and
		/// closing the profile.
		/// </summary>
		private List<TestAction> RegistrationSteps()
		{
			List<TestAction> li = new List<TestAction>(new TestAction[]
			{
				new ButtonClickStep(typeof(StateTopBar), "ButtonProfile", "opened profile", 60f),
				new ButtonClickStep(typeof(StatePlayerProfile), "ButtonLogin", "clicked login", 60f),
				new ButtonClickStep(typeof(StateMenuSignup), "ButtonRegister", "clicked register", 60f),
				new ButtonClickStep(typeof(StateMenuAgb), "ButtonAccept", "accepting agbs", 60f),
				new ButtonClickStep(typeof(StateMenuAgb), "ButtonNext", "goto registration", 60f),
				new TextInputStep(typeof(StateMenuRegister), "TextInputNickname", this.automationContext.B(), "input nickname", 30f),
				new TextInputStep(typeof(StateMenuRegister), "TextInputPassword", this.automationContext.a(), "input password", 30f),
				new TextInputStep(typeof(StateMenuRegister), "TextInputConfirm", this.automationContext.a(), "input pw confirm", 30f),
				new TextInputStep(typeof(StateMenuRegister), "TextInputEmail", this.automationContext.A(), "input email", 30f),
				new ButtonClickStep(typeof(StateMenuRegisterMobile), "ButtonNext", "registering on mobile", 60f),
				new ButtonClickStep(typeof(StateGameBonusMessage), "ButtonCancel", "canceling fb connect", 60f),
				new ButtonClickStep(typeof(StateGameMenuMain), "ButtonBack", "closing profile", 60f)
			});
			return li;
		}
		
		/// <summary>
		/// Ten action steps, each tagged IabManager and each calling one of the static Add methods
		/// below, which differ only in the item string they pass.
		/// </summary>
		private List<TestAction> InventorySteps()
		{
			List<TestAction> li = new List<TestAction>();
			li.Add(new ActionStep(typeof(IabManager), new System.Action(AddBcr), "add bcr to inventory", 30f));
			li.Add(new ActionStep(typeof(IabManager), new System.Action(AddGro), "add gro to inventory", 30f));
			li.Add(new ActionStep(typeof(IabManager), new System.Action(AddBor), "add bor to inventory", 30f));
			li.Add(new ActionStep(typeof(IabManager), new System.Action(AddWen), "add wen to inventory", 30f));
			li.Add(new ActionStep(typeof(IabManager), new System.Action(AddKiz), "add kiz to inventory", 30f));
			li.Add(new ActionStep(typeof(IabManager), new System.Action(AddGar), "add gar to inventory", 30f));
			li.Add(new ActionStep(typeof(IabManager), new System.Action(AddVdi), "add vdi to inventory", 30f));
			li.Add(new ActionStep(typeof(IabManager), new System.Action(AddSchl), "add schl to inventory", 30f));
			li.Add(new ActionStep(typeof(IabManager), new System.Action(AddSoc), "add soc to inventory", 30f));
			li.Add(new ActionStep(typeof(IabManager), new System.Action(AddWhm), "add whm to inventory", 30f));
			return li;
		}
		
		/// <summary>
		/// A single DelayStep tagged StateGameMenuMain, with 5f as its delay value, opens the run
		/// before any other block.
		/// </summary>
		private List<TestAction> InitialDelaySteps()
		{
			return new List<TestAction>(new TestAction[]
			{
				new DelayStep(typeof(StateGameMenuMain), 5f, "Delaying before entering menu", 30f)
			});
		}
		
		/// <summary>
		/// For one track suffix, plays a qualification run under sun, then snow, then ice. Each run
		/// clicks start, invokes startRace, clicks replay and back on StateGameRaceDisqualified,
		/// then returns to track selection. The suffix is appended to control names, so "Gro"
		/// yields ButtonPlayGro, RadioButtonSnowGro and RadioButtonIceGro.
		/// </summary>
		private List<TestAction> QualificationSteps(string track, bool unused = false)
		{
			List<TestAction> li = new List<TestAction>();
			// The label is the fixed text ButtonPlayForWorldCup rather than the track name,
			// because A(TestAction, int) matches that exact label to add a popup dismissal;
			// renaming it removes that follow-up.
			li.Add(new ButtonClickStep(typeof(StateGameMenuTrackSelection), "ButtonPlay" + track, "ButtonPlayForWorldCup", 60f));
			// Before the snow run and before the ice run, the weather radio is switched and a
			// snapshot is taken; a printDifference step follows each of those runs.
			List<TestAction> li2 = new List<TestAction>(new TestAction[]
			{
				new ButtonClickStep(typeof(StateGameRaceStartMenu), "ButtonStart", track + " SUN QUALIFICATION: clicking start", 60f),
				new ActionStep(typeof(StateGameRaceRacing), this.startRace, track + " SUN QUALIFICATION: starting the race", 30f),
				new ButtonClickStep(typeof(StateGameRaceDisqualified), "ButtonReplay", track + " SUN QUALIFICATION: disqualified, clicking replay", 60f),
				new ButtonClickStep(typeof(StateGameRaceDisqualified), "ButtonBack", track + " SUN QUALIFICATION: replay finished, clicking back", 60f),
				new ButtonClickStep(typeof(StateGameRaceStartMenu), "ButtonBack", track + " SUN QUALIFICATION: back to trackselection", 60f),
				new RadioButtonStep(typeof(StateGameMenuTrackSelection), "RadioButtonSnow" + track, "selecting SNOW", 30f),
				new ActionStep(typeof(StateGameMenuTrackSelection), this.takeSnapshot, "snapshot trackselection", 30f),
				new ButtonClickStep(typeof(StateGameMenuTrackSelection), "ButtonPlay" + track, "clicking qualification", 60f),
				new ButtonClickStep(typeof(StateGameRaceStartMenu), "ButtonStart", track + " SNOW QUALIFICATION: clicking start", 60f),
				new ActionStep(typeof(StateGameRaceRacing), this.startRace, track + " SNOW QUALIFICATION: starting the race", 30f),
				new ButtonClickStep(typeof(StateGameRaceDisqualified), "ButtonReplay", track + " SNOW QUALIFICATION: disqualified, clicking replay", 60f),
				new ButtonClickStep(typeof(StateGameRaceDisqualified), "ButtonBack", track + " SNOW QUALIFICATION: replay finished, clicking back", 60f),
				new ButtonClickStep(typeof(StateGameRaceStartMenu), "ButtonBack", track + " SNOW QUALIFICATION: back to trackselection", 60f),
				new ActionStep(typeof(StateGameMenuTrackSelection), this.printDifference, "print difference", 30f),
				new RadioButtonStep(typeof(StateGameMenuTrackSelection), "RadioButtonIce" + track, "selecting ICE", 30f),
				new ActionStep(typeof(StateGameMenuTrackSelection), this.takeSnapshot, "snapshot trackselection", 30f),
				new ButtonClickStep(typeof(StateGameMenuTrackSelection), "ButtonPlay" + track, "clicking qualification", 60f),
				new ButtonClickStep(typeof(StateGameRaceStartMenu), "ButtonStart", track + " ICE QUALIFICATION: clicking start", 60f),
				new ActionStep(typeof(StateGameRaceRacing), this.startRace, track + " ICE QUALIFICATION: starting the race", 30f),
				new ButtonClickStep(typeof(StateGameRaceDisqualified), "ButtonReplay", track + " ICE QUALIFICATION: disqualified, clicking replay", 60f),
				new ButtonClickStep(typeof(StateGameRaceDisqualified), "ButtonBack", track + " ICE QUALIFICATION: replay finished, clicking back", 60f),
				new ButtonClickStep(typeof(StateGameRaceStartMenu), "ButtonBack", track + " ICE QUALIFICATION: back to trackselection", 60f),
				new ActionStep(typeof(StateGameMenuTrackSelection), this.printDifference, "print difference", 30f)
			});
			li.AddRange(li2);
			// Resets the weather radio to sun and takes a fresh snapshot, so the block ends on the
			// same weather its first run used.
			li.Add(new RadioButtonStep(typeof(StateGameMenuTrackSelection), "RadioButtonSun" + track, "resetting back to sun", 30f));
			li.Add(new ActionStep(typeof(StateGameMenuTrackSelection), this.takeSnapshot, "snapshot trackselection", 30f));
			return li;
		}
		
		/// <summary>
		/// Enters and leaves training for one track under sun, snow and ice, and only the ice pass
		/// starts the race and runs the measurement steps. The scene string forms the prefix "SC."
		/// + scene + ".", so "GRO" gives "SC.GRO." for the timing, FPS and memory steps.
		/// </summary>
		private List<TestAction> TrainingSteps(string track, string scene)
		{
			// In the ice pass, the escape key press comes before MemoryCheckStep because that step
			// is tagged StateGameRacePaused. The two back clicks then return through the start
			// menu to track selection.
			return new List<TestAction>(new TestAction[]
			{
				new ActionStep(typeof(StateGameMenuTrackSelection), this.takeSnapshot, track + "taking snapshot", 30f),
				new ButtonClickStep(typeof(StateGameMenuTrackSelection), "ButtonPlay" + track, track + " SUN TRAINING: goto training", 60f),
				new ButtonClickStep(typeof(StateGameRaceStartMenu), "ButtonBack", track + " SUN TRAINING: clicking back, go to menu", 60f),
				new ActionStep(typeof(StateGameMenuTrackSelection), this.printDifference, "print difference", 30f),
				new RadioButtonStep(typeof(StateGameMenuTrackSelection), "RadioButtonSnow" + track, "selecting SNOW", 30f),
				new ActionStep(typeof(StateGameMenuTrackSelection), this.takeSnapshot, "taking snapshot", 30f),
				new ButtonClickStep(typeof(StateGameMenuTrackSelection), "ButtonPlay" + track, track + " SNOW TRAINING: goto training", 60f),
				new ButtonClickStep(typeof(StateGameRaceStartMenu), "ButtonBack", track + " SNOW TRAINING: clicking back, go to menu", 60f),
				new ActionStep(typeof(StateGameMenuTrackSelection), this.printDifference, "print difference", 30f),
				new RadioButtonStep(typeof(StateGameMenuTrackSelection), "RadioButtonIce" + track, "selecting ICE", 30f),
				new ActionStep(typeof(StateGameMenuTrackSelection), this.takeSnapshot, track + " ICE TRAINING: taking snapshot", 30f),
				new ButtonClickStep(typeof(StateGameMenuTrackSelection), "ButtonPlay" + track, track + " ICE TRAINING: goto training", 60f),
				new StateTimingTest(typeof(StateGameRaceStartMenu), "SC." + scene + ".", track + " ICE TRAINING: Loading Time", 20f),
				new ButtonClickStep(typeof(StateGameRaceStartMenu), "ButtonStart", track + " ICE TRAINING: clicking start", 60f),
				new KeyPressStep(typeof(StateGameRaceRacing), UnityEngine.KeyCode.None, track + " ICE TRAINING: startTap", 30f),
				new FpsCheckStep(typeof(StateGameRaceRacing), 5f, "SC." + scene + ".", track + " ICE TRAINING: FPS at startmenu", 30f),
				new KeyPressStep(typeof(StateGameRaceRacing), UnityEngine.KeyCode.Escape, track + " ICE TRAINING: simulating key escape", 30f),
				new MemoryCheckStep(typeof(StateGameRacePaused), "SC." + scene + ".", track + " ICE TRAINING: Memory", 20f),
				new ButtonClickStep(typeof(StateGameRacePaused), "ButtonBack", "clicking back", 60f),
				new ButtonClickStep(typeof(StateGameRaceStartMenu), "ButtonBack", "clicking back", 60f),
				new ActionStep(typeof(StateGameMenuTrackSelection), this.printDifference, "print difference", 30f),
				new RadioButtonStep(typeof(StateGameMenuTrackSelection), "RadioButtonSun" + track, "changing to sun weather", 30f)
			});
		}
		
		/// <summary>
		/// A(TestAction, int) matches the delay label WorldcupQualificationDelay to add swipe steps
		/// toward the first track; changing that label drops the behaviour. The qualification block
		/// then runs for track Gro.
		/// </summary>
		private List<TestAction> WorldCupSteps()
		{
			List<TestAction> li = new List<TestAction>();
			li.Add(new ButtonClickStep(typeof(StateGameMenuMain), "ButtonPlay", "Start Playing", 60f));
			li.Add(new ButtonClickStep(typeof(StateGameMenuModeSelection), "ButtonPlayWORLDCUP", "Start Worldcup", 60f));
			li.Add(new DelayStep(typeof(StateGameMenuTrackSelection), 2f, "WorldcupQualificationDelay", 30f));
			li.AddRange(this.QualificationSteps("Gro", true));
			li.Add(new ButtonClickStep(typeof(StateGameMenuTrackSelection), "ButtonBack", "goto mode selection", 60f));
			li.Add(new ButtonClickStep(typeof(StateGameMenuModeSelection), "ButtonBack", "goto main", 60f));
			return li;
		}
		
		/// <summary>
		/// Compares the step label against five labels, case-insensitively under the current
		/// culture, and the if-else chain builds at most one follow-up step per call.
		/// </summary>
		public override void A(TestAction step, int index)
		{
			bool flag = step.GetLabel().Equals("PracticeDelay", System.StringComparison.CurrentCultureIgnoreCase);
			bool flag_4 = step.GetLabel().Equals("WorldcupQualificationDelay", System.StringComparison.CurrentCultureIgnoreCase);
			bool flag_8 = step.GetLabel().Equals("SwipeToFirstTrack", System.StringComparison.CurrentCultureIgnoreCase);
			bool flag_12 = step.GetLabel().Equals("ButtonPlayForWorldCup", System.StringComparison.CurrentCultureIgnoreCase);
			bool flag_16 = step.GetLabel().Equals("TrackSelectionPopupMessage", System.StringComparison.CurrentCultureIgnoreCase);
			List<TestAction> li = new List<TestAction>();
			// After either delay label, a swipe step is queued while ButtonSwipeLess passes the
			// check. The new swipe carries the matched label SwipeToFirstTrack, so passing it back
			// here can queue another, repeating until the check returns false.
			if (flag || flag_4 || flag_8)
			{
				if (StepTargetChecker.A(typeof(StateGameMenuTrackSelection), "ButtonSwipeLess"))
				{
					li.Add(new SwipeStep(typeof(StateGameMenuTrackSelection), "ButtonSwipeLess", "SwipeToFirstTrack", 30f));
				}
			}
			else if (flag_12)
			{
				// After the click labelled ButtonPlayForWorldCup, an OK click labelled
				// TrackSelectionPopupMessage is queued if StateMessage passes the check. That
				// label allows one more OK click, whose own label matches nothing, which ends the
				// chain.
				if (StepTargetChecker.A(typeof(StateMessage)))
				{
					li.Add(new ButtonClickStep(typeof(StateMessage), "ButtonOk", "TrackSelectionPopupMessage", 60f));
				}
			}
			else if (flag_16 && StepTargetChecker.A(typeof(StateMessage)))
			{
				li.Add(new ButtonClickStep(typeof(StateMessage), "ButtonOk", "another popup message, this time during world cup...probably tournament msg", 60f));
			}
			// Called even when no branch added a step, so it always receives a list, which may be
			// empty.
			this.A(li);
		}
		
		/// <summary>
		/// PracticeDelay is one of the labels A(TestAction, int) reacts to, and the training block
		/// runs for track Gro with scene GRO.
		/// </summary>
		private List<TestAction> PracticeSteps()
		{
			List<TestAction> li = new List<TestAction>();
			li.Add(new ButtonClickStep(typeof(StateGameMenuMain), "ButtonPlay", "Start playing", 60f));
			li.Add(new ButtonClickStep(typeof(StateGameMenuModeSelection), "ButtonPlayPRACTICE", "Start practice", 60f));
			li.Add(new DelayStep(typeof(StateGameMenuTrackSelection), 2f, "PracticeDelay", 30f));
			li.AddRange(this.TrainingSteps("Gro", "GRO"));
			li.Add(new ButtonClickStep(typeof(StateGameMenuTrackSelection), "ButtonBack", "goto mode selection", 60f));
			li.Add(new ButtonClickStep(typeof(StateGameMenuModeSelection), "ButtonBack", "goto menu", 60f));
			return li;
		}
		
		/// <summary>
		/// Calls A on the ObjectTracker from State.ar with a null FG argument; the builders place
		/// it before weather-change runs.
		/// </summary>
		private static void TakeSnapshot()
		{
			State.ar<ObjectTracker>().A((ObjectTracker.FG)null);
		}
		
		private static void PrintDifference()
		{
		}
		
		/// <summary>
		/// Passes a new Client.EscapeKeyBinding and true to ControlNode.A; only ExitSteps uses it.
		/// </summary>
		private static void SimulateEscapeKey()
		{
			ControlNode.A((object)new Client.EscapeKeyBinding(), true);
		}
		
		/// <summary>
		/// Each Add method passes the same arguments to Inventory.a except the item string:
		/// "runcheck", 0, the item, 1 and true.
		/// </summary>
		private static void AddBcr()
		{
			State.ar<IabManager>().Inventory.a("runcheck", 0, "Bcr", 1, true);
		}
		
		private static void AddGro()
		{
			State.ar<IabManager>().Inventory.a("runcheck", 0, "Gro", 1, true);
		}
		
		private static void AddBor()
		{
			State.ar<IabManager>().Inventory.a("runcheck", 0, "Bor", 1, true);
		}
		
		private static void AddWen()
		{
			State.ar<IabManager>().Inventory.a("runcheck", 0, "Wen", 1, true);
		}
		
		private static void AddKiz()
		{
			State.ar<IabManager>().Inventory.a("runcheck", 0, "Kiz", 1, true);
		}
		
		private static void AddGar()
		{
			State.ar<IabManager>().Inventory.a("runcheck", 0, "Gar", 1, true);
		}
		
		private static void AddVdi()
		{
			State.ar<IabManager>().Inventory.a("runcheck", 0, "Vdi", 1, true);
		}
		
		private static void AddSchl()
		{
			State.ar<IabManager>().Inventory.a("runcheck", 0, "Schl", 1, true);
		}
		
		private static void AddSoc()
		{
			State.ar<IabManager>().Inventory.a("runcheck", 0, "Soc", 1, true);
		}
		
		private static void AddWhm()
		{
			State.ar<IabManager>().Inventory.a("runcheck", 0, "Whm", 1, true);
		}
	}
}
