using System;
using System.Collections.ObjectModel;
using System.Linq;
using DortaTro.Interfaces.PeripheralManager;
using Dortatro.Scope.Hardware.Interface;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Data.Interfaces;
using Dortatro.Scope.Hardware.Dortatro;
using Dortatro.Scope.Hardware.Obdelia;

namespace Dortatro.Scope.Hardware
{
	/// <summary>
	/// Facade that holds one hardware layer at a time and forwards calls to it, re-raising its
	/// events with this object as the sender. Every member checks for a missing layer and returns a
	/// neutral value instead.
	/// </summary>
	internal class ScopeHardware : IScopeHardwareSwitcher, IScopeHardware, global::Dortatro.Scope.Data.Interfaces.IScopeDataPlayback, DortaTro.Interfaces.PeripheralManager.IPeripheralReprogramming5, DortaTro.Interfaces.PeripheralManager.IPeripheralCommunication2
	{

		/// <summary>
		/// Starts with no layer; CreateHardwareLayer still runs, but OnHardwareLayerChanged has no
		/// subscribers yet, so nothing is notified at construction.
		/// </summary>
		public ScopeHardware()
		{
			// Initialize the hardware by hardware type for now till we know exactly what can get passed in
			ScopeHardwareType scopeHardwareType = ScopeHardwareType.ScopeHardwareType_Unknown;

			// Create the hardware
			this.CreateHardwareLayer(scopeHardwareType, string.Empty);

		}

		#region Events

		public event HardwareLayerChanged OnHardwareLayerChanged;
		public event UpdateWaveformValues OnUpdateWaveformValues;
		public event UpdateDigitalValues OnUpdateDigitalValues;
		public event UpdateRpmValues OnUpdateRpmValues;
		public event UpdateIgnitionDigitalValues OnUpdateIgnitionDigitalValues;
		public event OpenHardware OnOpenHardware;
		public event CloseHardware OnCloseHardware;
		public event StartRecording OnStartRecording;
		public event StopRecording OnStopRecording;
		public event StartManualSnapshot OnStartManualSnapshot;
		public event EndManualSnapshot OnEndManualSnapshot;
		public event AbortManualSnapshot OnAbortManualSnapshot;
		public event StartManualThreshold OnStartManualThreshold;
		public event StopManualThreshold OnStopManualThreshold;
		public event ManualThresholdData OnManualThresholdData;
		public event ProbeCalibrationUpdate OnProbeCalibrationUpdate;
		public event StartPlaying OnStartPlaying;
		public event StopPlaying OnStopPlaying;
		public event UpdateBufferValues OnUpdateBufferValues;
		
		public event PeripheralReprogrammingStatusEvent3 OnReprogrammingStatusEvent3;
		public event PeripheralReprogrammingRequestEvent3 OnPeripheralReprogrammingRequestEvent3;
		public event EventHandler<PeripheralCommunicationEventArgs2> PeripheralCommState;

		#endregion Events

		#region IScopeHardware

		/// <summary>
		/// Pass the ScopeBusiness settings changed event into the hardware layer
		/// </summary>
		/// <param name="scopeGraphBusiness">The object raising the event</param>
		/// <param name="eventArgs">The event argument data</param>
		public void ScopeBusiness_OnScopeSettingsChangeEvent(object scopeGraphBusiness, ScopeSettingsChangeEventArgs eventArgs)
		{
			// Settings changes that arrive while no layer exists are dropped, not queued for the
			// next layer.
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.ScopeBusiness_OnScopeSettingsChangeEvent(scopeGraphBusiness, eventArgs);
		}

		/// <summary>
		/// Pass the ScopeBusiness controller start and stop events into the hardware layer
		/// </summary>
		/// <param name="isActivated">The activation state</param>
		public void ScopeController_OnActivationStatusChange(bool isActivated)
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.ScopeController_OnActivationStatusChange(isActivated);
		}

		/// <summary>
		/// Retrieve the current firmware version string from the hardware layer
		/// </summary>
		public string FirmwareVersion
		{
			get
			{
				if (this.m_currentScopeHardware == null)
					return string.Empty;

				return this.m_currentScopeHardware.FirmwareVersion;
			}

		}

		/// <summary>
		/// Retrieves the hardware version string from the hardware layer
		/// </summary>
		public string HardwareVersion
		{
			get
			{
				if (this.m_currentScopeHardware != null)
					return this.m_currentScopeHardware.HardwareVersion;

				// Empty string without a layer, the same as FirmwareVersion.
				return "";
			}
		}

