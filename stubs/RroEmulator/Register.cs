// Stands in for the fiscal register (РРО) that LibRro drives; no register exists on these machines.
// It answers LibRro's frames on a pseudo-terminal, keeping just enough state that every answer
// follows from what was sent. Design: shared/register-stand-in.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using static System.FormattableString;

namespace RroEmulator
{
    /// <summary>
    /// Answers LibRro's request frames on a pseudo-terminal from state held in memory. Start opens
    /// the port and a background thread that gathers bytes, cuts out each frame whose length, end
    /// byte and checksum hold, and replies with an error code, data and six status bytes; frames
    /// that fail those checks get no reply. Commands move a document state through its steps, and
    /// each printed line uses up one line of the given paper until a print at zero is refused.
    /// Dispose stops the thread before it closes the port.
    /// </summary>
    public sealed class Register : IDisposable
    {
        sealed class Refusal : Exception
        {
            public readonly int Code;
            public Refusal(int code) { Code = code; }
        }

        sealed class Operator
        {
            public string Name, Password;
            public bool Sale;
        }

        sealed class Document
        {
            public int Number, Type;
            public DateTime Date;
            public List<string> Lines;
        }

        static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);

        readonly string path;
        readonly TextWriter output;
        readonly int paperStart;
        int paper;
        Pty pty;
        Thread thread;
        volatile bool running;

        int state;
        bool returnReceipt, coupon, shiftOpen;
        List<string> lines = new List<string>();
        decimal total, paid;
        decimal[] payments = new decimal[10];
        decimal drawer, collectedIn, collectedOut;
        decimal[,] dayIn = new decimal[2, 10], dayOut = new decimal[2, 10];
        readonly List<Document> archive = new List<Document>();
        int zReports;
        readonly Dictionary<int, string> articles = new Dictionary<int, string>();
        readonly Operator[] operators = new Operator[14];
        readonly string[] departments = { "Продукти", "Напої", "Хліб", "Молочні", "Овочі", "Побутові", "Канцтовари", "Послуги" };

        /// <param name="path">where the port is linked, e.g. /tmp/rro</param>
        /// <param name="paper">lines of paper left</param>
        /// <param name="output">the tape, display, buzzer and cut</param>
        public Register(string path, int paper = 100000, TextWriter output = null)
        {
            this.path = path;
            this.paper = paperStart = paper;
            this.output = TextWriter.Synchronized(output ?? Console.Out);
            operators[0] = new Operator { Name = "Касир Іваненко", Sale = true, Password = "000000" };
            operators[1] = new Operator { Name = "Касир Петренко", Sale = true, Password = "111111" };
            operators[3] = new Operator { Name = "Адміністратор", Sale = false, Password = "333333" };
        }

