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
		private static readonly MagicApplication App;

		static FrameworkTests()
		{
			App = CreateApp();
		}

		private static MagicApplication CreateApp()
		{
			PlayerLoopHost.SetAssetsRoot(Path.Combine(PlayerRun.Root, "Assets"));
			PlayerLoopHost.SetDataPath(PlayerRun.NewDataDir());
			MagicApplication app = PlayerLoopHost.CreateRoot("app", typeof(MagicApplication)).GetComponent<MagicApplication>();
			app.InitStates = new string[0];
			app.StartMode = null;
			PlayerLoopHost.RunFrame();
			// As MagicGame.Initialize does.
			app.AddState(State.ar<MenuBarManager>());
			return app;
		}

		[Fact]
		public void ServicesAreSingleAndResolveToTheGameLeafClass()
		{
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
			Assert.Same(confirm.ButtonOk, GuiHelper.FindControl<Button>("ButtonOk", confirm));
			Assert.Null(GuiHelper.FindControl<Button>("ButtonMissing", confirm));

			PlayerLoopHost.RunFrame();
			Assert.Contains(PlayerLoopHost.LastFrameGui, r => r.ToString().Contains("\"OK\""));
			Rect ok = confirm.ButtonOk.GetScreenRect();
			PlayerLoopHost.Tap(ok.x + 5, ok.y + 5);
			PlayerLoopHost.RunFrame();
			PlayerLoopHost.RunFrame();

			Assert.True(confirm.Confirmed);
			Assert.False(confirm.IsActive());
		}

		[Fact]
		public void AppConfigSectionsSurviveASaveAndReload()
		{
			XmlAppSectionEditions editions = AppConfigStore.GetSection<XmlAppSectionEditions>();
			Assert.True(((XmlGameEdition)editions.Editions[0]).InAppBilling);

			string dir = PlayerRun.NewDataDir();
			AppConfigStore.SaveToPath(Path.Combine(dir, "AppConfig"), true);
			string saved = File.ReadAllText(Path.Combine(dir, "AppConfig.xml"));
			Assert.Contains("standard", saved);
			Assert.True(((XmlGameEdition)AppConfigStore.GetSection<XmlAppSectionEditions>().Editions[0]).InAppBilling);
		}
	}
}
