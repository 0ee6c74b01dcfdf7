using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LibRro.models;
using RroEmulator;
using Xunit;

namespace LibRro.Tests
{
    /// <summary>
    /// Connect sets the process-wide variable that SerialHelper reads the port from. Tests in this
    /// collection therefore run one at a time, so each commander reaches its own register.
    /// </summary>
    [CollectionDefinition("register", DisableParallelization = true)]
    public class RegisterCollection { }

    /// <summary>
    /// Each job of RroCommander against the register stand-in, started on a port of the test's own.
    /// </summary>
    [Collection("register")]
    public class RroCommanderTests : IDisposable
    {
        const string Header = "НЕФІСКАЛЬНИЙ ЧЕК";
        readonly StringWriter tape = new StringWriter();
        Register register;
        RroCommander rro;

        /// <summary>
        /// Each test gets a unique link path. The register must be listening before RroCommander is
        /// built, because construction already fails when no port is found.
        /// </summary>
        RroCommander Connect(int paper = 100000)
        {
            string path = Path.Combine(Path.GetTempPath(), "rro-" + Guid.NewGuid().ToString("N"));
            register = new Register(path, paper, tape);
            register.Start();
            Environment.SetEnvironmentVariable("VID_0483_PID_5740", path);
            return rro = new RroCommander();
        }

        public void Dispose()
        {
            rro?.Close();
            register?.Dispose();
        }

        /// <summary>
        /// Every written line ends with a newline, so the split leaves one empty last entry, which
        /// is dropped here; an empty tape gives no lines.
        /// </summary>
        string[] Tape() => tape.ToString().Split(Environment.NewLine).SkipLast(1).ToArray();

        static long Refused(Action call) => Assert.Throws<RroException>(call).ErrorCode;

        /// <summary>
        /// Leaves a sale receipt in document state 2 with a total of 2 × 12.50 = 25.00.
        /// </summary>
        void OpenBreadReceipt(int returnReceipt = 0)
        {
            rro.AddArticul(1, "Хліб", 1, 3, "", "шт");
            rro.OpenFiscalReceipt(0, 1, returnReceipt);
            rro.SellItem(1, 2, 12.50m);
        }

        void SellBread(decimal pay, int returnReceipt = 0)
        {
            OpenBreadReceipt(returnReceipt);
            rro.Total(0, pay);
            rro.CloseFiscalReceipt();
        }

        [Fact]
        public void NoPortMeansNoDevice()
        {
            Environment.SetEnvironmentVariable("VID_0483_PID_5740", null);
            Assert.Equal("Пристрій не знайдено.", Assert.Throws<Exception>(() => new RroCommander()).Message);
        }

        [Fact]
        public void DateAndTimeAreTheRegistersClock()
        {
            Connect();
            var before = DateTime.Now;
            var time = rro.GetDateTime();
            // The register sends only the date and minute, so the result is truncated. The lower
            // bound is the start time rounded down to its minute: 10:42:37 gives 10:42:00.
            Assert.InRange(time, before.AddTicks(-(before.Ticks % TimeSpan.TicksPerMinute)), DateTime.Now);
        }

        [Fact]
        public void DisplaySoundAndCut()
        {
            Connect();
            rro.DisplayText("Дуже довгий текст для дисплея", 0);
            rro.DisplayText("Ціна", 1);
            rro.DoSound(2);
            rro.Cut();
            // Both texts reach the display as 20 characters: the long one cut and the short one
            // padded with spaces.
            Assert.Equal(new[] { "DISPLAY: Дуже довгий текст д ", "DISPLAY: Ціна                ", "BEEP 2", "---------- CUT ----------" }, Tape());
        }

        [Fact]
        public void LongTextIsPrintedInPiecesOf74()
        {
            Connect();
            string text = string.Concat(Enumerable.Range(0, 160).Select(i => (char)('a' + i % 26)));
            rro.OpenNonFiscalReceipt();
            rro.PrintText(text);
            rro.CloseFiscalReceipt();
            // 160 letters, a to z repeating, come out as pieces of 74, 74 and 12.
            Assert.Equal(new[] { Header, text[..74], text[74..148], text[148..] }, Tape());
            Assert.Equal(0, rro.GetСheckState());
        }

