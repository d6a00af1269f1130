/*
 * Connects to a parent process through two Windows named pipes whose names come from the command
 * line as -pipein and -pipeout. OpenPipes opens both in the local pipe namespace and prepares one
 * overlapped block holding an event handle, copied to unmanaged memory that every write shares.
 * WriteOverlapped starts an asynchronous write and sets writePending when the write has not
 * finished. CheckWriteOverlapped then queries the same block until the write completes, and no new
 * write may start in the meantime. Write wraps the two calls for callers that do not track pending
 * state.
 */
namespace Pipes
{
    
    using System;
    using System.Runtime.InteropServices;
    
    
    public class WindowsNamedPipe : PipeBase
    {
        
        /// <summary>
        /// The string holds \\.\Pipe\, the local named-pipe namespace, so -pipein foo opens
        /// \\.\Pipe\foo.
        /// </summary>
        private static string pipePrefix = "\\\\.\\Pipe\\";
        
        private System.IntPtr readHandle;
        
        private System.IntPtr writeHandle;
        
        /// <summary>
        /// Unmanaged copy of overlapped, passed to every write and result query. Memory from
        /// AllocHGlobal is not moved by the garbage collector, which an outstanding overlapped
        /// operation relies on.
        /// </summary>
        private System.IntPtr overlappedPtr;
        
        /// <summary>
        /// True while an asynchronous write is still outstanding on overlappedPtr. A second write
        /// cannot use the block until this flag clears.
        /// </summary>
        private bool writePending;
        
        /// <summary>
        /// Managed struct holding the event handle. After OpenPipes, only its unmanaged copy at
        /// overlappedPtr is used.
        /// </summary>
        private WindowsInterop.OverlappedStruct overlapped;
        
        public WindowsNamedPipe()
        {
        }
        
        protected override bool Initialize()
        {
            bool success;
            success = base.Initialize();
            if ((success == false))
            {
                return false;
            }
            string pipeIn;
            pipeIn = null;
            string pipeOut;
            pipeOut = null;
            string[] args;
            args = System.Environment.GetCommandLineArgs();
            for (int i = 0; (i < (args.Length - 1)); i = (i + 1))
            {
                if (args[i].Equals("-pipein"))
                {
                    i = (i + 1);
                    pipeIn = args[i];
                }
                if (args[i].Equals("-pipeout"))
                {
                    i = (i + 1);
                    pipeOut = args[i];
                }
            }
            // The values are used as pipe names exactly as given, with no parsing. Both must be
            // non-empty.
            if (((string.IsNullOrEmpty(pipeIn) == false) 
                        && (string.IsNullOrEmpty(pipeOut) == false)))
            {
                success = this.OpenPipes(pipeIn, pipeOut);
                if ((success == true))
                {
                    return true;
                }
            }
            else
            {
                Client.Logger.G("no pipe args found.");
            }
            return false;
        }
        
        protected override bool Write(string data)
        {
            bool pending;
            bool done;
            done = this.WriteOverlapped(data, out pending);
            while (((done == false) 
                        && (pending == true)))
            {
                done = this.CheckWriteOverlapped(out pending);
            }
            // Returns true whatever the calls reported. Failures show only in the log.
            return true;
        }
        
        protected override bool WriteOverlapped(string data, out bool pending)
        {
            // The single overlapped block cannot carry two writes, so a new write is refused while
            // one is outstanding.
            if ((writePending == true))
            {
                Client.Logger.Error("WriteOverlapped failed - still a writing progress pendign.", null);
                pending = false;
                return false;
            }
            data = (data + "\n");
            System.Text.ASCIIEncoding encoding;
            encoding = new System.Text.ASCIIEncoding();
            byte[] bytes;
            bytes = encoding.GetBytes(data);
            uint written;
            int result;
            result = WindowsInterop.A(writeHandle, bytes, bytes.Length, out written, overlappedPtr);
            Client.Logger.G((("Written: " + data) 
                        + (" bytes=" + written)));
            if ((result == 0))
            {
                int error;
                error = Marshal.GetLastWin32Error();
                // 997 is ERROR_IO_PENDING: the write was queued. It is marked pending so
                // CheckWriteOverlapped can follow it.
                if ((error == 997))
                {
                    writePending = true;
                    pending = true;
                    return true;
                }
                // Any other error is only logged. The method still returns true with pending
                // false.
                Client.Logger.G(("Error: " + error));
            }
            pending = false;
            return true;
        }
        
        protected override bool CheckWriteOverlapped(out bool pending)
        {
            pending = false;
            // This works only after OpenPipes has allocated the block and while a write is
            // pending. Otherwise it logs and returns false.
            if (((overlappedPtr.ToInt64() > 0) 
                        && (writePending == true)))
            {
                uint transferred;
                int result;
                result = WindowsInterop.A(writeHandle, overlappedPtr, out transferred, false);
                if ((result == 0))
                {
                    int error;
                    error = Marshal.GetLastWin32Error();
                    // Still in progress: writePending stays set and the caller should check again
                    // later.
                    if ((error == 997))
                    {
                        pending = true;
                        return true;
                    }
                    Client.Logger.Error(("WriteOverlappedCheck.GetOverlappedResult: error " + error), null);
                    return false;
                }
                // The write has completed, so the block is free for the next write.
                writePending = false;
                Client.Logger.G(("WriteOverlappedCheck.bytesTransferred: " + transferred));
                return true;
            }
            Client.Logger.Error("WriteOverlappedCheck error: no writing in progres.", null);
            return false;
        }
        
        private bool OpenPipes(string pipeIn, string pipeOut)
        {
            string inName;
            inName = (pipePrefix + pipeIn);
            Client.Logger.G(("CreateFile " + inName));
            readHandle = WindowsInterop.A(inName, WindowsInterop.FileAccessMode.aMg, WindowsInterop.FileShareMode.aMv, System.IntPtr.Zero, WindowsInterop.CreationMode.aly, WindowsInterop.FileFlags.aMl, System.IntPtr.Zero);
            Client.Logger.G(("CreateFile done " + readHandle.ToInt64()));
            // A negative handle, such as the invalid-handle value -1, counts as failure. If the
            // write side fails later, readHandle is left set.
            if ((readHandle.ToInt64() < 0))
            {
                return false;
            }
            string outName;
            outName = (pipePrefix + pipeOut);
            Client.Logger.G(("CreateFile " + outName));
            writeHandle = WindowsInterop.A(outName, WindowsInterop.FileAccessMode.aMH, WindowsInterop.FileShareMode.aMV, System.IntPtr.Zero, WindowsInterop.CreationMode.aly, (WindowsInterop.FileFlags.aMl | WindowsInterop.FileFlags.aMQ), System.IntPtr.Zero);
            Client.Logger.G(("CreateFile done " + writeHandle.ToInt64()));
            if ((writeHandle.ToInt64() < 0))
            {
                return false;
            }
            // The log calls this CreateEvent. The handle is stored in the struct before the copy,
            // because StructureToPtr copies values and later changes to overlapped would not reach
            // overlappedPtr.
            overlapped.aMz = WindowsInterop.A(System.IntPtr.Zero, true, true, null);
            Client.Logger.G(("CreateEvent done " + overlapped.aMz.ToInt64()));
            if ((overlapped.aMz.ToInt64() < 0))
            {
                return false;
            }
            overlappedPtr = Marshal.AllocHGlobal(Marshal.SizeOf(overlapped));
            Marshal.StructureToPtr(overlapped, overlappedPtr, true);
            return true;
        }
    }
}
