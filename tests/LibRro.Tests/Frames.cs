using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace LibRro.Tests
{
    /// <summary>
    /// Reply frames built by hand, as the register sends them.
    /// </summary>
    static class Frames
    {
        /// <summary>
        /// Code page 1251 as a caller registers it, and pool threads to spare: the tests run on
        /// pool threads, and RroDevice.Send waits on its caller's thread for the port's
        /// DataReceived event, which the pool raises.
        /// </summary>
        [ModuleInitializer]
        internal static void Setup()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            ThreadPool.SetMinThreads(16, 16);
        }

        /// <summary>
        /// 01 LEN SEQ CMD E1..E4 DATA 04 S0..S5 05 C1..C4 03, the status bytes with bit 7 set.
        /// </summary>
        public static byte[] Reply(byte command, string error, string data, params byte[] status)
        {
            var body = new List<byte> { 0, 0x20, command };
            body.AddRange(Encoding.ASCII.GetBytes(error));
            body.AddRange(Encoding.GetEncoding(1251).GetBytes(data));
            body.Add(0x04);
            body.AddRange(Enumerable.Range(0, 6).Select(i => (byte)(0x80 | (i < status.Length ? status[i] : 0))));
            body.Add(0x05);
            body[0] = (byte)(body.Count + 32);
            int sum = body.Sum(b => b) & 0xFFFF;
            var frame = new List<byte> { 0x01 };
            frame.AddRange(body);
            for (int shift = 12; shift >= 0; shift -= 4)
                frame.Add((byte)(0x30 + ((sum >> shift) & 0xF)));
            frame.Add(0x03);
            return frame.ToArray();
        }

        public static ResponseCommand Response(string error, params byte[] status) =>
            new ResponseCommand(Reply(0x21, error, "", status));
    }
}
