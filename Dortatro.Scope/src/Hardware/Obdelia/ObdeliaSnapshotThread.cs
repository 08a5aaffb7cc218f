/*
 * Runs a timed snapshot on a worker thread: Start launches it with a duration in seconds, and the
 * thread polls every 100 ms until that duration passes or Stop or Abort signals one of two events.
 * A timeout or Stop ends in CallbackEndSnapshot, and an Abort ends in CallbackAbortSnapshot, both
 * raised on the worker thread. Stop and Abort block until the thread has finished, so the callback
 * has already run when they return. Callbacks must be set before the thread finishes.
 */
using System;
using System.Linq;
using System.Threading;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Hardware;

namespace Dortatro.Scope.Hardware.Obdelia
{
    class ObdeliaSnapshotThread
    {
        /// <summary>
        /// Poll interval in milliseconds; it is also the worst-case delay before a timeout or
        /// signal is noticed.
        /// </summary>
        private const int m_threadSleepTime = 100;
        private Thread m_thread = null;
        private ManualResetEvent m_eventAbortManualSnapshot = null;
        private ManualResetEvent m_eventEndManualSnapshot = null;

        private ICallbacks m_callbacks = null;

        public ObdeliaSnapshotThread()
        {
            m_eventAbortManualSnapshot = new ManualResetEvent(false);
            m_eventEndManualSnapshot = new ManualResetEvent(false);
        }

        /// <summary>
        /// Both events are reset first so a signal left over from an earlier run cannot end the new
        /// run at once. The float is boxed as the thread argument and unboxed as float in
        /// SnapshotThread.
        /// </summary>
        public void Start(float secondsToSleep)
        {
            m_eventAbortManualSnapshot.Reset();
            m_eventEndManualSnapshot.Reset();
            m_thread = new Thread(this.SnapshotThread);
            m_thread.Start(secondsToSleep);

        }

        public void Stop()
        {
            m_eventEndManualSnapshot.Set();
            m_thread.Join();
            m_thread = null;
        }

        public void Abort()
        {
            m_eventAbortManualSnapshot.Set();
            m_thread.Join();
            m_thread = null;
        }

        public ICallbacks Callbacks
        {
            set { m_callbacks = value; }
        }

        protected void SnapshotThread(Object secondsToSleep)
        {
            // Example: 2.5 seconds gives 2500 ms, so the deadline is now plus 2.5 s and is
            // detected up to 100 ms late because of the sleep between polls.
            float waitNumber = (float)secondsToSleep;
            int waitBuffer = (int) (waitNumber*1000);
            TimeSpan ts = new TimeSpan(0, 0, 0, 0, waitBuffer);
            DateTime waitTime = new DateTime();
            waitTime = DateTime.Now + ts;

            bool endNow = false;
            bool abortNow = false;

            while (true)
            {
                // The deadline is tested before the events, so once it has passed an end callback
                // is raised even if Abort was signalled in the same interval.
                if (DateTime.Now > waitTime)
                {
                    endNow = true;
                    break;
                }

                // A zero timeout makes each check non-blocking; Abort is checked before Stop, so
                // if both are set the abort callback wins.
                if (m_eventAbortManualSnapshot.WaitOne(0, false))
                {
                    m_eventAbortManualSnapshot.Reset();
                    abortNow = true;
                    break;
                }

                if (m_eventEndManualSnapshot.WaitOne(0, false))
                {
                    m_eventEndManualSnapshot.Reset();
                    endNow = true;
                    break;
                }


                Thread.Sleep(m_threadSleepTime);
            }

            if (abortNow)
            {
                EventArgs e = new EventArgs();
                m_callbacks.CallbackAbortSnapshot(e);
            }
            else if(endNow)
            {
                EventArgs e = new EventArgs();
                m_callbacks.CallbackEndSnapshot(e);
            }

        }
    }
}
