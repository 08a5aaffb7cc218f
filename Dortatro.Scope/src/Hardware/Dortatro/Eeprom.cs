/*
 * Decodes the calibration block that the scope keeps in its 4096-byte EEPROM. A caller loads the
 * raw block into EePromData. It must be exactly CalDataNumberOfBytes (526) long and start at
 * EEPROM address CalDataAddress (3568), and every accessor checks that length and throws
 * otherwise. The private position constants lay the block out field by field: each offset is the
 * previous offset plus the previous field's size. The accessors read 16-bit values at those
 * offsets, low byte first. GetEEpromStrings must run before EepromStrings is read, because nothing
 * else fills that struct.
 */
using System;
using System.Text;

namespace Dortatro.Scope.Hardware.Dortatro
{
    public class Eeprom
    {
        #region Public Definitions

        //
        //  Supported list of channels
        //
        public enum channel : int
        {
            /// <summary>
            /// The channel value is an index into the scope calibration table, so Red (3) makes
            /// m_max_channels 4. Adding or renumbering a member shifts every offset that comes
            /// after that table.
            /// </summary>
            Yellow  = 0, 
            Green   = 1, 
            Blue    = 2, 
            Red     = 3,
        }
        //
        //  Supported list of external channels scales on 1:1 oscillograms
        //
        public enum channel_scale : int
        {
        /// <summary>
        /// The scale value indexes each channel's table of 4-byte entries. _400V (8) makes
        /// m_max_chan_hw_scales 9, so each channel takes 36 bytes.
        /// </summary>
        _1V   = 0,
        _2V   = 1,
        _5V   = 2,
        _10V  = 3,
        _20V  = 4,
        _50V  = 5,
        _100V = 6,
        _200V = 7,
        _400V = 8,
        }

        //
        //  Supported list of DSP OHMS scales
        //
        public enum dsp_ohm_scale : int
        {
            // Default Ohms scales
            _50_Ohms   = 0,
            _1k_Ohms   = 1,
            _10k_Ohms  = 2,
            _100k_Ohms = 3,
            _1M_Ohms   = 4,
            _10M_Ohms  = 5,

            /// <summary>
            /// These names reuse the values 0 to 5, so each one reads the same calibration slot as
            /// the default scale with the same value; _40_Ohms and _50_Ohms both select the entry
            /// at offset 422.
            /// </summary>
            _40_Ohms   = 0,
            _400_Ohms  = 1,
            _4k_Ohms   = 2,
            _40k_Ohms  = 3,
            _400k_Ohms = 4,
            _4M_Ohms   = 5,
        };

        #endregion
        #region Public Data Structures

        /// <summary>
        /// Holds the identification fields as text, filled by GetEEpromStrings; the revision and
        /// calibration count are kept as decimal strings.
        /// </summary>
        public struct EEstrings// unique values describing the hardware, and their associated data
        {
            public string m_eepromVer;//nEEPromRevison
            public string m_serialNumber;//szSeralNumber
            public string m_manfDate;//szdateManufact
            public string m_manfLocation;//szManufLocation
            public string m_pcbAssy;//szPCBAssbyNumber
            public string m_pcbRev;//szPCBRevision
            public string m_numberOfCals;//nNumberOfCalibrations
            public string m_calDate;//szLastCalDate
            public string m_calLocation;//szCalibrationLocation
        };
        private EEstrings m_eepromStrings = default(EEstrings);
        /// <summary>
        /// Because EEstrings is a struct, this property hands out a copy. A copy taken before
        /// GetEEpromStrings runs, or kept across later calls, does not change.
        /// </summary>
        public EEstrings EepromStrings
        {
            get 
            {
                return m_eepromStrings;
            }   
        }

        #endregion
        #region Public Constants

