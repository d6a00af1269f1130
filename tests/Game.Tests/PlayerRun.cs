using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Game.Tests
{
	// Runs the built player (and the server stand-in) as their own processes, the way a user starts them.
	public static class PlayerRun
	{
		public static readonly string Root = FindRoot();
		private static readonly string Configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name;

		public static string NewDataDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// Feeds the commands to the player and returns everything it printed.
		public static string Play(string dataDir, string commands, params string[] gameArgs)
		{
			return Feed(Begin(dataDir, gameArgs), commands);
		}

		// In the editor the game keeps its config files in the working folder, so an editor run starts in its data folder.
		public static string PlayInEditor(string dataDir, string commands, params string[] gameArgs)
		{
			return Feed(Start(PlayerDll, "--platform WindowsEditor --data " + Quote(dataDir) + " " + string.Join(" ", gameArgs), dataDir), commands);
		}

		private static string Feed(Process started, string commands)
		{
			using (Process player = started)
			{
				player.StandardInput.Write(commands.Replace(";", "\n") + "\nquit\n");
				player.StandardInput.Close();
				string output = player.StandardOutput.ReadToEnd() + player.StandardError.ReadToEnd();
				player.WaitForExit();
				return output;
			}
		}

		// Starts the player with its input open: it waits for each command the caller writes.
		public static Process Begin(string dataDir, params string[] gameArgs)
		{
			return Start(PlayerDll, "--data " + Quote(dataDir) + " " + string.Join(" ", gameArgs));
		}

		// Starts the server stand-in on a free port; the port is in the returned "-server" argument,
		// and what the server logs (one line a command) comes in serverLog once it is stopped.
		public static Process StartServer(out string serverArgument, out System.Threading.Tasks.Task<string> serverLog, string extraArgs = "")
		{
			Process server = Start("stubs/GameServer/bin/{0}/net10.0/GameServer.dll", "0 " + extraArgs);
			string line;
			while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("listening on"))
			{
			}
			serverArgument = "-server " + Regex.Match(line ?? string.Empty, @"\d+\.\d+\.\d+\.\d+:\d+").Value;
			serverLog = server.StandardOutput.ReadToEndAsync();
			return server;
		}

		private const string PlayerDll = "stubs/Player/bin/{0}/net10.0/Player.dll";

		private static Process Start(string dll, string args, string workingDir = null)
		{
			var info = new ProcessStartInfo("dotnet", Quote(Path.Combine(Root, string.Format(dll, Configuration))) + " " + args)
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = workingDir ?? Root,
			};
			return Process.Start(info);
		}

		private static string Quote(string s)
		{
			return "\"" + s + "\"";
		}

		private static string FindRoot()
		{
			DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.slnx")))
			{
				dir = dir.Parent;
			}
			return dir.FullName;
		}
	}
}
