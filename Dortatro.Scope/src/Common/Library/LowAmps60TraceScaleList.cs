/*
 * Builds the fixed list of four ampere scales (10, 20, 40 and 60 A) for the low-amps 60 probe type
 * and makes the 20 A scale the selected one.
 */
using System;

namespace Dortatro.Scope.Common.Library
{
    [Serializable]
    public class LowAmps60TraceScaleList : TraceScaleList
    {
        /// <summary>
        /// probeGain and probeOffset go unchanged to every scale, so all four scales share one
        /// probe calibration.
        /// </summary>
        public LowAmps60TraceScaleList(float probeGain, float probeOffset)
            : base(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60, true)
        {
            // Added in ascending full-scale order, which AutoScaler relies on when stepping
            // between neighbouring scales.
            Add(new TraceScale(10, TraceScale.Units.A, probeGain, probeOffset));
            Add(new TraceScale(20, TraceScale.Units.A, probeGain, probeOffset));
            Add(new TraceScale(40, TraceScale.Units.A, probeGain, probeOffset));
            Add(new TraceScale(60, TraceScale.Units.A, probeGain, probeOffset));
            SelectedScale = this[20.0];
        }
    }
}
