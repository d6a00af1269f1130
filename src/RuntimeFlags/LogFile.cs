using System.IO;

namespace RuntimeFlags
{
	/// <summary>
	/// A file that the log is copied to as well, e.g. for a validation run ("-log FILE").
	/// </summary>
	public static class LogFile
	{
		private static StreamWriter writer;

		/// <summary>
		/// Starts copying the log to the file, after what it holds already when append is set.
		/// </summary>
		public static void A(string path, bool append)
		{
			if (LogFile.writer != null)
			{
				LogFile.writer.Dispose();
			}
			LogFile.writer = new StreamWriter(path, append);
			LogFile.writer.AutoFlush = true;
		}

		internal static void Write(string line)
		{
			if (LogFile.writer != null)
			{
				LogFile.writer.WriteLine(line);
			}
		}
	}
}
