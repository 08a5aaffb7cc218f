namespace Dortatro.Scope.Hardware.Dortatro
{
    using System;
    using global::Dortatro.Scope.Common.Library;

    /// <summary>
    /// The class to handle the threshold sends
    /// </summary>
    internal class ManualThresholdThread : UpdateThread
    {
        /// <summary>
        /// A refernce to the scope driver
        /// </summary>
        private ScopeHardwareDortatro m_scopeHardware;

        /// <summary>
        /// The Trace id of the thread
        /// </summary>
        private TraceId m_traceId;

        /// <summary>
        /// Initializes a new instance of the <see cref="ManualThresholdThread"/> class.
        /// </summary>
        /// <param name="scopeHardware">
        /// A reference to the scope hardware driver
        /// </param>
        /// <param name="traceId">
        /// The id of the trace to get the data from
        /// </param>
        internal ManualThresholdThread(ScopeHardwareDortatro scopeHardware, TraceId traceId)
        {
            // Use 1 second update times for the threshold sends
            this.TimerInterval = 1000;

            // Set the parameters
            this.m_scopeHardware = scopeHardware;
            this.m_traceId = traceId;
            // The fields are assigned before this check, but construction still fails on a null
            // driver, so Update never starts without one.
            if (this.m_scopeHardware == null)
            {
                throw new Exception("ManualThresholdThread: invalid scopeHardware reference");
            }
        }

        /// <summary>
        /// Sends the threshold data of the trace to the hardware
        /// </summary>
        protected override void Update()
        {
            if (this.m_scopeHardware != null)
            {
                // Each send re-reads the trace's current threshold data, so later changes are
                // picked up on the next tick.
                m_scopeHardware.SendThresholdData(m_traceId);
            }
            else
            {
                throw new Exception("ManualThresholdThread.Update: invalid scope hardware reference");
            }
        }
    }
}
