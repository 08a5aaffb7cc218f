/*
 * Sets the slope of the currently selected trigger and then raises OnTriggerSlopeChangeEvent with
 * the caller's args. A trigger whose source is none is rejected with an exception before anything
 * changes.
 */
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Common.Library.Exceptions;

namespace Dortatro.Scope.Business
{
    public class ChangeTriggerSlope
    {
        public event TriggerSlopeChangeEvent OnTriggerSlopeChangeEvent;

        /// <summary>
        /// Returns true whenever it returns normally; only the slope value is copied across, not
        /// the slope object.
        /// </summary>
        public bool Execute(TriggerSlope slope, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool changeIsMade = false;

            Trigger selectedTrigger = eventArgs.NewScopeSettings.Triggers.SelectedTrigger;

            if (selectedTrigger.Source.IsNone())
            {
                throw new BusinessRulesTriggerSlopeInvalidForNoneTrigger(Severity.Error);
            }

            selectedTrigger.Slope.Value = slope.Value;
            changeIsMade = true;

            // notify all who care about a trigger slope change
            if (OnTriggerSlopeChangeEvent != null)
            {
                OnTriggerSlopeChangeEvent(this, eventArgs);
            }

            return (changeIsMade);
        }
    }
}
