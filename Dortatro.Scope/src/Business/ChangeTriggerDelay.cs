/*
 * Keeps trigger delays between zero and the sweep length. Execute checks the selected trigger: if
 * its source is none it throws BusinessRulesTriggerDelayInvalidForNoneTrigger; otherwise it clamps
 * the delay and stores it. The sweep-change handler, handed out through the SweepChangeEvent
 * property, rescales the delay of every trigger to the new sweep length. Both paths raise
 * OnTriggerDelayChangeEvent with the incoming arguments.
 */
using System;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Common.Library.Exceptions;

namespace Dortatro.Scope.Business
{
    public class ChangeTriggerDelay
    {
        private TriggerDelayChangeEvent onTriggerDelayChangeEvent = null;

        SweepChangeEvent sweepChangeEvent;

        public event TriggerDelayChangeEvent OnTriggerDelayChangeEvent
        {
            add
            {
                onTriggerDelayChangeEvent += value;
            }
            remove
            {
                onTriggerDelayChangeEvent -= value;
            }
        }

        /// <summary>
        /// Default constructor 
        /// </summary>
        public ChangeTriggerDelay()
        {
            sweepChangeEvent = new SweepChangeEvent(OnSweepChangeEvent);
        }

        /// <summary>
        /// Change the Trigger delay for the current trigger
        /// </summary>
        /// <returns></returns>
        public bool Execute(TriggerDelay delay, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool success = false;
            // Only the selected trigger is changed by Execute; the other triggers keep their
            // delays.
            Trigger scopeSettingsTrigger = eventArgs.NewScopeSettings.Triggers.SelectedTrigger;

            // validity of request
            if (scopeSettingsTrigger.Source.IsNone() == false)
            {
                Sweep scopeSettingsSweep = eventArgs.NewScopeSettings.Sweep;
                // Clamps to the range from 0 to Sweep.Seconds: with a 0.5 second sweep, -1 becomes
                // 0 and 0.8 becomes 0.5. The caller's delay object is changed as well.
                if (delay.Value < 0)
                {
                    delay.Value = 0;
                }
                else if (delay.Value > scopeSettingsSweep.Seconds)
                {
                    delay.Value = scopeSettingsSweep.Seconds;
                }
            }
            else
            {
                // flag error...
                Exception ex = new BusinessRulesTriggerDelayInvalidForNoneTrigger(Severity.Error);
                // Nothing is written and no event is raised on this path.
                throw (ex);
            }

            scopeSettingsTrigger.Delay.Value = delay.Value;
            // Every path that returns gives true; a rejected request shows up only as the
            // exception above.
            success = true;

            if (onTriggerDelayChangeEvent != null)
            {
                onTriggerDelayChangeEvent(this, eventArgs);
            }

            return success;
        }


        public SweepChangeEvent SweepChangeEvent
        {
            get
            {
                return sweepChangeEvent;
            }
        }

        private void OnSweepChangeEvent(object changeSweep, ScopeSettingsChangeEventArgs eventArgs)
        {
            Sweep newSweep;
            Sweep oldSweep;

            // Handle all trigger types...
            foreach (Trigger trigger in eventArgs.NewScopeSettings.Triggers)
            {
                newSweep = eventArgs.NewScopeSettings.Sweep;
                oldSweep = eventArgs.PreviousScopeSettings.Sweep;

                // Adjust trigger delay value only if there was a previous trigger delay.
                if (oldSweep.Seconds != 0)
                {
                    // Keeps the delay at the same fraction of the sweep: a delay of 2 with an old
                    // sweep of 10 and a new sweep of 5 becomes 2 × 5 / 10 = 1. With an old sweep
                    // of 0 the delay is left unchanged.
                    trigger.Delay.Value = newSweep.Seconds * trigger.Delay.Value / oldSweep.Seconds;
                }
            }

            // Raised once after all triggers are handled, even when no delay changed.
            if (onTriggerDelayChangeEvent != null)
            {
                onTriggerDelayChangeEvent(this, eventArgs);
            }
        }
    }
}
