/*
 * Simulates scope hardware by producing synthetic waveforms, meter readings and RPM values, and
 * implements the hardware, data-playback and peripheral-communication interfaces. A caller opens
 * it, assigns ScopeSettings and calls StartRecording, which builds one signal generator per trace.
 * The Request methods then signal events that a background thread waits on; that thread builds the
 * requested data and raises the matching On... update event on its own thread. A circular buffer
 * of TotalBufferSize points is modelled by a filled size and a read position, which the update
 * thread advances and which StopRecording, GetWaveforms and the BufferPosition property read or
 * set. Recording and playing exclude each other and are guarded by exceptions, and the open count
 * drives the communicating and not-communicating notifications.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Dortatro.Scope.Hardware.Interface;
using Dortatro.Scope.Common.Library;
using DortaTro.Interfaces.PeripheralManager;

namespace Dortatro.Scope.Hardware.Simulator
{
    /// <summary>
    /// Stands in for the device wherever IScopeHardware is used, and all of its data is synthetic.
    /// Several members, such as Resume, Suspend, ResetDigitalMinMaxValues and the
    /// WaveformBufferList setter, return without doing anything.
    /// </summary>
    public class ScopeHardwareSimulator: IScopeHardware, Data.Interfaces.IScopeDataPlayback, DortaTro.Interfaces.PeripheralManager.IPeripheralCommunication2
    {
        #region Constructors

        /// <summary>
        /// Creates every request event unsignalled before it starts the update thread, because the
        /// thread builds its wait array from these fields as soon as it runs. The thread is a
        /// background thread, so it does not keep the process alive. The sweep lists created
        /// afterwards are shared by every ScopeSettings that CreateScopeSettings builds for the
        /// matching scope type.
        /// </summary>
        public ScopeHardwareSimulator()
        {
            // create the events
            m_eventAbort = new ManualResetEvent(false);
            m_eventUpdateWaveformValues = new ManualResetEvent(false);
            m_eventUpdateDigitalValues = new ManualResetEvent(false);
            m_eventUpdateRpmValues = new ManualResetEvent(false);
            m_eventUpdateIgnitionDigitalValues = new ManualResetEvent(false);
            m_eventUpdateBufferValues = new ManualResetEvent(false);

            // create and start the thread
            m_updateThread = new Thread(UpdateThread);
            m_updateThread.IsBackground = true;
            m_updateThread.Start();

            // store sweepslist
            m_labscopeSweepList = new LabScopeSweepList();
            m_graphingMeterSweepList = new GraphingMeterSweepList();
            m_ignitionScopeSweepList = new IgnitionScopeSweepList();
            m_digitalMeterSweepList = new DigitalMeterSweepList();
        }

        #endregion

        #region Members

        /// <summary>
        /// Index 0 in the update thread's wait array; when it is signalled, the thread calls Abort
        /// on itself.
        /// </summary>
        private ManualResetEvent m_eventAbort;
        /// <summary>
        /// Each request event is manual-reset, so it stays signalled until the update thread resets
        /// it. Several requests made before the thread wakes therefore produce a single update.
        /// </summary>
        private ManualResetEvent m_eventUpdateWaveformValues;
        private ManualResetEvent m_eventUpdateDigitalValues;
        private ManualResetEvent m_eventUpdateRpmValues;
        private ManualResetEvent m_eventUpdateIgnitionDigitalValues;
        private ManualResetEvent m_eventUpdateBufferValues;

        private Thread m_updateThread;

        /// <summary>
        /// Points per frame. Together with m_numberOfFrames it gives TotalBufferSize, which is 500
        /// * 262 = 131000 points by default. Each simulator copies this value when StartRecording
        /// creates it.
        /// </summary>
        private uint m_frameSize = 500;
        private uint m_numberOfFrames = 262;

        /// <summary>
        /// Set only through the ScopeSettings property. StartRecording, GetWaveforms,
        /// DoAutomaticThreshold and the update thread all dereference it, so it must be assigned
        /// before any of them run.
        /// </summary>
        private ScopeSettings m_scopeSettings;
        private LabScopeSweepList m_labscopeSweepList;
        private GraphingMeterSweepList m_graphingMeterSweepList;
        private IgnitionScopeSweepList m_ignitionScopeSweepList;
        private DigitalMeterSweepList m_digitalMeterSweepList;

        /// <summary>
        /// Holds one simulator per trace, created in StartRecording. It is indexed by the trace's
        /// position in m_scopeSettings.Traces, so it must be rebuilt whenever the trace list
        /// changes; the ScopeSettings setter does this while recording.
        /// </summary>
        private Simulator[] m_simulators;

        /// <summary>
        /// Number of outstanding Open calls. Open and Close throw when it leaves the range 0 to 2.
        /// </summary>
        private int m_openCount;

        /// <summary>
        /// Number of buffer points that hold data. The update thread grows it up to
        /// TotalBufferSize, and StopRecording sets it to the full size.
        /// </summary>
        private uint m_bufferSize;
        /// <summary>
        /// Index of the next point to read. The update thread wraps it back to the start when it
        /// passes TotalBufferSize.
        /// </summary>
        private uint m_bufferPosition;

        private bool m_playing;

        private bool m_recording;
        private DateTime m_timeStartRecording;

        /// <summary>
        /// Seconds of signal that each waveform update advances, 0.1 by default; see the increment
        /// calculation in UpdateThread.
        /// </summary>
        private double m_updateTimeSpan = 0.100;

        /// <summary>
        /// Points of the current triggered frame already delivered. Zero means the next update
        /// searches for a trigger first.
        /// </summary>
        private uint m_triggerCount;

        #endregion

        #region Public Methods

        /// <summary>
        /// Only signals the event. The update thread does the work and raises
        /// OnUpdateWaveformValues on its own thread, so handlers must not assume they run on the
        /// caller's thread.
        /// </summary>
        public void RequestUpdateWaveformValues()
        {
            m_eventUpdateWaveformValues.Set();
        }

        /// <summary>
        /// The same update thread case also produces ignition digital values when the settings are
        /// an ignition scope with an ignition sweep.
        /// </summary>
        public void RequestUpdateDigitalValues()
        {
            m_eventUpdateDigitalValues.Set();
        }

        public void RequestUpdateRpmValues()
        {
            m_eventUpdateRpmValues.Set();
        }

        public void RequestUpdateIgnitionDigitalValues()
        {
            m_eventUpdateIgnitionDigitalValues.Set();
        }

        public void RequestUpdateBufferValues()
        {
            m_eventUpdateBufferValues.Set();
        }

        /// <summary>
        /// Resume and Suspend have no effect; the update thread keeps serving requests either way.
        /// </summary>
        public void Resume()

        {
            return;
        }
        public void Suspend()
        {
            return;
        }

        /// <summary>
        /// Returns InUse while recording and leaves the count unchanged. Otherwise it increments
        /// the count, and a third Open without a Close raises the count to 3 and throws. Only the
        /// step to one open client reports the communicating state, so a second client does not
        /// repeat it, while OnOpenHardware fires on every successful Open.
        /// </summary>
        public OpenStatus Open(ScopeInstanceType instanceType)
        {
            if (IsRecording())
            {
                return OpenStatus.InUse;
            }

            // inc open count
            m_openCount++;
            if ((m_openCount < 0) || (m_openCount > 2))
            {
                throw new Exception("Open: invalid open count");
            }

            if ((m_openCount == 1) && (m_peripheralCommState != null))
            {
                m_peripheralCommState.Invoke(this, new PeripheralCommunicationEventArgs2("Verus Scope", 
                                                                                       DortaTro.Interfaces.PeripheralManager.PeripheralDeviceType.VerusScope, 
                                                                                       DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState.Communicating, 
                                                                                       DortaTro.Interfaces.PeripheralManager.PeripheralConnectionType.Unknown));
            }

            if (OnOpenHardware != null)
            {
                OnOpenHardware(this, new ScopeInstanceEventArgs(instanceType));
            }

            return OpenStatus.Open;
        }

        /// <summary>
        /// The checks run in the order open, recording, playing, so closing during recording or
        /// playback throws before the count changes. Dropping to zero reports the not-communicating
        /// state. OnCloseHardware fires on every successful Close, including when another client
        /// still holds the hardware open.
        /// </summary>
        public void Close(
            ScopeInstanceType instanceType, 
            bool powerOff)
        {
            if (!IsOpen())
            {
                throw new Exception("Close: hardware not open");
            }

            if (IsRecording())
            {
                throw new Exception("Close: currently recording");
            }

            if (IsPlaying())
            {
                throw new Exception("Close: currently playing");
            }

            // dec open count
            m_openCount--;
            if ((m_openCount < 0) || (m_openCount > 1))
            {
                throw new Exception("Close: invalid open count");
            }

            if ((m_openCount == 0) && (m_peripheralCommState != null))
            {
                m_peripheralCommState.Invoke(this, new PeripheralCommunicationEventArgs2("Verus Scope", 
                                                                                       DortaTro.Interfaces.PeripheralManager.PeripheralDeviceType.VerusScope, 
                                                                                       DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState.NotCommunicating, 
                                                                                       DortaTro.Interfaces.PeripheralManager.PeripheralConnectionType.Unknown));
            }


            if (OnCloseHardware != null)
            {
                OnCloseHardware(this, new ScopeInstanceEventArgs(instanceType));
            }
        }

        /// <summary>
        /// Any positive count counts as open.
        /// </summary>
        public bool IsOpen()
        {
            if (m_openCount <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires the hardware to be open, not recording and not playing. It also needs
        /// ScopeSettings to have been assigned, because it reads the traces, the sweep and the
        /// selected trigger. It builds one simulator per trace, then resets buffer size, position
        /// and trigger count to zero so the buffer fills again from the start.
        /// </summary>
        public void StartRecording()
        {
            if (!IsOpen())
            {
                throw new Exception("StartRecording: hardware not open");
            }

            if (IsRecording())
            {
                throw new Exception("StartRecording: already recording");
            }

            if (IsPlaying())
            {
                throw new Exception("StartRecoding: currently playing");
            }

            m_recording = true;

            // create and init simulators
            m_simulators = new Simulator[m_scopeSettings.Traces.Count];
            // Every simulator gets the same frame size, frame count, sweep and trigger settings;
            // only the signal shape differs by trace position.
            for (int i = 0; i < m_simulators.Length; i++)
            {
                m_simulators[i] = new Simulator();
                m_simulators[i].NumberOfPointsPerFrame = m_frameSize;
                m_simulators[i].NumberOfFrames = m_numberOfFrames;
                m_simulators[i].Sweep = m_scopeSettings.Sweep;

                // trigger
                m_simulators[i].TriggerSource = m_scopeSettings.Triggers.SelectedTrigger.Source;
                m_simulators[i].TriggerLevel = m_scopeSettings.Triggers.SelectedTrigger.Level;
                m_simulators[i].TriggerDelay = m_scopeSettings.Triggers.SelectedTrigger.Delay;
                m_simulators[i].TriggerSlope = m_scopeSettings.Triggers.SelectedTrigger.Slope;

                // Trace 0 is a sine, 1 a square, 2 a ramp with frequency set to 0.5, and 3 a
                // triangle. Any further trace falls back to a sine, and traces other than 2 keep
                // the simulator's own frequency.
                switch (i)
                {
                    case 0: m_simulators[i].Signal = Simulator.SignalType.Sine; break;
                    case 1: m_simulators[i].Signal = Simulator.SignalType.Square; break;
                    case 2:
                        {
                            m_simulators[i].Signal = Simulator.SignalType.Ramp;
                            m_simulators[i].Frequency = .5;
                        }
                        break;

                    case 3: m_simulators[i].Signal = Simulator.SignalType.Triangle; break;

                    default: m_simulators[i].Signal = Simulator.SignalType.Sine; break;
                }

                // initialize
                m_simulators[i].Initialize();
            }

            // While the size is 0, the BufferPosition setter rejects every value until the update
            // thread or StopRecording grows the buffer.
            m_bufferPosition = 0;
            m_bufferSize = 0;

            m_triggerCount = 0;

            m_timeStartRecording = DateTime.Now;

            // fire event
            if (OnStartRecording != null)
            {
                OnStartRecording(this, new EventArgs());
            }
        }

        /// <summary>
        /// Uses the same guards as StartRecording but requires recording to be active. It marks the
        /// whole buffer as filled and places the read position three frames before the end. With
        /// the defaults, the size is 500 * 262 = 131000 and the position is 131000 - 1500 = 129500.
        /// </summary>
        public void StopRecording()
        {
            if (!IsOpen())
            {
                throw new Exception("StopRecording: hardware not open");
            }

            if (!IsRecording())
            {
                throw new Exception("StopRecording: not currently recording");
            }

            if (IsPlaying())
            {
                throw new Exception("StopRecording: currently Playing");
            }

            m_recording = false;

            m_bufferSize = m_frameSize * m_numberOfFrames;
            // When the buffer holds fewer frames, the position falls back to two frames or one
            // frame before the end. With one frame or less, the position equals the size.
            if (m_bufferSize > (3 * m_frameSize))
            {
                m_bufferPosition = m_bufferSize - (3 * m_frameSize);
            }
            else if (m_bufferSize > (2 * m_frameSize))
            {
                m_bufferPosition = m_bufferSize - (2 * m_frameSize);
            }
            else if (m_bufferSize > m_frameSize)
            {
                m_bufferPosition = m_bufferSize - m_frameSize;
            }
            else
            {
                m_bufferPosition = m_bufferSize;
            }

            // fire event
            if (OnStopRecording != null)
            {
                OnStopRecording(this, new EventArgs());
            }
        }

        public bool IsRecording()
        {
            return m_recording;
        }

        /// <summary>
        /// Only sets the playing flag and raises OnStartPlaying; recording must be stopped first.
        /// </summary>
        public void StartPlaying()
        {
            if (!IsOpen())
            {
                throw new Exception("StartPlaying: hardware not open");
            }


            if (IsRecording())
            {
                throw new Exception("StartPlaying: currently recoding");
            }

            if (IsPlaying())
            {
                throw new Exception("StartPlaying: already playing");
            }

            m_playing = true;

            if (OnStartPlaying != null)
            {
                OnStartPlaying(this, new EventArgs());
            }
        }

        /// <summary>
        /// Clears the playing flag; this is only allowed while playing and not recording.
        /// </summary>
        public void StopPlaying()
        {
            if (!IsOpen())
            {
                throw new Exception("StopPlaying: hardware not open");
            }

            if (IsRecording())
            {
                throw new Exception("StopPlaying: currently recording");
            }

            if (!IsPlaying())
            {
                throw new Exception("StopPlaying: not playing");
            }

            m_playing = false;

            if (OnStopPlaying != null)
            {
                OnStopPlaying(this, new EventArgs());
            }
        }

        public bool IsPlaying()
        {
            return m_playing;
        }

        /// <summary>
        /// Raises OnStartManualSnapshot straight away without capturing any data.
        /// </summary>
        public void StartManualShapshot(int percentAfter)
        {
            if (OnStartManualSnapshot != null)
            {
                EventArgs eventArgs = new EventArgs();
                OnStartManualSnapshot(this, eventArgs);
            }
        }

        /// <summary>
        /// The abort flag chooses which of the two events is raised; nothing else changes.
        /// </summary>
        public void EndManualShapshot(bool abort)
        {
            if (abort)
            {
                if (OnAbortManualSnapshot != null)
                {
                    EventArgs eventArgs = new EventArgs();
                    OnAbortManualSnapshot(this, eventArgs);
                }
            }
            else
            {
                if (OnEndManualSnapshot != null)
                {
                    EventArgs eventArgs = new EventArgs();
                    OnEndManualSnapshot(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread for five seconds. It then returns new objects built from the
        /// thresholds and slope already stored for that trace in the current settings, so the
        /// result matches the settings.
        /// </summary>
        public void DoAutomaticThreshold(TraceId traceId, out ThresholdValue value1, out ThresholdValue value2, out ThresholdSlope slope)
        {
            Thread.Sleep(5000);

            value1 = new ThresholdValue(m_scopeSettings.Traces[traceId].ThresholdValue1.Value);
            value2 = new ThresholdValue(m_scopeSettings.Traces[traceId].ThresholdValue2.Value);
            slope = new ThresholdSlope(m_scopeSettings.Traces[traceId].ThresholdSlope.Slope);
        }

        /// <summary>
        /// Raises the start event, then at once one data event with the fixed thresholds 0 and 5.
        /// </summary>
        public void StartManualThreshold(TraceId traceId)
        {
            // fire event for start manual threshold
            if (OnStartManualThreshold != null)
            {
                EventArgs eventArgs = new EventArgs();
                OnStartManualThreshold(this, eventArgs);
            }

            // fire event for manual threshold values
            if (OnManualThresholdData != null)
            {
                ManualThresholdEventArgs eventArgs = new ManualThresholdEventArgs(new ThresholdValue(0), new ThresholdValue(5));
                OnManualThresholdData(this, eventArgs);
            }
        }

        public void StopManualThreshold()
        {
            // fire event
            if (OnStopManualThreshold != null)
            {
                EventArgs eventArgs = new EventArgs();
                OnStopManualThreshold(this, eventArgs);
            }
        }

        /// <summary>
        /// There is no stored minimum or maximum to reset.
        /// </summary>
        public void ResetDigitalMinMaxValues()
        {
            return;
        }

        /// <summary>
        /// Reports success for the trace at once and passes the current settings along.
        /// </summary>
        public void ProbeCalibration(TraceId traceId)
        {
            if (OnProbeCalibrationUpdate != null)
            {
                ProbeCalibrationUpdateEventArgs eventArgs = new ProbeCalibrationUpdateEventArgs(traceId, true, m_scopeSettings);
                OnProbeCalibrationUpdate(this, eventArgs);
            }
        }

        /// <summary>
        /// Always throws, whatever trace is given.
        /// </summary>
        public TraceScale FindBestScale(TraceId traceId, out float min, out float max)
        {
            throw new Exception("Not implemented");
        }

        /// <summary>
        /// Gives each scope type a fixed trace count: four for the lab scope, two for the graphing
        /// meter and ignition scope, and one for the digital meter. Each settings object gets the
        /// sweep list created in the constructor, so all settings of one type share that list
        /// object. Probe and sweep support flags are then switched on for what the simulator can
        /// produce.
        /// </summary>
        public ScopeSettings CreateScopeSettings(ScopeType scopeType, PressureUnits pressureUnits, VacuumUnits vacuumUnits, TemperatureUnits temperatureUnits)
        {
            ScopeSettings scopeSettings = null;

            switch (scopeType)
            {
                case ScopeType.ScopeType_LabScope:
                    scopeSettings = new ScopeSettings(ScopeType.ScopeType_LabScope, TraceList.TraceCount.Four, m_labscopeSweepList, pressureUnits, vacuumUnits, temperatureUnits);
                    break;

                case ScopeType.ScopeType_GraphingMeter:
                    scopeSettings = new ScopeSettings(ScopeType.ScopeType_GraphingMeter, TraceList.TraceCount.Two, m_graphingMeterSweepList, pressureUnits, vacuumUnits, temperatureUnits);
                    break;

                case ScopeType.ScopeType_IgnitionScope:
                    scopeSettings = new ScopeSettings(ScopeType.ScopeType_IgnitionScope, TraceList.TraceCount.Two, m_ignitionScopeSweepList, pressureUnits, vacuumUnits, temperatureUnits);
                    break;

                case ScopeType.ScopeType_DigitalMeter:
                    scopeSettings = new ScopeSettings(ScopeType.ScopeType_DigitalMeter, TraceList.TraceCount.One, m_digitalMeterSweepList, pressureUnits, vacuumUnits, temperatureUnits);
                    break;
            }

            this.EnableSimulatorSupportedProbes(scopeSettings);
            this.EnableSupportedSweeps(scopeSettings);

            return scopeSettings;
        }

        /// <summary>
        /// Sets IsSupported to true only for the listed probes; probes not listed keep whatever
        /// value the new settings started with.
        /// </summary>
        private void EnableSimulatorSupportedProbes(ScopeSettings scopeSettings)
        {
            switch (scopeSettings.ScopeType)
            {
                default:
                    return;
                case ScopeType.ScopeType_LabScope:
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_IGNITION].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_VACUUM_100].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_PRESSURE_100].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_PRESSURE_500].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_PRESSURE_5000].IsSupported = true;
                    break;
                case ScopeType.ScopeType_GraphingMeter:
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_VACUUM_100].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_PRESSURE_100].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_PRESSURE_500].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_PRESSURE_5000].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60].IsSupported = true;
                    break;
                case ScopeType.ScopeType_IgnitionScope:
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_IGNITION].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_VACUUM_100].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_PRESSURE_100].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_PRESSURE_500].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_PRESSURE_5000].IsSupported = true;
                    break;
                case ScopeType.ScopeType_DigitalMeter:
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_OHMS].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_DIODE].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40].IsSupported = true;
                    scopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60].IsSupported = true;
                    break;
            }
        }

        /// <summary>
        /// For the lab scope, sweeps .00005 to .5 are enabled and 1 to 20 are explicitly disabled.
        /// The graphing meter enables 1 to 300. The ignition scope leaves every flag as created,
        /// and the digital meter enables only sweep 1.
        /// </summary>
        protected void EnableSupportedSweeps(ScopeSettings scopeSettings)
        {
            switch (scopeSettings.ScopeType)
            {
                default:
                    return;
                case ScopeType.ScopeType_LabScope:
                    scopeSettings.Sweeps[.000050].IsSupportedSweep = true;
                    scopeSettings.Sweeps[.000100].IsSupportedSweep = true;
                    scopeSettings.Sweeps[.000200].IsSupportedSweep = true;
                    scopeSettings.Sweeps[.000500].IsSupportedSweep = true;
                    scopeSettings.Sweeps[.001000].IsSupportedSweep = true;
                    scopeSettings.Sweeps[.002000].IsSupportedSweep = true;
                    scopeSettings.Sweeps[.005000].IsSupportedSweep = true;
                    scopeSettings.Sweeps[.010000].IsSupportedSweep = true;
                    scopeSettings.Sweeps[.020000].IsSupportedSweep = true;
                    scopeSettings.Sweeps[.050000].IsSupportedSweep = true;
                    scopeSettings.Sweeps[.100000].IsSupportedSweep = true;
                    scopeSettings.Sweeps[.200000].IsSupportedSweep = true;
                    scopeSettings.Sweeps[.500000].IsSupportedSweep = true;
                    scopeSettings.Sweeps[1.00].IsSupportedSweep = false;
                    scopeSettings.Sweeps[2.00].IsSupportedSweep = false;
                    scopeSettings.Sweeps[5.00].IsSupportedSweep = false;
                    scopeSettings.Sweeps[10.00].IsSupportedSweep = false;
                    scopeSettings.Sweeps[20.00].IsSupportedSweep = false;
                    break;
                case ScopeType.ScopeType_GraphingMeter:
                    scopeSettings.Sweeps[1.00].IsSupportedSweep = true;
                    scopeSettings.Sweeps[2.00].IsSupportedSweep = true;
                    scopeSettings.Sweeps[5.00].IsSupportedSweep = true;
                    scopeSettings.Sweeps[10.00].IsSupportedSweep = true;
                    scopeSettings.Sweeps[20.00].IsSupportedSweep = true;
                    scopeSettings.Sweeps[30.00].IsSupportedSweep = true;
                    scopeSettings.Sweeps[60.00].IsSupportedSweep = true;
                    scopeSettings.Sweeps[120.00].IsSupportedSweep = true;
                    scopeSettings.Sweeps[180.00].IsSupportedSweep = true;
                    scopeSettings.Sweeps[240.00].IsSupportedSweep = true;
                    scopeSettings.Sweeps[300.00].IsSupportedSweep = true;
                    break;
                case ScopeType.ScopeType_IgnitionScope:
                    break;
                case ScopeType.ScopeType_DigitalMeter:
                    scopeSettings.Sweeps[1.00].IsSupportedSweep = true;
                    break;
            }
        }

        /// <summary>
        /// Returns a snapshot rather than a streaming piece. The length comes from the zoom factor
        /// applied to the frame size and the current buffer size, and each enabled trace reads that
        /// many points from m_bufferPosition without moving it. Simulators are looked up by trace
        /// index, so StartRecording must have run for the current trace list.
        /// </summary>
        public WaveformList GetWaveforms(Data.Interfaces.GetWaveformReadType readType)
        {
            // get buffer positions
            uint frameSize = m_scopeSettings.ZoomFactor.ZoomFrameSize(new BufferPosition(m_frameSize), new BufferPosition(m_bufferSize)).Value;

            WaveformList waveforms = new WaveformList();
            if (waveforms != null)
            {
                for (int i = 0; i < m_scopeSettings.Traces.Count; i++)
                {
                    Trace trace = m_scopeSettings.Traces[i];
                    if (trace.Enabled.Value)
                    {
                        Waveform waveform = new Waveform();
                        if (waveform != null)
                        {
                            waveform.TraceId = new TraceId(trace.Id);
                            waveform.IndexOfPartialWaveform = new BufferPosition(0);
                            // IndexOfPartialWaveform is always 0 here, whereas the update thread
                            // passes m_triggerCount.
                            waveform.Points = m_simulators[i].GetData(m_bufferPosition, frameSize);
                            waveform.NumberPointsPerSweep = new BufferPosition(m_simulators[i].NumberOfPointsPerFrame);

                            waveforms.Add(waveform);
                        }
                    }
                }

                // The trigger is reported as found without any search.
                waveforms.DisplayTriggerFound = true;
                waveforms.IsIgnitionWaveform = m_scopeSettings.Sweep.IsIgnitionSweep();

                // fire event to notify listeners of buffer size, length, and position changed
                if (OnUpdateBufferValues != null)
                {
                    // Reports the filled size, total capacity and position, so listeners can place
                    // the snapshot within the buffer.
                    UpdateBufferValuesEventArgs eventArgs = new UpdateBufferValuesEventArgs(new BufferPosition(m_bufferSize), new BufferPosition(TotalBufferSize), new BufferPosition(m_bufferPosition));
                    OnUpdateBufferValues(this, eventArgs);
                }
            }

            return waveforms;
        }
        #endregion
        #region Events

        /// <summary>
        /// These update events are raised on the update thread, not on the thread that called the
        /// matching Request method.
        /// </summary>
        public event UpdateWaveformValues OnUpdateWaveformValues;
        public event UpdateDigitalValues OnUpdateDigitalValues;
        public event UpdateRpmValues OnUpdateRpmValues;
        public event UpdateIgnitionDigitalValues OnUpdateIgnitionDigitalValues;

        public event Data.Interfaces.UpdateBufferValues OnUpdateBufferValues;

        public event OpenHardware OnOpenHardware;
        public event CloseHardware OnCloseHardware;

        public event StartRecording OnStartRecording;
        public event StopRecording OnStopRecording;

        public event Data.Interfaces.StartPlaying OnStartPlaying;
        public event Data.Interfaces.StopPlaying OnStopPlaying;

        public event StartManualSnapshot OnStartManualSnapshot;
        public event EndManualSnapshot OnEndManualSnapshot;
        public event AbortManualSnapshot OnAbortManualSnapshot;

        public event StartManualThreshold OnStartManualThreshold;
        public event StopManualThreshold OnStopManualThreshold;

        public event ManualThresholdData OnManualThresholdData;

        public event ProbeCalibrationUpdate OnProbeCalibrationUpdate;

        #endregion

        #region Properties

        /// <summary>
        /// Backing delegate for PeripheralCommState. The explicit add and remove accessors combine
        /// handlers into it, and Open and Close invoke it directly.
        /// </summary>
        private EventHandler<PeripheralCommunicationEventArgs2> m_peripheralCommState;
        public event EventHandler<PeripheralCommunicationEventArgs2> PeripheralCommState
        {
            add
            {
                this.m_peripheralCommState = (EventHandler<PeripheralCommunicationEventArgs2>)(Delegate.Combine(this.m_peripheralCommState, value));
            }
            remove
            {
                this.m_peripheralCommState = (EventHandler<PeripheralCommunicationEventArgs2>)(Delegate.Remove(this.m_peripheralCommState, value));
            }
        }

        /// <summary>
        /// Returns fixed text; the same applies to HardwareVersion.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                return "0.0";
            }
        }

        public string HardwareVersion
        {
            get
            {
                return "0.0";
            }
        }

        /// <summary>
        /// Write-only, and a null value is ignored. While recording, recording is stopped and
        /// restarted around the assignment, so the simulators are rebuilt for the new traces and
        /// trigger. The restart empties the buffer and raises OnStopRecording and then
        /// OnStartRecording.
        /// </summary>
        public ScopeSettings ScopeSettings
        {
            set
            {
                if (value == null)
                {
                    return;
                }

                bool wasRecording = IsRecording();
                if (wasRecording)
                {
                    StopRecording();
                }

                m_scopeSettings = value;

                if (wasRecording)
                {
                    StartRecording();
                }
            }
        }

        public BufferPosition BufferSize
        {
            get
            {
                return new BufferPosition(m_bufferSize);
            }
        }

        /// <summary>
        /// Accepts only positions inside the filled part of the buffer; while the size is 0, every
        /// assignment throws.
        /// </summary>
        public BufferPosition BufferPosition
        {
            get
            {
                return new BufferPosition(m_bufferPosition);
            }
            set
            {
                if ((value.Value >= 0) && (value.Value < m_bufferSize))
                {
                    m_bufferPosition = value.Value;
                }
                else
                {
                    throw new Exception("Invalid buffer position. Must be between 0 and " + m_bufferSize + ".");
                }
            }
        }

        /// <summary>
        /// Takes effect at once for TotalBufferSize and the update increment. Existing simulators
        /// keep the frame size they were created with until the next StartRecording.
        /// </summary>
        public BufferPosition FrameSize
        {
            get
            {
                return new BufferPosition(m_frameSize);
            }
            set
            {
                m_frameSize = value.Value;
            }
        }

        /// <summary>
        /// Seconds of signal per waveform update. At or above the sweep length, each update
        /// delivers a whole frame.
        /// </summary>
        public double UpdateTimeSegment
        {
            get
            {
                return m_updateTimeSpan;
            }
            set
            {
                m_updateTimeSpan = value;
            }
        }

        public ScopeHardwareType ScopeHardwareType
        {
            get
            {
                return ScopeHardwareType.ScopeHardwareType_Simulator;
            }
        }

        /// <summary>
        /// Assignments are discarded.
        /// </summary>
        public WaveformBufferList WaveformBufferList
        {
            set
            {
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Loops forever, waiting on the request events. WaitAny returns the lowest index among
        /// signalled events, so the array order sets priority: abort, waveform, digital, rpm, then
        /// buffer values. Each case resets its own event before working, so a request that arrives
        /// during the work is kept for the next pass. Without the Reset, WaitAny would return at
        /// once again. Each case catches and logs its own exceptions so that one failed update does
        /// not end the loop.
        /// </summary>
        internal void UpdateThread()
        {
            WaitHandle[] waitHandles = new ManualResetEvent[]
            {
                m_eventAbort,
                m_eventUpdateWaveformValues,
                m_eventUpdateDigitalValues,
                m_eventUpdateRpmValues,
                m_eventUpdateBufferValues
            };
            // RPM state lives in locals of this loop, so it persists across requests. It starts at
            // 2000 and ramps up for the first six updates; the initial rpmHigh and rpmLow are
            // overwritten on the first update.
            int rpm = 2000;
            int rpmHigh = 2850;
            int rpmLow = 1650;
            int rpmRampUpDownCount = 6;
            while (true)
            {
                try
                {
                    switch (WaitHandle.WaitAny(waitHandles))
                    {
                        // abort
                        case 0:
                            m_updateThread.Abort();
                            break;

                        // update waveform values
                        case 1:
                            try
                            {
                                m_eventUpdateWaveformValues.Reset();

                                // With no handler attached, nothing is generated and the position
                                // does not move.
                                if (OnUpdateWaveformValues != null)
                                {
                                    // calc new position
                                    uint inc = (uint)(( Math.Min(m_updateTimeSpan, m_scopeSettings.Sweep.Seconds) * m_frameSize) / m_scopeSettings.Sweep.Seconds);

                                    WaveformUpdateEventArgs eventArgs = new WaveformUpdateEventArgs();
                                    eventArgs.Waveforms = new WaveformList();

                                    // first determine trigger position
                                    if (m_scopeSettings.Triggers.SelectedTrigger.AssociatedTrace != null)
                                    {
                                        // At the start of each frame, the simulator of the
                                        // trigger's trace searches from the current position for
                                        // the display trigger. A position inside the buffer
                                        // replaces m_bufferPosition; otherwise the trigger is
                                        // reported as not found.
                                        if (m_triggerCount == 0)
                                        {
                                            Trace trace = m_scopeSettings.Triggers.SelectedTrigger.AssociatedTrace;
                                            int index = m_scopeSettings.Traces.IndexOf(trace);
                                            uint newPosition = m_simulators[index].FindDisplayTriggerPosition(m_bufferPosition);
                                            if ((newPosition >= 0) && (newPosition < TotalBufferSize))
                                            {
                                                m_bufferPosition = newPosition;
                                                eventArgs.Waveforms.DisplayTriggerFound = true;
                                            }
                                            else
                                            {
                                                eventArgs.Waveforms.DisplayTriggerFound = false;
                                            }
                                        }
                                        else if (m_triggerCount + inc > m_frameSize)
                                        {
                                            inc = m_frameSize - m_triggerCount;
                                        }
                                    }

                                    // fill waveforms
                                    for (int i = 0; i < m_scopeSettings.Traces.Count; i++)
                                    {
                                        if (m_scopeSettings.Traces[i].Enabled.Value)
                                        {
                                            Waveform waveform = new Waveform();
                                            waveform.TraceId = new TraceId(m_scopeSettings.Traces[i].Id);
                                            waveform.IndexOfPartialWaveform = new BufferPosition(m_triggerCount);
                                            waveform.Points = m_simulators[i].GetData(m_bufferPosition, inc);
                                            waveform.NumberPointsPerSweep = new BufferPosition(m_simulators[i].NumberOfPointsPerFrame);
                                            eventArgs.Waveforms.Add(waveform);
                                        }
                                    }

                                    // The counter advances by inc. Reaching the frame size resets
                                    // it to 0, so the next update searches for a new trigger; for
                                    // example, 450 + 50 = 500 resets it.
                                    if (m_scopeSettings.Triggers.SelectedTrigger.AssociatedTrace != null)
                                    {
                                        m_triggerCount += inc;
                                        if (m_triggerCount >= m_frameSize)
                                        {
                                            m_triggerCount = 0;
                                        }
                                    }

                                    // update buffer size
                                    if (m_bufferSize != TotalBufferSize)
                                    {
                                        m_bufferSize = m_bufferPosition + (uint)eventArgs.Waveforms[0].Points.Length;
                                        if (m_bufferSize > TotalBufferSize)
                                        {
                                            m_bufferSize = TotalBufferSize;
                                        }
                                    }

                                    // update buffer pos
                                    m_bufferPosition += (uint)eventArgs.Waveforms[0].Points.Length;
                                    if (m_bufferPosition >= TotalBufferSize)
                                    {
                                        m_bufferPosition = m_bufferPosition - TotalBufferSize;
                                    }

                                    // fire the event with ne waveform values
                                    OnUpdateWaveformValues(this, eventArgs);
                                }
                            }
                            catch (Exception e)
                            {
                                Logging.Error("Error Message: ", e);
                            }

                            break;
                        // update digital values
                        case 2:
                            try
                            {
                                m_eventUpdateDigitalValues.Reset();

                                // An ignition scope with an ignition sweep raises an empty
                                // IgnitionDigitalUpdateEventArgs, while the lab scope and graphing
                                // meter get random readings. Any other combination, such as the
                                // digital meter or an ignition scope on another sweep, raises
                                // nothing.
                                if (m_scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope && m_scopeSettings.Sweep.IsIgnitionSweep())
                                {
                                    IgnitionDigitalUpdateEventArgs eventArgs = new IgnitionDigitalUpdateEventArgs();

                                    if (OnUpdateIgnitionDigitalValues != null)
                                    {
                                        OnUpdateIgnitionDigitalValues(this, eventArgs);
                                    }
                                }
                                else if (OnUpdateDigitalValues != null)
                                {
                                    if (m_scopeSettings.ScopeType == ScopeType.ScopeType_LabScope || m_scopeSettings.ScopeType == ScopeType.ScopeType_GraphingMeter)
                                    {
                                        DigitalUpdateEventArgs eventArgs = new DigitalUpdateEventArgs();

                                        eventArgs.DigitalValueList = new DigitalValueList();

                                        // A new Random is created for each request.
                                        Random Random = new Random();

                                        for (int i = 0; i < m_scopeSettings.Traces.Count; i++)
                                        {
                                            if (m_scopeSettings.Traces[i].Enabled.Value)
                                            {
                                                // The value is a random number from 0.00 to 9.99 in
                                                // steps of 0.01; for example, 0.4567 * 1000
                                                // truncates to 456, which gives 4.56. Min and max
                                                // lie up to 1 beyond the value on either side of
                                                // zero, so for 4.56, min falls between -5.56 and
                                                // -4.56.
                                                float val = (float)(Math.Truncate(Random.NextDouble() * 1000) / 100.0);
                                                float min = (float)(-val - Random.NextDouble());
                                                float max = (float)(val + Random.NextDouble());

                                                DigitalValue digitalValue = new DigitalValue(new TraceId(m_scopeSettings.Traces[i].Id),
                                                                                                val,
                                                                                                min,
                                                                                                max,
                                                                                                float.PositiveInfinity,
                                                                                                float.NegativeInfinity,
                                                                                                2);

                                                eventArgs.DigitalValueList.Add(digitalValue);
                                            }
                                        }

                                        OnUpdateDigitalValues(this, eventArgs);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Logging.Error("Error Message: ", e);
                            }
                            break;
                        // update rpm values
                        case 3:
                            try
                            {
                                m_eventUpdateRpmValues.Reset();

                                if (OnUpdateRpmValues != null)
                                {
                                    RpmUpdateEventArgs eventArgs = new RpmUpdateEventArgs();

                                    eventArgs.RpmValueList = new RpmValueList();

                                    Random Random = new Random();
                                    // When a ramp finishes, a new length from 0 to 9 updates is
                                    // drawn and made negative about half the time; a negative
                                    // count ramps down and a positive one ramps up. A drawn 0
                                    // takes the up branch once and becomes -1, so one step up is
                                    // followed by one step down.
                                    if (rpmRampUpDownCount == 0)
                                    {
                                        rpmRampUpDownCount = (int)(Random.NextDouble() * 10);
                                        if ((int)(Random.NextDouble() * 1000) < 500)
                                        {
                                            rpmRampUpDownCount *= -1;
                                        }
                                    }

                                    // Each step moves 0 to 99 rpm, and the count moves one step
                                    // toward zero.
                                    int incRpm = (int)(Random.NextDouble() * 100);
                                    if (rpmRampUpDownCount < 0)
                                    {
                                        rpm -= incRpm;
                                        rpmRampUpDownCount++;
                                    }
                                    else
                                    {
                                        rpm += incRpm;
                                        rpmRampUpDownCount--;
                                    }

									// The rpm is kept within 500 to 4800 after each step.
									if (rpm < 500)
									{
										rpm = 500;
									}
									if (rpm > 4800)
									{
										rpm = 4800;
									}

                                    // The low and high bounds follow the current rpm at fixed
                                    // offsets, so 2037 gives 1637 and 2487.
                                    rpmLow = rpm - 400;
                                    rpmHigh = rpm + 450;

                                    RpmValue rpmValue = new RpmValue(rpm, rpmLow, rpmHigh);
                                    eventArgs.RpmValueList.Add(rpmValue);

                                    OnUpdateRpmValues(this, eventArgs);
                                }
                            }
                            catch (Exception e)
                            {
                                Logging.Error("Error Message: ", e);
                            }

                            break;

                        // update buffer values
                        case 4:
                            try
                            {
                                m_eventUpdateBufferValues.Reset();

                                if (OnUpdateBufferValues != null)
                                {
                                    // Reports the same three values as GetWaveforms: filled size,
                                    // capacity and position.
                                    UpdateBufferValuesEventArgs eventArgs = new UpdateBufferValuesEventArgs(new BufferPosition(m_bufferSize), new BufferPosition(TotalBufferSize), new BufferPosition(m_bufferPosition));
                                    OnUpdateBufferValues(this, eventArgs);
                                }
                            }
                            catch (Exception e)
                            {
                                Logging.Error("Error Message: ", e);
                            }

                            break;

                        // timeout
                        case WaitHandle.WaitTimeout:
							break;

                        default:
                            break;
                    }
                }
                catch (Exception e)
                {
                    Logging.Error("Error Message: ", e);
                }
            }
        }
        #endregion

        #region Protected Methods & Properties

        /// <summary>
        /// Capacity of the simulated buffer. It is recomputed on every read, so a FrameSize change
        /// takes effect at once.
        /// </summary>
        protected uint TotalBufferSize
        {
            get
            {
                return m_numberOfFrames * m_frameSize;
            }
        }
        #endregion

        #region IPeripheralCommunication2 Members


        /// <summary>
        /// Routes through the ScopeSettings setter, so a null value is ignored and an active
        /// recording is restarted with the new settings. It runs on whatever thread raises the
        /// settings change.
        /// </summary>
        public void ScopeBusiness_OnScopeSettingsChangeEvent(object scopeBusiness, ScopeSettingsChangeEventArgs eventArgs)
        {
            this.ScopeSettings = eventArgs.NewScopeSettings;
        }

        /// <summary>
        /// Activation status does not affect the simulator.
        /// </summary>
        public void ScopeController_OnActivationStatusChange(bool isActivated)
        {
        }
        #endregion
    }
}
