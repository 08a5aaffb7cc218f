/*
 * Wraps an ObdeliaCommands link to the OBDELIA device, tracks whether a recording is running, and
 * turns raw channel readings into WaveformList and DigitalValueList objects. The current
 * ObdeliaSettings object drives the rest: its sweep gives the frame size, its scales give the
 * digital thresholds, and assigning a new one stops and restarts an active recording. While
 * recording, GetWaveforms returns slow sweeps piece by piece, and m_slowSweepIndex marks where the
 * next piece starts within the sweep. StartThreshold and StopThreshold swap in a fixed channel-1
 * setup and later restore the prior one. FindBestScale drives trial recordings to choose a channel
 * scale.
 */
using System;
using System.Collections.ObjectModel;

using Dortatro.Scope.Common.Library;
using DortaTro.Interfaces.PeripheralManager;

namespace Dortatro.Scope.Hardware.Obdelia
{
    /// <summary>
    /// Manages the OBDELIA hardware through a ObdeliaCommands instance.
    /// </summary>
    class ObdeliaHardware
    {
        #region Events

        /// <summary>
        /// Raised by IsActivated with the flag passed to it.
        /// </summary>
        public delegate void ActivateStatusChange(bool isActivate);
        public event ActivateStatusChange OnActivateStatusChange;

        #endregion

        #region Member Variables

        /// <summary>
        /// Null until the ObdeliaSettings property is set; several members read it without a null
        /// check, so it must be assigned before recording or reading values.
        /// </summary>
        ObdeliaSettings m_obdeliaSettings;

        /// <summary>
        /// Created in the constructor and assigned nowhere else, so the null checks below pass once
        /// the object exists. Members without a check, such as Reprogram, BulkFrameSize and the
        /// offset properties, depend on the same assignment.
        /// </summary>
        ObdeliaCommands m_commands;

        /// <summary>
        /// Written only by StartPlaying and StopPlaying and read only by IsPlaying; no device call
        /// in this class depends on it.
        /// </summary>
        bool m_playing;
        /// <summary>
        /// True after a StartRecording that returned 0, and cleared by StopRecording whatever the
        /// device answers. StartThreshold and FindBestScale send start and stop commands straight
        /// to m_commands without changing it.
        /// </summary>
        bool m_recording;

        ICallbacks m_callbacks;

        /// <summary>
        /// Saved by StartThreshold so that StopThreshold knows whether to restart the normal
        /// recording.
        /// </summary>
        bool m_thresholdWasRecordingPrior;
        /// <summary>
        /// Copy of the settings taken before StartThreshold changes channel 1; StopThreshold puts
        /// it back.
        /// </summary>
        ObdeliaSettings m_thresholdPriorSettings;

        /// <summary>
        /// Point within the current sweep where the next slow-sweep piece starts. GetWaveforms
        /// advances it while recording and wraps it to 0 at the sweep length.
        /// </summary>
        uint m_slowSweepIndex;
        /// <summary>
        /// Set by ResetPartialWaveform and consumed by the next GetWaveforms call, which zeroes
        /// m_slowSweepIndex at that point.
        /// </summary>
        bool m_resetSlowSweepIndex;

        #endregion

        #region Construction

        public ObdeliaHardware()
        {
            m_commands = new ObdeliaCommands();
        }

        /// <summary>
        /// Returns false without contacting the device when no command object exists; otherwise it
        /// passes on the answer from ObdeliaCommands.Open.
        /// </summary>
        public bool Open()
        {
            bool result = false;

            if (m_commands != null)
            {
                result = m_commands.Open();
            }

            return result;
        }

        public void Close()
        {
            if (m_commands != null)
            {
                m_commands.Close();
            }
        }

        public bool IsOpen()
        {
            if (m_commands == null)
            {
                return (false);
            }

            return (m_commands.IsOpen());
        }

        #endregion

        #region Record, Play

