/*
 * Applies a sweep change to the pending scope settings and notifies sweep subscribers. It then
 * runs the peak-detect, filter and slow-sweep checks inherited from the base rules class, which
 * may show a message and throw. It also owns a handler, exposed as a delegate, that copies the
 * ignition cylinder count into the sweep collection when that count changes.
 */
namespace Dortatro.Scope.Business {
    using Dortatro.Scope.Common.Library;

    public class ChangeSweep : ChangeTracePeakDetectFilterBusinessRules {
        private SweepChangeEvent sweepChangeEvent;
        private IgnitionNumberOfCylindersChangeEvent ignitionNumberOfCylindersChangeEvent;
        public event SweepChangeEvent OnSweepChangeEvent {
            add {
                sweepChangeEvent += value;
            }
            remove {
                sweepChangeEvent -= value;
            }
        }

        public ChangeSweep() {
            this.ignitionNumberOfCylindersChangeEvent = new IgnitionNumberOfCylindersChangeEvent(OnIgnitionNumberOfCylindersChangeEvent);
        }

        public void Execute(Sweep sweep, ScopeSettingsChangeEventArgs eventArgs) {
            eventArgs.NewScopeSettings.Sweep = sweep;
            if (sweepChangeEvent != null) {
            sweepChangeEvent(this, eventArgs);
            }
        // Verification runs after subscribers, so any trace changes they make to NewScopeSettings
        // are counted. An exception here leaves the new sweep already stored in those settings.
        VerifyChange(ChangeDueTo.SweepChanging, eventArgs.TraceIdThatCausedChange, eventArgs.NewScopeSettings);
        VerifySlowSweepRules(ChangeDueTo.SweepChanging, eventArgs.TraceIdThatCausedChange, eventArgs.NewScopeSettings);
        }

        public IgnitionNumberOfCylindersChangeEvent IgnitionNumberOfCylindersChangeEvent {
            get { return ignitionNumberOfCylindersChangeEvent; }
        }
        private void OnIgnitionNumberOfCylindersChangeEvent(object changeIgnitionNumberOfCylinders, ScopeSettingsChangeEventArgs eventArgs) {
            eventArgs.NewScopeSettings.Sweeps.NumberOfCylinders  = eventArgs.NewScopeSettings.Ignition.NumberOfCylinders;
            }
        }
    }
