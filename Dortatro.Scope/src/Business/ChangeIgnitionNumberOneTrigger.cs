/*
 * Sets the number one trigger in the new ignition settings and raises
 * OnIgnitionNumberOneTriggerChangeEvent with the shared event args. A second path is a handler
 * delegate exposed through IgnitionTypeChangeEvent. It forces the trigger to Plug whenever the new
 * ignition type is Direct and raises the same event, so a type change chained into this handler
 * gets the trigger corrected before the subscribers run.
 */
using System;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    public class ChangeIgnitionNumberOneTrigger
    {
        #region IGNITION_NUMBER_ONE_TRIGGER_CHANGE_EVENT
        public event IgnitionNumberOneTriggerChangeEvent OnIgnitionNumberOneTriggerChangeEvent;
        #endregion

        #region Constructors
        public ChangeIgnitionNumberOneTrigger()
        {
            // Built once, so the IgnitionTypeChangeEvent property always returns the same delegate
            // instance.
            ignitionTypeChangeEvent = new IgnitionTypeChangeEvent(OnIgnitionTypeChangeEvent);
        }
        #endregion
        #region Public Methods
        #region EXECUTE_CHANGE_IGNITION_NUMBER_ONE_TRIGGER
        public bool Execute(Ignition.Number1Trigger numberOneTrigger, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool retval = false;

            eventArgs.NewScopeSettings.Ignition.NumberOneTrigger = numberOneTrigger;
            retval = true;

            if (null != OnIgnitionNumberOneTriggerChangeEvent)
            {
                OnIgnitionNumberOneTriggerChangeEvent(this, eventArgs);
            }

            return retval;
        }
        #endregion
        #endregion
        #region IGNITION_TYPE_CHANGE_EVENT
        IgnitionTypeChangeEvent ignitionTypeChangeEvent;

        public IgnitionTypeChangeEvent IgnitionTypeChangeEvent
        {
            get { return ignitionTypeChangeEvent; }
        }

        private void OnIgnitionTypeChangeEvent(object changeIgnitionType, ScopeSettingsChangeEventArgs eventArgs)
        {
            // Other ignition types leave both the trigger and the event untouched. In Direct mode
            // the event is raised even if the trigger was already Plug.
            if (Ignition.Type.Direct == eventArgs.NewScopeSettings.Ignition.IgnitionType)
            {
                Ignition.Number1Trigger previousNumberOneTrigger = eventArgs.PreviousScopeSettings.Ignition.NumberOneTrigger;

                // Set the Number 1 Trigger to plug, which is the only valid value in direct mode.
                eventArgs.NewScopeSettings.Ignition.NumberOneTrigger = Ignition.Number1Trigger.Plug;

                if (null != OnIgnitionNumberOneTriggerChangeEvent)
                {
                    OnIgnitionNumberOneTriggerChangeEvent(this, eventArgs);
                }
            }
        }
        #endregion
    }
}
