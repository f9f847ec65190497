/*
 * Filters log messages by trace level, formats each accepted one into a line, and passes it
 * through a shared queue to a background writer thread. That thread sends the lines in batches to
 * the registered trace listeners and to an optional monitor callback. A filter string of level
 * letters and option characters sets which levels show and how lines are stamped. Log checks those
 * flags, WriteTrace builds the line under the queue mutex and signals the writer, and WriterLoop
 * decides when to flush; in synchronous console mode lines are printed directly instead. The
 * namespace also holds a UDP trace listener that sends messages to a set of server clients, and a
 * counter-mode stream cipher built on single AES block encryptions.
 */
namespace App.Logging {
    using Support;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.ServiceProcess;
    using System.Text;
    using System.Threading;

    public partial class Logger {
        /// <summary>
        /// The numeric values are used directly as indexes into _typeEnabled, _diagCounters and
        /// LogSymbols.
        /// </summary>
        public enum TraceLevel {
            Fatal = 0,
            Error = 1,
            Warn = 2,
            App = 3,
            Info = 4,
            Debug = 5,
            Msg = 6,
            Gen = 7,
            Bytes = 8
        }

        /// <summary>
        /// Levels at or past the end of _typeEnabled are ignored rather than throwing.
        /// </summary>
        public static void EnableType(TraceLevel level) {
            if ((int)level < _typeEnabled.Length) {
                _typeEnabled[(int)level] = true;
            }
        }

        public static void ResetCounters() {
            for (int index = 0; index < _diagCounters.Length; index++) {
                _diagCounters[index] = 0;
            }
        }

        /// <summary>
        /// Counts every Log call made for the level while logging is enabled, whether or not the
        /// line was shown; ResetCounters zeroes all of them.
        /// </summary>
        public static int GetDiagCount(TraceLevel level) {
            return _diagCounters[(int)level];
        }

        public static bool IsTypeEnabled(TraceLevel level) {
            return (int)level < _typeEnabled.Length && _typeEnabled[(int)level];
        }

        /// <summary>
        /// Returns an empty string when no memory buffer has been added.
        /// </summary>
        public static string GetBufferedLine(int index) {
            if (_tlMemBufferAdded && _tlMb != null) {
                return _tlMb.GetBufferedText(index);
            }
            return string.Empty;
        }

        /// <summary>
        /// FlushWriteQueue passes every flushed line to this callback as well as to the listeners.
        /// </summary>
        public static void SetMonitorCallback(string filters, MonitorCallback callback) {
            _monitorCb = callback;
            SetFilters(filters);
        }

        public static void ConfigureFilters(string filters, string appName) {
            _appName = appName;
            SetFilters(filters);
        }

        public static void SetFilters(string filters) {
            ApplyFilters(false, filters);
        }

        /// <summary>
        /// Temporary filters do not replace the saved original, so RestoreFilters can return to the
        /// last filters set through SetFilters, ConfigureFilters or SetMonitorCallback.
        /// </summary>
        public static void SetTemporaryFilters(string filters) {
            ApplyFilters(true, filters);
        }

        /// <summary>
        /// Does nothing until non-temporary filters have been applied at least once.
        /// </summary>
        public static void RestoreFilters() {
            if (_originalFiltersSet) {
                string filters = _originalFilters;
                ApplyFilters(false, filters);
            }
        }

