/*
 * Builds and configures ScopeSettings for the four scope types. CreateScopeSettings picks a trace
 * count and a sweep list for each type, stamps the hardware type, then hands the settings to
 * ConfigureScopeSettings. Configuration runs three passes in a fixed order: probe support per
 * scope type, scale support per probe, and sweep support with per-sweep filter, peak-detect and
 * trace limits. Sweep lists live in static fields, so every instance and every call share one list
 * per scope type, created on first use. Probe and scale choices also depend on the hardware type,
 * which must be set before configuration runs.
 */
namespace Dortatro.Scope.Common.Library
{
   /// <summary>
   /// This class is to support settings specific to the Verus Scope
   /// </summary>
   internal class ScopeSettingsVerus
   {
      /// <summary>
      /// These four static lists, one per scope type, are shared by every ScopeSettingsVerus
      /// instance and by every ScopeSettings built for that type. Each stays null until its type is
      /// first requested and is never cleared here.
      /// </summary>
      private static SweepList m_labscopeSweepList = null;
      private static SweepList m_graphingMeterSweepList = null;
      private static SweepList m_ignitionScopeSweepList = null;
      private static SweepList m_digitalMeterSweepList = null;

      /// <summary>
      /// Creates the ScopeSettings depending on the ScopeType
      /// </summary>
      internal ScopeSettings CreateScopeSettings(ScopeHardwareType scopeHardwareType, ScopeType scopeType, PressureUnits pressureUnits, VacuumUnits vacuumUnits, TemperatureUnits temperatureUnits)
      {
         // This stays null if scopeType matches none of the four cases below, and the
         // hardware-type assignment after the switch then throws NullReferenceException, so
         // callers must pass one of these four types.
         ScopeSettings scopeSettings = null;

         switch (scopeType)
         {
            case ScopeType.ScopeType_LabScope:
               // The shared list is created lazily on the first lab-scope request, and later calls
               // pass the same object to ScopeSettings.
               if (m_labscopeSweepList == null)
               {
                  m_labscopeSweepList = new LabScopeSweepList();
               }
               // The lab scope gets four traces, the graphing meter also four, the ignition scope
               // two and the digital meter one.
               scopeSettings = new ScopeSettings(scopeType, TraceList.TraceCount.Four, m_labscopeSweepList, pressureUnits, vacuumUnits, temperatureUnits);
               break;
            case ScopeType.ScopeType_GraphingMeter:
               // All instances of GraphingMeterSettings will use the same SweepList
               if (m_graphingMeterSweepList == null)
               {
                  m_graphingMeterSweepList = new GraphingMeterSweepList();
               }
               scopeSettings = new ScopeSettings(scopeType, TraceList.TraceCount.Four, m_graphingMeterSweepList, pressureUnits, vacuumUnits, temperatureUnits);
               break;
            case ScopeType.ScopeType_IgnitionScope:
               if (m_ignitionScopeSweepList == null)
               {
                  m_ignitionScopeSweepList = new IgnitionScopeSweepList();
               }
               scopeSettings = new ScopeSettings(scopeType, TraceList.TraceCount.Two, m_ignitionScopeSweepList, pressureUnits, vacuumUnits, temperatureUnits);
               break;
            case ScopeType.ScopeType_DigitalMeter:
               // All instances of DigitalMeterSettings will use the same SweepList
               if (m_digitalMeterSweepList == null)
               {
                  m_digitalMeterSweepList = new DigitalMeterSweepList();
               }
               scopeSettings = new ScopeSettings(scopeType, TraceList.TraceCount.One, m_digitalMeterSweepList, pressureUnits, vacuumUnits, temperatureUnits);
               break;
         }

         // This is set before ConfigureScopeSettings because EnableSupportedProbes (ohms on a
         // graphing meter) and EnableTraceProbeScales (ohms scales) branch on the hardware type,
         // and configuring first would take those branches on the wrong value.
         scopeSettings.ScopeHardwareType = scopeHardwareType;

         ConfigureScopeSettings(scopeSettings);

         return scopeSettings;
      }

