using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    /// <summary>
    /// While playing, steps the buffer position on by one view each time a repaint has signalled
    /// ReadyForUpdate, and wraps to the start at the end of the buffer.
    /// </summary>
    internal class PlayUpdateThread: UpdateThread
    {
        IScopeBusinessPlaybackCommands playbackCommands;
        bool isIgnitionSweep;
        ZoomFactor zoomFactor = new ZoomFactor();

        public IScopeBusinessPlaybackCommands PlaybackCommands
        {
            set { playbackCommands = value; }
        }

        /// <summary>
        /// Ignition sweeps count the buffer in frames, so they step by 1; other sweeps step by the
        /// zoomed frame size.
        /// </summary>
        public bool IsIgnitionSweep
        {
            set { isIgnitionSweep = value; }
        }

        public ZoomFactor ZoomFactor
        {
            set { zoomFactor = value; }
        }

        protected override void Update()
        {
            if (playbackCommands != null)
            {
                BufferPosition bufferSize = playbackCommands.BufferSize;
                uint step = isIgnitionSweep ? 1 : zoomFactor.ZoomFrameSize(playbackCommands.FrameSize, bufferSize).Value;
                uint position = playbackCommands.CurrentBufferPosition.Value + step;
                if (position >= bufferSize.Value)
                {
                    position = 0;
                }
                playbackCommands.RequestWaveform(new BufferPosition(position));
            }
        }
    }
}