        //
        //  Constants that are specific to hardware.
        //
        private const ushort m_enumerationAddress = 0;
        /// <summary>
        /// The EEPROM regions run in ascending address order: enumeration at 0, reserved from 8,
        /// system information at 3504, calibration data at 3568, and the one-byte allocation scheme
        /// at 4095, the last of the 4096 bytes.
        /// </summary>
        private const int m_enumerationNumberOfBytes = 8;
        private const ushort m_reservedAddress = 8;
        private const int m_reservedNumberOfBytes = 3495;
        private const ushort m_tripoliSystemInformationAddress = 3504;
        private const int m_tripoliSystemInformationNumberOfBytes = 64;
        /// <summary>
        /// The calibration block covers addresses 3568 through 4093. A single EzScopeApi.EepromRead
        /// moves at most 256 bytes, so reading this 526-byte block takes more than one request.
        /// </summary>
        private const ushort m_calDataAddress = 3568;
        private const int m_calDataNumberOfBytes = 526;
        private const ushort m_allocationSchemeAddress = 4095;
        private const int m_allocationSchemeNumberOfBytesAllocated = 1;
        private const int m_eepromNumberOfBytes = 4096;

        //  
        //  Define the size of the calibration storage arrays.
        //
        private const int m_max_channels = (int)channel.Red + 1;
        /// <summary>
        /// These counts multiply the per-entry sizes when positions are derived, so changing one
        /// moves every field that follows it in the block.
        /// </summary>
        private const int m_max_mm_dcvolts_scales = 5;
        private const int m_max_mm_acvolts_scales = 5;
        private const int m_max_mm_ohms_scales = 5;
        private const int m_max_chan_hw_scales = (int)channel_scale._400V + 1;
        private const int m_max_stretch_channels = 2;
        private const int m_max_dsp_ohms_scales = 6;

        //
        //  Define the size of the cal-related string-based data. 
        //  This constants also play a direct part when extracting information from EEPROM.
        //
        private const int m_serno_Length = 20;
        private const int m_mandate_Length = 10;
        private const int m_manloc_Length = 20;
        private const int m_pcbAssy_Length = 20;
        /// <summary>
        /// The PCB revision holds only 2 characters, so a full revision has no zero terminator and
        /// GetEepromString stops at the field length instead.
        /// </summary>
        private const int m_pcbRev_Length = 2;
        private const int m_calDate_Length = 10;
        private const int m_calLoc_Length = 20;

        //
        //  Scope specific settings
        //
        private const int m_max_adc_counts = 4095;
        /// <summary>
        /// With the 4095 maximum this gives a 12-bit ADC range with 2047 as the zero reading. The
        /// saturation limits, 48 and 4048, sit just inside each end of that range.
        /// </summary>
        private const int m_min_adc_counts = 0;
        private const int m_zero_adc_count = 2047;
        private const int m_max_saturation_cnt = 4048;
        private const int m_min_saturation_cnt = 48;
        private const int m_cal_copy_address = 1024;
        /// <summary>
        /// Bools and ints each take 4 bytes in the block. The accessors still read only the low two
        /// bytes of int-sized fields, as in the aux supply and DMM ohms values.
        /// </summary>
        private const int m_eepromBytesPerShort = 2;
        private const int m_eepromBytesPerBool = 4;
        private const int m_eepromBytesPerInt = 4;

