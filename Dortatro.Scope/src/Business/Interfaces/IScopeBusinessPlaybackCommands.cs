/*
 * Declares recording, playback, manual snapshot and zoom commands, read-only buffer and frame
 * sizes with the current position, and requests for fresh waveform, digital, RPM, ignition and
 * buffer updates.
 */
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business.Interfaces
{
    public interface IScopeBusinessPlaybackCommands
    {
        void StartRecording();
        void StopRecording();
        void StartPlaying();
        void StopPlaying();
        void StartManualSnapshot();
        void AbortManualSnapshot();
        BufferPosition BufferSize { get; }
        BufferPosition FrameSize { get; }
        BufferPosition CurrentBufferPosition { get; }
        void RequestWaveform(BufferPosition bufferPosition);
        void RequestZoomWaveform(BufferPosition zoomBufferPosition);
        void RequestWaveformUpdate();
        void RequestDigitalUpdate();
        void RequestRpmUpdate();
        void RequestIgnitionUpdate();
        void RequestBufferUpdate();
        /// <summary>
        /// Takes the zoom level and, separately, the buffer position it applies to.
        /// </summary>
        void Zoom(ZoomFactor zoomFactor, BufferPosition bufferPosition);
        event SaveSnapshot OnSaveSnapshot;
    }
}
