using EasySoft.Services.Loggers;
using EasySoft.Services.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace LibRro
{
    public class RroDevice
    {
        /// <summary>
        /// USB vendor and product ids used to find the port. The first matching port is used.
        /// </summary>
        const string vid = "0483";
        const string pid = "5740";
        string[] comName;
        SerialPort serialPort;
        ResponseCommand response;
        /// <summary>
        /// command in execution
        /// </summary>
        RequestCommand request;

        /// <summary>
        /// уникальный объект для защиты кода
        /// </summary>
        public Object locker = new Object();
        /// <summary>
        /// приватное поле для хранения статуса оборудования
        /// </summary>
        private RroState status = null;

        public MessageQueueManager manager = new MessageQueueManager();

        //приватное поле для общей длины полученных данных
        int totalRead = 0;
        /// <summary>
        /// Bytes of the frame being received, with 0x16 and 0x15 removed. Cleared once a frame
        /// ending in 0x03 is parsed.
        /// </summary>
        List<byte> bytes = new List<byte>();

        public ManualResetEvent ResetEvent = new ManualResetEvent(true);

        /// <summary>
        /// флаг ожидания ответа
        /// </summary>
        private volatile bool Waiting = false;

        private int tries = 0;

        /// <summary>
        /// Register error of the last reply, thrown by Send once the reply has been analysed, or
        /// the failure to receive it (a NAK, a frame that cannot be read), thrown in its place.
        /// </summary>
        private Exception error = null;

        /// <summary>
        /// Daily exchange logs go under the user's Documents folder.
        /// </summary>
        string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\WinTerminal\Logs\RRO";
        /// <summary>
        /// конструктор
        /// </summary>
        public RroDevice()
        {
            //ищем СОМ порты
            comName = SerialHelper.ComPortNames(vid, pid);
            // Throws if no port with these ids is present.
            if (comName.Length == 0)
            {
                Logger.FileWrite("RroDevice::RroDevice Пристрій не знайдено");
                throw new Exception("Пристрій не знайдено.");
            }
            //инициализация СОМ - порта
            serialPort = new SerialPort
            {
                PortName = comName[0]
            };
            try
            {
                serialPort = null;
            }
            catch
            {
                Logger.FileWrite("RroDevice::RroDevice Пристрій не знайдено");
                throw new Exception("Пристрій не знайдено.");
            }
        }

        /// <summary>
        /// Return status
        /// </summary>
        public RroState GetStatus()
        {
            return status;
        }

        /// <summary>
        /// Get state in status response
        /// </summary>
        public bool GetState(int Section, int Bit)
        {
            return status.GetState(Section, Bit);
        }

        /// <summary>
        /// Close serial port
        /// </summary>
        public void Close()
        {
            serialPort?.Close();
        }

        /// <summary>
        /// соединение с serialPort
        /// </summary>
        public void SerialConnect()
        {
            if (serialPort == null)
            {
                // The port is opened lazily at 9600 baud on the first Send, and the handler is
                // attached after Open.
                serialPort = new SerialPort(comName[0], 9600);
                serialPort.Open();
                serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
            }
        }

        /// <summary>
        /// обработка события получения данных через serialPort
        /// ожидание ответа на поступивший запрос
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort s = (SerialPort)sender;
                byte[] bufrcv = new byte[2048];
                var read = s.Read(bufrcv, 0, 2048);
                byte[] dataReceived = new byte[read];
                Array.Copy(bufrcv, dataReceived, read);
                int count = dataReceived.Length;
                if (count == 0)
                    return;
                bytes.AddRange(dataReceived);
                // 0x16 and 0x15 bytes are removed wherever they appear. totalRead is reduced by
                // their count, so it stays equal to bytes.Count.
                int removed = bytes.RemoveAll(i => i == 0x16);
                removed += bytes.RemoveAll(i => i == 0x15);
                totalRead += count;
                totalRead -= removed;
                // A frame is complete only when the last buffered byte is 0x03. Until then, bytes
                // build up across events.
                if (bytes.Count > 0)
                    //если нашли в потоке конец кадра
                    if (bytes.Last() == 0x03)
                    {
                        //копируем данные от начала кадра до найденного байта
                        byte[] buffer = new byte[totalRead];
                        Array.Copy(bytes.ToArray(), buffer, totalRead);
                        var str = BitConverter.ToString(buffer);
                        LogData(str, false);
                        //строим ответ в соответствии с внутренним протоколом
                        response = new ResponseCommand(buffer);
                        bytes.Clear();
                        totalRead = 0;
                        //формиування статуса виконання команди
                        status = response.GetStatus();
                        long ErrorCode = response.GetErrorCode();
                        if (ErrorCode != 0 )
                        {
                            switch (ErrorCode)
                            {
                                // Error 0x020A on command 0x30 (GetOperator) ends the wait without
                                // an error; on other commands it is an error like any other.
                                case 0x020A:
                                    {
                                        if (request.Command == RroCommands.GetOperator)
                                        {
                                            Waiting = false;
                                            return;
                                        }
                                        goto default;
                                    }
                                default:
                                    {
                                        Logger.FileWrite($"RroDevice::Send Wrong error code: {ErrorCode:x4}");
                                        // The error is kept before Waiting is cleared, so Send
                                        // finds it when it stops waiting and throws it.
                                        error = new RroException(ErrorCode);
                                        Waiting = false;
                                        return;
                                    }
                            }
                        }
                        Waiting = false;
                        return;
                    }
                //иначе обрабатываем ACK/NAK
                if (count > 0)
                {
                    // A chunk that starts with 0x16 and does not end a frame only pauses the
                    // handler. Send keeps waiting.
                    if (dataReceived[0] == 0x16)
                    {
                        Thread.Sleep(50);
                        return;
                    }
                    else if (dataReceived[0] == 0x15)
                    {
                        Logger.FileWrite("RroDevice::Send Отримана відповідь: не вірний тип запиту (код 0х15)");
                        throw new Exception("Отримана відповідь: не вірний тип запиту (код 0х15)");
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
                Waiting = false;
            }

        }
        /// <summary>
        /// Отправить запрос и получить ответ от устройства
        /// </summary>
        /// <param name="request">отправляемый запрос</param>
        /// <param name="readTimeout">время ожидания ответа в миллисекундах</param>
        /// <returns>объект ответа</returns>
        public ResponseCommand Send(RequestCommand request, int readTimeout = 200)
        {
            lock (locker)
            {
                // The port is opened on first use.
                SerialConnect();
                this.request = request;
                //массив байт для записи в serialPort
                byte[] data = request.BuildBuffer();
                string str = BitConverter.ToString(data);
                LogData(str, true);
                error = null;
                response = null;
                Waiting = true;
                // Write may reopen a closed port. Each attempt uses one of these tries, which
                // allows up to 9 reopen attempts.
                tries = 10;
                Write(data);
                DateTime sended = DateTime.Now;
                // Yields in a loop until the receive handler clears Waiting or readTimeout ms pass
                // (200 ms by default).
                while (Waiting)
                {
                    Thread.Sleep(0);
                    if (DateTime.Now.Ticks - TimeSpan.TicksPerMillisecond * readTimeout > sended.Ticks)
                    {
                        break;
                    }
                }
                // Without a reply frame, the failure to receive it or the timeout is thrown.
                if (response == null)
                {
                    Logger.FileWrite("RroDevice::Send Відповідь не отримано");
                    throw error ?? new TimeoutException("Пристрій не відповів.");
                }
                // Every answered request is passed to the manager with its response and the current
                // status, then a register error of the reply is thrown to the caller.
                RroDetails details = new RroDetails(status);
                manager.AnalyzeCommand(request, response, details);
                if (error != null)
                    throw error;
                return response;
            }
        }


        /// <summary>
        /// Запись данных в СОМ
        /// </summary>
        private void Write(byte[] data)
        {
            tries--;
            if (serialPort.IsOpen)
                serialPort.Write(data, 0, data.Length);
            else
            {
                if (tries > 0)
                {
                    serialPort.Open();
                    Write(data);
                }
                else
                {
                    Logger.FileWrite("Превышено количество попыток подключения к com порту.");
                    throw new Exception("Превышено количество попыток подключения к com порту. Проверьте подключение к РРО кассе и перезапустите платежный терминал");
                }
            }
        }
        /// <summary>
        /// Логгирование
        /// </summary>
        private void LogData(string data, bool isSend)
        {
            try
            {
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                if (data != null)
                {
                    // One log file per day, named dd-MM-yyyy.txt. 'Sent' is padded to line up with
                    // 'Received'. Logging failures only go to Logger.
                    File.AppendAllText(folder + "\\" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt",
                   DateTime.Now.ToLongTimeString()
                   + ": "
                   + (isSend ? "Sent     " : "Received ")
                   + data + Environment.NewLine);
                }
            }
            catch (Exception e)
            {
                Logger.FileWrite(e.Message);
            }
        }
    }
}