        /// <summary>
        /// Returns 0 on success, the device's code on failure, and -1 with no command object. The
        /// command reads m_obdeliaSettings, so settings must be assigned first.
        /// </summary>
        public int StartRecording()
        {
            int result = -1;

            if (m_commands != null)
            {
                // A new recording begins a new sweep, so partial-waveform tracking restarts at
                // point 0 before the command is sent, whether or not the start succeeds.
                m_slowSweepIndex = 0;
                result = m_commands.StartRecording(m_obdeliaSettings);
                if (result == 0)
                {
                    m_recording = true;
                }
            }

            return (result);
        }

        public int StopRecording()
        {
            int result = -1;

            if (m_commands != null)
            {
                result = m_commands.StopRecording();

                if (result == 0)
                {
                    m_recording = false;

                    // Digital meter mode has no frame to position, so only the scope modes adjust
                    // the buffer position; this line reads m_obdeliaSettings without a null check.
                    if (m_obdeliaSettings.ScopeType != ObdeliaSettings.ObdeliaScopeType.ObdeliaScopeType_DigitalMeter)
                    {
                        uint numberOfDataPointsStored = m_commands.NumberOfDataPointsStored;

                        // just start at the beginning if there is only a frame or two
                        if (numberOfDataPointsStored < FrameSize)
                        {
                            // With FrameSize 500 and only 300 points stored, there is not one full
                            // frame, so playback begins at 0.
                            m_commands.BufferPosition = 0;
                        }
                        else if (numberOfDataPointsStored < (m_commands.BufferPosition + FrameSize))
                        {
                            // Keeps the last frame inside the stored data. With 2000 points
                            // stored, FrameSize 500 and position 1800, the frame would end at
                            // 2300, so the position moves back to 1500, the start of the final
                            // full frame.
                            m_commands.BufferPosition = (numberOfDataPointsStored - FrameSize);
                        }
                    }
                }
                else
                {
                    // The flag is cleared even when the device rejects the stop, so IsRecording
                    // reports false in both cases.
                    m_recording = false;
                }
            }

            return (result);
        }

        public void StartPlaying()
        {
            m_playing = true;
        }

        public void StopPlaying()
        {
            m_playing = false;
        }

        /// <summary>
        /// The three refs are filled by ObdeliaCommands.GetBufferValues. While recording, a
        /// returned size that differs from MaxBufferSize is replaced by MaxBufferSize; otherwise
        /// the device's values pass through unchanged.
        /// </summary>
        public int GetBufferValues(ref uint position, ref uint filled, ref uint size)
        {
            int result = -1;

            if (m_commands != null)
            {
                result = m_commands.GetBufferValues(ref position, ref filled, ref size);
                if (result == 0)
                {
                    if (IsRecording == true)
                    {
                        if (size != m_commands.MaxBufferSize)
                        {
                            size = m_commands.MaxBufferSize;
                        }
                    }
                }
            }

            return (result);
        }

        public int Heartbeat()
        {
            if (m_commands == null)
            {
                return (-1);
            }

            return (m_commands.Heartbeat());
        }

        /// <summary>
        /// Only sets a flag; the index itself is zeroed at the start of the next GetWaveforms call.
        /// </summary>
        public void ResetPartialWaveform()
        {
            m_resetSlowSweepIndex = true;
        }

        public void StartSnapshot()
        {
            if (m_commands != null)
            {
                m_commands.StartSnapshot();
            }
        }

