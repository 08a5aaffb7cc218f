using System;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Common.Library.Exceptions;

namespace Dortatro.Scope.Business
{
    /// <summary>
    /// Sets a trace's scale and keeps it in line with the probe's own stored scale, the ignition
    /// sweep rules and probe changes.
    /// </summary>
    public class ChangeTraceScale
    {
        private TraceScaleChangeEvent onTraceScaleChangeEvent = null;

        // Handle the change event when a trace probe is different
        TraceProbeChangeEvent traceProbeChangeEvent;
        SweepChangeEvent sweepChangeEvent;

        public event TraceScaleChangeEvent OnTraceScaleChangeEvent
        {
            add
            {
                onTraceScaleChangeEvent += value;
            }
            remove
            {
                onTraceScaleChangeEvent -= value;
            }
        }

        public ChangeTraceScale()
        {
            traceProbeChangeEvent = new TraceProbeChangeEvent(OnTraceProbeChangeEvent);
            sweepChangeEvent = new SweepChangeEvent(OnSweepChangeEvent);
        }

        /// <summary>
        /// Change the trace scale for a particular trace
        /// </summary>
        /// <returns></returns>
        public void Execute(TraceScale scale, bool autoScale, ScopeSettingsChangeEventArgs eventArgs)
        {
            Trace thisTrace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
            thisTrace.Scale = scale;
            // Autoscale and the selected scale are stored on the probe, so switching back to this
            // probe later brings back this scale.
            thisTrace.Probe.Scales.IsAutoScaleSelected = autoScale;
            // we need to keep the scales of thisTrace.Probe.Scales.SelectedScale in sync with 
            // the scale (otherwise when we switch probes we will get old settings sometimes)
            thisTrace.Probe.Scales.SelectedScale = scale;

            if (onTraceScaleChangeEvent != null)
            {
                onTraceScaleChangeEvent(this, eventArgs);
            }

            // If we're in ignition probe mode and the user has changed the scale of
            // any trace, then all the traces must be the same scale and in agreement.
            if (eventArgs.NewScopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope && eventArgs.NewScopeSettings.Sweep.IsIgnitionSweep())
            {
                // All traces must be the same scale.
                ScopeSettingsChangeEventArgs args;
                foreach (Trace tr in eventArgs.NewScopeSettings.Traces)
                {
                    // Traces already equal to the new scale are skipped, so no extra events are
                    // raised.
                    if (tr.Id.Value != eventArgs.TraceIdThatCausedChange.Value
                        && !tr.Scale.Equals(scale))
                    {
                        // Unlike the source trace, these traces' probe SelectedScale is not
                        // updated; only the trace scale and autoscale flag are.
                        tr.Scale = scale;
                        tr.Probe.Scales.IsAutoScaleSelected = autoScale;

                        if (onTraceScaleChangeEvent != null)
                        {
                            args = new ScopeSettingsChangeEventArgs(
                                eventArgs.ValidateOnly, eventArgs.NewScopeSettings, eventArgs.PreviousScopeSettings, tr.Id);
                            onTraceScaleChangeEvent(this, args);
                        }
                    }
                }
            }
        }


        public TraceProbeChangeEvent TraceProbeChangeEvent
        {
            get
            {
                return traceProbeChangeEvent;
            }
        }

        /// <summary>
        /// When the user changes probes of a channel...
        /// we need to "undo" the auto scale from the prior probe and reset to default scale
        /// of the new probe.  Before the auto scale would "STICK"...
        /// </summary>
        /// <param name="changeTraceProbe"></param>
        /// <param name="eventArgs"></param>
        private void OnTraceProbeChangeEvent(object changeTraceProbe, ScopeSettingsChangeEventArgs eventArgs)
        {
            // After a probe swap the trace takes the scale the new probe last had selected; an
            // event is raised only if that scale differs.
            Trace newTrace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];

            // if the selected traces scale is different from the selected trace probe scales...
            // we need to set it so when we switch from say red1 to calc1, we don't get the
            // 20 coming up from the red1 trace.  We need to get the default scale of calc1
            // coming up instead.
            if (!newTrace.Scale.Equals(eventArgs.NewScopeSettings.Probes[newTrace.Probe.Type].Scales.SelectedScale))
            {
                newTrace.Scale = eventArgs.NewScopeSettings.Probes[newTrace.Probe.Type].Scales.SelectedScale;
                if (onTraceScaleChangeEvent != null)
                {
                    onTraceScaleChangeEvent(this, eventArgs);
                }
            }
        }

        public SweepChangeEvent SweepChangeEvent
        {
            get
            {
                return sweepChangeEvent;
            }
        }

        /// <summary>
        /// Moving into an ignition sweep copies trace 1's scale to every other trace and stores
        /// what each had; moving out restores the stored scales. Trace 1 itself is never changed.
        /// </summary>
        private void OnSweepChangeEvent(object changeTraceProbe, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool newIgnitionSweepState = eventArgs.NewScopeSettings.Sweep.IsIgnitionSweep();
            bool oldIgnitionSweepState = eventArgs.PreviousScopeSettings.Sweep.IsIgnitionSweep();
            Trace ts1 = eventArgs.NewScopeSettings.Traces[new TraceId(1)];
            bool changed;
            Trace oldTrace;
            ScopeSettingsChangeEventArgs args;

            foreach (Trace trace in eventArgs.NewScopeSettings.Traces)
            {
                changed = false;
                if (ts1.Id.Value != trace.Id.Value)
                {
                    oldTrace = eventArgs.PreviousScopeSettings.Traces[trace.Id];

                    // If the current sweep is an ignition sweep but it wasn't before...
                    if (newIgnitionSweepState && !oldIgnitionSweepState)
                    {
                        // Change the scales of all traces to match those on channel 1.
                        if (!ts1.Scale.Equals(trace.Scale))
                        {
                            // The stored scale comes from the previous settings, so it is the
                            // value from before this sweep change.
                            trace.PreviousScale = oldTrace.Scale;   // store old scale
                            trace.Scale = ts1.Scale;
                            changed = true;
                        }
                    }
                    // If the current sweep is no longer an ignition sweep but it was before...
                    else if (!newIgnitionSweepState && oldIgnitionSweepState)
                    {
                        if (trace.PreviousScale != null)
                        {
                            // Restore the traces to their previous scales.
                            if (!trace.Scale.Equals(trace.PreviousScale))
                            {
                                trace.Scale = trace.PreviousScale;
                                changed = true;
                            }

                            // PreviousScale is cleared even when the scale is already right, so it
                            // is used only once.
                            trace.PreviousScale = null;
                        }
                    }

                    if (changed && onTraceScaleChangeEvent != null)
                    {
                        args = new ScopeSettingsChangeEventArgs(
                            eventArgs.ValidateOnly, eventArgs.NewScopeSettings, eventArgs.PreviousScopeSettings, trace.Id);
                        onTraceScaleChangeEvent(this, args);
                    }
                }
            }
        }

    }
}
