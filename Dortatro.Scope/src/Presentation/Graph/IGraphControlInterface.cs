using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Interfaces;
using DortaTro.Interfaces.PeripheralManager;

namespace Dortatro.Scope.Presentation.Graph
{
    /// <summary>
    /// One trace window (plot, direction bar and RPM strip) as FrameControl drives it.
    /// </summary>
    public interface IGraphControlInterface
    {
        /// <summary>
        /// Waveforms, Grid, RpmVisible, DisplaySweepLabels and CursorZOrder can be read back. The
        /// other settable members are write-only.
        /// </summary>
        Control Control { get; }
        IScopeBusinessSettingsCommands SettingsCommands { set; }
        IScopePresentationPlaybackCommands PlaybackCommands { set; }
        IScopePresentationCommands PresentationCommands { set; }
        ScopeSettings ScopeSettings { set; }
        ColorSettings ColorSettings { set; }
        WaveformList Waveforms { get; set; }
        RpmValueList RpmDataUpdate { set; }
        TraceId DisplayOnlyTraceId { set; }
        bool Grid { get; set; }
        bool RpmVisible { get; set; }
        /// <summary>
        /// This is a setter only, so the window cannot report whether the ignition digital view is
        /// shown.
        /// </summary>
        bool DigitalISVisible { set; }
        bool DisplaySweepLabels { get; set; }
        int SweepLabelHeight { get; }
        int NumberOfVerticalDivisions { set; }
        int NumberOfHorizontalDivisions { set; }
        /// <summary>
        /// PlotSize can only be read.
        /// </summary>
        Size PlotSize { get; }
        TraceZOrder TraceZOrder { set; }
        CursorZOrder CursorZOrder { get; set; }
        void IsViewerRestricted(ScopeInstanceType instanceType, bool isViewerRestricted);
        void IsHardwareFound(bool isHardwareFound);
        void PeripheralCommState(PeripheralCommunicationState peripheralCommState);
        /// <summary>
        /// Both of these methods take a drag flag together with a position.
        /// </summary>
        void ZoomLinePosition(bool drag, int position);
        void CursorLinePosition(bool drag, CursorId id, int position);
    }
}
