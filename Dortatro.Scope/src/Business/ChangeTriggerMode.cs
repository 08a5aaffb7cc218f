/*
 * Sets the mode of the currently selected trigger and then raises OnTriggerModeChangeEvent with
 * the caller's args. A trigger whose source is none is rejected with an exception before anything
 * changes.
 */
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Common.Library.Exceptions;

namespace Dortatro.Scope.Business
{
    public class ChangeTriggerMode
    {
        public event TriggerModeChangeEvent OnTriggerModeChangeEvent;

        /// <summary>
        /// Returns true whenever it returns normally; only the mode value is copied across, not the
        /// mode object.
        /// </summary>
        public bool Execute(TriggerMode mode, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool changeIsMade = false;

            Trigger selectedTrigger = eventArgs.NewScopeSettings.Triggers.SelectedTrigger;

            if (selectedTrigger.Source.IsNone())
            {
                throw new BusinessRulesTriggerModeInvalidForNoneTrigger(Severity.Error);
            }

            selectedTrigger.Mode.Value = mode.Value;
            changeIsMade = true;

            // notify all who care about a Trigger Mode change
            if (OnTriggerModeChangeEvent != null)
            {
                OnTriggerModeChangeEvent(this, eventArgs);
            }

            return (changeIsMade);
        }
    }
}
