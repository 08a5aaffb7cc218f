namespace Dortatro.Scope.Business
{
    using System;
    using System.Collections.Generic;
    using Dortatro.Scope.Common.Library;

    /// <summary>
    /// Maps the numeric values of component-test meter settings onto scope setting values, and
    /// converts pressure, vacuum and temperature scales into the user's units. A code missing
    /// from a dictionary throws KeyNotFoundException, which Apply counts as a failed setting.
    /// </summary>
    public class ComponentTestScopeSettingsConverter
    {
        /// <summary>
        /// Sweep codes count up from 0 through the time sweeps in ascending order (seconds).
        /// </summary>
        private static readonly double[] sweeps = { 0.00005, 0.0001, 0.0002, 0.0005, 0.001, 0.002, 0.005, 0.01, 0.02, 0.05,
                                                    0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 30, 60, 120, 180, 240, 300, 3600 };
        /// <summary>
        /// Scale codes count up from 0 through full-scale values in 1-2-5 steps. Codes 0 to 2 are
        /// the milli scales whose levels are stored in thousandths.
        /// </summary>
        private static readonly double[] scales = { 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100, 200, 400 };

        private Dictionary<int, double> sweepDictionary = ToDictionary(sweeps);
        private Dictionary<int, double> scaleDictionary = ToDictionary(scales);
        private Dictionary<int, TraceProbe.TraceProbeType> probeDictionary = new Dictionary<int, TraceProbe.TraceProbeType>();
        private Dictionary<int, TraceCoupling.TraceCouplingType> couplingDictionary = new Dictionary<int, TraceCoupling.TraceCouplingType>
            { { 0, TraceCoupling.TraceCouplingType.Coupling_DC }, { 1, TraceCoupling.TraceCouplingType.Coupling_AC } };
        private Dictionary<int, TracePeakDetect.PeakDetectStatus> peakDetectDictionary = new Dictionary<int, TracePeakDetect.PeakDetectStatus>
            { { 0, TracePeakDetect.PeakDetectStatus.Off }, { 1, TracePeakDetect.PeakDetectStatus.On } };
        private Dictionary<int, TraceFilter.FilterStatus> filterDictionary = new Dictionary<int, TraceFilter.FilterStatus>
            { { 0, TraceFilter.FilterStatus.Off }, { 1, TraceFilter.FilterStatus.On } };
        private Dictionary<int, TriggerSlope.SlopeType> triggerSlopeDictionary = new Dictionary<int, TriggerSlope.SlopeType>
            { { 0, TriggerSlope.SlopeType.Up }, { 1, TriggerSlope.SlopeType.Down } };
        private Dictionary<int, TriggerMode.TriggerModeType> triggerModeDictionary = new Dictionary<int, TriggerMode.TriggerModeType>
            { { 0, TriggerMode.TriggerModeType.Auto }, { 1, TriggerMode.TriggerModeType.Normal } };

        public ComponentTestScopeSettingsConverter()
        {
            // Probe codes are the probe type values themselves.
            foreach (TraceProbe.TraceProbeType type in Enum.GetValues(typeof(TraceProbe.TraceProbeType)))
            {
                probeDictionary[(int)type] = type;
            }
        }

        public Dictionary<int, double> SweepDictionary { get { return sweepDictionary; } }
        public Dictionary<int, double> ScaleDictionary { get { return scaleDictionary; } }
        public Dictionary<int, TraceProbe.TraceProbeType> ProbeDictionary { get { return probeDictionary; } }
        public Dictionary<int, TraceCoupling.TraceCouplingType> CouplingDictionary { get { return couplingDictionary; } }
        public Dictionary<int, TracePeakDetect.PeakDetectStatus> PeakDetectDictionary { get { return peakDetectDictionary; } }
        public Dictionary<int, TraceFilter.FilterStatus> FilterDictionary { get { return filterDictionary; } }
        public Dictionary<int, TriggerSlope.SlopeType> TriggerSlopeDictionary { get { return triggerSlopeDictionary; } }
        public Dictionary<int, TriggerMode.TriggerModeType> TriggerModeDictionary { get { return triggerModeDictionary; } }

        /// <summary>
        /// Converts a component-test scale value, stored in psi for pressure probes and inHg for
        /// vacuum probes, into the matching scale of the user's unit. The scale code is not needed
        /// once its value is known.
        /// </summary>
        public double ConvertScaleValueToUserUnits(ProbeType probeType, int scaleCode, double scaleValue, TraceScale.Units userUnit)
        {
            switch (probeType)
            {
                case ProbeType.Pressure_100:
                    return ConvertScaleValueToUserUnits(TraceProbe.TraceProbeType.PROBE_PRESSURE_100, TraceScale.Units.psi, scaleValue, userUnit);
                case ProbeType.Pressure_500:
                    return ConvertScaleValueToUserUnits(TraceProbe.TraceProbeType.PROBE_PRESSURE_500, TraceScale.Units.psi, scaleValue, userUnit);
                case ProbeType.Pressure_5000:
                    return ConvertScaleValueToUserUnits(TraceProbe.TraceProbeType.PROBE_PRESSURE_5000, TraceScale.Units.psi, scaleValue, userUnit);
                case ProbeType.Vacuum_100:
                    return ConvertScaleValueToUserUnits(TraceProbe.TraceProbeType.PROBE_VACUUM_100, TraceScale.Units.inHg, scaleValue, userUnit);
                default:
                    return scaleValue;
            }
        }

        /// <summary>
        /// The probe's scale tables in both units run in the same order, so the scale at the same
        /// position is the one that matches. A value the source table lacks is returned unchanged.
        /// </summary>
        public double ConvertScaleValueToUserUnits(TraceProbe.TraceProbeType probeType, TraceScale.Units fromUnit, double fullScaleValue, TraceScale.Units toUnit)
        {
            TraceScaleList fromScales = ScalesInUnit(probeType, fromUnit);
            TraceScaleList toScales = ScalesInUnit(probeType, toUnit);
            int index = fromScales.IndexOf(fromScales[fullScaleValue]);
            return (index >= 0 && index < toScales.Count) ? toScales[index].FullScaleValue : fullScaleValue;
        }

        /// <summary>
        /// The unit names psi, kPa, bar, kgcm2, inHg, mmHg, degF and degC are shared with the
        /// pressure, vacuum and temperature unit enums; the others keep each enum's default.
        /// </summary>
        private static TraceScaleList ScalesInUnit(TraceProbe.TraceProbeType probeType, TraceScale.Units unit)
        {
            PressureUnits pressureUnits;
            VacuumUnits vacuumUnits;
            TemperatureUnits temperatureUnits;
            Enum.TryParse(unit.ToString(), out pressureUnits);
            Enum.TryParse(unit.ToString(), out vacuumUnits);
            Enum.TryParse(unit.ToString(), out temperatureUnits);
            return new LabScopeTraceProbeList(pressureUnits, vacuumUnits, temperatureUnits)[probeType].Scales;
        }

        private static Dictionary<int, double> ToDictionary(double[] values)
        {
            Dictionary<int, double> dictionary = new Dictionary<int, double>();
            for (int code = 0; code < values.Length; code++)
            {
                dictionary.Add(code, values[code]);
            }
            return dictionary;
        }
    }
}
