namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Defines the event arguments for a PlaybackStatusUpdateEvent.
    /// </summary>
    public class PlaybackStatusUpdateEventArgs
    {
        /// <summary>
        /// The fields are set only by the constructor and have no setters, so a handler sees a
        /// fixed snapshot of the state at the moment the event was raised.
        /// </summary>
        bool m_canRecord = false;
        bool m_currentlyRecording = false;
        bool m_canPlay = false;
        bool m_currentlyPlaying = false;
        bool m_isViewerRestricted = false;
        bool m_isHardwareFound = false;
        /// <summary>
        /// This Idle default is always overwritten by the constructor. It only matters if a second
        /// constructor is ever added that skips this field.
        /// </summary>
        DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState m_peripheralCommState = 
            DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState.Idle;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="canRecord">This is true if the user can record.</param>
        /// <param name="currentlyRecording">This is true if Scope is currently recording.</param>
        /// <param name="canPlay">This is true if the user can play.</param>
        /// <param name="currentlyPlaying">This is true if Scope is currently playing.</param>
        /// <param name="isViewerRestricted">This is true if Viewer is restricted.</param>
        /// <param name="isHardwareFound">This is true if Scope hardware is connected.</param>
        /// <param name="peripheralCommState">The state of the communication with Scope peripheral hardware.</param>
        public PlaybackStatusUpdateEventArgs(bool canRecord, bool currentlyRecording, bool canPlay, bool currentlyPlaying,
            bool isViewerRestricted, bool isHardwareFound, DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState peripheralCommState)
        {
            // Every argument is copied as given. Nothing checks combinations such as
            // currentlyPlaying being true while canPlay is false, so handlers should read each
            // flag on its own.
            m_canRecord = canRecord;
            m_currentlyRecording = currentlyRecording;
            m_canPlay = canPlay;
            m_currentlyPlaying = currentlyPlaying;
            m_isViewerRestricted = isViewerRestricted;
            m_isHardwareFound = isHardwareFound;
            // The communication state is stored apart from isHardwareFound. Nothing here keeps the
            // two consistent with each other.
            m_peripheralCommState = peripheralCommState;
        }

        /// <summary>
        /// True if the user can record.
        /// </summary>
        public bool CanRecord
        {
            get { return m_canRecord; }
        }

        /// <summary>
        /// True if Scope is currently recording.
        /// </summary>
        public bool CurrentlyRecording
        {
            get { return m_currentlyRecording; }
        }

        /// <summary>
        /// True if the user can play.
        /// </summary>
        public bool CanPlay
        {
            get { return m_canPlay; }
        }

        /// <summary>
        /// True if Scope is currently playing.
        /// </summary>
        public bool CurrentlyPlaying
        {
            get { return m_currentlyPlaying; }
        }

        /// <summary>
        /// True if Viewer is restricted.
        /// </summary>
        public bool IsViewerRestricted
        {
            get { return m_isViewerRestricted; }
        }

        /// <summary>
        /// True if Scope hardware is connected.
        /// </summary>
        public bool IsHardwareFound
        {
            get { return m_isHardwareFound; }
        }

        /// <summary>
        /// The state of the peripheral communcation.
        /// </summary>
        public DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState PeripheralCommState
        {
            get { return m_peripheralCommState; }
        }
    }
}
