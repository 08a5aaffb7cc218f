/*
 * Keeps each trace's coupling consistent. Execute writes a user-chosen coupling onto the trace
 * that caused the change, and a probe-change handler corrects the coupling after a probe swap.
 * Both paths raise the coupling change event so listeners see the new value, but the handler
 * raises it only when it actually altered the coupling. The handler is created in the constructor
 * and exposed as a delegate property so it can be attached to a probe change source.
 */
namespace Dortatro.Scope.Business {
    using System;
    using System.Diagnostics;

    using Dortatro.Scope.Common.Library;
    using Dortatro.Scope.Common.Library.Exceptions;
    using Trace = Dortatro.Scope.Common.Library.Trace;

    public class ChangeTraceCoupling {
        private TraceCouplingChangeEvent traceCouplingChangeEvent;
        public event TraceCouplingChangeEvent OnTraceCouplingChangeEvent {
            add {
                traceCouplingChangeEvent += value;
            }
            remove {
                traceCouplingChangeEvent -= value;
            }
        }
        public ChangeTraceCoupling() {
            this.traceProbeChangeEvent = new TraceProbeChangeEvent(OnTraceProbeChangeEvent);
        }

        public void Execute(TraceCoupling coupling, ScopeSettingsChangeEventArgs eventArgs) {
            Trace trace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
            trace.Coupling.Value = coupling.Value;

            if (traceCouplingChangeEvent != null) {
                traceCouplingChangeEvent(this, eventArgs);
            }
        }

        private TraceProbeChangeEvent traceProbeChangeEvent;
        public TraceProbeChangeEvent TraceProbeChangeEvent {
            get { return this.traceProbeChangeEvent; }
        }
        private void OnTraceProbeChangeEvent(object changeTraceProbe, ScopeSettingsChangeEventArgs eventArgs) {
            Trace newTrace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
            Trace oldTrace = eventArgs.PreviousScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
            // This snapshot is taken before the corrections below so the final comparison can tell
            // whether anything changed.
            TraceCoupling oldCoupling =  new TraceCoupling(newTrace.Coupling);

            // Example: an AC RMS test lead probe left on DC becomes AC, and any probe on
            // Coupling_None becomes DC. Every other combination is left as it is.
            if (newTrace.Probe.Type == TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS &&
                newTrace.Coupling.Value == TraceCoupling.TraceCouplingType.Coupling_DC) {
                newTrace.Coupling.Value = TraceCoupling.TraceCouplingType.Coupling_AC;
            }
            else if (newTrace.Coupling.Value == TraceCoupling.TraceCouplingType.Coupling_None) {
                newTrace.Coupling.Value = TraceCoupling.TraceCouplingType.Coupling_DC;
            }

            if (oldCoupling.Value != newTrace.Coupling.Value) {
                if (traceCouplingChangeEvent != null) {
                    traceCouplingChangeEvent(this, eventArgs);
                }
            }
        }
    }
}
