/*
 * Checks LibRro's frame layer with no port. Requests must be built byte for byte, replies made by
 * Frames must yield their parts, and a broken checksum or start byte must be refused.
 */
using System;
using Xunit;

namespace LibRro.Tests
{
    public class FrameTests
    {
        [Fact]
        public void RequestFrameCarriesLengthSequencePasswordDataAndChecksum()
        {
            var request = new RequestCommand { Command = 0x82 };
            request.SetPassword("000000");
            request.SetData("1;");

            // The length byte 0x2D gives 45 - 32 + 6 = 19 bytes, the array's size. The checksum
            // sums the bytes from the length through 0x05, 667 = 0x29B, sent as 0x30 plus each
            // nibble.
            byte[] expected = { 0x01, 0x2D, 0x20, 0x82, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x3B, 0x31, 0x3B, 0x05, 0x30, 0x32, 0x39, 0x3B, 0x03 };
            Assert.Equal(expected, request.BuildBuffer());
            // Each build takes the next sequence byte: 0x20 first, 0x21 on the second.
            Assert.Equal(0x21, request.BuildBuffer()[2]);
        }

        [Fact]
        public void RequestNeedsASixCharacterPassword()
        {
            var request = new RequestCommand { Command = 0x21 };
            Assert.Throws<Exception>(() => request.BuildBuffer());
            Assert.Throws<Exception>(() => request.SetPassword("12345"));
        }

        [Fact]
        public void ReplyGivesErrorCodeDataAndStatus()
        {
            // Frames sets bit 7 on each status byte. 0x43 carries document state 3 with the return
            // bit 0x40, and 0x05 in byte 1 sets both paper flags.
            var response = new ResponseCommand(Frames.Reply(0x30, "020A", ";1;Іван;", 0, 0x05, 0x43, 0x01));

            Assert.Equal(0x020A, response.GetErrorCode());
            Assert.Equal(";1;Іван;", response.GetData());
            Assert.Equal(3, response.GetStatus().GetСheckState());
            var details = new RroDetails(response.GetStatus());
            Assert.True(details.CheckTapeEnded);
            Assert.True(details.CheckTapeEnds);
            Assert.True(details.ReturnCheckOpened);
            Assert.Equal(DocumentState.PaymentStage, details.DocumentState);
            Assert.False(details.DisplayNotConnected);
        }

        [Fact]
        public void ReplyWithBadChecksumOrStartIsRefused()
        {
            var frame = Frames.Reply(0x21, "0000", ";141226;1042;");
            frame[10]++;
            Assert.Equal("Wrong buffer crc", Assert.Throws<Exception>(() => new ResponseCommand(frame)).Message);

            frame = Frames.Reply(0x21, "0000", ";141226;1042;");
            frame[0] = 0x02;
            Assert.Equal("Wrong message start, must be 0x01", Assert.Throws<Exception>(() => new ResponseCommand(frame)).Message);
        }
    }
}
