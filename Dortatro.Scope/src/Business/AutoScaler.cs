using System;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    /// <summary>
    /// Keeps the last four peak magnitudes of one trace and suggests moving at most one supported
    /// scale up or down per call. Samples are discarded whenever the probe type or full-scale value
    /// changes.
    /// </summary>
    internal class AutoScaler
    {
        private double[] samples = new double[SAMPLESIZE];
        private int sampleIndex;
        private bool samplesFull;
        /// <summary>
        /// Hysteresis applies only when stepping down exactly one index. The peak must then be
        /// below 92% of the lower scale, so with a 20 A lower scale the peak must stay under 18.4
        /// A.
        /// </summary>
        private const double HYSTERSIS = 0.92;
        private const int SAMPLESIZE = 4;

        private TraceProbe previousTraceProbe;
        private TraceScale previousTraceScale;


        /// <summary>
        /// Returns true and overwrites traceScale only when a different scale is chosen. Otherwise
        /// traceScale is left untouched. A NaN value adds no sample, but the decision still runs on
        /// the stored samples.
        /// </summary>
        internal bool DetermineTraceScale(Trace trace, double average, double min, double max, 
                            ref TraceScale traceScale)
        {
            bool ret = false;

            // If probe or scale has changed, clear all the sample values to prevent it from affecting the auto scale
            if (previousTraceProbe == null || previousTraceScale == null ||
                trace.Probe.Type != previousTraceProbe.Type || 
                trace.Scale.FullScaleValue != previousTraceScale.FullScaleValue)
            {
                Clear();
                previousTraceProbe = trace.Probe;
                previousTraceScale = trace.Scale;
            }

            // Check for Ohms
            bool currentTraceIsOhms = (trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS);
            
            // Make all input values positive
            average = Math.Abs(average);
            // Negative swings count by magnitude. Ohms traces use the average, and other traces
            // use the larger of |min| and |max|.
            min = Math.Abs(min);
            max = Math.Abs(max);

            // Find the maximum value
            double value = (currentTraceIsOhms) ? average : Math.Max(min, max); ;

            // Store the value in an array
            if (!double.IsNaN(value))
            {
                // Put all the sample values into an array until filled
                samples[sampleIndex++] = value;
                // Wraps after four samples. From then on every slot holds real data and counts
                // toward the peak.
                sampleIndex %= samples.Length;

                if (sampleIndex == 0)
                {
                    samplesFull = true;
                }
            }

            // Determine if autoscaler indicates that there should be a change in scale            
            ret = DetermineIfScaleChangeIsNeeded(trace, ref traceScale);

            return ret;
        }


        protected bool DetermineIfScaleChangeIsNeeded(Trace trace, 
                                        ref TraceScale traceScale)
        {
            
            double scaleBeforeAutoScaling   = trace.Scale.FullScaleValue;
            // The up and down searches below treat a lower index as a smaller full scale, so the
            // probe's list must be in ascending order.
            int scaleIndexBeforeAutoScaling = trace.Probe.Scales.IndexOf(trace.Probe.Scales[scaleBeforeAutoScaling]);
            int bestScaleIndex              = scaleIndexBeforeAutoScaling;        


            // Get largest sample value from autosample array
            double peakValue = PeakValue();

            //Get best full scale measure per sample
            TraceScale bestScaleForSample = BestScale(trace.Probe.Scales, peakValue);

            //Translate scale into index value
            if (bestScaleForSample != null)
            {
                // Even when the best scale is several steps lower, only the nearest supported
                // lower scale is chosen. Later calls keep stepping down.
                if (bestScaleForSample.FullScaleValue < trace.Scale.FullScaleValue)
                {
                    double bestScaleForSampleIncludingHysterisis = 0;
                    int indexOfBestScaleForSample = trace.Probe.Scales.IndexOf(bestScaleForSample);

                    // Take into consideration the 8% upper boundry if the user 
                    // manually goes to the previoud FSM to prevent going back and forth between scales
                    if (scaleIndexBeforeAutoScaling - indexOfBestScaleForSample == 1)
                    {
                        bestScaleForSampleIncludingHysterisis = HYSTERSIS * bestScaleForSample.FullScaleValue;
                    }
                    else // 'bestScaleForSample' is more than 1 indexes away from the original scale
                    {
                        // With two or more steps of headroom the peak is already well under this
                        // scale, so no margin is applied.
                        bestScaleForSampleIncludingHysterisis = bestScaleForSample.FullScaleValue;
                    }

                    if (peakValue < bestScaleForSampleIncludingHysterisis)
                    {
                        // Make sure the new scale index is supported
                        for (int pos = scaleIndexBeforeAutoScaling - 1; pos >= 0; pos--)
                        {
                            if (trace.Probe.Scales[pos].IsSupported)
                            {
                                bestScaleIndex = pos;
                                break;
                            }
                        }
                    }
                }
                else if (bestScaleForSample.FullScaleValue > trace.Scale.FullScaleValue)
                {
                    // Make sure the new scale index is supported
                    for (int pos = scaleIndexBeforeAutoScaling + 1; pos < trace.Probe.Scales.Count; pos++)
                    {
                        // Stepping up has no hysteresis. A peak at or above the current full scale
                        // moves up one supported step at once.
                        if (trace.Probe.Scales[pos].IsSupported)
                        {
                            bestScaleIndex = pos;
                            break;
                        }
                    }
                }
                else
                {
                    bestScaleIndex = scaleIndexBeforeAutoScaling;
                }
            }

            // Determine if the auto scaling calculated a new scale for the trace
            bool scaleChangeIsNeeded = false;
            // If no supported scale exists in the chosen direction, the index is unchanged and no
            // change is reported.
            if (bestScaleIndex != scaleIndexBeforeAutoScaling)
            {
                traceScale = trace.Probe.Scales[bestScaleIndex];
                scaleChangeIsNeeded = true;
            }

            return scaleChangeIsNeeded;
        }

        /// <summary>
        /// Determine the peak value of the trace.
        /// </summary>
        protected double PeakValue()
        {
            // Cannot start with double.NaN since comparison operations between NaN and any other value is undefined
            // and will yield an incorrect result.  So, we must set it to zero instead or else we will always get the default
            // auto scale value.
            double peak = 0;  

            // Until the window first fills, only the slots written so far are read.
            int maxSamples = samplesFull ? samples.Length : sampleIndex;

            for (int pos = 0; pos < maxSamples; pos++)
            {
                // With no samples the peak stays 0, which makes BestScale pick the smallest
                // supported scale.
                peak = Math.Max(samples[pos], peak);
            }

            return peak;
        }




        /// <summary>
        /// Get the best trace scale based on the peak value of the trace.
        /// </summary>
        protected TraceScale BestScale(TraceScaleList traceScales, double value)
        {
            // Returns the first supported scale whose full scale exceeds the value, or the largest
            // supported one if none does. Returns null only when no scale is supported, in which
            // case the current scale is kept.
            TraceScale newTraceScale = null;

            // Get the best scale!
            for (int pos = 0; pos < traceScales.Count; pos++)
            {
                if (traceScales[pos].IsSupported)
                {
                    newTraceScale = traceScales[pos];
                    if (value < newTraceScale.FullScaleValue)
                        break;
                }
            }

            return newTraceScale;
        }

        /// <summary>
        /// Clear the samples in the array.
        /// </summary>
        protected void Clear()
        {
            for (int pos = 0; pos < samples.Length; pos++)
            {
                samples[pos] = 0;
            }
            sampleIndex = 0;
            samplesFull = false;
        }
    }
}
