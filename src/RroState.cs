/*
 * Wraps a raw status byte array so that single bits can be looked up by byte and bit position.
 * RroDetails reads its flags through GetState, and Validate checks the marker bits before
 * decoding.
 */
using System;
using System.Collections;

namespace LibRro
{
    public class RroState
    {
        BitArray arr = null;
        byte[] _state = null;
        public RroState(byte[] State)
        {
            arr = new BitArray(State);
            _state = State;
        }

        public bool GetState(int Section, int Bit)
        {
            return arr.Get(Section * 8 + Bit);
        }

        /// <summary>
        /// Returns as an int the same low four bits of byte 2 that RroDetails assembles into
        /// DocumentState.
        /// </summary>
        public int GetСheckState()
        {
            return _state[2] & 0x0F;
        }

        /// <summary>
        /// Fails when bit 7 of byte 0 or of byte 1 is clear, since the printed text says those bits
        /// are always 1. It also fails when bit 6 of byte 0, read as OtherDeviceError, is set. Each
        /// failure prints a Russian line to the console.
        /// </summary>
        public bool Validate()
        {
            if (!GetState(0, 7))
            {
                Console.WriteLine("Всегда равен 1");
                return false;
            }
            if (!GetState(1, 7))
            {
                Console.WriteLine("Всегда равен 1");
                return false;
            }
            if (GetState(0, 6))
            {
                Console.WriteLine("Прочие ошибки оборудования");
                return false;
            }
            return true;
        }
    }
}