      /// <summary>
      /// Configures the probes, scales and sweeps of the given settings
      /// </summary>
      internal void ConfigureScopeSettings(ScopeSettings scopeSettings)
      {
         // A null argument is a no-op. Probe support is applied before the scale pass walks
         // scopeSettings.Probes, and the sweep pass reads neither probes nor scales.
         if (scopeSettings != null)
         {
            EnableSupportedProbes(scopeSettings);
            EnableTraceProbeScales(scopeSettings);
            EnableSupportedSweeps(scopeSettings);
         }
      }

      private void EnableSupportedProbes(ScopeSettings scopeSettings)
      {
         // Every call in this switch passes true, so the method only adds probe and calibration
         // support and never withdraws any; a scope type outside the four cases adds nothing.
         switch (scopeSettings.ScopeType)
         {
            // The lab scope offers test-lead volts, three low-amps ranges, ignition, one vacuum
            // probe and three pressure probes, with calibration enabled for the vacuum and
            // pressure probes only.
            case ScopeType.ScopeType_LabScope:
               // Voltage probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS, true);

               // Amps probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60, true);

               // Ignition probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_IGNITION, true);

               // Vacuum probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_VACUUM_100, true);

               // Pressure probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_100, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_500, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_5000, true);

               scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_VACUUM_100, true);
               scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_100, true);
               scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_500, true);
               scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_5000, true);
               break;
            // Unlike the lab scope, the graphing meter adds the test-lead dwell, pulse,
            // duty-cycle, frequency, AC RMS and DC average probes, has no ignition probe, and
            // offers ohms depending on hardware.
            case ScopeType.ScopeType_GraphingMeter:
               // Voltage probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS, true);

               // Frequency probes for amps
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90, true);

               // Injector probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH, true);

               // Digital probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE, true);

               // Vacuum probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_VACUUM_100, true);

               // Pressure probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_100, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_500, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_5000, true);

               // Amps probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60, true);

               // Ohms probes
               if (scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4
                  || scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
               {
                  // The graphing meter offers ohms only on M4 and M5 hardware; any other hardware
                  // type gets neither the ohms probe nor ohms calibration here.
                  scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_OHMS, true);
               }

               scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_VACUUM_100, true);
               scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_100, true);
               scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_500, true);
               scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_5000, true);
               if (scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4
                  || scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
               {
                  scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_OHMS, true);
               }
               break;
            // The ignition scope uses the same probes and calibrations as the lab scope case.
            case ScopeType.ScopeType_IgnitionScope:
               // Voltage probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS, true);

               // Amps probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60, true);

               // Ignition probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_IGNITION, true);

               // Vacuum probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_VACUUM_100, true);

               // Pressure probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_100, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_500, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_5000, true);

               scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_VACUUM_100, true);
               scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_100, true);
               scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_500, true);
               scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_5000, true);
               break;
            // The digital meter offers ohms and diode on any hardware, unlike the graphing meter,
            // and calibrates only those two; it has no vacuum, pressure or ignition probes.
            case ScopeType.ScopeType_DigitalMeter:
               // Voltage probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS, true);

               // Digital probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE, true);

               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_OHMS, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_DIODE, true);

               // Amps probes
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40, true);
               scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60, true);

               scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_OHMS, true);
               scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_DIODE, true);
               break;
         }
      }

      /// <summary>
      /// Apply settings
      /// </summary>
      protected void EnableTraceProbeScales(ScopeSettings scopeSettings)
      {
         // Each probe's scales are reset to all-supported before the exceptions are disabled, so
         // running this pass again on the same settings re-enables scales that an earlier run
         // under another hardware type turned off.
         foreach (TraceProbe traceProbe in scopeSettings.Probes)
         {
            switch (traceProbe.Type)
            {
               // Applying settings for voltage probes.
               case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS:
                  EnableAllTraceProbeScales(traceProbe.Scales);
                  // Scales are looked up by value through a double-keyed indexer, not by position
                  // as in EnableAllTraceProbeScales; a null result is skipped by
                  // DisableTraceProbeScale.
                  DisableTraceProbeScale(traceProbe.Scales[500.0]);
                  DisableTraceProbeScale(traceProbe.Scales[1000.0]);
                  break;
               // Applying settings for Vacuum probes.
               case TraceProbe.TraceProbeType.PROBE_VACUUM_100:
                  EnableAllTraceProbeScales(traceProbe.Scales);
                  DisableTraceProbeScale(traceProbe.Scales[30.0]);
                  break;
               // Applying settings for Ohms probes.
               case TraceProbe.TraceProbeType.PROBE_OHMS:
                  EnableAllTraceProbeScales(traceProbe.Scales);
                  // LSPI hardware loses the 40 and 40000000 scales, M4 and M5 lose only 40000000,
                  // and any other hardware keeps every ohms scale.
                  if (scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI)
                  {
                     DisableTraceProbeScale(traceProbe.Scales[40.0]);
                     DisableTraceProbeScale(traceProbe.Scales[40000000.0]);
                  }
                  else if (scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4
                     || scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
                  {
                     DisableTraceProbeScale(traceProbe.Scales[40000000.0]);
                  }
                  break;
               // Every other probe type keeps all of its scales.
               default:
                  EnableAllTraceProbeScales(traceProbe.Scales);
                  break;
            }
         }
      }

      /// <summary>
      /// Enables all scales for this trace probes
      /// </summary>
      protected void EnableAllTraceProbeScales(TraceScaleList scales)
      {
         // Indexes by position from 0 to Count - 1; an empty list leaves nothing to change.
         for (int i = 0; i < scales.Count; i++)
         {
            scales[i].IsSupported = true;
         }
      }

      /// <summary>
      /// Disables the given scale
      /// </summary>
      protected void DisableTraceProbeScale(TraceScale scale)
      {
         // A null scale is skipped, so callers can pass a lookup result directly.
         if (scale != null)
         {
            scale.IsSupported = false;
         }
      }

      /// <summary>
      /// Applies this device's specific sweep settings.
      /// </summary>
      protected void EnableSupportedSweeps(ScopeSettings scopeSettings)
      {
         // Marks which entries of the settings' sweep list are offered for each scope type. Every
         // call passes true, so nothing is withdrawn, and SupportSweep takes either a time in
         // seconds or, for the ignition scope, a SweepType.
         switch (scopeSettings.ScopeType)
         {
            case ScopeType.ScopeType_LabScope:
               scopeSettings.Sweeps.SupportSweep(0.00005, true); // 50 us
               scopeSettings.Sweeps.SupportSweep(0.0001, true); // 100 us
               scopeSettings.Sweeps.SupportSweep(0.0002, true); // 200 us
               scopeSettings.Sweeps.SupportSweep(0.0005, true); // 500 us
               scopeSettings.Sweeps.SupportSweep(0.001, true); // 1 ms
               scopeSettings.Sweeps.SupportSweep(0.002, true); // 2 ms
               scopeSettings.Sweeps.SupportSweep(0.005, true); // 5 ms
               scopeSettings.Sweeps.SupportSweep(0.01, true); // 10 ms
               scopeSettings.Sweeps.SupportSweep(0.02, true); // 20 ms
               scopeSettings.Sweeps.SupportSweep(0.05, true); // 50 ms
               scopeSettings.Sweeps.SupportSweep(0.1, true); // 0.1 s
               scopeSettings.Sweeps.SupportSweep(0.2, true); // 0.2 s
               scopeSettings.Sweeps.SupportSweep(0.5, true); // 0.5 s
               scopeSettings.Sweeps.SupportSweep(1.0, true); // 1 s
               scopeSettings.Sweeps.SupportSweep(2.0, true); // 2 s
               scopeSettings.Sweeps.SupportSweep(5.0, true); // 5 s
               scopeSettings.Sweeps.SupportSweep(10.0, true); // 10 s
               scopeSettings.Sweeps.SupportSweep(20.0, true); // 20 s
               break;
            case ScopeType.ScopeType_GraphingMeter:
               // The graphing meter supports 1 s to 300 s; the 3600 s entry that
               // GraphingMeterSweepList holds is not among the sweeps passed here.
               scopeSettings.Sweeps.SupportSweep(1, true); // 1 s
               scopeSettings.Sweeps.SupportSweep(2, true); // 2 s
               scopeSettings.Sweeps.SupportSweep(5, true); // 5 s
               scopeSettings.Sweeps.SupportSweep(10, true); // 10 s
               scopeSettings.Sweeps.SupportSweep(20, true); // 20 s
               scopeSettings.Sweeps.SupportSweep(30, true); // 30 s
               scopeSettings.Sweeps.SupportSweep(60, true); // 60 s
               scopeSettings.Sweeps.SupportSweep(120, true); // 120 s
               scopeSettings.Sweeps.SupportSweep(180, true); // 180 s
               scopeSettings.Sweeps.SupportSweep(240, true); // 240 s
               scopeSettings.Sweeps.SupportSweep(300, true); // 300 s
               break;
            case ScopeType.ScopeType_DigitalMeter:
               scopeSettings.Sweeps.SupportSweep(1, true); // 1 s only
               break;
            case ScopeType.ScopeType_IgnitionScope:
               scopeSettings.Sweeps.SupportSweep(0.00005, true); // 50 us
               scopeSettings.Sweeps.SupportSweep(0.0001, true); // 100 us
               scopeSettings.Sweeps.SupportSweep(0.0002, true); // 200 us
               scopeSettings.Sweeps.SupportSweep(0.0005, true); // 500 us
               scopeSettings.Sweeps.SupportSweep(0.001, true); // 1 ms
               scopeSettings.Sweeps.SupportSweep(0.002, true); // 2 ms
               scopeSettings.Sweeps.SupportSweep(0.005, true); // 5 ms
               scopeSettings.Sweeps.SupportSweep(0.01, true); // 10 ms
               scopeSettings.Sweeps.SupportSweep(0.02, true); // 20 ms
               scopeSettings.Sweeps.SupportSweep(0.05, true); // 50 ms
               scopeSettings.Sweeps.SupportSweep(0.1, true); // 0.1 s
               scopeSettings.Sweeps.SupportSweep(0.2, true); // 0.2 s
               scopeSettings.Sweeps.SupportSweep(0.5, true); // 0.5 s
               scopeSettings.Sweeps.SupportSweep(1.0, true); // 1 s
               scopeSettings.Sweeps.SupportSweep(2.0, true); // 2 s
               scopeSettings.Sweeps.SupportSweep(5.0, true); // 5 s
               scopeSettings.Sweeps.SupportSweep(10.0, true); // 10 s
               scopeSettings.Sweeps.SupportSweep(20.0, true); // 20 s
               // Ignition sweeps are passed by SweepType. Their Seconds, set by the
               // Sweep(SweepType) constructor to 0.005 or 0.010, equal those of the 5 ms and 10 ms
               // time sweeps.
               scopeSettings.Sweeps.SupportSweep(Sweep.SweepType.Ignition_Parade_5ms, true); // 5 ms
               scopeSettings.Sweeps.SupportSweep(Sweep.SweepType.Ignition_Parade_10ms, true); // 10 ms
               scopeSettings.Sweeps.SupportSweep(Sweep.SweepType.Ignition_Cylinder_5ms, true); // 5 ms
               scopeSettings.Sweeps.SupportSweep(Sweep.SweepType.Ignition_Cylinder_10ms, true); // 10 ms
               scopeSettings.Sweeps.SupportSweep(Sweep.SweepType.Ignition_Raster_5ms, true); // 5 ms
               scopeSettings.Sweeps.SupportSweep(Sweep.SweepType.Ignition_Raster_10ms, true); // 10 ms
               scopeSettings.Sweeps.SupportSweep(Sweep.SweepType.Ignition_Superimposed_5ms, true); // 5 ms
               scopeSettings.Sweeps.SupportSweep(Sweep.SweepType.Ignition_Superimposed_10ms, true); // 10 ms
               break;
         }

         // Sets per-sweep limits on each sweep the list enumerates. Lab and ignition scopes make
         // peak detect and filter exclusive; graphing and digital meters do not.
         foreach (Sweep sweep in scopeSettings.Sweeps)
         {
            if (scopeSettings.ScopeType == ScopeType.ScopeType_LabScope
                || scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope)
            {
               sweep.IsPeakDetectAndFilterExclusive = true;
            }
            else
            {
               sweep.IsPeakDetectAndFilterExclusive = false;
            }

            // The branches test upper bounds from the shortest sweep up, so each sweep takes the
            // first band it fits; for example, a 0.0002 s sweep fails the 50 us and 100 us tests
            // and lands in the 200 us band. The literals are the same values the sweep lists use,
            // so a 0.00005 s sweep itself takes this first band.
            if (sweep.Seconds <= 0.00005) // Seconds <= 50 us
            {
               sweep.MaxNumberOfFilters = 0;
               sweep.MaxNumberOfPeakDetects = 0;
               // Only the two shortest bands cap the number of enabled traces, at 1 and 2, and the
               // later bands leave MaxNumberOfEnabledTraces as it was.
               sweep.MaxNumberOfEnabledTraces = 1;
            }
            else if (sweep.Seconds <= 0.0001) // Seconds <= 100 us
            {
               sweep.MaxNumberOfFilters = 0;
               sweep.MaxNumberOfPeakDetects = 0;
               sweep.MaxNumberOfEnabledTraces = 2;
            }
            else if (sweep.Seconds <= 0.0002) // Seconds <= 200 us
            {
               // The 200 us and 500 us bands zero filters and peak detects but leave the trace cap
               // and MaxNumberOfPeakDetectsAndFilters untouched, so those keep whatever value the
               // sweep already had.
               sweep.MaxNumberOfFilters = 0;
               sweep.MaxNumberOfPeakDetects = 0;
            }
            else if (sweep.Seconds <= 0.0005) // Seconds <= 500 us
            {
               sweep.MaxNumberOfFilters = 0;
               sweep.MaxNumberOfPeakDetects = 0;
            }
            else if (sweep.Seconds <= 0.001) // Seconds <= 1 ms
            {
               // Above 500 us and up to 2 ms, two filters, two peak detects and two combined are
               // allowed; the 1 ms and 2 ms bands set identical values.
               sweep.MaxNumberOfFilters = 2;
               sweep.MaxNumberOfPeakDetects = 2;
               sweep.MaxNumberOfPeakDetectsAndFilters = 2;
            }
            else if (sweep.Seconds <= 0.002) // Seconds <= 2 ms
            {
               sweep.MaxNumberOfFilters = 2;
               sweep.MaxNumberOfPeakDetects = 2;
               sweep.MaxNumberOfPeakDetectsAndFilters = 2;
            }
            else
            {
               // Longer sweeps only set peak detects to 2 and leave filters and the other limits
               // untouched. Ignition sweeps land here, since their Seconds is 0.005 or 0.010, and
               // a 1 s sweep likewise gets only this assignment.
               sweep.MaxNumberOfPeakDetects = 2;
            }
         }

         // Maximum allowable Peak Detects is 2
         scopeSettings.Sweeps.MaxNumberOfPeakDetects = 2;
      }
   }
}
