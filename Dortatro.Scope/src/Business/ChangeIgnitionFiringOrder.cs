/*
 * Stores an ignition firing order in the new settings carried by ScopeSettingsChangeEventArgs,
 * either as given through Execute or rebuilt when the cylinder count changes. The cylinder-count
 * handler is private but exposed as a delegate property, so a caller can attach it to whatever
 * raises that change. Both paths write the new settings first and then raise
 * OnIgnitionFiringOrderChangeEvent with the same event args.
 */
using System;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    /// <summary>
    /// Sets the firing order, and rebuilds it as the default sequence whenever the cylinder count
    /// changes.
    /// </summary>
    public class ChangeIgnitionFiringOrder
    {

        #region IGNITION_FIRING_ORDER_CHANGE_EVENT
        public event IgnitionFiringOrderChangeEvent OnIgnitionFiringOrderChangeEvent;
        #endregion

        #region Constructors
        public ChangeIgnitionFiringOrder()
        {
            // Created once here, so the property below always hands out this same delegate.
            ignitionNumberOfCylindersChangeEvent = new IgnitionNumberOfCylindersChangeEvent(OnIgnitionNumberOfCylindersChangeEvent);
        }
        #endregion
        #region Public Methods
        #region EXECUTE_CHANGE_IGNITION_FIRING_ORDER
        /// <summary>
        /// Always returns true, and the string is stored without any check of its format.
        /// </summary>
        public bool Execute(string firingOrder, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool retval = false;

            eventArgs.NewScopeSettings.Ignition.FiringOrder = firingOrder;
            retval = true;

            if (null != OnIgnitionFiringOrderChangeEvent)
            {
                // Subscribers get the same eventArgs, so they read the firing order just written.
                OnIgnitionFiringOrderChangeEvent(this, eventArgs);
            }

            return retval;

        }
        #endregion
        #endregion
        #region IGNITION_NUMBER_OF_CYLINDERS_CHANGE_EVENT
        IgnitionNumberOfCylindersChangeEvent ignitionNumberOfCylindersChangeEvent;

        public IgnitionNumberOfCylindersChangeEvent IgnitionNumberOfCylindersChangeEvent
        {
            get { return ignitionNumberOfCylindersChangeEvent; }
        }

        /// <summary>
        /// Replaces any custom firing order with 1..N in ascending order, separated by spaces. For
        /// example, 4 cylinders give "1 2 3 4".
        /// </summary>
        private void OnIgnitionNumberOfCylindersChangeEvent(object changeNumberOfCylinders, ScopeSettingsChangeEventArgs eventArgs)
        {
            string previousFiringOrder = eventArgs.PreviousScopeSettings.Ignition.FiringOrder;

            string newFiringOrder = String.Empty;
            // With zero cylinders the loop never runs and the firing order becomes an empty
            // string.
            for (uint ii = 1; ii <= eventArgs.NewScopeSettings.Ignition.NumberOfCylinders; ii++)
            {
                newFiringOrder += ii.ToString() + " ";
            }

            // Drops the trailing space left by the loop.
            newFiringOrder = newFiringOrder.TrimEnd(' ');

            // Any firing order already in the new settings is overwritten here.
            eventArgs.NewScopeSettings.Ignition.FiringOrder = newFiringOrder;

            if (null != OnIgnitionFiringOrderChangeEvent)
            {
                OnIgnitionFiringOrderChangeEvent(this, eventArgs);
            }
        }
        #endregion
    }
}
