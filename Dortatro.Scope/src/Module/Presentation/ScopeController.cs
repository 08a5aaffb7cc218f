using System;
using Dortatro.Scope.Module.Presentation;
using Dortatro.Scope.Data;
using Dortatro.Scope.Data.Interfaces;
using Dortatro.Scope.Business;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Hardware;
using Dortatro.Scope.Hardware.Interface;
using Dortatro.Scope.Presentation;
using Dortatro.Scope.Presentation.Interfaces;
using Dortatro.Scope.Common.Library;
using DortaTro.Interfaces.Host;
using DortaTro.Interfaces.PeripheralManager;
using System.Windows.Forms;


namespace Dortatro.Scope.Module.Presentation
{
    // The Scope Module presentation controller
    public class ScopeController
    {
        #region Private Variables
        //reference to the ScopePresentation interface
        private IScopePresentation m_scopePresentation;
        //reference to the ScopeBusiness interface
        private IScopeBusiness m_scopeBusiness;
        //reference to the ScopeHardware interface
        private IScopeHardware m_scopeHardware;
        //reference to the ScopeData interface
        private IScopeData m_scopeData;
        //reference to the ScopeHardwareSwitcher interface for the singleton instance of ScopeHardware
        private IScopeHardwareSwitcher m_scopeHardwareSwitcher;
        //reference to the IPeripheralReprogramming5 interface
        private IPeripheralReprogramming5 m_peripheralReprogramming;
        //reference to the IPeripheralCommunication2 interface
        private IPeripheralCommunication2 m_peripheralCommunication;
        //variable to hold the instance of the Singleton Scope Hardware object.
        static IScopeHardware m_singletonScopeHardware;
        //reference to the peripheral manager server
        private IPeripheralManagerService2 m_peripheralManager;
        //reference to the PresetPresentation interface
        IPresetPresentation m_presetPresentation;
        //instance type scope or preset
        ScopeInstanceType m_instanceType;
        //our current scope hardware status
        private DeviceStatus m_deviceStatus;
        // The Host Power Management Object, used to stop a system standby when cable is connected to the vehicle
        IPowerManager powerManager;
        /// <summary>
        /// True only while this controller has turned the host sleep timer off, and only when
        /// DisableSleepTimer reported success. Repeated Connected notifications do not call the
        /// power manager again, and EnableIdleTimer undoes only what this flag records.
        /// </summary>
        bool idleTimerDisabled;

        #endregion

        #region constructors
        /// <summary>
        /// This constructor only attaches to the shared hardware and exposes its peripheral
        /// interfaces. It creates no business, data or presentation layer, so Control returns null
        /// and Initialize does nothing on an instance built this way.
        /// </summary>
        public ScopeController()
        {
            // The hardware object is static, so every controller built with hardware shares one
            // ScopeHardware instance. It is created by whichever constructor runs first and is
            // never replaced afterwards.
            if (m_singletonScopeHardware == null)
            {
                // SingeltonScopeHardware is not created, so create now
                m_singletonScopeHardware = new ScopeHardware();
            }

            if (m_singletonScopeHardware != null)
            {
                // reference the IPeripheralCommunication and IPeripheralReprogramming interfaces
                m_peripheralCommunication = m_singletonScopeHardware as IPeripheralCommunication2;
                // The 'as' casts give null if the shared hardware does not implement these
                // interfaces. The PeripheralCommunication and PeripheralReprogramming properties
                // then return null.
                m_peripheralReprogramming = m_singletonScopeHardware as IPeripheralReprogramming5;
            }
        }

