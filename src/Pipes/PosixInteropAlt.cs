using System;
using System.Runtime.InteropServices;

namespace Pipes
{
	/// <summary>
	/// The same C library calls as PosixInterop, for the layout with 32-bit descriptor-set words
	/// and a 32-bit microsecond field.
	/// </summary>
	public static class PosixInteropAlt
	{
		/// <summary>fd_set as 32 words of 32 bits.</summary>
		public class PollDescriptorAlt
		{
			public readonly int[] Bits = new int[32];

			public void A()
			{
				Array.Clear(this.Bits, 0, this.Bits.Length);
			}

			public void B(int fd)
			{
				this.Bits[fd / 32] |= 1 << (fd % 32);
			}
		}

		/// <summary>struct timeval with a 32-bit microsecond field; zero returns at once.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SelectSetAlt
		{
			public long Seconds;

			public int Microseconds;
		}

		[DllImport("libc", EntryPoint = "fdopen")]
		public static extern IntPtr A(int fd, string mode);

		[DllImport("libc", EntryPoint = "fclose")]
		public static extern int A(IntPtr stream);

		[DllImport("libc", EntryPoint = "close")]
		public static extern int A(int fd);

		[DllImport("libc", EntryPoint = "fgets")]
		public static extern IntPtr A(byte[] buffer, int size, IntPtr stream);

		[DllImport("libc", EntryPoint = "fflush")]
		public static extern int a(IntPtr stream);

		[DllImport("libc", EntryPoint = "fwrite")]
		private static extern UIntPtr fwrite(byte[] data, UIntPtr size, UIntPtr count, IntPtr stream);

		[DllImport("libc", EntryPoint = "select")]
		private static extern int select(int nfds, int[] readFds, IntPtr writeFds, IntPtr exceptFds, ref SelectSetAlt timeout);

		public static int A(byte[] data, int size, int count, IntPtr stream)
		{
			return (int)fwrite(data, (UIntPtr)size, (UIntPtr)count, stream);
		}

		public static int A(int nfds, PollDescriptorAlt readSet, IntPtr writeSet, IntPtr exceptSet, ref SelectSetAlt timeout)
		{
			return select(nfds, readSet.Bits, writeSet, exceptSet, ref timeout);
		}
	}
}
