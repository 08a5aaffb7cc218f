/*
 * Adapts an OBDELIA device to the scope's hardware, playback and peripheral interfaces. Callers
 * open and close it per instance type (lab scope or component tester), start and stop recording or
 * playback, and request updates; these calls are forwarded to an ObdeliaHardware object and
 * background thread helpers. The helpers are given this object as their callback target, and each
 * callback method re-raises the matching public event with this object as sender. Shared state
 * covers the two open flags, a communication flag set by the status callback, the last accepted
 * scope settings, and an optional buffered list that takes over buffer and waveform reads.
 * Threshold, autoscale and calibration routines stop recording, reconfigure the hardware, then
 * restart recording if it had been running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dortatro.Scope.Hardware.Obdelia
{
    /// <summary>
    /// Acts both as the public scope and peripheral facade and as the ICallbacks sink that the
    /// hardware, thread and snapshot helpers report back through.
    /// </summary>
    public class ScopeHardwareObdelia :
                global::Dortatro.Scope.Hardware.Interface.IScopeHardware,
                global::Dortatro.Scope.Data.Interfaces.IScopeDataPlayback,
                ICallbacks,
                DortaTro.Interfaces.PeripheralManager.IPeripheralReprogramming5,
                DortaTro.Interfaces.PeripheralManager.IPeripheralCommunication2
    {
        /// <summary>
        /// Manages communications with the OBDELIA hardware
        /// </summary>
        private ObdeliaHardware m_hardware = new ObdeliaHardware();

        /// <summary>
        /// Background threads for OBDELIA hardware
        /// </summary>
        private ObdeliaThreads m_threads = new ObdeliaThreads();
        /// <summary>
        /// Background threads for OBDELIA manual snapshot
        /// </summary>
        private ObdeliaSnapshotThread m_snapshotThread = new ObdeliaSnapshotThread();

        /// <summary>
        /// Background threads for OBDELIA manual threshold
        /// </summary>
        private ObdeliaManualThreadholdThread m_manualThresholdThread = null;

        /// <summary>
        /// Used to track if the lab scope instance is open
        /// </summary>
        private bool m_isScopeOpen = false;

        /// <summary>
        /// Used to track if the component tester instance is open
        /// </summary>
        private bool m_isComponentTestOpen = false;

        /// <summary>
        /// Set when Open fails with no hardware while communication is up, and when the component
        /// tester instance opens; cleared when the lab scope instance opens or the hardware fully
        /// closes. Close uses it so that closing the component tester can leave the lab scope
        /// marked open when the lab scope instance never opened on its own.
        /// </summary>
        private bool m_attemptedScopeOpen = false;

        /// <summary>
        /// Starts true and is rewritten by CallbackPeripheralCommunicationStatus as "state is
        /// Online". While false, settings changes are ignored, Open forgets both open flags, and
        /// StartRecording and StartPlaying throw CommunicationException.
        /// </summary>
        private bool m_communicationOK = true;
        /// <summary>
        /// When non-null, BufferPosition, BufferSize and GetWaveforms read from this list instead
        /// of the live hardware. It is created by the WaveformBufferList setter or by a zoom change
        /// while not recording, and set back to null by StartRecording and by a full Close.
        /// </summary>
        private ObdeliaWaveformBufferList m_bufferedDataList = null;
        /// <summary>
        /// Last settings accepted from a settings-change event. Calibration, automatic and manual
        /// threshold, autoscale and the buffered-list setter read it directly, and the threshold
        /// routines use it to restore the hardware afterwards, so a settings change must have been
        /// applied before those paths run.
        /// </summary>
        private global::Dortatro.Scope.Common.Library.ScopeSettings m_scopeSettings = null;

        #region Callbacks

        /// <summary>
        /// IScopeHardware.OnUpdateWaveformValues
        /// </summary>
        public event global::Dortatro.Scope.Hardware.Interface.UpdateWaveformValues OnUpdateWaveformValues;

        /// <summary>
        /// IScopeHardware.OnUpdateDigitalValues
        /// </summary>
        public event global::Dortatro.Scope.Hardware.Interface.UpdateDigitalValues OnUpdateDigitalValues;

        /// <summary>
        /// IScopeHardware.OnUpdateRpmValues
        /// </summary>
        public event global::Dortatro.Scope.Hardware.Interface.UpdateRpmValues OnUpdateRpmValues;

        /// <summary>
        /// IScopeHardware.OnUpdateIgnitionDigitalValues
        /// </summary>
        public event global::Dortatro.Scope.Hardware.Interface.UpdateIgnitionDigitalValues OnUpdateIgnitionDigitalValues;

        /// <summary>
        /// IScopeHardware.OnOpenHardware
        /// </summary>
        public event global::Dortatro.Scope.Hardware.Interface.OpenHardware OnOpenHardware;

        /// <summary>
        /// IScopeHardware.OnCloseHardware
        /// </summary>
        public event global::Dortatro.Scope.Hardware.Interface.CloseHardware OnCloseHardware;

        /// <summary>
        /// IScopeHardware.OnStartRecording
        /// </summary>
        public event global::Dortatro.Scope.Hardware.Interface.StartRecording OnStartRecording;

        /// <summary>
        /// IScopeHardware.OnStopRecording
        /// </summary>
        public event global::Dortatro.Scope.Hardware.Interface.StopRecording OnStopRecording;

        /// <summary>
        /// IScopeHardware.OnStartManualSnapshot
        /// </summary>
        public event global::Dortatro.Scope.Hardware.Interface.StartManualSnapshot OnStartManualSnapshot;

        /// <summary>
        /// IScopeHardware.OnEndManualSnapshot;
        /// </summary>
        public event global::Dortatro.Scope.Hardware.Interface.EndManualSnapshot OnEndManualSnapshot;

        /// <summary>
        /// IScopeHardware.OnAbortManualSnapshot;
        /// </summary>
        public event global::Dortatro.Scope.Hardware.Interface.AbortManualSnapshot OnAbortManualSnapshot;

        /// <summary>
        /// IScopeHardware.OnStartManualThreshold;
        /// </summary>
        public event global::Dortatro.Scope.Hardware.Interface.StartManualThreshold OnStartManualThreshold;

        /// <summary>
        /// IScopeHardware.OnStopManualThreshold;
        /// </summary>
        public event global::Dortatro.Scope.Hardware.Interface.StopManualThreshold OnStopManualThreshold;

        /// <summary>
        /// IScopeHardware.OnManualThresholdData;
        /// </summary>
        public event global::Dortatro.Scope.Common.Library.ManualThresholdData OnManualThresholdData;

        /// <summary>
        /// IScopeHardware.OnProbeCalibrationUpdate;
        /// </summary>
        public event global::Dortatro.Scope.Hardware.Interface.ProbeCalibrationUpdate OnProbeCalibrationUpdate;

        /// <summary>
        /// IScopeDataPlayback.OnStartPlaying;
        /// </summary>
        public event global::Dortatro.Scope.Data.Interfaces.StartPlaying OnStartPlaying;

        /// <summary>
        /// IScopeDataPlayback.OnStopPlaying;
        /// </summary>
        public event global::Dortatro.Scope.Data.Interfaces.StopPlaying OnStopPlaying;

        /// <summary>
        /// IScopeDataPlayback.OnUpdateBufferValues;
        /// </summary>
        public event global::Dortatro.Scope.Data.Interfaces.UpdateBufferValues OnUpdateBufferValues;

        /// <summary>
        /// IPeripheralReprogramming.OnPeripheralReprogrammingStatus
        /// </summary>
        public event DortaTro.Interfaces.PeripheralManager.PeripheralReprogrammingStatusEvent3 OnReprogrammingStatusEvent3;

        /// <summary>
        /// IPeripheralReprogramming.OnPeripheralReprogrammingRequestEvent
        /// </summary>
        public event DortaTro.Interfaces.PeripheralManager.PeripheralReprogrammingRequestEvent3 OnPeripheralReprogrammingRequestEvent3;


        /// <summary>
        /// IPeripheralCommunication.PeripheralCommState
        /// </summary>
        public event EventHandler<DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationEventArgs2> PeripheralCommState;

        #endregion

        /// <summary>
        /// Only passed on to CreateScopeSettings; the ScopeHardwareType property returns a fixed
        /// value instead of this field.
        /// </summary>
        private global::Dortatro.Scope.Common.Library.ScopeHardwareType m_scopeHardwareType;
        /// <summary>
        /// Used only as the device name in the communication-status event arguments.
        /// </summary>
        private string m_scopeDeviceName;

        /// <summary>
        /// Remembers whether recording was running before a temporary reconfiguration so it can be
        /// restarted afterwards. StartManualThreshold writes it and StopManualThreshold reads it,
        /// so the value set at the start of a manual threshold must survive until its stop.
        /// </summary>
        private bool m_wasScopeRecording;

        /// <summary>
        /// Constructor
        /// </summary>
        public ScopeHardwareObdelia(global::Dortatro.Scope.Common.Library.ScopeHardwareType scopeHardwareType, string scopeDeviceName)
        {
            m_scopeHardwareType = scopeHardwareType;
            m_scopeDeviceName = scopeDeviceName;
            // The hardware, the thread set and the snapshot thread all report back through this
            // object, and the thread set also needs the hardware it drives. The manual threshold
            // thread is not wired here; it is built anew on each StartManualThreshold.
            m_hardware.Callbacks = this;
            m_threads.Callbacks = this;
            m_threads.Hardware = m_hardware;
            m_snapshotThread.Callbacks = this;

            if (null != OnUpdateIgnitionDigitalValues)
            {
                OnUpdateIgnitionDigitalValues(null, null);
            }

            if (null != OnUpdateRpmValues)
            {
                OnUpdateRpmValues(null, null);
            }

        }

        /// <summary>
        /// ScopeBusiness.OnScopeSettingsChangeEventHandler
        /// </summary>
        public void ScopeBusiness_OnScopeSettingsChangeEvent(object scopeGraphBusiness, global::Dortatro.Scope.Common.Library.ScopeSettingsChangeEventArgs eventArgs)
        {
            // A change event that carries no new settings is ignored.
            if (null == eventArgs.NewScopeSettings)
            {
                return;
            }

            // This check comes before validation, so while offline even invalid settings pass
            // without an exception.
            if (!m_communicationOK)
            {  // No use trying to configure hardware if communication is down
                return;
            }

            ObdeliaSettings obdeliaSettings = null;
            ValidateSettings validateSettings = new ValidateSettings();
            // Validate converts the generic settings into OBDELIA settings. A failure throws, and
            // this also happens on validate-only requests, which is how those requests report a
            // rejection.
            if (!validateSettings.Validate(eventArgs.NewScopeSettings, out obdeliaSettings))
            {
                throw new Exception("Invalid scopeSettings");
            }

            
            // A validate-only request leaves both the hardware settings and m_scopeSettings
            // untouched.
            if (eventArgs.ValidateOnly)
            {  // Just wanted to validate
                return;
            }


            if (null != obdeliaSettings)
            {
                if (null != m_hardware)
                {
                    // The hardware settings are replaced only when there are none yet or when
                    // ObdeliaSettings.Equals reports a difference.
                    if (null == m_hardware.ObdeliaSettings ||
                        !m_hardware.ObdeliaSettings.Equals(obdeliaSettings))
                    {
                        m_hardware.ObdeliaSettings = obdeliaSettings;
                        m_scopeSettings = eventArgs.NewScopeSettings;
                        // Optimization. Update scope settings
                        // with new settings only if they changed
                    }
                }


                // Zoom changes compare the new and previous settings, so PreviousScopeSettings
                // must be present. While not recording, a missing buffered list is built from the
                // hardware so the zoom applies to stored data, and from then on buffer reads come
                // from that list. Example: zoom goes from 1 to 2 while stopped with no list, so a
                // list is created and its ZoomFactor becomes 2.
                if (eventArgs.NewScopeSettings.ZoomFactor.Value != eventArgs.PreviousScopeSettings.ZoomFactor.Value)
                {
                    if (!IsRecording() && null == m_bufferedDataList)
                    {
                        m_bufferedDataList = new ObdeliaWaveformBufferList(m_hardware, this);
                    }

                    // While recording no list is created here, so the new zoom reaches a list only
                    // if one already exists.
                    if (m_bufferedDataList != null)
                    {
                        m_bufferedDataList.ZoomFactor = eventArgs.NewScopeSettings.ZoomFactor;
                    }
                }	
					
                // Stored even when the hardware settings were equal and left unchanged, so
                // m_scopeSettings always holds the latest accepted event.
                m_scopeSettings = eventArgs.NewScopeSettings;
            }
            else
            {
                throw new OutOfMemoryException();
            }

        }

        /// <summary>
        /// ScopeController.OnActivationStatusChangeCallback
        /// </summary>
        public void ScopeController_OnActivationStatusChange(bool isActivated)
        {
            if (null != m_hardware)
            {
                // The activation state is always passed to the hardware. On activation the partial
                // waveform is discarded, and if recording is running, listeners get a waveform
                // update with empty arguments so they can refresh.
                m_hardware.IsActivated(isActivated);

                if (isActivated)
                {
                    m_hardware.ResetPartialWaveform();

                    if (m_hardware.IsRecording)
                    {
                        CallbackUpdateWaveforms(new global::Dortatro.Scope.Common.Library.WaveformUpdateEventArgs());
                    }

                }
            }
        }

        #region IScopeHardware

        /// <summary>
        /// IScopeHardware.FirmwareVersion.
        /// </summary>
        public string FirmwareVersion
        {
            get 
            {
                // Empty string when there is no hardware object; otherwise whatever the hardware
                // reports.
                string firmwareVersion = "";

                if (null != m_hardware)
                {
                    firmwareVersion = m_hardware.FirmwareVersion;
                }

                return firmwareVersion;
            }
        }

        /// <summary>
        /// IScopeHardware.HardwareVersion.
        /// </summary>
        public string HardwareVersion
        {
            get
            {
                // Same pattern as FirmwareVersion: empty when there is no hardware object.
                string hardwareVersion = "";

                if (null != m_hardware)
                {
                    hardwareVersion = m_hardware.HardwareVersion;
                }

                return hardwareVersion;
            }
        }

        /// <summary>
        /// IScopeHardware.UpdateTimeSegment.
        /// </summary>
        public double UpdateTimeSegment
        {
            get
            {
                double updateTimeSegment = 0;
                return updateTimeSegment;
            }
            set
            {
            }
        }


        /// <summary>
        /// IScopeHardware.BufferPosition.
        /// </summary>
        public global::Dortatro.Scope.Common.Library.BufferPosition BufferPosition
        {
            get
            {
                // A new BufferPosition is built on every read. Its value comes from the buffered
                // list when one exists, else from the hardware, else it stays 0.
                global::Dortatro.Scope.Common.Library.BufferPosition bufferPosition = new global::Dortatro.Scope.Common.Library.BufferPosition(0);

                if (null != m_bufferedDataList)
                {  // Replaying saved data
                    bufferPosition.Value = m_bufferedDataList.BufferPosition; // This only works when playing//
                }
                else if (null != m_hardware)
                {
                    bufferPosition.Value = m_hardware.BufferPosition;
                }

                return bufferPosition;
            }
            set
            {
                // Writes follow the same routing as reads, so while a buffered list exists the
                // hardware position is not changed.
                if (null != m_bufferedDataList)
                {  // Replaying saved data
                    m_bufferedDataList.BufferPosition = value.Value;
                }
                else if (null != m_hardware)
                {
                    m_hardware.BufferPosition = value.Value;
                }
            }
        }

        /// <summary>
        /// IScopeHardware.FrameSize.
        /// </summary>
        public global::Dortatro.Scope.Common.Library.BufferPosition FrameSize
        {
            get
            {
                global::Dortatro.Scope.Common.Library.BufferPosition frameSize = new global::Dortatro.Scope.Common.Library.BufferPosition(0);

                if (null != m_hardware)
                {
                    // The hardware frame size is cast to uint to fit BufferPosition.
                    frameSize.Value = (uint)m_hardware.FrameSize;
                }

                return frameSize;
            }
            set
            {
                if (null != m_hardware)
                {
                    m_hardware.FrameSize = value.Value;
                }
            }
        }
        /// <summary>
        /// IScopeHardware.BufferSize
        /// </summary>
        public global::Dortatro.Scope.Common.Library.BufferPosition BufferSize
        {
            get
            {
                global::Dortatro.Scope.Common.Library.BufferPosition bufferSize = new global::Dortatro.Scope.Common.Library.BufferPosition(0);

                // With a buffered list this is the list's size; otherwise it is the hardware's
                // count of stored data points.
                if (null != m_bufferedDataList)
                {  // Record playback
                    bufferSize.Value = m_bufferedDataList.BufferSize;
                }
                else if (null != m_hardware)
                {
                    bufferSize.Value = m_hardware.NumberOfDataPointsStored;
                }

                return bufferSize;
            }

        }

        /// <summary>
        /// IScopeHardware.ScopeHardwareType
        /// </summary>
        public global::Dortatro.Scope.Common.Library.ScopeHardwareType ScopeHardwareType
        {
            get
            {
                // Always OBDELIA_M2, whatever hardware type was given to the constructor.
                return global::Dortatro.Scope.Common.Library.ScopeHardwareType.ScopeHardwareType_OBDELIA_M2;
            }
        }

        /// <summary>
        /// IScopeHardware.WaveformBuffer
        /// </summary>
        public global::Dortatro.Scope.Common.Library.WaveformBufferList WaveformBufferList
        {
            set
            {
                // Takes effect only when no buffered list exists, so a second assignment is
                // ignored until StartRecording or a full Close clears the list. It copies the zoom
                // from m_scopeSettings, so settings must already be set.
                if (null == m_bufferedDataList)
                {
                    m_bufferedDataList = new ObdeliaWaveformBufferList(value);
                    if (m_bufferedDataList != null)
                    {
                        m_bufferedDataList.ZoomFactor = m_scopeSettings.ZoomFactor;
                    }
                }

            }
        }
        #endregion
        #region REPROGRAM
        /// <summary>
        /// IPeripheralReprogramming.GetFilesToReprogram
        /// </summary>
        public ReadOnlyCollection<DortaTro.Interfaces.PeripheralManager.PeripheralReprogrammingFile> GetFilesToReprogram(bool forceDownloadOfAllFiles)
        {
            // Returns a one-element read-only list when the hardware offers a file. When it offers
            // none, or there is no hardware object, it returns null, not an empty collection. The
            // force flag is passed straight through to the hardware.
            List<DortaTro.Interfaces.PeripheralManager.PeripheralReprogrammingFile> result = new List<DortaTro.Interfaces.PeripheralManager.PeripheralReprogrammingFile>();

            if (null != m_hardware)
            {
                DortaTro.Interfaces.PeripheralManager.PeripheralReprogrammingFile file = m_hardware.GetFilesToReprogram(forceDownloadOfAllFiles);
                if (null != file)
                {
                    result.Add(file);
                    // There is no support for multiple file download now
                    return result.AsReadOnly();
                }
            }
            return null;
        }


        /// <summary>
        /// IPeripheralReprogramming.DeviceType
        /// </summary>
        public DortaTro.Interfaces.PeripheralManager.PeripheralDeviceType DeviceType
        {
            // Identifies this peripheral to the peripheral manager as an OBDELIA device in the
            // scope category.
            get { return DortaTro.Interfaces.PeripheralManager.PeripheralDeviceType.Obdelia; }
        }

        /// <summary>
        /// IPeripheralReprogramming.PeripheralCategory
        /// </summary>
        public DortaTro.Interfaces.PeripheralManager.PeripheralCategory PeripheralCategory
        {
            get { return DortaTro.Interfaces.PeripheralManager.PeripheralCategory.Scope; }
        }

        #endregion


        #region IScopeRequests

        /// <summary>
        /// IScopeHardware.RequestUpdateWaveformValues
        /// </summary>
        public void RequestUpdateWaveformValues()
        {
            if (null != m_threads)
            {
                // Hands the request to the thread set, which holds this object as its callback
                // target; results reach listeners through the callback methods below.
                m_threads.RequestWaveform();
            }
        }

        /// <summary>
        /// IScopeHardware.RequestUpdateDigitalValues.
        /// </summary>
        public void RequestUpdateDigitalValues()
        {
            if (null != m_threads)
            {
                // Same path as waveform requests, for digital values.
                m_threads.RequestDigital();
            }
        }

        /// <summary>
        /// IScopeHardware.RequestUpdateRpmValues.
        /// </summary>
        public void RequestUpdateRpmValues()
        {
        }

        /// <summary>
        /// IScopeHardware.RequestUpdateBufferValues.
        /// </summary>
        public void RequestUpdateBufferValues()
        {
            if (null != m_threads)
            {
                // Buffer values are requested as a status request; CallbackUpdateStatus turns a
                // status report into OnUpdateBufferValues.
                m_threads.RequestStatus();
            }
        }

	    #endregion

        /// <summary>
        /// IScopeHardware.Open.
        /// </summary>
        public global::Dortatro.Scope.Hardware.Interface.OpenStatus Open(global::Dortatro.Scope.Common.Library.ScopeInstanceType instanceType)
        {
            // Default result, kept only for the paths that do not assign another status.
            global::Dortatro.Scope.Hardware.Interface.OpenStatus openStatus = global::Dortatro.Scope.Hardware.Interface.OpenStatus.NoHardware;

            // Refuses while recording or playing, without touching the flags or raising an event.
            if (IsRecording() || IsPlaying())
            {
                return global::Dortatro.Scope.Hardware.Interface.OpenStatus.InUse;
            }

            if (!m_communicationOK)
            {  // If there is a communication problem, then
                // do not assume that we know the status.
                m_isScopeOpen = false;
                m_isComponentTestOpen = false;
            }


            // The device is opened only when neither instance is open; a second instance reuses
            // the open connection and just restarts the heartbeat. Example: with the lab scope
            // open, Open(ComponentTestScope) takes the else branch, reports Open and sets the
            // component tester flag.
            if (!m_isScopeOpen && !m_isComponentTestOpen)
            {
                // A false result from the hardware is first mapped to ScopeError and then reported
                // as OpenNoComm or NoHardware below.
                openStatus = m_hardware.Open() ? global::Dortatro.Scope.Hardware.Interface.OpenStatus.Open : global::Dortatro.Scope.Hardware.Interface.OpenStatus.ScopeError;

                if (openStatus == global::Dortatro.Scope.Hardware.Interface.OpenStatus.Open)
                {
                    // The heartbeat is started on success and on both failure outcomes.
                    m_threads.StartHeartbeat();
                }
                else
                {
                    // Neither failure path sets an open flag or raises OnOpenHardware. The
                    // communication flag is read after the hardware open attempt has returned.
                    if (!m_communicationOK)
                    {
                        m_threads.StartHeartbeat();
                        return global::Dortatro.Scope.Hardware.Interface.OpenStatus.OpenNoComm;
                    }
                    else
                    {
                        // Recording the attempt lets a later Close of the component tester mark
                        // the lab scope as open.
                        m_attemptedScopeOpen = true;
                        m_threads.StartHeartbeat();
                        return global::Dortatro.Scope.Hardware.Interface.OpenStatus.NoHardware;
                    }
                }
            }
            else
            {
                openStatus = global::Dortatro.Scope.Hardware.Interface.OpenStatus.Open;
                m_threads.StartHeartbeat();
            }
            
            // The lab scope clears the attempted flag and the component tester sets it. An unknown
            // instance type returns NoHardware without setting any flag, even if the device was
            // just opened and the heartbeat started.
            switch (instanceType)
            {
                case global::Dortatro.Scope.Common.Library.ScopeInstanceType.ScopeInstanceType_Labscope:
                    m_isScopeOpen = true;
                    m_attemptedScopeOpen = false;
                    break;
                case global::Dortatro.Scope.Common.Library.ScopeInstanceType.ScopeInstanceType_ComponentTestScope:
                    m_isComponentTestOpen = true;
                    m_attemptedScopeOpen = true;
                    break;
                default:
                    return global::Dortatro.Scope.Hardware.Interface.OpenStatus.NoHardware;
            }
		  
            // Raised only after the flag for the given instance is set; the event arguments carry
            // the instance type.
            if (null != OnOpenHardware)
            {
                global::Dortatro.Scope.Common.Library.ScopeInstanceEventArgs eventArgs = new global::Dortatro.Scope.Common.Library.ScopeInstanceEventArgs(instanceType);
                OnOpenHardware(this, eventArgs);
            }

            return openStatus;
        }

        /// <summary>
        /// IScopeHardware.Close.
        /// </summary>
        public void Close(global::Dortatro.Scope.Common.Library.ScopeInstanceType instanceType, bool powerOff)
        {
            // While recording, Close returns at once: no flag changes, no hardware close and no
            // event. Playing throws instead.
            if (IsRecording())
            {
                return;
            }

            if (IsPlaying())
            {
                throw new Exception("Close: currently playing");
            }

            // Only the instance being closed is cleared; an unknown instance type returns without
            // an event.
            switch (instanceType)
            {
                case global::Dortatro.Scope.Common.Library.ScopeInstanceType.ScopeInstanceType_Labscope:
                    m_isScopeOpen = false;
                    break;
                case global::Dortatro.Scope.Common.Library.ScopeInstanceType.ScopeInstanceType_ComponentTestScope:
                    m_isComponentTestOpen = false;
                    // Example: Open(ComponentTestScope) set the attempted flag;
                    // Close(ComponentTestScope) while the lab scope flag is false then sets the
                    // lab scope flag, so the device stays open below.
                    if (!m_isScopeOpen && m_attemptedScopeOpen)
                    {  // We started up with no scope open, so checked for component tester Then scope assuming lab scope instance
                        m_isScopeOpen = true;
                        m_attemptedScopeOpen = false;
                    }
                    break;
                default:
                    return;
            }


            // The device closes only when both instances are closed, or always when powerOff is
            // set, even if the other instance is still open. A full close clears all flags and the
            // buffered list, and stops the heartbeat before closing the hardware.
            if ((!m_isScopeOpen && !m_isComponentTestOpen) || powerOff)
            {   
                m_isScopeOpen = m_isComponentTestOpen = m_attemptedScopeOpen = false;

                m_bufferedDataList = null;

                m_threads.StopHeartbeat();
                m_hardware.Close();
            }

            // Raised for each known instance type, whether or not the device was actually closed.
            if (null != OnCloseHardware)
            {
                OnCloseHardware(this, new global::Dortatro.Scope.Common.Library.ScopeInstanceEventArgs(instanceType));
            }
        }

        /// <summary>
        /// IScopeHardware.Suspend.
        /// </summary>
        public void Suspend() // For REBOOT
        {
            if (null != m_hardware)
            {
                // Closes the device directly; the open flags, heartbeat and events are untouched,
                // so IsOpen still reports the previous state.
                m_hardware.Close();
            }
        }

        /// <summary>
        /// IScopeHardware.Resume.
        /// </summary>
       public void Resume() // For REBOOT
        {
            if (null != m_hardware)
            {
                 // Reopens the device directly; the result of Open is ignored and no event is
                 // raised.
                 m_hardware.Open();
            }
        }

        /// <summary>
        /// IScopeHardware.IsOpen.
        /// </summary>
         public bool IsOpen()
         {
             // Reflects only the two instance flags, not the device or communication state.
             if (!m_isScopeOpen && !m_isComponentTestOpen)
             {
                 return false;
             }

             return true;
         }

        /// <summary>
        /// IScopeHardware.StartRecording.
        /// </summary>
        public void StartRecording()
        {
            // The buffered list is dropped before any check, so even a call that throws switches
            // buffer reads back to the hardware.
            m_bufferedDataList = null;

            if (IsOpen())
            {
                // When offline, both open flags are cleared before the throw, so the caller must
                // call Open again.
                if (!m_communicationOK)
                {
                    m_isScopeOpen = false;
                    m_isComponentTestOpen = false;
                    throw new  global::Dortatro.Scope.Common.Library.Exceptions.CommunicationException("No communication with DAQ");
                }

                if (!IsRecording())
                {
                    if (!IsPlaying())
                    {
                        // Every recording start calibrates all probes against m_scopeSettings
                        // before the threads start.
                        ObdeliaProbeCalibration probeCalibration = new ObdeliaProbeCalibration();
                        probeCalibration.CalibrateAllProbes(m_scopeSettings, m_hardware, this);
                        if (null != m_threads)
                        {
                            // If the threads fail to start, both open flags are cleared and the
                            // call throws; OnStartRecording is not raised.
                            if (!m_threads.Start())
                            {
                                m_isScopeOpen = false;
                                m_isComponentTestOpen = false;
                                throw new Exception("StartRecoding: start/config error");
                            }
                        }

                        
                        if (null != OnStartRecording)
                        {
                            OnStartRecording(this, new EventArgs());
                        }

                    }
                    else
                    {
                        throw new Exception("StartRecoding: currently playing");
                    }
                }
                else
                {
                    throw new Exception("StartRecording: already recording");
                }
            }
            else
            {
                throw new Exception("StartRecording: hardware not open");
            }
        }

        /// <summary>
        /// IScopeHardware.StopRecording.
        /// </summary>
        public void StopRecording()
        {
            // Throws if the device is not open or is playing. If it is simply not recording, the
            // call does nothing and raises no event.
            if (IsOpen())
            {
                if (!IsPlaying())
                {
                    if (IsRecording())
                    {
                        if (null != m_threads)
                        {
                            // The threads are stopped before OnStopRecording is raised.
                            m_threads.Stop();
                        }

                        if (null != OnStopRecording)
                        {
                            OnStopRecording(this, new EventArgs());
                        }
                    }
                }
                else
                {
                    throw new Exception("StopRecording: currently Playing");
                }
            }
            else
            {
                throw new Exception("StopRecording: hardware not open");
            }
        }

        /// <summary>
        /// IScopeHardware.IsRecording.
        /// </summary>
        public bool IsRecording()
        {
            bool isRecording = false;

            if (null != m_hardware)
            {
                // Read from the hardware, so recording started directly on the hardware (as the
                // threshold routines do) also counts; false when there is no hardware object.
                isRecording = m_hardware.IsRecording;
            }

            return isRecording;
        }

        /// <summary>
        /// IScopeHardware.IsPlaying.
        /// </summary>
        public bool IsPlaying()
        {
            bool isPlaying = false;

            if (null != m_hardware)
            {
                // Read from the hardware; false when there is no hardware object.
                isPlaying = m_hardware.IsPlaying;
            }

            return isPlaying;
        }

        #region MANUAL SNAPSHOT

        /// <summary>
        /// IScopeHardware.StartManualSnapshot
        /// </summary>
        public void StartManualShapshot(int percentAfter)
        {
            if (null != m_hardware)
            {
                // The hardware converts the percentage of the capture that falls after the trigger
                // into a duration. The hardware enters snapshot mode, then the snapshot thread
                // runs for that duration and OnStartManualSnapshot is raised.
                float seconds = m_hardware.ConvertPercentAfterToSeconds(percentAfter);

                if (null != m_snapshotThread)
                {
                    m_hardware.StartSnapshot();
                    m_snapshotThread.Start(seconds);

                    if (null != OnStartManualSnapshot)
                    {
                        EventArgs eventArgs = new EventArgs();
                        OnStartManualSnapshot(this, eventArgs);
                    }
                }
            }
        }

	    /// <summary>
	    /// IScopeHardware.EndManualSnapshot
	    /// </summary>
        public void EndManualShapshot(bool abort)
        {
            // Abort and stop both go to the snapshot thread. That thread holds this object as its
            // callback target, which exposes CallbackEndSnapshot and CallbackAbortSnapshot.
            if (abort)
            {
                m_snapshotThread.Abort();
            }
            else
            {
                m_snapshotThread.Stop();
            }
        }

	    #endregion

        #region MANUAL THRESHOLD

        /// <summary>
        /// DoAutomaticThreshold
        /// </summary>
        public void DoAutomaticThreshold(global::Dortatro.Scope.Common.Library.TraceId traceId, 
                                        out global::Dortatro.Scope.Common.Library.ThresholdValue value1, 
                                        out global::Dortatro.Scope.Common.Library.ThresholdValue value2, 
                                        out global::Dortatro.Scope.Common.Library.ThresholdSlope slope)
        {
            // The outputs start as the trace's current threshold settings, so when the injector
            // branch below finds no valid signal, these values are returned unchanged.
            value1 = new global::Dortatro.Scope.Common.Library.ThresholdValue();
            value2 = new global::Dortatro.Scope.Common.Library.ThresholdValue() ;
            slope = new global::Dortatro.Scope.Common.Library.ThresholdSlope();

            value1.Value = m_scopeSettings.Traces[traceId].ThresholdValue1.Value;
            value2.Value = m_scopeSettings.Traces[traceId].ThresholdValue2.Value;
            slope.Slope = m_scopeSettings.Traces[traceId].ThresholdSlope.Slope;

            // Recording is stopped so the hardware can be reconfigured, and it is restarted at the
            // end.
            m_wasScopeRecording = IsRecording();
            if (m_wasScopeRecording)
            {
                StopRecording();
            }

            // Trace 1 maps to digital value index 0; any other trace value maps to index 1.
            int channelIndex = traceId.Value == 1 ? 0 : 1; 
            // A copy is changed so m_scopeSettings stays intact for the restore below. The copy's
            // trace is set to the volts test-lead probe, the 50 scale, DC coupling, peak detect
            // on, zero thresholds, a down slope and no filter.
            global::Dortatro.Scope.Common.Library.ScopeSettings settings = new global::Dortatro.Scope.Common.Library.ScopeSettings(m_scopeSettings);

            global::Dortatro.Scope.Common.Library.Trace trace = settings.Traces[traceId];
            trace.Probe = settings.Probes[global::Dortatro.Scope.Common.Library.TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS];
            trace.Scale = trace.Probe.Scales[50.0];
            trace.Coupling.Value = global::Dortatro.Scope.Common.Library.TraceCoupling.TraceCouplingType.Coupling_DC;
            trace.PeakDetect.Value = global::Dortatro.Scope.Common.Library.TracePeakDetect.PeakDetectStatus.On;
            trace.ThresholdValue1.Value = 0;
            trace.ThresholdValue2.Value = 0;
            trace.ThresholdSlope.Slope = global::Dortatro.Scope.Common.Library.ThresholdSlope.ThresholdSlopeType.Down;
            trace.Filter.Value = global::Dortatro.Scope.Common.Library.TraceFilter.FilterStatus.Disabled;

            // Clearing the min/max first means the values read below cover only this short
            // capture.
            ResetDigitalMinMaxValues();

            ObdeliaSettings obdeliaSettings; 
            ValidateSettings validateSettings = new ValidateSettings();
            // The result of Validate is not checked here; the hardware takes whatever settings it
            // produced.
            validateSettings.Validate(settings, out obdeliaSettings);

            m_hardware.ObdeliaSettings = obdeliaSettings;
            // Recording runs for one tenth of the sweep. Example: a 2-second sweep gives a 200 ms
            // sleep.
            m_hardware.StartRecording();
            System.Threading.Thread.Sleep((int)(settings.Sweep.Seconds * 1000 / 10));

            bool updateDigital = true;
            bool updateWaveform = false; 
            global::Dortatro.Scope.Common.Library.WaveformList waveformList;
            // Read with the digital update on and the waveform update off, so the digital min/max
            // values are refreshed before they are read.
            m_hardware.GetWaveforms(updateDigital, updateWaveform, out waveformList);

            global::Dortatro.Scope.Common.Library.DigitalValueList digitalValues;
            m_hardware.GetDigitalValues(out digitalValues);


            m_hardware.StopRecording();

            // The probe type is taken from the stored settings, not from the modified copy. For an
            // injector probe with a swing over 0.5, a minimum below -8 gives 5 and -8 with an up
            // slope; otherwise it gives 5 and 25 with a down slope.
            if (m_scopeSettings.Traces[traceId].Probe.Type == global::Dortatro.Scope.Common.Library.TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH)
            {
                if (digitalValues[channelIndex].Max - digitalValues[channelIndex].Min > 0.5)
                { // Valid injector 
                    if (digitalValues[channelIndex].Min < -8)
                    {
                        value1.Value = 5;
                        value2.Value = -8;
                        slope.Slope = global::Dortatro.Scope.Common.Library.ThresholdSlope.ThresholdSlopeType.Up;
                    }
                    else
                    {
                        value1.Value = 5;
                        value2.Value = 25;
                        slope.Slope = global::Dortatro.Scope.Common.Library.ThresholdSlope.ThresholdSlopeType.Down;

                    }
                }
            }
            else
            {
                // Other probes get the midpoint of the captured swing. Example: min 0.2 and max
                // 4.8 give 0.2 + 4.6 / 2 = 2.5, with value2 0 and a down slope.
                value1.Value = digitalValues[channelIndex].Min + ((digitalValues[channelIndex].Max - digitalValues[channelIndex].Min) / 2);
                value2.Value = 0;
                slope.Slope = global::Dortatro.Scope.Common.Library.ThresholdSlope.ThresholdSlopeType.Down;
            }

            // The hardware goes back to the stored settings. The computed thresholds are not
            // written into m_scopeSettings; the caller receives them only through the out
            // parameters.
            validateSettings.Validate(m_scopeSettings, out obdeliaSettings);
            m_hardware.ObdeliaSettings = obdeliaSettings;

            if (m_wasScopeRecording)
            {
                // Restarting through StartRecording calibrates all probes again.
                StartRecording();
            }
            
        }

        /// <summary>
        /// IScopeHardware.StartManualthreshold
        /// </summary>
        public void StartManualThreshold(global::Dortatro.Scope.Common.Library.TraceId traceId)
        {

            // The shared flag is kept until StopManualThreshold, which decides on that basis
            // whether to restart recording.
            m_wasScopeRecording = IsRecording();
            if (m_wasScopeRecording)
            {
                StopRecording();
            }

            // Only one manual threshold thread exists at a time; any earlier one is stopped and
            // dropped.
            if (null != m_manualThresholdThread) // just in case
            {
                m_manualThresholdThread.Stop();
                m_manualThresholdThread = null;
            }
            ObdeliaSettings.ObdeliaChannelId channelId;
            // Trace 1 uses channel 1; any other trace value uses channel 2.
            if (traceId.Value == 1)
            {
                channelId = ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1;
            }
            else
            {
                channelId = ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2;
            }


            // The same temporary trace setup as in DoAutomaticThreshold, except that the slope is
            // left as it was.
            global::Dortatro.Scope.Common.Library.ScopeSettings settings = new global::Dortatro.Scope.Common.Library.ScopeSettings(m_scopeSettings);

            global::Dortatro.Scope.Common.Library.Trace trace = settings.Traces[traceId];
            trace.Probe = settings.Probes[global::Dortatro.Scope.Common.Library.TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS];
            trace.Scale = trace.Probe.Scales[50.0];
            trace.Coupling.Value = global::Dortatro.Scope.Common.Library.TraceCoupling.TraceCouplingType.Coupling_DC;
            trace.PeakDetect.Value = global::Dortatro.Scope.Common.Library.TracePeakDetect.PeakDetectStatus.On;
            trace.ThresholdValue1.Value = 0;
            trace.ThresholdValue2.Value = 0;
            trace.Filter.Value = global::Dortatro.Scope.Common.Library.TraceFilter.FilterStatus.Disabled;

            ResetDigitalMinMaxValues();

            ObdeliaSettings obdeliaSettings;
            ValidateSettings validateSettings = new ValidateSettings();
            validateSettings.Validate(settings, out obdeliaSettings);

            m_hardware.ObdeliaSettings = obdeliaSettings;
            // Recording is started on the hardware directly, not through StartRecording, so no
            // threads start, no calibration runs and OnStartRecording is not raised.
            m_hardware.StartRecording();

            // A fresh thread is built for each start and is given the hardware and the channel to
            // monitor; it reports through CallbackManualThresholdData.
            m_manualThresholdThread = new ObdeliaManualThreadholdThread();
            m_manualThresholdThread.Callbacks = this;
            m_manualThresholdThread.Hardware = m_hardware;
            m_manualThresholdThread.Channel = channelId;
            m_manualThresholdThread.Start();

            if (null != OnStartManualThreshold)
            {
                EventArgs eventArgs = new EventArgs();
                OnStartManualThreshold(this, eventArgs);
            }
            
        }

        /// <summary>
        /// IScopeHardware.StopManualthreshold
        /// </summary>
        public void StopManualThreshold()
        {
            // Also works when no manual threshold was started: the thread step is skipped and the
            // remaining steps still run.
            if (null != m_manualThresholdThread)
            {
                m_manualThresholdThread.Stop();
                m_manualThresholdThread = null;
            }

            // Stops the direct hardware recording before the stored settings are restored.
            m_hardware.StopRecording();

            ObdeliaSettings obdeliaSettings;
            ValidateSettings validateSettings = new ValidateSettings();
            validateSettings.Validate(m_scopeSettings, out obdeliaSettings);
            m_hardware.ObdeliaSettings = obdeliaSettings;

            // Recording resumes only if it was running when StartManualThreshold was called.
            if (m_wasScopeRecording)
            {
                StartRecording();
            }

            if (null != OnStopManualThreshold)
            {
                EventArgs eventArgs = new EventArgs();
                OnStopManualThreshold(this, eventArgs);
            }
        }

	    #endregion

        /// <summary>
        /// IScopeHardware.ResetDigitalMinMaxValues
        /// </summary>
        public void ResetDigitalMinMaxValues()
        {
            if (null != m_hardware)
            {
                // The threshold routines call this before each capture so the min/max reflect only
                // that capture.
                m_hardware.ResetDigitalMinMax();
            }
        }

        /// <summary>
        /// IScopeHardware.ProbeCalibration
        /// </summary>
        public void ProbeCalibration(global::Dortatro.Scope.Common.Library.TraceId traceId)
        {
            // Does nothing unless recording. It stops recording, calibrates the single probe with
            // the flag set to true, then restarts, and the restart calibrates all probes again.
            if (IsRecording())
            {
                StopRecording();
                ObdeliaProbeCalibration probeCalibration = new ObdeliaProbeCalibration();
                probeCalibration.CalibrateProbe(traceId, true, m_scopeSettings, m_hardware, this);
                StartRecording();

            }
        }

        #region AUTOSCALER
        /// <summary>
        /// Returns the first scale of the trace's probe whose full-scale value covers the value
        /// measured by the hardware; min and max come from that measurement.
        /// </summary>
        public global::Dortatro.Scope.Common.Library.TraceScale FindBestScale(global::Dortatro.Scope.Common.Library.TraceId traceId, out float min, out float max)
        {
            global::Dortatro.Scope.Common.Library.TraceScale bestScale = null;
            min = 0;
            max = 0;

            if (null != m_hardware)
            {
                global::Dortatro.Scope.Hardware.Obdelia.ObdeliaScale obdeliaScale = null;
                // The shared flag is set only here and cleared after the restart, so it is false
                // again on return.
                if (m_hardware.IsRecording)
                {
                    m_wasScopeRecording = true;
                    StopRecording();
                }

                // Only traces 1 and 2 map to channels. Any other value leaves min and max at 0 and
                // returns null.
                switch (traceId.Value)
                {
                    case 1:
                        obdeliaScale = m_hardware.FindBestScale(ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1, out min, out max);
                        break;
                    case 2:
                        obdeliaScale = m_hardware.FindBestScale(ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2, out min, out max);
                        break;
                    default:
                        obdeliaScale = null;
                        break;
                }
                    
                if (null != obdeliaScale)
                {
                    // Example: probe scales with full-scale values 5, 10 and 20 and a measured 7
                    // give the 10 scale, the smallest covering one if the list is in ascending
                    // order.
                    float scaleValue = obdeliaScale.Value;
                    global::Dortatro.Scope.Common.Library.TraceScaleList scales = m_scopeSettings.Traces[traceId].Probe.Scales;
                    // Picks the first scale whose full-scale value reaches the measured value. A
                    // value above every scale gives null.
                    for (int i = 0; i < scales.Count; ++i)
                    {
                        if (scales[i].FullScaleValue >= scaleValue)
                        {
                            bestScale = scales[i];
                            break;
                        }
                    }
                }
                // Recording is restarted only when it was stopped above.
                if (m_wasScopeRecording)
                {
                    StartRecording();
                    m_wasScopeRecording = false;
                }
            }

            return bestScale;
        }
        #endregion

        #region IScopeDataPlayback

        /// <summary>
        /// IScopeDataPlayback.StartPlaying.
        /// </summary>
        public void StartPlaying()
        {
            // Checks run in order: recording, already playing, then offline, each with its own
            // exception.
            if (IsRecording())
            {
                throw new Exception("StartPlaying: currently recoding");
            }

            if (IsPlaying())
            {
                throw new Exception("StartPlaying: already playing");
            }

            if (!m_communicationOK)
            {
                throw new global::Dortatro.Scope.Common.Library.Exceptions.CommunicationException("No communication with DAQ");
            }

            if (null != m_hardware)
            {
                // The hardware starts playback before OnStartPlaying is raised.
                m_hardware.StartPlaying();
            }

            if (null != OnStartPlaying)
            {
                OnStartPlaying(this, new EventArgs());
            }
        }

        /// <summary>
        /// IScopeDataPlayback.StopPlaying.
        /// </summary>
        public void StopPlaying()
        {
            // Throws while recording or when not playing; otherwise the hardware stops playback
            // and OnStopPlaying is raised.
            if (IsRecording())
            {
                throw new Exception("StopPlaying: currently recording");
            }

            if (!IsPlaying())
            {
                throw new Exception("StopPlaying: not playing");
            }

            if (null != m_hardware)
            {
                m_hardware.StopPlaying();
            }

            if (null != OnStopPlaying)
            {
                OnStopPlaying(this, new EventArgs());
            }
        }
        

        #endregion


        /// <summary>
        /// IScopeHardware.CreateScopeSettings
        /// </summary>
        public global::Dortatro.Scope.Common.Library.ScopeSettings CreateScopeSettings(global::Dortatro.Scope.Common.Library.ScopeType scopeType,
                                                                            global::Dortatro.Scope.Common.Library.PressureUnits pressureUnits,
                                                                            global::Dortatro.Scope.Common.Library.VacuumUnits vacuumUnits,
                                                                            global::Dortatro.Scope.Common.Library.TemperatureUnits temperatureUnits)
        {
            // A new factory is built on each call, and it uses the hardware type given to the
            // constructor.
            global::Dortatro.Scope.Common.Library.ScopeSettingsVerdict scopeSettingsFactory = new global::Dortatro.Scope.Common.Library.ScopeSettingsVerdict();
            return scopeSettingsFactory.CreateScopeSettings(m_scopeHardwareType, scopeType, pressureUnits, vacuumUnits, temperatureUnits);
        }

        /// <summary>
        /// IScopeHardware.GetWaveform
        /// </summary>
        public global::Dortatro.Scope.Common.Library.WaveformList GetWaveforms(global::Dortatro.Scope.Data.Interfaces.GetWaveformReadType readType)
        {
            global::Dortatro.Scope.Common.Library.WaveformList waveformList = null;
            // Without a buffered list the waveforms are read from the hardware, with the digital
            // update off and a bulk read only for the bulk read type.
            if (null == m_bufferedDataList)
            {  // Not a record playback
               // read from hardware
                if (null != m_hardware)
                {
                    bool updateDigital = false;
                    bool bulkRead = (readType == global::Dortatro.Scope.Data.Interfaces.GetWaveformReadType.GetWaveformReadType_Bulk);
                    m_hardware.GetWaveforms(updateDigital, bulkRead, out waveformList);
                }
                // Position and size are both the stored point count, and the display position is
                // the hardware position. Example: 1000 points stored with the view at 400 gives
                // size 1000, position 1000 and display 400.
                global::Dortatro.Scope.Common.Library.BufferPosition bufferPosition = new global::Dortatro.Scope.Common.Library.BufferPosition(m_hardware.NumberOfDataPointsStored);
                global::Dortatro.Scope.Common.Library.BufferPosition bufferSize = new global::Dortatro.Scope.Common.Library.BufferPosition(m_hardware.NumberOfDataPointsStored);
                global::Dortatro.Scope.Common.Library.BufferPosition bufferDisplayPosition = new global::Dortatro.Scope.Common.Library.BufferPosition(m_hardware.BufferPosition);
                
                global::Dortatro.Scope.Common.Library.UpdateBufferValuesEventArgs updateBufferValueEventArgs = new global::Dortatro.Scope.Common.Library.UpdateBufferValuesEventArgs(bufferSize, bufferPosition, bufferDisplayPosition);

                if (null != updateBufferValueEventArgs && null != bufferPosition && null != bufferSize && null != bufferDisplayPosition)
                {
                    // OnUpdateBufferValues is raised on the calling thread before the waveforms
                    // are returned.
                    CallbackUpdateStatus(updateBufferValueEventArgs);
                }

                
            }
            else
            {  // GetWaveform from Record source
                // From the buffered list the same pattern applies, using the list's size for
                // position and size and its position for display.
                waveformList = m_bufferedDataList.GetWaveform();

                global::Dortatro.Scope.Common.Library.BufferPosition bufferPosition = new global::Dortatro.Scope.Common.Library.BufferPosition(m_bufferedDataList.BufferSize);
                global::Dortatro.Scope.Common.Library.BufferPosition bufferSize = new global::Dortatro.Scope.Common.Library.BufferPosition(m_bufferedDataList.BufferSize);
                global::Dortatro.Scope.Common.Library.BufferPosition bufferDisplayPosition = new global::Dortatro.Scope.Common.Library.BufferPosition(m_bufferedDataList.BufferPosition);
                
                global::Dortatro.Scope.Common.Library.UpdateBufferValuesEventArgs updateBufferValueEventArgs = new global::Dortatro.Scope.Common.Library.UpdateBufferValuesEventArgs(bufferSize, bufferPosition, bufferDisplayPosition);

                if (null != updateBufferValueEventArgs && null != bufferPosition && null != bufferSize && null != bufferDisplayPosition)
                {
                    CallbackUpdateStatus(updateBufferValueEventArgs);
                }


            }

            return waveformList;
        }



        #region ICallback - wrapper to send event

        /// <summary>
        /// ICallback.CallbackUpdateWaveforms
        /// </summary>
        public void CallbackUpdateWaveforms(global::Dortatro.Scope.Common.Library.WaveformUpdateEventArgs eventArgs)
        {
            // Helpers that hold this object as their callback target call in here; the event runs
            // on that caller's thread.
            if (null != OnUpdateWaveformValues)
            {
                OnUpdateWaveformValues(this, eventArgs);
            }
        }


        /// <summary>
        /// ICallback.CallbackUpdateDigitalValues
        /// </summary>
        public void CallbackUpdateDigitalValues(global::Dortatro.Scope.Common.Library.DigitalUpdateEventArgs eventArgs)
        {
            if (null != OnUpdateDigitalValues)
            {
                OnUpdateDigitalValues(this, eventArgs);
            }
        }

        /// <summary>
        /// ICallback.CallbackUpdateStatus
        /// </summary>
        public void CallbackUpdateStatus(global::Dortatro.Scope.Common.Library.UpdateBufferValuesEventArgs eventArgs)
        {
            // Raised both by status callbacks from the helpers and by GetWaveforms.
            if (null != OnUpdateBufferValues)
            {
                OnUpdateBufferValues(this, eventArgs);
            }
        }

        /// <summary>
        /// ICallback.CallbackStartManualThreshold
        /// </summary>
        public void CallbackStartManualThreshold(EventArgs eventArgs)
        {
            if (null != OnStartManualThreshold)
            {
                OnStartManualThreshold(this, eventArgs);
            }
        }

        /// <summary>
        /// ICallback.CallbackStopManualThreshold
        /// </summary>
        public void CallbackStopManualThreshold(EventArgs eventArgs)
        {
            if (null != OnStopManualThreshold)
            {
                OnStopManualThreshold(this, eventArgs);
            }
        }

        /// <summary>
        /// ICallback.CallbackManualThresholdData
        /// </summary>
        public void CallbackManualThresholdData(global::Dortatro.Scope.Common.Library.ManualThresholdEventArgs eventArgs)
        {
            // After the data is forwarded, the running threshold thread is told it may send the
            // next update.
            if (null != OnManualThresholdData)
            {
                OnManualThresholdData(this, eventArgs);
            }

            if (null != m_manualThresholdThread)
            {
                m_manualThresholdThread.ReadyForUpdate();
            }

        }

        /// <summary>
        /// CallbackEndSnapshot
        /// </summary>
        public void CallbackEndSnapshot(EventArgs eventArgs)
        {
            // Subscribers receive null as both sender and arguments; the incoming arguments are
            // not passed on.
            if (null != OnEndManualSnapshot)
            {
                OnEndManualSnapshot(null, null);
            }
        }

        /// <summary>
        /// CallbackAbortSnapshot
        /// </summary>
        public void CallbackAbortSnapshot(EventArgs eventArgs)
        {
            // Subscribers receive null as both sender and arguments, as for the end callback.
            if (null != OnAbortManualSnapshot)
            {
                OnAbortManualSnapshot(null, null);
            }
        }

        /// <summary>
        /// ICallback.ReprogrammingProgress
        /// </summary>
        public void CallbackReprogramingProgress(DortaTro.Interfaces.PeripheralManager.PeripheralReprogrammingStatusEventArgs3 eventArgs)
        {

            // Copying the delegate to a local first means an unsubscribe between the check and the
            // call cannot leave it null.
            DortaTro.Interfaces.PeripheralManager.PeripheralReprogrammingStatusEvent3 reprogrammingStatusEvent3 = OnReprogrammingStatusEvent3;
            
            if (reprogrammingStatusEvent3 != null) 
            {
                reprogrammingStatusEvent3(this, eventArgs);
            }
        }

        /// <summary>
        /// ICallback.CallbackPeripheralCommunicationStatus
        /// </summary>
        public void CallbackPeripheralCommunicationStatus(DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState peripheralCommunicationState)
        {
            // The flag changes before the event is raised, so it holds even if a subscriber
            // throws; subscriber exceptions are swallowed by the empty catch. The arguments carry
            // the device name, the OBDELIA type, the state and a USB connection.
            m_communicationOK = (peripheralCommunicationState == DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState.Online);
            try
            {
            
                EventHandler<DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationEventArgs2> peripheralCommEvent = PeripheralCommState;
                if (peripheralCommEvent != null)
                {
                    DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationEventArgs2 eventArgs = new DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationEventArgs2(m_scopeDeviceName, DortaTro.Interfaces.PeripheralManager.PeripheralDeviceType.Obdelia, peripheralCommunicationState, DortaTro.Interfaces.PeripheralManager.PeripheralConnectionType.USB);
                    peripheralCommEvent(this, eventArgs);
                }
            }
            catch { }
        }


        /// <summary>
        /// ICallback.PeripheralReprogrammingRequest
        /// </summary>
        public void CallbackPeripheralReprogrammingRequest(EventArgs eventArgs)
        {
            
            // The incoming arguments are ignored; subscribers always receive a standard download
            // request.
            DortaTro.Interfaces.PeripheralManager.PeripheralReprogrammingRequestEvent3 peripheralReprogrammingRequestEvent3 = OnPeripheralReprogrammingRequestEvent3;
            if (peripheralReprogrammingRequestEvent3 != null) 
            {
                DortaTro.Interfaces.PeripheralManager.PeripheralReprogrammingRequestEventArgs3 eventArgs3 = new DortaTro.Interfaces.PeripheralManager.PeripheralReprogrammingRequestEventArgs3(DortaTro.Interfaces.PeripheralManager.DownloadOption.StandardDownload);
                peripheralReprogrammingRequestEvent3(this, eventArgs3);
            }
        }

        /// <summary>
        /// CallbackProbeUpdate;
        /// </summary>
        public void CallbackProbeCalibrationUpdate(global::Dortatro.Scope.Common.Library.ProbeCalibrationUpdateEventArgs eventArgs)
        {

            // Passes calibration progress from ObdeliaProbeCalibration, which receives this object
            // during calibration, on to listeners.
            if (null != OnProbeCalibrationUpdate)
            {
                OnProbeCalibrationUpdate(this, eventArgs);
            }
        }
        #endregion
   

        #region IPeripherialReprogramming
        /// <summary>
        /// IPeripheralReprogramming.Download.
        /// </summary>
        public bool Download()
        {
            bool status = false;

            // Returns the hardware's reprogram result directly.
            status = m_hardware.Reprogram();

            return status;
        }

        /// <summary>
        /// IPeripheralReprogramming.DownloadAbort.
        /// </summary>
        public void DownloadAbort()
        {
        }
        #endregion

        /// <summary>
        /// Throws the same CommunicationException that StartRecording and StartPlaying throw while
        /// the communication flag is false.
        /// </summary>
        protected void CheckIfCommunicationOK()
        {
            if (!m_communicationOK)
            {
                throw new global::Dortatro.Scope.Common.Library.Exceptions.CommunicationException("No communication with DAQ");
            }
        }
    }
}
