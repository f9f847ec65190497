using System;
using System.Threading;
using Norvinia.Diagnostics;

namespace Norvinia.Protocol
{
    /// <summary>
    /// Background worker thread that repeatedly calls a sweep function while enabled.
    /// </summary>
    public class WorkProcessingThread
    {
        public delegate void ThreadWorkLoopFunction(WorkProcessingThread wpt);
        public delegate bool ThreadWorkSweepFunction(WorkProcessingThread wpt, out bool executedJob);

        /// <summary>
        /// Threading object
        /// </summary>
        protected System.Threading.Thread _th;

        /// <summary>
        ///   enable flag for _th active processing loop
        /// </summary>
        protected bool _enabled;

        protected bool _continue_running;

        protected bool _stopped;

        protected bool _going_down;

        protected int _index;

        protected int _jobsExecuted;

        protected ThreadWorkLoopFunction _workLoopFunction;

        protected ThreadWorkSweepFunction _workSweepFunction;

        protected AutoResetEvent _readyEvent;            // persistent reset event , used by separate task to monitor sweep

        protected bool _isIdle = true;                   // mainly for control the sweep thread exit

        protected DateTime _dtLastAlive = DateTime.MinValue;

        protected string _threadLocalStorageName = df.gs.B();

        protected string _name = df.gs.B();

        /// <summary>
        /// Creates the worker with the given name.
        /// </summary>
        public WorkProcessingThread(string name) { _name = name; }

        public void StartSweep(int num, ThreadWorkSweepFunction tFunc , bool enabled, string name = "")
        {
            if (_th == null)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    _name = name;
                }
                _workLoopFunction = null;
                _workSweepFunction = tFunc;
                _index = num;
                Trace.Debug(df.gs.HC() + num.ToString());
                _th = new System.Threading.Thread(_internalSweepProcessing);
                _th.IsBackground = true;  // let it run in parallel w/o dependency
                _enabled = enabled;
                _stopped = false;
                _going_down = false;
                _continue_running = true;
                _isIdle = true;
                if (_readyEvent == null)
                {
                    _readyEvent = new AutoResetEvent(false);
                }
                else
                {
                    _readyEvent.Reset();
                }
                _th.Start();
            }
        }

        /// <summary>
        /// Called from parent object before cleanup
        /// If Stop is called more the once , second + iteration is NOP
        /// </summary>
        public void Stop()
        {
            if (_going_down || _stopped)
            { // reentry prevention only this thread could be start of the Stop
                return;
            }
            _going_down = true;

            _continue_running = false;   // stop the outer ,continous loop

            Trace.Debug(df.gs.Hc() + GetThreadIndex().ToString() + df.gs.HD());

            // wait for requested action to complete or timeout reached
            WaitIdle(20);

            Thread th = _th;
            if (th != null)
            {
                Trace.Debug(df.gs.Hc() + GetThreadIndex().ToString() + df.gs.Hd() + Thread.CurrentThread.ManagedThreadId.ToString() + df.gs.HE() + th.ManagedThreadId.ToString() + df.gs.f());

                // if me* is me then _th is not joinable
                if (Thread.CurrentThread.ManagedThreadId != th.ManagedThreadId)
                {
                    th.Join();
                }
                else
                {
                    Trace.Debug(df.gs.Hc() + GetThreadIndex().ToString() + df.gs.Hd() + Thread.CurrentThread.ManagedThreadId.ToString() + df.gs.HE() + th.ManagedThreadId.ToString() + df.gs.He());
                }
            }

            _th = null;
            _enabled = true;
        }

        /// <summary>
        /// Used by super class after Stop() to ensure that in the middle of single job execution 
        /// we are waiting for it to process and potently could have partial result till complete.
        /// </summary>
        /// <returns>If loop finishes and wait event reached, than returns true, false if timeout</returns>
        public bool WaitIdle(int waitMiliseconds)
        {
            if (_th == null)
            {
                return (true);
            }

            Pause();  // may be somebody left it disabled or running cont.

            if (_isIdle)
            {
                return (true);
            }

            // Not sure if requested event will always happen to avoid from deadlock
            return (_readyEvent.WaitOne(waitMiliseconds, false));   // this task will wait till execution is finished for this thread come to loop end 
        }

        public int GetThreadIndex()
        {
            return (_index);
        }

        public int IncExecutedJobs()
        {
            return (++this._jobsExecuted);
        }

        public int GetJobsExecuted()
        {
            return (this._jobsExecuted);
        }

        public void Disable()
        {
            Pause();
        }

        public void Pause()
        {
            if (_th != null)
            {
                this._enabled = false;
            }
        }

        public void Enable()
        {
            Continue();
        }

        public void Continue()
        {
            if (_th != null)
            {
                this._enabled = true;
            }
        }


        /// <summary>
        /// Internal background thread loop
        /// For sweep the alghoritm is distributed between all workers.
        /// </summary>
        protected void _internalSweepProcessing()
        {
            bool excexuted = false;
            bool previousEnabledValue = _enabled;
            int jobCount = 0;

            DateTime current = System.DateTime.Now;

            Trace.SetCtx(_name);

            Trace.Debug(df.gs.HF() + _index.ToString() + df.gs.Hf());

            do   // ensure repeatable action
            {
                excexuted = false;

                current = DateTime.Now;
                if (current.Subtract(_dtLastAlive).TotalMilliseconds > 2000)
                {
                    Trace.Debug(df.gs.HG() + _index.ToString() + df.gs.Hg() + jobCount.ToString() + df.gs.HH());
                    this._dtLastAlive = current;
                }

                if (this._enabled != previousEnabledValue)
                {
                    Trace.Debug(df.gs.HG() + _index.ToString() + df.gs.Hh() + _enabled.ToString());
                    previousEnabledValue = this._enabled;
                }

                if (_enabled)
                {
                    if (_workSweepFunction != null)
                    {
                        _isIdle = false;
                        this._readyEvent.Reset();          // signalizes external waiting process
                        if (_workSweepFunction(this, out excexuted))
                        { // its expected when HANDLED is returned
                            _continue_running = false;       // explicitly finish thread - one time task function is finished
                        }
                        if (excexuted)
                        {
                            jobCount++;                      // check if current one wasa assigned/reserved to execution or idle spin cycle
                        }
                    }
                }
                else
                {
                    _isIdle = true;
                    Thread.Sleep(5);      // come back after 5
                }

                // If leaving procedure in neutral state - signal event
                if (!_isIdle)
                {
                    _isIdle = true;
                    this._readyEvent.Set();
                }
            } while (_continue_running);   // expected to be false only if explicitly requested was set, so thread is finished

            Trace.Debug(df.gs.HG() + _index.ToString() + df.gs.HI());

            this.FinalActions();
        }

        protected void FinalActions()
        {

            this._going_down = true;
            Disable();
            this._isIdle = true;        // set final state - stopped
            this._th = null;
            this._readyEvent.Set();     // may be waiting...

            this._stopped = true;       // no more own actions

            Trace.Debug(df.gs.Hi() + _index.ToString() + df.gs.HJ());
            // every final operartion on obj is finished here
        }

        public bool IsStopped()
        {
            return (this._stopped);
        }
    }
}
