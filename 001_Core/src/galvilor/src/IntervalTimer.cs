/*
 * Runs a periodic callback on its own background thread: enabling starts a worker that waits on
 * threadShouldExit for the interval and then raises the Elapsed handlers, and disabling signals
 * that event and drops the worker reference. _enabled, _interval and _timerThread are shared with
 * the worker, which rereads them on every pass, so a new interval applies from the next wait.
 */
using System;
using System.Threading;
using App.Text;

namespace App.Logging
{
    public class TimerElapsedEventArgs : EventArgs
    {
        public TimerElapsedEventArgs()
        {
        }
    }

	public class IntervalTimer : System.ComponentModel.Component
	{
        /// <summary>
        /// Shared by all instances and incremented by each constructor; Initialize reads its
        /// current value each time it rebuilds the trace prefix.
        /// </summary>
        static int _uniqueTimerId = 0;

        private StatusHandler Elapsed;
        private int _interval = 1000;
        private bool _enabled = false;
        private object _lock = new object();
        private bool _traceEnabled = false;

        protected Thread _timerThread = null;
        protected AutoResetEvent threadIsDead = new AutoResetEvent(false);
        protected AutoResetEvent threadShouldExit = new AutoResetEvent(false);

        private string stdTraceStart = StringTable.GetString2();
        private DateTime _comparisonTime = System.DateTime.Now;

        public IntervalTimer()
        {
            _uniqueTimerId++;
            Initialize();
        }

        public IntervalTimer(int milliseconds)
        {
            _uniqueTimerId++;
            Initialize();
            ApplyInterval(milliseconds);
        }

        public bool IsEnabled()
        {
            return _enabled;
        }

        public void SetEnabled(bool enabled)
        {
            ApplyEnabled(enabled);
        }

        private void Initialize()
        {
            // Rebuilds the trace prefix from the timer number and the current interval, which is
            // why ApplyInterval calls it again after changing _interval.
            stdTraceStart = StringTable.Ns() + _uniqueTimerId.ToString() + StringTable.NT() + _interval.ToString() + StringTable.Nt();
        }

        public int GetInterval()
        {
            return _interval;
        }

        public void SetInterval(int milliseconds)
        {
            ApplyInterval(milliseconds);
        }

        public void AddElapsed(StatusHandler handler)
        {
            Elapsed += handler;
        }

        public void RemoveElapsed(StatusHandler handler)
        {
            Elapsed -= handler;
        }

        protected virtual void OnElapsed(TimerElapsedEventArgs timerData)
        {
            if (Elapsed != null)
            {
                Elapsed(this, timerData);
            }
        }

        protected void WriteTrace(string messageInformation)
        {
            if (_traceEnabled)
                Logger.LogDebug(stdTraceStart + messageInformation);
        }

        public bool GetTraceEnabled()
        {
            return _traceEnabled;
        }

        public void SetTraceEnabled(bool enabled)
        {
            _traceEnabled = enabled;
        }

        protected void ApplyInterval(int milliseconds)
        {
            lock (_lock)
            {
                if (_enabled)
                    WriteTrace(StringTable.NU() + milliseconds.ToString() + StringTable.Nu());
                else if (milliseconds != _interval)
                    WriteTrace(StringTable.NU() + milliseconds.ToString() + StringTable.NV());

                _interval = milliseconds;
                Initialize();
            }
        }

        public void ReportElapsed()
        {
            lock (_lock)
            {
                WriteTrace(StringTable.Nv() + System.DateTime.Now.Subtract(_comparisonTime).TotalMilliseconds.ToString(StringTable.GetString264()));
                _comparisonTime = System.DateTime.Now;
            }
        }

        protected void RunTimerLoop()
        {
            WriteTrace(StringTable.NW());
            do
            {
                // Returns after the interval or as soon as disabling sets threadShouldExit,
                // whichever comes first.
                threadShouldExit.WaitOne(_interval, false);
                DateTime tickTime = System.DateTime.Now;
                // Fires only if a full interval has passed since the last tick, the timer is still
                // enabled and this thread is still the current worker; a wake caused by the exit
                // signal fires nothing.
                if (tickTime.Subtract(_comparisonTime).TotalMilliseconds >= _interval && _enabled && _timerThread == Thread.CurrentThread)
                {
                    WriteTrace(StringTable.Nw());
                    _comparisonTime = tickTime;
                    TimerElapsedEventArgs timerArgs = new TimerElapsedEventArgs();
                    OnElapsed(timerArgs);
                }
            } while (_enabled && _timerThread == Thread.CurrentThread);
            WriteTrace(StringTable.NX() + System.DateTime.Now.Subtract(_comparisonTime).TotalMilliseconds.ToString(StringTable.GetString264()));
            threadIsDead.Set();
        }

        protected void ApplyEnabled(bool start)
        {
            lock (_lock)
            {
                if (_enabled != start)
                {
                    _enabled = start;
                    if (_enabled)
                    {
                        WriteTrace(StringTable.Nx());
                        threadIsDead.Reset();
                        threadShouldExit.Reset();
                        // ReportElapsed takes _lock again, which works because Monitor locks are
                        // reentrant on the same thread; it also resets _comparisonTime so the
                        // first tick comes a full interval after enabling.
                        ReportElapsed();
                        _timerThread = new Thread(new ThreadStart(RunTimerLoop));
                        _timerThread.IsBackground = true;
                        _timerThread.Start();
                    }
                    else
                    {
                        WriteTrace(StringTable.NY());
                        threadShouldExit.Set();
                        // Clearing the reference, together with _enabled being false, tells the
                        // worker it is no longer current.
                        _timerThread = null;
                    }
                }
            }
        }
	}
}