        /// <summary>
        /// One command reads min, max and average for both channels, and one DigitalValue is built
        /// per channel, traces 1 and 2. On failure list stays null and the device's code is
        /// returned.
        /// </summary>
        public int GetDigitalValues(out DigitalValueList list)
        {
            int result = -1;

            list = null;

            if (m_commands != null)
            {
                float digitalMinimum1;
                float digitalMaximum1;
                float digitalAverage1;
                float digitalMinimum2;
                float digitalMaximum2;
                float digitalAverage2;

                result = m_commands.GetDigitalValues(out digitalMinimum1, out digitalMaximum1, out digitalAverage1,
                    out digitalMinimum2, out digitalMaximum2, out digitalAverage2);
                if (result == 0)
                {
                    // Thresholds are symmetric around zero at the channel's software scale. A
                    // scale of 50 gives high 50 and low -50, used both as the raw thresholds and
                    // as High and Low.
                    float rawthresh1H = m_obdeliaSettings.ChannelSoftwareScale1;
                    float rawthresh2H = m_obdeliaSettings.ChannelSoftwareScale2;
                    float rawthresh1L = -rawthresh1H;
                    float rawthresh2L = -rawthresh2H;

                    list = new DigitalValueList();
                    if (list != null)
                    {
                        DigitalValue digitalValue;
                        float High, Low;

                        High = (float)rawthresh1H;
                        Low = (float)rawthresh1L;
                        digitalValue = new DigitalValue(new TraceId(1),
                            digitalAverage1, digitalMinimum1, digitalMaximum1,
                            (float)rawthresh1H, (float)rawthresh1L, High, Low, m_obdeliaSettings.ChannelPrecision1);
                        list.Add(digitalValue);

                        High = (float)rawthresh2H;
                        Low = (float)rawthresh2L;
                        digitalValue = new DigitalValue(new TraceId(2),
                            digitalAverage2, digitalMinimum2, digitalMaximum2,
                            (float)rawthresh2H, (float)rawthresh2L, High, Low, m_obdeliaSettings.ChannelPrecision2);
                        list.Add(digitalValue);
                    } // if
                } // if
            } // if

            return (result);
        }

        /// <summary>
        /// Returns up to two Waveform entries, one for each channel array the device delivers. Each
        /// entry is tagged with its trace and with the sweep position where its points begin.
        /// </summary>
        public int GetWaveforms(bool liveData, bool bulk, out WaveformList list)
        {
            int result = -1;

            list = null;

            if (m_commands != null)
            {
                uint frameSize = FrameSize;

                // Bulk reads request BulkFrameSize points at once, otherwise one frame; the frame
                // size argument is always the sweep's point count.
                uint bulkFrameSize = bulk ? BulkFrameSize : FrameSize;
                // The reset flag is checked and cleared before the index is used, so a
                // ResetPartialWaveform made between calls takes effect here.
                if (m_resetSlowSweepIndex == true)
                {
                    m_slowSweepIndex = 0;
                }
                m_resetSlowSweepIndex = false;
                if (m_recording == true)
                {
                    // While recording, the request shrinks by the points already received in this
                    // sweep, so the piece ends at the sweep's end. For example, FrameSize 500, not
                    // bulk, and index 200 give a request for 300 points.
                    bulkFrameSize -= m_slowSweepIndex;
                }

                float[] data1, data2;
                bool displayTriggerFound;
                result = m_commands.GetWaveform(liveData, frameSize, bulkFrameSize, out data1, out data2, out displayTriggerFound);
                if (result == 0)
                {
                    list = new WaveformList();
                    if (list != null)
                    {
                        list.DisplayTriggerFound = displayTriggerFound;
                        list.IsIgnitionWaveform = false;
                        if (data1 != null)
                        {
                            Waveform waveform1 = new Waveform();
                            // Set before the index advances, so it records where this piece begins
                            // rather than where the next one will.
                            waveform1.IndexOfPartialWaveform = new BufferPosition(m_slowSweepIndex);
                            waveform1.LowLimit = Single.MinValue;
                            waveform1.HighLimit = Single.MaxValue;
                            // Points per sweep is the full frame size, which lets the receiver
                            // place a partial piece within its sweep.
                            waveform1.NumberPointsPerSweep = new BufferPosition(FrameSize);
                            waveform1.Points = data1;
                            waveform1.Precision = m_obdeliaSettings.ChannelPrecision1;
                            waveform1.TraceId = new TraceId(1);
                            list.Add(waveform1);
                        } // if

                        if (data2 != null)
                        {
                            Waveform waveform2 = new Waveform();
                            waveform2.IndexOfPartialWaveform = new BufferPosition(m_slowSweepIndex);
                            waveform2.LowLimit = Single.MinValue;
                            waveform2.HighLimit = Single.MaxValue;
                            waveform2.NumberPointsPerSweep = new BufferPosition(FrameSize);
                            waveform2.Points = data2;
                            waveform2.Precision = m_obdeliaSettings.ChannelPrecision2;
                            waveform2.TraceId = new TraceId(2);
                            list.Add(waveform2);
                        } // if
                    } // if

                    // If there is partial waveform data, we need to keep track of how much
                    // is getting added.
                    if (m_recording == true)
                    {
                        // Advances by the length of channel 1's data, or channel 2's when channel
                        // 1 has none; with neither array, the index stays where it is.
                        int dataLength = 0;
                        if (data1 != null)
                        {
                            dataLength = data1.Length;
                        }
                        else if (data2 != null)
                        {
                            dataLength = data2.Length;
                        }

                        m_slowSweepIndex += (uint)dataLength;
                        // Wraps to 0 once a full sweep has arrived. With 500 points per sweep,
                        // index 300 and 200 new points, the index reaches 500 and resets. Any
                        // overshoot is dropped rather than carried over.
                        if (m_slowSweepIndex >= m_obdeliaSettings.GetSweep().NumberOfPointsPerSweep)
                        {
                            m_slowSweepIndex = 0;
                        }
                    }
                } // if
            } // if

            return (result);
        }

