/*
 * Parses a framed response from the cash register. It checks the start byte and checksum, then
 * splits out the four-byte error code, the variable-length data and a six-byte status block. Any
 * malformed input throws from the constructor, so a constructed instance always holds parsed
 * fields.
 */
using EasySoft.Services.Loggers;
using EasySoft.Services.Utils;
using System;
using System.Linq;
using System.Text;

namespace LibRro
{
    public class ResponseCommand
    {
        public ResponseCommand(byte[] Buffer)
        {
            if (Buffer.Length < 10)
            {
                Logger.FileWrite("ResponseCommand::ResponseCommand Empty or small buffer");
                throw new Exception("Wrong buffer length");
            }

            // A single leading 0x16 byte is dropped; the ten-byte minimum was checked with that
            // byte still present.
            if (Buffer[0] == 0x16)
            {
                Buffer = Buffer.Skip(1).ToArray();
            }

            // The declared length byte is the frame size minus 6, plus 32. For example, 0x34 (52)
            // gives 26 bytes. Array.Resize truncates extra trailing bytes or pads missing ones
            // with zeros.
            Length = Buffer[1] + 6 - 32;

            if (Length != Buffer.Length) Array.Resize(ref Buffer, Length);

            if (Buffer[0] != 0x01)
            {
                Logger.FileWrite("ResponseCommand::ResponseCommand Wrong message start, must be 0x01");
                throw new Exception("Wrong message start, must be 0x01");
            }
            

            if (!ValidateCrc(Buffer))
            {
                Logger.FileWrite("ResponseCommand::ResponseCommand Wrong buffer crc");
                throw new Exception("Wrong buffer crc");
            }


            // With 0x34, the data is 52 − 47 = 5 bytes at offset 8; one byte after the data is
            // skipped before the status block.
            int DataLength = Buffer[1] - 32 - 15;

            _ErrorCode = RroConverter.FromError(Buffer, 4);
            Array.Copy(Buffer, 4, _ErrorCodeRaw, 0, 4);

            _Data = new byte[DataLength];
            Array.Copy(Buffer, 8, _Data, 0, DataLength);

            byte[] StateBuffer = new byte[6];
            Array.Copy(Buffer, 8 + DataLength + 1, StateBuffer, 0, StateBuffer.Length);

            _State = new RroState(StateBuffer);
        }


        private uint _ErrorCode = 0;
        private byte[] _ErrorCodeRaw = new byte[4];
        private RroState _State = null;
        private byte[] _Data = null;
        public int Length { get; set; } = 0;

        private bool ValidateCrc(byte[] Buffer)
        {
            // Sums every byte after SOH up to the last five (four checksum bytes and ETX), and
            // compares the total with what RroConverter.FromBytes reads at that offset.
            int BufferLength = Buffer.Length - 5;

            ushort CalculatedCrc = 0;
            for (int i = 1; i < BufferLength; ++i)
            {
                CalculatedCrc = (ushort)(CalculatedCrc + Buffer[i]);
            }
            uint RecivedCrc = RroConverter.FromBytes(Buffer, BufferLength);

            return RecivedCrc == CalculatedCrc;
        }

        public long GetErrorCode()
        {
            return _ErrorCode;
        }

        public byte[] GetRawErrorCode()
        {
            return _ErrorCodeRaw;
        }

        public RroState GetStatus()
        {
            if (_State == null)
            {
                Logger.FileWrite("ResponseCommand::GetStatus Error Rro State is not init");
                throw new Exception("Error Rro State is not init");
            }
            return _State;
        }

        public string GetData()
        {
            // Decoded with code page 1251, the same encoding that RequestCommand uses to send
            // data.
            return Encoding.GetEncoding(1251).GetString(_Data);
        }
    }
}
