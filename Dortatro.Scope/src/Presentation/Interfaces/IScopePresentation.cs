using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using DortaTro.Interfaces.DaqDisplay;

namespace Dortatro.Scope.Presentation.Interfaces
{
    /// <summary>
    /// The scope page as the controller sees it: settings, host wiring and the business event handlers.
    /// </summary>
    public interface IScopePresentation
    {
        Size PlotSize { get; }
        ScopeSettings ScopeSettings { set; }
        Control Control { get; }
        IScopeBusiness ScopeBusiness { set; }
        ScopeInstanceType ScopeInstanceType { set; }
        IScopePresentationCommands ScopePresentationCommands { get; }
        /// <summary>
        /// This is the only flag of the page that can be both set and read back.
        /// </summary>
        bool IsScopeClosing { get; set; }
        int CommandBarContextKey { set; }
        BreadcrumbTrailManager BreadcrumbTrailManager { set; }
        string CurrentBreadcrumbTrail { set; }
        void HideTopToolStripPanel();
        void ClearScopeCommandbarButton();
        void RemoveModelessZoomForm();
        /// <summary>
        /// The argument is the power mode type from Microsoft.Win32, the same type that
        /// SystemEvents.PowerModeChanged reports.
        /// </summary>
        void HandlePowerMode(PowerModes mode);
        void Close();
        void MeterStateChanged(MeterState meterState);
        void ScopeController_OnActivationStatusChange(bool isActivated);
        /// <summary>
        /// These handlers have the standard (sender, event args) event shape, so they can be
        /// subscribed to events with that signature.
        /// </summary>
        void ScopeHardwareSwitcher_OnHardwareLayerChanged(object scopeHardwareSwitcher, HardwareLayerChangedEventArgs eventArgs);
        void ScopeBusiness_OnBusinessWaveformDataUpdate(object scopeBusiness, WaveformUpdateEventArgs eventArgs);
        void ScopeBusiness_OnBusinessDigitalDataUpdate(object scopeBusiness, DigitalUpdateEventArgs eventArgs);
        void ScopeBusiness_OnBusinessRpmDataUpdate(object scopeBusiness, RpmUpdateEventArgs eventArgs);
        void ScopeBusiness_OnBusinessIgnitionDigitalDataUpdate(object scopeBusiness, IgnitionDigitalUpdateEventArgs eventArgs);
        void ScopeBusiness_OnLoadSettingsEvent(object scopeBusiness, EventArgs eventArgs);
        void ScopeBusiness_OnScopeSettingsChangeEvent(object scopeBusiness, ScopeSettingsChangeEventArgs eventArgs);
        void ScopeBusiness_OnPlaybackSatusUpdate(object scopeBusiness, PlaybackStatusUpdateEventArgs eventArgs);
        void ScopeBusiness_OnUpdateBufferValues(object sender, UpdateBufferValuesEventArgs eventArgs);
        void ScopeBusiness_OnManualThresholdData(object sender, ManualThresholdEventArgs eventArgs);
        void ScopeBusiness_OnCleanupWaveForm(object sender, EventArgs eventArgs);
        /// <summary>
        /// These handlers take no sender, and apart from the first they take no arguments.
        /// </summary>
        void ScopeBusiness_OnAboutBoxDataComplete(AboutBoxEventArgs eventArgs);
        void ScopeBusiness_OnSaveConfiguration();
        void ScopeBusiness_OnSaveSingleFrame();
        void ScopeBusiness_OnSaveAllFrames();
        void ScopeBusiness_OnSaveSnapshot();
        void ScopeBusiness_OnPrint();
        void ScopeBusiness_OnShowSetupUnits();
        void ScopeBusiness_OnShowSetupSnapshot();
        void ScopeBusiness_OnShowSetupIgnition();
        void ScopeBusiness_OnShowAbout();
    }
}
