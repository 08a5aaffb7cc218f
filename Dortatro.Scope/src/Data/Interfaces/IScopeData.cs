using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Data.Interfaces
{
    /// <summary>
    /// The data layer: file reading and writing, and playback of the data read.
    /// </summary>
    public interface IScopeData : IScopeDataPlayback, IScopeDataWriteFile, IScopeDataReadFile
    {
        ScopeInstanceType ScopeInstanceType { set; }
        /// <summary>
        /// The source the writers take waveforms from; null means the data layer itself.
        /// </summary>
        IScopeDataPlayback ScopeDataPlayback { set; }
        void ScopeBusiness_OnScopeSettingsChangeEvent(object scopeBusiness, ScopeSettingsChangeEventArgs eventArgs);
    }
}
