/*
 * Enables or disables traces and keeps the enabled set consistent with the hardware, the sweep and
 * the ignition setup. Execute applies a user request, rejecting trace 3 on M4/M5 graphing meters
 * when trace 4 is an enabled ohms probe, then runs the inherited checks. Three handlers react to
 * probe, sweep and ignition type changes; the constructor creates them and delegate properties
 * expose them. The sweep and ignition handlers switch traces themselves and mark them with
 * ForcedEnabledChange so a later change can restore them. Each switched trace is announced through
 * the trace enabled event with its own id.
 */
namespace Dortatro.Scope.Business {
    using System;
    using System.Diagnostics;

    using Dortatro.Scope.Common.Library;
    using Trace = Dortatro.Scope.Common.Library.Trace;
    using TraceFilter = Dortatro.Scope.Common.Library.TraceFilter;

    public class ChangeTraceEnabled : ChangeTracePeakDetectFilterBusinessRules {
        private TraceEnabledChangeEvent traceEnabledChangeEvent;
        private TraceProbeChangeEvent traceProbeChangeEvent;
        private SweepChangeEvent sweepChangeEvent;
        private IgnitionTypeChangeEvent ignitionTypeChangeEvent;
        public event TraceEnabledChangeEvent OnTraceEnabledChangeEvent {
            add {
                traceEnabledChangeEvent += value;
            }
            remove {
                traceEnabledChangeEvent -= value;
            }
        }

        public ChangeTraceEnabled() {
            this.traceProbeChangeEvent = new TraceProbeChangeEvent(OnTraceProbeChangeEvent);
            this.sweepChangeEvent = new SweepChangeEvent(OnSweepChangeEvent);
            this.ignitionTypeChangeEvent = new IgnitionTypeChangeEvent(OnIgnitionTypeChangeEvent);
        }

