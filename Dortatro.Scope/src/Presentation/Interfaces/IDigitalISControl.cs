using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Presentation.Interfaces
{
    /// <summary>
    /// The ignition digital (firing kV, spark kV, burn time) view shown instead of the graphs.
    /// </summary>
    public interface IDigitalISControl
    {
        Control Control { get; }
        DigitalBorderIS DigitalBorder { set; }
        IScopeBusinessSettingsCommands SettingsCommands { set; }
        IScopePresentationPlaybackCommands PlaybackCommands { set; }
        ScopeSettings ScopeSettings { set; }
        ColorSettings ColorSettings { set; }
        IgnitionDigitalValueList IgnitionDigitalUpdateList { set; }
    }
}
