// Stands in for the register's USB serial port: a pseudo-terminal whose slave side LibRro opens.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace RroEmulator
{
    /// <summary>
    /// The master side of a pseudo-terminal, its slave linked at a path of the caller's.
    /// </summary>
    public sealed class Pty : IDisposable
    {
        const int O_RDWR = 0x2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800, EAGAIN = 11;

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int close(int fd);

        readonly int master;
        readonly string link;

        public Pty(string link)
        {
            master = posix_openpt(O_RDWR | O_NOCTTY | O_NONBLOCK);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("pseudo-terminal: errno " + Marshal.GetLastPInvokeError());
            this.link = link;
            File.Delete(link);
            File.CreateSymbolicLink(link, Marshal.PtrToStringAnsi(ptsname(master)));
        }

        /// <summary>
        /// Bytes waiting on the master side; none while nothing was sent or no one holds the slave
        /// open (EIO).
        /// </summary>
        public int Read(byte[] buffer)
        {
            return Math.Max(0, (int)read(master, buffer, (IntPtr)buffer.Length));
        }

        public void Write(byte[] data)
        {
            for (int done = 0; done < data.Length;)
            {
                byte[] rest = data[done..];
                int n = (int)write(master, rest, (IntPtr)rest.Length);
                if (n > 0) done += n;
                else if (Marshal.GetLastPInvokeError() != EAGAIN) return;
            }
        }

        public void Dispose()
        {
            close(master);
            File.Delete(link);
        }
    }
}