        public int ResetDigitalMinMax()
        {
            int result = -1;

            if (m_commands != null)
            {
                result = m_commands.ResetDigitalMinMax();
            }

            return (result);
        }

        #endregion

        #region Manual Threshold Methods

        /// <summary>
        /// Switches the device to a fixed channel-1 setup for manual thresholding, then notifies
        /// the callbacks; result is never set, so the method returns false on every path.
        /// </summary>
        public bool StartThreshold()
        {
            bool result = false;

            if (m_commands != null)
            {
                //Stop Recording
                m_thresholdWasRecordingPrior = IsRecording;
                if (m_thresholdWasRecordingPrior == true)
                {
                    // Goes through StopRecording so that m_recording is cleared and the buffer
                    // position is adjusted.
                    StopRecording();
                }

                //Set Hardware, new recording
                m_thresholdPriorSettings = new ObdeliaSettings(m_obdeliaSettings);
                // The lines below go through the ObdeliaSettings property getter, so they change
                // the current settings object in place; the property setter with its stop and
                // restart logic is not used. The copy taken just before is what StopThreshold
                // restores.
                ObdeliaSettings.ChannelProbe1 = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead;
                ObdeliaSettings.ChannelSoftwareScale1 = 50;
                ObdeliaSettings.ChannelCoupling1 = ObdeliaSettings.ObdeliaChannelCoupling.ObdeliaChannelCoupling_DC;
                ObdeliaSettings.ChannelGlitchCapture1 = ObdeliaSettings.ObdeliaChannelGlitchCapture.ObdeliaChannelGlitchCapture_On;
                ObdeliaSettings.ChannelThresholdLevel1 = 0;
                // Starts the device directly on the changed settings. m_recording stays false and
                // m_slowSweepIndex is not reset, so GetWaveforms treats the incoming data as not
                // recording.
                m_commands.StartRecording(m_obdeliaSettings);

                //Send display events
                if (m_callbacks != null)
                {
                    EventArgs e = new EventArgs();
                    m_callbacks.CallbackStartManualThreshold(e);
                }
            }

            return (result);
        }

        /// <summary>
        /// Undoes StartThreshold; result is never set, so the method returns false on every path.
        /// </summary>
        public bool StopThreshold()
        {
            bool result = false;

            if (m_commands != null)
            {
                // Stops the threshold capture directly, leaving m_recording as StartThreshold left
                // it.
                m_commands.StopRecording();

                //Restore settings and recording
                m_obdeliaSettings = m_thresholdPriorSettings;
                // The settings were assigned to the field, not through the property, so no stop,
                // restart or waveform-update callback happens there. StartRecording here sends the
                // restored settings only if a recording was running before.
                if (m_thresholdWasRecordingPrior == true)
                {
                    StartRecording();
                }

                //Send display events
                if (m_callbacks != null)
                {
                    EventArgs e = new EventArgs();
                    m_callbacks.CallbackStopManualThreshold(e);
                }
            }

            return (result);
        }

