/*
 * Builds 16-bit control words by OR-ing enum bit patterns into one ushort. Scope words put the
 * channel in bits 8–9, the scale stage bits in the low byte and the coupling in bit 1. Meter words
 * put a command code of 0x04, 0x05 or 0x06 in the high byte and the enum value in the low bits.
 * The methods keep no state, so they can be called in any order and each result stands alone.
 */
namespace Dortatro.Scope.Hardware.Dortatro
{
    public class Cpld
    {
        #region Fields

        /// <summary>
        /// These are the scale stage bits in the low byte, and the ScopeScale members combine them.
        /// None of those combinations uses 0x0002, which leaves that bit free for the coupling.
        /// </summary>
        const ushort m_cpldStage2_166 = 0x0080;// 0b_1000_0000;
        const ushort m_cpldStage2_1 = 0x0040;	// 0b_0100_0000;
        const ushort m_cpldStage_1 = 0x0020;	// 0b_0010_0000;
        const ushort m_cpldStage3_1 = 0x0010;	// 0b_0001_0000;
        const ushort m_cpldStage3_2 = 0x0008;	// 0b_0000_1000;
        const ushort m_cpldStage3_6 = 0x0004;	// 0b_0000_0100;
        const ushort m_acCouple = 0x0002;	    // 0b_0000_0010;
        const ushort m_cpldDiv100 = 0x0001;	    // 0b_0000_0001;

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// The three fields occupy separate bits, so none overwrites another. For example, Blue
        /// (0x0200), Volts5 (0x0040|0x0010 = 0x0050) and Ac (0x0002) give 0x0252.
        /// </summary>
        public ushort Set(ScopeChannel channel, ScopeScale scale, ScopeCoupling coupling)
        {
            return ((ushort)((ushort)channel | (ushort)scale | (ushort)coupling));
        }

        /// <summary>
        /// High byte 0x04 carries the lead setting in bits 0–1, so ConnectDiodeOn (0x0003) gives
        /// 0x0403.
        /// </summary>
        public ushort Set(DmmLeads dmmLeads)
        {
            return ((ushort)(0x0400 | (ushort)dmmLeads));
        }

        public ushort Set(DmmMode dmmMode)
        {
            // High byte 0x05 carries the mode in bits 0–1, so Diode gives 0x0502.
            return ((ushort)(0x0500 | (ushort)dmmMode));
        }

        public ushort Set(DmmPower dmmPower)
        {
            // High byte 0x06 with only bit 2 varying, which gives 0x0600 for Off and 0x0604 for
            // On.
            return ((ushort)(0x0600 | (ushort)dmmPower));
        }

        public ushort Set(DspOhmsScaleM4 dspOhmsScale)
        {
            ushort result;

            // This shares the 0x05 high byte with the mode word. Zero (Volts/OhmsNone) adds 0x0001
            // and gives 0x0501, while any range adds 0x0002, so Ohms1k (0x0008) gives 0x050A.
            if (dspOhmsScale == 0)
            {
                // Copy off Channel 4 instead of passing through Channel 4
                result = (ushort)(0x0500 | (ushort)dspOhmsScale | m_cpldDiv100);
            }
            else
            {
                result = (ushort)(0x0500 | (ushort)dspOhmsScale | m_acCouple);
            }

            return (result);
        }

        public ushort Set(DspOhmsScaleM5 dspOhmsScale)
        {
            ushort result;

            // Uses the same encoding as the M4 overload with the M5 ranges, so Ohms4k (0x0010)
            // gives 0x0512.
            if (dspOhmsScale == 0)
            {
                // Copy off Channel 4 instead of passing through Channel 4
                result = (ushort)(0x0500 | (ushort)dspOhmsScale | m_cpldDiv100);
            }
            else
            {
                result = (ushort)(0x0500 | (ushort)dspOhmsScale | m_acCouple);
            }

            return (result);
        }

        #endregion

        #endregion

        #region Nested Types

        /// <summary>
        /// Values sit in bits 8–9 so they can be ORed above the low-byte scale bits without
        /// overlap.
        /// </summary>
        public enum ScopeChannel : ushort
        {
            Yellow = 0x0000,
            Green = 0x0100,
            Blue = 0x0200,
            Red = 0x0300
        }

        public enum DmmLeads : ushort
        {
            DisconnectDiodeOff = 0x0000,
            ConnectDiodeOff = 0x0001,
            DisconnectDiodeOn = 0x0002,
            ConnectDiodeOn = 0x0003
        }

