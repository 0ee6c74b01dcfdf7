using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace LibRro.Tests
{
    /// <summary>
    /// Reply frames built by hand, as the register sends them.
    /// </summary>
    static class Frames
    {
        [ModuleInitializer]
        internal static void RegisterCodePages() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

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