        [Fact]
        public void PrintNewTextStartsADocumentAtAMarkerFromTheFourthLine()
        {
            Connect();
            rro.PrintNewText(new[] { "a", "Ощадбанк b", "c", "Ощадбанк d", "e" });
            // A marker line starts a new document only from index 3 on. 'Ощадбанк b' at index 1
            // stays in the first document, and 'Ощадбанк d' at index 3 opens the second.
            Assert.Equal(new[] { Header, "a", "Ощадбанк b", "c", Header, "Ощадбанк d", "e" }, Tape());
        }

        [Fact]
        public void PrintNewTextClosesAnOpenDocumentAndPrintsEachLineOnce()
        {
            Connect();
            rro.OpenNonFiscalReceipt();
            rro.PrintNewText(new[] { "x", "y" });
            Assert.Equal(new[] { Header, Header, "x", "y" }, Tape());
            Assert.Equal(0, rro.GetСheckState());
        }

        [Fact]
        public void PrintLinesSkipsDashedLinesAndRecoversFromAnOpenDocument()
        {
            Connect();
            rro.OpenNonFiscalReceipt();
            rro.PrintLines(new[] { "one", "--- skipped", "two" });
            // The dashed line never reaches the tape.
            Assert.Equal(new[] { Header, Header, "one", "two" }, Tape());
        }

        [Fact]
        public void CouponPrintsItsLines()
        {
            Connect();
            rro.PrintCoupon(new[] { "Купон", "Знижка 5%" });
            Assert.Equal(new[] { Header, "Купон", "Знижка 5%" }, Tape());
            Assert.Equal(0, rro.GetСheckState());
        }

        [Fact]
        public void CashAndCardReceipts()
        {
            Connect();
            rro.AddArticul(1, "Хліб", 1, 3, "", "шт");
            rro.AddArticul(2, "Молоко", 1, 4, "", "шт");
            rro.OpenFiscalReceipt(0, 1, 0);
            rro.SellItem(1, 2, 12.50m);
            rro.SellItem(2, 1, 30m);
            rro.PrintTotal();
            rro.Total(0, 60m);
            rro.CloseFiscalReceipt();
            rro.OpenFiscalReceipt(0, 1, 0);
            rro.SellItem(2, 1.5m, 30m);
            rro.TotalPan(1, 45m, "412345678901");
            rro.CloseFiscalReceipt();
            // The first receipt totals 25.00 + 30.00 = 55.00, and paying 60 leaves 5.00 change.
            // The second is 1.5 × 30 = 45.00, paid exactly by card form 1, so the RRN line comes
            // before 0.00 change; it is number 2 because receipt 1 is archived.
            Assert.Equal(new[]
            {
                "ФІСКАЛЬНИЙ ЧЕК №1 каса 1 Касир Іваненко", "Хліб 2.000 x 12.50 = 25.00", "Молоко 1.000 x 30.00 = 30.00", "СУМА 55.00", "РЕШТА 5.00",
                "ФІСКАЛЬНИЙ ЧЕК №2 каса 1 Касир Іваненко", "Молоко 1.500 x 30.00 = 45.00", "RRN 412345678901", "РЕШТА 0.00",
            }, Tape());
        }

        [Fact]
        public void SellingOutsideAReceiptOrAnUnknownArticleIsRefused()
        {
            Connect();
            // 000B comes before any receipt is open; 020A comes once one is open but article 9 was
            // never added.
            var noReceipt = Assert.Throws<RroException>(() => rro.SellItem(9, 1, 1));
            Assert.Equal(0x000B, noReceipt.ErrorCode);
            Assert.StartsWith("Неверное состояние документа", noReceipt.Message);

            rro.OpenFiscalReceipt(0, 1, 0);
            var unknown = Assert.Throws<RroException>(() => rro.SellItem(9, 1, 1));
            Assert.Equal(0x020A, unknown.ErrorCode);
            Assert.Equal("Артикул/Кассир/.. с данным кодом не найден", unknown.Message);
        }

