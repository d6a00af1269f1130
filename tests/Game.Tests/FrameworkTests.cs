/*
 * Drives one shared application through the same calls the game's states use: it creates the root
 * once, opens and closes states, taps controls and reads the rendered GUI, and saves and reloads
 * the app config. The static App is built by the static constructor, so every test in the class,
 * and any code that constructs the class, sees one running application. Tests add their own states
 * under App and close them, because state left running stays visible to later tests.
 */
using System.IO;
using BuildConfiguration;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The framework as the game's states use it, in this test process: registry, layouts, taps, closing, config.
	public class FrameworkTests
	{
		/// <summary>
		/// Shared by all tests here and reached from other test classes, which construct
		/// FrameworkTests to make sure it exists.
		/// </summary>
		internal static readonly MagicApplication App;

		static FrameworkTests()
		{
			App = CreateApp();
		}

		private static MagicApplication CreateApp()
		{
			// The layouts are read from the run's Assets folder, and each process gets a fresh
			// data directory, so saved files never carry over between runs.
			PlayerLoopHost.SetAssetsRoot(Path.Combine(PlayerRun.Root, "Assets"));
			PlayerLoopHost.SetDataPath(PlayerRun.NewDataDir());
			MagicApplication app = PlayerLoopHost.CreateRoot("app", typeof(MagicApplication)).GetComponent<MagicApplication>();
			// With no initial states and no start mode, only the states added below and in each
			// test are running.
			app.InitStates = new string[0];
			app.StartMode = null;
			// One frame runs before the first state is added, so the root component is live when
			// AddState is called.
			PlayerLoopHost.RunFrame();
			// As MagicGame.Initialize does.
			app.AddState(State.ar<MenuBarManager>());
			return app;
		}

		[Fact]
		public void ServicesAreSingleAndResolveToTheGameLeafClass()
		{
			// The service must be exactly a ModeGameMenu, and the identical object that
			// GetState<ModeMenu> returns, so there is one instance per type.
			ModeMenu mode = State.ar<ModeMenu>();
			Assert.IsType<ModeGameMenu>(mode);
			Assert.Same(mode, State.GetState<ModeMenu>());
		}

		[Fact]
		public void ConfirmDialogBindsItsLayoutAndATapOnOkClosesItConfirmed()
		{
			StateConfirm confirm = App.AddState<StateConfirm>();
			Assert.True(confirm.IsActive());
			Assert.NotNull(confirm.ButtonOk);
			// FindControl looks controls up by id within the state's layout, and it returns null
			// for an id that the layout lacks.
			Assert.Same(confirm.ButtonOk, GuiHelper.FindControl<Button>("ButtonOk", confirm));
			Assert.Null(GuiHelper.FindControl<Button>("ButtonMissing", confirm));

			PlayerLoopHost.RunFrame();
			// The rendered frame must contain the button caption, which proves the layout was
			// drawn and not only bound.
			Assert.Contains(PlayerLoopHost.LastFrameGui, r => r.ToString().Contains("\"OK\""));
			Rect ok = confirm.ButtonOk.GetScreenRect();
			// The tap lands 5 pixels inside the button's top-left corner, so it falls within its
			// screen rect.
			PlayerLoopHost.Tap(ok.x + 5, ok.y + 5);
			PlayerLoopHost.RunFrame();
			// Two frames run after the tap before the asserts; the checks rely on the tap being
			// handled and the close taking effect within them.
			PlayerLoopHost.RunFrame();

			Assert.True(confirm.Confirmed);
			Assert.False(confirm.IsActive());

			// Opened again and closed without a button, the dialog is not confirmed.
			confirm = App.AddState<StateConfirm>();
			// Close without a button press leaves Confirmed false.
			confirm.Close();
			Assert.False(confirm.Confirmed);
		}

		[Fact]
		public void AppConfigSectionsSurviveASaveAndReload()
		{
			XmlAppSectionEditions editions = AppConfigStore.GetSection<XmlAppSectionEditions>();
			Assert.True(((XmlGameEdition)editions.Editions[0]).InAppBilling);

			string dir = PlayerRun.NewDataDir();
			// The path is passed without an extension, and the file that comes out is
			// AppConfig.xml.
			AppConfigStore.SaveToPath(Path.Combine(dir, "AppConfig"), true);
			string saved = File.ReadAllText(Path.Combine(dir, "AppConfig.xml"));
			Assert.Contains("standard", saved);
			// The section must read the same after the save as it did before.
			Assert.True(((XmlGameEdition)AppConfigStore.GetSection<XmlAppSectionEditions>().Editions[0]).InAppBilling);
		}
			// A state's own GetState<T>() opens T as its child when T is not running; the
		// qualified State.GetState<T>() only looks it up.
		[Fact]
		public void OwnGetStateOpensAStateThatIsNotRunningAndTheStaticFormOnlyLooksUp()
		{
			// The owner is a plain State subclass that is added directly, so the test controls
			// which parent the other states get.
			ResultParent owner = App.AddState(new GameObject("owner").AddComponent<ResultParent>());
			StateNetworkMessage toast = State.GetState<StateNetworkMessage>();
			Assert.False(toast.IsActive());

			// The call returns the same instance that the static lookup found, and now runs it
			// under the owner.
			Assert.Same(toast, owner.GetState<StateNetworkMessage>());
			Assert.True(toast.IsActive());
			Assert.Same(owner, toast.Parent);

			// Running already: the same call is the lookup and does not move it.
			StateConfirm confirm = App.AddState<StateConfirm>();
			Assert.Same(confirm, owner.GetState<StateConfirm>());
			Assert.Same(App, confirm.Parent);
			// A type that isn't running is still returned as an instance of that type.
			Assert.IsType<XmlTools>(owner.GetState<XmlTools>());

			confirm.Close();
			owner.Close();
			// Closing the owner also closes the child it opened, so the toast goes inactive.
			Assert.False(toast.IsActive());
		}

		private sealed class ResultParent : State
		{
			public object Received;
			/// <summary>
			/// Finish on a child delivers its FinishResult here, and the value is stored so the
			/// tests can check what arrived.
			/// </summary>
			public override void OnNodeReceived(ControlNode child) { Received = ((State)child).FinishResult; }
		}

		[Fact]
		public void FinishHandsItsResultToTheParentAndEntersAStateGivenAsResult()
		{
			ResultParent parent = App.AddState(new GameObject("parent").AddComponent<ResultParent>());
			StateConfirm confirm = parent.AddState<StateConfirm>();
			// Finish passes the result to the parent and also closes the finishing state.
			confirm.Finish("done");
			Assert.Equal("done", parent.Received);
			Assert.False(confirm.IsActive());

			StateNetworkMessage toast = State.GetState<StateNetworkMessage>();
			confirm = parent.AddState<StateConfirm>();
			// When the result is itself a state, the parent receives it and the state is opened
			// under that parent.
			confirm.Finish(toast);
			Assert.Same(toast, parent.Received);
			Assert.Same(parent, toast.Parent);
			parent.Close();
		}

		[Fact]
		public void AppConfigReadsTheDerivedSectionTypes()
		{
			XmlAppPackage package = AppConfigStore.GetSection<XmlAppSectionPackages>().Packages[0];
			// The XML gives GameSettings as the derived XmlGameSettings, whose GameId is read as
			// the string "1".
			Assert.Equal("1", Assert.IsType<XmlGameSettings>(package.GameSettings).GameId);
			Assert.IsType<XmlGameQuality>(AppConfigStore.GetSection<XmlAppSectionDeviceQuality>().Specs[0].Quality);
		}

		// The developer calendar Assets/Resources/activetracks.xml stands for the signed one only
		// while DevMode and DevModeUseLocalTrackActivationXml are on.
		[Fact]
		public void LocalTrackCalendarIsReadOnlyWithTheDeveloperFlags()
		{
			XmlLocalSettingsApp settings = Client.Logger.GetSettings();
			// The flags are process-wide settings, so the original array is restored in the
			// finally block for the other tests.
			bool[] saved = settings.GsRuntimeFlags;
			try
			{
				settings.SetRuntimeFlags(new[] { RuntimeFlags.FeatureToggles.DevMode, RuntimeFlags.FeatureToggles.DevModeUseLocalTrackActivationXml }, true);
				XmlTrackActivatorEntry[] tracks = new Magic.Game.Common.User.XmlTrackActivatorContainer().GetDecoded().Tracks;
				// Eight entries, among them a qualifier and a running race on track 2 and at least
				// one that has not started yet, all measured against the current UTC time.
				Assert.Equal(8, tracks.Length);
				Assert.Contains(tracks, t => t.IsQualifier && t.TrackId == 2);
				Assert.Contains(tracks, t => !t.IsQualifier && t.TrackId == 2 && t.StartDateUtc < System.DateTime.UtcNow && t.EndDateUtc > System.DateTime.UtcNow);
				Assert.Contains(tracks, t => t.StartDateUtc > System.DateTime.UtcNow);

				// With DevMode alone, the local calendar isn't used and no tracks come back.
				settings.SetRuntimeFlags(new[] { RuntimeFlags.FeatureToggles.DevMode }, true);
				Assert.Empty(new Magic.Game.Common.User.XmlTrackActivatorContainer().GetDecoded().Tracks);
			}
			finally
			{
				settings.GsRuntimeFlags = saved;
			}
		}
	}
}
