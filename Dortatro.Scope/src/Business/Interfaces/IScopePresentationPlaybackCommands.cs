using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Presentation.Interfaces
{
    /// <summary>
    /// Recording, playback, zoom and the update requests that repaints send, as the scope page
    /// passes them on to the business layer.
    /// </summary>
    public interface IScopePresentationPlaybackCommands
    {
        void StartRecording();
        void StopRecording();
        void StartPlaying();
        void StopPlaying();
        void StartManualSnapshot();
        bool IsRecording { get; }
        bool IsPlaying { get; }
        BufferPosition BufferSize { get; }
        BufferPosition FrameSize { get; }
        BufferPosition ZoomFrameSize { get; }
        BufferPosition CurrentBufferPosition { get; }
        BufferPosition ZoomFocusPosition { get; set; }
        void RequestWaveform(BufferPosition bufferPosition);
        void RequestWaveformUpdate();
        void RequestDigitalUpdate();
        void RequestRpmUpdate();
        void RequestBufferUpdate();
        void Zoom(ZoomFactor zoomFactor, BufferPosition zoomFocusPosition);
        void ZoomIn();
        void ZoomOut();
        void EnlargeDetailControl(bool isEnlarged);
        bool IsDetailControlEnlarged();
    }
}
