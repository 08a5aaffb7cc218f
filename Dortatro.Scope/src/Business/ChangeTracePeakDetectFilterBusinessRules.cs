/*
 * Runs shared checks after a sweep, peak-detect, filter or trace-enabled change, reading limits
 * from the sweep and the sweep collection and counts from the trace list. VerifyChange shows an
 * error and throws when a hard limit is exceeded, and only warns when a softer per-sweep limit is
 * exceeded. VerifySlowSweepRules reports traces enabled beyond what the current sweep allows and
 * throws for two specific sweep times. Callers run these after writing the change into the
 * settings, so the settings already hold the new state when an exception is thrown.
 */
namespace Dortatro.Scope.Business {
    using System;

    using Dortatro.Scope.Common.Library;
    using Dortatro.Scope.Common.Library.Exceptions;

    public class ChangeTracePeakDetectFilterBusinessRules {
        /// <summary>
        /// Tells the checks which change triggered them. VerifyChange uses it to pick which
        /// warnings apply, and VerifySlowSweepRules uses it to decide whether to check at all.
        /// </summary>
        public enum ChangeDueTo {
            SweepChanging,
            PeakDetectChanging,
            FilterChanging,
            TraceEnabledChanging,
        }
        public void VerifyChange
        (ChangeDueTo whatChanged, TraceId traceIdThatCausedChange, ScopeSettings settings) {
            TraceList traces = settings.Traces;
            Sweep sweep = settings.Sweep;
            int maxNumberOfEnabled1Or2ChannelTraces = settings.Sweeps.MaxNumberOfPeakDetects;
            int maxNumberOfFilters = sweep.MaxNumberOfFilters;
            int maxNumberOfPeakDetects = sweep.MaxNumberOfPeakDetects;
            int maxNumberOfPeakDetectsAndFilters = sweep.MaxNumberOfPeakDetectsAndFilters;
            int numberOfEnabledTracesWithfilter = traces.NumberOfTracesWithFilterEnabledOrDisabled;
            int numberOfEnabledTracesWithPeakDetect = traces.NumberOfTracesWithPeakDetectEnabledOrDisabled;

            // This first limit comes from the sweep collection, not the current sweep, and applies
            // whatever the cause. Exceeding it, or the combined limit below, is an error that
            // throws.
            if (numberOfEnabledTracesWithPeakDetect > maxNumberOfEnabled1Or2ChannelTraces) {
                ScopeMessageBox scopeMessageBox = new ScopeMessageBox();
                scopeMessageBox.Show
                (null, String.Format(Properties.Resources.MessagePeakDetectNotActiveWhenAtAnySweep, maxNumberOfEnabled1Or2ChannelTraces),
                Properties.Resources.ErrorCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

                throw new BusinessRulesMaxPeakDetectsExceededException
                (Cause.PeakDetectMaxTwoLimitExceeded, Severity.Error);
            }
            else if
            (numberOfEnabledTracesWithfilter +  numberOfEnabledTracesWithPeakDetect
                > maxNumberOfPeakDetectsAndFilters) {
                // Example: with a combined limit of 3, two traces counted for filter and two for
                // peak detect give 2 + 2 = 4 > 3, which throws the combined exception.
                ScopeMessageBox scopeMessageBox = new ScopeMessageBox();
                scopeMessageBox.Show
                (null, String.Format(Properties.Resources.MessageCombinedTotalPeakDetectAndFilterWhenAtSweep, maxNumberOfPeakDetectsAndFilters, sweep),
                Properties.Resources.ErrorCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

                throw new BusinessRulesMaxCombinedPeakDetectFilterException
                (Cause.PeakDetectMaxTwoPlusFiltersLimitExceeded, Severity.Error);
            }
            else {
                // Past the hard limits only warnings remain. The filter limit is checked for
                // filter or sweep changes, and the peak-detect limit for peak-detect or sweep
                // changes. No exception follows.
                if ((whatChanged == ChangeDueTo.FilterChanging) || (whatChanged == ChangeDueTo.SweepChanging)) {
                    if (numberOfEnabledTracesWithfilter > maxNumberOfFilters) {
                        ScopeMessageBox scopeMessageBox = new ScopeMessageBox();
                        scopeMessageBox.Show
                        (null, String.Format(Properties.Resources.MessageFilterNotActiveWhenAtSweep, maxNumberOfFilters, sweep),
                        Properties.Resources.WarningCaption, System.Windows.Forms.MessageBoxButtons.OK, 
                            System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                }

                if ((whatChanged == ChangeDueTo.PeakDetectChanging) || (whatChanged == ChangeDueTo.SweepChanging)) {
                    if (numberOfEnabledTracesWithPeakDetect > maxNumberOfPeakDetects) {
                        ScopeMessageBox scopeMessageBox = new ScopeMessageBox();
                        scopeMessageBox.Show
                        (null, String.Format(Properties.Resources.MessagePeakDetectNotActiveWhenAtSweep, maxNumberOfPeakDetects, sweep),
                        Properties.Resources.WarningCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        }
                    }
                }
            }

        public void VerifySlowSweepRules
        (ChangeDueTo whatChanged, TraceId traceIdThatCausedChange, ScopeSettings settings) {
            TraceList traces = settings.Traces;
            Sweep sweep = settings.Sweep;

            int maxNumberOfEnabledTraces = sweep.MaxNumberOfEnabledTraces;
            int numberOfEnabledTracesWithPeakDetect = traces.NumberOfTracesWithPeakDetectEnabledOrDisabled;

            // When the sweep allows as many traces as exist, no trace can be out of range, so the
            // check ends.
            if (maxNumberOfEnabledTraces == traces.Count) {
                return;
                }

            if ((whatChanged == ChangeDueTo.SweepChanging) || (whatChanged == ChangeDueTo.TraceEnabledChanging)) {
                /// Determine if any trace are enabled is beyond expected range
                bool tryToTurnOnTooManyTraces = false;
                // Traces are indexed by position here: any enabled trace at position
                // maxNumberOfEnabledTraces or later counts as too many. Example: a limit of 2 with
                // four traces checks positions 2 and 3.
                for (int i = maxNumberOfEnabledTraces; i < traces.Count; i++) {
                    if (traces[i].Enabled.Value) {
                        tryToTurnOnTooManyTraces = true;
                        break;
                        }
                    }

                if (tryToTurnOnTooManyTraces) {
                    string activeTraceIdString = String.Empty;
                    // Joins the Id values of the allowed positions with ", " for the message. With
                    // a limit of 2, the text holds the first two ids.
                    for (int i = 0; i < maxNumberOfEnabledTraces; i++) {
                        if (String.IsNullOrEmpty(activeTraceIdString)) {
                        activeTraceIdString = traces[i].Id.Value.ToString();
                            }
                        else {
                        activeTraceIdString = activeTraceIdString + ", " + traces[i].Id.Value.ToString();
                            }
                        }

                    ScopeMessageBox scopeMessageBox = new ScopeMessageBox();
                    scopeMessageBox.Show
                    (null, String.Format(Properties.Resources.MessageSweepOnlyAvailableForTraces, sweep, activeTraceIdString),
                    Properties.Resources.ErrorCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

                    // The message is always shown, but only the 0.00005 and 0.0001 second sweeps,
                    // compared exactly, throw. At other sweeps the change stands after the error
                    // message.
                    if (settings.Sweep.Seconds == 0.00005) {
                        throw new BusinessRulesOneTraceEnabledWithFiftyMicroSecondSweepException
                            (Cause.PeakDetectMaxTwoPlusFiltersLimitExceeded, Severity.Error);
                    }
                    else if (settings.Sweep.Seconds == 0.0001) {
                        throw new BusinessRulesTwoTracesEnabledWithOneHundredMicroSecondSweepException
                            (Cause.PeakDetectMaxTwoPlusFiltersLimitExceeded, Severity.Error);
                        }
                    }
                }
            }
        }
    }