        [Fact]
        public void ReceiptsOpenOnlyWithTheOperatorsOwnPassword()
        {
            Connect();
            rro.SetOperatorPassword("111111");
            rro.OpenFiscalReceipt(1, 2, 0);
            Assert.Equal("ФІСКАЛЬНИЙ ЧЕК №1 каса 2 Касир Петренко", Tape().Single());
            rro.OperationCancel();

            rro.SetOperatorPassword("222222");
            Assert.Equal(0x0006, Refused(() => rro.OpenFiscalReceipt(1, 2, 0)));
        }

        [Fact]
        public void CancelDropsTheOpenReceipt()
        {
            Connect();
            OpenBreadReceipt();
            rro.OperationCancel();
            Assert.Equal(0, rro.GetСheckState());
            Assert.Equal(0x060B, Refused(() => rro.OperationCancel()));
        }

        [Fact]
        public void OperatorsKeepTheirSlotAndUnprogrammedDepartmentsAreSkipped()
        {
            Connect();
            var operators = rro.GetOperators();
            // Slot 2 holds no operator and is left out, while the others keep their slot numbers
            // as Index.
            Assert.Equal(new[] { 0, 1, 3 }, operators.Select(o => o.Index));
            Assert.Equal(new[] { "Касир Іваненко", "Касир Петренко", "Адміністратор" }, operators.Select(o => o.Name));
            Assert.Equal(new[] { true, true, false }, operators.Select(o => o.Sale));
            Assert.Equal(new[] { "Продукти", "Напої", "Хліб", "Молочні", "Овочі", "Побутові", "Канцтовари", "Послуги" }, rro.GetDepartments());
        }

        [Fact]
        public void ZReportClearsTheDayAndIsCounted()
        {
            Connect();
            // The sale records 30 taken in and 5 change given out for form 0. The X-report (1)
            // keeps these sums and leaves the Z count at 0; the Z-report (0) counts one and clears
            // them.
            SellBread(30m);
            rro.DoZXReport(1);
            Assert.Equal(0, rro.GetDayCount());
            Assert.Equal(30m, rro.GetMoneyInfo(0, true));

            rro.DoZXReport(0);
            Assert.Equal(1, rro.GetDayCount());
            Assert.Equal(0m, rro.GetMoneyInfo(0, true));

            rro.DoPeriodicReport(DateTime.Today, DateTime.Today, 1);
            string[] day = { "ПРОДАЖ форма 0: прийнято 30.00 видано 5.00", "ВНЕСЕНО 0.00 ВИЛУЧЕНО 0.00" };
            // The receipt fills the first three tape lines. The Z-report is number 2 because
            // receipt 1 is archived.
            Assert.Equal(new[] { "X-ЗВІТ" }.Concat(day).Concat(new[] { "Z-ЗВІТ №2" }).Concat(day), Tape().Skip(3).Take(6));
            Assert.Equal($"ПЕРІОДИЧНИЙ ЗВІТ {DateTime.Today:dd.MM.yyyy} - {DateTime.Today:dd.MM.yyyy}", Tape()[9]);
            // With last argument 1, each of today's Z-reports is reprinted in full.
            Assert.Equal(new[] { "Z-ЗВІТ №2" }.Concat(day), Tape().Skip(10));
        }

        [Fact]
        public void CashInOutCollectionsAndDayMoney()
        {
            Connect();
            // Putting in 100 and taking out 30 leaves 70. Taking out 1000 gets 080B. Collections
            // come back as (taken out, put in).
            Assert.Equal(100m, rro.EnterSum(0, 100m));
            Assert.Equal(70m, rro.EnterSum(1, 30m));
            Assert.Equal(0x080B, Refused(() => rro.EnterSum(1, 1000m)));
            Assert.Equal((30m, 100m), rro.GetCollectionInfo());

            SellBread(30m);
            SellBread(25m, returnReceipt: 1);
            // The return pays out its 25 as type 1. The drawer gains 30 - 5 from the sale and
            // loses 25, so it is back at 70.
            Assert.Equal(30m, rro.GetMoneyInfo(0, true));
            Assert.Equal(5m, rro.GetMoneyInfo(0, false));
            Assert.Equal(25m, rro.GetMoneyInfo(1, false));
            Assert.Equal(70m, rro.EnterSum());
        }

