/*
 * Builds an in-memory copy of the device's stored waveform data and hands out zoomed windows of
 * it. The hardware constructor walks the stored points in bulk frames by moving the hardware
 * buffer position. It reports progress through the status callback and afterwards restores the
 * position it found. GetWaveform then cuts one window per trace, starting at BufferPosition, with
 * a width set by the zoom factor.
 */
using System;
using Dortatro.Scope.Common.Library;
namespace Dortatro.Scope.Hardware.Obdelia
{
    class ObdeliaWaveformBufferList
    {
        private WaveformBufferList m_waveformBufferList = null;
        

        private UInt32 m_bufferPosition = 0;
        private ZoomFactor m_zoomFactor = new ZoomFactor();

        internal ObdeliaWaveformBufferList(ObdeliaHardware hardware, ICallbacks callbacks)
        {
		    if (m_waveformBufferList != null)
            {
                m_waveformBufferList = null;
            }

            
            // Saved so that the hardware position can be restored both on success and before the
            // throw below.
            UInt32 curPosition = hardware.BufferPosition;
            WaveformBufferList newEntry = new WaveformBufferList();
            
            uint bulkFrameSize = hardware.BulkFrameSize;
            uint datapointsStored = hardware.NumberOfDataPointsStored;
            // Example: 1000 stored points with a frame size of 400 reads frames at 0, 400 and 800,
            // and the check at the loop's end then breaks because 800 + 400 >= 1000. With no
            // stored points the loop does not run and the list stays empty.
            for (uint i = 0; i < datapointsStored; i += bulkFrameSize)
            {
                hardware.BufferPosition = i;

                if (callbacks != null)
                {
                    // Progress reports the total stored count as both size and available, and the
                    // current frame start as position.
                    BufferPosition size = new BufferPosition(hardware.NumberOfDataPointsStored);
                    BufferPosition available = new BufferPosition(hardware.NumberOfDataPointsStored);
                    BufferPosition position = new BufferPosition(hardware.BufferPosition);
                    // raise UI event to update status
                    UpdateBufferValuesEventArgs e = new UpdateBufferValuesEventArgs(available, size, position);
                    if ((e != null) && (available != null) && (position != null) && (size != null))
                    {
                        callbacks.CallbackUpdateStatus(e);
                    }
                }

                WaveformList newWaveformList = null;
                Boolean YesSnapShot = false;
                Boolean YesIsSnapShot = true;
                // The return code is ignored; only a null list is treated as a failure, which
                // restores the position and throws.
                hardware.GetWaveforms(YesSnapShot, YesIsSnapShot, out newWaveformList);
                if (newWaveformList == null)
                {
                    newEntry = null;
                    hardware.BufferPosition = curPosition;
                    throw new Exception("Unable to create buffer for zoom");
                }

                // One WaveformBuffer per returned trace is created on the first frame only; later
                // frames are matched to these by index k.
                if (newEntry.Count == 0)
                {
                    for (int j = 0; j < newWaveformList.Count; j++)
                    {
                        WaveformBuffer waveformBuffer = new WaveformBuffer();
						 newEntry.Add(waveformBuffer);
                    }
                }

                // Traces are paired by their position in the list, so the hardware must return
                // them in the same order and count on every frame.
                for (int k = 0; k < newEntry.Count; k++)
                {
                    newEntry[k].Waveform = (newWaveformList[k]);
                }

                if ((i + bulkFrameSize) >= datapointsStored)
                {
                    break;
                }

            }

            hardware.BufferPosition = curPosition;
            this.m_bufferPosition = curPosition;
            m_waveformBufferList = newEntry;
        }

        /// <summary>
        /// Wraps an existing list without touching hardware; BufferPosition starts at 0 and the
        /// zoom factor keeps its default.
        /// </summary>
        internal ObdeliaWaveformBufferList(WaveformBufferList waveformBufferList)
        {
            m_waveformBufferList = waveformBufferList;
        }

        internal UInt32 BufferPosition
        {
            get { return m_bufferPosition; }
            set { m_bufferPosition = value; }
        }

        internal ZoomFactor ZoomFactor     { set  { m_zoomFactor = value; } }

        /// <summary>
        /// Length of the first trace's stored points, or 0 when there are none. GetWaveform uses
        /// this same first-trace length for every trace.
        /// </summary>
        internal UInt32 BufferSize
        {
            get
            {
                if ((m_waveformBufferList != null) && (m_waveformBufferList.Count > 0))
                {
                    return (UInt32)m_waveformBufferList[0].Points.Length;
                }
                else
                {
                    return 0;
                }
            }
        }


        /// <summary>
        /// Returns null when no traces are stored. Otherwise it returns one copied window per
        /// trace, all starting at m_bufferPosition.
        /// </summary>
        internal WaveformList GetWaveform()
        {
            WaveformList newEntry = null;
            if ((m_waveformBufferList != null) && (m_waveformBufferList.Count > 0))
            {
                newEntry = new WaveformList();

                if (newEntry != null)
                {
                    UInt32 bufferSize = (UInt32)(m_waveformBufferList[0].Points.Length);
                    UInt32 pointsPerSweep = (UInt32)m_waveformBufferList[0].PointsPerSweep.Value;
                    // Window width from the zoom factor, applied to the points per sweep and the
                    // stored length.
                    UInt32 framesize = m_zoomFactor.ZoomFrameSize(new BufferPosition(pointsPerSweep), new BufferPosition(bufferSize)).Value;

                    foreach (WaveformBuffer waveformBuffer in m_waveformBufferList)
                    {
						UInt32 fetchSize = framesize;
                        // Clips the window at the end of the stored data. Example: 5000 stored
                        // points, position 4800 and a 580-point frame give a fetch of 200 points,
                        // while NumberPointsPerSweep still reports 580.
                        if ((m_bufferPosition + fetchSize) > bufferSize)
                        {
                            fetchSize = bufferSize - m_bufferPosition;
                        }
                        
                        Waveform waveform = new Waveform();
                        
                        if (waveform != null)
                        {
						    waveform.Points = new float[fetchSize];
                            if (waveform.Points != null)
                            {
							    Array.Copy(waveformBuffer.Points, m_bufferPosition, waveform.Points, 0, fetchSize);

                                waveform.TraceId = waveformBuffer.TraceId;
                                waveform.NumberPointsPerSweep = new BufferPosition(framesize);
                                // Each window is a complete copy, so its partial-waveform index is
                                // always 0.
                                waveform.IndexOfPartialWaveform = new BufferPosition((UInt32)0);
                                waveform.Precision = waveformBuffer.Precision;
                                newEntry.Add(waveform);
                            }
                        }
                    }            
                }
            }

            return newEntry;

        }
    }
}
