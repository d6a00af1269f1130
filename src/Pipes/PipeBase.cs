namespace Pipes
{
	/// <summary>
	/// A line channel to the controlling process (the launcher). Subclasses bind it to the
	/// platform's pipes; by default a write completes at once and nothing can be read.
	/// </summary>
	public abstract class PipeBase
	{
		protected virtual bool Initialize()
		{
			return true;
		}

		public virtual bool Close()
		{
			return true;
		}

		/// <summary>True with the data read (empty when none was waiting); false when reading fails.</summary>
		protected virtual bool Read(out string data)
		{
			data = string.Empty;
			return false;
		}

		protected virtual bool Write(string data)
		{
			return false;
		}

		/// <summary>Writes a line; pending tells whether it still has to complete.</summary>
		protected virtual bool Write(string data, out bool pending)
		{
			return this.WriteOverlapped(data, out pending);
		}

		protected virtual bool WriteOverlapped(string data, out bool pending)
		{
			pending = false;
			return this.Write(data);
		}

		/// <summary>True once the last write is done or still running (pending); false on failure.</summary>
		protected virtual bool CheckWriteOverlapped(out bool pending)
		{
			pending = false;
			return true;
		}

		protected virtual bool Poll(out bool pending)
		{
			return this.CheckWriteOverlapped(out pending);
		}

		/// <summary>Opens the channel the launcher passed on the command line; false when there is none.</summary>
		public bool Open()
		{
			return this.Initialize();
		}

		/// <summary>Writes a line and waits up to timeoutSeconds for the answer line; null on failure or timeout.</summary>
		public string Ask(string line, double timeoutSeconds)
		{
			bool pending;
			if (!this.Write(line, out pending))
			{
				return null;
			}
			string answer = string.Empty;
			System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
			while (waited.Elapsed.TotalSeconds < timeoutSeconds)
			{
				string data;
				if (!this.Read(out data))
				{
					return null;
				}
				answer += data;
				int end = answer.IndexOf('\n');
				if (end >= 0)
				{
					return answer.Substring(0, end).TrimEnd('\r');
				}
				System.Threading.Thread.Sleep(data.Length > 0 ? 0 : 10);
			}
			return null;
		}
	}
}
