using System;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business.Interfaces
{
    /// <summary>
    /// Business-layer events: settings changes, loaded settings, playback status and waveform
    /// cleanup pass the business object as sender.
    /// </summary>
    public delegate void ScopeSettingsChangeEvent(object scopeBusiness, ScopeSettingsChangeEventArgs eventArgs);
    public delegate void LoadSettingsEvent(object scopeBusiness, EventArgs eventArgs);
    public delegate void PlaybackStatusUpdate(object scopeBusiness, PlaybackStatusUpdateEventArgs eventArgs);
    public delegate void CleanupWaveForm(object sender, EventArgs eventArgs);

    /// <summary>
    /// Menu requests, raised with no arguments when the matching business menu item is clicked.
    /// </summary>
    public delegate void SaveConfiguration();
    public delegate void SaveSingleFrame();
    public delegate void SaveAllFrames();
    public delegate void SaveSnapshot();
    public delegate void Print();
    public delegate void ShowSetupUnits();
    public delegate void ShowSetupSnapshot();
    public delegate void ShowSetupIgnition();
    public delegate void ShowAbout();

    /// <summary>
    /// File commands, raised with no arguments once the file has been read or written.
    /// </summary>
    public delegate void OpenConfigurationComplete();
    public delegate void SaveConfigurationComplete();
    public delegate void SaveSingleFrameComplete();
    public delegate void SaveAllFramesComplete();
    public delegate void SaveSnapshotComplete();
}
