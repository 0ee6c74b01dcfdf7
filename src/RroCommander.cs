/*
 * Drives a fiscal register through one RroDevice: each operation loads the shared _request with
 * the operator password, a command code and semicolon-separated text data, then calls
 * _device.Send, which blocks until a reply arrives and throws on a device error or timeout. Query
 * methods split the reply text on ';' and parse the fields they need. Receipt printing follows the
 * order: open a document, print lines, close the document. Many operations also set waitTimes,
 * which makes the next few GetDateTime calls answer from the local clock instead of the device.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using EasySoft.Services.Loggers;

namespace LibRro
{ 
    /// <summary>
    /// РРО класс для работы с РРО
    /// </summary>
    public class RroCommander
    {
        /// <summary>
        /// Built in the constructor; RroDevice's constructor throws when no matching serial port is
        /// found, so a RroCommander cannot be created without a device present. The port itself is
        /// opened on the first Send.
        /// </summary>
        public RroDevice _device = null;
        /// <summary>
        /// One request object is reused for every call; each method sets the password, command and
        /// data again before sending, so nothing from the previous request carries over.
        /// </summary>
        RequestCommand _request = new RequestCommand();
        /// <summary>
        /// _pwd goes with every request. SetOperatorPassword sets it.
        /// </summary>
        string _pwd = "000000";
        /// <summary>
        /// Number of upcoming GetDateTime calls that return the local clock without querying the
        /// device; operations set it to 3 or 10, and each such GetDateTime call takes one off.
        /// </summary>
        public int waitTimes = 0;
        /// <summary>
        /// Milliseconds taken by each PrintText request in the last PrintNewText call; cleared at
        /// the start of that method.
        /// </summary>
        List<long> mean = new List<long>();
        public RroCommander()
        {
            _device = new RroDevice();
        }

        /// <summary>
        /// The finalizer closes the device's serial port; Close skips the call when _device is
        /// null.
        /// </summary>
        ~RroCommander()
        {
            Close();
        }

        public void Close()
        {
            _device?.Close();
        }
        /// <summary>
        /// Получить данные статуса
        /// </summary>
        public RroState GetStatus()
        {
            // The status comes from the last reply the device parsed; it is null until a first
            // request has been answered.
            return _device.GetStatus();
        }
        /// <summary>
        /// Состояние чека
        /// </summary>
        public int GetСheckState()
        {
            return _device.GetStatus().GetСheckState();
        }
        /// <summary>
        /// Проверить состояние РРО
        /// </summary>
        public bool GetState(int Section, int Bit)
        {
            return _device.GetState(Section, Bit);
        }
        /// <summary>
        /// Установка пароля
        /// </summary>
        public void SetOperatorPassword(string Password)
        {
            // Only the length is checked: the password must be exactly six characters, and it
            // replaces the default for all later requests.
            if (Password.Length != 6)
            {
                Logger.FileWrite("RroCommander::SetOperatorPassword Wrong password");
                throw new Exception("Wrong password");
            }
            _pwd = Password;
        }
        /// <summary>
        /// Даты и время
        /// </summary>
        public DateTime GetDateTime()
        {
            // While waitTimes is positive the device is not asked; for example, after
            // OpenFiscalReceipt sets it to 10, the next ten calls return DateTime.Now and the
            // eleventh sends the request.
            if (waitTimes > 0)
            {
                waitTimes--;
                return DateTime.Now;
            }
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.GetDateTime;
            _request.Data = new byte[0];
            var response = _device.Send(_request).GetData();
            // The reply must be a semicolon, six digits of day, month and two-digit year, a
            // semicolon, four digits of hour and minute, and a closing semicolon; any other layout
            // makes ParseExact throw FormatException.
            return DateTime.ParseExact(response, ";ddMMyy;HHmm;", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Вывод информации на дисплей РРО
        /// </summary>
        public void DisplayText(string Text, int Options)
        {
            Text = Text.Replace("\r", "");
            // Carriage returns are dropped, then the text is padded with spaces and cut to exactly
            // 19 characters; for example, "Hello" becomes "Hello" followed by 14 spaces.
            var txt = Text.PadRight(19);
            if (txt.Length > 19)
                txt = txt.Substring(0, 19);

            // With Options 1 the data becomes "1;0;" plus the 19 characters plus " ;".
            string Data = Options + ";0;" + txt + " ;";
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.DisplayText;
            _request.SetData(Data);
            _device.Send(_request);
        }
        /// <summary>
        /// Вызов звукового сигнала зуммера
        /// </summary>
        public void DoSound(int Options)
        {
            var Data = string.Format("{0};", Options);
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.DoSound;
            _request.SetData(Data);
            _device.Send(_request);
        }

        public void OpenNonFiscalReceipt()
        {
            // Opening a document sets waitTimes to 10, so the next ten GetDateTime calls answer
            // from the local clock.
            waitTimes = 10;
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.OpenNonFiscalReceipt;
            _request.Data = new byte[0];
            _device.Send(_request);
        }

        public void OpenFiscalReceipt(int numOperator, int numCassa, int retreceipt)
        {
            waitTimes = 10;
            // Three integer fields; operator 1, register 2 and retreceipt 0 give "1;2;0;".
            string txt = string.Format("{0};{1};{2};", numOperator, numCassa, retreceipt);
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.OpenFiscalReceipt;
            _request.SetData(txt);
            _device.Send(_request);
        }

        public void PrintText(string Text)
        {
            waitTimes = 3;
            Text = Text.Replace("\r", "");
            // Text is sent in chunks of at most 74 characters, one PrintText request each. A
            // 160-character text goes out as 74, 74 and 12 characters, with the last chunk
            // shortened once i plus 74 passes the end. An empty text sends nothing.
            int num = 74;
            int count = Text.Length;
            for (int i = 0; i < count; i += num)
            {
                if (num + i > Text.Length)
                    num = Text.Length - i;
                string textPart = Text.Substring(i, num);
                _request.SetPassword(_pwd);
                _request.Command = RroCommands.PrintText;
                _request.SetData(textPart + ";");
                _device.Send(_request);
                // waitTimes is set back to 3 after every chunk, so GetDateTime stays off the
                // device until three calls after the last chunk.
                waitTimes = 3;
            }
        }

        public void PrintNewText(string[] Text)
        {
            waitTimes = 3;
            mean.Clear();
            // If opening fails, an open document is closed and the method is called again with the
            // same lines, which prints them.
            try
            {
                _request.SetPassword(_pwd);
                _request.Command = RroCommands.OpenNonFiscalReceipt;
                _request.SetData("");
                _device.Send(_request);
            }
            catch (Exception)
            {
                _request.SetPassword(_pwd);
                _request.Command = RroCommands.CloseFiscalReceipt;
                _request.SetData(";");
                _device.Send(_request);
                PrintNewText(Text);
                return;
            }
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            for (int i = 0; i < Text.Length; i++)
            {

                // From the fourth line on (i > 2), a line containing either marker text closes the
                // current document and opens a new non-fiscal one, so that line starts a separate
                // document. The first three lines never split.
                if (i > 2 && (Text[i].Contains("Ощадбанк") || Text[i].Contains("Контрактовий дім")))
                {
                    _request.SetPassword(_pwd);
                    _request.Command = RroCommands.CloseFiscalReceipt;
                    _request.SetData(";");
                    _device.Send(_request);

                    _request.SetPassword(_pwd);
                    _request.Command = RroCommands.OpenNonFiscalReceipt;
                    _request.SetData("");
                    _device.Send(_request);
                }
                // Each line's PrintText send is timed on its own, and the milliseconds are
                // appended to mean.
                sw.Restart();
                _request.SetPassword(_pwd);
                _request.Command = RroCommands.PrintText;
                // Lines are sent whole with ';' appended, unlike PrintText, which splits them at
                // 74 characters.
                _request.SetData(Text[i] + ";");
                _device.Send(_request);
                sw.Stop();
                mean.Add(sw.ElapsedMilliseconds);
                waitTimes = 3;
            }
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.CloseFiscalReceipt;
            _request.SetData(";");
            _device.Send(_request);
        }

        public void PrintLines(string[] text)
        {
            // An opening failure is handled as in PrintNewText: a close request is sent and the
            // method starts over with the same lines.
            try
            {
                _request.SetPassword(_pwd);
                _request.Command = RroCommands.OpenNonFiscalReceipt;
                _request.SetData("");
                _device.Send(_request);
            }
            catch (Exception)
            {
                _request.SetPassword(_pwd);
                _request.Command = RroCommands.CloseFiscalReceipt;
                _request.SetData(";");
                _device.Send(_request);
                PrintLines(text);
                return;
            }
            foreach (var line in text)
            {
                // Lines starting with "---" are skipped; each other line goes through PrintText,
                // so it is split at 74 characters and resets waitTimes to 3.
                if (!line.StartsWith("---"))
                    PrintText(line);
            }
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.CloseFiscalReceipt;
            _request.SetData(";");
            _device.Send(_request);
        }

        public void PrintCoupon(string[] Text)
        {
            // Starts with two raw command codes, 200 and then 202, each with data "3;", where
            // PrintNewText opens a non-fiscal document. The lines and the splitting on marker
            // texts then follow as in PrintNewText, without timing or waitTimes.
            _request.SetPassword(_pwd);
            _request.Command = 200;
            _request.SetData("3;");
            _device.Send(_request);

            _request.SetPassword(_pwd);
            _request.Command = 202;
            _request.SetData("3;");
            _device.Send(_request);

            for (int i = 0; i < Text.Length; i++)
            {

                if (i > 2 && (Text[i].Contains("Ощадбанк") || Text[i].Contains("Контрактовий дім")))
                {
                    _request.SetPassword(_pwd);
                    _request.Command = RroCommands.CloseFiscalReceipt;
                    _request.SetData(";");
                    _device.Send(_request);

                    _request.SetPassword(_pwd);
                    _request.Command = RroCommands.OpenNonFiscalReceipt;
                    _request.SetData("");
                    _device.Send(_request);
                }
                _request.SetPassword(_pwd);
                _request.Command = RroCommands.PrintText;
                _request.SetData(Text[i] + ";");
                _device.Send(_request);
            }
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.CloseFiscalReceipt;
            _request.SetData(";");
            _device.Send(_request);
        }

        public void CloseFiscalReceipt(int Display = 1)
        {
            waitTimes = 3;
            string txt = string.Format("{0};", Display);
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.CloseFiscalReceipt;
            _request.SetData(txt);
            _device.Send(_request);
        }

        public void AddArticul(int Number, string Name, int Tax, int Department, string Modifier, string Unit)
        {
            waitTimes = 3;
            // Six fields in parameter order, each followed by ';'; the strings are inserted
            // unchanged.
            string txt = string.Format("{0};{1};{2};{3};{4};{5};", Number, Name, Tax, Department, Modifier, Unit);
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.AddArticul;
            _request.SetData(txt);
            _device.Send(_request);
        }

        public void SellItem(int Code, decimal Amount, decimal Price)
        {
            waitTimes = 3;
            // Amount is written with three decimals and Price with two, both with a dot under
            // invariant culture; Code 12, Amount 1.5 and Price 20 give "12;1.500;20.00;".
            string txt = string.Format("{0};{1};{2};", Code, Amount.ToString("#0.000", CultureInfo.InvariantCulture), Price.ToString("#0.00", CultureInfo.InvariantCulture));
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.SellItem;
            _request.SetData(txt);
            _device.Send(_request);
        }

        public void PrintTotal(int Display = 1)
        {
            waitTimes = 3;
            string txt = string.Format("{0};", Display);
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.PrintTotal;
            _request.SetData(txt);
            _device.Send(_request);
        }

        public void Total(int Tp, decimal Sum)
        {
            waitTimes = 3;
            // Sum gets two decimals with a dot; Tp 0 and Sum 100 give "0;100.00;".
            string txt = string.Format("{0};{1};", Tp, Sum.ToString("#0.00", CultureInfo.InvariantCulture));
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.Total;
            _request.SetData(txt);
            _device.Send(_request);
        }

        public void TotalPan(int Tp, decimal Sum, string rrn)
        {
            waitTimes = 3;
            string txt = string.Format("{0};{1};{2};", Tp, Sum.ToString("#0.00", CultureInfo.InvariantCulture), rrn);
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.TotalPan;
            _request.SetData(txt);
            _device.Send(_request);
        }

        public RroOperatorInfo[] GetOperators()
        {
            waitTimes = 3;
            List<RroOperatorInfo> infos = new List<RroOperatorInfo>();
            // Asks slots 0 to 13 one by one, each numbered with two digits ("05;"). A slot whose
            // reply is empty, too short or fails with any exception is skipped, so the array holds
            // only answered slots and Index keeps the slot number.
            for (int i = 0; i < 14; i++)
            {
                string num = string.Format("{0:d2};", i);
                _request.SetPassword(_pwd);
                _request.Command = RroCommands.GetOperator;
                _request.SetData(num);
                try
                {
                    var response = _device.Send(_request).GetData();
                    if (response != String.Empty)
                    {
                        // Empty entries are removed so that a leading ';' does not shift the
                        // fields; field 0 equal to "1" sets Sale, and field 1 becomes Name.
                        var data = response.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        RroOperatorInfo info = new RroOperatorInfo();
                        info.Sale = data[0] == "1";
                        info.Name = data[1];
                        info.Index = i;
                        infos.Add(info);
                    }
                }
                catch (Exception) { }
            }
            return infos.ToArray();
        }

        public string[] GetDepartments()
        {
            waitTimes = 3;
            List<string> names = new List<string>();
            // Asks departments 0 to 8 with a one-digit number. Only RroException is caught, so a
            // device error skips that department, while a timeout or other failure ends the
            // method. Skipped departments leave no gap, so array positions need not match
            // department numbers.
            for (int i = 0; i < 9; i++)
            {
                string num = string.Format("{0:d1};", i);
                _request.SetPassword(_pwd);
                _request.Command = RroCommands.GetDepartment;
                _request.SetData(num);
                try
                {
                    var response = _device.Send(_request).GetData();
                    var data = response.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    names.Add(data[0]);
                }
                catch (RroException)
                {
                }
            }
            return names.ToArray();
        }

        public void DoZXReport(int typRep = 0)
        {
            waitTimes = 10;
            string txt = string.Format("{0};", typRep);
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.DoZXReport;
            _request.SetData(txt);
            _device.Send(_request);
        }

        public void DoPeriodicReport(DateTime start, DateTime stop, int full)
        {
            waitTimes = 10;
            // Both dates are written as ddMMyy under the current culture, followed by full.
            string txt = string.Format("{0};{1};{2};", start.ToString("ddMMyy"), stop.ToString("ddMMyy"), full);
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.DoPeriodicReport;
            _request.SetData(txt);
            _device.Send(_request);
        }

        public void OperationCancel(int oper = 0)
        {
            waitTimes = 10;
            string txt = string.Format("{0};", oper);
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.OperationCancel;
            _request.SetData(txt);
            _device.Send(_request);
        }

        public decimal EnterSum(int oper = 0, decimal sum = 0)
        {
            waitTimes = 10;
            // The sum is formatted with two decimals in the current culture, and a comma separator
            // is replaced by a dot, so 12.5 becomes "12.50" either way.
            string num = sum.ToString("0.00").Replace(',', '.');
            string txt = string.Format("{0};{1};", oper, num);
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.EnterSum;
            _request.SetData(txt);
            string response = _device.Send(_request).GetData();
            // The reply is split without removing empty entries, so index 1 is the field after the
            // first ';'; a reply ";5.00;" splits into "", "5.00", "" and returns 5.00.
            string numDraw = response.Split(new char[] { ';' })[1];
            return decimal.Parse(numDraw, CultureInfo.InvariantCulture);
        }

        public int GetDayCount(int numcount = 5)
        {
            waitTimes = 10;
            string txt = string.Format("{0};", numcount);
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.GetDayCount;
            _request.SetData(txt);
            string response = _device.Send(_request).GetData();
            // Index 1 is taken as in EnterSum and parsed as an integer; a reply with fewer than
            // two fields throws IndexOutOfRangeException.
            string numZM = response.Split(new char[] { ';' })[1];
            return int.Parse(numZM, CultureInfo.InvariantCulture);
        }

        public void MakeCopyByNum(int startcode, int endcode)
        {
            waitTimes = 3;
            string txt = string.Format("{0};{1};", startcode, endcode);
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.MakeCopyByNum;
            _request.SetData(txt);
            _device.Send(_request);
        }
        /// <summary>
        /// income - true - incash, false - outcash
        /// </summary>
        public decimal GetMoneyInfo(int type = 0, bool income = false)
        {
            waitTimes = 3;
            decimal sum = 0;
            // Sums ten counters by sending "4;type;i;" for i from 0 to 9. Each reply is stripped
            // of ';' at both ends and split; field 0 is added when income is false, field 1 when
            // it is true. A reply ";10.00;2.50;" adds 10.00 or 2.50 respectively.
            for (int i = 0; i < 10; i++)
            {
                string txt = string.Format("4;{0};{1};", type, i);
                _request.SetPassword(_pwd);
                _request.Command = RroCommands.GetCounter;
                _request.SetData(txt);
                string response = _device.Send(_request).GetData().Trim(';');
                string numOut = string.Empty;
                if (!income)
                    numOut = response.Split(new char[] { ';' })[0];
                else
                    numOut = response.Split(new char[] { ';' })[1];
                sum += decimal.Parse(numOut, CultureInfo.InvariantCulture);
            }

            return sum;
        }
        /// <summary>
        /// Получить сумму инкасаций
        /// </summary>
        /// <returns>Отрицательное и положительное значения</returns>
        public (decimal, decimal) GetCollectionInfo()
        {
            waitTimes = 3;
            decimal num = 0;
            decimal sum = 0;


            // A single counter request; the reply is trimmed of its outer ';' as in GetMoneyInfo
            // before its first two fields are read.
            string txt = "3;1;0;";
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.GetCounter;
            _request.SetData(txt);
            string response = _device.Send(_request).GetData().Trim(';');
            num += decimal.Parse(response.Split(new char[] { ';' })[0], CultureInfo.InvariantCulture);//negative collection
            sum += decimal.Parse(response.Split(new char[] { ';' })[1], CultureInfo.InvariantCulture);//positive collection

            return (num, sum);
        }

        public void GetDigitalZReport(int startcode, int endcode)
        {
            // Sends the MakeCopyByNum command with the same data as MakeCopyByNum, but leaves
            // waitTimes unchanged.
            string txt = string.Format("{0};{1};", startcode, endcode);
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.MakeCopyByNum;
            _request.SetData(txt);
            _device.Send(_request);
        }

        public void Cut()
        {
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.Cut;
            _request.SetData("");
            _device.Send(_request);
        }

        public string GetBillContent(int billType, int billNumber)
        {
            // billNumber is padded to nine digits: type 1 and number 42 give "1;000000042;", and
            // each request appends the offset, starting with "1;000000042;0;".
            string textStart = string.Format("{0};{1:000000000};", billType, billNumber);
            _request.SetPassword(_pwd);
            _request.Command = RroCommands.GetBillContent;
            bool end = false;
            int offset = 0;
            string Content = string.Empty;
            // Pages through the content. Field 0 of each reply is a number: a positive value
            // requests the next offset, and zero or less ends the loop. Field 1, when present, is
            // appended to the result, and its absence is ignored.
            while (!end)
            {
                _request.SetData(textStart + offset.ToString() + ";");
                var response = _device.Send(_request).GetData();
                var respParts = response.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                var num = int.Parse(respParts[0]);
                try
                {
                    Content += respParts[1];
                }
                catch (Exception) { }
                if (num > 0)
                {
                    offset++;
                }
                else
                    end = true;
            }
            return Content;
        }
    }
}
