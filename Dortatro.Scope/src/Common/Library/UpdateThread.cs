using System;
using System.Threading;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Runs Update on a background thread, at most once per TimerInterval milliseconds and only
    /// after ReadyForUpdate has been signalled.
    /// </summary>
    public class UpdateThread
    {
        private Thread m_timerThread;
		private ManualResetEvent m_eventAbort;
        private ManualResetEvent m_eventReadyForUpdate;
        
        private bool m_running;
        /// <summary>
        /// Milliseconds. This is both the WaitAny timeout and the target spacing between the start
        /// of one update and the next.
        /// </summary>
        private int m_timerInterval = 100;
        /// <summary>
        /// Milliseconds to sleep when an update ran longer than the interval, so the loop still
        /// yields before it waits again.
        /// </summary>
        private int m_minSleepTime = 10;

        protected UpdateThread()
        {
			// Index 0 in the wait array. WaitAny reports the lowest signalled index, so abort wins
			// when both events are set.
			m_eventAbort = new ManualResetEvent(false);
            m_eventReadyForUpdate = new ManualResetEvent(false);
        }

        public void Start()
        {
            if (IsRunning())
            {
                throw new Exception("UpdateThread.StartRecording: already running");
            }

            // Let a previous thread see the abort and finish before the stop event is reset.
            if (m_timerThread != null && m_timerThread != Thread.CurrentThread)
            {
                m_timerThread.Join();
            }

            // Reset the stop event before it's used.
		    m_eventAbort.Reset();

            // Reset the timer so we do an immediate update.
            m_eventReadyForUpdate.Set();

			// A background thread does not keep the process alive if Stop is never called.
			m_timerThread = new Thread(new ThreadStart(TimerThread));
			m_timerThread.IsBackground = true;

			m_timerThread.Start();

            // This is set only after Thread.Start succeeds. If starting the thread throws,
            // IsRunning stays false.
            m_running = true;
        }

        /// <summary>
        /// Signals the thread and returns at once without joining it. An Update already in progress
        /// still runs to completion.
        /// </summary>
        public void Stop()
        {
            if (IsRunning())
            {
                m_eventAbort.Set();
                // Clearing the ready event stops a pending request from producing one more update
                // before the abort is seen.
                m_eventReadyForUpdate.Reset();
            }

            m_running = false;
        }

        /// <summary>
        /// Requests the next update. Several calls made before the thread wakes produce a single
        /// update.
        /// </summary>
        public void ReadyForUpdate()
        {
            m_eventReadyForUpdate.Set();
        }

        public int TimerInterval
        {
            get { return m_timerInterval; }
            set { m_timerInterval = value; }
        }

        public int MinSleepTime
        {
            set { m_minSleepTime = value; }
        }

        protected bool IsRunning()
        {
            return m_running;
        }

        protected bool ShouldAbort()
        {
            // A zero timeout polls the event without blocking.
            return m_eventAbort.WaitOne(0, false);
        }

        protected void TimerThread()
        {
            WaitHandle[] handles = new WaitHandle[] { m_eventAbort, m_eventReadyForUpdate };

            DateTime startTime;
            DateTime finishTime;

            TimeSpan timerSpan;
            TimeSpan elapsedSpan;
            TimeSpan napSpan;

            while (!ShouldAbort())
            {
                // A timeout only loops back around. Update runs only when the ready event is
                // signalled.
                int result = WaitHandle.WaitAny(handles, m_timerInterval, false);
                switch (result)
                {
                    // The loop condition sees the abort event on its next check and exits.
                    case 0: // event signal received
                        // Stop event, we're all done..
                        break;

                    case 1: // event signal received
                        // Start event, it's time to grab values from the
                        // sensors and convert them to the format needed.

                        m_eventReadyForUpdate.Reset();

                        timerSpan = new TimeSpan(0, 0, 0, 0, m_timerInterval);

                        startTime = DateTime.Now;

                        this.Update();
                        
                        // How long did the update take?
                        finishTime = DateTime.Now;
                        elapsedSpan = finishTime - startTime;

                        // With a 100 ms interval and a 30 ms update, the thread naps 70 ms. If the
                        // update took 130 ms, it naps MinSleepTime (10 ms) instead.
                        if (timerSpan >= elapsedSpan)
                        {
                            napSpan = timerSpan - elapsedSpan;
                        }
                        else
                        {
                            napSpan = new TimeSpan(0, 0, 0, 0, m_minSleepTime);
                        }

                        Thread.Sleep(napSpan);

                        break;

                    case WaitHandle.WaitTimeout:
                        // The interval expired and we didn't get anything to do.
                        break;

                    default:
                        break;
                }

            }

            // Leaves both events cleared, so a later Start begins from a known state.
            m_eventAbort.Reset();
            m_eventReadyForUpdate.Reset();
        }

        /// <summary>
        /// Override to do the periodic work. It runs on the timer thread, not the UI thread.
        /// </summary>
        protected virtual void Update()
        { 
        }

    }
}