        /// <summary>
        /// Saving happens before any check, so even an empty or disabling filter becomes the string
        /// that RestoreFilters returns to.
        /// </summary>
        private static void ApplyFilters(bool temporary, string filters) {
            if (!temporary) {
                _originalFilters = filters;
                _originalFiltersSet = true;
            }
            // Null or empty text switches logging off and leaves the level flags as they were.
            if (string.IsNullOrEmpty(filters)) {
                Enabled = false;
                return;
            }
            // Four fixed filter strings also switch logging off without touching the level flags.
            if (filters == StringTable.Q() || filters == StringTable.BI() || filters == StringTable.Bi() || filters == StringTable.BJ()) {
                Enabled = false;
                return;
            }
            // Filters starting with one of these prefixes have that text rewritten before parsing;
            // the next block does the same for two other prefixes.
            if (filters.IndexOf(StringTable.Bj()) == 0 || filters.ToLower().IndexOf(StringTable.BK()) == 0 || filters.ToLower().IndexOf(StringTable.Bk()) == 0) {
                filters = filters.Replace(StringTable.BK(), StringTable.BL());
                filters = filters.Replace(StringTable.Bj(), StringTable.BL());
            }
            if (filters.IndexOf(StringTable.Bl()) == 0 || filters.IndexOf(StringTable.BM()) == 0) {
                filters = filters.Replace(StringTable.Bl(), StringTable.Bm()).Replace(StringTable.BM(), StringTable.Bm());
            }
            if (filters != null) {
                _traceFilter = filters;
            }
            // _EnableCount counts each apply that gets past the disabling checks.
            _EnableCount++;
            bool setting;
            int index;
            // All level flags are cleared first, so a filter string describes the complete set of
            // shown levels rather than adding to the previous one.
            for (index = 0; index < _typeEnabled.Length; index++) {
                _typeEnabled[index] = false;
            }
            setting = true;
            string upper = filters.ToUpper();
            // Each character is read in turn. Level letters set their flag to the current setting,
            // and '-' and '+' switch that setting for the letters after it. C and O add console
            // and file listeners, L and S select a timestamp format, Q removes it, T turns on the
            // delta column, and unknown characters are skipped. For example, "FEW-W" shows Fatal
            // and Error only, since the trailing W clears Warn again.
            for (int pos = 0; pos < upper.Length; pos++) {
                switch (upper[pos]) {
                    case 'B':
                        _typeEnabled[(int)TraceLevel.Bytes] = setting;
                        continue;
                    case 'F':
                        _typeEnabled[(int)TraceLevel.Fatal] = setting;
                        continue;
                    case 'E':
                        _typeEnabled[(int)TraceLevel.Error] = setting;
                        continue;
                    case 'W':
                        _typeEnabled[(int)TraceLevel.Warn] = setting;
                        continue;
                    case 'A':
                        _typeEnabled[(int)TraceLevel.App] = setting;
                        continue;
                    case 'I':
                        _typeEnabled[(int)TraceLevel.Info] = setting;
                        continue;
                    case 'D':
                        _typeEnabled[(int)TraceLevel.Debug] = setting;
                        continue;
                    case 'M':
                        _typeEnabled[(int)TraceLevel.Msg] = setting;
                        continue;
                    case 'G':
                        _typeEnabled[(int)TraceLevel.Gen] = setting;
                        continue;
                    case 'C':
                        AddConsoleListener();
                        continue;
                    case 'O':
                        AddFileListener(StringTable.Bh(), false);
                        continue;
                    case 'L':
                        _timestampFormat = StringTable.BN();
                        continue;
                    case 'S':
                        _timestampFormat = StringTable.BN();
                        continue;
                    case 'Q':
                        _timestampFormat = null;
                        continue;
                    case 'T':
                        _deltaMs = true;
                        continue;
                    case '-':
                        setting = false;
                        continue;
                    case '+':
                        setting = true;
                        continue;
                    // '!' is the only case that leaves the switch with break instead of continue,
                    // so it is the only character that reaches the line setting Enabled to true.
                    case '!':
                        break;
                    default:
                        continue;
                }
                Enabled = true;
            }
        }

        public static void DisableType(TraceLevel level) {
            if ((int)level < _typeEnabled.Length) {
                _typeEnabled[(int)level] = false;
            }
        }

        /// <summary>
        /// With continuous flushing each listener is flushed right after its lines; otherwise
        /// FlushWriteQueue flushes all listeners once at the end.
        /// </summary>
        private static void WriteQueueTo(TraceListener listener) {
            foreach (string line in _writequeue) {
                listener.WriteLine(line);
            }
            if (_continous_flush) {
                listener.Flush();
            }
        }

        private static void NotifyMonitor() {
            foreach (string line in _writequeue) {
                _monitorCb(line);
            }
        }

