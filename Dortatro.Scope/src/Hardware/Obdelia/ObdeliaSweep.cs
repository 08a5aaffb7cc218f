/*
 * Maps each hardware sweep code to a sweep length in seconds, a points-per-sweep count and a
 * fast-sweep flag, all fixed once by the constructor's switch. The length equals the time in the
 * member's name, such as 0.0005 for 500us and 3600 for 1hr. Every known code starts with 580
 * points per sweep, and only that count can be changed afterwards through its setter. Codes from
 * 50us to 200ms are marked fast, while 500ms and longer are not.
 */
using System;

namespace Dortatro.Scope.Hardware.Obdelia
{
    /// <summary>
    /// Wrapper class for the ObdeliaSettings.ObdeliaSweep
    /// </summary>
    class ObdeliaSweep
    {

        /// <summary>
        /// Members count up from 0 (50us) to 23 (5min), then 1hr is pinned to 27, so the numbers 24
        /// to 26 belong to no member. A cast from any of them, or from any other undefined number,
        /// makes the constructor throw.
        /// </summary>
        public enum ObdeliaSweepHardware
        {
            ObdeliaSweepHardware_50us = 0,
            ObdeliaSweepHardware_100us,
            ObdeliaSweepHardware_200us,
            ObdeliaSweepHardware_500us,
            ObdeliaSweepHardware_1ms,
            ObdeliaSweepHardware_2ms,
            ObdeliaSweepHardware_5ms,
            ObdeliaSweepHardware_10ms,
            ObdeliaSweepHardware_20ms,
            ObdeliaSweepHardware_50ms,
            ObdeliaSweepHardware_100ms,
            ObdeliaSweepHardware_200ms,
            ObdeliaSweepHardware_500ms,
            ObdeliaSweepHardware_1s,
            ObdeliaSweepHardware_2s, 
            ObdeliaSweepHardware_5s, 
            ObdeliaSweepHardware_10s, 
            ObdeliaSweepHardware_20s, 
            ObdeliaSweepHardware_30s, 
            ObdeliaSweepHardware_1min, 
            ObdeliaSweepHardware_2min, 
            ObdeliaSweepHardware_3min,
            ObdeliaSweepHardware_4min,
            ObdeliaSweepHardware_5min,
            ObdeliaSweepHardware_1hr = 27,
        };

        /// <summary>
        /// All four fields are set only in the constructor, except m_numberOfPointsPerSweep, which
        /// the public setter can overwrite.
        /// </summary>
        private ObdeliaSweepHardware m_sweepHardware;
        /// <summary>
        /// Sweep length in seconds, from 0.00005 for the 50us code up to 3600 for 1hr.
        /// </summary>
        private float m_value;
        private int m_numberOfPointsPerSweep;
        /// <summary>
        /// True for the twelve codes 50us through 200ms and false from 500ms upward; apart from the
        /// length, this split is the only difference between the cases.
        /// </summary>
        private bool m_isFastSweep;

        /// <summary>
        /// Example: ObdeliaSweepHardware_1ms gives Value 0.001, 580 points and IsFastSweep true,
        /// while ObdeliaSweepHardware_1s gives 1.0, 580 and false. Every case sets all three
        /// fields, so no field keeps its default after a successful construction.
        /// </summary>
        public ObdeliaSweep(ObdeliaSweepHardware sweepHardware)
        {
            m_sweepHardware = sweepHardware;
            switch (m_sweepHardware)
            {
                case ObdeliaSweepHardware.ObdeliaSweepHardware_50us:
                    m_value = 0.00005f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = true;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_100us:
                    m_value = 0.0001f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = true;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_200us:
                    m_value = 0.0002f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = true;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_500us:
                    m_value = 0.0005f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = true;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_1ms:
                    m_value = 0.001f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = true;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_2ms:
                    m_value = 0.002f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = true;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_5ms:
                    m_value = 0.005f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = true;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_10ms:
                    m_value = 0.010f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = true;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_20ms:
                    m_value = 0.020f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = true;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_50ms:
                    m_value = 0.050f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = true;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_100ms:
                    m_value = 0.100f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = true;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_200ms:
                    m_value = 0.200f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = true;
                    break;
                // First slow code: IsFastSweep is false from this case onward.
                case ObdeliaSweepHardware.ObdeliaSweepHardware_500ms:
                    m_value = 0.500f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = false;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_1s:
                    m_value = 1.0f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = false;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_2s:
                    m_value = 2.0f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = false;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_5s:
                    m_value = 5.0f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = false;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_10s:
                    m_value = 10.0f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = false;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_20s:
                    m_value = 20.0f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = false;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_30s:
                    m_value = 30.0f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = false;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_1min:
                    m_value = 60.0f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = false;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_2min:
                    m_value = 120.0f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = false;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_3min:
                    m_value = 180.0f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = false;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_4min:
                    m_value = 240.0f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = false;
                    break;
                case ObdeliaSweepHardware.ObdeliaSweepHardware_5min:
                    m_value = 300.0f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = false;
                    break;
                // The only case whose enum number does not follow the previous one; it depends on
                // the explicit value 27.
                case ObdeliaSweepHardware.ObdeliaSweepHardware_1hr:
                    m_value = 3600.0f;
                    m_numberOfPointsPerSweep = 580;
                    m_isFastSweep = false;
                    break;
                // Reached for 24, 25, 26 or any other number not named in the enum, so no partly
                // built object is returned.
                default:
                    throw new Exception("Invalid sweep specification");
            }

        }

        public ObdeliaSweepHardware SweepHardware
        {
            get { return m_sweepHardware; }
        }

        public float Value
        {
            get { return m_value; }
        }

        /// <summary>
        /// The only writable property. A new count stays with this object, but Value and
        /// IsFastSweep are not recomputed from it.
        /// </summary>
        public int NumberOfPointsPerSweep
        {
            get   { return m_numberOfPointsPerSweep;   }
            set  {   m_numberOfPointsPerSweep = value;  }
        }

        public bool IsFastSweep
        {
            get { return m_isFastSweep; }
        }
    }
}