		/// <summary>
		/// Get the hardwares update time segment (the update size of measured data - ie how much data the
		/// hardware will measure and provide on each update call)
		/// </summary>
		public double UpdateTimeSegment
		{
			// Always 0 and the setter discards the value; the live layer is never consulted for
			// this property.
			get { return 0; }
			set {}
		}

		/// <summary>
		/// Get or set the hardares buffer position (all hardware returns 0)
		/// </summary>
		public BufferPosition BufferPosition
		{
			get
			{
				if (this.m_currentScopeHardware != null)
					return this.m_currentScopeHardware.BufferPosition;

				// A zero position is returned without a layer, so callers never see null.
				return new BufferPosition(0);
			}

			set
			{
				if (this.m_currentScopeHardware != null)
					this.m_currentScopeHardware.BufferPosition = value;
			}
		}

		/// <summary>
		/// Get or set the hardwares internal buffer frame size (all hardware returns 0)
		/// </summary>
		public BufferPosition FrameSize
		{
			get
			{
				if (this.m_currentScopeHardware != null)
					return this.m_currentScopeHardware.FrameSize;

				return new BufferPosition(0);
			}

			set
			{
				if (this.m_currentScopeHardware != null)
					this.m_currentScopeHardware.FrameSize = value;
			}
		}

		/// <summary>
		/// Retrieves the size of hardwares buffers (all hardware returns 0)
		/// </summary>
		public BufferPosition BufferSize
		{
			get
			{
				if (this.m_currentScopeHardware != null)
					return this.m_currentScopeHardware.BufferSize;

				return new BufferPosition(0);
			}
		}

		/// <summary>
		/// Retrieves the type of hardware currently in use
		/// </summary>
		public ScopeHardwareType ScopeHardwareType
		{
			get
			{
				if (this.m_currentScopeHardware != null)
					return this.m_currentScopeHardware.ScopeHardwareType;

				// Reads the live layer first, so this can differ from m_scopeHardwareType, which
				// is only kept for the no-layer fallbacks.
				return ScopeHardwareType.ScopeHardwareType_Unknown;
			}
		}

		/// <summary>
		/// Sets the current waveform buffer
		/// </summary>
		public WaveformBufferList WaveformBufferList
		{
			set
			{
                // Without a layer the assignment is dropped and is not replayed onto a layer
                // created later.
                if (this.m_currentScopeHardware != null)
                    this.m_currentScopeHardware.WaveformBufferList = value;
			}
		}

		#region DortaTro.Interfaces.PeripheralManager.IPeripheralReprogramming5

        /// <summary>
        /// Retrieves a list of the files that the plugin needs to send to the peripheral device.
        /// </summary>
        /// <param name="forceDownloadOfAllFiles">If the value is false, the plugin can send only the differences between what is
        /// on the peripheral device and what the plugin wants the peripheral device to have.
        /// If the value is true, the plugin is expected to send a "full upgrade."</param>
        /// <returns>A list of PeripheralReprogrammingFile objects.</returns>
        public ReadOnlyCollection<PeripheralReprogrammingFile> GetFilesToReprogram(bool forceDownloadOfAllFiles)
        {
            if (m_currentPeripheralReprogramming != null)
                return m_currentPeripheralReprogramming.GetFilesToReprogram(forceDownloadOfAllFiles);

            // Callers must handle null here; no empty collection is returned when no layer is
            // present.
            return null;
        }

        /// <summary>
        /// Retrieves the type of our Scope peripheral, which will always be Micro.
        /// </summary>
        public PeripheralDeviceType DeviceType
        {
            get
            {
                // Reports Micro without a layer, so the peripheral manager sees a consistent type
                // before any hardware is chosen.
                return m_currentPeripheralReprogramming == null ? PeripheralDeviceType.Micro : m_currentPeripheralReprogramming.DeviceType;
            }
        }

        /// <summary>
        /// In this context, the categories of Scope plugin and Scope peripheral are synonymous.
        /// </summary>
        public PeripheralCategory PeripheralCategory
        {
            get
            {
                // Reports the Scope category without a layer, matching the category a live layer
                // is expected to report.
                return m_currentPeripheralReprogramming == null ? PeripheralCategory.Scope : m_currentPeripheralReprogramming.PeripheralCategory;
            }
        }

		#endregion



