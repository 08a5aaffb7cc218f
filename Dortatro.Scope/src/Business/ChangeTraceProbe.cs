using System;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Common.Library.Exceptions;

namespace Dortatro.Scope.Business
{
    /// <summary>
    /// Applies a probe choice to one trace, rejecting combinations the hardware or trace slot
    /// cannot hold, and keeps trace probes in step with unit and sweep changes. Every change is
    /// reported through OnTraceProbeChangeEvent so scale and threshold rules can follow.
    /// </summary>
    public class ChangeTraceProbe
    {
        private TraceProbeChangeEvent onTraceProbeChangeEvent = null;

        private PressureUnitsChangeEvent pressureUnitsChangeEvent;
        private VacuumUnitsChangeEvent vacuumUnitsChangeEvent;
        private TemperatureUnitsChangeEvent temperatureUnitsChangeEvent;
        private SweepChangeEvent sweepChangeEvent;

        public event TraceProbeChangeEvent OnTraceProbeChangeEvent
        {
            add
            {
                onTraceProbeChangeEvent += value;
            }
            remove
            {
                onTraceProbeChangeEvent -= value;
            }
        }

        /// <summary>
        /// Default constructor 
        /// </summary>
        public ChangeTraceProbe()
        {
            // Handlers are built once and exposed through properties so the caller can wire this
            // object to the unit and sweep events it must react to.
            pressureUnitsChangeEvent = new PressureUnitsChangeEvent(OnPressureUnitsChangeEvent);
            vacuumUnitsChangeEvent = new VacuumUnitsChangeEvent(OnVacuumUnitsChangeEvent);
            temperatureUnitsChangeEvent = new TemperatureUnitsChangeEvent(OnTemperatureUnitsChangeEvent);
            sweepChangeEvent = new SweepChangeEvent(OnSweepChangeEvent);
        }

