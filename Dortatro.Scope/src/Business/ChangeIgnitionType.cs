/*
 * Stores the chosen ignition type in the new settings and raises OnIgnitionTypeChangeEvent with
 * the same args, whose delegate type matches the handlers exposed by the cylinder count and number
 * one trigger classes that correct dependent values.
 */
using System;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    public class ChangeIgnitionType
    {
        #region IGNITION_TYPE_CHANGE_EVENT
        public event IgnitionTypeChangeEvent OnIgnitionTypeChangeEvent;
        #endregion

        #region Public Methods
        #region EXECUTE_CHANGE_IGNITION_TYPE
        public bool Execute(Ignition.Type ignitionType, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool retval = false;

            eventArgs.NewScopeSettings.Ignition.IgnitionType = ignitionType;
            retval = true;

            if (null != OnIgnitionTypeChangeEvent)
            {
                OnIgnitionTypeChangeEvent(this, eventArgs);
            }

            return retval;
        }
        #endregion
        #endregion
    }
}
