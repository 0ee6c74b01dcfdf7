/*
 * Converts four ASCII hex characters in a byte buffer into an unsigned number, reading four bits
 * per character with the first character most significant.
 */
namespace LibRro
{
    public class RroConverter
    {
        /// <summary>
        /// Преобразование размера 
        /// </summary>
        public static uint FromBytes(byte[] Buffer, int startIndex)
        {
            uint Res = 0;
            for (int i = 0; i < 4; i++)
            {
                Res = Res << 4 | (byte)(Buffer[startIndex + i] - 0x30);
            }
            return Res;
        }

        public static uint FromError(byte[] buffer, int startIndex)
        {
            uint Res = 0;
            for (int i = 0; i < 4; i++)
            {
                byte value = buffer[startIndex + i];
                if ((value >= 0x30) && (value <= 0x39))
                {
                    value -= 0x30;
                }
                else if ((value >= 0x41) && (value <= 0x46))
                {
                    // 'A' to 'F' become 10 to 15, so "020A" gives 0x020A; FromBytes only subtracts
                    // 0x30, so "0012" gives 0x12.
                    value -= 0x41 - 0x0a;
                }
                Res = Res << 4 | (uint)(value & 0x0f);
            }
            return Res;
        }
    }
}
