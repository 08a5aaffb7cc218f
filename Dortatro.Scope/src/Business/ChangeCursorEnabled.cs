/*
 * Writes the requested value to Cursors.AllEnabled in the new settings carried by the event args,
 * then raises OnCursorEnabledChangeEvent with those same args so listeners read the updated
 * settings; Execute returns true whenever it completes.
 */
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    public class ChangeCursorEnabled
    {

        #region CHANGE_CURSOR_ENABLED_CHANGE_EVENT
        public event CursorEnabledChangeEvent OnCursorEnabledChangeEvent;
        #endregion

        #region Public Methods
        #region EXECUTE_CHANGE_CURSOR_ENABLED
        public bool Execute(CursorEnabled enabled, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool retval = false;

            eventArgs.NewScopeSettings.Cursors.AllEnabled = enabled;
            retval = true;

            if (null != OnCursorEnabledChangeEvent)
            {
                OnCursorEnabledChangeEvent(this, eventArgs);
            }

            return retval;
        }
        #endregion
        #endregion
    }
}
