using System;
using System.Runtime.InteropServices;

namespace Pipes
{
	/// <summary>
	/// The Windows calls of the named pipe: CreateFile, WriteFile, GetOverlappedResult, CreateEvent.
	/// </summary>
	public static class WindowsInterop
	{
		public enum FileAccessMode : uint
		{
			aMg = 0x80000000,
			aMH = 0x40000000
		}

		public enum FileShareMode : uint
		{
			aMv = 1,
			aMV = 2
		}

		public enum CreationMode : uint
		{
			aly = 3
		}

		public enum FileFlags : uint
		{
			aMl = 0x80,
			aMQ = 0x40000000
		}

		/// <summary>OVERLAPPED; aMz is the event signalled on completion.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct OverlappedStruct
		{
			public UIntPtr Internal;

			public UIntPtr InternalHigh;

			public uint Offset;

			public uint OffsetHigh;

			public IntPtr aMz;
		}

		/// <summary>CreateFile: a handle, or -1 on failure.</summary>
		[DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr A(string name, FileAccessMode access, FileShareMode share, IntPtr security, CreationMode creation, FileFlags flags, IntPtr template);

		/// <summary>WriteFile: nonzero on success.</summary>
		[DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
		public static extern int A(IntPtr handle, byte[] data, int count, out uint written, IntPtr overlapped);

		/// <summary>GetOverlappedResult: nonzero once the operation finished.</summary>
		[DllImport("kernel32.dll", EntryPoint = "GetOverlappedResult", SetLastError = true)]
		public static extern int A(IntPtr handle, IntPtr overlapped, out uint transferred, bool wait);

		/// <summary>CreateEvent.</summary>
		[DllImport("kernel32.dll", EntryPoint = "CreateEventW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr A(IntPtr security, bool manualReset, bool initialState, string name);
	}
}
