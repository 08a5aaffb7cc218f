/*
 * Builds a ScopeSettings object for one of four scope types and then narrows what it supports.
 * Filters are turned off on every trace, a type-specific set of probes, probe calibrations and
 * sweeps is enabled, probe scales are switched on, and the cylinder trigger is removed.
 * CreateScopeSettings picks the trace count and a sweep list for the type. Each sweep list is
 * created once and kept in a static field, so every settings object of the same type shares one
 * list instance. ConfigureScopeSettings runs the configuration steps in a fixed order and can also
 * be called on its own for an existing settings object.
 */
using System;

namespace Dortatro.Scope.Common.Library
{
	internal class ScopeSettingsVerdict
	{
		/// <summary>
		/// Cached sweep lists, one per scope type. They are static, so all instances of this class
		/// share them, and each is built lazily on the first request for its type.
		/// </summary>
		private static SweepList m_labscopeSweepList;
		private static SweepList m_graphingMeterSweepList;
		private static SweepList m_ignitionScopeSweepList;
		private static SweepList m_digitalMeterSweepList;

		/// <summary>
		/// Lab and ignition scopes get two traces, graphing and digital meters one. A scopeType
		/// outside the four cases leaves scopeSettings null, so setting ScopeHardwareType below
		/// throws a NullReferenceException.
		/// </summary>
		internal ScopeSettings CreateScopeSettings(ScopeHardwareType scopeHardwareType, ScopeType scopeType, PressureUnits pressureUnits, VacuumUnits vacuumUnits, TemperatureUnits temperatureUnits)
		{
			ScopeSettings scopeSettings = null;
			switch (scopeType)
			{
				case ScopeType.ScopeType_LabScope:
					if (m_labscopeSweepList == null)
						m_labscopeSweepList = new LabScopeSweepList();
					scopeSettings = new ScopeSettings(scopeType, TraceList.TraceCount.Two, m_labscopeSweepList, pressureUnits,
						vacuumUnits, temperatureUnits);
					break;
				case ScopeType.ScopeType_GraphingMeter:
					if(m_graphingMeterSweepList == null)
						m_graphingMeterSweepList = new GraphingMeterSweepList();
					scopeSettings = new ScopeSettings(scopeType, TraceList.TraceCount.One, m_graphingMeterSweepList, pressureUnits,
						vacuumUnits, temperatureUnits);
					break;
				case ScopeType.ScopeType_IgnitionScope:
					if (m_ignitionScopeSweepList == null)
						m_ignitionScopeSweepList = new IgnitionScopeSweepList();
					scopeSettings = new ScopeSettings(scopeType, TraceList.TraceCount.Two, m_ignitionScopeSweepList, pressureUnits,
						vacuumUnits, temperatureUnits);
					break;
				case ScopeType.ScopeType_DigitalMeter:
					if (m_digitalMeterSweepList == null)
						m_digitalMeterSweepList = new DigitalMeterSweepList();
					scopeSettings = new ScopeSettings(scopeType, TraceList.TraceCount.One, m_digitalMeterSweepList, pressureUnits,
						vacuumUnits, temperatureUnits);
					break;
			}
			scopeSettings.ScopeHardwareType = scopeHardwareType;
			ConfigureScopeSettings(scopeSettings);
			return scopeSettings;
		}

		/// <summary>
		/// A null argument is ignored. The steps run in this order: filters off, probes enabled by
		/// type, scales enabled, sweeps enabled by type, and the cylinder trigger removed. Scale
		/// setup walks all probes in the collection, not only those enabled in the step before it.
		/// </summary>
		internal void ConfigureScopeSettings(ScopeSettings scopeSettings)
		{
			if (scopeSettings != null)
			{
				DisableFilterSupport(scopeSettings.Traces);
				EnableSupportedProbes(scopeSettings);
				EnableTraceProbeScales(scopeSettings);
				EnableSupportedSweeps(scopeSettings);
				DeleteCylinderTrigger(scopeSettings);
			}
		}

		/// <summary>
		/// Marks every trace's filter as unsupported; a null list is skipped.
		/// </summary>
		protected void DisableFilterSupport(TraceList traces)
		{
			if (traces != null)
			{
				foreach(Trace T in traces)
				{
					T.IsSupportedFilter = false;
				}
			}
		}

