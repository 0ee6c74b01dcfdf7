/*
 * Feeds MessageQueueManager request and reply pairs built by Frames and checks two results: the
 * state messages raised through its event, and the repeat decision that AnalyzeCommand returns.
 * xUnit builds a new instance for each test, so every test starts with a fresh manager. Its first
 * call reports every flag, and later calls report only flags that changed.
 */
using System;
using System.Collections.Generic;
using LibRro.models;
using Xunit;

namespace LibRro.Tests
{
    public class MessageQueueManagerTests
    {
        readonly MessageQueueManager manager = new MessageQueueManager();
        List<Tuple<string, EventType>> raised;

        public MessageQueueManagerTests()
        {
            manager.CheckTapeEnds += messages => raised = messages;
        }

        /// <summary>
        /// Passes a request and a reply with these status bytes to the manager; returns its repeat
        /// decision and leaves the messages it raised in 'raised'.
        /// </summary>
        int Analyze(byte command, string error, params byte[] status)
        {
            // Cleared first, so a call that raises no event leaves null, which
            // LaterCallsReportOnlyChanges relies on.
            raised = null;
            var request = new RequestCommand { Command = command };
            request.SetPassword("000000");
            var response = Frames.Response(error, status);
            return manager.AnalyzeCommand(request, response, new RroDetails(response.GetStatus()));
        }

        static Tuple<string, EventType> Message(string text, EventType type) => Tuple.Create(text, type);

        [Fact]
        public void FirstCallReportsEachFlagAsItIs()
        {
            // Byte 1 = 0x04 sets only the tape-ended flag. The first call reports it as Info and
            // each clear flag, such as the display one, as Void.
            Analyze(0x21, "0000", 0, 0x04);

            Assert.Equal(12, raised.Count);
            Assert.Contains(Message(RroEventMessages.CheckTapeEnded, EventType.Info), raised);
            Assert.Contains(Message(RroEventMessages.CheckTapeEnds, EventType.Void), raised);
            Assert.Contains(Message(RroEventMessages.DisplayNotConnected, EventType.Void), raised);
        }

        [Fact]
        public void LaterCallsReportOnlyChanges()
        {
            Analyze(0x21, "0000");

            // Byte 0 = 0x08 sets the display flag. Sending the same status again raises nothing,
            // and clearing it gives Void.
            Analyze(0x21, "0000", 0x08);
            Assert.Equal(new[] { Message(RroEventMessages.DisplayNotConnected, EventType.Info) }, raised);

            Analyze(0x21, "0000", 0x08);
            Assert.Null(raised);

            Analyze(0x21, "0000");
            Assert.Equal(new[] { Message(RroEventMessages.DisplayNotConnected, EventType.Void) }, raised);
        }

        [Fact]
        public void BothPaperFlagsChangingInOneCallAreBothReported()
        {
            Analyze(0x21, "0000");

            // 0x05 sets both paper flags at once, and both changes arrive in one event, in this
            // order.
            Analyze(0x21, "0000", 0, 0x05);
            Assert.Equal(new[] { Message(RroEventMessages.CheckTapeEnded, EventType.Info), Message(RroEventMessages.CheckTapeEnds, EventType.Info) }, raised);

            Analyze(0x21, "0000");
            Assert.Equal(new[] { Message(RroEventMessages.CheckTapeEnded, EventType.Void), Message(RroEventMessages.CheckTapeEnds, EventType.Void) }, raised);
        }

        [Fact]
        public void SecurityModuleErrorComesFromByteThreeBitZero()
        {
            Analyze(0x21, "0000");

            Analyze(0x21, "0000", 0, 0, 0, 0x01);
            Assert.Equal(new[] { Message(RroEventMessages.SecurityModuleError, EventType.Info) }, raised);
        }

        /// <summary>
        /// Each row gives the document state sent in status byte 2, the command, the reply's error
        /// code and the expected repeat value. For example, a sale (0x64) answered with state 1
        /// expects 1, and with state 2 expects 0. A close (0x65) in state 0 expects 1 only when it
        /// is refused with 000B.
        /// </summary>
        [Theory]
        [InlineData(1, 0x63, "0000", 0)]
        [InlineData(1, 0x63, "000B", 1)]
        [InlineData(1, 0x64, "0000", 1)]
        [InlineData(2, 0x64, "0000", 0)]
        [InlineData(2, 0x6D, "0000", 1)]
        [InlineData(3, 0x6D, "0000", 0)]
        [InlineData(3, 0x67, "0000", 1)]
        [InlineData(4, 0x67, "0000", 0)]
        [InlineData(4, 0x78, "0000", 0)]
        [InlineData(4, 0x78, "000B", 1)]
        [InlineData(4, 0x6D, "0000", 1)]
        [InlineData(0, 0x65, "000B", 1)]
        [InlineData(0, 0x65, "0000", 0)]
        [InlineData(0, 0x64, "000B", 0)]
        [InlineData(5, 0x64, "000B", 0)]
        public void RepeatFollowsTheDocumentState(byte state, byte command, string error, int repeat)
        {
            Assert.Equal(repeat, Analyze(command, error, 0, 0, state));
        }
    }
}