        /// <summary>
        /// Builds the business, presentation and data layers for one scope instance and wires their
        /// events together. With useHardware set, all three use the shared hardware object. Without
        /// it, no hardware, switcher or peripheral events are wired.
        /// </summary>
        public ScopeController(bool useHardware, ScopeInstanceType instanceType, IPresetPresentation presetPresentation)
        {
            m_instanceType = instanceType;
            m_presetPresentation = presetPresentation;

            // Only the hardware path subscribes to plug and unplug notifications and to the
            // hardware switcher. A controller without hardware never switches hardware layers.
            if (useHardware)
            {
                if (m_singletonScopeHardware == null)
                {
                    // SingeltonScopeHardware is not created, so create now
                    m_singletonScopeHardware = new ScopeHardware();
                }

                m_scopeHardware = m_singletonScopeHardware;

                // reference the ScopeHardwareSwitcher interface
                m_scopeHardwareSwitcher = m_singletonScopeHardware as IScopeHardwareSwitcher;

                // reference the IPeripheralReprogramming interface
                m_peripheralReprogramming = m_singletonScopeHardware as IPeripheralReprogramming5;

                // reference the IPeripheralCommunication interface
                m_peripheralCommunication = m_singletonScopeHardware as IPeripheralCommunication2;


                // we're using the peripheral manager persistently..            
                object objPM = ServiceBroker.GetService(typeof(IPeripheralManagerService2));
                // Without a peripheral manager service, plug and unplug events are never received.
                // ModuleActivated can still detect a device by querying the service when the
                // module is activated.
                if (objPM != null)
                {
                    m_peripheralManager = (IPeripheralManagerService2)objPM;
                    // trap hardware removal/arrival events.
                    m_peripheralManager.DeviceRemoved += new EventHandler<ConnectionNotificationEventArgs2>(PeripheralManager_DeviceRemoved);
                    m_peripheralManager.NewDeviceArrived += new EventHandler<ConnectionNotificationEventArgs2>(PeripheralManager_NewDeviceArrived);
                }
            }
            else
            {
                // These stay null, so every block below that checks the hardware, switcher or
                // peripheral communication is skipped for this instance.
                m_scopeHardware = null;
                // reference the IPeripheralReprogramming interface
                m_peripheralReprogramming = null;
                // reference the IPeripheralCommunication interface
                m_peripheralCommunication = null;
                m_scopeHardwareSwitcher = null;
            }

            // create the instance of Scope Business
            m_scopeBusiness = new ScopeBusiness();
            // Each layer receives the same instance type so scope and preset instances behave the
            // same way in every layer.
            m_scopeBusiness.ScopeInstanceType = instanceType;
            // create the instance of Scope Presentation
            m_scopePresentation = new ScopeControl();
            m_scopePresentation.ScopeInstanceType = instanceType;
            // create the instance of Scope Data
            m_scopeData = new ScopeData();
            m_scopeData.ScopeInstanceType = instanceType;

            if (m_scopePresentation != null)
            {
                // Cleared here and set again in Close. Presentation code can read it to tell
                // shutdown apart from normal operation.
                m_scopePresentation.IsScopeClosing = false;

                // assign business to present
                m_scopePresentation.ScopeBusiness = m_scopeBusiness;

                if (useHardware)
                {
                    // The top tool strip panel is hidden only for instances that drive hardware.
                    m_scopePresentation.HideTopToolStripPanel();
                }
            }

            // assign hardware to business and data
            if (m_scopeBusiness != null)
            {
                m_scopeBusiness.ScopeHardware = m_scopeHardware;
                m_scopeBusiness.ScopeData = m_scopeData;
            }

            // assign data layer to hardware
            if (m_scopeData != null)
            {
                // The hardware doubles as the data layer's playback source. Without hardware this
                // is null.
                m_scopeData.ScopeDataPlayback = m_scopeHardware;
            }


            // Subscribe to Hardware switcher
            if (m_scopeHardwareSwitcher != null)
            {
                if (m_scopeBusiness != null)
                {
                    // Business, presentation and the optional preset presentation are all told
                    // when the switcher changes the hardware layer. Close removes the same three
                    // handlers.
                    m_scopeHardwareSwitcher.OnHardwareLayerChanged += new HardwareLayerChanged(m_scopeBusiness.ScopeHardwareSwitcher_OnHardwareLayerChanged);
                }

                if (m_scopePresentation != null)
                {
                    m_scopeHardwareSwitcher.OnHardwareLayerChanged += new HardwareLayerChanged(m_scopePresentation.ScopeHardwareSwitcher_OnHardwareLayerChanged);
                }

                if (m_presetPresentation != null)
                {
                    m_scopeHardwareSwitcher.OnHardwareLayerChanged += new HardwareLayerChanged(m_presetPresentation.ScopeHardwareSwitcher_OnHardwareLayerChanged);
                }
            }

            // Business and Presentation Layer Registrations
            if (m_scopeHardware != null)
            {
                // Subscribe to update values
                if (m_scopeBusiness != null)
                {
                    // Hardware sample and status events go only to the business layer.
                    // Presentation receives data afterwards through the business events wired
                    // further down.
                    m_scopeHardware.OnUpdateWaveformValues += new UpdateWaveformValues(m_scopeBusiness.ScopeHardware_OnWaveformDataUpdate);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnUpdateDigitalValues += new UpdateDigitalValues(m_scopeBusiness.ScopeHardware_OnDigitalDataUpdate);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnUpdateRpmValues += new UpdateRpmValues(m_scopeBusiness.ScopeHardware_OnRpmDataUpdate);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnUpdateIgnitionDigitalValues += new UpdateIgnitionDigitalValues(m_scopeBusiness.ScopeHardware_OnIgnitionDigitalDataUpdate);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnUpdateBufferValues += new UpdateBufferValues(m_scopeBusiness.ScopeHardware_OnUpdateBufferValues);
                }

                // Subscribe to Hardware Status
                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnOpenHardware += new OpenHardware(m_scopeBusiness.ScopeHardware_OnOpenHardware);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnCloseHardware += new CloseHardware(m_scopeBusiness.ScopeHardware_OnCloseHardware);
                }

                // Subscribe to Record
                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnStartRecording += new StartRecording(m_scopeBusiness.ScopeHardware_OnStartRecording);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnStopRecording += new StopRecording(m_scopeBusiness.ScopeHardware_OnStopRecording);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnStartPlaying += new StartPlaying(m_scopeBusiness.ScopeHardware_OnStartPlaying);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnStopPlaying += new StopPlaying(m_scopeBusiness.ScopeHardware_OnStopPlaying);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnStartManualSnapshot += new StartManualSnapshot(m_scopeBusiness.ScopeHardware_OnStartManualSnapshot);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnEndManualSnapshot += new EndManualSnapshot(m_scopeBusiness.ScopeHardware_OnEndManualSnapshot);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnAbortManualSnapshot += new AbortManualSnapshot(m_scopeBusiness.ScopeHardware_OnAbortManualSnapshot);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnManualThresholdData += new ManualThresholdData(m_scopeBusiness.ScopeHardware_OnManualThresholdData);
                }
                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnProbeCalibrationUpdate += new ProbeCalibrationUpdate(m_scopeBusiness.ScopeHardware_OnProbeCalibrationUpdate);
                }
            }

            // Subscribe to peripheral status
            if (m_peripheralCommunication != null && m_scopeBusiness != null)
            {
                // Communication state is forwarded only when a business layer exists. The handler
                // also drives the host sleep timer from the connection state.
                m_peripheralCommunication.PeripheralCommState += new EventHandler<PeripheralCommunicationEventArgs2>(OnPeripheralCommStateChanged);
            }

            // Data Layer Registrations
            if (m_scopeData != null)
            {
                // Subscribe to update values
                if (m_scopeBusiness != null)
                {
                    m_scopeData.OnUpdateBufferValues += new UpdateBufferValues(m_scopeBusiness.ScopeData_OnUpdateBufferValues);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeData.OnStartPlaying += new StartPlaying(m_scopeBusiness.ScopeData_OnStartPlaying);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeData.OnStopPlaying += new StopPlaying(m_scopeBusiness.ScopeData_OnStopPlaying);
                }
            }

            // Subscribe to business scope settings changed
            if (m_scopeBusiness != null)
            {
                if (m_scopeHardware != null)
                {
                    // One settings change is fanned out to hardware, presentation, data and the
                    // business layer itself. A new layer that must follow settings needs adding
                    // here and in Close.
                    m_scopeBusiness.OnScopeSettingsChangeEvent += new ScopeSettingsChangeEvent(m_scopeHardware.ScopeBusiness_OnScopeSettingsChangeEvent);
                }

                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnScopeSettingsChangeEvent += new ScopeSettingsChangeEvent(m_scopePresentation.ScopeBusiness_OnScopeSettingsChangeEvent);
                }
                if (m_scopeData != null)
                {
                    m_scopeBusiness.OnScopeSettingsChangeEvent += new ScopeSettingsChangeEvent(m_scopeData.ScopeBusiness_OnScopeSettingsChangeEvent);
                }

                if (m_scopeBusiness != null)
                {
                    // The business layer subscribes to its own event, so it also handles the
                    // settings changes it raises.
                    m_scopeBusiness.OnScopeSettingsChangeEvent += new ScopeSettingsChangeEvent(m_scopeBusiness.ScopeBusiness_OnScopeSettingsChangeEvent);
                }
            }

            // Subscribe to business data update
            if (m_scopeBusiness != null)
            {
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnBusinessWaveformDataUpdate += new BusinessDataUpdate(m_scopePresentation.ScopeBusiness_OnBusinessWaveformDataUpdate);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnBusinessDigitalDataUpdate += new BusinessDigitalDataUpdate(m_scopePresentation.ScopeBusiness_OnBusinessDigitalDataUpdate);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnBusinessRpmDataUpdate += new BusinessRpmDataUpdate(m_scopePresentation.ScopeBusiness_OnBusinessRpmDataUpdate);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnBusinessIgnitionDigitalDataUpdate += new BusinessIgnitionDigitalDataUpdate(m_scopePresentation.ScopeBusiness_OnBusinessIgnitionDigitalDataUpdate);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnLoadSettingsEvent += new LoadSettingsEvent(m_scopePresentation.ScopeBusiness_OnLoadSettingsEvent);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnPlaybackStatusUpdate += new PlaybackStatusUpdate(m_scopePresentation.ScopeBusiness_OnPlaybackSatusUpdate);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnAboutBoxDataComplete += new AboutBoxDataComplete(m_scopePresentation.ScopeBusiness_OnAboutBoxDataComplete);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnUpdateBufferValues += new UpdateBufferValues(m_scopePresentation.ScopeBusiness_OnUpdateBufferValues);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnSaveConfiguration += new SaveConfiguration(m_scopePresentation.ScopeBusiness_OnSaveConfiguration);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnSaveSingleFrame += new SaveSingleFrame(m_scopePresentation.ScopeBusiness_OnSaveSingleFrame);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnSaveAllFrames += new SaveAllFrames(m_scopePresentation.ScopeBusiness_OnSaveAllFrames);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnSaveSnapshot += new SaveSnapshot(m_scopePresentation.ScopeBusiness_OnSaveSnapshot);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnPrint += new Print(m_scopePresentation.ScopeBusiness_OnPrint);
                }
                // External Setup Business Layer Methods
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnShowSetupUnits += new ShowSetupUnits(m_scopePresentation.ScopeBusiness_OnShowSetupUnits);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnShowSetupSnapshot += new ShowSetupSnapshot(m_scopePresentation.ScopeBusiness_OnShowSetupSnapshot);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnShowSetupIgnition += new ShowSetupIgnition(m_scopePresentation.ScopeBusiness_OnShowSetupIgnition);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnShowAbout += new ShowAbout(m_scopePresentation.ScopeBusiness_OnShowAbout);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnCleanupWaveForm += new CleanupWaveForm(m_scopePresentation.ScopeBusiness_OnCleanupWaveForm);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnManualThresholdData += new ManualThresholdData(m_scopePresentation.ScopeBusiness_OnManualThresholdData);
                }
            }

            // Subscribe to scope settings changed
            if (m_scopeHardware != null)
            {
                // The activation event is raised from ModuleActivated. Hardware and presentation
                // are subscribed here and removed in Close.
                OnActivationStatusChange += new ModuleActivationStatusChange(m_scopeHardware.ScopeController_OnActivationStatusChange);
            }

            if (m_scopePresentation != null)
            {
                OnActivationStatusChange += new ModuleActivationStatusChange(m_scopePresentation.ScopeController_OnActivationStatusChange);
            }

            // Get the PowerManager service 
            powerManager = Dortatro.Scope.Common.Library.ServiceBroker.GetService(typeof(IPowerManager)) as IPowerManager;

            // See if the Power Manager is valid
            if (null != powerManager)
            {
                // Subscribe to the Suspend Initiated Event Handler
                powerManager.SuspendInitiated += new EventHandler(OnHostSuspending);

                // Subscribe to the Resume Initiated Event Handler
                powerManager.ResumeInitiated += new EventHandler(OnHostResuming);
            }
        }
        #endregion
        #region Peripheral Communication handlers

        /// <summary>
        /// Passes the communication state to the business layer, then enables or disables standby.
        /// Any state other than Connected counts as not connected and re-enables the sleep timer.
        /// </summary>
        private void OnPeripheralCommStateChanged(object sender, PeripheralCommunicationEventArgs2 e)
        {
            if (m_scopeBusiness != null)
            {
                m_scopeBusiness.ScopeHardware_PeripheralCommState(sender, e);
            }

            if (e.PeripheralCommState == PeripheralCommunicationState.Connected)
            {
                // We're connected to the vehicle so disable the windows mobile sleep timer                   
                DisableIdleTimer();
            }
            else
            {
                // We're not connected to the vehicle so ensure the windows mobile sleep timer is
                // enabled                  
                EnableIdleTimer();
            }
        }

        /// Disable the Idle Timer (standby) if we're connected to cable, except on Windows XP
        private void DisableIdleTimer()
        {
            // Ensure we have a valid INTUIT2 Power Manager
            if (!idleTimerDisabled && null != powerManager && !IsWindowsXP())
            {

                // Stop the Windows Mobile standby timer.
                idleTimerDisabled = powerManager.DisableSleepTimer();

                // On failure the flag stays false, so the next Connected notification tries again.
                if (idleTimerDisabled)
                {
                    Logging.Information("[Scope Vehicle Communication] Disable sleep timer called.");
                }
                else
                {
                    Logging.Error("[Scope Vehicle Communication] Unable to disable sleep timer.");
                }
            }
        }

        /// Checks only the major OS version; used so that Windows XP is not affected by the sleep timer handling.
        private bool IsWindowsXP()
        {
            bool isXP = false;
            if (System.Environment.OSVersion.Version.Major == 5)
            {
                isXP = true;
            }
            return isXP;
        }


        /// Enable the Idle Timer (standby) if the functionality was disabled by the Intuit2 App.
        private void EnableIdleTimer()
        {
            // Ensure we have a valid INTUIT2 Power Manager and we previously disabled the idle timer
            if (idleTimerDisabled && null != powerManager)
            {
                // Set the state
                idleTimerDisabled = false;

                // Enable the timer
                powerManager.EnableSleepTimer();

                Logging.Information("[Scope Vehicle Communication] Enable sleep timer called");
            }
        }
        #endregion

        #region Public Properties
        // Property to return the reference to the control which
        // presentation layer returns
        public Control Control
        {
            // Returns null once Close has released the presentation layer, or when no presentation
            // layer was created.
            get
            {
                if (m_scopePresentation != null)
                {
                    return m_scopePresentation.Control;
                }
                return null;
            }
        }
        // Property to return reference to the Scope Presentation interface
        public IScopePresentation ScopePresentation
        {
            get
            {
                return m_scopePresentation;
            }
        }
        // Property to return reference to the Scope Business interface
        public IScopeBusinessViewer ScopeBusinessViewer
        {
            get
            {
                return m_scopeBusiness;
            }
        }
        // Property to return reference to the Scope Business interface
        public IScopeBusinessFileCommands ScopeBusinessFileCommands
        {
            get
            {
                return m_scopeBusiness;
            }
        }
        // Property to return reference to the MainMenu 
        public MenuStrip Menu
        {
            get
            {
                // Reads straight from the business layer without a null check.
                return m_scopeBusiness.Menu;
            }
        }
        /// <summary>
        /// Method to return reference to the IPeripheralReprogramming interface
        /// </summary>
        public IPeripheralReprogramming5 PeripheralReprogramming
        {
            get
            {
                return m_peripheralReprogramming;
            }
        }

        /// <summary>
        /// Method to return reference to the IPeripheralCommunication interface
        /// </summary>
        public IPeripheralCommunication2 PeripheralCommunication
        {
            get
            {
                return m_peripheralCommunication;
            }
        }

        /// <summary>
        /// Breadcrumb trail manger, used for the navigation path that is displayed at the top of the device (mobile should have access to it).
        /// </summary>
        public BreadcrumbTrailManager BreadcrumbTrailManager
        {
            // Write-only; the value is passed straight to the presentation layer.
            set
            {
                m_scopePresentation.BreadcrumbTrailManager = value;
            }
        }

        
        #endregion


        #region Event handlers

        #region Power/hardware status change events
        /// Invoked when the system is being resumed and the hardware state has been initialized.
        private void OnHostResuming(object sender, EventArgs e)
        {
            Logging.Debug("Enter HandlePowerMode on resume");

            // Notify the Scope Business
            if (m_scopeBusiness != null)
            {
                m_scopeBusiness.HandlePowerMode(Microsoft.Win32.PowerModes.Resume);
            }

            // Notify the Scope Presentation
            if (m_scopePresentation != null)
            {
                m_scopePresentation.HandlePowerMode(Microsoft.Win32.PowerModes.Resume);
            }

            Logging.Debug("Exit HandlePowerMode on resume");
        }

        /// Invoked when the system is being suspended.
        /// All threads should cease execution before returning from this method.
        private void OnHostSuspending(object sender, EventArgs e)
        {
            Logging.Debug("Enter HandlePowerMode on suspend");

            // Notify the Scope Business
            if (m_scopeBusiness != null)
            {
                m_scopeBusiness.HandlePowerMode(Microsoft.Win32.PowerModes.Suspend);
            }

            // Notify the Scope Presentation
            if (m_scopePresentation != null)
            {
                m_scopePresentation.HandlePowerMode(Microsoft.Win32.PowerModes.Suspend);
            }

            Logging.Debug("Exit HandlePowerMode on suspend");
        }
        #endregion

        #region Peripheral Manager event handlers
        /// <summary>
        /// Subscriber for new arrival device events
        /// </summary>
        /// <param name="sender">Object, typically the Scope module object.</param>
        /// <param name="connectionEventArgs">Event args containing the device that's just arrived.</param>
        protected void PeripheralManager_NewDeviceArrived(object sender, ConnectionNotificationEventArgs2 connectionEventArgs)
        {
            // We only care about USB mobile hardware.
            // Ignore VCI since the CAN/K line protocols are managed 
            // via the VCI communication classes
            if (connectionEventArgs.Device.PeripheralCategory == PeripheralCategory.Hardware)
            {
                // Ensure Presentation is valid
                if (m_scopePresentation != null)
                {
                    // If cross thread call (invokeRequired) stuff this on the owning thread.
                    // This is so we don't get nasty cross thread exceptions on scope closure.
                    if (m_scopePresentation.Control.InvokeRequired)
                    {
                        // Invoke blocks until the same handler has run again on the control's
                        // owning thread. This call then returns so the work is not done twice.
                        m_scopePresentation.Control.Invoke(new EventHandler<ConnectionNotificationEventArgs2>(PeripheralManager_NewDeviceArrived), new object[] { sender, connectionEventArgs });
                        return;
                    }

                    // Ensure Hardware Switcher is valid
                    if (m_scopeHardwareSwitcher != null)
                    {
                        // Whether we're in the right device category or not 
                        bool bScopeDevice = false;

                        // Map the IDortatro device to NOTS mobile device
                        ScopeHardwareType scopeHardware = ScopeHardwareType.ScopeHardwareType_Unknown;
                        // This device-to-hardware mapping is repeated in
                        // PeripheralManager_DeviceRemoved and ModuleActivated, so all three must
                        // change together.
                        switch (connectionEventArgs.Device.DeviceType)
                        {
                            // If OBDELIA CAN, then go for OBDELIA (V2)
                            case PeripheralDeviceType.PD_SCAN_USB_HS2:
                                scopeHardware = ScopeHardwareType.ScopeHardwareType_OBDELIA_M2;
                                bScopeDevice = true;
                                break;

                            // If OBDELIA KLINE, then go for OBDELIA (V1)
                            case PeripheralDeviceType.PD_SCAN_USB_i:
                                scopeHardware = ScopeHardwareType.ScopeHardwareType_LSPI;
                                bScopeDevice = true;
                                break;

                            case PeripheralDeviceType.PD_SCAN_TOUCH:
                                scopeHardware = ScopeHardwareType.ScopeHardwareType_M4;
                                bScopeDevice = true;
                                break;

                            case PeripheralDeviceType.PD_SCAN_PLUS2:
                                scopeHardware = ScopeHardwareType.ScopeHardwareType_M5;
                                bScopeDevice = true;
                                break;

                            default:
                                bScopeDevice = false;  // This is the wrong device type. Ignore it.
                                break;
                        }

                        // We are sure we have the right device.
                        if (bScopeDevice == true)
                        {
                            // Setting DeviceArrived before switching makes SwitchHardwareLayer
                            // skip the stop and close steps, so an arrival never tears down the
                            // current session.
                            m_deviceStatus = DeviceStatus.DeviceArrived;

                            // Switch hardware layer, which should update the 
                            // UserInterface via any event regs set up already.
                            SwitchHardwareLayer(scopeHardware, connectionEventArgs.Device.DeviceName);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  Subscriber for device removal events
        /// </summary>
        /// <param name="sender">Object, typically the Scope module object.</param>
        /// <param name="connectionEventArgs">Event args containing the device that's just been removed.</param>
        protected void PeripheralManager_DeviceRemoved(object sender, ConnectionNotificationEventArgs2 connectionEventArgs)
        {
            // We only care about USB mobile hardware.
            // Ignore VCI since the CAN/K line protocols are managed 
            // via the VCI communication classes
            if (connectionEventArgs.Device.PeripheralCategory == PeripheralCategory.Hardware)
            {
                // Ensure Presentation is valid
                if (m_scopePresentation != null)
                {
                    // We've been invoked from a thread context other than the owning thread.
                    // Stuff this on the right thread.
                    if (m_scopePresentation.Control.InvokeRequired)
                    {
                        // Marshals onto the owning thread synchronously, then returns, as in the
                        // arrival handler.
                        m_scopePresentation.Control.Invoke(new EventHandler<ConnectionNotificationEventArgs2>(PeripheralManager_DeviceRemoved), new object[] { sender, connectionEventArgs });
                        return;
                    }

                    // Ensure Hardware Switcher is valid
                    if (m_scopeHardwareSwitcher != null)
                    {
                        // Map the IDortatro device to NOTS mobile device
                        ScopeHardwareType scopeHardware = ScopeHardwareType.ScopeHardwareType_Unknown;

                        // Whether it's a statuss change on the device we need to know about
                        bool bForceHardwareRemoval = false;
                        string scopeDeviceName = connectionEventArgs.Device.DeviceName;

                        // Let's make sure the sender is what we really want
                        if (sender is IPeripheralManagerService2)
                        {
                            // Get the new device before we switch the hardware layer (which will invoke an OpenDevice - if appropriate)
                            IPeripheralDevice deviceNew = ((IPeripheralManagerService2)sender).GetPeripheralDevice(PeripheralCategory.Hardware);
                            // With no device left, removal is forced and the name is emptied, so
                            // the hardware layer falls back to Unknown.
                            if (null == deviceNew)
                            {
                                // The device was uninstalled/disconnected
                                bForceHardwareRemoval = true;
                                scopeHardware = ScopeHardwareType.ScopeHardwareType_Unknown;
                                scopeDeviceName = String.Empty;
                            }
                            else
                            {
                                // There's still a valid scope device connected, so get the type of it
                                scopeDeviceName = deviceNew.DeviceName;
                                switch (deviceNew.DeviceType)
                                {
                                    // If OBDELIA CAN, then go for OBDELIA (V2)
                                    case PeripheralDeviceType.PD_SCAN_USB_HS2:
                                        scopeHardware = ScopeHardwareType.ScopeHardwareType_OBDELIA_M2;
                                        break;

                                    // If OBDELIA KLINE, then go for OBDELIA (V1)
                                    case PeripheralDeviceType.PD_SCAN_USB_i:
                                        scopeHardware = ScopeHardwareType.ScopeHardwareType_LSPI;
                                        break;

                                    case PeripheralDeviceType.PD_SCAN_TOUCH:
                                        scopeHardware = ScopeHardwareType.ScopeHardwareType_M4;
                                        break;

                                    case PeripheralDeviceType.PD_SCAN_PLUS2:
                                        scopeHardware = ScopeHardwareType.ScopeHardwareType_M5;
                                        break;

                                    default:
                                        scopeHardware = ScopeHardwareType.ScopeHardwareType_Unknown;  // This is the wrong device type. Ignore it.
                                        break;
                                }
                            }
                        }

                        // Any status other than DeviceArrived makes SwitchHardwareLayer stop the
                        // business layer and close open hardware first.
                        m_deviceStatus = DeviceStatus.DeviceRemoved;

                        // Switch hardware layer, which should update the 
                        // UserInterface via any event regs set up already.
                        SwitchHardwareLayer(scopeHardware, scopeDeviceName, bForceHardwareRemoval);
                    }
                }
            }
        }
        #endregion
        #endregion
        #region Public methods
        public void SetContextKey(int contextKey)
        {
            // Passes the key straight to the presentation layer without a null check.
            m_scopePresentation.CommandBarContextKey = contextKey;
        }

        public void Initialize()
        {
            if (m_scopeBusiness != null)
            {
                m_scopeBusiness.Initialize();
            }

        }
        /// <summary>
        /// Unsubscribes power and plug events first, so no suspend or device event reaches layers
        /// that are being stopped. The business layer is stopped and closed before its event links
        /// are removed. Presentation is closed and released last, after which Control returns null.
        /// </summary>
        public void Close()
        {
            // Get the PowerManager service 
            IPowerManager powerManager = Dortatro.Scope.Common.Library.ServiceBroker.GetService(typeof(IPowerManager)) as IPowerManager;

            // See if the Power Manager is valid
            if (null != powerManager)
            {
                // UnSubscribe to the Suspend Initiated Event Handler
                powerManager.SuspendInitiated -= new EventHandler(OnHostSuspending);

                // UnSubscribe to the Resume Initiated Event Handler
                powerManager.ResumeInitiated -= new EventHandler(OnHostResuming);
            }

            if (m_peripheralManager != null)
            {
                m_peripheralManager.DeviceRemoved -= new EventHandler<ConnectionNotificationEventArgs2>(PeripheralManager_DeviceRemoved);
                m_peripheralManager.NewDeviceArrived -= new EventHandler<ConnectionNotificationEventArgs2>(PeripheralManager_NewDeviceArrived);
            }

            if (m_scopePresentation != null)
            {
                // Set before the business layer stops, so presentation code can see the shutdown
                // while the remaining teardown runs.
                m_scopePresentation.IsScopeClosing = true;

                // clear the buttton  on the upper bar
                m_scopePresentation.ClearScopeCommandbarButton();
            }
            // disable timers and threads.
            if (m_scopeBusiness != null)
            {
                // Stop runs before Close, matching the stop that SwitchHardwareLayer does ahead of
                // closing hardware.
                m_scopeBusiness.Stop();
                m_scopeBusiness.Close();
            }

            // Unsubscribe to Hardware switcher
            if (m_scopeHardwareSwitcher != null)
            {
                if (m_scopeBusiness != null)
                {
                    m_scopeHardwareSwitcher.OnHardwareLayerChanged -= new HardwareLayerChanged(m_scopeBusiness.ScopeHardwareSwitcher_OnHardwareLayerChanged);
                }

                if (m_scopePresentation != null)
                {
                    m_scopeHardwareSwitcher.OnHardwareLayerChanged -= new HardwareLayerChanged(m_scopePresentation.ScopeHardwareSwitcher_OnHardwareLayerChanged);
                }

                if (m_presetPresentation != null)
                {
                    m_scopeHardwareSwitcher.OnHardwareLayerChanged -= new HardwareLayerChanged(m_presetPresentation.ScopeHardwareSwitcher_OnHardwareLayerChanged);
                }
            }

            // Business and Presentation Layer Registrations
            if (m_scopeHardware != null)
            {
                // Unsubscribe to update values
                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnUpdateWaveformValues -= new UpdateWaveformValues(m_scopeBusiness.ScopeHardware_OnWaveformDataUpdate);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnUpdateDigitalValues -= new UpdateDigitalValues(m_scopeBusiness.ScopeHardware_OnDigitalDataUpdate);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnUpdateRpmValues -= new UpdateRpmValues(m_scopeBusiness.ScopeHardware_OnRpmDataUpdate);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnUpdateIgnitionDigitalValues -= new UpdateIgnitionDigitalValues(m_scopeBusiness.ScopeHardware_OnIgnitionDigitalDataUpdate);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnUpdateBufferValues -= new UpdateBufferValues(m_scopeBusiness.ScopeHardware_OnUpdateBufferValues);
                }

                // Unsubscribe to Hardware Status
                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnOpenHardware -= new OpenHardware(m_scopeBusiness.ScopeHardware_OnOpenHardware);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnCloseHardware -= new CloseHardware(m_scopeBusiness.ScopeHardware_OnCloseHardware);
                }

                // Unsubscribe to Record
                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnStartRecording -= new StartRecording(m_scopeBusiness.ScopeHardware_OnStartRecording);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnStopRecording -= new StopRecording(m_scopeBusiness.ScopeHardware_OnStopRecording);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnStartPlaying -= new StartPlaying(m_scopeBusiness.ScopeHardware_OnStartPlaying);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnStopPlaying -= new StopPlaying(m_scopeBusiness.ScopeHardware_OnStopPlaying);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnStartManualSnapshot -= new StartManualSnapshot(m_scopeBusiness.ScopeHardware_OnStartManualSnapshot);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnEndManualSnapshot -= new EndManualSnapshot(m_scopeBusiness.ScopeHardware_OnEndManualSnapshot);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnAbortManualSnapshot -= new AbortManualSnapshot(m_scopeBusiness.ScopeHardware_OnAbortManualSnapshot);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnManualThresholdData -= new ManualThresholdData(m_scopeBusiness.ScopeHardware_OnManualThresholdData);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeHardware.OnProbeCalibrationUpdate -= new ProbeCalibrationUpdate(m_scopeBusiness.ScopeHardware_OnProbeCalibrationUpdate);
                }

                // Unsubscribe to Record
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnSaveConfiguration -= new SaveConfiguration(m_scopePresentation.ScopeBusiness_OnSaveConfiguration);
                }

                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnSaveSingleFrame -= new SaveSingleFrame(m_scopePresentation.ScopeBusiness_OnSaveSingleFrame);
                }

                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnSaveAllFrames -= new SaveAllFrames(m_scopePresentation.ScopeBusiness_OnSaveAllFrames);
                }

                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnSaveSnapshot -= new SaveSnapshot(m_scopePresentation.ScopeBusiness_OnSaveSnapshot);
                }

                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnPrint -= new Print(m_scopePresentation.ScopeBusiness_OnPrint);
                }

                // External Setup Business Layer Methods
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnShowSetupUnits -= new ShowSetupUnits(m_scopePresentation.ScopeBusiness_OnShowSetupUnits);
                }

                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnShowSetupSnapshot -= new ShowSetupSnapshot(m_scopePresentation.ScopeBusiness_OnShowSetupSnapshot);
                }

                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnShowSetupIgnition -= new ShowSetupIgnition(m_scopePresentation.ScopeBusiness_OnShowSetupIgnition);
                }

                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnShowAbout -= new ShowAbout(m_scopePresentation.ScopeBusiness_OnShowAbout);
                }
            }

            // Unsubscribe to peripheral status
            if (m_peripheralCommunication != null && m_scopeBusiness != null)
            {
                m_peripheralCommunication.PeripheralCommState -= new EventHandler<PeripheralCommunicationEventArgs2>(OnPeripheralCommStateChanged);
            }

            // Data Layer Registrations
            if (m_scopeData != null)
            {
                // Unsubscribe to update values
                if (m_scopeBusiness != null)
                {
                    m_scopeData.OnUpdateBufferValues -= new UpdateBufferValues(m_scopeBusiness.ScopeData_OnUpdateBufferValues);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeData.OnStartPlaying -= new StartPlaying(m_scopeBusiness.ScopeData_OnStartPlaying);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeData.OnStopPlaying -= new StopPlaying(m_scopeBusiness.ScopeData_OnStopPlaying);
                }
            }

            // UnSubscribe to business scope settings changed
            if (m_scopeBusiness != null)
            {
                if (m_scopeHardware != null)
                {
                    m_scopeBusiness.OnScopeSettingsChangeEvent -= new ScopeSettingsChangeEvent(m_scopeHardware.ScopeBusiness_OnScopeSettingsChangeEvent);
                }

                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnScopeSettingsChangeEvent -= new ScopeSettingsChangeEvent(m_scopePresentation.ScopeBusiness_OnScopeSettingsChangeEvent);
                }
                if (m_scopeData != null)
                {
                    m_scopeBusiness.OnScopeSettingsChangeEvent -= new ScopeSettingsChangeEvent(m_scopeData.ScopeBusiness_OnScopeSettingsChangeEvent);
                }

                if (m_scopeBusiness != null)
                {
                    m_scopeBusiness.OnScopeSettingsChangeEvent -= new ScopeSettingsChangeEvent(m_scopeBusiness.ScopeBusiness_OnScopeSettingsChangeEvent);
                }
            }

            // Unsubscribe to business data update
            if (m_scopeBusiness != null)
            {
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnBusinessWaveformDataUpdate -= new BusinessDataUpdate(m_scopePresentation.ScopeBusiness_OnBusinessWaveformDataUpdate);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnBusinessDigitalDataUpdate -= new BusinessDigitalDataUpdate(m_scopePresentation.ScopeBusiness_OnBusinessDigitalDataUpdate);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnBusinessRpmDataUpdate -= new BusinessRpmDataUpdate(m_scopePresentation.ScopeBusiness_OnBusinessRpmDataUpdate);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnBusinessIgnitionDigitalDataUpdate -= new BusinessIgnitionDigitalDataUpdate(m_scopePresentation.ScopeBusiness_OnBusinessIgnitionDigitalDataUpdate);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnLoadSettingsEvent -= new LoadSettingsEvent(m_scopePresentation.ScopeBusiness_OnLoadSettingsEvent);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnPlaybackStatusUpdate -= new PlaybackStatusUpdate(m_scopePresentation.ScopeBusiness_OnPlaybackSatusUpdate);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnAboutBoxDataComplete -= new AboutBoxDataComplete(m_scopePresentation.ScopeBusiness_OnAboutBoxDataComplete);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnUpdateBufferValues -= new UpdateBufferValues(m_scopePresentation.ScopeBusiness_OnUpdateBufferValues);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnCleanupWaveForm -= new CleanupWaveForm(m_scopePresentation.ScopeBusiness_OnCleanupWaveForm);
                }
                if (m_scopePresentation != null)
                {
                    m_scopeBusiness.OnManualThresholdData -= new ManualThresholdData(m_scopePresentation.ScopeBusiness_OnManualThresholdData);
                }
            }

            // Unsubscribe to modeless zoom form
            if (m_scopePresentation != null)
            {
                // The zoom form is detached before the presentation layer is closed and released
                // below.
                m_scopePresentation.RemoveModelessZoomForm();
            }

            // Unsubscribe to scope settings changed
            if (m_scopeHardware != null)
            {
                OnActivationStatusChange -= new ModuleActivationStatusChange(m_scopeHardware.ScopeController_OnActivationStatusChange);
            }

            if (m_scopePresentation != null)
            {
                OnActivationStatusChange -= new ModuleActivationStatusChange(m_scopePresentation.ScopeController_OnActivationStatusChange);
            }

            // close the modeless forms
            if (m_scopePresentation != null)
            {
                m_scopePresentation.Close();
                // Clearing the reference makes later Control access return null and makes the null
                // checks skip the presentation layer.
                m_scopePresentation = null;
            }
        }

        /// <summary>
        /// Returns true when there is no business layer, so a missing business layer is reported as
        /// success. Otherwise it returns the business layer's result.
        /// </summary>
        public bool OpenFile(string fileName)
        {
            // Are we already playing?
            bool bOpenedFile = true;
            if (m_scopeBusiness != null)
            {
                // No, load the file
                bool bIsPlaying = false;
                // The file is always opened as not already playing.
                bOpenedFile = m_scopeBusiness.OpenFiles(fileName, bIsPlaying);
            }
            return bOpenedFile;
        }

        /// <summary>
        /// On activation with hardware present, an Unknown hardware type triggers a lookup of the
        /// current device, because an earlier arrival may have been missed. A known type is copied
        /// to the preset presentation instead. The activation event is raised in every case.
        /// </summary>
        public void ModuleActivated(bool isActivated)
        {
            // if activated, check device type.,
            if (isActivated && m_scopeHardware != null)
            {
                if (m_scopeHardware.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_Unknown)
                {

                    // hardware was not open we may not be informed by peripheral manger.

                    // but we may have peripheral manager information.
                    // we're using the peripheral manager persistently..            
                    object objPM = ServiceBroker.GetService(typeof(IPeripheralManagerService2));
                    if (objPM != null)
                    {
                        IPeripheralManagerService2 peripheralManager = (IPeripheralManagerService2)objPM;
                        // if nothing is connected we will uknown and it will keep trying acquire it
                        ScopeHardwareType scopeHardware = ScopeHardwareType.ScopeHardwareType_Unknown;
                        string scopeDeviceName = string.Empty;
                        // If no device is found, or its type is not mapped, the switch is still
                        // attempted with Unknown and an empty name. Each later activation then
                        // tries again.
                        IPeripheralDevice deviceNew = peripheralManager.GetPeripheralDevice(PeripheralCategory.Hardware);
                        if (deviceNew != null)
                        {
                            scopeDeviceName = deviceNew.DeviceName;
                            switch (deviceNew.DeviceType)
                            {
                                // If OBDELIA CAN, then go for OBDELIA (V2)
                                case PeripheralDeviceType.PD_SCAN_USB_HS2:
                                    scopeHardware = ScopeHardwareType.ScopeHardwareType_OBDELIA_M2;
                                    break;

                                // If OBDELIA KLINE, then go for OBDELIA (V1)
                                case PeripheralDeviceType.PD_SCAN_USB_i:
                                    scopeHardware = ScopeHardwareType.ScopeHardwareType_LSPI;
                                    break;

                                case PeripheralDeviceType.PD_SCAN_TOUCH:
                                    scopeHardware = ScopeHardwareType.ScopeHardwareType_M4;
                                    break;

                                case PeripheralDeviceType.PD_SCAN_PLUS2:
                                    scopeHardware = ScopeHardwareType.ScopeHardwareType_M5;
                                    break;

                                default:
                                    scopeHardware = ScopeHardwareType.ScopeHardwareType_Unknown;  // This is the wrong device type. Ignore it.
                                    break;
                            }
                        }
                        // DeviceInitiated is not DeviceArrived, so SwitchHardwareLayer stops the
                        // business layer and closes any open hardware before switching.
                        m_deviceStatus = DeviceStatus.DeviceInitiated;
                        // Switch hardware layer, which should update the 
                        // UserInterface via any event regs set up already.
                        SwitchHardwareLayer(scopeHardware, scopeDeviceName);

                    }
                }
                else
                {
                    // scope hardware is being switched in activating module, which will change the hardware type.
                    if (m_presetPresentation != null)
                    {
                        m_presetPresentation.ScopeHardwareType = m_scopeHardware.ScopeHardwareType;
                    }
                }
            }

            // Following is to support the Module Interface Compliance, when supporting the NOTS framework 1.2, 
            if (OnActivationStatusChange != null)
            {
                // Raised for both activation and deactivation. Hardware and presentation are the
                // only subscribers wired by this class.
                OnActivationStatusChange(isActivated);
            }
        }

        /// <summary>
        /// For any status other than DeviceArrived, it stops the business layer and closes open
        /// hardware. It then switches only if the hardware is closed. On an arrival while hardware
        /// is still open, nothing is switched.
        /// </summary>
        protected void SwitchHardwareLayer(ScopeHardwareType scopeHardwareType, string scopeDeviceName, bool bForceRemoval = false)
        {
            // Ensure Hardware Switcher is valid
            if (m_scopeHardwareSwitcher != null)
            {
                if (m_deviceStatus != DeviceStatus.DeviceArrived)
                {
                    // Stop any business functions when we're cleaning up from a device removal
                    // or closing from scope controller
                    if (m_scopeBusiness != null)
                    {
                        m_scopeBusiness.Stop();
                    }

                    // always close the active device downlevel regardless...
                    if (m_scopeHardware != null && m_scopeHardware.IsOpen() == true)
                    {
                        // bForceRemoval is true only when removal left no hardware device at all.
                        m_scopeHardware.Close(m_instanceType, bForceRemoval);
                    }
                }
                // The switch is skipped whenever the hardware is still open, including after a
                // close that left it open.
                if (m_scopeHardware != null && m_scopeHardware.IsOpen() == false)
                {
                    m_scopeHardwareSwitcher.SwitchHardwareLayer(scopeHardwareType, scopeDeviceName);
                }
            }
        }
        #endregion

        /// <summary>
        /// Raised by ModuleActivated with the activation flag. Subscriptions are added in the
        /// constructor and removed in Close.
        /// </summary>
        public event ModuleActivationStatusChange OnActivationStatusChange;

    }
}