        #endregion

        #region Misc Methods

        // this implementation was added because of the OBDELIA2 autoranging performs poorly
        // when the probe is open which results in a multi second delay in performing auto ranging
        // this implementation was meant to be a drop in replacement routine so that
        // not a lot of other code would have to be altered.
        public ObdeliaScale FindBestScale(ObdeliaSettings.ObdeliaChannelId channelId, out float min, out float max)
        {
            // In digital meter mode, returns the channel's current scale with min 0 and max set to
            // its value. In other modes, it walks the channel's scale list from its last entry
            // toward its first, running a trial recording for each. It accepts each scale whose
            // readings stay below it and stops at the first that does not. The last accepted scale
            // is returned with that run's min and max. Returns null, with min and max 0, when no
            // settings are set.
            ObdeliaScale bestScale = null;
            min = 0;
            max = 0;

            if (m_obdeliaSettings != null)
            {
                if (m_obdeliaSettings.ScopeType == ObdeliaSettings.ObdeliaScopeType.ObdeliaScopeType_DigitalMeter)
                {
                    bestScale = m_obdeliaSettings.GetScale(channelId);
                    if (bestScale != null)
                    {
                        // the max is simple just return the SW_Resolution since
                        // in the meter mode the ADC output is not averaged, but instead
                        // consists the data originally 12bits currently compressed to 10 bits
                        // resulting in a 2 bit bias
                        min = 0;
                        max = bestScale.Value;
                    }
                }
                else if (m_commands != null)
                {
                    if (m_recording == true)
                    {
                        // Only the device is stopped; m_recording stays true, so the caller's
                        // recording is restarted with its own settings at the end.
                        m_commands.StopRecording();
                    }

                    // making a copy of these settings since they are being altered to aid
                    // in the selection of the best scale
                    ObdeliaSettings tmpSettings = new ObdeliaSettings(m_obdeliaSettings);
                    ReadOnlyCollection<ObdeliaScale> scaleList = tmpSettings.GetScaleList(channelId);
                    // Trial runs always use lab scope mode and the 200ms hardware sweep, whatever
                    // the caller's settings are.
                    tmpSettings.ScopeType = ObdeliaSettings.ObdeliaScopeType.ObdeliaScopeType_LabScope;
                    tmpSettings.SweepHardware = ObdeliaSweep.ObdeliaSweepHardware.ObdeliaSweepHardware_200ms;

                    // it was determined through testing that under normal operation
                    // with probe connected it takes at least 4 waveform data captures to
                    // fully account for any bias and noise
                    const int numberOfWaveforms = 4;

                    // turning off the trigger to hasten capturing the waveforms
                    if (tmpSettings.TriggerSource != ObdeliaSettings.ObdeliaTriggerSource.ObdeliaTriggerSource_None)
                    {
                        tmpSettings.TriggerSource = ObdeliaSettings.ObdeliaTriggerSource.ObdeliaTriggerSource_None;
                        tmpSettings.TriggerMode = ObdeliaSettings.ObdeliaTriggerMode.ObdeliaTriggerMode_Automatic;
                        tmpSettings.TriggerSlope = ObdeliaSettings.ObdeliaTriggerSlope.ObdeliaTriggerSlope_Rising;
                        tmpSettings.TriggerLevel = 0;
                        tmpSettings.TriggerDelay = 0;
                    }

                    // this represents no signal
                    min = Single.NegativeInfinity;
                    // If the first trial already fails, the last list entry is returned with these
                    // infinite bounds. An empty scale list makes the Count - 1 index below throw
                    // ArgumentOutOfRangeException.
                    max = Single.PositiveInfinity;

                    // for speed, the scale starts at the max available
                    // and works towards the minimum
                    bestScale = scaleList[scaleList.Count - 1];

                    // starting at the largest scale, and working towards the smallest
                    for (int scaleIndex = scaleList.Count - 1; scaleIndex >= 0; scaleIndex--)
                    {
                        // For example, with scales 1, 5 and 20 listed in that order and a signal
                        // peaking at 3: 20 and 5 are accepted in turn, 1 fails because 3 >= 1, and
                        // 5 is returned with min and max from its run.
                        float tmpScale = scaleList[scaleIndex].Value;
                        if (channelId == ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1)
                        {
                            tmpSettings.ChannelSoftwareScale1 = scaleList[scaleIndex].Value;
                        }
                        else
                        {
                            tmpSettings.ChannelSoftwareScale2 = scaleList[scaleIndex].Value;
                        }

                        // Each trial is a fresh device recording on the temporary settings; the
                        // return codes of these commands are not checked.
                        m_commands.StartRecording(tmpSettings);

                        // send commands to start off new recording from buffer position 0
                        bool refreshRecording = true;

                        // The 200ms sweep forced above sets this frame size.
                        uint frameSize = (uint)tmpSettings.GetSweep().NumberOfPointsPerSweep;

                        // per numberOfWaveforms
                        // gather waveform data
                        float[] data1, data2;
                        bool displayTriggerFound;
                        for (int iter = 0; iter < numberOfWaveforms; iter++)
                        {
                            // The four frames are discarded here; only the digital values read
                            // afterwards are examined.
                            m_commands.GetWaveform(refreshRecording, frameSize, frameSize, out data1, out data2, out displayTriggerFound);
                        }

                        // get the digital values for the current channel
                        float digitalMinimum1;
                        float digitalMaximum1;
                        float digitalAverage1;
                        float digitalMinimum2;
                        float digitalMaximum2;
                        float digitalAverage2;

                        m_commands.GetDigitalValues(out digitalMinimum1, out digitalMaximum1, out digitalAverage1,
                            out digitalMinimum2, out digitalMaximum2, out digitalAverage2);

                        // The device is stopped after each trial, so every scale starts from a
                        // stopped recording.
                        m_commands.StopRecording();

                        float minimum;
                        float maximum;
                        if (channelId == ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1)
                        {
                            minimum = digitalMinimum1;
                            maximum = digitalMaximum1;
                        }
                        else
                        {
                            minimum = digitalMinimum2;
                            maximum = digitalMaximum2;
                        }

                        // if the signal comes close to maxing out then set the previously set resolution
                        // and jump out of the loop
                        if (Single.IsNaN(minimum) || Single.IsNaN(maximum) ||
                            Math.Abs(minimum) >= tmpScale ||
                            Math.Abs(maximum) >= tmpScale)
                        {
                            // NaN, or a magnitude at or above the scale under test, ends the
                            // search, so the previously accepted scale and its min and max stand.
                            break;
                        }
                        else
                        {
                            // return this value as best scale
                            bestScale = scaleList[scaleIndex];
                            min = minimum; // this may also be different
                            max = maximum; // than the incomming values
                        }
                    } // for (scaleList)

                    // start playing again if we stopped because we started with nothing in buffer
                    if (m_recording == true)
                    {
                        // Restarts the caller's recording with m_obdeliaSettings and a fresh sweep
                        // index.
                        m_slowSweepIndex = 0;
                        m_commands.StartRecording(m_obdeliaSettings);
                    }
                } // else 
            } // if

            return (bestScale);
        }

