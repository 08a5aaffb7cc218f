using System;
using System.Collections.Generic;
using T = Dortatro.Scope.Common.Library.TraceProbe.TraceProbeType;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// The probes of one scope mode. The per-mode lists below only fill it; a loaded file gives a
    /// plain TraceProbeList.
    /// </summary>
    [Serializable]
    public class TraceProbeList : List<TraceProbe>
    {
        /// <summary>
        /// For XmlSerializer.
        /// </summary>
        public TraceProbeList()
        {
        }

        /// <summary>
        /// One unsupported probe per type, in the given units.
        /// </summary>
        protected TraceProbeList(PressureUnits pressureUnits, VacuumUnits vacuumUnits, TemperatureUnits temperatureUnits, params T[] types)
        {
            foreach (T type in types)
            {
                Add(new TraceProbe(type, pressureUnits, vacuumUnits, temperatureUnits));
            }
        }

        /// <summary>
        /// Positional; declared here so Probes[0] is the first probe and not the enum value 0.
        /// </summary>
        public new TraceProbe this[int index]
        {
            get { return base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// The probe of this type, or null.
        /// </summary>
        public TraceProbe this[T type]
        {
            get { return Find(p => p != null && p.Type == type); }
        }

        /// <summary>
        /// The probe with this name, or null.
        /// </summary>
        public TraceProbe this[string name]
        {
            get { return Find(p => p != null && p.Name == name); }
        }

        /// <summary>
        /// Offers or withdraws a probe; a type not in the list is ignored.
        /// </summary>
        public void SupportProbe(T type, bool supported)
        {
            TraceProbe probe = this[type];
            if (probe != null)
            {
                probe.IsSupported = supported;
            }
        }

        /// <summary>
        /// Allows or forbids calibration of a probe; a type not in the list is ignored.
        /// </summary>
        public void SupportProbeCalibration(T type, bool supported)
        {
            TraceProbe probe = this[type];
            if (probe != null)
            {
                probe.IsCalibrationSupported = supported;
            }
        }
    }

    /// <summary>
    /// Lab scope probes.
    /// </summary>
    [Serializable]
    public class LabScopeTraceProbeList : TraceProbeList
    {
        public LabScopeTraceProbeList(PressureUnits pressureUnits, VacuumUnits vacuumUnits, TemperatureUnits temperatureUnits)
            : base(pressureUnits, vacuumUnits, temperatureUnits,
                T.PROBE_TEST_LEAD_VOLTS, T.PROBE_LOW_AMPS_20, T.PROBE_LOW_AMPS_40, T.PROBE_LOW_AMPS_60, T.PROBE_IGNITION,
                T.PROBE_VACUUM_100, T.PROBE_PRESSURE_100, T.PROBE_PRESSURE_500, T.PROBE_PRESSURE_5000,
                T.PROBE_EEDM506D_TEMPERATURE, T.PROBE_MT5030_VACUUM, T.PROBE_MT5030_PRESSURE)
        {
        }
    }

    /// <summary>
    /// Graphing meter probes, calculated ones included.
    /// </summary>
    [Serializable]
    public class GraphingMeterTraceProbeList : TraceProbeList
    {
        public GraphingMeterTraceProbeList(PressureUnits pressureUnits, VacuumUnits vacuumUnits, TemperatureUnits temperatureUnits)
            : base(pressureUnits, vacuumUnits, temperatureUnits,
                T.PROBE_TEST_LEAD_VOLTS, T.PROBE_TEST_LEAD_VOLTS_DC_AVE, T.PROBE_TEST_LEAD_VOLTS_AC_RMS,
                T.PROBE_TEST_LEAD_FREQUENCY, T.PROBE_TEST_LEAD_PULSE_WIDTH, T.PROBE_TEST_LEAD_DUTY_CYCLE,
                T.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH, T.PROBE_TEST_LEAD_MCDWELL_60, T.PROBE_TEST_LEAD_MCDWELL_90,
                T.PROBE_LOW_AMPS_20, T.PROBE_LOW_AMPS_40, T.PROBE_LOW_AMPS_60, T.PROBE_VACUUM_100,
                T.PROBE_PRESSURE_100, T.PROBE_PRESSURE_500, T.PROBE_PRESSURE_5000, T.PROBE_OHMS,
                T.PROBE_EEDM506D_TEMPERATURE, T.PROBE_MT5030_VACUUM, T.PROBE_MT5030_PRESSURE)
        {
        }
    }

    /// <summary>
    /// Ignition scope probes; there is no temperature probe.
    /// </summary>
    [Serializable]
    public class IgnitionScopeTraceProbeList : TraceProbeList
    {
        public IgnitionScopeTraceProbeList(PressureUnits pressureUnits, VacuumUnits vacuumUnits)
            : base(pressureUnits, vacuumUnits, TemperatureUnits.degF,
                T.PROBE_TEST_LEAD_VOLTS, T.PROBE_LOW_AMPS_20, T.PROBE_LOW_AMPS_40, T.PROBE_LOW_AMPS_60, T.PROBE_IGNITION,
                T.PROBE_VACUUM_100, T.PROBE_PRESSURE_100, T.PROBE_PRESSURE_500, T.PROBE_PRESSURE_5000)
        {
        }
    }

    /// <summary>
    /// Digital meter probes.
    /// </summary>
    [Serializable]
    public class DigitalMeterTraceProbeList : TraceProbeList
    {
        public DigitalMeterTraceProbeList()
            : base(PressureUnits.psi, VacuumUnits.inHg, TemperatureUnits.degF,
                T.PROBE_TEST_LEAD_VOLTS, T.PROBE_TEST_LEAD_VOLTS_DC_AVE, T.PROBE_TEST_LEAD_VOLTS_AC_RMS,
                T.PROBE_OHMS, T.PROBE_DIODE, T.PROBE_CAPACITANCE,
                T.PROBE_LOW_AMPS_20, T.PROBE_LOW_AMPS_40, T.PROBE_LOW_AMPS_60)
        {
        }
    }
}
