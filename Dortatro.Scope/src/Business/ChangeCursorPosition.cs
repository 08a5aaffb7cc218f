/*
 * Keeps cursor positions inside the sweep time window. Execute clamps a requested position to the
 * range 0 to the new sweep's seconds, stores it on the cursor picked by CursorIdThatCausedChange,
 * and raises OnCursorPositionChangeEvent. Two handler delegates are exposed so that other change
 * steps can chain into them; they rescale every cursor when the sweep or the cylinder count
 * changes, so each cursor keeps the same fraction of the window. All edits go into
 * NewScopeSettings in the shared event args, and PreviousScopeSettings is read only to work out
 * the scale.
 */
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    public class ChangeCursorPosition
    {
        #region CHANGE_CURSOR_POSITION_CHANGE_EVENT
        public event CursorPositionChangeEvent OnCursorPositionChangeEvent;
        #endregion

        #region Constructors
        /// <summary>
        /// Builds the delegates once, so the SweepChangeEvent and
        /// IgnitionNumberOfCylindersChangeEvent properties always hand out the same instances.
        /// </summary>
        public ChangeCursorPosition()
        {
            sweepChangeEvent = new SweepChangeEvent(OnSweepChangeEvent);
            ignitionNumberOfCylindersChangeEvent = new IgnitionNumberOfCylindersChangeEvent(OnIgnitionNumberOfCylindersChangeEvent);
        }
        #endregion
        #region Public Methods
        #region EXECUTE_CURSOR_POSITION
        public bool Execute(CursorPosition position, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool retval = false;
            Cursor changeCursor = eventArgs.NewScopeSettings.Cursors[eventArgs.CursorIdThatCausedChange];
            Sweep newSweep = eventArgs.NewScopeSettings.Sweep;

            // Clamps the position to the visible window: with a 0.02 s sweep, a request of 0.05
            // becomes 0.02 and a request of -0.01 becomes 0.
            if (position.Value < 0)
            {
                position.Value = 0;
            }
            else if (position.Value > newSweep.Seconds)
            {
                position.Value = newSweep.Seconds;
            }

            changeCursor.Position = position;
            retval = true;

            if (null != OnCursorPositionChangeEvent)
            {
                OnCursorPositionChangeEvent(this, eventArgs);
            }
            return retval;
        }
        #endregion
        #endregion
        #region SWEEP_CHANGE_EVENT
        /// <summary>
        /// Delegate bound to OnSweepChangeEvent; the getter exposes it so that a sweep change can
        /// be chained into cursor rescaling.
        /// </summary>
        SweepChangeEvent sweepChangeEvent;

        public SweepChangeEvent SweepChangeEvent
        {
            get { return sweepChangeEvent; }
        }

        /// <summary>
        /// Scales each cursor in proportion to the sweep change. With a previous sweep of 0.01 s, a
        /// new sweep of 0.02 s and a cursor at 0.004, the cursor moves to 0.008. The event is
        /// raised even when no cursor was rescaled.
        /// </summary>
        private void OnSweepChangeEvent(object changeSweep, ScopeSettingsChangeEventArgs eventArgs)
        {
            foreach (Cursor changeCursor in eventArgs.NewScopeSettings.Cursors)
            {
                Sweep newSweep = eventArgs.NewScopeSettings.Sweep;
                Sweep previousSweep = eventArgs.PreviousScopeSettings.Sweep;
                CursorPosition previousPosition = new CursorPosition(changeCursor.Position);

                // A previous sweep of zero would divide by zero, so in that case the cursors keep
                // their positions.
                if (previousSweep.Seconds != 0)
                {
                    changeCursor.Position.Value = (changeCursor.Position.Value * newSweep.Seconds / previousSweep.Seconds);
                }
            }

            if (null != OnCursorPositionChangeEvent)
            {
                OnCursorPositionChangeEvent(this, eventArgs);
            }
        }
        #endregion

        #region IGNITION_NUMBER_OF_CYLINDERS_CHANGE_EVENT
        IgnitionNumberOfCylindersChangeEvent ignitionNumberOfCylindersChangeEvent;

        public IgnitionNumberOfCylindersChangeEvent IgnitionNumberOfCylindersChangeEvent
        {
            get { return ignitionNumberOfCylindersChangeEvent; }
        }

        /// <summary>
        /// Rescales the cursors after a cylinder count change. The scale only differs from the
        /// plain sweep ratio when the previous sweep was an ignition parade sweep.
        /// </summary>
        private void OnIgnitionNumberOfCylindersChangeEvent(object changeIgnitionNumberOfCylinders, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool changeApplied = false;

            foreach (Cursor changeCursor in eventArgs.NewScopeSettings.Cursors)
            {
                double newSeconds = eventArgs.NewScopeSettings.Sweep.Seconds;
                double previousSeconds = eventArgs.PreviousScopeSettings.Sweep.Seconds;
                // In a parade sweep the previous span is converted by the ratio of previous to new
                // cylinders. A previous sweep of 0.06 s with 6 cylinders, changed to 4 cylinders,
                // gives 0.06 / 4 * 6 = 0.09. A cursor at 0.03 with new sweep seconds of 0.06 then
                // moves to 0.03 * 0.06 / 0.09 = 0.02. A new count of zero skips the conversion,
                // which would otherwise divide by zero.
                if (eventArgs.PreviousScopeSettings.Sweep.IsIgnitionParadeSweep() && (eventArgs.NewScopeSettings.Ignition.NumberOfCylinders != 0))
                {
                    previousSeconds = eventArgs.PreviousScopeSettings.Sweep.Seconds / eventArgs.NewScopeSettings.Ignition.NumberOfCylinders;
                    previousSeconds *= eventArgs.PreviousScopeSettings.Ignition.NumberOfCylinders;
                }
                CursorPosition previousPosition = new CursorPosition(changeCursor.Position);

                if (0 != previousSeconds)
                {
                    changeApplied = true;
                    changeCursor.Position.Value = (changeCursor.Position.Value * newSeconds / previousSeconds);
                }
            }

            // Unlike the sweep handler, this one notifies listeners only when at least one cursor
            // went through the rescale.
            if (true == changeApplied && null != OnCursorPositionChangeEvent)
            {
                OnCursorPositionChangeEvent(this, eventArgs);
            }
        }
        #endregion
    }
}
