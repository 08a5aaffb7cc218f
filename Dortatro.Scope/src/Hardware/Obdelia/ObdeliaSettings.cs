/*
 * Holds the acquisition module's settings for both channels and the trigger, and maps each
 * channel's probe and software scale to a hardware range. All values sit in one Values struct, so
 * the copy constructor duplicates them in one assignment, and Equals and GetHashCode both work on
 * that struct's value equality. GetScaleList picks a static range list by probe, and GetScale
 * walks that list to the first range large enough. ObdeliaCommands sends the range code and its
 * full-scale value in the CH line and also uses the code to index its calibration offsets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dortatro.Scope.Hardware.Obdelia
{
    /// <summary>
    /// The acquisition module's settings, filled from the scope settings by ValidateSettings and
    /// sent by ObdeliaCommands.StartRecording. Members ending in 1 or 2 belong to that channel.
    /// The enum values are the numbers sent to the module.
    /// </summary>
    class ObdeliaSettings
    {
        #region Enums

        /// <summary>
        /// Sent as the SCOPE command's first field, so these numbers are what the module receives.
        /// </summary>
        public enum ObdeliaScopeType { ObdeliaScopeType_LabScope = 0, ObdeliaScopeType_Graphingmeter, ObdeliaScopeType_IgnitionScope, ObdeliaScopeType_DigitalMeter }

        /// <summary>
        /// Equal to the trace id values, which are cast to it.
        /// </summary>
        public enum ObdeliaChannelId { ObdeliaChannelId_1 = 1, ObdeliaChannelId_2 = 2 }

        /// <summary>
        /// Besides the CH line, On decides in ObdeliaCommands.NoPoints whether a channel without
        /// points reads as an empty array rather than null.
        /// </summary>
        public enum ObdeliaChannelDisplayed { ObdeliaChannelDisplayed_Off = 0, ObdeliaChannelDisplayed_On }

        /// <summary>
        /// Also chooses the range list in GetScaleList, and for Ohms and Diode the correction that
        /// ObdeliaCommands subtracts from the values it reads.
        /// </summary>
        public enum ObdeliaChannelProbe
        {
            ObdeliaChannelProbe_AD_TestLead = 0,
            ObdeliaChannelProbe_AD_TestLead_Frequency,
            ObdeliaChannelProbe_AD_TestLead_DutyCycle,
            ObdeliaChannelProbe_AD_TestLead_PulseWidth,
            ObdeliaChannelProbe_DMM_Vdc,
            /// <summary>
            /// For this probe the DIG reply's average is the RMS value.
            /// </summary>
            ObdeliaChannelProbe_DMM_Vac,
            /// <summary>
            /// Values read are reduced by the lead resistance stored for the selected ohms range
            /// code.
            /// </summary>
            ObdeliaChannelProbe_DMM_Ohms,
            /// <summary>
            /// Values read are reduced by one diode offset, whatever the range.
            /// </summary>
            ObdeliaChannelProbe_DMM_Diode,
            ObdeliaChannelProbe_DMM_Capacitance
        }

        public enum ObdeliaChannelCoupling { ObdeliaChannelCoupling_DC = 0, ObdeliaChannelCoupling_AC }

        public enum ObdeliaChannelGlitchCapture { ObdeliaChannelGlitchCapture_Off = 0, ObdeliaChannelGlitchCapture_On }

        public enum ObdeliaChannelThresholdSlope { ObdeliaChannelThresholdSlope_Rising = 0, ObdeliaChannelThresholdSlope_Falling }

        public enum ObdeliaTriggerSource { ObdeliaTriggerSource_None = 0, ObdeliaTriggerSource_Channel1, ObdeliaTriggerSource_Channel2 }

        public enum ObdeliaTriggerMode { ObdeliaTriggerMode_Automatic = 0, ObdeliaTriggerMode_Normal }

        public enum ObdeliaTriggerSlope { ObdeliaTriggerSlope_Rising = 0, ObdeliaTriggerSlope_Falling }

        #endregion

        #region Member Variables

        /// <summary>
        /// Per-channel values. GetChannel returns a copy of this struct, so the properties write
        /// m_v.Ch1 or m_v.Ch2 in place.
        /// </summary>
        private struct Channel
        {
            public ObdeliaChannelDisplayed Displayed;
            public ObdeliaChannelProbe Probe;
            /// <summary>
            /// Used only when the probe is neither ohms nor diode; values read are then reduced by
            /// this channel's pressure/vacuum offset for the range code.
            /// </summary>
            public bool IsPressureVacuumProbe;
            /// <summary>
            /// ProbeGain and ZeroGain start at 1 in the default constructor; SoftwareScale chooses
            /// the range and the precision; ThresholdLevel is sent in the CH line.
            /// </summary>
            public float ProbeGain, ProbeOffset, ZeroOffset, ZeroGain, SoftwareScale, ThresholdLevel;
            public ObdeliaChannelCoupling Coupling;
            public ObdeliaChannelGlitchCapture GlitchCapture;
            public ObdeliaChannelThresholdSlope ThresholdSlope;
        }

        /// <summary>
        /// All values in one struct, so a copy and a value comparison each take one statement.
        /// </summary>
        private struct Values
        {
            public ObdeliaScopeType ScopeType;
            /// <summary>
            /// Sent as the SCOPE command's second field.
            /// </summary>
            public ObdeliaSweep.ObdeliaSweepHardware Sweep;
            public Channel Ch1, Ch2;
            public ObdeliaTriggerSource TriggerSource;
            public ObdeliaTriggerMode TriggerMode;
            public ObdeliaTriggerSlope TriggerSlope;
            /// <summary>
            /// Sent in TRIG formatted with the invariant culture, so the decimal separator is a
            /// period.
            /// </summary>
            public float TriggerLevel, TriggerDelay;
        }

        /// <summary>
        /// Each enum field starts at its member numbered 0, e.g. channels Off with the AD_TestLead
        /// probe, DC coupling and an Automatic trigger on no source.
        /// </summary>
        private Values m_v;

        /// <summary>
        /// Scale lists per kind of probe, ascending. Volts has 13 ranges and ohms 7, the number
        /// of offsets the configuration stores for each.
        /// </summary>
        private static readonly ReadOnlyCollection<ObdeliaScale> s_voltsScales = Scales(ObdeliaScale.ObdeliaScaleId.ObdeliaScaleId_5mV,
            0.005F, 0.02F, 0.05F, 0.5F, 1F, 2F, 5F, 10F, 20F, 50F, 100F, 200F, 500F);
        /// <summary>
        /// Codes 0 to 6, from 40 ohms to 40 megohms, index OhmsLeadResistances.
        /// </summary>
        private static readonly ReadOnlyCollection<ObdeliaScale> s_ohmsScales = Scales(ObdeliaScale.ObdeliaScaleId.ObdeliaScaleId_40Ohm,
            40F, 400F, 4E3F, 4E4F, 4E5F, 4E6F, 4E7F);
        private static readonly ReadOnlyCollection<ObdeliaScale> s_frequencyScales = Scales(ObdeliaScale.ObdeliaScaleId.ObdeliaScaleId_10Hz,
            10F, 100F, 1E3F, 1E4F, 1E5F);
        /// <summary>
        /// A single 100 percent range, so GetScale returns it whatever the software scale.
        /// </summary>
        private static readonly ReadOnlyCollection<ObdeliaScale> s_dutyCycleScales = Scales(ObdeliaScale.ObdeliaScaleId.ObdeliaScaleId_100Percent, 100F);
        private static readonly ReadOnlyCollection<ObdeliaScale> s_pulseWidthScales = Scales(ObdeliaScale.ObdeliaScaleId.ObdeliaScaleId_1ms,
            0.001F, 0.01F, 0.1F, 1F);
        /// <summary>
        /// In millifarads: 0.00004 mF is 40 nF, and 0.4 mF is 400 uF.
        /// </summary>
        private static readonly ReadOnlyCollection<ObdeliaScale> s_capacitanceScales = Scales(ObdeliaScale.ObdeliaScaleId.ObdeliaScaleId_40nF,
            0.00004F, 0.0004F, 0.004F, 0.04F, 0.4F);

        #endregion

        #region Construction

        /// <summary>
        /// Gains start at 1 rather than the zero a struct field gets; every other value stays zero.
        /// </summary>
        public ObdeliaSettings()
        {
            m_v.Ch1.ProbeGain = m_v.Ch2.ProbeGain = 1;
            m_v.Ch1.ZeroGain = m_v.Ch2.ZeroGain = 1;
        }

        /// <summary>
        /// One assignment copies every value, because both structs hold only value types;
        /// StartRecording keeps such a copy, so later changes to the caller's settings leave its
        /// corrections alone.
        /// </summary>
        public ObdeliaSettings(ObdeliaSettings settings)
        {
            m_v = settings.m_v;
        }

        #endregion

        #region Methods

        public ObdeliaSweep GetSweep()
        {
            return new ObdeliaSweep(m_v.Sweep);
        }

        /// <summary>
        /// Every sweep the module knows, in code order.
        /// </summary>
        public ReadOnlyCollection<ObdeliaSweep> GetSweepList()
        {
            List<ObdeliaSweep> sweeps = new List<ObdeliaSweep>();
            // Enum.GetValues returns the values sorted by number, which gives the code order.
            foreach (ObdeliaSweep.ObdeliaSweepHardware sweep in Enum.GetValues(typeof(ObdeliaSweep.ObdeliaSweepHardware)))
            {
                sweeps.Add(new ObdeliaSweep(sweep));
            }
            return sweeps.AsReadOnly();
        }

        /// <summary>
        /// The ranges for the probe currently set on the channel.
        /// </summary>
        public ReadOnlyCollection<ObdeliaScale> GetScaleList(ObdeliaChannelId channelId)
        {
            // Only the probe picks the list, so a pressure/vacuum probe still uses the volts
            // ranges.
            switch (GetChannel(channelId).Probe)
            {
                case ObdeliaChannelProbe.ObdeliaChannelProbe_DMM_Ohms:
                    return s_ohmsScales;
                case ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead_Frequency:
                    return s_frequencyScales;
                case ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead_DutyCycle:
                    return s_dutyCycleScales;
                case ObdeliaChannelProbe.ObdeliaChannelProbe_AD_TestLead_PulseWidth:
                    return s_pulseWidthScales;
                case ObdeliaChannelProbe.ObdeliaChannelProbe_DMM_Capacitance:
                    return s_capacitanceScales;
                // Test lead, Vdc, Vac and Diode probes.
                default:
                    return s_voltsScales;
            }
        }

        /// <summary>
        /// The smallest range that holds the channel's software scale, or the largest range when
        /// none does. Example: a software scale of 10.5 V gives the 20 V range.
        /// </summary>
        public ObdeliaScale GetScale(ObdeliaChannelId channelId)
        {
            ReadOnlyCollection<ObdeliaScale> scales = GetScaleList(channelId);
            // Abs makes a negative scale pick the same range as its magnitude; e.g. -3 and 3 both
            // give the 5 V range.
            float softwareScale = Math.Abs(GetChannel(channelId).SoftwareScale);
            foreach (ObdeliaScale scale in scales)
            {
                // A scale equal to a range's value picks that range: 20 V gives 20 V, not 50 V.
                if (scale.Value >= softwareScale)
                {
                    return scale;
                }
            }
            // A scale above every range, e.g. 800 V, gets the 500 V range; each static list has at
            // least one entry, so this index is valid.
            return scales[scales.Count - 1];
        }

        public override bool Equals(object obj)
        {
            ObdeliaSettings settings = obj as ObdeliaSettings;
            // Compares every field of both channels and the trigger; null or another type gives
            // false.
            return (settings != null) && m_v.Equals(settings.m_v);
        }

        public override int GetHashCode()
        {
            // Built from the same struct as Equals, so equal settings give equal hash codes.
            return m_v.GetHashCode();
        }

        private Channel GetChannel(ObdeliaChannelId channelId)
        {
            // Any id other than 1, including an out-of-range value cast from a trace id, reads
            // channel 2.
            return (channelId == ObdeliaChannelId.ObdeliaChannelId_1) ? m_v.Ch1 : m_v.Ch2;
        }

        private static ReadOnlyCollection<ObdeliaScale> Scales(ObdeliaScale.ObdeliaScaleId firstId, params float[] values)
        {
            List<ObdeliaScale> scales = new List<ObdeliaScale>();
            for (int i = 0; i < values.Length; i++)
            {
                // The id is the first id plus the position, so each list's ids must run
                // contiguously in ObdeliaScaleId in the same order as its values. E.g. the volts
                // entry at position 8 gets code 8 and id 5mV + 8, which is 20V.
                scales.Add(new ObdeliaScale(firstId + i, values[i], i));
            }
            return scales.AsReadOnly();
        }

        /// <summary>
        /// Decimal places for a volts range, as the USB scopes count them: up to 0.5 V gives 4,
        /// up to 5 V gives 3, up to 20 V gives 2, above that 1.
        /// </summary>
        private static int Precision(float softwareScale)
        {
            float scale = Math.Abs(softwareScale);
            // E.g. 0.5 gives 4, 0.6 gives 3, 12 gives 2 and 50 gives 1; a zero scale gives 4.
            return (scale <= 0.5F) ? 4 : (scale <= 5F) ? 3 : (scale <= 20F) ? 2 : 1;
        }

        #endregion

        #region Properties

        public ObdeliaScopeType ScopeType { get { return m_v.ScopeType; } set { m_v.ScopeType = value; } }
        public ObdeliaSweep.ObdeliaSweepHardware SweepHardware { get { return m_v.Sweep; } set { m_v.Sweep = value; } }

        /// <summary>
        /// Each setter writes the field inside m_v in place; changing a Channel returned by
        /// GetChannel would change only that copy.
        /// </summary>
        public ObdeliaChannelDisplayed ChannelDisplayed1 { get { return m_v.Ch1.Displayed; } set { m_v.Ch1.Displayed = value; } }
        public ObdeliaChannelDisplayed ChannelDisplayed2 { get { return m_v.Ch2.Displayed; } set { m_v.Ch2.Displayed = value; } }
        public ObdeliaChannelProbe ChannelProbe1 { get { return m_v.Ch1.Probe; } set { m_v.Ch1.Probe = value; } }
        public ObdeliaChannelProbe ChannelProbe2 { get { return m_v.Ch2.Probe; } set { m_v.Ch2.Probe = value; } }
        public bool ChannelIsPressureVacuumProbe1 { get { return m_v.Ch1.IsPressureVacuumProbe; } set { m_v.Ch1.IsPressureVacuumProbe = value; } }
        public bool ChannelIsPressureVacuumProbe2 { get { return m_v.Ch2.IsPressureVacuumProbe; } set { m_v.Ch2.IsPressureVacuumProbe = value; } }
        /// <summary>
        /// Gains and offsets are not part of the CH line, but they do take part in Equals.
        /// </summary>
        public float ChannelProbeGain1 { get { return m_v.Ch1.ProbeGain; } set { m_v.Ch1.ProbeGain = value; } }
        public float ChannelProbeGain2 { get { return m_v.Ch2.ProbeGain; } set { m_v.Ch2.ProbeGain = value; } }
        public float ChannelProbeOffset1 { get { return m_v.Ch1.ProbeOffset; } set { m_v.Ch1.ProbeOffset = value; } }
        public float ChannelProbeOffset2 { get { return m_v.Ch2.ProbeOffset; } set { m_v.Ch2.ProbeOffset = value; } }
        public float ChannelZeroOffset1 { get { return m_v.Ch1.ZeroOffset; } set { m_v.Ch1.ZeroOffset = value; } }
        public float ChannelZeroOffset2 { get { return m_v.Ch2.ZeroOffset; } set { m_v.Ch2.ZeroOffset = value; } }
        public float ChannelZeroGain1 { get { return m_v.Ch1.ZeroGain; } set { m_v.Ch1.ZeroGain = value; } }
        public float ChannelZeroGain2 { get { return m_v.Ch2.ZeroGain; } set { m_v.Ch2.ZeroGain = value; } }

        /// <summary>
        /// Full-scale value the channel must hold, in the probe's base unit; the module picks
        /// the range from it (see GetScale).
        /// </summary>
        public float ChannelSoftwareScale1 { get { return m_v.Ch1.SoftwareScale; } set { m_v.Ch1.SoftwareScale = value; } }
        /// <summary>
        /// A new value can move the channel to another range code, and so change which calibration
        /// offset ObdeliaCommands subtracts.
        /// </summary>
        public float ChannelSoftwareScale2 { get { return m_v.Ch2.SoftwareScale; } set { m_v.Ch2.SoftwareScale = value; } }
        public ObdeliaChannelCoupling ChannelCoupling1 { get { return m_v.Ch1.Coupling; } set { m_v.Ch1.Coupling = value; } }
        public ObdeliaChannelCoupling ChannelCoupling2 { get { return m_v.Ch2.Coupling; } set { m_v.Ch2.Coupling = value; } }
        public ObdeliaChannelGlitchCapture ChannelGlitchCapture1 { get { return m_v.Ch1.GlitchCapture; } set { m_v.Ch1.GlitchCapture = value; } }
        public ObdeliaChannelGlitchCapture ChannelGlitchCapture2 { get { return m_v.Ch2.GlitchCapture; } set { m_v.Ch2.GlitchCapture = value; } }
        /// <summary>
        /// Sent in the CH line after the scale code and full-scale value.
        /// </summary>
        public float ChannelThresholdLevel1 { get { return m_v.Ch1.ThresholdLevel; } set { m_v.Ch1.ThresholdLevel = value; } }
        public float ChannelThresholdLevel2 { get { return m_v.Ch2.ThresholdLevel; } set { m_v.Ch2.ThresholdLevel = value; } }
        public ObdeliaChannelThresholdSlope ChannelThresholdSlope1 { get { return m_v.Ch1.ThresholdSlope; } set { m_v.Ch1.ThresholdSlope = value; } }
        public ObdeliaChannelThresholdSlope ChannelThresholdSlope2 { get { return m_v.Ch2.ThresholdSlope; } set { m_v.Ch2.ThresholdSlope = value; } }

        /// <summary>
        /// Decimal places for the channel's values, from its software scale.
        /// </summary>
        public int ChannelPrecision1 { get { return Precision(m_v.Ch1.SoftwareScale); } }
        /// <summary>
        /// Uses the volts limits whatever the probe, so e.g. an ohms scale of 4000 gives 1 place.
        /// </summary>
        public int ChannelPrecision2 { get { return Precision(m_v.Ch2.SoftwareScale); } }

        /// <summary>
        /// Source, mode and slope are sent as numbers, in that order, at the start of the TRIG
        /// line.
        /// </summary>
        public ObdeliaTriggerSource TriggerSource { get { return m_v.TriggerSource; } set { m_v.TriggerSource = value; } }
        public ObdeliaTriggerMode TriggerMode { get { return m_v.TriggerMode; } set { m_v.TriggerMode = value; } }
        public ObdeliaTriggerSlope TriggerSlope { get { return m_v.TriggerSlope; } set { m_v.TriggerSlope = value; } }

        /// <summary>
        /// Trigger level in volts at the channel input.
        /// </summary>
        public float TriggerLevel { get { return m_v.TriggerLevel; } set { m_v.TriggerLevel = value; } }
        /// <summary>
        /// Sent as the last TRIG field, after the level.
        /// </summary>
        public float TriggerDelay { get { return m_v.TriggerDelay; } set { m_v.TriggerDelay = value; } }

        #endregion
    }
}
