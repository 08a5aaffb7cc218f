/*
 * Applies a dictionary of named meter settings, with string keys and string integer codes, to a
 * scope through an IScopeBusinessSettingsCommands object and counts the settings that fail. Apply
 * upper-cases the keys and drops those the SettingsComparer weights at 99999. It sorts the rest
 * with that comparer, derives the scope type from VIEW and CONTROLTYPE, and calls SetScopeType
 * before anything else. It then walks the sorted settings and sends each one to a private setter.
 * The setters convert codes through a ComponentTestScopeSettingsConverter and read the
 * ScopeSettings that Apply stores in a field, so they only work after Apply has set these fields.
 */
namespace Dortatro.Scope.Business
{
    using System;
    using System.Collections.Generic;
    using Dortatro.Scope.Common.Library;
    using Dortatro.Scope.Business.Interfaces;

    public class ApplyComponentTestScopeSettings
    {
        /// <summary>
        /// Serves both as the CONTROLTYPE used when the key is absent and as the code that selects
        /// a graphing meter, so a missing CONTROLTYPE gives a graphing meter unless VIEW is "1".
        /// </summary>
        private const string CONTROLTYPEDEFAULT = "7";
        private const string VIEWDMM = "1";
        /// <summary>
        /// Used when VIEW is absent; it is not VIEWDMM, so a missing VIEW never gives a digital
        /// meter.
        /// </summary>
        private const string VIEWDEFAULT = "2";

        /// <summary>
        /// The three fields below are set by Apply. The private setters read them and fail if Apply
        /// has not run first.
        /// </summary>
        private IScopeBusinessSettingsCommands settingsCommands;
        private ScopeSettings settings;
        /// <summary>
        /// Created fresh on each Apply call; its dictionaries map the integer setting codes to
        /// sweeps, probes, couplings, scales and the other setting values.
        /// </summary>
        private ComponentTestScopeSettingsConverter converter;
        private ScopeHardwareType hardwareType;
        /// <summary>
        /// Unit that pressure and vacuum scales are converted into by SetTraceScale; defaults to
        /// psi and must be set before Apply to take effect.
        /// </summary>
        private TraceScale.Units userPressureVacuumUnit = TraceScale.Units.psi;

        /// <summary>
        /// Compares the raw values as exact strings. VIEW "1" gives DigitalMeter; any other VIEW
        /// gives GraphingMeter when CONTROLTYPE is "7" and LabScope otherwise. For example, VIEW
        /// "2" with CONTROLTYPE "3" gives LabScope, and an empty dictionary gives GraphingMeter.
        /// </summary>
        private ScopeType MapScopeType(SortedDictionary<string, string> meterSettingsList)
        {
            string controlType = meterSettingsList.ContainsKey("CONTROLTYPE") ? meterSettingsList["CONTROLTYPE"] : CONTROLTYPEDEFAULT;
            string view = meterSettingsList.ContainsKey("VIEW") ? meterSettingsList["VIEW"] : VIEWDEFAULT;

            if (view == VIEWDMM)
            {
                return ScopeType.ScopeType_DigitalMeter;
            }
            else
            {
                if (controlType == CONTROLTYPEDEFAULT)
                {
                    return ScopeType.ScopeType_GraphingMeter;
                }
                else
                {
                    return ScopeType.ScopeType_LabScope;
                }
            }
        }

