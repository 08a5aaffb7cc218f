namespace Dortatro.Scope.Hardware.Dortatro
{
    /// <summary>
    /// Codes and sizes shared by the host driver and the scope firmware.
    /// </summary>
    internal static class CalTable
    {
        /// <summary>
        /// Results that EzScopeApi.Command returns in place of a DSP done flag; they lie outside
        /// the LabScopeApi.Done_Flag values.
        /// </summary>
        internal enum CmdResult : ushort
        {
            /// <summary>The command got no reply in time.</summary>
            Timeout = 0xFFFE,
            /// <summary>The DSP sub-system is powered off.</summary>
            SubSystemOff = 0xFFFF
        }

        /// <summary>
        /// Sizes of the data blocks the firmware sends.
        /// </summary>
        internal enum EmbeddedParameters
        {
            /// <summary>Words in one DSP interrupt packet (LabScopeApi.Waveform_Captured reads 12).</summary>
            N_Interrupt_Parameters = 12
        }
    }
}
