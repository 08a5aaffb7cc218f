/*
 * Sets the temperature units on the pending scope settings and warns the user when the
 * PROBE_EEDM506D_TEMPERATURE probe entry is present and supported. It then notifies subscribers
 * with the same event arguments. Execute returns true whenever it completes.
 */
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Business.Properties;

namespace Dortatro.Scope.Business {
    ///
    /// Encapsulate the behavior for changing the temperature units.
    ///
    public class ChangeTemperatureUnits {
        private TemperatureUnitsChangeEvent temperatureUnitsChangeEvent;
        ///
        /// Subscribe and unsubscribe method for temperature units change event.
        ///
        public event TemperatureUnitsChangeEvent OnTemperatureUnitsChangeEvent {
            add {
                temperatureUnitsChangeEvent += value;
            }
            remove {
                temperatureUnitsChangeEvent -= value;
            }
        }
        public bool Execute(TemperatureUnits temperatureUnits, ScopeSettingsChangeEventArgs eventArgs) {
            bool executeStateChanged = false;
            eventArgs.NewScopeSettings.TemperatureUnits = temperatureUnits;
            executeStateChanged = true;
            /// Warning message for EEDM506D switch
            TraceProbe traceProbe = eventArgs.NewScopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_EEDM506D_TEMPERATURE];
            // The warning does not stop the change. It is shown modally with a single OK button
            // before subscribers run. A null or unsupported probe entry skips the warning.
            if(traceProbe != null && traceProbe.IsSupported)
            {
                ScopeMessageBox scopeMessageBox = new ScopeMessageBox();
                scopeMessageBox.Show
                (null, Resources.MessageEEDM506D_SwitchChangeNeeded,
                Resources.WarningCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                }
            if (temperatureUnitsChangeEvent != null) {
                temperatureUnitsChangeEvent(this, eventArgs);
                }
            return executeStateChanged;
            }
        }
    }