        [Fact]
        public void CopiesAndContentOfAClosedReceipt()
        {
            Connect();
            SellBread(30m);
            string[] receipt = Tape();
            // Both calls print receipt 1 again after a КОПІЯ line, and document 5, which does not
            // exist, gets 070B.
            rro.MakeCopyByNum(1, 1);
            rro.GetDigitalZReport(1, 1);
            Assert.Equal(receipt.Concat(new[] { "КОПІЯ" }).Concat(receipt).Concat(new[] { "КОПІЯ" }).Concat(receipt), Tape());
            Assert.Equal(0x070B, Refused(() => rro.MakeCopyByNum(5, 5)));
            Assert.Equal(string.Concat(receipt.Select(line => line + "\n")), rro.GetBillContent(0, 1));
        }

        [Fact]
        public void StatusFollowsTheReceipt()
        {
            Connect();
            OpenBreadReceipt();
            // Status byte 2 carries the document state: 2 after the sale, 4 once payment covers
            // the total, 0 after the close. Opening the receipt also marked the shift open.
            Assert.Equal(2, rro.GetСheckState());
            Assert.True(rro.GetState(2, 1));
            Assert.Equal(DocumentState.TradeOperationDone, new RroDetails(rro.GetStatus()).DocumentState);

            rro.Total(0, 30m);
            Assert.Equal(DocumentState.Commit, new RroDetails(rro.GetStatus()).DocumentState);
            rro.CloseFiscalReceipt();
            var details = new RroDetails(rro.GetStatus());
            Assert.Equal(DocumentState.DocumentClosed, details.DocumentState);
            Assert.True(details.SessionOpened);
            Assert.False(rro.GetState(2, 1));
        }

        [Fact]
        public void RunningOutOfPaperIsReported()
        {
            // There are ten lines of paper. The low flag is set when one line is left (1 × 10 <=
            // 10), and the ended flag at zero. The header and eight texts leave one line and the
            // ninth text leaves none, so the two messages come in that order and the next print
            // gets 0101.
            Connect(paper: 10);
            var reported = new List<string>();
            rro._device.manager.CheckTapeEnds += messages =>
                reported.AddRange(messages.Where(m => m.Item2 == EventType.Info).Select(m => m.Item1));
            rro.OpenNonFiscalReceipt();
            for (int i = 0; i < 9; i++)
                rro.PrintText("line " + i);
            Assert.Equal(new[] { RroEventMessages.CheckTapeEnds, RroEventMessages.CheckTapeEnded }, reported);
            Assert.Equal(0x0101, Refused(() => rro.PrintText("no paper")));
        }

        [Fact]
        public void EveryExchangeIsLogged()
        {
            Connect();
            // Only the text added after the starting lengths is checked, which keeps earlier runs
            // out. DoSound is command 0x82, which is 130 in the JSON.
            string logs = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\WinTerminal\\Logs\\";
            string day = DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            string Read(string folder) => File.Exists(logs + folder + "\\" + day) ? File.ReadAllText(logs + folder + "\\" + day, Encoding.GetEncoding(1251)) : "";
            int requests = Read("RroReqResLog").Length, states = Read("RroStateLog").Length;

            rro.DoSound(3);

            string[] exchange = Read("RroReqResLog")[requests..].Split("\r\n");
            Assert.Contains("\"Command\":130", exchange[0]);
            Assert.Contains("{\"Length\":", exchange[1]);
            Assert.Contains("\"DocumentState\":0", Read("RroStateLog")[states..]);
        }
    }
}
