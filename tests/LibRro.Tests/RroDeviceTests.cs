/*
 * Tests RroCommander against a pseudo-terminal that is created under a fresh temp path for each
 * test. The path is stored in an environment variable before the commander is built. Each test
 * scripts the device side itself: it reads what the commander sent and writes back chosen bytes.
 * The "register" collection keeps xUnit from running these tests in parallel with others in that
 * collection, because the environment variable is shared by the whole process. Dispose closes the
 * commander before the port.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RroEmulator;
using Xunit;

namespace LibRro.Tests
{
    /// <summary>
    /// RroDevice on a bare port that answers only what the test writes to it.
    /// </summary>
    [Collection("register")]
    public class RroDeviceTests : IDisposable
    {
        readonly Pty port;
        readonly RroCommander rro;

        public RroDeviceTests()
        {
            string path = Path.Combine(Path.GetTempPath(), "rro-" + Guid.NewGuid().ToString("N"));
            port = new Pty(path);
            Environment.SetEnvironmentVariable("VID_0483_PID_5740", path);
            rro = new RroCommander();
        }

        public void Dispose()
        {
            rro.Close();
            port.Dispose();
        }

        /// <summary>
        /// Drops what was sent so far and answers the next request with the given bytes.
        /// </summary>
        void Answer(byte[] reply)
        {
            var buffer = new byte[4096];
            // This first read drains what earlier requests left, so the background task reacts
            // only to the next request.
            port.Read(buffer);
            Task.Run(() =>
            {
                // Polls every 5 ms until a read returns bytes, then replies once; if no request
                // ever comes, the task keeps polling.
                while (port.Read(buffer) == 0)
                    Thread.Sleep(5);
                port.Write(reply);
            });
        }

        [Fact]
        public void UnansweredRequestThrowsInsteadOfGivingAnEarlierReply()
        {
            // With no scripted reply, the first call times out. The third call checks that the
            // reply used by the second call is not served again.
            Assert.Throws<TimeoutException>(() => rro.GetDateTime());
            Answer(Frames.Reply(0x21, "0000", ";141226;1042;"));
            Assert.Equal(new DateTime(2026, 12, 14, 10, 42, 0), rro.GetDateTime());
            Assert.Throws<TimeoutException>(() => rro.GetDateTime());
        }

        [Fact]
        public void NakIsThrownToTheCaller()
        {
            // A single 0x15 byte is the whole reply; the commander turns it into an exception
            // whose message names that code.
            Answer(new byte[] { 0x15 });
            var e = Assert.ThrowsAny<Exception>(() => rro.GetDateTime());
            Assert.Equal("Отримана відповідь: не вірний тип запиту (код 0х15)", e.Message);
        }
    }
}
