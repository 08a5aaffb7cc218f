/*
 * Stores the chosen engine stroke in the new ignition settings carried by the event args, then
 * raises OnIgnitionEngineStrokeChangeEvent with those same args, so subscribers read the already
 * updated settings; Execute returns true whenever it completes.
 */
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    public class ChangeIgnitionEngineStroke
    {
        #region IGNITION_ENGINE_STROKE_CHANGE_EVENT
        public event IgnitionEngineStrokeChangeEvent OnIgnitionEngineStrokeChangeEvent;
        #endregion

        #region Public Methods
        #region EXECUTE_CHANGE_IGNITION_ENGINE_STROKE
        public bool Execute(Ignition.Engine_Stroke engineStroke, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool retval = false;

            eventArgs.NewScopeSettings.Ignition.EngineStroke = engineStroke;
            retval = true;

            if (null != OnIgnitionEngineStrokeChangeEvent)
            {
                OnIgnitionEngineStrokeChangeEvent(this, eventArgs);
            }

            return retval;
        }
        #endregion
        #endregion
    }
}
