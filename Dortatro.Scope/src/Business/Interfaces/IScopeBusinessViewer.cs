using System.Collections.Generic;

namespace Dortatro.Scope.Business.Interfaces
{
    /// <summary>
    /// What the preset page and the component-test viewer need: load settings, then start and stop
    /// the scope.
    /// </summary>
    public interface IScopeBusinessViewer
    {
        /// <summary>
        /// Component-test meter settings as key/value pairs, e.g. "TRACE1PROBE" = "0".
        /// </summary>
        void LoadSettings(Dictionary<string, string> settings);
        /// <summary>
        /// Preset items (file name, ScopeType, probe type, TraceScale, Sweep, TraceEnabled[]); null
        /// keeps the settings already loaded.
        /// </summary>
        void LoadSettings(object[] settings);
        void Start();
        void Stop();
        void CurrentSelectedProbe(string currentSelectedProbe);
    }
}
