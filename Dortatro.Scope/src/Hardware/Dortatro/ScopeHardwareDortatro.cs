/*
 * Drives a four-channel USB scope through LabScopeApi: it turns user ScopeSettings into ADC, CPLD
 * and multimeter setup, and turns the raw 16-bit counts that come back into volts, ohms, period,
 * frequency, duty, kV and burn time. Open powers the unit and loads EEPROM calibration, and the
 * settings-change handler must store m_scopeSettings and build m_scopeSettingsValidation before
 * recording starts. Recording starts a waveform thread and a digital thread; each sleeps on
 * ManualResetEvents set by the Request* methods, runs a sweep or meter read, and raises update
 * events from its own thread. Probe calibration, threshold and best-scale routines stop the
 * threads, swap in a temporary settings copy, run short sweeps, then restore the saved objects and
 * restart recording. m_bufferPosition and m_bufferSize track captured history in samples; a
 * buffered list, when present, takes over waveform and buffer queries.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;

using Dortatro.Scope.Hardware.Interface;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Common.Library.Interfaces;
using Dortatro.Scope.Data.Interfaces;


namespace Dortatro.Scope.Hardware.Dortatro
{

   /// <summary>
   /// Implements the scope hardware, playback and peripheral-communication interfaces in one
   /// object. Events declared at the end are raised from the waveform, digital and snapshot worker
   /// threads as well as from the caller's thread, so handlers may run off the UI thread.
   /// </summary>
   public class ScopeHardwareDortatro : IScopeHardware, IScopeDataPlayback, DortaTro.Interfaces.PeripheralManager.IPeripheralCommunication2
   {
      //
      // Class Data
      //
      #region Class Data
      private const uint DefaultMaxBufferSize = 0x20000u; // 131072

      /// <summary>
      /// Hardware variant (LSPI, M4, M5 and others) that selects ohms scale tables, CPLD
      /// programming, EEPROM pot setup and the peripheral type reported on communication changes.
      /// </summary>
      private ScopeHardwareType                           m_scopeHardwareType;
      /// <summary>
      /// Device name passed unchanged into every peripheral-communication event.
      /// </summary>
      private String                                      m_scopeDeviceName;
      /// <summary>
      /// Abort events are set by StopThreads to end the worker loops and reset by StartThreads so a
      /// new thread doesn't see a stale abort.
      /// </summary>
      private ManualResetEvent                            m_eventAbortWaveform;
      private ManualResetEvent                            m_eventAbortDigital;
      /// <summary>
      /// Snapshot abort and end signals are polled by SnapshotThread every 100 ms, and the thread
      /// resets whichever one it consumes.
      /// </summary>
      private ManualResetEvent                            m_eventAbortManualSnapshot;
      private ManualResetEvent                            m_eventEndManualSnapshot;
      /// <summary>
      /// Update events are set by the Request* methods and by the worker threads themselves when an
      /// update fails, so the next wake-up retries; each worker resets its event before doing the
      /// work.
      /// </summary>
      private ManualResetEvent                            m_eventUpdateWaveformValues;
      private ManualResetEvent                            m_eventUpdateDigitalValues;
      private ManualResetEvent                            m_eventUpdateRpmValues;
      private ManualResetEvent                            m_eventUpdateBufferValues;
      /// <summary>
      /// Worker thread handles are replaced on every StartThreads and set to null by StopThreads
      /// after both threads are joined.
      /// </summary>
      private Thread                                      m_waveformThread;
      private Thread                                      m_digitalThread;
      private ManualThresholdThread                       m_manualThresholdThread;
      private Thread                                      m_snapshotThread;
      /// <summary>
      /// User settings most recently delivered by the settings-change handler; calibration and
      /// best-scale routines temporarily point this at a copy and put the saved reference back
      /// afterwards.
      /// </summary>
      private ScopeSettings                               m_scopeSettings;
      /// <summary>
      /// Two independent open flags let the lab scope and component test views share the hardware;
      /// power is applied when the first opens and removed only when both are closed.
      /// </summary>
      private Boolean                                     m_isScopeOpen;
      private Boolean                                     m_isComponentTestOpen;
      /// <summary>
      /// Samples of captured history and the current read position within it; they are updated by
      /// SignalSweepRun, SignalSweepStop, GetWaveforms, StopRecording, StartThreads and Close.
      /// </summary>
      private UInt32                                      m_bufferSize;
      private UInt32                                      m_bufferPosition;
      /// <summary>
      /// Playing and recording are mutually exclusive; Start/Stop methods throw when asked to enter
      /// one state while the other is set.
      /// </summary>
      private Boolean                                     m_playing;
      private Boolean                                     m_recording;
      /// <summary>
      /// Shared by CalibrationAllProbes and the threshold routines to remember whether recording
      /// must be restarted after they finish.
      /// </summary>
      private Boolean                                     m_wasScopeRecording;
      private Boolean                                     m_wasScopePlaying;
      /// <summary>
      /// Hardware-level view derived from m_scopeSettings (scales, couplings, trigger, probe types,
      /// full-scale volts); sweeps, conversions and thread loops all read it, so it must be set
      /// before StartRecording or any sweep.
      /// </summary>
      private ScopeSettingsValidation                     m_scopeSettingsValidation;
      private LabScopeApi                                 m_labScopeApi;
      /// <summary>
      /// When non-null, BufferPosition, BufferSize and the GetWaveforms overloads read from this
      /// list instead of the hardware; StartRecording and Close clear it.
      /// </summary>
      private LSPIWaveformBufferList                      m_bufferedDataList;
      /// <summary>
      /// Last communication state reported through PeripheralCommState; starts false, so the first
      /// successful transfer raises a CommOK event.
      /// </summary>
      private Boolean                                     m_communicationStatusOK;
      /// <summary>
      /// Set when a manual snapshot starts so StopRecording can place the read position at the
      /// snapshot moment instead of the end of the buffer.
      /// </summary>
      private Boolean                                     m_snapshotInProgress;
      private DateTime                                    m_startSnapshot;
      /// <summary>
      /// Full-scale value for the multimeter path, taken from channel 0 of the validation in
      /// Initialize and used to pick ohms range, precision and averaging.
      /// </summary>
      private Double                                      m_fullScaleVolts;
      /// <summary>
      /// Factory EEPROM calibration for the selected DMM scale, applied in CalibrateReading as (raw
      /// - offset) * multiplier / divisor.
      /// </summary>
      private Int64                                       m_calibrationOffset;
      /// <summary>
      /// Sticky flags set when any DMM reading reaches the rail thresholds; they make reported min
      /// or max infinite until MultimeterResetDigitalMinMaxValues clears them.
      /// </summary>
      private Boolean                                     m_highRailed;
      private Boolean                                     m_lowRailed;
      /// <summary>
      /// Diode-mode zero correction measured by OhmsCalibration and subtracted from every diode
      /// reading.
      /// </summary>
      private Single                                      m_diodeVoltageOffset;
      /// <summary>
      /// Per-channel count-to-unit gain and zero-count offset computed in SignalSweepStart;
      /// conversions apply (count - offset) * gain and trigger/threshold volts go back to counts as
      /// volts / gain + offset.
      /// </summary>
      private Single                                      m_gain1;
      private Single                                      m_offset1;
      private Single                                      m_gain2;
      private Single                                      m_offset2;
      private Single                                      m_gain3;
      private Single                                      m_offset3;
      private Single                                      m_gain4;
      private Single                                      m_offset4;
      /// <summary>
      /// Pre-trigger length and requested samples per capture, derived from the sweep resolution in
      /// SignalSweepStart; SignalSweepRun uses them to size each Waveform_Capture call.
      /// </summary>
      private UInt16                                      m_preTriggerDataCount;
      /// <summary>
      /// Running count of samples delivered within the current sweep; it wraps to 0 once it reaches
      /// sweep_res and zero means no part of a triggered sweep has been captured yet.
      /// </summary>
      private UInt16                                      m_adcNumberSamplesReturned;
      private UInt16                                      m_adcNumberSamplesRequested;
      /// <summary>
      /// Holds the partial-capture size saved by WaveformThread before it sets the requested count
      /// to 0, so SignalSweepRun can restore it.
      /// </summary>
      private UInt16                                      m_previousAdcNumberSampelsRequested;
      /// <summary>
      /// Milliseconds Waveform_Captured may wait; UInt32.MaxValue when the trigger has no auto
      /// delay.
      /// </summary>
      private UInt32                                      m_waveformCaptureTimeout;
      /// <summary>
      /// True only for the first SignalSweepRun after each SignalSweepStart, which forces a
      /// trigger-searching over-capture.
      /// </summary>
      private Boolean                                     m_firstSignalSweepRun;
      /// <summary>
      /// Scale applied to raw RPM readings in DigitalThread, recomputed from the ignition settings
      /// on each settings change.
      /// </summary>
      private Double                                      m_rpmMultiplier           = 1.0;
      /// <summary>
      /// Most recent results of hardware queries; several are kept as fields because later calls
      /// depend on them, e.g. m_adcStopReturns.oldest_wid for buffer reads and
      /// m_adcStartReturns.sweep_res everywhere.
      /// </summary>
      private LabScopeApi.Get_Kv_MinMaxAveReturns         m_getMinMaxAveReturns;
      /// <summary>
      /// Shared scratch describing the probe on one channel; ScopeChannelData overwrites it, and
      /// Convert_CountsToDuty reads it, so its content is only valid for the channel converted
      /// last.
      /// </summary>
      private ProbeInfo                                   m_probeInfo;
      private LabScopeApi.AdcStartReturns                 m_adcStartReturns;
      private LabScopeApi.AdcStopReturns                  m_adcStopReturns;
      private LabScopeApi.GetAveragesReturns              m_getAveragesReturns;
      #endregion

      //
      //Enums
      //
      #region Enums
      public enum ProbeCalibrationType : ushort
      {
         /// <summary>
         /// Calibration style assigned per probe type in ScopeChannelData.
         /// </summary>
         PROBE_CALIBRATION_NONE  = 0,
         PROBE_CALIBRATION_5V    = 1,
         PROBE_CALIBRATION_ZERO  = 2,
         PROBE_CALIBRATION_ATS   = 3
      }

      public enum CorrectionSource : ushort
      {
         /// <summary>
         /// Picks the count conversion in ConvertLabScopeChannelData; EEPROM and any value not
         /// handled there fall through to the voltage/ohms path.
         /// </summary>
         CORRECTION_EEPROM       = 0,
         CORRECTION_PERIOD       = 1,
         CORRECTION_FREQUENCY    = 2,
         CORRECTION_REPLACE      = 3,
         CORRECTION_EEPROM_DIODE = 4
      }

      public enum DspChanFlags : ushort
      {
          /// <summary>
          /// Measurement codes occupying the low bits; values 1 to 8 are sequential codes, not
          /// independent bit flags.
          /// </summary>
          MSR_AMPLITUDE = 0x0001,
          MSR_PERIOD = 0x0002,
          MSR_PW = 0x0003,
          MSR_DUTY = 0x0004,
          MSR_INJ_PW = 0x0005,
          MSR_RMS = 0x0006,
          MSR_AVG = 0x0007,
          MSR_TRIG_RPM = 0x0008,
          /// <summary>
          /// Covers the low five bits, enough to hold every measurement code above.
          /// </summary>
          MSR_MASK = 0x001f
      }

      public enum DriverChannel : int
      {
         /// <summary>
         /// Zero-based, matching the channel index used by the conversion methods.
         /// </summary>
         DRIVER_CHANNEL_1 = 0,
         DRIVER_CHANNEL_2 = 1,
         DRIVER_CHANNEL_3 = 2,
         DRIVER_CHANNEL_4 = 3
      }

      #endregion

      //
      //Structs
      //
      #region Structs
      public struct ProbeInfo
      {
         /// <summary>
         /// Read by AuxPowerSupplyNeeded; any enabled channel with this set turns the auxiliary
         /// supply on at Adc_Start.
         /// </summary>
         public Boolean requiresPower;
         public ProbeCalibrationType calibrationMethod;
         public float optimalADCVoltage;
         public Boolean usesPulseScale;
         /// <summary>
         /// Selects how ConvertLabScopeChannelData turns counts into values for this channel.
         /// </summary>
         public CorrectionSource correctionSource;
         public DspChanFlags dspChanFlags;
         /// <summary>
         /// Used only for the replace correction: value = (count + replaceOffset) * replaceMult /
         /// replaceDiv.
         /// </summary>
         public UInt16 replaceMult;
         public UInt16 replaceDiv;
         public UInt16 replaceOffset;
         /// <summary>
         /// Rail counts stored per probe family by ScopeChannelData.
         /// </summary>
         public UInt16 railLow;
         public UInt16 railHigh;
      }
      #endregion

      //
      // Constructor
      //
      #region Constructor
      public ScopeHardwareDortatro(ScopeHardwareType scopeHardwareType, String scopeDeviceName)
      {
         // Only allocates state; the hardware is not powered or configured until Open runs
         // LabScopeOn.
         m_scopeHardwareType = scopeHardwareType;
         m_scopeDeviceName = scopeDeviceName;
         // The USB layer is told the hardware type before any LabScopeApi traffic happens.
         CyUsbLayer.ScopeHardwareType = m_scopeHardwareType;

         // All events start unsignalled, so worker threads block until a Request* call or an abort
         // arrives.
         m_eventAbortWaveform = new ManualResetEvent(false);
         m_eventAbortDigital = new ManualResetEvent(false);
         m_eventAbortManualSnapshot = new ManualResetEvent(false);
         m_eventEndManualSnapshot = new ManualResetEvent(false);
         m_eventUpdateWaveformValues = new ManualResetEvent(false);
         m_eventUpdateDigitalValues = new ManualResetEvent(false);
         m_eventUpdateRpmValues = new ManualResetEvent(false);
         m_eventUpdateBufferValues = new ManualResetEvent(false);

         // Every hardware call goes through this one API object; the LabScopeApi property can
         // replace it.
         m_labScopeApi = new LabScopeApi();
      }
      #endregion

      //
      // Methods
      //
      #region Methods
      private DialogResult ShowMessage(IWin32Window owner, string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
      {
         // Shows the scope's own message box modally and returns the button chosen.
         DialogResult result = DialogResult.None;

         // The using block disposes the dialog as soon as the answer is known.
         using (ScopeMessageBox messageBox = new ScopeMessageBox())
         {
            result = messageBox.Show(owner, message, title, buttons, icon);
         }

         return result;
      }

      /// <summary>
      /// Forces a fresh calibration of one probe, but only while recording; when not recording the
      /// call does nothing.
      /// </summary>
      public void ProbeCalibration(TraceId traceId)
      {
          if (this.IsRecording())
          {
              // Recording is stopped first so the worker threads can't use the ADC while
              // calibration sweeps run.
              this.StopRecording();

              this.CalibrateProbe(traceId, true);

              // StartRecording calls CalibrationAllProbes again, but the probe just handled is now
              // marked calibrated or cancelled, so it isn't prompted a second time.
              this.StartRecording();
          }
      }

      /// <summary>
      /// Runs unforced calibration for every trace, pausing recording around it if it was active.
      /// </summary>
      protected void CalibrationAllProbes()
      {
         // When called from StartRecording, m_recording is still false, so neither the stop nor
         // the restart branch runs and only the calibration happens.
         m_wasScopeRecording = this.IsRecording();

         if (m_wasScopeRecording == true)
            this.StopRecording();

         foreach (Trace trace in m_scopeSettings.Traces)
         {
            this.CalibrateProbe(trace.Id, false);
         }

         if (m_wasScopeRecording == true)
            this.StartRecording();
      }

      /// <summary>
      /// Only enabled traces that support calibration are considered; pressure and vacuum probes go
      /// to the 5 V reference routine, ohms and diode probes to the lead-zeroing routine, and any
      /// other probe type is left alone.
      /// </summary>
      protected void CalibrateProbe(TraceId traceId, Boolean forceCalibration)
      {
         if (this.m_scopeSettings != null)
         {
            Trace tracedata = this.m_scopeSettings.Traces[traceId];
            if (tracedata != null)
            {
               if (tracedata.Enabled.Value == true && tracedata.IsSupportedCalibrate == true)
               {
                  if (tracedata.Probe.Type == TraceProbe.TraceProbeType.PROBE_VACUUM_100 ||
                      tracedata.Probe.Type == TraceProbe.TraceProbeType.PROBE_PRESSURE_100 ||
                      tracedata.Probe.Type == TraceProbe.TraceProbeType.PROBE_PRESSURE_500 ||
                      tracedata.Probe.Type == TraceProbe.TraceProbeType.PROBE_PRESSURE_5000)
                  {
                     // Without forcing, a probe is handled once: after it is calibrated or the
                     // user cancels, later passes skip it until forceCalibration is true.
                     if ((tracedata.Calibrated == false && tracedata.CalibrationCancelled == false) || forceCalibration == true)
                     {
                        Boolean newCalibration = false;
                        Boolean calibrationCancelled = false;
                        // Both out flags are written back to the trace so the skip rule above sees
                        // the result on the next pass.
                        PressureVacuumCalibration(tracedata.Id, out newCalibration, out calibrationCancelled);
                        tracedata.Calibrated = newCalibration;
                        tracedata.CalibrationCancelled = calibrationCancelled;
                        // Listeners receive the trace id, the new calibrated state and the full
                        // settings after every attempt, success or not.
                        if (this.OnProbeCalibrationUpdate != null)
                        {
                           ProbeCalibrationUpdateEventArgs eventArgs = new ProbeCalibrationUpdateEventArgs(tracedata.Id, newCalibration, this.m_scopeSettings);
                           this.OnProbeCalibrationUpdate(this, eventArgs);
                        }
                     }
                  }
                  else if (tracedata.Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS ||
                           tracedata.Probe.Type == TraceProbe.TraceProbeType.PROBE_DIODE)
                  {
                     // Same once-only rule as the pressure branch, applied to ohms and diode
                     // probes.
                     if ((tracedata.Calibrated == false && tracedata.CalibrationCancelled == false) || forceCalibration == true)
                     {
                        Boolean newCalibration = false;
                        Boolean calibrationCancelled = false;

                        OhmsCalibration(tracedata.Id, out newCalibration, out calibrationCancelled);
                        tracedata.Calibrated = newCalibration;
                        tracedata.CalibrationCancelled = calibrationCancelled;
                        if (this.OnProbeCalibrationUpdate != null)
                        {
                           ProbeCalibrationUpdateEventArgs eventArgs = new ProbeCalibrationUpdateEventArgs(tracedata.Id, newCalibration, this.m_scopeSettings);
                           this.OnProbeCalibrationUpdate(this, eventArgs);
                        }
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Asks the user to start; No marks the probe cancelled. Yes repeats DoProbeCalibration until
      /// it succeeds (calibrated true) or the user declines a retry (cancelled true).
      /// </summary>
      protected void PressureVacuumCalibration(TraceId traceId, out Boolean calibrated, out Boolean cancelled )
      {
         calibrated = false;
         cancelled = false;
         // The dialog title combines the trace id and probe name so the user knows which channel
         // is being calibrated.
         string title = traceId.ToString() + " " + this.m_scopeSettings.Traces[traceId].Probe.Name;
         Form formOwner = Form.ActiveForm;
         // The owner form is captured before the dialog and refreshed after it so the area under
         // the closed box is repainted.
         DialogResult result = this.ShowMessage(formOwner, Properties.Resources.VacuumProbeCalibrationMessage, title, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
         if (formOwner != null)
             formOwner.Refresh();

         if (result == DialogResult.Yes)
         {
             bool doCalibration = false;
             // doCalibration doubles as the loop exit: it becomes true either on success or when
             // the user refuses another try.
             while (doCalibration == false)
             {
                 doCalibration = this.DoProbeCalibration(this.m_scopeSettings.Traces[traceId]);

                 if (doCalibration == false)
                 {
                     formOwner = Form.ActiveForm;
                     result = this.ShowMessage(formOwner, Properties.Resources.ProbeCalibrationFailedMessage, title, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                     if (formOwner != null)
                         formOwner.Refresh();
                     // Yes on the failure dialog means try again, so the flag stays false and the
                     // loop repeats.
                     if (result == DialogResult.Yes)
                         doCalibration = false;
                     else
                     {
                         doCalibration = true;
                         cancelled = true;
                     }
                 }
                 else
                 {
                      calibrated = true;
                 }
             }
         }
         else
         {
             cancelled = true;
         }
      }

      /// <summary>
      /// Measures the auxiliary 5 V reference on the red channel, then the probe's zero output on
      /// its own channel, and stores a gain of 5 / measured reference and an offset equal to the
      /// zero reading in counts. Any out-of-range measurement restores the previous gain, offset
      /// and validation and returns false. Example: a reference of 5.2 V stores gain 5 / 5.2 =
      /// 0.9615.
      /// </summary>
      protected Boolean DoProbeCalibration (Trace tracedata)
      {
         Boolean success = false;
         Single  fixedVolts;
         Single  probeVoltage;
         Single  probeGain;
         Int32   counts;

         // The live validation is saved because sweeps below run against a temporary one; every
         // exit path puts it back.
         ScopeSettingsValidation save = m_scopeSettingsValidation;
         
         // Trace ids are one-based here; the switch further down reads channel traceIndex, with 1
         // for yellow through 4 for red.
         Int32 traceIndex = tracedata.Id.Value; 
         IScopeConfiguration inst = ScopeConfiguration.Instance;
         // Previous user gain and offset are kept so a failed attempt leaves the probe as it was.
         Single curGain = inst.GetLSPIProbeGain(traceIndex, tracedata.Probe.Type);
         Single curOffset = inst.GetLSPIProbeOffset(traceIndex, tracedata.Probe.Type);
         // Setting gain 1 and offset 0 makes GetCalibratedProbeGain and GetCalibratedProbeOffset
         // fall back to plain EEPROM values during the next SignalSweepStart, so the readings
         // below carry no old user correction.
         inst.SetLSPIProbeGain(traceIndex, tracedata.Probe.Type, 1.0f);
         inst.SetLSPIProbeOffset(traceIndex, tracedata.Probe.Type, 0.0f);

         // Works on a copy so the trigger and coupling changes never reach the user's settings.
         ScopeSettings ss = new ScopeSettings(m_scopeSettings); // Copies all settings out of m_scopeSettings
         Trigger trig = ss.Triggers.SelectedTrigger;
         trig.Level.Value = 10.0; // Set trigger level high so that we are sure to trip it so that we get waveform data.

         // DC coupling is required so the probe's steady output voltage reaches the ADC.
         ss.Traces[tracedata.Id].Coupling.Value = TraceCoupling.TraceCouplingType.Coupling_DC;

         // SignalSweepStart reads the validation field, so the copy must be installed before the
         // sweep starts.
         m_scopeSettingsValidation = new ScopeSettingsValidation(ss);

         // A start/stop pair programs channel gains, offsets and the front end from the temporary
         // validation and leaves the ADC idle for direct reads.
         this.SignalSweepStart();
         SignalSweepStop();
         // Temporary override of Channel 4 scope scale and coupling
         m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Red, (Cpld.ScopeScale)(UInt16)0x001C, (Cpld.ScopeCoupling)(UInt16)0x0000);
         
         // Delay while it settles
         System.Threading.Thread.Sleep(250);

         // Sums 100 single reads of the red channel; 100 counts of at most 65535 fit in Int32.
         counts = 0;
         for (Int32 i = 0; i < 100; i++)
         {
            UInt16 countYellow;
            UInt16 countGreen;
            UInt16 countBlue;
            UInt16 countRed;
            m_labScopeApi.Adc_Read(out countYellow, out countGreen, out countBlue, out countRed);
            counts += countRed;
         }
         // Average of the 100 reads, truncated; e.g. a sum of 250,000 gives 2500 counts, which is
         // then scaled with the auxiliary supply's EEPROM offset, multiplier and divisor.
         counts = (UInt16)(counts / 100);
         // Convert counts to Volts.
         probeVoltage = ((float)(counts - m_Aux_Offset) * m_Aux_Multiplier) / m_Aux_Divisor;
         
         // Make sure the "Red" channel is 5. Volts. (the +/- accounts for adc noise)
         if (probeVoltage < 4.8f || probeVoltage > 5.6f)
         {
            // Reference outside 4.8 to 5.6 V: previous probe correction and validation are
            // restored and the attempt fails.
            inst.SetLSPIProbeGain(traceIndex, tracedata.Probe.Type, curGain);
            inst.SetLSPIProbeOffset(traceIndex, tracedata.Probe.Type, curOffset);
            m_scopeSettingsValidation = save;
            return success;
         }

         // Enable/Arm trigger BUT don't wait for the trigger because we set the trigger level beyond the
         // rail to ensure we won't actually have a successful trigger conditions are valid.
         SignalSweepStart();
         // Capture waveform/samples.  Trigger will not occur
         SignalSweepStop();

         // Second averaging pass reads the probe's own channel; a trace index outside 1 to 4 adds
         // nothing, leaving 0 counts, which converts to negative infinity and fails the range
         // check below.
         counts = 0;
         for (Int32 i = 0; i < 100; i++)
         {
            UInt16 countYellow;
            UInt16 countGreen;
            UInt16 countBlue;
            UInt16 countRed;
            m_labScopeApi.Adc_Read(out countYellow, out countGreen, out countBlue, out countRed);
            // traceIndex is the one-based trace id: 1 is yellow, 2 green, 3 blue, 4 red.
            switch (traceIndex)
            {
               case 1:
                  counts += countYellow;
                  break;
               case 2:
                  counts += countGreen;
                  break;
               case 3:
                  counts += countBlue;
                  break;
               case 4:
                  counts += countRed;
                  break;
               default:
                  break;
            }
         }
         // Same truncated average as before; this value is also what gets stored as the new zero
         // offset.
         counts = (UInt16)(counts / 100);

         // Convert counts to Volts.
         fixedVolts = this.Convert_CountsToVoltage((traceIndex - 1), (System.UInt16)counts);

         // The zero reading must fall between 0.475 and 0.55 V after conversion with EEPROM-only
         // calibration, otherwise the old correction is restored.
         if (fixedVolts < 0.475f || fixedVolts > 0.55f)
         {
            inst.SetLSPIProbeGain(traceIndex, tracedata.Probe.Type, curGain);
            inst.SetLSPIProbeOffset(traceIndex, tracedata.Probe.Type, curOffset);
            m_scopeSettingsValidation = save;
            return success;
         }

         // Gain 1 = 1v=x
         // Gain 2 = 5v=y
         // Legacy gains= 5/(y/1) = 5/y
         probeGain = 5.0f / probeVoltage;

         // Apply to g_user, not g_legacy
         // We don't want to clear out the factory calibration values
         inst.SetLSPIProbeGain (traceIndex, tracedata.Probe.Type, probeGain);
         // The offset stored is the averaged zero reading in raw counts; GetCalibratedProbeOffset
         // later hands it to the count-to-volts formula directly.
         inst.SetLSPIProbeOffset (traceIndex, tracedata.Probe.Type, counts);

         // We get here it was successful.
         m_scopeSettingsValidation = save;
         // The saved validation was restored just above, so recording resumes with the user's real
         // settings.
         success = true;        
         return success;
      }

      /// <summary>
      /// Pressure and vacuum probes multiply the EEPROM gain by the user gain stored during
      /// calibration; a stored gain of 0, or any other probe type, returns calGain unchanged.
      /// Example: calGain 0.01 and stored 0.9615 give 0.009615.
      /// </summary>
      public float GetCalibratedProbeGain(Int32 channel, TraceProbe.TraceProbeType probeType, float calGain)
      {
         float curGain = 0;

         IScopeConfiguration inst = ScopeConfiguration.Instance;
         switch (probeType)
         {
            case TraceProbe.TraceProbeType.PROBE_VACUUM_100:
            case TraceProbe.TraceProbeType.PROBE_PRESSURE_100:
            case TraceProbe.TraceProbeType.PROBE_PRESSURE_500:
            case TraceProbe.TraceProbeType.PROBE_PRESSURE_5000:
               curGain = inst.GetLSPIProbeGain(channel, probeType);
               break;
            default:
               break;
         }

         // Zero acts as "not calibrated", so a probe never calibrated keeps the factory gain.
         if (curGain != 0)
            curGain = calGain * curGain; // adust gain from calibration
         else
            curGain = calGain;

         return curGain;
      }

      /// <summary>
      /// For pressure and vacuum probes in DC coupling the stored zero count replaces the EEPROM
      /// offset; AC coupling, other probes, or a stored 0 keep the EEPROM offset passed in.
      /// </summary>
      public Single GetCalibratedProbeOffset(Int32 channel, TraceProbe.TraceProbeType probeType, float offset)
      {
         float curOffset = 0;

         switch (probeType)
         {
            case TraceProbe.TraceProbeType.PROBE_VACUUM_100:
            case TraceProbe.TraceProbeType.PROBE_PRESSURE_100:
            case TraceProbe.TraceProbeType.PROBE_PRESSURE_500:
            case TraceProbe.TraceProbeType.PROBE_PRESSURE_5000:

               Int32 traceId = channel - 1;
               // channel is one-based, so channel - 1 is used as the index into Traces.
               if (this.m_scopeSettings.Traces[traceId].Coupling.Value == TraceCoupling.TraceCouplingType.Coupling_AC)
               {
                  curOffset = 0f;
               }
               else
               {
                  curOffset = ScopeConfiguration.Instance.GetLSPIProbeOffset(channel, probeType);
               }
               break;

            default:
               break;
         }

         // Zero means "no user offset", so an AC-coupled probe, which was forced to 0 above, ends
         // up with the factory offset.
         if (curOffset == 0)
            curOffset = offset; // adust gain from calibration

         return curOffset;
      }

      /// <summary>
      /// Function to determine if the auxillary power supply should be turned on
      /// </summary>
      /// <returns>True on if needed else false</returns>
      private Boolean AuxPowerSupplyNeeded()
      {
         // Looks up probe info for every enabled trace; the result is true if any of them needs
         // power. Each lookup overwrites the shared m_probeInfo field as a side effect.
         Boolean powerNeeded = false;
         Int32 hardwareChannelIndex;

         foreach (Trace channel in m_scopeSettings.Traces)
         {
            if (channel.Enabled.Value == true)
            {
               // Trace ids are one-based while probe lookups use zero-based hardware channel
               // indexes.
               hardwareChannelIndex = channel.Id.Value - 1;
               ScopeChannelData(hardwareChannelIndex, out m_probeInfo);
               if (m_probeInfo.requiresPower == true)
               {
                  powerNeeded = true;
               }
            }
         }
         
         return (powerNeeded);
      }


      /// <summary>
      /// Zeros the ohms or diode leads on the real hardware: it prompts until the leads read under
      /// 100, confirms a short of 10 or less, then stores per-scale lead resistances (ohms) or a
      /// single diode offset. Settings, validation and auto-scale are restored afterwards;
      /// cancelling or failing restores the previous corrections.
      /// </summary>
      protected void OhmsCalibration(TraceId traceId, out Boolean calibrated, out Boolean cancelled)
      {
         Boolean showMessage = false;
         calibrated = false;
         cancelled = false;

         string title = this.m_scopeSettings.Traces[traceId].Probe.Name;
         // Clone is needed because the loop below zeroes the live array in place; restoring the
         // same reference would bring back zeros.
         Single[] cur_ohmsLeadResistances = (Single[])m_ohmsLeadResistances.Clone();
         Single   cur_ohmsDiodeOffset = m_diodeVoltageOffset;
         DialogResult result = DialogResult.No;

         Form formOwner = Form.ActiveForm;
         result = this.ShowMessage(formOwner, Properties.Resources.OhmsProbeCalibrationMessage, title, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
         if (formOwner != null)
             formOwner.Refresh();

         if (result == DialogResult.Yes)
         {
             // Both the settings reference and the validation are replaced during calibration, so
             // both are saved for restoration after the try block.
             ScopeSettingsValidation save_scopeSettingsValidation = m_scopeSettingsValidation;
             ScopeSettings save_scopeSettings = m_scopeSettings;

             // Auto-scaling is switched off on the working copy so the forced scale below sticks,
             // and this value is written back at the end.
             Boolean originalScopeScaleAutoRanging = this.m_scopeSettings.Traces[traceId].Probe.Scales.IsAutoScaleSelected;

             try
             {
                 // A copy is edited so the forced scale and sweep never reach the user's settings
                 // object.
                 m_scopeSettings = new ScopeSettings(save_scopeSettings);
                 // Set the scale one down from the max which is the "400" scale for Ohms
                 // overrides the auto scale on the Ohms Scale
                 m_scopeSettings.Traces[traceId].Probe.Scales.IsAutoScaleSelected = false;
                 // Ohms probes calibrate on the 400 scale and diode probes on the 2.0 scale; a
                 // missing scale in the list would throw and be caught below.
                 if (m_scopeSettings.Traces[traceId].Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS)
                     m_scopeSettings.Traces[traceId].Scale = m_scopeSettings.Traces[traceId].Probe.Scales[400.0];
                 else
                     m_scopeSettings.Traces[traceId].Scale = m_scopeSettings.Traces[traceId].Probe.Scales[2.0];
                 // A 1-second sweep is selected for the non-LSPI path, which reads averaged values
                 // from a running sweep.
                 m_scopeSettings.Sweep = m_scopeSettings.Sweeps[1.0];
                 m_scopeSettingsValidation = new ScopeSettingsValidation(this.m_scopeSettings);
                 // Corrections are zeroed so the readings taken below are the uncorrected lead
                 // values to be stored.
                 for (int i = 0; i < m_ohmsLeadResistances.Length; i++)
                    m_ohmsLeadResistances[i] = 0f;
                 m_diodeVoltageOffset = 0f;
                 Single curOhmsResistance;

                 do
                 {
                     // Repeats the connect prompt until the leads read below 100 or the user
                     // cancels; cancel restores the old corrections and skips the remaining steps.
                     result = this.ShowMessage(formOwner, Properties.Resources.OhmsProbeCalibrationConnectMessage, title, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                     if (formOwner != null)
                        formOwner.Refresh();

                     if (result == DialogResult.Cancel)
                     {
                        showMessage = true;
                        m_ohmsLeadResistances = cur_ohmsLeadResistances;
                        m_diodeVoltageOffset = cur_ohmsDiodeOffset;
                        calibrated = false;
                        cancelled = true;
                        break;
                     }

                     // A failed read on the sweep path returns positive infinity, which never
                     // satisfies the below-100 test, so the prompt repeats.
                     curOhmsResistance = GetOhmsCalibrationAverageReading(traceId);

                 }
                 while (!(curOhmsResistance < 100f));

                 if (showMessage == false)
                 {
                    Boolean ohmLeadsConnected;
                    Single ohmValue;

                    // Retries until the reading is 10 or less (leads shorted) or the user answers
                    // No to the retry prompt.
                    do
                    {
                       ohmValue = GetOhmsCalibrationAverageReading(traceId);
                       // A reading of 10 or less is taken as shorted leads; infinity or NaN counts
                       // as not connected.
                       ohmLeadsConnected = ohmValue > 10f ? false : true;
                       if (ohmLeadsConnected == true)
                       {
                          break;
                       }
                       else
                       {
                          result = this.ShowMessage(formOwner, Properties.Resources.ProbeCalibrationFailedMessage, title, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                          if (formOwner != null)
                             formOwner.Refresh();
                       }
                    }
                    while (result != DialogResult.No);

                    // Success path: ohms probes get a lead resistance for every scale, diode
                    // probes keep the last short reading as their voltage offset.
                    if (ohmLeadsConnected == true)
                    {
                        showMessage = false;
                        calibrated = true;
                        if (m_scopeSettings.Traces[traceId].Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS)
                        {
                            Single[] scaleReadingsToMeasure;
                            // LSPI measures five scales starting at 400; M4 and every other type
                            // measure six starting at 40. The six-slot lead array holds either
                            // list, and each slot's index is later read through
                            // OhmsLeadResistanceIndex.
                            if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI)
                            {
                                scaleReadingsToMeasure = new Single[] { 400.0f, 4000.0f, 40000.0f, 400000.0f, 4000000.0f };
                            }
                            else if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4)
                            {
                                scaleReadingsToMeasure = new Single[] { 40.0f, 400.0f, 4000.0f, 40000.0f, 400000.0f, 4000000.0f };
                            }
                            else
                            {
                                scaleReadingsToMeasure = new Single[] { 40.0f, 400.0f, 4000.0f, 40000.0f, 400000.0f, 4000000.0f };
                            }

                            // A modeless wait box stays on screen while every scale is measured
                            // and is disposed when the loop ends.
                            using (ScopeMessageBox messageBox = new ScopeMessageBox())
                            {
                                messageBox.StartPosition = FormStartPosition.CenterScreen;
                                messageBox.ShowModeless(formOwner, Properties.Resources.OhmsProbeCalibrationPleaseWait, title, MessageBoxIcon.Asterisk);

                                for (int scaleIndex = 0; scaleIndex < scaleReadingsToMeasure.Length; scaleIndex++)
                                {
                                    // Each scale gets its own validation because the reading path
                                    // reads the scale from the validation, not from the settings.
                                    m_scopeSettings.Traces[traceId].Scale = m_scopeSettings.Traces[traceId].Probe.Scales[scaleReadingsToMeasure[scaleIndex]];
                                    m_scopeSettingsValidation = new ScopeSettingsValidation(m_scopeSettings);
                                    ohmValue = GetOhmsCalibrationAverageReading(traceId);

                                    // Corrections are still zero here, so each stored value is the
                                    // raw lead resistance seen on that scale.
                                    m_ohmsLeadResistances[scaleIndex] = ohmValue;
                                }
                            }
                        }
                        else
                        {
                            // For a diode probe the short-circuit reading on the 2.0 scale becomes
                            // the offset subtracted from later diode readings.
                            m_diodeVoltageOffset = ohmValue;
                        }
                    }
                    else
                    {
                        // The user abandoned the retry prompt, so the previous corrections come
                        // back.
                        m_ohmsLeadResistances = cur_ohmsLeadResistances;
                        m_diodeVoltageOffset = cur_ohmsDiodeOffset;
                        calibrated = false;
                        cancelled = true;
                    }
                 }
             }
             catch (Exception exception)
             {
                // Exceptions are logged and swallowed so the restore steps below always run.
                Logging.Error("Error Message: ", exception);
             }

             // The saved reference is put back, discarding the working copy with its forced scale
             // and sweep.
             m_scopeSettings = save_scopeSettings;
             // The auto-scale flag is reset to the value read before the copy was edited.
             m_scopeSettings.Traces[traceId].Probe.Scales.IsAutoScaleSelected = originalScopeScaleAutoRanging;
             m_scopeSettingsValidation = save_scopeSettingsValidation;
         }
         else
         {
            m_ohmsLeadResistances = cur_ohmsLeadResistances;
            m_diodeVoltageOffset = cur_ohmsDiodeOffset;
            calibrated = false;
            cancelled = true;
         }
      }

      /// <summary>
      /// Returns one averaged reading for the calibration routine: LSPI uses the multimeter path
      /// (four averaged readings with calibration applied), while other hardware runs a sweep,
      /// waits 500 ms and takes the driver's average for the trace.
      /// </summary>
      private Single GetOhmsCalibrationAverageReading(TraceId traceId)
      {
         float reading;
         // This branch checks the hardware type stored in the settings, not the type given to the
         // constructor.
         if (m_scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI)
         {
            MultimeterStart();
            float minOhms;
            float maxOhms;
            // Min and max are computed by the conversion but only the average is returned.
            ApplyConversionsAndCalibrations(AverageReadings(), out reading, out minOhms, out maxOhms);
            MultimeterStop();
         }
         else
         {
            this.SignalSweepStart();
            // The 500 ms pause lets the running sweep gather data before averages are read.
            Thread.Sleep(500);
            DigitalUpdateEventArgs digitValues = this.DigtalValuesRun();
            // A failed average read becomes positive infinity, which the caller treats as open
            // leads.
            reading = digitValues != null ? digitValues.DigitalValueList[traceId].Value : Single.PositiveInfinity;
            this.SignalSweepStop();
         }

         return reading;
      }
      #endregion

      //
      // Class Data
      //
      #region Class Data
      private Int32                                       m_Aux_Offset              = 1;
      /// <summary>
      /// Auxiliary supply calibration loaded from EEPROM in LabScopeOn; DoProbeCalibration converts
      /// counts to volts as (counts - offset) * multiplier / divisor.
      /// </summary>
      private Int32                                       m_Aux_Multiplier          = 1;
      private Int32                                       m_Aux_Divisor             = 1;
      /// <summary>
      /// Maps the zero-based channel index to the API's channel identifiers for waveform reads.
      /// </summary>
      private LabScopeApi.Channel[]                       m_lsaChannels             = { LabScopeApi.Channel.C1, LabScopeApi.Channel.C2, LabScopeApi.Channel.C3, LabScopeApi.Channel.C4 };
      /// <summary>
      /// Indexed by cylinder count; CalculateMaxBuffer multiplies the entry by the frame size to
      /// get ignition capture depth, and a zero entry gives a zero-size buffer.
      /// </summary>
      private System.UInt32[]                             IgnitionMaxSiloDen        = { 0, 1024, 512, 341, 256, 204, 170, 0, 128, 0, 102, 0, 85 };
      /// <summary>
      /// Same lookup for waste-spark ignition; e.g. 4 cylinders selects 129, which at a frame size
      /// of 500 gives 64,500 samples.
      /// </summary>
      private System.UInt32[]                             IgnitionWasteSparkMaxSiloDen = { 0, 0, 259, 0, 129, 0, 86, 0, 64, 0, 51, 0, 43 };
      /// <summary>
      /// Points per displayed frame; SignalSweepStart replaces it with sweep_res, or sweep_res
      /// times cylinders for ignition sweeps.
      /// </summary>
      private System.UInt32                               m_frameSize               = 500;
      /// <summary>
      /// Recomputed by CalculateMaxBuffer when the validation changes; it caps m_bufferSize and is
      /// where m_bufferPosition wraps to 0.
      /// </summary>
      protected System.UInt32                             m_maxBufferSize           = DefaultMaxBufferSize;
      #endregion

      //
      //DMM
      //
      #region DMM
      private Int64 m_minDmmValue = Int64.MaxValue;
      /// <summary>
      /// Sentinel extremes let the first DMM reading replace both the min and the max.
      /// </summary>
      private Int64 m_maxDmmValue = Int64.MinValue;
      /// <summary>
      /// Working calibration used by CalibrateReading; Initialize loads it from EEPROM and then
      /// adjusts it for the selected ohms range or diode mode.
      /// </summary>
      private Int64 m_calibrationMultiplier = 1;
      private Int64 m_calibrationDivsor = 1;
      /// <summary>
      /// Range used for the over/under test; readings beyond 1.25 times this value become infinity.
      /// </summary>
      private Int64 m_maxScaleRange = 400;
      /// <summary>
      /// Factory ohms calibration per DMM scale, rebuilt from EEPROM every time the unit is powered
      /// on.
      /// </summary>
      private OhmsCalibrationList m_eepromCalibrationList = new OhmsCalibrationList();
      /// <summary>
      /// Lead resistance per ohms scale index, filled by OhmsCalibration and subtracted from ohms
      /// readings.
      /// </summary>
      private float[] m_ohmsLeadResistances = new float[6];
      /// <summary>
      /// Holds the last few high-scale ohms readings for a rolling average; recreated empty by
      /// Initialize.
      /// </summary>
      private Queue<float> m_ohmsAveragingQueue;
      /// <summary>
      /// Fraction of m_maxScaleRange allowed before an ohms reading is shown as over or under
      /// range; 400 allows up to 500.
      /// </summary>
      const float OVER_UNDER_PERCENT_ALLOWED = 1.25f;
      /// <summary>
      /// Length of the rolling ohms average window.
      /// </summary>
      const long OHMS_AVERAGING_QUEUE_SIZE = 4;

      /// <summary>
      /// Maximum voltage that can be safely read on a meter for AC High Voltage
      /// </summary>
      public const float MAX_VOLTAGE_RATING_AC = 50.0f;

      /// <summary>
      /// Maximum voltage that can be safely read on a meter for DC High Voltage
      /// </summary>
      public const float MAX_VOLTAGE_RATING_DC = 75.0f;
   #endregion

      //
      // Hardware Control
      //
      #region Hardware Control
      public void RequestUpdateWaveformValues()
      {
         // Setting an already-set event has no extra effect, so several requests made before the
         // thread wakes lead to a single update.
         m_eventUpdateWaveformValues.Set();
      }

      public void RequestUpdateDigitalValues()
      {
         m_eventUpdateDigitalValues.Set();
      }

      public void RequestUpdateRpmValues()
      {
         m_eventUpdateRpmValues.Set();
      }

      public void RequestUpdateBufferValues()
      {
         m_eventUpdateBufferValues.Set();
      }

      /// <summary>
      /// Passes through to the USB driver layer.
      /// </summary>
      public void Resume()
      {
         CyUsbLayer.UsbResumeDriver();
      }

      public void Suspend()
      {
         CyUsbLayer.UsbSuspendDriver();
      }

      /// <summary>
      /// Returns InUse while recording or playing; otherwise the first open powers up and
      /// configures the unit, then marks the requested view open and raises OnOpenHardware.
      /// </summary>
      public OpenStatus Open(ScopeInstanceType instanceType)
      {
         if (IsRecording() || IsPlaying())
         {
            return OpenStatus.InUse;
         }

         // Power-up happens only when neither view was open, so a second view joins the already
         // configured hardware.
         if (!m_isScopeOpen && !m_isComponentTestOpen)
         {
            LabScopeOn();
            // Power-up success is reported as good communication.
            CallbackPeripheralCommunication(true);
         }

         switch (instanceType)
         {
            case ScopeInstanceType.ScopeInstanceType_Labscope:
               m_isScopeOpen = true;
               break;
            case ScopeInstanceType.ScopeInstanceType_ComponentTestScope:
               m_isComponentTestOpen = true;
               break;
            default:
               // An unrecognised instance type returns here, after any power-up above, without
               // setting an open flag or raising the event.
               return OpenStatus.NoHardware;
         }

         if (OnOpenHardware != null)
         {
            OnOpenHardware(this, new ScopeInstanceEventArgs(instanceType));
         }

         return OpenStatus.Open;
      }

      /// <summary>
      /// Marks one view closed, or both when powerOff is true; only when both are closed is the
      /// unit parked and powered down and its buffer state cleared.
      /// </summary>
      public void Close(ScopeInstanceType instanceType, Boolean powerOff)
      {
         // Closing a view that isn't open does nothing and raises no event.
         if ((instanceType == ScopeInstanceType.ScopeInstanceType_Labscope && !m_isScopeOpen) ||
             (instanceType == ScopeInstanceType.ScopeInstanceType_ComponentTestScope && !m_isComponentTestOpen))
         {
            return;
         }

         switch (instanceType)
         {
            case ScopeInstanceType.ScopeInstanceType_Labscope:
               m_isScopeOpen = false;
               if (powerOff)
               {
                  m_isComponentTestOpen = false;
               }
               break;
            case ScopeInstanceType.ScopeInstanceType_ComponentTestScope:
               m_isComponentTestOpen = false;
               if (powerOff)
               {
                  m_isScopeOpen = false;
               }
               break;
            default:
               return;
         }

         // Power stays on while the other view still uses it.
         if (!m_isScopeOpen && !m_isComponentTestOpen)
         {
            // Outputs are parked before power-off; buffer counters and the buffered list are
            // cleared so a later open starts empty.
            LabScopeOff(true);
            m_bufferPosition = 0;
            m_bufferSize = 0;
            m_bufferedDataList = null;
            CallbackPeripheralCommunication(false);
         }

         if (OnCloseHardware != null)
         {
            OnCloseHardware(this, new ScopeInstanceEventArgs(instanceType));
         }
      }

      public Boolean IsOpen()
      {
         return (m_isScopeOpen || m_isComponentTestOpen);
      }

      /// <summary>
      /// Throws unless the hardware is open and idle; it runs probe calibration (which may show
      /// dialogs), starts the sweep and worker threads, then sets the recording flag and raises
      /// OnStartRecording.
      /// </summary>
      public void StartRecording()
      {
         // These two are cleared even if a check below throws, so any failed call still drops
         // buffered playback data.
         m_bufferedDataList = null;
         m_snapshotInProgress = false;

         if (!IsOpen())
         {
            throw new Exception("StartRecording: hardware not open");
         }
         if (IsRecording())
         {
            throw new Exception("StartRecording: already recording");
         }
         if (IsPlaying())
         {
            throw new Exception("StartRecoding: currently playing");
         }

         // Calibration runs before the threads so its sweeps don't compete with the waveform
         // thread.
         CalibrationAllProbes();
         StartThreads();
         // The flag is set after StartThreads, so during calibration IsRecording still reports
         // false.
         m_recording = true;

         if (OnStartRecording != null)
         {
            OnStartRecording(this, new EventArgs());
         }
      }

      /// <summary>
      /// Throws unless recording; otherwise stops the threads and hardware, then adjusts the read
      /// position so a full frame (or the snapshot moment) is viewable, and raises OnStopRecording.
      /// </summary>
      public void StopRecording()
      {
         if (!IsOpen())
         {
            throw new Exception("StopRecording: hardware not open");
         }
         if (IsPlaying())
         {
            throw new Exception("StopRecording: currently Playing");
         }
         if (!IsRecording())
         {
            throw new Exception("StopRecording: not currently recording");
         }

         // The flag drops before the threads stop; stopTime is taken before the join so the
         // snapshot math isn't skewed by shutdown time.
         m_recording = false;
         DateTime stopTime = DateTime.Now;
         StopThreads();

         // Digital meter and ignition sweeps keep whatever position SignalSweepStop reported.
         if (m_scopeSettingsValidation.ScopeType != ScopeType.ScopeType_DigitalMeter && !m_scopeSettingsValidation.IsIgnitionSweep)
         {
            if (m_snapshotInProgress)
            {
               TimeSpan elapsed = stopTime - m_startSnapshot;
               // Samples captured since the snapshot began: seconds elapsed / sweep seconds *
               // samples per sweep. Example: 2000 ms elapsed, 1 s sweep, 500 samples per sweep
               // gives 1000 samples.
               UInt32 samplesSinceSnapshot = (UInt32)(elapsed.TotalMilliseconds / 1000.0 / m_scopeSettings.Sweep.Seconds * m_adcStartReturns.sweep_res);
               // With a 5000-sample buffer the position becomes 5000 - 1000 = 4000; if more
               // samples passed than the buffer holds, it falls to 0.
               if (samplesSinceSnapshot < BufferSize.Value)
               {
                  m_bufferPosition = BufferSize.Value - samplesSinceSnapshot;
               }
               else
               {
                  m_bufferPosition = 0;
               }
               m_snapshotInProgress = false;
            }
            else if (BufferSize.Value < FrameSize.Value)
            {
               BufferPosition = new BufferPosition(0u);
            }
            else if (BufferSize.Value - BufferPosition.Value < FrameSize.Value)
            {
               BufferPosition = new BufferPosition(BufferSize.Value - FrameSize.Value);
            }
         }

         if (OnStopRecording != null)
         {
            OnStopRecording(this, new EventArgs());
         }
      }

      public Boolean IsRecording()
      {
         return m_recording;
      }

      /// <summary>
      /// Playback only flips the state flag and raises the event; data comes from the buffered list
      /// and the GetWaveforms overloads.
      /// </summary>
      public void StartPlaying()
      {
         if (!IsOpen())
         {
            throw new Exception("StartPlaying: hardware not open");
         }
         if (IsRecording())
         {
            throw new Exception("StartPlaying: currently recoding");
         }
         if (IsPlaying())
         {
            throw new Exception("StartPlaying: already playing");
         }

         m_playing = true;

         if (OnStartPlaying != null)
         {
            OnStartPlaying(this, new EventArgs());
         }
      }

      /// <summary>
      /// Mirrors StartPlaying: throws unless currently playing and not recording.
      /// </summary>
      public void StopPlaying()
      {
         if (!IsOpen())
         {
            throw new Exception("StopPlaying: hardware not open");
         }
         if (IsRecording())
         {
            throw new Exception("StopPlaying: currently recording");
         }
         if (!IsPlaying())
         {
            throw new Exception("StopPlaying: not playing");
         }

         m_playing = false;

         if (OnStopPlaying != null)
         {
            OnStopPlaying(this, new EventArgs());
         }
      }

      public Boolean IsPlaying()
      {
         return m_playing;
      }

      /// <summary>
      /// Converts the share of the buffer to capture after the snapshot into seconds and starts a
      /// thread that waits that long or until ended or aborted.
      /// </summary>
      public void StartManualShapshot(Int32 percentAfter)
      {
         float secondsToSleep = ConvertPercentAfterToSeconds(percentAfter);
         // StopRecording reads these two fields to place the read position at the snapshot moment.
         m_snapshotInProgress = true;
         m_startSnapshot = DateTime.Now;

         // A new foreground thread is created on each call; EndManualShapshot joins whichever
         // thread was started last.
         m_snapshotThread = new Thread(new ParameterizedThreadStart(SnapshotThread));
         m_snapshotThread.Start(secondsToSleep);

         if (OnStartManualSnapshot != null)
         {
            System.EventArgs args = new System.EventArgs();
            OnStartManualSnapshot(this, args);
         }
      }

      /// <summary>
      /// Polls every 100 ms; timeout and the end event count as a normal end, the abort event as an
      /// abort. The matching event is raised on this thread.
      /// </summary>
      protected void SnapshotThread(Object secondsToSleep)
      {
         float seconds = (float)secondsToSleep;
         Int32 milliseconds = (Int32)(seconds * 1000f);
         TimeSpan waitTime = new TimeSpan(0, 0, 0, 0, milliseconds);
         DateTime endTime = DateTime.Now + waitTime;
         Boolean snapshotEnded = false;
         Boolean snapshotAborted = false;

         while (true)
         {
            // Time is checked first, so an abort that arrives after the deadline is reported as a
            // normal end.
            if (DateTime.Now > endTime)
            {
               snapshotEnded = true;
               break;
            }
            if (m_eventAbortManualSnapshot.WaitOne(0, false))
            {
               // The consumed event is reset so it doesn't end the next snapshot immediately.
               m_eventAbortManualSnapshot.Reset();
               snapshotAborted = true;
               break;
            }
            if (m_eventEndManualSnapshot.WaitOne(0, false))
            {
               m_eventEndManualSnapshot.Reset();
               snapshotEnded = true;
               break;
            }
            Thread.Sleep(100);
         }

         if (snapshotAborted)
         {
            if (OnAbortManualSnapshot != null)
            {
               System.EventArgs args = new System.EventArgs();
               OnAbortManualSnapshot(this, args);
            }
         }
         else if (snapshotEnded && OnEndManualSnapshot != null)
         {
            System.EventArgs args = new System.EventArgs();
            OnEndManualSnapshot(this, args);
         }
      }

      /// <summary>
      /// Signals the snapshot thread and blocks until it has raised its end or abort event.
      /// </summary>
      public void EndManualShapshot(Boolean abort)
      {
         if (abort)
         {
            m_eventAbortManualSnapshot.Set();
         }
         else
         {
            m_eventEndManualSnapshot.Set();
         }
         m_snapshotThread.Join();
      }

      /// <summary>
      /// Resets hardware min/max tracking to their starting extremes; channel min/max is reset only
      /// while recording or playing, but the DMM and RPM extremes are always reset.
      /// </summary>
      public void ResetDigitalMinMaxValues()
      {
         // Four min/max pairs, one per channel; each loop pass writes a min start of 0xFFFF and a
         // max start of 0, so the array length must stay even.
         UInt16[] minMaxValues = new UInt16[8];
         Int32 index = 0;
         while (index < minMaxValues.Length)
         {
            minMaxValues[index++] = 0xFFFF;
            minMaxValues[index++] = 0;
         }

         if (IsRecording() || IsPlaying())
         {
            this.LabScopeApi.Reset_MinMax(minMaxValues);
            // Ignition sweeps also track kV min/max/average, which need their own reset.
            if (m_scopeSettingsValidation.IsIgnitionSweep)
            {
               this.LabScopeApi.Reset_Kv_MinMaxAve();
            }
         }
         MultimeterResetDigitalMinMaxValues();
         this.LabScopeApi.Reset_RpmMinMax();
      }

      /// <summary>
      /// Delegates to the settings factory and stamps the result with this unit's hardware type.
      /// </summary>
      public ScopeSettings CreateScopeSettings(ScopeType scopeType, PressureUnits pressureUnits, VacuumUnits vacuumUnits, TemperatureUnits temperatureUnits)
      {
         ScopeSettingsVerus settingsFactory = new ScopeSettingsVerus();
         ScopeSettings scopeSettings = settingsFactory.CreateScopeSettings(m_scopeHardwareType, scopeType, pressureUnits, vacuumUnits, temperatureUnits);
         scopeSettings.ScopeHardwareType = m_scopeHardwareType;
         return scopeSettings;
      }

      /// <summary>
      /// Reads the driver's min and max counts for one trace and converts them with the current
      /// channel gain and offset; results stay NaN when the read fails or the trace id isn't 1 to
      /// 4.
      /// </summary>
      public void GetThresholdValues(TraceId traceId, out float chan_Min, out float chan_Max)
      {
         chan_Min = Single.NaN;
         chan_Max = Single.NaN;

         LabScopeApi.Done_Flag result = this.LabScopeApi.Get_Averages(out m_getAveragesReturns);
         if (result == LabScopeApi.Done_Flag.Success)
         {
            // Trace ids are one-based, so trace 1 maps to channel index 0.
            Int32 channelIndex = traceId.Value - 1;
            switch (channelIndex)
            {
               case 0:
                  chan_Min = Convert_CountsToVoltage(channelIndex, m_getAveragesReturns.chan1_Min);
                  chan_Max = Convert_CountsToVoltage(channelIndex, m_getAveragesReturns.chan1_Max);
                  break;
               case 1:
                  chan_Min = Convert_CountsToVoltage(channelIndex, m_getAveragesReturns.chan2_Min);
                  chan_Max = Convert_CountsToVoltage(channelIndex, m_getAveragesReturns.chan2_Max);
                  break;
               case 2:
                  chan_Min = Convert_CountsToVoltage(channelIndex, m_getAveragesReturns.chan3_Min);
                  chan_Max = Convert_CountsToVoltage(channelIndex, m_getAveragesReturns.chan3_Max);
                  break;
               case 3:
                  chan_Min = Convert_CountsToVoltage(channelIndex, m_getAveragesReturns.chan4_Min);
                  chan_Max = Convert_CountsToVoltage(channelIndex, m_getAveragesReturns.chan4_Max);
                  break;
            }
            this.CallbackPeripheralCommunication(true);
         }
         else if ((result == LabScopeApi.Done_Flag.Err_NoData) || (result == LabScopeApi.Done_Flag.Err_Adc_Dead))
         {
            this.CallbackPeripheralCommunication(false);
         }
      }

      /// <summary>
      /// Same reset pattern as ResetDigitalMinMaxValues but applied to the hardware regardless of
      /// recording state, because threshold routines run their own sweeps.
      /// </summary>
      public void ResetThresholdDigitalMinMaxValues()
      {
         UInt16[] minMaxValues = new UInt16[8];
         Int32 index = 0;
         while (index < minMaxValues.Length)
         {
            minMaxValues[index++] = 0xFFFF;
            minMaxValues[index++] = 0;
         }
         this.LabScopeApi.Reset_MinMax(minMaxValues);
      }

      protected UInt32 MaxBufferSize
      {
         get
         {
            return m_maxBufferSize;
         }
      }

      /// <summary>
      /// Reads one zoomed frame per enabled trace from hardware history starting at bufferPosition,
      /// in chunks no larger than m_frameSize, converts it, then stores the position and reports
      /// buffer values. When a buffered list exists it is used instead.
      /// </summary>
      protected WaveformList GetWaveforms(UInt32 bufferPosition)
      {
         WaveformList waveformList = null;

         if (m_bufferedDataList == null)
         {
            waveformList = new WaveformList();
            Int32 channelIndex = 0;
            // The zoom factor decides how many samples a displayed frame covers given the frame
            // size and the amount captured.
            UInt32 zoomFrameSize = m_scopeSettings.ZoomFactor.ZoomFrameSize(new BufferPosition(m_frameSize), new BufferPosition(m_bufferSize)).Value;
            Boolean pointsRetrieved = true;

            foreach (Trace trace in m_scopeSettings.Traces)
            {
               if (trace.Enabled.Value)
               {
                  UInt32 pointsToRead = zoomFrameSize;
                  // The clamp uses m_bufferPosition while reads start at the bufferPosition
                  // argument; both overloads shown pass the field, so they agree. Example: size
                  // 1200, position 1000, zoom frame 500 reads 200 points.
                  if (m_bufferPosition + pointsToRead > m_bufferSize)
                  {
                     pointsToRead = m_bufferSize - m_bufferPosition;
                  }

                  Waveform waveform = new Waveform();
                  waveform.Points = new Single[pointsToRead];

                  UInt32 pointsRead = 0;
                  while (pointsRead < pointsToRead)
                  {
                     // Chunks are capped at the frame size because GetPoints sends the count as a
                     // 16-bit value.
                     UInt32 chunkSize = Math.Min(m_frameSize, pointsToRead - pointsRead);
                     channelIndex = trace.Id.Value - 1;
                     UInt16[] rawPoints = GetPoints(m_lsaChannels[channelIndex], bufferPosition + pointsRead, chunkSize);
                     if (rawPoints != null)
                     {
                        Single[] convertedPoints = ConvertLabScopeChannelData(channelIndex, rawPoints);
                        // Each converted chunk is copied in right after the previous one.
                        Array.Copy(convertedPoints, 0L, waveform.Points, (Int64)pointsRead, (Int64)convertedPoints.Length);
                        pointsRead += (UInt32)convertedPoints.Length;
                     }
                     else
                     {
                        // One failed read abandons all traces for this call.
                        pointsRetrieved = false;
                        break;
                     }
                  }

                  if (pointsRetrieved)
                  {
                     waveform.TraceId = new TraceId(trace.Id);
                     waveform.NumberPointsPerSweep = new BufferPosition(zoomFrameSize);
                     // Partial-sweep progress from the last live capture is copied into every
                     // frame.
                     waveform.IndexOfPartialWaveform = new BufferPosition((UInt32)m_adcNumberSamplesReturned);
                     waveform.Precision = m_scopeSettingsValidation.ChannelPrecisions[channelIndex];
                     waveformList.Add(waveform);
                  }
                  else
                  {
                     // On a failed read the list is emptied and both size and position are
                     // reported as 0.
                     waveformList.Clear();
                     m_bufferSize = 0;
                     bufferPosition = 0;
                     break;
                  }
               }
            }

            m_bufferPosition = bufferPosition;
            CallbackUpdateBufferValues(m_bufferSize, m_bufferSize, m_bufferPosition);
         }
         else
         {
            waveformList = m_bufferedDataList.GetWaveform();
            CallbackUpdateBufferValues((UInt32)m_bufferedDataList.BufferSize, (UInt32)m_bufferedDataList.BufferSize, (UInt32)m_bufferedDataList.BufferPosition);
         }

         return waveformList;
      }

      /// <summary>
      /// Builds one ignition frame per channel by reading each cylinder's segment in turn; a null
      /// read stops that channel early and leaves the rest of its points at zero.
      /// </summary>
      protected WaveformList GetIgnitionWaveforms(UInt32 bufferPosition)
      {
         WaveformList waveformList = null;

         if (m_bufferedDataList == null)
         {
            waveformList = new WaveformList();
            waveformList.IsIgnitionWaveform = true;

            // Iterates every channel mapped to a trace without checking the enabled flag, unlike
            // GetWaveforms.
            foreach (Int32 chanIndex in m_scopeSettingsValidation.ChannelIndexToTraceId.Keys)
            {
               Trace trace = m_scopeSettings.Traces[new TraceId(m_scopeSettingsValidation.ChannelIndexToTraceId[chanIndex])];
               Waveform waveform = new Waveform();
               waveform.Points = new Single[m_frameSize];

               UInt32 pointsRead = 0;
               // Each cylinder gets an equal share of the frame, e.g. 2000 points over 4 cylinders
               // gives 500 each.
               UInt32 pointsPerCylinder = m_frameSize / (UInt16)m_scopeSettingsValidation.Num_Cylinders;
               for (Int32 cylinder = 1; cylinder <= (UInt16)m_scopeSettingsValidation.Num_Cylinders; cylinder++)
               {
                  // Every cylinder segment is read from the same buffer position; the cylinder
                  // argument selects the segment.
                  UInt16[] rawPoints = GetPointsIgnition(m_lsaChannels[chanIndex], bufferPosition, pointsPerCylinder, (LabScopeApi.Cylinder)cylinder);
                  if (rawPoints == null)
                  {
                     break;
                  }
                  Single[] convertedPoints = ConvertLabScopeChannelData(chanIndex, rawPoints);
                  Array.Copy(convertedPoints, 0L, waveform.Points, (Int64)pointsRead, (Int64)convertedPoints.Length);
                  pointsRead += (UInt32)convertedPoints.Length;
               }

               waveform.TraceId = new TraceId(trace.Id);
               waveform.NumberPointsPerSweep = new BufferPosition((UInt32)waveform.Points.Length);
               waveform.IndexOfPartialWaveform = new BufferPosition((UInt32)m_adcNumberSamplesReturned);
               waveform.Precision = m_scopeSettingsValidation.ChannelPrecisions[chanIndex];
               waveformList.Add(waveform);
            }

            // Unlike GetWaveforms, the stored read position is not updated from the argument here.
            CallbackUpdateBufferValues(m_bufferSize, m_bufferSize, m_bufferPosition);
         }
         else
         {
            waveformList = m_bufferedDataList.GetWaveform();
            CallbackUpdateBufferValues((UInt32)m_bufferedDataList.BufferSize, (UInt32)m_bufferedDataList.BufferSize, (UInt32)m_bufferedDataList.BufferPosition);
         }

         return waveformList;
      }

      /// <summary>
      /// Reads size samples of one channel, starting bufferPosition waveforms after the oldest one
      /// the hardware reported at the last Adc_Stop. No-data and dead-ADC results return null and
      /// report bad communication; any other failure throws.
      /// </summary>
      protected UInt16[] GetPoints(LabScopeApi.Channel channel, UInt32 bufferPosition, UInt32 size)
      {
         UInt16[] points = null;
         LabScopeApi.WaveformGetArguments waveformGetArguments = new LabScopeApi.WaveformGetArguments();
         LabScopeApi.WaveformReadyReturns waveformReadyReturns = new LabScopeApi.WaveformReadyReturns();

         // Positions count from the oldest stored waveform id, so SignalSweepStop must have run to
         // set m_adcStopReturns first.
         waveformGetArguments.wid = m_adcStopReturns.oldest_wid + bufferPosition;
         // Counts are sent as 16-bit values; larger sizes would be truncated, which is why callers
         // chunk by m_frameSize.
         waveformGetArguments.arg1_dataCount = (UInt16)size;
         waveformGetArguments.arg2_channel = channel;

         LabScopeApi.Done_Flag result = m_labScopeApi.Waveform_get(waveformGetArguments, out waveformReadyReturns);
         switch (result)
         {
            case LabScopeApi.Done_Flag.Success:
               points = waveformReadyReturns.data;
               this.CallbackPeripheralCommunication(true);
               break;
            case LabScopeApi.Done_Flag.Err_Adc_Dead:
            case LabScopeApi.Done_Flag.Err_NoData:
               this.CallbackPeripheralCommunication(false);
               break;
            default:
               throw new Exception("Waveform_get Failed");
         }

         return points;
      }

      /// <summary>
      /// Same addressing as GetPoints for one cylinder's ignition segment; only no-data returns
      /// null, every other failure throws, and no communication state is reported.
      /// </summary>
      protected UInt16[] GetPointsIgnition(LabScopeApi.Channel channel, UInt32 bufferPosition, UInt32 size, LabScopeApi.Cylinder cylinder)
      {
         LabScopeApi.IgnitionWaveformGetArguments ignitionWaveformGetArguments = new LabScopeApi.IgnitionWaveformGetArguments();
         ignitionWaveformGetArguments.wid = m_adcStopReturns.oldest_wid + bufferPosition;
         ignitionWaveformGetArguments.arg2_channel = channel;
         ignitionWaveformGetArguments.arg3_cylinder = cylinder;

         UInt16[] points;
         LabScopeApi.Done_Flag result = m_labScopeApi.KvCylForm_Get(ignitionWaveformGetArguments, out points);
         if (result != LabScopeApi.Done_Flag.Success)
         {
            if (result == LabScopeApi.Done_Flag.Err_NoData)
            {
               points = null;
            }
            else
            {
               throw new Exception("Waveform_get Failed");
            }
         }

         return points;
      }

      /// <summary>
      /// Ignition sweeps size the buffer from the cylinder tables times the frame size; the two
      /// fastest fixed sweeps get 524,288 and 262,144 samples; everything else, or no validation,
      /// uses the default.
      /// </summary>
      protected void CalculateMaxBuffer()
      {
         if (m_scopeSettingsValidation != null)
         {
            if (m_scopeSettingsValidation.IsIgnitionSweep)
            {
               if (m_scopeSettingsValidation.IgnitionType == LabScopeApi.Ign_Type.WasteSpark)
               {
                  // The table is indexed by cylinder count; a count beyond its 13 entries would
                  // throw.
                  m_maxBufferSize = IgnitionWasteSparkMaxSiloDen[(UInt16)m_scopeSettingsValidation.Num_Cylinders] * m_frameSize;
               }
               else
               {
                  // Example: 6 cylinders selects 170, so with a 500-point frame the buffer holds
                  // 85,000 samples.
                  m_maxBufferSize = IgnitionMaxSiloDen[(UInt16)m_scopeSettingsValidation.Num_Cylinders] * m_frameSize;
               }
               return;
            }

            switch (m_scopeSettingsValidation.Sweep)
            {
               case LabScopeApi.Sweep.Fix50us:
                  m_maxBufferSize = 524288u;
                  break;
               case LabScopeApi.Sweep.Fix100us:
                  m_maxBufferSize = 262144u;
                  break;
               default:
                  m_maxBufferSize = DefaultMaxBufferSize;
                  break;
            }
            return;
         }

         m_maxBufferSize = DefaultMaxBufferSize;
      }

      /// <summary>
      /// Raises OnUpdateBufferValues with the three values wrapped as BufferPosition objects;
      /// nothing happens without a listener.
      /// </summary>
      public void CallbackUpdateBufferValues(UInt32 bufferSize, UInt32 bufferMaxSize, UInt32 bufferPosition)
      {
         if (OnUpdateBufferValues != null)
         {
            BufferPosition size = new BufferPosition(bufferSize);
            BufferPosition maxSize = new BufferPosition(bufferMaxSize);
            BufferPosition position = new BufferPosition(bufferPosition);
            UpdateBufferValuesEventArgs eventArgs = new UpdateBufferValuesEventArgs(size, maxSize, position);
            OnUpdateBufferValues(this, eventArgs);
         }
      }

      /// <summary>
      /// Turns a percentage of the maximum buffer into seconds of capture. Example: 25% of 131,072
      /// samples is 32,768; with a 1 s sweep of 500 samples that is 65.5 s. Returns 0 without
      /// settings or a sweep.
      /// </summary>
      protected float ConvertPercentAfterToSeconds(Int32 percentAfter)
      {
         float seconds = 0f;
         if (m_scopeSettings != null && m_scopeSettings.Sweep != null)
         {
            // The product is done in 64 bits so percent times buffer size can't overflow Int32.
            Int32 samplesAfter = (Int32)(percentAfter * (Int64)m_maxBufferSize / 100L);
            seconds = (float)(samplesAfter * m_scopeSettings.Sweep.Seconds / m_adcStartReturns.sweep_res);
         }
         return seconds;
      }

      /// <summary>
      /// When power should be on, the channel, DMM and ohms outputs are parked before power-off;
      /// power-off runs in the finally block even if parking fails, after which a generic exception
      /// replaces the original one.
      /// </summary>
      public void LabScopeOff(Boolean powerShouldBeOn)
      {
         if (powerShouldBeOn)
         {
            try
            {
               try
               {
                  m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Yellow, (Cpld.ScopeScale)185, (Cpld.ScopeCoupling)2);
                  m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Green, (Cpld.ScopeScale)185, (Cpld.ScopeCoupling)2);
                  m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Blue, (Cpld.ScopeScale)185, (Cpld.ScopeCoupling)2);
                  m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Red, (Cpld.ScopeScale)185, (Cpld.ScopeCoupling)2);
                  if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI)
                  {
                     // Only LSPI has separate DMM power, lead and mode outputs; M5 and the rest
                     // park their own ohms-scale output.
                     m_labScopeApi.Outport_Set((Cpld.DmmPower)0);
                     m_labScopeApi.Outport_Set((Cpld.DmmLeads)0);
                     m_labScopeApi.Outport_Set((Cpld.DmmMode)1);
                  }
                  else if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
                  {
                     m_labScopeApi.Outport_Set(Cpld.DspOhmsScaleM5.OhmsNone);
                  }
                  else
                  {
                     m_labScopeApi.Outport_Set(Cpld.DspOhmsScaleM4.OhmsNone);
                  }
               }
               catch (Exception exception)
               {
                  Logging.Error("Error Message: ", exception);
                  throw new Exception("LabScopeOff: Unexpected Power State");
               }
            }
            finally
            {
               m_labScopeApi.PowerOff();
            }
         }
         else
         {
            m_labScopeApi.PowerOff();
         }
      }

      /// <summary>
      /// Power-up order matters: power, file download, EEPROM calibration block, pot setting,
      /// EEPROM strings, auxiliary calibration, firmware version and ohms calibration tables must
      /// all be loaded before the outputs are parked.
      /// </summary>
      public void LabScopeOn()
      {
         m_labScopeApi.PowerOn();
         m_labScopeApi.DownloadTEKfile();
         // The raw calibration block read here is the source for every later EEPROM lookup
         // (channel offsets, ohms tables, auxiliary values).
         m_labScopeApi.Eeprom.EePromData = EepromReadCalDataBytes();

         // Only LSPI and M4 get their digital pot set from the EEPROM value.
         if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI || m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4)
         {
            LabScopeApi.DpotSetArguments dpotSetArguments = new LabScopeApi.DpotSetArguments();
            dpotSetArguments.potentiometerSetting8bit = m_labScopeApi.Eeprom.NDPOTSetting();
            this.LabScopeApi.Dpot_Set(dpotSetArguments);
         }

         m_labScopeApi.Eeprom.GetEEpromStrings();
         m_labScopeApi.Eeprom.GetAuxPowerSupplyCalibrationValues(out m_Aux_Offset, out m_Aux_Multiplier, out m_Aux_Divisor);
         m_labScopeApi.Get_ScopeFirmwareVersion();
         ReadEepromCalibrations(m_labScopeApi.Eeprom);

         // Outputs start in the same parked state LabScopeOff writes before power-off.
         m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Yellow, (Cpld.ScopeScale)185, (Cpld.ScopeCoupling)2);
         m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Green, (Cpld.ScopeScale)185, (Cpld.ScopeCoupling)2);
         m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Blue, (Cpld.ScopeScale)185, (Cpld.ScopeCoupling)2);
         m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Red, (Cpld.ScopeScale)185, (Cpld.ScopeCoupling)2);
         if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI)
         {
            m_labScopeApi.Outport_Set((Cpld.DmmPower)0);
            m_labScopeApi.Outport_Set((Cpld.DmmLeads)0);
            m_labScopeApi.Outport_Set((Cpld.DmmMode)1);
         }
         else if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
         {
            m_labScopeApi.Outport_Set(Cpld.DspOhmsScaleM5.OhmsNone);
         }
         else
         {
            m_labScopeApi.Outport_Set(Cpld.DspOhmsScaleM4.OhmsNone);
         }

         // Each of the two passes switches the DMM lead and mode lines and each channel to a
         // second setting and back, so the outputs finish in the parked state written above.
         for (Int32 i = 0; i < 2; i++)
         {
            m_labScopeApi.Outport_Set((Cpld.DmmLeads)3);
            m_labScopeApi.Outport_Set((Cpld.DmmLeads)0);
            m_labScopeApi.Outport_Set((Cpld.DmmMode)0);
            m_labScopeApi.Outport_Set((Cpld.DmmMode)1);
            m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Yellow, (Cpld.ScopeScale)240, (Cpld.ScopeCoupling)0);
            m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Yellow, (Cpld.ScopeScale)185, (Cpld.ScopeCoupling)2);
            m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Green, (Cpld.ScopeScale)240, (Cpld.ScopeCoupling)0);
            m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Green, (Cpld.ScopeScale)185, (Cpld.ScopeCoupling)2);
            m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Blue, (Cpld.ScopeScale)240, (Cpld.ScopeCoupling)0);
            m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Blue, (Cpld.ScopeScale)185, (Cpld.ScopeCoupling)2);
            m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Red, (Cpld.ScopeScale)240, (Cpld.ScopeCoupling)0);
            m_labScopeApi.Outport_Set(Cpld.ScopeChannel.Red, (Cpld.ScopeScale)185, (Cpld.ScopeCoupling)2);
         }
      }

      /// <summary>
      /// Maps a CPLD channel and voltage scale onto the EEPROM's channel and scale enums and reads
      /// that pair's zero offset and maximum reference counts. An unmapped channel or scale throws
      /// with the method name.
      /// </summary>
      private void GetChannelEepromValues(Cpld.ScopeScale cpldScale, Cpld.ScopeChannel cpldChannel, out UInt16 nZeroOffset, out UInt16 nMaxRef)
      {
         // The current method is read from a stack frame only to prefix error messages.
         System.Diagnostics.StackFrame methodName = new System.Diagnostics.StackFrame();
         MethodBase method = methodName.GetMethod();
         Eeprom.channel channel;
         Eeprom.channel_scale scale;

         switch (cpldChannel)
         {
            case Cpld.ScopeChannel.Yellow:
               channel = Eeprom.channel.Yellow;
               break;
            case Cpld.ScopeChannel.Green:
               channel = Eeprom.channel.Green;
               break;
            case Cpld.ScopeChannel.Blue:
               channel = Eeprom.channel.Blue;
               break;
            case Cpld.ScopeChannel.Red:
               channel = Eeprom.channel.Red;
               break;
            default:
               throw new Exception(method + " Invalid cpldChannel");
         }

         switch (cpldScale)
         {
            case Cpld.ScopeScale.Volts1:
               scale = Eeprom.channel_scale._1V;
               break;
            case Cpld.ScopeScale.Volts2:
               scale = Eeprom.channel_scale._2V;
               break;
            case Cpld.ScopeScale.Volts5:
               scale = Eeprom.channel_scale._5V;
               break;
            case Cpld.ScopeScale.Volts10:
               scale = Eeprom.channel_scale._10V;
               break;
            case Cpld.ScopeScale.Volts20:
               scale = Eeprom.channel_scale._20V;
               break;
            case Cpld.ScopeScale.Volts50:
               scale = Eeprom.channel_scale._50V;
               break;
            case Cpld.ScopeScale.Volts100:
               scale = Eeprom.channel_scale._100V;
               break;
            case Cpld.ScopeScale.Volts200:
               scale = Eeprom.channel_scale._200V;
               break;
            case Cpld.ScopeScale.Volts400:
               scale = Eeprom.channel_scale._400V;
               break;
            default:
               throw new Exception(method + " Invalid cpldScale");
         }

         m_labScopeApi.Eeprom.ScopeChannelCalibration(channel, scale, out nZeroOffset, out nMaxRef);
      }

      /// <summary>
      /// Maps the M4 ohms scale to the EEPROM's ohms calibration slot and reads its offset and
      /// reference counts; an unmapped scale throws.
      /// </summary>
      private void GetDspOhmsEepromValues(Cpld.DspOhmsScaleM4 dspOhmsScale, Cpld.ScopeChannel cpldChannel, out UInt16 nZeroOffset, out UInt16 nMaxRef)
      {
         System.Diagnostics.StackFrame methodName = new System.Diagnostics.StackFrame();
         MethodBase method = methodName.GetMethod();
         Eeprom.dsp_ohm_scale scale;

         switch (dspOhmsScale)
         {
            case Cpld.DspOhmsScaleM4.Ohms50:
               scale = Eeprom.dsp_ohm_scale._50_Ohms;
               break;
            case Cpld.DspOhmsScaleM4.Ohms1k:
               scale = Eeprom.dsp_ohm_scale._1k_Ohms;
               break;
            case Cpld.DspOhmsScaleM4.Ohms10k:
               scale = Eeprom.dsp_ohm_scale._10k_Ohms;
               break;
            case Cpld.DspOhmsScaleM4.Ohms100k:
               scale = Eeprom.dsp_ohm_scale._100k_Ohms;
               break;
            case Cpld.DspOhmsScaleM4.Ohms1M:
               scale = Eeprom.dsp_ohm_scale._1M_Ohms;
               break;
            case Cpld.DspOhmsScaleM4.Ohms10M:
               scale = Eeprom.dsp_ohm_scale._10M_Ohms;
               break;
            default:
               throw new Exception(method + " Invalid DspOhmsScaleM4");
         }

         m_labScopeApi.Eeprom.DspOhmsCalibrationValues(scale, out nZeroOffset, out nMaxRef);
      }

      /// <summary>
      /// M5 ohms scales reuse the same six EEPROM slots in order, so Ohms40 reads the _50_Ohms
      /// slot, Ohms400 the _1k_Ohms slot, and so on up to Ohms4M with _10M_Ohms.
      /// </summary>
      private void GetDspOhmsEepromValues(Cpld.DspOhmsScaleM5 dspOhmsScale, Cpld.ScopeChannel cpldChannel, out UInt16 nZeroOffset, out UInt16 nMaxRef)
      {
         System.Diagnostics.StackFrame methodName = new System.Diagnostics.StackFrame();
         MethodBase method = methodName.GetMethod();
         Eeprom.dsp_ohm_scale scale;

         switch (dspOhmsScale)
         {
            case Cpld.DspOhmsScaleM5.Ohms40:
               scale = Eeprom.dsp_ohm_scale._50_Ohms;
               break;
            case Cpld.DspOhmsScaleM5.Ohms400:
               scale = Eeprom.dsp_ohm_scale._1k_Ohms;
               break;
            case Cpld.DspOhmsScaleM5.Ohms4k:
               scale = Eeprom.dsp_ohm_scale._10k_Ohms;
               break;
            case Cpld.DspOhmsScaleM5.Ohms40k:
               scale = Eeprom.dsp_ohm_scale._100k_Ohms;
               break;
            case Cpld.DspOhmsScaleM5.Ohms400k:
               scale = Eeprom.dsp_ohm_scale._1M_Ohms;
               break;
            case Cpld.DspOhmsScaleM5.Ohms4M:
               scale = Eeprom.dsp_ohm_scale._10M_Ohms;
               break;
            default:
               throw new Exception(method + " Invalid DspOhmsScaleM5");
         }

         m_labScopeApi.Eeprom.DspOhmsCalibrationValues(scale, out nZeroOffset, out nMaxRef);
      }

      /// <summary>
      /// Reads the whole calibration block in transfers no larger than the driver's per-transfer
      /// limit. Example: 300 bytes with a 64-byte limit take five reads, four of 64 and one of 44.
      /// </summary>
      private Byte[] EepromReadCalDataBytes()
      {
         System.Diagnostics.StackFrame methodName = new System.Diagnostics.StackFrame();
         MethodBase method = methodName.GetMethod();

         try
         {
            Byte[] calData = new Byte[m_labScopeApi.Eeprom.CalDataNumberOfBytes];
            Int32 bytesRead = 0;
            Int32 numberOfBytesToRead = 0;

            while (bytesRead < calData.Length)
            {
               numberOfBytesToRead = calData.Length - bytesRead;
               if (numberOfBytesToRead > m_labScopeApi.EzScopeApi.EepromMaximumNumberOfBytesPerTransfer)
               {
                  numberOfBytesToRead = m_labScopeApi.EzScopeApi.EepromMaximumNumberOfBytesPerTransfer;
               }

               // Each transfer starts where the previous one ended; the address is held in 16
               // bits.
               UInt16 address = (UInt16)(m_labScopeApi.Eeprom.CalDataAddress + bytesRead);
               Byte[] readBytes = m_labScopeApi.EzScopeApi.EepromRead(address, numberOfBytesToRead);
               // A missing or short transfer aborts the whole read.
               if (readBytes == null || readBytes.Length != numberOfBytesToRead)
               {
                  throw new Exception(method + " readBytes.Length != numberOfBytesToRead");
               }

               for (Int32 i = 0; i < readBytes.Length; i++)
               {
                  calData[i + bytesRead] = readBytes[i];
               }
               bytesRead += numberOfBytesToRead;
            }

            return calData;
         }
         catch (Exception exception)
         {
            // Every failure is logged and rethrown as a generic exception carrying the method
            // name, so Open fails at this step.
            Logging.Error("Error Message: ", exception);
            throw new Exception(method + " failed");
         }
      }
      #endregion

      //
      // Methods
      //
      #region Methods

      private void MultimeterStart()
      {
         // Calibration constants are computed before the DMM hardware starts so they match the
         // scale about to be selected.
         Initialize();
         this.m_labScopeApi.DmmInitRegisters();
         this.m_labScopeApi.DmmStart();
         this.m_labScopeApi.DmmLeadsConnect(true);
         // The ohms flag picks ohms mode; any other DMM probe is driven as a diode.
         LabScopeApi.DriverChannelProbeType driverProbeType = this.m_scopeSettingsValidation.IsDmmOhmsProbe
            ? LabScopeApi.DriverChannelProbeType.DriverChannelDMM_OHMS
            : LabScopeApi.DriverChannelProbeType.DriverChannelDMM_DIODE;
         this.m_labScopeApi.DmmSetScaleProbe(m_scopeSettingsValidation.ScaleRedDmmOhms, driverProbeType, Cpld.ScopeCoupling.Dc, 5);
      }

      /// <summary>
      /// Resets DMM extremes, loads factory calibration for the chosen DMM scale, then adjusts it:
      /// diode mode uses divisor 20000 and multiplier 1, and ohms mode doubles the multiplier and
      /// scales by range. Example: full scale 4000 gives range 4000, multiplier EEPROM×2 and
      /// divisor EEPROM×10.
      /// </summary>
      private void Initialize()
      {
         MultimeterResetDigitalMinMaxValues();
         this.m_fullScaleVolts = 400;
         this.m_maxScaleRange = 400;
         this.m_calibrationOffset = GetFactoryCalibratedOffset(this.m_scopeSettingsValidation.ScaleRedDmmOhms);
         this.m_calibrationMultiplier = GetFactoryCalibratedMultiplier(this.m_scopeSettingsValidation.ScaleRedDmmOhms);
         this.m_calibrationDivsor = GetFactoryCalibratedDivisor(this.m_scopeSettingsValidation.ScaleRedDmmOhms);
         // A fresh queue means the rolling ohms average restarts on every DMM start.
         this.m_ohmsAveragingQueue = new Queue<float>();

         // Overrides the 400 set above with the validation's channel-0 full scale, which drives
         // the range choice below.
         m_fullScaleVolts = m_scopeSettingsValidation.FullScaleVolts[0];

         if (this.m_scopeSettingsValidation.IsDmmDiodeProbe)
         {
            this.m_calibrationDivsor = 20000;
            this.m_calibrationMultiplier = 1;
         }
         else if (this.m_scopeSettingsValidation.IsDmmOhmsProbe)
         {
            // Ranges of 400,000 and above raise the multiplier; 4000 and 400 raise the divisor;
            // 40,000 keeps the doubled factory value.
            m_calibrationMultiplier *= 2;
            if (m_fullScaleVolts >= 4000000)
            {
               m_maxScaleRange = 4000000;
               m_calibrationMultiplier *= 100;
            }
            else if (m_fullScaleVolts >= 400000)
            {
               m_maxScaleRange = 400000;
               m_calibrationMultiplier *= 10;
            }
            else if (m_fullScaleVolts >= 40000)
            {
               m_maxScaleRange = 40000;
            }
            else if (m_fullScaleVolts >= 4000)
            {
               m_maxScaleRange = 4000;
               m_calibrationDivsor *= 10;
            }
            else if (m_fullScaleVolts >= 400)
            {
               m_maxScaleRange = 400;
               m_calibrationDivsor *= 100;
            }
            else
            {
               // Full scales below 400 use the 400 range without an extra factor.
               m_maxScaleRange = 400;
            }
         }
      }

      /// <summary>
      /// Leads are disconnected before the DMM is stopped, the reverse of MultimeterStart.
      /// </summary>
      private void MultimeterStop()
      {
         this.m_labScopeApi.DmmLeadsConnect(false);
         this.m_labScopeApi.DmmStop();
      }

      /// <summary>
      /// Any exception from the calibration list lookup, such as a scale with no entry, is logged
      /// and replaced by offset 0.
      /// </summary>
      private Int64 GetFactoryCalibratedOffset(Cpld.DmmScale scale)
      {
         Int64 offset = 0;
         try
         {
            offset = this.m_eepromCalibrationList[scale].Offset;
         }
         catch (Exception exception)
         {
            Logging.Error("Error Message: ", exception);
            offset = 0;
         }
         return (offset);
      }

      /// <summary>
      /// Lookup failure falls back to 1, leaving the reading unscaled by the factory factor.
      /// </summary>
      private Int64 GetFactoryCalibratedMultiplier(Cpld.DmmScale scale)
      {
         Int64 multiplier = 1;
         try
         {
            multiplier = m_eepromCalibrationList[scale].Multiplier;
         }
         catch (Exception exception)
         {
            Logging.Error("Error Message: ", exception);
            multiplier = 1;
         }
         return (multiplier);
      }

      /// <summary>
      /// Lookup failure falls back to 1; a stored divisor of 0 makes CalibrateReading return raw
      /// values.
      /// </summary>
      private Int64 GetFactoryCalibratedDivisor(Cpld.DmmScale scale)
      {
         Int64 divisor = 1;
         try
         {
            divisor = this.m_eepromCalibrationList[scale].Divisor;
         }
         catch (Exception exception)
         {
            Logging.Error("Error Message: ", exception);
            divisor = 1;
         }
         return (divisor);
      }

      /// <summary>
      /// Rebuilt from the EEPROM on each power-up, one entry for each of the five DMM ohms scales.
      /// </summary>
      private void ReadEepromCalibrations(Eeprom eeprom)
      {
         this.m_eepromCalibrationList = new OhmsCalibrationList();
         this.m_eepromCalibrationList.Add(new OhmsCalibration(eeprom, Cpld.DmmScale.Ohms400));
         this.m_eepromCalibrationList.Add(new OhmsCalibration(eeprom, Cpld.DmmScale.Ohms4K));
         this.m_eepromCalibrationList.Add(new OhmsCalibration(eeprom, Cpld.DmmScale.Ohms40K));
         this.m_eepromCalibrationList.Add(new OhmsCalibration(eeprom, Cpld.DmmScale.Ohms400K));
         this.m_eepromCalibrationList.Add(new OhmsCalibration(eeprom, Cpld.DmmScale.Ohms4M));
      }

      /// <summary>
      /// Sentinels plus cleared rail flags make the next reading the new min and max.
      /// </summary>
      private void MultimeterResetDigitalMinMaxValues()
      {
         m_minDmmValue = Int64.MaxValue;
         m_maxDmmValue = Int64.MinValue;
         m_lowRailed = false;
         m_highRailed = false;
      }

      /// <summary>
      /// Produces one DMM update for trace 1: averages four readings, applies calibration and range
      /// checks, clamps value, min and max at 0 (so negative infinity also shows as 0), and beeps
      /// for a shorted diode.
      /// </summary>
      private DigitalUpdateEventArgs DMMOhmsDiodeDigitalValuesRun()
      {
         Int64 averagedMeasurement = 0;
         float dpValue = 0;
         float minValue = 0;
         float maxValue = 0;

         averagedMeasurement = AverageReadings();

         ApplyConversionsAndCalibrations(averagedMeasurement, out dpValue, out minValue, out maxValue);

         dpValue = Math.Max(0, dpValue);
         minValue = Math.Max(0, minValue);
         maxValue = Math.Max(0, maxValue);

         DigitalUpdateEventArgs args = new DigitalUpdateEventArgs();
         args.DigitalValueList = new DigitalValueList();
         // Full scale doubles as the precision key and high limit; the low limit is negative
         // infinity.
         DigitalValue digitalValue = new DigitalValue(new TraceId(1), dpValue, minValue, maxValue, (float)m_fullScaleVolts, Single.NegativeInfinity, GetOhmsPrecision((int)m_fullScaleVolts));

         args.DigitalValueList.Add(digitalValue);

         if (m_scopeSettingsValidation.IsDmmDiodeProbe)
            NotifyThatDiodeLeadsStillConnected(dpValue);

         return (args);
      }

      /// <summary>
      /// Takes four readings, updates sticky rail flags and running extremes, and returns their
      /// integer average; the value 90001 is excluded from both. Example: 100, 102, 90001, 104
      /// gives 306 / 3 = 102. If every reading is excluded the result is 0.
      /// </summary>
      private Int64 AverageReadings()
      {
         const Int32 READINGS_TO_AVERAGE = 4;
         const Int64 DO_NOT_DISPLAY_DATAPOINT = 90001;
         Int64 accumulator = 0;
         Int64 sentToAccumulator = 0;
         Int64 adcMeasurement = 0;

         for (Int32 loopCounter = 0; loopCounter < READINGS_TO_AVERAGE; loopCounter++)
         {
            m_labScopeApi.DmmGetReading(out adcMeasurement, false);

            // Rail flags stay set until the next min/max reset, so one railed reading marks min or
            // max infinite from then on.
            if (IsHigh(adcMeasurement))
               m_highRailed = true;
            else if (IsLow(adcMeasurement))
               m_lowRailed = true;

            if (adcMeasurement != DO_NOT_DISPLAY_DATAPOINT)
            {
               accumulator += adcMeasurement;
               sentToAccumulator++;

               m_minDmmValue = Math.Min(m_minDmmValue, adcMeasurement);
               m_maxDmmValue = Math.Max(m_maxDmmValue, adcMeasurement);
            }
         }

         if (sentToAccumulator > 0)
            return (accumulator / sentToAccumulator);
         return (0);
      }

      /// <summary>
      /// High-ohms scales (400,000 and above) get the rolling average to steady their readings.
      /// </summary>
      private bool IsHighOhmsScale()
      {
         return this.m_scopeSettingsValidation.IsDmmOhmsProbe && this.m_fullScaleVolts >= 400000;
      }

      /// <summary>
      /// Raw readings at or beyond ±49519 count as railed.
      /// </summary>
      private bool IsHigh(Int64 value)
      {
         return (value >= 49519);
      }

      private bool IsLow(Int64 value)
      {
         return (value <= -49519);
      }

      /// <summary>
      /// Keeps the newest four readings and returns their mean. Example: queue 10, 12, 14, 16 and a
      /// new 18 drops 10 and returns 15.
      /// </summary>
      private float AverageOhmsReading(float newOhmsValue)
      {
         if (this.m_ohmsAveragingQueue.Count >= OHMS_AVERAGING_QUEUE_SIZE)
            this.m_ohmsAveragingQueue.Dequeue();
         this.m_ohmsAveragingQueue.Enqueue(newOhmsValue);

         float accumulator = 0.0f;
         int divisor = 0;

         foreach (float value in this.m_ohmsAveragingQueue)
         {
            accumulator += value;
            ++divisor;
         }

         if (divisor > 0)
         {
            return accumulator / divisor;
         }

         return newOhmsValue;
      }

      /// <summary>
      /// Applies factory calibration (raw - offset) * multiplier / divisor, then subtracts the lead
      /// resistance for ohms or the diode offset otherwise. Example: raw 5000, offset 0, multiplier
      /// 2, divisor 1000 gives 10.0, minus a 0.3 lead gives 9.7. A divisor of 0 returns raw.
      /// </summary>
      private float CalibrateReading(Int64 dpValue)
      {
         //form the calibrated value based on one of the legacy calibration algorithms
         if (0 == m_calibrationDivsor)
         {
            return dpValue;
         }
         float calibratedValue = ((float)(dpValue - m_calibrationOffset) * m_calibrationMultiplier) / m_calibrationDivsor;

         //calibrate for lead resistance
         if (m_scopeSettingsValidation.IsDmmOhmsProbe)
         {
            // The lead value comes from the slot the validation assigns to the current ohms scale,
            // matching the order OhmsCalibration filled.
            calibratedValue -= m_ohmsLeadResistances[m_scopeSettingsValidation.OhmsLeadResistanceIndex];
         }
         else
         {
            calibratedValue -= m_diodeVoltageOffset;
         }

         return (calibratedValue);
      }

      /// <summary>
      /// Ohms readings are calibrated first and then range-checked against ±1.25 times the range;
      /// diode readings are range-checked raw and calibrated only when in range. Other probe types
      /// pass the raw average through. Min and max come from the running extremes unless a rail was
      /// hit.
      /// </summary>
      private void ApplyConversionsAndCalibrations(Int64 averagedValue,
                                                   out float dpValue,
                                                   out float minValue,
                                                   out float maxValue)
      {
         dpValue = averagedValue;
         minValue = 0.0f;
         maxValue = 0.0f;

        
         if (m_scopeSettingsValidation.IsDmmOhmsProbe)
         {
            //form the calibrated value
            dpValue = CalibrateReading(averagedValue);

            //mark the calibrated value if the meter is over or under its range
            //also average the data on the high ohms scale
            float newVal = (float)m_maxScaleRange * OVER_UNDER_PERCENT_ALLOWED;
            // Example: on the 400 range anything above 500 shows as positive infinity.
            if (dpValue > newVal)
            {
                dpValue = Single.PositiveInfinity;
            }
            else if (dpValue < -newVal)
            {
                dpValue = Single.NegativeInfinity;
            }
            else if (IsHighOhmsScale())
            {
                // Only in-range high-scale ohms readings enter the rolling average, so infinities
                // never pollute it.
                dpValue = AverageOhmsReading(dpValue);
            }
         }
         else if (m_scopeSettingsValidation.IsDmmDiodeProbe)
         {
            //mark the calibrated value if the meter is over or under its range
            if (IsHigh(averagedValue))
            {
               dpValue = Single.PositiveInfinity;
            }
            else if (IsLow(averagedValue))
            {
               dpValue = Single.NegativeInfinity;
            }
            else
            {
               dpValue = CalibrateReading(averagedValue);
            }
         }

         // Extremes are calibrated with the same formula, so lead and diode corrections apply to
         // them too.
         minValue = m_lowRailed ? Single.NegativeInfinity : CalibrateReading(m_minDmmValue);
         maxValue = m_highRailed ? Single.PositiveInfinity : CalibrateReading(m_maxDmmValue);
      }

      private void NotifyThatDiodeLeadsStillConnected(float dpValue)
      {
         // Below 0.1 the probe is treated as shorted and a 500 Hz, 600 ms beep sounds;
         // Console.Beep blocks the calling thread for that time.
         if (dpValue < 0.1)
         {
            Console.Beep(500, 600);
         }
      }

      /// <summary>
      /// Gets a precision value based on the connected ohms scale
      /// </summary>
      /// <param name="scale">Connected ohms scale</param>
      /// <returns>Precision value</returns>
      private int GetOhmsPrecision(int scale)
      {
         // Maps a full-scale value to a precision: 2 gives 3, 400 gives 1, 4000 gives 0, 40,000
         // gives -1, 400,000 gives -2, and any other value -3.
         if (2 == scale)
         {
            return 3;
         }

         if (400 == scale)
         {
            return 1;
         }

         if (4000 == scale)
         {
            return 0;
         }
         
         if (40000 == scale)
         {
            return -1;
         }

         if (400000 == scale)
         {
            return -2;
         }

         //by default return 4M scale info
         return -3;
      }

      #region Ignition
      /// <summary>
      /// Reads kV min/max/average for all cylinders, converts channel 1 and channel 2 peak, spark
      /// and burn time in place in the returns struct, and emits two values per cylinder (traces 1
      /// and 2). Returns null when the read fails.
      /// </summary>
      private IgnitionDigitalUpdateEventArgs IgnitionDigitalValuesRun()
      {
         IgnitionDigitalUpdateEventArgs args = null;

         LabScopeApi.Done_Flag doneFlag = this.LabScopeApi.Get_Kv_MinMaxAve(out m_getMinMaxAveReturns);
         if (doneFlag == LabScopeApi.Done_Flag.Success)
         {
            args = new IgnitionDigitalUpdateEventArgs();
            args.IgnitionDigitalValueList = new IgnitionDigitalValueList();

            UInt16[] rawIgnitionData = new UInt16[6];
            Single[] convertedIgnitionData = new Single[6];
            UInt16[] rawBurnData = new UInt16[3];
            Single[] convertedBurnData = new Single[3];

            string polarity = this.m_scopeSettingsValidation.Polarity;
            // Remove any spaces.
            polarity = polarity.Replace(" ", "");

            // Loop thru all cylinders
            int nc = m_getMinMaxAveReturns.ave.Length;
            // The number of cylinders reported is taken from the length of the averages array.
            for (int cyl = 0; cyl < nc; cyl++)
            {
               // Convert channel 1 first and fill in min, max, ave peak 1 kv
               int chanIndex = 0;
               // Slots follow ConvertIgnitionKvValues' layout: 0/1 min peak/spark, 2/3 max
               // peak/spark, 4/5 average peak/spark.
               rawIgnitionData[0] = m_getMinMaxAveReturns.min[cyl].peak1;
               rawIgnitionData[1] = m_getMinMaxAveReturns.min[cyl].spark1;
               rawIgnitionData[2] = m_getMinMaxAveReturns.max[cyl].peak1;
               rawIgnitionData[3] = m_getMinMaxAveReturns.max[cyl].spark1;
               rawIgnitionData[4] = m_getMinMaxAveReturns.ave[cyl].peak1;
               rawIgnitionData[5] = m_getMinMaxAveReturns.ave[cyl].spark1;
               convertedIgnitionData = this.ConvertIgnitionKvValues(chanIndex, rawIgnitionData);
               m_getMinMaxAveReturns.min[cyl].peak1KV = convertedIgnitionData[0];
               m_getMinMaxAveReturns.min[cyl].spark1KV = convertedIgnitionData[1];
               m_getMinMaxAveReturns.max[cyl].peak1KV = convertedIgnitionData[2];
               m_getMinMaxAveReturns.max[cyl].spark1KV = convertedIgnitionData[3];
               m_getMinMaxAveReturns.ave[cyl].peak1KV = convertedIgnitionData[4];
               m_getMinMaxAveReturns.ave[cyl].spark1KV = convertedIgnitionData[5];

               // Convert channel 1 burn time
               rawBurnData[0] = m_getMinMaxAveReturns.min[cyl].burntime1;
               // Burn time slots are min, max, average, matching ConvertIgnitionBurnTimeValues.
               rawBurnData[1] = m_getMinMaxAveReturns.max[cyl].burntime1;
               rawBurnData[2] = m_getMinMaxAveReturns.ave[cyl].burntime1;
               convertedBurnData = this.ConvertIgnitionBurnTimeValues(chanIndex, rawBurnData);
               m_getMinMaxAveReturns.min[cyl].burntime1MS = convertedBurnData[0];
               m_getMinMaxAveReturns.max[cyl].burntime1MS = convertedBurnData[1];
               m_getMinMaxAveReturns.ave[cyl].burntime1MS = convertedBurnData[2];

               // Convert channel 2 second and fill in min, max, ave spark 2 kv
               chanIndex = 1;
               rawIgnitionData[0] = m_getMinMaxAveReturns.min[cyl].peak2;
               rawIgnitionData[1] = m_getMinMaxAveReturns.min[cyl].spark2;
               rawIgnitionData[2] = m_getMinMaxAveReturns.max[cyl].peak2;
               rawIgnitionData[3] = m_getMinMaxAveReturns.max[cyl].spark2;
               rawIgnitionData[4] = m_getMinMaxAveReturns.ave[cyl].peak2;
               rawIgnitionData[5] = m_getMinMaxAveReturns.ave[cyl].spark2;
               convertedIgnitionData = this.ConvertIgnitionKvValues(chanIndex, rawIgnitionData);
               m_getMinMaxAveReturns.min[cyl].peak2KV = convertedIgnitionData[0];
               m_getMinMaxAveReturns.min[cyl].spark2KV = convertedIgnitionData[1];
               m_getMinMaxAveReturns.max[cyl].peak2KV = convertedIgnitionData[2];
               m_getMinMaxAveReturns.max[cyl].spark2KV = convertedIgnitionData[3];
               m_getMinMaxAveReturns.ave[cyl].peak2KV = convertedIgnitionData[4];
               m_getMinMaxAveReturns.ave[cyl].spark2KV = convertedIgnitionData[5];

               // Convert channel 2 burn time
               rawBurnData[0] = m_getMinMaxAveReturns.min[cyl].burntime2;
               rawBurnData[1] = m_getMinMaxAveReturns.max[cyl].burntime2;
               rawBurnData[2] = m_getMinMaxAveReturns.ave[cyl].burntime2;
               convertedBurnData = this.ConvertIgnitionBurnTimeValues(chanIndex, rawBurnData);
               m_getMinMaxAveReturns.min[cyl].burntime2MS = convertedBurnData[0];
               m_getMinMaxAveReturns.max[cyl].burntime2MS = convertedBurnData[1];
               m_getMinMaxAveReturns.ave[cyl].burntime2MS = convertedBurnData[2];

               IgnitionDigitalValue ignitionDigitalValue;
               // For waste-spark ignition with a '+' cylinder, trace 1 shows negated channel-2
               // values and trace 2 negated channel-1 values; min and max are negated in place,
               // not swapped.
               if (this.m_scopeSettingsValidation.IgnitionType == LabScopeApi.Ign_Type.WasteSpark && polarity[cyl] == '+')
               {
                   // Kv and burn time values
                   ignitionDigitalValue = new IgnitionDigitalValue(
                                          new TraceId(1),
                                          -this.m_getMinMaxAveReturns.ave[cyl].peak2KV, -this.m_getMinMaxAveReturns.min[cyl].peak2KV, -this.m_getMinMaxAveReturns.max[cyl].peak2KV, this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex],
                                          -this.m_getMinMaxAveReturns.ave[cyl].spark2KV, -this.m_getMinMaxAveReturns.min[cyl].spark2KV, -this.m_getMinMaxAveReturns.max[cyl].spark2KV, this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex],
                                           this.m_getMinMaxAveReturns.ave[cyl].burntime2MS,this.m_getMinMaxAveReturns.min[cyl].burntime2MS,
                                           this.m_getMinMaxAveReturns.max[cyl].burntime2MS,this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex]);
                   args.IgnitionDigitalValueList.Add(ignitionDigitalValue);

                   ignitionDigitalValue = new IgnitionDigitalValue(
                                               new TraceId(2),
                                               -this.m_getMinMaxAveReturns.ave[cyl].peak1KV, -this.m_getMinMaxAveReturns.min[cyl].peak1KV, -this.m_getMinMaxAveReturns.max[cyl].peak1KV, this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex],
                                               -this.m_getMinMaxAveReturns.ave[cyl].spark1KV, -this.m_getMinMaxAveReturns.min[cyl].spark1KV, -this.m_getMinMaxAveReturns.max[cyl].spark1KV, this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex],
                                               this.m_getMinMaxAveReturns.ave[cyl].burntime1MS, this.m_getMinMaxAveReturns.min[cyl].burntime1MS,
                                               this.m_getMinMaxAveReturns.max[cyl].burntime1MS, this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex]);
                   args.IgnitionDigitalValueList.Add(ignitionDigitalValue);
               }
               else
               {
                   // Kv and burn time values
                   ignitionDigitalValue = new IgnitionDigitalValue
                      (
                             new TraceId(1),
                             this.m_getMinMaxAveReturns.ave[cyl].peak1KV, this.m_getMinMaxAveReturns.min[cyl].peak1KV, this.m_getMinMaxAveReturns.max[cyl].peak1KV, this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex],
                             this.m_getMinMaxAveReturns.ave[cyl].spark1KV, this.m_getMinMaxAveReturns.min[cyl].spark1KV, this.m_getMinMaxAveReturns.max[cyl].spark1KV, this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex],
                              this.m_getMinMaxAveReturns.ave[cyl].burntime1MS,this.m_getMinMaxAveReturns.min[cyl].burntime1MS, this.m_getMinMaxAveReturns.max[cyl].burntime1MS,this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex]
                  );
                   args.IgnitionDigitalValueList.Add(ignitionDigitalValue);

                   chanIndex = 1;
                   ignitionDigitalValue = new IgnitionDigitalValue
                      (
                              new TraceId(2),
                              this.m_getMinMaxAveReturns.ave[cyl].peak2KV, this.m_getMinMaxAveReturns.min[cyl].peak2KV, this.m_getMinMaxAveReturns.max[cyl].peak2KV, this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex],
                              this.m_getMinMaxAveReturns.ave[cyl].spark2KV, this.m_getMinMaxAveReturns.min[cyl].spark2KV, this.m_getMinMaxAveReturns.max[cyl].spark2KV, this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex],
                               this.m_getMinMaxAveReturns.ave[cyl].burntime2MS,this.m_getMinMaxAveReturns.min[cyl].burntime2MS, this.m_getMinMaxAveReturns.max[cyl].burntime2MS, this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex]
                      );
                   args.IgnitionDigitalValueList.Add(ignitionDigitalValue);
               }
            }

            // Only a successful read reports good communication; other non-fatal codes report bad
            // and return null.
            this.CallbackPeripheralCommunication(true);
         }
         else if ((doneFlag == LabScopeApi.Done_Flag.Err_NoData) || (doneFlag == LabScopeApi.Done_Flag.Err_Adc_Dead))
         {
            // Do nothing...Just continue
            this.CallbackPeripheralCommunication(false);
         }

         return (args);
      }

      /// <summary>
      /// Converts ignition settings into an RPM scale factor. Examples: conventional fired from
      /// cylinder 1 with 4 cylinders gives 0.25; conventional with 0 cylinders stays 1.0; waste
      /// spark is 0.5; Other uses the chosen factor; every unlisted value gives 1.0.
      /// </summary>
      public Double CalculateRpmMultiplier(Ignition.Type ignitionType, Ignition.RPM_Factor factor, Ignition.Number1Trigger numberOneTrigger, UInt32 cylinders)
      {
         double multiplier = 1.0;

         switch (ignitionType)
         {
            case Ignition.Type.Conventional:
               multiplier = 1.0;
               if (numberOneTrigger == Ignition.Number1Trigger.Fire && cylinders > 0)
               {
                  multiplier = 1.0 / cylinders;
               }
               break;
            case Ignition.Type.WasteSpark:
               multiplier = 0.5;
               break;
            case Ignition.Type.Other:
               switch (factor)
               {
                  case Ignition.RPM_Factor.x2:
                     multiplier = 2.0;
                     break;
                  case Ignition.RPM_Factor.x1_5:
                     multiplier = 1.5;
                     break;
                  case Ignition.RPM_Factor.x1:
                     multiplier = 1.0;
                     break;
                  case Ignition.RPM_Factor.d2:
                     multiplier = 1.0 / 2.0;
                     break;
                  case Ignition.RPM_Factor.d3:
                     multiplier = 1.0 / 3.0;
                     break;
                  case Ignition.RPM_Factor.d4:
                     multiplier = 1.0 / 4.0;
                     break;
                  case Ignition.RPM_Factor.d5:
                     multiplier = 1.0 / 5.0;
                     break;
                  case Ignition.RPM_Factor.d6:
                     multiplier = 1.0 / 6.0;
                     break;
                  case Ignition.RPM_Factor.d7:
                     multiplier = 1.0 / 7.0;
                     break;
                  case Ignition.RPM_Factor.d8:
                     multiplier = 1.0 / 8.0;
                     break;
                  default:
                     multiplier = 1.0;
                     break;
               }
               break;
            case Ignition.Type.Direct:
               multiplier = 1.0;
               break;
            default:
               multiplier = 1.0;
               break;
         }

         return (multiplier);
      }
      #endregion

      /// <summary>
      /// Programs one sweep from the validation: EEPROM offset/span per channel, channel gain and
      /// offset, thresholds and trigger level converted to counts, CPLD front-end words, capture
      /// timeout and auxiliary power; it then starts the ADC and derives frame size, pre-trigger
      /// and per-call sample counts from the returned resolution.
      /// </summary>
      private void SignalSweepStart()
      {
         LabScopeApi.AdcStartArguments adcStartArguments = new LabScopeApi.AdcStartArguments();
         System.Diagnostics.StackFrame methodName = new System.Diagnostics.StackFrame();
         MethodBase method = methodName.GetMethod();

         // Every caller must have installed a validation first; without one the sweep can't be
         // configured.
         if (this.m_scopeSettingsValidation == null)
         {
            throw new Exception(method.Name + " null ScopeSettingsValidation");
         }

         // Pending driver-to-host data from an earlier sweep is purged before the new one starts.
         this.m_labScopeApi.PurgeL2H();

         Int32 channelIndex = 0;
         adcStartArguments.chan1_config = this.m_scopeSettingsValidation.Configs[channelIndex];
         GetChannelEepromValues(this.m_scopeSettingsValidation.ScaleYellow, Cpld.ScopeChannel.Yellow, out adcStartArguments.chan1_offset, out adcStartArguments.chan1_span);
         // A zero offset or span means missing calibration and would make the gain below divide by
         // zero, so the sweep is refused.
         if (adcStartArguments.chan1_offset == 0 || adcStartArguments.chan1_span == 0)
         {
            throw new Exception(method.Name + " Invalid EEPROM values for channel 1");
         }

         channelIndex = 1;
         adcStartArguments.chan2_config = this.m_scopeSettingsValidation.Configs[channelIndex];
         GetChannelEepromValues(this.m_scopeSettingsValidation.ScaleGreen, Cpld.ScopeChannel.Green, out adcStartArguments.chan2_offset, out adcStartArguments.chan2_span);
         if (adcStartArguments.chan2_offset == 0 || adcStartArguments.chan2_span == 0)
         {
            throw new Exception(method.Name + " Invalid EEPROM values for channel 2");
         }

         channelIndex = 2;
         adcStartArguments.chan3_config = this.m_scopeSettingsValidation.Configs[channelIndex];
         GetChannelEepromValues(this.m_scopeSettingsValidation.ScaleBlue, Cpld.ScopeChannel.Blue, out adcStartArguments.chan3_offset, out adcStartArguments.chan3_span);
         if (adcStartArguments.chan3_offset == 0 || adcStartArguments.chan3_span == 0)
         {
            throw new Exception(method.Name + " Invalid EEPROM values for channel 3");
         }

         channelIndex = 3;
         adcStartArguments.chan4_config = this.m_scopeSettingsValidation.Configs[channelIndex];
         // An ohms probe on channel 4 takes its calibration from the DSP ohms tables of the
         // matching hardware generation instead of the voltage table.
         if (this.m_scopeSettingsValidation.ProbeTypes[channelIndex] == TraceProbe.TraceProbeType.PROBE_OHMS)
         {
            if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
            {
               GetDspOhmsEepromValues(this.m_scopeSettingsValidation.ScaleRedDspOhmsM5, Cpld.ScopeChannel.Red, out adcStartArguments.chan4_offset, out adcStartArguments.chan4_span);
            }
            else
            {
               GetDspOhmsEepromValues(this.m_scopeSettingsValidation.ScaleRedDspOhmsM4, Cpld.ScopeChannel.Red, out adcStartArguments.chan4_offset, out adcStartArguments.chan4_span);
            }
         }
         else
         {
            GetChannelEepromValues(this.m_scopeSettingsValidation.ScaleRed, Cpld.ScopeChannel.Red, out adcStartArguments.chan4_offset, out adcStartArguments.chan4_span);
         }
         if (adcStartArguments.chan4_offset == 0 || adcStartArguments.chan4_span == 0)
         {
            throw new Exception(method.Name + " Invalid EEPROM values for channel 4");
         }

         channelIndex = 0;
         // Gain in units per count: full scale over the counts between zero and max reference.
         // Example: full scale 20, offset 2048, span 4048 gives 0.01 per count.
         float gain = this.m_scopeSettingsValidation.FullScaleVolts[channelIndex] / ((float)adcStartArguments.chan1_span - adcStartArguments.chan1_offset);
         float offsetCount = adcStartArguments.chan1_offset;
         // User probe calibration can override the factory values (see GetCalibratedProbeGain and
         // GetCalibratedProbeOffset); channel numbers passed there are one-based.
         m_gain1 = GetCalibratedProbeGain(1, m_scopeSettingsValidation.ProbeTypes[channelIndex], gain);
         m_offset1 = GetCalibratedProbeOffset(1, m_scopeSettingsValidation.ProbeTypes[channelIndex], offsetCount);

         channelIndex = 1;
         gain = this.m_scopeSettingsValidation.FullScaleVolts[channelIndex] / ((float)adcStartArguments.chan2_span - adcStartArguments.chan2_offset);
         offsetCount = adcStartArguments.chan2_offset;
         m_gain2 = GetCalibratedProbeGain(2, m_scopeSettingsValidation.ProbeTypes[channelIndex], gain);
         m_offset2 = GetCalibratedProbeOffset(2, m_scopeSettingsValidation.ProbeTypes[channelIndex], offsetCount);

         channelIndex = 2;
         gain = this.m_scopeSettingsValidation.FullScaleVolts[channelIndex] / ((float)adcStartArguments.chan3_span - adcStartArguments.chan3_offset);
         offsetCount = adcStartArguments.chan3_offset;
         m_gain3 = GetCalibratedProbeGain(3, m_scopeSettingsValidation.ProbeTypes[channelIndex], gain);
         m_offset3 = GetCalibratedProbeOffset(3, m_scopeSettingsValidation.ProbeTypes[channelIndex], offsetCount);

         channelIndex = 3;
         gain = this.m_scopeSettingsValidation.FullScaleVolts[channelIndex] / ((float)adcStartArguments.chan4_span - adcStartArguments.chan4_offset);
         offsetCount = adcStartArguments.chan4_offset;
         m_gain4 = GetCalibratedProbeGain(4, m_scopeSettingsValidation.ProbeTypes[channelIndex], gain);
         m_offset4 = GetCalibratedProbeOffset(4, m_scopeSettingsValidation.ProbeTypes[channelIndex], offsetCount);

         adcStartArguments.ign_type       = this.m_scopeSettingsValidation.IgnitionType;
         adcStartArguments.num_cyl        = this.m_scopeSettingsValidation.Num_Cylinders;
         adcStartArguments.pulse_scale1   = (UInt16)this.m_scopeSettingsValidation.Pulse_Scale_1;
         adcStartArguments.pulse_scale2   = (UInt16)this.m_scopeSettingsValidation.Pulse_Scale_2;
         // Thresholds go from volts to counts with the inverse formula; in the gain example a 5 V
         // threshold becomes 5 / 0.01 + 2048 = 2548.
         adcStartArguments.pulse_threshold1A = (UInt16)(this.m_scopeSettingsValidation.Pulse_Threshold_1A / m_gain1 + m_offset1);
         adcStartArguments.pulse_threshold1B = (UInt16)(this.m_scopeSettingsValidation.Pulse_Threshold_1B / m_gain1 + m_offset1);
         adcStartArguments.pulse_threshold2A = (UInt16)(this.m_scopeSettingsValidation.Pulse_Threshold_2A / m_gain2 + m_offset2);
         adcStartArguments.pulse_threshold2B = (UInt16)(this.m_scopeSettingsValidation.Pulse_Threshold_2B / m_gain2 + m_offset2);
         adcStartArguments.pulse_slope1   = this.m_scopeSettingsValidation.Pulse_slope1;
         adcStartArguments.pulse_slope2   = this.m_scopeSettingsValidation.Pulse_slope2;
         adcStartArguments.engineStroke   = this.m_scopeSettingsValidation.EngineStroke;
         adcStartArguments.polarityCylinder1 = this.m_scopeSettingsValidation.PolarityCylinder1;
         adcStartArguments.sweep          = this.m_scopeSettingsValidation.Sweep;
         adcStartArguments.trig_channel   = this.m_scopeSettingsValidation.Trig_channel;
         adcStartArguments.trig_cyl       = this.m_scopeSettingsValidation.Trig_cyl;
         // The trigger level uses the gain and offset of whichever channel is the trigger source;
         // any other source throws.
         switch (this.m_scopeSettingsValidation.Trig_channel)
         {
            case LabScopeApi.Channel.C1:
               adcStartArguments.trig_level = (UInt16)((this.m_scopeSettingsValidation.Trig_level / m_gain1) + m_offset1);
               break;
            case LabScopeApi.Channel.C2:
               adcStartArguments.trig_level = (UInt16)((this.m_scopeSettingsValidation.Trig_level / m_gain2) + m_offset2);
               break;
            case LabScopeApi.Channel.C3:
               adcStartArguments.trig_level = (UInt16)((this.m_scopeSettingsValidation.Trig_level / m_gain3) + m_offset3);
               break;
            case LabScopeApi.Channel.C4:
               adcStartArguments.trig_level = (UInt16)((this.m_scopeSettingsValidation.Trig_level / m_gain4) + m_offset4);
               break;
            default:
               throw new Exception(method.Name + " Invalid Trigger Channel");
         }
         adcStartArguments.trig_mode      = this.m_scopeSettingsValidation.Trig_mode;
         adcStartArguments.trig_slope     = this.m_scopeSettingsValidation.Trig_slope;

         // CPLD words are collected here and passed to Adc_Start, which sends them with the start.
         List<UInt16> cpldData = new List<UInt16>();
         Cpld cpldInterface = m_labScopeApi.Cpld;
         if (cpldInterface != null)
         {
            // LSPI sets all four channels from the validation's scales and couplings.
            if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI)
            {
               cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Yellow, this.m_scopeSettingsValidation.ScaleYellow, this.m_scopeSettingsValidation.CouplingYellow));
               cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Green, this.m_scopeSettingsValidation.ScaleGreen, this.m_scopeSettingsValidation.CouplingGreen));
               cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Blue, this.m_scopeSettingsValidation.ScaleBlue, this.m_scopeSettingsValidation.CouplingBlue));
               cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Red, this.m_scopeSettingsValidation.ScaleRed, this.m_scopeSettingsValidation.CouplingRed));
            }
            else
            {
               // On other hardware an ohms or diode probe on channel 4 routes red through a fixed
               // front-end scale chosen by the selected ohms range, followed by the ohms-scale
               // word.
               if ((this.m_scopeSettingsValidation.ProbeTypes[(int)LabScopeApi.Channel.C4 - 1] == TraceProbe.TraceProbeType.PROBE_OHMS) || (this.m_scopeSettingsValidation.ProbeTypes[(int)LabScopeApi.Channel.C4 - 1] == TraceProbe.TraceProbeType.PROBE_DIODE))
               {
                  cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Yellow, this.m_scopeSettingsValidation.ScaleYellow, this.m_scopeSettingsValidation.CouplingYellow));
                  cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Green, this.m_scopeSettingsValidation.ScaleGreen, this.m_scopeSettingsValidation.CouplingGreen));
                  cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Blue, this.m_scopeSettingsValidation.ScaleBlue, this.m_scopeSettingsValidation.CouplingBlue));

                  if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4)
                  {
                     if (this.m_scopeSettingsValidation.ScaleRedDspOhmsM4 != Cpld.DspOhmsScaleM4.Ohms50)
                     {                        
                        cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Red, (Cpld.ScopeScale)0xF0, this.m_scopeSettingsValidation.CouplingRed));
                     }
                     else
                     {
                        cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Red, (Cpld.ScopeScale)0xC8, this.m_scopeSettingsValidation.CouplingRed));
                     }
                     cpldData.Add(cpldInterface.Set(this.m_scopeSettingsValidation.ScaleRedDspOhmsM4));
                  }
                  else
                  {
                     if (this.m_scopeSettingsValidation.ScaleRedDspOhmsM5 != Cpld.DspOhmsScaleM5.Ohms40)
                     {
                        cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Red, (Cpld.ScopeScale)0xF0, this.m_scopeSettingsValidation.CouplingRed));
                     }
                     else
                     {
                        cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Red, (Cpld.ScopeScale)0xC8, this.m_scopeSettingsValidation.CouplingRed));
                     }
                     cpldData.Add(cpldInterface.Set(this.m_scopeSettingsValidation.ScaleRedDspOhmsM5));
                  }
               }
               else
               {
                  // Without ohms or diode on channel 4, all channels use their normal scales and
                  // the ohms front end is set to none.
                  cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Yellow, this.m_scopeSettingsValidation.ScaleYellow, this.m_scopeSettingsValidation.CouplingYellow));
                  cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Green, this.m_scopeSettingsValidation.ScaleGreen, this.m_scopeSettingsValidation.CouplingGreen));
                  cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Blue, this.m_scopeSettingsValidation.ScaleBlue, this.m_scopeSettingsValidation.CouplingBlue));
                  cpldData.Add(cpldInterface.Set(Cpld.ScopeChannel.Red, this.m_scopeSettingsValidation.ScaleRed, this.m_scopeSettingsValidation.CouplingRed));
                  if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4)
                  {
                     cpldData.Add(cpldInterface.Set(Cpld.DspOhmsScaleM4.OhmsNone));
                  }
                  else
                  {
                     cpldData.Add(cpldInterface.Set(Cpld.DspOhmsScaleM5.OhmsNone));
                  }
               }
            }
         }
         // An auto delay of 0 means the capture waits forever for a trigger.
         if (this.m_scopeSettingsValidation.Trig_auto_delay == 0)
         {
            this.m_waveformCaptureTimeout = UInt32.MaxValue; // Trigger "Normal" (actually "Single" mode so we shouldn't ever time out
         }
         else
         {
             // Timeout is sweep time in ms plus delay / 10 plus 100 ms. Example: 1 s sweep and
             // delay 500 give 1000 + 50 + 100 = 1150 ms.
             double sweepTimeInMS = this.m_scopeSettingsValidation.EnumeratedSweepTime * 1000;
             uint sweepTimeCalculatedTimeout = (uint)sweepTimeInMS;

             uint autoTimeMinusUIElapsedTime = this.m_scopeSettingsValidation.Trig_auto_delay / 10u; // trig delay = 10, times this by 10 to get actualy millis
             uint uiExecutionPrecision = 100;
             uint extraWaitTime = autoTimeMinusUIElapsedTime + uiExecutionPrecision;

             // check for overflow and set as much as possible if overflowed.
             ulong waveformTimeoutParam = (ulong)sweepTimeCalculatedTimeout + extraWaitTime; // prevent overflow by using 64 bit
             // Sums at or above the 32-bit maximum are clamped to it.
             if (waveformTimeoutParam >= UInt32.MaxValue)
             {
                 this.m_waveformCaptureTimeout = UInt32.MaxValue; 
             }
             else
             {
                 this.m_waveformCaptureTimeout = (uint)waveformTimeoutParam; 
             }
         }

         // Auxiliary power is requested only if an enabled probe needs it; sweep resolution and
         // period scaling come back in m_adcStartReturns.
         this.m_labScopeApi.Adc_Start(adcStartArguments, cpldData, AuxPowerSupplyNeeded(), out m_adcStartReturns);

         if (this.m_scopeSettingsValidation.IsIgnitionSweep)
         {
            // Ignition frames hold one sweep per cylinder, e.g. 500 samples times 4 cylinders is
            // 2000.
            this.m_frameSize = (UInt32)this.m_adcStartReturns.sweep_res * (UInt32)adcStartArguments.num_cyl;
         }
         else
         {
            this.m_frameSize = this.m_adcStartReturns.sweep_res;
         }
         // Pre-trigger samples = trigger delay / sweep time * resolution, e.g. 0.25 s of a 1 s
         // sweep at 500 samples gives 125.
         this.m_preTriggerDataCount = (UInt16)((this.m_scopeSettingsValidation.TriggerDelayValue / this.m_scopeSettingsValidation.EnumeratedSweepTime) * this.m_adcStartReturns.sweep_res);
         // Samples per capture = update interval / sweep time * resolution, e.g. 0.1 s of a 1 s
         // sweep at 500 gives 50; more than 70% of a sweep (350 here) rounds up to a full sweep,
         // and 0 is raised to 1.
         this.m_adcNumberSamplesRequested = (UInt16)((this.m_scopeSettingsValidation.UpdateTimeInterval / this.m_scopeSettingsValidation.EnumeratedSweepTime) * this.m_adcStartReturns.sweep_res);
         if (this.m_adcNumberSamplesRequested > (this.m_adcStartReturns.sweep_res * 0.7))
         {
            this.m_adcNumberSamplesRequested = this.m_adcStartReturns.sweep_res;
         }
         else if (this.m_adcNumberSamplesRequested < 1)
         {
            this.m_adcNumberSamplesRequested = 1;
         }
         // Reset the partial-sweep counter and force a trigger search on the first capture of this
         // sweep.
         this.m_adcNumberSamplesReturned = 0;
         this.m_firstSignalSweepRun = true;
         if ((m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4 ||
             m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5) &&
             (this.m_scopeSettingsValidation.ScopeType == ScopeType.ScopeType_DigitalMeter)
             && ((this.m_scopeSettingsValidation.ProbeTypes[(int)LabScopeApi.Channel.C4 - 1] == TraceProbe.TraceProbeType.PROBE_OHMS) || (this.m_scopeSettingsValidation.ProbeTypes[(int)LabScopeApi.Channel.C4 - 1] == TraceProbe.TraceProbeType.PROBE_DIODE)))
         {
            // The existing comment applies only to M4/M5 digital meters with ohms or diode on
            // channel 4.
            Thread.Sleep(100);                    // Allow analog front end to stabilize before capture.
         }
      }

      /// <summary>
      /// Captures the next block of samples and returns one waveform per enabled channel, or null
      /// on capture failure, timeout or read failure. A full-sweep request captures whole sweeps;
      /// smaller requests capture partial updates, first searching for the trigger and then
      /// continuing without it until the sweep fills.
      /// </summary>
      public WaveformUpdateEventArgs SignalSweepRun()
      {
         System.Diagnostics.StackFrame methodName = new System.Diagnostics.StackFrame();
         MethodBase method = methodName.GetMethod();

         LabScopeApi.WaveformCaptureArguments waveformCaptureArguments = new LabScopeApi.WaveformCaptureArguments();
         LabScopeApi.WaveformCapturedReturns waveformCapturedReturns = new LabScopeApi.WaveformCapturedReturns();
         WaveformUpdateEventArgs args = new WaveformUpdateEventArgs();

         args.Waveforms = new WaveformList();

         // In signal-trigger mode the read position is set to 1 before every capture.
         if (m_scopeSettingsValidation.Trig_mode == LabScopeApi.Trig_Mode.Trg_SIG)
         {
            m_bufferPosition = 1;
         }

         m_labScopeApi.PurgeL2H();

         // When the request equals a full sweep, capture exactly one sweep with the pre-trigger
         // count.
         if (this.m_adcNumberSamplesRequested == this.m_adcStartReturns.sweep_res)
         {
            // Get / Wait for the full amount of sweep data.
            waveformCaptureArguments.arg1_preTriggerDataCount = this.m_preTriggerDataCount;
            waveformCaptureArguments.arg2_minimumTotalDataCount = this.m_adcStartReturns.sweep_res;
            waveformCaptureArguments.arg3_maximumTotalDataCount = this.m_adcStartReturns.sweep_res;
         }
         else if (this.m_adcNumberSamplesRequested == 0)
         {
            // When switching from a display without a trigger found to a display with a trigger found, the
            // requested number of samples is changed to zero.
            this.m_adcNumberSamplesRequested = this.m_previousAdcNumberSampelsRequested;
            waveformCaptureArguments.arg1_preTriggerDataCount = this.m_preTriggerDataCount;
            waveformCaptureArguments.arg2_minimumTotalDataCount = this.m_adcNumberSamplesRequested;
            waveformCaptureArguments.arg3_maximumTotalDataCount = this.m_adcStartReturns.sweep_res;
         }
         else
         {
            // Auto mode doesn't wait for a trigger; every other mode does, and 0 samples returned
            // means no part of the current triggered sweep has arrived yet.
            bool waitForTrigger = (this.m_scopeSettingsValidation.Trig_mode != LabScopeApi.Trig_Mode.Trg_Auto) ? true : false;
            bool triggerHasNotOccurred = (this.m_adcNumberSamplesReturned == 0) ? true : false;
            
            // First capture, or still waiting for a trigger: allow up to a full sweep so a trigger
            // in mid-sweep can be found; auto mode drops the pre-trigger.
            if (m_firstSignalSweepRun || (waitForTrigger && triggerHasNotOccurred))
            {
               if (!waitForTrigger)
               {
                   m_preTriggerDataCount = 0;
               }

               // This is the initial sweep or a sweep to find the trigger point, over capture to be able to find a trigger that occurs in the middle of sweep.
               waveformCaptureArguments.arg1_preTriggerDataCount = this.m_preTriggerDataCount;
               waveformCaptureArguments.arg2_minimumTotalDataCount = Math.Max(this.m_adcNumberSamplesRequested, this.m_preTriggerDataCount);
               waveformCaptureArguments.arg3_maximumTotalDataCount = this.m_adcStartReturns.sweep_res;
            }
            else
            {
               // After the trigger, continuation captures skip the trigger search; in triggered
               // modes they stop at the end of the current sweep, e.g. 500 - 350 returned allows
               // at most 150 more.
               waveformCaptureArguments.arg1_preTriggerDataCount = UInt16.MaxValue; // Do not look for trigger
               waveformCaptureArguments.arg2_minimumTotalDataCount = this.m_adcNumberSamplesRequested;

               if (!waitForTrigger)
               {
                  waveformCaptureArguments.arg3_maximumTotalDataCount = this.m_adcStartReturns.sweep_res;
               }
               else
               {
                  waveformCaptureArguments.arg3_maximumTotalDataCount = (UInt16)(this.m_adcStartReturns.sweep_res - this.m_adcNumberSamplesReturned);
               }
            }
         }


         // m_firstSignalSweepRun = false needs to be done first to workaround the logic in "else if" above
         m_firstSignalSweepRun = false;
         // The first-run flag is cleared before capture so a failure below doesn't repeat the
         // over-capture.
         waveformCaptureArguments.trig_auto_delay = this.m_scopeSettingsValidation.Trig_auto_delay;
         LabScopeApi.Done_Flag result = m_labScopeApi.Waveform_Capture(waveformCaptureArguments);

         // A failed capture request returns null; WaveformThread then sets its update event again
         // to retry.
         if (result == LabScopeApi.Done_Flag.Success)
         {
            this.CallbackPeripheralCommunication(true);
         }
         else
         {
            if ((result == LabScopeApi.Done_Flag.Err_NoData) || (result == LabScopeApi.Done_Flag.Err_Adc_Dead))
            {
               this.CallbackPeripheralCommunication(false);
            }
            args = null;
            return (args);
         }

         // Blocks until data arrives or the timeout computed in SignalSweepStart expires.
         waveformCapturedReturns = m_labScopeApi.Waveform_Captured(this.m_waveformCaptureTimeout);

         args.Waveforms.DisplayTriggerFound = false;

         if (waveformCapturedReturns.abort == true)    // Timeout
         {
            args = null;
            return (args);
         }
         else
         {
            // Ignition and graphing meter sweeps are always shown as triggered; in auto mode the
            // flag stays false.
            if (this.m_scopeSettingsValidation.IsIgnitionSweep || this.m_scopeSettingsValidation.ScopeType == ScopeType.ScopeType_GraphingMeter)
            {
               // Ignition Sweep
               // or Graphing Meter that is not DC.  Actually DC will not time out.
               args.Waveforms.DisplayTriggerFound = true;
            }
            else if (m_scopeSettingsValidation.Trig_mode != LabScopeApi.Trig_Mode.Trg_Auto)
            {
               // If the requested trigger mode is not "Auto" and the driver had to issue an "auto" trigger, the driver fired an auto trigger.
               if (waveformCapturedReturns.argx2_actualTriggerMode == LabScopeApi.Trig_Mode.Trg_Auto)
               {
                  args.Waveforms.DisplayTriggerFound = false;
               }
               else
               {
                  args.Waveforms.DisplayTriggerFound = true;
               }
            }
         }

         //Loop thru all traces to create waveforms points
         foreach (Int32 chanIndex in m_scopeSettingsValidation.ChannelIndexToTraceId.Keys)
         {
            if (m_scopeSettingsValidation.Enabled[chanIndex])
            {
               Waveform waveform = new Waveform();
               waveform.TraceId = new TraceId(this.m_scopeSettingsValidation.ChannelIndexToTraceId[chanIndex]);
               // Points per sweep come from the hardware resolution, multiplied by cylinders for
               // ignition.
               waveform.NumberPointsPerSweep = new BufferPosition((UInt32)this.m_adcStartReturns.sweep_res);

               if (this.m_scopeSettingsValidation.IsIgnitionSweep)
               {
                  LabScopeApi.IgnitionWaveformGetArguments ignitionWaveformGetArguments = new LabScopeApi.IgnitionWaveformGetArguments();
                  LabScopeApi.IgnitionWaveformReadyReturns ignitionWaveformReadyReturns = new LabScopeApi.IgnitionWaveformReadyReturns();

                  // The 16-bit cast keeps the cylinder count in range before multiplying.
                  waveform.NumberPointsPerSweep.Value *= (UInt16)this.m_scopeSettingsValidation.Num_Cylinders;
                  ignitionWaveformGetArguments.wid = waveformCapturedReturns.wid;

                  switch (chanIndex)
                  {
                     case 0: ignitionWaveformGetArguments.arg2_channel = LabScopeApi.Channel.C1; break;
                     case 1: ignitionWaveformGetArguments.arg2_channel = LabScopeApi.Channel.C2; break;
                     case 2: ignitionWaveformGetArguments.arg2_channel = LabScopeApi.Channel.C3; break;
                     case 3: ignitionWaveformGetArguments.arg2_channel = LabScopeApi.Channel.C4; break;
                     default:
                        throw new Exception(method.Name + ": Too Many Traces Requested");
                  }

                  // A zero cylinder count is refused rather than sent to the driver.
                  if((UInt16)this.m_scopeSettingsValidation.Num_Cylinders != 0)
                  {
                      result = m_labScopeApi.IgnitionWaveform_get(ignitionWaveformGetArguments, out ignitionWaveformReadyReturns);
                  }
                  else
                  {
                      throw new Exception(method.Name + ": Invalid Number of Cylinders Error = " + result);
                  }

                  switch (result)
                  {
                     case LabScopeApi.Done_Flag.Success:
                        this.CallbackPeripheralCommunication(true);
                        break;
                     case LabScopeApi.Done_Flag.Err_Adc_Dead:
                     case LabScopeApi.Done_Flag.Err_NoData:
                        this.CallbackPeripheralCommunication(false);
                        // A failed channel read discards the whole update, including channels
                        // already read.
                        return (null);
                     default:
                        throw new Exception(method.Name + ": Done Flag Error = " + result);
                  }
                  waveform.Points = ConvertLabScopeChannelData(chanIndex, ignitionWaveformReadyReturns.data);
                  waveform.IndexOfPartialWaveform = new BufferPosition((UInt32)this.m_adcNumberSamplesReturned);
                  waveform.Precision = this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex];

                  args.Waveforms.Add(waveform);
               }
               else
               {
                  LabScopeApi.WaveformGetArguments waveformGetArguments = new LabScopeApi.WaveformGetArguments();
                  LabScopeApi.WaveformReadyReturns waveformReadyReturns = new LabScopeApi.WaveformReadyReturns();

                  waveformGetArguments.wid = waveformCapturedReturns.wid;
                  // Reads exactly the number of points just captured, not a full sweep.
                  waveformGetArguments.arg1_dataCount = waveformCapturedReturns.argx1_numberOfPointsCaptured;

                  switch (chanIndex)
                  {
                     case 0: waveformGetArguments.arg2_channel = LabScopeApi.Channel.C1; break;
                     case 1: waveformGetArguments.arg2_channel = LabScopeApi.Channel.C2; break;
                     case 2: waveformGetArguments.arg2_channel = LabScopeApi.Channel.C3; break;
                     case 3: waveformGetArguments.arg2_channel = LabScopeApi.Channel.C4; break;
                     default:
                        throw new Exception(method.Name + ": Too Many Traces Requested");
                  }
                  result = m_labScopeApi.Waveform_get(waveformGetArguments, out waveformReadyReturns);
                  switch (result)
                  {
                     case LabScopeApi.Done_Flag.Success:
                        this.CallbackPeripheralCommunication(true);
                        break;
                     case LabScopeApi.Done_Flag.Err_Adc_Dead:
                     case LabScopeApi.Done_Flag.Err_NoData:
                        this.CallbackPeripheralCommunication(false);
                        return (null);
                     default:
                        throw new Exception(method.Name + ": Done Flag Error = " + result);
                  }

                  waveform.Points = ConvertLabScopeChannelData(chanIndex, waveformReadyReturns.data);
                  waveform.IndexOfPartialWaveform = new BufferPosition((UInt32)this.m_adcNumberSamplesReturned);
                  waveform.Precision = this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex];
                  args.Waveforms.Add(waveform);
               }

                // Limits are symmetric: calculated probes use the full-scale value, others the
                // full-scale volts.
                if (m_scopeSettingsValidation.IsCalculatedProbes[chanIndex])
                {
                    //if the given probe is calculated just assume the high limit is the full scale value
                    waveform.HighLimit = this.m_scopeSettingsValidation.FullScale[chanIndex];
                }
                else
                {
                    waveform.HighLimit = this.m_scopeSettingsValidation.FullScaleVolts[chanIndex];
                }
                waveform.LowLimit = -waveform.HighLimit;
            }
         }

         //flag the waveform list as an IgnitionWaveform
         args.Waveforms.IsIgnitionWaveform = this.m_scopeSettingsValidation.IsIgnitionSweep;

         // Partial progress wraps once a whole sweep has been delivered, e.g. 450 + 100 = 550 ≥
         // 500 resets it to 0.
         this.m_adcNumberSamplesReturned = (UInt16)(this.m_adcNumberSamplesReturned + waveformCapturedReturns.argx1_numberOfPointsCaptured);
         
         if (this.m_adcNumberSamplesReturned >= this.m_adcStartReturns.sweep_res)
         {
            this.m_adcNumberSamplesReturned = 0;
         }
         // Buffer size grows by the new points until it reaches MaxBufferSize and then stays
         // there; the first waveform's length stands in for every channel.
         if (this.m_bufferSize != this.MaxBufferSize)
         {
            this.m_bufferSize = this.m_bufferPosition + (UInt32)args.Waveforms[0].Points.Length;
            if (this.m_bufferSize > this.MaxBufferSize)
            {
               this.m_bufferSize = this.MaxBufferSize;
            }
         }
         // The write position wraps to 0 at MaxBufferSize, making the history a ring.
         this.m_bufferPosition = this.m_bufferPosition + (UInt32)args.Waveforms[0].Points.Length;
         if (this.m_bufferPosition >= this.MaxBufferSize)
         {
            this.m_bufferPosition = 0;
         }

         return (args);
      }

      /// <summary>
      /// Cancels pending transfers, stops the ADC without powering it down, purges leftovers, and
      /// takes buffer size, position and the oldest waveform id from the stop result for later
      /// history reads.
      /// </summary>
      private void SignalSweepStop()
      {
         LabScopeApi.Done_Flag result;
         LabScopeApi.AdcStopArguments adcStopArguments = new LabScopeApi.AdcStopArguments();

         // Pending driver transfers are cancelled first so the stop request isn't queued behind
         // them.
         m_labScopeApi.CancelL2H();

         adcStopArguments.arg1_adcPowerDownMode = LabScopeApi.AdcPowerDownMode.NoPowerDown;
         result = m_labScopeApi.Adc_Stop(adcStopArguments, out m_adcStopReturns);

         m_labScopeApi.PurgeL2H();

         // The hardware's view of the buffer replaces the counters kept during the sweep.
         m_bufferSize = m_adcStopReturns.buffSize;
         m_bufferPosition = m_adcStopReturns.buffPosition;
      }

      /// <summary>
      /// Builds one digital value per enabled channel from the driver's average, min and max
      /// counts; null is returned when the read fails or a non-calculated channel's counts exceed
      /// 4095, and DigitalThread then retries.
      /// </summary>
      private DigitalUpdateEventArgs DigtalValuesRun()
      {
         System.Diagnostics.StackFrame methodName = new System.Diagnostics.StackFrame();
         MethodBase method = methodName.GetMethod();

         DigitalUpdateEventArgs args = new DigitalUpdateEventArgs();
         args.DigitalValueList = new DigitalValueList();

         // Driver averages accumulate while the sweep runs, so a sweep must be running.
         LabScopeApi.Done_Flag result = this.LabScopeApi.Get_Averages(out m_getAveragesReturns);
         switch (result)
         {
            case LabScopeApi.Done_Flag.Success:
               this.CallbackPeripheralCommunication(true);
               break;
            case LabScopeApi.Done_Flag.Err_Adc_Dead:
            case LabScopeApi.Done_Flag.Err_NoData:
               this.CallbackPeripheralCommunication(false);
               return (null);
            default:
               return (null);
         }

         UInt16[] rawData;
         Single[] convertedData;
         rawData = new UInt16[3];
         convertedData = new Single[3];

         foreach (Int32 chanIndex in m_scopeSettingsValidation.ChannelIndexToTraceId.Keys)
         {
            if (m_scopeSettingsValidation.Enabled[chanIndex])
            {
               switch (chanIndex)
               {
                  case 0:
                     rawData[0] = m_getAveragesReturns.arg1_averageAdcChannel1;
                     rawData[1] = m_getAveragesReturns.chan1_Min;
                     rawData[2] = m_getAveragesReturns.chan1_Max;
                     convertedData = ConvertLabScopeChannelData(chanIndex, rawData);
                     break;
                  case 1:
                     rawData[0] = m_getAveragesReturns.arg2_averageAdcChannel2;
                     rawData[1] = m_getAveragesReturns.chan2_Min;
                     rawData[2] = m_getAveragesReturns.chan2_Max;
                     convertedData = ConvertLabScopeChannelData(chanIndex, rawData);
                     break;
                  case 2:
                     rawData[0] = m_getAveragesReturns.arg3_averageAdcChannel3;
                     rawData[1] = m_getAveragesReturns.chan3_Min;
                     rawData[2] = m_getAveragesReturns.chan3_Max;
                     convertedData = ConvertLabScopeChannelData(chanIndex, rawData);
                     break;
                  case 3:
                     rawData[0] = m_getAveragesReturns.arg4_averageAdcChannel4;
                     rawData[1] = m_getAveragesReturns.chan4_Min;
                     rawData[2] = m_getAveragesReturns.chan4_Max;
                     convertedData = ConvertLabScopeChannelData(chanIndex, rawData);
                     break;
                  default:
                     throw new Exception(method.Name + ": Too Many Traces Requested");
               }

               //check if the probe is calculated
               if (!m_scopeSettingsValidation.IsCalculatedProbes[chanIndex])
               {
                  //if the given probe is NOT calculated do our normal pegged values check
                  if ((rawData[0] > m_adcMaxCount) || (rawData[1] > m_adcMaxCount) || (rawData[2] > m_adcMaxCount))
                  {
                     // One pegged channel cancels the whole update for every channel.
                     return (null);
                  }
               }

               //handle the swapping of the min and max values as appropriate but only apply to microamp and vacuum since they are the only ones inverted
               if (m_scopeSettingsValidation.ProbeTypes[chanIndex] == TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY || m_scopeSettingsValidation.ProbeTypes[chanIndex] == TraceProbe.TraceProbeType.PROBE_VACUUM_100)
               {
                  // Min and max change places because frequency is the reciprocal of period and
                  // vacuum is negated during conversion, so the smaller raw count produces the
                  // larger value.
                  float val = convertedData[1];
                  convertedData[1] = convertedData[2];
                  convertedData[2] = val;
               }

               Single minValue = convertedData[1];
               Single maxValue = convertedData[2];

               Single halfFullScalePercision;

               if (m_scopeSettingsValidation.IsCalculatedProbes[chanIndex])
               {
                   //if the given probe is calculated just assume the high limit is the full scale value
                   halfFullScalePercision = this.m_scopeSettingsValidation.FullScale[chanIndex];
               }
               else
               {
                   // The full-scale value is reported as both the positive and (negated) negative
                   // limit.
                   halfFullScalePercision = this.m_scopeSettingsValidation.FullScaleVolts[chanIndex];
               }
               
               //Find negative optimal ADC, this also could be done by the ScopeConfiguration, but we want the FullScale and FullScaleVolts to stay in sync
               Single halfFullScalePrecisionNegative = -halfFullScalePercision;

               //Limit value, we want to report this
               Single limitHigh = halfFullScalePercision;
               Single limitLow = halfFullScalePrecisionNegative;

               //Don't allow "Legacy" scopes with radically different AHD cables to exceed the maximum in-spec readings of voltage
               if ((m_scopeSettingsValidation.ProbeTypes[chanIndex] != TraceProbe.TraceProbeType.PROBE_OHMS) &&
                   (m_scopeSettingsValidation.ProbeTypes[chanIndex] != TraceProbe.TraceProbeType.PROBE_MM_OHMS))
               {
                   // Voltage probes are capped at 50 for AC RMS and 75 otherwise when full scale
                   // exceeds that; e.g. a 400 V DC scale reports limits ±75 while full scale stays
                   // 400.
                   float inSpecMaxLimitUncalibratedVToleranceVoltage = (m_scopeSettingsValidation.ProbeTypes[chanIndex] == TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS)
                                                                      ? MAX_VOLTAGE_RATING_AC
                                                                      : MAX_VOLTAGE_RATING_DC;

                   if (this.m_scopeSettingsValidation.FullScaleVolts[chanIndex] > inSpecMaxLimitUncalibratedVToleranceVoltage)
                   {
                       limitHigh = inSpecMaxLimitUncalibratedVToleranceVoltage;
                       limitLow = -limitHigh;
                   }
               }

               DigitalValue digitalValue = new DigitalValue(
                  new TraceId(this.m_scopeSettingsValidation.ChannelIndexToTraceId[chanIndex]),
                  convertedData[0], minValue, maxValue, halfFullScalePercision, halfFullScalePrecisionNegative, limitHigh, limitLow, this.m_scopeSettingsValidation.ChannelPrecisions[chanIndex]
               );
               args.DigitalValueList.Add(digitalValue);

               // Diode readings under 0.1 trigger the shorted-leads beep.
               if (m_scopeSettingsValidation.ProbeTypes[chanIndex] == TraceProbe.TraceProbeType.PROBE_DIODE)
               {
                  NotifyThatDiodeLeadsStillConnected(convertedData[0]);
               }
            }
         }

         return (args);
      }

      /// <summary>
      /// Converts six kV counts (min, max, average of peak and spark). A min/max pair whose order
      /// is wrong for the channel becomes NaN: channel 0 needs min ≥ max in counts, channel 1 needs
      /// min ≤ max. Averages of 65535 become NaN.
      /// </summary>
      private Single[] ConvertIgnitionKvValues(Int32 channelIndex, UInt16[] rawData)
      {
         Single[] convertedData = new Single[rawData.Length];

        // If any min or max value is greater then it's opposite rail, that means
        // there wasn't valid data for that one.
         if (channelIndex == 0 && rawData[2] > rawData[0] || 1 == channelIndex && rawData[0] > rawData[2])
         {
            // Example on channel 1: min 1500 and max 1400 counts fail the order test, so both
            // become NaN.
            convertedData[0] = float.NaN;
            convertedData[2] = float.NaN;
         }
         else
         {
            convertedData[0] = this.Convert_CountsToVoltage(channelIndex, rawData[0]);
            convertedData[2] = this.Convert_CountsToVoltage(channelIndex, rawData[2]);
         }

         // The same order test is applied to the spark pair in slots 1 and 3.
         if (channelIndex == 0 && rawData[3] > rawData[1] || 1 == channelIndex && rawData[1] > rawData[3])
         {
            convertedData[1] = float.NaN;
            convertedData[3] = float.NaN;
         }
         else
         {
            convertedData[1] = this.Convert_CountsToVoltage(channelIndex, rawData[1]);
            convertedData[3] = this.Convert_CountsToVoltage(channelIndex, rawData[3]);
         }
         // 65535 marks an average with no data.
         convertedData[4] = (65535 == rawData[4]) ? float.NaN : this.Convert_CountsToVoltage(channelIndex, rawData[4]);
         convertedData[5] = (65535 == rawData[5]) ? float.NaN : this.Convert_CountsToVoltage(channelIndex, rawData[5]);
         return (convertedData);
      }

      /// <summary>
      /// Converts burn times by dividing by 1000, e.g. 1500 gives 1.5; min greater than max turns
      /// both to NaN and an average of 65535 to NaN.
      /// </summary>
      private Single[] ConvertIgnitionBurnTimeValues(Int32 channelIndex, UInt16[] rawBurnData)
      {
         Single[] convertedData = new Single[rawBurnData.Length];

         // If any min or max value is greater then it's opposite rail, that means
         // there wasn't valid data for that one.
         if (rawBurnData[0] > rawBurnData[1])
         {
            convertedData[0] = float.NaN;
            convertedData[1] = float.NaN;
         }
         else
         {
            convertedData[0] = rawBurnData[0] / 1000.0f;
            convertedData[1] = rawBurnData[1] / 1000.0f;
         }

         convertedData[2] = (65535 == rawBurnData[2]) ? float.NaN : rawBurnData[2] / 1000.0f;
         return (convertedData);
      }

      /// <summary>
      /// Converts one channel's raw counts according to its probe's correction source: duty, period
      /// or frequency for timing probes, otherwise voltage or ohms with lead/diode correction and
      /// vacuum negation.
      /// </summary>
      private Single[] ConvertLabScopeChannelData(Int32 channelIndex, UInt16[] rawData)
      {
         Single[] convertedData = new Single[rawData.Length];
         
         // Refreshes the shared probe info for this channel; Convert_CountsToDuty reads it, so it
         // must be set before the loop.
         ScopeChannelData(channelIndex, out m_probeInfo);

         switch (m_probeInfo.correctionSource)
         {
            case CorrectionSource.CORRECTION_REPLACE:
               for (int i = 0; i < rawData.Length; i++)
               {
                  convertedData[i] = Convert_CountsToDuty(channelIndex, rawData[i]);
               }
               break;
            case CorrectionSource.CORRECTION_PERIOD:
               for (int i = 0; i < rawData.Length; i++)
               {
                  convertedData[i] = Convert_CountsToPeriod(channelIndex, rawData[i]);
               }
               break;
            case CorrectionSource.CORRECTION_FREQUENCY:
               for (int i = 0; i < rawData.Length; i++)
               {
                  convertedData[i] = Convert_CountsToFrequency(channelIndex, rawData[i]);
               }
               break;
            case CorrectionSource.CORRECTION_EEPROM:
            default:
               {
                   // All channels read the same lead-resistance slot, the one selected for the
                   // current ohms scale.
                   var traceIndex = m_scopeSettingsValidation.OhmsLeadResistanceIndex;
                   TraceProbe.TraceProbeType probeType = m_scopeSettingsValidation.ProbeTypes[channelIndex];

                  for (int i = 0; i < rawData.Length; ++i)
                  {
                     if (probeType == TraceProbe.TraceProbeType.PROBE_OHMS)
                     {
                        convertedData[i] = Convert_CountsToOhms(channelIndex, rawData[i]);

                        // adjust lead resistance
                        convertedData[i] -= m_ohmsLeadResistances[traceIndex];
                     }
                     else if (probeType == TraceProbe.TraceProbeType.PROBE_DIODE)
                     {
                        convertedData[i] = Convert_CountsToVoltage(channelIndex, rawData[i]);

                        // Calibrating hiforce leads
                        convertedData[i] -= m_diodeVoltageOffset;
                     }
                     else
                     {
                        convertedData[i] = Convert_CountsToVoltage(channelIndex, rawData[i]);
                     }

                     // Vacuum readings are negated, which is why min and max swap in
                     // DigtalValuesRun.
                     if (m_scopeSettingsValidation.ProbeTypes[channelIndex] == TraceProbe.TraceProbeType.PROBE_VACUUM_100)
                     {
                        convertedData[i] = -convertedData[i];
                     }
                  }
                  break;
               }
         }

         return convertedData;
      }

      /// <summary>
      /// Returns NaN, negative infinity or positive infinity for invalid counts; otherwise (count -
      /// offset) * gain for the channel. Example: offset 2048, gain 0.01, count 2548 gives 5.0. A
      /// channel index outside 0 to 3 returns the count itself.
      /// </summary>
      private Single Convert_CountsToVoltage(Int32 channelIndex, UInt16 count)
      {
         float voltage;

         if (ValidateAdcCounts(count, out voltage) == false)
         {
            return voltage;
         }
 
         switch (channelIndex)
         {
            case 0:
               voltage = (count - this.m_offset1) * this.m_gain1;
               break;
            case 1:
               voltage = (count - this.m_offset2) * this.m_gain2;
               break;
            case 2:
               voltage = (count - this.m_offset3) * this.m_gain3;
               break;
            case 3:
               voltage = (count - this.m_offset4) * this.m_gain4;
               break;
         }

         return (voltage);
      }

      /// <summary>
      /// Same formula as voltage; ohms calibration comes from the gain and offset computed from the
      /// DSP ohms tables at sweep start.
      /// </summary>
      private Single Convert_CountsToOhms(Int32 channelIndex, UInt16 count)
      {
         float ohms;

         if (ValidateAdcCounts(count, out ohms) == false)
         {
            return ohms;
         }

         switch (channelIndex)
         {
            case 0:
               ohms = (count - this.m_offset1) * this.m_gain1;
               break;
            case 1:
               ohms = (count - this.m_offset2) * this.m_gain2;
               break;
            case 2:
               ohms = (count - this.m_offset3) * this.m_gain3;
               break;
            case 3:
               ohms = (count - this.m_offset4) * this.m_gain4;
               break;
         }

         return ohms;
      }

      /// <summary>
      /// Period = count * multiplier / divisor / 1e6 using the ADC start results; channel index 1
      /// uses the channel-2 pair and every other index the channel-1 pair. Example: 1000 counts
      /// with multiplier 1 and divisor 1 gives 0.001. Divisor 0 or count 0xFFFF gives NaN.
      /// </summary>
      private Single Convert_CountsToPeriod(Int32 channelIndex, UInt16 count)
      {
         const UInt16 ADC_CLIP = 0xFFFF;
         Single period = count;

         if (count == ADC_CLIP)
         {
            return (Single.NaN);
         }

         if (channelIndex == 1)
         {
            period *= this.m_adcStartReturns.arg3_channel2PeriodMultiplier;
            if (this.m_adcStartReturns.arg4_channel2PeriodDivisor == 0)
            {
               period = Single.NaN;
            }
            else
            {
               period = (period / this.m_adcStartReturns.arg4_channel2PeriodDivisor) / (1000.0f * 1000.0f);
            }
         }
         else
         {
            period *= this.m_adcStartReturns.arg1_channel1PeriodMultiplier;
            if (this.m_adcStartReturns.arg2_channel1PeriodDivisor == 0)
            {
               period = Single.NaN;
            }
            else
            {
               period = (period / this.m_adcStartReturns.arg2_channel1PeriodDivisor) / (1000.0f * 1000.0f);
            }
         }
         return (period);
      }

      /// <summary>
      /// Frequency is the reciprocal of the period, e.g. 0.001 gives 1000; clipped counts and a
      /// zero period give NaN.
      /// </summary>
      private Single Convert_CountsToFrequency(Int32 channelIndex, UInt16 count)
      {
         const UInt16 ADC_CLIP = 0xFFFF;
         float frequency;

         if (count == ADC_CLIP)
         {
            return (Single.NaN);
         }

         float period = Convert_CountsToPeriod(channelIndex, count);
         if (period == 0)
         {
            frequency = Single.NaN;
         }
         else
         {
            frequency = 1f / period;
         }

         return (frequency);
      }

      /// <summary>
      /// Duty = (count + offset) * multiplier / divisor from the probe info. Example: duty-cycle
      /// probe 1/100 turns 5000 into 50; the 60 dwell probe's 3/500 turns 5000 into 30. Counts of 0
      /// or 0xFFFF give NaN and a zero divisor gives 0.
      /// </summary>
      private Single Convert_CountsToDuty(Int32 channelIndex, UInt16 count)
      {
         const UInt16 ADC_CLIP = 0xFFFF;
         float duty = Single.NaN;

         // Min == 0, Max == 0xFFFF
         if (count == ADC_CLIP || count == 0)
         {
             return Single.NaN;
         }

         duty = ((float)count + (float)m_probeInfo.replaceOffset) * (float)m_probeInfo.replaceMult;

         if (m_probeInfo.replaceDiv == 0)
         {
            duty = 0;
         }
         else 
         {
            duty /= (float)m_probeInfo.replaceDiv;
         }

         return duty;
      }

      /// <summary>
      /// 0xFFFF becomes NaN, 0 becomes negative infinity, 4095 and above become positive infinity;
      /// only counts from 1 to 4094 are valid and returned as the count.
      /// </summary>
      private Boolean ValidateAdcCounts(UInt16 counts, out Single value)
      {
         Boolean valid = false;

         value = Single.NaN;

         if (counts == 0xFFFF)
         {
            value = Single.NaN;
         }
         else if (counts <= 0)
         {
            value = Single.NegativeInfinity;
         }
         else if (counts >= 4095)
         {
            value = Single.PositiveInfinity;
         }
         else
         {
            value = counts;
            valid = true;
         }

         return valid;
      }

      /// <summary>
      /// 0xFFFF marks a value with no data.
      /// </summary>
      private const UInt16 m_nonPlot = 0xFFFF;
      private const UInt16 m_adcMinCount = 0;
      private const UInt16 m_adcMaxCount = 4095;

      private const Boolean NOT_POWERED = false;
      private const Boolean NEEDS_POWER = true;

      private const Boolean NO_PULSE_SCALE = false;
      private const Boolean USES_PULSE_SCALE = true;

      /// <summary>
      /// Rail pairs per probe family as stored in probe info; the calculated pair has low above
      /// high.
      /// </summary>
      private const UInt16 RAIL_ADC_HIGH  = 1 * 4095;
      private const UInt16 RAIL_ADC_LOW   = 0 * 0;

      private const UInt16 RAIL_CALC_HIGH = 0 * 0;
      private const UInt16 RAIL_CALC_LOW  = 1 * 65535;

      private const UInt16 RAIL_DVOM_HIGH = 1 * 65535;
      private const UInt16 RAIL_DVOM_LOW  = 0 * 0;

      /// <summary>
      /// The out parameter shares its name with the field; callers pass the field, so it is the
      /// field that gets written. Defaults (no power, no calibration, EEPROM correction, amplitude,
      /// ADC rails) apply first, then per-type overrides.
      /// </summary>
      private void ScopeChannelData(Int32 channelIndex, out ProbeInfo m_probeInfo)
      {
         // NOT_POWERED -> Do not bring up auxillary power
         m_probeInfo.requiresPower        = NOT_POWERED;

         m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_NONE;

         m_probeInfo.optimalADCVoltage    = 0.0f;

         m_probeInfo.usesPulseScale       = NO_PULSE_SCALE;

         m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_EEPROM;

         m_probeInfo.dspChanFlags = DspChanFlags.MSR_AMPLITUDE; // default / no use

         m_probeInfo.replaceMult = 0;
         m_probeInfo.replaceDiv = 0;
         m_probeInfo.replaceOffset = 0;

         m_probeInfo.railLow = RAIL_ADC_LOW;
         m_probeInfo.railHigh = RAIL_ADC_HIGH;
         // Probe type comes from the validation, so the result follows the hardware view, not the
         // live settings.
         switch (this.m_scopeSettingsValidation.ProbeTypes[channelIndex])
         {
         case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20:
         case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40:
         case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60: // MicroAmp is inverted.
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_NONE;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_EEPROM;
            break;

         // The vacuum and pressure probes are the only types here that request auxiliary power and
         // use the 5 V reference calibration.
         case TraceProbe.TraceProbeType.PROBE_VACUUM_100: // Vacuum is inverted.
            m_probeInfo.requiresPower        = true;
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_5V;
            m_probeInfo.optimalADCVoltage    = 5.0F;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_EEPROM;   
            break;

         case TraceProbe.TraceProbeType.PROBE_PRESSURE_100:
            m_probeInfo.requiresPower        = true;
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_5V;
            m_probeInfo.optimalADCVoltage    = 5.0F;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_EEPROM;
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_AMPLITUDE; // default / no use
            break;

         case TraceProbe.TraceProbeType.PROBE_PRESSURE_500:
            m_probeInfo.requiresPower     = true;
            m_probeInfo.calibrationMethod = ProbeCalibrationType.PROBE_CALIBRATION_5V;
            m_probeInfo.optimalADCVoltage = 5.0F;
            m_probeInfo.correctionSource  = CorrectionSource.CORRECTION_EEPROM;      
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_AMPLITUDE; // default / no use
            break;

         case TraceProbe.TraceProbeType.PROBE_PRESSURE_5000:
            m_probeInfo.requiresPower     = true;
            m_probeInfo.calibrationMethod = ProbeCalibrationType.PROBE_CALIBRATION_5V;
            m_probeInfo.optimalADCVoltage = 5.0F;
            m_probeInfo.correctionSource  = CorrectionSource.CORRECTION_EEPROM;      
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_AMPLITUDE; // default / no use
            break;
         
         case TraceProbe.TraceProbeType.PROBE_IGNITION:
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_NONE;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_EEPROM;
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_AMPLITUDE; // default / no use
            break;

         case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS:
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_NONE;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_EEPROM;
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_AMPLITUDE; // default / no use
            break;
         // Frequency, pulse width and injector pulse width use pulse scaling and the calculated
         // rails.
         case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY:
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_ATS;
            m_probeInfo.usesPulseScale       = USES_PULSE_SCALE;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_FREQUENCY;
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_PERIOD;
            m_probeInfo.railLow = RAIL_CALC_LOW;
            m_probeInfo.railHigh = RAIL_CALC_HIGH;
            break;
         case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH:
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_ATS;
            m_probeInfo.usesPulseScale       = USES_PULSE_SCALE;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_PERIOD;
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_PW;
            m_probeInfo.railLow = RAIL_CALC_LOW;
            m_probeInfo.railHigh = RAIL_CALC_HIGH;
            break;
         // Duty probes use the replace correction with multiplier/divisor 1/100; the dwell probes
         // below use 3/500 and 9/1000.
         case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE:
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_ATS;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_REPLACE;
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_DUTY;
            m_probeInfo.replaceMult = 1;
            m_probeInfo.replaceDiv = 100;
            m_probeInfo.replaceOffset = 0;
            m_probeInfo.railLow = RAIL_CALC_LOW;
            m_probeInfo.railHigh = RAIL_CALC_HIGH;
            break;
         case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH:
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_ATS;
            m_probeInfo.usesPulseScale       = USES_PULSE_SCALE;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_PERIOD;
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_INJ_PW;
            m_probeInfo.railLow = RAIL_CALC_LOW;
            m_probeInfo.railHigh = RAIL_CALC_HIGH;
            break;
         case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60:
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_ATS;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_REPLACE;
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_DUTY;
            m_probeInfo.replaceMult = 3;
            m_probeInfo.replaceDiv = 500;
            m_probeInfo.replaceOffset = 0;
            m_probeInfo.railLow = RAIL_CALC_LOW;
            m_probeInfo.railHigh = RAIL_CALC_HIGH;
            break;
         case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90:
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_ATS;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_REPLACE;
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_DUTY;
            m_probeInfo.replaceMult = 9;
            m_probeInfo.replaceDiv = 1000;
            m_probeInfo.replaceOffset = 0;
            m_probeInfo.railLow = RAIL_CALC_LOW;
            m_probeInfo.railHigh = RAIL_CALC_HIGH;
            break;
         // Ohms and diode use zero calibration and the 0 to 65535 rails.
         case TraceProbe.TraceProbeType.PROBE_OHMS:
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_ZERO;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_EEPROM;
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_AMPLITUDE;
            m_probeInfo.railLow = RAIL_DVOM_LOW;
            m_probeInfo.railHigh = RAIL_DVOM_HIGH;
            break;
         
         case TraceProbe.TraceProbeType.PROBE_DIODE:
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_ZERO;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_EEPROM;  
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_AMPLITUDE;
            m_probeInfo.railLow = RAIL_DVOM_LOW;
            m_probeInfo.railHigh = RAIL_DVOM_HIGH;
            break;
         
         case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE:
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_ZERO;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_EEPROM;
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_AVG;
            break;
         case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS:
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_ZERO;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_EEPROM;
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_RMS;
            break;
         case TraceProbe.TraceProbeType.PROBE_USER_DEFINED:
         case TraceProbe.TraceProbeType.PROBE_DSP_SHUNT_AMPS:
         default:
            m_probeInfo.calibrationMethod    = ProbeCalibrationType.PROBE_CALIBRATION_NONE;
            m_probeInfo.correctionSource     = CorrectionSource.CORRECTION_EEPROM;
            m_probeInfo.dspChanFlags = DspChanFlags.MSR_AMPLITUDE;
            break;
         }
      }

      /// <summary>
      /// Resets stale abort and snapshot events, clears buffer counters, starts the DMM or the
      /// sweep, then starts both background worker threads; the hardware must be running before the
      /// threads issue requests.
      /// </summary>
      protected void StartThreads()
      {
         // rapid trigger changes may have set m_eventAbortWaveform but never reset it, which aborts a new waveform thread
         m_eventAbortWaveform.Reset();
         // Clearing these before the threads start keeps a leftover signal from ending the new
         // loops or snapshots at once.
         m_eventAbortDigital.Reset();
         m_eventAbortManualSnapshot.Reset();
         m_eventEndManualSnapshot.Reset();
         // The silo level restarts at 0 so DigitalThread's buffer fill starts empty.
         m_labScopeApi.SiloLvlNum = 0;
         m_bufferPosition = 0;
         m_bufferSize = 0;

         // DMM probes use the multimeter path instead of a sweep; StopThreads makes the same
         // choice when stopping.
         if (m_scopeSettingsValidation.IsDmmProbe)
         {
            this.MultimeterStart();
         }
         else
         {
            this.SignalSweepStart();
         }

         // Background threads don't keep the process alive if the application exits while
         // recording.
         this.m_waveformThread = new Thread(WaveformThread);
         this.m_waveformThread.Name = "ScopeHardwareDortatro.WaveformThread";
         this.m_waveformThread.IsBackground = true;
         this.m_waveformThread.Start();

         this.m_digitalThread = new Thread(DigitalThread);
         this.m_digitalThread.Name = "ScopeHardwareDortatro.DigitalThread";
         this.m_digitalThread.IsBackground = true;
         this.m_digitalThread.Start();
      }

      protected void StopThreads()
      {
         // EndPointAbort and the two abort events are set before joining so blocked transfers and
         // event waits both return.
         this.m_labScopeApi.EndPointAbort = true;
         this.m_eventAbortWaveform.Set();
         this.m_eventAbortDigital.Set();
         m_labScopeApi.CancelL2H();
         // The waveform thread may be blocked in a driver transfer, so pending transfers are
         // cancelled again every 50 ms until it exits.
         while (this.m_waveformThread.Join(50) == false)
         {
            m_labScopeApi.CancelL2H();
         }
         // The digital thread wakes from its wait on the abort event set above.
         this.m_digitalThread.Join();
         this.m_labScopeApi.EndPointAbort = false;

         // The DMM or the sweep is stopped only after both threads are gone, so no request reaches
         // stopped hardware.
         if (m_scopeSettingsValidation.IsDmmProbe)
         {
            this.MultimeterStop();
         }
         else
         {
            this.SignalSweepStop();
         }

         this.m_waveformThread = null;
         this.m_digitalThread = null;
      }

      /// <summary>
      /// Raises an empty update first to clear the display, then loops until aborted: each update
      /// request runs one SignalSweepRun and publishes the result. A null result or an exception
      /// sets the request again so the next pass retries.
      /// </summary>
      internal void WaveformThread()
      {
         if (this.OnUpdateWaveformValues != null)
         {
            this.OnUpdateWaveformValues(this, new WaveformUpdateEventArgs());
         }

         // Index 0 is abort and index 1 is update, matching the switch cases below.
         ManualResetEvent[] eventList = { this.m_eventAbortWaveform, this.m_eventUpdateWaveformValues };

         // Keep track of how long an "auto" trigger to see if we should not ask for a complete sweep
         // this will allow stop/abort/etc to work
         DateTime lastMeasurementTime = DateTime.Now;
         // An auto-trigger stall is two sweep times without a measurement, e.g. 1000 ms for a 0.5
         // s sweep.
         TimeSpan autoTriggerMaxTime = new TimeSpan(0,0,0,0,(int)(this.m_scopeSettingsValidation.EnumeratedSweepTime * 1000 * 2));

         while (this.m_eventAbortWaveform.WaitOne(0, false) == false)
         {
            try
            {
               // WaitAny has no timeout here, so it returns only when one of the two events is
               // set.
               Int32 waitResult = System.Threading.WaitHandle.WaitAny(eventList);

               switch (waitResult)
               {
                  case (Int32)System.Threading.WaitHandle.WaitTimeout:
                     break;
                  case 0:  // m_eventAbort
                     break;
                  case 1:  // m_eventUpdate
                     // Reset before the work, so a request arriving during the sweep is kept for
                     // the next pass.
                     this.m_eventUpdateWaveformValues.Reset();
                     if (this.OnUpdateWaveformValues != null)
                     {
                        // Digital meters don't produce waveforms, so their update requests are
                        // consumed with no further action.
                        if (m_scopeSettingsValidation.ScopeType != ScopeType.ScopeType_DigitalMeter)
                        {
                            // Check if in auto-trigger mode
                            if (this.m_scopeSettingsValidation.Trig_mode == LabScopeApi.Trig_Mode.Trg_Auto)
                            {
                                // After a stall in auto mode with partial captures, the count is
                                // parked in the previous field and set to 0 so SignalSweepRun
                                // restores it and searches for a trigger again.
                                if (lastMeasurementTime + autoTriggerMaxTime < DateTime.Now &&
                                    m_adcNumberSamplesRequested != m_adcStartReturns.sweep_res)
                                {
                                    // Should probably be done through a method to handle multithread issues
                                    m_previousAdcNumberSampelsRequested = m_adcNumberSamplesRequested;
                                    m_adcNumberSamplesRequested = 0; 

                                    // Update screen to clear old results, in a threadsafe way
                                    OnUpdateWaveformValues(this, new WaveformUpdateEventArgs());
                                }
                            }

                            // The stall timer restarts before every capture attempt.
                            lastMeasurementTime = DateTime.Now;

                            WaveformUpdateEventArgs eventArgs = this.SignalSweepRun();
                            if (eventArgs != null)
                            {
                                // A sweep completed during shutdown isn't published once abort is
                                // set.
                                if (this.m_eventAbortWaveform.WaitOne(0, false) == false)
                                {
                                    this.OnUpdateWaveformValues(this, eventArgs);
                                }
                            }
                            else
                            {
                               // The scope view was not updated, so set m_eventUpdateWaveformValues again so the 
                               // view can be updated at the next time slot.
                               this.m_eventUpdateWaveformValues.Set();
                            }
                        }
                     }
                     break;
                  default:
                     break;
               }
            }
            catch (Exception exception)
            {
               // Any exception is logged and the request set again, so the loop keeps running.
               Logging.Error("Error Message: ", exception);
               this.m_eventUpdateWaveformValues.Set();
            }
         }
      }

      /// <summary>
      /// True for the fixed sweeps from 1 s to 5 min listed here, false for every other sweep.
      /// </summary>
      internal bool IsSecondSweep(LabScopeApi.Sweep sweep)
      {
         bool weAreIn2SecondSweep = false;
         switch (sweep)
         {
            case LabScopeApi.Sweep.Fix1s:
            case LabScopeApi.Sweep.Fix2s:
            case LabScopeApi.Sweep.Fix5s:
            case LabScopeApi.Sweep.Fix10s:
            case LabScopeApi.Sweep.Fix20s:
            case LabScopeApi.Sweep.Fix30s:
            case LabScopeApi.Sweep.Fix1min:
            case LabScopeApi.Sweep.Fix2min:
            case LabScopeApi.Sweep.Fix3min:
            case LabScopeApi.Sweep.Fix4min:
            case LabScopeApi.Sweep.Fix5min:
               weAreIn2SecondSweep = true;
               break;
         }
         return (weAreIn2SecondSweep);
      }

      /// <summary>
      /// Services three kinds of request until aborted: digital values (DMM, ignition or channel
      /// averages according to scope type), RPM, and buffer fill level. Each failed read or
      /// exception sets its own request again so the next pass retries.
      /// </summary>
      internal void DigitalThread()
      {
         // The index order matches the switch cases: abort, digital, RPM, buffer.
         ManualResetEvent[] eventList = { this.m_eventAbortDigital, this.m_eventUpdateDigitalValues, this.m_eventUpdateRpmValues, this.m_eventUpdateBufferValues };

         LabScopeApi.GetRpmReturns getRpmReturns = new LabScopeApi.GetRpmReturns();

         // Sliding Buffers
         int rpmMin = 0;
         int rpmMax = 0;
         int rpmAverage = 0;

         // Remembers the previous silo fraction so a drop in level can be detected.
         Single newBufferSiloLevel = 0;

         while (this.m_eventAbortDigital.WaitOne(0, false) == false)
         {
            Int32 waitResult = System.Threading.WaitHandle.WaitAny(eventList);
            switch (waitResult)
            {
               case (Int32)System.Threading.WaitHandle.WaitTimeout:
                  break;
               case 0:  // m_eventAbort
                  break;
               case 1:  // m_eventUpdateDigital
                  try
                  {
                     // Reset before reading so a request arriving during the read isn't lost.
                     this.m_eventUpdateDigitalValues.Reset();

                     // Digital meters with a DMM probe read the multimeter; ignition scopes on
                     // ignition sweeps read kV data; lab, graphing and other digital meters read
                     // channel averages.
                     if (m_scopeSettingsValidation.ScopeType == ScopeType.ScopeType_DigitalMeter && m_scopeSettingsValidation.IsDmmProbe)
                     {
                        if (this.OnUpdateDigitalValues != null)
                        {
                           DigitalUpdateEventArgs digitalUpdateEventArgs = this.DMMOhmsDiodeDigitalValuesRun();
                           if (digitalUpdateEventArgs != null)
                           {
                              this.OnUpdateDigitalValues(this, digitalUpdateEventArgs);
                           }
                           else
                           {
                              this.m_eventUpdateDigitalValues.Set();
                           }
                        }
                     }
                     else if (m_scopeSettingsValidation.ScopeType == ScopeType.ScopeType_IgnitionScope && m_scopeSettingsValidation.IsIgnitionSweep)
                     {
                        // Nothing is read when no one listens for that kind of update.
                        if (this.OnUpdateIgnitionDigitalValues != null)
                        {
                           IgnitionDigitalUpdateEventArgs iDigitalUpdateEventArgs = this.IgnitionDigitalValuesRun();
                           if (iDigitalUpdateEventArgs != null)
                           {
                              this.OnUpdateIgnitionDigitalValues(this, iDigitalUpdateEventArgs);
                           }
                           else
                           {
                              this.m_eventUpdateDigitalValues.Set();
                           }
                        }
                     }
                     else if (m_scopeSettingsValidation.ScopeType == ScopeType.ScopeType_LabScope ||
                         m_scopeSettingsValidation.ScopeType == ScopeType.ScopeType_GraphingMeter ||
                         m_scopeSettingsValidation.ScopeType == ScopeType.ScopeType_DigitalMeter)
                     {
                        if (this.OnUpdateDigitalValues != null)
                        {
                           DigitalUpdateEventArgs digitalUpdateEventArgs = this.DigtalValuesRun();
                           if (digitalUpdateEventArgs != null)
                           {
                              this.OnUpdateDigitalValues(this, digitalUpdateEventArgs);
                           }
                           else
                           {
                              this.m_eventUpdateDigitalValues.Set();
                           }
                        }
                     }
                  }
                  catch(Exception exception)
                  {
                     Logging.Error("Error Message: ", exception);
                     this.m_eventUpdateDigitalValues.Set();
                  }
                  break;

               case 2:  // m_eventUpdateRpm
                  try
                  {
                     this.m_eventUpdateRpmValues.Reset();
                     if (this.OnUpdateRpmValues != null)
                     {
                        // Raw RPM values are scaled by the ignition multiplier and truncated to
                        // int, e.g. 1600 at 0.5 gives 800.
                        LabScopeApi.Done_Flag result = m_labScopeApi.Get_Rpm(out getRpmReturns);
                        if (result == LabScopeApi.Done_Flag.Success)
                        {
                           rpmAverage = (int)(getRpmReturns.rpm * this.m_rpmMultiplier);
                           rpmMin = (int)(getRpmReturns.rpmMin * this.m_rpmMultiplier);
                           rpmMax = (int)(getRpmReturns.rpmMax * this.m_rpmMultiplier);

                           RpmUpdateEventArgs rpmUpdateEventArgs = new RpmUpdateEventArgs();
                           rpmUpdateEventArgs.RpmValueList = new RpmValueList();
                           rpmUpdateEventArgs.RpmValueList.Add(new RpmValue(rpmAverage, rpmMin, rpmMax));
                           this.OnUpdateRpmValues(this, rpmUpdateEventArgs);
                           this.CallbackPeripheralCommunication(true);
                        }
                        else
                        {
                           if ((result == LabScopeApi.Done_Flag.Err_NoData) || (result == LabScopeApi.Done_Flag.Err_Adc_Dead))
                           {
                              this.CallbackPeripheralCommunication(false);
                              // Both failure kinds set the request again; only no-data and
                              // dead-ADC also report bad communication.
                              this.m_eventUpdateRpmValues.Set();
                           }
                           else
                           {
                              this.m_eventUpdateRpmValues.Set();
                           }
                        }
                     }
                  }
                  catch (Exception exception)
                  {
                     Logging.Error("Error Message: ", exception);
                     this.m_eventUpdateRpmValues.Set();
                  }
                  break;

               case 3:  // m_eventUpdateBufferValues
                  try
                  {
                     this.m_eventUpdateBufferValues.Reset();
                     if (this.OnUpdateBufferValues != null)
                     {
                        // Temporarily set the buffer values to the maximum.
                        // Actual values are determined below
                        BufferPosition bufferSize = new BufferPosition();
                        BufferPosition bufferMaxSize;
                        BufferPosition bufferPosition = new BufferPosition();

                        // Use Maximum Buffer Size (vector compatible value)
                        bufferMaxSize = new BufferPosition(this.MaxBufferSize);

                        Single bufferSiloLevel;
                        // A zero denominator means no level is known yet, so size and position are
                        // reported as 0.
                        if (m_labScopeApi.SiloLvlDen != 0)
                        {
                            // Fill level is the fraction num / den; the position is that fraction
                            // of the maximum buffer, e.g. 0.25 of 131,072 is 32,768.
                            bufferSiloLevel = ((float)m_labScopeApi.SiloLvlNum / (float)m_labScopeApi.SiloLvlDen);

                            bufferPosition.Value = (UInt32)((float)bufferMaxSize.Value * bufferSiloLevel);

                            // A lower level than last time is treated as a finished sweep, so the
                            // buffer is shown full.
                            if (newBufferSiloLevel > bufferSiloLevel)
                            {
                                // Trigger fired, sweep is done, set to 100% full
                                bufferSize.Value = bufferMaxSize.Value;
                                // The stored level becomes 100, so every later level below 100
                                // also reports a full buffer for the rest of this thread's life.
                                newBufferSiloLevel = 100;
                            }
                            else
                            {
                                // Sweep in progress, update to newest sweep at bufferPosition.
                                bufferSize.Value = bufferPosition.Value;
                                // While the level rises, size follows the position.
                                newBufferSiloLevel = bufferSiloLevel;
                            }
                        }
                        else
                        {
                           // Zero size and position are reported when the denominator is 0.
                           bufferSize.Value = 0;
                           bufferPosition.Value = 0;
                        }
                        UpdateBufferValuesEventArgs eventArgs = new UpdateBufferValuesEventArgs(bufferSize, bufferMaxSize, bufferPosition);
                        
                        this.OnUpdateBufferValues(this, eventArgs);
                     }
                  }
                  catch (Exception exception)
                  {
                     Logging.Error("Error Message: ", exception);
                     this.m_eventUpdateBufferValues.Set();
                  }
                  break;
               default:
                  break;
            }
         }
      }

      #region ManualThreshold
      /// <summary>
      /// Measures a trace on a fixed 50-unit DC volts setup for 2 s and returns threshold settings:
      /// injector pulse width probes get fixed pairs depending on the minimum, other probes the
      /// midpoint of min and max. Recording is paused and restored around the measurement.
      /// </summary>
      public void DoAutomaticThreshold(TraceId traceId, out ThresholdValue value1, 
         out ThresholdValue value2, out ThresholdSlope slope)
      {
        value1 = new ThresholdValue();
        value2 = new ThresholdValue();
        slope = new ThresholdSlope();

        float minValue = 0.0f;
        float maxValue = 0.0f;

        // The current thresholds are the fallback, returned unchanged when an injector signal
        // swings 0.5 or less.
        value1.Value = this.m_scopeSettings.Traces[traceId].ThresholdValue1.Value;
        value2.Value = this.m_scopeSettings.Traces[traceId].ThresholdValue2.Value;
        slope.Slope = this.m_scopeSettings.Traces[traceId].ThresholdSlope.Slope;

        // m_wasScopeRecording decides the restart at the end.
        this.m_wasScopeRecording = this.IsRecording();
        this.m_wasScopePlaying = this.IsPlaying();

        if (this.m_wasScopeRecording == true)
        {
            this.StopRecording();
        }

        // The probe, scale, coupling, peak detect, thresholds and filter are changed only on a
        // copy, so the user's settings are untouched.
        ScopeSettings tempScopeSettings = new ScopeSettings(this.m_scopeSettings);
        Trace tempTraceData = tempScopeSettings.Traces[traceId];
        tempTraceData.Probe = tempScopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS];
        tempTraceData.Scale = tempTraceData.Probe.Scales[50.0];
        tempTraceData.Coupling.Value = TraceCoupling.TraceCouplingType.Coupling_DC;
        tempTraceData.PeakDetect.Value = TracePeakDetect.PeakDetectStatus.On;
        tempTraceData.ThresholdValue1.Value = 0.0f;
        tempTraceData.ThresholdValue2.Value = 0.0f;
        tempTraceData.ThresholdSlope.Slope = ThresholdSlope.ThresholdSlopeType.Down;
        tempTraceData.Filter.Value = TraceFilter.FilterStatus.Disabled;

        // Hardware min/max is reset so the 2 s window measures only fresh data.
        this.ResetThresholdDigitalMinMaxValues(); // reset to initial values
        m_scopeSettingsValidation = new ScopeSettingsValidation(tempScopeSettings);

        // The sweep uses the temporary validation, so the reading reflects the fixed 50-unit volts
        // setup.
        this.SignalSweepStart();
        // Two seconds of running sweep accumulate min and max in the hardware.
        System.Threading.Thread.Sleep(2000);
        this.GetThresholdValues(traceId, out minValue, out maxValue);
        this.SignalSweepStop();

        // The probe type is checked on the real settings, not the temporary copy.
        if (m_scopeSettings.Traces[traceId].Probe.Type == TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH)
        {
            // A swing over 0.5 picks one of two fixed pairs: a minimum below -8 gives 5/-8 rising,
            // otherwise 5/25 falling.
            if ((maxValue - minValue) > 0.5)
            {
                if (minValue < -8.0)
                {
                    value1.Value = 5f;
                    value2.Value = -8f;
                    slope.Slope = ThresholdSlope.ThresholdSlopeType.Up;
                }
                else
                {
                    value1.Value = 5f;
                    value2.Value = 25f;
                    slope.Slope = ThresholdSlope.ThresholdSlopeType.Down;
                }
            }
        }
        else
        {
            // Midpoint, e.g. min 0.5 and max 12.5 give 6.5 with a falling slope.
            value1.Value = minValue + (((maxValue - minValue) / 2.0f));
            value2.Value = 0f;
            slope.Slope = ThresholdSlope.ThresholdSlopeType.Down;
        }
        // The validation is rebuilt from the live settings; the temporary one is discarded.
        this.m_scopeSettingsValidation = new ScopeSettingsValidation(this.m_scopeSettings);

        if (this.m_wasScopeRecording == true)
        {
            this.StartRecording();
        }

        return;
      }

      /// <summary>
      /// Starts the manual threshold operation
      /// </summary>
      /// <param name="traceId">The trace id for the channel performing the threshold</param>
      public void StartManualThreshold(TraceId traceId)
      {
         // Same temporary setup as DoAutomaticThreshold, but the sweep is left running and a
         // ManualThresholdThread is started; StopManualThreshold ends both and restores the
         // validation.
         this.m_wasScopeRecording = this.IsRecording();
         this.m_wasScopePlaying = this.IsPlaying();

         if (this.m_wasScopeRecording == true)
         {
            this.StopRecording();
         }

         // Any earlier manual threshold thread is stopped before a new one starts.
         if (this.m_manualThresholdThread != null)
         {
            this.m_manualThresholdThread.Stop();
            this.m_manualThresholdThread = null;
         }

         // Unlike the automatic version, the slope isn't changed on the copy.
         ScopeSettings tempScopeSettings = new ScopeSettings(this.m_scopeSettings);
         Trace tempTraceData = tempScopeSettings.Traces[traceId];
         tempTraceData.Probe = tempScopeSettings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS];
         tempTraceData.Scale = tempTraceData.Probe.Scales[50.0];
         tempTraceData.Coupling.Value = TraceCoupling.TraceCouplingType.Coupling_DC;
         tempTraceData.PeakDetect.Value = TracePeakDetect.PeakDetectStatus.On;
         tempTraceData.ThresholdValue1.Value = 0.0f;
         tempTraceData.ThresholdValue2.Value = 0.0f;
         tempTraceData.Filter.Value = TraceFilter.FilterStatus.Disabled;

         ResetThresholdDigitalMinMaxValues();
         m_scopeSettingsValidation = new ScopeSettingsValidation(tempScopeSettings);
         // The sweep keeps running so SendThresholdData can read accumulated min and max.
         SignalSweepStart();

         this.m_manualThresholdThread = new ManualThresholdThread(this, traceId);
         this.m_manualThresholdThread.Start();
         if (OnStartManualThreshold !=null)
         {
            System.EventArgs args = new System.EventArgs();
            OnStartManualThreshold(this, args);   
         }
      }

      /// <summary>
      /// Reponsible for stopping the manual threshold thread
      /// </summary>
      public void StopManualThreshold()
      {
         // Stops the helper thread first, then the sweep, then rebuilds the validation from the
         // live settings and restarts recording if it was active.
         if (this.m_manualThresholdThread != null)
         {
            this.m_manualThresholdThread.Stop();
            this.m_manualThresholdThread = null;
         }

         this.SignalSweepStop();
         // The validation must be rebuilt before StartRecording, which starts sweeps from it.
         this.m_scopeSettingsValidation = new ScopeSettingsValidation(this.m_scopeSettings);

         if (this.m_wasScopeRecording == true)
         {
            this.StartRecording();
         }

         if (OnStopManualThreshold != null)
         {
            System.EventArgs args = new System.EventArgs();
            OnStopManualThreshold(this, args);
         }
      }

      /// <summary>
      /// Sends manual threshold data to the UI
      /// </summary>
      /// <param name="traceId">The trace id for the channel performing the threshold</param>
      public void SendThresholdData(TraceId traceId)
      {
         // Sends min and max since the last reset as the two threshold values, then resets the
         // hardware min/max so the next report covers only the new interval.
         if (OnManualThresholdData != null)
         {
            ThresholdValue value1 = new ThresholdValue(0.0f);
            ThresholdValue value2 = new ThresholdValue(5f);
            float minValue = 0.0f;
            float maxValue = 0.0f;

            // Values stay NaN if the driver read fails; the 0 and 5 initial values are always
            // overwritten.
            GetThresholdValues(traceId, out minValue, out maxValue);
            value1.Value = minValue;
            value2.Value = maxValue;

            ManualThresholdEventArgs args = new ManualThresholdEventArgs(value1, value2);
            OnManualThresholdData(this, args);
            ResetThresholdDigitalMinMaxValues();
         }

         // The helper thread is told it may request another update even when no one listens for
         // the data.
         if ( m_manualThresholdThread != null )
         {
            m_manualThresholdThread.ReadyForUpdate();
         }
      }
      #endregion

      /// <summary>
      /// Searches the trace's scales from the last index toward the first, running a 1.5 s sweep on
      /// each and keeping the last one whose min/max fit; it stops at the first scale that doesn't
      /// fit or reads NaN. Example: full scales 1, 5, 20, 50 and a signal of -3 to 4 pick 20,
      /// because the span of 7 fails at 5.
      /// </summary>
      public TraceScale FindBestScale(TraceId traceId, out Single min, out Single max)
      {
         // Digital meters and ignition sweeps return the current scale with min 0 and max equal to
         // its full scale.
         if ((m_scopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter) ||
             ((m_scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope) && (m_scopeSettings.Sweep.IsIgnitionSweep())))
         {
            // Can't do autorange on a digital meter
            min = 0;
            max = (Single)m_scopeSettings.Traces[traceId].Scale.FullScaleValue;
            return (m_scopeSettings.Traces[traceId].Scale);
         }

         // The recording flag stays true while the threads are stopped, so the check at the end
         // restarts them.
         if (m_recording == true)
         {
            this.StopThreads();
         }

         // Both references are saved so the work below can replace them freely.
         ScopeSettingsValidation saveValidation = m_scopeSettingsValidation;
         ScopeSettings saveSettings = m_scopeSettings;

         // The default result is the last scale in the list with unbounded min and max, returned
         // if even that scale fails.
         TraceScale foundScale = m_scopeSettings.Traces[traceId].Probe.Scales[m_scopeSettings.Traces[traceId].Probe.Scales.Count-1];
         min = Single.NegativeInfinity;
         max = Single.PositiveInfinity;

         try
         {
            // Each scale is given 1.5 s of running sweep before averages are read.
            Int32 autoRangeDelayMs = 1500;

            // Create a copy of the scope settings to work with, so we don't disturb the originals
            m_scopeSettings = new ScopeSettings(saveSettings);

            //We need the channel to be enabled BEFORE the scale will be ACTUALLY pulled from the highest scale
            m_scopeSettings.Traces[traceId].Enabled.Value = true;

            //Configure sweep and trigger settings specific to the scope type so that the data will be correct
            if (m_scopeSettings.ScopeType == ScopeType.ScopeType_LabScope)
            {
               // Lab scope uses a 0.5 s sweep; every other scope type uses 1.0 s.
               m_scopeSettings.Sweep = this.m_scopeSettings.Sweeps[0.5];
            }
            else
            {
               m_scopeSettings.Sweep = m_scopeSettings.Sweeps[1.0];
            }
            // A trace-sourced trigger is switched to auto so sweeps return data without a trigger.
            if (m_scopeSettings.Triggers.SelectedTrigger.Source.Type == TriggerSource.TriggerSourceType.Trace)
            {
               m_scopeSettings.Triggers.SelectedTrigger.Mode.Value = TriggerMode.TriggerModeType.Auto;
            }


            //Get the scales out of our trace
            TraceScaleList scaleList = m_scopeSettings.Traces[traceId].Probe.Scales;

            //Loop through the scales
            for (int i = scaleList.Count - 1; i >= 0; i--)
            {
               //set the trace to use this scale and validate the settings (let's us capture a little data at different scales)
               m_scopeSettings.Traces[traceId].Scale = scaleList[i];
               // Each scale needs its own validation because sweeps read the scale from it.
               m_scopeSettingsValidation = new ScopeSettingsValidation(m_scopeSettings);

               // Min/max is reset so each scale is judged only on its own sweep.
               ResetThresholdDigitalMinMaxValues();
               SignalSweepStart();

               Thread.Sleep(autoRangeDelayMs);

               DigitalUpdateEventArgs digitValues = DigtalValuesRun();

               SignalSweepStop();

               //Get the trace value out of our updateEvent
               DigitalValue testValue = digitValues != null ? digitValues.DigitalValueList[traceId] : new DigitalValue(traceId, 0, 0, 0, 0, 0, 0);

               //make sure that our values are actual values
               if (float.IsNaN(testValue.Max) || float.IsNaN(testValue.Min))
               {
                  // A NaN min or max means the reading is invalid, and the search ends with the
                  // previous best scale.
                  break;
               }

               //as long as our value fits on the current scale it makes it our new best scale
               if (testValue.IsHighLimitExceeded(testValue.Max) ||
                   testValue.IsLowLimitExceeded(testValue.Min) ||
                   ((testValue.Max - testValue.Min) > scaleList[i].FullScaleValue) ||
                   (Math.Abs(testValue.Min) > scaleList[i].FullScaleValue) ||
                   (Math.Abs(testValue.Max) > scaleList[i].FullScaleValue))
               {
                  // A scale fails if a limit is exceeded, the span exceeds its full scale, or
                  // either extreme's magnitude does.
                  break;
               }
               else
               {
                  foundScale = scaleList[i];
                  min = testValue.Min;
                  max = testValue.Max;
               }
            }
         }
         catch (Exception exception)
         {
            // Errors are logged and swallowed so the restore below still runs.
            Logging.Error("Error Message: ", exception);
         }

         // The original settings are restored, and the capture threads are restarted if recording,
         // even after an exception.
         m_scopeSettings = saveSettings;
         // The saved settings and validation are put back before the threads restart.
         m_scopeSettingsValidation = saveValidation;

         if (m_recording == true)
         {
            this.StartThreads();
         }

         return foundScale;
      }

      #endregion

      #region Properties
      public String FirmwareVersion
      {
         get
         {
            // Set when LabScopeOn reads the firmware version.
            return (this.m_labScopeApi.FirmwareVersion);
         }
      }

      public String HardwareVersion
      {
         get
         {
            // Comes from the EEPROM strings read at power-up.
            return (this.m_labScopeApi.Eeprom.EepromStrings.m_pcbRev);
         }
      }

      public Double UpdateTimeSegment
      {
         get
         {
            // A fixed 0.1 is always returned; the setter ignores assigned values.
            return 0.1 ;
         }
         set
         {
         }
      }

      public void ScopeBusiness_OnScopeSettingsChangeEvent(Object scopeBusiness, ScopeSettingsChangeEventArgs eventArgs)
      {
         // A null new-settings object is ignored.
         if (eventArgs.NewScopeSettings == null)
         {
            return;
         }

         if (eventArgs.ValidateOnly == true)
         {
            // Constructing the validation checks the settings; any exception it throws reaches the
            // caller, and the result is discarded.
            ScopeSettingsValidation testSettingsValidation = new ScopeSettingsValidation(eventArgs.NewScopeSettings);
            return;
         }

         ScopeSettingsValidation newSettingsValidation = new ScopeSettingsValidation(eventArgs.NewScopeSettings);

         // A zoom change while stopped creates a buffered list over this hardware so existing
         // history can be zoomed; an existing list just takes the new zoom.
         if (eventArgs.NewScopeSettings.ZoomFactor.Value != eventArgs.PreviousScopeSettings.ZoomFactor.Value)
         {
            if (this.IsRecording() == false && this.m_bufferedDataList == null)
            {
               this.m_bufferedDataList = new LSPIWaveformBufferList(this);
            }
            if (m_bufferedDataList != null)
            {
               m_bufferedDataList.ZoomFactor = eventArgs.NewScopeSettings.ZoomFactor;
            }
         }

         // Settings and RPM multiplier update on every change, while the hardware is reconfigured
         // only when the derived validation differs.
         m_scopeSettings = eventArgs.NewScopeSettings;
         m_rpmMultiplier = CalculateRpmMultiplier(m_scopeSettings.Ignition.IgnitionType, m_scopeSettings.Ignition.RPMFactor, m_scopeSettings.Ignition.NumberOneTrigger, m_scopeSettings.Ignition.NumberOfCylinders);

         if (m_scopeSettingsValidation == null || m_scopeSettingsValidation.Equals(newSettingsValidation) == false)
         {
            // Threads are stopped around the validation swap so no sweep runs with a mix of old
            // and new configuration.
            Boolean wasRecording = IsRecording();

            if (wasRecording == true)
            {
               StopThreads();
            }

            m_scopeSettingsValidation = newSettingsValidation;
            // The maximum buffer depends on the new sweep and cylinder count, so it is recomputed
            // after the swap.
            CalculateMaxBuffer();

            if (wasRecording == true)
            {
               StartThreads();
            }
         }
      }

      public void ScopeController_OnActivationStatusChange(Boolean isActivated)
      {
      }

      /// <summary>
      /// Reads from the buffered list when one exists, otherwise from the hardware position.
      /// </summary>
      public BufferPosition BufferPosition
      {
         get
         {
            BufferPosition position = new BufferPosition((UInt32)0);
            
            if (m_bufferedDataList != null)
            {
               position.Value = (UInt32)m_bufferedDataList.BufferPosition;
            }
            else
            {
               position.Value = (UInt32)m_bufferPosition;
            }

            return position;
         }
         set
         {
            // Accepts positions below m_bufferSize, or 0 when the buffer is empty; e.g. with size
            // 1000, 999 is accepted and 1000 throws. The check uses m_bufferSize even when a
            // buffered list exists.
            if ((value.Value >= 0) && (value.Value < m_bufferSize) ||
                (value.Value == 0) && (m_bufferSize == 0))
            {
               if (m_bufferedDataList != null)
               {
                  // The buffered list and the hardware counter are kept in step.
                  m_bufferedDataList.BufferPosition = value.Value;
               }
               this.m_bufferPosition = value.Value;
            }
            else
            {
               throw new Exception("Invalid buffer position. Must be between 0 and " + m_bufferSize.ToString() + ".");
            }
         }
      }


      /// <summary>
      /// Size comes from the buffered list when one exists, otherwise from the hardware counter.
      /// </summary>
      public BufferPosition BufferSize
      {
         get
         {
            BufferPosition position = new BufferPosition((UInt32)0);

            if (m_bufferedDataList != null)
            {
               position.Value = (UInt32)m_bufferedDataList.BufferSize;
            }
            else
            {
               position.Value = m_bufferSize;
            }
            
            return (position);
         }
      }

      public BufferPosition FrameSize
      {
         get
         {
            return (new BufferPosition(this.m_frameSize));
         }
         set
         {
            // The next SignalSweepStart replaces an assigned frame size with the hardware's
            // resolution.
            this.m_frameSize = value.Value;
         }
      }

      public ScopeHardwareType ScopeHardwareType
      {
         get
         {
            return m_scopeHardwareType;
         }
      }
      #endregion

      #region Software1stSweepBufferLogic
      public LabScopeApi LabScopeApi
      {
         get
         {
            return (m_labScopeApi);
         }
         set
         {
            // Worker threads read the field directly, so replacing the API while recording
            // switches them mid-stream.
            m_labScopeApi = value;
         }
      }

      public WaveformBufferList WaveformBufferList
      {
         set
         {
            // A list is built only when none exists; later assignments are ignored until
            // StartRecording or Close clears it. A validation and settings must already be set.
            if (this.m_bufferedDataList == null)
            {
                this.m_bufferedDataList = new LSPIWaveformBufferList(value, m_scopeSettingsValidation.IsIgnitionSweep);
                if (m_bufferedDataList != null)
                {
                    m_bufferedDataList.ZoomFactor = this.m_scopeSettings.ZoomFactor;
                }
            }
         }
      }

      public WaveformList GetWaveforms(GetWaveformReadType readType)
      {
         WaveformList waveformList = null;

         // Ignition sweeps use the per-cylinder reader, everything else the chunked reader, both
         // from the current read position.
         if (this.m_scopeSettingsValidation.IsIgnitionSweep)
         {
            waveformList = GetIgnitionWaveforms(this.m_bufferPosition);
         }
         else
         {
            waveformList = GetWaveforms(this.m_bufferPosition);
         }
         if (waveformList != null)
         {
            // Data read back from history is always flagged as triggered.
            waveformList.DisplayTriggerFound = true;
         }

         return (waveformList);
      }
      #endregion

      #region PeripheralCommunication
      /// <summary>
      /// Occurs when the peripheral communication state has changed
      /// </summary>
      public event EventHandler<DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationEventArgs2> PeripheralCommState;
      /// <summary>
      /// Call back to allow us to pass information back
      /// </summary>
      /// <param name="commOK">connected is active and valid, no errors occurred</param>
      public void CallbackPeripheralCommunication(Boolean commOK)
      {
         // An event is raised only when the state changes and someone listens; with no listener
         // the stored state isn't updated either, so repeated identical calls produce at most one
         // event per change.
         if ((this.PeripheralCommState != null) && (this.m_communicationStatusOK != commOK))
         {
            this.m_communicationStatusOK = commOK;
            DortaTro.Interfaces.PeripheralManager.PeripheralDeviceType type = DortaTro.Interfaces.PeripheralManager.PeripheralDeviceType.Scope;
            // M4 and M5 report their own device types; every other variant reports the generic
            // scope type.
            if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4)
            {
               type = DortaTro.Interfaces.PeripheralManager.PeripheralDeviceType.IScopeM4;
            } 
            else if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
            {
               type = DortaTro.Interfaces.PeripheralManager.PeripheralDeviceType.IScopeM5;
            }

            DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState state = commOK ?
               DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState.CommOK :
               DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState.CommBad;
            PeripheralCommState(this, new DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationEventArgs2(m_scopeDeviceName, type, state,
                 DortaTro.Interfaces.PeripheralManager.PeripheralConnectionType.USB));
         }
      }
      #endregion

      #region Events
      /// <summary>
      /// Waveform and digital updates are raised on the worker threads; handlers that touch UI must
      /// marshal to the UI thread.
      /// </summary>
      public event UpdateWaveformValues OnUpdateWaveformValues;
      public event UpdateDigitalValues OnUpdateDigitalValues;
      public event UpdateRpmValues OnUpdateRpmValues;
      public event UpdateIgnitionDigitalValues OnUpdateIgnitionDigitalValues;
      public event UpdateBufferValues OnUpdateBufferValues;

      public event OpenHardware OnOpenHardware;
      public event CloseHardware OnCloseHardware;

      public event StartRecording OnStartRecording;
      public event StopRecording OnStopRecording;
      public event StartPlaying OnStartPlaying;
      public event StopPlaying OnStopPlaying;
      public event StartManualSnapshot OnStartManualSnapshot;
      public event EndManualSnapshot OnEndManualSnapshot;
      public event AbortManualSnapshot OnAbortManualSnapshot;
      public event StartManualThreshold OnStartManualThreshold;
      public event StopManualThreshold OnStopManualThreshold;
      public event ManualThresholdData OnManualThresholdData;

      public event ProbeCalibrationUpdate OnProbeCalibrationUpdate;
      #endregion
   }
}
