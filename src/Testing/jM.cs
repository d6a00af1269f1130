using System.Collections.Generic;

namespace Testing
{
	/// <summary>
	/// Trace of a test run: checks add their measurement lines to it.
	/// </summary>
	public class jM
	{
		private readonly List<string> lines = new List<string>();

		public List<string> Lines
		{
			get { return lines; }
		}

		public void A(string line)
		{
			lines.Add(line);
		}
	}
}
