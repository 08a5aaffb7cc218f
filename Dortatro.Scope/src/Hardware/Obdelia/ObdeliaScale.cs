using System;

namespace Dortatro.Scope.Hardware.Obdelia
{
    /// <summary>
    /// One hardware range of a channel: its id, its full-scale value in the probe's base unit
    /// (volts, ohms, hertz, percent, seconds, millifarads) and its code, the position in its
    /// scale list, which also indexes the calibration offset arrays.
    /// </summary>
    class ObdeliaScale
    {
        /// <summary>
        /// Each run of ids is one scale list in ascending order, so a range check such as 5 mV to
        /// 50 mV selects within the volts list.
        /// </summary>
        public enum ObdeliaScaleId
        {
            ObdeliaScaleId_5mV = 0,
            ObdeliaScaleId_20mV,
            ObdeliaScaleId_50mV,
            ObdeliaScaleId_500mV,
            ObdeliaScaleId_1V,
            ObdeliaScaleId_2V,
            ObdeliaScaleId_5V,
            ObdeliaScaleId_10V,
            ObdeliaScaleId_20V,
            ObdeliaScaleId_50V,
            ObdeliaScaleId_100V,
            ObdeliaScaleId_200V,
            ObdeliaScaleId_500V,

            ObdeliaScaleId_40Ohm,
            ObdeliaScaleId_400Ohm,
            ObdeliaScaleId_4kOhm,
            ObdeliaScaleId_40kOhm,
            ObdeliaScaleId_400kOhm,
            ObdeliaScaleId_4MOhm,
            ObdeliaScaleId_40MOhm,

            ObdeliaScaleId_10Hz,
            ObdeliaScaleId_100Hz,
            ObdeliaScaleId_1kHz,
            ObdeliaScaleId_10kHz,
            ObdeliaScaleId_100kHz,

            ObdeliaScaleId_100Percent,

            ObdeliaScaleId_1ms,
            ObdeliaScaleId_10ms,
            ObdeliaScaleId_100ms,
            ObdeliaScaleId_1s,

            ObdeliaScaleId_40nF,
            ObdeliaScaleId_400nF,
            ObdeliaScaleId_4uF,
            ObdeliaScaleId_40uF,
            ObdeliaScaleId_400uF,
        }

        private ObdeliaScaleId m_scale;
        private float m_value;
        private int m_code;

        public ObdeliaScale(ObdeliaScaleId scale, float value, int code)
        {
            m_scale = scale;
            m_value = value;
            m_code = code;
        }

        public ObdeliaScaleId Scale
        {
            get { return m_scale; }
        }

        /// <summary>
        /// Full-scale value; a signal within plus or minus this value fits the range.
        /// </summary>
        public float Value
        {
            get { return m_value; }
        }

        public int Code
        {
            get { return m_code; }
        }
    }
}
