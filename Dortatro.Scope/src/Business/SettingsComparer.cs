/*
 * Orders setting names by a fixed priority: control type, view and channel count come first, then
 * the settings of each trace from 1 to 4, and the sweep rate and trigger settings come last.
 * Compare maps both names to integer weights through GetMeterSettingWeighting and compares only
 * those weights. As a result, names match regardless of case, and any unknown name sorts after
 * every known one.
 */
using System;
using System.Collections.Generic;

using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    /// <summary>
    /// Implements IComparer&lt;string&gt;, so it can be passed to List.Sort or to the constructor
    /// of a sorted collection keyed by setting name.
    /// </summary>
    class SettingsComparer: IComparer<string>
    {
        /// <summary>
        /// Upper-case setting names. GetMeterSettingWeighting upper-cases its input before
        /// matching, so these spellings are the keys the switch compares against.
        /// </summary>
        internal const string CONTROLTYPE = "CONTROLTYPE";
        internal const string VIEW = "VIEW";
        internal const string NUMBEROFCHANNELS = "NUMBEROFCHANNELS";
        internal const string SWEEPRATE = "SWEEPRATE";
        internal const string TRIGGERSOURCE = "TRIGGERSOURCE";
        internal const string TRIGGERDELAY = "TRIGGERDELAY";
        internal const string TRIGGERLEVEL = "TRIGGERLEVEL";
        internal const string TRIGGERSLOPE = "TRIGGERSLOPE";
        internal const string TRIGGERMODE = "TRIGGERMODE";
        internal const string TRACE1PROBE = "TRACE1PROBE";
        internal const string TRACE1COUPLING = "TRACE1COUPLING";
        internal const string TRACE1SCALE = "TRACE1SCALE";
        internal const string TRACE1PEAKDETECT = "TRACE1PEAKDETECT";
        internal const string TRACE1POSITION = "TRACE1POSITION";
        internal const string TRACE1INVERTED = "TRACE1INVERTED";
        internal const string TRACE1FILTER = "TRACE1FILTER";
        internal const string TRACE1THRESHOLDSLOPE = "TRACE1THRESHOLDSLOPE";
        internal const string TRACE1THRESHOLDVALUE = "TRACE1THRESHOLDVALUE";
        internal const string TRACE2PROBE = "TRACE2PROBE";
        internal const string TRACE2COUPLING = "TRACE2COUPLING";
        internal const string TRACE2SCALE = "TRACE2SCALE";
        internal const string TRACE2PEAKDETECT = "TRACE2PEAKDETECT";
        internal const string TRACE2POSITION = "TRACE2POSITION";
        internal const string TRACE2INVERTED = "TRACE2INVERTED";
        internal const string TRACE2FILTER = "TRACE2FILTER";
        internal const string TRACE2THRESHOLDSLOPE = "TRACE2THRESHOLDSLOPE";
        internal const string TRACE2THRESHOLDVALUE = "TRACE2THRESHOLDVALUE";
        /// <summary>
        /// Traces 3 and 4 define no INVERTED setting, so their weight blocks hold eight entries,
        /// against nine for traces 1 and 2.
        /// </summary>
        internal const string TRACE3PROBE = "TRACE3PROBE";
        internal const string TRACE3COUPLING = "TRACE3COUPLING";
        internal const string TRACE3SCALE = "TRACE3SCALE";
        internal const string TRACE3PEAKDETECT = "TRACE3PEAKDETECT";
        internal const string TRACE3POSITION = "TRACE3POSITION";
        internal const string TRACE3FILTER = "TRACE3FILTER";
        internal const string TRACE3THRESHOLDSLOPE = "TRACE3THRESHOLDSLOPE";
        internal const string TRACE3THRESHOLDVALUE = "TRACE3THRESHOLDVALUE";
        internal const string TRACE4PROBE = "TRACE4PROBE";
        internal const string TRACE4COUPLING = "TRACE4COUPLING";
        internal const string TRACE4SCALE = "TRACE4SCALE";
        internal const string TRACE4PEAKDETECT = "TRACE4PEAKDETECT";
        internal const string TRACE4POSITION = "TRACE4POSITION";
        internal const string TRACE4FILTER = "TRACE4FILTER";
        internal const string TRACE4THRESHOLDSLOPE = "TRACE4THRESHOLDSLOPE";
        internal const string TRACE4THRESHOLDVALUE = "TRACE4THRESHOLDVALUE";

        /// <summary>
        /// Weight for any name that is not listed. It is larger than every listed weight (0 to 42),
        /// so unknown names sort last.
        /// </summary>
        internal const int UNRECOGNIZEDSETTING = 99999;

        #region ISettingsComparer Members

        /// <summary>
        /// Returns -1, 0 or 1 from the weights alone: "view" against "TRACE1PROBE" compares 1 with
        /// 3 and gives -1. Names that differ only in case, or two different unknown names, weigh
        /// the same and compare equal, so a collection keyed with this comparer treats them as the
        /// same key.
        /// </summary>
        public int Compare(string settingName1, string settingName2)
        {
            int settingName1Weight = GetMeterSettingWeighting(settingName1);
            int settingName2Weight = GetMeterSettingWeighting(settingName2);
            int retVal;

            if (settingName1Weight == settingName2Weight)
            {
                retVal = 0;
            }
            else if (settingName1Weight < settingName2Weight)
            {
                retVal = -1;
            }
            else
            {
                retVal = 1;
            }

            return retVal;
        }

        /// <summary>
        /// Maps a name to its priority. The name must not be null, because it is upper-cased before
        /// the switch.
        /// </summary>
        internal static int GetMeterSettingWeighting(string settingName)
        {
            switch (settingName.ToUpper())
            {
                // Global layout settings come first, with weights 0 to 2.
                case CONTROLTYPE:
                    return 0;

                case VIEW:
                    return 1;

                case NUMBEROFCHANNELS:
                    return 2;

                // Each trace's weights run in the order probe, scale, coupling, peak detect,
                // filter, position, inverted, threshold value, threshold slope, which differs from
                // the order in which the constants are declared.
                case TRACE1PROBE:
                    return 3;

                case TRACE1SCALE:
                    return 4;

                case TRACE1COUPLING:
                    return 5;

                case TRACE1PEAKDETECT:
                    return 6;

                case TRACE1FILTER:
                    return 7;

                case TRACE1POSITION:
                    return 8;

                case TRACE1INVERTED:
                    return 9;

                case TRACE1THRESHOLDVALUE:
                    return 10;

                case TRACE1THRESHOLDSLOPE:
                    return 11;

                // Trace 2 starts at 12, one past the last weight of trace 1.
                case TRACE2PROBE:
                    return 12;

                case TRACE2SCALE:
                    return 13;

                case TRACE2COUPLING:
                    return 14;

                case TRACE2PEAKDETECT:
                    return 15;

                case TRACE2FILTER:
                    return 16;

                case TRACE2POSITION:
                    return 17;

                case TRACE2INVERTED:
                    return 18;

                case TRACE2THRESHOLDVALUE:
                    return 19;

                case TRACE2THRESHOLDSLOPE:
                    return 20;

                // With no inverted case, trace 3 occupies 21 to 28.
                case TRACE3PROBE:
                    return 21;

                case TRACE3SCALE:
                    return 22;

                case TRACE3COUPLING:
                    return 23;

                case TRACE3PEAKDETECT:
                    return 24;

                case TRACE3FILTER:
                    return 25;

                case TRACE3POSITION:
                    return 26;

                case TRACE3THRESHOLDVALUE:
                    return 27;

                case TRACE3THRESHOLDSLOPE:
                    return 28;

                // Trace 4 occupies 29 to 36.
                case TRACE4PROBE:
                    return 29;

                case TRACE4SCALE:
                    return 30;

                case TRACE4COUPLING:
                    return 31;

                case TRACE4PEAKDETECT:
                    return 32;

                case TRACE4FILTER:
                    return 33;

                case TRACE4POSITION:
                    return 34;

                case TRACE4THRESHOLDVALUE:
                    return 35;

                case TRACE4THRESHOLDSLOPE:
                    return 36;

                // Sweep and trigger settings weigh 37 to 42, after every trace setting; for
                // example, TRIGGERMODE sorts after TRACE4THRESHOLDSLOPE.
                case SWEEPRATE:
                    return 37;

                case TRIGGERSOURCE:
                    return 38;

                case TRIGGERDELAY:
                    return 39;

                case TRIGGERLEVEL:
                    return 40;

                case TRIGGERSLOPE:
                    return 41;

                case TRIGGERMODE:
                    return 42;

                // All unrecognized names share this single weight, which is why Compare cannot
                // tell them apart.
                default:
                    return UNRECOGNIZEDSETTING;
            }

        }
        #endregion

    }
}
