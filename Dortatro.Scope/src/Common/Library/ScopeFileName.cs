using System;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Names the file a factory preset keeps its last settings in, e.g. "M4_LabScope_TEST_LEAD_VOLTS"
    /// or "LSPI_IgnitionScope_IGNITION_Parade". The name is built from enum names only, so it does
    /// not depend on the language; the sweep counts only as an ignition display mode, so a preset
    /// finds its file again whatever time base was in use when it was saved.
    /// </summary>
    public static class ScopeFileName
    {
        private const string DefaultSuffix = "_Default";

        /// <summary>
        /// The file base name (without extension). useDefaultFilename marks the multi-channel
        /// presets, which share probe and sweep with a single-trace preset; their name ends in
        /// "_Default". Returns null when there is no sweep.
        /// </summary>
        public static string DetermineFileName(bool useDefaultFilename, ScopeHardwareType hardwareType, ScopeType scopeType, TraceProbe.TraceProbeType probeType, Sweep sweep)
        {
            if (sweep == null)
            {
                return null;
            }
            string name = hardwareType.ToString().Replace("ScopeHardwareType_", "") + "_" + scopeType.ToString().Replace("ScopeType_", "")
                + "_" + probeType.ToString().Replace("PROBE_", "");
            if (scopeType == ScopeType.ScopeType_IgnitionScope)
            {
                name += "_" + (sweep.IsIgnitionSweep() ? sweep.Type.ToString().Split('_')[1] : sweep.Type.ToString());
            }
            return useDefaultFilename ? name + DefaultSuffix : name;
        }

        /// <summary>
        /// True for a name DetermineFileName made for a multi-channel preset.
        /// </summary>
        public static bool IsFilenameDefault(string fileName)
        {
            return fileName != null && fileName.EndsWith(DefaultSuffix, StringComparison.Ordinal);
        }
    }
}
