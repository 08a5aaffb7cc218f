/*
 * Converts a ScopeSettings description into an ObdeliaSettings object for the Obdelia hardware,
 * and reports false when any setting has no Obdelia equivalent. Validate keeps the input in
 * m_scopeSettings and a fresh result in m_obdeliaSettings. It then runs the scope type, channel,
 * sweep and trigger conversions in that order, and stops at the first one that fails. Each
 * conversion method reads from m_scopeSettings, writes into m_obdeliaSettings and returns a bool.
 * Later steps read fields that earlier steps wrote: probe mapping reads the scope type, scale
 * reads the zero offset and gain, and trigger mode and level read the trigger source and the
 * channel gain and offset. Only a fully converted object is handed back to the caller.
 */
using System;

using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Hardware.Obdelia
{
    /// <summary>
    /// Holds the per-call state in two fields, so overlapping Validate calls on one instance would
    /// share and overwrite each other's input and result.
    /// </summary>
    internal class ValidateSettings
    {
        /// <summary>
        /// Input for the current Validate call; it is replaced on every call and read by every
        /// conversion method.
        /// </summary>
        private ScopeSettings m_scopeSettings = null;
        /// <summary>
        /// Result under construction; if a conversion fails it is left partly filled and is not
        /// returned through the out parameter.
        /// </summary>
        private ObdeliaSettings m_obdeliaSettings = null;

        /// <summary>
        /// Returns true and sets obdeliaSettings only when every conversion succeeds; for a null
        /// scopeSettings or any failed step it returns false and obdeliaSettings is null. A null
        /// scopeSettings is rejected before any conversion dereferences it.
        /// </summary>
        public bool Validate(ScopeSettings scopeSettings, out ObdeliaSettings obdeliaSettings)
        {
            bool success = false;

            // The out parameter must be assigned on every path, so it starts as null and is
            // replaced only after full success.
            obdeliaSettings = null;

            m_scopeSettings = scopeSettings;
            // A new object on each call keeps values written by an earlier call out of this
            // result.
            m_obdeliaSettings = new ObdeliaSettings() ;

            if ((m_scopeSettings != null) && (m_obdeliaSettings != null))
            {
                // The && chain short-circuits, so the first false step skips the rest. The order
                // is required: probe mapping reads the ScopeType set first, and the trigger level
                // reads the channel probe gain and offset that the channel step writes.
                if (ConvertToObdeliaScopeType() &&
                    ConvertToObdeliaChannels() &&
                    ConvertToObdeliaSweepHardware() &&
                    ConvertToObdeliaTrigger())
                {
                    obdeliaSettings = m_obdeliaSettings;
                    success = true;
                }
            }
            else
            {
                success = false;
            }

            return (success);
        }

        /// <summary>
        /// Maps the four supported scope types one to one; any other type returns false, so
        /// Validate converts nothing further.
        /// </summary>
        protected bool ConvertToObdeliaScopeType()
        {
            bool success = false;

            switch (m_scopeSettings.ScopeType)
            {
                case ScopeType.ScopeType_LabScope:
                    m_obdeliaSettings.ScopeType = ObdeliaSettings.ObdeliaScopeType.ObdeliaScopeType_LabScope;
                    success = true;
                    break;

                case ScopeType.ScopeType_GraphingMeter:
                    m_obdeliaSettings.ScopeType = ObdeliaSettings.ObdeliaScopeType.ObdeliaScopeType_Graphingmeter;
                    success = true;
                    break;

                case ScopeType.ScopeType_IgnitionScope:
                    m_obdeliaSettings.ScopeType = ObdeliaSettings.ObdeliaScopeType.ObdeliaScopeType_IgnitionScope;
                    success = true;
                    break;
                case ScopeType.ScopeType_DigitalMeter:
                    m_obdeliaSettings.ScopeType = ObdeliaSettings.ObdeliaScopeType.ObdeliaScopeType_DigitalMeter;
                    success = true;
                    break;
                default:
                    success = false;
                    break;
            }

            return success;
        }

        /// <summary>
        /// Converts each trace in turn to its Obdelia channel; every trace must map to a defined
        /// channel id and convert fully for the result to be true.
        /// </summary>
        protected bool ConvertToObdeliaChannels()
        {
            bool success = false;

            // Starts true, so an empty Traces collection succeeds without writing any channel
            // field.
            success = true;
            ObdeliaSettings.ObdeliaChannelId obdeliaChanneld;
            foreach (Trace trace in m_scopeSettings.Traces)
            {
                // A cast to an enum never checks its range, so the IsDefined test below is what
                // rejects an id that has no matching ObdeliaChannelId member.
                obdeliaChanneld = (ObdeliaSettings.ObdeliaChannelId)trace.Id.Value;

                if (Enum.IsDefined(typeof(ObdeliaSettings.ObdeliaChannelId), obdeliaChanneld))
                {
                    // A failing channel conversion ends the loop at once and leaves the remaining
                    // traces unconverted.
                    if (!ConvertToObdeliaChannel(trace.Id, obdeliaChanneld))
                    {
                        success = false;
                        break;
                    }
                }
                else
                {
                    // An undefined id makes the result false, but the loop goes on, so later
                    // traces can still write their channel fields before Validate reports failure.
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Runs the eleven per-channel steps in order for one trace. The first false stops the
        /// chain and leaves the fields written by the earlier steps in place. ZeroOffset and
        /// ZeroGain come before Scale because Scale reads both.
        /// </summary>
        protected bool ConvertToObdeliaChannel(TraceId traceId, ObdeliaSettings.ObdeliaChannelId channelId)
        {
            bool success = false;
            if (ConvertToObdeliaChannelDisplayed(traceId, channelId) &&
                ConvertToObdeliaChannelProbe(traceId, channelId) &&
                ConvertToObdeliaChannelProbeGain(traceId, channelId) &&
                ConvertToObdeliaChannelProbeOffset(traceId, channelId) &&
                ConvertToObdeliaChannelZeroOffset(traceId, channelId) &&
                ConvertToObdeliaChannelZeroGain(traceId, channelId) &&
                ConvertToObdeliaChannelScale(traceId, channelId) &&
                ConvertToObdeliaChannelCoupling(traceId, channelId) &&
                ConvertToObdeliaChannelGlitchCapture(traceId, channelId) &&
                ConvertToObdeliaChannelThresholdLevel(traceId, channelId) &&
                ConvertToObdeliaChannelThresholdSlope(traceId, channelId)
                )
            {
                success = true;
            }
            else
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// An enabled trace gives On and a disabled one gives Off. The value is written to channel
        /// 1 or 2, and any other channel id returns false.
        /// </summary>
        protected bool ConvertToObdeliaChannelDisplayed(TraceId traceId, ObdeliaSettings.ObdeliaChannelId channelId)
        {
            bool success = false;
            ObdeliaSettings.ObdeliaChannelDisplayed displayed = ObdeliaSettings.ObdeliaChannelDisplayed.ObdeliaChannelDisplayed_On;

            // Traces is indexed by the TraceId, so each step looks up the same trace that
            // ConvertToObdeliaChannels is visiting.
            if (m_scopeSettings.Traces[traceId].Enabled.Value == true)
            {
                displayed = ObdeliaSettings.ObdeliaChannelDisplayed.ObdeliaChannelDisplayed_On;
            }
            else
            {
                displayed = ObdeliaSettings.ObdeliaChannelDisplayed.ObdeliaChannelDisplayed_Off;
            }

            switch(channelId)
            {
                case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1:
                    m_obdeliaSettings.ChannelDisplayed1 = displayed;
                    success = true;
                    break;
                case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2:
                    m_obdeliaSettings.ChannelDisplayed2 = displayed;
                    success = true;
                    break;
                default:
                    success = false;
                    break;
            }
            return success;
        }

        /// <summary>
        /// Chooses the Obdelia probe mode from the trace's probe type and the already set scope
        /// type, and records whether the probe belongs to the pressure or vacuum group. Probe types
        /// with no mapping return false without writing any channel field.
        /// </summary>
        protected bool ConvertToObdeliaChannelProbe(TraceId traceId, ObdeliaSettings.ObdeliaChannelId channelId)
        {
            bool success = false;
            ObdeliaSettings.ObdeliaChannelProbe probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead;

            // Only the four-member pressure and vacuum group below sets this flag; other probes
            // that share its meter rule leave it false.
            bool isPressureOrVacuum = false;

            switch (m_scopeSettings.Traces[traceId].Probe.Type)
            {
                case TraceProbe.TraceProbeType.PROBE_DIODE:
                    probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_DMM_Diode;
                    success = true;
                    break;
                // A DSP shunt amps probe has no Obdelia probe mode, so it fails the whole
                // conversion.
                case TraceProbe.TraceProbeType.PROBE_DSP_SHUNT_AMPS:
                    success = false;
                    break;
                // An ignition probe is read through the plain test lead, whatever the scope type.
                case TraceProbe.TraceProbeType.PROBE_IGNITION:
                    probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead;
                    success = true;
                    break;
                case TraceProbe.TraceProbeType.PROBE_VACUUM_100:
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_100:
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_500:
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_5000:
                    {
                        // Pressure and vacuum probes read as DC volts in digital meter mode and as
                        // the test lead otherwise. This depends on ConvertToObdeliaScopeType
                        // having already set ScopeType.
                        if (m_obdeliaSettings.ScopeType == ObdeliaSettings.ObdeliaScopeType.ObdeliaScopeType_DigitalMeter)
                        {
                            probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_DMM_Vdc;
                        }
                        else
                        {
                            probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead;
                        }
                        isPressureOrVacuum = true;
                        success = true;
                    }
                    break;
                // Test lead volts and low amps probes follow the same digital meter versus test
                // lead rule as the pressure probes, but they are not flagged as pressure or
                // vacuum.
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS:
                case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20:
                case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40:
                case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60:
                    if (m_obdeliaSettings.ScopeType == ObdeliaSettings.ObdeliaScopeType.ObdeliaScopeType_DigitalMeter)
                    {
                        probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_DMM_Vdc;
                    }
                    else
                    {
                        probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead;
                    }
                    success = true;
                    break;
                case TraceProbe.TraceProbeType.PROBE_OHMS:
                    probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_DMM_Ohms;
                    success = true;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE:
                    probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead_DutyCycle;
                    success = true;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY:
                    probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead_Frequency;
                    success = true;
                    break;
                // Injector pulse width, MC dwell and DC average probe types fall through to false;
                // they have no Obdelia probe mode here.
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH:
                    success = false;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60:
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90:
                    success = false;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH:
                    probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead_PulseWidth;
                    success = true;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS:
                    probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_DMM_Vac;
                    success = true;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE:
                    success = false;
                    break;
                case TraceProbe.TraceProbeType.PROBE_CAPACITANCE:
                    probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_DMM_Capacitance;
                    success = true;
                    break;
                // These temperature, pressure and vacuum probe types use the same DC volts or test
                // lead choice, yet isPressureOrVacuum stays false for them.
                case TraceProbe.TraceProbeType.PROBE_EEDM506D_TEMPERATURE:
                case TraceProbe.TraceProbeType.PROBE_MT5030_PRESSURE:
                case TraceProbe.TraceProbeType.PROBE_MT5030_VACUUM:
                    if (m_obdeliaSettings.ScopeType == ObdeliaSettings.ObdeliaScopeType.ObdeliaScopeType_DigitalMeter)
                    {
                        probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_DMM_Vdc;
                    }
                    else
                    {
                        probe = ObdeliaSettings.ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead;
                    }
                    success = true;
                    break;
                default:
                    success = false;
                    break;
            }

            // Channel fields are written only after a successful mapping, so a failed probe type
            // leaves ChannelProbe and its pressure flag at their previous values.
            if (success)
            {
                switch (channelId)
                {
                    case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1:
                        m_obdeliaSettings.ChannelProbe1 = probe;
                        m_obdeliaSettings.ChannelIsPressureVacuumProbe1 = isPressureOrVacuum;
                        success = true;
                        break;
                    case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2:
                        m_obdeliaSettings.ChannelProbe2 = probe;
                        m_obdeliaSettings.ChannelIsPressureVacuumProbe2 = isPressureOrVacuum;
                        success = true;
                        break;
                    default:
                        success = false;
                        break;
                }
            }
            return success;
        }

        /// <summary>
        /// Copies the probe gain unchanged into the channel's field. ConvertToObdeliaTriggerLevel
        /// later divides the trigger level by this value.
        /// </summary>
        protected bool ConvertToObdeliaChannelProbeGain(TraceId traceId, ObdeliaSettings.ObdeliaChannelId channelId)
        {
            bool success = false;
            ObdeliaSettings.ObdeliaChannelId id = channelId;

            switch (id)
            {
                case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1:
                    m_obdeliaSettings.ChannelProbeGain1 = m_scopeSettings.Traces[traceId].Probe.Gain;
                    success = true;
                    break;
                case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2:
                    m_obdeliaSettings.ChannelProbeGain2 = m_scopeSettings.Traces[traceId].Probe.Gain;
                    success = true;
                    break;
                default:
                    success = false;
                    break;
            }
            return success;
        }

        /// <summary>
        /// Copies the probe offset unchanged. ConvertToObdeliaTriggerLevel adds it after dividing
        /// by the gain.
        /// </summary>
        protected bool ConvertToObdeliaChannelProbeOffset(TraceId traceId, ObdeliaSettings.ObdeliaChannelId channelId)
        {
            bool success = false;
            ObdeliaSettings.ObdeliaChannelId id = channelId;

            switch (id)
            {
                case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1:
                    m_obdeliaSettings.ChannelProbeOffset1 = m_scopeSettings.Traces[traceId].Probe.Offset;
                    success = true;
                    break;
                case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2:
                    m_obdeliaSettings.ChannelProbeOffset2 = m_scopeSettings.Traces[traceId].Probe.Offset;
                    success = true;
                    break;
                default:
                    success = false;
                    break;
            }
            return success;
        }


        /// <summary>
        /// Computes each channel's software scale from the zero offset and zero gain, so
        /// ConvertToObdeliaChannelZeroOffset and ConvertToObdeliaChannelZeroGain must have run
        /// for this channel first; ConvertToObdeliaChannel calls them earlier for that reason.
        /// </summary>
        protected bool ConvertToObdeliaChannelScale(TraceId traceId, ObdeliaSettings.ObdeliaChannelId channelId)
        {
            bool success = false;
            double value = 5;

            Trace trace = m_scopeSettings.Traces[traceId];
            ObdeliaSettings.ObdeliaChannelId id = channelId;

            switch (id)
            {
                case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1:
                    // For PROBE_VACUUM_100 the zero offset is -0.5, so the scale is 0.1 - (-0.5) =
                    // 0.6. PROBE_MT5030_VACUUM is not in the zero offset list, so its offset is 0
                    // and its scale is 0.1.
                    if ((trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_VACUUM_100) ||
                        (trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_MT5030_VACUUM))
                    {
                        value = 0.1 - m_obdeliaSettings.ChannelZeroOffset1;
                    }
                    else
                    {
                        // For example, full scale 100, probe gain 20, zero gain 1, probe offset 0
                        // and zero offset -0.5 give 100 / 20 + (0 + 0.5) = 5.5. The divisor is
                        // converted to double, so a zero product yields infinity or NaN instead of
                        // throwing.
                        value = ((double)trace.Scale.FullScaleValue /
                                (double)(trace.Scale.ProbeGain * m_obdeliaSettings.ChannelZeroGain1)) +
                                (trace.Scale.ProbeOffset - m_obdeliaSettings.ChannelZeroOffset1);
                    }
                    // The double result is narrowed to float to fit the settings field.
                    m_obdeliaSettings.ChannelSoftwareScale1 = (float)value;
                    success = true;
                    break;
                case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2:
                    if ((trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_VACUUM_100) ||
                        (trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_MT5030_VACUUM))
                    {
                        value = 0.1 - m_obdeliaSettings.ChannelZeroOffset2;
                    }
                    else
                    {
                        value = ((double)trace.Scale.FullScaleValue /
                                (double)(trace.Scale.ProbeGain * m_obdeliaSettings.ChannelZeroGain2)) +
                                (trace.Scale.ProbeOffset - m_obdeliaSettings.ChannelZeroOffset2);
                    }
                    m_obdeliaSettings.ChannelSoftwareScale2 = (float)value;
                    success = true;
                    break;
                default:
                    success = false;
                    break;
            }

            return success;
        }

        /// <summary>
        /// Maps DC and AC coupling directly; any other coupling value returns false and leaves the
        /// channel's coupling untouched.
        /// </summary>
        protected bool ConvertToObdeliaChannelCoupling(TraceId traceId, ObdeliaSettings.ObdeliaChannelId channelId)
        {
            bool success = false;
            ObdeliaSettings.ObdeliaChannelCoupling coupling = ObdeliaSettings.ObdeliaChannelCoupling.ObdeliaChannelCoupling_DC;

            switch (m_scopeSettings.Traces[traceId].Coupling.Value)
            {
                case TraceCoupling.TraceCouplingType.Coupling_DC:
                    coupling = ObdeliaSettings.ObdeliaChannelCoupling.ObdeliaChannelCoupling_DC;
                    success = true;
                    break;
                case TraceCoupling.TraceCouplingType.Coupling_AC:
                    coupling = ObdeliaSettings.ObdeliaChannelCoupling.ObdeliaChannelCoupling_AC;
                    success = true;
                    break;
                default:
                    success = false;
                    break;
            }

            if (success)
            {
                switch (channelId)
                {
                    case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1:
                        m_obdeliaSettings.ChannelCoupling1 = coupling;
                        success = true;
                        break;
                    case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2:
                        m_obdeliaSettings.ChannelCoupling2 = coupling;
                        success = true;
                        break;
                    default:
                        success = false;
                        break;
                }
            }
            return success;
        }

        /// <summary>
        /// Glitch capture follows the trace's peak detect setting: Disabled and Off both turn it
        /// off, On turns it on, and any other status fails.
        /// </summary>
        protected bool ConvertToObdeliaChannelGlitchCapture(TraceId traceId, ObdeliaSettings.ObdeliaChannelId channelId)
        {
            bool success = false;
            ObdeliaSettings.ObdeliaChannelGlitchCapture glitchCapture = ObdeliaSettings.ObdeliaChannelGlitchCapture.ObdeliaChannelGlitchCapture_Off;

            switch (m_scopeSettings.Traces[traceId].PeakDetect.Value)
            {
                case TracePeakDetect.PeakDetectStatus.Disabled:
                case TracePeakDetect.PeakDetectStatus.Off:
                    glitchCapture = ObdeliaSettings.ObdeliaChannelGlitchCapture.ObdeliaChannelGlitchCapture_Off;
                    success = true;
                    break;
                case TracePeakDetect.PeakDetectStatus.On:
                    glitchCapture = ObdeliaSettings.ObdeliaChannelGlitchCapture.ObdeliaChannelGlitchCapture_On;
                    success = true;
                    break;
                default:
                    success = false;
                    break;
            }

            if (success)
            {
                switch (channelId)
                {
                    case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1:
                        m_obdeliaSettings.ChannelGlitchCapture1 = glitchCapture;
                        success = true;
                        break;
                    case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2:
                        m_obdeliaSettings.ChannelGlitchCapture2 = glitchCapture;
                        success = true;
                        break;
                    default:
                        success = false;
                        break;
                }
            }
            return success;
        }

        /// <summary>
        /// Copies the trace's first threshold value as the channel's threshold level without
        /// conversion.
        /// </summary>
        protected bool ConvertToObdeliaChannelThresholdLevel(TraceId traceId, ObdeliaSettings.ObdeliaChannelId channelId)
        {
            bool success = false;
            ObdeliaSettings.ObdeliaChannelId id = channelId;

            switch (id)
            {
                case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1:

                        m_obdeliaSettings.ChannelThresholdLevel1 = m_scopeSettings.Traces[traceId].ThresholdValue1.Value;
                    success = true;
                    break;
                case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2:
                    m_obdeliaSettings.ChannelThresholdLevel2 = m_scopeSettings.Traces[traceId].ThresholdValue1.Value;
                    success = true;
                    break;
                default:
                    success = false;
                    break;
            }
            return success;
        }

        /// <summary>
        /// A Down slope maps to Falling and an Up slope to Rising; any other slope fails and
        /// nothing is written.
        /// </summary>
        protected bool ConvertToObdeliaChannelThresholdSlope(TraceId traceId, ObdeliaSettings.ObdeliaChannelId channelId)
        {
            bool success = false;
            ObdeliaSettings.ObdeliaChannelThresholdSlope thresholdSlope = ObdeliaSettings.ObdeliaChannelThresholdSlope.ObdeliaChannelThresholdSlope_Rising;

            switch (m_scopeSettings.Traces[traceId].ThresholdSlope.Slope)
            {
                case ThresholdSlope.ThresholdSlopeType.Down:
                    thresholdSlope = ObdeliaSettings.ObdeliaChannelThresholdSlope.ObdeliaChannelThresholdSlope_Falling;
                    success = true;
                    break;
                case ThresholdSlope.ThresholdSlopeType.Up:
                    thresholdSlope = ObdeliaSettings.ObdeliaChannelThresholdSlope.ObdeliaChannelThresholdSlope_Rising;
                    success = true;
                    break;
                default:
                    success = false;
                    break;
            }

            if (success)
            {
                switch (channelId)
                {
                    case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1:
                        m_obdeliaSettings.ChannelThresholdSlope1 = thresholdSlope;
                        success = true;
                        break;
                    case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2:
                        m_obdeliaSettings.ChannelThresholdSlope2 = thresholdSlope;
                        success = true;
                        break;
                    default:
                        success = false;
                        break;
                }
            }
            return success;
        }

        /// <summary>
        /// Gives a zero offset of -0.5 to 100 vacuum, 100 and 500 pressure probes, and to the 5000
        /// pressure probe only when it is DC coupled. Every other probe, the MT5030 types included,
        /// gets 0. ConvertToObdeliaChannelScale subtracts this value.
        /// </summary>
        protected bool ConvertToObdeliaChannelZeroOffset(TraceId traceId, ObdeliaSettings.ObdeliaChannelId channelId)
        {
            bool success = false;
            float value = 0;

            Trace trace = m_scopeSettings.Traces[traceId];

            if ((trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_VACUUM_100) || 
                (trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_PRESSURE_100) || 
                (trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_PRESSURE_500) || 
                ((trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_PRESSURE_5000) &&
                    (trace.Coupling.Value == TraceCoupling.TraceCouplingType.Coupling_DC)))
            {
                value = -0.5f;
            }

            switch (channelId)
            {
                case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1:
                    m_obdeliaSettings.ChannelZeroOffset1 = value;
                    success = true;
                    break;
                case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2:
                    m_obdeliaSettings.ChannelZeroOffset2 = value;
                    success = true;
                    break;

                default:
                    success = false;
                    break;
            }

            return success;
        }

        /// <summary>
        /// A zero gain of -1 is used when the probe's IsVacuumProbe check reports a vacuum type,
        /// otherwise 1. ConvertToObdeliaChannelScale multiplies the probe gain by it in the
        /// divisor.
        /// </summary>
        protected bool ConvertToObdeliaChannelZeroGain(TraceId traceId, ObdeliaSettings.ObdeliaChannelId channelId)
        {
            bool success = false;
            float value = 1;

            Trace trace = m_scopeSettings.Traces[traceId];
            
            if(trace.Probe.IsVacuumProbe(trace.Probe.Type))
            {
                value = -1;
            }

            switch (channelId)
            {
                case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1:
                    m_obdeliaSettings.ChannelZeroGain1 = value;
                    success = true;
                    break;
                case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2:
                    m_obdeliaSettings.ChannelZeroGain2 = value;
                    success = true;
                    break;

                default:
                    success = false;
                    break;
            }
            return success;
        }
        /// <summary>
        /// Only time based sweeps are supported. It searches the hardware sweep list for an entry
        /// whose value equals the requested seconds and stores its hardware setting. With no
        /// matching entry, or with any other sweep type, it returns false.
        /// </summary>
        protected bool ConvertToObdeliaSweepHardware()
        {
            bool success = false;
            Sweep.SweepType type = m_scopeSettings.Sweep.Type;

            if (type == Sweep.SweepType.Time)
            {
                success = false;

                foreach (ObdeliaSweep sweep in m_obdeliaSettings.GetSweepList())
                {
                    // The comparison is exact after narrowing Seconds to float, so a requested
                    // time only matches a listed value that equals it exactly once converted to
                    // float.
                    if (sweep.Value == (float)m_scopeSettings.Sweep.Seconds)
                    {
                        m_obdeliaSettings.SweepHardware = sweep.SweepHardware;
                        success = true;
                        break;
                    }
                }
            }
            else
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// The source must be converted first, because ConvertToObdeliaTriggerMode and
        /// ConvertToObdeliaTriggerLevel both branch on the TriggerSource it writes.
        /// </summary>
        protected bool ConvertToObdeliaTrigger()
        {
            bool success = false; 

            if (ConvertToObdeliaTriggerSource() &&

                ConvertToObdeliaTriggerMode() &&

                ConvertToObdeliaTriggerSlope() &&

                ConvertToObdeliaTriggerLevel() &&

                ConvertToObdeliaTriggerDelay())
            {
                success = true;
            }

            return success;
        }

        /// <summary>
        /// No source maps to None. A trace source maps to Channel1 or Channel2 by the associated
        /// trace's id value 1 or 2, and any other id fails.
        /// </summary>
        protected bool ConvertToObdeliaTriggerSource()
        {
            bool success = false;

            switch (m_scopeSettings.SelectedTriggers.Source.Type)
            {
                case TriggerSource.SourceType.None:
                    m_obdeliaSettings.TriggerSource = ObdeliaSettings.ObdeliaTriggerSource.ObdeliaTriggerSource_None;
                    success = true;
                    break;
                case TriggerSource.SourceType.Trace:
                    // A trace source without an associated trace cannot name a channel, so it
                    // fails.
                    if (m_scopeSettings.SelectedTriggers.AssociatedTrace != null)
                    {
                        switch (m_scopeSettings.SelectedTriggers.AssociatedTrace.Id.Value)
                        {
                            case 1:
                                m_obdeliaSettings.TriggerSource = ObdeliaSettings.ObdeliaTriggerSource.ObdeliaTriggerSource_Channel1;
                                success = true;
                                break;
                            case 2:
                                m_obdeliaSettings.TriggerSource = ObdeliaSettings.ObdeliaTriggerSource.ObdeliaTriggerSource_Channel2;
                                success = true;
                                break;
                            default:
                                success = false;
                                break;
                        }
                    }
                    else
                    {
                        success = false;
                    }
                    break;
                // Cylinder triggering and any unlisted source type have no Obdelia equivalent and
                // fail.
                case TriggerSource.SourceType.Cylinder:
                default:
                    success = false;
                    break;
            }
            return success;
        }

        /// <summary>
        /// Normal and Auto map directly and any other mode fails. The return value reflects only
        /// the requested mode, even when the check below forces Automatic.
        /// </summary>
        protected bool ConvertToObdeliaTriggerMode()
        {
            bool success = false;

            switch (m_scopeSettings.SelectedTriggers.Mode.Value)
            {
                case TriggerMode.TriggerModeType.Normal:
                    m_obdeliaSettings.TriggerMode = ObdeliaSettings.ObdeliaTriggerMode.ObdeliaTriggerMode_Normal;
                    success = true;
                    break;
                case TriggerMode.TriggerModeType.Auto:
                    m_obdeliaSettings.TriggerMode = ObdeliaSettings.ObdeliaTriggerMode.ObdeliaTriggerMode_Automatic;
                    success = true;
                    break;
                default:
                    success = false;
                    break;
            }

            // With no trigger source the device cannot wait for an edge, so automatic mode is
            // forced whatever mode was requested. This relies on ConvertToObdeliaTriggerSource
            // running first.
            if (m_obdeliaSettings.TriggerSource == ObdeliaSettings.ObdeliaTriggerSource.ObdeliaTriggerSource_None)
            {
                m_obdeliaSettings.TriggerMode = ObdeliaSettings.ObdeliaTriggerMode.ObdeliaTriggerMode_Automatic;
            }

            return success;
        }

        /// <summary>
        /// Maps Down to Falling and Up to Rising. It then reverses the result when the selected
        /// trigger's associated trace is marked inverted.
        /// </summary>
        protected bool ConvertToObdeliaTriggerSlope()
        {
            bool success = false;

            switch (m_scopeSettings.SelectedTriggers.Slope.Value)
            {
                case TriggerSlope.SlopeType.Down:
                    m_obdeliaSettings.TriggerSlope = ObdeliaSettings.ObdeliaTriggerSlope.ObdeliaTriggerSlope_Falling;
                    success = true;
                    break;
                case TriggerSlope.SlopeType.Up:
                    m_obdeliaSettings.TriggerSlope = ObdeliaSettings.ObdeliaTriggerSlope.ObdeliaTriggerSlope_Rising;
                    success = true;
                    break;
                default:
                    success = false;
                    break;
            }

            // With an inverted trace, a requested Up slope becomes Falling and Down becomes
            // Rising. A trace that is missing or not inverted leaves the slope as mapped.
            if ((m_scopeSettings.Triggers.SelectedTrigger.AssociatedTrace != null) && (m_scopeSettings.Triggers.SelectedTrigger.AssociatedTrace.Inverted.Value == true))
            {
                if (m_obdeliaSettings.TriggerSlope == ObdeliaSettings.ObdeliaTriggerSlope.ObdeliaTriggerSlope_Falling)
                {
                    m_obdeliaSettings.TriggerSlope = ObdeliaSettings.ObdeliaTriggerSlope.ObdeliaTriggerSlope_Rising;
                }
                else
                {
                    m_obdeliaSettings.TriggerSlope = ObdeliaSettings.ObdeliaTriggerSlope.ObdeliaTriggerSlope_Falling;
                }
            }

            return success;
        }

        /// <summary>
        /// Converts the trigger level to volts for the chosen channel, or passes it through
        /// unchanged when there is no source. It returns true for every handled source.
        /// </summary>
        protected bool ConvertToObdeliaTriggerLevel()
        {
            bool success = false;
            // The level is narrowed to float before the division, so the arithmetic below runs in
            // float; a zero probe gain gives infinity rather than an exception.
            float usageValue = (float)m_scopeSettings.SelectedTriggers.Level.Value;
            float voltValue = 0;

            switch (m_obdeliaSettings.TriggerSource)
            {
                case ObdeliaSettings.ObdeliaTriggerSource.ObdeliaTriggerSource_Channel1:
                    // Converts the trigger level from display units back to volts by dividing by
                    // the probe gain and adding the probe offset. For example, level 100 with gain
                    // 50 and offset 0.5 gives 100 / 50 + 0.5 = 2.5. This depends on
                    // ConvertToObdeliaTriggerSource having set the source, and on channel
                    // conversion having filled in the gain and offset.
                    voltValue = ((usageValue / m_obdeliaSettings.ChannelProbeGain1) + m_obdeliaSettings.ChannelProbeOffset1);
                    break;
                // Same conversion as channel 1, using channel 2's probe gain and offset.
                case ObdeliaSettings.ObdeliaTriggerSource.ObdeliaTriggerSource_Channel2:
                    voltValue = ((usageValue / m_obdeliaSettings.ChannelProbeGain2) + m_obdeliaSettings.ChannelProbeOffset2);
                    break;
                // With no trigger source there is no probe to undo, so the level is kept as given.
                case ObdeliaSettings.ObdeliaTriggerSource.ObdeliaTriggerSource_None:
                    voltValue = usageValue;
                    break;
                default:
                    // This is reached only if TriggerSource holds a value other than the three
                    // handled here. That cannot happen after a successful
                    // ConvertToObdeliaTriggerSource, but it would throw instead of returning
                    // false.
                    throw new Exception("Invalid ObdeliaTraceScale");
            }
            m_obdeliaSettings.TriggerLevel = voltValue;
            success = true;

            return success;
        }

        /// <summary>
        /// Copies the trigger delay, narrowed to float, with no range check, so this step never
        /// fails.
        /// </summary>
        protected bool ConvertToObdeliaTriggerDelay()
        {
            bool success = false;

            m_obdeliaSettings.TriggerDelay = (float)m_scopeSettings.SelectedTriggers.Delay.Value;
            success = true;

            return success;
        }
    }
}
