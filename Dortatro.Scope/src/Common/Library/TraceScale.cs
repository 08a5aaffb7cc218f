using System;
using R = Dortatro.Scope.Common.Library.Properties.Resources;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// One full-scale choice of a probe. FullScaleValue is in the base unit of the Unit family
    /// (volts for V/kV, ohms for Ohms/kOhms, seconds for ms, millifarads for mF); the display text
    /// picks the prefix from the magnitude, so (4000, Ohms) and (4000, kOhms) both read "4 KΩ".
    /// ProbeGain is the probe's units per volt in this unit and ProbeOffset its offset in volts.
    /// </summary>
    [Serializable]
    public class TraceScale
    {
        /// <summary>
        /// Unit families of the scales.
        /// </summary>
        public enum Units { V, kV, A, Ohms, kOhms, mF, Hz, ms, Percent, Degree, psi, kPa, bar, kgcm2, inHg, mmHg, degF, degC }

        /// <summary>
        /// For XmlSerializer.
        /// </summary>
        public TraceScale()
        {
            ProbeGain = 1;
            IsSupported = true;
        }

        public TraceScale(double fullScaleValue, Units unit, float probeGain, float probeOffset)
        {
            FullScaleValue = fullScaleValue;
            Unit = unit;
            ProbeGain = probeGain;
            ProbeOffset = probeOffset;
            IsSupported = true;
        }

        /// <summary>Full scale in the base unit of the family.</summary>
        public double FullScaleValue { get; set; }
        /// <summary>Unit family.</summary>
        public Units Unit { get; set; }
        /// <summary>Probe units per volt.</summary>
        public float ProbeGain { get; set; }
        /// <summary>Probe offset in volts.</summary>
        public float ProbeOffset { get; set; }
        /// <summary>Position of the scale in the table it was built in.</summary>
        public int Code { get; set; }
        /// <summary>Offered on the current hardware.</summary>
        public bool IsSupported { get; set; }

        /// <summary>
        /// Display name and lookup key, e.g. "20 V"; computed, so it is the same after a reload.
        /// </summary>
        public string Name
        {
            get
            {
                string unit;
                double factor = Prefix(out unit);
                return Number(FullScaleValue / factor) + " " + unit;
            }
        }

        /// <summary>Unit text of the formatted values, e.g. "KV".</summary>
        public string UnitString
        {
            get
            {
                string unit;
                Prefix(out unit);
                return unit;
            }
        }

        /// <summary>Value of one division, e.g. "2 V/div".</summary>
        public string NamePerDivision(int numberOfDivisions)
        {
            string unit;
            double factor = Prefix(out unit);
            return Number(FullScaleValue / numberOfDivisions / factor) + " " + unit + R.TraceScalePerDivision;
        }

        /// <summary>
        /// A reading in the display unit, without unit text. The precision is the hardware's: decimals
        /// of the family's base unit (negative: rounded to tens, hundreds...), of kilovolts on a kV
        /// scale; so 50.25 Hz with precision 1 on a kHz scale gives "0.0503".
        /// </summary>
        public string FormatValue(double value, int precision)
        {
            string unit;
            double factor = Prefix(out unit);
            return (value / factor).ToString("F" + Math.Max(0, precision + (int)Math.Round(Math.Log10(Unit == Units.kV ? factor / 1e3 : factor))));
        }

        /// <summary>Trace position in the display unit with the given decimals, without unit text.</summary>
        public string FormatPosition(double value, int precision)
        {
            return FormatLevel(value, precision);
        }

        /// <summary>Trigger level in the display unit with the given decimals, so it parses back as a number.</summary>
        public string FormatLevel(double value, int precision)
        {
            string unit;
            return (value / Prefix(out unit)).ToString("F" + Math.Max(0, precision));
        }

        /// <summary>
        /// 2n+1 labels from +full scale (index 0) through 0 (index n) to -full scale (index 2n).
        /// </summary>
        public string[] CreateScaleLabels(int numberOfDivisions)
        {
            string unit;
            double factor = Prefix(out unit);
            string[] labels = new string[2 * numberOfDivisions + 1];
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i] = Number((numberOfDivisions - i) * FullScaleValue / numberOfDivisions / factor);
            }
            return labels;
        }

        /// <summary>
        /// Converts a probe output in volts into this scale's unit. Volts, ohms and calculated
        /// probes have gain 1 and offset 0, so their values pass unchanged.
        /// </summary>
        public float ConvertToUnits(float value)
        {
            return (value - ProbeOffset) * ProbeGain;
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            TraceScale scale = obj as TraceScale;
            return scale != null && scale.FullScaleValue == FullScaleValue && scale.Unit == Unit;
        }

        public override int GetHashCode()
        {
            return FullScaleValue.GetHashCode() ^ Unit.GetHashCode();
        }

        /// <summary>
        /// Rounds to four significant digits, e.g. 344.73785 gives "344.7".
        /// </summary>
        internal static string Number(double value)
        {
            double magnitude = Math.Abs(value);
            int decimals = magnitude < 1e-9 ? 0 : 3 - (int)Math.Floor(Math.Log10(magnitude));
            return Math.Round(value, Math.Min(9, Math.Max(0, decimals))).ToString("0.#########");
        }

        /// <summary>
        /// Picks the display prefix from the magnitude of the full scale; returns the factor the
        /// base value is divided by.
        /// </summary>
        private double Prefix(out string unit)
        {
            double v = Math.Abs(FullScaleValue);
            switch (Unit)
            {
                case Units.V:
                case Units.kV:
                    return Pick(v, out unit, R.TraceScaleMillivolts, R.TraceScaleVolts, R.TraceScaleKilovolts, null);
                case Units.A:
                    return Pick(v, out unit, R.TraceScaleMilliamps, R.TraceScaleAmps, null, null);
                case Units.Ohms:
                case Units.kOhms:
                    return Pick(v, out unit, null, R.TraceScaleOhms, R.TraceScaleKiloOhms, R.TraceScaleMegaOhms);
                case Units.Hz:
                    return Pick(v, out unit, null, R.TraceScaleHertz, R.TraceScaleKilohertz, null);
                case Units.kPa:
                    return Pick(v, out unit, null, R.TraceScaleKilopascal, R.TraceScaleMegapascal, null);
                case Units.mF:
                    if (v < 1e-3)
                    {
                        unit = R.TraceScaleNanofarad;
                        return 1e-6;
                    }
                    return Pick(v, out unit, R.TraceScaleMicrofarad, R.TraceScaleMillifarad, null, null);
                case Units.ms:
                    unit = R.TraceScaleMillisecond;
                    return 1e-3;
                case Units.Percent: unit = R.TraceScalePercent; break;
                case Units.Degree: unit = R.TraceScaleDegree; break;
                case Units.psi: unit = R.TraceScalePsi; break;
                case Units.bar: unit = R.TraceScaleBar; break;
                case Units.kgcm2: unit = R.TraceScaleKgPerCm2; break;
                case Units.inHg: unit = R.TraceScaleInHg; break;
                case Units.mmHg: unit = R.TraceScaleMmHg; break;
                case Units.degF: unit = R.TraceScaleDegreeF; break;
                default: unit = R.TraceScaleDegreeC; break;
            }
            return 1;
        }

        private static double Pick(double v, out string unit, string milli, string baseUnit, string kilo, string mega)
        {
            if (mega != null && v >= 1e6)
            {
                unit = mega;
                return 1e6;
            }
            if (kilo != null && v >= 1e3)
            {
                unit = kilo;
                return 1e3;
            }
            if (milli != null && v < 1)
            {
                unit = milli;
                return 1e-3;
            }
            unit = baseUnit;
            return 1;
        }
    }
}
