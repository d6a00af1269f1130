using System;
using System.Runtime.InteropServices;

namespace Pipes
{
	/// <summary>
	/// The C library calls of PosixInterop (forwarded to it), with select bound for the layout with
	/// 32-bit descriptor-set words and a 32-bit microsecond field.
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

		public static IntPtr A(int fd, string mode) { return PosixInterop.A(fd, mode); }

		public static int A(IntPtr stream) { return PosixInterop.A(stream); }

		public static int A(int fd) { return PosixInterop.A(fd); }

		public static IntPtr A(byte[] buffer, int size, IntPtr stream) { return PosixInterop.A(buffer, size, stream); }

		public static int a(IntPtr stream) { return PosixInterop.a(stream); }

		public static int setvbuf(IntPtr stream, IntPtr buffer, int mode, UIntPtr size) { return PosixInterop.setvbuf(stream, buffer, mode, size); }

		public static int A(byte[] data, int size, int count, IntPtr stream) { return PosixInterop.A(data, size, count, stream); }

		[DllImport("libc", EntryPoint = "select")]
		private static extern int select(int nfds, int[] readFds, IntPtr writeFds, IntPtr exceptFds, ref SelectSetAlt timeout);

		public static int A(int nfds, PollDescriptorAlt readSet, IntPtr writeSet, IntPtr exceptSet, ref SelectSetAlt timeout)
		{
			return select(nfds, readSet.Bits, writeSet, exceptSet, ref timeout);
		}
	}
}