        /// <summary>
        /// Scans the unsorted input rather than the sorted copy, so it sees the scale code even
        /// when the scale key sorts after the position or level being converted. Returns false when
        /// the key is absent or when any exception occurs.
        /// </summary>
        private bool RequiresMilliScaleConversion(Dictionary<string, string> meterSettingsList, string scaleKey, string originalTracePosition)
        {
            bool convertToMilli = false;

            try
            {
                // Keys are compared upper-cased and trimmed, so "trace1scale " matches
                // "TRACE1SCALE"; only the first matching key is checked.
                foreach (string key in meterSettingsList.Keys)
                {
                    if (key.ToUpper().Trim().Equals(scaleKey))
                    {
                        // Compare the key value against what we want to target.
                        string check = meterSettingsList[key].Trim();

                        // Scale codes in this list mark the trace's values as needing division by
                        // 1000; any other code leaves them unchanged.
                        if (check == "0" || check == "1" || check == "2" || check == "113" ||
                            check == "19" || check == "93" || check == "94" || check == "95" || check == "96" ||
                            check == "97" || check == "98" || check == "99")
                        {
                            convertToMilli = true;
                        }

                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            return convertToMilli;
        }

        /// <summary>
        /// Read by SetTraceScale for pressure and vacuum probes; other probe types ignore it.
        /// </summary>
        public TraceScale.Units UserPressureVacuumUnit
        {
            get { return userPressureVacuumUnit; }
            set { userPressureVacuumUnit = value; }
        }

        /// <summary>
        /// Returns the number of settings that could not be applied, so 0 means every recognised
        /// setting was applied. A null argument returns 1 before any command is sent, which a
        /// caller cannot tell apart from one failed setting.
        /// </summary>
        public int Apply(IScopeBusinessSettingsCommands cmds, Dictionary<string, string> meterSettingsList, ScopeHardwareType hardwareType)
        {
            if (cmds == null || meterSettingsList == null)
            {
                return 1;
            }

            settingsCommands = cmds;
            this.hardwareType = hardwareType;
            // The converter is built before SetScopeType so that every setter in the loop has its
            // lookup tables.
            converter = new ComponentTestScopeSettingsConverter();

            int errors = 0;

            // compare settings for 4 scopes (col by col), assign number to each setting
            // apply low to high
            SortedDictionary<string, string> sortedSettings = new SortedDictionary<string, string>(new SettingsComparer());

            // Keys are upper-cased here so the switch below can match them regardless of their
            // case in the input.
            foreach (KeyValuePair<string, string> item in meterSettingsList)
            {
                // Keys that the comparer weights at 99999 are dropped and never applied or counted
                // as errors.
                if (SettingsComparer.GetMeterSettingWeighting(item.Key) != 99999)
                {
                    // When two input keys differ only in case, or the comparer ranks them as
                    // equal, the first one enumerated is kept and the others are ignored.
                    if (!sortedSettings.ContainsKey(item.Key.ToUpper()))
                    {
                        sortedSettings.Add(item.Key.ToUpper(), item.Value);
                    }
                }
            }

            //Must always call SetScopeType(); otherwise, the settings are not initialized properly and subsequent calls to set settings are ignored.
            settingsCommands.SetScopeType(MapScopeType(sortedSettings));
			settings = settingsCommands.ScopeSettings;
            
            bool isMilliRequired;

            // Settings are applied in the comparer's order. Several cases read state left by
            // earlier ones: TRIGGERDELAY uses the current sweep, TRIGGERLEVEL uses trace 1's probe
            // and inversion, and TRACEnSCALE uses the trace's current probe.
            foreach (KeyValuePair<string, string> sortedSetting in sortedSettings)
            {
                isMilliRequired = false;

                string key = sortedSetting.Key.Trim().ToUpper();
                string value = sortedSetting.Value.Trim().ToUpper();

				// Re-reads ScopeSettings on every pass so each setting sees the object the
				// commands expose after the previous command.
				settings = settingsCommands.ScopeSettings;
                
                // An empty value after trimming counts as an error and skips the setting without
                // sending any command.
                if (key == null || value == null || key.Length == 0 || value.Length == 0)
                {
                    ++errors;
                    continue;
                }

                try
                {
                    // Jump table based on the known keys to enabled optimized comparison between similar strings.
                    switch (key)
                    {
                        // Already consumed by MapScopeType, so nothing more is sent for them. Keys
                        // that match no case fall through the switch with no command and no error.
                        case "CONTROLTYPE":
                        case "VIEW":
                            break;

                        // Enables traces 1 to channels and disables the rest. For example, "2"
                        // with four traces enables traces 1 and 2 and disables 3 and 4; "0" or a
                        // negative number disables every trace.
                        case "NUMBEROFCHANNELS":
                            {
                                int channels = int.Parse(value);

                                for (int i = 0; i < settings.Traces.Count; ++i)
                                {
                                    Trace trace = settings.Traces[new TraceId((i + 1))];

                                    if (i < channels)
                                    {
                                        settingsCommands.SetTraceEnabled(trace.Id, new TraceEnabled(true));
                                    }
                                    else
                                    {
                                        settingsCommands.SetTraceEnabled(trace.Id, new TraceEnabled(false));
                                    }
                                }
                                break;
                            }

                        // Digital and ignition scopes skip the sweep. Otherwise the code maps to a
                        // key into settings.Sweeps, and an unknown code throws and is counted as
                        // an error.
                        case "SWEEPRATE":
                            {
                                if (!(settings.ScopeType == ScopeType.ScopeType_DigitalMeter ||
                                      settings.ScopeType == ScopeType.ScopeType_IgnitionScope))
                                {
                                    settingsCommands.SetSweep(settings.Sweeps[converter.SweepDictionary[int.Parse(value)]]);
                                }
                                
                                break;
                            }

                        // The trigger cases run only on a lab scope type and only while no earlier
                        // trigger source is recorded; otherwise they are skipped without counting
                        // an error.
                        case "TRIGGERSOURCE":
                            {
                                if (!(settings.ScopeType == ScopeType.ScopeType_DigitalMeter ||
                                      settings.ScopeType == ScopeType.ScopeType_IgnitionScope ||
                                      settings.ScopeType == ScopeType.ScopeType_GraphingMeter ||
                                      HasTriggerSourceBeenChanged(settings)))
                                {
                                    SetTriggerSource(value);
                                }
                                
                                break;
                            }

                        // A delay outside 0 to the current sweep's seconds is dropped silently.
                        // For example, with a 0.5 s sweep, "0.7" sends nothing and adds no error.
                        case "TRIGGERDELAY":
                            {
                                if (!(settings.ScopeType == ScopeType.ScopeType_DigitalMeter ||
                                      settings.ScopeType == ScopeType.ScopeType_IgnitionScope ||
                                      settings.ScopeType == ScopeType.ScopeType_GraphingMeter ||
                                      HasTriggerSourceBeenChanged(settings)))
                                {
                                    double trigDelay = double.Parse(value);

                                    if (trigDelay >= 0 && trigDelay <= settings.Sweep.Seconds)
                                    {
                                        settingsCommands.SetTriggerDelay(new TriggerDelay(trigDelay));
                                    }
                                }
                                
                                break;
                            }

                        // The level is scaled by trace 1's scale code and flipped for an inverted
                        // ignition probe on trace 1. For example, "500" with a listed TRACE1SCALE
                        // code becomes 0.5, and -0.5 if trace 1 is an inverted ignition probe.
                        case "TRIGGERLEVEL":
                            {
                                if (!(settings.ScopeType == ScopeType.ScopeType_DigitalMeter ||
                                      settings.ScopeType == ScopeType.ScopeType_IgnitionScope ||
                                      settings.ScopeType == ScopeType.ScopeType_GraphingMeter ||
                                      HasTriggerSourceBeenChanged(settings)))
                                {
                                    double trigLevel = double.Parse(value);

                                    if (RequiresMilliScaleConversion(meterSettingsList, "TRACE1SCALE", value))
                                    {
                                        trigLevel = trigLevel / 1000;
                                    }

                                    // Reads trace 1's probe and inversion as they stand now, so
                                    // TRACE1PROBE and TRACE1INVERTED affect the level only if they
                                    // were applied earlier in the sorted order.
                                    if (TraceProbe.TraceProbeType.PROBE_IGNITION == settings.Traces[new TraceId(1)].Probe.Type && settings.Traces[new TraceId(1)].Inverted.Value)
                                    {
                                        trigLevel = -trigLevel;
                                    }

                                    settingsCommands.SetTriggerLevel(new TriggerLevel(trigLevel));
                                }
                                
                                break;
                            }

                        case "TRIGGERSLOPE":
                            {
                                if (!(settings.ScopeType == ScopeType.ScopeType_DigitalMeter ||
                                      settings.ScopeType == ScopeType.ScopeType_IgnitionScope ||
                                      settings.ScopeType == ScopeType.ScopeType_GraphingMeter ||
                                      HasTriggerSourceBeenChanged(settings)))
                                {
                                    // Slope and mode codes go through the converter dictionaries;
                                    // an unknown code throws KeyNotFoundException, which the catch
                                    // below counts as an error.
                                    settingsCommands.SetTriggerSlope(new TriggerSlope(converter.TriggerSlopeDictionary[int.Parse(value)]));
                                }
                                
                                break;
                            }

                        case "TRIGGERMODE":
                            {
                                if (!(settings.ScopeType == ScopeType.ScopeType_DigitalMeter ||
                                      settings.ScopeType == ScopeType.ScopeType_IgnitionScope ||
                                      settings.ScopeType == ScopeType.ScopeType_GraphingMeter ||
                                      HasTriggerSourceBeenChanged(settings)))
                                {
                                    settingsCommands.SetTriggerMode(new TriggerMode(converter.TriggerModeDictionary[int.Parse(value)]));
                                }
                                
                                break;
                            }

                        // Each trace case delegates to a setter that ignores trace numbers above
                        // settings.Traces.Count, so the cases for traces 3 and 4 do nothing on a
                        // two-trace scope.
                        case "TRACE1PROBE":
                            SetTraceProbe(1, value);
                            break;

                        case "TRACE1COUPLING":
                            SetTraceCoupling(1, value);
                            break;

                        case "TRACE1PEAKDETECT":
                            SetTracePeakDetect(1, value);
                            break;

                        case "TRACE1SCALE":
                            SetTraceScale(1, value);
                            break;

                        // The position is divided by 1000 when this trace's scale code is in the
                        // RequiresMilliScaleConversion list.
                        case "TRACE1POSITION":
                            isMilliRequired = RequiresMilliScaleConversion(meterSettingsList, "TRACE1SCALE", value);
                            
                            SetTracePosition(1, value, isMilliRequired);
                            break;

                        case "TRACE1FILTER":
                            SetTraceFilter(1, value);
                            break;

                        case "TRACE1THRESHOLDSLOPE":
                            SetTraceThresholdSlope(1, value);
                            break;

                        case "TRACE1THRESHOLDVALUE":
                            SetTraceThresholdLevel(1, value);
                            break;

                        case "TRACE1INVERTED":
                            SetTraceInverted(1, value);
                            break;

                        case "TRACE2PROBE":
                            SetTraceProbe(2, value);
                            break;

                        case "TRACE2COUPLING":
                            SetTraceCoupling(2, value);
                            break;

                        case "TRACE2PEAKDETECT":
                            SetTracePeakDetect(2, value);
                            break;

                        case "TRACE2SCALE":
                            SetTraceScale(2, value);
                            break;

                        case "TRACE2POSITION":
                            isMilliRequired = RequiresMilliScaleConversion(meterSettingsList, "TRACE2SCALE", value);
                            
                            SetTracePosition(2, value, isMilliRequired);
                            break;

                        case "TRACE2FILTER":
                            SetTraceFilter(2, value);
                            break;

                        case "TRACE2THRESHOLDSLOPE":
                            SetTraceThresholdSlope(2, value);
                            break;

                        case "TRACE2THRESHOLDVALUE":
                            SetTraceThresholdLevel(2, value);
                            break;

                        case "TRACE2INVERTED":
                            SetTraceInverted(2, value);
                            break;

                        case "TRACE3PROBE":
                            SetTraceProbe(3, value);
                            break;

                        case "TRACE3COUPLING":
                            SetTraceCoupling(3, value);
                            break;

                        case "TRACE3PEAKDETECT":
                            SetTracePeakDetect(3, value);
                            break;

                        case "TRACE3SCALE":
                            SetTraceScale(3, value);
                            break;

                        case "TRACE3POSITION":
                            isMilliRequired = RequiresMilliScaleConversion(meterSettingsList, "TRACE3SCALE", value);
                            
                            SetTracePosition(3, value, isMilliRequired);
                            break;

                        case "TRACE3FILTER":
                            SetTraceFilter(3, value);
                            break;

                        case "TRACE3THRESHOLDSLOPE":
                            SetTraceThresholdSlope(3, value);
                            break;

                        case "TRACE3THRESHOLDVALUE":
                            SetTraceThresholdLevel(3, value);
                            break;

                        case "TRACE4PROBE":
                            SetTraceProbe(4, value);
                            break;

                        case "TRACE4COUPLING":
                            SetTraceCoupling(4, value);
                            break;

                        case "TRACE4PEAKDETECT":
                            SetTracePeakDetect(4, value);
                            break;

                        case "TRACE4SCALE":
                            SetTraceScale(4, value);
                            break;

                        case "TRACE4POSITION":
                            isMilliRequired = RequiresMilliScaleConversion(meterSettingsList, "TRACE4SCALE", value);
                            
                            SetTracePosition(4, value, isMilliRequired);
                            break;

                        case "TRACE4FILTER":
                            SetTraceFilter(4, value);
                            break;

                        case "TRACE4THRESHOLDSLOPE":
                            SetTraceThresholdSlope(4, value);
                            break;

                        case "TRACE4THRESHOLDVALUE":
                            SetTraceThresholdLevel(4, value);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any parse failure, missing dictionary entry or command exception stops only
                    // this setting; the loop goes on with the next one.
                    Logging.Error("Error Message: ", ex);
                    ++errors;
                }
            }

            return errors;
        }

        /// <summary>
        /// Codes 0 to 3 pick the source of the trigger at that index, but only if that many
        /// triggers exist. Code 4 selects a cylinder source and code 5 the none trigger. Any other
        /// code, or an index past the end, sends nothing and is not counted as an error.
        /// </summary>
        private void SetTriggerSource(string value)
        {
            Int32 triggerSourceCode = Int32.Parse(value);

            switch (triggerSourceCode)
            {
                case 0:
                    if (settings.Triggers.Count > 0)
                    {
                        settingsCommands.SetTriggerSource(settings.Triggers[0].Source);
                    }
                    break;

                case 1:
                    if (settings.Triggers.Count > 1)
                    {
                        settingsCommands.SetTriggerSource(settings.Triggers[1].Source);
                    }
                    break;

                case 2:
                    if (settings.Triggers.Count > 2)
                    {
                        settingsCommands.SetTriggerSource(settings.Triggers[2].Source);
                    }
                    break;

                case 3:
                    if (settings.Triggers.Count > 3)
                    {
                        settingsCommands.SetTriggerSource(settings.Triggers[3].Source);
                    }
                    break;

                case 4:
                    settingsCommands.SetTriggerSource(new TriggerSource(TriggerSource.SourceType.Cylinder));
                    break;

                case 5:
                    settingsCommands.SetTriggerSource(settings.Triggers.NoneTrigger.Source);
                    break;
            }
        }

        /// <summary>
        /// The code maps to a probe type, and that type indexes settings.Probes; an unknown code
        /// throws and Apply counts it as an error.
        /// </summary>
        private void SetTraceProbe(int traceId, string value)
        {
            if (traceId > 0 && traceId <= settings.Traces.Count)
            {
                Trace trace = settings.Traces[new TraceId(traceId)];

                TraceProbe.TraceProbeType traceProbeType = converter.ProbeDictionary[int.Parse(value)];

                settingsCommands.SetTraceProbe(trace.Id, settings.Probes[traceProbeType]);
            }
        }

        private void SetTraceCoupling(int traceId, string value)
        {
            if (traceId > 0 && traceId <= settings.Traces.Count)
            {
                Trace trace = settings.Traces[new TraceId(traceId)];

                settingsCommands.SetTraceCoupling(trace.Id, new TraceCoupling(converter.CouplingDictionary[int.Parse(value)]));
            }
        }

        private void SetTracePeakDetect(int traceId, string value)
        {
            if (traceId > 0 && traceId <= settings.Traces.Count)
            {
                Trace trace = settings.Traces[new TraceId(traceId)];

                settingsCommands.SetTracePeakDetect(trace.Id, new TracePeakDetect(converter.PeakDetectDictionary[int.Parse(value)]));
            }
        }

        private void SetTraceFilter(int traceId, string value)
        {
            if (traceId > 0 && traceId <= settings.Traces.Count)
            {
                Trace trace = settings.Traces[new TraceId(traceId)];

                settingsCommands.SetTraceFilter(trace.Id, new TraceFilter(converter.FilterDictionary[int.Parse(value)]));
            }
        }

        /// <summary>
        /// Code 0 gives a positive slope and every other integer gives a negative slope, so "1" and
        /// "7" both give negative.
        /// </summary>
        private void SetTraceThresholdSlope(int traceId, string slope)
        {
            if (traceId > 0 && traceId <= settings.Traces.Count)
            {
                ThresholdSlope th = new ThresholdSlope();
                th.Slope = (int.Parse(slope) == 0) ? ThresholdSlope.ThresholdSlopeType.Positive : ThresholdSlope.ThresholdSlopeType.Negative;

                Trace trace = settings.Traces[new TraceId(traceId)];

                settingsCommands.SetTraceThresholdSlope(trace.Id, th);
            }
        }

        /// <summary>
        /// The value is parsed as a float and sent unchanged, with none of the thousandths scaling
        /// used for positions.
        /// </summary>
        private void SetTraceThresholdLevel(int traceId, string value)
        {
            if (traceId > 0 && traceId <= settings.Traces.Count)
            {
                ThresholdValue v = new ThresholdValue();
                v.Value = float.Parse(value);

                Trace trace = settings.Traces[new TraceId(traceId)];

                settingsCommands.SetTraceThresholdLevel(trace.Id, v);
            }
        }

        /// <summary>
        /// On a digital meter, code 134 turns on auto-scaling instead of a fixed scale. Any other
        /// code maps to a number through ScaleDictionary, and that number is the key into the
        /// trace's current probe scales.
        /// </summary>
        private void SetTraceScale(int traceId, string settingValue)
        {
            if (traceId > 0 && traceId <= settings.Traces.Count)
            {
                int value = int.Parse(settingValue);

                Trace trace = settings.Traces[new TraceId(traceId)];

                if (value == 134 && settings.ScopeType == ScopeType.ScopeType_DigitalMeter)
                {
                    settingsCommands.SetTraceAutoScale(trace.Id);
                }
                else
                {
                    double mapValue = converter.ScaleDictionary[value];

                    // On the OBDELIA_M2 hardware, a mapped scale of 400 is replaced by 500 before the
                    // probe lookup.
                    if (settings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_OBDELIA_M2)
                    {
                        if (mapValue == 400)
                        {
                            mapValue = 500;
                        }
                    }

                    // Pressure and vacuum probes have their mapped value converted into
                    // UserPressureVacuumUnit, and the matching unit is sent to the scope, so the
                    // scale key and the displayed units agree. Other probe types keep the mapped
                    // value.
                    switch (trace.Probe.Type)
                    {
                        case TraceProbe.TraceProbeType.PROBE_PRESSURE_100:
                            mapValue = converter.ConvertScaleValueToUserUnits(ProbeType.Pressure_100, value, mapValue, UserPressureVacuumUnit);

                            settingsCommands.SetPressureUnits(ConvertToPressureUnits(UserPressureVacuumUnit));

                            break;

                        case TraceProbe.TraceProbeType.PROBE_PRESSURE_500:
                            mapValue = converter.ConvertScaleValueToUserUnits(ProbeType.Pressure_500, value, mapValue, UserPressureVacuumUnit);

                            settingsCommands.SetPressureUnits(ConvertToPressureUnits(UserPressureVacuumUnit));

                            break;

                        case TraceProbe.TraceProbeType.PROBE_PRESSURE_5000:
                            mapValue = converter.ConvertScaleValueToUserUnits(ProbeType.Pressure_5000, value, mapValue, UserPressureVacuumUnit);

                            settingsCommands.SetPressureUnits(ConvertToPressureUnits(UserPressureVacuumUnit));

                            break;

                        case TraceProbe.TraceProbeType.PROBE_VACUUM_100:
                            mapValue = converter.ConvertScaleValueToUserUnits(ProbeType.Vacuum_100, value, mapValue, UserPressureVacuumUnit);

                            settingsCommands.SetVacuumUnits(ConvertToVacuumUnits(UserPressureVacuumUnit));

                            break;
                    }

                    // The lookup is by exact double value; a mapped value that is not among the
                    // probe's scales throws, and Apply counts it as an error.
                    settingsCommands.SetTraceScale(trace.Id, trace.Probe.Scales[mapValue]);
                }
            }
        }

        private void SetTraceInverted(int traceId, string settingValue)
        {
            if (traceId > 0 && traceId <= settings.Traces.Count)
            {
                // Zero gives false and any other integer gives true.
                bool val = (((int.Parse(settingValue) == 0) ? 0 : 1) != 0);

                Trace trace = settings.Traces[new TraceId(traceId)];

                settingsCommands.SetTraceInverted(trace.Id, new TraceInverted(val));
            }
        }

        /// <summary>
        /// Maps bar, kg/cm², kPa and psi to the matching pressure unit; any other unit, such as
        /// inHg or mmHg, falls back to psi.
        /// </summary>
        private PressureUnits ConvertToPressureUnits(TraceScale.Units generic)
        {
            PressureUnits converted = PressureUnits.psi;

            switch (generic)
            {
                case TraceScale.Units.bar:
                    converted = PressureUnits.bar;
                    break;

                case TraceScale.Units.kgcm2:
                    converted = PressureUnits.kgcm2;
                    break;

                case TraceScale.Units.kPa:
                    converted = PressureUnits.kPa;
                    break;

                case TraceScale.Units.psi:
                default:
                    converted = PressureUnits.psi;
                    break;
            }

            return converted;
        }

        /// <summary>
        /// Maps inHg, kPa and mmHg to the matching vacuum unit; any other unit, such as psi or bar,
        /// falls back to mmHg.
        /// </summary>
        private VacuumUnits ConvertToVacuumUnits(TraceScale.Units generic)
        {
            VacuumUnits converted = VacuumUnits.mmHg;

            switch (generic)
            {
                case TraceScale.Units.inHg:
                    converted = VacuumUnits.inHg;
                    break;

                case TraceScale.Units.kPa:
                    converted = VacuumUnits.kPa;
                    break;

                case TraceScale.Units.mmHg:
                default:
                    converted = VacuumUnits.mmHg;
                    break;
            }

            return converted;
        }

        /// <summary>
        /// For example, "250" with convertToMilliVolts set is sent as 0.25; without it, as 250.
        /// </summary>
        private void SetTracePosition(int traceId, string value, bool convertToMilliVolts)
        {
            if (traceId > 0 && traceId <= settings.Traces.Count)
            {
                double val = double.Parse(value);

                if (convertToMilliVolts)
                {
                    val = val / 1000;
                }

                Trace trace = settings.Traces[new TraceId(traceId)];

                settingsCommands.SetTracePosition(trace.Id, new TracePosition(val));
            }
        }

        /// <summary>
        /// Returns true once the trigger collection records a previous source. Apply then skips
        /// every trigger setting, so settings from this dictionary never replace a source that was
        /// already changed.
        /// </summary>
        protected bool HasTriggerSourceBeenChanged(ScopeSettings scopeSettings)
        {
            bool retVal = false;

            if (scopeSettings.Triggers.PreviousTriggerSource != null)
            {
                retVal = true;
            }

            return retVal;
        }
    }
}
