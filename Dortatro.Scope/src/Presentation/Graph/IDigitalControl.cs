using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Interfaces;
using DortaTro.Interfaces.PeripheralManager;

namespace Dortatro.Scope.Presentation.Graph
{
    /// <summary>
    /// The digital meter view that replaces the graphs for meter presets.
    /// </summary>
    public interface IDigitalControl
    {
        Control Control { get; }
        IScopeBusinessSettingsCommands SettingsCommands { set; }
        IScopePresentationPlaybackCommands PlaybackCommands { set; }
        ScopeSettings ScopeSettings { set; }
        ColorSettings ColorSettings { set; }
        DigitalValue DigitalUpdate { set; }
        /// <summary>
        /// This uses DigitalBorder, not the DigitalBorderIS flags taken by the ignition view.
        /// </summary>
        DigitalBorder DigitalBorder { set; }
        bool InvertColors { get; set; }
        ScopeHardwareType HardwareType { set; }
        /// <summary>
        /// Despite the name, this is a method the owner calls to pass in the restriction state.
        /// </summary>
        void IsViewerRestricted(ScopeInstanceType instanceType, bool isViewerRestricted);
        void IsHardwareFound(bool isHardwareFound);
        void PeripheralCommState(PeripheralCommunicationState commState);
    }
}
