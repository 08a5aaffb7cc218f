namespace Dortatro.Scope.Hardware.Dortatro
{
    using System;
    using System.Collections.Generic;
    using global::Dortatro.Scope.Data.Interfaces;
    using global::Dortatro.Scope.Common.Library;

    /// <summary>
    /// Class pertaining to an Ohms Calibration instance
    /// </summary>
    public class OhmsCalibration
    {
        /// <summary>
        /// Value of the calibrated span per Ohm Scale
        /// </summary>
        private const int OHMS_IDEAL_SPAN = 40000;

        /// <summary>
        /// Ohms Scale
        /// </summary>
        private Cpld.DmmScale m_scale;

        /// <summary>
        /// Multiplier value
        /// </summary>
        private int m_multiplier;

        /// <summary>
        /// Divisor value
        /// </summary>
        private int m_divisor;

        /// <summary>
        /// Offset value
        /// </summary>
        private int m_offset;

        /// <summary>
        /// Lead Registance value
        /// </summary>
        private int m_leadResistance;

        /// <summary>
        /// Constructor for OhmsCalibration
        /// </summary>
        /// <param name="eeprom">Eeprom</param>
        /// <param name="scale">Ohms scale</param>
        public OhmsCalibration(
            Eeprom eeprom,
            Cpld.DmmScale scale)
        {
            // Offset (-24000 to 23999): number of counts to add to a raw reading before
            // scaling that reading with the following factors: span * (resistance + offset) / divisor.
            short offset = 0;

            // Divisor (1 to 65535): divisor portion of span * (resistance + offset) / divisor.
            ushort divisor = 0;

            // The scale is set first, because the eeprom read below uses m_scale to select which
            // range's values to load.
            this.Scale = scale;

            // Only read the calibration if the eeprom is non-null.
            if (eeprom != null)
            {
                // Get the scale offset and divisor.
                eeprom.DmmGetOhmsCalibrationValues(m_scale, out offset, out divisor);

                // The span is the ideal value.
                this.Multiplier = OHMS_IDEAL_SPAN;
                // The divisor is a ushort and the offset a short, so both widen into int without
                // loss.
                this.Divisor = divisor;
                this.Offset = offset;
            }
        }

        /// <summary>
        /// Property to get or set the scale
        /// </summary>
        public Cpld.DmmScale Scale
        {
            get
            {
                return m_scale;
            }
            set
            {
                m_scale = value;
            }
        }

        /// <summary>
        /// Property to get or set the Multiplier value
        /// </summary>
        public int Multiplier
        {
            get
            {
                return m_multiplier;
            }
            set
            {
                m_multiplier = value;
            }
        }

        /// <summary>
        /// Property to get or set the Divisor value
        /// </summary>
        public int Divisor
        {
            get
            {
                return m_divisor;
            }
            set
            {
                m_divisor = value;
            }
        }

        /// <summary>
        /// Property to get or set the Offset value
        /// </summary>
        public int Offset
        {
            get
            {
                return m_offset;
            }
            set
            {
                m_offset = value;
            }
        }

        /// <summary>
        /// Property to get or set the Lead Resistance value
        /// </summary>
        public int LeadResistance
        {
            get
            {
                return m_leadResistance;
            }
            set
            {
                m_leadResistance = value;
            }
        }
    }

    /// <summary>
    /// List of Ohms Calibrations values per Ohms scale
    /// </summary>
    public class OhmsCalibrationList : List<OhmsCalibration>
    {
        /// <summary>
        /// Indexer to retrieve a corresponding OhmsCalibration per given scale
        /// </summary>
        /// <param name="scale">Ohms scale</param>
        /// <returns>An OhmsCalibration instance</returns>
        public OhmsCalibration this[Cpld.DmmScale scale]
        {
            get
            {
                // A linear search that returns the first entry matching the scale. Duplicate
                // scales after the first match are never reached.
                for (int i = 0; i < this.Count; ++i)
                {
                    if (this[i].Scale == scale)
                    {
                        return this[i];
                    }
                }

                // An unknown scale throws rather than returning null, so callers must add every
                // scale they query.
                throw new Exception("Scale " + scale.ToString() + " not in OhmsCalibrationList list");
            }
        }
    }
}