        /// <summary>
        /// Converts a percentage of the maximum buffer size into seconds. First index = percent ×
        /// MaxBufferSize / 100, then seconds = index × the sweep's Value / points per sweep. For
        /// example, 25 percent, MaxBufferSize 10000, a Value of 0.2 and 500 points give index 2500
        /// and 2500 × 0.2 / 500 = 1.0. Returns 0 when settings, commands or sweep are missing.
        /// </summary>
        public float ConvertPercentAfterToSeconds(int percentAfter)
        {
            float seconds = 0;

            if (m_obdeliaSettings != null && m_commands != null)
            {
                ObdeliaSweep obdeliaSweep = m_obdeliaSettings.GetSweep();

                if (obdeliaSweep != null)
                {
                    int index = (int)((percentAfter * m_commands.MaxBufferSize) / 100);
                    seconds = (index * obdeliaSweep.Value) / obdeliaSweep.NumberOfPointsPerSweep;
                }
            }

            return seconds;
        }

        public PeripheralReprogrammingFile GetFilesToReprogram(bool forceDownloadOfAllFiles)
        {
            PeripheralReprogrammingFile files = null;

            if (m_commands != null)
            {
                // Null is returned when no command object exists; otherwise the command layer
                // decides which files are listed.
                files = m_commands.GetFilesToReprogram(forceDownloadOfAllFiles);
            }

            return (files);
        }

