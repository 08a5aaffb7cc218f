using System;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Reports the signal range while the user sets a threshold by hand.
    /// </summary>
    public delegate void ManualThresholdData(object sender, ManualThresholdEventArgs eventArgs);

    /// <summary>
    /// The lowest and highest signal seen while the user sets a threshold by hand.
    /// </summary>
    public class ManualThresholdEventArgs : EventArgs
    {
        private ThresholdValue m_min;
        private ThresholdValue m_max;

        public ManualThresholdEventArgs(ThresholdValue min, ThresholdValue max)
        {
            m_min = min;
            m_max = max;
        }

        /// <summary>
        /// Lowest signal.
        /// </summary>
        public ThresholdValue Min
        {
            get { return m_min; }
        }

        /// <summary>
        /// Highest signal.
        /// </summary>
        public ThresholdValue Max
        {
            get { return m_max; }
        }
    }
}
