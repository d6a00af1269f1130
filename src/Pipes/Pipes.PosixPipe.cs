/*
 * Connects to a parent process through two inherited POSIX file descriptors whose numbers come
 * from the command line as -pipein and -pipeout. Initialize parses the numbers, and
 * OpenDescriptors opens a read and a write C stdio stream over them. Read uses select to check for
 * input, then takes at most one 512-byte chunk. Write sends one newline-terminated ASCII line. The
 * two streams and two descriptors are shared state that Close releases, so Read and Write depend
 * on Initialize having succeeded. Writes finish at once, so the pending flags are always false.
 */
namespace Pipes
{
    
    using System;
    
    
    public class PosixPipe : PipeBase
    {
        
        /// <summary>
        /// Stream opened in read mode over readFd; Zero means no stream is open.
        /// </summary>
        private System.IntPtr readStream;
        
        private System.IntPtr writeStream;
        
        /// <summary>
        /// -1 means no descriptor is held; Close releases it only when it is 0 or above.
        /// </summary>
        private int readFd = -1;
        
        private int writeFd = -1;
        
        public PosixPipe()
        {
        }
        
        public override bool Close()
        {
            // Releasing a stream also resets its descriptor to -1, so the descriptor branches
            // below skip it. Those branches run only for descriptors whose stream was never
            // opened, for example after fdopen failed.
            if ((readStream != System.IntPtr.Zero))
            {
                PosixInterop.A(readStream);
                readStream = System.IntPtr.Zero;
                readFd = -1;
            }
            if ((writeStream != System.IntPtr.Zero))
            {
                PosixInterop.A(writeStream);
                writeStream = System.IntPtr.Zero;
                writeFd = -1;
            }
            if ((readFd >= 0))
            {
                PosixInterop.A(readFd);
                readFd = -1;
            }
            if ((writeFd >= 0))
            {
                PosixInterop.A(writeFd);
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
            // The loop stops one short of the end, so a flag in last position has no value and is
            // ignored. On a match, i moves onto the value. A repeated flag overwrites the earlier
            // value. Example: -pipein 3 -pipeout 4 gives pipeIn "3" and pipeOut "4".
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
                // The non-short-circuit & runs both parses, which keeps outFd definitely assigned
                // before OpenDescriptors uses it. A non-numeric value for either flag fails the
                // whole setup.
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
            // This line is also reached when OpenDescriptors fails, which has already logged its
            // own error.
            return false;
        }
        
        protected override bool Read(out string data)
        {
            data = string.Empty;
            PollDescriptor descriptor;
            descriptor = new PollDescriptor();
            descriptor.A();
            descriptor.B(readFd);
            SelectSet timeout;
            timeout = new SelectSet();
            int ready;
            // The first argument is one above the only descriptor in the set, as select requires.
            // A result of 0 means nothing is waiting, and Read returns true with empty data.
            ready = PosixInterop.A((readFd + 1), descriptor, System.IntPtr.Zero, System.IntPtr.Zero, ref timeout);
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
                result = PosixInterop.A(buffer, 512, readStream);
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
                // A new byte array starts zeroed, so the first NUL marks the end of what was read.
                // If there is no NUL, all 512 characters are kept. Example: 511 characters leave
                // the first NUL at index 511, which triggers the warning that more data may follow
                // on the next Read.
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
            // Each message goes out as one line. ASCIIEncoding replaces any non-ASCII character
            // with '?'.
            data = (data + "\n");
            System.Text.ASCIIEncoding encoding;
            encoding = new System.Text.ASCIIEncoding();
            byte[] bytes;
            bytes = encoding.GetBytes(data);
            int written;
            // Only a negative result is treated as failure and logged.
            written = PosixInterop.A(bytes, 1, bytes.Length, writeStream);
            if ((written < 0))
            {
                Client.Logger.Error(("Error writing pipe: " + written), null);
                return false;
            }
            PosixInterop.a(writeStream);
            return true;
        }
        
        /// <summary>
        /// Writes finish synchronously, so nothing is ever left pending.
        /// </summary>
        protected override bool Write(string data, out bool pending)
        {
            pending = false;
            return this.Write(data);
        }
        
        protected override bool Poll(out bool pending)
        {
            // Does no polling and reports false with no pending work.
            pending = false;
            return false;
        }
        
        private bool OpenDescriptors(int inFd, int outFd)
        {
            // The descriptors are rejected only when both numbers are negative.
            if ((inFd < 0) 
                        && (outFd < 0))
            {
                Client.Logger.Error("pipes are wrong.", null);
                return false;
            }
            // The descriptors are stored before the streams are opened, so if opening fails, Close
            // still releases the raw descriptors.
            readFd = inFd;
            writeFd = outFd;
            readStream = PosixInterop.A(inFd, "r");
            writeStream = PosixInterop.A(outFd, "w");
            if (((readStream == System.IntPtr.Zero) 
                        || (writeStream == System.IntPtr.Zero)))
            {
                Client.Logger.Error("fdopen failed.", null);
                return false;
            }
            // Unbuffered, so fgets takes one line and leaves the next in the pipe, where select sees it.
            PosixInterop.setvbuf(readStream, System.IntPtr.Zero, 2, System.UIntPtr.Zero);
            return true;
        }
    }
}
