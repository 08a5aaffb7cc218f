/*
 * Runs interactive zero calibration of scope probes and stores the results on the hardware object
 * and in the scope configuration. CalibrateProbe decides per trace whether to run and builds
 * hardware settings from the scope settings. It then hands off to PressureVacuumCalibration for
 * pressure and vacuum probes, or to OhmsCalibration for ohms and diode probes. Those two guide the
 * user through dialogs, take measurements through ReadPressureVacuumVoltage or ReadDigitalReading,
 * and write the results into hardware properties, restoring saved values when the user gives up.
 * CalibrateProbe then restores the original hardware settings, loads stored defaults on cancel or
 * saves the new values on success, and notifies the callbacks.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Hardware.Obdelia
{
    class ObdeliaProbeCalibration
    {
        /// <summary>
        /// Limit on the absolute zero reading, in volts per its note. For example, -0.03 passes and
        /// 0.07 fails.
        /// </summary>
        private const float m_maxPressureVacuumOffset = 0.05F;  // Slow zero to within 50 mV
        /// <summary>
        /// Upper bound on the shorted-lead reading for the ohms measurement to count as a success.
        /// </summary>
        private const float m_maxTestLeadResistance = 10F;      // test lead resitance < 10 ohms
        /// <summary>
        /// Readings at or above this mean the leads are not shorted yet, and OhmsCalibration keeps
        /// prompting until a reading falls below it.
        /// </summary>
        private const float m_maxLeadsShortedValue = 100F;      // test leads shorted less than 100

        /// <summary>
        /// Calibraate all enabled probes
        /// </summary>
        internal void CalibrateAllProbes(ScopeSettings scopeSettings, ObdeliaHardware hardware, ICallbacks callbacks)
        {
            // Each trace goes through CalibrateProbe unforced, so only enabled traces that are
            // neither calibrated nor previously cancelled bring up dialogs.
            if (scopeSettings != null)
            {
                foreach (Trace trace in scopeSettings.Traces)
                {
                    CalibrateProbe(trace.Id, false, scopeSettings, hardware, callbacks);
                }
            }
        }

        /// <summary>
        /// Calibraate a probe for a trace
        /// </summary>
        internal void CalibrateProbe(TraceId traceId, bool forceCalibration, ScopeSettings scopeSettings, ObdeliaHardware hardware, ICallbacks callbacks)
        {
            // A trace runs only if it is found, enabled and calibratable, and either it is neither
            // calibrated nor cancelled or the run is forced. Probe types outside the two groups
            // below do nothing and raise no callback.
            if (scopeSettings != null)
            {
                Trace trace = scopeSettings.Traces[traceId];
                if (trace != null && trace.Enabled.Value && trace.IsSupportedCalibrate)
                {
                    if ((!trace.Calibrated && !trace.CalibrationCancelled) || forceCalibration)
                    {
                        if (trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_VACUUM_100 ||
                            trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_PRESSURE_100 ||
                            trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_PRESSURE_500 ||
                            trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_PRESSURE_5000)
                        {
                            // get current OBDELIA settings and channel settings
                            ObdeliaSettings origSettings = hardware.ObdeliaSettings;

                            // make sure the hardware settings are up-to-date
                            ObdeliaSettings obdeliaSettings;
                            // Validate derives fresh hardware settings from the scope settings.
                            // The code below overrides parts of that copy, while origSettings
                            // keeps what the hardware had so it can be restored afterwards.
                            ValidateSettings validateSettings = new ValidateSettings();
                            validateSettings.Validate(scopeSettings, out obdeliaSettings);

                            // Pressure/Vacuum: will need lab scope with DC coupling to calibrate the vacuum and pressure probes.
                            obdeliaSettings.ScopeType = ObdeliaSettings.ObdeliaScopeType.ObdeliaScopeType_LabScope;
                            // Trace Id 1 maps to channel 1; any other Id gets DC coupling on
                            // channel 2.
                            if (traceId.Value == 1)
                                obdeliaSettings.ChannelCoupling1 = ObdeliaSettings.ObdeliaChannelCoupling.ObdeliaChannelCoupling_DC;
                            else
                                obdeliaSettings.ChannelCoupling2 = ObdeliaSettings.ObdeliaChannelCoupling.ObdeliaChannelCoupling_DC;
                            obdeliaSettings.SweepHardware = ObdeliaSweep.ObdeliaSweepHardware.ObdeliaSweepHardware_10ms;
                            obdeliaSettings.TriggerSource = ObdeliaSettings.ObdeliaTriggerSource.ObdeliaTriggerSource_None;
                            obdeliaSettings.TriggerMode = ObdeliaSettings.ObdeliaTriggerMode.ObdeliaTriggerMode_Automatic;
                        
                            bool calibrated = false;
                            bool cancelled = false;
                            // Zero-based channel index for the helpers, so trace Id 1 gives index
                            // 0.
                            int channelIndex = trace.Id.Value - 1;
                            string title = trace.Id.ToString() + " " + trace.Probe.Name;

                            PressureVacuumCalibration(channelIndex, title, obdeliaSettings, hardware, out calibrated, out cancelled);

                            trace.Calibrated = calibrated;
                            trace.CalibrationCancelled = cancelled;

                            // restore orginal OBDELIA settings
                            hardware.ObdeliaSettings = origSettings;

                            // On cancel, the hardware gets the offsets stored in the configuration
                            // for this trace and probe type. On success, the hardware's new
                            // offsets are written to the configuration. Trace Ids other than 1 and
                            // 2 match no case.
                            if (cancelled)
                            {
                                // if calibration cancelled then get the DAQM2 default values
                                float[] offsets = ScopeConfiguration.Instance.GetDAQM2ProbeOffsets(trace.Id.Value, trace.Probe.Type);

                                switch (trace.Id.Value)
                                {
                                    case 1:
                                        hardware.PressureVacuumOffsets1 = offsets;
                                        break;
                                    case 2:
                                        hardware.PressureVacuumOffsets2 = offsets;
                                        break;
                                }
                            }
                            else if (calibrated)
                            {
                                // update the DAQM2 offsets
                                switch (trace.Id.Value)
                                {
                                    case 1:
                                        ScopeConfiguration.Instance.SetDAQM2ProbeOffsets(trace.Id.Value, trace.Probe.Type, hardware.PressureVacuumOffsets1);
                                        break;
                                    case 2:
                                        ScopeConfiguration.Instance.SetDAQM2ProbeOffsets(trace.Id.Value, trace.Probe.Type, hardware.PressureVacuumOffsets2);
                                        break;
                                }
                            }

                            // notify controller
                            if (callbacks != null)
                            {
                                // Sent whether calibration succeeded, failed or was cancelled.
                                callbacks.CallbackProbeCalibrationUpdate(new ProbeCalibrationUpdateEventArgs(trace.Id, calibrated, scopeSettings));
                            }
                        }
                        else if (trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS ||
                                 trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_DIODE)
                        {
                            // get current OBDELIA settings and channel settings
                            ObdeliaSettings origSettings = hardware.ObdeliaSettings;

                            // make sure the hardware settings are up-to-date
                            ObdeliaSettings obdeliaSettings;
                            // Same settings snapshot and validation as the pressure path, but the
                            // validated settings go to OhmsCalibration unchanged.
                            ValidateSettings validateSettings = new ValidateSettings();
                            validateSettings.Validate(scopeSettings, out obdeliaSettings);

                            bool calibrated = false;
                            bool cancelled = false;
                            string title = trace.Id.ToString() + " " + trace.Probe.Name;

                            OhmsCalibration(title, obdeliaSettings, hardware, out calibrated, out cancelled);

                            trace.Calibrated = calibrated;
                            trace.CalibrationCancelled = cancelled;

                            // restore orginal OBDELIA settings
                            hardware.ObdeliaSettings = origSettings;

                            // On cancel, the stored lead resistances are loaded into the hardware.
                            // On success, the hardware's new values are saved to the
                            // configuration.
                            if (cancelled)
                            {
                                // if calibration cancelled then get the DAQM2 default values
                                float[] resistances = ScopeConfiguration.Instance.GetDAQM2OhmsResistance();

                                hardware.OhmsLeadResistances = resistances;
                            }
                            else if (calibrated)
                            {
                                // update the DAQM2 offsets
                                ScopeConfiguration.Instance.SetDAQM2OhmsResistance(hardware.OhmsLeadResistances);
                            }

                            // notify controller
                            if (callbacks != null)
                            {
                                callbacks.CallbackProbeCalibrationUpdate(new ProbeCalibrationUpdateEventArgs(trace.Id, calibrated, scopeSettings));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After the user agrees, reads the channel on the 500 mV scale until the absolute reading
        /// is within 0.05. On success it reads each scale from 5 mV to 50 mV and stores every
        /// reading as that scale's offset. After a failure the user may retry or give up, and
        /// giving up restores the previous offsets and sets cancelled. Null hardware or an
        /// exception leaves both flags false.
        /// </summary>
        protected void PressureVacuumCalibration(int channelIndex, string title, ObdeliaSettings obdeliaSettings, ObdeliaHardware hardware, out bool calibrated, out bool cancelled)
        {
            calibrated = false;
            cancelled = false;

            if (hardware == null)
            {
                calibrated = false;
                cancelled = false;
                return;
            }
            Form parent = Form.ActiveForm;
            DialogResult answer = DialogResult.No;
            
            using (ScopeMessageBox aboutBox = new ScopeMessageBox())
            {
                answer = aboutBox.Show(parent, Properties.Resources.VacuumProbeCalibrationMessage, title, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            }
            if (parent != null)
            {
                parent.Refresh();
            }

            // Declining marks the trace cancelled without touching its offsets.
            if (DialogResult.Yes == answer)
            {
                // save existing offsets for this channel
                float[] savedOffsets;

                // The channel's offsets are set to null while measuring; savedOffsets lets a
                // give-up restore them.
                if (channelIndex == 0)
                {
                    savedOffsets = hardware.PressureVacuumOffsets1;
                    hardware.PressureVacuumOffsets1 = null;
                }
                else
                {
                    savedOffsets = hardware.PressureVacuumOffsets2;
                    hardware.PressureVacuumOffsets2 = null;
                }

                float diodeOffsetEstimate = 0F;
                ReadOnlyCollection<ObdeliaScale> scales;

                try
                {
                    // need to read from the 500mV scale to get the offsets we need
                    scales = obdeliaSettings.GetScaleList((channelIndex == 0) ? ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1 : ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2);       // 500 mV is the 4th entry (index 3)
                    // Index 3 requires the scale list to have at least four entries.
                    if (channelIndex == 0)
                        obdeliaSettings.ChannelSoftwareScale1 = scales[3].Value;
                    else
                        obdeliaSettings.ChannelSoftwareScale2 = scales[3].Value;

                    // Loops until success or a give-up. Each failed pass asks the user before
                    // trying again.
                    while (false == calibrated && false == cancelled)
                    {
                        diodeOffsetEstimate = ReadPressureVacuumVoltage(hardware, obdeliaSettings, channelIndex);

                        if (System.Math.Abs(diodeOffsetEstimate) <= m_maxPressureVacuumOffset)
                        {
                            calibrated = true;

                            // need to calibrate our 5mV, 20 mV and 50 mV scales
                            using (ScopeMessageBox aboutBox = new ScopeMessageBox())
                            {
                                parent = Form.ActiveForm;
                                aboutBox.StartPosition = FormStartPosition.CenterScreen;
                                // The progress box stays up, centred on screen, while the scales
                                // are read, and closes when the using block ends.
                                aboutBox.ShowModeless(parent,
                                                      Properties.Resources.CalibratingAllScales,
                                                      title,
                                                      MessageBoxIcon.Information);
                                aboutBox.Refresh();

                                // Indexed by each scale's Code. Scales outside the 5–50 mV range,
                                // and codes out of range, leave a 0 entry.
                                float[] tempOffsets = new float[scales.Count];

                                for (int i = 0; i < scales.Count; i++)  // only the legal pressure/vacuum scales are read
                                {
                                    // The comparison uses the enum order of scale ids, so every id
                                    // declared between 5 mV and 50 mV is included.
                                    if (scales[i].Scale >= ObdeliaScale.ObdeliaScaleId.ObdeliaScaleId_5mV &&
                                        scales[i].Scale <= ObdeliaScale.ObdeliaScaleId.ObdeliaScaleId_50mV)
                                    {
                                        if (channelIndex == 0)
                                            obdeliaSettings.ChannelSoftwareScale1 = scales[i].Value;
                                        else
                                            obdeliaSettings.ChannelSoftwareScale2 = scales[i].Value;

                                        diodeOffsetEstimate = ReadPressureVacuumVoltage(hardware, obdeliaSettings, channelIndex);

                                        if (System.Math.Abs(diodeOffsetEstimate) <= m_maxPressureVacuumOffset)
                                        {
                                            if (scales[i].Code >= 0 && scales[i].Code < scales.Count)
                                            {
                                                tempOffsets[scales[i].Code] = diodeOffsetEstimate;
                                            }
                                        }
                                        else
                                        {
                                            // One scale out of tolerance fails the whole pass. The
                                            // remaining scales are still read, but the offsets are
                                            // discarded.
                                            calibrated = false;
                                        }
                                    }
                                }

                                if (calibrated)
                                {
                                    if (channelIndex == 0)
                                    {
                                        hardware.PressureVacuumOffsets1 = tempOffsets;
                                    }
                                    else
                                    {
                                        hardware.PressureVacuumOffsets2 = tempOffsets;
                                    }
                                }
                            }
                        }

                        // Reached both when the 500 mV reading is out of tolerance and when a
                        // smaller scale failed.
                        if (false == calibrated)
                        {
                            using (ScopeMessageBox aboutBox = new ScopeMessageBox())
                            {
                                answer = aboutBox.Show(parent,
                                                       Properties.Resources.ProbeCalibrationFailedMessage,
                                                        title,
                                                        MessageBoxButtons.YesNo,
                                                        MessageBoxIcon.Warning);
                            }

                            if (parent != null)
                            {
                                parent.Refresh();
                            }

                            // No restores the saved offsets and ends with cancelled set; Yes
                            // repeats the whole measurement.
                            if (answer == DialogResult.No)
                            {
                                if (channelIndex == 0)
                                {
                                    hardware.PressureVacuumOffsets1 = savedOffsets;
                                }
                                else
                                {
                                    hardware.PressureVacuumOffsets2 = savedOffsets;
                                }
                                calibrated = false;
                                cancelled = true;
                                break;
                            }
                        }
                    }// End of while loop
                }
                catch (System.Exception ex)
                {
                    // cancelled is still false here, so CalibrateProbe neither loads defaults nor
                    // saves offsets.
                    calibrated = false;
                    Logging.Error("Error Message: ", ex);
                }
            }
            else
            {
                calibrated = false;
                cancelled = true;
            }
        }

        /// <summary>
        /// After the user agrees, there are two phases. First, a connect prompt repeats until a
        /// reading drops below 100. Second, a measurement succeeds at 10 or less. For an ohms probe
        /// on channel 1, the reading on each scale becomes that scale's lead resistance; otherwise
        /// the single reading becomes the diode voltage offset. Cancel at the prompt or No at a
        /// failure restores both saved values and sets cancelled.
        /// </summary>
        protected void OhmsCalibration(string title, ObdeliaSettings obdeliaSettings, ObdeliaHardware hardware, out bool calibrated, out bool cancelled)
        {
            calibrated = false;
            cancelled = false;

            // Unlike a refused prompt, null hardware leaves cancelled false.
            if (hardware == null)
            {
                calibrated = false;
                return;
            }

            bool looping = true;
            DialogResult answer = System.Windows.Forms.DialogResult.No;
            Form parent = Form.ActiveForm;

            using (ScopeMessageBox aboutBox = new ScopeMessageBox())
            {
                answer = aboutBox.Show(parent,
                                        Properties.Resources.OhmsProbeCalibrationMessage,
                                        title,
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Information);
            }

            if (parent != null)
            {
                parent.Refresh();
            }

            if (DialogResult.Yes == answer)
            {
                // Both corrections are cleared while measuring. The saved copies are restored on
                // cancel, and on success the one not being calibrated is restored.
                float[] saveOhmsLeadResistances = hardware.OhmsLeadResistances;
                hardware.OhmsLeadResistances = null;
                float saveDiodeVoltageOffset = hardware.DiodeVoltageOffset;
                hardware.DiodeVoltageOffset = 0F;
                float digitalReading = 0F;

                try
                {
                    ReadOnlyCollection<ObdeliaScale> scales = obdeliaSettings.GetScaleList(ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1);

                    // Only channel 1 settings are used. An ohms probe starts on the first scale in
                    // the list; anything else uses software scale 2.
                    if (obdeliaSettings.ChannelProbe1 == ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_DMM_Ohms)
                    {
                        obdeliaSettings.ChannelSoftwareScale1 = scales[0].Value;
                    }
                    else
                    {
                        obdeliaSettings.ChannelSoftwareScale1 = 2F;
                    }

                    // Example: readings of 250 then 40 bring up the prompt twice and leave the
                    // loop with 40, which phase two then rereads against the limit of 10. A
                    // missing digital value reads as float.MaxValue and keeps this loop going.
                    do
                    {
                        using (ScopeMessageBox aboutBox = new ScopeMessageBox())
                        {
                            answer = aboutBox.Show(parent,
                                                    Properties.Resources.OhmsProbeCalibrationConnectMessage,
                                                    title,
                                                    MessageBoxButtons.OKCancel,
                                            MessageBoxIcon.Information);
                        }

                        if (parent != null)
                        {
                            parent.Refresh();
                        }

                        if (answer == DialogResult.Cancel)
                        {
                            // Setting looping to false skips the second phase, and break leaves
                            // the do-while.
                            looping = false;
                            hardware.OhmsLeadResistances = saveOhmsLeadResistances;
                            hardware.DiodeVoltageOffset = saveDiodeVoltageOffset;
                            calibrated = false;
                            cancelled = true;
                            break;
                        }

                        digitalReading = ReadDigitalReading(hardware, obdeliaSettings);

                    } while (digitalReading >= m_maxLeadsShortedValue);   // Wait for the user to short the probes


                    if (looping)
                    {
                        do
                        {
                            digitalReading = ReadDigitalReading(hardware, obdeliaSettings);

                            // A reading between 10 and 100 passed the first phase but fails here
                            // and goes to the retry prompt.
                            if (digitalReading <= m_maxTestLeadResistance)
                            {
                                calibrated = true;

                                using (ScopeMessageBox aboutBox = new ScopeMessageBox())
                                {
                                    aboutBox.StartPosition = FormStartPosition.CenterScreen;
                                    aboutBox.ShowModeless(null,
                                                          Properties.Resources.CalibratingAllScales,
                                                          title,
                                                          MessageBoxIcon.Information);
                                    aboutBox.Refresh();

                                    // For an ohms probe, each scale is selected in turn and its
                                    // reading stored at the index of that scale's Code, skipping
                                    // out-of-range codes. The diode offset goes back to its saved
                                    // value.
                                    if (obdeliaSettings.ChannelProbe1 == ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_DMM_Ohms)
                                    {
                                        float[] values = new float[scales.Count];

                                        foreach (ObdeliaScale scale in scales)
                                        {
                                            obdeliaSettings.ChannelSoftwareScale1 = scale.Value;

                                            digitalReading = ReadDigitalReading(hardware, obdeliaSettings);

                                            if (scale.Code >= 0 && scale.Code < scales.Count)
                                            {
                                                values[scale.Code] = digitalReading;
                                            }
                                        }

                                        hardware.OhmsLeadResistances = values;
                                        hardware.DiodeVoltageOffset = saveDiodeVoltageOffset;
                                    }
                                    else
                                    {
                                        // For a diode probe, the passing reading becomes the
                                        // offset, and the lead resistances go back to their saved
                                        // array.
                                        hardware.DiodeVoltageOffset = digitalReading;
                                        hardware.OhmsLeadResistances = saveOhmsLeadResistances;
                                    }
                                }
                                break;
                            }
                            else
                            {
                                // Retry Cancel
                                using (ScopeMessageBox aboutBox = new ScopeMessageBox())
                                {
                                    // Yes rereads without showing the connect prompt again; No
                                    // ends the loop.
                                    answer = aboutBox.Show(parent,
                                                            Properties.Resources.ProbeCalibrationFailedMessage,
                                                            title,
                                                            MessageBoxButtons.YesNo,
                                                            MessageBoxIcon.Warning);
                                }
                                if (parent != null)
                                {
                                    parent.Refresh();
                                }
                            }

                        } while (answer != DialogResult.No);

                        // Only a No at the failure prompt gets here uncalibrated, because success
                        // breaks out with calibrated set to true.
                        if (false == calibrated)
                        {
                            hardware.OhmsLeadResistances = saveOhmsLeadResistances;
                            hardware.DiodeVoltageOffset = saveDiodeVoltageOffset;
                            calibrated = false;
                            cancelled = true;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // cancelled stays false, so CalibrateProbe neither loads defaults nor saves
                    // values.
                    calibrated = false;
                    Logging.Error("Error Message: ", ex);
                }
            }
            else
            {
                calibrated = false;
                cancelled = true;
            }
        }

        /// <summary>
        /// Sends the settings, records for 400 ms with the beeper off, and returns the first
        /// digital value. With no values it returns float.MaxValue, which fails every threshold the
        /// callers use. The beeper is set back to its previous state afterwards.
        /// </summary>
        protected float ReadDigitalReading(ObdeliaHardware hardware, ObdeliaSettings obdeliaSettings)
        {
            float reading = 0F;

            if (hardware != null)
            {
                bool isBeeperOn = hardware.EnableBeeper;
                hardware.EnableBeeper = false;

                // send the settings
                hardware.ObdeliaSettings = obdeliaSettings;

                // capture data
                hardware.StartRecording();
                System.Threading.Thread.Sleep(400);

                DigitalValueList digitalValues;
                hardware.GetDigitalValues(out digitalValues);
                if (digitalValues != null)
                {
                    reading = digitalValues[0].Value;
                }
                else
                {
                    reading = float.MaxValue;
                }
                hardware.StopRecording();

                hardware.EnableBeeper = isBeeperOn;
            }

            return reading;
        }

        /// <summary>
        /// Starts recording and waits one sweep, fetches the waveforms and resets the digital
        /// min/max. It then waits a second sweep, fetches again, and returns the digital value at
        /// channelIndex, or float.MaxValue when there is none. Each wait is the sweep value times
        /// 1000 in milliseconds; for example, a value of 0.5 waits 500 ms.
        /// </summary>
        protected float ReadPressureVacuumVoltage(ObdeliaHardware hardware, ObdeliaSettings obdeliaSettings, int channelIndex)
        {
            float reading = 0F;

            if (hardware != null)
            {
                // send the settings
                hardware.ObdeliaSettings = obdeliaSettings;

                // capture one sweep of data
                hardware.StartRecording();
                System.Threading.Thread.Sleep((int)(obdeliaSettings.GetSweep().Value*1000.0F));

                WaveformList waveformValues;
                hardware.GetWaveforms(true, false, out waveformValues);
                hardware.ResetDigitalMinMax();
                System.Threading.Thread.Sleep((int)(obdeliaSettings.GetSweep().Value * 1000.0F));

                hardware.GetWaveforms(true, false, out waveformValues);

                DigitalValueList digitalValues;
                hardware.GetDigitalValues(out digitalValues);
                if (digitalValues != null)
                {
                    reading = digitalValues[channelIndex].Value;
                }
                else
                {
                    reading = float.MaxValue;
                }
                hardware.StopRecording();
            }

            return reading;
        }

    }
}