        /// <summary>
        /// Change the trace probe for a particular trace
        /// </summary>
        /// <returns></returns>
        public void Execute(TraceProbe probe, ScopeSettingsChangeEventArgs eventArgs)
        {
            // The trace is taken from the new settings, so all edits here land on the settings
            // being built, not on the previous ones.
            Trace thisTrace = eventArgs.NewScopeSettings.Traces[eventArgs.TraceIdThatCausedChange];

            // Choosing the probe a trace already has does nothing: calibration is kept and no
            // event is raised.
            if (thisTrace.Probe.Name != probe.Name)
            {
                // On M4 and M5 hardware in graphing meter mode, an ohms probe may only go on trace
                // 4.
                if (eventArgs.NewScopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4 ||
                    eventArgs.NewScopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
                {
                    if (eventArgs.NewScopeSettings.ScopeType == ScopeType.ScopeType_GraphingMeter && 
                        thisTrace.Id.Value != 4 && 
                        probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS)
                    {
                        // The user is shown the reason first, then the exception stops the change
                        // before the trace is touched.
                        ScopeMessageBox messageBox = new ScopeMessageBox();
                        messageBox.Show(null, String.Format(Properties.Resources.MessageOhmsTraceOnly, probe.Name),
                            Properties.Resources.ErrorCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

                        throw new Exception("Ohms only allowed on Trace4 for GraphingMeter");
                    }
                }

                // Traces above 2 cannot take calculated probes or the AC RMS and DC average test
                // lead probes; this check applies on every hardware type.
                if (thisTrace.Id.Value > 2)
                {
                    if (probe.IsCalculatedProbe() || 
                        probe.Type == TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS ||
                        probe.Type == TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE)
                    {
                        ScopeMessageBox messageBox = new ScopeMessageBox();
                        messageBox.Show(null, String.Format(Properties.Resources.MessageCalculatedTraceOnly, probe.Name), 
                            Properties.Resources.ErrorCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

                        throw new Exception("Calculated probes and VoltsACrms and VoltsDCave are only allowed on Trace1 and Trace2");
                    }
                }

                // A new probe invalidates any earlier calibration, so both calibration flags are
                // cleared along with the swap.
                thisTrace.Probe = probe;
                thisTrace.Calibrated = false;
                thisTrace.CalibrationCancelled = false;

                // Listeners get the original event args, whose trace id is the trace just changed.
                if (onTraceProbeChangeEvent != null)
                {
                    onTraceProbeChangeEvent(this, eventArgs);
                }
            }
        }

        public PressureUnitsChangeEvent PressureUnitsChangeEvent
        {
            get
            {
                return pressureUnitsChangeEvent;
            }
        }


        /// <summary>
        /// Method to handle units change event
        /// This will come into play when user change units in settings menu 
        /// for Pressure/vacuum probes
        /// </summary>
        /// <param name="changePressureUnits"></param>
        /// <param name="eventArgs"></param>
        protected void OnPressureUnitsChangeEvent(object changePressureUnits, ScopeSettingsChangeEventArgs eventArgs)
        {
            // Only a real change of pressure units does any work; an unchanged value leaves
            // probes, scales and listeners alone.
            PressureUnits oldPressureUnits = eventArgs.PreviousScopeSettings.PressureUnits;
            PressureUnits newPressureUnits = eventArgs.NewScopeSettings.PressureUnits;

            // check if change in units
            if (oldPressureUnits != newPressureUnits)
            {
                // ok now prior settings knows from which 
                // we will be moving to units preferred by user, so

                // cycle through the probes and if provers, set the units 
                foreach (TraceProbe tr in eventArgs.NewScopeSettings.Probes)
                {
                    // The probe collection can hold null entries, which are skipped.
                    if (tr != null)
                    {
                        // Only pressure probes whose unit differs are converted, so probes already
                        // in the new unit are not reset.
                        if (tr.IsPressureProbe(tr.Type))
                            if (tr.PressureUnit != newPressureUnits)
                                tr.SetPressureUnits(newPressureUnits);
                    }
                }

                // Enable/disable autoscale, etc., based on the new pressure units.
                this.EnableTraceScalesDueToUnitChange(eventArgs.NewScopeSettings);

                // Now need to find the traces using such a probe and raise the probe change event for each
                ScopeSettingsChangeEventArgs args;
                // Every trace using a pressure probe is announced on its own, with args carrying
                // that trace's id, so per-trace rules such as scale and threshold run for each
                // one.
                foreach (Trace tr in eventArgs.NewScopeSettings.Traces)
                {
                    if (tr.Probe.IsPressureProbe(tr.Probe.Type))
                    {
                        if (onTraceProbeChangeEvent != null)
                        {
                            args = new ScopeSettingsChangeEventArgs(
                                eventArgs.ValidateOnly, eventArgs.NewScopeSettings, eventArgs.PreviousScopeSettings, tr.Id);
                            onTraceProbeChangeEvent(this, args);
                        }
                    }
                }
            }
        }

        public VacuumUnitsChangeEvent VacuumUnitsChangeEvent
        {
            get
            {
                return vacuumUnitsChangeEvent;
            }
        }

        /// <summary>
        /// Method to handle units change event
        /// This will come into play when user change units in settings menu 
        /// for Pressure/vacuum probes
        /// </summary>
        /// <param name="changeVacuumUnits"></param>
        /// <param name="eventArgs"></param>
        protected void OnVacuumUnitsChangeEvent(object changeVacuumUnits, ScopeSettingsChangeEventArgs eventArgs)
        {
            // Same pattern as pressure: only a real change of vacuum units updates the vacuum
            // probes and announces the traces that use them.
            VacuumUnits oldVacuumUnits = eventArgs.PreviousScopeSettings.VacuumUnits;
            VacuumUnits newVacuumUnits = eventArgs.NewScopeSettings.VacuumUnits;

            // check if change in units
            if (oldVacuumUnits != newVacuumUnits)
            {
                // ok now prior settings knows from which 
                // we will be moving to units preferred by user, so

                // cycle through the probes and if provers, set the units 
                foreach (TraceProbe tr in eventArgs.NewScopeSettings.Probes)
                {
                    // Null entries in the probe collection are skipped.
                    if (tr != null)
                    {
                        if (tr.IsVacuumProbe(tr.Type))
                            if (tr.VacuumUnit != newVacuumUnits)
                                tr.SetVacuumUnits(newVacuumUnits);
                    }
                }

                // Enable/disable autoscale, etc., based on the new vacuum units.
                this.EnableTraceScalesDueToUnitChange(eventArgs.NewScopeSettings);

                // Now need to find the traces using such a probe and raise the probe change event for each
                ScopeSettingsChangeEventArgs args;
                // Each trace with a vacuum probe gets its own notification with its own trace id.
                foreach (Trace tr in eventArgs.NewScopeSettings.Traces)
                {
                    if (tr.Probe.IsVacuumProbe(tr.Probe.Type))
                    {
                        if (onTraceProbeChangeEvent != null)
                        {
                            args = new ScopeSettingsChangeEventArgs(
                                eventArgs.ValidateOnly, eventArgs.NewScopeSettings, eventArgs.PreviousScopeSettings, tr.Id);
                            onTraceProbeChangeEvent(this, args);
                        }
                    }
                }
            }
        }

        public TemperatureUnitsChangeEvent TemperatureUnitsChangeEvent
        {
            get
            {
                return temperatureUnitsChangeEvent;
            }
        }

        /// <summary>
        /// Method to handle units change event
        /// This will come into play when user change units in settings menu 
        /// for Temperature probes
        /// </summary>
        /// <param name="changeTemperatureUnits"></param>
        /// <param name="eventArgs"></param>
        protected void OnTemperatureUnitsChangeEvent(object changeTemperatureUnits, ScopeSettingsChangeEventArgs eventArgs)
        {
            // Same pattern again for temperature units; nothing happens when the unit is
            // unchanged.
            TemperatureUnits oldTempUnits = eventArgs.PreviousScopeSettings.TemperatureUnits;
            TemperatureUnits newTempUnits = eventArgs.NewScopeSettings.TemperatureUnits;

            // check if change in units
            if (oldTempUnits != newTempUnits)
            {
                // ok now prior settings knows from which 
                // we will be moving to units preferred by user, so

                // cycle through the probes and if provers, set the units 
                foreach (TraceProbe tr in eventArgs.NewScopeSettings.Probes)
                {
                    // Null entries in the probe collection are skipped.
                    if (tr != null)
                    {
                        if (tr.IsTemperatureProbe(tr.Type))
                            if (tr.TemperatureUnit != newTempUnits)
                                tr.SetTemperatureUnits(newTempUnits);
                        
                    }
                }

                // Enable/disable autoscale, etc., based on the new temperature units.
                this.EnableTraceScalesDueToUnitChange(eventArgs.NewScopeSettings);

                // Now need to find the traces using such a probe and raise the probe change event for each
                ScopeSettingsChangeEventArgs args;
                // Each trace with a temperature probe gets its own notification with its own trace
                // id.
                foreach (Trace tr in eventArgs.NewScopeSettings.Traces)
                {
                    if (tr.Probe.IsTemperatureProbe(tr.Probe.Type))
                    {
                        if (onTraceProbeChangeEvent != null)
                        {
                            args = new ScopeSettingsChangeEventArgs(
                                eventArgs.ValidateOnly, eventArgs.NewScopeSettings, eventArgs.PreviousScopeSettings, tr.Id);
                            onTraceProbeChangeEvent(this, args);
                        }
                    }
                }
            }
        }

        public SweepChangeEvent SweepChangeEvent
        {
            get
            {
                return sweepChangeEvent;
            }
        }

        /// <summary>
        /// Moving into an ignition sweep forces every trace onto the ignition probe and remembers
        /// the old one; moving out restores it. Sweep changes that stay on the same side of
        /// ignition or non-ignition change nothing.
        /// </summary>
        protected void OnSweepChangeEvent(object changeSweep, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool newIgnitionSweepState = eventArgs.NewScopeSettings.Sweep.IsIgnitionSweep();
            bool oldIgnitionSweepState = eventArgs.PreviousScopeSettings.Sweep.IsIgnitionSweep();
            bool changed;
            ScopeSettingsChangeEventArgs args;

            foreach (Trace trace in eventArgs.NewScopeSettings.Traces)
            {
                changed = false;

                // If the sweep is now an ignition sweep and it wasn't before...
                if (!oldIgnitionSweepState && newIgnitionSweepState != false)
                {
                    // Change the probe trace type (UNLESS is is already set properly).
                    if (trace.Probe.Type != TraceProbe.TraceProbeType.PROBE_IGNITION)
                    {
                        // The old probe is saved only when a swap really happens, so a trace
                        // already on the ignition probe keeps a null PreviousProbe and is not
                        // changed on exit.
                        trace.PreviousProbe = trace.Probe;	// remember (old) probe type for when exit ignition sweep
                        trace.Probe = eventArgs.NewScopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_IGNITION];
                        changed = true;
                    }
                }
                // If the current sweep is no longer an ignition sweep but it was before...
                else if (oldIgnitionSweepState && !newIgnitionSweepState)
                {
                    // Restore the previous probe type.
                    if (trace.PreviousProbe != null)
                    {
                        // PreviousProbe is cleared after the restore so a later exit cannot apply
                        // a stale probe.
                        trace.Probe = trace.PreviousProbe;
                        changed = true;
                        trace.PreviousProbe = null;
                    }
                }

                // Only traces whose probe really changed are announced, each with its own trace
                // id.
                if (changed && onTraceProbeChangeEvent != null)
                {
                    args = new ScopeSettingsChangeEventArgs(
                        eventArgs.ValidateOnly, eventArgs.NewScopeSettings, eventArgs.PreviousScopeSettings, trace.Id);
                    onTraceProbeChangeEvent(this, args);
                }
            }
        }

        /// <summary>
        /// A special version of EnablePotentialAutoScales() for use right here only. Enables or
        /// disables the "Autoscale" selection for traces based on the state (or values?) of the
        /// pressure/vacuum/unit settings.
        /// </summary>
        protected void EnableTraceScalesDueToUnitChange(Scope.Common.Library.ScopeSettings scopeSettings)
        {
            // Chooses the settings helper that fits the hardware family; other hardware types fall
            // through and nothing is reconfigured.
            Scope.Common.Library.ScopeSettingsVerus scopeSettingsVerus;
            Scope.Common.Library.ScopeSettingsVerdict scopeSettingsVerdict;

            switch (scopeSettings.ScopeHardwareType)
            {
                case ScopeHardwareType.ScopeHardwareType_LSPI:
                case ScopeHardwareType.ScopeHardwareType_M4:
                case ScopeHardwareType.ScopeHardwareType_M5:

                    scopeSettingsVerus = new Dortatro.Scope.Common.Library.ScopeSettingsVerus();
                    scopeSettingsVerus.ConfigureScopeSettings(scopeSettings);
                    break;

                case ScopeHardwareType.ScopeHardwareType_OBDELIA_M2:

                    scopeSettingsVerdict = new Dortatro.Scope.Common.Library.ScopeSettingsVerdict();
                    scopeSettingsVerdict.ConfigureScopeSettings(scopeSettings);
                    break;
            }
        }
    }
}
