/*
 * Builds the framed byte message for one cash-register command. The frame is SOH, length,
 * sequence, command, the password followed by ';', the data, ENQ, a four-byte checksum and ETX.
 * SetPassword must be called before BuildBuffer, and each BuildBuffer call uses the next sequence
 * number of this instance.
 */
using EasySoft.Services.Loggers;
using EasySoft.Services.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace LibRro
{
    public class RequestCommand
    {
        private const byte Soh = 0x01;
        private const byte Enq = 0x05;
        private const byte Etx = 0x03;

        private byte Length
        {
            get
            {
                // Counts the bytes from the length byte through ENQ (1 + 1 + 1 + 7 password bytes
                // + 1 = 11, plus the data) and adds 32. If the data is longer than 212 bytes, the
                // byte cast wraps.
                return (byte)(Data.Length + 11 + 32);
            }
        }

        public byte[] Data { get; set; } = new byte[0];
        public byte Command { get; set; }
        /// <summary>
        /// Starts at 31, so the first frame carries 32.
        /// </summary>
        private byte Seq = 31;
        private byte[] Password { get; set; }

        public void SetPassword(string Password)
        {
            if (Password.Length != 6)
            {
                Logger.FileWrite("RequestCommand::SetPassword Wrong password");
                throw new Exception("Wrong password");
            }
            // Six single-byte characters plus ';' always make seven bytes, which Length relies on;
            // a null argument throws at .Length.
            this.Password = Encoding.GetEncoding(1251).GetBytes(Password + ";");
        }

        public void SetData(string Data)
        {
            this.Data = Encoding.GetEncoding(1251).GetBytes(Data);
        }

        private byte GetSequence()
        {
            // After 255, ++ wraps to 0, which is replaced by 32, so sequence numbers cycle through
            // 32 to 255.
            if ((++Seq) == 0) Seq = 32;
            return Seq;
        }

        private byte[] CalcCrc(List<byte> buffer)
        {
            ushort result = 0;

            // Sums every byte after SOH, including ENQ, with the ushort wrapping mod 65536.
            for (int index = 1; index < buffer.Count; ++index)
            {
                result = (ushort)(result + buffer[index]);
            }

            byte[] resBytes = new byte[4];
            for (int i = 0; i < resBytes.Length; ++i)
            {
                // Each nibble becomes 0x30 + value and is then reversed so the most significant
                // comes first; for example, a sum of 0x01A3 gives 0x30 0x31 0x3A 0x33.
                resBytes[i] = (byte)((result >> i * 4) & 0xf);
                resBytes[i] += 0x30;
            }

            return resBytes.Reverse().ToArray();
        }

        public byte[] BuildBuffer()
        {
            if (Password == null)
            {
                Logger.FileWrite("RequestCommand::BuildBuffer Empty password");
                throw new Exception("Empty password");
            }

            List<byte> buffer = new List<byte>();
            buffer.Add(Soh);
            buffer.Add(Length);
            buffer.Add(GetSequence());
            buffer.Add(Command);
            buffer.AddRange(Password);
            buffer.AddRange(Data);
            buffer.Add(Enq);
            buffer.AddRange(CalcCrc(buffer));
            buffer.Add(Etx);
            return buffer.ToArray();
        }

        
    }
    
}
