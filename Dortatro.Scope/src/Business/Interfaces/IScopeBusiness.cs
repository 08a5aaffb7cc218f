/*
 * Defines the full contract of the scope business layer by joining the settings, playback, data
 * update, viewer and file command interfaces with lifecycle and power calls. The public handler
 * methods have event-handler signatures, so an owner can attach them directly to hardware,
 * hardware-switcher and data events. The declared events are how the business layer notifies
 * listeners about playback status, saves, printing, setup dialogs, manual thresholds and settings
 * changes.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using Dortatro.Scope.Common.Library;
using System;
using DortaTro.Interfaces.PeripheralManager;


namespace Dortatro.Scope.Business.Interfaces
{
    /// <summary>
    /// An implementation must provide every member of all five base interfaces as well as the
    /// members below.
    /// </summary>
    public interface IScopeBusiness : IScopeBusinessSettingsCommands, IScopeBusinessPlaybackCommands, IScopeBusinessDataUpdate, IScopeBusinessViewer, IScopeBusinessFileCommands
    {
        void Initialize();
        void Close();
        void Activate();
        void Deactivate();
        /// <summary>
        /// PowerModes is the Microsoft.Win32 enumeration with Resume, StatusChange and Suspend, the
        /// same values that SystemEvents.PowerModeChanged reports.
        /// </summary>
        void HandlePowerMode(PowerModes mode);
        void PowerOff();
        /// <summary>
        /// Read-only: callers can get the MenuStrip but cannot replace it through this contract.
        /// </summary>
        MenuStrip Menu { get; }

        /// <summary>
        /// Each handler takes a sender and a specific event-args type, so it can be attached with
        /// += to any event whose delegate uses those same argument types.
        /// </summary>
        void ScopeHardwareSwitcher_OnHardwareLayerChanged(object scopeController, HardwareLayerChangedEventArgs eventArgs);
        void ScopeHardware_OnOpenHardware(object scopeHardware, ScopeInstanceEventArgs eventArgs);
        void ScopeHardware_OnCloseHardware(object scopeHardware, ScopeInstanceEventArgs eventArgs);
        void ScopeHardware_OnStartRecording(object scopeHardware, EventArgs eventArgs);
        void ScopeHardware_OnStopRecording(object scopeHardware, EventArgs eventArgs);
        void ScopeHardware_OnStartPlaying(object scopeHardware, EventArgs eventArgs);
        void ScopeHardware_OnStopPlaying(object scopeHardware, EventArgs eventArgs);

        void ScopeData_OnStartPlaying(object scopeData, EventArgs eventArgs);
        void ScopeData_OnStopPlaying(object scopeData, EventArgs eventArgs);

        void ScopeHardware_OnStartManualSnapshot(object scopeHardware, EventArgs eventArgs);
        void ScopeHardware_OnEndManualSnapshot(object scopeHardware, EventArgs eventArgs);
        void ScopeHardware_OnAbortManualSnapshot(object scopeHardware, EventArgs eventArgs);
        void ScopeHardware_OnManualThresholdData(object sender, ManualThresholdEventArgs eventArgs);
        void ScopeHardware_OnProbeCalibrationUpdate(object scopeHardware, ProbeCalibrationUpdateEventArgs eventArgs);
        /// <summary>
        /// Takes the same ScopeSettingsChangeEventArgs as every delegate in ChangeEventDelegates,
        /// so it fits any of those setting events as well as OnScopeSettingsChangeEvent.
        /// </summary>
        void ScopeBusiness_OnScopeSettingsChangeEvent(object scopeBusiness, ScopeSettingsChangeEventArgs eventArgs);
        void ScopeHardware_PeripheralCommState(object sender, PeripheralCommunicationEventArgs2 eventArgs);

        /// <summary>
        /// Write-only: callers can assign the instance type, but this contract offers no way to
        /// read it back.
        /// </summary>
        ScopeInstanceType ScopeInstanceType { set; }

        /// <summary>
        /// Subscribers attach with += and should detach with -=; otherwise the business object
        /// keeps references to them.
        /// </summary>
        event PlaybackStatusUpdate OnPlaybackStatusUpdate;
        event AboutBoxDataComplete OnAboutBoxDataComplete;
        event SaveConfiguration OnSaveConfiguration;
        event SaveSingleFrame OnSaveSingleFrame;
        event SaveAllFrames OnSaveAllFrames;
        event Print OnPrint;
        event ShowSetupUnits OnShowSetupUnits;
        event ShowSetupSnapshot OnShowSetupSnapshot;
        event ShowSetupIgnition OnShowSetupIgnition;
        event ShowAbout OnShowAbout;
        event CleanupWaveForm OnCleanupWaveForm;
        event ManualThresholdData OnManualThresholdData;
        event ScopeSettingsChangeEvent OnScopeSettingsChangeEvent;
        event LoadSettingsEvent OnLoadSettingsEvent;
    }
}
