/*
 * Turns a ScopeSettings object into the fixed per-channel, sweep, trigger and ignition values that
 * the LabScope hardware layer reads. All of the work happens in the constructor. It first builds a
 * map from hardware channel index (0 to 3) to trace id. It then walks that map to fill
 * four-element per-channel arrays, resolves the sweep, and finally works out the trigger and
 * ignition parameters. The protected helpers convert library enums to numbers (seconds, volts,
 * ohms) and pick the nearest hardware range; because the constructor calls them in a fixed order,
 * a later step can overwrite a value an earlier one set, such as the red channel's full-scale
 * value. After construction the object is read through getters (three of them also have setters),
 * and Equals compares the derived values field by field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

using Dortatro.Scope.Common.Library;
using Trace = Dortatro.Scope.Common.Library.Trace;
using TraceFilter = Dortatro.Scope.Common.Library.TraceFilter;

/// <summary>
/// The ScopeSettingsValidation class validates the ScopeSettings input to the constructor and
/// provides data values that are needed by the Labscope scopes.
/// It defaults the probe gain to 1 and the Offset to zero voltage.
/// It full scales 0 Volt to the first fullscale above zero volts.
/// </summary>
namespace Dortatro.Scope.Hardware.Dortatro
{
    /// <summary>
    /// Per-channel state lives in four-element arrays indexed by hardware channel 0 to 3, which the
    /// constructor's switch treats as yellow, green, blue and red. Any channel index outside 0..3
    /// is rejected with an exception rather than stored.
    /// </summary>
    public class ScopeSettingsValidation
    {
        /// <summary>
        /// Starting channel configurations: channel 0 holds Amplitude alone, while channels 1 to 3
        /// also carry their colour flags. The constructor replaces an entry only for an enabled
        /// trace on that channel, so absent or disabled channels keep these values.
        /// </summary>
        private LabScopeApi.ChanX_Config[] m_configs = new LabScopeApi.ChanX_Config[]
        {
            LabScopeApi.ChanX_Config.Amplitude,
            LabScopeApi.ChanX_Config.Green | LabScopeApi.ChanX_Config.Amplitude,
            LabScopeApi.ChanX_Config.Blue | LabScopeApi.ChanX_Config.Amplitude,
            LabScopeApi.ChanX_Config.Green | LabScopeApi.ChanX_Config.Blue | LabScopeApi.ChanX_Config.Amplitude
        };
        /// <summary>
        /// Trigger defaults. The constructor overwrites mode, channel, level, slope, cylinder and
        /// auto delay on every successful run, so these initial values matter only as the starting
        /// point.
        /// </summary>
        private LabScopeApi.Trig_Mode m_trig_mode = LabScopeApi.Trig_Mode.Trg_Auto;
        private LabScopeApi.Channel m_trig_channel = LabScopeApi.Channel.C1;
        private float m_trig_level = 0;
        private LabScopeApi.Slope m_trig_slope = LabScopeApi.Slope.Slope_Falling;
        private LabScopeApi.Cylinder m_trig_cyl = LabScopeApi.Cylinder.Cyl_01;
        private LabScopeApi.Sweep m_sweep = LabScopeApi.Sweep.Fix30s;
        /// <summary>
        /// Auto delay is 5000 for the Auto trigger mode and 0 for Normal mode, for the None source,
        /// and for cylinder triggering during an ignition sweep.
        /// </summary>
        private ushort m_trig_auto_delay = 5000;
        private ushort m_engine_stroke = 4;
        private ushort m_polarity_cylinder1 = 0;
        private string m_polarity = "";
        private LabScopeApi.Ign_Type m_ignition_type = LabScopeApi.Ign_Type.Conventional;
        private LabScopeApi.Cylinder m_num_cylinders = LabScopeApi.Cylinder.Cyl_01;
        /// <summary>
        /// Fields ending in 1 belong to channel 0 and fields ending in 2 belong to channel 1.
        /// Channels 2 and 3 have no pulse fields, and these defaults remain whenever channel 0 or 1
        /// is absent, disabled, or takes the LSPI ohms or diode path.
        /// </summary>
        private LabScopeApi.Slope m_pulse_slope1 = LabScopeApi.Slope.Slope_Falling;
        private LabScopeApi.Slope m_pulse_slope2 = LabScopeApi.Slope.Slope_Falling;
        private float m_pulse_threshold_1A = 0;
        private float m_pulse_threshold_2A = 0;
        private float m_pulse_threshold_1B = 0;
        private float m_pulse_threshold_2B = 0;
        private ushort m_pulse_scale1 = (ushort)40;
        private ushort m_pulse_scale2 = (ushort)40;
        /// <summary>
        /// Couplings start as AC and are replaced only for enabled channels, using the trace's
        /// coupling through ChannelCoupling.
        /// </summary>
        private Cpld.ScopeCoupling m_couplingYellow = Cpld.ScopeCoupling.Ac;
        private Cpld.ScopeCoupling m_couplingGreen = Cpld.ScopeCoupling.Ac;
        private Cpld.ScopeCoupling m_couplingBlue = Cpld.ScopeCoupling.Ac;
        private Cpld.ScopeCoupling m_couplingRed = Cpld.ScopeCoupling.Ac;
        /// <summary>
        /// Hardware voltage ranges start at the largest range; VoltsToHardwareScale replaces them
        /// for enabled channels, and an LSPI diode probe on channel 0 forces the yellow range to
        /// Volts2.
        /// </summary>
        private Cpld.ScopeScale m_scaleYellow = Cpld.ScopeScale.Volts400;
        private Cpld.ScopeScale m_scaleGreen = Cpld.ScopeScale.Volts400;
        private Cpld.ScopeScale m_scaleBlue = Cpld.ScopeScale.Volts400;
        private Cpld.ScopeScale m_scaleRed = Cpld.ScopeScale.Volts400;
        /// <summary>
        /// These keep the enum's default value unless channel 3 is enabled on M4 or M5 hardware
        /// respectively; IsDmmProbe and related code read the DMM scale only for LSPI.
        /// </summary>
        private Cpld.DspOhmsScaleM4 m_scaleRedDspOhmsM4;
        private Cpld.DspOhmsScaleM5 m_scaleRedDspOhmsM5;
        /// <summary>
        /// Copied from the selected trigger's Delay value at the end of the constructor.
        /// </summary>
        private double m_triggerDelayValue = 0;
        /// <summary>
        /// The sweep length in seconds that matches m_sweep, for example 0.005 for the 5 ms
        /// ignition sweeps.
        /// </summary>
        private double m_enumeratedSweepTime;
        private double m_updateTimeInterval = 0.1;
        /// <summary>
        /// For channel 3 on M4 or M5 hardware with an ohms probe, this entry ends up holding the
        /// chosen ohms range (for example 1000), because DspOhmsToHardwareScale overwrites the
        /// volts value.
        /// </summary>
        private float[] m_fullScaleHardwareValue = new float[] { 400f, 400f, 400f, 400f };   // hardware scale volts for each channel
        private float[] m_fullScaleTraceValue = new float[] { 400f, 400f, 400f, 400f };      // trace values for gauges
        /// <summary>
        /// All entries stay at 1 and 0. Each configured channel folds probe gain and offset into
        /// the desired range before picking a hardware scale, then explicitly resets its entry
        /// here.
        /// </summary>
        private float[] m_probeGains = new float[] { 1.0f, 1.0f, 1.0f, 1.0f };       // Product of gains between probe and signal
        private float[] m_probeOffsets = new float[] { 0f, 0f, 0f, 0f };             // Sum of Offsets between probe and signal
        private Cpld.DmmScale m_scaleRedDmmOhms;
        /// <summary>
        /// True where the trace's probe reports itself as calculated. It is cleared at the start of
        /// the channel walk and left false for the LSPI ohms and diode paths on channel 0.
        /// </summary>
        private bool[] m_isCalculatedProbes = new bool[] { false, false, false, false };
        /// <summary>
        /// Number of display decimals per channel from GetTracePrecision; it can be negative for
        /// large frequency or ohms scales.
        /// </summary>
        private int[] m_channelPrecisions = new int[] { 2, 2, 2, 2 };
        /// <summary>
        /// Entries for channels that are not configured keep the enum's zero value. IsDmmOhmsProbe
        /// and IsDmmDiodeProbe read entry 0.
        /// </summary>
        private TraceProbe.TraceProbeType[] m_ProbeTypes = new TraceProbe.TraceProbeType[4];
        /// <summary>
        /// Set from the chosen ohms range: 0 to 5 on M4 and M5 in range order, or the numeric value
        /// of the DmmScale member on LSPI.
        /// </summary>
        private int m_ohmsLeadResistanceIndex = 0;  // Index for resistance added by our probe (not test leads)
        private ScopeType m_scopeType;
        private ScopeHardwareType m_scopeHardwareType;
        /// <summary>
        /// Whether each channel is active. The constructor copies the trace's Enabled flag and, for
        /// ignition sweeps, forces the ignition channels on.
        /// </summary>
        private bool[] m_enabled = new bool[4];
        /// <summary>
        /// For non-ignition sweeps this counts every trace in the settings, enabled or not.
        /// </summary>
        private int m_numberOfChannelsInUse;
        /// <summary>
        /// Key is the hardware channel index 0 to 3 and value is the trace id (1-based). The
        /// constructor walks it to decide which channels to configure.
        /// </summary>
        private Dictionary<int, int> m_channelIndexToTraceId = new Dictionary<int, int>();

        /// <summary>
        /// Fixed desired full-scale values that VoltsToHardwareScale substitutes for calculated,
        /// injector pulse width and pressure/vacuum probes.
        /// </summary>
        private const float DEFAULT_CALCULATED_CHANNEL_SCALE = 50f;
        private const float DEFAULT_CALCULATED_INJ_PW_CHANNEL_SCALE = 50f;
        private const float DEFAULT_CHANNEL_SCALE_VOLTS = 400f;
        private const float DEFAULT_CHANNEL_SCALE_OHMS = 400f;
        private const float DEFAULT_CHANNEL_SCALE_AMPS = 400f;
        private const float DEFAULT_CHANNEL_SCALE_PRESSURE = 5f;
        /// <summary>
        /// Throws for a null argument, an unsupported hardware type, a channel index outside 0..3,
        /// duplicate channel indices, an unknown coupling, sweep, trigger or ignition value, or a
        /// sweep time with no close hardware match. Exception messages are prefixed with the method
        /// name taken from the stack frame, which here is ".ctor".
        /// </summary>
        public ScopeSettingsValidation(ScopeSettings scopeSettings)
        {
            // The whole body runs only for non-null settings and returns early; falling past this
            // block reaches the NullReferenceException at the end.
            if (scopeSettings != null)
            {
                // Used only to put the current method's name into exception messages.
                StackFrame method = new StackFrame();
                MethodBase me = method.GetMethod();
                // Only LSPI, M4 and M5 are accepted; any other hardware type stops construction
                // before any field is set.
                if ((scopeSettings.ScopeHardwareType != ScopeHardwareType.ScopeHardwareType_LSPI)
                    && (scopeSettings.ScopeHardwareType != ScopeHardwareType.ScopeHardwareType_M4)
                    && (scopeSettings.ScopeHardwareType != ScopeHardwareType.ScopeHardwareType_M5))
                {
                    throw new Exception("Invalid scopehardware type");
                }
                // The hardware type must be stored before the channel mapping, because M4 and M5
                // reroute ohms and diode traces.
                m_scopeHardwareType = scopeSettings.ScopeHardwareType;
                m_scopeType = scopeSettings.ScopeType;
                // Ignition sweeps ignore the trace list and map fixed channels. Waste spark uses
                // channels 0 and 1 for traces 1 and 2; every other ignition type uses channel 0
                // for trace 1 alone.
                if (scopeSettings.Sweep.IsIgnitionSweep())
                {
                    if (scopeSettings.Ignition.IgnitionType == Ignition.Type.WasteSpark)
                    {
                        m_numberOfChannelsInUse = 2;
                        m_channelIndexToTraceId.Add(0, 1);
                        m_channelIndexToTraceId.Add(1, (int)2);
                    }
                    else
                    {
                        m_numberOfChannelsInUse = 1;
                        m_channelIndexToTraceId.Add(0, 1);
                    }
                }
                else
                {
                    // The channel index is normally the trace id minus one, so trace 3 lands on
                    // channel 2.
                    m_numberOfChannelsInUse = scopeSettings.Traces.Count;
                    foreach (Trace trace in scopeSettings.Traces)
                    {
                        int channelIndex = trace.Id.Value - 1;
                        // On M4 and M5, ohms and diode measurements are taken on channel 3
                        // whatever the trace id. For example, an ohms trace with id 1 is stored
                        // under key 3.
                        if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4 || m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
                        {
                            if(trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS ||
                                trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_DIODE)
                            {
                                channelIndex = 3;
                            }
                        }
                        // Dictionary.Add throws ArgumentException on a repeated key. For example,
                        // on M4 an ohms trace 1 together with a trace 4 both map to channel 3 and
                        // construction fails.
                        m_channelIndexToTraceId.Add(channelIndex, (int)trace.Id.Value);
                    }
                }
                {
                    // Clears the calculated-probe flags so that only channels configured below can
                    // become true.
                    for (int k=0; k<m_isCalculatedProbes.Length; k++)
                    {
                        m_isCalculatedProbes[k] = false;
                    }
                    // Each mapped channel is handled once; channels with no entry keep every field
                    // default, including m_enabled false.
                    foreach (int chnr in m_channelIndexToTraceId.Keys) // enumerates indices of traces in use
                    {
                        // The trace is fetched by id from the settings. For ignition sweeps the
                        // fixed ids 1 and 2 must therefore exist in the trace collection.
                        TraceId Id = new TraceId(m_channelIndexToTraceId[chnr]);
                        Trace trace = scopeSettings.Traces[Id];
                        // Each case handles one hardware channel. Cases 0 and 1 also fill the
                        // pulse fields, while case 3 additionally handles DSP ohms ranges on M4
                        // and M5.
                        switch (chnr)
                        {
                            case 0:
                                // A disabled trace skips all configuration, but m_enabled for this
                                // channel is still written after the switch.
                                if (trace.Enabled.Value)
                                {
                                    // On LSPI an ohms probe on channel 0 uses the DMM range table
                                    // instead of the scope voltage ranges. The full-scale arrays
                                    // take the trace's ohms value unchanged, and m_configs[0]
                                    // keeps its initial value.
                                    if(trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS &&
                                        ScopeHardwareType.ScopeHardwareType_LSPI == m_scopeHardwareType)
                                    {
                                        DmmOhmsToHardwareScale((float)trace.Scale.FullScaleValue, out m_scaleRedDmmOhms);
                                        m_fullScaleHardwareValue[chnr] = (float)trace.Scale.FullScaleValue;
                                        m_fullScaleTraceValue[chnr] = (float)trace.Scale.FullScaleValue;
                                        // The index is the numeric value of the chosen DmmScale
                                        // member, cast through ushort.
                                        m_ohmsLeadResistanceIndex = (ushort)m_scaleRedDmmOhms;
                                    }
                                    else if (trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_DIODE &&
                                        ScopeHardwareType.ScopeHardwareType_LSPI == m_scopeHardwareType)
                                    {
                                        // On LSPI a diode probe fixes the yellow range at Volts2,
                                        // while the full-scale arrays keep the trace's own value.
                                        m_scaleYellow = Cpld.ScopeScale.Volts2;
                                        m_fullScaleHardwareValue[chnr] = (float)trace.Scale.FullScaleValue;
                                        m_fullScaleTraceValue[chnr] = (float)trace.Scale.FullScaleValue;
                                    }
                                    else
                                    {
                                        // General path for channel 0: it derives configuration
                                        // flags, pulse thresholds and slope, coupling and a
                                        // hardware voltage range from the trace.
                                        m_isCalculatedProbes[chnr] = trace.Probe.IsCalculatedProbe();
                                        m_configs[chnr] = ChannelConfig(trace, LabScopeApi.ChanX_Config.Yellow);
                                        // Threshold A comes from ThresholdValue1 and threshold B
                                        // from ThresholdValue2, both narrowed to float.
                                        m_pulse_threshold_1A = (float)trace.ThresholdValue1.Value;
                                        m_pulse_threshold_1B = (float)trace.ThresholdValue2.Value;
                                        // Only a Down threshold slope gives Falling; every other
                                        // slope value gives Rising.
                                        m_pulse_slope1 = (trace.ThresholdSlope.Slope == ThresholdSlope.ThresholdSlopeType.Down)
                                            ? LabScopeApi.Slope.Slope_Falling : LabScopeApi.Slope.Slope_Rising;
                                        m_couplingYellow = ChannelCoupling(trace);
                                        // Converts the display full scale back to volts at the
                                        // probe tip. For example, a full scale of 100 with probe
                                        // gain 10 and offset 0 asks for 10 V, which
                                        // VoltsToHardwareScale turns into the Volts10 range.
                                        float desiredVolts = (float)trace.Scale.FullScaleValue / trace.Probe.Gain + trace.Probe.Offset;
                                        // The chosen range's volts go into the hardware array
                                        // while the display full scale is kept separately on the
                                        // next line; for some probe types VoltsToHardwareScale
                                        // ignores desiredVolts.
                                        VoltsToHardwareScale(trace, desiredVolts, out m_fullScaleHardwareValue[chnr], out m_scaleYellow);
                                        m_fullScaleTraceValue[chnr] = (float)trace.Scale.FullScaleValue;
                                        // Gain and offset have already been applied through
                                        // desiredVolts, so the per-channel gain and offset are
                                        // reset to neutral values.
                                        m_probeGains[chnr] = 1.0f;
                                        m_probeOffsets[chnr] = 0f;
                                        // Pulse scale depends on the probe type and full scale;
                                        // see SetPulseScale.
                                        m_pulse_scale1 = SetPulseScale(trace);
                                    }
                                    // Recorded for every enabled channel 0 path, including the
                                    // LSPI ohms and diode branches, which IsDmmOhmsProbe and
                                    // IsDmmDiodeProbe rely on.
                                    m_ProbeTypes[chnr] = trace.Probe.Type;
                                    m_channelPrecisions[chnr] = GetTracePrecision(scopeSettings, trace);
                                }
                                break;
                            // Channel 1 mirrors the general path of channel 0 with the Green flag
                            // and the second set of pulse fields; it has no LSPI DMM special case.
                            case 1:
                                if (trace.Enabled.Value)
                                {
                                    m_isCalculatedProbes[chnr] = trace.Probe.IsCalculatedProbe();
                                    m_configs[chnr] = ChannelConfig(trace, LabScopeApi.ChanX_Config.Green);
                                    m_pulse_threshold_2A = (float)trace.ThresholdValue1.Value;
                                    m_pulse_threshold_2B = (float)trace.ThresholdValue2.Value;
                                    m_pulse_slope2 = (trace.ThresholdSlope.Slope == ThresholdSlope.ThresholdSlopeType.Down)
                                        ? LabScopeApi.Slope.Slope_Falling : LabScopeApi.Slope.Slope_Rising;
                                    m_couplingGreen = ChannelCoupling(trace);
                                    float desiredVolts = (float)trace.Scale.FullScaleValue / trace.Probe.Gain + trace.Probe.Offset;
                                    VoltsToHardwareScale(trace, desiredVolts, out m_fullScaleHardwareValue[chnr], out m_scaleGreen);
                                    m_fullScaleTraceValue[chnr] = (float)trace.Scale.FullScaleValue;
                                    m_probeGains[chnr] = 1.0f;
                                    m_probeOffsets[chnr] = 0f;
                                    m_pulse_scale2 = SetPulseScale(trace);
                                    m_ProbeTypes[chnr] = trace.Probe.Type;
                                    m_channelPrecisions[chnr] = GetTracePrecision(scopeSettings, trace);
                                }
                                break;
                            // Channel 2 does the same range and configuration work with the Blue
                            // flag but has no pulse thresholds, slope or scale.
                            case 2:
                                if (trace.Enabled.Value)
                                {
                                    m_isCalculatedProbes[chnr] = trace.Probe.IsCalculatedProbe();
                                    m_configs[chnr] = ChannelConfig(trace, LabScopeApi.ChanX_Config.Blue);
                                    m_couplingBlue = ChannelCoupling(trace);
                                    float desiredVolts = (float)trace.Scale.FullScaleValue / trace.Probe.Gain + trace.Probe.Offset;
                                    VoltsToHardwareScale(trace, desiredVolts, out m_fullScaleHardwareValue[chnr], out m_scaleBlue);
                                    m_fullScaleTraceValue[chnr] = (float)trace.Scale.FullScaleValue;
                                    m_probeGains[chnr] = 1.0f;
                                    m_probeOffsets[chnr] = 0f;
                                    m_ProbeTypes[chnr] = trace.Probe.Type;
                                    m_channelPrecisions[chnr] = GetTracePrecision(scopeSettings, trace);
                                }
                                break;
                            // Channel 3 is red. On M4 and M5 it also receives every ohms and diode
                            // trace, and it picks a DSP ohms range for them.
                            case 3:
                                if (trace.Enabled.Value)
                                {
                                    m_isCalculatedProbes[chnr] = trace.Probe.IsCalculatedProbe();
                                    m_configs[chnr] = ChannelConfig(trace, LabScopeApi.ChanX_Config.Red);
                                    m_couplingRed = ChannelCoupling(trace);
                                    // For an ohms probe, VoltsToHardwareScale ignores this value
                                    // and chooses the Volts2 range, so m_scaleRed is Volts2 in
                                    // that case.
                                    float desiredVolts = (float)trace.Scale.FullScaleValue / trace.Probe.Gain + trace.Probe.Offset;
                                    VoltsToHardwareScale(trace, desiredVolts, out m_fullScaleHardwareValue[chnr], out m_scaleRed);
                                    // LSPI hardware takes neither of the following branches, so
                                    // the DSP ohms scales stay at their default values there.
                                    if(m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4)
                                    {
                                        if (trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS)
                                        {
                                            // Same formula as desiredVolts, but the result is read
                                            // as ohms. This call overwrites
                                            // m_fullScaleHardwareValue[3] with the ohms range, so
                                            // it must come after VoltsToHardwareScale.
                                            float desiredOhms = (float)trace.Scale.FullScaleValue / trace.Probe.Gain + trace.Probe.Offset;
                                            DspOhmsToHardwareScale(desiredOhms, out m_fullScaleHardwareValue[chnr], out m_scaleRedDspOhmsM4);
                                            // Turns the chosen M4 range into a 0 to 5 position in
                                            // ascending order. For example, a desired 400 ohms
                                            // selects Ohms1k, which gives index 1.
                                            switch (m_scaleRedDspOhmsM4)
                                            {
                                                case Cpld.DspOhmsScaleM4.Ohms50:
                                                    m_ohmsLeadResistanceIndex = 0;
                                                    break;
                                                case Cpld.DspOhmsScaleM4.Ohms1k:
                                                    m_ohmsLeadResistanceIndex = 1;
                                                    break;
                                                case Cpld.DspOhmsScaleM4.Ohms10k:
                                                    m_ohmsLeadResistanceIndex = 2;
                                                    break;
                                                case Cpld.DspOhmsScaleM4.Ohms100k:
                                                    m_ohmsLeadResistanceIndex = 3;
                                                    break;
                                                case Cpld.DspOhmsScaleM4.Ohms1M:
                                                    m_ohmsLeadResistanceIndex = 4;
                                                    break;
                                                case Cpld.DspOhmsScaleM4.Ohms10M:
                                                    m_ohmsLeadResistanceIndex = 5;
                                                    break;
                                                default:
                                                    m_ohmsLeadResistanceIndex = 0;
                                                    break;
                                            }
                                        }
                                        else if(trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_DIODE)
                                        {
                                            // Diode tests on M4 use the Ohms1k range without
                                            // consulting the trace's full scale; the lead
                                            // resistance index keeps its previous value.
                                            m_scaleRedDspOhmsM4 = Cpld.DspOhmsScaleM4.Ohms1k;
                                        }
                                        else
                                        {
                                            // Non-ohms probes mark the M4 DSP scale as Volts so
                                            // that the red channel is read as a voltage.
                                            m_scaleRedDspOhmsM4 = Cpld.DspOhmsScaleM4.Volts;
                                        }
                                    }
                                    else if(m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
                                    {
                                        if (trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS)
                                        {
                                            float desiredOhms = (float)trace.Scale.FullScaleValue / trace.Probe.Gain + trace.Probe.Offset;
                                            DspOhmsToHardwareScale(desiredOhms, out m_fullScaleHardwareValue[chnr], out m_scaleRedDspOhmsM5);
                                            switch (m_scaleRedDspOhmsM5)
                                            {
                                                case Cpld.DspOhmsScaleM5.Ohms40:
                                                    m_ohmsLeadResistanceIndex = 0;
                                                    break;
                                                case Cpld.DspOhmsScaleM5.Ohms400:
                                                    m_ohmsLeadResistanceIndex = 1;
                                                    break;
                                                case Cpld.DspOhmsScaleM5.Ohms4k:
                                                    m_ohmsLeadResistanceIndex = 2;
                                                    break;
                                                case Cpld.DspOhmsScaleM5.Ohms40k:
                                                    m_ohmsLeadResistanceIndex = 3;
                                                    break;
                                                case Cpld.DspOhmsScaleM5.Ohms400k:
                                                    m_ohmsLeadResistanceIndex = 4;
                                                    break;
                                                case Cpld.DspOhmsScaleM5.Ohms4M:
                                                    m_ohmsLeadResistanceIndex = 5;
                                                    break;
                                                default:
                                                    m_ohmsLeadResistanceIndex = 0;
                                                    break;
                                            }
                                        }
                                        else if(trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_DIODE)
                                        {
                                            // Diode tests on M5 use the Ohms400 range.
                                            m_scaleRedDspOhmsM5 = Cpld.DspOhmsScaleM5.Ohms400;
                                        }
                                        else
                                        {
                                            m_scaleRedDspOhmsM5 = Cpld.DspOhmsScaleM5.Volts;
                                        }
                                    }
                                    // This runs after the ohms selection, so the display full
                                    // scale stays the trace's value while the hardware entry may
                                    // hold ohms.
                                    m_fullScaleTraceValue[chnr] = (float)trace.Scale.FullScaleValue;
                                    m_probeGains[chnr] = 1.0f;
                                    m_probeOffsets[chnr] = 0f;
                                    m_ProbeTypes[chnr] = trace.Probe.Type;
                                    m_channelPrecisions[chnr] = GetTracePrecision(scopeSettings, trace);
                                    // On M4 and M5, ohms and diode readings on channel 3 show one
                                    // decimal fewer than GetTracePrecision returns. For example, a
                                    // 400 ohm scale gives 1 and then 0, and a diode gives 3 and
                                    // then 2.
                                    if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4 || m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
                                    {
                                        if (trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS ||
                                            trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_DIODE)
                                        {
                                            m_channelPrecisions[chnr]--;
                                        }
                                    }
                                }
                                break;
                            // Reached for a channel index outside 0..3, such as trace id 5 or id 0
                            // (index -1).
                            default:
                                throw new Exception(((MethodBase)me).Name + " Too many traces");
                        }
                        // Copies the trace's own enabled flag first; the ignition rules below may
                        // then force it to true.
                        m_enabled[chnr] = trace.Enabled.Value;
                        // For ignition sweeps the mapped channels are forced on even if the trace
                        // is disabled, yet the switch above skipped their configuration when the
                        // trace was disabled, so they run with default settings.
                        if (scopeSettings.Sweep.IsIgnitionSweep())
                        {
                            if (scopeSettings.Ignition.IgnitionType == Ignition.Type.WasteSpark) // 2 channels
                            {
                                m_enabled[chnr] = true;                         // force traces 1, and 2 to be enabled and active 
                            }
                            else // (only 1 reversed slope channel, = Trace 1).
                            {
                                // Outside waste spark only trace 1 is mapped, so this test matches
                                // the single channel 0.
                                if (1==trace.Id.Value)
                                {
                                    m_enabled[chnr] = true;                     // only channel C1 is enabled
                                }
                            }
                        }
                    }
                    // Ignition sweeps take their length from the sweep type rather than from
                    // Sweep.Seconds.
                    if (scopeSettings.Sweep.IsIgnitionSweep())
                    {
                        switch (scopeSettings.Sweep.Type)
                        {
                            case global::Dortatro.Scope.Common.Library.Sweep.SweepType.Ignition_Parade_5ms:
                            case global::Dortatro.Scope.Common.Library.Sweep.SweepType.Ignition_Cylinder_5ms:
                            case global::Dortatro.Scope.Common.Library.Sweep.SweepType.Ignition_Raster_5ms:
                            case global::Dortatro.Scope.Common.Library.Sweep.SweepType.Ignition_Superimposed_5ms:
                                // Every 5 ms ignition view (parade, cylinder, raster,
                                // superimposed) maps to the same hardware sweep, Cyl5ms.
                                m_enumeratedSweepTime = 0.005;
                                m_sweep = LabScopeApi.Sweep.Cyl5ms;
                                break;
                            case global::Dortatro.Scope.Common.Library.Sweep.SweepType.Ignition_Parade_10ms:
                            case global::Dortatro.Scope.Common.Library.Sweep.SweepType.Ignition_Cylinder_10ms:
                            case global::Dortatro.Scope.Common.Library.Sweep.SweepType.Ignition_Raster_10ms:
                            case global::Dortatro.Scope.Common.Library.Sweep.SweepType.Ignition_Superimposed_10ms:
                                m_enumeratedSweepTime = 0.010;
                                m_sweep = LabScopeApi.Sweep.Cyl10ms;
                                break;
                            // Any other ignition sweep type, including 1 ms and 2 ms types if they
                            // exist, is rejected here.
                            default:
                                throw new Exception("Invalid Ignition sweep type.");
                        }
                    }
                    else
                    {
                        // Requires Sweep.Seconds to match a fixed hardware sweep within 0.01
                        // percent; otherwise construction throws.
                        SecondsToSweep(scopeSettings.Sweep.Seconds, out m_enumeratedSweepTime, out m_sweep);
                    }
                }
                {
                    // Only the selected trigger is used; the rest of this block assumes it and its
                    // Source, Mode, Level, Slope and Delay are present.
                    Trigger trigger = scopeSettings.Triggers.SelectedTrigger;
                    switch (trigger.Source.Type)
                    {
                        // Trace triggering uses the signal trigger on the channel numbered after
                        // the associated trace id, not after the channel map. An M4 ohms trace 1
                        // that was moved to channel 3 therefore still triggers on C1.
                        case TriggerSource.SourceType.Trace:
                            m_trig_mode = LabScopeApi.Trig_Mode.Trg_SIG;
                            // Trace id 1 to 4 gives C1 to C4; any other id throws.
                            int ch = trigger.AssociatedTrace.Id.Value - 1;
                            switch (ch)
                            {
                                case 0:
                                    m_trig_channel = LabScopeApi.Channel.C1;
                                    break;
                                case 1:
                                    m_trig_channel = LabScopeApi.Channel.C2;
                                    break;
                                case 2:
                                    m_trig_channel = LabScopeApi.Channel.C3;
                                    break;
                                case 3:
                                    m_trig_channel = LabScopeApi.Channel.C4;
                                    break;
                                default:
                                    throw new Exception(((MethodBase)me).Name + " Invalid Trigger Channel");
                            }
                            // Auto mode waits 5000 before triggering on its own and Normal mode
                            // waits 0; other modes throw.
                            switch (trigger.Mode.Value)
                            {
                                case TriggerMode.TriggerModeType.Auto:
                                    m_trig_auto_delay = 5000;
                                    break;
                                case TriggerMode.TriggerModeType.Normal:
                                    m_trig_auto_delay = 0;
                                    break;
                                default:
                                    throw new Exception(((MethodBase)me).Name + " Invalid Trigger Mode");
                            }
                            break;
                        // Cylinder triggering always uses channel C1. During ignition sweeps the
                        // trigger mode setting is ignored and the auto delay is 0.
                        case TriggerSource.SourceType.Cylinder:
                            m_trig_mode = LabScopeApi.Trig_Mode.Trg_Cyl;
                            m_trig_channel = LabScopeApi.Channel.C1;
                            if (scopeSettings.Sweep.IsIgnitionSweep())
                            {
                                m_trig_auto_delay = 0;
                            }
                            else
                            {
                                switch (trigger.Mode.Value)
                                {
                                    case TriggerMode.TriggerModeType.Auto:
                                        m_trig_auto_delay = 5000;
                                        break;
                                    case TriggerMode.TriggerModeType.Normal:
                                        m_trig_auto_delay = 0;
                                        break;
                                    default:
                                        throw new Exception(((MethodBase)me).Name + " Invalid Trigger Mode");
                                }
                            }
                            break;
                        // With no trigger source the scope free-runs: Auto mode on C1 with zero
                        // delay.
                        case TriggerSource.SourceType.None:
                            m_trig_channel = LabScopeApi.Channel.C1;
                            m_trig_mode = LabScopeApi.Trig_Mode.Trg_Auto;
                            m_trig_auto_delay = 0;
                            break;
                        default:
                            throw new Exception(((MethodBase)me).Name + " Invalid Trigger Type");
                    }
                    // Ignition parameters are converted for every sweep, not just ignition sweeps,
                    // so invalid ignition settings fail construction even for a plain voltage
                    // trace.
                    m_ignition_type = GetIgnitionType(scopeSettings.Ignition.IgnitionType);
                    m_num_cylinders = GetCylinderNumber(scopeSettings.Ignition.NumberOfCylinders);
                    m_engine_stroke = GetEngineStroke(scopeSettings.Ignition.EngineStroke);
                    // Gives 1 for "+" or 2 for "-" at cylinder 1's position, and 0 otherwise; see
                    // GetPolarity.
                    m_polarity_cylinder1 = GetPolarity(scopeSettings.Ignition.FiringOrder, scopeSettings.Ignition.Polarity);
                    // The raw polarity string is kept as well as the derived cylinder 1 value.
                    m_polarity = scopeSettings.Ignition.Polarity;      
                    // Always reset to cylinder 1 here; callers can change it afterwards through
                    // the Trig_cyl setter.
                    m_trig_cyl = LabScopeApi.Cylinder.Cyl_01;
                    // Starts as the raw trigger level in trace units and is converted below for
                    // probe types measured in volts.
                    m_trig_level = (float)trigger.Level.Value;
                    {
                        // Picks the trace whose probe decides the level's units and whose Inverted
                        // flag flips the slope.
                        Trace trace = trigger.AssociatedTrace;
                        if ((m_scopeType == ScopeType.ScopeType_IgnitionScope) &&
                            (trigger.Source.Type == TriggerSource.SourceType.Cylinder))
                        {
                            // An ignition scope in cylinder mode always uses trace 1, whatever
                            // trace the trigger names.
                            trace = scopeSettings.Traces[new TraceId(1)]; // Must trigger on Trace 1 when in cylinder mode
                        }
                        // With no associated trace the level stays raw and the slope is taken as
                        // not inverted.
                        if (trace != null)
                        {
                            // Calculated measurements, ohms and diode already trigger in their own
                            // units, so their level is left as entered.
                            switch (trace.Probe.Type)
                            {
                                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60:
                                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90:
                                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH:
                                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH:
                                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE:
                                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY:
                                case TraceProbe.TraceProbeType.PROBE_OHMS:
                                case TraceProbe.TraceProbeType.PROBE_DIODE:
                                {
                                    break;
                                }
                                // Other probes convert the level to probe-tip volts the same way
                                // the channel ranges were derived.
                                default:
                                {
                                    int i = trace.Id.Value - 1;
                                    float full_scale_value_max = m_fullScaleHardwareValue[i];
                                    // For example, a level of 50 on a probe with gain 10 and
                                    // offset 0.5 becomes 50 / 10 + 0.5 = 5.5.
                                    m_trig_level = (float)trigger.Level.Value / trace.Probe.Gain + trace.Probe.Offset;
                                    break;
                                }
                            }
                        }
                        // Down maps to Falling and Up to Rising, swapped when the trace is
                        // inverted, because an inverted display flips the signal's edges.
                        switch (trigger.Slope.Value)
                        {
                            case TriggerSlope.SlopeType.Down:
                                if ((trace != null) && trace.Inverted.Value)
                                {
                                    m_trig_slope = LabScopeApi.Slope.Slope_Rising;
                                }
                                else
                                {
                                    m_trig_slope = LabScopeApi.Slope.Slope_Falling;
                                }
                                break;
                            case TriggerSlope.SlopeType.Up:
                                if ((trace != null) && trace.Inverted.Value)
                                {
                                    m_trig_slope = LabScopeApi.Slope.Slope_Falling;
                                }
                                else
                                {
                                    m_trig_slope = LabScopeApi.Slope.Slope_Rising;
                                }
                                break;
                            default:
                                throw new Exception(((MethodBase)me).Name + " Invalid Trigger Slope");
                        }
                        // The delay is stored as given, without unit conversion.
                        m_triggerDelayValue = trigger.Delay.Value;
                    }
                    // Reset on every construction; callers can change it later through
                    // UpdateTimeInterval.
                    m_updateTimeInterval = 0.1; // 100msec default.
                }
                return;
            }
            // Reached only when scopeSettings is null, because the non-null path returns above.
            throw new NullReferenceException("ScopeSettingsValidation.ctor - scopeSettings is null"); ;
        }

        /// <summary>
        /// Returns the internal array itself, so a caller that writes to it changes this object's
        /// state and its Equals result; the same holds for the other array properties.
        /// </summary>
        public LabScopeApi.ChanX_Config[] Configs
        {
            get { return m_configs; }
        }
        public TraceProbe.TraceProbeType[] ProbeTypes
        {
            get { return m_ProbeTypes; }
        }
        /// <summary>
        /// Channel 0's ThresholdValue1; the 2A and 2B properties belong to channel 1.
        /// </summary>
        public float Pulse_Threshold_1A
        {
            get { return m_pulse_threshold_1A; }
        }
        public float Pulse_Threshold_2A 
        {
            get { return m_pulse_threshold_2A; }
        }
        public float Pulse_Threshold_1B
        {
            get { return m_pulse_threshold_1B; }
        }
        public float Pulse_Threshold_2B
        {
            get { return m_pulse_threshold_2B; }
        }
        /// <summary>
        /// The stored ushort is widened to float on return.
        /// </summary>
        public float Pulse_Scale_1 
        {
            get { return m_pulse_scale1; }
        }
        public float Pulse_Scale_2 
        {
            get { return m_pulse_scale2; }
        }
        public LabScopeApi.Ign_Type IgnitionType 
        {
            get { return m_ignition_type; }
        }
        public LabScopeApi.Cylinder Num_Cylinders 
        {
            get { return m_num_cylinders; }
        }
        public ushort EngineStroke
        {
            get { return m_engine_stroke; }
        }
        /// <summary>
        /// 1 means cylinder 1 is "+", 2 means "-", and 0 means unknown or empty polarity.
        /// </summary>
        public ushort PolarityCylinder1 
        {
            get { return m_polarity_cylinder1; }
        }
        public string Polarity
        {
            get { return m_polarity; }
        }
        /// <summary>
        /// Channel 0's and channel 1's threshold slopes, Falling unless the trace's threshold slope
        /// is not Down.
        /// </summary>
        public LabScopeApi.Slope Pulse_slope1 { get { return m_pulse_slope1; } }
        public LabScopeApi.Slope Pulse_slope2 { get { return m_pulse_slope2; } }
        public LabScopeApi.Sweep Sweep { get { return m_sweep; } }
        public LabScopeApi.Channel Trig_channel { get { return m_trig_channel; } }
        public float Trig_level { get { return m_trig_level; } }
        public LabScopeApi.Trig_Mode Trig_mode { get { return m_trig_mode; } }
        public LabScopeApi.Slope Trig_slope { get { return m_trig_slope; } }
        public ushort Trig_auto_delay { get { return m_trig_auto_delay; } }
        /// <summary>
        /// The constructor always sets this to Cyl_01; the setter lets a caller choose another
        /// cylinder afterwards.
        /// </summary>
        public LabScopeApi.Cylinder Trig_cyl { get { return m_trig_cyl; } set { m_trig_cyl = value; } }
        public Cpld.ScopeCoupling CouplingYellow { get { return m_couplingYellow; } }
        public Cpld.ScopeCoupling CouplingGreen { get { return m_couplingGreen; } }
        public Cpld.ScopeCoupling CouplingBlue { get { return m_couplingBlue; } }
        public Cpld.ScopeCoupling CouplingRed { get { return m_couplingRed; } }
        public Cpld.ScopeScale ScaleYellow { get { return m_scaleYellow; } }
        public Cpld.ScopeScale ScaleGreen { get { return m_scaleGreen; } }
        public Cpld.ScopeScale ScaleBlue { get { return m_scaleBlue; } }
        public Cpld.ScopeScale ScaleRed { get { return m_scaleRed; } }
        /// <summary>
        /// The constructor fills this only for an LSPI ohms probe on channel 0; the setter allows a
        /// caller to change it.
        /// </summary>
        public Cpld.DmmScale ScaleRedDmmOhms { get { return m_scaleRedDmmOhms; } set { m_scaleRedDmmOhms = value; } }
        public Cpld.DspOhmsScaleM4 ScaleRedDspOhmsM4 { get { return m_scaleRedDspOhmsM4; } }
        public Cpld.DspOhmsScaleM5 ScaleRedDspOhmsM5 { get { return m_scaleRedDspOhmsM5; } }
        public double TriggerDelayValue { get { return m_triggerDelayValue; } }
        public double EnumeratedSweepTime { get { return m_enumeratedSweepTime; } }
        /// <summary>
        /// Initialised to 0.1 seconds by the constructor and writable afterwards.
        /// </summary>
        public double UpdateTimeInterval { get { return m_updateTimeInterval; } set { m_updateTimeInterval = value; } }
        /// <summary>
        /// True when channel 0 on LSPI hardware carries an ohms or diode probe, which are the cases
        /// measured through the DMM path.
        /// </summary>
        public bool IsDmmProbe 
        { 
            get { return IsDmmOhmsProbe || IsDmmDiodeProbe;  } 
        }
        /// <summary>
        /// Depends on m_ProbeTypes[0], which is written only when channel 0 is mapped and enabled.
        /// </summary>
        public bool IsDmmOhmsProbe 
        {
            get 
            {
                return ((m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI) && (m_ProbeTypes[0] == TraceProbe.TraceProbeType.PROBE_OHMS)); 
            }
        }
        public bool IsDmmDiodeProbe
        {
            get
            {
                return ((m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI) && (m_ProbeTypes[0] == TraceProbe.TraceProbeType.PROBE_DIODE));
            }
        }
        public int OhmsLeadResistanceIndex
        {
            get { return m_ohmsLeadResistanceIndex; }
        }
        public bool[] IsCalculatedProbes 
        {
            get { return m_isCalculatedProbes; }
        }
        public int[] ChannelPrecisions
        {
            get { return m_channelPrecisions; }
        }
        /// <summary>
        /// Derived from the hardware sweep. The constructor only produces Cyl5ms or Cyl10ms for
        /// ignition, but Cyl1ms and Cyl2ms are also counted.
        /// </summary>
        public bool IsIgnitionSweep 
        {
            get
            {
                bool isIgnition = false;
                switch (Sweep)
                {
                    case LabScopeApi.Sweep.Cyl1ms:
                    case LabScopeApi.Sweep.Cyl2ms:
                    case LabScopeApi.Sweep.Cyl5ms:
                    case LabScopeApi.Sweep.Cyl10ms:
                        isIgnition = true;
                        break;
                    default:
                        break;
                }
                return isIgnition;
            }
        }
        public ScopeType ScopeType 
        { 
            get 
            { 
                return m_scopeType; 
            } 
        }
        /// <summary>
        /// Indexed by hardware channel, not by trace id; see ChannelIndexToTraceId for the mapping.
        /// </summary>
        public bool[] Enabled
        {
            get { return m_enabled; }
        }
        /// <summary>
        /// Despite the name, the red channel's entry holds ohms on M4 and M5 ohms measurements, and
        /// the LSPI channel 0 ohms and diode entries hold the trace's full scale.
        /// </summary>
        public float[] FullScaleVolts 
        { 
            get 
            { 
                return m_fullScaleHardwareValue; 
            } 
        }
        /// <summary>
        /// The display full scale per channel, in trace units, unchanged from the trace.
        /// </summary>
        public float[] FullScale
        {
            get 
            { 
                return m_fullScaleTraceValue; 
            }
        }
        /// <summary>
        /// For ignition sweeps this is 1 or 2; otherwise it is the total trace count.
        /// </summary>
        public int NumberOfChannels { get { return m_numberOfChannelsInUse; } }
        /// <summary>
        /// The live map built by the constructor: channel index 0 to 3 mapped to trace id.
        /// </summary>
        public Dictionary<int, int> ChannelIndexToTraceId 
        {
            get
            {
                return m_channelIndexToTraceId;
            }
        }
        /// <summary>
        /// Builds a channel's configuration from one measurement flag chosen by probe type,
        /// optional Filter and PeakDetect flags, and the colour flag passed in.
        /// </summary>
        protected LabScopeApi.ChanX_Config ChannelConfig(Trace trace, LabScopeApi.ChanX_Config chanX)
        {
            LabScopeApi.ChanX_Config individual;
            switch (trace.Probe.Type)
            {
                // The MC dwell 60 and 90 probes share the Duty flag with duty cycle, and frequency
                // uses Period.
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE:
                    individual = LabScopeApi.ChanX_Config.Duty;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY:
                    individual = LabScopeApi.ChanX_Config.Period;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH:
                    individual = LabScopeApi.ChanX_Config.Inj_Pw;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60:
                    individual = LabScopeApi.ChanX_Config.Duty;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90:
                    individual = LabScopeApi.ChanX_Config.Duty;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH:
                    individual = LabScopeApi.ChanX_Config.Pw;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS:
                    individual = LabScopeApi.ChanX_Config.Rms;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE:
                    individual = LabScopeApi.ChanX_Config.Avg;
                    break;
                // Every probe not listed here, including plain volts, ohms and pressure, is
                // measured as Amplitude.
                default:
                    individual = LabScopeApi.ChanX_Config.Amplitude;
                    break;
            }
            // Filter and peak-detect flags are added only for enabled traces; the constructor
            // calls this only for enabled traces anyway.
            if (trace.Enabled.Value)
            {
                // A 50 Hz bandwidth filter setting turns on the hardware Filter flag.
                if (TraceFilter.TraceFilterType.Filter_Bandwidth50Hz == trace.Filter.Value)
                {
                    individual |= LabScopeApi.ChanX_Config.Filter;
                }
                else if((m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4 || m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5) &&
                    (trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS || trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_DIODE))
                {
                    // On M4 and M5, ohms and diode traces always get the Filter flag. The else
                    // only skips this when the 50 Hz setting has already added the same flag.
                    individual |= LabScopeApi.ChanX_Config.Filter;
                }
                // Peak detect is independent of filtering and can be combined with it.
                if (TraceSensitivity.TraceSensitivityType.Peak_Detect == trace.PeakDetect.Value)
                {
                    individual |= LabScopeApi.ChanX_Config.PeakDetect;
                }
            }
            // The colour flag is ORed last, so a channel 0 result, for example, combines the
            // measurement flag with Yellow.
            return individual | chanX;
        }
        /// <summary>
        /// Maps each fixed hardware sweep to its length in seconds.
        /// </summary>
        protected double SweepToSeconds(LabScopeApi.Sweep sweep)
        {	double y;
            switch (sweep)
            {
                case LabScopeApi.Sweep.Fix50us:
                    y = 50E-6;
                    break;
                case LabScopeApi.Sweep.Fix100us:
                    y = 100E-6;
                    break;
                case LabScopeApi.Sweep.Fix200us:
                    y = 200E-6;
                    break;
                case LabScopeApi.Sweep.Fix500us:
                    y = 500E-6;
                    break;
                case LabScopeApi.Sweep.Fix1ms:
                    y = 1E-3;
                    break;
                case LabScopeApi.Sweep.Fix2ms:
                    y = 2E-3;
                    break;
                case LabScopeApi.Sweep.Fix5ms:
                    y = 5E-3;
                    break;
                case LabScopeApi.Sweep.Fix10ms:
                    y = 10E-3;
                    break;
                case LabScopeApi.Sweep.Fix20ms:
                    y = 20E-3;
                    break;
                case LabScopeApi.Sweep.Fix50ms:
                    y = 50E-3;
                    break;
                case LabScopeApi.Sweep.Fix100ms:
                    y = 100E-3;
                    break;
                case LabScopeApi.Sweep.Fix200ms:
                    y = 200E-3;
                    break;
                case LabScopeApi.Sweep.Fix500ms:
                    y = 500E-3;
                    break;
                case LabScopeApi.Sweep.Fix1s:
                    y = 1;
                    break;
                case LabScopeApi.Sweep.Fix2s:
                    y = 2;
                    break;
                case LabScopeApi.Sweep.Fix5s:
                    y = 5;
                    break;
                case LabScopeApi.Sweep.Fix10s:
                    y = 10;
                    break;
                case LabScopeApi.Sweep.Fix20s:
                    y = 20;
                    break;
                case LabScopeApi.Sweep.Fix30s:
                    y = 30;
                    break;
                case LabScopeApi.Sweep.Fix1min:
                    y = 60;
                    break;
                case LabScopeApi.Sweep.Fix2min:
                    y = 120;
                    break;
                case LabScopeApi.Sweep.Fix3min:
                    y = 180;
                    break;
                case LabScopeApi.Sweep.Fix4min:
                    y = 240;
                    break;
                case LabScopeApi.Sweep.Fix5min:
                    y = 300;
                    break;
                // FixAuto and the Cyl sweeps have no fixed length and return NaN; SecondsToSweep's
                // comparisons then never select them.
                default:
                    y = double.NaN;
                    break;
            }
            return y;
        }
        /// <summary>
        /// Finds the hardware sweep whose length is nearest the requested seconds and insists it
        /// match within 0.01 percent of the request.
        /// </summary>
        protected void SecondsToSweep(double desiredTime, out double actualTime, out LabScopeApi.Sweep actualSweep)
        {
            StackFrame method = new StackFrame();
            MethodBase me = method.GetMethod();
            // Zero and negative times are rejected before the search.
            if (desiredTime <= 0)
            {
                throw new Exception(((MethodBase)me).Name+": Desired sweep time not Valid"  + desiredTime.ToString());
            }
            // The search starts with an infinite error, so the first sweep with a real length
            // always takes over.
            double timeError = double.PositiveInfinity;
            LabScopeApi.Sweep scale2 = LabScopeApi.Sweep.FixAuto;
            // Tries every member of the Sweep enum in declaration order; on equal error the
            // earlier member wins because the comparison is strict.
            foreach (LabScopeApi.Sweep scale1 in Enum.GetValues(typeof(LabScopeApi.Sweep)))
            {
                // NaN minus a number is NaN, and NaN < timeError is false, so the NaN sweeps are
                // skipped.
                double err = Math.Abs(SweepToSeconds(scale1) - desiredTime);
                if (err < timeError)
                {
                    scale2 = scale1;
                    timeError = err;
                }
            }
            // For example, 0.01 s selects Fix10ms with zero error and reports 0.01.
            actualSweep = scale2;
            actualTime = SweepToSeconds(scale2);
            // The tolerance is relative. For example, 30 s allows 0.003 s, so 30 passes, while
            // 0.75 s lies 0.25 s from both Fix500ms and Fix1s and throws.
            if (Math.Abs(desiredTime - actualTime) > (desiredTime * 0.0001))
            {
                throw new Exception(((MethodBase)me).Name+": Cannot find a reasonable Sweep Setting " + desiredTime.ToString());
            }
        }
        /// <summary>
        /// Maps each scope voltage range to its full-scale volts.
        /// </summary>
        protected float ScaleToVolts(Cpld.ScopeScale scale)
        {	  float y;

            switch (scale)
            {
                case Cpld.ScopeScale.Volts1:
                    y = 1F;
                    break;
                case Cpld.ScopeScale.Volts5:
                    y = 5F;
                    break;
                case Cpld.ScopeScale.Volts10:
                    y = 10F;
                    break;
                case Cpld.ScopeScale.Volts50:
                    y = 50F;
                    break;
                case Cpld.ScopeScale.Volts100:
                    y = 100F;
                    break;
                case Cpld.ScopeScale.Volts2:
                    y = 2F;
                    break;
				case Cpld.ScopeScale.Volts20:
                    y = 20F;
                    break;
				case Cpld.ScopeScale.Volts200:
                    y = 200F;
                    break;
				case Cpld.ScopeScale.Volts400:
                    y = 400F;
                    break;
                // Any other range returns NaN, which VoltsToHardwareScale's comparisons skip.
                default :
                    y = float.NaN;
                    break;
            }
            return y;
        }
        /// <summary>
        /// M4 DSP ohms ranges in ohms; any other member, such as Volts, returns NaN.
        /// </summary>
        protected float ScaleToOhms(Cpld.DspOhmsScaleM4 scale)
        {
            float y;
            switch (scale)
            {
                case Cpld.DspOhmsScaleM4.Ohms50:
                    y = 50F;
                    break;
                case Cpld.DspOhmsScaleM4.Ohms1k:
                    y = 1E3F;
                    break;
                case Cpld.DspOhmsScaleM4.Ohms10k:
                    y = 1E4F;
                    break;
                case Cpld.DspOhmsScaleM4.Ohms100k:
                    y = 1E5F;
                    break;
                case Cpld.DspOhmsScaleM4.Ohms1M:
                    y = 1E6F;
                    break;
                case Cpld.DspOhmsScaleM4.Ohms10M:
                    y = 1E7F;
                    break;
                default:
                    y = float.NaN;
                    break;
            }
            return y;
        }
        /// <summary>
        /// M5 DSP ohms ranges in ohms, from 40 to 4 M; any other member returns NaN.
        /// </summary>
        protected float ScaleToOhms(Cpld.DspOhmsScaleM5 scale)
        {
            float y;
            switch (scale)
            {
                case Cpld.DspOhmsScaleM5.Ohms40:
                    y = 40F;
                    break;
                case Cpld.DspOhmsScaleM5.Ohms400:
                    y = 400F;
                    break;
                case Cpld.DspOhmsScaleM5.Ohms4k:
                    y = 4E3F;
                    break;
                case Cpld.DspOhmsScaleM5.Ohms40k:
                    y = 40E3F;
                    break;
                case Cpld.DspOhmsScaleM5.Ohms400k:
                    y = 400E3F;
                    break;
                case Cpld.DspOhmsScaleM5.Ohms4M:
                    y = 4E6F;
                    break;
                default:
                    y = float.NaN;
                    break;
            }
            return y;
        }
        /// <summary>
        /// Pulse scale for channels 0 and 1: 40 by default, derived from the full scale for
        /// frequency and pulse width probes.
        /// </summary>
        protected ushort SetPulseScale(Trace trace)
        {
        	ushort scale = 0;
            switch (trace.Probe.Type)
            {
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE: 
                    scale = (ushort)40; 
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY:
                    // The scale is inversely tied to the frequency full scale. For example, a full
                    // scale of 100 gives 40000 / 100 = 400, truncated toward zero.
                    scale = (ushort)((double)40000/trace.Scale.FullScaleValue);
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH:
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH:
                    // Full scale times 1000, truncated. For example, a full scale of 0.02 gives
                    // 20.
                    scale = (ushort)(trace.Scale.FullScaleValue*1e3);
                    break;
                default: 
                    scale = (ushort)40; 
                    break;
            }
            return scale;
            }
        /// <summary>
        /// Chooses the scope voltage range for a channel: some probe types first replace the
        /// requested volts, then the search finds the closest range whose value is at least about
        /// 97 percent of the request.
        /// </summary>
        protected void VoltsToHardwareScale(Trace trace, float desiredVolts, out float actualVolts, out Cpld.ScopeScale actualScale)
        {
            StackFrame method = new StackFrame();
            MethodBase me = method.GetMethod();
            Cpld.ScopeScale scale = Cpld.ScopeScale.Volts400;
            // Calculated probes ask for 50 V and pressure or vacuum probes for 5 V whatever their
            // full scale. AC RMS asks for 1.5 times the request, and ohms for 2 V.
            switch (trace.Probe.Type)
            {
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60:
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90:
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH:
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE:
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY: 
                    {
                        // Both calculated-channel constants are 50, so these probes end on the
                        // Volts50 range.
                        desiredVolts = DEFAULT_CALCULATED_CHANNEL_SCALE;
                        break;
                    }
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH: 
                    {
                        desiredVolts = DEFAULT_CALCULATED_INJ_PW_CHANNEL_SCALE;
                        break;
                    }
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_100:
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_500:
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_5000:
                case TraceProbe.TraceProbeType.PROBE_VACUUM_100: // vacuum probes
                    {
						// A fixed 5 V request selects the Volts5 range.
						desiredVolts = DEFAULT_CHANNEL_SCALE_PRESSURE;
                        break;
                    }
	            case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS:
                    {
                        // For example, a 10 V RMS full scale asks for 15 V, which skips Volts10
                        // (10 times 1.03 = 10.3 is too small) and lands on Volts20.
                        desiredVolts = desiredVolts * 1.5f;
                        break;
                    }
                case TraceProbe.TraceProbeType.PROBE_OHMS:
                    {
                        // Ohms measurements on the scope path always use the 2 V range, whatever
                        // the requested ohms.
                        desiredVolts = 2.0f;
                        break;
                    }
                default:
                    {
                        // Do nothing
                        break;
                    }
            }
            // The error baseline is the Volts400 value itself (400), not the distance from the
            // request, so any allowed range closer than 400 can replace the default.
            float scaleError = ScaleToVolts(scale);
            // The check comes after the probe-type substitution, so substituted types never throw
            // here.
            if (desiredVolts <= 0)
            {
                throw new Exception(((MethodBase)me).Name + ": Desired voltage not Valid" + desiredVolts.ToString());
            }
            // The enum is walked in declaration order, and ranges whose value is NaN are skipped
            // because the comparisons fail.
            foreach (Cpld.ScopeScale scale1 in Enum.GetValues(typeof(Cpld.ScopeScale)))
            {
                float scaleValue = ScaleToVolts(scale1);
                float err = Math.Abs(scaleValue - desiredVolts);
                // A range is eligible only if the request is below 1.03 times its value. For
                // example, 30 V rejects Volts20 (20.6) and picks Volts50 (error 20), while 20.5 V
                // keeps Volts20 (error 0.5).
                if (err < scaleError && (desiredVolts < scaleValue * 1.03f))
                {
                    scale = scale1;
                    scaleError = err;
                }
            }
            // If nothing is eligible, such as any request above 412 V, the default Volts400
            // remains. A zero probe gain makes the request infinite and also ends here.
            actualScale = scale;
            actualVolts = ScaleToVolts(scale);
        }
        /// <summary>
        /// Chooses the M4 DSP ohms range by the same rule as the voltage search: the closest range
        /// whose value times 1.03 exceeds the request.
        /// </summary>
        protected void DspOhmsToHardwareScale(float desiredOhms, out float actualOhms, out Cpld.DspOhmsScaleM4 actualScale)
        {
            StackFrame method = new StackFrame();
            MethodBase me = method.GetMethod();
            // Starts at the largest range, with a baseline error equal to its full 10 M value.
            Cpld.DspOhmsScaleM4 scale = Cpld.DspOhmsScaleM4.Ohms10M;
            float scaleError = ScaleToOhms(scale);
            // Rejects zero or negative requests, which arise from a non-positive full scale after
            // gain and offset.
            if (desiredOhms <= 0)
            {
                throw new Exception(((MethodBase)me).Name + ": Desired ohms not Valid" + desiredOhms.ToString());
            }
            // Members without an ohms value, such as Volts, give NaN and are never chosen.
            foreach (Cpld.DspOhmsScaleM4 hscale in Enum.GetValues(typeof(Cpld.DspOhmsScaleM4)))
            {
                float scaleValue = ScaleToOhms(hscale);
                float err = Math.Abs(scaleValue - desiredOhms);
                // For example, 800 ohms rejects Ohms50 and picks Ohms1k (error 200), and 1010 ohms
                // still fits Ohms1k because 1010 is below 1030.
                if (err < scaleError && (desiredOhms < scaleValue * 1.03f))	// Note That Full scale ohms is 2.0ish volts for 100% adc, not 5V
				{	scale = hscale;
                    scaleError = err;
                }
            }
            // Requests above 1.03 times 10 M find no eligible range and leave Ohms10M.
            actualScale = scale;
            actualOhms = ScaleToOhms(scale);
        }
        /// <summary>
        /// M5 version of the same search over the 40 ohm to 4 M ranges.
        /// </summary>
        protected void DspOhmsToHardwareScale(float desiredOhms, out float actualOhms, out Cpld.DspOhmsScaleM5 actualScale)
        {
            StackFrame method = new StackFrame();
            MethodBase me = method.GetMethod();
            // Starts at Ohms4M with a 4 M baseline error; requests above 4.12 M stay on this
            // range.
            Cpld.DspOhmsScaleM5 scale = Cpld.DspOhmsScaleM5.Ohms4M;
            float scaleError = ScaleToOhms(scale);
            if (desiredOhms <= 0)
            {
                throw new Exception(((MethodBase)me).Name + ": Desired ohms not Valid" + desiredOhms.ToString());
            }
            foreach (Cpld.DspOhmsScaleM5 hscale in Enum.GetValues(typeof(Cpld.DspOhmsScaleM5)))
            {
                float scaleValue = ScaleToOhms(hscale);
                float err = Math.Abs(scaleValue - desiredOhms);
                if (err < scaleError && (desiredOhms < scaleValue * 1.03f))	// Note That Full scale ohms is 2.0ish volts for 100% adc, not 5V
				{	scale = hscale;
                    scaleError = err;
                }
            }
            actualScale = scale;
            actualOhms = ScaleToOhms(scale);
        }
        /// <summary>
        /// Picks the smallest LSPI DMM range that the full scale does not exceed; each boundary is
        /// inclusive.
        /// </summary>
        protected void DmmOhmsToHardwareScale(float fullScaleValue, out Cpld.DmmScale scaleOhms)
        {
            // For example, 400 gives Ohms400, 401 gives Ohms4K, and anything above 400000 gives
            // Ohms4M.
            if (fullScaleValue <= 400)
            {
                scaleOhms = Cpld.DmmScale.Ohms400;
            }
            else if (fullScaleValue <= 4000)
            {
                scaleOhms = Cpld.DmmScale.Ohms4K;
            }
            else if (fullScaleValue <= 40000)
            {
                scaleOhms = Cpld.DmmScale.Ohms40K;
            }
            else if (fullScaleValue <= 400000)
            {
                scaleOhms = Cpld.DmmScale.Ohms400K;
            }
            else
            {
                scaleOhms = Cpld.DmmScale.Ohms4M;
            }
        }
        /// <summary>
        /// Converts the trace's AC or DC coupling to the hardware value; anything else throws.
        /// </summary>
        protected Cpld.ScopeCoupling ChannelCoupling(Trace trace)
        {
            // Used only to name this method in the exception message.
            StackFrame method = new StackFrame();
            MethodBase me = method.GetMethod();
            Cpld.ScopeCoupling scopeCoupling;
            switch (trace.Coupling.Value)
            {
                case TraceCoupling.TraceCouplingType.Coupling_AC:
                    scopeCoupling = Cpld.ScopeCoupling.Ac;
                    break;
                case TraceCoupling.TraceCouplingType.Coupling_DC:
                    scopeCoupling = Cpld.ScopeCoupling.Dc;
                    break;
                default:
                    throw new Exception(((MethodBase)me).Name+ " Invalid Coupling");
            }
            return scopeCoupling;
        }
        /// <summary>
        /// Converts the library ignition type to the hardware type; unknown values throw.
        /// </summary>
        protected LabScopeApi.Ign_Type GetIgnitionType(Ignition.Type ignition)
        {
            switch (ignition)
            {
                case Ignition.Type.Conventional:
                // The Other ignition type is handled as Conventional.
                case Ignition.Type.Other:
                    return LabScopeApi.Ign_Type.Conventional;
                case Ignition.Type.Direct:
                    return LabScopeApi.Ign_Type.Direct;
                case Ignition.Type.WasteSpark:
                    return LabScopeApi.Ign_Type.WasteSpark;
                default:
                    throw new Exception("Invalid Ignition Type");
            }
        }
        /// <summary>
        /// Accepts 1 to 12 cylinders; zero or more than 12 throws.
        /// </summary>
        protected LabScopeApi.Cylinder GetCylinderNumber(UInt32 cylinders)
        {
            switch(cylinders)
            {
                case 1:
                    return LabScopeApi.Cylinder.Cyl_01;
                case 2:
                    return LabScopeApi.Cylinder.Cyl_02;
                case 3:
                    return LabScopeApi.Cylinder.Cyl_03;
                case 4:
                    return LabScopeApi.Cylinder.Cyl_04;
                case 5:
                    return LabScopeApi.Cylinder.Cyl_05;
                case 6:
                    return LabScopeApi.Cylinder.Cyl_06;
                case 7:
                    return LabScopeApi.Cylinder.Cyl_07;
                case 8:
                    return LabScopeApi.Cylinder.Cyl_08;
                case 9:
                    return LabScopeApi.Cylinder.Cyl_09;
                case 10:
                    return LabScopeApi.Cylinder.Cyl_10;
                case 11:
                    return LabScopeApi.Cylinder.Cyl_11;
                case 12:
                    return LabScopeApi.Cylinder.Cyl_12;
                default:
                    throw new Exception("Invalid Cylinder Number");
            }
        }
        /// <summary>
        /// Only two-stroke and four-stroke engines are accepted, returned as 2 or 4.
        /// </summary>
        protected ushort GetEngineStroke(global::Dortatro.Scope.Common.Library.Ignition.Engine_Stroke stroke)
        {
            switch (stroke)
            {
                case global::Dortatro.Scope.Common.Library.Ignition.Engine_Stroke.Two:
                    return (ushort)2;
                case global::Dortatro.Scope.Common.Library.Ignition.Engine_Stroke.Four:
                    return (ushort)4;
                default:
                    throw new Exception("Invalid Engine Stroke");
            }
        }
        /// <summary>
        /// Reads the polarity character at the position where "1" first appears in the firing
        /// order. For example, order "1342" with polarity "+-+-" looks at position 0 and returns 1.
        /// </summary>
        protected ushort GetPolarity(string order, string polarity)
        {
            // Empty polarity skips both tests and returns 0. If the order contains no "1", IndexOf
            // gives -1 and Substring throws ArgumentOutOfRangeException.
            if (polarity != "" && polarity.Substring(order.IndexOf("1"), 1) == "+")
            {
                return (ushort)1;
            }
            else if (polarity != "" && polarity.Substring(order.IndexOf("1"), 1) == "-")
            {
                return (ushort)2;
            }
            // Any other character at cylinder 1's position also returns 0.
            return (ushort)0;
        }
        /// <summary>
        /// Returns the number of decimals to display for a trace, chosen from its probe type and
        /// full scale. Several probe types scale the full scale up before comparing, and large
        /// scales give negative values.
        /// </summary>
        protected int GetTracePrecision(ScopeSettings scopeSettings, Trace trace)
        {
            UInt32 value;
            switch((TraceProbe.TraceProbeType)trace.Probe.Type)
            {
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS:
                    // Full scale times 10, truncated. For example, 0.5 V gives 5 and 4 decimals, 2
                    // V gives 20 and 3, 20 V gives 200 and 2, and 50 V gives 1.
                    value = (UInt32)(trace.Scale.FullScaleValue * 10);
                    if (value <= 5)
                        return 4;
                    if (value <= 50)
                        return 3;
                    if (value <= 200)
                        return 2;
                    return 1;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60:
                    return 2;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90:
                    return 2;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH:
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH:
                    // Scaled to thousandths, so 0.02 gives 20 and 6 decimals, 0.5 gives 500 and 5,
                    // and 1 gives 4.
                    value = (UInt32)(trace.Scale.FullScaleValue * 1000);
                    if (value <= 25)
                        return 6;
                    if (value <= 500)
                        return 5;
                    return 4;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE:
                    // Duty cycle scales up to 80 all give 2 decimals, and larger ones give 1.
                    value = (UInt32)trace.Scale.FullScaleValue;
                    if (value <= 20)
                        return 2;
                    if (value <= 40)
                        return 2;
                    if (value <= 60)
                        return 2;
                    if (value <= 80)
                        return 2;
                    return 1;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY:
                    // Frequency precision falls as the scale grows. For example, 100 gives 1
                    // decimal, 5000 gives 0, and 10000 gives -1.
                    value = (UInt32)trace.Scale.FullScaleValue;
                    if (value <= 5)
                        return 3;
                    if (value <= 50)
                        return 2;
                    if (value <= 1000)
                        return 1;
                    if (value <= 5000)
                        return 0;
                    // A negative precision means the display rounds to tens or coarser.
                    return -1;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS:
                    value = (UInt32)(trace.Scale.FullScaleValue * 10);
                    if (value <= 1)
                        return 4;
                    if (value <= 5)
                        return 3;
                    if (value <= 10)
                        return 3;
                    if (value <= 100)
                        return 2;
                    return 1;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE:
                    value = (UInt32)(trace.Scale.FullScaleValue * 10);
                    if (value <= 2)
                        return 4;
                    if (value <= 5)
                        return 3;
                    if (value <= 20)
                        return 3;
                    if (value <= 200)
                        return 2;
                    return 1;
				case TraceProbe.TraceProbeType.PROBE_VACUUM_100:
				case TraceProbe.TraceProbeType.PROBE_PRESSURE_100:
				case TraceProbe.TraceProbeType.PROBE_PRESSURE_500:
				case TraceProbe.TraceProbeType.PROBE_PRESSURE_5000:
					return 3;
				case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20:
            		value = (UInt32)(trace.Scale.FullScaleValue*10);
                    if (value <= 5)
                        return 4;
                    if (value <= 50)
                        return 3;
                    return 2;
                case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40:
                case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60:
                    return 2;
                case TraceProbe.TraceProbeType.PROBE_IGNITION:
            		value = (UInt32)trace.Scale.FullScaleValue;
                    if (value <= 5000)
                        return 3;
                    return 2;
                case TraceProbe.TraceProbeType.PROBE_OHMS:
                    // Truncated ohms full scale: 40 gives 3, 400 gives 1, 4000 gives 0, and each
                    // tenfold step above that lowers the value by one, down to -4.
                    value = (UInt32)(trace.Scale.FullScaleValue);
                    if (value <= 40)
                        return 3;
                    if (value <= 400)
                        return 1;
                    if (value <= 4000)
                        return 0;
                    if (value <= 40000)
                        return -1;
                    if (value <= 400000)
                        return -2;
                    if (value <= 4000000)
                        return -3;
                    // The constructor lowers the ohms and diode results by one more on M4 and M5
                    // red channels.
                    return -4;
                case TraceProbe.TraceProbeType.PROBE_DIODE:
                    return 3;
                case TraceProbe.TraceProbeType.PROBE_USER_DEFINED:
                    return 3;
                // Diode, user-defined and every unlisted probe type use 3 decimals.
                default:
                    return 3;
             }
        }
        #region Overrides
        /// <summary>
        /// Two instances are equal when every derived hardware value matches element by element.
        /// Scope type, hardware type, channel count, the channel-to-trace map and the lead
        /// resistance index are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool e = false;
            ScopeSettingsValidation s = obj as ScopeSettingsValidation;
            // Non-ScopeSettingsValidation objects and null give false.
            if (s != null)
            {
                // Floats are compared with ==, so a NaN in any compared float field makes two
                // instances unequal.
                if ((m_enabled[0] == s.m_enabled[0]) &&
                    (m_enabled[1] == s.m_enabled[1]) &&
                    (m_enabled[2] == s.m_enabled[2]) &&
                    (m_enabled[3] == s.m_enabled[3]) &&
                    (m_configs[0] == s.m_configs[0]) &&
                    (m_configs[1] == s.m_configs[1]) &&
                    (m_configs[2] == s.m_configs[2]) &&
                    (m_configs[3] == s.m_configs[3]) &&
                    (m_sweep == s.m_sweep) &&
                    (m_trig_mode == s.m_trig_mode) &&
                    (m_trig_channel == s.m_trig_channel) &&
                    (m_trig_level == s.m_trig_level) &&
                    (m_trig_slope == s.m_trig_slope) &&
                    (m_trig_cyl == s.m_trig_cyl) &&
                    (m_trig_auto_delay == s.m_trig_auto_delay) &&
                    (m_engine_stroke == s.m_engine_stroke) &&
                    (m_ignition_type == s.m_ignition_type) &&
                    (m_polarity_cylinder1 == s.m_polarity_cylinder1) &&
                    (m_polarity == s.m_polarity) &&
                    (m_num_cylinders == s.m_num_cylinders) &&
                    (m_pulse_slope1 == s.m_pulse_slope1) &&
                    (m_pulse_slope2 == s.m_pulse_slope2) &&
                    (m_pulse_threshold_1A == s.m_pulse_threshold_1A) &&
                    (m_pulse_threshold_2A == s.m_pulse_threshold_2A) &&
                    (m_pulse_threshold_1B == s.m_pulse_threshold_1B) &&
                    (m_pulse_threshold_2B == s.m_pulse_threshold_2B) &&
                    (m_pulse_scale1 == s.m_pulse_scale1) &&
                    (m_pulse_scale2 == s.m_pulse_scale2) &&
                    (m_couplingYellow == s.m_couplingYellow) &&
                    (m_couplingGreen == s.m_couplingGreen) &&
                    (m_couplingBlue == s.m_couplingBlue) &&
                    (m_couplingRed == s.m_couplingRed) &&
                    (m_scaleYellow == s.m_scaleYellow) &&
                    (m_scaleGreen == s.m_scaleGreen) &&
                    (m_scaleBlue == s.m_scaleBlue) &&
                    (m_scaleRed == s.m_scaleRed) &&
                    (m_scaleRedDspOhmsM4 == s.m_scaleRedDspOhmsM4) &&
                    (m_scaleRedDspOhmsM5 == s.m_scaleRedDspOhmsM5) &&
                    (m_fullScaleHardwareValue[0] == s.m_fullScaleHardwareValue[0]) &&
                    (m_fullScaleHardwareValue[1] == s.m_fullScaleHardwareValue[1]) &&
                    (m_fullScaleHardwareValue[2] == s.m_fullScaleHardwareValue[2]) &&
                    (m_fullScaleHardwareValue[3] == s.m_fullScaleHardwareValue[3]) &&
                    (m_fullScaleTraceValue[0] == s.m_fullScaleTraceValue[0]) &&
                    (m_fullScaleTraceValue[1] == s.m_fullScaleTraceValue[1]) &&
                    (m_fullScaleTraceValue[2] == s.m_fullScaleTraceValue[2]) &&
                    (m_fullScaleTraceValue[3] == s.m_fullScaleTraceValue[3]) &&
                    (m_probeGains[0] == s.m_probeGains[0]) &&
                    (m_probeGains[1] == s.m_probeGains[1]) &&
                    (m_probeGains[2] == s.m_probeGains[2]) &&
                    (m_probeGains[3] == s.m_probeGains[3]) &&
                    (m_probeOffsets[0] == s.m_probeOffsets[0]) &&
                    (m_probeOffsets[1] == s.m_probeOffsets[1]) &&
                    (m_probeOffsets[2] == s.m_probeOffsets[2]) &&
                    (m_probeOffsets[3] == s.m_probeOffsets[3]) &&
                    (m_triggerDelayValue == s.m_triggerDelayValue) &&
                    (m_enumeratedSweepTime == s.m_enumeratedSweepTime) &&
                    (m_updateTimeInterval == s.m_updateTimeInterval) &&
                    (m_scaleRedDmmOhms == s.m_scaleRedDmmOhms) &&
                    (m_isCalculatedProbes[0] == s.m_isCalculatedProbes[0]) &&
                    (m_isCalculatedProbes[1] == s.m_isCalculatedProbes[1]) &&
                    (m_isCalculatedProbes[2] == s.m_isCalculatedProbes[2]) &&
                    (m_isCalculatedProbes[3] == s.m_isCalculatedProbes[3]) &&
                    (m_channelPrecisions[0] == s.m_channelPrecisions[0]) &&
                    (m_channelPrecisions[1] == s.m_channelPrecisions[1]) &&
                    (m_channelPrecisions[2] == s.m_channelPrecisions[2]) &&
                    (m_channelPrecisions[3] == s.m_channelPrecisions[3]) &&
                    (m_ProbeTypes[0] == s.m_ProbeTypes[0]) &&
                    (m_ProbeTypes[1] == s.m_ProbeTypes[1]) &&
                    (m_ProbeTypes[2] == s.m_ProbeTypes[2]) &&
                    (m_ProbeTypes[3] == s.m_ProbeTypes[3]))
                {
                    e = true;
                }
            }
            return e;
        }
        /// <summary>
        /// Combines only the sweep and trigger mode. Equals checks both of them, so equal instances
        /// always produce the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ((int)m_sweep * 397) ^ (int)m_trig_mode;
        }
        #endregion
    }
}
