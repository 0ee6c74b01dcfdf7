/*
 * Takes each exchange with the cash register (request, parsed response and the device's status
 * details) and writes all three as JSON lines to daily log files. It then compares the status
 * flags with those from the previous call and raises one event listing every flag that changed.
 * Finally it checks the document state against the command just sent and its error code.
 * AnalyzeCommand returns 1 when they disagree and 0 otherwise. The previous details and the
 * first-run flag belong to each instance, while the lock used for file writes is static and shared
 * by all instances.
 */
using EasySoft.Services.Utils;
using LibRro.models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LibRro
{
    public class MessageQueueManager
    {
        /// <summary>
        /// Static, so appends from every manager instance and thread to the same daily file are
        /// serialized.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// Baseline for change detection; it stays null until the first StateBytesCheck call.
        /// </summary>
        private RroDetails lastDetails;

        public delegate void RroEvent(List<Tuple<string,EventType>> messages);
        /// <summary>
        /// Despite its name, it carries every flag change found in one call. It is not raised when
        /// nothing changed, and handlers run synchronously inside AnalyzeCommand.
        /// </summary>
        public event RroEvent CheckTapeEnds;

        /// <summary>
        /// Logging comes first, so the exchange is on disk even if an event handler throws during
        /// analysis.
        /// </summary>
        public int AnalyzeCommand(RequestCommand request, ResponseCommand response, RroDetails rroDetails)
        {
            LogCommand(request, response, rroDetails);

            return Analyze(request, response, rroDetails);
        }

        public void RepeatCommand(RequestCommand request)
        {
        }

        private int Analyze(RequestCommand request, ResponseCommand response, RroDetails rroDetails)
        {
            int result = 0;

            // Flag changes are published for every response, including those that end with result
            // 1.
            StateBytesCheck(rroDetails);

            var errBytes = response.GetRawErrorCode();
            // Builds a four-character string from the raw ASCII bytes, e.g. 0x30 0x32 0x30 0x41
            // gives "020A"; the raw array is always four bytes long.
            var err = $"{Convert.ToChar(errBytes[0])}{Convert.ToChar(errBytes[1])}{Convert.ToChar(errBytes[2])}{Convert.ToChar(errBytes[3])}";

            // код ошибки в последнем ответе проверяется на наличие ошибки
            if (errBytes[0] == '0' &&
                errBytes[1] == '0' &&
                errBytes[2] == '0' &&
                errBytes[3] == '0')
            {
            }
            else if (err == "020A") // недопустима при данном состоянии ККМ
            {
            }
            else if (err == "040A") // не виконана через втрату зв, язку
            {
            }
            else if (err == "000B") // закінчилась стрічка
            {
            }
            else if (err == "080B") // переполнение фиксального массива
            {
            }

            // Each case pairs a state with the command expected to have produced it. States with
            // no case here, such as ServiceCheckOpened, always give 0.
            switch (rroDetails.DocumentState)
            {
                case DocumentState.TradeCheckHeaderPrinted:
                    // Example: after OpenFiscalReceipt with "0000" the result is 0; the same state
                    // after SellItem gives 1.
                    if (request.Command != RroCommands.OpenFiscalReceipt || !err.Valid())
                    {
                        RepeatCommand(request);
                        result = 1;
                    }
                        
                    break;
                case DocumentState.TradeOperationDone:
                    {
                        if (request.Command != RroCommands.SellItem || !err.Valid())
                        {
                            RepeatCommand(request);
                            result = 1;
                        }
                            
                    }
                    break;
                case DocumentState.PaymentStage:
                    if (request.Command != RroCommands.PrintTotal || !err.Valid())
                    {
                        RepeatCommand(request);
                        result = 1;
                    }
                    
                    break;
                case DocumentState.Commit:
                    // && binds tighter than ||, so this means neither Total nor TotalPan, or an
                    // error. Total with "0000" gives 0, and TotalPan with "020A" gives 1.
                    if (request.Command != RroCommands.Total && request.Command != RroCommands.TotalPan || !err.Valid())
                    {
                        RepeatCommand(request);
                        result = 1;
                    }

                    break;
                case DocumentState.DocumentClosed:
                    // The test is inverted here: in the closed state only a failed
                    // CloseFiscalReceipt gives 1, and any other command gives 0 even with an error
                    // code.
                    if (request.Command == RroCommands.CloseFiscalReceipt && !err.Valid())
                    {
                        RepeatCommand(request);
                        result = 1;
                    }

                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// True until the first StateBytesCheck finishes, so that call reports every flag as it
        /// stands.
        /// </summary>
        bool isFirstRun = true;
        private void StateBytesCheck(RroDetails rroDetails)
        {
            // Each if/else chain adds at most one message per flag: Info when it is on and was off,
            // Void when it is off and was on, and on the first call the flag as it is.
            List<Tuple<string, EventType>> msgs = new List<Tuple<string,EventType>>();

            // [1] Если стрічка закінчилася.
            // [2] Если стрічка наближається до кінця.
            if (lastDetails == null) lastDetails = rroDetails;

            // On the first call lastDetails is the same object, so only isFirstRun lets a message
            // through. Trace: tape ended on the first call gives Info, still ended on the second
            // gives nothing, not ended on the third gives Void.
            if (rroDetails.CheckTapeEnded && (!lastDetails.CheckTapeEnded || isFirstRun))
                msgs.Add(new Tuple<string,EventType>(RroEventMessages.CheckTapeEnded, EventType.Info));
            else if (!rroDetails.CheckTapeEnded && (lastDetails.CheckTapeEnded || isFirstRun))
                msgs.Add( new Tuple<string, EventType>( RroEventMessages.CheckTapeEnded ,EventType.Void));

            if (rroDetails.CheckTapeEnds && (!lastDetails.CheckTapeEnds || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.CheckTapeEnds, EventType.Info));
            else if (!rroDetails.CheckTapeEnds && (lastDetails.CheckTapeEnds || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.CheckTapeEnds, EventType.Void));

            if (rroDetails.DisplayNotConnected && (!lastDetails.DisplayNotConnected || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.DisplayNotConnected, EventType.Info));
            else if (!rroDetails.DisplayNotConnected && (lastDetails.DisplayNotConnected || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.DisplayNotConnected, EventType.Void));


            // [1] обнаружена ошибка фискальной памяти.
            if (rroDetails.FiscalMemoryError && (!lastDetails.FiscalMemoryError || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.FiscalMemoryError, EventType.Info));
            else if (!rroDetails.FiscalMemoryError && (lastDetails.FiscalMemoryError || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.FiscalMemoryError, EventType.Void));


            if (rroDetails.FiscalMemoryFull && (!lastDetails.FiscalMemoryFull || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.FiscalMemoryFull, EventType.Info));
            else if (!rroDetails.FiscalMemoryFull && (lastDetails.FiscalMemoryFull || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.FiscalMemoryFull, EventType.Void));

            if (rroDetails.MemoryCardError && (!lastDetails.MemoryCardError || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.MemoryCardError, EventType.Info));
            else if (!rroDetails.MemoryCardError && (lastDetails.MemoryCardError || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.MemoryCardError, EventType.Void));


            if (rroDetails.OfflineMode && (!lastDetails.OfflineMode || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.OfflineMode, EventType.Info));
            else if (!rroDetails.OfflineMode && (lastDetails.OfflineMode || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.OfflineMode, EventType.Void));


            if (rroDetails.PrinterCoverIsOpen && (!lastDetails.PrinterCoverIsOpen || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.PrinterCoverIsOpen, EventType.Info));
            else if (!rroDetails.PrinterCoverIsOpen && (lastDetails.PrinterCoverIsOpen || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.PrinterCoverIsOpen, EventType.Void));


            // [1] обнаружен отказ модуля безопасности.
            if (rroDetails.SecurityModuleError && (!lastDetails.SecurityModuleError || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.SecurityModuleError, EventType.Info));
            else if (!rroDetails.SecurityModuleError && (lastDetails.SecurityModuleError || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.SecurityModuleError, EventType.Void));


            if (rroDetails.ServiceModeEnabled && (!lastDetails.ServiceModeEnabled || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.ServiceModeEnabled, EventType.Info));
            else if (!rroDetails.ServiceModeEnabled && (lastDetails.ServiceModeEnabled || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.ServiceModeEnabled, EventType.Void));


            if (rroDetails.SoftwareVersionNotActivated && (!lastDetails.SoftwareVersionNotActivated || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.SoftwareVersionNotActivated, EventType.Info));
            else if (!rroDetails.SoftwareVersionNotActivated && (lastDetails.SoftwareVersionNotActivated || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.SoftwareVersionNotActivated, EventType.Void));


            if (rroDetails.RebootRequired && (!lastDetails.RebootRequired || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.RebootRequired, EventType.Info));
            else if (!rroDetails.RebootRequired && (lastDetails.RebootRequired || isFirstRun))
                msgs.Add(new Tuple<string, EventType>(RroEventMessages.RebootRequired, EventType.Void));

            // Kept by reference: if a caller mutates and resends the same RroDetails object, the
            // next comparison sees equal values and reports no change.
            lastDetails = rroDetails;
            isFirstRun = false;

            if (msgs.Count > 0)
                CheckTapeEnds?.Invoke(msgs);

        }

        private void LogCommand(RequestCommand request, ResponseCommand response, RroDetails rroDetails)
        {
            string jsonDetails = JsonConvert.SerializeObject(rroDetails);
            string jsonReq = JsonConvert.SerializeObject(request);
            string jsonRes = JsonConvert.SerializeObject(response);

            // Request and response share the RroReqResLog folder, request first; each FileWrite
            // takes the lock separately.
            FileWrite(jsonReq, "RroReqResLog");
            FileWrite(jsonRes, "RroReqResLog");
            FileWrite(jsonDetails, "RroStateLog");
        }

        public static void FileWrite(string message, string folderD)
        {
            lock (locker)
            {
                // For example, folderD "RroStateLog" gives Personal\WinTerminal\Logs\RroStateLog\,
                // with backslashes hard-coded.
                String folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\WinTerminal\\Logs\\" + folderD + "\\";

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                string file = folder + string.Format("{0}.log", DateTime.Now.ToString("yyyy-MM-dd"));
                try
                {
                    // Appended in code page 1251 with CRLF. Exceptions from the append are
                    // swallowed, but directory creation above sits outside the try and can still
                    // throw.
                    File.AppendAllText(file, string.Format("{0} : ", DateTime.Now.ToString("HH:mm:ss.fff")) + message + "\r\n", Encoding.GetEncoding(1251));
                }
                catch { }
            }
        }
    }
}
