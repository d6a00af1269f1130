// Stands in for the launcher (updater) that starts the game: it opens two pipes, starts the given command (the
// player) with "-pipein FD -pipeout FD" added, and answers each line the game's watchdog writes ("get KEY") with
// the value given here for KEY ("--KEY VALUE"; an empty line for a key it was not given).
// Usage: Launcher [--KEY VALUE]... -- COMMAND [ARGS]...
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;

internal static class Program
{
	private static int Main(string[] args)
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		int split = Array.IndexOf(args, "--");
		if (split < 0 || split == args.Length - 1)
		{
			Console.Error.WriteLine("usage: Launcher [--KEY VALUE]... -- COMMAND [ARGS]...");
			return 2;
		}
		for (int i = 0; i + 1 < split; i += 2)
		{
			values[args[i].TrimStart('-')] = args[i + 1];
		}

		using (AnonymousPipeServerStream toGame = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable))
		using (AnonymousPipeServerStream fromGame = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable))
		{
			ProcessStartInfo info = new ProcessStartInfo(args[split + 1]) { UseShellExecute = false };
			foreach (string arg in args.Skip(split + 2))
			{
				info.ArgumentList.Add(arg);
			}
			info.ArgumentList.Add("-pipein");
			info.ArgumentList.Add(toGame.GetClientHandleAsString());
			info.ArgumentList.Add("-pipeout");
			info.ArgumentList.Add(fromGame.GetClientHandleAsString());
			using (Process game = Process.Start(info))
			{
				toGame.DisposeLocalCopyOfClientHandle();
				fromGame.DisposeLocalCopyOfClientHandle();
				Thread answering = new Thread(() => Program.Answer(fromGame, toGame, values)) { IsBackground = true };
				answering.Start();
				game.WaitForExit();
				return game.ExitCode;
			}
		}
	}

	// Answers the game's questions until it closes its end.
	private static void Answer(Stream fromGame, Stream toGame, Dictionary<string, string> values)
	{
		try
		{
			using (StreamReader reader = new StreamReader(fromGame))
			using (StreamWriter writer = new StreamWriter(toGame) { AutoFlush = true, NewLine = "\n" })
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string value = string.Empty;
					if (line.StartsWith("get ", StringComparison.Ordinal))
					{
						values.TryGetValue(line.Substring(4), out value);
					}
					Console.Error.WriteLine("launcher: " + line + " -> " + (value ?? string.Empty));
					writer.WriteLine(value ?? string.Empty);
				}
			}
		}
		catch (IOException)
		{
		}
	}
}
