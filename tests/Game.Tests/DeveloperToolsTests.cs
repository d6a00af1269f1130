using System.Diagnostics;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	// Jobs 93-95: the developer's tools reached from the player's start.
	public class DeveloperToolsTests
	{
		private static string PlayWithServer(string commands, params string[] args)
		{
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog))
			{
				string updateServer = "-updateserver http://" + serverArgument.Substring("-server ".Length);
				string output = PlayerRun.Play(PlayerRun.NewDataDir(), commands, string.Join(" ", args), serverArgument, updateServer);
				server.Kill();
				return output;
			}
		}

		[Fact]
		public void DebugMenuOpensOnF1InTheEditorAndItsFunctionsChangeWhatItPrints()
		{
			// F1, Functions, Print Inventory, Add 60k Coins, Print Inventory, Level Up!, back, Console.
			string output = PlayWithServer("frames 300;key F1;frames 3;tap 100 95;frames 3;tap 100 95;frames 3;tap 180 35;frames 3;tap 100 95;frames 3;screen;tap 310 215;frames 5;key Escape;frames 3;tap 180 35;frames 3;screen", "--platform WindowsEditor");
			string console = output.Substring(output.LastIndexOf("ok frames 3"));
			int before = console.IndexOf("----- Inventory -----");
			int after = console.IndexOf("----- Inventory -----", before + 1);
			Assert.True(after > before && before >= 0, output);
			Assert.DoesNotContain("Key = c Value = 60000", console.Substring(before, after - before));
			Assert.Contains("Key = c Value = 60000", console.Substring(after));
			// Level Up! raises the top bar's level by one.
			string[] screens = output.Split("ok screen");
			int level = int.Parse(System.Text.RegularExpressions.Regex.Match(screens[0], "Label \\[152 40 40 24\\] \"(\\d+)\"").Groups[1].Value);
			Assert.Contains("Label [152 40 40 24] \"" + (level + 1).ToString("00") + "\"", console);
			Assert.DoesNotContain("Exception", output);

			// Outside the editor, without the DebugTools flag, F1 opens nothing.
			Assert.DoesNotContain("\"Functions\"", PlayWithServer("frames 300;key F1;frames 3;screen"));
		}

		[Fact]
		public void RunCheckChecksTheServersThenItsScriptedStepsDriveTheMenus()
		{
			string output = PlayWithServer("frames 700", "-runcheck");
			Assert.True(output.Contains("RunCheck step 1 done: No State found: check server availability"), output);
			Assert.Contains("RunCheck step 12 done: IabManager: add whm to inventory", output);
			Assert.Contains("RunCheck step 13 done: StateGameMenuMain: clicking settings button", output);
		}

		private sealed class NeverDone : Testing.TestAction
		{
			public int Evaluations;

			public NeverDone(float timeout) : base(null, timeout, "never")
			{
			}

			protected override void Evaluate(out bool DoSuccess, out bool DoFailure, Testing.jM TRACE)
			{
				Evaluations++;
				DoSuccess = DoFailure = false;
			}
		}

		// A check is first evaluated half a second after its start and ends at its timeout: failed, or done when so marked.
		[Fact]
		public void TestActionWaitsHalfASecondThenTimesOutAsFailureUnlessMarkedComplete()
		{
			foreach (bool completeOnTimeout in new[] { false, true })
			{
				NeverDone check = new NeverDone(2f) { CompleteOnTimeout = completeOnTimeout };
				bool success = false;
				bool failure = false;
				int frames = 0;
				for (; !success && !failure && frames < 200; frames++)
				{
					check.Check(out success, out failure, new Testing.jM());
					if (frames == 10)
					{
						Assert.Equal(0, check.Evaluations);
					}
					UnityEngine.PlayerLoopHost.RunFrame();
				}
				Assert.Equal(completeOnTimeout, success);
				Assert.Equal(!completeOnTimeout, failure);
				Assert.InRange(frames, 60, 64);
				Assert.InRange(check.Evaluations, 44, 47);
			}
		}
	}
}