        /// <summary>
        /// Holds the listener mutex for the whole pass so the listener list cannot change
        /// mid-write, and releases it in finally even if a listener throws.
        /// </summary>
        private static void FlushWriteQueue() {
            _listenerListMutex.WaitOne();
            try {
            foreach (TraceListener listener in _listeners) {
                WriteQueueTo(listener);
            }
            if (_monitorCb != null) {
                NotifyMonitor();
            }
            // Pending lines are cleared only after every listener and the monitor have seen them;
            // the flush time recorded here drives the 500 ms rule in WriterLoop.
            _writequeue.Clear();
            _dtLastFlush = DateTime.Now;
            if (!_continous_flush) {
                foreach (TraceListener listener in _listeners) {
                    listener.Flush();
                }
            }
            } finally {
                _listenerListMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Runs on the writer thread until Enabled becomes false, moving lines from _queue into
        /// _writequeue and deciding when to flush.
        /// </summary>
        static void WriterLoop() {
            bool flush = false;
            bool flushNow = false;
            bool flushDue = false;
            bool signaled = false;
            int queued = 0;
            int pending = 0;
            while (Enabled) {
                // Waits at most 100 ms for WriteTrace's signal, so the loop also wakes
                // periodically to flush lines that arrived earlier.
                signaled = _tracesToWrite.WaitOne(100, false);
                _queueMutex.WaitOne();
                queued = _queue.Count;
                pending = _writequeue.Count;
                _queueMutex.ReleaseMutex();
                flushNow = false;
                // Queued or pending lines count as a signal even on timeout, and more than 255
                // pending lines force an immediate flush.
                if (queued > 0 || pending > 0) {
                    signaled = true;
                    if (pending > 255) {
                        flushNow = true;
                    }
                }
                if (signaled) {
                    flush = false;
                    flushDue = false;
                    _queueMutex.WaitOne();
                    if (queued > 0 || pending > 0) {
                        // A flush is due once more than 500 ms have passed since the last one. For
                        // example, lines queued 300 ms after a flush stay pending until a later
                        // pass, unless a marker or the 255-line limit triggers one first.
                        if (DateTime.Now.Subtract(_dtLastFlush).TotalMilliseconds > 500) {
                            flushDue = true;
                        }
                        foreach (string line in _queue) {
                            // Lines starting with the flush marker that WriteTrace adds are
                            // requests for an immediate flush and are not written.
                            if (line.IndexOf(StringTable.Bn()) == 0) {
                                flushNow = true;
                            } else {
                                _writequeue.Add(line);
                            }
                        }
                        _queue.Clear();
                        if ((flushDue && _writequeue.Count > 0) || flushNow) {
                            flush = true;
                        }
                    }
                    _queueMutex.ReleaseMutex();
                    // FlushWriteQueue runs after the queue mutex is released, so callers of
                    // WriteTrace are not blocked while listeners write.
                    if (flush) {
                        FlushWriteQueue();
                    }
                    Thread.Sleep(1);
                }
            }
            // After logging is disabled, the remaining queued lines are moved across without flush
            // markers and flushed one last time.
            _queueMutex.WaitOne();
            _writequeue.AddRange(_queue.FindAll(item => item.message.IndexOf(StringTable.Bn()) != 0));
            _queue.Clear();
            _queueMutex.ReleaseMutex();
            FlushWriteQueue();
        }

        /// <summary>
        /// Starts the writer thread on first use; WriteTrace calls this while holding the queue
        /// mutex.
        /// </summary>
        private static void EnsureWriterStarted() {
            if (_writerTh == null) {
                _writerTh = new Thread(WriterLoop);
                _writerTh.Start();
            }
        }

        /// <summary>
        /// Returns false only when the filter callback rejects the line, and the callback may also
        /// rewrite the message through ref. deltaMs is the gap since the previously written line.
        /// </summary>
        private static bool WriteTrace(DateTime time, string symbol, string message) {
            bool accepted = true;
            _rawLineCount++;
            double deltaMs = time.Subtract(_dtLastWrite.ToUniversalTime()).TotalMilliseconds;
            if (_traceFilterCb != null) {
                accepted = _traceFilterCb(_rawLineCount, _lineCount, deltaMs, time, symbol, ref message);
                if (!accepted) {
                    return false;
                }
            }
            _queueMutex.WaitOne();
            // Gaps longer than 1.1 s add a line reporting the gap. Over 5 s that line is wrapped
            // in one separator line before and after, and over 15 s in two, so a 6000 ms gap adds
            // three queue entries and a 20000 ms gap adds five.
            if (deltaMs > 1100) {
                if (deltaMs > 5000) {
                    if (deltaMs > 15000) {
                        _queue.Add(StringTable.Bo());
                    }
                    _queue.Add(StringTable.Bo());
                }
                _queue.Add(StringTable.BP() + deltaMs.ToString(StringTable.Bp()) + StringTable.aC());
                if (deltaMs > 5000) {
                    _queue.Add(StringTable.Bo());
                    if (deltaMs > 15000) {
                        _queue.Add(StringTable.Bo());
                    }
                }
            }
            // The line is built as an optional app-name prefix, timestamp, optional delta, then
            // symbol and message, reusing one shared builder that is guarded by the queue mutex.
            _builder.Length = 0;
            if (!string.IsNullOrEmpty(_appName)) {
                _builder.Append(StringTable.k() + _appName + StringTable.L());
                _builder.Append(StringTable.U());
            }
            _builder.Append(FormatTimestamp(time));
            if (_deltaMs) {
                // Deltas above 9999.4 ms are shown as a fixed marker; smaller ones are truncated
                // to whole milliseconds, so 42.9 becomes 42.
                if (deltaMs > 9999.4) {
                    _builder.Append(StringTable.BQ());
                } else {
                    _builder.Append(StringTable.Bq() + ((int)deltaMs).ToString(StringTable.BR()));
                }
            }
            _builder.Append(StringTable.U());
            _builder.Append(symbol);
            _builder.Append(message);
            _lineCount++;
            // In synchronous console mode the line is printed directly, and neither the writer
            // thread nor the signal is used.
            if (!SynchConsoleMode) {
                _queue.Add(_builder.ToString());
                // Symbols listed in ImmediateFlushTypes add a flush marker after the line, so the
                // writer flushes without waiting for the 500 ms rule.
                if (ImmediateFlushTypes.IndexOf(symbol) >= 0) {
                    _queue.Add(StringTable.Bn());
                }
                EnsureWriterStarted();
            } else {
                Console.WriteLine(_builder.ToString());
            }
            _builder.Length = 0;
            // Rejected lines return before this point, so they do not reset the gap measurement.
            _dtLastWrite = time;
            _queueMutex.ReleaseMutex();
            if (!SynchConsoleMode) {
                // The signal is set after the mutex is released, so the woken writer can take the
                // mutex at once.
                _tracesToWrite.Set();
            }
            return accepted;
        }

        public static void LogIf(bool condition, string message) {
            if (condition) {
                Log(TraceLevel.Gen, message);
            }
        }

        public static void Log(TraceLevel level, string message) {
            if (_enabled) {
                bool show = _typeEnabled[(int)level];
                Interlocked.Increment(ref _diagCounters[(int)level]);
                // During the first 2500 ms after _dtStart, levels other than Debug are shown even
                // if their flag is off. The first hidden call after that window ends the startup
                // phase for good.
                if (_startup && !show) {
                    DateTime now = DateTime.Now;
                    if (now.Subtract(_dtStart).TotalMilliseconds > 2500) {
                        _startup = false;
                    } else {
                        if (level != TraceLevel.Debug) {
                            show = true;
                        }
                    }
                }
                if (show) {
                    DateTime now = DateTime.Now;
                    if (WriteTrace(now.ToUniversalTime(), LogSymbols[(int)level], message)) {
                        // About every 199 written lines, an extra line with both the current UTC
                        // and local time is written. Each WriteTrace call, including this stamp
                        // line, advances _lineCount.
                        if (_lineCount > _lineCountAbsTimeStampPrinted) {
                            _lineCountAbsTimeStampPrinted += 199;
                            DateTime utcNow = DateTime.Now.ToUniversalTime();
                            string symbol = StringTable.Bb();
                            string stamp = string.Concat(
                                StringTable.Br(),
                                DateTime.Now.ToUniversalTime().ToString(StringTable.BS()),
                                StringTable.Bs(),
                                DateTime.Now.ToString(StringTable.BS()),
                                StringTable.BT());
                            WriteTrace(utcNow, symbol, stamp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the caller's time and skips both the startup window and the diagnostic counters.
        /// </summary>
        public static void LogAt(DateTime time, TraceLevel level, string message) {
            if (_enabled && _typeEnabled[(int)level]) {
                WriteTrace(time.ToUniversalTime(), LogSymbols[(int)level], message);
            }
        }

        /// <summary>
        /// Written whenever logging is enabled, regardless of the level flags.
        /// </summary>
        public static void LogSystem(string message) {
            if (_enabled) {
                WriteTrace(DateTime.Now.ToUniversalTime(), StringTable.Bt(), message);
            }
        }

        public static void ReportError(string message) {
            Log(TraceLevel.Error, message);
        }

        public static void ReportWarn(string message) {
            Log(TraceLevel.Warn, message);
        }

        public static void NotifyWarn(string message) {
            Log(TraceLevel.Warn, message);
        }

        public static void ReportInfo(string message) {
            Log(TraceLevel.Info, message);
        }

        /// <summary>
        /// The console echo happens even when Gen lines are filtered out or logging is disabled.
        /// </summary>
        public static void LogAndEcho(string message) {
            Log(TraceLevel.Gen, message);
            Console.WriteLine(message);
        }

    }

    public partial class UdpTraceListener : TraceListener {
        /// <summary>
        /// Clears the running flag and starts an empty client map keyed by string.
        /// </summary>
        protected void InitState() {
            _upAndRunning = false;
            _UDPServerClients = new Dictionary<string, UdpClient>();
        }

        bool IsActive() {
            return true;
        }

        /// <summary>
        /// Stores the server list and port, then connects at once.
        /// </summary>
        public void SetServers(string servers, int port) {
            _UDPTraceServers = servers;
            _UDPServerPort = port;
            ConnectServers();
        }

        /// <summary>
        /// An existing key has its client replaced, so each key maps to at most one client.
        /// </summary>
        protected void AddServerClient(string key, UdpClient client) {
            if (_UDPServerClients.ContainsKey(key)) {
                _UDPServerClients[key] = client;
                return;
            }
            _UDPServerClients.Add(key, client);
        }

        /// <summary>
        /// Tries to connect lazily when not running. The message is silently dropped if the
        /// listener is still not running, if the port is 0, or if there are no clients.
        /// </summary>
        protected void SendToServers(string message) {
            if (!_upAndRunning) {
                ConnectServers();
                if (!_upAndRunning) {
                    return;
                }
            }
            if (_UDPServerPort == 0) {
                return;
            }
            if (_UDPServerClients.Count == 0) {
                return;
            }
            // The message is encoded once as UTF-8 and the same bytes go to every client; a send
            // that throws is ignored so the remaining clients still receive it.
            byte[] data = Encoding.UTF8.GetBytes(message);
            foreach (KeyValuePair<string, UdpClient> entry in _UDPServerClients) {
                try {
                    entry.Value.Send(data, data.Length);
                } catch (Exception) {
                }
            }
        }
    }

    // AES-128 cipher engine in counter (CTR) mode.
    public class AesStreamCipher {
        // Number of bits to be encrypted.
        const int NBITS = 128;

        // Number of bits per block.
        const int BLOCK_SIZE_BITS = 128;

        // Number of bits used for message counter.
        const int NMCBITS = 32;

        // Number of bytes used to encrypt and decrypt (Encrypt() or Decrypt() methods).
        const int NBYTES = 16;

        byte[] _decryptAuxKey;

        byte[] _encryptAuxKey;

        /// <summary>
        /// Per-message counter mixed into the nonce by StartEncryption or StartDecryption.
        /// </summary>
        uint _msgCounter;

        byte[] _aesCryptoKey;

        // AES static crypto data.
        readonly byte[] CRYPT_STATIC_DATA = new byte[] { 0x63, 0x7C, 0x77, 0x7B, 0xF2, 0x6B, 0x6F, 0xC5, 0x30, 0x01, 0x67, 0x2B, 0xFE, 0xD7, 0xAB, 0x76 };

        /// <summary>
        /// Index of the next keystream block within the current message; reset to 0 at each start.
        /// </summary>
        int _blockCount;

        RijndaelManaged _aesCipher;

        /// <summary>
        /// Per-message nonce derived from the IV, the message counter and an auxiliary key.
        /// </summary>
        byte[] _msgNonce = new byte[NBYTES];

        /// <summary>
        /// Holds the class's static data until SetIV or SetKeys overwrites it byte by byte.
        /// </summary>
        byte[] _IV = new byte[NBYTES];

        // Creates a AES cipher wrapper.
        public AesStreamCipher() {
            // ECB with no padding turns the cipher into a plain single-block AES function, and
            // ComputeCounterBlock builds counter mode on top of it.
            _aesCipher = new RijndaelManaged();
            _aesCipher.BlockSize = BLOCK_SIZE_BITS;
            _aesCipher.KeySize = NBITS;
            _aesCipher.Mode = CipherMode.ECB;
            _aesCipher.Padding = PaddingMode.None;
            SetIV(CRYPT_STATIC_DATA);
        }

        // Sets a static 128 bit (16 bytes) Crypto Key to be used by the
        // encryption algorithm.
        public void SetCryptoKey(byte[] key) {
            // Copies up to 16 bytes; shorter input leaves the rest zero and longer input is cut,
            // so a 10-byte key gets six trailing zero bytes.
            _aesCryptoKey = new byte[NBYTES];
            for (int index = 0; index < key.Length && index < _aesCryptoKey.Length; index++) {
                _aesCryptoKey[index] = key[index];
            }
        }

        // Sets a static 128 bit (16 bytes) Initialization Vector to be used by the
        // encryption algorithm.
        public void SetIV(byte[] iv) {
            // Copies into the existing array, so a shorter IV leaves the remaining bytes of the
            // previous IV in place.
            for (int index = 0; index < iv.Length && index < _IV.Length; index++) {
                _IV[index] = iv[index];
            }
        }

        // Sets a unique, static 128 bit (16 bytes) Decrypt Auxiliary Key to be used by the
        // decrypt algorithm (CTR).
        public void SetDecryptAuxKey(byte[] key) {
            // Decrypting reproduces the sender's keystream only when this key equals the sender's
            // encrypt auxiliary key and the crypto key, IV and message counter also match.
            _decryptAuxKey = new byte[NBYTES];
            for (int index = 0; index < key.Length && index < _decryptAuxKey.Length; index++) {
                _decryptAuxKey[index] = key[index];
            }
        }

        // Sets a unique, static 128 bit (16 bytes) Encrypt Auxiliary Key to be used by the
        // encrypt algorithm (CTR).
        public void SetEncryptAuxKey(byte[] key) {
            _encryptAuxKey = new byte[NBYTES];
            for (int index = 0; index < key.Length && index < _encryptAuxKey.Length; index++) {
                _encryptAuxKey[index] = key[index];
            }
        }

        // Sets the crypto key and the IV.
        public void SetKeys(byte[] key, byte[] iv) {
            SetCryptoKey(key);
            SetIV(iv);
        }

        // Generate a 128 bit AES KEY and IV.
        public void GenerateKeyPair(out byte[] key, out byte[] iv) {
            // Uses a separate instance, so the generated key and IV are only returned and not
            // applied to this cipher; pass them to SetKeys for that.
            RijndaelManaged generator = new RijndaelManaged();
            generator.BlockSize = BLOCK_SIZE_BITS;
            generator.KeySize = NBITS;
            generator.Mode = CipherMode.ECB;
            generator.Padding = PaddingMode.None;
            generator.GenerateKey();
            generator.GenerateIV();
            key = generator.Key;
            iv = generator.IV;
        }

        // Sets the message counter
        public void StartDecryption(uint messageCounter) {
            // The crypto key and decrypt auxiliary key must already be set, because the nonce is
            // computed here right away.
            _msgCounter = messageCounter;
            _blockCount = 0;
            BuildNonce(_decryptAuxKey);
        }

        // Decrypts the content
        public int Decrypt(byte[] data, int length, out byte[] result) {
            // Same operation as Encrypt: counter mode XORs with a keystream, so applying it twice
            // restores the data.
            return Transform(data, length, out result);
        }

        public void EndDecryption() {
        }

        /// <summary>
        /// Handles a whole message in one call, starting from block 0.
        /// </summary>
        public int DecryptMessage(uint messageCounter, byte[] data, out byte[] result) {
            StartDecryption(messageCounter);
            int count = Decrypt(data, data.Length, out result);
            EndDecryption();
            return count;
        }

        // Sets the message counter.
        public void StartEncryption(uint messageCounter) {
            // Uses the encrypt auxiliary key for the nonce, so encryption and decryption differ
            // only in which auxiliary key they use.
            _msgCounter = messageCounter;
            _blockCount = 0;
            BuildNonce(_encryptAuxKey);
        }

        // Encrypts the contents.
        public int Encrypt(byte[] data, int length, out byte[] result) {
            return Transform(data, length, out result);
        }

        // Encrypts/decrypts the given number of bytes of data with the keystream.
        private int Transform(byte[] data, int length, out byte[] result) {
            // Each call uses every keystream block it fetches once, and _blockCount carries over
            // between calls, so only chunks whose length is a multiple of 16 continue the
            // keystream without gaps. For length 20, blocks 0 and 1 are used, 20 bytes are
            // returned, the last 12 keystream bytes are dropped, and the next call starts at block
            // 2.
            List<byte> output = new List<byte>();
            byte[] keystream = new byte[NBYTES];
            int pos = 0;
            while (pos < length) {
                GetKeystreamBlock((uint)_blockCount, out keystream);
                _blockCount++;
                foreach (byte keyByte in keystream) {
                    if (pos < length) {
                        output.Add((byte)(data[pos] ^ keyByte));
                    }
                    pos++;
                }
            }
            result = output.ToArray();
            return output.Count;
        }

        public void EndEncryption() {
        }

        // Encrypts the whole message.
        public int EncryptMessage(uint messageCounter, byte[] data, out byte[] result) {
            StartEncryption(messageCounter);
            int count = Encrypt(data, data.Length, out result);
            EndEncryption();
            return count;
        }

        /// <summary>
        /// The nonce is the AES encryption, under the auxiliary key, of the IV XORed with the
        /// message counter.
        /// </summary>
        private void BuildNonce(byte[] auxKey) {
            ComputeCounterBlock(_msgCounter, auxKey, _IV, out _msgNonce);
        }

        /// <summary>
        /// Keystream block i is the AES encryption, under the crypto key, of the nonce XORed with
        /// i.
        /// </summary>
        private void GetKeystreamBlock(uint blockIndex, out byte[] block) {
            ComputeCounterBlock(blockIndex, _aesCryptoKey, _msgNonce, out block);
        }

        /// <summary>
        /// The four counter bytes from BitConverter, in machine byte order, are repeated across all
        /// 16 bytes. For counter 1 on a little-endian machine, bytes 0, 4, 8 and 12 of the nonce
        /// are XORed with 1 and the rest stay unchanged.
        /// </summary>
        private void ComputeCounterBlock(uint counter, byte[] key, byte[] nonce, out byte[] block) {
            block = new byte[NBYTES];
            byte index = 0;
            byte[] input = new byte[NBYTES];
            byte[] counterBytes = new byte[4];
            counterBytes = BitConverter.GetBytes(counter);
            for (index = 0; index < NBYTES; index++) {
                input[index] = (byte)(nonce[index] ^ counterBytes[index % 4]);
            }
            EncryptBlock(input, key, null, out block);
        }

        private void EncryptBlock(byte[] input, byte[] key, byte[] iv, out byte[] output) {
            output = null;
            // A new encryptor is created for each block, and the IV is null because ECB does not
            // use one.
            ICryptoTransform encryptor = _aesCipher.CreateEncryptor(key, iv);
            using (MemoryStream buffer = new MemoryStream()) {
                using (CryptoStream stream = new CryptoStream(buffer, encryptor, CryptoStreamMode.Write)) {
                    stream.Write(input, 0, input.Length);
                    // With no padding the input must be exactly one 16-byte block, and the output
                    // is that block encrypted.
                    stream.FlushFinalBlock();
                    output = buffer.ToArray();
                }
            }
        }
    }
}
