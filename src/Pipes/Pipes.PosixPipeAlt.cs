/*
 * Talks to a parent process over a pair of POSIX file descriptors named on the command line by
 * -pipein and -pipeout, with calls going through PosixInteropAlt and its nested descriptor-set and
 * timeout types. Initialize finds and parses both numbers, then OpenDescriptors opens a stdio
 * stream for reading on one and for writing on the other. Read checks with select whether input is
 * waiting and, if so, takes up to 512 bytes as text. Write appends a newline and sends the line as
 * ASCII. Close drops both streams and any leftover descriptors before the base class closes.
 */
namespace Pipes
{
    
    using System;
    
    
    public class PosixPipeAlt : PipeBase
    {
        
        /// <summary>
        /// Read stream over readFd; IntPtr.Zero while closed.
        /// </summary>
        private System.IntPtr readStream;
        
        private System.IntPtr writeStream;
        
        /// <summary>
        /// Stays -1 until OpenDescriptors stores a number; -1 means there is nothing to release.
        /// </summary>
        private int readFd = -1;
        
        private int writeFd = -1;
        
        public PosixPipeAlt()
        {
        }
        
        public override bool Close()
        {
            // Each stream block clears its descriptor too, so a descriptor is released directly
            // only when no stream was opened over it, which keeps any descriptor from being
            // handled twice.
            if ((readStream != System.IntPtr.Zero))
            {
                PosixInteropAlt.A(readStream);
                readStream = System.IntPtr.Zero;
                readFd = -1;
            }
            if ((writeStream != System.IntPtr.Zero))
            {
                PosixInteropAlt.A(writeStream);
                writeStream = System.IntPtr.Zero;
                writeFd = -1;
            }
            if ((readFd >= 0))
            {
                PosixInteropAlt.A(readFd);
                readFd = -1;
            }
            if ((writeFd >= 0))
            {
                PosixInteropAlt.A(writeFd);
                writeFd = -1;
            }
            return base.Close();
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
            // Flags are matched exactly and case-sensitively. Ending at Length - 1 drops a
            // trailing flag that has no value, and stepping i past the value keeps it from being
            // read as a flag. Example: with -pipeout 7 -pipein 6, pipeIn is "6" and pipeOut is
            // "7".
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
            if (((string.IsNullOrEmpty(pipeIn) == false) 
                        && (string.IsNullOrEmpty(pipeOut) == false)))
            {
                int inFd;
                success = int.TryParse(pipeIn, out inFd);
                int outFd;
                // & evaluates both TryParse calls, which the compiler needs so that outFd counts
                // as assigned. If either value is not an integer, Initialize logs and returns
                // false.
                success = (success & int.TryParse(pipeOut, out outFd));
                if ((success == false))
                {
                    Client.Logger.G("could not parse pipe argument.");
                    return false;
                }
                success = this.OpenDescriptors(inFd, outFd);
                if ((success == true))
                {
                    return true;
                }
            }
            else
            {
                Client.Logger.G("no pipe args found.");
            }
            // Both a missing flag and a failed OpenDescriptors end here with false.
            return false;
        }
        
        protected override bool Read(out string data)
        {
            data = string.Empty;
            PosixInteropAlt.PollDescriptorAlt descriptor;
            descriptor = new PosixInteropAlt.PollDescriptorAlt();
            descriptor.A();
            descriptor.B(readFd);
            PosixInteropAlt.SelectSetAlt timeout;
            timeout = new PosixInteropAlt.SelectSetAlt();
            int ready;
            // Passes readFd + 1 because select checks descriptors below that bound. A negative
            // result is logged and fails the read, and 0 means no data, so the method succeeds
            // with an empty string.
            ready = PosixInteropAlt.A((readFd + 1), descriptor, System.IntPtr.Zero, System.IntPtr.Zero, ref timeout);
            if ((ready < 0))
            {
                Client.Logger.Error(("select error: " + ready), null);
                return false;
            }
            if ((ready > 0))
            {
                byte[] buffer;
                buffer = new byte[512];
                System.IntPtr result;
                result = PosixInteropAlt.A(buffer, 512, readStream);
                if ((result == System.IntPtr.Zero))
                {
                    Client.Logger.Error("could not read from pipe.", null);
                    return false;
                }
                System.Text.ASCIIEncoding encoding;
                encoding = new System.Text.ASCIIEncoding();
                string text;
                text = encoding.GetString(buffer);
                int end;
                // The buffer is zero-filled when allocated, so text ends at the first NUL. With no
                // NUL, the whole 512-character string is returned. A NUL at index 511 or later
                // means the buffer was filled, and the warning notes that the rest may arrive on a
                // later Read.
                end = text.IndexOf('\u0000');
                if ((end >= 0))
                {
                    text = text.Substring(0, end);
                    if ((end >= 511))
                    {
                        Client.Logger.b("pipe data reached limit -> the data might be capped and/or turn up some the next time we read", null);
                    }
                }
                data = (data + text);
            }
            return true;
        }
        
        protected override bool Write(string data)
        {
            // The newline makes each message one line for the reader on the other end. Characters
            // outside ASCII are encoded as '?'.
            data = (data + "\n");
            System.Text.ASCIIEncoding encoding;
            encoding = new System.Text.ASCIIEncoding();
            byte[] bytes;
            bytes = encoding.GetBytes(data);
            int written;
            // Only a negative count is treated as failure.
            written = PosixInteropAlt.A(bytes, 1, bytes.Length, writeStream);
            if ((written < 0))
            {
                Client.Logger.Error(("Error writing pipe: " + written), null);
                return false;
            }
            PosixInteropAlt.a(writeStream);
            return true;
        }
        
        /// <summary>
        /// No write is ever left outstanding, so pending is always false.
        /// </summary>
        protected override bool Write(string data, out bool pending)
        {
            pending = false;
            return this.Write(data);
        }
        
        protected override bool Poll(out bool pending)
        {
            // Nothing is polled, so the method always returns false.
            pending = false;
            return false;
        }
        
        private bool OpenDescriptors(int inFd, int outFd)
        {
            // Only when both inFd and outFd are negative is the pair refused.
            if ((inFd < 0) 
                        && (outFd < 0))
            {
                Client.Logger.Error("pipes are wrong.", null);
                return false;
            }
            // The numbers are kept before the streams are opened, so a failed open still leaves
            // them for Close to release.
            readFd = inFd;
            writeFd = outFd;
            readStream = PosixInteropAlt.A(inFd, "r");
            writeStream = PosixInteropAlt.A(outFd, "w");
            if (((readStream == System.IntPtr.Zero) 
                        || (writeStream == System.IntPtr.Zero)))
            {
                Client.Logger.Error("fdopen failed.", null);
                return false;
            }
            // Unbuffered, so fgets takes one line and leaves the next in the pipe, where select sees it.
            PosixInteropAlt.setvbuf(readStream, System.IntPtr.Zero, 2, System.UIntPtr.Zero);
            return true;
        }
    }
}
