using System;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Common.Library.Exceptions;

namespace Dortatro.Scope.Business
{
    /// <summary>
    /// Sets the cylinder that triggers the sweep, and pulls it back into range when the cylinder
    /// count drops.
    /// </summary>
    public class ChangeTriggerCylinderNumber
    {
        private TriggerCylinderNumberChangeEvent onTriggerCylinderNumberChangeEvent = null;

        // Handle the change event when the number of cylinders changes
        IgnitionNumberOfCylindersChangeEvent ignitionNumberOfCylindersChangeEvent;

        public event TriggerCylinderNumberChangeEvent OnTriggerCylinderNumberChangeEvent
        {
            add
            {
                onTriggerCylinderNumberChangeEvent += value;
            }
            remove
            {
                onTriggerCylinderNumberChangeEvent -= value;
            }
        }

        /// <summary>
        /// Default constructor 
        /// </summary>
        public ChangeTriggerCylinderNumber()
        {
            ignitionNumberOfCylindersChangeEvent = new IgnitionNumberOfCylindersChangeEvent(OnIgnitionNumberOfCylindersChangeEvent);
        }

        /// <summary>
        /// Change the number of the cylinder that triggers the sweep
        /// </summary>
        /// <returns></returns>
        public bool Execute(TriggerCylinder cylinderNumber, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool success = false;
            Trigger scopeSettingsTrigger = eventArgs.NewScopeSettings.Triggers.SelectedTrigger;

            // Only the two per-cylinder ignition sweeps accept a trigger cylinder; anything else
            // throws before the trigger is changed.
            if (eventArgs.NewScopeSettings.Sweep.Type != Sweep.SweepType.Ignition_Cylinder_5ms
                && eventArgs.NewScopeSettings.Sweep.Type != Sweep.SweepType.Ignition_Cylinder_10ms)
            {
                throw new System.Exception("Trigger Cylinder is only valid for ignition sweep of cylinder");
            }

            // set the cylinder number to trigger on
            scopeSettingsTrigger.CylinderNumber.Value = cylinderNumber.Value;
            // No range check is made on the cylinder number here; success is always true once the
            // sweep check passes.
            success = true;

            if (onTriggerCylinderNumberChangeEvent != null)
            {
                onTriggerCylinderNumberChangeEvent(this, eventArgs);
            }

            return success;
        }

        public IgnitionNumberOfCylindersChangeEvent IgnitionNumberOfCylindersChangeEvent
        {
            get
            {
                return ignitionNumberOfCylindersChangeEvent;
            }
        }

        /// <summary>
        /// Method to handle NumberOfCylinders change event
        /// This event will happen when the ignition number of cylinders is changed
        /// </summary>
        /// <param name="changeIgnitionNumberOfCylinders"></param>
        /// <param name="eventArgs"></param>
        public void OnIgnitionNumberOfCylindersChangeEvent(object changeIgnitionNumberOfCylinders, ScopeSettingsChangeEventArgs eventArgs)
        {
            // Only acts when a cylinder trigger exists and now points past the cylinder count.
            // Example: trigger on 6 with the count cut to 4.
            Trigger cylTrig = eventArgs.NewScopeSettings.Triggers.CylinderTrigger;
            if (cylTrig != null &&
                eventArgs.NewScopeSettings.Ignition.NumberOfCylinders < cylTrig.CylinderNumber.Value)
            {
                // The firing order is split on spaces with empty entries dropped, so its first token
                // must parse as an unsigned number or uint.Parse throws.
                string[] cyls = eventArgs.NewScopeSettings.Ignition.FiringOrder.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // set the cylNumber to the first in the firing order (that way we are guarenteed
                // to have a valid cyl number, or we won't set it to anything)
                if (cyls.Length > 0)
                {
                    // The first cylinder in the firing order is used as a replacement known to
                    // exist in the new setup.
                    uint newCylinderNumber = uint.Parse(cyls[0]);
                    cylTrig.CylinderNumber.Value = newCylinderNumber;
                    if (onTriggerCylinderNumberChangeEvent != null)
                    {
                        onTriggerCylinderNumberChangeEvent(this, eventArgs);
                    }
                }
            }

        }

    }
}