        public bool Reprogram()
        {
            return (m_commands.Reprogram());
        }

        /// <summary>
        /// Raises OnActivateStatusChange with the given flag when there is a subscriber; nothing
        /// else changes.
        /// </summary>
        public void IsActivated(bool isActivate)
        {
            if (OnActivateStatusChange != null)
            {
                OnActivateStatusChange(isActivate);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Get/set the callback object.
        /// </summary>
        public ICallbacks Callbacks
        {
            set
            {
                m_callbacks = value;

                // The same object goes to the command layer, so this class and ObdeliaCommands
                // share one callback target; the property has no getter.
                m_commands.Callbacks = value;
            } // set
        } // Callbacks

        /// <summary>
        /// Get the OBDELIA buffer size
        /// </summary>
        public uint BufferSize
        {
            get
            {
                uint bufferSize = 0;

                if (m_commands != null)
                {
                    // With no command object, the size reads as 0.
                    bufferSize = m_commands.BufferSize;
                }

                return (bufferSize);
            } // get
        } // BufferSize

        /// <summary>
        /// Get the number of datapoints that have been put into the buffer.
        /// </summary>
        public uint NumberOfDataPointsStored
        {
            get
            {
                uint numberOfDataPointsStored = 0;

                if (m_commands != null)
                {
                    numberOfDataPointsStored = m_commands.NumberOfDataPointsStored;
                }

                return (numberOfDataPointsStored);
            } // get
        } // NumberOfDataPointsStored

        /// <summary>
        /// Get/set the current buffer position
        /// </summary>
        public uint BufferPosition
        {
            get
            {
                uint bufferPosition = 0;

                if (m_commands != null)
                {
                    bufferPosition = m_commands.BufferPosition;
                }

                return (bufferPosition);
            } // get
            set
            {
                if (m_commands != null)
                {
                    m_commands.BufferPosition = value;
                }
            } // set
        } // BufferPosition

        /// <summary>
        /// Get/set the output frame size
        /// </summary>
        public uint FrameSize
        {
            // Comes from the sweep's point count in the current settings, and is 0 when no
            // settings or no sweep is set.
            get
            {
                uint framesize = 0;

                if (m_obdeliaSettings != null)
                {
                    ObdeliaSweep obdeliaSweep = m_obdeliaSettings.GetSweep();
                    if (obdeliaSweep != null)
                    {
                        framesize = (uint)obdeliaSweep.NumberOfPointsPerSweep;
                    }
                }

                return (framesize);
            } // get

            // Assignments are ignored, because the frame size always follows the sweep in the
            // settings.
            set
            {
            } // set
        } // FrameSize

        /// <summary>
        /// Get the number of points per waveform during bulk data retrieval.
        /// </summary>
        public uint BulkFrameSize
        {
            get
            {
                // For example, FrameSize 500 and a multiplier of 4 give 2000 points per bulk read.
                return FrameSize * (uint)m_commands.BulkReadMultiplier;
            } // get
        } // BulkFrameSize
        /// <summary>
        /// Gets the firmware version string
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                string fwVersion = "";

                if (m_commands != null)
                {
                    fwVersion = m_commands.FirmwareVersion;
                }

                return (fwVersion);
            } // get
        } // FirmwareVersion

        public string HardwareVersion
        {
            get
            {
                string hwVersion = "";

                if (m_commands != null)
                {
                    hwVersion = m_commands.HardwareVersion;
                }

                return (hwVersion);
            } // get
        } // HardwareVersion

        /// <summary>
        /// Gets the state of the recording flag
        /// </summary>
        public bool IsRecording
        {
            get { return (m_recording); }
        } // IsRecording

