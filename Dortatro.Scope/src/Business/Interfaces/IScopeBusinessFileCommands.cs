/*
 * Declares the business layer's file operations: open, save with a description, read a header, and
 * read vehicle information. Each save operation has a matching completion event.
 */
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business.Interfaces
{
    public interface IScopeBusinessFileCommands
    {
        ConfigurationSettings ConfigurationSettings { get; }

        /// <summary>
        /// Returns a bool result and also has a completion event, OnOpenConfigurationComplete.
        /// </summary>
        bool OpenFiles(string filename, bool isFactoryMenuPreset);

        void SaveConfiguration(string filename, string description);
        void SaveSingleFrame(string filename, string description);
        void SaveAllFrames(string filename, string description);
        void SaveSnapshot(string filename, string description);

        string ReadHeader(string filename);
        /// <summary>
        /// Returns the three vehicle values through out parameters, so every implementation must
        /// assign all three before it returns.
        /// </summary>
        void GetVehicleInfo(out string year, out string make, out string model);
        event OpenConfigurationComplete OnOpenConfigurationComplete;
        event SaveConfigurationComplete OnSaveConfigurationComplete;
        event SaveSingleFrameComplete OnSaveSingleFrameComplete;
        event SaveAllFramesComplete OnSaveAllFramesComplete;
        event SaveSnapshotComplete OnSaveSnapshotComplete;
    }
}
