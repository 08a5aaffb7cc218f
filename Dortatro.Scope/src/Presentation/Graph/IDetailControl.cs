using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Interfaces;

namespace Dortatro.Scope.Presentation.Graph
{
    /// <summary>
    /// The detail panel under the trace windows (per-trace values, cursor data).
    /// </summary>
    public interface IDetailControl
    {
        Control Control { get; }
        /// <summary>
        /// The members that only have a setter are pushed in by the owner and cannot be read back
        /// through this interface.
        /// </summary>
        IScopeBusinessSettingsCommands SettingsCommands { set; }
        IScopePresentationPlaybackCommands PlaybackCommands { set; }
        IScopePresentationCommands ScopePresentationCommands { set; }
        ScopeSettings ScopeSettings { set; }
        ColorSettings ColorSettings { set; }
        WaveformList Waveforms { set; }
        DigitalValue DigitalUpdate { set; }
        /// <summary>
        /// Enlarged is the only member that can be both set and read back.
        /// </summary>
        bool Enlarged { get; set; }
        int DefaultControlHeight { get; }
        int EnlargedControlHeight { get; }
        bool DisplayCursorData { set; }
        bool Triggered { set; }
        ShowUnits ShowTraceScaleDisplayAs { set; }
    }
}
