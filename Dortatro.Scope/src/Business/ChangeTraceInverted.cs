/*
 * Keeps a trace's inverted setting in the new settings copy consistent with user requests, probe
 * changes, sweep changes and ignition type changes. ForcedInvertedChange marks a value that these
 * rules set rather than the user, so a later rule can undo only what a rule did. Each handler
 * raises OnTraceInvertChangeEvent only when the inverted value actually changed. The sweep and
 * ignition handlers act only on an ignition scope and only on the trace found with TraceId(2).
 */
using System;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    /// <summary>
    /// Handles business rules for changing a Trace Inverted setting. Requires that a copy of the ScopeSettings to change
    /// and also requires the current Trace to modify from that copy.
    /// <para /><code>
    /// ChangeTraceInverted.Execute( copyScopeSettings.Traces[ &lt;TRACE_A&gt; ].Inverted, eventArgs );
    /// </code><para/>
    /// </summary>
    public class ChangeTraceInverted
    {
        /// <summary>
        /// Delegates bound to the private handlers in the constructor and returned by the read-only
        /// properties, so another object can attach them to its change events.
        /// </summary>
        private TraceProbeChangeEvent traceProbeChangeEvent;
        private SweepChangeEvent sweepChangeEvent;
        private IgnitionTypeChangeEvent ignitionTypeChangeEvent;

        public event TraceInvertChangeEvent OnTraceInvertChangeEvent;

        /// <summary>
        /// Constructor
        /// </summary>
        public ChangeTraceInverted()
        {
            this.traceProbeChangeEvent = new TraceProbeChangeEvent(this.OnTraceProbeChangeEvent);
            this.sweepChangeEvent = new SweepChangeEvent(this.OnSweepChangeEvent);
            this.ignitionTypeChangeEvent = new IgnitionTypeChangeEvent(this.OnIgnitionTypeChangeEvent);
        }

        /// <summary>
        /// Execute the configuration change logic for the Trace Inverted setting.  The responsibility of this method is to
        /// set the changed value and notify all dependents of the change that occured.
        /// </summary>
        public void Execute(TraceInverted inverted, ScopeSettingsChangeEventArgs eventArgs)
        {
            Trace trace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
            trace.Inverted.Value = inverted.Value;
            // A value set by the user is no longer forced, so a later switch to a non-ignition
            // probe leaves it alone.
            if (trace.ForcedInvertedChange)
            {
                trace.ForcedInvertedChange = false;
            }
            if (this.OnTraceInvertChangeEvent != null)
            {
                this.OnTraceInvertChangeEvent(this, eventArgs);
            }
        }

        public TraceProbeChangeEvent TraceProbeChangeEvent
        {
            get
            {
                return traceProbeChangeEvent;
            }
        }

        private void OnTraceProbeChangeEvent(object changeTraceProbe, ScopeSettingsChangeEventArgs eventArgs)
        {
            Trace trace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
            Trace previousTrace = eventArgs.PreviousScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
            // The copy is taken before any change so the end of the method can tell whether the
            // value really changed.
            TraceInverted originalInverted = new TraceInverted(trace.Inverted);
            // An ignition probe forces inversion on and marks it as forced. Any other probe clears
            // inversion only when it was forced, so inversion the user chose survives. Example:
            // moving a force-inverted trace off the ignition probe sets the value back to false.
            if (TraceProbe.TraceProbeType.PROBE_IGNITION == trace.Probe.Type && !trace.Inverted.Value)
            {
                trace.Inverted.Value = true;
                trace.ForcedInvertedChange = true;
            }
            else if (TraceProbe.TraceProbeType.PROBE_IGNITION != trace.Probe.Type && trace.ForcedInvertedChange)
            {
                trace.Inverted.Value = false;
                trace.ForcedInvertedChange = false;
            }
            if (originalInverted.Value != trace.Inverted.Value && this.OnTraceInvertChangeEvent != null)
            {
                this.OnTraceInvertChangeEvent(this, eventArgs);
            }
        }

        public SweepChangeEvent SweepChangeEvent
        {
            get
            {
                return sweepChangeEvent;
            }
        }

        private void OnSweepChangeEvent(object changeTraceProbe, ScopeSettingsChangeEventArgs eventArgs)
        {
            if (eventArgs.NewScopeSettings.ScopeType != Dortatro.Scope.Common.Library.ScopeType.ScopeType_IgnitionScope)
            {
                return;
            }
            // Only a move into or out of an ignition sweep has an effect; staying on either side
            // leaves the trace alone.
            bool isIgnitionSweep = eventArgs.NewScopeSettings.Sweep.IsIgnitionSweep();
            bool wasIgnitionSweep = eventArgs.PreviousScopeSettings.Sweep.IsIgnitionSweep();
            Trace trace = eventArgs.NewScopeSettings.Traces[new TraceId(2)];
            if (trace != null)
            {
                bool invertedValue = trace.Inverted.Value;
                bool hasChanged = false;
                // Entering an ignition sweep with waste spark and inversion on calls Switch on the
                // inverted value and toggles the forced flag. A value that had been forced loses
                // its flag, so leaving the sweep later will not restore it. A value the user set
                // becomes forced, so leaving the sweep does restore it.
                if (!wasIgnitionSweep && isIgnitionSweep)
                {
                    if (eventArgs.NewScopeSettings.Ignition.IgnitionType == Ignition.Type.WasteSpark && trace.Inverted.Value)
                    {
                        if (trace.ForcedInvertedChange)
                        {
                            trace.ForcedInvertedChange = false;
                        }
                        else
                        {
                            trace.ForcedInvertedChange = true;
                        }
                        trace.Inverted.Switch();
                        hasChanged = true;
                    }
                }
                else if (wasIgnitionSweep && !isIgnitionSweep && trace.ForcedInvertedChange)
                {
                    trace.Inverted.Switch();
                    hasChanged = true;
                    trace.ForcedInvertedChange = false;
                }
                if (hasChanged && this.OnTraceInvertChangeEvent != null)
                {
                    // A new args object names trace.Id as the cause and leaves the caller's args
                    // unchanged.
                    ScopeSettingsChangeEventArgs e = new ScopeSettingsChangeEventArgs(eventArgs.ValidateOnly, eventArgs.NewScopeSettings, eventArgs.PreviousScopeSettings, trace.Id);
                    this.OnTraceInvertChangeEvent(this, e);
                }
            }
        }

        public IgnitionTypeChangeEvent IgnitionTypeChangeEvent
        {
            get
            {
                return ignitionTypeChangeEvent;
            }
        }

        private void OnIgnitionTypeChangeEvent(object changeIgnitionType, ScopeSettingsChangeEventArgs eventArgs)
        {
            if (eventArgs.NewScopeSettings.ScopeType != Dortatro.Scope.Common.Library.ScopeType.ScopeType_IgnitionScope)
            {
                return;
            }
            Trace trace = eventArgs.NewScopeSettings.Traces[new TraceId(2)];
            bool invertedValue;
            if (trace != null)
            {
                invertedValue = trace.Inverted.Value;
                bool hasChanged = false;
                // Follows the same rule as the sweep handler but is driven by the ignition type.
                // Waste spark with inversion on toggles the flag and calls Switch. Any other type
                // switches back a forced value and clears the flag.
                if (eventArgs.NewScopeSettings.Ignition.IgnitionType == Ignition.Type.WasteSpark)
                {
                    if (trace.Inverted.Value == true)
                    {
                        if (trace.ForcedInvertedChange)
                        {
                            trace.ForcedInvertedChange = false;
                        }
                        else
                        {
                            trace.ForcedInvertedChange = true;
                        }
                        trace.Inverted.Switch();
                        hasChanged = true;
                    }
                }
                else
                {
                    if (trace.ForcedInvertedChange)
                    {
                        trace.Inverted.Switch();
                        hasChanged = true;
                        trace.ForcedInvertedChange = false;
                    }
                }
                if (hasChanged && this.OnTraceInvertChangeEvent != null)
                {
                    ScopeSettingsChangeEventArgs e = new ScopeSettingsChangeEventArgs(eventArgs.ValidateOnly, eventArgs.NewScopeSettings, eventArgs.PreviousScopeSettings, trace.Id);
                    this.OnTraceInvertChangeEvent(this, e);
                }
            }
        }

    }
}