        public enum DmmMode : ushort
        {
            Volts = 0x0000,
            OhmsNone = Volts,
            Ohms = 0x0001,
            Diode = 0x0002
        }

        public enum DmmPower : ushort
        {
            Off = 0x0000,
            On = 0x0004
        }

        public enum DmmScale : ushort
        {
            Ohms400 = 0x0000,
            Ohms4K = 0x0001,
            Ohms40K = 0x0002,
            Ohms400K = 0x0003,
            Ohms4M = 0x0004
        }

        /// <summary>
        /// Scale filter for M4 and M5 single channel and 2 meg channel
        /// </summary>
        public enum ScopeScale : ushort
        {
            /// <summary>
            /// Each scale is a fixed set of stage bits. For example, Volts5 is 0x0040|0x0010 =
            /// 0x0050 and Volts400 is 0x0080|0x0020|0x0010|0x0008|0x0001 = 0x00B9.
            /// </summary>
            Volts1 = (m_cpldStage2_166 | m_cpldStage3_2),
            Volts2 = (m_cpldStage2_166 | m_cpldStage2_1 | m_cpldStage3_2),
            Volts5 = (m_cpldStage2_1 | m_cpldStage3_1),
            Volts10 = (m_cpldStage2_166 | m_cpldStage_1 | m_cpldStage3_1),
            Volts20 = (m_cpldStage2_166 | m_cpldStage2_1 | m_cpldStage_1 | m_cpldStage3_1),
            Volts50 = (m_cpldStage2_1 | m_cpldStage3_1 | m_cpldDiv100),
            Volts100 = (m_cpldStage2_166 | m_cpldStage_1 | m_cpldStage3_1 | m_cpldDiv100),
            Volts200 = (m_cpldStage2_166 | m_cpldStage2_1 | m_cpldStage_1 | m_cpldStage3_1 | m_cpldDiv100),
            Volts400 = (m_cpldStage2_166 | m_cpldStage_1 | m_cpldStage3_1 | m_cpldStage3_2 | m_cpldDiv100),

            /// <summary>
            /// In order to set the channel 4 scale to zero, as mentioned in the spec 
            /// document, we sweep DC/10 since the user selected Channel 4 as zero 
            /// which we map in the driver as Green.
            /// </summary>
            Channel4_Redirect = (m_cpldStage3_1 | m_cpldStage3_2 | m_cpldStage3_6),

            /// <summary>
            /// These four share values with Volts20 (0x00F0) and Volts2 (0x00C8). C# allows
            /// duplicate enum values, and formatting such a value may print either name.
            /// </summary>
            M4_Channel4_Ohms_Scale = (m_cpldStage2_166 | m_cpldStage2_1 | m_cpldStage_1 | m_cpldStage3_1),
            M4_Channel4_50_Ohms_Scale = (m_cpldStage2_166 | m_cpldStage2_1 | m_cpldStage3_2),
            M5_Channel4_Ohms_Scale = (m_cpldStage2_166 | m_cpldStage2_1 | m_cpldStage_1 | m_cpldStage3_1),
            M5_Channel4_40_Ohms_Scale = (m_cpldStage2_166 | m_cpldStage2_1 | m_cpldStage3_2)
        }

        /// <summary>
        /// Scale filter for M4 DSP stage for the Resistance channel 4 single input
        /// </summary>
        public enum DspOhmsScaleM4 : ushort
        {
            /// <summary>
            /// Range bits start at 0x0004, which leaves bits 0–1 free for the 0x0001 or 0x0002 that
            /// Set adds.
            /// </summary>
            Volts = 0x0000,
            OhmsNone = Volts,
            Ohms50 = 0x0004,
            Ohms1k = 0x0008,
            Ohms10k = 0x0010,
            Ohms100k = 0x0020,
            Ohms1M = 0x0040,
            Ohms10M = 0x0080
        }

        /// <summary>
        /// Scale filter for M5 DSP stage for the Different scale Resistance channel 5 input
        /// </summary>
        public enum DspOhmsScaleM5 : ushort
        {
            Volts = 0x0000,
            OhmsNone = Volts,
            Ohms40 = 0x0004,
            Ohms400 = 0x0008,
            Ohms4k = 0x0010,
            Ohms40k = 0x0020,
            Ohms400k = 0x0040,
            Ohms4M = 0x0080
        }

        /// <summary>
        /// Ac equals the 0x0002 bit used as m_acCouple, so the scope word and the ohms word mark it
        /// in the same bit.
        /// </summary>
        public enum ScopeCoupling : ushort
        {
            Ac = 0x0002,
            Dc = 0x0000
        }

        #endregion
    }
}
