using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using App.Logging;

namespace Protocol
{
    /// <summary>
    /// Runs a protocol over a device connection: the received bytes go to the protocol, the protocol's
    /// frames go out through the connection, and posted transactions run one after another in a job queue.
    /// </summary>
    public class DeviceConnection
    {
        private ConnectionBase _connection;
        private ProtocolBase _protocol;
        private object _jobLock = new object();
        private Task _jobs = Task.CompletedTask;
        private int _jobCount;

        public DeviceConnection(ConnectionBase connection, ProtocolBase protocol)
        {
            _protocol = protocol;
            _protocol.SetTraceName(connection.GetTraceName());
            _protocol.SetMediaTraceName(connection.GetAddress());
            _protocol.SetDefaultSendFunction(SendData);
            _protocol.SetProcessingHandler(OnProtocolEvent);
            Stop(connection, false);
        }

        /// <summary>
        /// Opens the connection unless it is open
        /// </summary>
        public bool Start()
        {
            if (_connection == null)
            {
                return false;
            }
            if (!_connection.IsConnected())
            {
                try
                {
                    _connection.Open();
                }
                catch (Exception ex)
                {
                    Logger.LogWarn(ex.Message);
                }
            }
            return _connection.IsConnected();
        }

        /// <summary>
        /// Switches to another connection (null: releases the current one, which stays open unless disposeCurrent)
        /// </summary>
        public void Stop(ConnectionBase connection, bool disposeCurrent)
        {
            if (_connection != null)
            {
                _connection.SetEventHandler(null);
                if (disposeCurrent)
                {
                    _connection.Disconnect();
                }
            }
            _connection = connection;
            if (_connection != null)
            {
                _connection.SetEventHandler(OnConnectionEvent);
            }
        }

        /// <summary>
        /// Waits for the posted transactions and closes the connection
        /// </summary>
        public void Close()
        {
            ForceMonResponse(false);
            Stop(null, true);
        }

        /// <summary>
        /// Posts a transaction to the job queue; returns its job number
        /// </summary>
        public int Send(Transaction item)
        {
            item.SetSendDataHandler(SendData);
            lock (_jobLock)
            {
                int jobId = ++_jobCount;
                _jobs = _jobs.ContinueWith(delegate { Run(jobId, item); }, TaskScheduler.Default);
                return jobId;
            }
        }

        /// <summary>
        /// Posts the operations of a text transaction; returns them
        /// </summary>
        public List<Transaction> Send(Transaction3 item)
        {
            List<Transaction> operations = OperationFactory.BuildOperations(_protocol.GetProtocolName(), _protocol, item);
            foreach (Transaction operation in operations)
            {
                Send(operation);
            }
            return operations;
        }

        /// <summary>
        /// Waits until every posted transaction is done
        /// </summary>
        public void ForceMonResponse(bool disconnectAfterDone)
        {
            Task jobs;
            lock (_jobLock)
            {
                jobs = _jobs;
            }
            jobs.Wait();
            if (disconnectAfterDone)
            {
                Close();
            }
        }

        /// <summary>
        /// Waits until the given transaction is done
        /// </summary>
        public void ForceMonResponse(Transaction item)
        {
            item.WaitForReady();
        }

        private void Run(int jobId, Transaction item)
        {
            try
            {
                if (!item.IsControlOperation())
                {
                    _protocol.BeginTransaction(jobId, item);
                }
            }
            catch (Exception ex)
            {
                item.OptErrorText = ex.Message;
                Logger.LogErrorMessage(ex.Message);
            }
            item.SetValid(item.DoneOK);
        }

        private void SendData(object source, List<byte> data)
        {
            ConnectionBase connection = _connection;
            if (connection != null)
            {
                connection.Send(data);
            }
        }

        private void OnConnectionEvent(object sender, ConnectionBase.ConnectionEvent connectionEvent)
        {
            if (connectionEvent == ConnectionBase.ConnectionEvent.RX_BYTES)
            {
                List<byte> data = new List<byte>();
                ((ConnectionBase)sender).Receive(data);
                _protocol.PushReceivedBytes(data);
            }
        }

        private void OnProtocolEvent(ProtocolBase.IO_Event ioEvent, ProtocolBase caller, object item)
        {
            if (ioEvent == ProtocolBase.IO_Event.RECEIVE_TRN_ITEM && item is Transaction)
            {
                Logger.LogGeneral(((Transaction)item).DescribeTransaction());
            }
        }
    }
}
