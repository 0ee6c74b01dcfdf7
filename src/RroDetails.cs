/*
 * Decodes a registrar status block into named flags once, at construction, reading each bit
 * through RroState.GetState by byte index and bit index. Bytes 0, 1 and 3 to 5 feed the device,
 * printer, memory, fiscal and session flags. The low four bits of byte 2 are gathered into
 * DocumentState. The properties hold plain copied values, so later changes to the RroState do not
 * reach an existing instance. The highest byte read is 5, so the status array must hold at least
 * six bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LibRro
{
    public class RroDetails
    {
        /// <summary>
        /// GetState(n, k) tests the bit worth 1 &lt;&lt; k in byte n, because BitArray numbers bits
        /// from the least significant bit of each byte; for example, byte 0 equal to 0x40 sets only
        /// OtherDeviceError among the byte 0 flags.
        /// </summary>
        public RroDetails(RroState rroState)
        {
            OtherDeviceError = rroState.GetState(0, 6);
            RebootRequired = rroState.GetState(0, 5);
            PrinterNotReady = rroState.GetState(0, 4);
            DisplayNotConnected = rroState.GetState(0, 3);
            DeviceInEmergencyMode = rroState.GetState(0, 2);
            BufferAlmostFull = rroState.GetState(0, 1);
            ServiceModeEnabled = rroState.GetState(0, 0);
            PrintBufferNotEmpty = rroState.GetState(1, 6);
            ManualPrinterFeedIsGoing = rroState.GetState(1, 5);
            PrinterCoverIsOpen = rroState.GetState(1, 4);
            ControlCheckTapeEnded = rroState.GetState(1, 3);
            CheckTapeEnded = rroState.GetState(1, 2);
            ControlCheckTapeEnds = rroState.GetState(1, 1);
            CheckTapeEnds = rroState.GetState(1, 0);
            ReturnCheckOpened = rroState.GetState(2, 6);

            S0 = rroState.GetState(2, 0);
            S1 = rroState.GetState(2, 1);
            S2 = rroState.GetState(2, 2);
            S3 = rroState.GetState(2, 3);
            // The four state bits are repacked with S0 at index 0 through S3 at index 3 and padded
            // to eight bits. For example, S0 and S1 set with S2 and S3 clear gives 0b0011,
            // PaymentStage. The result equals the low nibble of status byte 2.
            BitArray stat = new BitArray(new bool[] { S0, S1, S2, S3, false, false, false, false });
            // An enum cast does not check its value, so a nibble with no named member, such as
            // 0b1000, is kept as an unnamed DocumentState value.
            DocumentState = (DocumentState)ConvertToByte(stat);

            SoftwareVersionNotActivated = rroState.GetState(3, 5);
            OfflineMode = rroState.GetState(3, 2);
            MemoryCardError = rroState.GetState(3, 1);
            SecurityModuleError = rroState.GetState(3, 0);

            FiscalMemoryError = rroState.GetState(4, 6);
            RegistrarIsPersonalized = rroState.GetState(4, 5);
            ID_DEV_Programmed = rroState.GetState(4, 4);
            FiscalMemoryFull = rroState.GetState(4, 3);
            in_FI_placesLessThan_30_reports = rroState.GetState(4, 2);
            RegistrarIsFiscalized = rroState.GetState(4, 1);
            SerialNumberProgrammed = rroState.GetState(4, 0);

            RroSessionEndingSoon = rroState.GetState(5, 6);
            TimeNeedAdjustment = rroState.GetState(5, 5);
            SessionOpened = rroState.GetState(5, 4);
            AlertTriggered = rroState.GetState(5, 3);
            LowBattery = rroState.GetState(5, 2);
        }

        /// <summary>
        /// CopyTo packs index 0 into the lowest bit of the first byte. The one-byte target fits
        /// exactly the eight bits passed in from the constructor.
        /// </summary>
        private byte ConvertToByte(BitArray bits)
        {
            var bytes = new byte[1];
            bits.CopyTo(bytes, 0);
            return bytes[0];
        }
        public bool OtherDeviceError { get; set; }
        public bool RebootRequired { get; set; }
        public bool PrinterNotReady { get; set; }
        public bool DisplayNotConnected { get; set; }
        public bool DeviceInEmergencyMode { get; set; }
        public bool BufferAlmostFull { get; set; }
        public bool ServiceModeEnabled { get; set; }
        public bool PrintBufferNotEmpty { get; set; }
        public bool ManualPrinterFeedIsGoing { get; set; }
        public bool PrinterCoverIsOpen { get; set; }
        public bool ControlCheckTapeEnded { get; set; }
        public bool CheckTapeEnded { get; set; }
        public bool ControlCheckTapeEnds { get; set; }
        public bool CheckTapeEnds { get; set; }
        public bool ReturnCheckOpened { get; set; }

        public DocumentState DocumentState { get; set; }
        /// <summary>
        /// Private raw document-state bits, kept only to build DocumentState.
        /// </summary>
        bool S0 { get; set; }
        bool S1 { get; set; }
        bool S2 { get; set; }
        bool S3 { get; set; }

        public bool SoftwareVersionNotActivated { get; set; }
        public bool OfflineMode { get; set; }
        public bool MemoryCardError { get; set; }
        public bool SecurityModuleError { get; set; }

        public bool FiscalMemoryError { get; set; }
        public bool RegistrarIsPersonalized { get; set; }
        public bool ID_DEV_Programmed { get; set; }
        public bool FiscalMemoryFull { get; set; }
        public bool in_FI_placesLessThan_30_reports { get; set; }
        public bool RegistrarIsFiscalized { get; set; }
        public bool SerialNumberProgrammed { get; set; }

        public bool RroSessionEndingSoon { get; set; }
        public bool TimeNeedAdjustment { get; set; }
        public bool SessionOpened { get; set; }
        public bool AlertTriggered { get; set; }
        public bool LowBattery { get; set; }
    }
}
