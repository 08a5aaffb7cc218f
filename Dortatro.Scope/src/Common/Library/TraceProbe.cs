/*
 * Describes one measuring probe and builds its list of full-scale ranges (scales) from the probe
 * type and the chosen pressure, vacuum and temperature units. BuildScales picks a fixed table for
 * the type, converts it to the probe's unit, and sets the probe's Gain and Offset to match. The
 * constructor and the three unit setters all go through BuildScales, so the scales and Gain/Offset
 * always change together. Rebuild carries support flags, the selected position and auto scale over
 * into the new table. After loading from XML, the SelectedScale setter binds the saved selection
 * to an item of the Scales list loaded just before it.
 */
using System;
using System.Xml.Serialization;
using R = Dortatro.Scope.Common.Library.Properties.Resources;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// A probe with its scale table. The table is rebuilt from Type and the pressure, vacuum and
    /// temperature units alone, so a probe can change unit after it was loaded from a file.
    /// </summary>
    [Serializable]
    public class TraceProbe
    {
        /// <summary>
        /// The probe kinds. The names are written to settings files.
        /// </summary>
        public enum TraceProbeType
        {
            /// <summary>
            /// Names are saved, so renaming a member breaks loading old files; order also matters,
            /// since IsCalculatedProbe compares ranges.
            /// </summary>
            PROBE_TEST_LEAD_VOLTS, PROBE_TEST_LEAD_VOLTS_DC_AVE, PROBE_TEST_LEAD_VOLTS_AC_RMS,
            PROBE_TEST_LEAD_FREQUENCY, PROBE_TEST_LEAD_PULSE_WIDTH, PROBE_TEST_LEAD_DUTY_CYCLE,
            PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH, PROBE_TEST_LEAD_MCDWELL_60, PROBE_TEST_LEAD_MCDWELL_90,
            PROBE_LOW_AMPS_20, PROBE_LOW_AMPS_40, PROBE_LOW_AMPS_60,
            PROBE_VACUUM_100, PROBE_PRESSURE_100, PROBE_PRESSURE_500, PROBE_PRESSURE_5000,
            PROBE_MT5030_VACUUM, PROBE_MT5030_PRESSURE, PROBE_EEDM506D_TEMPERATURE,
            PROBE_IGNITION, PROBE_OHMS, PROBE_DIODE, PROBE_CAPACITANCE,
            PROBE_DSP_SHUNT_AMPS, PROBE_MM_OHMS, PROBE_USER_DEFINED
        }

        /// <summary>
        /// Stays null on the parameterless path until XmlSerializer or a caller sets Scales.
        /// SelectedScale and Rebuild handle null.
        /// </summary>
        private TraceScaleList m_scales;

        /// <summary>
        /// For XmlSerializer: no scales.
        /// </summary>
        public TraceProbe()
        {
            // Gain 1 with the default Offset 0 passes values through unchanged until a loaded or
            // built value replaces them.
            Gain = 1;
        }

        /// <summary>
        /// A probe of the given type with its scale table in the given units. Starts unsupported.
        /// </summary>
        internal TraceProbe(TraceProbeType type, PressureUnits pressureUnit, VacuumUnits vacuumUnit, TemperatureUnits temperatureUnit)
        {
            Type = type;
            PressureUnit = pressureUnit;
            VacuumUnit = vacuumUnit;
            TemperatureUnit = temperatureUnit;
            // Must run after the four assignments above, because BuildScales reads Type and all
            // three units. It also overwrites Gain and Offset.
            m_scales = BuildScales();
        }

        /// <summary>The probe kind.</summary>
        public TraceProbeType Type { get; set; }
        /// <summary>Offered on the current hardware.</summary>
        public bool IsSupported { get; set; }
        /// <summary>Can be calibrated on the current hardware.</summary>
        public bool IsCalibrationSupported { get; set; }
        /// <summary>Probe units per volt, in the unit of the scales.</summary>
        public float Gain { get; set; }
        /// <summary>Probe offset in volts.</summary>
        public float Offset { get; set; }
        public PressureUnits PressureUnit { get; set; }
        public VacuumUnits VacuumUnit { get; set; }
        public TemperatureUnits TemperatureUnit { get; set; }

        /// <summary>The scales, ascending.</summary>
        public TraceScaleList Scales
        {
            get { return m_scales; }
            set { m_scales = value; }
        }

        /// <summary>
        /// Mirrors Scales.SelectedScale. It is saved, and on loading it binds to the scale of the
        /// same name in Scales (which is read first).
        /// </summary>
        public TraceScale SelectedScale
        {
            get { return m_scales == null ? null : m_scales.SelectedScale; }
            set
            {
                if (m_scales != null)
                {
                    // Looking the value up by Name makes the selection the list's own instance, so
                    // later IndexOf and reference checks find it. A name with no match still
                    // stores the given object.
                    m_scales.SelectedScale = (value == null ? null : m_scales[value.Name]) ?? value;
                }
            }
        }

        /// <summary>
        /// Display name, computed from Type; the lookup key of TraceProbeList[string].
        /// </summary>
        [XmlIgnore]
        public string Name
        {
            get
            {
                // Not saved ([XmlIgnore]) and read from resources, so the text follows the
                // resource language while Type stays the saved key.
                switch (Type)
                {
                    case TraceProbeType.PROBE_TEST_LEAD_VOLTS: return R.TraceProbeVoltsDC;
                    case TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE: return R.TraceProbeVoltsDCAvg;
                    case TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS: return R.TraceProbeVoltsACRms;
                    case TraceProbeType.PROBE_TEST_LEAD_FREQUENCY: return R.TraceProbeFrequency;
                    case TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH: return R.TraceProbePulseWidth;
                    case TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE: return R.TraceProbeDutyCycle;
                    case TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH: return R.TraceProbeInjectorPulseWidth;
                    case TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60: return R.TraceProbeMCDwell60;
                    case TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90: return R.TraceProbeMCDwell90;
                    case TraceProbeType.PROBE_LOW_AMPS_20: return R.TraceProbeLowAmps20;
                    case TraceProbeType.PROBE_LOW_AMPS_40: return R.TraceProbeLowAmps40;
                    case TraceProbeType.PROBE_LOW_AMPS_60: return R.TraceProbeLowAmps60;
                    case TraceProbeType.PROBE_VACUUM_100: return R.TraceProbeVacuum;
                    case TraceProbeType.PROBE_PRESSURE_100: return R.TraceProbePressure100;
                    case TraceProbeType.PROBE_PRESSURE_500: return R.TraceProbePressure500;
                    case TraceProbeType.PROBE_PRESSURE_5000: return R.TraceProbePressure5000;
                    case TraceProbeType.PROBE_MT5030_VACUUM: return R.TraceProbeMT5030Vacuum;
                    case TraceProbeType.PROBE_MT5030_PRESSURE: return R.TraceProbeMT5030Pressure;
                    case TraceProbeType.PROBE_EEDM506D_TEMPERATURE: return R.TraceProbeEEDM506DTemperature;
                    case TraceProbeType.PROBE_IGNITION: return R.TraceProbeIgnition;
                    case TraceProbeType.PROBE_OHMS: return R.TraceProbeOhms;
                    case TraceProbeType.PROBE_DIODE: return R.TraceProbeDiode;
                    case TraceProbeType.PROBE_CAPACITANCE: return R.TraceProbeCapacitance;
                    case TraceProbeType.PROBE_DSP_SHUNT_AMPS: return R.TraceProbeDspShuntAmps;
                    // Reached by PROBE_MM_OHMS and PROBE_USER_DEFINED, which show their enum name.
                    default: return Type.ToString();
                }
            }
        }

        /// <summary>
        /// Frequency, pulse width, duty cycle, injector pulse width and dwell: values the hardware
        /// calculates from a threshold crossing rather than samples.
        /// </summary>
        public bool IsCalculatedProbe()
        {
            // Relies on declaration order: FREQUENCY, PULSE_WIDTH, DUTY_CYCLE,
            // INJECTOR_PULSE_WIDTH, MCDWELL_60 and MCDWELL_90 sit between the bounds. Moving an
            // enum member changes this answer.
            return Type >= TraceProbeType.PROBE_TEST_LEAD_FREQUENCY && Type <= TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90;
        }

        /// <summary>
        /// Tests the type passed in, not this probe's Type.
        /// </summary>
        public bool IsPressureProbe(TraceProbeType type)
        {
            return type == TraceProbeType.PROBE_PRESSURE_100 || type == TraceProbeType.PROBE_PRESSURE_500
                || type == TraceProbeType.PROBE_PRESSURE_5000 || type == TraceProbeType.PROBE_MT5030_PRESSURE;
        }

        public bool IsVacuumProbe(TraceProbeType type)
        {
            return type == TraceProbeType.PROBE_VACUUM_100 || type == TraceProbeType.PROBE_MT5030_VACUUM;
        }

        public bool IsTemperatureProbe(TraceProbeType type)
        {
            return type == TraceProbeType.PROBE_EEDM506D_TEMPERATURE;
        }

        /// <summary>Rebuilds the scales in the new pressure unit.</summary>
        public void SetPressureUnits(PressureUnits units)
        {
            PressureUnit = units;
            Rebuild();
        }

        /// <summary>Rebuilds the scales in the new vacuum unit.</summary>
        public void SetVacuumUnits(VacuumUnits units)
        {
            VacuumUnit = units;
            Rebuild();
        }

        /// <summary>Rebuilds the scales in the new temperature unit.</summary>
        public void SetTemperatureUnits(TemperatureUnits units)
        {
            TemperatureUnit = units;
            Rebuild();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Keeps support flags, the selected position and auto scale across the rebuild.
        /// </summary>
        private void Rebuild()
        {
            // The old list is kept only to copy state from; the new one replaces it even when the
            // counts differ.
            TraceScaleList old = m_scales;
            m_scales = BuildScales();
            // State is copied by position, so it needs tables of equal length. A unit change
            // scales each value but keeps the count and order, so position i in both lists is the
            // same range.
            if (old != null && old.Count == m_scales.Count)
            {
                for (int i = 0; i < old.Count; i++)
                {
                    m_scales[i].IsSupported = old[i].IsSupported;
                }
                // List.IndexOf uses TraceScale.Equals (value and unit), giving the old position.
                // It gives -1 when nothing was selected, and then the new table's default
                // selection stays.
                int selected = old.IndexOf(old.SelectedScale);
                if (selected >= 0)
                {
                    m_scales.SelectedScale = m_scales[selected];
                }
                // SelectedScale is copied by position above; the auto-scale choice is copied as
                // is.
                m_scales.IsAutoScaleSelected = old.IsAutoScaleSelected;
            }
        }

        /// <summary>
        /// The fixed scale table of the type, in the probe's units, with the default scale
        /// selected. Pressure tables are in psi, vacuum in inHg and temperature in degF, then
        /// converted; Gain and Offset follow the unit.
        /// </summary>
        private TraceScaleList BuildScales()
        {
            // These defaults serve the volts types and PROBE_USER_DEFINED, whose case is absent: 1
            // V to 1000 V, 20 V selected, gain 1, offset 0.
            TraceScale.Units unit = TraceScale.Units.V;
            double[] values = { 1, 2, 5, 10, 20, 50, 100, 200, 400, 500, 1000 };
            double selected = 20;
            float gain = 1;
            float offset = 0;
            switch (Type)
            {
                case TraceProbeType.PROBE_TEST_LEAD_FREQUENCY:
                    unit = TraceScale.Units.Hz;
                    values = new double[] { 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000 };
                    selected = 1000;
                    break;
                case TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH:
                    unit = TraceScale.Units.ms;
                    values = new double[] { 0.001, 0.002, 0.005, 0.01, 0.02, 0.05, 0.1 };
                    selected = 0.1;
                    break;
                case TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH:
                    unit = TraceScale.Units.ms;
                    values = new double[] { 0.005, 0.01, 0.025, 0.05 };
                    selected = 0.025;
                    break;
                case TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE:
                    unit = TraceScale.Units.Percent;
                    // The assignment inside the initializer also sets selected, giving a one-scale
                    // table of 100 %.
                    values = new double[] { selected = 100 };
                    break;
                case TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60:
                case TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90:
                    unit = TraceScale.Units.Degree;
                    // A one-scale table of 60 or 90 degrees, which is also the selection.
                    values = new double[] { selected = Type == TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60 ? 60 : 90 };
                    break;
                case TraceProbeType.PROBE_LOW_AMPS_20:
                case TraceProbeType.PROBE_LOW_AMPS_40:
                case TraceProbeType.PROBE_LOW_AMPS_60:
                case TraceProbeType.PROBE_DSP_SHUNT_AMPS:
                    unit = TraceScale.Units.A;
                    // The three clamp types use 10 A per volt; the shunt uses 1.
                    gain = Type == TraceProbeType.PROBE_DSP_SHUNT_AMPS ? 1 : 10;
                    values = Type == TraceProbeType.PROBE_LOW_AMPS_40 ? new double[] { 2, 5, 10, 20, 40 } : new double[] { 1, 2, 5, 10, 20 };
                    // PROBE_LOW_AMPS_40 gets 2–40 A with 20 A selected; the other amp types get
                    // 1–20 A with 10 A selected.
                    selected = Type == TraceProbeType.PROBE_LOW_AMPS_40 ? 20 : 10;
                    break;
                case TraceProbeType.PROBE_VACUUM_100:
                case TraceProbeType.PROBE_MT5030_VACUUM:
                    unit = TraceScale.Units.inHg;
                    gain = 6;
                    values = new double[] { 5, 10, 20, 30 };
                    // Keeps the default selected = 20, so 20 inHg is chosen.
                    break;
                case TraceProbeType.PROBE_PRESSURE_100:
                case TraceProbeType.PROBE_MT5030_PRESSURE:
                case TraceProbeType.PROBE_PRESSURE_500:
                case TraceProbeType.PROBE_PRESSURE_5000:
                    unit = TraceScale.Units.psi;
                    // The table is built from gain. For example, PROBE_PRESSURE_500 has gain 100,
                    // giving 50, 100, 250 and 500 psi with 250 selected; PROBE_PRESSURE_100 gives
                    // 10–100 with 50 selected.
                    gain = Type == TraceProbeType.PROBE_PRESSURE_500 ? 100 : Type == TraceProbeType.PROBE_PRESSURE_5000 ? 1000 : 20;
                    values = new double[] { 0.5 * gain, gain, 2.5 * gain, 5 * gain };
                    selected = 2.5 * gain;
                    break;
                case TraceProbeType.PROBE_EEDM506D_TEMPERATURE:
                    unit = TraceScale.Units.degF;
                    gain = 100;
                    values = new double[] { 100, 200, 500, 1000 };
                    selected = 100;
                    break;
                case TraceProbeType.PROBE_IGNITION:
                    unit = TraceScale.Units.kV;
                    gain = 1000;
                    // Values are in volts while the unit is kV: 20000 selected shows through
                    // TraceScale's kilo prefix.
                    values = new double[] { 5000, 10000, 20000, 50000 };
                    selected = 20000;
                    break;
                case TraceProbeType.PROBE_OHMS:
                case TraceProbeType.PROBE_MM_OHMS:
                    unit = TraceScale.Units.Ohms;
                    // Ranges run from 40 Ω to 40 MΩ; 4000 is selected, which TraceScale shows as
                    // "4 KΩ".
                    values = new double[] { 40, 400, 4e3, 4e4, 4e5, 4e6, 4e7 };
                    selected = 4000;
                    break;
                case TraceProbeType.PROBE_DIODE:
                    values = new double[] { selected = 2 };
                    break;
                case TraceProbeType.PROBE_CAPACITANCE:
                    unit = TraceScale.Units.mF;
                    // Values are in millifarads: 4e-6 shows as 4 nF, and the selected 0.004 shows
                    // as 4 µF.
                    values = new double[] { 4e-6, 4e-5, 4e-4, 4e-3, 4e-2, 0.4 };
                    selected = 0.004;
                    break;
            }

            // Factor 1 leaves psi, inHg, degF and every non-pressure unit unchanged.
            double factor = 1;
            if (unit == TraceScale.Units.psi)
            {
                switch (PressureUnit)
                {
                    // Standard factors from psi. For example, PROBE_PRESSURE_100 in kPa: 50 psi ×
                    // 6.894757 = 344.73785 kPa selected, and gain 20 × 6.894757 = 137.89514.
                    case PressureUnits.kPa: unit = TraceScale.Units.kPa; factor = 6.894757; break;
                    case PressureUnits.bar: unit = TraceScale.Units.bar; factor = 0.06894757; break;
                    case PressureUnits.kgcm2: unit = TraceScale.Units.kgcm2; factor = 0.07030696; break;
                }
            }
            else if (unit == TraceScale.Units.inHg)
            {
                switch (VacuumUnit)
                {
                    case VacuumUnits.kPa: unit = TraceScale.Units.kPa; factor = 3.386389; break;
                    // Only kPa and mmHg convert; any other VacuumUnits value keeps inHg. For
                    // example, with mmHg, gain 6 becomes 152.4 and the selected 20 inHg becomes
                    // 508.
                    case VacuumUnits.mmHg: unit = TraceScale.Units.mmHg; factor = 25.4; break;
                }
            }
            else if (unit == TraceScale.Units.degF && TemperatureUnit == TemperatureUnits.degC)
            {
                // Spans scale by 5/9; the 32 °F zero becomes a volts offset of 32 / gain.
                unit = TraceScale.Units.degC;
                factor = 5.0 / 9.0;
                // Uses gain before it is scaled. With gain 100, offset = 0.32 V and gain becomes
                // 55.56, so 1 V gives (1 − 0.32) × 55.56 = 37.78 °C, which matches 100 °F.
                offset += 32 / gain;
            }
            // The factor goes into the gain so ConvertToUnits returns the converted unit directly.
            gain = (float)(gain * factor);

            // Only a table with more than one value offers auto scale, so duty cycle, dwell and
            // diode do not.
            TraceScaleList scales = Type == TraceProbeType.PROBE_LOW_AMPS_60
                ? new LowAmps60TraceScaleList(gain, offset) : new TraceScaleList(Type, values.Length > 1);
            // A list that arrives already filled keeps its own items and selection; only the table
            // values are skipped, and Code is still renumbered below.
            if (scales.Count == 0)
            {
                foreach (double value in values)
                {
                    scales.Add(new TraceScale(value * factor, unit, gain, offset));
                }
                // Uses the double indexer with relative tolerance, so the converted product, such
                // as 344.73785, still matches the stored value. A selected value missing from the
                // table leaves the selection null.
                scales.SelectedScale = scales[selected * factor];
            }
            for (int i = 0; i < scales.Count; i++)
            {
                // Code records the position in the table.
                scales[i].Code = i;
            }
            // The probe's Gain and Offset follow the converted unit, as the scales do.
            Gain = gain;
            Offset = offset;
            return scales;
        }
    }
}