        public void Execute(TraceEnabled enabled, ScopeSettingsChangeEventArgs eventArgs) {
            Trace trace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];
            if (eventArgs.NewScopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4 ||
                eventArgs.NewScopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
            {
                // The guard applies only while enabling trace 3. Disabling it, or enabling any
                // other trace, is not blocked here.
                if (eventArgs.NewScopeSettings.ScopeType == ScopeType.ScopeType_GraphingMeter && trace.Id.Value == 3 && enabled.Value)
                {
                    Trace trace4 = eventArgs.NewScopeSettings.Traces[new TraceId(4)];
                    if (trace4 != null && trace4.Probe != null && trace4.Enabled.Value && trace4.Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS)
                    {
                        ScopeMessageBox scopeMessageBox = new ScopeMessageBox();
                        scopeMessageBox.Show
                        (null, string.Format(Properties.Resources.MessageOhmsShareChannelUnusable, trace4.Probe.Name),
                        Properties.Resources.ErrorCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        // Throwing before the value is written leaves trace 3 unchanged after the
                        // user has seen the error.
                        throw new Exception("Trace3 enabling is not allowed when Trace4 probe is Ohms");
                    }
                }
            }

            trace.Enabled.Value = enabled.Value;

            // A direct user choice overrides a forced switch. Clearing the flag stops a later
            // sweep or ignition change from switching this trace back.
            if (trace.ForcedEnabledChange) {
                trace.ForcedEnabledChange = false;
            }

            if (traceEnabledChangeEvent != null) {
                traceEnabledChangeEvent(this, eventArgs);
            }
            // On hardware other than M4/M5, the trace 3 request is not rejected above. This call
            // can then turn trace 3 straight back off and announce that with its own event.
            TurnOffTrace3IfTrace4ProbeIsOhms(eventArgs);

            // Only a trace left enabled triggers the peak-detect and filter checks, and each runs
            // only when that setting's value is off. The slow-sweep check below runs either way
            // and can throw.
            if (trace.Enabled.Value) {
                if (trace.PeakDetect.Value == TracePeakDetect.PeakDetectType.PeakDetect_Off) {
                    VerifyChange(ChangeTracePeakDetectFilterBusinessRules.ChangeDueTo.PeakDetectChanging, eventArgs.TraceIdThatCausedChange, eventArgs.NewScopeSettings);
                }
                if (trace.Filter.Value == TraceFilter.FilterType.Filter_Off) {
                    VerifyChange(ChangeTracePeakDetectFilterBusinessRules.ChangeDueTo.FilterChanging, eventArgs.TraceIdThatCausedChange, eventArgs.NewScopeSettings);
                }
            }
            VerifySlowSweepRules(ChangeTracePeakDetectFilterBusinessRules.ChangeDueTo.TraceEnabledChanging, eventArgs.TraceIdThatCausedChange, eventArgs.NewScopeSettings);
        }

        public TraceProbeChangeEvent TraceProbeChangeEvent {
            get { return this.traceProbeChangeEvent; }
        }
        private void OnTraceProbeChangeEvent(object changeTraceProbe, ScopeSettingsChangeEventArgs eventArgs) {
            // Any probe change re-checks the trace 3 and trace 4 ohms conflict, for example trace
            // 4 being switched to an ohms probe while trace 3 is on.
            TurnOffTrace3IfTrace4ProbeIsOhms(eventArgs);
        }

        public SweepChangeEvent SweepChangeEvent {
            get { return sweepChangeEvent; }
        }
        private void OnSweepChangeEvent(object changeSweep, ScopeSettingsChangeEventArgs eventArgs) {
            // Only a move between a non-ignition and an ignition sweep matters. Staying on either
            // kind leaves every trace untouched.
            bool newIsIgnitionSweep = eventArgs.NewScopeSettings.Sweep.IsIgnitionSweep();
            bool oldIsIgnitionSweep = eventArgs.PreviousScopeSettings.Sweep.IsIgnitionSweep();

            foreach(Trace trace in eventArgs.NewScopeSettings.Traces) {
                bool changed = false;
                bool enabled = trace.Enabled.Value;

                // Entering an ignition sweep with waste spark switches on every disabled trace.
                // Otherwise every enabled trace except id 1 is switched off. Either way the trace
                // is flagged so leaving the sweep can undo it. Example: with traces 1 and 3 on and
                // no waste spark, trace 3 goes off and is flagged.
                if (!oldIsIgnitionSweep && newIsIgnitionSweep == true) {
                    if (eventArgs.NewScopeSettings.Ignition.IgnitionType == Ignition.Type.WasteSpark) {
                        if (!trace.Enabled.Value) {
                            trace.ForcedEnabledChange = true;
                            trace.Enabled.Switch();
                            changed = true;
                            }
                        }
                    else {
                        if (trace.Id.Value == 1) {
                            continue;
                            }

                        if (trace.Enabled.Value) {
                            trace.ForcedEnabledChange = true;
                            trace.Enabled.Switch();
                            changed = true;
                            }
                        }
                    }
                else {
                    // Leaving an ignition sweep reverses only flagged traces. A trace the user
                    // switched in between keeps its state, because Execute cleared its flag.
                    if (oldIsIgnitionSweep && newIsIgnitionSweep == false) {
                        if (trace.ForcedEnabledChange) {
                            trace.Enabled.Switch();
                            changed = true;
                            trace.ForcedEnabledChange = false;
                            }
                        }
                    }

                if (changed) {
                    if (traceEnabledChangeEvent != null) {
                        // Fresh arguments carry this trace's id so listeners update the switched
                        // trace rather than the one that caused the sweep change.
                        ScopeSettingsChangeEventArgs changedTraceEventArgs =
                            new ScopeSettingsChangeEventArgs(eventArgs.ValidateOnly,
                                eventArgs.NewScopeSettings, eventArgs.PreviousScopeSettings, trace.Id);
                        traceEnabledChangeEvent(this, changedTraceEventArgs);
                        }
                    }
                }
            }

        public IgnitionTypeChangeEvent IgnitionTypeChangeEvent {
            get { return ignitionTypeChangeEvent; }
        }
        private void OnIgnitionTypeChangeEvent(object changeIgnitionType, ScopeSettingsChangeEventArgs eventArgs) {
            // Ignition type drives trace enabling only on the ignition scope type; on other scope
            // types nothing changes.
            if (eventArgs.NewScopeSettings.ScopeType != ScopeType.ScopeType_IgnitionScope) {
                return;
            }

            bool newIsIgnitionSweep = eventArgs.NewScopeSettings.Sweep.IsIgnitionSweep();
            foreach (Trace trace in eventArgs.NewScopeSettings.Traces) {
                bool changed = false;
                bool enabled = trace.Enabled.Value;
                // Waste spark switches on every disabled trace and flags it.
                if (eventArgs.NewScopeSettings.Ignition.IgnitionType == Ignition.Type.WasteSpark) {
                    if (!trace.Enabled.Value) {
                        trace.ForcedEnabledChange = true;
                        trace.Enabled.Switch();
                        changed = true;
                        }
                    }
                else {
                    // Without waste spark, on an ignition sweep trace 2 is turned off and
                    // unflagged so it is not restored later. Every other flagged trace is switched
                    // back and unflagged.
                    if (trace.Id.Value == 2 && newIsIgnitionSweep == true) {
                        if (trace.Enabled.Value) {
                            trace.Enabled.Switch();
                            changed = true;
                            trace.ForcedEnabledChange = false;
                            }
                        }
                    else {
                        if (trace.ForcedEnabledChange) {
                            trace.Enabled.Switch();
                            changed = true;
                            trace.ForcedEnabledChange = false;
                            }
                        }
                    }

                if (changed) {
                    if (traceEnabledChangeEvent != null) {
                        ScopeSettingsChangeEventArgs changedTraceEventArgs =
                            new ScopeSettingsChangeEventArgs(eventArgs.ValidateOnly,
                                eventArgs.NewScopeSettings, eventArgs.PreviousScopeSettings, trace.Id);
                        traceEnabledChangeEvent(this, changedTraceEventArgs);
                        }
                    }
                }
            }
            /// <summary>
            /// If GM and 4-channel have been enabled
            /// then trace 3 can not be on en same time
            /// If trace 4 is OHMS disable trace 3
            /// </summary>
            /// <param name="eventArgs"></param>
            protected void TurnOffTrace3IfTrace4ProbeIsOhms(ScopeSettingsChangeEventArgs eventArgs)
            {
            // The count check guards the lookups of ids 3 and 4. Trace 3 is then turned off
            // directly, without setting ForcedEnabledChange.
            if (eventArgs.NewScopeSettings.ScopeType == ScopeType.ScopeType_GraphingMeter &&
                eventArgs.NewScopeSettings.Traces.Count >= 4)
                {
                Trace trace3 = eventArgs.NewScopeSettings.Traces[new TraceId(3)];
                Trace trace4 = eventArgs.NewScopeSettings.Traces[new TraceId(4)];
                if (trace4.Enabled.Value &&
                    trace4.Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS &&
                    trace3.Enabled.Value)
                    {
                    trace3.Enabled.Value = false;
                    /// Send the event to update connector
                    ScopeSettingsChangeEventArgs args = new ScopeSettingsChangeEventArgs(eventArgs.ValidateOnly
                        , eventArgs.NewScopeSettings
                        , eventArgs.PreviousScopeSettings
                        , trace3.Id);
                    if(traceEnabledChangeEvent != null)
                        {
                        traceEnabledChangeEvent(this, args);
                        }
                    }
                }
            }
        }
    }