        /// <summary>
        /// Gets the state of the playing flag
        /// </summary>
        public bool IsPlaying
        {
            get { return (m_playing); }
        } // IsPlaying

        /// <summary>
        /// Get/set the OBDELIA settings being used.
        /// </summary>
        public ObdeliaSettings ObdeliaSettings
        {
            get
            {
                return (m_obdeliaSettings);
            } // get
            // The order is stop, replace, notify, restart; the settings cannot be replaced
            // mid-recording without the stop first.
            set
            {
                // Cannot change these settings while recording, so stop if needed
                if ((m_recording == true) && (m_commands != null))
                {
                    // Settings can't change while recording, so a failed stop throws and leaves
                    // m_obdeliaSettings as it was.
                    if (m_commands.StopRecording() != 0)
                    {
                        throw new global::Dortatro.Scope.Common.Library.Exceptions.CommunicationException("No communication with DAQ");
                    }
                }

                m_obdeliaSettings = value;

                // Restart recording if it was stopped
                if ((m_recording == true) && (m_commands != null))
                {
                    // Callbacks must already be set when settings change during a recording,
                    // because m_callbacks is used here without a null check. The update callback
                    // fires before the new recording starts.
                    m_callbacks.CallbackUpdateWaveforms(new WaveformUpdateEventArgs());

                    m_slowSweepIndex = 0;
                    // A failed restart throws after m_obdeliaSettings already holds the new value,
                    // with m_recording still true.
                    if (m_commands.StartRecording(m_obdeliaSettings) != 0)
                    {
                        throw new System.Exception("ObdeliaHardware::ObdeliaSettings - StartRecording error");
                    }
                }
            } // set
        } // ObdeliaSettings

        /// <summary>
        /// Gets whether the lab scope trigger is in normal mode
        /// </summary>
        public bool IsTriggerNormal
        {
            // True only in lab scope mode with a trigger source other than None and the Normal
            // trigger mode. Reads m_obdeliaSettings without a null check, so settings must be
            // assigned first.
            get
            {
                bool result = false;

                if (m_obdeliaSettings.ScopeType == ObdeliaSettings.ObdeliaScopeType.ObdeliaScopeType_LabScope)
                {
                    if (m_obdeliaSettings.TriggerSource != ObdeliaSettings.ObdeliaTriggerSource.ObdeliaTriggerSource_None)
                    {
                        if (m_obdeliaSettings.TriggerMode == ObdeliaSettings.ObdeliaTriggerMode.ObdeliaTriggerMode_Normal)
                        {
                            result = true;
                        }
                    }
                }

                return (result);
            } // get
        } // IsTriggerNormal

        /// <summary>
        /// Gets the offsets used for OHMS leads.
        /// </summary>
        public float[] OhmsLeadResistances
        {
            get
            {
                // This property and the offset, diode and beeper properties below pass straight
                // through to m_commands, with no checks of their own.
                return m_commands.OhmsLeadResistances;
            }
            set
            {
                m_commands.OhmsLeadResistances = value;
            }
        }

        public float DiodeVoltageOffset
        {
            get
            {
                return m_commands.DiodeVoltageOffset;
            }
            set
            {
                m_commands.DiodeVoltageOffset = value;
            }
        }

        /// <summary>
        /// Gets the offsets for the odd tests modes
        /// </summary>
        public float[] PressureVacuumOffsets1
        {
            get
            {
                return m_commands.PressureVacuumOffsets1;
            }
            set
            {
                m_commands.PressureVacuumOffsets1 = value;
            }
        }

        /// <summary>
        /// Gets the offsets for the odd tests modes
        /// </summary>
        public float[] PressureVacuumOffsets2
        {
            get
            {
                return m_commands.PressureVacuumOffsets2;
            }
            set
            {
                m_commands.PressureVacuumOffsets2 = value;
            }
        }

        public bool EnableBeeper
        {
            get
            {
                return m_commands.EnableBeeper;
            }
            set
            {
                m_commands.EnableBeeper = value;
            }
        }
        #endregion
    }
}