        public void Start()
        {
            pty = new Pty(path);
            running = true;
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public void Dispose()
        {
            running = false;
            thread?.Join();
            pty?.Dispose();
        }

        void Serve()
        {
            var received = new List<byte>();
            var buffer = new byte[4096];
            while (running)
            {
                int n = pty.Read(buffer);
                if (n == 0)
                {
                    Thread.Sleep(5);
                    continue;
                }
                received.AddRange(buffer.Take(n));
                // Request: 01 LEN SEQ CMD password ';' DATA 05 C1 C2 C3 C4 03, LEN - 32 + 6 bytes.
                while (true)
                {
                    int start = received.IndexOf(0x01);
                    if (start < 0) { received.Clear(); break; }
                    received.RemoveRange(0, start);
                    if (received.Count < 2) break;
                    int size = received[1] - 32 + 6;
                    if (size < 17) { received.RemoveAt(0); continue; }
                    if (received.Count < size) break;
                    byte[] frame = received.Take(size).ToArray();
                    received.RemoveRange(0, size);
                    if (frame[size - 1] == 0x03 && Checksum(frame, 1, size - 5).SequenceEqual(frame.Skip(size - 5).Take(4)))
                        pty.Write(Answer(frame));
                }
            }
        }

        /// <summary>
        /// 16-bit wrapping sum of the bytes, as four nibbles each plus 0x30, most significant first.
        /// </summary>
        static byte[] Checksum(byte[] bytes, int from, int to)
        {
            int sum = 0;
            for (int i = from; i < to; i++) sum += bytes[i];
            return new[] { 12, 8, 4, 0 }.Select(shift => (byte)(0x30 + ((sum >> shift) & 0xF))).ToArray();
        }

        byte[] Answer(byte[] frame)
        {
            string password = Cp1251.GetString(frame, 4, 6);
            string[] fields = Cp1251.GetString(frame, 11, frame.Length - 17).Split(';');
            int error = 0;
            string data;
            try
            {
                data = Execute(frame[3], password, fields);
            }
            catch (Refusal refusal)
            {
                error = refusal.Code;
                data = "";
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                error = 0x0004;
                data = "";
            }
            // Reply: 01 LEN SEQ CMD E1..E4 DATA 04 S0..S5 05 C1..C4 03.
            var reply = new List<byte> { 0x01, 0, frame[2], frame[3] };
            reply.AddRange(Encoding.ASCII.GetBytes(error.ToString("X4")));
            reply.AddRange(Cp1251.GetBytes(data));
            reply.Add(0x04);
            reply.AddRange(Status());
            reply.Add(0x05);
            reply[1] = (byte)(reply.Count - 1 + 32);
            reply.AddRange(Checksum(reply.ToArray(), 1, reply.Count));
            reply.Add(0x03);
            return reply.ToArray();
        }

        byte[] Status()
        {
            return new byte[]
            {
                0x80,
                (byte)(0x80 | (paper * 10 <= paperStart ? 0x01 : 0) | (paper == 0 ? 0x04 : 0)),
                (byte)(0x80 | state | (returnReceipt ? 0x40 : 0)),
                0x80,
                0x80 | 0x01 | 0x02 | 0x10 | 0x20,
                (byte)(0x80 | (shiftOpen ? 0x10 : 0)),
            };
        }

        static Refusal Refuse(int code) => new Refusal(code);

        static decimal Amount(string field) => decimal.Parse(field, NumberStyles.Number, CultureInfo.InvariantCulture);

        static string Money(decimal sum) => sum.ToString("0.00", CultureInfo.InvariantCulture);

        void Print(string line)
        {
            if (paper == 0) throw Refuse(0x0101);
            output.WriteLine(line);
            lines.Add(line);
            paper--;
        }

        void Archive(int type)
        {
            archive.Add(new Document { Number = archive.Count + 1, Type = type, Date = DateTime.Now, Lines = lines });
            lines = new List<string>();
        }

        string Execute(byte command, string password, string[] f)
        {
            switch (command)
            {
                case 0x21:
                    return Invariant($";{DateTime.Now:ddMMyy};{DateTime.Now:HHmm};");
                case 0x81:
                    output.WriteLine("DISPLAY: " + f[2]);
                    return "";
                case 0x82:
                    output.WriteLine("BEEP " + f[0]);
                    return "";
                case 0x86:
                    output.WriteLine("---------- CUT ----------");
                    return "";
                case 0x60:
                case 0xC8:
                    if (state != 0) throw Refuse(0x000B);
                    lines = new List<string>();
                    Print("НЕФІСКАЛЬНИЙ ЧЕК");
                    state = 5;
                    coupon = command == 0xC8;
                    return "";
                case 0xCA:
                    if (!coupon) throw Refuse(0x000B);
                    return "";
                case 0x61:
                    if (state < 1 || state > 5) throw Refuse(0x000B);
                    Print(f[0]);
                    return "";
                case 0x63:
                    return OpenFiscalReceipt(password, f);
                case 0x24:
                    articles[int.Parse(f[0])] = f[1];
                    return "";
                case 0x64:
                    return SellItem(f);
                case 0x6D:
                    if (state != 2 && state != 3) throw Refuse(0x000B);
                    Print("СУМА " + Money(total));
                    state = 3;
                    return "";
                case 0x67:
                case 0x78:
                    return Pay(command, f);
                case 0x65:
                    return CloseReceipt();
                case 0x6B:
                    if (state < 1 || state > 4) throw Refuse(0x060B);
                    state = 0;
                    returnReceipt = false;
                    return "";
                case 0x30:
                    {
                        var op = operators[int.Parse(f[0])] ?? throw Refuse(0x020A);
                        return $";{(op.Sale ? 1 : 0)};{op.Name};";
                    }
                case 0x33:
                    {
                        int n = int.Parse(f[0]);
                        if (n < 1 || n > departments.Length) throw Refuse(0x020A);
                        return $";{departments[n - 1]};";
                    }
                case 0xA1:
                    return Report(f[0] == "0");
                case 0xA2:
                    return PeriodicReport(f);
                case 0x6E:
                    {
                        bool takeOut = f[0] == "1";
                        decimal sum = Amount(f[1]);
                        if (takeOut && sum > drawer) throw Refuse(0x080B);
                        drawer += takeOut ? -sum : sum;
                        if (takeOut) collectedOut += sum; else collectedIn += sum;
                        return $";{Money(drawer)};";
                    }
                case 0xE2:
                    if (f[0] != "5") throw Refuse(0x0004);
                    return $";{zReports};";
                case 0xE0:
                    {
                        if (f[0] == "3") return $";{Money(collectedOut)};{Money(collectedIn)};";
                        if (f[0] != "4") throw Refuse(0x0004);
                        int type = int.Parse(f[1]), form = int.Parse(f[2]);
                        return $";{Money(dayOut[type, form])};{Money(dayIn[type, form])};";
                    }
                case 0xA5:
                    {
                        int from = int.Parse(f[0]), to = int.Parse(f[1]);
                        var copies = archive.Where(d => d.Number >= from && d.Number <= to).ToList();
                        if (copies.Count == 0) throw Refuse(0x070B);
                        foreach (var doc in copies)
                        {
                            Print("КОПІЯ");
                            doc.Lines.ForEach(Print);
                        }
                        return "";
                    }
                case 0xA7:
                    {
                        int type = int.Parse(f[0]), number = int.Parse(f[1]), offset = int.Parse(f[2]);
                        var doc = archive.FirstOrDefault(d => d.Number == number && d.Type == type);
                        if (doc == null || offset < 0 || offset >= doc.Lines.Count) throw Refuse(0x070B);
                        return $";{doc.Lines.Count - 1 - offset};{doc.Lines[offset]}\n;";
                    }
                default:
                    throw Refuse(0x0002);
            }
        }

        string OpenFiscalReceipt(string password, string[] f)
        {
            if (state != 0) throw Refuse(0x000B);
            var op = operators[int.Parse(f[0])] ?? throw Refuse(0x020A);
            if (password != op.Password) throw Refuse(0x0006);
            bool ret = f[2] == "1";
            lines = new List<string>();
            Print($"{(ret ? "ЧЕК ПОВЕРНЕННЯ" : "ФІСКАЛЬНИЙ ЧЕК")} №{archive.Count + 1} каса {f[1]} {op.Name}");
            returnReceipt = ret;
            shiftOpen = true;
            total = paid = 0;
            payments = new decimal[10];
            state = 1;
            return "";
        }

        string SellItem(string[] f)
        {
            if (state != 1 && state != 2) throw Refuse(0x000B);
            if (!articles.TryGetValue(int.Parse(f[0]), out string name)) throw Refuse(0x020A);
            decimal quantity = Amount(f[1]), price = Amount(f[2]), sum = Math.Round(quantity * price, 2);
            Print(Invariant($"{name} {quantity:0.000} x {price:0.00} = {sum:0.00}"));
            total += sum;
            state = 2;
            return "";
        }

        string Pay(byte command, string[] f)
        {
            if (state != 2 && state != 3) throw Refuse(0x000B);
            int form = int.Parse(f[0]);
            decimal sum = Amount(f[1]);
            if (command == 0x78) Print("RRN " + f[2]);
            payments[form] += sum;
            paid += sum;
            state = 3;
            if (paid >= total)
            {
                Print("РЕШТА " + Money(paid - total));
                state = 4;
            }
            return "";
        }

        string CloseReceipt()
        {
            if (state == 5)
            {
                state = 0;
                coupon = false;
                return "";
            }
            if (state != 4) throw Refuse(0x000B);
            // A sale takes the payments in and gives the change out; a return the other way round.
            int type = returnReceipt ? 1 : 0;
            var (taken, given) = returnReceipt ? (dayOut, dayIn) : (dayIn, dayOut);
            decimal change = paid - total;
            for (int form = 0; form < payments.Length; form++)
                taken[type, form] += payments[form];
            given[type, 0] += change;
            drawer += (returnReceipt ? -1 : 1) * (payments[0] - change);
            Archive(0);
            state = 0;
            returnReceipt = false;
            return "";
        }

        string Report(bool z)
        {
            if (state != 0) throw Refuse(0x000B);
            lines = new List<string>();
            Print(z ? $"Z-ЗВІТ №{archive.Count + 1}" : "X-ЗВІТ");
            for (int type = 0; type < 2; type++)
                for (int form = 0; form < 10; form++)
                    if (dayIn[type, form] != 0 || dayOut[type, form] != 0)
                        Print($"{(type == 0 ? "ПРОДАЖ" : "ПОВЕРНЕННЯ")} форма {form}: прийнято {Money(dayIn[type, form])} видано {Money(dayOut[type, form])}");
            Print($"ВНЕСЕНО {Money(collectedIn)} ВИЛУЧЕНО {Money(collectedOut)}");
            if (z)
            {
                Archive(1);
                dayIn = new decimal[2, 10];
                dayOut = new decimal[2, 10];
                collectedIn = collectedOut = 0;
                zReports++;
                shiftOpen = false;
            }
            return "";
        }

        string PeriodicReport(string[] f)
        {
            DateTime from = DateTime.ParseExact(f[0], "ddMMyy", CultureInfo.InvariantCulture);
            DateTime to = DateTime.ParseExact(f[1], "ddMMyy", CultureInfo.InvariantCulture);
            var reports = archive.Where(d => d.Type == 1 && d.Date.Date >= from && d.Date.Date <= to).ToList();
            Print($"ПЕРІОДИЧНИЙ ЗВІТ {from:dd.MM.yyyy} - {to:dd.MM.yyyy}");
            foreach (var report in reports)
                (f[2] == "1" ? report.Lines : report.Lines.Take(1).ToList()).ForEach(Print);
            return "";
        }
    }
}
