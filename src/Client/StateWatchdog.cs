using System;
using Pipes;

namespace Client
{
	/// <summary>
	/// The connection to the launcher that started the game with "-pipein"/"-pipeout": over those
	/// pipes the game asks it, one line a question ("get KEY"), for the values it started the game
	/// with (version hash, game, edition, installation, language, test-server port).
	/// </summary>
	public class StateWatchdog : State
	{
		/// <summary>How long the launcher may take to answer a question.</summary>
		private const double AnswerTimeoutSeconds = 5.0;

		/// <summary>Asks the launcher for the values it started the game with.</summary>
		public class LauncherStub
		{
			private readonly PipeBase pipe;

			public LauncherStub(PipeBase pipe)
			{
				this.pipe = pipe;
			}

			/// <summary>The launcher's value for the key, or an empty string.</summary>
			public string GetValueAsString(string key)
			{
				return this.pipe.Ask("get " + key, AnswerTimeoutSeconds) ?? string.Empty;
			}

			public string a(string key) { return this.GetValueAsString(key); }
		}

		private LauncherStub stub;

		private bool opened;

		/// <summary>The launcher connection; null unless a launcher started the game with its pipes.</summary>
		public LauncherStub WatchdogStub
		{
			get
			{
				if (!this.opened)
				{
					this.opened = true;
					PipeBase pipe = OperatingSystem.IsWindows() ? new WindowsNamedPipe() : OperatingSystem.IsMacOS() ? (PipeBase)new PosixPipeAlt() : new PosixPipe();
					if (pipe.Open())
					{
						this.stub = new LauncherStub(pipe);
					}
				}
				return this.stub;
			}
		}
	}
}
