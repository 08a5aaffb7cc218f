/*
 * Runs the background polling for an Obdelia device: three worker threads fetch waveforms, digital
 * values and buffer status whenever the matching Request method signals them, and a heartbeat
 * thread checks the link at a fixed interval. Each worker waits on its own abort and request
 * events, resets the request, asks the hardware through a Create method and passes a successful
 * result to the matching callback. A return code of -2 can set the shared CommunicationLost flag,
 * and the workers then skip fetching until a heartbeat succeeds. After that success the heartbeat
 * restarts recording if needed and re-signals all three requests. Start and StartHeartbeat return
 * false when no Hardware has been set.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Media;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Hardware;
using System.Drawing.Imaging;

namespace Dortatro.Scope.Hardware.Obdelia
{
    class ObdeliaThreads
    {
        /// <summary>
        /// Written by the worker threads and the heartbeat thread, so outside the constructor it is
        /// read and written only through the CommunicationLost property, which locks on this.
        /// </summary>
        private bool m_communicationLost = false;

        protected bool CommunicationLost
        {
            get 
            {
                lock (this)
                {
                    return m_communicationLost;
                }
            }

            set
            {
                lock (this)
                {
                    m_communicationLost = value;
                }
            }
        }

        /// <summary>
        /// Request events are set by the Request methods, by retries and by the heartbeat, and are
        /// reset by the worker that serves them. They are manual-reset, so one Set stays signalled
        /// until the worker resets it, and several Sets before that collapse into a single fetch.
        /// </summary>
        private ManualResetEvent m_eventUpdateWaveformValues = null;
        private ManualResetEvent m_eventUpdateDigitalValues = null;
        private ManualResetEvent m_eventUpdateBufferValues = null;
        private ManualResetEvent m_eventHeartbeat = null;

        /// <summary>
        /// Abort events are set by Stop or StopHeartbeat. Each worker checks its own abort event
        /// before every wait and again before delivering a result.
        /// </summary>
        private ManualResetEvent m_eventAbortWaveform = null;
        private ManualResetEvent m_eventAbortDigital = null;
        private ManualResetEvent m_eventAbortBufferStatus = null;
        private ManualResetEvent m_eventAbortHeartbeat = null;

        private ObdeliaHardware m_hardware = null;
        private ICallbacks m_callbacks = null;

        private Thread m_waveformThread = null;
        private Thread m_digitalThread = null;
        private Thread m_bufferStatusThread = null;
        private Thread m_heartbeatThread = null;
        /// <summary>
        /// Milliseconds the heartbeat thread sleeps between beats: 1000 while the hardware reports
        /// active and 5000 otherwise, as switched by Hardware_OnActivateStatusChange.
        /// </summary>
        private int m_heartbeatTimeout = 1000;

        public ObdeliaThreads()
        {
            m_eventUpdateWaveformValues = new ManualResetEvent(false);
            m_eventUpdateDigitalValues = new ManualResetEvent(false);
            m_eventUpdateBufferValues = new ManualResetEvent(false);
            m_eventHeartbeat = new ManualResetEvent(false);

            m_eventAbortWaveform = new ManualResetEvent(false);
            m_eventAbortDigital = new ManualResetEvent(false);
            m_eventAbortBufferStatus = new ManualResetEvent(false);
            m_eventAbortHeartbeat = new ManualResetEvent(false);

            m_communicationLost = false;
        }

        public ICallbacks Callbacks
        {
            set { m_callbacks = value;  }
        }

        public ObdeliaHardware Hardware
        {
            set 
            {  
                m_hardware = value;
                // Subscribes to activation changes so the heartbeat interval follows the hardware
                // state.
                m_hardware.OnActivateStatusChange += Hardware_OnActivateStatusChange;
            }
        }

        void Hardware_OnActivateStatusChange(bool isActivate)
        {
            if (isActivate)
            {
                m_heartbeatTimeout = 1000;
            }
            else
            {
                m_heartbeatTimeout = 5000;
            }
        }

        /// <summary>
        /// Fresh abort events are created on each start so an abort set by an earlier Stop does not
        /// end the new threads at once. The request events are kept, so a request still pending
        /// from before is served immediately. Threads start only when StartRecording returns 0, and
        /// they are background threads, so they do not keep the process alive.
        /// </summary>
        public bool Start()
        {
            bool returnValue = false;
            m_eventAbortWaveform = new ManualResetEvent(false);
            m_eventAbortDigital = new ManualResetEvent(false);
            m_eventAbortBufferStatus = new ManualResetEvent(false);

            if (m_hardware != null)
            {
                if (m_hardware.StartRecording() == 0)
                {
                    m_waveformThread = new Thread(this.WaveformThread);
                    m_waveformThread.IsBackground = true;

                    m_digitalThread = new Thread(this.DigitalThread);
                    m_digitalThread.IsBackground = true;

                    m_bufferStatusThread = new Thread(this.BufferStatusThread);
                    m_bufferStatusThread.IsBackground = true;

                    m_waveformThread.Start();
                    m_digitalThread.Start();
                    m_bufferStatusThread.Start();

                    returnValue = true;
                }
            }

            return returnValue;
        }



        /// <summary>
        /// Signals all three workers and stops recording without waiting for the threads to exit. A
        /// worker that is in the middle of a fetch finishes it but skips its result callback,
        /// because it rechecks its abort event first. Returns true when nothing was running, and
        /// false only when threads exist but no hardware is set; in that case the thread references
        /// are kept.
        /// </summary>
        public bool Stop()
        {
            bool returnValue = false;
            if ((m_waveformThread != null) && (m_digitalThread != null) && (m_bufferStatusThread != null))
            {
                m_eventAbortWaveform.Set();
                m_eventAbortDigital.Set();
                m_eventAbortBufferStatus.Set();

                if (m_hardware != null)
                {
                    m_hardware.StopRecording();
                    m_waveformThread = null;
                    m_digitalThread = null;
                    m_bufferStatusThread = null;
                    returnValue = true;
                }
            }
            else
            {
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Calling this again while a heartbeat thread exists returns true without starting a
        /// second thread. Setting m_eventHeartbeat right after the start makes the first beat run
        /// at once instead of after a full interval.
        /// </summary>
        public bool StartHeartbeat()
        {
            bool returnValue = false;
            if (m_heartbeatThread != null)
            {
                returnValue = true;
                return returnValue;
            }

            m_eventAbortHeartbeat = new ManualResetEvent(false);
            if (m_hardware != null)
            {
                m_heartbeatThread = new Thread(this.HeartbeatThread);
                m_heartbeatThread.IsBackground = true;
                m_heartbeatThread.Start();
                m_eventHeartbeat.Set();
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Only signals the thread and drops the reference. The thread finishes its current sleep,
        /// rechecks the abort event and exits. This method returns true in both branches.
        /// </summary>
        public bool StopHeartbeat()
        {
            bool returnValue = false;
            if (m_heartbeatThread != null)
            {
                m_eventAbortHeartbeat.Set();
                m_heartbeatThread = null;
                returnValue = true;
            }
            else
            {
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Each Request method only sets an event; the matching worker does the fetch and raises
        /// the callback on its own thread, not on the caller's thread.
        /// </summary>
        public void RequestWaveform()
        {
            m_eventUpdateWaveformValues.Set();
        }

        public void RequestDigital()
        {
            m_eventUpdateDigitalValues.Set();
        }

        public void RequestStatus()
        {
            m_eventUpdateBufferValues.Set();
        }

        internal void WaveformThread()
        {
            // Index 0 is the abort event, so WaitAny returns 0 when an abort is signalled and the
            // loop condition then ends the thread; index 1 is the request event.
            ManualResetEvent[] waitList = new ManualResetEvent[2];
            waitList[0] = m_eventAbortWaveform;
            waitList[1] = m_eventUpdateWaveformValues;

            DateTime previousMinUpdateTime = DateTime.Now;
            TimeSpan minUpdateTimeSpan = new TimeSpan();
            // True when probe 1 is in one of the three test-lead frequency, duty-cycle or
            // pulse-width modes.
            bool nooMode = m_hardware.ObdeliaSettings.ChannelProbe1 == ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead_Frequency || m_hardware.ObdeliaSettings.ChannelProbe1 == ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead_DutyCycle || m_hardware.ObdeliaSettings.ChannelProbe1 == ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead_PulseWidth;

            // Minimum gap in milliseconds before a graphing-meter partial waveform is reset: the
            // sweep length times 1000, doubled for a 1 s sweep in those probe modes. Example: a
            // 0.5 s sweep gives 500 ms, and a 1 s sweep with the duty-cycle probe gives 2000 ms.
            // The gap is read once here, so a sweep change takes effect only when Start runs a new
            // thread.
            if (m_hardware.ObdeliaSettings.GetSweep().Value == 1 && nooMode)
            {
                minUpdateTimeSpan = new TimeSpan(0, 0, 0, 0, (int)(m_hardware.ObdeliaSettings.GetSweep().Value * 2000));
            }
            else
            {
                minUpdateTimeSpan = new TimeSpan(0, 0, 0, 0, (int)(m_hardware.ObdeliaSettings.GetSweep().Value * 1000));
            }

            while (!waitList[0].WaitOne(0, false))
            {
                try
                {
                    int i = WaitHandle.WaitAny(waitList);
                    switch (i)
                    {
                        case 1:                                
                            // Reset before fetching, so a request that arrives during the fetch
                            // leaves the event set and causes another pass.
                            m_eventUpdateWaveformValues.Reset();
                            if (!CommunicationLost)
                            {
                                if (m_hardware.ObdeliaSettings.ScopeType == ObdeliaSettings.ObdeliaScopeType.ObdeliaScopeType_Graphingmeter)
                                {
								    // previousMinUpdateTime is refreshed on every served request,
								    // so this branch fires only when requests pause for longer
								    // than the minimum gap. Sweeps longer than 1 s then also get
								    // an update event with no waveforms assigned.
								    if (((previousMinUpdateTime + minUpdateTimeSpan) < DateTime.Now))
                                    {
                                        m_hardware.ResetPartialWaveform();

                                        if (m_hardware.ObdeliaSettings.GetSweep().Value > 1)
                                        {
                                            m_callbacks.CallbackUpdateWaveforms(new WaveformUpdateEventArgs());
                                        }
                                    }
                                }
                        
                                previousMinUpdateTime = DateTime.Now;
                                WaveformUpdateEventArgs waveformEvent;
                                // A return of 0 with a non-null event is success; -2 and any other
                                // code take the branches below.
                                int comReturn = this.CreateWaveformUpdateEventArgs(out waveformEvent);
                                if ((comReturn == 0) && (waveformEvent != null))
                                {
                                    // Rechecks abort so that no waveform is delivered once Stop
                                    // has signalled this thread.
                                    if (!waitList[0].WaitOne(0, false))
                                    {
                                        if (m_callbacks != null)
                                        {
                                            m_callbacks.CallbackUpdateWaveforms(waveformEvent);
                                        }
                                    }
                                }
                                else if (comReturn == -2)
                                {
                                    // With a normal trigger a -2 result is retried by
                                    // re-signalling the request; only with another trigger mode
                                    // does it mark the link as lost.
                                    if (!m_hardware.IsTriggerNormal)
                                    {
                                        CommunicationLost = true;
                                    }
                                    else
                                    {
                                        m_eventUpdateWaveformValues.Set();                                    
                                    }
                                }
                                else
                                {
                                    // Any other failure is retried at once by re-signalling, so
                                    // the worker keeps polling until it succeeds or is aborted.
                                    m_eventUpdateWaveformValues.Set();
                                }
                            }
                            break;
                        case -1:
                            break;
                        case WaitHandle.WaitTimeout:
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception Exc)
                {
                    Logging.Error("Error Message: ", Exc);
                    // After a logged exception the request is re-signalled so that the next pass
                    // of the loop retries.
                    m_eventUpdateWaveformValues.Set();                
                }
            }

        }

        internal void DigitalThread()
        {
            ManualResetEvent[] waitList = new ManualResetEvent[2];
            waitList[0] = m_eventAbortDigital;
            waitList[1] = m_eventUpdateDigitalValues;

            while (!waitList[0].WaitOne(0, false))
            {
                int i = WaitHandle.WaitAny(waitList);
                switch (i)
                {
                    case 1:
                        try
                        {
                            m_eventUpdateDigitalValues.Reset();
                            // While the link is marked lost, the request is consumed without a
                            // fetch; the heartbeat re-signals it when the link returns.
                            if (!CommunicationLost)
                            {
                                DigitalUpdateEventArgs digitalEvent;
                                int comReturn = this.CreateDigitalUpdateEventArgs(out digitalEvent);
                                if ((comReturn == 0) && (digitalEvent != null))
                                {
                                    if (!waitList[0].WaitOne(0, false))
                                    {
                                        if (m_callbacks != null)
                                        {
                                            m_callbacks.CallbackUpdateDigitalValues(digitalEvent);
                                        }
                                    }
                                }
                                else if (comReturn == -2)
                                {
                                    // Unlike the waveform worker, -2 here marks the link as lost
                                    // regardless of trigger mode.
                                    CommunicationLost = true;
                                }
                                else
                                {
                                    // Other failures wait 1 s before retrying, unlike the waveform
                                    // and buffer workers, which retry at once.
                                    Thread.Sleep(1000);
                                    m_eventUpdateDigitalValues.Set();
                                }
                            }

                        }
                        catch (Exception Exc)
                        {
                            Logging.Error("Error Message: ", Exc);
                            m_eventUpdateDigitalValues.Set();                
                        }
                        break;
                    case -1:
                        break;
                    case WaitHandle.WaitTimeout:
                        break;
                    default:
                        break;
                }
            }

        } 

        internal void BufferStatusThread()
        {
            ManualResetEvent[] waitList = new ManualResetEvent[2];
            waitList[0] = m_eventAbortBufferStatus;
            waitList[1] = m_eventUpdateBufferValues;

            while (!waitList[0].WaitOne(0, false))
            {
                int i = WaitHandle.WaitAny(waitList);
                switch (i)
                {
                    case 1:
                        try
                        {
                            m_eventUpdateBufferValues.Reset();
                            if (!CommunicationLost)
                            {
                                UpdateBufferValuesEventArgs statusEvent;
                                int comReturn = this.CreateUpdateBufferValuesEventArgs(out statusEvent);
                                if ((comReturn == 0) && (statusEvent != null))
                                {
                                    if (!waitList[0].WaitOne(0, false))
                                    {
                                        if (m_callbacks != null)
                                        {
                                            m_callbacks.CallbackUpdateStatus(statusEvent);
                                        }
                                    }
                                }
                                else if (comReturn == -2)
                                {
                                    // Same rule as the digital worker: -2 marks the link lost, and
                                    // any other failure is retried immediately.
                                    CommunicationLost = true;
                                }
                                else
                                {
                                    m_eventUpdateBufferValues.Set();
                                }
                            }
                        }
                        catch (Exception Exc)
                        {
                            Logging.Error("Error Message: ", Exc);
                            m_eventUpdateBufferValues.Set();                
                        }
                        break;
                    case -1:
                        break;
                    case WaitHandle.WaitTimeout:
                        break;
                    default:
                        break;
                }
            }

        }


        internal void HeartbeatThread()
        {
            ManualResetEvent[] waitList = new ManualResetEvent[2];
            waitList[0] = m_eventAbortHeartbeat;
            waitList[1] = m_eventHeartbeat;

            while (!waitList[0].WaitOne(0, false))
            {
                int i = WaitHandle.WaitAny(waitList);
                switch (i)
                {
                    case 1:
                        try
                        {
                            try
                            {
                                m_eventHeartbeat.Reset();
                                if (m_hardware != null)
                                {
                                    // A zero return means the device answered. If the link was
                                    // marked lost, recording is restarted when the hardware
                                    // reports that it is recording, and only a 0 from that restart
                                    // clears the flag and re-signals all three requests so the
                                    // workers resume. If it is not recording, the flag is cleared
                                    // without re-requesting anything.
                                    int heartreturn = m_hardware.Heartbeat();
                                    if (heartreturn == 0)
                                    {
                                        if (CommunicationLost)
                                        {
                                            if (m_hardware.IsRecording)
                                            {
                                                heartreturn = m_hardware.StartRecording();
                                                if (heartreturn == 0)
                                                {
                                                    CommunicationLost = false;
                                                    m_eventUpdateWaveformValues.Set();
                                                    m_eventUpdateDigitalValues.Set();
                                                    m_eventUpdateBufferValues.Set();
                                                }
                                            }
                                            else
                                            {
                                                CommunicationLost = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Any nonzero heartbeat marks the link as lost, which
                                        // stops all three workers from fetching until a later beat
                                        // succeeds.
                                        if (!CommunicationLost)
                                        {
                                            CommunicationLost = true;
                                        }
                                    }
                                }
                            }
                            catch (Exception Exc)
                            {
                                Logging.Error("Error Message: ", Exc);
                            }
                        }
                        finally
                        {
                            // The finally block sleeps and re-signals on every pass, even after an
                            // exception, so a beat repeats every m_heartbeatTimeout ms until the
                            // abort event is set.
                            Thread.Sleep(m_heartbeatTimeout);
                            m_eventHeartbeat.Set();
                        }
                        break;
                    case -1:
                        break;
                    case WaitHandle.WaitTimeout:
                        break;
                    default:
                        break;
                }
            }

        } 

        /// <summary>
        /// Returns -1 when no hardware is set, otherwise the GetWaveforms code. eventArgs is
        /// non-null only for code 0 together with a non-null list. The two flags are passed as true
        /// and false here, while the buffer list in ObdeliaWaveformBufferList passes false and
        /// true.
        /// </summary>
        protected int CreateWaveformUpdateEventArgs(out WaveformUpdateEventArgs eventArgs)
        {
		    int returnValue = -1;
            eventArgs = null;

            if (m_hardware != null)
            {
                bool yesValuesOnly = true;
                WaveformList waveformList;
                returnValue = m_hardware.GetWaveforms(yesValuesOnly, false, out waveformList);
                if ((returnValue == 0) && (waveformList != null))
                {
                    eventArgs = new WaveformUpdateEventArgs();
                    if (eventArgs != null)
                    {
                        eventArgs.Waveforms = waveformList;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Same contract as the waveform version: -1 without hardware, otherwise the
        /// GetDigitalValues code, with event args only on 0 and a non-null list.
        /// </summary>
        protected int CreateDigitalUpdateEventArgs(out DigitalUpdateEventArgs eventArgs)
        {
            int returnValue = -1;
            eventArgs = null;

            if (m_hardware != null)
            {

                DigitalValueList digitalValueList;
                returnValue = m_hardware.GetDigitalValues(out digitalValueList);
                if ((returnValue == 0) && (digitalValueList != null))
                {
                    eventArgs = new DigitalUpdateEventArgs();
                    if (eventArgs != null)
                    {
                        eventArgs.DigitalValueList = digitalValueList;
                    }
                }
            }
            return returnValue;
        }

        protected int CreateUpdateBufferValuesEventArgs(out UpdateBufferValuesEventArgs eventArgs)
        {
            int returnValue = -1;
            eventArgs = null;

            if (m_hardware != null)
            {
                // scopeSize is seeded with 1000 and passed by ref, so it stays 1000 unless
                // GetBufferValues changes it. The event receives them as available (bufferSize),
                // size (scopeSize) and position (bufferPosition).
                UInt32 bufferPosition = 0, bufferSize = 0, scopeSize = 1000;
                returnValue = m_hardware.GetBufferValues(ref bufferPosition, ref bufferSize, ref scopeSize);
                if (returnValue == 0)
                {
                    BufferPosition position = new BufferPosition(bufferPosition);
                    BufferPosition size = new BufferPosition(scopeSize);
                    BufferPosition available = new BufferPosition(bufferSize);
                    eventArgs = new UpdateBufferValuesEventArgs(available, size, position);
                }
            }
            return returnValue;
        }
    }
}
