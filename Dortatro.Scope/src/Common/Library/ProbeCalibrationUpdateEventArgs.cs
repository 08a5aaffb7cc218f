using System;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// This class aggregates the data required with the event need to be raised by Scope when the probe trace 
    /// is calibration is updated.
    /// </summary>
    public class ProbeCalibrationUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// The trace, flag and settings are fixed at construction and exposed read-only.
        /// </summary>
        private TraceId m_traceId;
        private bool m_calibrated;
        private ScopeSettings m_scopeSettings;

        /// <summary>
        /// Identifier of the trace.
        /// </summary>
        public TraceId TraceId { get { return m_traceId; } }

        /// <summary>
        /// Property that indicates whether the probe trace is calibrated.
        /// </summary>
        public bool Calibrated { get { return m_calibrated; } }

        /// <summary>
        /// This is the same ScopeSettings instance the raiser passed in, and it may be null.
        /// Changes made through it by a handler reach that shared object.
        /// </summary>
        public ScopeSettings ScopeSettings { get { return m_scopeSettings; } }

        /// <summary>
        /// Constructor to create a object of this type.
        /// </summary>
        /// <param name="traceId">Identifier of the trace.</param>
        /// <param name="calibrated">Indicates whetehr the trace is already calibrated or not.</param>
        public ProbeCalibrationUpdateEventArgs(TraceId traceId, bool calibrated, ScopeSettings scopeSettings)
        {
            m_traceId = traceId;
            m_calibrated = calibrated;
            // The settings are stored without a null check.
            m_scopeSettings = scopeSettings;
        }

    }//End class.
}