        //
        //  Constants that reflect the Host Cal Data Structure mapping. 
        //
        private const int m_nEEPromRevison_NumberOfBytes = m_eepromBytesPerShort;// 2 x 1
        private const int m_szSeralNumber_NumberOfBytes = m_serno_Length;// 20
        private const int m_szdateManufact_NumberOfBytes = m_mandate_Length;// 10
        private const int m_szManufLocation_NumberOfBytes = m_manloc_Length;// 20
        private const int m_szPCBAssbyNumber_NumberOfBytes = m_pcbAssy_Length;// 20
        private const int m_szPCBRevision_NumberOfBytes = m_pcbRev_Length;// 2
        private const int m_nNumberOfCalibrations_NumberOfBytes = m_eepromBytesPerShort;// 2 x 1
        private const int m_szLastCalDate_NumberOfBytes = m_calDate_Length;// 10
        private const int m_szCalibrationLocation_NumberOfBytes = m_calLoc_Length;// 20
        private const int m_bMasterCalibration_NumberOfBytes = m_eepromBytesPerBool;// 4 x 1
        private const int m_mmDcCalFlag_NumberOfBytes = m_eepromBytesPerShort;// 2 x 1
        private const int m_mmAcCalFlag_NumberOfBytes = m_eepromBytesPerShort;// 2 x 1
        private const int m_mmOhmCalFlag_NumberOfBytes = m_eepromBytesPerShort;// 2 x 1
        private const int m_mmDcVoltsCal_NumberOfBytes = 2 * m_eepromBytesPerInt;// per scale: zero and span (2 x 4 = 8)
        private const int m_mmAcVoltsCal_NumberOfBytes = 2 * m_eepromBytesPerInt;// per scale: zero and span (2 x 4 = 8)
        private const int m_mmOhmsCal_NumberOfBytes = 2 * m_eepromBytesPerInt;// per scale: zero and gain (2 x 4 = 8)
        private const int m_nDPOTSetting_NumberOfBytes = m_eepromBytesPerShort;// 2 x 1
        private const int m_nChanCalflags1_NumberOfBytes = m_eepromBytesPerBool;// 4 x 1
        private const int m_nChanCalflags2_NumberOfBytes = m_eepromBytesPerBool;// 4 x 1
        private const int m_nChanCalflags3_NumberOfBytes = m_eepromBytesPerBool;// 4 x 1
        private const int m_nChanCalflags4_NumberOfBytes = m_eepromBytesPerBool;// 4 x 1
        private const int m_nChanHwCal_NumberOfBytes = 2 * m_eepromBytesPerShort;// per channel scale: zero offset and max ref (2 x 2 = 4)
        private const int m_AuxPsCal_NumberOfBytes = 3 * m_eepromBytesPerInt;// (Flag, Zero and Span = 12)
        private const int m_nStrChanHwCal_NumberOfBytes = 2 * m_eepromBytesPerShort;// per stretch channel (2 x 2 = 4)
        private const int m_nPlatformType_NumberOfBytes = m_eepromBytesPerShort;// 2 x 1
        private const int m_nDspOhmsCalFlag_NumberOfBytes = m_eepromBytesPerShort;// 2 x 1
        private const int m_nDspOhmsCal_NumberOfBytes = 2 * m_eepromBytesPerShort;// per scale: zero offset and gain (2 x 2 = 4)
        //  Padding
        private const int m_szPadding_NumberOfBytes = 72;// Padding so that the checksum is at a fixed address.

        private const int m_nChecksum_NumberOfBytes = m_eepromBytesPerShort;// 2 x 1

