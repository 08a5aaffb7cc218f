namespace Dortatro.Scope.Hardware.Dortatro
{
    using System;
    using global::Dortatro.Scope.Common.Library;
    using global::Dortatro.Scope.Data.Interfaces;

    /// <summary>
    /// LSPIWaveformBuffer is to hide all the details of LSPI bulk memory reads and the various firmware modes.
    /// The main purpose of this class reads a range (zoom factor) of firmware waveform packets and builds a buffer of those entire packets.
    /// It then provides a waveform of the desired zoom region to the caller.
    /// </summary>
    internal class LSPIWaveformBufferList
    {
        /// <summary>
        /// m_waveformBufferList contains all the waveform buffers that are in the packet(s) returned by the firmware.
        /// </summary>
        private WaveformBufferList m_waveformBufferList = null;

        /// <summary>
        /// m_bufferPosition is the zoom buffer position where zooming started.
        /// </summary>
        private UInt32 m_bufferPosition = 0;

        /// <summary>
        /// m_isIgnitionWaveform flags if the buffer contains ignition waveforms.
        /// </summary>
        private bool m_isIgnitionWaveform = false;

        /// <summary>
        /// m_zoomFactor is the width of the zoom.  This allows the class to provide a waveform which is of
        /// the desired width.  (the buffer may grab much more data than the waveform as it needs to match the
        /// requirements of the packet structure.
        /// </summary>
        private ZoomFactor m_zoomFactor = new ZoomFactor();

        /// <summary>
        /// Constructor for the class.  Assumes that the lspi is in zoom mode (it does not switch modes).
        /// </summary>
        /// <param name="hardware">The LSPI hardware driver.</param>
        internal LSPIWaveformBufferList(ScopeHardwareDortatro hardware)
        {
            if (m_waveformBufferList != null)
            {
                m_waveformBufferList = null;
            }

            // Save the current buffer position.
            UInt32 origBufferPosition = hardware.BufferPosition.Value;

            // Create the waveform buffer list we will use to build the waveform.
            WaveformBufferList waveformBufferList = new WaveformBufferList();

            // We shall read blocks of data of the size of the packet frame.  
            // (The frame is the packet size and is hardware specific)
            UInt32 frameSize = hardware.FrameSize.Value;

            // Now go through the whole buffer one packet at a time.
            UInt32 bufferSize = hardware.BufferSize.Value;
            // Reads the whole device buffer one frame at a time, from position 0 to bufferSize, so
            // the zoom can later be cut from any point. With bufferSize 1000 and frameSize 256,
            // reads start at 0, 256, 512 and 768.
            for (UInt32 bufferPosition = 0; bufferPosition < bufferSize; bufferPosition += frameSize)
            {
                // The device position must be set before GetWaveforms, because the bulk read
                // returns data from wherever the position currently points.
                hardware.BufferPosition = new BufferPosition(bufferPosition);
                // Reports progress with the current read position to whatever listens for buffer
                // updates.
                hardware.CallbackUpdateBufferValues(bufferSize, bufferSize, bufferPosition);
                WaveformList waveformList = null;
                waveformList = hardware.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Bulk);

                // If any packet fails, the partial list is dropped and the device position is
                // restored before throwing. The hardware is never left pointing mid-buffer.
                if (waveformList == null)
                {
                    waveformBufferList = null;

                    // Reset the buffer position as we're going to abort.
                    hardware.BufferPosition = new BufferPosition(origBufferPosition);

                    throw new Exception("Unable to create buffer for zoom");
                }

                // Buffers are created only on the first packet. The trace count and the ignition
                // flag are taken from that packet alone.
                if (waveformBufferList.Count == 0)
                {
                    // Allocate enough buffers to handle all the traces upfront.
                    for (int i = 0; i < waveformList.Count; ++i)
                    {
                        WaveformBuffer waveformBuffer = new WaveformBuffer();
                        waveformBufferList.Add(waveformBuffer);
                    }

                    // All the waveforms in the list will either be ignition or not ignition.
                    m_isIgnitionWaveform = waveformList.IsIgnitionWaveform;
                }

                // Copy this chunk of waveform data into the waveform buffer list.
                for (int i = 0; i < waveformBufferList.Count; ++i)
                {
                    // Every packet overwrites Waveform on the same buffer objects. Later packets
                    // are assumed to carry at least as many traces as the first, or the indexer
                    // goes out of range.
                    waveformBufferList[i].Waveform = waveformList[i];
                }

                // Stops once this frame reaches the end. Without this check, a final position near
                // UInt32.MaxValue could wrap around after adding frameSize.
                if (bufferPosition + frameSize >= bufferSize)
                {
                    // We are done.
                    break;
                }
            }

            // Reset the buffer position so that future operations will know where to start now that we're
            // done with the zoom.
            hardware.BufferPosition = new BufferPosition(origBufferPosition);

            // At this point, we've a buffer list containing all the packets that included the zoom factor.  
            // GetWaveform will prune the data down to only contain the requested zoom waveform.

            m_bufferPosition = origBufferPosition;
            // The list is assigned only after every packet has been read, so a failed read never
            // leaves a half-built buffer in this instance.
            m_waveformBufferList = waveformBufferList;
        }

        /// <summary>
        /// An overloaded constructor to handle outting the buffer list without adding to the bufferlist.
        /// </summary>
        /// <param name="waveformBufferList">The already built waveform buffer list.</param>
        /// <param name="isIgnitionWaveforms">Flags if the buffers contain ignition waveforms.</param>
        internal LSPIWaveformBufferList(WaveformBufferList waveformBufferList,bool isIgnitionWaveforms)
        {
            // Adopts the list as given, with no copy. m_bufferPosition stays 0 and the zoom factor
            // stays at its default until the caller sets them.
            m_waveformBufferList = waveformBufferList;
            m_isIgnitionWaveform = isIgnitionWaveforms;
        }

        /// <summary>
        /// Sets or gets the buffer position (which is where zooming started).
        /// </summary>
        internal UInt32 BufferPosition
        {
            get
            {
                return m_bufferPosition;
            }

            set
            {
                m_bufferPosition = value;
            }
        }

        /// <summary>
        /// Sets the width of the zoom factor.
        /// </summary>
        internal ZoomFactor ZoomFactor
        {
            set
            {
                m_zoomFactor = value;
            }
        }

        /// <summary>
        /// Returns the size of the buffer (in UInt32).  All waveforms are of the same size, so it uses the first
        /// one it finds to provide the data.
        /// </summary>
        internal UInt32 BufferSize
        {
            get
            {
                UInt32 size = 0;

                // Returns 0 when no list was built. The list is assumed non-empty, because an
                // empty list makes index 0 throw.
                if (m_waveformBufferList != null)
                {
                    // All waveforms are of the same size.
                    size = (UInt32)m_waveformBufferList[0].Points.Length;

                    // Ignition buffers are measured in sweeps rather than points. For example,
                    // 4000 points at 400 points per sweep gives a size of 10.
                    if (m_isIgnitionWaveform)
                    {
                        // Because we are dealing with ignition waveforms, the waveform has to be divided
                        // by the number of points per sweep.
                        size = size / m_waveformBufferList[0].PointsPerSweep.Value;
                    }
                }

                return size;
            }
        }

        /// <summary>
        /// Returns a waveform that matches the zoom factor and position required.
        /// </summary>
        /// <returns>A waveform matching the zoom factor and position.</returns>
        internal WaveformList GetWaveform()
        {
            WaveformList waveformList = null;

            // Check if the input data is valid.
            if (m_waveformBufferList != null && m_waveformBufferList.Count > 0)
            {
                waveformList = new WaveformList();
                if (waveformList != null)
                { 
                    UInt32 sizeOfBufferInPoints = (UInt32)m_waveformBufferList[0].Points.Length;
                    // m_bufferPosition holds the position of the zoom factor.
                    UInt32 startOfZoomPosition = m_bufferPosition;
                    UInt32 pointsPerSweep = m_waveformBufferList[0].PointsPerSweep.Value;
                    // For ignition waveforms the position counts sweeps, so it is converted to
                    // points. Position 3 at 400 points per sweep becomes point 1200.
                    if (m_isIgnitionWaveform)
                    {
                        // Because we are dealing with ignition waveforms, the PositionOfZoom has to be multiplied by the number of points per sweep.
                        startOfZoomPosition *= pointsPerSweep;
                    }

                    // Adjust the zoom factor if the size of the waveform is less than the requested size.
                    UInt32 zoomSize = m_zoomFactor.ZoomFrameSize(new BufferPosition(pointsPerSweep), new BufferPosition(sizeOfBufferInPoints)).Value;

                    // Loop through each trace in the list creating a new waveform that matches the zoom factor
                    // and add it to our waveform list.
                    foreach (WaveformBuffer waveform in m_waveformBufferList)
                    {
                        // Adjust the size to copy from this stored waveform.
                        UInt32 numPointsToCopy = zoomSize;
                        // Clips the copy at the buffer end. The start position is assumed to be
                        // within the buffer, because a start past the end would make this
                        // subtraction wrap.
                        if (startOfZoomPosition + numPointsToCopy > sizeOfBufferInPoints)
                        {
                            numPointsToCopy = sizeOfBufferInPoints - startOfZoomPosition;
                        }

                        // Create the zoomed waveform.
                        Waveform zoomedWaveform = new Waveform();
                        {
                            if (zoomedWaveform != null)
                            {
                                zoomedWaveform.Points = new float[numPointsToCopy];
                                if (zoomedWaveform.Points != null)
                                {
                                    Array.Copy(waveform.Points, startOfZoomPosition, zoomedWaveform.Points, 0, numPointsToCopy);
                                    zoomedWaveform.TraceId = waveform.TraceId;
                                    // ZoomFrameSize returns a BufferPosition class for the number of points in the buffer
                                    // based on the zoom factor.
                                    zoomedWaveform.NumberPointsPerSweep = new BufferPosition(zoomSize);
                                    // Since this is a zoomed waveform, the PartialWaveformOffset is zero.
                                    zoomedWaveform.IndexOfPartialWaveform = new BufferPosition(0);
                                    zoomedWaveform.Precision = waveform.Precision;
                                    waveformList.Add(zoomedWaveform);
                                }
                            }
                        }
                    }

                    // The flag is set even on an empty list, so callers still know which units the
                    // position uses.
                    waveformList.IsIgnitionWaveform = m_isIgnitionWaveform;
                }
            }

            // Provide the zoomed version of the waveform list to the caller.
            return waveformList;
        }
    }
}
