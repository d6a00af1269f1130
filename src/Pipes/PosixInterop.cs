using System;
using System.Runtime.InteropServices;

namespace Pipes
{
	/// <summary>
	/// The C library calls of the POSIX pipe: fdopen, setvbuf, fgets, fwrite, fflush, fclose, close, select.
	/// </summary>
	public static class PosixInterop
	{
		/// <summary>fdopen: a stream over the descriptor.</summary>
		[DllImport("libc", EntryPoint = "fdopen")]
		public static extern IntPtr A(int fd, string mode);

		/// <summary>fclose.</summary>
		[DllImport("libc", EntryPoint = "fclose")]
		public static extern int A(IntPtr stream);

		/// <summary>close.</summary>
		[DllImport("libc", EntryPoint = "close")]
		public static extern int A(int fd);

		/// <summary>fgets: reads a line of at most size - 1 bytes; zero on failure.</summary>
		[DllImport("libc", EntryPoint = "fgets")]
		public static extern IntPtr A(byte[] buffer, int size, IntPtr stream);

		/// <summary>fflush.</summary>
		[DllImport("libc", EntryPoint = "fflush")]
		public static extern int a(IntPtr stream);

		/// <summary>setvbuf: mode 2 (_IONBF) leaves the stream unbuffered.</summary>
		[DllImport("libc", EntryPoint = "setvbuf")]
		public static extern int setvbuf(IntPtr stream, IntPtr buffer, int mode, UIntPtr size);

		[DllImport("libc", EntryPoint = "fwrite")]
		private static extern UIntPtr fwrite(byte[] data, UIntPtr size, UIntPtr count, IntPtr stream);

		[DllImport("libc", EntryPoint = "select")]
		private static extern int select(int nfds, ulong[] readFds, IntPtr writeFds, IntPtr exceptFds, ref SelectSet timeout);

		/// <summary>fwrite: the number of items written.</summary>
		public static int A(byte[] data, int size, int count, IntPtr stream)
		{
			return (int)fwrite(data, (UIntPtr)size, (UIntPtr)count, stream);
		}

		/// <summary>select over the read set; the count of ready descriptors, or negative on error.</summary>
		public static int A(int nfds, PollDescriptor readSet, IntPtr writeSet, IntPtr exceptSet, ref SelectSet timeout)
		{
			return select(nfds, readSet.Bits, writeSet, exceptSet, ref timeout);
		}
	}
}