        //
        //  Constants that reflect the Host Cal Data Structure mapping.
        //
        private const int m_nEEPromRevison_Position = 0;// First Eeprom array location in CalData array.
        /// <summary>
        /// Each position is the previous position plus the previous field's size. This gives the
        /// serial number at 2, the calibration location at 86, the DPOT setting at 236 and the
        /// channel table at 254. Inserting or resizing a field shifts all later positions.
        /// </summary>
        private const int m_szSeralNumber_Position = m_nEEPromRevison_Position + m_nEEPromRevison_NumberOfBytes;
        private const int m_szdateManufact_Position = m_szSeralNumber_Position + m_szSeralNumber_NumberOfBytes;
        private const int m_szManufLocation_Position = m_szdateManufact_Position + m_szdateManufact_NumberOfBytes;
        private const int m_szPCBAssbyNumber_Position = m_szManufLocation_Position + m_szManufLocation_NumberOfBytes;
        private const int m_szPCBRevision_Position = m_szPCBAssbyNumber_Position + m_szPCBAssbyNumber_NumberOfBytes;
        private const int m_nNumberOfCalibrations_Position = m_szPCBRevision_Position + m_szPCBRevision_NumberOfBytes;
        private const int m_szLastCalDate_Position = m_nNumberOfCalibrations_Position + m_nNumberOfCalibrations_NumberOfBytes;
        private const int m_szCalibrationLocation_Position = m_szLastCalDate_Position + m_szLastCalDate_NumberOfBytes;
        private const int m_bMasterCalibration_Position = m_szCalibrationLocation_Position + m_szCalibrationLocation_NumberOfBytes;
        private const int m_mmDcCalFlag_Position = m_bMasterCalibration_Position + m_bMasterCalibration_NumberOfBytes;
        private const int m_mmAcCalFlag_Position = m_mmDcCalFlag_Position + m_mmDcCalFlag_NumberOfBytes;
        private const int m_mmOhmCalFlag_Position = m_mmAcCalFlag_Position + m_mmAcCalFlag_NumberOfBytes;
        private const int m_mmDcVoltsCal_Position = m_mmOhmCalFlag_Position + m_mmOhmCalFlag_NumberOfBytes;
        /// <summary>
        /// Array fields add their entry size times their count: five 8-byte DC volt entries from
        /// 116 put the AC volt table at 156 and the ohms table at 196.
        /// </summary>
        private const int m_mmAcVoltsCal_Position = m_mmDcVoltsCal_Position + m_mmDcVoltsCal_NumberOfBytes * m_max_mm_dcvolts_scales;
        private const int m_mmOhmsCal_Position = m_mmAcVoltsCal_Position + m_mmAcVoltsCal_NumberOfBytes * m_max_mm_acvolts_scales;
        private const int m_nDPOTSetting_Position = m_mmOhmsCal_Position + m_mmOhmsCal_NumberOfBytes * m_max_mm_ohms_scales;
        private const int m_nChanCalflags1_Position = m_nDPOTSetting_Position + m_nDPOTSetting_NumberOfBytes;
        private const int m_nChanCalflags2_Position = m_nChanCalflags1_Position + m_nChanCalflags1_NumberOfBytes;
        private const int m_nChanCalflags3_Position = m_nChanCalflags2_Position + m_nChanCalflags2_NumberOfBytes;
        private const int m_nChanCalflags4_Position = m_nChanCalflags3_Position + m_nChanCalflags3_NumberOfBytes;
        private const int m_nChanHwCal_Position = m_nChanCalflags4_Position + m_nChanCalflags4_NumberOfBytes;

        //
        //  Auxillary power supply
        //
        private const int m_AuxPsCal_Position = m_nChanHwCal_Position + m_nChanHwCal_NumberOfBytes * m_max_chan_hw_scales * m_max_channels;
        /// <summary>
        /// The aux supply field is three 4-byte slots: flag at 398, zero at 402 and span at 406.
        /// </summary>
        private const int m_AuxPsCal_Zero = m_AuxPsCal_Position + 4;
        private const int m_AuxPsCal_Span = m_AuxPsCal_Position + 8;

        //
        //  Virtual Stretch-related cals
        //
        private const int m_nStrChanHwCal_Position = m_AuxPsCal_Position + m_AuxPsCal_NumberOfBytes;
        /// <summary>
        /// Two 4-byte stretch entries from 410 put the platform type at 418.
        /// </summary>
        private const int m_nPlatformType_Position = m_nStrChanHwCal_Position + m_nStrChanHwCal_NumberOfBytes * m_max_stretch_channels;

        //
        //  Ohms & AutoSet
        //
        private const int m_nDspOhmsCalFlag_Position = m_nPlatformType_Position + m_nPlatformType_NumberOfBytes;
        /// <summary>
        /// The DSP ohms table starts at 422 with six 4-byte zero/gain entries and ends at 446.
        /// </summary>
        private const int m_nDspOhmsCal_Position = m_nDspOhmsCalFlag_Position + m_nDspOhmsCalFlag_NumberOfBytes;

