/*
 * Emulates a connection with two in-memory byte lists, each guarded by its own Mutex. Writes
 * append to the outgoing list, which GetPendingBytes drains, and ReceiveImpl appends to the
 * incoming list, which ReadImpl consumes from the front one byte at a time through ReadNextByte.
 * OpenImpl sets the open flag and starts a service thread that fires RX_BYTES while incoming bytes
 * wait and handlers exist, and CloseImpl clears the flag and blocks until that thread signals its
 * exit. Reads and writes do nothing until the channel is open. When a file path is configured,
 * every write also decodes that file's hex text into the incoming list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using App.Logging;
using App.Text;
using Conversions;
using Protocol;

namespace Messages2
{
    /**
     * @brief   Канал обратной связи (loopback). Обменивается данными через внутренние буферы
     * с помощью копирования байтов.
     */
    public class LoopbackChannel : ConnectionBase
    {
        public const string CfgIdKey = "id";
        public const string CfgUniqOptsKey = "uniqopts";
        public const string CfgOptsKey = "opts";
        public const string mediaName = "loopback";

        /// <summary>
        /// Part of the endpoint name, the device name built in OpenImpl and the key from
        /// BuildMediaKey.
        /// </summary>
        private string id = StringTable.Ts();
        private string uniqopts = StringTable.GetString2();
        private string opts = StringTable.GetString2();

        /// <summary>
        /// The single open flag: IsConnected returns it, the service loop runs while it is true,
        /// and CloseImpl clears it to stop that loop.
        /// </summary>
        protected bool bMediaOpen;
        protected Thread thConnThread;
        protected int iPollTimeOutUs = 3000;// default
        /// <summary>
        /// Reset before the service thread starts and set by that thread as it exits; CloseImpl
        /// waits on it.
        /// </summary>
        protected AutoResetEvent isConnThreadDead = new AutoResetEvent(false);
        /// <summary>
        /// Serializes ReadNextByte across callers, taken before the incoming Mutex in every call.
        /// </summary>
        protected object lockObject = new object();
        protected bool bDataAvailable;
        /// <summary>
        /// Unnamed, so local to this process; every acquisition below uses a timeout and gives up
        /// instead of blocking forever.
        /// </summary>
        protected Mutex incomingDataMutex = new Mutex(false, null);
        protected List<byte> incomingData = new List<byte>();
        protected Mutex outgoingDataMutex = new Mutex(false, null);
        protected List<byte> outgoingData = new List<byte>();

        protected int diagBytesWritten;
        /// <summary>
        /// File path for the echo in WriteImpl; an empty value turns the echo off.
        /// </summary>
        protected string readInFile = StringTable.GetString2();

        ///<summary>
        ///Конструктор.
        ///</summary>
        public LoopbackChannel(Dictionary<string, string> settings ) 
        {
            // Each field is read from settings with the same StringTable value its initializer
            // uses passed as the third argument.
            id = ConfigReader.GetValue(settings, StringTable.GetString225(), StringTable.Ts()); 
            uniqopts = ConfigReader.GetValue(settings, StringTable.TT(), StringTable.GetString2());
            opts = ConfigReader.GetValue(settings, StringTable.Tt(), StringTable.GetString2());
            readInFile = ConfigReader.GetValue(settings, StringTable.TU(), StringTable.GetString2());
        }

        ///<summary>
        ///Возвращает имя типа канала.
        ///</summary>
        public override string GetAddress()
        {
            return StringTable.Mw();
        }

        ///<summary>
        ///Возвращает полное имя канала.
        ///</summary>
        ///<returns>The name of the media.</returns>
        public override string GetEndpoint()
        {
            // The id always follows the prefix; the separator and uniqopts are added only when
            // uniqopts is non-empty.
            string lfullName = StringTable.Tu() + id;
            if (!String.IsNullOrEmpty(uniqopts))
            {
                lfullName += StringTable.lK() + uniqopts;
            }
            return lfullName;
        }

        ///<summary>
        ///Признак возможности записи.
        ///</summary>
        public override bool IsWritable()
        {
            return false;
        }

        ///<summary>
        ///Откройте интерфейс.
        ///</summary>
        protected override void OpenImpl()
        {
            // Makes a second open a no-op while the channel is already open.
            if (!bMediaOpen)
            {
                String devName =  StringTable.TV() + id.ToString();
                try
                {
                    bMediaOpen = true;
                }
                catch (Exception)
                {
                    bMediaOpen = false;
                    thConnThread = null;
                    Logger.LogWarn(StringTable.Tv() + devName);
                    throw new Exception(StringTable.TW() + devName);
                }

                // The thread is started only once the flag is set; resetting the event first means
                // a later CloseImpl waits for this thread's exit, not an older signal.
                if (this.IsConnected())
                {
                    isConnThreadDead.Reset();
                    thConnThread = new Thread(this.ConnectionLoop);
                    thConnThread.Start();
                }
            }
        }

        ///<summary>
        ///Установить время ожидания опроса для ввода.
        ///</summary>
        ///<param name="pollTimeOutUs">Время ожидания опроса.</param>
        protected override void SetTimeoutImpl(int pollTimeOutUs)
        {
            iPollTimeOutUs = pollTimeOutUs;
        }

        ///<summary>
        ///Не поддерживается этим каналом.
        ///</summary>
        ///<param name="readTimeout">Значение параметра.</param>
        protected override void SetReadTimeoutImpl(int readTimeout)
        {
            throw new System.InvalidOperationException(StringTable.Tw());
        }

        ///<summary>
        ///Поток обслуживания канала.
        ///</summary>
        private void ConnectionLoop()
        {
            // CONNECTED is raised on the service thread, so handlers run there rather than on the
            // thread that opened the channel.
            isConnThreadDead.Reset();
            Logger.LogDebug(StringTable.TX() + this.GetEndpoint() + StringTable.Tx());
            this.FireEvent(ConnectionBase.ConnectionEvent.CONNECTED);

            do
            {
                // With no handlers the buffer is not checked and the loop always sleeps 1 ms. With
                // handlers, RX_BYTES fires on every pass while any incoming byte remains, without
                // sleeping, so a handler is expected to drain the buffer through Read.
                if (HasEventHandler)
                {
                    bDataAvailable = incomingData.Count > 0;

                    if (bDataAvailable)
                    {
                        this.FireEvent(ConnectionBase.ConnectionEvent.RX_BYTES);
                    }
                }
                else
                {
                    bDataAvailable = false;
                }

                if (!bDataAvailable)
                {
                    Thread.Sleep(1);
                }
            }
            while (bMediaOpen);

            // Runs once CloseImpl has cleared the flag; DISCONNECTED is raised before the event is
            // set, so CloseImpl returns only after the handlers have run.
            Logger.LogDebug(StringTable.TX() + this.GetEndpoint() + StringTable.TY());
            this.FireEvent(ConnectionBase.ConnectionEvent.DISCONNECTED);
            Logger.LogDebug(StringTable.TX() + this.GetEndpoint() + StringTable.Ty());
            isConnThreadDead.Set();
            thConnThread = null;
        }

        ///<summary>
        ///Проверить, находился ли интерфейс обмен данными успешно открытый.
        ///</summary>
        ///<returns> возвращает да, если бы интерфейс был открыт с успешностью.</returns>
        public override bool IsConnected()
        {
            return bMediaOpen;
        }


        ///<summary>
        ///Запись интерфейс.
        ///</summary>
        ///<param name="bytes">byte[].</param>
        ///<param name="offset">смещение.</param>
        ///<param name="length">длина.</param>
        protected override void WriteImpl(byte[] bytes, int offset, int length)
        {
            if (this.IsConnected()) // Соединино
            {
                // Counts every write accepted while open, even if the outgoing Mutex wait below
                // then fails.
                diagBytesWritten += length;
                // On every write, whatever the bytes written, the file is read as UTF-8 hex text,
                // decoded and appended to the incoming buffer.
                if ( readInFile.Length > 0 )
                {
                    // Эхо содержимого файла обратно во входящий буфер.
                    Byte[] ldata = BinaryText.HexToBytes(System.IO.File.ReadAllText(readInFile, System.Text.Encoding.UTF8));
                    List<byte> ldataList = new List<byte>(ldata);
                    this.ReceiveImpl(ldataList); // Это эхо
                }
                // If the Mutex is not obtained within 3 s the bytes are not stored and the method
                // still returns normally.
                if (outgoingDataMutex.WaitOne(3000, false))
                {
                    Logger.LogBytes(StringTable.TZ() + bytes.Length.ToString() + StringTable.Tz() + outgoingData.Count.ToString() + StringTable.GetString182());
                    // Copies only the requested slice: offset 2 with length 3 appends bytes[2],
                    // bytes[3] and bytes[4]. The log lines report bytes.Length, the whole array
                    // size.
                    for (int i = offset; i < offset + length; i++) { outgoingData.Add(bytes[i]); }
                    Logger.LogBytes(StringTable.tA() + bytes.Length.ToString() + StringTable.ta() + outgoingData.Count.ToString() + StringTable.GetString182());
                    outgoingDataMutex.ReleaseMutex();
                }
            }
        }
        /// <summary>
        /// Appends all given bytes to the incoming buffer and returns their count, or 0 when the
        /// Mutex is not obtained within 3 s; WriteImpl uses it for the file echo.
        /// </summary>
        public override int ReceiveImpl(List<byte> bytes)
        {
            if (incomingDataMutex.WaitOne(3000, false))
            {
                Logger.LogBytes(StringTable.tB() + bytes.Count.ToString() + StringTable.tb() + incomingData.Count.ToString() + StringTable.GetString182());
                incomingData.AddRange(bytes);
                incomingDataMutex.ReleaseMutex();
                return bytes.Count;
            }
            return 0; // incomingDataMutex не заблокирован
        }

        ///<summary>
        ///Возвращает все накопленные исходящие байты. 
        ///</summary>
        public override List<byte> GetPendingBytes()
        {
            // On timeout the outgoing buffer is left untouched and an empty list is returned.
            if (!outgoingDataMutex.WaitOne(3000, false))
            {
                return new List<byte>();
            }

            // Copy and Clear happen under one hold of the Mutex, so no byte written between them
            // is lost.
            List<byte> toReceive = new List<byte>();
            outgoingData.ForEach(_byte => toReceive.Add(_byte));

            Logger.LogBytes(StringTable.tC() + toReceive.Count.ToString() + StringTable.tc());
            outgoingData.Clear();
            outgoingDataMutex.ReleaseMutex();
            Logger.LogBytes(StringTable.tD() + toReceive.Count.ToString() + StringTable.tc());
            return toReceive;
        }

        ///<summary>
        ///Очистить буферы приема и передачи.
        ///</summary>
        public override int GetPendingCount()
        {
            // Empties both buffers, each only if its Mutex is obtained within 3 s; the result is 0
            // in every case.
            if (outgoingDataMutex.WaitOne(3000, false))
            {
                outgoingData.Clear();
                outgoingDataMutex.ReleaseMutex();
            }
            if (incomingDataMutex.WaitOne(3000, false))
            {
                incomingData.Clear();
                incomingDataMutex.ReleaseMutex();
            }
            return 0;
        }

        ///<summary>
        ///Интерфейс для чтния.
        ///</summary>
        ///<param name="bytes">Массив байтов для приема данных.</param>
        ///<param name="offset">смещение.</param>
        ///<param name="length">длина.</param>
        protected override int ReadImpl(Byte[] bytes, int offset, int length)
        {
            int localnumberOfBytes = 0;
            if (this.IsConnected())
            {
                // The count is sampled under the Mutex; an empty buffer or a 2 s timeout returns 0
                // at once.
                if (incomingDataMutex.WaitOne(2000, false ))
                {
                    int BytesAvailableToRead = incomingData.Count;
                    incomingDataMutex.ReleaseMutex();
                    if (BytesAvailableToRead == 0)
                    { // нет байтов
                        return 0;
                    }

                    // Pulls bytes one at a time until length is reached, the buffer empties, or
                    // ReadNextByte returns -1; with 5 bytes waiting and length 3, three are copied
                    // and two remain.
                    int _byte;
                    do
                    {
                        _byte = ReadNextByte();
                        // Filters out the -1 that ReadNextByte returns when it gets no byte.
                        if ((_byte >= 0) && (_byte < 256))
                        {
                            bytes[offset + (localnumberOfBytes++)] = (Byte)_byte;
                        }
                    } while ((localnumberOfBytes < length) && ((incomingData.Count > 0) && (_byte >= 0)));
                }
            } // if(IsConnected())
            return localnumberOfBytes;
        }

        ///<summary>
        ///Извлекает один байт из входящего буфера; -1, если байта нет.
        ///</summary>
        protected int ReadNextByte()
        {
            int _byte = -1;
            lock (lockObject)
            {
                if (this.IsConnected())
                {
                    // A 100 ms wait; leaving with return inside the lock statement still releases
                    // lockObject.
                    if (!incomingDataMutex.WaitOne(100, false))
                    {
                        return -1;
                    }
                    if (incomingData.Count == 0)
                    {
                        incomingDataMutex.ReleaseMutex();
                        return -1;
                    }
                    // Taking from index 0 keeps bytes in the order ReceiveImpl appended them.
                    _byte = incomingData[0];
                    incomingData.RemoveAt(0);
                    incomingDataMutex.ReleaseMutex();
                } // если IsConnected()
            } // конец блокировки
            return _byte; // может быть и -1
        }

        ///<summary>
        ///Закрыть интерфейс обмена данными.
        ///</summary>
        protected override void CloseImpl()
        {
            if (this.IsConnected())
            {
                Logger.LogDebug(StringTable.td() + this.GetEndpoint() + StringTable.tE());
                // Checked before the flag is cleared, because the service thread sets thConnThread
                // to null as it exits.
                bool closeReaderThread = (thConnThread != null);
                // Ends the service loop after its current pass.
                bMediaOpen = false;
                if (closeReaderThread)
                {
                    // Waits with no timeout for the service thread to finish raising DISCONNECTED.
                    isConnThreadDead.WaitOne();
                }
                Logger.LogDebug(StringTable.td() + this.GetEndpoint() + StringTable.te());
            }
        }

        private bool IsSocketConnected(System.Net.Sockets.Socket socket)
        {
            return true;
        }
        #region UNNAMED
        protected override void ApplyMediaSettings(string name, Dictionary<string, string> settings)
        {
        }
        public override bool IsReadable()
        {
            return false;
        }
        #endregion UNNAMED
        /// <summary>
        /// Prefix plus id with the same fallback as the constructor; uniqopts is not included, so
        /// channels that differ only in uniqopts get the same key.
        /// </summary>
        public static string BuildMediaKey(Dictionary<string, string> settings)
        {
            return StringTable.TV() + ConfigReader.GetValue(settings, StringTable.GetString225(), StringTable.Ts());
        }

    } // @end  public class LoopbackChannel : ConnectionBase

} // @end  namespace Messages2