		/// <summary>
		/// Only turns flags on, so nothing here clears support that is already set. The ignition
		/// scope enables no probes, and a type without a case is left as it is.
		/// </summary>
		protected void EnableSupportedProbes(ScopeSettings scopeSettings)
		{
			switch(scopeSettings.ScopeType)
			{
				case ScopeType.ScopeType_LabScope:
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_VACUUM_100, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_100, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_500, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_5000, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_EEDM506D_TEMPERATURE, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_MT5030_VACUUM, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_MT5030_PRESSURE, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_IGNITION, true);
					
					// On the lab scope, calibration is enabled only for the vacuum and pressure
					// probes, not for its amp, temperature or ignition probes.
					scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_VACUUM_100, true);
					scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_100, true);
					scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_500, true);
					scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_5000, true);
					break;
				case ScopeType.ScopeType_GraphingMeter:
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_VACUUM_100, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_100, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_500, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_PRESSURE_5000, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_EEDM506D_TEMPERATURE, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_MT5030_VACUUM, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_MT5030_PRESSURE, true);
					scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_VACUUM_100, true);
					scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_100, true);
					scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_500, true);
					scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_PRESSURE_5000, true);
					break;
				// Only the digital meter gets the AC RMS, ohms, diode and capacitance probes, and
				// calibration only for ohms and diode.
				case ScopeType.ScopeType_DigitalMeter:
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_OHMS, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_DIODE, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_CAPACITANCE, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40, true);
					scopeSettings.Probes.SupportProbe(TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60, true);
					scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_OHMS, true);
					scopeSettings.Probes.SupportProbeCalibration(TraceProbe.TraceProbeType.PROBE_DIODE, true);
					break;
				case ScopeType.ScopeType_IgnitionScope:
					break;
			}
		}

		/// <summary>
		/// Every probe in the collection gets all its scales supported. Two probe types then lose
		/// one scale each, looked up through the double indexer with 400.0 for test lead volts and
		/// 30.0 for the 100 vacuum probe.
		/// </summary>
		protected void EnableTraceProbeScales(ScopeSettings scopeSettings)
		{
			foreach (TraceProbe traceProbe in scopeSettings.Probes)
			{
				switch (traceProbe.Type)
				{
					case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS:
						EnableAllTraceProbeScales(traceProbe.Scales);
						// Disabling comes after enabling all, so this entry ends up unsupported. A
						// null result from the lookup is ignored by DisableTraceProbeScale.
						DisableTraceProbeScale(traceProbe.Scales[400.0]);
						break;
					case TraceProbe.TraceProbeType.PROBE_VACUUM_100:
						EnableAllTraceProbeScales(traceProbe.Scales);
						DisableTraceProbeScale(traceProbe.Scales[30.0]);
						break;
					default:
						EnableAllTraceProbeScales(traceProbe.Scales);
						break;
				}
			}
		}

		/// <summary>
		/// Walks by index up to Count and marks every scale supported; an empty list does nothing.
		/// </summary>
		protected void EnableAllTraceProbeScales(TraceScaleList scales)
		{
			for(int i = 0; i < scales.Count; i++)
			{
				scales[i].IsSupported = true;
			}
		}

		protected void DisableTraceProbeScale(TraceScale scale)
		{
			if (scale != null)
				scale.IsSupported = false;
		}

		/// <summary>
		/// Enables a fixed set of sweep values per type. The lab scope gets 18 values in a 1-2-5
		/// pattern from 0.00005 to 20, the graphing meter 12 values from 1 to 3600, the digital
		/// meter only 1.0, and the ignition scope none.
		/// </summary>
		protected void EnableSupportedSweeps(ScopeSettings scopeSettings)
		{
			switch (scopeSettings.ScopeType)
			{
				case ScopeType.ScopeType_LabScope:
					scopeSettings.Sweeps.SupportSweep(0.000050, true);
					scopeSettings.Sweeps.SupportSweep(0.000100, true);
					scopeSettings.Sweeps.SupportSweep(0.000200, true);
					scopeSettings.Sweeps.SupportSweep(0.000500, true);
					scopeSettings.Sweeps.SupportSweep(0.001000, true);
					scopeSettings.Sweeps.SupportSweep(0.002000, true);
					scopeSettings.Sweeps.SupportSweep(0.005000, true);
					scopeSettings.Sweeps.SupportSweep(0.010000, true);
					scopeSettings.Sweeps.SupportSweep(0.020000, true);
					scopeSettings.Sweeps.SupportSweep(0.050000, true);
					scopeSettings.Sweeps.SupportSweep(0.100000, true);
					scopeSettings.Sweeps.SupportSweep(0.200000, true);
					scopeSettings.Sweeps.SupportSweep(0.500000, true);
					scopeSettings.Sweeps.SupportSweep(1.000000, true);
					scopeSettings.Sweeps.SupportSweep(2.000000, true);
					scopeSettings.Sweeps.SupportSweep(5.000000, true);
					scopeSettings.Sweeps.SupportSweep(10.000000, true);
					scopeSettings.Sweeps.SupportSweep(20.000000, true);
					break;
				case ScopeType.ScopeType_GraphingMeter:
					scopeSettings.Sweeps.SupportSweep(1.0, true);
					scopeSettings.Sweeps.SupportSweep(2.0, true);
					scopeSettings.Sweeps.SupportSweep(5.0, true);
					scopeSettings.Sweeps.SupportSweep(10.0, true);
					scopeSettings.Sweeps.SupportSweep(20.0, true);
					scopeSettings.Sweeps.SupportSweep(30.0, true);
					scopeSettings.Sweeps.SupportSweep(60.0, true);
					scopeSettings.Sweeps.SupportSweep(120.0, true);
					scopeSettings.Sweeps.SupportSweep(180.0, true);
					scopeSettings.Sweeps.SupportSweep(240.0, true);
					scopeSettings.Sweeps.SupportSweep(300.0, true);
					scopeSettings.Sweeps.SupportSweep(3600.0, true);
					break;
				case ScopeType.ScopeType_DigitalMeter:
					scopeSettings.Sweeps.SupportSweep(1.0, true);
					break;
			}
			// For lab and ignition scopes, every sweep in the list with Seconds at or below
			// 0.0001, enabled or not, has its peak-detect maximum set to zero. For example, a
			// 0.00005 sweep gets 0, while a 0.0002 sweep keeps its value.
			if (scopeSettings.ScopeType == ScopeType.ScopeType_LabScope || scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope)
			{
				foreach (Sweep sweep in scopeSettings.Sweeps)
				{
					if (sweep.Seconds <= 0.0001)
						sweep.MaxNumberOfPeakDetects = 0;
				}
			}
		}

		/// <summary>
		/// Removes the trigger returned by CylinderTrigger from the trigger list whenever one
		/// exists, whatever the scope type.
		/// </summary>
		protected void DeleteCylinderTrigger(ScopeSettings scopeSettings)
		{
			Trigger cylinderTrigger = scopeSettings.Triggers.CylinderTrigger;
			if (cylinderTrigger != null)
				scopeSettings.Triggers.Remove(cylinderTrigger);
		}
	}
}
