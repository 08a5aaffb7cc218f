using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Common.Library.Exceptions;

namespace Dortatro.Scope.Business
{
    /// <summary>
    /// Keeps the selected trigger consistent with user choices, trace enabling and sweep changes,
    /// and remembers a source to restore later.
    /// </summary>
    public class ChangeTriggerSource
    {
        public event TriggerSourceChangeEvent OnTriggerSourceChangeEvent;

        private TraceEnabledChangeEvent traceEnabledChangeEvent;
        private SweepChangeEvent sweepChangeEvent;

        public ChangeTriggerSource()
        {
            traceEnabledChangeEvent = new TraceEnabledChangeEvent(OnTraceEnabledChangeEvent);
            sweepChangeEvent = new SweepChangeEvent(OnSweepChangeEvent);
        }

        public bool Execute(TriggerSource source, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool changeIsMade = false;

            // The new trigger is looked up by source from the new settings, not from the previous
            // ones.
            eventArgs.NewScopeSettings.Triggers.SelectedTrigger = eventArgs.NewScopeSettings.Triggers[source];
            changeIsMade = true;

            // An explicit user choice clears the remembered source, so a later sweep change will
            // not override it.
            eventArgs.NewScopeSettings.Triggers.PreviousTriggerSource = null;

            // notify all who care about a trigger source change
            if (OnTriggerSourceChangeEvent != null)
            {
                OnTriggerSourceChangeEvent(this, eventArgs);
            }

            return (changeIsMade);
        }

        // called when a Trace is enabled or disabled
        // If we enable disable a trace, and it was previously selected as the trigger source
        // then switch to none
        public TraceEnabledChangeEvent TraceEnabledChangeEvent
        {
            get { return traceEnabledChangeEvent; }
        }

        private void OnTraceEnabledChangeEvent(object changeTraceEnabled, ScopeSettingsChangeEventArgs eventArgs)
        {
            Trace traceEnableToggled = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];

            Trigger sourceTrigger = eventArgs.NewScopeSettings.Triggers.SelectedTrigger;

            // Compares by id value, so a trace object replaced in the new settings still matches.
            if ((sourceTrigger.AssociatedTrace != null) && (sourceTrigger.AssociatedTrace.Id.Value == traceEnableToggled.Id.Value))
            {

                eventArgs.NewScopeSettings.Triggers.SelectedTrigger = eventArgs.NewScopeSettings.Triggers.NoneTrigger;
            }
        }

        // called when the sweep changes
        // when the scope time base reaches or exceeds 2 seconds,
        // change the current trigger source to none, however remember the previous trigger source to
        // set back when we are back in less than 2 second base
        //
        // When we are selecting an Ignition Sweep, remember our source and switch to
        // Cylinder Trigger
        public SweepChangeEvent SweepChangeEvent
        {
            get { return sweepChangeEvent; }
        }

        /// <summary>
        /// Listeners are notified only when the selected trigger was actually replaced here.
        /// </summary>
        private void OnSweepChangeEvent(object changeSweep, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool triggerSourceChanged = false;

            // Compn Test Ignition Sweeps
            if (eventArgs.NewScopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope)
            {
                // if we are changing to an ignition sweep, switch our trigger source to cylinder trigger
                // if we are coming from an ignition sweep, switch our trigger source back to what it was previously
                bool newSweepIsToIgnitionSweep = eventArgs.NewScopeSettings.Sweep.IsIgnitionSweep();
                bool previousSweepWasToIgnitionSweep = eventArgs.PreviousScopeSettings.Sweep.IsIgnitionSweep();

                // Only a transition into an ignition sweep saves the source; moving between two
                // ignition sweeps leaves both the trigger and the saved source untouched.
                if (previousSweepWasToIgnitionSweep == false && newSweepIsToIgnitionSweep != false)
                {
                    // The source is saved even when there is no cylinder trigger, so leaving the
                    // ignition sweep still restores it.
                    eventArgs.NewScopeSettings.Triggers.PreviousTriggerSource = eventArgs.NewScopeSettings.Triggers.SelectedTrigger.Source;

                    if (eventArgs.NewScopeSettings.Triggers.CylinderTrigger != null)
                    {

                        eventArgs.NewScopeSettings.Triggers.SelectedTrigger = eventArgs.NewScopeSettings.Triggers.CylinderTrigger;
                        triggerSourceChanged = true;
                    }
                }
                else if (previousSweepWasToIgnitionSweep == true && newSweepIsToIgnitionSweep == false)
                {
                    Trigger currentTrigger = eventArgs.NewScopeSettings.Triggers.SelectedTrigger;

                    // we should change the trigger source to the previous trigger source 
                    if (eventArgs.NewScopeSettings.Triggers.PreviousTriggerSource != null)
                    {
                        eventArgs.NewScopeSettings.Triggers.SelectedTrigger = eventArgs.NewScopeSettings.Triggers[eventArgs.NewScopeSettings.Triggers.PreviousTriggerSource];
                        eventArgs.NewScopeSettings.Triggers.PreviousTriggerSource = null;
                        triggerSourceChanged = true;
                    }
                }
            }
            
            
            else if (eventArgs.NewScopeSettings.ScopeType == ScopeType.ScopeType_LabScope)
            {
                // At 2 seconds or more the trigger is forced to None on every sweep change, and
                // listeners are notified even when None was already selected.
                if (eventArgs.NewScopeSettings.Sweep.Seconds >= 2.0)
                {
                    // Saves only the first source, so repeated slow sweeps do not overwrite it
                    // with None.
                    if (eventArgs.NewScopeSettings.Triggers.PreviousTriggerSource == null)
                    {
                        eventArgs.NewScopeSettings.Triggers.PreviousTriggerSource = eventArgs.NewScopeSettings.Triggers.SelectedTrigger.Source;
                    }

                    eventArgs.NewScopeSettings.Triggers.SelectedTrigger = eventArgs.NewScopeSettings.Triggers.NoneTrigger;

                    triggerSourceChanged = true;
                }
                else
                {
                    // Restores and then clears the saved source the first time the sweep drops
                    // below 2 seconds.
                    if (eventArgs.NewScopeSettings.Triggers.PreviousTriggerSource != null)
                    {
                        eventArgs.NewScopeSettings.Triggers.SelectedTrigger = eventArgs.NewScopeSettings.Triggers[eventArgs.NewScopeSettings.Triggers.PreviousTriggerSource];
                        eventArgs.NewScopeSettings.Triggers.PreviousTriggerSource = null;
                        triggerSourceChanged = true;
                    }
                }
            }

            if (triggerSourceChanged == true && OnTriggerSourceChangeEvent != null)
            {
                OnTriggerSourceChangeEvent(this, eventArgs);
            }
        }

    }
}
