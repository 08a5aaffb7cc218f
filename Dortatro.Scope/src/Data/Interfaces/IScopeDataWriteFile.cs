/*
 * Lists the file writers that IScopeData combines with playback and reading; all four take the
 * same file name, vehicle year, make, model, description and settings.
 */
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Data.Interfaces
{
    /// <summary>
    /// Saves settings, or settings and waveforms, with the vehicle header.
    /// </summary>
    public interface IScopeDataWriteFile
    {
        /// <summary>
        /// Unlike the three writers below, this one returns nothing.
        /// </summary>
        void WriteConfigurationData(string filename, string year, string make, string model, string description, ScopeSettings scopeSettings);
        bool WriteSingleFrameData(string filename, string year, string make, string model, string description, ScopeSettings scopeSettings);
        bool WriteAllFramesData(string filename, string year, string make, string model, string description, ScopeSettings scopeSettings);
        bool WriteSnapshotData(string filename, string year, string make, string model, string description, ScopeSettings scopeSettings);
    }
}
