using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Dortatro.Scope.Hardware.Dortatro
{
    /// <summary>LabScope hardware driver</summary>
    public class LabScopeApi
    {
        #region ---PUBLIC ENUMERATIONS---
        #region ---CPLD DATA ZIP BITS---
        // Virtual data stream type bits(for Set_Outport)
        public enum DMMcontrol : ushort
        {
            AdcKeepPower = 0x0000, // Do not de-activate the ADC when the DMM is running
            AdcPowerOff = 0x0001, // De-activate the ADC when the DMM is running
        }
        #endregion


        #region ---SUPPORTS ZIP FILE VERSION 1.14 AND GREATER---
        /// <summary>Used to determine actual connected hardware (Scope/Key) if needed</summary>
        /// <remarks>Key does not return values for active module</remarks>
        public enum Product_Id : ushort
        {
            Product_Scope = 0x0001,
            Product_Endeavor = 0x0002,
        }
        #endregion
        #region ---SUPPORTS ZIP FILE VERSION 1.10 AND GREATER---



        /// <summary>Used by host and DSP</summary>
        [Flags]
        public enum Status : ushort
        {
            Adc_Running = 0x0001, // Active when state machine is running
            AuxV_Fail = 0x0002, // Active if aux power supply has been commanded on but it has not powered up
            Wid_Wrapped = 0x0004, // Active after the WID clock has wrapped
            Cyl1_Sync_Ok = 0x0008, // Indicates whether the DSP is receiving good signal on JC3-Pin to determine Cylinder 1
            Power_Down = 0x0010, // Indicates whether the DSP is fully powered down
            Host_No_Timeout = 0x8000, // Used for device driver to check communication time
        }
        #endregion
        #region ---SUPPORTS ZIP FILE VERSION 1.9 AND GREATER---


        #region ---ENUMERATIONS FOR AUTO SWEEP OPERATION---
        /// <summary>The enumeration for automatic sweep operation.</summary>
        public enum Sweep : ushort
        {
            Fix10us = 0x0001, // 100KHz Fix
            Fix20us = 0x0002, // 50KHz Fix
            Fix50us = 0x0003, // 20KHz Fix
            Fix100us = 0x0004, // 10KHz Fix
            Fix200us = 0x0005, // 5KHz Fix
            Fix500us = 0x0006, // 2KHz Fix
            Fix1ms = 0x0007, // 1KHz Fix
            Fix2ms = 0x0008, // 500Hz Fix
            Fix5ms = 0x0009, // 200Hz Fix
            Fix10ms = 0x000A, // 100Hz Fix
            Fix20ms = 0x000B, // 50Hz Fix
            Fix50ms = 0x000C, // 20Hz Fix
            Fix100ms = 0x000D, // 10Hz Fix
            Fix200ms = 0x000E, // 5Hz Fix
            Fix500ms = 0x000F, // 2Hz Fix
            Fix1s = 0x0010, // 1Hz Fix
            Fix2s = 0x0011, // 0.5Hz Fix
            Fix5s = 0x0012, // 0.2Hz Fix
            Fix10s = 0x0013, // 0.1Hz Fix
            Fix20s = 0x0014, // 20s Fix
            Fix30s = 0x0015, // 30s Fix
            Fix1min = 0x0016, // 1min Fix
            Fix2min = 0x0017, // 2min Fix
            Fix3min = 0x0018, // 3min Fix
            Fix4min = 0x0019, // 4min Fix
            Fix5min = 0x001A, // 5min Fix

            CylAuto = 0x0030, // Cylinder Count Automatic
            Cyl1ms = 0x0031, // Cylinder Count 1ms
            Cyl2ms = 0x0032, // Cylinder Count 2ms
            Cyl5ms = 0x0033, // Cylinder Count 5ms
            Cyl10ms = 0x0034, // Cylinder Count 10ms

            Endeavor = 0x0040, // Endeavor scale

            FixAuto = 0x0042, // Fix Sweep : Automatic, cylinder-based, or fixed driven by scale transitions > ADC state change
        }
        #endregion

        #region ---ENUMERATIONS AMD DEFINITIONS FOR CHANNELS CONFIGURATION---

        /// <summary>The enumeration to configure channels</summary>
        [Flags]
        public enum ChanX_Config : ushort
        {
            Flag_Peak = 0x0100, // Adc peak capture flag
            Flag_Filter = 0x0400, // Adc filter capture flag
            PeakDetect = Flag_Peak,
            Filter = Flag_Filter,

            Yellow = 0x0000,
            Green = 0x0020,
            Blue = 0x0040,
            Red = 0x0060,

            //Primary_Info
            Amplitude = 0x0001,
            Period = 0x0002,
            Pw = 0x0003,
            Duty = 0x0004,
            Inj_Pw = 0x0005,
            Rms = 0x0006,
            Avg = 0x0007,
            Trig_Rpm = 0x0008,
        }

        #endregion

        #region ---ENUMERATIONS FOR WAVEFORM CAPTURE OPERATION---

        /// <summary>
        /// The Trigger Mode.
        /// </summary>
        public enum Trig_Mode : ushort
        {
            Trg_Auto = 1,
            Trg_SIG = 2, // Also known as Trig_Manual,Trg_Fco 
            Trg_Cyl = 3,
        };

        /// <summary>
        /// The trigger slope.
        /// </summary>
        public enum Slope : ushort
        {
            Slope_Rising = 1,
            Slope_Falling = 2,
        };

        /// <summary>
        /// Default is Channel 1
        /// </summary>
        public enum Channel : ushort
        {
            C1 = 1,
            C2 = 2,
            C3 = 3,
            C4 = 4,
        };

        #endregion

        #region ---ENUMERATIONS FOR IGNITION SPECIFIC OPERATION---

        /// <summary>
        /// Ignition system type.Default is Conventional.
        /// </summary>
        public enum Ign_Type : ushort
        {
            Conventional = 1,
            WasteSpark = 2, // Also know as Distributerless
            Direct = 3,
        };

        /// <summary>Enumeration to define the polarity of cylinder 1.</summary>
        public enum Cyl1_Polarity : ushort
        {
            Cyl1_Positive = 1, // Default
            Cyl1_Negative = 2,
        }
        #endregion
        #endregion

        #region ---MULTIMTER ENUMERATIONS AND DEFINITIONS---
        public enum MM_Cal_Mode
        {
            DmmCalModeOhms = 2,
        }

        public enum DMM_REG0 : byte
        {
            sleep = 0x01,
            beep_on = 0x02,
            high_freq = 0x04,
            hold = 0x08,
            addr0 = (0x0 << 4),
        }
        public enum DMM_REG1 : byte
        {
            mode50hz = 0x01,
            div5 = 0x02,
            filter_short = 0x04,
            sc10_0 = 0x08,
            addr1 = (0x1 << 4),
        }
        public enum DMM_REG2 : byte
        {
            sc10_1 = 0x01,
            sc10_2 = 0x02,
            sc10_3 = 0x04,
            sc10_4 = 0x08,
            addr2 = (0x02 << 4)
        }
        public enum DMM_REG3 : byte
        {
            ohms_r2 = 0x1,
            div_sense = 0x2,
            ext_ac_mode = 0x4,
            dc_mode = 0x8,
            addr3 = (0x3 << 4),
        }
        public enum DMM_REG4 : byte
        {
            filter_on = 0x01,
            read_zero = 0x02,
            x2_mode = 0x04,
            current = 0x08,
            addr4 = (0x4 << 4),
        }
        public enum DMM_REG5 : byte
        {
            low_batt = 0x01,
            holding = 0x02,
            latch_cont = 0x04,
            always = 0x08,
        }

        #endregion


        #region ---FUNCTION RETURN EXIT STATES ENUMERATION---
        /// <summary>
        /// The return code from a Command invocation, the DSPs operation has completed.
        /// </summary>
        public enum Done_Flag : ushort
        {
            Clear = 0x0000, // Waiting for completion of DSP Command (should never be returned to host)

            Success = 0x0001, // Normal successful termination
            Err_Dmm_Timeout = 0x0002, // DMM failed to reply to command
            Err_Adc_Halted = 0x0003, // ADC is not running, command could not execute
            Err_Adc_Running = 0x0004, // ADC is running, command could not execute
            Err_Adc_Dead = 0x0005, // ADC may be dead, DSP has taken action to resume operation
            Err_Buff_TooSmall = 0x0006, // Final Adc stop address less than current address
            Err_XMem_Fail = 0x0007, // XMEM test failed
            Err_NoData = 0x0008, // No data available (choose wid of 0 for endeavor)
        };
        #endregion


        #region ---FUNCTION RETURN ENUMERATIONS---

        /// <summary>
        /// The enumeration of DspAddress. The enum is only constant. The start and end address
        /// is used for check the valide address type, whereas the other address is used for various
        /// function argument. 
        /// </summary>
        public enum DspAddress : ushort
        {
            Mem_Start = 0x0100,
            Version = 0x0100, // DSP version
            Status = 0x0101, // Refer to Status enum, defined below

            H2L_Msg = 0x0102, // Specific H2L Message
            L2H_Msg = 0x0103, // 
            Wid_Hi,// 
            Wid_Lo,

            Sweep_Res,
            Buff_Ptr, // Buffer start address (index)
            Buff_Len, // Length of final buffer
            Done_Flag, // DSP Clears this location to 0 to indicate
                       // operation complete

            Arg1, // Argument input / output locations
            Arg2,
            Arg3,
            Arg4,

            ArgX1,
            ArgX2,
            ArgX3,
            ArgX4,

            Rpm_Factor = 0x112,
            Rpm = 0x113,

            Oldest_Wid_Hi = 0x114, // 32-bit oldest wid, 8 MSB
            Oldest_Wid_Lo,
            Newest_Wid_Hi, // 32-bit newest wid, 8 MSB
            Newest_Wid_Lo,
            Silo_Lvl_Num,
            Silo_Lvl_Den,

            Chan1_Config = 0x011A, // Adc channel configuration
            Chan2_Config,
            Chan3_Config,
            Chan4_Config,

            Clock_Hi = 0x011E, // System counter MSByte (for time stamp)
            Clock_Lo,
            Sweep, // Adc Sweep rate, in us (1-50,000)
            Trig_Mode, // 1=auto, 2=manual,
            Trig_Channel, // Trigger channel 1-4
            Trig_Level, // Trigger test level (0-255)
            Trig_Slope, // 1=rising, 2=falling
            Trig_Cyl, // 1-12
            Trig_Auto_Delay, // For auto triggering, delay before triggering

            User_Mode = 0x012B, // Nonzero= user mode active
            Ign_Type = 0x012C, // Adc ignition type
            Num_Cyl, // Adc number of cylinders
            Stroke, // 1=4 stroke, 2= 2 stroke
            Cyl1_Polarity, // 1= postive, 2=negative

            Chan1_Min = 0x0130, // Channel min max readings, 0..4000 V, 0..40000 mA
            Chan1_Max,
            Chan2_Min,
            Chan2_Max,
            Chan3_Min,
            Chan3_Max,
            Chan4_Min,
            Chan4_Max,

            Pulse_Thresh1A = 0x0138, // Threshold level A chan 1..2 (pos)
            Pulse_Thresh2A, // Threshold level A chan 3..4 (pos)
            Pulse_Thresh1B, // Threshold level B chan 1..2 (neg)
            Pulse_Thresh2B, // Threshold level B chan 3..4 (neg)
            Pulse_Slope1, // 1=neg-to-pos, 2=pos-to-neg, chan 1..2
            Pulse_Slope2, // 1=neg-to-pos, 2=pos-to-neg,chan 3..4
            Pulse_Scale1, // 1, 2, 4, 5 V , chan 1..2
            Pulse_Scale2, // 1, 2, 4, 5 V , chan 3..4

            Chan1_Offset = 0x0140, // Channel 1 display offset
            Chan1_Span, // Channel 1 display span
            Chan2_Offset, // Channel 2 display offset
            Chan2_Span, // Channel 2 display span
            Chan3_Offset, // Channel 3 display offset
            Chan3_Span, // Channel 3 display span
            Chan4_Offset, // Channel 4 display offset
            Chan4_Span, // Channel 4 display span

            Test = 0x014E, // Test parameter
            Product_Id = 0x014F, // Active product (reads scope/key/..)

            Mem_End = 0x014F, // End of legal address range
        };

        public enum H2L_Msg : ushort
        {
            Adc_Start = 0x0001, // Initialize and start ADC interrupts
            Adc_Stop = 0x0002, // Stop ADC interrupts
            Waveform_Capture = 0x0003, // Capture old waveforms into memory
            Waveform_Get = 0x0004, // Display retained waveform trace
            SnapShot_Capture = 0x0005, // Retrieve a snapshot of the last lfd
            Eeprom_Read = 0x0006, // EEPROM test - read EEPROM
            Eeprom_Write = 0x0007, // EEPROM test - write EEPROM
            XMem_Read = 0x0008, // Extended memory test - read XMEM
            XMem_Write = 0x0009, // Extended memory test - write XMEM
            Aux_Supply_On = 0x000A, // Auxillary power supply (for XMEM) on
            Aux_Supply_Off = 0x000B, // Auxillary power supply (for XMEM) off
            Rs232_Test = 0x000C, // RS-232 loopback test
            Dpot_SET = 0x000D, // Digital potentiometer (for XMEM) set
            OutPort_SET = 0x000E, // Port D SET control
            Mmr_Read = 0x000F, // MM555- read
            Mmr_Write = 0x0010, // MM555- write
            Dmm_On = 0x0011, // Digital multimeter (Serial) - on
            Dmm_Off = 0x0012, // Digital multimeter (Serial) - off
            Dmm_Access = 0x0013, // Digital multimeter (Serial) - access
            DIO_Get = 0x0014, // Digital I/O - read all
            DIO_SET = 0x0015, // Digital I/O - write 1 (DioArg1)
            Adc_Read = 0x0016, // Adc acquisition
            Comm_Check = 0x0017, // Host interface test
            XMem_Test = 0x0018, // Extended memory test - full test
            Get_Averages = 0x0019, // Get Ave sample from Adc sample
            Uart_On = 0x001A, // UART on (for programming)
            Uart_Off = 0x001B, // UART off (for programming
            Power_Down = 0x001C, // Put DSP into hibernation
            KvParam_Get = 0x001D, // Get trigger instantaneous kv values 
            AutoSweep_Get = 0x001E, // Get recommended fixed sweep
            KvCylForm_Get = 0x001F, // Get kv waveform for selected cylinder (0 = trig)
            Reset_Kv_MinMaxAve = 0x0020, // no arg
            Get_Kv_MinMaxAve = 0x0021, // no arg,arg 1= #cyl

            Endeavor_Start = 0x0030,
            Endeavor_Stop = 0x0031,
            Endeavor_Capture = 0x0032,
            Endeavor_Get = 0x0033,
            Endeavor_Operation = 0x0034,
            Endeavor_Trigger = 0x0035,
            Endeavor_Display = 0x0036,
            Endeavor_EsFilter = 0x0037,
        }

        public enum L2H_Msg : ushort
        {
            Waveform_Captured = 0x0001, // Signals host that waveform capture has finished
            Waveform_Ready = 0x0002, // ADC Ok
            Comm_Ok = 0x0003, // Communication Ok
            Endeavor_Captured = 0x0004,
            Endeavor_Ready = 0x0005,
        }
        #endregion

        #region ---ADC START API CALL ARGUMENTS---

        /// <summary> Structure defines the channel configuration, channel
        /// sesitivity, trigger setting.
        /// </summary>
        public struct AdcStartArguments
        {
            public ChanX_Config chan1_config;   // Adc chan 1 configuration (set by user)
            public ChanX_Config chan2_config;   // Adc chan 2 configuration (set by user)
            public ChanX_Config chan3_config;   // Adc chan 3 configuration (set by user)
            public ChanX_Config chan4_config;   // Adc chan 4 configuration (set by user)
            public Sweep sweep;             // Adc sweep (set by user)
            public Trig_Mode trig_mode;         // Trig mode (set by user)
            public Channel trig_channel;        // Trig channel (set by user)
            public ushort trig_level;           // Trig level(set by user)
            public Slope trig_slope;        // Trig slope(set by user)
            public Cylinder trig_cyl;          // Trig cylinder(set by user)
            public ushort trig_auto_delay;      // Trig auto trigger delay (set by user)

            public Ign_Type ign_type;       // Automotive ignition type(set by user)
            public Cylinder num_cyl;       // Number of ignition cylinders(set by user)
            public ushort engineStroke;         // Nominal 4 or 2 stroke engine */
            public ushort polarityCylinder1;    // 1-pos or 2-neg polarity of cylinder 1 (set by user)
            public ushort pulse_threshold1A;    // Pulse mode threshold A for chans 1 & 2 (from host EEPROM)
            public ushort pulse_threshold2A;    // Pulse mode threshold A for chans 3 & 4 (from host EEPROM)
            public ushort pulse_threshold1B;    // Pulse mode threshold B for chans 1 & 2 (from host EEPROM)
            public ushort pulse_threshold2B;    // Pulse mode threshold B for chans 3 & 4 (from host EEPROM)
            public Slope pulse_slope1;       // Direction of trigger for chan 1 & 2(from host EEPROM)
            public Slope pulse_slope2;       // Direction of trigger for chan 3 & 4(from host EEPROM)
            public ushort pulse_scale1;         // Digitized scope sweep for Hi amps, voltage, etc. (from host EEPROM)
            public ushort pulse_scale2;         // Digitized scope sweep for Low amps, Vacuum, etc. (from host EEPROM)

            public ushort chan1_offset;         // Display overlap for scope (from host EEPROM)
            public ushort chan1_span;           // Display overlap for scope (from host EEPROM)
            public ushort chan2_offset;         // Display overlap for scope (from host EEPROM)
            public ushort chan2_span;           // Display overlap for scope (from host EEPROM)
            public ushort chan3_offset;         // Display overlap for scope (from host EEPROM)
            public ushort chan3_span;           // Display overlap for scope (from host EEPROM)
            public ushort chan4_offset;         // Display overlap for scope (from host EEPROM)
            public ushort chan4_span;           // Display overlap for scope (from host EEPROM)

            public override string ToString()
            {
                string str;
                str = "AdcStart structure " + Environment.NewLine
                    + "     ChanX_Configs : " + chan1_config.ToString()
                    + " : " + chan2_config.ToString() + " : " + chan3_config.ToString()
                    + " : " + chan4_config.ToString() + " :: " + Environment.NewLine
                    + "     Sweep : " + sweep.ToString() + Environment.NewLine
                    + "     Trig_Mode : " + trig_mode.ToString() + Environment.NewLine
                    + "     TrigChannel : " + trig_channel.ToString() + Environment.NewLine
                    + "     TrigLevel : " + trig_level.ToString() + Environment.NewLine
                    + "     TrigSlope : " + trig_slope.ToString() + Environment.NewLine
                    + "     TrigCylinder : " + trig_cyl.ToString() + Environment.NewLine
                    + "     TrigAutoDelay : " + trig_auto_delay.ToString() + Environment.NewLine
                    + "     Ign_Type : " + ign_type.ToString() + Environment.NewLine
                    + "     NumCylinder : " + num_cyl.ToString() + Environment.NewLine
                    + "     EngineStroke : " + engineStroke.ToString() + Environment.NewLine
                    + "     polarityCylinder1 : " + polarityCylinder1.ToString() + Environment.NewLine
                    + "     pulse_threshold1A : " + pulse_threshold1A.ToString() + Environment.NewLine
                    + "     pulse_threshold2A : " + pulse_threshold2A.ToString() + Environment.NewLine
                    + "     pulse_threshold1B : " + pulse_threshold1B.ToString() + Environment.NewLine
                    + "     pulse_threshold2B : " + pulse_threshold2B.ToString() + Environment.NewLine
                    + "     pulse_slope1 : " + pulse_slope1.ToString() + Environment.NewLine
                    + "     pulse_slope2 : " + pulse_slope2.ToString() + Environment.NewLine
                    + "     pulse_scale1 : " + pulse_scale1.ToString() + Environment.NewLine
                    + "     pulse_scale2 : " + pulse_scale2.ToString() + Environment.NewLine
                    + "     chan1_offset : " + chan1_offset.ToString() + Environment.NewLine
                    + "     chan1_span : " + chan1_span.ToString() + Environment.NewLine
                    + "     chan2_offset : " + chan2_offset.ToString() + Environment.NewLine
                    + "     chan2_span : " + chan2_span.ToString() + Environment.NewLine
                    + "     chan3_offset : " + chan3_offset.ToString() + Environment.NewLine
                    + "     chan3_span : " + chan3_span.ToString() + Environment.NewLine
                    + "     chan4_offset : " + chan4_offset.ToString() + Environment.NewLine
                    + "     chan4_span : " + chan4_span.ToString();
                return str;
            }
        }

        #endregion
        #region ---ADC START API RETURN STRUCTURE---

        /// <summary>
        /// Data returned from ADC start. Device driver passes these values up to
        /// LabScope.
        /// </summary>
        public struct AdcStartReturns
        {
            public Status status;           // #1D - 8-bit status flags                 XX-V V.V* V.V* VV-**
            public ushort sweep_res;            // #20 - actual sweep resolution            VV VV** VVVV VVVV
            public ushort arg1_channel1PeriodMultiplier;    // #2A - numerator to multiply by
            public ushort arg2_channel1PeriodDivisor;   // #2B - 8-bit denominator to divide
            public ushort arg3_channel2PeriodMultiplier;    // #2C - numerator to multiply by
            public ushort arg4_channel2PeriodDivisor;   // #2D - to compute period value
        }

        #endregion
        #region ---ADC STOP API CALL ARGUMENTS---

        /// <summary>
        /// This structure is used to stop ADC operation with or without AtoD power down.
        /// </summary>
        public struct AdcStopArguments
        {
            public AdcPowerDownMode arg1_adcPowerDownMode;  // #2A - 1 = power down
        }


        #region ---ADC POWER DOWN MODE ENUMERATION---
        /// <summary>
        /// The Enumeration is used to controll the Power Down mode of ADC.
        /// </summary>
        public enum AdcPowerDownMode : ushort
        {
            NoPowerDown = 0x0000,
            YesPowerDown = 0x0001,
        }
        #endregion


        #endregion
        #region ---ADC STOP API RETURN STRUCTURE---

        /// <summary>
        /// Returns the Adc Captured time and Position details of Adc sweep.
        /// </summary>
        public struct AdcStopReturns
        {
            public Status status;           // #1D - 8-bit status flags                 XX-V V.** *-** ****
            public UInt32 oldest_wid;       // #24 & 25 - ADC 32-bit oldest wid         * * * US/MS             B14
            public UInt32 newest_wid;       // #26 & 27 - ADC 32-bit newest wid         * * * US/MS             B14
            public UInt32 last_wid;         // #28 & 29 - Wid of last byte acquired     * * * US/MS             B10
            public UInt32 buffSize;
            public UInt32 buffPosition;
        }
        #endregion


        #region ---WAVEFORM CAPTURED API FUNCTION ARGUMENTS---

        /// <summary>
        /// Argumennets required for Waveform captured in subsecond resolution are stored in to this structure.
        /// </summary>
        public struct WaveformCaptureArguments
        {
            public ushort arg1_preTriggerDataCount;  // #2A - pre_data             15 : Number of data points before trigger
            public ushort arg2_minimumTotalDataCount; // #2B - min_data             512 : Total number of data points minimum
            public ushort arg3_maximumTotalDataCount;  // #2C - max_data             500 : Total number of data points maximum
            public ushort trig_auto_delay;
        }

        #endregion
        #region ---WAVEFORM CAPTURED RETURN STRUCTURE---

        /// <summary>
        /// Point of the structure is to return the Captured pount ,actual Trigger Mode
        /// and the wid.
        /// </summary>
        public struct WaveformCapturedReturns
        {
            public ushort argx1_numberOfPointsCaptured;  // #2A - record_len = number of captured data points available LE3F*   24
            public Trig_Mode argx2_actualTriggerMode;    // #2B - actual_mode (1=Auto,2=Manual,4=Cyl) /LE-**   02
            public UInt32 wid;              // #34 & 35 - end_wid                   * * * US/MS           2856
            public bool abort;              // TRUE = aborted by user or timed out
        }
        #endregion


        #region ---WAVEFORM GET API FUNCTION ARGUMENTS---

        /// <summary>
        /// Argumennets required for Waveform GET in subsecond resolution are stored in to this structure.
        /// </summary>
        public struct WaveformGetArguments
        {
            /* wid in (arg), length in (arg1) */
            public UInt32 wid;     // Waveform id to process (0 = most recent, kv acq)
            public ushort arg1_dataCount;   // #02 - data_count (up to 128 for L2H transfer)
            public Channel arg2_channel;    // #03 - actual_channel /257*   /234 (pot)
        }


        #endregion
        #region ---WAVEFORM GET RETURN STRUCTURE---

        /// <summary>Returned from waveform_get</summary>
        public struct WaveformReadyReturns
        {
            //ADC argument add structure send to Scope argument
            public ushort argx1_numberLeadingBlankDataPoints;   // #04 - lead_blanks                   0-16
            public ushort argx2_numberTrailingBlankDataPoints;  // #05 - trail_blanks                  0-16
            public UInt32 oldest_wid;       //#4C & #4D Oldest Wid
            public UInt32 newest_wid;       //#4E & #4F Newest Wid
            public UInt32 last_wid;
            public ushort[] data;           // Data array - not a pointer.
        }
        #endregion


        #region ---POTENTIOMETER ARGUMENTS AND RETURN STRUCTURE---

        /// <summary>
        /// For keeping track of the Pot setting and comunicating to implement pot values.
        /// </summary>
        public struct DpotSetArguments
        {
            public ushort potentiometerSetting8bit; // #2A - XMEM_SUPPLY POT Setting 8 bit value
        }

        #endregion

        #region ---OUTPORT / AUX POWER / UART ARGUMENTS AND RETURN STRUCTURE---

        #region ---RS232-TEST ARGUMENT TYPE AND RETURN STRUCTURE WITH ENUMERATION---
        /// <summary>
        /// This structure is used to determine the hardware status of RS232
        /// communication.
        /// </summary>
        public enum Rs232_Test : ushort
        {
            Rs232_Enable = 0x0001,
            Rs232_Disable = 0x0002,
            Rs232_Input = 0x0003,
            Rs232_Output_Lo = 0x0004,
            Rs232_Output_Hi = 0x0005,
        }
        #endregion


        #endregion

        #region --- DIGITL MULTIMETER AND DPOT(FROM XMEM) ARGUMENTS/RESPONSE STRUCTURE---
        /// <summary>
        /// Arguments for the DMM usage.
        /// </summary>
        public struct DmmAccessArguments
        {
            public ushort commandcode;      // #2A - Type of command to MM555   0000 0000*
        }

        /// <summary>
        /// Return values from the MM access call. 1 = MM555 replied OK,FF = no response.
        /// </summary>
        public struct DmmAccesReturns
        {
            public ushort arg1_DmmResponce; // #27 - MM555 serial reply  *   *000 0000
        }
        #endregion


        #region ---HOST COMMUNICATION TEST ARGUMENT AND RETURN STRUCTURE.---
        /// <summary>
        /// Argument of type enumeration CommCheck.
        /// </summary>
        public struct CommCheckArguments
        {
            public CommCheck l2hResponse;   // #24 -  0-no_reply, 1-yes_reply      1     * *
        }

        /// <summary>
        /// Inteded to use from host to know weather DSP is alive or dead.
        /// </summary>
        public enum CommCheck : ushort
        {
            NoL2hMessage = 0x0000,
            YesL2hMessage = 0x0001,
        }
        #endregion

        #region ---GET AVERAGES: ARGUMENT TYPE AND RETURN STRUCTURE---

        /// <summary>
        /// Return structure from Get_Averages to LSdriver
        /// </summary>
        public struct GetAveragesReturns
        {
            public ushort arg1_averageAdcChannel1;
            public ushort arg2_averageAdcChannel2;
            public ushort arg3_averageAdcChannel3;
            public ushort arg4_averageAdcChannel4;
            public ushort chan1_Min;
            public ushort chan1_Max;
            public ushort chan2_Min;
            public ushort chan2_Max;
            public ushort chan3_Min;
            public ushort chan3_Max;
            public ushort chan4_Min;
            public ushort chan4_Max;

        }
        #endregion

        #region --- Get_RPM : RETURN STRUCTURE ---


        /// <summary>
        /// Holds all the returns values from GetRpm.
        /// </summary>
        public struct GetRpmReturns
        {
            public ushort rpm;
            public ushort rpmMin;
            public ushort rpmMax;
        }


        #endregion

        #region --- GET NEWEST WID : RETURN STRUCTURE ---

        /// <summary>
        /// Return code from the GetNewestWid, contains return status and newest wid in 32-bit.
        /// </summary>
        public struct GetNewestWidReturns
        {
            public UInt32 newest_wid;  // Newest_Wid 32-bit data.
        }

        #endregion

        #region --- CYLINDER POLARITY : STRUCUTRE AND ENUM ---

        /// <summary>
        /// The enum CylinderOnePolarity has all the attributes available for
        /// polarity of cylinder 1.
        /// </summary>
        public enum CylinderOnePolarity
        {
            Cylinder_Polarity_None = 0,
            Cylinder_Polarity_Positive = 1,
            Cylinder_Polarity_Negative = 2,
        }
        #endregion

        #region --- CYLINDER NUMBER ENUMERATION ---

        /// <summary>
        /// The Ignition cylinder number types.
        /// </summary>
        public enum Cylinder : ushort
        {
            Cyl_01 = 1,
            Cyl_02 = 2,
            Cyl_03 = 3,
            Cyl_04 = 4,
            Cyl_05 = 5,
            Cyl_06 = 6,
            Cyl_07 = 7,
            Cyl_08 = 8,
            Cyl_09 = 9,
            Cyl_10 = 10,
            Cyl_11 = 11,
            Cyl_12 = 12,
        }
        #endregion

        #region --- IGNITION KV PARAMETRICS FUNCTION ARGURMENTS AND RETURN STRUCTURE---

        /// <summary>
        /// Argument Structure for KvParam_Get.
        /// </summary>
        public struct KvParamGetArguments
        {
            /* wid in (arg) */
            public UInt32 wid;      // Waveform id to process (0 = most recent)
        }


        /// <summary>
        /// Parsed values for max KV for all cylinders.
        /// </summary>
        public struct CylinderParametrics
        {
            /* Raw values, two exactly per cylinder */
            public ushort peak1;
            public ushort peak2;
            public ushort spark1;
            public ushort spark2;
            public ushort burntime1;
            public ushort burntime2;

            /* Computed values, two exactly per cylinder */
            public float peak1KV;
            public float peak2KV;
            public float spark1KV;
            public float spark2KV;
            public float burntime1MS;
            public float burntime2MS;
        }



        /// <summary>
        /// Returns the array of all the cylinder parametrics defined structure CylinderParametric,
        /// if we enable both cylinder 1 and 2.
        /// </summary>
        public struct IgnitionKvParamGetReturns
        {
            public CylinderParametrics[] instantaneous;     // Uses selected Cyl
        }




        #region --- IGNITION WAVEFORM GET FUNCTION ARGUMENTS AND RETURN STRUCTURE ---

        /// <summary>Argument type for retreving ignition waveform.</summary>
        public struct IgnitionWaveformGetArguments
        {
            /* wid, channel, cyl in (arg) */
            public UInt32 wid;      // Waveform id to process (0 = most recent)
            public Channel arg2_channel;    // #03 - actual_channel /257*   /234 (pot)
            public Cylinder arg3_cylinder;  // #04 - actual_cylinder 0 = trigger
        }

        /// <summary>
        /// Return data for the ignition waveform
        /// </summary>
        public struct IgnitionWaveformReadyReturns
        {
            public UInt32 oldest_wid;   //#4C & #4D Oldest Wid
            public UInt32 newest_wid;   //#4E & #4F Newest Wid
            public UInt32 last_wid;
            public ushort[] data; // to send 500*12 data points combined out
        }
        #endregion

        /// <summary>
        /// Structure defines the ignition  cylinder Max possible value ,min possible value and Ave value
        /// picks up an array of points with any purpose
        /// </summary>
        public struct Get_Kv_MinMaxAveReturns
        {
            public CylinderParametrics[] min;   //defined structure for returning
            public CylinderParametrics[] max;
            public CylinderParametrics[] ave;
        }
        #endregion




        #region --- SNAPSHOT ARGUMENTS AND RETURN STRUCTURE---

        /// <summary>
        /// The SnapShot mode.Can be Manual or Triggered.
        /// </summary>
        public enum SnapshotModes : ushort
        {
            SnapShot_Manual = 1,
            SnapShot_Triggered = 2
        };


        /// <summary>
        /// The SnapShot argument structure.
        /// </summary>
        public struct SnapShotArguments
        {
            public ushort arg1_percentPostTriggerDelay;     // #2A is 50 always, post trigger delay ...dont have to use since we use default 50%
            public SnapshotModes arg2_snapshotMode;  // #2B -  1-fixed point, 2=triggered acq
            public ushort arg3_dummy;               // Not used in driver
            public ushort arg4_dummy;                // Not used in driver
        }

        /// <summary>
        /// The SnapShot return values are in this structure.
        /// </summary>
        public struct SnapShotCaptureReturns
        {
            public UInt32 oldest_wid;
            public UInt32 newest_wid;
            public UInt32 wid;
        }
        /// <summary>
        /// Outputs the returns values of SnapShot to the structure.
        /// </summary>
        public struct SnapShotReturns
        {
            public UInt32 trigger_wid;
        }
        /// <summary>
        /// The Enumeration which assigns values to special case
        /// Waveform display.
        /// </summary>
        public enum SpecialCaseWaveformDisplayValues : ushort
        {
            /// <summary>
            /// Special case non_plottable wid code.
            /// </summary>
            Non_Plot = 0xffff,

            /// <summary>
            /// Special case UMax wid code.
            /// </summary>
            UMax_Val = 0xfffe,
        }


        #endregion


        #region ---ChannelProbeType---

        /// <summary>
        /// The enumeration of probe types. This will be available
        /// with driver to use with other modules.
        /// </summary>
        public enum DriverChannelProbeType
        {
            DriverChannelProbeTypeUudefined = -1,
            DriverChannelProbeTypeLowAmps20A,
            DriverChannelProbeTypeLowAmps40A,
            DriverChannelProbeType100PsiVacuum,
            DriverChannelProbeType100Psi,
            DriverChannelProbeType500Psi,
            DriverChannelProbeType5000Psi,
            DriverChannelProbeTypeIgnition,
            DriverChannelProbeTypeTestLead,
            DriverChannelProbeTypeTestLeadFrequency,
            DriverChannelProbeTypeTestLeadPulseWidth,
            DriverChannelProbeTypeTestLeadDutyCycle,
            DriverChannelProbeTypeTestLeadInjPulseWidth,
            DriverChannelProbeTypeTestLeadDwell60,
            DriverChannelProbeTypeTestLeadDwell90,
            DriverMultimeterProbeTypeVolts,
            DriverMultimeterProbeTypeOhms,
            DriverMultimeterProbeTypeDiodeContinuity,
            DriverChannelProbeTypeDspOhms,
            DriverChannelProbeTypeDspDiode,
            DriverChannelProbeTypeDspShuntAmps,
            DriverChannelProbeTypeTestLeadDcAve,
            DriverChannelProbeTypeTestLeadRms,
            DriverChannelDMM_OHMS = DriverMultimeterProbeTypeOhms,
            DriverChannelDMM_DIODE = DriverMultimeterProbeTypeDiodeContinuity,
        }
        #endregion

        #region ---DRIVER CALIBRATION STATUS FOR MIN MAX AVE---

        /// <summary>
        /// Enumeration returned from the driver to know various 
        /// driver states.
        /// </summary>
        public enum DriverCalibrationStatus
        {
            DriverCalibrationNotAvailable = 4,
            DriverCalibrationNotNeeded = 3,
            DriverCalibrationSkipped = 2,
            DriverCalibrationSuccessful = 1,
            DriverCalibrationUndefined = 0,
            DriverCalibrationOutOfRange = -1,
            DriverCalibrationHardwareFailure = -2,
        }
        #endregion
        #endregion


        #region ---CONSTRUCTOR---

        public LabScopeApi()
        {
            m_ezScopeApi = new EzScopeApi();
            m_cpld = new Cpld();
            m_eeprom = new Eeprom();
            m_tekFile = new TekFile();
            m_h2lMutex = new object();
            m_l2hMutex = new object();
        }
        #endregion


        #region ---PUBLIC DATA MEMBERS---

        public EzScopeApi EzScopeApi
        {
            get { return m_ezScopeApi; }
        }

        public Cpld Cpld
        {
            get { return m_cpld; }
        }

        public Eeprom Eeprom
        {
            get { return m_eeprom; }
        }

        public TekFile TekFile
        {
            get { return m_tekFile; }
        }

        public uint SiloLvlDen { get { return m_SiloLvlDen; } }
        public uint SiloLvlNum { set { m_SiloLvlNum = value; } get { return m_SiloLvlNum; } }

        public string FirmwareVersion
        {
            get { return m_FirmwareVersion; }
        }

        public bool EndPointAbort
        {
            set { m_EndPointAbort = value; }
        }
        #endregion

        #region ---PUBLIC FUNCTION MEMBERS---

        /// <summary>To fully power off EzScope and LabScope</summary>
        /// <remarks>1. Power off EzScope (only when LabScope Power or Aux Power is on)</remarks>
        public void PowerOff()
        {
            lock (m_h2lMutex)
            {
                m_ezScopeApi.PowerOff();
            }
        }

        /// <summary>To fully power on EzScope and LabScope</summary>
        /// <remarks>
        /// 1. Setup all Cpld Power Control settings
        /// 2. Get current EzScope status and validate
        ///   - status bit 0 = LabScope Power
        ///   - status bit 3 = Irq Enabled
        ///   - eeprom firmawre version
        /// </remarks>
        public void PowerOn()
        {
            lock (m_h2lMutex)
            {
                m_ezScopeApi.PowerOn();
                EzScopeApi.StatusRead status = m_ezScopeApi.GetStatus();
                if (!status.labScopePower)
                {
                    throw new Exception("Power: On Failed");
                }
                // EzScope firmware versions 6 and below are rejected.
                if (status.firmwareVersionNumber <= 6)
                {
                    throw new Exception("Power: Invalid EzScope Firmware Version: " + status.firmwareVersionNumber.ToString());
                }
                // Interrupt polling must still be off after power-on. It is switched on later, by
                // Adc_Start.
                if (status.irqEnabled)
                {
                    throw new Exception("Power: Irq poll should default to disabled");
                }
            }
        }

        /// <summary>To download TEK file containing DSP firmware</summary>
        /// <remarks>
        /// 1. Download TEK file to DSP
        /// 2. Wait for the DSP clock to start running
        /// </remarks>
        public void DownloadTEKfile()
        {
            // Both locks are taken, h2l first and then l2h, so no command or interrupt transfer
            // can run while the DSP memory is rewritten. Any other code that needs both locks must
            // take them in this same order, or the two threads can deadlock.
            lock (m_h2lMutex)
            {
                lock (m_l2hMutex)
                {
                    // The firmware image is expected as "modis.tek" in the same folder as the
                    // executing assembly, not in the working directory.
                    string tekFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\modis.tek";
                    if (File.Exists(tekFilePath))
                    {
                        m_tekFile.OpenTekFile(tekFilePath);
                        // An empty record list is treated as a failed load, so the DSP is never
                        // written from an empty image.
                        if (m_tekFile.TekRecordList.Count == 0)
                        {
                            throw new Exception("Failed to Download TEK file");
                        }
                        // Deliberate clearing of obsolete locations follows ...
                        ushort[] data = new ushort[1];
                        // Clock_Lo is zeroed before the image is written. The poll loop below then
                        // waits for it to become nonzero, which shows the DSP clock is running
                        // again. A clock value left over from before the load would end the wait
                        // at once.
                        data[0] = 0;
                        m_ezScopeApi.DspMemWrite(0x011F, data); /* clock_lo */

                        foreach (TekFile.TekRecord record in m_tekFile.TekRecordList)
                        {
                            m_ezScopeApi.DspMemWrite(record.LoadAddress, record.DataWord);
                        }

                        // Wait until the DSP clock runs again
                        ushort clockLo = 0;
                        // The timeout is 1000 ms, polled every 100 ms. The check comes before each
                        // read, so at most 9 reads happen before the exception.
                        int timeRemaining = 1000;
                        const int pollInterval = 100;
                        do
                        {
                            Thread.Sleep(pollInterval);
                            timeRemaining -= pollInterval;
                            if (timeRemaining <= 0)
                            {
                                throw new Exception("DownloadTEKfile Timed Out!");
                            }
                            clockLo = DspMemReadSingle((ushort)DspAddress.Clock_Lo);
                        } while (clockLo == 0);
                    }
                    else
                    {
                        throw new Exception("On: Cannot find TEK file");
                    }
                }
            }
        }

        /// <summary>To get DSP firmware version</summary>
        /// <remarks>1. DSP Memory Read DSP firmware version and format</remarks>
        public void Get_ScopeFirmwareVersion()
        {
            ushort[] data = new ushort[1];
            lock (m_h2lMutex)
            {
                data = m_ezScopeApi.DspMemRead((ushort)DspAddress.Version, 1);
                if (data != null)
                {
                    // The high byte and low byte are formatted as two hex digits each. For
                    // example, 0x0114 becomes "01.14".
                    m_FirmwareVersion = string.Format("{0:X2}", data[0] >> 8) + "." + string.Format("{0:X2}", data[0] & 0xff);
                }
                else
                {
                    // A failed read leaves an empty version string rather than keeping the
                    // previous value.
                    m_FirmwareVersion = string.Empty;
                }
            }
        }

        /// <summary>To read the status register from DSP</summary>
        /// <returns>Dsp status</returns>
        /// <remarks>1. DSP Memory Read DSP status</remarks>
        public Status StatusRegisterRead()
        {
            ushort status;
            Status result;

            lock (m_h2lMutex)
            {
                status = DspMemReadSingle((ushort)DspAddress.Status);
                // Any combination of declared Status flag bits passes. A word with a bit set that
                // no Status member declares throws here.
                if ((status & ~(ushort)(Status.Adc_Running | Status.AuxV_Fail | Status.Wid_Wrapped | Status.Cyl1_Sync_Ok | Status.Power_Down | Status.Host_No_Timeout)) != 0)
                {
                    throw new Exception("StatusRegisterRead: unknown Enumeration = " + status.ToString());
                }
                result = (Status)(Enum.Parse(typeof(Status), status.ToString()));
            }
            return result;
        }

        /// <summary>To start ADC operation</summary>
        /// <returns>Done flag</returns>
        /// <remarks>1. Write configuration in to DSP</remarks>
        public Done_Flag Adc_Start(AdcStartArguments arguments,
            List<ushort> cpldCommands,
            bool auxPowerNeeded,
            out AdcStartReturns returnStruct)
        {
            // The arguments, CPLD commands and aux-power choice are saved so that Adc_Restart can
            // replay this exact start after a dead ADC is detected.
            m_adcStartArguments = arguments;
            m_adcStartCpldCommands = cpldCommands;
            m_adcStartAuxPowerNeeded = auxPowerNeeded;
            // The CPLD commands and the aux supply are sent before the start sequence. Each of
            // these calls takes h2l on its own, so the lock below is not yet held here.
            foreach (ushort command in cpldCommands)
            {
                Outport_Set(command);
            }
            if (auxPowerNeeded)
            {
                Aux_Supply_On();
            }
            else
            {
                Aux_Supply_Off();
            }
            lock (m_h2lMutex)
            {
                // L2H interrupts are enabled before the start command, so a captured-waveform
                // notice raised right after the start is not missed. Adc_Stop disables them again.
                this.EzScopeApi.L2hInterruptEnable();
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[31];
                instructions[0].dspAddress = (ushort)DspAddress.Chan1_Config;
                instructions[0].dspData = (ushort)arguments.chan1_config;
                instructions[1].dspAddress = (ushort)DspAddress.Chan2_Config;
                instructions[1].dspData = (ushort)arguments.chan2_config;
                instructions[2].dspAddress = (ushort)DspAddress.Chan3_Config;
                instructions[2].dspData = (ushort)arguments.chan3_config;
                instructions[3].dspAddress = (ushort)DspAddress.Chan4_Config;
                instructions[3].dspData = (ushort)arguments.chan4_config;
                instructions[4].dspAddress = (ushort)DspAddress.Sweep;
                instructions[4].dspData = (ushort)arguments.sweep;
                instructions[5].dspAddress = (ushort)DspAddress.Trig_Mode;
                instructions[5].dspData = (ushort)arguments.trig_mode;
                instructions[6].dspAddress = (ushort)DspAddress.Trig_Channel;
                instructions[6].dspData = (ushort)arguments.trig_channel;
                instructions[7].dspAddress = (ushort)DspAddress.Trig_Level;
                instructions[7].dspData = arguments.trig_level;
                instructions[8].dspAddress = (ushort)DspAddress.Trig_Slope;
                instructions[8].dspData = (ushort)arguments.trig_slope;
                instructions[9].dspAddress = (ushort)DspAddress.Trig_Cyl;
                instructions[9].dspData = (ushort)arguments.trig_cyl;
                instructions[10].dspAddress = (ushort)DspAddress.Ign_Type;
                instructions[10].dspData = (ushort)arguments.ign_type;
                instructions[11].dspAddress = (ushort)DspAddress.Num_Cyl;
                instructions[11].dspData = (ushort)arguments.num_cyl;
                instructions[12].dspAddress = (ushort)DspAddress.Stroke;
                instructions[12].dspData = arguments.engineStroke;
                instructions[13].dspAddress = (ushort)DspAddress.Cyl1_Polarity;
                instructions[13].dspData = arguments.polarityCylinder1;
                instructions[14].dspAddress = (ushort)DspAddress.Pulse_Thresh1A;
                instructions[14].dspData = arguments.pulse_threshold1A;
                instructions[15].dspAddress = (ushort)DspAddress.Pulse_Thresh2A;
                instructions[15].dspData = arguments.pulse_threshold2A;
                instructions[16].dspAddress = (ushort)DspAddress.Pulse_Thresh1B;
                instructions[16].dspData = arguments.pulse_threshold1B;
                instructions[17].dspAddress = (ushort)DspAddress.Pulse_Thresh2B;
                instructions[17].dspData = arguments.pulse_threshold2B;
                instructions[18].dspAddress = (ushort)DspAddress.Pulse_Slope1;
                instructions[18].dspData = (ushort)arguments.pulse_slope1;
                instructions[19].dspAddress = (ushort)DspAddress.Pulse_Slope2;
                instructions[19].dspData = (ushort)arguments.pulse_slope2;
                instructions[20].dspAddress = (ushort)DspAddress.Pulse_Scale1;
                instructions[20].dspData = arguments.pulse_scale1;
                instructions[21].dspAddress = (ushort)DspAddress.Pulse_Scale2;
                instructions[21].dspData = arguments.pulse_scale2;
                instructions[22].dspAddress = (ushort)DspAddress.Chan1_Offset;
                instructions[22].dspData = arguments.chan1_offset;
                instructions[23].dspAddress = (ushort)DspAddress.Chan1_Span;
                instructions[23].dspData = arguments.chan1_span;
                instructions[24].dspAddress = (ushort)DspAddress.Chan2_Offset;
                instructions[24].dspData = arguments.chan2_offset;
                instructions[25].dspAddress = (ushort)DspAddress.Chan2_Span;
                instructions[25].dspData = arguments.chan2_span;
                instructions[26].dspAddress = (ushort)DspAddress.Chan3_Offset;
                instructions[26].dspData = arguments.chan3_offset;
                instructions[27].dspAddress = (ushort)DspAddress.Chan3_Span;
                instructions[27].dspData = arguments.chan3_span;
                instructions[28].dspAddress = (ushort)DspAddress.Chan4_Offset;
                instructions[28].dspData = arguments.chan4_offset;
                instructions[29].dspAddress = (ushort)DspAddress.Chan4_Span;
                instructions[29].dspData = arguments.chan4_span;
                // Done_Flag is the last write and is reset to Clear. The DSP signals completion by
                // writing a result code into this word.
                instructions[30].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[30].dspData = (ushort)Done_Flag.Clear;
                // Execute start sequence
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Adc_Start, instructions);
                Done_Flag df = EnumerateDoneFlag(result);
                if (df == Done_Flag.Success)
                {
                    m_ADC_Running = true;
                }
                // Retrieve all dsp memory to give to host as feedback
                ushort[] data = DspMemReadAll();
                if (data != null)
                {
                    returnStruct.status = (Status)data[DspAddressIndex(DspAddress.Status)];
                    returnStruct.sweep_res = data[DspAddressIndex(DspAddress.Sweep_Res)];
                    returnStruct.arg1_channel1PeriodMultiplier = data[DspAddressIndex(DspAddress.Arg1)];
                    returnStruct.arg2_channel1PeriodDivisor = data[DspAddressIndex(DspAddress.Arg2)];
                    returnStruct.arg3_channel2PeriodMultiplier = data[DspAddressIndex(DspAddress.Arg3)];
                    returnStruct.arg4_channel2PeriodDivisor = data[DspAddressIndex(DspAddress.Arg4)];
                }
                else
                {
                    // When the DSP memory cannot be read, placeholder returns are filled in. The
                    // divisors are set to 1 so that a caller computing a period never divides by
                    // zero.
                    returnStruct.status = Status.Power_Down;
                    returnStruct.sweep_res = 500;
                    returnStruct.arg1_channel1PeriodMultiplier = 0;
                    returnStruct.arg2_channel1PeriodDivisor = 1;
                    returnStruct.arg3_channel2PeriodMultiplier = 0;
                    returnStruct.arg4_channel2PeriodDivisor = 1;
                    df = Done_Flag.Err_NoData;
                }
                // this is reset now for each new scope run
                Reset_RpmMinMax();
                // The cylinder count is kept for IgnitionWaveform_get, which fetches one trace per
                // cylinder.
                m_numberOfCylinders = (ushort)arguments.num_cyl;   // save for later use
                return df;
            }
        }

        /// <summary>To restart ADC operation done when ADC fails to report data</summary>
        /// <param name="restartAdc">Selection to enable/disable ADC to run</param>
        /// <remarks>1. Restart ADC for the assumption of ADC failing to report data.</remarks>
        protected void Adc_Restart(bool restartAdc)
        {
            // Recovery is a full power cycle followed by a firmware reload. The order matters: a
            // reload needs power, and the reload resets the DSP memory.
            PowerOff();
            PowerOn();
            DownloadTEKfile();
            // After a reload the silo level is reset to 0 over 1, so any ratio computed from it
            // stays defined.
            m_SiloLvlDen = 1; // Prevent Divide by 0
            m_SiloLvlNum = 0;

            // The ADC is restarted only if it was running when the failure was seen. Otherwise the
            // unit is left reloaded but idle.
            if (restartAdc)
            {
                AdcStartReturns startReturns = new AdcStartReturns();
                Adc_Start(m_adcStartArguments, m_adcStartCpldCommands, m_adcStartAuxPowerNeeded, out startReturns);
            }
        }

        /// <summary>To stop ADC operation</summary>
        /// <param name="arguments">Selection to desired power mode of ADC</param>
        /// <returns>Done flag</returns>
        /// <remarks>1. Stop ADC operation.</remarks>
        public Done_Flag Adc_Stop(AdcStopArguments arguments, out AdcStopReturns returnStruct)
        {
            lock (m_h2lMutex)
            {
                this.EzScopeApi.L2hInterruptDisable();
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[2];
                instructions[0].dspAddress = (ushort)DspAddress.Arg1;
                instructions[0].dspData = (ushort)arguments.arg1_adcPowerDownMode;
                instructions[1].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[1].dspData = (ushort)Done_Flag.Clear;
                // Execute stop sequence
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Adc_Stop, instructions);
                Done_Flag df = EnumerateDoneFlag(result);
                // The running flag is cleared even if the stop command fails. This means a later
                // dead-ADC restart will not start the ADC again.
                m_ADC_Running = false;
                // retrieve all dsp memory to give to host as feedback
                ushort[] data = DspMemReadAll();
                if (data != null)
                {
                    returnStruct.status = (Status)data[DspAddressIndex(DspAddress.Status)];
                    ushort uHi, uLo;
                    uHi = data[DspAddressIndex(DspAddress.Oldest_Wid_Hi)];
                    uLo = data[DspAddressIndex(DspAddress.Oldest_Wid_Lo)];
                    // Each wid is a 32-bit value split across a Hi word and a Lo word. For
                    // example, Hi 0x0001 and Lo 0x2345 give 0x00012345.
                    returnStruct.oldest_wid = ((UInt32)uHi << 16) | uLo;
                    uHi = data[DspAddressIndex(DspAddress.Newest_Wid_Hi)];
                    uLo = data[DspAddressIndex(DspAddress.Newest_Wid_Lo)];
                    returnStruct.newest_wid = ((UInt32)uHi << 16) | uLo;
                    uHi = data[DspAddressIndex(DspAddress.Wid_Hi)];
                    uLo = data[DspAddressIndex(DspAddress.Wid_Lo)];
                    returnStruct.last_wid = ((UInt32)uHi << 16) | uLo;
                    Common.Library.BufferCalcuations.CalculateBufPosAndSizeFromAdcStopWids(returnStruct.oldest_wid, returnStruct.newest_wid, returnStruct.last_wid, out returnStruct.buffSize, out returnStruct.buffPosition);
                }
                else
                {
                    returnStruct.status = Status.Power_Down;
                    returnStruct.oldest_wid = 0;
                    returnStruct.newest_wid = 0;
                    returnStruct.last_wid = 0;
                    returnStruct.buffSize = 0;
                    returnStruct.buffPosition = 0;
                    df = Done_Flag.Err_NoData;
                }
                return df;
            }
        }

        /// <summary>To read ADC value</summary>
        /// <returns>Done flag</returns>
        /// <remarks>1. Read ADC value.</remarks>
        public Done_Flag Adc_Read(out ushort chan1, out ushort chan2, out ushort chan3, out ushort chan4)
        {
            chan1 = 0;
            chan2 = 0;
            chan3 = 0;
            chan4 = 0;
            lock (m_h2lMutex)
            {
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[2];
                instructions[0].dspAddress = (ushort)DspAddress.Arg1;
                instructions[0].dspData = 0;
                instructions[1].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[1].dspData = (ushort)Done_Flag.Clear;
                // Execute read sequence
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Adc_Read, instructions);
                Done_Flag df = EnumerateDoneFlag(result);
                if (df == Done_Flag.Success)
                {
                    chan1 = DspMemReadSingle((ushort)DspAddress.Arg1);
                    chan2 = DspMemReadSingle((ushort)DspAddress.Arg2);
                    chan3 = DspMemReadSingle((ushort)DspAddress.Arg3);
                    chan4 = DspMemReadSingle((ushort)DspAddress.Arg4);
                }
                return df;
            }
        }

        /// <summary>To capture waveform</summary>
        /// <returns>Done flag</returns>
        /// <remarks>1. Capture waveform.</remarks>
        public Done_Flag Waveform_Capture(WaveformCaptureArguments arguments)
        {
            lock (m_h2lMutex)
            {
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[5];
                instructions[0].dspAddress = (ushort)DspAddress.Arg1;
                instructions[0].dspData = arguments.arg1_preTriggerDataCount;
                instructions[1].dspAddress = (ushort)DspAddress.Arg2;
                instructions[1].dspData = arguments.arg2_minimumTotalDataCount;
                instructions[2].dspAddress = (ushort)DspAddress.Arg3;
                instructions[2].dspData = arguments.arg3_maximumTotalDataCount;
                instructions[3].dspAddress = (ushort)DspAddress.Trig_Auto_Delay;
                instructions[3].dspData = arguments.trig_auto_delay;
                instructions[4].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[4].dspData = (ushort)Done_Flag.Clear;
                // Execute capture sequence
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Waveform_Capture, instructions);
                Done_Flag df = EnumerateDoneFlag(result);
                // Err_Adc_Dead also covers any unknown done code (see EnumerateDoneFlag). In that
                // case the whole unit is power-cycled and reloaded before the code is returned to
                // the caller.
                if (df == Done_Flag.Err_Adc_Dead)
                {
                    Adc_Restart(m_ADC_Running);
                }
                return df;
            }
        }

        /// <summary>To retreive the wave to be shown</summary>
        /// <returns>Done flag</returns>
        /// <remarks>1. Retreive wave to show.</remarks>
        public Done_Flag Waveform_get(WaveformGetArguments arguments, out WaveformReadyReturns returnStruct)
        {
            lock (m_h2lMutex)
            {
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[6];
                instructions[0].dspAddress = (ushort)DspAddress.Wid_Hi;
                // The 32-bit wid is split for the DSP. For example, 0x00012345 sends Hi 0x0001 and
                // Lo 0x2345. A wid of 0 selects the most recent waveform.
                instructions[0].dspData = (ushort)(((ulong)arguments.wid >> 16) & 0xffff);
                instructions[1].dspAddress = (ushort)DspAddress.Wid_Lo;
                instructions[1].dspData = (ushort)((ulong)arguments.wid & 0xffff);
                instructions[2].dspAddress = (ushort)DspAddress.Arg1;
                instructions[2].dspData = arguments.arg1_dataCount;
                instructions[3].dspAddress = (ushort)DspAddress.Arg2;
                instructions[3].dspData = (ushort)arguments.arg2_channel;
                instructions[4].dspAddress = (ushort)DspAddress.Arg3;
                // Arg3 is always 1 here. The inline comment labels it Get_All_Data.
                instructions[4].dspData = 1;        // Get_All_Data
                instructions[5].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[5].dspData = (ushort)Done_Flag.Clear;
                // Execute read waveform sequence
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Waveform_Get, instructions);
                Done_Flag df = EnumerateDoneFlag(result);
                if (df == Done_Flag.Success)
                {
                    // A single block read returns the whole parameter area. The result fields are
                    // then indexed in it with DspAddressIndex.
                    ushort[] data = DspMemReadAll();
                    if (data != null)
                    {
                        returnStruct.last_wid = ((UInt32)data[DspAddressIndex(DspAddress.Wid_Hi)] << 16);
                        returnStruct.last_wid += (data[DspAddressIndex(DspAddress.Wid_Lo)]);
                        returnStruct.oldest_wid = ((UInt32)data[DspAddressIndex(DspAddress.Oldest_Wid_Hi)] << 16);
                        returnStruct.oldest_wid += (data[DspAddressIndex(DspAddress.Oldest_Wid_Lo)]);
                        returnStruct.newest_wid = ((UInt32)data[DspAddressIndex(DspAddress.Newest_Wid_Hi)] << 16);
                        returnStruct.newest_wid += (data[DspAddressIndex(DspAddress.Newest_Wid_Lo)]);
                        m_SiloLvlDen = data[DspAddressIndex(DspAddress.Silo_Lvl_Den)];
                        m_SiloLvlNum = data[DspAddressIndex(DspAddress.Silo_Lvl_Num)];
                        returnStruct.argx1_numberLeadingBlankDataPoints = data[DspAddressIndex(DspAddress.ArgX1)];
                        returnStruct.argx2_numberTrailingBlankDataPoints = data[DspAddressIndex(DspAddress.ArgX2)];
                        ushort buff_ptr = data[DspAddressIndex(DspAddress.Buff_Ptr)];
                        // The samples are read from the buffer address the DSP reports in
                        // Buff_Ptr. The count read is the count requested, not a count returned by
                        // the DSP.
                        returnStruct.data = m_ezScopeApi.DspMemRead(buff_ptr, arguments.arg1_dataCount);
                    }
                    else
                    {
                        returnStruct.last_wid = 0U;
                        returnStruct.oldest_wid = 0U;
                        returnStruct.newest_wid = 0U;
                        m_SiloLvlDen = 1;
                        m_SiloLvlNum = 0;
                        returnStruct.argx1_numberLeadingBlankDataPoints = 0;
                        returnStruct.argx2_numberTrailingBlankDataPoints = 0;
                        returnStruct.data = null;
                        df = Done_Flag.Err_NoData;
                    }
                }
                else
                {
                    returnStruct.last_wid = 0U;
                    returnStruct.oldest_wid = 0U;
                    returnStruct.newest_wid = 0U;
                    // On failure the silo level falls back to 0 over 1, so any ratio computed from
                    // it stays defined.
                    m_SiloLvlDen = 1;
                    m_SiloLvlNum = 0;
                    returnStruct.argx1_numberLeadingBlankDataPoints = 0;
                    returnStruct.argx2_numberTrailingBlankDataPoints = 0;
                    returnStruct.data = null;
                }
                if (df == Done_Flag.Err_Adc_Dead)
                {
                    Adc_Restart(m_ADC_Running);
                }
                return df;
            }
        }

        public Done_Flag IgnitionWaveform_get(IgnitionWaveformGetArguments arguments, out IgnitionWaveformReadyReturns returnStruct)
        {
            lock (m_h2lMutex)
            {
                Done_Flag df = Done_Flag.Err_NoData;
                // The cylinder count comes from the last Adc_Start. A count of 0 means no start
                // has happened yet, and that throws.
                if (m_numberOfCylinders != 0)
                {
                    const int numberOfPointsPerCylinder = 500;     // Do not change. Driver only expects this.
                    // The combined trace is 500 points per cylinder, laid out back to back. For
                    // example, 4 cylinders give 2000 points, with cylinder 2 at offset 500.
                    ushort[] canonicalKvWaveform = new ushort[m_numberOfCylinders * numberOfPointsPerCylinder];
                    int offset = 0;
                    for (int cylinder = 1; cylinder <= m_numberOfCylinders; cylinder++)
                    {
                        ushort[] eachCylKvTrace;
                        arguments.arg3_cylinder = (Cylinder)cylinder;
                        df = KvCylForm_Get(arguments, out eachCylKvTrace);
                        // The first failed cylinder stops the loop. The slots of that cylinder and
                        // all later ones stay zero, and df carries the failure code.
                        if ((df != Done_Flag.Success) || (eachCylKvTrace == null)) break;
                        Array.Copy(eachCylKvTrace, 0, canonicalKvWaveform, offset, numberOfPointsPerCylinder);
                        offset += numberOfPointsPerCylinder;
                    }
                    // The array is returned even when the loop broke early. It is replaced with
                    // null only if the parameter read below fails.
                    returnStruct.data = canonicalKvWaveform;
                    ushort[] data = DspMemReadAll();
                    if (data != null)
                    {
                        returnStruct.last_wid = ((UInt32)data[DspAddressIndex(DspAddress.Wid_Hi)] << 16);
                        returnStruct.last_wid += (data[DspAddressIndex(DspAddress.Wid_Lo)]);
                        returnStruct.oldest_wid = ((UInt32)data[DspAddressIndex(DspAddress.Oldest_Wid_Hi)] << 16);
                        returnStruct.oldest_wid += (data[DspAddressIndex(DspAddress.Oldest_Wid_Lo)]);
                        returnStruct.newest_wid = ((UInt32)data[DspAddressIndex(DspAddress.Newest_Wid_Hi)] << 16);
                        returnStruct.newest_wid += (data[DspAddressIndex(DspAddress.Newest_Wid_Lo)]);
                        m_SiloLvlDen = data[DspAddressIndex(DspAddress.Silo_Lvl_Den)];
                        m_SiloLvlNum = data[DspAddressIndex(DspAddress.Silo_Lvl_Num)];
                    }
                    else
                    {
                        returnStruct.last_wid = 0U;
                        returnStruct.oldest_wid = 0U;
                        returnStruct.newest_wid = 0U;
                        m_SiloLvlDen = 1;
                        m_SiloLvlNum = 0;
                        returnStruct.data = null;
                        df = Done_Flag.Err_NoData;
                    }
                }
                else
                {
                    throw new Exception("IgnitionWaveform_get: Invalid Number of Cylinders Error = " + m_numberOfCylinders.ToString());
                }
                if (df == Done_Flag.Err_Adc_Dead)
                {
                    Adc_Restart(m_ADC_Running);
                }
                return df;
            }
        }

        /// <summary>To Setup the cplds as needed</summary>
        /// <param name="channel">CPLD Channel</param>
        /// <param name="scale">CPLD Scale</param>
        /// <param name="coupling">CPLD Coupling</param>
        /// <returns>Done flag</returns>
        /// <remarks>1. Setup the cplds as needed.</remarks>
        public Done_Flag Outport_Set(Cpld.ScopeChannel channel,
            Cpld.ScopeScale scale,
            Cpld.ScopeCoupling coupling)
        {
            return Outport_Set(m_cpld.Set(channel, scale, coupling));
        }

        /// <summary>To set the cpld for dmm leads</summary>
        /// <param name="dmmLeads">CPLD Dmm leads setting</param>
        /// <returns>Done flag</returns>
        /// <remarks>1. To set the cpld for dmm leads.</remarks>
        public Done_Flag Outport_Set(Cpld.DmmLeads dmmLeads)
        {
            return Outport_Set(m_cpld.Set(dmmLeads));
        }

        /// <summary>To set the cpld for dmm mode</summary>
        /// <param name="dmmMode">CPLD Dmm mode setting</param>
        /// <returns>Done flag</returns>
        /// <remarks>1. To set the cpld for dmm mode.</remarks>
        public Done_Flag Outport_Set(Cpld.DmmMode dmmMode)
        {
            return Outport_Set(m_cpld.Set(dmmMode));
        }

        /// <summary>To set the cpld for dmm power</summary>
        /// <param name="dmmPower">CPLD Dmm power</param>
        /// <returns>Done flag</returns>
        /// <remarks>1. To set the cpld for dmm power.</remarks>
        public Done_Flag Outport_Set(Cpld.DmmPower dmmPower)
        {
            return Outport_Set(m_cpld.Set(dmmPower));
        }

        /// <summary>To set the cpld for dmm DspOhmsScale in Revision 4</summary>
        /// <param name="dspOhmsScale">CPLD DspOhms scale bits</param>
        /// <returns>Done flag</returns>
        /// <remarks>1. To set the cpld for DspOhms scale in revision 4 of cpld.</remarks>
        public Done_Flag Outport_Set(Cpld.DspOhmsScaleM4 dspOhmsScale)
        {
            return Outport_Set(m_cpld.Set(dspOhmsScale));
        }

        /// <summary>To set the cpld for dmm DspOhmsScale in Revision 5</summary>
        /// <param name="dspOhmsScale">CPLD DspOhms scale bits</param>
        /// <returns>Done flag</returns>
        /// <remarks>1. To set the cpld for DspOhms scale in revision 5 of cpld.</remarks>
        public Done_Flag Outport_Set(Cpld.DspOhmsScaleM5 dspOhmsScale)
        {
            return Outport_Set(m_cpld.Set(dspOhmsScale));
        }

        /// <summary>To Setup the cpld for dmm control, outport setting, Vin selects etc.</summary>
        /// <param name="dataStream">CPLD Dmm Conrol</param>
        /// <returns>Done flag</returns>
        /// <remarks>1. to setup the cpld for dmm control, outport setting, Vin selects etc.</remarks>
        private Done_Flag Outport_Set(ushort dataStream)
        {
            lock (m_h2lMutex)
            {
                // CPLD commands are limited to 11 bits, so the largest accepted value is 2047
                // (0x07FF).
                if (dataStream > 2047)
                {
                    throw new Exception("Outport_Set: Invalid CPLD value = " + dataStream.ToString());
                }
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[2];
                instructions[0].dspAddress = (ushort)DspAddress.Arg1;
                instructions[0].dspData = dataStream;
                instructions[1].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[1].dspData = (ushort)Done_Flag.Clear;
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.OutPort_SET, instructions);
                return EnumerateDoneFlag(result);
            }
        }

        /// <summary>To turn on the auxillary supply(when ADC is off)</summary>
        /// <returns>Done flag</returns>
        /// <remarks>1. Turn on the auxillary supply only when ADC is off.</remarks>
        public Done_Flag Aux_Supply_On()
        {
            lock (m_h2lMutex)
            {
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[1];
                instructions[0].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[0].dspData = (ushort)Done_Flag.Clear;
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Aux_Supply_On, instructions);
                return EnumerateDoneFlag(result);
            }
        }

        /// <summary>To turn of the auxillary supply(when ADC is off)</summary>
        /// <returns>Done flag</returns>
        /// <remarks>1. to turn of the auxillary supply.</remarks>
        public Done_Flag Aux_Supply_Off()
        {
            lock (m_h2lMutex)
            {
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[1];
                instructions[0].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[0].dspData = (ushort)Done_Flag.Clear;
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Aux_Supply_Off, instructions);
                return EnumerateDoneFlag(result);
            }
        }

        /// <summary>To set the potentiometer setting from host</summary>
        /// <param name="arguments">Arguments containing the settings</param>
        /// <returns>Done flag</returns>
        /// <remarks>1. to set the potentiometer setting from host.</remarks>
        public Done_Flag Dpot_Set(DpotSetArguments arguments)
        {
            lock (m_h2lMutex)
            {
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[2];
                instructions[0].dspAddress = (ushort)DspAddress.Arg1;
                instructions[0].dspData = arguments.potentiometerSetting8bit;
                instructions[1].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[1].dspData = (ushort)Done_Flag.Clear;
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Dpot_SET, instructions);
                return EnumerateDoneFlag(result);
            }
        }

        /// <summary>Function to determine the dsp connectivity to the host</summary>
        /// <param name="arguments">Arguments to check the Dsp commo</param>
        /// <returns>Done flag</returns>
        /// <remarks>1. Determine the dsp connectivity to the host.</remarks>
        public Done_Flag Comm_Check(CommCheckArguments arguments)
        {
            lock (m_h2lMutex)
            {
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[2];
                instructions[0].dspAddress = (ushort)DspAddress.Arg1;
                instructions[0].dspData = (ushort)arguments.l2hResponse;
                instructions[1].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[1].dspData = (ushort)Done_Flag.Clear;
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Comm_Check, instructions);
                return EnumerateDoneFlag(result);
            }
        }

        /// <summary>To get the averages.</summary>
        /// <returns>Done flag</returns>
        /// <remarks>1. Finding the averages of a waveform.</remarks>
        public Done_Flag Get_Averages(out GetAveragesReturns returnStruct)
        {
            lock (m_h2lMutex)
            {
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[1];
                instructions[0].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[0].dspData = (ushort)Done_Flag.Clear;
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Get_Averages, instructions);
                Done_Flag df = EnumerateDoneFlag(result);
                ushort[] data = DspMemReadAll();
                if (data != null)
                {
                    returnStruct.arg1_averageAdcChannel1 = data[DspAddressIndex(DspAddress.Arg1)];
                    returnStruct.arg2_averageAdcChannel2 = data[DspAddressIndex(DspAddress.Arg2)];
                    returnStruct.arg3_averageAdcChannel3 = data[DspAddressIndex(DspAddress.Arg3)];
                    returnStruct.arg4_averageAdcChannel4 = data[DspAddressIndex(DspAddress.Arg4)];
                    returnStruct.chan1_Min = data[DspAddressIndex(DspAddress.Chan1_Min)];
                    returnStruct.chan1_Max = data[DspAddressIndex(DspAddress.Chan1_Max)];
                    returnStruct.chan2_Min = data[DspAddressIndex(DspAddress.Chan2_Min)];
                    returnStruct.chan2_Max = data[DspAddressIndex(DspAddress.Chan2_Max)];
                    returnStruct.chan3_Min = data[DspAddressIndex(DspAddress.Chan3_Min)];
                    returnStruct.chan3_Max = data[DspAddressIndex(DspAddress.Chan3_Max)];
                    returnStruct.chan4_Min = data[DspAddressIndex(DspAddress.Chan4_Min)];
                    returnStruct.chan4_Max = data[DspAddressIndex(DspAddress.Chan4_Max)];
                }
                else
                {
                    returnStruct.arg1_averageAdcChannel1 = 0;
                    returnStruct.arg2_averageAdcChannel2 = 0;
                    returnStruct.arg3_averageAdcChannel3 = 0;
                    returnStruct.arg4_averageAdcChannel4 = 0;
                    returnStruct.chan1_Min = 0;
                    returnStruct.chan1_Max = 0;
                    returnStruct.chan2_Min = 0;
                    returnStruct.chan2_Max = 0;
                    returnStruct.chan3_Min = 0;
                    returnStruct.chan3_Max = 0;
                    returnStruct.chan4_Min = 0;
                    returnStruct.chan4_Max = 0;
                    df = Done_Flag.Err_NoData;
                }
                if (df == Done_Flag.Err_Adc_Dead)
                {
                    Adc_Restart(m_ADC_Running);
                }
                return df;
            }
        }

        /// <summary>To get rpm</summary>
        /// <returns>Done flag</returns>
        /// <remarks>1. Find the rpm.</remarks>
        public Done_Flag Get_Rpm(out GetRpmReturns returnStruct)
        {
            Done_Flag df = Done_Flag.Success;

            lock (m_h2lMutex)
            {
                ushort[] data = new ushort[2];
                // Only the single Rpm word is read, so this does not issue a DSP command.
                data = m_ezScopeApi.DspMemRead((ushort)DspAddress.Rpm, 1);
                if (data != null)
                {
                    returnStruct.rpm = data[0];
                    // Determine min & max (sticky values - never changes until subsequent adc start sequence)
                    if (m_RpmMaxValue < returnStruct.rpm)
                    {
                        m_RpmMaxValue = returnStruct.rpm;
                    }

                    // The minimum starts at 0xFFFF, so the first reading always becomes the new
                    // minimum.
                    if (m_RpmMinValue > returnStruct.rpm)
                    {
                        m_RpmMinValue = returnStruct.rpm;
                    }
                    returnStruct.rpmMax = m_RpmMaxValue;
                    returnStruct.rpmMin = m_RpmMinValue;
                }
                else
                {
                    returnStruct.rpm = 0;
                    returnStruct.rpmMax = 0;
                    returnStruct.rpmMin = 0;
                    df = Done_Flag.Err_NoData;
                }
                // df here is only ever Success or Err_NoData, so no restart is triggered from this
                // method.
                if (df == Done_Flag.Err_Adc_Dead)
                {
                    Adc_Restart(m_ADC_Running);
                }
                return df;
            }
        }

        /// <summary>
        /// The resolution argument is not used. Only the newest wid is taken from a full parameter
        /// read.
        /// </summary>
        public Done_Flag Get_NewestWid(ushort resolution, out GetNewestWidReturns returnStruct)
        {
            Done_Flag df;

            lock (m_h2lMutex)
            {
                // retrieve wids only
                ushort[] data = DspMemReadAll();
                if (data != null)
                {
                    ushort uHi, uLo;
                    uHi = data[DspAddressIndex(DspAddress.Newest_Wid_Hi)];
                    uLo = data[DspAddressIndex(DspAddress.Newest_Wid_Lo)];
                    returnStruct.newest_wid = ((UInt32)uHi << 16) | uLo;
                    df = Done_Flag.Success;
                }
                else
                {
                    returnStruct.newest_wid = 0;
                    df = Done_Flag.Err_NoData;
                }
                return df;
            }
        }

        public void Reset_RpmMinMax()
        {
            // 0xFFFF is the largest possible RPM value, so any real reading will be lower.
            m_RpmMinValue = 0xffff;  //max value RPM
            m_RpmMaxValue = 0;
        }

        public void Reset_MinMax(ushort[] data)
        {
            lock (m_h2lMutex)
            {
                // The values are written in sequence starting at Chan1_Min. The array order must
                // follow the Chan1_Min..Chan4_Max layout.
                m_ezScopeApi.DspMemWrite((ushort)DspAddress.Chan1_Min, data);
            }
        }
        #endregion


        #region ---PUBLIC FUNCTION FOR DIGITAL MULTIMETER---
        public Done_Flag DmmOn()
        {
            lock (m_h2lMutex)
            {
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[1];
                instructions[0].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[0].dspData = (ushort)Done_Flag.Clear;
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Dmm_On, instructions);
                return EnumerateDoneFlag(result);
            }
        }

        public Done_Flag DmmOff()
        {
            lock (m_h2lMutex)
            {
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[1];
                instructions[0].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[0].dspData = (ushort)Done_Flag.Clear;
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Dmm_Off, instructions);
                return EnumerateDoneFlag(result);
            }
        }

        public Done_Flag DmmAccess(DmmAccessArguments arguments, out DmmAccesReturns returnStruct)
        {
            lock (m_h2lMutex)
            {
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[2];
                instructions[0].dspAddress = (ushort)DspAddress.Arg1;
                instructions[0].dspData = (ushort)arguments.commandcode;
                instructions[1].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[1].dspData = (ushort)Done_Flag.Clear;
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Dmm_Access, instructions);
                Done_Flag done_Flag = EnumerateDoneFlag(result);
                // retrieve the dmm reply to give to host as feedback
                returnStruct.arg1_DmmResponce = DspMemReadSingle((ushort)DspAddress.Arg1);
                return done_Flag;
            }
        }
        #endregion

        #region ---PUBLIC FUNCTION FOR KV PARAMETRICS AND WAVEFORM---
        public Done_Flag KvCylForm_Get(IgnitionWaveformGetArguments arguments, out ushort[] data)
        {
            lock (m_h2lMutex)
            {
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[5];
                instructions[0].dspAddress = (ushort)DspAddress.Wid_Hi;
                instructions[0].dspData = (ushort)(((ulong)arguments.wid >> 16) & 0xffff);
                instructions[1].dspAddress = (ushort)DspAddress.Wid_Lo;
                instructions[1].dspData = (ushort)((ulong)arguments.wid & 0xffff);
                instructions[2].dspAddress = (ushort)DspAddress.Arg2;
                instructions[2].dspData = (ushort)arguments.arg2_channel;
                instructions[3].dspAddress = (ushort)DspAddress.Arg3;
                instructions[3].dspData = (ushort)arguments.arg3_cylinder;
                instructions[4].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[4].dspData = (ushort)Done_Flag.Clear;

                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.KvCylForm_Get, instructions);
                Done_Flag df = EnumerateDoneFlag(result);
                if (df == Done_Flag.Success)
                {
                    // Each kV cylinder trace is a fixed 500 points, which IgnitionWaveform_get
                    // relies on when it copies them.
                    const int numberOfPoints = 500;
                    // Read dsp params, buffer start addr given by Buff_Ptr
                    ushort rbuffptr = DspMemReadSingle((ushort)DspAddress.Buff_Ptr);
                    // A zero buffer pointer means no trace is available, and it is reported as
                    // Err_NoData.
                    if (rbuffptr != 0)
                    {
                        data = m_ezScopeApi.DspMemRead(rbuffptr, numberOfPoints);
                    }
                    else
                    {
                        df = Done_Flag.Err_NoData;
                        data = null;
                    }
                }
                else
                {
                    data = null;
                }
                if (df == Done_Flag.Err_Adc_Dead)
                {
                    Adc_Restart(m_ADC_Running);
                }
                return df;
            }
        }
        public Done_Flag Get_Kv_MinMaxAve(out Get_Kv_MinMaxAveReturns returnStruct)
        {
            lock (m_h2lMutex)
            {
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[1];
                instructions[0].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[0].dspData = (ushort)Done_Flag.Clear;
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Get_Kv_MinMaxAve, instructions);
                Done_Flag df = EnumerateDoneFlag(result);
                if (df == Done_Flag.Success)
                {
                    // Read all dsp mem -> retrieve original request cylNum in (Arg4) and mem start addr (buffptr)
                    ushort[] alldata = DspMemReadAll();
                    if (alldata != null)
                    {
                        ushort buff_ptr = alldata[DspAddressIndex(DspAddress.Buff_Ptr)];
                        // The reply is read as three blocks in a row: min, then max, then ave.
                        // Each block is 1 word holding the cylinder count, followed by 12
                        // cylinders × 6 values. That makes 73 words per block and 219 words in
                        // total.
                        ushort cylnum = alldata[DspAddressIndex(DspAddress.Arg4)];

                        // Read dsp params, buffer start addr given by Buff_Ptr
                        const int recordDataSize = 6;                     // 6 parametrics
                        const int maxCylinders = 12;                        // 12 cylinders max
                        int length = (recordDataSize * maxCylinders) + 1;   // cylinder count + data
                        // Get all 3 * (hdr + cyl)
                        int totalsize = 3 * length;   // total = 3 * length
                        ushort[] data = m_ezScopeApi.DspMemRead(buff_ptr, totalsize);  // read all
                        if (data != null)
                        {
                            returnStruct = new Get_Kv_MinMaxAveReturns();
                            // Point to min
                            ushort[] wrkdata = new ushort[recordDataSize * maxCylinders];
                            Array.Copy(data, 1, wrkdata, 0, recordDataSize * maxCylinders);
                            returnStruct.min = PopulateIgnitionParametrics(wrkdata, data[0], recordDataSize);

                            // Point ahead to max
                            wrkdata = new ushort[recordDataSize * maxCylinders];
                            // The max block starts at word 73. Its count word is data[73] and its
                            // values start at data[74].
                            Array.Copy(data, length + 1, wrkdata, 0, recordDataSize * maxCylinders);
                            returnStruct.max = PopulateIgnitionParametrics(wrkdata, data[length], recordDataSize);

                            // Point ahead to ave
                            wrkdata = new ushort[recordDataSize * maxCylinders];
                            // The ave block's count word is data[146], and its values start at
                            // data[147].
                            Array.Copy(data, (2 * length) + 1, wrkdata, 0, recordDataSize * maxCylinders);
                            returnStruct.ave = PopulateIgnitionParametrics(wrkdata, data[2 * length], recordDataSize);
                        }
                        else
                        {
                            returnStruct = new Get_Kv_MinMaxAveReturns();
                            df = Done_Flag.Err_NoData;
                        }
                    }
                    else
                    {
                        returnStruct = new Get_Kv_MinMaxAveReturns();
                        df = Done_Flag.Err_NoData;
                    }
                }
                else
                {
                    returnStruct = new Get_Kv_MinMaxAveReturns();
                }
                if (df == Done_Flag.Err_Adc_Dead)
                {
                    Adc_Restart(m_ADC_Running);
                }

                return df;
            }
        }

        public Done_Flag Reset_Kv_MinMaxAve()
        {
            lock (m_h2lMutex)
            {
                EzScopeApi.Instruction[] instructions = new EzScopeApi.Instruction[1];
                instructions[0].dspAddress = (ushort)DspAddress.Done_Flag;
                instructions[0].dspData = (ushort)Done_Flag.Clear;
                ushort result = m_ezScopeApi.Command((ushort)H2L_Msg.Reset_Kv_MinMaxAve, instructions);
                Done_Flag done_Flag = EnumerateDoneFlag(result);
                if (done_Flag == Done_Flag.Err_Adc_Dead)
                {
                    Adc_Restart(m_ADC_Running);
                }
                return done_Flag;
            }
        }
        private const int MaxNumberOfCylinders = 12; // Max defined by driver
        private const int m_numberOfPointsPerCylinder = 500;     // Do not change. Driver only expects this.
        #endregion

        #region ---PUBLIC FUNCTION FOR HOST COMMUNICATION---

        /*!
         * @brief Returns to Wid captured information from LSdriver to the Ci*
         * @Return WaveformCapturedReturns ie structure to enilist the capture information recived.
         */

        public WaveformCapturedReturns Waveform_Captured(uint timeout)
        {
            lock (m_l2hMutex)
            {
                EzScopeApi.DspInterruptResponse response = m_ezScopeApi.DspInterruptTransferIn(timeout);
                WaveformCapturedReturns returnStruct = new WaveformCapturedReturns();
                if (m_EndPointAbort || !(response.xfer))
                {
                    // Host has pressed Abort to complete the transaction or it has timed out
                    returnStruct.abort = true;
                    return returnStruct;
                }
                if (response.parameters == null)
                {
                    throw new Exception("Waveform_Captured: null rawData");
                }
                if (response.parameters.Length < 12)
                {
                    throw new Exception("Waveform_Captured: invalid number of parameters");
                }
                ushort hi = response.parameters[1];
                if (!Enum.IsDefined(typeof(L2H_Msg), hi))
                {
                    // Host has pressed Abort to complete the transaction
                    returnStruct.abort = true;
                    return returnStruct;
                }
                L2H_Msg msg = (L2H_Msg)(Enum.Parse(typeof(L2H_Msg), hi.ToString()));
                if (msg != L2H_Msg.Waveform_Captured)
                {
                    throw new Exception("Waveform_Captured: Wrong L2H message = " + msg.ToString());
                }
                returnStruct.argx1_numberOfPointsCaptured = response.parameters[2];
                ushort capturedTriggerMode = response.parameters[3];
                returnStruct.argx2_actualTriggerMode = (Trig_Mode)(Enum.Parse(typeof(Trig_Mode), capturedTriggerMode.ToString()));
                returnStruct.wid = ((uint)response.parameters[7] << 16) | response.parameters[6];
                return returnStruct;
            }
        }

        /// <summary>
        /// Purges any pending DSP interrupt transfer.
        /// </summary>
        public void PurgeL2H()
        {
            lock (m_l2hMutex)
            {
                m_ezScopeApi.PurgeDspInterrupt();
            }
        }

        public void CancelL2H()
        {
            if (m_ezScopeApi.CancelDspInterrupt() == false)
            {
                Common.Library.Logging.Debug("CancelL2H: Failed to CancelDspInterrupt");
            }
        }
        #endregion
        #region ---PRIVATE FUNCTION MEMBERS---
        private ushort DspMemReadSingle(ushort address)
        {
            ushort[] data = m_ezScopeApi.DspMemRead(address, 1);
            if (data == null) return 0;
            return data[0];
        }
        private ushort[] DspMemReadAll()
        {
            // This reads from Mem_Start through Product_Id inclusive: 0x14F − 0x100 + 1 = 80
            // words. The result is indexed with DspAddressIndex.
            return m_ezScopeApi.DspMemRead((ushort)DspAddress.Mem_Start, DspAddressIndex(DspAddress.Product_Id) + 1);
        }

        private int DspAddressIndex(DspAddress address)
        {
            // This gives the offset from Mem_Start. For example, Status (0x101) maps to index 1
            // and Rpm (0x113) maps to index 19.
            return ((ushort)address - (ushort)DspAddress.Mem_Start);
        }
        private Done_Flag EnumerateDoneFlag(ushort rawDoneFlag)
        {
            if (!Enum.IsDefined(typeof(Done_Flag), rawDoneFlag))
            {
                // Any code the driver does not recognize is mapped to Err_Adc_Dead, and callers
                // react to that with a full restart.
                return Done_Flag.Err_Adc_Dead; // unknown Done_Flag, return Err_Adc_Dead (We could return Clear, but Scope seems to stop.)
            }

            return ((Done_Flag)(Enum.Parse(typeof(Done_Flag), rawDoneFlag.ToString())));
        }

        private CylinderParametrics[] PopulateIgnitionParametrics(ushort[] rawData, int numberOfCylinders, int recordSize)
        {
            // A count above 12 would read past the 72 words supplied for each block.
            if (numberOfCylinders > MaxNumberOfCylinders)
            {
                throw new Exception("PopulateIgnitionParametrics: too many Cylinders returned");
            }
            CylinderParametrics[] cylinderParametrics = new CylinderParametrics[numberOfCylinders];
            int index = 0;
            for (int cylinder = 0; cylinder < numberOfCylinders; cylinder++)
            {
                // All six values of a cylinder must fit inside rawData before any of them is read.
                if ((index + (NumberOfCylinderParametrics - 1)) >= rawData.Length)
                {
                    throw new Exception("PopulateIgnitionParametrics: bad array size");
                }
                cylinderParametrics[cylinder].peak1 = rawData[index];
                cylinderParametrics[cylinder].peak2 = rawData[index + 1];
                cylinderParametrics[cylinder].spark1 = rawData[index + 2];
                cylinderParametrics[cylinder].spark2 = rawData[index + 3];
                cylinderParametrics[cylinder].burntime1 = rawData[index + 4];
                cylinderParametrics[cylinder].burntime2 = rawData[index + 5];
                index += recordSize;
            }
            return cylinderParametrics;
        }
        private const int NumberOfCylinderParametrics = 6;
        #endregion

        #region ---MULTIMETER AND RELATED FUNCTIONs---

        private const byte DMM_WRITE_ACK = 0xFA;
        private const UInt16 MM_DIODE_LEAD_CONTROL = 0x0400;
        private const UInt16 MM_VOLT_OHM_CONTROL = 0x0500;
        private const UInt16 MM_POWER_CONTROL = 0x0700;
        private const UInt16 MM_VOLTS_ON = 0x0000;
        private const UInt16 MM_OHMS_ON = 0x0001;
        private const UInt16 MM_LEADS_CONNECT = 0x0001;
        private const UInt16 MM_DIODE_ON = 0x0002;
        private const UInt16 MM_POWER_ON = 0x04;
        private const UInt16 MM_MAX_WRITE_REGS = 0x05;
        private const UInt16 MM_MAX_READ_REGS = 0x06;
        private const UInt16 MM_SCALES = 0x05;
        private const UInt16 NUMBER_OF_PROBES = 0x16;
        /// <summary>
        /// Each write register byte carries its register address in the upper nibble (see the addrN
        /// enum members) and its control bits in the lower nibble.
        /// </summary>
        private byte[] m_DmmWriteReg = new byte[LabScopeApi.MM_MAX_WRITE_REGS];
        private byte[] m_DmmReadReg = new byte[LabScopeApi.MM_MAX_READ_REGS];
        long[] m_OhmsMeasuredZeroOffset = new long[LabScopeApi.MM_SCALES];

        public Done_Flag DmmStart()
        {
            bool ADC_DATA_RUNNING = false;
            Done_Flag df = Done_Flag.Clear;

            if (this.m_ADC_Running)
            {
                ADC_DATA_RUNNING = true;
            }

            m_MM_Leads_Connected = false;
            m_MM_Diode_On = true;

            // Attempt to start the DMM up a few times in case a reading is spuriously taken.
            for (int retries = 0; retries < MM_MAX_WRITE_REGS;retries++ )
            {
                m_MM_Started = false;
                df = this.DmmOn();
                if (df == Done_Flag.Success)
                {
                    if (this.DmmReadRegister(0x05) == Done_Flag.Success)
                    {
                        m_MM_Started = true;
                        break;
                    }
                    else
                    {
                        df = Done_Flag.Clear;
                        m_MM_Started = false;
                        // A failed read-back powers the DMM off again before the next attempt.
                        this.DmmOff();
                    }
                }
            }

            if (m_MM_Started)
            {
                // This only resets the cached register bytes. Nothing is sent to the DMM until
                // DmmFlushRegisters or DmmWriteRegister runs.
                this.DmmResetRegisters();
            }

            return df;
        }

        public Done_Flag DmmStop()
        {
            Done_Flag df = Done_Flag.Success;
            Done_Flag result;
            bool ADC_DATA_RUNNING = false;

            if (this.m_ADC_Running)
            {
                ADC_DATA_RUNNING = true;
            }

            if (m_MM_Started)
            {
                // Stop the Writing of the registers inside the DMM parser code
                this.DmmResetRegisters();
                result = this.DmmOff();
                if (result == Done_Flag.Success)
                {
                    df = Done_Flag.Success;
                }
                else
                {
                    df = Done_Flag.Clear;

                }
            }
            else
            {
                df = Done_Flag.Success;
            }

            // Clear all status flags in the dmm and related variables
            m_MM_Started = false;
            m_MM_Leads_Connected = false;
            m_MM_Diode_On = false;

            return df;
        }
        public Done_Flag DmmOhms()
        {
            Done_Flag df = Done_Flag.Clear;

            UInt16 ohms_cpld_val = MM_VOLT_OHM_CONTROL;
            // 0x0500 | 0x0001 gives 0x0501, which is sent to the CPLD as the ohms select.
            ohms_cpld_val |= MM_OHMS_ON;

            df = this.Outport_Set(ohms_cpld_val);

            return df;
        }
        public Done_Flag DmmDiode(bool state)
        {
            Done_Flag df = Done_Flag.Clear;

            this.m_MM_Diode_On = state;

            UInt16 diode_cpld_val = LabScopeApi.MM_DIODE_LEAD_CONTROL;
            // The diode and lead bits share one CPLD word. Both cached states are always re-sent
            // together so that setting one does not clear the other.
            if (m_MM_Diode_On)
            {
                diode_cpld_val |= MM_DIODE_ON;
            }
            if (m_MM_Leads_Connected)
            {
                diode_cpld_val |= MM_LEADS_CONNECT;
            }

            df = this.Outport_Set(diode_cpld_val);

            return df;
        }
        public Done_Flag DmmLeadsConnect(bool state)
        {
            Done_Flag df = Done_Flag.Clear;

            this.m_MM_Leads_Connected = state;

            UInt16 diode_cpld_val = LabScopeApi.MM_DIODE_LEAD_CONTROL;
            // This builds the same combined word as DmmDiode, from the same two cached flags.
            if (m_MM_Diode_On)
            {
                diode_cpld_val |= MM_DIODE_ON;
            }
            if (m_MM_Leads_Connected)
            {
                diode_cpld_val |= MM_LEADS_CONNECT;
            }

            df = this.Outport_Set(diode_cpld_val);

            return df;
        }
        public Done_Flag DmmGetReading(out long value, bool zerocal)
        {
            Done_Flag df = Done_Flag.Clear;
            long tempValue;
            int timeout = 50;

            value = 0;

            if (!m_MM_Started)
            {
                return Done_Flag.Clear;
            }

            // raise holding control signal
            m_DmmWriteReg[0] &= (byte)(~DMM_REG0.hold);
            if (DmmWriteRegister(0) == 0)
            {
                return Done_Flag.Clear;
            }

            // lower (start) holding control signal
            m_DmmWriteReg[0] |= (byte)(DMM_REG0.hold);
            if (DmmWriteRegister(0) == 0)
            {
                return Done_Flag.Clear;
            }

            // wait for holding signal to fall to indicate that meter has completed measurement
            // read register 5 to get current value
            do
            {
                timeout--;
            } while ((DmmReadRegister(0x05) != Done_Flag.Clear) && ((m_DmmReadReg[0x05] & (byte)DMM_REG5.holding) == (byte)DMM_REG5.holding) && timeout > 0);

            // if not holding then read results from reg0 thru reg4. they are bcd encoded
            if ((m_DmmReadReg[0x05] & (byte)DMM_REG5.holding) != (byte)DMM_REG5.holding)
            {
                // we are ready to read the registers!
                tempValue = 0;
                byte temp;

                long factor = 10000;

                // Registers 4 down to 0 each hold one BCD digit in their low nibble, weighted
                // 10000 down to 1. For example, digits 0,1,2,3,4 from register 4 down to register
                // 0 give 1234.
                int i = 0x4;
                while (i > -1)
                {
                    if (DmmReadRegister(i) == Done_Flag.Clear) break;
                    temp = (byte)(m_DmmReadReg[i] & 0x0f);
                    tempValue += (temp) * factor;
                    i--;
                    factor /= 10;
                }
                // i ends below 0 only if all five registers were read. A partial read leaves value
                // at 0 and returns Clear.
                if (i < 0)
                {
                    // Raw values of 50480 and above are taken as negative by subtracting 100000.
                    // For example, 99990 becomes −10.
                    if (tempValue >= 50480)
                    {
                        tempValue -= 100000;
                    }
                    value = tempValue;
                    df = Done_Flag.Success;
                }
            }


            return df;
        }
        public Done_Flag DmmWriteRegister(int nReg)
        {
            Done_Flag df = Done_Flag.Success;

            if (nReg >= LabScopeApi.MM_MAX_WRITE_REGS)
            {
                return Done_Flag.Clear;
            }

            // Only cached register bytes that already hold their address nibble are sent. Setting
            // the byte alone does not write the DMM.
            m_DMMAccessArguments.commandcode = m_DmmWriteReg[nReg];
            df = this.DmmAccess(m_DMMAccessArguments, out m_DMMAcceReturns);

            // A write counts as good only if the DMM replies with the 0xFA acknowledge byte. Any
            // other reply turns Success into Clear.
            if ((df == Done_Flag.Success) && (m_DMMAcceReturns.arg1_DmmResponce != DMM_WRITE_ACK))
            {
                df = Done_Flag.Clear;
            }

            return df;
        }
        public Done_Flag DmmReadRegister(int nReg)
        {
            Done_Flag df = Done_Flag.Success;

            if (nReg >= LabScopeApi.MM_MAX_READ_REGS)
            {
                return Done_Flag.Clear;
            }

            // A read command is the register number in the upper nibble with bit 7 set. For
            // example, register 5 gives 0xD0.
            ushort command = (ushort)(nReg << 4);
            command |= 0x80;               // read command bit

            m_DMMAccessArguments.commandcode = command;

            df = this.DmmAccess(m_DMMAccessArguments, out m_DMMAcceReturns);

            // The reply is cached even on failure, so callers must check the returned flag before
            // trusting m_DmmReadReg.
            m_DmmReadReg[nReg] = (byte)(m_DMMAcceReturns.arg1_DmmResponce);

            return df;
        }
        public Done_Flag DmmResetRegisters()
        {
            Done_Flag df = Done_Flag.Success;

            m_DmmWriteReg[0] = (byte)(DMM_REG0.addr0.GetHashCode() | DMM_REG0.high_freq.GetHashCode() | DMM_REG0.hold.GetHashCode());       // high frequency, hold

            m_DmmWriteReg[1] = (byte)(DMM_REG1.addr1.GetHashCode());        // register 1 cleared
            m_DmmWriteReg[2] = (byte)(DMM_REG2.addr2.GetHashCode());       // register 2 cleared
            m_DmmWriteReg[3] = (byte)(DMM_REG3.addr3.GetHashCode() | DMM_REG3.dc_mode.GetHashCode() | DMM_REG3.div_sense.GetHashCode());	// dc mode, div sense
            m_DmmWriteReg[4] = (byte)(DMM_REG4.addr4.GetHashCode() | DMM_REG4.filter_on.GetHashCode());	// filter on

            return df;
        }
        public Done_Flag DmmFlushRegisters()
        {
            Done_Flag df = Done_Flag.Success;

            for (int nReg = 0; nReg < LabScopeApi.MM_MAX_WRITE_REGS; nReg++)
            {
                // A failing register does not stop the loop. All five are still written, and any
                // single failure makes the result Clear.
                if (DmmWriteRegister(nReg) == 0)
                {
                    df = Done_Flag.Clear;
                }
            }

            return df;
        }
        public Done_Flag DmmInitRegisters()
        {
            Done_Flag df = Done_Flag.Success;

            m_ADC_Running = false;
            m_MM_Started = false;
            m_MM_Leads_Connected = false;
            m_MM_Diode_On = false;

            m_DmmWriteReg[0] = (byte)(DMM_REG0.addr0.GetHashCode() | DMM_REG0.high_freq.GetHashCode() | DMM_REG0.hold.GetHashCode());       // high frequency, hold

            m_DmmWriteReg[1] = (byte)(DMM_REG1.addr1.GetHashCode());        // register 1 cleared
            // Unlike DmmResetRegisters, this sets the sc10_2 scale bit by default.
            m_DmmWriteReg[2] = (byte)(DMM_REG2.addr2.GetHashCode() | DMM_REG2.sc10_2.GetHashCode()); // default scale
            m_DmmWriteReg[3] = (byte)(DMM_REG3.addr3.GetHashCode() | DMM_REG3.dc_mode.GetHashCode() | DMM_REG3.div_sense.GetHashCode());	// dc mode, div sense
            m_DmmWriteReg[4] = (byte)(DMM_REG4.addr4.GetHashCode() | DMM_REG4.filter_on.GetHashCode());	// filter on

            for (int i = 0; i < m_OhmsMeasuredZeroOffset.Length; i++)
            {
                // Every offset starts at 1, not 0. The nonzero check in DmmSetScaleProbe depends
                // on this, so the first call calibrates each scale.
                m_OhmsMeasuredZeroOffset[i] = 1;
            }

            return df;
        }
        // This is the main function for setting a new scale and probe type for the DMM.
        // The ground probe must be connected after the scale and probe are set.
        // The correct form is:
        //
        //      1:  Allow the user to select the correct DMM scale and the connected probe.
        //          - Either via the MM panel or by connecting the input probe.
        //      2:  When all of the probes and attachment are ready to go, call here to 
        //          set the scaling, clear and calibrate the measured zero offset.
        //      3:  After calibrating, connect up some resistive DUT to the input lead.
        //          - Call the DmmGetReading only for what is expected to be the nominal
        //            DUT reading.
        //      4:  If the DUT reads "wrong", then reselect the probe and rescale until
        //          the reaching is "expected" + "zerooffset";
        //
        public DriverCalibrationStatus DmmSetScaleProbe(Cpld.DmmScale scale,
            DriverChannelProbeType probe,
            Cpld.ScopeCoupling coupling,
            int stabilization_readings)
        {
            DriverCalibrationStatus drv_result = DriverCalibrationStatus.DriverCalibrationHardwareFailure;
            int i;
            long savedZeroOffset = 0;
            long measuredZeroOffset = 0;
            long discardValue = 0;
            Cpld.DmmMode mode = Cpld.DmmMode.Ohms;

            DmmScaleType = scale;

            // The previous offset is kept so it can be restored if the new calibration never
            // settles.
            if (m_OhmsMeasuredZeroOffset[(int)scale] != 0)
            {
                savedZeroOffset = m_OhmsMeasuredZeroOffset[(int)scale];
            }
            switch (probe)
            {
                case DriverChannelProbeType.DriverMultimeterProbeTypeOhms:
                    mode = Cpld.DmmMode.Ohms;
                    break;
                case DriverChannelProbeType.DriverMultimeterProbeTypeDiodeContinuity:
                    mode = Cpld.DmmMode.Diode;
                    break;
                default:
                    return drv_result;
            }
            // we are setting scale twice due to the fact 
            // the setting doesn't take effect until measurement
            if (DmmResetRegisters() == Done_Flag.Clear)
            {
                return drv_result;
            }
            if (DmmOhms() == Done_Flag.Clear)
            {
                return drv_result;
            }
            if (DmmDiode(mode == Cpld.DmmMode.Diode) == Done_Flag.Clear)
            {
                return drv_result;
            }
            // DC mode is forced on and external AC mode off, whatever mode was used before.
            m_DmmWriteReg[3] |= (byte)(DMM_REG3.dc_mode);
            m_DmmWriteReg[3] &= (byte)(~(DMM_REG3.ext_ac_mode));

            if (mode != Cpld.DmmMode.Diode)
            {
                switch (scale)
                {
                    case Cpld.DmmScale.Ohms400:
                        {
                            m_DmmWriteReg[2] |= (byte)(DMM_REG2.sc10_4);
                        } break;
                    case Cpld.DmmScale.Ohms4K:
                        {
                            m_DmmWriteReg[2] |= (byte)(DMM_REG2.sc10_3);
                        } break;
                    case Cpld.DmmScale.Ohms40K:
                        {
                            m_DmmWriteReg[2] |= (byte)(DMM_REG2.sc10_2);
                        } break;
                    case Cpld.DmmScale.Ohms400K:
                        {
                            m_DmmWriteReg[2] |= (byte)(DMM_REG2.sc10_1);
                        } break;
                    case Cpld.DmmScale.Ohms4M:
                        {
                            m_DmmWriteReg[1] |= (byte)(DMM_REG1.sc10_0);
                        } break;
                    default:
                        {
                            m_DmmWriteReg[2] |= (byte)(DMM_REG2.sc10_2);
                        } break;
                }
            }
            switch (mode)
            {
                case Cpld.DmmMode.Ohms:
                    {
                        m_DmmWriteReg[3] &= (byte)(~(DMM_REG3.div_sense));
                        m_DmmWriteReg[3] |= (byte)(DMM_REG3.ohms_r2);
                    }
                    break;
                case Cpld.DmmMode.Diode:
                    {
                        m_DmmWriteReg[1] |= (byte)(DMM_REG1.div5);
                        m_DmmWriteReg[3] &= (byte)(~(DMM_REG3.div_sense));
                    }
                    break;
                default:
                    {
                        return drv_result;
                    }
            }
            // Read_zero is set only while an offset is to be calibrated. It is cleared again and
            // rewritten once calibration is done.
            if (this.m_OhmsMeasuredZeroOffset[(int)scale] != 0)
            {
                m_DmmWriteReg[4] |= (byte)(DMM_REG4.read_zero);
            }
            if (this.DmmFlushRegisters() == Done_Flag.Clear)
            {
                return drv_result;
            }
            // The first readings after a scale change are discarded, because the new setting takes
            // effect only after a measurement.
            for (i = 0; i < stabilization_readings; i++)
            {
                if (DmmGetReading(out discardValue, false) == Done_Flag.Clear)
                {
                    // Leave the meter measuring its input, not the shorted zero.
                    m_DmmWriteReg[4] &= (byte)(~(DMM_REG4.read_zero));
                    DmmWriteRegister(4);
                    return drv_result;
                }
            }
            if (m_OhmsMeasuredZeroOffset[(int)scale] != 0)
            {
                // Up to 4 readings are taken. The first one within ±5000 is accepted as the zero
                // offset.
                for (i = 0; i < 4; i++)
                {
                    m_MM_OhmsCal = true;
                    if (DmmGetReading(out measuredZeroOffset, m_MM_OhmsCal) == Done_Flag.Clear)
                    {
                        m_MM_OhmsCal = false;
                        m_DmmWriteReg[4] &= (byte)(~(DMM_REG4.read_zero));
                        DmmWriteRegister(4);
                        return drv_result;
                    }
                    else
                    {
                        m_MM_OhmsCal = false;
                    }
                    m_OhmsMeasuredZeroOffset[(int)scale] = measuredZeroOffset;
                    // these values gotta be more intelligent.
                    // should calibrate calibrate to even 1.0 ohm
                    if ((measuredZeroOffset <= 5000) && (measuredZeroOffset >= -5000))
                    {
                        break;
                    }
                }
                // The loop reaches 4 only if no reading settled. The old offset is then restored
                // and the result reported as out of range.
                if (i == 4) // there were too many tries
                {
                    m_OhmsMeasuredZeroOffset[(int)scale] = savedZeroOffset;
                    drv_result = DriverCalibrationStatus.DriverCalibrationOutOfRange;
                }
                else
                {
                    drv_result = DriverCalibrationStatus.DriverCalibrationSuccessful;
                }
                m_DmmWriteReg[4] &= (byte)(~(DMM_REG4.read_zero));
                // A failure to clear read_zero overrides both the success and out-of-range
                // results.
                if (DmmWriteRegister(4) == Done_Flag.Clear)
                {
                    drv_result = DriverCalibrationStatus.DriverCalibrationHardwareFailure;
                }
            }
            else
            {
                drv_result = DriverCalibrationStatus.DriverCalibrationSkipped;
            }
            return drv_result;
        }

        // the special case calibration is used when a probe has been disconnected,
        // reconnected and we are not positive that the instrument is calibrated
        // zero known offset. we disconnect the user leads and calibrate the offsetted
        // zero with their leads hooking up on the instrument.
        //      Notify the user these are the best starting readings ...
        public DriverCalibrationStatus SpecialCalibrateDMM()
        {
            DriverCalibrationStatus drv_result = DriverCalibrationStatus.DriverCalibrationHardwareFailure;
            Cpld.DmmScale i;
            int total_results = 0;

            // This walks every scale from Ohms400 to Ohms4M in enum order, with 2 stabilization
            // readings each.
            for (i = Cpld.DmmScale.Ohms400; i <= Cpld.DmmScale.Ohms4M; i++)
            {
                drv_result = DmmSetScaleProbe(i,
                    DriverChannelProbeType.DriverMultimeterProbeTypeOhms,
                    Cpld.ScopeCoupling.Dc,
                    2);
                // Results of Successful or higher (including Skipped and NotNeeded) continue the
                // loop. The first negative or Undefined result stops it, and that result is
                // returned.
                if (drv_result < DriverCalibrationStatus.DriverCalibrationSuccessful)
                {
                    break;
                }
                total_results++;
            }
            return drv_result;
        }
        #endregion

        #region ---PRIVATE MEMBERS---
        private EzScopeApi m_ezScopeApi;
        private Cpld m_cpld;
        private Eeprom m_eeprom;
        private TekFile m_tekFile;
        private object m_h2lMutex;
        private object m_l2hMutex;
        private bool m_ADC_Running;
        private bool m_MM_OhmsCal;
        private bool m_MM_Started;
        private bool m_MM_Leads_Connected;
        private bool m_MM_Diode_On;
        private DmmAccessArguments m_DMMAccessArguments;
        private DmmAccesReturns m_DMMAcceReturns;
        private Cpld.DmmScale DmmScaleType;
        private UInt32 m_SiloLvlDen;
        private UInt32 m_SiloLvlNum;
        private ushort m_RpmMinValue;
        private ushort m_RpmMaxValue;
        private string m_FirmwareVersion;
        private bool m_EndPointAbort;
        /// <summary>
        /// This is 0 until the first Adc_Start. IgnitionWaveform_get throws while it is 0.
        /// </summary>
        private int m_numberOfCylinders;       	// saved from ADC start for later combined KV call

        private AdcStartArguments m_adcStartArguments;  // saved for auto restart after ADC stop
        private List<ushort> m_adcStartCpldCommands;    // saved for auto restart after ADC stop
        private bool m_adcStartAuxPowerNeeded;          // saved for auto restart after ADC stop
        #endregion
    }
}
