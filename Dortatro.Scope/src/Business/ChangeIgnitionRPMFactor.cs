/*
 * Stores the chosen RPM factor in the new ignition settings carried by the event args, then raises
 * OnIgnitionRPMFactorChangeEvent with those same args, so subscribers read the updated value;
 * Execute returns true whenever it completes.
 */
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    public class ChangeIgnitionRPMFactor
    {

        #region IGNITION_RPM_FACTOR_CHANGE_EVENT
        public event IgnitionRPMFactorChangeEvent OnIgnitionRPMFactorChangeEvent;
        #endregion

        #region Public Methods
        #region EXECUTE_CHANGE_IGNITION_RPM_FACTOR
        public bool Execute(Ignition.RPM_Factor rpmFactor, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool retval = false;

            eventArgs.NewScopeSettings.Ignition.RPMFactor = rpmFactor;
            retval = true;

            if (null != OnIgnitionRPMFactorChangeEvent)
            {
                OnIgnitionRPMFactorChangeEvent(this, eventArgs);
            }

            return retval;
        }
        #endregion
        #endregion
    }
}