        //
        //  Padding
        //
        private const int m_szPadding_Position = m_nDspOhmsCal_Position + m_nDspOhmsCal_NumberOfBytes * m_max_dsp_ohms_scales;

        //
        //  Cyclical Redundancy Check
        //
        private const int m_nChecksum_Position = m_szPadding_Position + m_szPadding_NumberOfBytes;
        /// <summary>
        /// The 2-byte checksum starts at 518 (446 plus 72 padding bytes), which puts this end
        /// position at 520.
        /// </summary>
        private const int m_endOfCalData_Position = m_nChecksum_Position + m_nChecksum_NumberOfBytes;

        #endregion
        #region Public Variables...

        /// <summary>
        /// Raw calibration block, where index 0 is EEPROM address 3568. It is set through
        /// EePromData and read by every accessor below.
        /// </summary>
        private byte[] m_calData;
        /// <summary>
        /// The setter stores the caller's array reference as given; the length is checked only when
        /// a value is read.
        /// </summary>
        public byte[] EePromData
        {
            get
            {
                return m_calData;
            }
            set 
            {
                m_calData = value;
            }
        }
        /// <summary>
        /// Callers use this address and CalDataNumberOfBytes to fetch the block that EePromData
        /// must then hold.
        /// </summary>
        public ushort CalDataAddress
        {
            get
            {
                return m_calDataAddress;
            }
        }
        public int CalDataNumberOfBytes
        {
            get
            {
                return m_calDataNumberOfBytes;
            }
        }
        public int EepromNumberOfBytes
        {
            get
            {
                return m_eepromNumberOfBytes;
            }
        }

        //
        //  ADC value constants
        //
        public static int Max_adc_counts
        {
            get
            {
                return m_max_adc_counts;
            }
        }
        public static int Min_adc_counts
        {
            get
            {
                return m_min_adc_counts;
            }
        }
        public static int Zero_adc_count
        {
            get
            {
                return m_zero_adc_count;
            }
        }
        public static int Max_saturation_cnt
        {
            get
            {
                return m_max_saturation_cnt;
            }
        }
        public static int Min_saturation_cnt
        {
            get
            {
                return m_min_saturation_cnt;
            }
        }
        #endregion
        #region Public Utility Routines for callers    

        //
        //  Stored strings
        //
        public string SzCalibrationLocation()
        {
            char[] szCalibrationLocation = new char[m_calLoc_Length];
            // Every accessor repeats this check, so a partly read array or a whole-EEPROM image is
            // rejected. A null EePromData fails on the Length access itself.
            if (EePromData.Length != m_calDataNumberOfBytes)
            {
                throw new Exception("SzCalibrationLocation: Invalid EePromData.Length");
            }
            for (int idx = 0; idx < szCalibrationLocation.Length; idx++)
            {
                // Unlike GetEepromString, this copies all 20 bytes from offset 86 and casts each
                // byte straight to a char. Trailing zero bytes therefore stay in the string as
                // zero characters.
                szCalibrationLocation[idx] = (char)EePromData[m_szCalibrationLocation_Position + idx];
            }
            string sz = new string(szCalibrationLocation);
            return sz;
        }
        public ushort NDPOTSetting()
        {
            if (EePromData.Length != m_calDataNumberOfBytes)
            {
                throw new Exception("NDPOTSetting: Invalid EePromData.Length");
            }
            int idx = m_nDPOTSetting_Position;
            // The setting is stored low byte first at offset 236: bytes 0x10 then 0x02 give
            // 0x0210, which is 528.
            ushort n = (ushort)( (m_calData[idx + 1] << 8) + m_calData[idx + 0] );
            return n;
        }

