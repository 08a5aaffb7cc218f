/*
 * Stores the chosen pressure units in the new scope settings carried by the event arguments, then
 * notifies any subscribers with those same arguments. The public event only forwards add and
 * remove to a private delegate field. Execute returns true whenever it completes.
 */
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business {
    ///
    /// Encapsulate the behavior of changing pressure units.
    ///
    public class ChangePressureUnits {
        private PressureUnitsChangeEvent pressureUnitsChangeEvent;
        ///
        /// Subscribe and unsubscribe method for pressure units change event.
        ///
        public event PressureUnitsChangeEvent OnPressureUnitsChangeEvent {
            add {
                pressureUnitsChangeEvent += value;
            }
            remove {
                pressureUnitsChangeEvent -= value;
            }
        }
        public bool Execute(PressureUnits pressureUnits, ScopeSettingsChangeEventArgs eventArgs) {
            bool executeStateChanged = false;
            eventArgs.NewScopeSettings.PressureUnits = pressureUnits;
            executeStateChanged = true;
            if (pressureUnitsChangeEvent != null) {
                pressureUnitsChangeEvent(this, eventArgs);
                }
            return executeStateChanged;
            }
        }
    }
