using System.Runtime.InteropServices;

namespace Pipes
{
	/// <summary>
	/// The wait time of select (struct timeval); zero returns at once.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SelectSet
	{
		public long Seconds;

		public long Microseconds;
	}
}
