/*
 * Sets the cylinder count in the new ignition settings and notifies subscribers through
 * OnIgnitionNumberOfCylindersChangeEvent. It also exposes a handler delegate for ignition type
 * changes. When the new type is waste spark, that handler forces an even count and then raises the
 * same event, so that settings depending on the cylinder count can recompute downstream.
 */
using System;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    public class ChangeIgnitionNumberOfCylinders
    {
        #region IGNITION_NUMBER_OF_CYLINDERS_CHANGE_EVENT
        public event IgnitionNumberOfCylindersChangeEvent OnIgnitionNumberOfCylindersChangeEvent;
        #endregion

        #region Constructors
        public ChangeIgnitionNumberOfCylinders()
        {
            // Built once, so the IgnitionTypeChangeEvent property always returns the same delegate
            // instance.
            ignitionTypeChangeEvent = new IgnitionTypeChangeEvent(OnIgnitionTypeChangeEvent);
        }
        #endregion
        #region Public Methods
        #region EXECUTE_CHANGE_IGNITION_NUMBER_OF_CYLINDERS
        public bool Execute(uint numberOfCylinders, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool retval = false;

            eventArgs.NewScopeSettings.Ignition.NumberOfCylinders = numberOfCylinders;
            retval = true;

            if (null != OnIgnitionNumberOfCylindersChangeEvent)
            {
                OnIgnitionNumberOfCylindersChangeEvent(this, eventArgs);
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
            if (Ignition.Type.WasteSpark == eventArgs.NewScopeSettings.Ignition.IgnitionType)
            {
                // Odd counts move to a nearby even value: 5 becomes 4 and 3 becomes 2, while 1
                // becomes 2 rather than 0.
                if (0x01 == (eventArgs.NewScopeSettings.Ignition.NumberOfCylinders % 2))
                {
                    uint previousNumberOfCylinders = eventArgs.PreviousScopeSettings.Ignition.NumberOfCylinders;
                    uint currentNumberOfCylinders = eventArgs.NewScopeSettings.Ignition.NumberOfCylinders;
                    if (1 < currentNumberOfCylinders)
                    {
                        eventArgs.NewScopeSettings.Ignition.NumberOfCylinders = (currentNumberOfCylinders - 1);
                    }
                    else
                    {
                        eventArgs.NewScopeSettings.Ignition.NumberOfCylinders = (currentNumberOfCylinders + 1);
                    }

                    // Subscribers are notified only when the count was changed here. An already
                    // even count, or any type other than waste spark, leaves the event silent.
                    if (null != OnIgnitionNumberOfCylindersChangeEvent)
                    {
                        OnIgnitionNumberOfCylindersChangeEvent(this, eventArgs);
                    }
                }
            }
        }
        #endregion
    }
}
