using System;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Data.Interfaces
{
    /// <summary>
    /// How GetWaveforms reads: Default gives the frame at the current position, Bulk is used when
    /// a file writer walks the whole buffer.
    /// </summary>
    public enum GetWaveformReadType
    {
        GetWaveformReadType_Default,
        GetWaveformReadType_Bulk
    }

    public delegate void UpdateBufferValues(object sender, UpdateBufferValuesEventArgs eventArgs);
    public delegate void StartPlaying(object sender, EventArgs eventArgs);
    public delegate void StopPlaying(object sender, EventArgs eventArgs);

    /// <summary>
    /// A source of recorded waveforms that can be positioned and played: stored file data
    /// (ScopeData) or the buffer of a hardware layer.
    /// </summary>
    public interface IScopeDataPlayback
    {
        BufferPosition BufferPosition { get; set; }
        BufferPosition FrameSize { get; set; }
        BufferPosition BufferSize { get; }
        ScopeHardwareType ScopeHardwareType { get; }
        WaveformBufferList WaveformBufferList { set; }
        WaveformList GetWaveforms(GetWaveformReadType readType);
        void StartPlaying();
        void StopPlaying();
        event StartPlaying OnStartPlaying;
        event StopPlaying OnStopPlaying;
        event UpdateBufferValues OnUpdateBufferValues;
    }
}
