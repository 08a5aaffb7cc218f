using System;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Root object of the XML inside a saved scope file: the settings, and for frame files the
    /// waveform data with the frame size and the position in the buffer.
    /// </summary>
    [Serializable]
    public class ConfigurationSettings
    {
        /// <summary>
        /// Everything starts null; a configuration file sets only ScopeSettings.
        /// </summary>
        public ConfigurationSettings()
        {
        }

        /// <summary>
        /// The scope settings.
        /// </summary>
        public ScopeSettings ScopeSettings { get; set; }

        /// <summary>
        /// The recorded waveforms, or null.
        /// </summary>
        public WaveformBufferList WaveformData { get; set; }

        /// <summary>
        /// Number of samples in one frame, or null.
        /// </summary>
        public BufferPosition FrameSize { get; set; }

        /// <summary>
        /// Position in the recorded buffer when the file was saved, or null.
        /// </summary>
        public BufferPosition CurrentBufferPosition { get; set; }
    }
}