        //
        // Scope channel calibration values
        //
        public void ScopeChannelCalibration(Eeprom.channel channel, Eeprom.channel_scale scale,
                                               out ushort nZeroOffset, out ushort nMaxRef)
        {
            if (EePromData.Length != m_calDataNumberOfBytes)
            {
                throw new Exception("ScopeChannelCalibration: Invalid EePromData.Length");
            }
            // Each channel takes 9 scales of 4 bytes. Green (1) at _5V (2) gives 254 + 36 + 8 =
            // 298, so the zero offset comes from bytes 298-299 and the max reference from 300-301.
            // The enum values are not range checked, so callers must pass defined members.
            int idx = ((int)m_nChanHwCal_Position + ((int)channel * m_max_chan_hw_scales * m_nChanHwCal_NumberOfBytes) + ((int)scale * m_nChanHwCal_NumberOfBytes));
            nZeroOffset = (ushort)( (m_calData[idx + 1] << 8) + m_calData[idx + 0] );
            nMaxRef = (ushort)( (m_calData[idx + 3] << 8) + m_calData[idx + 2] );
        }
        //
        // DSP Ohms calibration Cal run
        //
        public void DspOhmsCalibrationValues(Eeprom.dsp_ohm_scale ohmsScale, out ushort nZeroOffset, out ushort nOhmsGain)
        {
            if (EePromData.Length != m_calDataNumberOfBytes)
            {
                throw new Exception("ScopeChannelCalibration: Invalid EePromData.Length");
            }
            // Each scale takes 4 bytes from offset 422; _10k_Ohms (2) reads the zero offset at
            // 430-431 and the gain at 432-433.
            int idx = ((int)m_nDspOhmsCal_Position + ((int)ohmsScale * m_nDspOhmsCal_NumberOfBytes));

            nZeroOffset = (ushort)((m_calData[idx + 1] << 8) + m_calData[idx + 0]);
            nOhmsGain   = (ushort)((m_calData[idx + 3] << 8) + m_calData[idx + 2]);
        }

        //
        // Get the auxilary power supply calibration values
        //
        public void GetAuxPowerSupplyCalibrationValues(out int Aux_Offset, out int Aux_Multiplier, out int Aux_Divisor)
        {
            // Callers get these defaults whenever the stored flag is not 1. The multiplier is
            // never taken from the EEPROM.
            Aux_Offset = 2048;
            Aux_Multiplier = 5;
            Aux_Divisor = 1023;

            if (EePromData.Length != m_calDataNumberOfBytes)
            {
                throw new Exception("ScopeChannelCalibration: Invalid EePromData.Length");
            }

            // Only the first byte of the 4-byte flag slot is tested, so the value must be exactly
            // 1.
            ushort nCalFlag = (ushort)m_calData[m_AuxPsCal_Position];
            if( nCalFlag == 1 )
            {
                Aux_Offset = (m_calData[m_AuxPsCal_Zero + 1] << 8) + m_calData[m_AuxPsCal_Zero];
                // The divisor is the span minus the zero, both read low byte first from the low
                // half of their slots. A zero of 2000 and a span of 3023 give offset 2000 and
                // divisor 1023, the same as the default divisor.
                Aux_Divisor = (m_calData[m_AuxPsCal_Span + 1] << 8) + m_calData[m_AuxPsCal_Span] - Aux_Offset;
            }
        }
        //
        // DMM Ohms Cal Values
        //
        public void DmmGetOhmsCalibrationValues(Cpld.DmmScale nOhmsScale, out short nZeroOffset, out ushort nOhmsGain)
        {
            if (EePromData.Length != m_calDataNumberOfBytes)
            {
                throw new Exception("ScopeChannelCalibration: Invalid EePromData.Length");
            }
            // Each DMM ohms entry is 8 bytes from offset 196, so scale value 2 starts at 212.
            int idx = ((int)m_mmOhmsCal_Position + ((int)nOhmsScale * m_mmOhmsCal_NumberOfBytes));

            // The zero offset is read as a signed 16-bit value, so bytes 0xFE 0xFF give -2. The
            // gain comes from the low two bytes of the entry's second slot at idx + 4.
            nZeroOffset = (short)((m_calData[idx + 1] << 8) + m_calData[idx + 0]);
            nOhmsGain = (ushort)((m_calData[idx + 5] << 8) + m_calData[idx + 4]);
        }