		/// <summary>
		/// Requests that the waveform values be updated
		/// </summary>
		public void RequestUpdateWaveformValues()
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.RequestUpdateWaveformValues();
		}

		/// <summary>
		/// Requests that the digital values be updated
		/// </summary>
		public void RequestUpdateDigitalValues()
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.RequestUpdateDigitalValues();
		}

		/// <summary>
		/// Requests that the rpm values be updated
		/// </summary>
		public void RequestUpdateRpmValues()
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.RequestUpdateRpmValues();
		}

		/// <summary>
		/// Requests that the buffer values be updated
		/// </summary>
		public void RequestUpdateBufferValues()
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.RequestUpdateBufferValues();
		}

		/// <summary>
		/// Open the hardware (all hardware ignores param scopeInstanceType return OpenStatus.Success)
		/// </summary>
		/// <param name="scopeInstanceType">The instance type requesting to open</param>
		/// <returns>OpenStatus.Success, OpenStatus.Failure, OpenStatus.NoHardware</returns>
		public OpenStatus Open(ScopeInstanceType scopeInstanceType)
		{
			// NoHardware is returned whenever no layer exists, which lets callers tell a missing
			// layer from a failed open.
			OpenStatus openStatus = OpenStatus.NoHardware;
			if (this.m_currentScopeHardware != null)
				openStatus = this.m_currentScopeHardware.Open(scopeInstanceType);
			return openStatus;
		}

		/// <summary>
		/// Close the hardware (all hardware ignores the param scopeInstanceType and always closes)
		/// </summary>
		/// <param name="scopeInstanceType">The instance type requesting to close</param>
        /// <param name="powerOff">Indicates if app is closing and will power off the hardware</param>
		public void Close(ScopeInstanceType scopeInstanceType, bool powerOff)
		{
			// Nothing is closed when no layer exists; the call does nothing.
			if (this.m_currentScopeHardware != null)
                this.m_currentScopeHardware.Close(scopeInstanceType, powerOff);
		}

		/// <summary>
		/// Suspend updating the hardware (all hardware dont use)
		/// </summary>
		public void Suspend()
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.Suspend();
		}

		/// <summary>
		/// Resume updating the hardware (all hardware dont use)
		/// </summary>
		public void Resume()
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.Resume();
		}

		/// <summary>
		/// Retrieves the hardwares open state
		/// </summary>
		/// <returns>Open state</returns>
		public bool IsOpen()
		{
			// False when no layer exists, so no layer reads as closed.
			bool isOpen = false;

			if (this.m_currentScopeHardware != null)
				isOpen = this.m_currentScopeHardware.IsOpen();
			
			return isOpen;
		}

		/// <summary>
		/// Request hardware to start recording
		/// </summary>
		public void StartRecording()
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.StartRecording();
		}

		/// <summary>
		/// Request hardware to stop recording
		/// </summary>
		public void StopRecording()
		{
            if (this.m_currentScopeHardware != null)
                this.m_currentScopeHardware.StopRecording();
            
		}

		/// <summary>
		/// Is the hardware currently recording
		/// </summary>
		/// <returns>recording state</returns>
		public bool IsRecording()
		{
			bool isRecoding = false;

			if (this.m_currentScopeHardware != null)
				isRecoding = this.m_currentScopeHardware.IsRecording();

			return isRecoding;
		}

		/// <summary>
		/// Is the hardware currently playing
		/// </summary>
		/// <returns>playing state</returns>
		public bool IsPlaying()
		{
			bool isPlaying = false;

			if (this.m_currentScopeHardware != null)
				isPlaying = this.m_currentScopeHardware.IsPlaying();

			return isPlaying;
		}

		/// <summary>
		/// Start the hardware manual shapshot (all hardware ignores params)
		/// </summary>
		/// <param name="percentAfter">How much data to capture after the event</param>
		public void StartManualShapshot(int percentAfter)
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.StartManualShapshot(percentAfter);
		}

		/// <summary>
		/// Ends the hardware manual shapshot (all hardware ignores params)
		/// </summary>
		/// <param name="abort">Abort the capture process</param>
		public void EndManualShapshot(bool abort)
		{
			// The abort flag is only passed through; the layer decides between the end and abort
			// events.
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.EndManualShapshot(abort);
		}

		/// <summary>
		/// Do automatic threshold provided by hardware
		/// </summary>
		/// <param name="traceId">The trace the threshold will be done upon</param>
		/// <param name="value1">The returned first threshold value</param>
		/// <param name="value2">The returned second threshold value (for time widths)</param>
		/// <param name="slope">The returned Slope (for time widths)</param>
		public void DoAutomaticThreshold(TraceId traceId, out ThresholdValue value1, out ThresholdValue value2, out ThresholdSlope slope)
		{
			// Without a layer both out values become zero and the slope Down, so callers always
			// receive assigned values.
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.DoAutomaticThreshold(traceId, out value1, out value2, out slope);
			else
			{
				value1 = new ThresholdValue(0);
				value2 = new ThresholdValue(0);
				slope = new ThresholdSlope(ThresholdSlope.ThresholdSlopeType.Down);
			}

		}

		/// <summary>
		/// Start manual threshold process (all hardware ignores params)
		/// </summary>
		/// <param name="traceId">The trace the threshold will be done upon</param>
		public void StartManualThreshold(TraceId traceId)
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.StartManualThreshold(traceId);
		}

		/// <summary>
		/// Stop manual threshold process  (all hardware ignores params)
		/// </summary>
		public void StopManualThreshold()
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.StopManualThreshold();
		}

		/// <summary>
		/// Reset digital min / max values
		/// </summary>
		public void ResetDigitalMinMaxValues()
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.ResetDigitalMinMaxValues();
		}

		/// <summary>
		/// Sets the sensor to the zero position (OBDELIA hardware dont use)
		/// </summary>
		/// <param name="traceId">The trace the calibration will be done upon</param>
		public void ProbeCalibration(TraceId traceId)
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.ProbeCalibration(traceId);
		}

		/// <summary>
		/// Find the best scale for a trace (returns null when no hardware is present)
		/// </summary>
		/// <param name="traceId">The trace the process will be performed on</param>
		/// <param name="min">The returned min value</param>
		/// <param name="max">The returned max value</param>
		/// <returns>The returned scale</returns>
		public TraceScale FindBestScale(TraceId traceId, out float min, out float max)
		{
			if (this.m_currentScopeHardware != null)
				return this.m_currentScopeHardware.FindBestScale(traceId, out min, out max);

			// Null scale with min and max of zero means no layer is present; callers must check
			// for null before using the scale.
			TraceScale traceScale = null;
			min = 0;
			max = 0;
			return traceScale;
		}

		/// <summary>
		/// Start hardware playing
		/// </summary>
		public void StartPlaying()
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.StartPlaying();
		}

		/// <summary>
		/// Stop hardware from playing
		/// </summary>
		public void StopPlaying()
		{
			if (this.m_currentScopeHardware != null)
				this.m_currentScopeHardware.StopPlaying();
		}

		/// <summary>
		/// Create a new scope settings object based on the hardware type
		/// </summary>
		/// <param name="scopeType">The type of scope being executed</param>
		/// <param name="pressureUnits">The pressure units to be used if they exist</param>
		/// <param name="vacuumUnits">The vacuum units to be used if they exist</param>
        /// <param name="temperatureUnits">The temperature units to be used if they exist</param>
		/// <returns>Instance of ScopeSettings</returns>
        public ScopeSettings CreateScopeSettings(ScopeType scopeType, PressureUnits pressureUnits, VacuumUnits vacuumUnits, TemperatureUnits temperatureUnits)
		{
			if (this.m_currentScopeHardware != null)
                return this.m_currentScopeHardware.CreateScopeSettings(scopeType, pressureUnits, vacuumUnits, temperatureUnits);

			// Reached only when no layer is live; the stored hardware type then picks the settings
			// family.
			ScopeSettings scopeSettings;
			switch (this.m_scopeHardwareType)
			{
				case ScopeHardwareType.ScopeHardwareType_LSPI:
				case ScopeHardwareType.ScopeHardwareType_M4:
				case ScopeHardwareType.ScopeHardwareType_M5:
					ScopeSettingsVerus scopeSettingsVerus = new ScopeSettingsVerus();
                    scopeSettings = scopeSettingsVerus.CreateScopeSettings(this.m_scopeHardwareType, scopeType, pressureUnits, vacuumUnits, temperatureUnits);
					break;
				case ScopeHardwareType.ScopeHardwareType_OBDELIA_M2:
					ScopeSettingsVerdict scopeSettingsVerdict = new ScopeSettingsVerdict();
                    scopeSettings = scopeSettingsVerdict.CreateScopeSettings(this.m_scopeHardwareType, scopeType, pressureUnits, vacuumUnits, temperatureUnits);
					break;
				// Covers Unknown, NoHardware and GEP_2channel; settings are built as if an M4 were
				// connected, so callers always get a ScopeSettings object.
				default:
					ScopeSettingsVerus scopeSettingsDefault = new ScopeSettingsVerus();
                    scopeSettings = scopeSettingsDefault.CreateScopeSettings(ScopeHardwareType.ScopeHardwareType_M4, scopeType, pressureUnits, vacuumUnits, temperatureUnits);
					break;
			}

			return scopeSettings;
		}

		/// <summary>
		/// Get hardwares the wave(s), digital(s) available, determined by the traceid passed in
		/// </summary>
		/// <param name="readType">The read type required for the waveform(s)</param>
		/// <returns>A list of waveforms</returns>
		public WaveformList GetWaveforms(GetWaveformReadType readType)
		{
			if (this.m_currentScopeHardware != null)
				return this.m_currentScopeHardware.GetWaveforms(readType);

			// Null here means no layer is present, not an empty waveform list.
			return null;
		}

        /// <summary>
        /// Begins the download operation for the plugin. 
        /// </summary>
        /// <returns>True if the plugin does not have further processing to do before the host continues with the download operation, false otherwise.</returns>
        public bool Download()
        {
            // Returns false when no reprogramming layer exists, telling the host that the download
            // is not finished rather than that it succeeded.
            return m_currentPeripheralReprogramming != null && m_currentPeripheralReprogramming.Download();
        }

        /// <summary>
        /// The download operation is starting a process that the plugin should not interrupt, unless asked to do so with this method.
        /// </summary>
        public void DownloadAbort()
        {
        }

		#endregion IScopeHardware

		#region IScopeObjectFactory

		/// <summary>
		/// Creates a hardware abstraction layer for the scopeHardwareType provided
		/// </summary>
		/// <param name="newScopeHardareType">The hardware type to switch to</param>
		/// <param name="newScopeDeviceName">The device name associated with a port or instrument</param>
		public void SwitchHardwareLayer(ScopeHardwareType newScopeHardareType, string newScopeDeviceName)
		{
			// Create the hardware
			this.CreateHardwareLayer(newScopeHardareType, newScopeDeviceName);
		}

		/// <summary>
		/// Create a new hardware layer
		/// </summary>
		/// <param name="scopeHardwareType">The hardware type to create</param>
		/// <param name="scopeDeviceName">The device name associated with a port or instrument</param>
		protected void CreateHardwareLayer(ScopeHardwareType scopeHardwareType, string scopeDeviceName)
		{
			// If the types are the same return
			if (this.m_currentScopeHardware != null && this.m_currentScopeHardware.ScopeHardwareType == scopeHardwareType)
				return;

            // Remove subscription to events
            this.UnsubscribeToEvents();

			// Get rid of anything currently executing
			this.m_currentScopeHardware = null;
            // The peripheral references always point at the same object as m_currentScopeHardware,
            // so they are cleared together and re-derived below from the new layer.
            this.m_currentPeripheralReprogramming = null;
            this.m_currentPeripheralCommunication = null;
			// Stays Unknown unless a concrete type is assigned below, so a switch to NoHardware or
			// Unknown leaves no stale type behind for CreateScopeSettings.
			this.m_scopeHardwareType = ScopeHardwareType.ScopeHardwareType_Unknown;

			// Create the hardware
			switch (scopeHardwareType)
			{
				case ScopeHardwareType.ScopeHardwareType_OBDELIA_M2:
					this.m_currentScopeHardware = new global::Dortatro.Scope.Hardware.Obdelia.ScopeHardwareObdelia(scopeHardwareType, scopeDeviceName);
					break;
				case ScopeHardwareType.ScopeHardwareType_LSPI:
				case ScopeHardwareType.ScopeHardwareType_M4:
				case ScopeHardwareType.ScopeHardwareType_M5:
					this.m_currentScopeHardware = new global::Dortatro.Scope.Hardware.Dortatro.ScopeHardwareDortatro(scopeHardwareType, scopeDeviceName);
					break;
				// GEP_2channel and Unknown create no layer; every pass-through then falls back to
				// its no-hardware default.
				case ScopeHardwareType.ScopeHardwareType_GEP_2channel:
					break;
				case ScopeHardwareType.ScopeHardwareType_Unknown:
					break;
			}

            // We can downcast because we implement more than one interface; we only need a reference to one of them to
            // get access to all properties and methods from all the interfaces
            if (scopeHardwareType != ScopeHardwareType.ScopeHardwareType_Unknown)
            {
                // Yields null when the layer does not implement the interface; DeviceType,
                // PeripheralCategory, GetFilesToReprogram and Download then use their own
                // defaults.
                this.m_currentPeripheralReprogramming = this.m_currentScopeHardware as IPeripheralReprogramming5;
                this.m_currentPeripheralCommunication = this.m_currentScopeHardware as IPeripheralCommunication2;

                // Register to hardware pass thru events
                this.SubscribeToEvents();
            }

			// Assign new value
            if (scopeHardwareType != ScopeHardwareType.ScopeHardwareType_Unknown && scopeHardwareType != ScopeHardwareType.ScopeHardwareType_NoHardware)
                this.m_scopeHardwareType = scopeHardwareType;

			// Raise the event indicating a change has happend
			if (this.OnHardwareLayerChanged != null)
				this.OnHardwareLayerChanged(this, new HardwareLayerChangedEventArgs(scopeHardwareType));
		}

		/// <summary>
		/// Subscribe to events provided
		/// </summary>
		protected void SubscribeToEvents()
		{
			// Make sure we have something to subscribe to events on
			if (this.m_currentScopeHardware != null)
			{
				// Register to the hardware object updates
				this.m_currentScopeHardware.OnUpdateWaveformValues += this.ScopeHardware_OnUpdateWaveformValues;
				this.m_currentScopeHardware.OnUpdateDigitalValues += this.ScopeHardware_OnUpdateDigitalValues;
				this.m_currentScopeHardware.OnUpdateRpmValues += this.ScopeHardware_OnUpdateRpmValues;
				this.m_currentScopeHardware.OnUpdateIgnitionDigitalValues += this.ScopeHardware_OnUpdateIgnitionDigitalValues;
				this.m_currentScopeHardware.OnOpenHardware += this.ScopeHardware_OnOpenHardware;
				this.m_currentScopeHardware.OnCloseHardware += this.ScopeHardware_OnCloseHardware;
				this.m_currentScopeHardware.OnStartRecording += this.ScopeHardware_OnStartRecording;
				this.m_currentScopeHardware.OnStopRecording += this.ScopeHardware_OnStopRecording;
				this.m_currentScopeHardware.OnStartManualSnapshot += this.ScopeHardware_OnStartManualSnapshot;
				this.m_currentScopeHardware.OnEndManualSnapshot += this.ScopeHardware_OnEndManualSnapshot;
				this.m_currentScopeHardware.OnAbortManualSnapshot += this.ScopeHardware_OnAbortManualSnapshot;
				this.m_currentScopeHardware.OnStartManualThreshold += this.ScopeHardware_OnStartManualThreshold;
				this.m_currentScopeHardware.OnStopManualThreshold += this.ScopeHardware_OnStopManualThreshold;
				this.m_currentScopeHardware.OnManualThresholdData += this.ScopeHardware_OnManualThresholdData;
				this.m_currentScopeHardware.OnProbeCalibrationUpdate += this.ScopeHardware_OnProbeCalibrationUpdate;
				this.m_currentScopeHardware.OnStartPlaying += this.ScopeHardware_OnStartPlaying;
				this.m_currentScopeHardware.OnStopPlaying += this.ScopeHardware_OnStopPlaying;
				this.m_currentScopeHardware.OnUpdateBufferValues += this.ScopeHardware_OnUpdateBufferValues;
			}

            // Subscribed separately because the layer may implement the peripheral interfaces or
            // not; each one is checked for null on its own.
            if (this.m_currentPeripheralReprogramming != null)
            {
                this.m_currentPeripheralReprogramming.OnPeripheralReprogrammingRequestEvent3 += this.PeripheralReprogramming_OnPeripheralReprogrammingRequestEvent3;
                this.m_currentPeripheralReprogramming.OnReprogrammingStatusEvent3 += this.PeripheralReprogramming_OnReprogrammingStatusEvent3;
            }

            if (this.m_currentPeripheralCommunication != null)
            {
                this.m_currentPeripheralCommunication.PeripheralCommState += this.PeripheralCommunication_PeripheralCommState;
            }
		}

        /// <summary>
        /// Unsubscribe to events
        /// </summary>
        protected void UnsubscribeToEvents()
        {
            // Make sure we have something to unsubscribe from
            if (this.m_currentScopeHardware != null)
            {
                // Unregister from the hardware object updates
                this.m_currentScopeHardware.OnUpdateWaveformValues -= this.ScopeHardware_OnUpdateWaveformValues;
                this.m_currentScopeHardware.OnUpdateDigitalValues -= this.ScopeHardware_OnUpdateDigitalValues;
                this.m_currentScopeHardware.OnUpdateRpmValues -= this.ScopeHardware_OnUpdateRpmValues;
                this.m_currentScopeHardware.OnUpdateIgnitionDigitalValues -= this.ScopeHardware_OnUpdateIgnitionDigitalValues;
                this.m_currentScopeHardware.OnOpenHardware -= this.ScopeHardware_OnOpenHardware;
                this.m_currentScopeHardware.OnCloseHardware -= this.ScopeHardware_OnCloseHardware;
                this.m_currentScopeHardware.OnStartRecording -= this.ScopeHardware_OnStartRecording;
                this.m_currentScopeHardware.OnStopRecording -= this.ScopeHardware_OnStopRecording;
                this.m_currentScopeHardware.OnStartManualSnapshot -= this.ScopeHardware_OnStartManualSnapshot;
                this.m_currentScopeHardware.OnEndManualSnapshot -= this.ScopeHardware_OnEndManualSnapshot;
                this.m_currentScopeHardware.OnAbortManualSnapshot -= this.ScopeHardware_OnAbortManualSnapshot;
                this.m_currentScopeHardware.OnStartManualThreshold -= this.ScopeHardware_OnStartManualThreshold;
                this.m_currentScopeHardware.OnStopManualThreshold -= this.ScopeHardware_OnStopManualThreshold;
                this.m_currentScopeHardware.OnManualThresholdData -= this.ScopeHardware_OnManualThresholdData;
                this.m_currentScopeHardware.OnProbeCalibrationUpdate -= this.ScopeHardware_OnProbeCalibrationUpdate;
                this.m_currentScopeHardware.OnStartPlaying -= this.ScopeHardware_OnStartPlaying;
                this.m_currentScopeHardware.OnStopPlaying -= this.ScopeHardware_OnStopPlaying;
                this.m_currentScopeHardware.OnUpdateBufferValues -= this.ScopeHardware_OnUpdateBufferValues;
            }

            // Mirrors the subscription above exactly; a handler added there but not removed here
            // would keep the old layer alive after a switch.
            if (this.m_currentPeripheralReprogramming != null)
            {
                this.m_currentPeripheralReprogramming.OnPeripheralReprogrammingRequestEvent3 -= this.PeripheralReprogramming_OnPeripheralReprogrammingRequestEvent3;
                this.m_currentPeripheralReprogramming.OnReprogrammingStatusEvent3 -= this.PeripheralReprogramming_OnReprogrammingStatusEvent3;
            }

            if (this.m_currentPeripheralCommunication != null)
            {
                this.m_currentPeripheralCommunication.PeripheralCommState -= this.PeripheralCommunication_PeripheralCommState;
            }
        }

		#endregion IScopeObjectFactory

		#region Private Methods

		/// <summary>
		/// Re-raised with this object as sender so subscribers never hold a reference to a layer
		/// that may be replaced by a hardware switch.
		/// </summary>
		protected void ScopeHardware_OnUpdateWaveformValues(object scopeHardware, WaveformUpdateEventArgs eventArgs)
		{
			// The hardware values have been updated, pass along to the graph
			if (this.OnUpdateWaveformValues != null)
				this.OnUpdateWaveformValues(this, eventArgs);
		}

		protected void ScopeHardware_OnUpdateDigitalValues(object scopeHardware, DigitalUpdateEventArgs eventArgs)
		{
			// The hardware values have been updated, pass along to the graph
			if (this.OnUpdateDigitalValues != null)
				this.OnUpdateDigitalValues(this, eventArgs);
		}

		protected void ScopeHardware_OnUpdateRpmValues(object scopeHardware, RpmUpdateEventArgs eventArgs)
		{
			// The hardware values have been updated, pass along to the graph
			if (this.OnUpdateRpmValues != null)
				this.OnUpdateRpmValues(this, eventArgs);
		}

		protected void ScopeHardware_OnUpdateIgnitionDigitalValues(object scopeHardware, IgnitionDigitalUpdateEventArgs eventArgs)
		{
			// The hardware values have been updated, pass along to the graph
			if (this.OnUpdateIgnitionDigitalValues != null)
				this.OnUpdateIgnitionDigitalValues(this, eventArgs);
		}

		protected void ScopeHardware_OnOpenHardware(object scopeHardware, ScopeInstanceEventArgs eventArgs)
		{
			// The hardware has been opened, pass along to the graph
			if (this.OnOpenHardware != null)
				this.OnOpenHardware(this, eventArgs);
		}

		protected void ScopeHardware_OnCloseHardware(object scopeHardware, ScopeInstanceEventArgs eventArgs)
		{
			// The hardware has been closed, pass along to the graph
			if (this.OnCloseHardware != null)
				this.OnCloseHardware(this, eventArgs);
		}

		protected void ScopeHardware_OnStartRecording(object scopeHardware, EventArgs eventArgs)
		{
			// A Start Recording has been received
			if (this.OnStartRecording != null)
				this.OnStartRecording(this, eventArgs);
		}

		protected void ScopeHardware_OnStopRecording(object scopeHardware, EventArgs eventArgs)
		{
			// A Stop Recording has been received
			if (this.OnStopRecording != null)
				this.OnStopRecording(this, eventArgs);
		}

		protected void ScopeHardware_OnStartManualSnapshot(object scopeHardware, EventArgs eventArgs)
		{
			// A Manual Snapshot Request Received
			if (this.OnStartManualSnapshot != null)
				this.OnStartManualSnapshot(this, eventArgs);
		}

		protected void ScopeHardware_OnEndManualSnapshot(object scopeHardware, EventArgs eventArgs)
		{
			// An End Manual Snapshot Received
			if (this.OnEndManualSnapshot != null)
				this.OnEndManualSnapshot(this, eventArgs);
		}

		protected void ScopeHardware_OnAbortManualSnapshot(object scopeHardware, EventArgs eventArgs)
		{
			// An Abort Manual Snapshot Received
			if (this.OnAbortManualSnapshot != null)
				this.OnAbortManualSnapshot(this, eventArgs);
		}

		protected void ScopeHardware_OnStartManualThreshold(object scopeHardware, EventArgs eventArgs)
		{
			// A Manual Threshold Request Received
			if (this.OnStartManualThreshold != null)
				this.OnStartManualThreshold(this, eventArgs);
		}

		protected void ScopeHardware_OnStopManualThreshold(object scopeHardware, EventArgs eventArgs)
		{
			// A Stop Manual Threshold Request Received
			if (this.OnStopManualThreshold != null)
				this.OnStopManualThreshold(this, eventArgs);
		}

		protected void ScopeHardware_OnManualThresholdData(object sender, ManualThresholdEventArgs eventArgs)
		{
			// Manual Threshold Values Received
			if (this.OnManualThresholdData != null)
				this.OnManualThresholdData(this, eventArgs);
		}

		protected void ScopeHardware_OnProbeCalibrationUpdate(object scopeHardware, ProbeCalibrationUpdateEventArgs eventArgs)
		{
			// Probe Calibration Values Received
			if (this.OnProbeCalibrationUpdate != null)
				this.OnProbeCalibrationUpdate(this, eventArgs);
		}

		protected void ScopeHardware_OnStartPlaying(object scopeData, EventArgs eventArgs)
		{
			if (this.OnStartPlaying != null)
				this.OnStartPlaying(this, eventArgs);
		}

		protected void ScopeHardware_OnStopPlaying(object scopeData, EventArgs eventArgs)
		{
			if (this.OnStopPlaying != null)
				this.OnStopPlaying(this, eventArgs);
		}

		protected void ScopeHardware_OnUpdateBufferValues(object scopeData, UpdateBufferValuesEventArgs eventArgs)
		{
			if (this.OnUpdateBufferValues != null)
				this.OnUpdateBufferValues(this, eventArgs);
		}

        protected void PeripheralReprogramming_OnPeripheralReprogrammingRequestEvent3(object peripheral, PeripheralReprogrammingRequestEventArgs3 eventArgs)
        {
            if (this.OnPeripheralReprogrammingRequestEvent3 != null)
                this.OnPeripheralReprogrammingRequestEvent3(this, eventArgs);
        }

        protected void PeripheralReprogramming_OnReprogrammingStatusEvent3(object peripheral, PeripheralReprogrammingStatusEventArgs3 eventArgs)
        {
            if (this.OnReprogrammingStatusEvent3 != null)
                this.OnReprogrammingStatusEvent3(this, eventArgs);
        }

        /// <summary>
        /// Unlike the other forwarders this passes the original sender on, so subscribers see the
        /// hardware layer, not this object, as the source.
        /// </summary>
        protected void PeripheralCommunication_PeripheralCommState(object sender, PeripheralCommunicationEventArgs2 eventArgs)
        {
            if (this.PeripheralCommState != null)
                this.PeripheralCommState(sender, eventArgs);
        }

		#endregion Private Methods

		#region Private Members

		// The current scope hardware object
		private IScopeHardware m_currentScopeHardware;

        /// <summary>
        /// Same object as m_currentScopeHardware seen through the reprogramming interface, or null
        /// when the layer does not implement it.
        /// </summary>
        private DortaTro.Interfaces.PeripheralManager.IPeripheralReprogramming5 m_currentPeripheralReprogramming;
        /// <summary>
        /// Same object as m_currentScopeHardware seen through the communication interface, or null
        /// when the layer does not implement it.
        /// </summary>
        private DortaTro.Interfaces.PeripheralManager.IPeripheralCommunication2 m_currentPeripheralCommunication;
  
		// Holds the current scope hardware type
		private ScopeHardwareType m_scopeHardwareType = ScopeHardwareType.ScopeHardwareType_Unknown;

		#endregion Private Members
	}
}
