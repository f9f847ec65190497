using System;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;


namespace Norvinia.DateAndTime 
{
	/// <summary>
	/// Event data of the Elapsed event of Timer.
	/// </summary>
	public class ElapsedEventArgs : System.EventArgs
	{
		public ElapsedEventArgs()
		{            
		}
	}

	/// <summary>
	/// Simple interval timer raising its Elapsed event on a thread of its own.
	/// </summary>
	public class Timer : Component
	{
		static int timerCount=0;
		public event ElapsedEventHandler Elapsed;

		int m_intervalMilliseconds = 1000;
		object threadStateLocker = new object();

		protected AutoResetEvent threadIsDead = new AutoResetEvent(false);
		protected AutoResetEvent threadShouldExit = new AutoResetEvent(false);

		bool threadIsActive=false;
		protected Thread _timerThread;
		string traceHeading = df.gs.B();

		bool enableArtificialTraces = false;

		public Timer(int intervalMilliseconds)
		{
			timerCount++;
			ComposeHeading ();
			SetInterval(intervalMilliseconds);
		}

		void ComposeHeading() {
			traceHeading = df.gs.LP() + timerCount.ToString () + df.gs.Lp() + m_intervalMilliseconds.ToString ()
                + df.gs.LQ();
		}
		public bool Enabled { set { SetEnabled(value); } }
		public int Interval { set { SetInterval(value); } }

		protected virtual void OnTimerElapsed(ElapsedEventArgs eventArgs)
		{
			if (Elapsed!=null)
			{
				Elapsed(this, eventArgs);
			}
		}

		protected void CommonTimerTrace(string msg) {
			if (enableArtificialTraces) {
				Norvinia.Diagnostics.Trace.Debug (traceHeading + msg);
			}
		}

		/// <summary>
		/// Sets the interval; a running timer uses it from its next wait on.
		/// </summary>
		/// <param name="intervalMilliseconds"></param>
		protected void SetInterval(int intervalMilliseconds)
		{
			lock (threadStateLocker)
			{
				if (threadIsActive)
				{
					CommonTimerTrace(df.gs.Lq() + intervalMilliseconds.ToString() + df.gs.LR());
				}
				else
				{
					if (intervalMilliseconds != m_intervalMilliseconds)
                        CommonTimerTrace(df.gs.Lq() + intervalMilliseconds.ToString() + df.gs.Lr());
				}

				m_intervalMilliseconds = intervalMilliseconds;

				ComposeHeading();
			}
		}

		/// <summary>
		/// Restarts the measuring of the interval from now.
		/// </summary>
		public void ResetTiming() {
            {
                lock (threadStateLocker) {
                    CommonTimerTrace(df.gs.LS() + System.DateTime.Now.Subtract(lastTime).TotalMilliseconds.ToString(df.gs.cC()));

                    lastTime = System.DateTime.Now;		// last time reset
                }
            }
		}

		protected override void Dispose(bool disposing)
		{
			SetEnabled(false);
			base.Dispose(disposing);
		}

		DateTime lastTime = System.DateTime.Now;	// init

		/// <summary>
		/// Timer thread: raises the Elapsed event each time the interval has passed, until the timer is disabled.
		/// </summary>
		/// 
		protected void TimerThread()
		{
			CommonTimerTrace(df.gs.Ls());

			do
			{
				threadShouldExit.WaitOne(m_intervalMilliseconds, false);

				// Compare the current time to the previous execution plus the interval,
				// so that waking up early is ignored.
				System.DateTime now = System.DateTime.Now;
				if (now.Subtract(lastTime).TotalMilliseconds >= m_intervalMilliseconds && threadIsActive == true && _timerThread == Thread.CurrentThread)
				{
					CommonTimerTrace(df.gs.LT());
					lastTime = now;
					ElapsedEventArgs eEArgs = new ElapsedEventArgs();
					OnTimerElapsed(eEArgs); // Do the job.
				}
			}
			while (threadIsActive==true && _timerThread == Thread.CurrentThread);

			CommonTimerTrace(df.gs.Lt() + System.DateTime.Now.Subtract(lastTime).TotalMilliseconds.ToString(df.gs.cC()));   // debug stuff.

			threadIsDead.Set(); // Signal that the thread shutdown was successful.
		}


		/// <summary>
		/// Enables/disables the timer: enabling starts the timer thread, disabling signals it to exit.
		/// </summary>
		/// <param name="enabled"></param>
		protected void SetEnabled(bool enabled)
		{
			lock (threadStateLocker)
			{
				// Do we actually need to change the state??
				if (threadIsActive!=enabled)
				{
					threadIsActive=enabled;

					if (threadIsActive==true) //started
					{
						CommonTimerTrace(df.gs.LU());

						threadIsDead.Reset();
						threadShouldExit.Reset();

						ResetTiming();

						// Create a TimerThread
						_timerThread=new Thread(new ThreadStart(this.TimerThread));
						_timerThread.IsBackground = true;
						_timerThread.Start();
					}
					else //stopped
					{
						CommonTimerTrace(df.gs.Lu());

						threadShouldExit.Set();	// Signal the timer thread to exit

						_timerThread=null;
					}
				}
			}
		}
	}
}