        #endregion
        #region Support
        //
        //  Provide the host application for viewing, alone
        //
        public void GetEEpromStrings()
        {
            string nEEPromRevison;//nEEPromRevison
            string szSeralNumber;//szSeralNumber
            string sz_dateManufact;//szdateManufact
            string szManufLocation;//szManufLocation
            string szPCBAssbyNumber;//szPCBAssbyNumber
            string szPCBRevision;//szPCBRevision
            string numberOfCals;//nNumberOfCalibrations
            string szLastCalDate;//szLastCalDate
            string szCalibrationLocation;//szCalibrationLocation

            if (EePromData.Length != m_calDataNumberOfBytes)
            {
                throw new Exception("ScopeChannelCalibration: Invalid EePromData.Length");
            }

            //
            // The revision is a 2 byte field.
            //
            nEEPromRevison   = Convert.ToString(EePromData[0] + (EePromData[1] * 256));

            // Get the Serial Number and its like
            szSeralNumber = GetEepromString(EePromData, 2, m_serno_Length);
            // Each text field here, like the serial number read at offset 2, ends at its first
            // zero byte or at its fixed length.
            sz_dateManufact = GetEepromString(EePromData, m_szdateManufact_Position, m_mandate_Length);
            szManufLocation = GetEepromString(EePromData, m_szManufLocation_Position, m_manloc_Length);
            szPCBAssbyNumber = GetEepromString(EePromData, m_szPCBAssbyNumber_Position, m_pcbAssy_Length);
            szPCBRevision = GetEepromString(EePromData, m_szPCBRevision_Position, m_pcbRev_Length);

            // The calibration count is read like the revision: bytes 74 and 75, low byte first,
            // turned into decimal text.
            numberOfCals = Convert.ToString(EePromData[m_nNumberOfCalibrations_Position] + (EePromData[m_nNumberOfCalibrations_Position + 1] * 256));
            szLastCalDate = GetEepromString(EePromData, m_szLastCalDate_Position, m_calDate_Length);
            szCalibrationLocation = GetEepromString(EePromData, m_szCalibrationLocation_Position, m_calLoc_Length);

            // The struct is written only after the length check has passed, so when that check
            // throws the earlier values stay in place.
            m_eepromStrings.m_eepromVer = nEEPromRevison;
            m_eepromStrings.m_serialNumber = szSeralNumber;
            m_eepromStrings.m_manfDate = sz_dateManufact;
            m_eepromStrings.m_manfLocation = szManufLocation;
            m_eepromStrings.m_pcbAssy = szPCBAssbyNumber;
            m_eepromStrings.m_pcbRev = szPCBRevision;
            m_eepromStrings.m_numberOfCals = numberOfCals;
            m_eepromStrings.m_calDate = szLastCalDate;
            m_eepromStrings.m_calLocation = szCalibrationLocation;

        }
        //
        //  Readout a string located at the specified location of a specific size
        //
        private string GetEepromString(byte[] source_array, int source_position, int souce_size)
        {
            // Builds the byte run one element at a time with Array.Resize and stops at the first
            // zero byte, so a field starting with zero gives an empty string. The bytes are
            // decoded as ASCII, where .NET replaces any byte above 127 with '?'.
            ASCIIEncoding ascii = new ASCIIEncoding();
            byte[] eepString = new byte[0];
            for (int szIndex = 0; szIndex < souce_size; szIndex++)
            {
                // Trim off the excess characters!
                if (source_array[(source_position) + szIndex] == 0)
                {
                    break;
                }
                Array.Resize(ref eepString, 1 + szIndex);
                eepString[szIndex] = source_array[source_position + szIndex];
            }
            return (ascii.GetString(eepString));
        }
        #endregion
    }
}
