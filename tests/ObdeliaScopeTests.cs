/*
 * Drives ScopeHardware through its OBDELIA_M2 layer against the acquisition module that TestHost
 * serves, and checks live waveforms, reads from the stored buffer, triggering, meter readings,
 * probe calibration and the path where no device is reported. Each test gets a new instance. The
 * constructor starts the host, switches the layer and subscribes a handler that appends every
 * delivered waveform list to frames and signals received. A test calls one of the Record overloads
 * first, because that is what puts the obdelia provider in the broker, opens the hardware, sends
 * the settings and starts recording. Next and Digital then ask for one update each and wait for
 * it. Dispose stops and closes the hardware and takes both providers back out of the broker, so
 * each test decides for itself which provider comes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Data.Interfaces;
using Dortatro.Scope.Hardware;
using Dortatro.Scope.Hardware.Interface;
using Host;
using InTheHand.Net.Sockets;
using Xunit;

namespace Dortatro.Scope.Tests
{
    /// <summary>
    /// ScopeHardware switched to OBDELIA_M2, with the host reporting the module over Bluetooth: the
    /// project's DAQ and command layers talk to the stand-in acquisition module over loopback.
    /// </summary>
    public class ObdeliaScopeTests : IDisposable
    {
        /// <summary>
        /// Tests pair trace 1 with index 0 and trace 2 with index 1 of the AcquisitionModule
        /// arrays, as in the RMS and calibration tests.
        /// </summary>
        static readonly TraceId T1 = new TraceId(1), T2 = new TraceId(2);
        /// <summary>
        /// obdelia reports the device that Program.DeviceFor gives for "OBDELIA", and none reports
        /// null. Neither provider is in the broker until a test inserts it.
        /// </summary>
        readonly HostServices obdelia = new HostServices(Program.DeviceFor("OBDELIA")), none = new HostServices(null);
        readonly ScopeHardware hardware = new ScopeHardware();
        /// <summary>
        /// The event handler fills this list on whichever thread raises the update, while Next
        /// reads it on the test thread, so both sides lock it.
        /// </summary>
        readonly List<WaveformList> frames = new List<WaveformList>();
        /// <summary>
        /// This is an auto-reset event, so one Set releases a single wait. Several updates that
        /// arrive before a wait collapse into one signal, which is why Next reads the last frame
        /// rather than counting frames.
        /// </summary>
        readonly AutoResetEvent received = new AutoResetEvent(false);

        public ObdeliaScopeTests()
        {
            TestHost.Start();
            hardware.SwitchHardwareLayer(ScopeHardwareType.ScopeHardwareType_OBDELIA_M2, "OBDELIA");
            // The frame is added under the lock before Set is called, so a waiter that wakes
            // always finds it in the list.
            hardware.OnUpdateWaveformValues += (s, e) =>
            {
                lock (frames)
                {
                    frames.Add(e.Waveforms);
                }
                received.Set();
            };
        }

        public void Dispose()
        {
            // The check is needed because some tests stop recording themselves and others never
            // reach StartRecording.
            if (hardware.IsRecording())
            {
                hardware.StopRecording();
            }
            hardware.Close(ScopeInstanceType.ScopeInstanceType_Labscope, true);
            // Removing the providers here means the next test's Insert(0, ...) is not preceded by
            // a provider left over from this one.
            TestHost.Broker.Providers.Remove(obdelia);
            TestHost.Broker.Providers.Remove(none);
        }

        /// <summary>Opens with the OBDELIA device reported, sends a 10 ms lab scope setup (trace 1 on 2 V, trace 2 on 20 V) changed by adjust, records.</summary>
        void Record(Action<ScopeSettings> adjust = null)
        {
            // Sweeps and Scales are keyed by value: 0.01 is the 10 ms sweep, and 2.0 and 20.0 are
            // the full-scale volts of the two traces. adjust runs last, so it can override any of
            // these.
            Record(ScopeType.ScopeType_LabScope, settings =>
            {
                settings.Sweep = settings.Sweeps[0.01];
                settings.Traces[T1].Scale = settings.Traces[T1].Probe.Scales[2.0];
                settings.Traces[T2].Scale = settings.Traces[T2].Probe.Scales[20.0];
                settings.Traces[T2].Enabled.Value = true;
                adjust?.Invoke(settings);
            });
        }

        /// <summary>Opens with the OBDELIA device reported, sends a setup of the type with trace 1 on, changed by setup, records.</summary>
        void Record(ScopeType type, Action<ScopeSettings> setup)
        {
            // The provider goes ahead of any provider already in the list.
            TestHost.Broker.Providers.Insert(0, obdelia);
            Assert.Equal(OpenStatus.Open, hardware.Open(ScopeInstanceType.ScopeInstanceType_Labscope));
            ScopeSettings settings = hardware.CreateScopeSettings(type, PressureUnits.psi, VacuumUnits.inHg, TemperatureUnits.degF);
            settings.Traces[T1].Enabled.Value = true;
            setup(settings);
            // The settings go through the same change handler the business layer feeds. This
            // happens before StartRecording, so the recording starts with them.
            hardware.ScopeBusiness_OnScopeSettingsChangeEvent(this, new ScopeSettingsChangeEventArgs(false, settings, new ScopeSettings(settings)));
            hardware.StartRecording();
            // The pause gives the module a moment to start delivering before a test asks for its
            // first frame.
            Thread.Sleep(100);
        }

        Waveform Next(TraceId traceId)
        {
            // First throws if the frame has no waveform for the trace. Every call asks for its own
            // update, so two calls in a row read from different frames.
            return Next().First(w => w.TraceId.Value == traceId.Value);
        }

        WaveformList Next()
        {
            hardware.RequestUpdateWaveformValues();
            // The 5 s limit turns a silent waveform thread into a failure instead of a hang.
            Assert.True(received.WaitOne(5000), "no waveform update");
            lock (frames)
            {
                return frames.Last();
            }
        }

        [Fact]
        public void RecordingDeliversTheModulesSignalInTheProjectsRangesUntilStopped()
        {
            Record();
            // "1.00" is the firmware version the module reports once the hardware is open.
            Assert.Equal("1.00", hardware.FirmwareVersion);

            Waveform trace1 = Next(T1), trace2 = Next(T2);
            // Every trace in a frame carries exactly FrameSize points.
            Assert.Equal(hardware.FrameSize.Value, (uint)trace2.Points.Length);
            // Channel 1's 5 V sine is clipped over the 2 V range the project picked for its 2 V scale;
            // channel 2's 3 V sine passes whole through the 20 V range.
            Assert.Equal(2.2F, trace1.Points.Max());
            // The clip sits a tenth above the range in both directions: the 2 V range times 1.1
            // gives 2.2 and -2.2.
            Assert.Equal(-2.2F, trace1.Points.Min());
            // The lower bound of 95% of the amplitude allows for the samples missing the exact
            // crest of the sine.
            Assert.InRange(trace2.Points.Max(), AcquisitionModule.Amplitude[1] * 0.95F, AcquisitionModule.Amplitude[1]);
            Assert.InRange(trace2.Points.Min(), -AcquisitionModule.Amplitude[1], -AcquisitionModule.Amplitude[1] * 0.95F);
            Assert.True(hardware.IsRecording());

            hardware.StopRecording();
            Assert.False(hardware.IsRecording());
            // Reset drops any signal left over from earlier updates, so the wait below can only be
            // released by an answer that comes after the stop.
            received.Reset();
            hardware.RequestUpdateWaveformValues();
            Assert.False(received.WaitOne(500), "the waveform thread still answers after stop");

            hardware.Close(ScopeInstanceType.ScopeInstanceType_Labscope, false);
            Assert.False(hardware.IsOpen());
        }

        [Fact]
        public void AfterStopTheStoredFramesAreReadFromTheBufferPosition()
        {
            // The extra 300 ms of recording fills the buffer beyond a single frame.
            Record();
            Thread.Sleep(300);
            hardware.StopRecording();
            uint stored = hardware.BufferSize.Value, frame = hardware.FrameSize.Value;
            // The stored count must exceed two frames, so that a whole frame still fits after
            // position frame + 1, which needs 2 × frame + 1 points.
            Assert.True(stored > 2 * frame, "only " + stored + " points stored");

            hardware.BufferPosition = new BufferPosition(frame);
            float[] at = hardware.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Default).First(w => w.TraceId.Value == 2).Points;
            hardware.BufferPosition = new BufferPosition(frame + 1);
            float[] next = hardware.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Default).First(w => w.TraceId.Value == 2).Points;
            Assert.Equal(frame, (uint)at.Length);
            // Moving the position by one point shifts the window by one point, so next[i] must
            // equal at[i + 1] for every i except the last.
            Assert.Equal(at.Skip(1), next.Take(at.Length - 1));
            // Reading at a buffer position leaves the stored count unchanged.
            Assert.Equal(stored, hardware.BufferSize.Value);
        }

        [Fact]
        public void AnInvertedTraceTriggersOnTheOtherSlopeAtTheLevelAndDelay()
        {
            // The trigger is set to a falling slope on trace 2, but trace 2 is inverted. The check
            // below therefore looks for a rising crossing of 1.5 V in the points as delivered.
            Record(settings =>
            {
                settings.SelectedTriggers = settings.Triggers[T2];
                settings.SelectedTriggers.Level.Value = 1.5;
                settings.SelectedTriggers.Delay.Value = 0.002;
                settings.SelectedTriggers.Slope.Value = TriggerSlope.SlopeType.Down;
                settings.Traces[T2].Inverted.Value = true;
            });

            float[] points = Next(T2).Points;
            // The trigger point sits at delay ÷ sweep of the frame: 0.002 ÷ 0.01 = 0.2, so a frame
            // of 500 points would put it at index 100.
            int at = (int)Math.Round(0.002 / 0.01 * hardware.FrameSize.Value);
            // The latest frame has to say that the trigger was found; a free-running frame would
            // make the crossing check meaningless.
            Assert.True(frames.Last().DisplayTriggerFound);
            Assert.True(points[at - 1] < 1.5F && points[at] >= 1.5F, points[at - 1] + " -> " + points[at]);
        }

        [Fact]
        public void AGraphMeterSweepComesInPiecesThatTheShownListTakesIn()
        {
            // With a 10 s sweep the graphing meter delivers points a few at a time instead of as
            // whole frames.
            Record(ScopeType.ScopeType_GraphingMeter, settings => settings.Sweep = settings.Sweeps[10.0]);

            // Merged as the scope page does: a full (or first) list is shown, a part goes into it.
            // Reads come faster than the 17 ms between points, so some bring nothing new.
            WaveformList shown = null;
            int points = 0, empty = 0;
            // Reading stops once at least 20 points and at least one empty read have been seen, or
            // after 5000 reads.
            for (int i = 0; (i < 5000) && ((points < 20) || (empty == 0)); i++)
            {
                WaveformList next = Next();
                // Only trace 1 is enabled in this setup, so the total here is the number of new
                // trace 1 points.
                int length = next.Sum(w => w.Points.Length);
                points += length;
                empty += (length == 0) ? 1 : 0;
                if ((shown == null) || next.IsFullWaveform())
                {
                    shown = next;
                }
                else
                {
                    // The false argument is passed to WaveformsUpdate exactly as the scope page
                    // passes it when merging.
                    shown.WaveformsUpdate(next, false);
                }
            }
            // Trace 1 of the shown list must hold every point counted, with none lost or repeated
            // by the merging.
            Assert.Equal(points, shown[T1].Points.Length);
        }

        /// <summary>The next digital reading of the trace, after the module has stored some points.</summary>
        DigitalValue Digital(TraceId traceId)
        {
            DigitalValueList digital = null;
            AutoResetEvent read = new AutoResetEvent(false);
            UpdateDigitalValues handler = (s, e) =>
            {
                digital = e.DigitalValueList;
                read.Set();
            };
            // The pause lets the module store points before the reading is asked for.
            Thread.Sleep(300);
            // The handler is attached only around this one request and removed afterwards, so a
            // later call cannot pick up this reading.
            hardware.OnUpdateDigitalValues += handler;
            hardware.RequestUpdateDigitalValues();
            Assert.True(read.WaitOne(5000), "no digital update");
            hardware.OnUpdateDigitalValues -= handler;
            // The indexer picks the trace's reading out of the list delivered with the event.
            return digital[traceId];
        }

        [Fact]
        public void AnRmsProbeReadsTheRmsOfTheModulesSignal()
        {
            Record(ScopeType.ScopeType_DigitalMeter, settings =>
            {
                settings.Traces[T1].Probe = settings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS];
                settings.Traces[T1].Scale = settings.Traces[T1].Probe.Scales[20.0];
            });

            // Channel 1 is the module's offset sine: RMS = sqrt(offset^2 + amplitude^2 / 2).
            double rms = Math.Sqrt(Math.Pow(AcquisitionModule.Offset[0], 2) + Math.Pow(AcquisitionModule.Amplitude[0], 2) / 2);
            // A 3% tolerance either way is allowed around the computed RMS.
            Assert.InRange(Digital(T1).Value, rms * 0.97, rms * 1.03);
        }

        [Fact]
        public void TimingProbesReadTheSignalsFrequencyAndADutyCycleAtTheThresholdWhichTheManualThresholdShowsInVolts()
        {
            Record(ScopeType.ScopeType_GraphingMeter, settings =>
                settings.Traces[T1].Probe = settings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY]);
            // The frequency is the reciprocal of channel 1's period, compared to one decimal
            // place.
            Assert.Equal(1 / AcquisitionModule.Period[0], Digital(T1).Value, 1);
            hardware.StopRecording();

            // Rising through 1 V, channel 1's offset, the sine is high half its period; through 3.5 V a third.
            ScopeSettings duty = hardware.CreateScopeSettings(ScopeType.ScopeType_GraphingMeter, PressureUnits.psi, VacuumUnits.inHg, TemperatureUnits.degF);
            duty.Traces[T1].Probe = duty.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE];
            duty.Traces[T1].ThresholdSlope.Slope = ThresholdSlope.ThresholdSlopeType.Up;
            foreach (float level in new[] { 1F, 3.5F })
            {
                ScopeSettings previous = new ScopeSettings(duty);
                duty.Traces[T1].ThresholdValue1.Value = level;
                hardware.ScopeBusiness_OnScopeSettingsChangeEvent(this, new ScopeSettingsChangeEventArgs(false, duty, previous));
                hardware.StartRecording();
                // The precision of 0 compares whole numbers, so 100 / 3.0 ≈ 33.33 must read as 33.
                // For the 5 V sine on a 1 V offset, 3.5 V lies half an amplitude above the offset,
                // and a sine stays above half its peak for a third of its period.
                Assert.Equal((level == 1F) ? 50 : 100 / 3.0, Digital(T1).Value, 0);
                hardware.StopRecording();
            }

            // The manual threshold reads the volts of the trace meanwhile: the offset sine's range,
            // once the module has points. The first reading may hold only the few points sampled
            // since the start, so the second, a whole interval's, is the one checked.
            ManualThresholdEventArgs range = null;
            int readings = 0;
            AutoResetEvent shown = new AutoResetEvent(false);
            // Readings whose Min is NaN are not counted. The second counted reading is captured
            // and signalled.
            hardware.OnManualThresholdData += (s, e) =>
            {
                if (!float.IsNaN(e.Min.Value) && (++readings == 2))
                {
                    range = e;
                    shown.Set();
                }
            };
            hardware.StartManualThreshold(T1);
            Assert.True(shown.WaitOne(10000), "no manual threshold data");
            hardware.StopManualThreshold();
            // The expected range is offset ± amplitude, checked to whole volts.
            Assert.Equal(AcquisitionModule.Offset[0] - AcquisitionModule.Amplitude[0], range.Min.Value, 0);
            Assert.Equal(AcquisitionModule.Offset[0] + AcquisitionModule.Amplitude[0], range.Max.Value, 0);
        }

        [Fact]
        public void AutoFindOnADutyCycleTracePicksItsOnlyScale()
        {
            Record(ScopeType.ScopeType_GraphingMeter, settings =>
                settings.Traces[T1].Probe = settings.Probes[TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE]);
            float min, max;
            // The min and max outputs are not checked here. Only the chosen scale is checked.
            TraceScale scale = hardware.FindBestScale(T1, out min, out max);
            Assert.NotNull(scale);
            // The duty cycle scale has a full scale of 100, checked to three decimals.
            Assert.Equal(100, scale.FullScaleValue, 3);
        }

        [Fact]
        public void CalibratingAPressureProbeOnTrace2ReadsEachFineScaleOnTrace2()
        {
            // Channel 2 holds 30 mV: its 5 mV range clips that a tenth over, at 5.5 mV.
            float amplitude = AcquisitionModule.Amplitude[1], offset = AcquisitionModule.Offset[1];
            // The module's channel data is static and shared by every test. It is changed here for
            // this test only and restored in the finally block, even if an assertion fails.
            AcquisitionModule.Amplitude[1] = 0;
            AcquisitionModule.Offset[1] = 0.03F;
            try
            {
                // Recording with the pressure probe raises a ScopeMessageBox, and answering Yes
                // lets the calibration run on trace 2.
                TestHost.InDialog<ScopeMessageBox>(() => Record(settings =>
                    settings.Traces[T2].Probe = settings.Probes[TraceProbe.TraceProbeType.PROBE_PRESSURE_100]), box => box.DialogResult = DialogResult.Yes);
                // The first stored offset for probe input 2 must equal the clipped 5.5 mV, checked
                // to four decimals.
                Assert.Equal(0.0055, ScopeConfiguration.Instance.GetDAQM2ProbeOffsets(2, TraceProbe.TraceProbeType.PROBE_PRESSURE_100)[0], 4);
            }
            finally
            {
                AcquisitionModule.Amplitude[1] = amplitude;
                AcquisitionModule.Offset[1] = offset;
            }
        }

        [Fact]
        public void AnOhmsProbeReadsTheResistanceOnTheMetersInput()
        {
            Record(ScopeType.ScopeType_DigitalMeter, settings =>
            {
                settings.Traces[T1].Probe = settings.Probes[TraceProbe.TraceProbeType.PROBE_OHMS];
                settings.Traces[T1].Scale = settings.Traces[T1].Probe.Scales[40.0];
                // Trace 1 is marked as having its calibration cancelled before the setup is sent.
                settings.Traces[T1].CalibrationCancelled = true;
            });
            // The reading must match the module's resistor value to two decimals.
            Assert.Equal(AcquisitionModule.Resistor, Digital(T1).Value, 2);
        }

        [Fact]
        public void WithoutABluetoothDeviceOrPortFileThereIsNoHardware()
        {
            // With the provider that reports a null device in front, Open answers NoHardware and
            // leaves the hardware closed.
            TestHost.Broker.Providers.Insert(0, none);
            Assert.Equal(OpenStatus.NoHardware, hardware.Open(ScopeInstanceType.ScopeInstanceType_Labscope));
            Assert.False(hardware.IsOpen());
        }
    }
}
