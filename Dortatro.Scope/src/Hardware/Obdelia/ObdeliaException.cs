/*
 * Defines the exception used to report a rejected OBDELIA scope setting. The exception carries a
 * code from the nested enum that names which setting failed. The code is kept in a private field
 * that only the constructor sets.
 */
using System;

namespace Dortatro.Scope.Hardware.Obdelia
{
 /// <summary>
 /// OBDELIA Exception class
 /// </summary>
    [Serializable()]
    class ObdeliaException : Exception
    {
        /// <summary>
        /// Codes are grouped by explicit starting values: the scope type is 0, channel settings run
        /// 1 through 14, the sweep is 20 and trigger settings run 30 through 34. A member appended
        /// to a group takes the next number after that group's last entry.
        /// </summary>
        public enum ObdeliaExceptionType
        {
            ObdeliaExceptionType_InvalidScopeType = 0,

            ObdeliaExceptionType_InvalidChannelDisplayed,
            ObdeliaExceptionType_InvalidChannelProbe,
            ObdeliaExceptionType_InvalidChannelScale,
            ObdeliaExceptionType_InvalidChannelCoupling,
            ObdeliaExceptionType_InvalidChannelGlitchCapture,
            ObdeliaExceptionType_InvalidChannelProbeGain,
            ObdeliaExceptionType_InvalidChannelProbeOffset,
            ObdeliaExceptionType_InvalidChannelCalibrationGain,
            ObdeliaExceptionType_InvalidChannelCalibrationOffset,
            ObdeliaExceptionType_InvalidChannelThresholdLevel,
            ObdeliaExceptionType_InvalidChannelThresholdSlope,
            ObdeliaExceptionType_InvalidChannelPrecision,
            ObdeliaExceptionType_InvalidChannelZeroOffset,
            ObdeliaExceptionType_InvalidChannelZeroGain,

            ObdeliaExceptionType_InvalidSweep = 20,

            ObdeliaExceptionType_InvalidTriggerSource = 30,
            ObdeliaExceptionType_InvalidTriggerMode,
            ObdeliaExceptionType_InvalidTriggerSlope,
            ObdeliaExceptionType_InvalidTriggerLevel,
            ObdeliaExceptionType_InvalidTriggerDelay
        }

        ObdeliaExceptionType m_type;

        /// <summary>
        /// The type is the only data stored; no message or inner exception is passed to the base
        /// Exception.
        /// </summary>
        public ObdeliaException(ObdeliaExceptionType type)
        {
            m_type = type;
        }
    } 
}
