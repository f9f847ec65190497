/*
 * Binds one media connection to one protocol and runs transaction items through a single
 * TransactionItemProcessingQueue. Posted items reach ProcessTextTransactionItem, which handles the
 * virtual open, close, job-start and job-end markers, switches media parameters or protocol to
 * match the originating text transaction, connects on demand with a timeout and retries, and
 * executes the item through the protocol with retries. Protocol results come back through
 * ProtocolCallBackHandler, which tracks progress, counts errors and copies response data into a
 * response text transaction cached on the request. At job end, ProcessingEventHandler completes
 * that response and hands it to the completion callback. Media events set shared failure flags
 * that later items read to mute and terminate the remaining work; NetworkConnectionCleanUp clears
 * them.
 */
namespace Norvinia.Protocol
{
    using Norvinia.Diagnostics;
    using Norvinia.Media;
    using Norvinia.Protocol.Transaction;
    using Norvinia.Queue;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    public class NetworkConnection
    {
        public delegate void HandleNetworkConnectionEventDlg(bool connected, NetworkConnection connection);
        public delegate void HandleNetworkConnectionMediaEvDlg(NetworkConnection connection, IMediaInterface.eventCode code);
        public delegate void HandleTextTrnCompletion(NetworkConnection connection, TextTransactionItem item, bool withoutRequest);
        /// <summary>
        /// The three NBI delegates are used only by checkTTIpresence, keyed by AppConnectionId: one
        /// counts waiting incoming jobs, one reads the front text transaction and one hands it over
        /// for processing.
        /// </summary>
        public delegate int dlgNBIGetIncomingJobsCount(string connectionId);
        public delegate TextTransactionItem dlgNBIProcessTTI(NetworkConnection connection, TextTransactionItem item);
        public delegate TextTransactionItem dlgNBIReadFrontTTI(string connectionId);

        /// <summary>
        /// Invoked from callTextTrnCompletionCallBackHandler with the finished response; the third
        /// argument tells whether a request was matched to it.
        /// </summary>
        private HandleTextTrnCompletion _textTrnCompleteCallBackHandler;
        private dlgNBIGetIncomingJobsCount _getIncomingJobsCount;
        private dlgNBIReadFrontTTI _readFrontTTI;
        private dlgNBIProcessTTI _processTTI;
        private IMediaInterface _mediaConn;
        private IProtocol _protocol;
        /// <summary>
        /// Reusable receive buffer for the RX_BYTES event. It is cleared after every hand-off, so
        /// the protocol only ever sees the chunk from the latest read.
        /// </summary>
        private List<byte> _incomingData = new List<byte>();
        private HandleNetworkConnectionEventDlg _NetworkConnectionEventFunc;
        private HandleNetworkConnectionMediaEvDlg _NetworkConnectionMediaEvFunc;
        /// <summary>
        /// Refreshed by RmtBusyPropagation at each activity point: delay slices, connect attempts,
        /// protocol callbacks and execution steps.
        /// </summary>
        private DateTime _lastSendReceiveTime = DateTime.Now;
        private DateTime _lastTrnExecTime = DateTime.Now;
        private TransactionItemProcessingQueue _JobItems;
        private int _totalWaitForResponseTime;
        private int _totalCallBackInvocations;
        private int _totalBytesReceived;
        private int _totalBytesSent;
        /// <summary>
        /// These two hold the item now being worked on, which MediaEventHandler uses to attach
        /// connection error text. ProcessTextTransactionItem sets them and
        /// createTextTransactionResponse clears them.
        /// </summary>
        private TextTransactionItem _lastTTIwork = null;
        private TransactionItem _lastTrnItemWork = null;
        /// <summary>
        /// Set to true by the UPSTREAM_RVCID_RCVD media event. Inbound connections report loss to
        /// the connection handler on every media error. Outbound ones report it once, through
        /// DisconnectEx or the connect failure path.
        /// </summary>
        public bool AppIsInbound = false;
        /// <summary>
        /// One-shot latch: the connection handler gets false at most once per instance through the
        /// paths that check it. Nothing in this class clears it, and NetworkConnectionCleanUp
        /// leaves it set.
        /// </summary>
        private bool _connectTmoOccured = false;
        /// <summary>
        /// Failed is set by connect failures and by the DISCONNECTED and error media events. Lost
        /// is set only by the error media events. Aborted is set when VIRT_CLOSE arrives while
        /// connected. VIRT_TTI_JOB_END reads all three to decide whether to disconnect.
        /// </summary>
        private bool _xConnectionFailed = false;
        private bool _xConnectionAborted = false;
        private bool _xConnectionLost = false;
        private int _totalConnectExceptions;
        private int _totalDisconnectExceptions;
        private int _totalOrphanResponses;
        /// <summary>
        /// AppConnectionId is the key given to the incoming-job delegates. UUID is a per-instance
        /// GUID that appears in traces, so two instances on the same media id can be told apart.
        /// </summary>
        public string AppConnectionId = df.gs.B();
        public string AppConnectionRVCID = df.gs.B();
        public string UUID = Guid.NewGuid().ToString(df.gs.DW());
        protected bool _auto_close_after_work_done = false;
        /// <summary>
        /// Starts signalled and acts as a gate, so only one pending-work check runs at a time.
        /// TriggerNewTTICheck takes it, and it is released either right away or by checkTTIpresence
        /// on each of its return paths.
        /// </summary>
        private AutoResetEvent ev_JobsPendingToQueue = new AutoResetEvent(true);
        /// <summary>
        /// Used when the text transaction gives no connect timeout, or gives one outside 0..59999
        /// ms.
        /// </summary>
        private int _connect_timeout_ms = 13000;
        /// <summary>
        /// Extra settling delay applied only when Open succeeded after at least one failed attempt
        /// on a media that had no RVCID.
        /// </summary>
        private int _delay_after_forced_connect_ms = 1500;
        /// <summary>
        /// While false, NetworkConnectionJobExceptionHandler is registered with the queue as its
        /// exception handler.
        /// </summary>
        private bool _give_incoming_jobs_consumed_event = false;
        /// <summary>
        /// Last media id seen, kept so GetCID still returns an id after _mediaConn has been set to
        /// null by a disconnect.
        /// </summary>
        protected string _mediaConnIdCacheCopy = string.Empty;
        protected string _connectionFailureReasonCore = df.gs.B();
        protected string _connectionFailureReason = df.gs.B();
        /// <summary>
        /// Serialises the open sequence in ConnectEx with the close sequence in DisconnectEx, so
        /// one cannot interleave with the other.
        /// </summary>
        private object _disconnectLockObject = new object();
        private object _incomingTrnItemLockObject = new object();
        /// <summary>
        /// While set, MediaDataHandler drops outgoing writes and RX_BYTES drops incoming data.
        /// MuterHandlingForClose sets it and NetworkConnectionCleanUp clears it.
        /// </summary>
        private bool _sendingMuted = false;
        /// <summary>
        /// When true, TriggerNewTTICheck and checkTTIpresence both return early without pulling new
        /// work.
        /// </summary>
        private bool _xConnectionFailureIndication = false;

        public IProtocol Protocol
        {
            get
            {
                return this._protocol;
            }
        }

        /// <summary>
        /// No connection or media event handlers are registered here, so callers attach them
        /// afterwards. Throws ArgumentException when the media's text-handshake setting disagrees
        /// with the protocol's text mode.
        /// </summary>
        public NetworkConnection(IMediaInterface mediaConn, IProtocol protocol)
        {
            this.CreateNetworkConnectionCallerMode(mediaConn, protocol, null, null);
        }
        /// <summary>
        /// Clears the wait time, the callback count and the sent counter. The received-byte and
        /// exception counters keep their values.
        /// </summary>
        public void ResetDiagnostics()
        {
            this._totalWaitForResponseTime = 0;
            this._totalCallBackInvocations = 0;
            this._totalBytesSent = 0;
        }
        public void SetConnectionHandler(HandleNetworkConnectionEventDlg dlg)
        {
            this._NetworkConnectionEventFunc = dlg;
        }
        public void SetMediaEventHandler(HandleNetworkConnectionMediaEvDlg dlg)
        {
            this._NetworkConnectionMediaEvFunc = dlg;
        }

        private void TriggerConnectionHandler(bool state)
        {
            if (this._NetworkConnectionEventFunc != null)
                this._NetworkConnectionEventFunc(state, this);
        }
        /// <summary>
        /// Asks the media for its id whenever media exists and caches the result. With no media it
        /// returns the cached copy, which is empty until the first successful lookup.
        /// </summary>
        public string GetUniqueConnectionId()
        {
            if (this._mediaConn != null)
            {
                _mediaConnIdCacheCopy = this._mediaConn.GetUniqueMediaConnectionId();
                return _mediaConnIdCacheCopy;
            }
            else
            {
                return _mediaConnIdCacheCopy;
            }
        }
        public string GetCID()
        {
            return GetUniqueConnectionId();
        }

        /// <summary>
        /// Resets the failure reasons, the mute flag and the failed, lost and aborted flags, but
        /// not _connectTmoOccured. It runs at construction, before each real open attempt, and on
        /// VIRT_OPEN and VIRT_TTI_JOB_START, so each job starts with clean connection state.
        /// </summary>
        private void NetworkConnectionCleanUp()
        {
            Trace.NMIWrite(GetCID(), df.gs.Dw() + GetCID() + df.gs.DX() + this.UUID + df.gs.Dx());
            this._connectionFailureReason = df.gs.B();
            this._connectionFailureReasonCore = df.gs.B();
            this._sendingMuted = false;
            this._xConnectionFailed = false;
            this._xConnectionLost = false;
            this._xConnectionAborted = false;
        }
        /// <summary>
        /// The media must be stored before cleanup and GetCID, so traces and the protocol trace
        /// names use its real id. The protocol's default send function is bound to
        /// MediaDataHandler, so protocol output obeys the mute flag.
        /// </summary>
        private void CreateNetworkConnectionCallerMode(IMediaInterface mediaConn, IProtocol protocol, HandleNetworkConnectionEventDlg extEventHandler, HandleNetworkConnectionMediaEvDlg mediaEventHandler)
        {
            this.ResetDiagnostics();
            this.SetConnectionHandler(extEventHandler);
            this.SetMediaEventHandler(mediaEventHandler);
            this._mediaConn = mediaConn;
            this.NetworkConnectionCleanUp();
            this.AppConnectionRVCID = this._mediaConn.GetMediaRVCID();
            this._mediaConn.SetEventHandler(new IMediaInterface.eventHandler(this.MediaEventHandler));
            this._protocol = protocol;
            this._protocol.SetCallBackHandler(new IProtocol.ProtocolCallback(this.ProtocolCallBackHandler));
            string cid = GetCID();
            this._protocol.SetTraceName(this._protocol.Name + df.gs.Dn() + cid);
            this._protocol.SetMediaTraceName(cid);
            this._protocol.SetDefaultSendFunction(new TransactionItem.sendData(this.MediaDataHandler));
            // XOR fails only on a mismatch. A text handshake with a text protocol passes, as does
            // neither, but a text handshake with a non-text protocol throws. Because the queue is
            // created after this check, a throw leaves no queue behind.
            if (this._mediaConn.IsTextHandshakeSelected() ^ this._protocol.IsTextProtocol())
            {
                Trace.Error(GetCID(), df.gs.DY() + GetCID());
                throw new ArgumentException(df.gs.Dy() + this._mediaConn.IsTextHandshakeSelected().ToString() + df.gs.DZ() + this._protocol.IsTextProtocol().ToString());
            }
            // The queue calls ProcessTextTransactionItem for each posted item and
            // OnAllWorkConsumed when it runs empty. The exception handler is passed only while
            // _give_incoming_jobs_consumed_event is false.
            this._JobItems = new TransactionItemProcessingQueue(new TransactionItemProcessingQueue.appJobHandlerNewDelegate(this.ProcessTextTransactionItem), _give_incoming_jobs_consumed_event ? null : new TransactionItemProcessingQueue.appJobExceptionHandlerDelegate(this.NetworkConnectionJobExceptionHandler), cid, new TransactionItemProcessingQueue.appAllWorkConsumedDelegate(this.OnAllWorkConsumed), 1);
        }

        /// <summary>
        /// With disposeCurrent, the old media is closed and dropped before the swap. If Close
        /// throws, the reference stays and has its event handler detached below, provided it
        /// differs from the new one. The new media gets MediaEventHandler attached. Always returns
        /// true.
        /// </summary>
        public bool SwitchMediaInterfaceTo(IMediaInterface mediaConn, bool disposeCurrent)
        {
            Trace.Info(df.gs.Dz() + GetCID());
            if (this._mediaConn != null) {
                if (disposeCurrent) {
                    try {
                        Trace.Debug(df.gs.dA());
                        this._mediaConn.Close();
                        this._mediaConn = null;
                    } catch (Exception ex) {
                        Trace.Warning(df.gs.da() + ex.Message);
                    }
                }
            }
            if (mediaConn != this._mediaConn) {
                if (this._mediaConn != null) {
                    Trace.Debug(df.gs.dB());
                    this._mediaConn.SetEventHandler(null);
                }
            }
            this._mediaConn = mediaConn;
            if (this._mediaConn != null) {
                Trace.Debug(df.gs.db());
                this._mediaConn.SetEventHandler(new IMediaInterface.eventHandler(this.MediaEventHandler));
            }
            return true;

        }
        /// <summary>
        /// The cstr argument is used only when the media reports an empty used connection string.
        /// Otherwise the media's own used string is applied again, so an already configured media
        /// keeps its settings.
        /// </summary>
        protected bool SwitchMediaParamsTo(string cstr)
        {
            Trace.Info(GetCID(), df.gs.dC() + GetCID());
            if (this._mediaConn.GetUsedMediaConnectionString().Length > 0) {
                this._mediaConn.ApplyMedia(this._mediaConn.GetUsedMediaConnectionString());
            } else {
                this._mediaConn.ApplyMedia(cstr);
            }
            return true;
        }
        /// <summary>
        /// A name without ':' gets a suffix appended before the factory lookup. A null result
        /// returns false and keeps the current protocol. Otherwise the new protocol is wired up
        /// exactly as in the constructor. The handshake check runs after the new protocol is
        /// installed, so a mismatch throws with it already in place.
        /// </summary>
        protected bool SwitchProtocolTo(string protstr)
        {
            Trace.Info(GetCID(), df.gs.dc() + GetCID());
            if (protstr.IndexOf(':') < 0) {
                protstr += df.gs.aJ();
            }
            IProtocol protoconn = ProtocolFactory.GetProtocol(protstr);
            if (protoconn == null) {
                return false;
            }
            this._protocol = null;
            this._protocol = protoconn;
            this._protocol.SetCallBackHandler(new IProtocol.ProtocolCallback(this.ProtocolCallBackHandler));
            this._protocol.SetTraceName(this._protocol.Name + df.gs.Dn() + GetCID());
            this._protocol.SetMediaTraceName(GetUniqueConnectionId());
            this._protocol.SetDefaultSendFunction(new TransactionItem.sendData(this.MediaDataHandler));
            if (this._mediaConn.IsTextHandshakeSelected() ^ this._protocol.IsTextProtocol()) {
                Trace.Error(GetCID(), df.gs.dD() + GetCID());
                throw new ArgumentException(df.gs.dd() + this._mediaConn.IsTextHandshakeSelected().ToString() + df.gs.DZ() + this._protocol.IsTextProtocol().ToString());
            }
            return true;
        }
        /// <summary>
        /// The finalizer stops the queue and closes an open media, ignoring any close exception.
        /// </summary>
        ~NetworkConnection()
        {
            if (null != this._JobItems) {
                this._JobItems.Stop();
                this._JobItems = null;
            }
            if (null != this._mediaConn) {
                if (this._mediaConn.IsOpen()) {
                    try {
                        this._mediaConn.Close();
                    } catch (Exception) {
                        ;
                    }
                }
                this._mediaConn = null;
            }
        }
        private void RmtBusyPropagation()
        {
            this._lastSendReceiveTime = DateTime.Now;
        }

        /// <summary>
        /// Sleeps in slices while stamping activity before each one, so the connection stays marked
        /// busy. A step of 0, or one larger than the total, becomes the total, and any step is
        /// capped at 1000 ms. Example (1500, 0): step 1500 becomes 1000, then it sleeps about 1000
        /// ms and then about 500 ms. A total of 0 or less exits after one pass without sleeping.
        /// </summary>
        protected void MakeDelayWithActivity(int msDelayTotalWanted, int msMaxDelayForStep)
        {
            DateTime dEnter = DateTime.Now;
            DateTime dNow = DateTime.Now;
            int ims = 0;
            int iDelayRmng = 0;

            if (msMaxDelayForStep == 0 || msMaxDelayForStep > msDelayTotalWanted) {
                msMaxDelayForStep = msDelayTotalWanted;
            }
            if (msMaxDelayForStep > 1000) {
                msMaxDelayForStep = 1000;
            }
            Trace.Debug(GetCID(), df.gs.dj() + msDelayTotalWanted.ToString() + df.gs.dK() + msMaxDelayForStep.ToString() + df.gs.f());
            do {
                dNow = DateTime.Now;
                ims = (int)dNow.Subtract(dEnter).TotalMilliseconds;
                iDelayRmng = msDelayTotalWanted - ims;
                if (ims > msDelayTotalWanted) {
                    iDelayRmng = 0;
                }
                if (ims < msDelayTotalWanted) {
                    this.RmtBusyPropagation();
                    if (iDelayRmng < msMaxDelayForStep) {
                        Thread.Sleep(iDelayRmng);
                    } else {
                        Thread.Sleep(msMaxDelayForStep);
                    }
                }
            } while (iDelayRmng > 0);
            this.RmtBusyPropagation();
        }

        /// <summary>
        /// Records one connection error on the text transaction and builds two failure reasons,
        /// returning the device-facing one through device_cstr. It then terminates the transaction,
        /// sets the failed flag and reports the loss once. It always returns false, so callers can
        /// return its result directly.
        /// </summary>
        protected bool createConnectFailureIndicent(int jobId, TextTransactionItem origTTI, int ms_connect_take, ref string device_cstr, string conn_failure_reason)
        {
            int errs_added = 0;

            if (origTTI != null) {
                errs_added = origTTI.IncConnErrorsOccured();
                Trace.Debug(GetCID(), df.gs.dk() + errs_added.ToString());
            }
            this._connectionFailureReasonCore = GetUniqueConnectionId() + df.gs.E() + conn_failure_reason;
            device_cstr = df.gs.dL() + conn_failure_reason;
            this._connectionFailureReason = df.gs.dl() + GetCID() + df.gs.E() + conn_failure_reason;
            this.MuteAndTerminateTextTransaction(jobId, origTTI, df.gs.dM(), this._connectionFailureReason);
            Trace.Error(GetCID(), df.gs.dm() + errs_added.ToString() + df.gs.dN() + ms_connect_take.ToString() + df.gs.dn() + GetCID() + df.gs.E() + conn_failure_reason);
            this._xConnectionFailed = true;
            if (!this._connectTmoOccured) {
                this._connectTmoOccured = true;
                this.TriggerConnectionHandler(false);
            }
            return false;
        }
        /// <summary>
        /// Connects with no job id and no text transaction, so the default timeout applies and no
        /// transaction is marked.
        /// </summary>
        public bool Connect()
        {
            string device_cstr = df.gs.B();
            return ConnectEx(0, null, ref device_cstr);
        }

        /// <summary>
        /// Already-open media returns true at once. The timeout comes from the text transaction's
        /// contmoms when it is 0..59999, and otherwise from _connect_timeout_ms. For example, 70000
        /// falls back to 13000, while 0 is accepted and makes the first failed Open final.
        /// </summary>
        protected bool ConnectEx(int jobId, TextTransactionItem origTTI, ref string device_cstr)
        {
            bool cntDone = false;
            DateTime dEnter = DateTime.Now;
            int connectExceptions = 0;
            int ms_trycon_take = 0;
            bool alreadyopen = false;
            device_cstr = df.gs.B();

            Trace.Msg(GetCID(), df.gs.dO() + GetCID() + df.gs.@do() + this.UUID);
            if (this._mediaConn == null) {
                Trace.Warn(GetCID(), df.gs.dO() + GetCID() + df.gs.@do() + this.UUID + df.gs.dP());
                return false;
            }
            if (this._mediaConn.IsOpen()) {
                return true;
            }
            int alotted_connecttime_ms = this._connect_timeout_ms;
            if (origTTI != null) {
                if (origTTI.Content.contmoms > -1) {
                    alotted_connecttime_ms = origTTI.Content.contmoms;
                    if (alotted_connecttime_ms < 0 || alotted_connecttime_ms > 59999) {
                        alotted_connecttime_ms = this._connect_timeout_ms;
                    }
                }
            }

            // The open state is checked again under the lock, so an open completed by another
            // caller while this one waited is not repeated. alreadyopen records whether the media
            // already has an RVCID.
            lock (this._disconnectLockObject) {
                if (!this._mediaConn.IsOpen()) {
                    this.NetworkConnectionCleanUp();
                    alreadyopen = this._mediaConn.GetMediaRVCID().Length > 0;

                    Trace.Msg(GetCID(), df.gs.dO() + GetCID() + df.gs.@do() + this.UUID + df.gs.dp() + alotted_connecttime_ms.ToString() + df.gs.dQ() + alreadyopen.ToString().ToLower());
                    string conn_failure_reason = df.gs.B();
                    // Each failed Open waits about 1 s and retries until the elapsed time reaches
                    // the allotted time. With 3000 ms and instant failures, attempts run at about
                    // 0, 1000, 2000 and 3000 ms, and the last one returns the failure incident.
                    do {
                        if (!cntDone) {
                            cntDone = true;
                            this.RmtBusyPropagation();
                            conn_failure_reason = df.gs.B();
                            try {
                                this._mediaConn.Open();
                            } catch (Exception ec) {
                                cntDone = false;
                                connectExceptions++;
                                conn_failure_reason = ec.Message;
                            }
                            ms_trycon_take = (int)DateTime.Now.Subtract(dEnter).TotalMilliseconds;
                            if (!cntDone) {
                                if (ms_trycon_take >= alotted_connecttime_ms || alotted_connecttime_ms <= 0) {
                                    return this.createConnectFailureIndicent(jobId, origTTI, ms_trycon_take, ref device_cstr, conn_failure_reason);
                                }
                                Trace.Debug(GetCID(), df.gs.dq() + GetCID() + df.gs.dR() + ms_trycon_take.ToString() + df.gs.dr() + alotted_connecttime_ms.ToString() + df.gs.dS() + connectExceptions.ToString());
                                this.MakeDelayWithActivity(1000, 200);
                            }
                        }
                    }
                    while (!cntDone);
                    this.RmtBusyPropagation();
                    // The settling delay runs only when Open needed retries and the media had no
                    // RVCID before the attempt.
                    if (connectExceptions > 0 && !alreadyopen) {
                        if (cntDone) {
                            Trace.Debug(GetCID(), df.gs.ds());
                            Trace.Debug(GetCID(), df.gs.dT() + GetCID() + df.gs.@do() + this.UUID + df.gs.dt() + this._delay_after_forced_connect_ms.ToString() + df.gs.U());
                            Trace.Debug(GetCID(), df.gs.ds());
                            this.MakeDelayWithActivity(this._delay_after_forced_connect_ms, 200);
                        }
                    }
                    Trace.Msg(GetCID(), df.gs.dU() + GetCID() + df.gs.du() + alotted_connecttime_ms.ToString() + df.gs.dr() + this._connect_timeout_ms.ToString() + df.gs.U());
                } else {
                    Trace.Warn(GetCID(), df.gs.dO() + GetCID() + df.gs.dV());
                }
            }

            // A final check also covers the branch where the media was found open under the lock,
            // and an Open that returned without an exception yet left the media closed. Both
            // report through the same failure incident.
            bool rv = this._mediaConn.IsOpen();
            if (!rv) {
                ms_trycon_take = (int)DateTime.Now.Subtract(dEnter).TotalMilliseconds;
                return this.createConnectFailureIndicent(jobId, origTTI, ms_trycon_take, ref device_cstr, df.gs.dv());
            }

            return rv;
        }
        public bool IsConnected()
        {
            return (this._mediaConn != null && this._mediaConn.IsOpen());
        }
        public void Disconnect()
        {
            this.DisconnectEx(true, df.gs.dW());
        }

        public void Disconnect(string why)
        {
            this.DisconnectEx(true, why);
        }
        /// <summary>
        /// Returns early only when both media and protocol are null. Under the connect lock it
        /// stops the queue if asked, closes the media (dropping the reference only when it was
        /// open) and reports the loss once for outbound connections. The protocol is then nulled,
        /// which ends the retry loop in ProcessTextTransactionItem.
        /// </summary>
        public void DisconnectEx(bool forceWorkDone, string reason)
        {
            Trace.Msg(GetCID(), df.gs.dw() + forceWorkDone.ToString() + df.gs.dX() + reason + df.gs.dx() + this._xConnectionLost.ToString() + df.gs.@do() + this.UUID + df.gs.dY() + this.AppIsInbound.ToString());

            if (this._mediaConn == null && this._protocol == null) {
                Trace.Warn(GetCID(), df.gs.dy());
                return;
            }
            lock (this._disconnectLockObject) {
                if (null != this._protocol) {
                    if (forceWorkDone && this._JobItems != null) {
                        Trace.Debug(GetCID(), df.gs.dZ());
                        this._JobItems.Stop();
                    }

                    Trace.Debug(GetCID(), df.gs.dz() + GetCID() + df.gs.EA() + this._xConnectionLost.ToString());
                    if (null != this._mediaConn && this._mediaConn.IsOpen()) {
                        Trace.Msg(GetCID(), df.gs.dz() + GetCID() + df.gs.Ea());
                        try {
                            this._mediaConn.Close();
                        } catch (Exception) {
                            ;
                        }
                        this._mediaConn = null;
                    }

                    if (!this.AppIsInbound) {
                        Trace.Msg(GetCID(), df.gs.EB() + GetCID() + df.gs.Eb());
                        if (!this._connectTmoOccured) {
                            this._connectTmoOccured = true;
                            this.TriggerConnectionHandler(false);
                        }
                    }
                }
                this._protocol = null;
            }
            Trace.Debug(GetCID(), df.gs.EC());
        }

        public int PostJob(TransactionItem item)
        {
            return this.PostJobInternal(item);
        }
        /// <summary>
        /// The item's send function is bound to MediaDataHandler, so its writes obey the mute flag.
        /// Returns the queue's result, or -1 when there is no queue.
        /// </summary>
        private int PostJobInternal(TransactionItem item)
        {
            int rv = -1;

            item.SetSendFunction(new TransactionItem.sendData(this.MediaDataHandler));
            if (this._JobItems != null) {
                rv = this._JobItems.PostTransactionItem(item);
            }
            return rv;
        }
        private void ProcExTrace(string message)
        {
            Trace.Debug(GetCID(), message);
        }

        /// <summary>
        /// Called by the queue when it runs empty. It disconnects only when the protected
        /// auto-close flag is set.
        /// </summary>
        private void OnAllWorkConsumed(int inbJID, TransactionItem trn2work)
        {
            string logPreff = df.gs.Ec() + GetCID() + df.gs.E();

            this.ProcExTrace(logPreff + df.gs.ED());
            this.ProcExTrace(logPreff + df.gs.Ed());
            this.ProcExTrace(logPreff + df.gs.ED());
            if (this._auto_close_after_work_done) {
                this.ProcExTrace(logPreff + df.gs.EE());

                this.Disconnect();
            }
        }
        /// <summary>
        /// Builds a failed Response for trnRx, which must be a Request for the cast to work. The
        /// first source atom, if any, is copied with its data cleared, so the reply carries an
        /// error marker and no payload. Unless the item is protocol-internal, the reply goes
        /// through ProtocolCallBackHandler with expl as the message, which counts it as an error.
        /// </summary>
        private TransactionItem createTextTransactionResponse(int jobId, TextTransactionItem ttiReq, TransactionItem trnRx, string expl)
        {
            Response txt_resp = new Response((Request)trnRx);
            List<byte> emptyList = new List<byte>();
            BinaryDataAtom bdaError = null;

            if (trnRx.TrnData.Count > 0) {
                bdaError = new BinaryDataAtom(trnRx.TrnData.GetAt(0));
                bdaError.Data.Clear();
            } else {
                bdaError = new BinaryDataAtom(df.gs.B(), emptyList);
            }
            bdaError.OptErrorMsg = df.gs.Ee();
            txt_resp.TrnData.Add(bdaError);
            txt_resp.OptDelayMs = trnRx.OptDelayMs;
            if (null != ttiReq) {
                txt_resp.SetOriginalTextTransaction(ttiReq);
            }
            txt_resp.DoneOK = false;
            txt_resp.Valid = false;
            txt_resp.TriesLeft = 0;
            txt_resp.dtTrnStart = trnRx.dtTrnStart;
            txt_resp.NetwrkConnInternal = true;
            txt_resp.TrnDurationMs = trnRx.TrnDurationMs;
            if (!trnRx.IsProtocolInternal) {
                this.ProtocolCallBackHandler(IProtocol.cbType.RECEIVE_TRN_ITEM, (object)this, (TransactionItem)txt_resp, expl);
            } else {
                Trace.Debug(GetCID(), df.gs.EF() + GetCID() + df.gs.Ef() + jobId.ToString() + df.gs.EG());
            }
            this._lastTTIwork = null;
            this._lastTrnItemWork = null;
            return txt_resp;
        }
        /// <summary>
        /// Does nothing for a null transaction. The aborted status is set once. The error status is
        /// written only while the current one is shorter than 3 characters and the reason is longer
        /// than 2, so the first meaningful reason wins. For example, an empty status takes a reason
        /// of "timeout", and a later reason is then ignored.
        /// </summary>
        private void MuteAndTerminateTextTransaction(int jobId, TextTransactionItem txtTrnItemROWK, string protoOrOtherMuterSrc, string reason)
        {
            if (txtTrnItemROWK == null) {
                return;
            }
            if (txtTrnItemROWK.Aborted == false) {
                txtTrnItemROWK.Aborted = true;
                Trace.Error(GetCID(), df.gs.Eg() + GetCID() + df.gs.E() + protoOrOtherMuterSrc + df.gs.Ef() + jobId.ToString() + df.gs.EH() + reason);
                txtTrnItemROWK.Content.status = df.gs.dJ();
            }
            if (txtTrnItemROWK.Content.errorStatus.Length < 3 && reason.Length > 2) {
                Trace.Msg(GetCID(), df.gs.Eh() + GetCID() + df.gs.E() + protoOrOtherMuterSrc + df.gs.Ef() + jobId.ToString() + df.gs.EI() + reason);
                txtTrnItemROWK.Content.status = df.gs.dJ();
                txtTrnItemROWK.Content.errorStatus = reason;
            }
            return;
        }
        /// <summary>
        /// Marks the item as finished, failed and with no tries left, and terminates its text
        /// transaction. Virtual open and close items return null because they have no reply. Other
        /// items get a synthesised failure response that is also routed through the callback.
        /// </summary>
        private TransactionItem MuteSingleTransactionItem(int jobId, TextTransactionItem ttiReq, TransactionItem item, string reason)
        {
            item.SetDone = true;
            item.DoneOK = false;
            item.TriesLeft = 0;
            if (ttiReq != null) {
                ttiReq.OngoingClearAll();
            }
            this.MuteAndTerminateTextTransaction(jobId, ttiReq, df.gs.Ei(), reason);
            if (item.OperType == TransactionItem.trnOperType.VIRT_OPEN || item.OperType == TransactionItem.trnOperType.VIRT_CLOSE) {
                return null;
            }
            return this.createTextTransactionResponse(jobId, ttiReq, item, reason);
        }
        /// <summary>
        /// Like MuteSingleTransactionItem, but it flags the transaction as aborted for close, once,
        /// instead of aborted. Its only caller passes a non-null ttiReq.
        /// </summary>
        private TransactionItem AbortSingleTransactionItemForClose(int jobId, TextTransactionItem ttiReq, TransactionItem item)
        {
            item.SetDone = true;
            item.DoneOK = false;
            item.TriesLeft = 0;
            ttiReq.OngoingClearAll();
            if (ttiReq != null && !ttiReq.AbortedForClose) {
                ttiReq.AbortedForClose = true;
                Trace.Msg(GetCID(), df.gs.EJ() + GetCID() + df.gs.Ej());
                ttiReq.Content.status = df.gs.EK();
            }
            if (item.OperType == TransactionItem.trnOperType.VIRT_OPEN || item.OperType == TransactionItem.trnOperType.VIRT_CLOSE) {
                return null;
            }
            return this.createTextTransactionResponse(jobId, ttiReq, item, df.gs.Ek());
        }
        /// <summary>
        /// Waits in hops of at most 200 ms, stamping activity before each hop. For example, 450 ms
        /// becomes 200, 200 and then 50. A request of 0 or less returns at once, and 150000 ms or
        /// more is not waited at all, only logged as an error.
        /// </summary>
        public void MakeWait(string locator_msg, int tmo_requested)
        {
            int iStillWait = tmo_requested;

            if (tmo_requested <= 0) {
                return; // no delay required
            }
            if (iStillWait < 150000) {
                Trace.Debug(GetCID(), locator_msg + df.gs.EL() + iStillWait.ToString() + df.gs.El());
                while (iStillWait > 0) {
                    this.RmtBusyPropagation();
                    if (iStillWait > 200) { // hop over max 200ms
                        Thread.Sleep(200);
                        iStillWait -= 200;
                    } else {
                        Thread.Sleep(iStillWait);
                        iStillWait = 0;
                    }
                }
                Trace.Debug(GetCID(), locator_msg + df.gs.EL() + tmo_requested.ToString() + df.gs.EM());
            } else {
                Trace.Error(GetCID(), locator_msg + df.gs.Em() + iStillWait.ToString() + df.gs.EN());
            }
        }
        /// <summary>
        /// Looks at the first atom's CommonOp in lower case and compares it with fixed operation
        /// names. Only when muteFroClose is true does a match mute the connection, then either
        /// simulate a lost connection or disconnect. An atom that is missing or has no operation
        /// does nothing.
        /// </summary>
        private void MuterHandlingForClose(bool muteFroClose, int jobId, TextTransactionItem origTextTrn, TransactionItem item)
        {
            string logPreff = df.gs.En() + GetCID() + df.gs.Ef() + jobId.ToString();
            string forClose = muteFroClose ? df.gs.Eo() : df.gs.EO();
            BinaryDataAtom bda0 = item.TrnData.GetAt(0);
            if (bda0 == null) {
                Trace.Debug(GetCID(), logPreff + df.gs.EP());
                return;
            }
            if (bda0.CommonOp == null) {
                Trace.Debug(GetCID(), logPreff + df.gs.Ep());
                return;
            }
            Trace.Debug(GetCID(), logPreff + df.gs.EQ() + bda0.CommonOp + df.gs.Eq() + forClose);
            string commonOp = bda0.CommonOp.ToLower();
            if (commonOp == df.gs.ER()) {
                return;
            }
            if (commonOp == df.gs.Er() || commonOp == df.gs.ES()) {
                if (muteFroClose) {
                    Trace.Debug(GetCID(), logPreff + df.gs.ET() + forClose);
                    this._sendingMuted = true;
                    // Simulating CONNECTION_LOST sets the failed and lost flags and aborts the
                    // protocol transaction. Later items in the job are then muted, and job end
                    // disconnects.
                    this.MediaEventHandler(null, IMediaInterface.eventCode.CONNECTION_LOST);
                }
            } else if (commonOp == df.gs.Es()) {
                if (muteFroClose) {
                    Trace.Debug(GetCID(), logPreff + df.gs.ET() + forClose);
                    this._sendingMuted = true;
                    // Passing false leaves the queue running, so the VIRT_TTI_JOB_END marker that
                    // follows is still processed.
                    this.DisconnectEx(false, df.gs.Et());
                }
            }
        }
        /// <summary>
        /// Runs on the queue for each posted item. Virtual markers are handled in the switch. Real
        /// items are checked against the connection flags, the media and protocol are switched when
        /// needed, the connection is opened, and the protocol executes the item with retries. It
        /// returns the response linked to the item, a placeholder item, or null for close and job
        /// end.
        /// </summary>
        private TransactionItem ProcessTextTransactionItem(TransactionItem item, JobQueueMeta jobMeta)
        {
            int jobId = jobMeta.iJobId;
            int iResponseTrnItemsCount = 0;
            bool perform_execute = true;
            TransactionItem returnTrnItem = null;
            int dt_in_ms = 0;
            int trnTextItemCount = 0;
            string srcBDApresenceString = df.gs.EU();
            bool WasKbyeResend503_240 = false;

            // The first atom learns how many queue threads run and which one is running it,
            // presumably for the protocol's use.
            if (item != null && item.TrnData != null) {
                trnTextItemCount = item.TrnData.Count;
                if (trnTextItemCount >= 1) {
                    srcBDApresenceString = item.TrnData.GetAt(0).DataId;
                    item.TrnData.GetAt(0).Nuclei.in_parallel = jobMeta.ThreadCount;
                    item.TrnData.GetAt(0).Nuclei.in_threadidx = jobMeta.ThreadIndex;
                }
            }

            this.RmtBusyPropagation();
            this._lastTrnItemWork = item;
            TextTransactionItem ttiReq = item.GetOriginalTextTransaction();
            this._lastTTIwork = ttiReq;
            string queNdx = df.gs.Eu();
            string parallStr = df.gs.EV();
            string trnId = df.gs.Eu();

            if (ttiReq != null) {
                queNdx = ttiReq.GetWorkQueueId().ToString();
                parallStr = ttiReq.Content.parallelism.ToString();
                trnId = ttiReq.Content.trnid;
            }
            string logPreff = df.gs.Ev() + GetCID() + df.gs.EW() + trnId + df.gs.Ef() + item.TextTrnWorkQueueId.ToString() + df.gs.Ew() + jobId.ToString() + jobMeta.GetTraceId(df.gs.E());
            string logPreffn0oper = logPreff + df.gs.E() + item.GetTrnItemOperTypeAsText();
            switch (item.OperType) {
            // VIRT_OPEN only resets state and then breaks into the common path, so it still takes
            // part in media and protocol switching and the connect.
            case TransactionItem.trnOperType.VIRT_OPEN: {
                    this.NetworkConnectionCleanUp();
                    this.ProcExTrace(logPreff + df.gs.EX());
                    Trace.Msg(GetCID(), logPreff + df.gs.Ex() + trnId + df.gs.DQ() + queNdx);
                    this.ProcExTrace(logPreff + df.gs.EX());
                }
                break;
            // A close marker on a live connection sets the aborted flag, which makes job end
            // disconnect. It returns null, so no response is produced.
            case TransactionItem.trnOperType.VIRT_CLOSE: {
                    this.ProcExTrace(logPreff + df.gs.EX());
                    Trace.Msg(GetCID(), logPreff + df.gs.EY() + trnId + df.gs.DQ() + queNdx);
                    this.ProcExTrace(logPreff + df.gs.EX());
                    if (this.IsConnected()) {
                        this._xConnectionAborted = true;
                    }
                    perform_execute = false;
                    return null;
                }
            // Job start stamps the start time and resets the flags. For parallel jobs it clears
            // the protocol buffer once here when bufreset is -1 or at least 1, rather than per
            // item. perform_execute becomes false, so it still runs the switching below but is
            // never executed.
            case TransactionItem.trnOperType.VIRT_TTI_JOB_START: {
                    this.ProcExTrace(logPreff);
                    this.ProcExTrace(logPreff + df.gs.EX());
                    Trace.Msg(GetCID(), logPreff + df.gs.Ey() + trnId + df.gs.DQ() + queNdx + df.gs.EZ() + parallStr);
                    this.ProcExTrace(logPreff + df.gs.EX());
                    if (ttiReq != null) {
                        ttiReq.dtExecutionStart = DateTime.Now;
                        ttiReq.ExecSubJobsStarted = true;
                    }
                    this.NetworkConnectionCleanUp();

                    if (ttiReq != null && ttiReq.Content.parallelism > 1) {
                        if (ttiReq.Content.bufreset == -1 || ttiReq.Content.bufreset >= 1) {
                            Trace.Debug(GetCID(), logPreff + df.gs.E() + ttiReq.GetWorkQueueId().ToString() + df.gs.Ez());
                            this._protocol.ClearDataBuffer();
                        }
                    }
                    perform_execute = false;
                }
                break;
            // Job end first completes the response text transaction and passes it to
            // ProcessingEventHandler. It then disconnects with priority lost, then aborted, then
            // aborted-for-close. Only when none of these applies does it look for the next waiting
            // text transaction.
            case TransactionItem.trnOperType.VIRT_TTI_JOB_END: {
                    this.ProcExTrace(logPreff);
                    if (ttiReq != null) {
                        ttiReq.dtExecutionEnd = DateTime.Now;
                    }
                    this.ProcExTrace(logPreff + df.gs.EX());
                    string coreExecResult = df.gs.B();

                    if (ttiReq != null) {
                        ttiReq.ExecSubJobsEnded = true;
                        coreExecResult = ttiReq.GetWorkQueueId().ToString() + df.gs.Dv() + ttiReq.dtExecutionEnd.Subtract(ttiReq.dtExecutionStart).TotalMilliseconds.ToString(df.gs.cC()) + df.gs.eA();
                    }
                    coreExecResult += df.gs.ea() + this._xConnectionAborted.ToString();
                    coreExecResult += df.gs.eB() + this._xConnectionLost.ToString();
                    Trace.Msg(GetCID(), logPreff + df.gs.eb() + trnId + df.gs.DQ() + coreExecResult);
                    this.ProcExTrace(logPreff + df.gs.EX());
                    this.ProcExTrace(logPreff);
                    perform_execute = false;
                    bool processed = false;

                    if (ttiReq != null) {
                        TextTransactionItem respTxtItm = this.getRespTextTransaction(false, ttiReq);
                        this.ProcessingEventHandler(TransactionItem.trnType.RESPONSE, ttiReq, respTxtItm);
                    }
                    Trace.Msg(logPreff + df.gs.eC());
                    processed = false;
                    if (this._xConnectionLost) {
                        Trace.Msg(GetCID(), logPreff + df.gs.ec());
                        processed = true;
                        this.DisconnectEx(true, df.gs.eD());
                    } else if (_xConnectionAborted) {
                        Trace.Msg(GetCID(), logPreff + df.gs.ed());
                        processed = true;
                        this.DisconnectEx(true, df.gs.eE());
                    } else if (ttiReq != null && ttiReq.AbortedForClose) {
                        Trace.Msg(GetCID(), logPreff + df.gs.ee());
                        processed = true;
                        this.DisconnectEx(true, df.gs.eF());
                    }
                    if (!processed) {
                        this.TriggerNewTTICheck(df.gs.ef());
                    }
                    return null;
                }
            }

            if (ttiReq != null) {
                string reason = df.gs.B();
                // A failed or lost connection terminates the transaction before this item runs.
                // Lost takes precedence for the reason. With neither flag set, the reason stays
                // empty.
                if (this._xConnectionFailed || this._xConnectionLost) {
                    if (ttiReq.Aborted == false) {
                        Trace.Warn(GetCID(), logPreffn0oper + df.gs.eG() + ttiReq.GetWorkQueueId().ToString() + df.gs.eg());
                        if (this._xConnectionLost) {
                            reason = df.gs.eH();
                        } else if (this._xConnectionFailed) {
                            reason = df.gs.eh();
                        }
                        this.MuteAndTerminateTextTransaction(jobId, ttiReq, df.gs.eI(), reason);
                    }
                }
                // A timestamp more than a year old, such as the default DateTime in year 1, is
                // treated as unset and replaced with now.
                if (ttiReq.Content.exec_start_ts.Year < DateTime.Now.Year - 1) {
                    ttiReq.Content.exec_start_ts = DateTime.Now;
                }

                // Aborted-for-close is checked before plain abort. Virtual items skip both checks
                // so the job markers still run. In the plain-abort case the reason may be empty,
                // which leaves an existing error status unchanged.
                if (ttiReq.AbortedForClose && !item.IsVirtualOperation()) {
                    return this.AbortSingleTransactionItemForClose(jobId, ttiReq, item);
                }
                if (ttiReq.Aborted && !item.IsVirtualOperation()) {
                    Trace.Warn(GetCID(), logPreffn0oper + df.gs.ei() + srcBDApresenceString + df.gs.eJ() + trnTextItemCount.ToString() + df.gs.ej());
                    return this.MuteSingleTransactionItem(jobId, ttiReq, item, reason);
                }

                // The media is switched when its connection string differs from the one the text
                // transaction names.
                string cSTR = this._mediaConn.GetConnectionString();
                string neededCSTR = ttiReq.Content.media;
                if (cSTR != neededCSTR) {
                    Trace.Debug(GetCID(), logPreffn0oper + df.gs.E());
                    Trace.Debug(GetCID(), logPreffn0oper + df.gs.eK() + cSTR + df.gs.ek() + neededCSTR);
                    Trace.Debug(GetCID(), logPreffn0oper + df.gs.E());
                    this.SwitchMediaParamsTo(neededCSTR);
                }
                string neededPROT = df.gs.B();
                string oldPROT = this.Protocol.Name;

                // The protocol named by the first atom overrides the one named by the text
                // transaction. For example, if the current protocol matches the transaction's but
                // the atom names another, the atom's protocol is loaded. When both match the
                // current protocol, no switch happens.
                string addrPROT_1st = ProtocolFactory.GetProtocolName(ttiReq.protocol);
                if (addrPROT_1st != oldPROT) {
                    neededPROT = addrPROT_1st;
                }
                if (null != item && null != item.TrnData && item.TrnData.Count > 0) {
                    string bdaAddrPROT = item.TrnData.GetAt(0).Nuclei.prot;
                    if (bdaAddrPROT != null) {
                        bdaAddrPROT = ProtocolFactory.GetProtocolName(bdaAddrPROT);
                    }
                    if (bdaAddrPROT != null && bdaAddrPROT.Length > 0 && bdaAddrPROT != oldPROT) {
                        neededPROT = bdaAddrPROT;
                    }
                }
                if (neededPROT.Length > 0) {
                    Trace.Debug(GetCID(), logPreffn0oper + df.gs.E());
                    Trace.Debug(GetCID(), logPreffn0oper + df.gs.eL() + oldPROT + df.gs.ek() + neededPROT);
                    Trace.Debug(GetCID(), logPreffn0oper + df.gs.E());
                    this.SwitchProtocolTo(neededPROT);
                }
            }

            if (perform_execute) {
                Trace.Debug(GetCID(), logPreffn0oper + df.gs.el() + item.Retries.ToString() + df.gs.eM() + trnTextItemCount.ToString() + df.gs.em() + srcBDApresenceString);
                item.WentToExecByProtocol = false;
                item.dtTrnStart = DateTime.Now;
                if (perform_execute) {
                    string device_cstr = df.gs.B();
                    // A failed connect aborts the whole text transaction and mutes this item, with
                    // the device-facing failure text as the reason.
                    if (!this.ConnectEx(jobId, ttiReq, ref device_cstr)) {
                        if (ttiReq != null) {
                            ttiReq.Aborted = true;
                            Trace.Warn(GetCID(), logPreffn0oper + df.gs.eN() + ttiReq.GetWorkQueueId().ToString() + df.gs.en());
                        } else {
                            Trace.Warn(GetCID(), logPreffn0oper + df.gs.eO());
                        }
                        return this.MuteSingleTransactionItem(jobId, ttiReq, item, device_cstr);
                    }
                }
                item.WentToExecByProtocol = true;
                if (item.NetwrkConnInternal) {
                    Trace.Info(GetCID(), logPreffn0oper + df.gs.eo());
                }
                // Items flagged as internal to the connection skip protocol execution and get the
                // synthesised success response further down.
                if (!item.NetwrkConnInternal) {
                    this.MuterHandlingForClose(true, jobId, ttiReq, item);

                    // TriesLeft = 1 + Retries, so Retries 2 allows three attempts. The
                    // post-decrement means TriesLeft inside an attempt is the number of attempts
                    // still remaining. The loop also stops as soon as the protocol is nulled by a
                    // disconnect.
                    item.TriesLeft = 1 + item.Retries;
                    item.DoneOK = false;
                    while ((item.TriesLeft-- > 0) && !item.DoneOK && this._protocol != null) {
                        item.dtTrnStart = DateTime.Now;

                        // Remembers the progress count at the start of the attempt. A failed
                        // attempt with tries left then takes back the callback's increment. For
                        // example, 4 becomes 5 in the callback and is reduced back to 4 for the
                        // retry.
                        int no_subtotal_texttrns = 1;
                        if (ttiReq != null) {
                            no_subtotal_texttrns = ttiReq.SubTrnItemsReceived;
                            // The buffer is cleared on every attempt when bufreset is -1 or at
                            // least 1, unless the job is parallel with bufreset 1. In that case it
                            // was cleared once at job start, and only bufreset 2 or more clears it
                            // per attempt.
                            if (ttiReq.Content.bufreset == -1 || ttiReq.Content.bufreset >= 1) {
                                if (ttiReq.Content.parallelism <= 1 || ttiReq.Content.bufreset >= 2) {
                                    Trace.Debug(GetCID(), logPreffn0oper + df.gs.eP() + ttiReq.Content.bufreset.ToString() + df.gs.ep());
                                    this._protocol.ClearDataBuffer();
                                }
                            }
                        }
                        this.RmtBusyPropagation();
                        returnTrnItem = this._protocol.ExecuteTransactionItem(jobId, item, (object)jobMeta);
                        returnTrnItem.dtTrnStart = item.dtTrnStart;

                        if (!returnTrnItem.DoneOK) {
                            // A connection failure during execution ends the retries at once and
                            // terminates the transaction with the lost or failed reason.
                            if (this._xConnectionFailed || this._xConnectionLost) {
                                string reason = df.gs.eh();
                                if (this._xConnectionLost) {
                                    reason = df.gs.eH();
                                }
                                if (ttiReq != null && !ttiReq.Aborted) {
                                    this.MuteAndTerminateTextTransaction(jobId, ttiReq, df.gs.eQ(), reason);
                                }
                                item.TriesLeft = 0;
                            }
                            if (ttiReq != null) {
                                Trace.Warn(GetCID(), logPreffn0oper + df.gs.eq() + item.TriesLeft.ToString() + df.gs.eR() + ttiReq.Content.retrybudget.ToString() + df.gs.er() + ttiReq.Content.retriesOccuredCount.ToString() + df.gs.eS());
                                if (item.TriesLeft > 0) {
                                    ttiReq.Content.IncRetriesOccured();
                                    if (ttiReq.SubTrnItemsReceived > no_subtotal_texttrns) {
                                        ttiReq.SubTrnItemsReceived--;
                                    }
                                }
                            }
                        }
                        returnTrnItem.TrnDurationMs = (int)DateTime.Now.Subtract(item.dtTrnStart).TotalMilliseconds;
                        dt_in_ms = returnTrnItem.TrnDurationMs;
                        item.TrnDurationMs = returnTrnItem.TrnDurationMs;
                    }

                }
                if (item.OptDelayMs > 0) {
                    this.MakeWait(logPreffn0oper, item.OptDelayMs);
                }
                // Reads, safely against nulls, whether the item's reference atom names a fixed
                // operation. If so, the rest of the job is aborted for close at the end of this
                // method.
                WasKbyeResend503_240 = item.refBda?.ItemOp?.Contains(df.gs.ag()) ?? false;
                // An internal item that produced nothing gets a success Response with one empty
                // atom. It goes through the callback with no message, so it counts as a successful
                // sub-item.
                if (item.NetwrkConnInternal && returnTrnItem == null) {
                    this.MuterHandlingForClose(false, jobId, ttiReq, item);
                    if (item.TrnDurationMs == 0) {
                        item.TrnDurationMs = (int)DateTime.Now.Subtract(item.dtTrnStart).TotalMilliseconds;
                        dt_in_ms = item.TrnDurationMs;
                    }
                    Trace.Debug(logPreffn0oper + df.gs.es() + dt_in_ms.ToString() + df.gs.eT() + item.TrnDurationMs.ToString());
                    item.SetDone = true;
                    item.DoneOK = true;
                    item.TriesLeft = 0;
                    returnTrnItem = new Response((Request)item);
                    List<byte> emptyList = new List<byte>();
                    BinaryDataAtom bdaOkResult = new BinaryDataAtom(df.gs.B(), emptyList); // at least one item
                    // The delay is copied to the result atom only when there is a single source
                    // atom whose delay equals the item's own.
                    if (item.TrnData.Count == 1) {
                        BinaryDataAtom bdaRetsource = item.TrnData.GetAt(0);
                        if (bdaRetsource.OptDelayMs == item.OptDelayMs) {
                            bdaOkResult.OptDelayMs = bdaRetsource.OptDelayMs;
                        }
                    }
                    returnTrnItem.TrnData.Add(bdaOkResult);
                    returnTrnItem.OptDelayMs = item.OptDelayMs;
                    returnTrnItem.SetOriginalTextTransaction(ttiReq);
                    returnTrnItem.DoneOK = true;
                    returnTrnItem.TriesLeft = 0;
                    returnTrnItem.dtTrnStart = item.dtTrnStart;
                    returnTrnItem.NetwrkConnInternal = true;
                    returnTrnItem.TrnDurationMs = item.TrnDurationMs;
                    this.ProtocolCallBackHandler(IProtocol.cbType.RECEIVE_TRN_ITEM, (object)this, returnTrnItem, null);
                }
                this.RmtBusyPropagation();
                if (returnTrnItem != null) {
                    iResponseTrnItemsCount = returnTrnItem.TrnData.Count;
                }
                Trace.Debug(GetCID(), logPreffn0oper + df.gs.et() + iResponseTrnItemsCount.ToString() + df.gs.eU() + dt_in_ms.ToString());
            }

            // The common path never returns null. Callers always get a result, linked both ways
            // with the request item.
            if (returnTrnItem == null)
            {
                returnTrnItem = new TransactionItem(); // pass something anyway
            }
            item.OtherTrnItem = returnTrnItem;
            returnTrnItem.OtherTrnItem = item;
            if (WasKbyeResend503_240 && ttiReq != null) {
                ttiReq.AbortedForClose = true; // everything what left will be aborted
            }
            return returnTrnItem;
        }
        /// <summary>
        /// Called by the queue when processing throws. An item that never reached the protocol and
        /// has a text transaction aborts it and is muted, which produces a failure response unless
        /// it is virtual. Otherwise a failed Response is built and routed with the exception
        /// message, so it is counted as an error.
        /// </summary>
        private void NetworkConnectionJobExceptionHandler(int jobQueueEntryRegular, TransactionItem TrnItem, ThreadSafeMsgQueueExceptionEventArgs e)
        {
            TrnItem.DoneOK = false;
            TrnItem.TriesLeft = 0;
            Trace.Error(GetCID(), df.gs.eu() + jobQueueEntryRegular.ToString());
            Trace.Error(GetCID(), df.gs.eV() + jobQueueEntryRegular.ToString() + df.gs.ev() + e.Exception.Message);
            Trace.Debug(GetCID(), df.gs.eV() + jobQueueEntryRegular.ToString() + df.gs.eW() + e.Exception.ToString());
            if (!TrnItem.WentToExecByProtocol && TrnItem.TextTrnItemsThis == 0) {
                TextTransactionItem origTTI = TrnItem.GetOriginalTextTransaction();
                if (origTTI != null) {
                    Trace.Warn(GetCID(), df.gs.ew());
                    origTTI.Aborted = true;
                    this.MuteSingleTransactionItem(jobQueueEntryRegular, origTTI, TrnItem, e.Exception.Message);
                    return;
                }
            }
            if (TrnItem.OptErrorText.Length == 0) {
                TrnItem.OptErrorText = e.Exception.Message;
            }
            TrnItem.SetDone = true;
            Response txr = new Response((Request)TrnItem);
            txr.DoneOK = false;
            txr.Valid = false;
            txr.TriesLeft = 0;
            txr.dtTrnStart = TrnItem.dtTrnStart;
            txr.NetwrkConnInternal = true;
            this.ProtocolCallBackHandler(IProtocol.cbType.RECEIVE_TRN_ITEM, (object)this, txr, df.gs.eX() + e.Exception.Message);
        }
        public int GetJobQueueItemCount()
        {
            int iRV = 0;

            if (this._JobItems != null) {
                iRV = this._JobItems.GetItemCount();
            }

            return iRV;
        }
        /// <summary>
        /// Blocks until the queue reports that all work is done, then optionally disconnects.
        /// </summary>
        public void WaitAllDone(bool disconnAfterDone)
        {
            if (this._JobItems != null) {
                this._JobItems.WaitForAllDone();
            }
            if (disconnAfterDone) {
                this.Disconnect(df.gs.ex());
            }
        }

        /// <summary>
        /// Writes go to the media only while unmuted. Muted data is dropped with a trace, and with
        /// no media nothing happens.
        /// </summary>
        private void MediaDataHandler(object param, List<byte> dataList)
        {
            if (this._mediaConn != null) {
                if (!this._sendingMuted) {
                    this._mediaConn.WriteList(dataList);
                } else {
                    Trace.Debug(GetCID(), df.gs.eY() + GetUniqueConnectionId() + df.gs.ey());
                }
            }
        }
        /// <summary>
        /// Ignores events when there is no media, without forwarding them. Every error kind sets
        /// both the failed and lost flags, aborts the current protocol transaction and attaches
        /// error text to the current item if it has none. Inbound connections report the loss on
        /// every error.
        /// </summary>
        private void MediaEventHandler(object param, IMediaInterface.eventCode ev)
        {
            if (this._mediaConn == null) {
                return;
            }
            string enum_name = this._mediaConn.GetMediaEventCodeName(ev);
            string logPreffn0 = df.gs.eZ() + GetCID() + df.gs.@do() + UUID + df.gs.E();
            switch (ev) {
            case IMediaInterface.eventCode.EXCEPTION:
            case IMediaInterface.eventCode.RX_EXCEPTION:
            case IMediaInterface.eventCode.TX_EXCEPTION:
            case IMediaInterface.eventCode.CONNECTION_LOST: {
                    this._totalDisconnectExceptions++;
                    int addr_X2_of_exc = this._mediaConn.GetExceptionCount();
                    string msg = logPreffn0 + df.gs.ez() + enum_name + df.gs.FA() + ((int)ev).ToString() + df.gs.Fa() + addr_X2_of_exc.ToString();
                    Trace.Error(GetCID(), msg);
                    this._connectionFailureReason = df.gs.FB() + enum_name + df.gs.E() + GetUniqueConnectionId();
                    if (this._lastTrnItemWork != null) {
                        if (this._lastTrnItemWork.OptErrorText.Length == 0)
                            this._lastTrnItemWork.OptErrorText = GetUniqueConnectionId() + df.gs.Fb() + enum_name;
                    }
                    this._protocol.AbortTransaction(enum_name);
                    this._xConnectionFailed = true;
                    this._xConnectionLost = true;
                    if (this.AppIsInbound) {
                        this.TriggerConnectionHandler(false);
                    }
                }
                break;
            // A plain disconnect records a reason only if none exists, reports the loss once and
            // sets only the failed flag, not lost.
            case IMediaInterface.eventCode.DISCONNECTED: {
                    Trace.Info(GetCID(), logPreffn0 + df.gs.FC());
                    if (this._connectionFailureReason.Length < 2) {
                        this._connectionFailureReason = df.gs.FC() + GetUniqueConnectionId();
                    }
                    if (!this._connectTmoOccured) {
                        this._connectTmoOccured = true;
                        this.TriggerConnectionHandler(false);
                    }
                    this._xConnectionFailed = true;
                }
                break;
            case IMediaInterface.eventCode.RX_BYTES: {
                    // Drains everything available in one event, reusing the buffer. Bytes read
                    // while muted are counted and then discarded.
                    do {
                        this._mediaConn.ReadList(_incomingData);
                        this._totalBytesReceived += this._incomingData.Count;
                        if (!this._sendingMuted) {
                            this._protocol.ReceiveIncomingData(_incomingData);
                        } else {
                            Trace.Debug(GetCID(), logPreffn0 + df.gs.Fc());
                        }
                        this._incomingData.Clear();
                    } while (this._mediaConn.IsDataToReadAvailable());
                }
                break;
            case IMediaInterface.eventCode.UPSTREAM_RVCID_RCVD: {
                    this.AppIsInbound = true;
                    this.AppConnectionRVCID = this._mediaConn.GetMediaRVCID();
                    Trace.Info(GetCID(), logPreffn0 + df.gs.FD() + this._mediaConn.GetMediaRVCID());
                    this.RmtBusyPropagation();
                }
                break;
            }
            // Every event that got past the null-media check is forwarded to the media event
            // callback, after this class's own handling.
            if (this._NetworkConnectionMediaEvFunc != null) {
                this._NetworkConnectionMediaEvFunc(this, ev);
            }
        }

        /// <summary>
        /// Returns true when any response atom's error message contains any entry of the
        /// comma-separated ignore list. For example, with the list "timeout,busy", the message
        /// "device busy" is ignored. A doubled or trailing comma gives an empty entry, and IndexOf
        /// of an empty string returns 0, so such a list matches any non-null message.
        /// </summary>
        private bool CheckIfTextTrnErrorIgnored(TextTransactionItem origTextTrn, TextTransactionItem ttiReq, TransactionItem respTrn100)
        {
            bool ignoreErr = false;

            if (respTrn100.TrnData.Count > 0 && !String.IsNullOrEmpty(origTextTrn.ignoreerrors)) {
                string[] okErrsArr = origTextTrn.ignoreerrors.Split(',', StringSplitOptions.None);
                foreach (BinaryDataAtom bdaRx1 in respTrn100.TrnData.List) {
                    if (false == ignoreErr) {
                        foreach (string oKmsg in okErrsArr) {
                            if (bdaRx1.OptErrorMsg != null) {
                                if (bdaRx1.OptErrorMsg.IndexOf(oKmsg) >= 0) {
                                    ignoreErr = true;
                                }
                            }
                        }
                    }
                }
            }
            return ignoreErr;
        }

        private int ProtocolCallBackHandler(IProtocol.cbType operation, object param, TransactionItem bdaList2)
        {
            return this.ProtocolCallBackHandler(operation, param, bdaList2, null);
        }

        private TextTransactionItem getRespTextTransaction(TransactionItem trn)
        {
            TextTransactionItem originalTTI = trn.GetOriginalTextTransaction();
            if (originalTTI == null) {
                return null;
            }
            return this.getRespTextTransaction(false, originalTTI);
        }
        /// <summary>
        /// Creates the response text transaction on first use and caches it in the request's
        /// RefObject3. Every callback for that request then appends to the same response. The
        /// content is emptied and the queue id, link to the original and timing are copied over.
        /// </summary>
        private TextTransactionItem getRespTextTransaction(bool isNbi_x, TextTransactionItem originalTTI)
        {
            TextTransactionItem respTTI = (TextTransactionItem)originalTTI.GetRefObject3();

            if (null == respTTI) {
                respTTI = new TextTransactionItem(originalTTI, true); // soft - leave content space empty
                respTTI.Content.Data.Clear();
                respTTI.SetWorkQueueId(originalTTI.GetWorkQueueId());
                respTTI.SetOrigTTi(originalTTI);
                respTTI.Content.timing = originalTTI.Content.timing;
                originalTTI.SetRefObject3(respTTI);
            }
            return respTTI;
        }
        /// <summary>
        /// Returns at once when the connection failed or no queue is active. With an empty queue it
        /// schedules checkTTIpresence on the thread pool after 10 ms while still holding the gate,
        /// which that method releases. With work queued it releases the gate itself and only
        /// traces.
        /// </summary>
        public void TriggerNewTTICheck(string whom)
        {
            if (this._xConnectionFailed || this._xConnectionFailureIndication || this._JobItems == null || !this._JobItems.IsActive()) {
                return;
            }
            async Task t_TriggerNewTTICheck()
            {
                await Task.Delay(10);
                this.checkTTIpresence(df.gs.TR() + whom);
            }
            this.ev_JobsPendingToQueue.WaitOne();
            int no_waiting_tti = this.GetJobQueueItemCount();
            if (no_waiting_tti == 0) {
                Task.Run(t_TriggerNewTTICheck);
                return;
            } else {
                this.ev_JobsPendingToQueue.Set();
            }
            Trace.Debug(GetCID(), df.gs.Fd());
            Trace.Debug(GetCID(), df.gs.FE() + this.AppConnectionId + df.gs.DX() + UUID + df.gs.Fe() + no_waiting_tti.ToString() + df.gs.FF());
            Trace.Debug(GetCID(), df.gs.Fd());
        }
        /// <summary>
        /// Every return path releases the gate. With a delegate present, a healthy connection and
        /// an empty local queue, it reads the front incoming text transaction for this connection
        /// id and hands it to the processing delegate. At most one is taken per call.
        /// </summary>
        private void checkTTIpresence(string whom)
        {
            bool gotOneForExec = false;
            
            int incomingJobsCount = 0;
            if (_xConnectionFailureIndication) {
                this.ev_JobsPendingToQueue.Set();
                return;
            }
            if (_getIncomingJobsCount != null) {
                if (this._xConnectionFailed || this._JobItems == null || !this._JobItems.IsActive() || _mediaConn == null) {
                    Trace.Debug(GetCID(), df.gs.Ff() + this.AppConnectionId + df.gs.DX() + UUID + df.gs.FG() + whom);
                    this.ev_JobsPendingToQueue.Set();
                    return;
                }
                Trace.SetCtx(GetUniqueConnectionId());
                int waitingTTIfoundForSameConnectionCount = GetJobQueueItemCount();
                if (waitingTTIfoundForSameConnectionCount > 0) {
                    Trace.Debug(GetCID(), df.gs.Fd());
                    Trace.Debug(GetCID(), df.gs.Ff() + waitingTTIfoundForSameConnectionCount.ToString() + df.gs.E() + this.AppConnectionId + df.gs.DX() + UUID + df.gs.Fg() + whom);
                    Trace.Debug(GetCID(), df.gs.Fd());
                    this.ev_JobsPendingToQueue.Set();
                    return;
                }
                incomingJobsCount = this._getIncomingJobsCount(this.AppConnectionId);
                if (incomingJobsCount > 0) {
                    TextTransactionItem topTTI = this._readFrontTTI(this.AppConnectionId);
                    if (topTTI != null) {
                        Trace.Debug(GetCID(), df.gs.FH());
                        Trace.Debug(GetCID(), df.gs.Ff() + waitingTTIfoundForSameConnectionCount.ToString() + df.gs.E() + this.AppConnectionId + df.gs.DX() + UUID + df.gs.Fh() + incomingJobsCount.ToString() + df.gs.FI() + whom);
                        Trace.Debug(GetCID(), df.gs.FH());
                        gotOneForExec = true;
                        this._processTTI(this, topTTI);
                    }
                }
                if (!gotOneForExec) {
                    Trace.Debug(GetCID(), df.gs.Fd());
                    Trace.Debug(GetCID(), df.gs.Ff() + waitingTTIfoundForSameConnectionCount.ToString() + df.gs.E() + this.AppConnectionId + df.gs.DX() + UUID + df.gs.Fi() + whom);
                    Trace.Debug(GetCID(), df.gs.Fd());
                }
            }
            this.ev_JobsPendingToQueue.Set();
            return;
        }
        /// <summary>
        /// Runs under its own lock. For responses it checks the error budget: with budget 3, three
        /// errors mark the response as failed, and a budget of 0 disables the check. It then copies
        /// the request's identity and settings. The completion callback runs for every call.
        /// </summary>
        private void ProcessingEventHandler(TransactionItem.trnType oBdaList, TextTransactionItem origTextTrn, TextTransactionItem respTextTrn)
        {
            lock (this._incomingTrnItemLockObject) {
                string logPreff = df.gs.FJ() + GetCID() + df.gs.E();
                if (respTextTrn != null) {
                    if (oBdaList == TransactionItem.trnType.RESPONSE) {
                        if (origTextTrn != null) {
                            if (respTextTrn.Content.errorsoccured >= origTextTrn.Content.errorbudget && origTextTrn.Content.errorbudget > 0) {
                                Trace.Warn(GetCID(), logPreff + df.gs.Fj());
                                respTextTrn.Content.status = df.gs.dJ();
                                if (respTextTrn.Content.errorStatus.Length < 3) {
                                    respTextTrn.Content.errorStatus = df.gs.FK();
                                }
                            }
                            respTextTrn.Content.trnid = origTextTrn.Content.trnid;
                            respTextTrn.Content.errorcount = origTextTrn.Content.errorcount;
                            respTextTrn.Content.ignoreerrors = origTextTrn.Content.ignoreerrors;
                            respTextTrn.Content.media = origTextTrn.Content.media;
                            respTextTrn.Content.protopts = origTextTrn.Content.protopts;
                            respTextTrn.Content.meta1 = origTextTrn.Content.meta1;
                            respTextTrn.Content.Encoding = origTextTrn.Content.Encoding;
                            respTextTrn.Content.timeoutms = origTextTrn.Content.timeoutms;
                            respTextTrn.Content.TranspFrameEndTmoMs = origTextTrn.Content.TranspFrameEndTmoMs;
                            respTextTrn.todevice = origTextTrn.todevice;
                            respTextTrn.fromdevice = origTextTrn.fromdevice;
                            respTextTrn.SetTextTransactionItemType(origTextTrn.GetTextTransactionItemType());
                            respTextTrn.operation = origTextTrn.operation;
                            // operation is assigned twice, and its final value is the request's
                            // original verb.
                            respTextTrn.Content.verb = origTextTrn.Content.origverb;
                            respTextTrn.operation = origTextTrn.Content.origverb;
                        }
                    } else if (oBdaList == TransactionItem.trnType.SPONTANEOUS) {
                        respTextTrn.SetTextTransactionItemType(TextTransactionItem.trnType.SPONT);
                        respTextTrn.operation = respTextTrn.GetTextTransactionItemTypeAsText();
                    } else if (oBdaList == TransactionItem.trnType.REQUEST) {
                        Trace.Debug(GetCID(), logPreff + df.gs.Fk());
                    }
                    Trace.Debug(GetCID(), logPreff + df.gs.FL() + respTextTrn.ToString());
                }
                this._lastTrnExecTime = DateTime.Now;
                this.callTextTrnCompletionCallBackHandler(origTextTrn, respTextTrn);
            }
        }
        /// <summary>
        /// ACTIVITY_SEEN only refreshes the activity time. Other calls count the invocation,
        /// resolve the request's cached response (created for any item that has a request), track
        /// progress, count errors against the request and append the returned atoms to the
        /// response.
        /// </summary>
        private int ProtocolCallBackHandler(IProtocol.cbType operation, object param, TransactionItem bdaItem, string optMessage)
        {
            int err = 0;
            TextTransactionItem textTrn = null;
            int respTrnCount = 0;
            int progressCnt = -1;
            bool progressBarIsSubCount = false;
            string srcString = df.gs.Fl();

            this.RmtBusyPropagation();
            if (operation == IProtocol.cbType.ACTIVITY_SEEN) {
                return 0;
            }

            this._totalCallBackInvocations++;
            this._totalBytesSent += bdaItem.TrnData.Count;
            string logPreffn0o = df.gs.FM() + GetCID() + df.gs.E();
            Trace.Msg(df.gs.E());
            TextTransactionItem thisRespTxt = this.getRespTextTransaction(bdaItem);
            textTrn = bdaItem.GetOriginalTextTransaction();
            // Progress uses the request's sub-item totals when it declares at least one. Otherwise
            // it uses the item's own counters.
            if (textTrn != null) {
                respTrnCount = textTrn.SubTrnItemsReceived;
                progressCnt = textTrn.SubTrnItemsTotal;
                if (progressCnt >= 1) {
                    progressBarIsSubCount = true;
                    srcString = df.gs.Fm();
                }
            }
            if (!progressBarIsSubCount)
            {
                respTrnCount = bdaItem.TextTrnItemsThis;
                progressCnt = bdaItem.TextTrnItemsTotal;
                srcString = df.gs.FN();
            }
            string eofSuff1With = df.gs.Fn();
            if (!bdaItem.DoneOK) {
                eofSuff1With = df.gs.FO();
            }
            string subMsgItm = logPreffn0o + bdaItem.GetTransactionItemTypeAsText().Substring(0, 3) + df.gs.Fo() + srcString + df.gs.FA() + (respTrnCount + 1).ToString() + df.gs.dr() + progressCnt.ToString() + df.gs.FP() + eofSuff1With;
            // A message marks the item as failed, and the first meaningful one becomes the
            // response's error status. Connect failures increment the count first, so the third
            // one gives a count of 3, which is above 2 and aborts the request and response.
            if (!String.IsNullOrEmpty(optMessage)) {
                Trace.Warn(GetCID(), subMsgItm + df.gs.Fp() + optMessage);
                subMsgItm += df.gs.FQ();
                bdaItem.DoneOK = false;
                if (null != thisRespTxt && thisRespTxt.Content.errorStatus.Length < 3) {
                    thisRespTxt.Content.errorStatus = optMessage;
                }
                if (null != textTrn && textTrn.GetConnErrorsOccured() > 2)
                {
                    Trace.Error(GetCID(), logPreffn0o + df.gs.Fq());
                    if (null != thisRespTxt) {
                        thisRespTxt.Aborted = true;
                    }
                    textTrn.Aborted = true;
                }
            }
            if (progressBarIsSubCount) {
                textTrn.SubTrnItemsReceived++;
                if (respTrnCount + 1 < progressCnt) {
                    subMsgItm = subMsgItm + df.gs.FR() + textTrn.GetWorkQueueId().ToString();
                } else {
                    subMsgItm = subMsgItm + df.gs.Fr() + textTrn.GetWorkQueueId().ToString();
                }
            } else {
                if (respTrnCount + 1 < progressCnt) {
                    subMsgItm += df.gs.FS();
                }
            }
            // A failed response that still has tries left returns here. Only the final attempt is
            // counted and copied, so retries do not inflate the error counts.
            if ((bdaItem.GetTransactionItemType() == TransactionItem.trnType.RESPONSE) && bdaItem.TriesLeft > 0 && !bdaItem.DoneOK) {
                Trace.Debug(GetCID(), subMsgItm + df.gs.Fs() + bdaItem.TriesLeft.ToString() + df.gs.FT());
                return err;
            }

            subMsgItm = subMsgItm + df.gs.Ft() + bdaItem.TrnData.Count.ToString() + df.gs.FU() + this._totalCallBackInvocations.ToString();
            Trace.Msg(GetCID(), subMsgItm);
            Trace.Msg(GetCID(), df.gs.E());
            if (textTrn != null) {
                bool errLimbo = false;
                if (thisRespTxt != null) {
                    thisRespTxt.SubTrnItemsReceived++;
                }
                // An error not on the ignore list is counted on both request and response. With
                // errorcount 2, the second such error aborts both.
                if (!bdaItem.DoneOK) {
                    bool retryCount_0_and_errorBoxctrl = this.CheckIfTextTrnErrorIgnored(textTrn, thisRespTxt, bdaItem);
                    Trace.Debug(GetCID(), logPreffn0o + df.gs.Fu() + retryCount_0_and_errorBoxctrl.ToString().ToLower());
                    if (false == retryCount_0_and_errorBoxctrl) {
                        Trace.Debug(GetCID(), df.gs.FV() + textTrn.Content.errorsoccured.ToString() + df.gs.Fv() + thisRespTxt.Content.errorsoccured.ToString() + df.gs.FW());
                        int newErrLimboCnt = textTrn.Content.IncErrorsOccured();
                        thisRespTxt.Content.IncErrorsOccured();
                        Trace.Warn(GetCID(), logPreffn0o + df.gs.Fw() + newErrLimboCnt.ToString() + df.gs.FX() + textTrn.Content.errorcount.ToString() + df.gs.Fx());
                        if (textTrn.Content.errorcount > 0 && (!thisRespTxt.Aborted || !textTrn.Aborted)) {
                            if (newErrLimboCnt >= textTrn.Content.errorcount) {
                                Trace.Warn(GetCID(), logPreffn0o + df.gs.FY() + textTrn.Content.errorcount.ToString() + df.gs.Fy());
                                errLimbo = true;
                            }
                        }
                    }
                } else {
                    // On success with maxreceive set, the request is aborted once the response
                    // holds enough atoms. For example, with a limit of 10, 8 atoms held and 3 new
                    // ones, 11 ≥ 10 aborts it, but the new atoms are still appended below.
                    if (null != thisRespTxt && textTrn.Content.maxreceive > 0) {
                        int RxedSoFar = 0;
                        if (null != thisRespTxt.Data) {
                            RxedSoFar = thisRespTxt.Data.Count;
                        }
                        Trace.Debug(GetCID(), logPreffn0o + df.gs.FZ() + textTrn.Content.maxreceive.ToString() + df.gs.Fz() + RxedSoFar.ToString() + df.gs.fA() + bdaItem.TrnData.Count.ToString());
                        if ((RxedSoFar + bdaItem.TrnData.Count) >= textTrn.Content.maxreceive) {
                            Trace.Info(GetCID(), logPreffn0o + df.gs.fa() + textTrn.Content.maxreceive.ToString() + df.gs.fB());
                            errLimbo = true;
                        }
                    }
                }
                if (errLimbo) {
                    // Because && binds tighter than ||, this runs when a response exists and is
                    // not aborted, or when the request is not yet aborted.
                    if (thisRespTxt != null && !thisRespTxt.Aborted || !textTrn.Aborted) {
                        Trace.Warn(GetCID(), logPreffn0o + df.gs.fb());
                        if (null != thisRespTxt)
                            thisRespTxt.Aborted = true;
                        textTrn.Aborted = true;
                    }
                }
            }
            // With no request, the item is turned into a standalone text transaction by the
            // factory, using the current protocol's name.
            if (textTrn == null) {
                Trace.Debug(GetCID(), logPreffn0o + df.gs.fC());
                thisRespTxt = TransactionFactory.ReturnTexTransactionItem(this._protocol.Name, bdaItem);
            }
            // Only request and response items add data. The duration is measured only when a start
            // time was set, meaning a year after 2000, and each atom is converted with that timing
            // before being appended.
            if (bdaItem.GetTransactionItemType() == TransactionItem.trnType.RESPONSE || bdaItem.GetTransactionItemType() == TransactionItem.trnType.REQUEST) {
                int dt_in_ms = 0;
                if (bdaItem.dtTrnStart.Year > 2000)
                    dt_in_ms = (int)DateTime.Now.Subtract(bdaItem.dtTrnStart).TotalMilliseconds;
                bdaItem.TrnDurationMs = dt_in_ms;
                if (thisRespTxt != null) {
                    if (thisRespTxt.Data != null) {
                        bool rspCopiedToTextTrn = false;
                        if (bdaItem.TrnData.Count > 0) {
                            foreach (BinaryDataAtom bda in bdaItem.TrnData.List) {
                                TextDataAtom txtDataAtm = new TextDataAtom();
                                txtDataAtm.Encoding = bda.DataEncodingInfo;
                                txtDataAtm.CopyFromBda(bda);
                                txtDataAtm.TrnDurationMs = bdaItem.TrnDurationMs;
                                txtDataAtm.TrnStartDt = bdaItem.dtTrnStart;
                                thisRespTxt.Data.Add(txtDataAtm);
                            }
                            Trace.Debug(GetCID(), logPreffn0o + df.gs.fc() + bdaItem.TrnData.Count.ToString() + df.gs.fD() + thisRespTxt.Data.Count.ToString() + df.gs.fd());
                            rspCopiedToTextTrn = true;
                        }
                        if (!rspCopiedToTextTrn) {
                            Trace.Debug(GetCID(), logPreffn0o + df.gs.fE() + bdaItem.TrnData.Count.ToString() + df.gs.fe());
                        }
                    }
                }
            }
            return err;
        }
        /// <summary>
        /// Total duration runs from the request's creation time and core duration from its
        /// execution start. Each falls back to 0 if the calculation throws, and the total is copied
        /// back to the request.
        /// </summary>
        private void calculateAndFillReqAndRespTiming(TextTransactionItem textTrn, TextTransactionItem ttirespMsgConnectionCore)
        {
            string logPreff = df.gs.fF() + GetCID() + df.gs.E();

            try {
                ttirespMsgConnectionCore.Content.TrnDurationMs = (int)DateTime.Now.Subtract(textTrn.Content.c_ts).TotalMilliseconds;
            } catch (Exception exdt) {
                Trace.Error(GetCID(), logPreff + df.gs.ff() + exdt.Message);
                ttirespMsgConnectionCore.Content.TrnDurationMs = 0;
            }
            try {
                ttirespMsgConnectionCore.Content.TrnCoreDurationMs = (int)DateTime.Now.Subtract(textTrn.Content.exec_start_ts).TotalMilliseconds;
            } catch (Exception exdt) {
                Trace.Error(GetCID(), logPreff + df.gs.fG() + exdt.Message);
                ttirespMsgConnectionCore.Content.TrnCoreDurationMs = 0;
            }
            textTrn.Content.TrnDurationMs = ttirespMsgConnectionCore.Content.TrnDurationMs;
        }
        /// <summary>
        /// Uses the response as the request when none is given. When they differ, the response
        /// inherits the request's queue id and reference objects and is attached with SetResponse.
        /// Timing is then filled in and the completion callback is told that a request was matched.
        /// </summary>
        private void callTextTrnCompletionCallBackHandler(TextTransactionItem txtTrnItemRqst, TextTransactionItem txtTrnItemROWK)
        {
            string connid = this.GetUniqueConnectionId();
            string qid = df.gs.fg();
            if (txtTrnItemRqst == null) {
                txtTrnItemRqst = txtTrnItemROWK;
            }
            if (txtTrnItemRqst != null) {
                qid = txtTrnItemRqst.GetWorkQueueId().ToString();
            }
            string logPreff = df.gs.fH() + connid + df.gs.Ef() + qid + df.gs.E();
            Trace.Msg(GetCID(), logPreff + df.gs.fh() + this._totalConnectExceptions.ToString() + df.gs.bX() + txtTrnItemROWK.ToString());
            if (txtTrnItemRqst != null) {
                if (txtTrnItemROWK != txtTrnItemRqst) {
                    txtTrnItemROWK.SetWorkQueueId(txtTrnItemRqst.GetWorkQueueId());
                    txtTrnItemROWK.SetRefObject(txtTrnItemRqst.GetRefObject());
                    txtTrnItemROWK.SetRefObject2(txtTrnItemRqst.GetRefObject2());
                    Trace.Msg(GetCID(), logPreff + df.gs.fI());
                    txtTrnItemRqst.SetResponse(txtTrnItemROWK);
                }
                this.calculateAndFillReqAndRespTiming(txtTrnItemRqst, txtTrnItemROWK);
                if (this._textTrnCompleteCallBackHandler != null) {
                    this._textTrnCompleteCallBackHandler(this, txtTrnItemROWK, false);
                }
            } else {
                Trace.Warn(GetCID(), logPreff + df.gs.fi() + connid);
                this._totalOrphanResponses++;
                if (this._textTrnCompleteCallBackHandler != null) {
                    this._textTrnCompleteCallBackHandler(this, txtTrnItemROWK, true);
                }
            }
        }

    }
}
