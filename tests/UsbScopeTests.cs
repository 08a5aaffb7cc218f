using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Hardware;
using Dortatro.Scope.Hardware.Dortatro;
using Dortatro.Scope.Hardware.Interface;
using Xunit;

namespace Dortatro.Scope.Tests
{
    /// <summary>
    /// The USB scope layer (ScopeHardwareDortatro over LabScopeApi, EzScopeApi and CyUsbLayer) on the
    /// CyUSB stand-in device, whose channel 1 carries a 4 V, 19.9 ms sine on 1.5 V DC (ignition sweeps: the
    /// negative kV spikes of a 6-cylinder engine at 800 RPM) and whose ohms input holds 6.8 Ω.
    /// </summary>
    public class UsbScopeTests : IDisposable
    {
        static readonly TraceId T1 = new TraceId(1);
        readonly ScopeHardware hardware = new ScopeHardware();
        readonly List<WaveformList> frames = new List<WaveformList>();
        readonly BlockingCollection<DigitalValueList> digital = new BlockingCollection<DigitalValueList>();
        ScopeSettings settings;

        public UsbScopeTests()
        {
            // xunit may run a shadow copy of the plug-in; the firmware image must sit beside it.
            string image = Path.Combine(Path.GetDirectoryName(typeof(LabScopeApi).Assembly.Location), "modis.tek");
            if (!File.Exists(image)) File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "modis.tek"), image);
            TestHost.Start();
            hardware.OnUpdateWaveformValues += (s, e) =>
            {
                if (e.Waveforms != null && e.Waveforms.Count > 0) lock (frames) { frames.Add(e.Waveforms); Monitor.PulseAll(frames); }
            };
            hardware.OnUpdateDigitalValues += (s, e) => digital.Add(e.DigitalValueList);
        }

        public void Dispose()
        {
            if (hardware.IsRecording()) hardware.StopRecording();
            hardware.Close(ScopeInstanceType.ScopeInstanceType_Labscope, true);
        }

        /// <summary>Switches to the type, gives it the settings the layer creates (Lab scope: trace 1, 20 V, 10 ms, 2 V falling, 10 % delay) and opens it.</summary>
        void Open(ScopeHardwareType type, Action<ScopeSettings> change = null, ScopeType scope = ScopeType.ScopeType_LabScope)
        {
            hardware.SwitchHardwareLayer(type, type.ToString());
            settings = hardware.CreateScopeSettings(scope, PressureUnits.psi, VacuumUnits.inHg, TemperatureUnits.degF);
            change?.Invoke(settings);
            hardware.ScopeBusiness_OnScopeSettingsChangeEvent(this, new ScopeSettingsChangeEventArgs(false, settings, settings));
            Assert.Equal(OpenStatus.Open, hardware.Open(ScopeInstanceType.ScopeInstanceType_Labscope));
        }

        /// <summary>Asks for a waveform update and returns trace 1 of the next frame, or null after the wait.</summary>
        float[] NextTrace1(int wait = 5000)
        {
            lock (frames)
            {
                frames.Clear();
                hardware.RequestUpdateWaveformValues();
                return Monitor.Wait(frames, wait) ? frames[0].First(w => w.TraceId.Value == 1).Points : null;
            }
        }

        /// <summary>Asks for a digital update and returns trace 1's reading.</summary>
        float NextReading1()
        {
            while (digital.TryTake(out _)) { }
            hardware.RequestUpdateDigitalValues();
            Assert.True(digital.TryTake(out DigitalValueList values, 5000));
            return values[T1].Value;
        }

        /// <summary>Trace 1 with the probe and scale, lead calibration declined.</summary>
        static Action<ScopeSettings> Probe(TraceProbe.TraceProbeType type, double scale, float threshold = 2.8f) => s =>
        {
            Trace trace = s.Traces[T1];
            trace.Probe = s.Probes[type];
            trace.Scale = trace.Probe.Scales[scale];
            trace.ThresholdValue1.Value = threshold;
            trace.CalibrationCancelled = true;
        };

        [Theory]
        [InlineData(ScopeHardwareType.ScopeHardwareType_LSPI)]
        [InlineData(ScopeHardwareType.ScopeHardwareType_M4)]
        public void OhmsMeterReadsTheResistanceOnTheInput(ScopeHardwareType type)
        {
            // LSPI: the multimeter chip's 400 Ω range; M4: channel 4 on the DSP's 50 Ω range.
            Open(type, Probe(TraceProbe.TraceProbeType.PROBE_OHMS, type == ScopeHardwareType.ScopeHardwareType_LSPI ? 400.0 : 40.0), ScopeType.ScopeType_DigitalMeter);
            hardware.StartRecording();

            Assert.InRange(NextReading1(), 6.75f, 6.85f);
        }

        [Fact]
        public void FrequencyGraphMeterReadsTheSignalFrequency()
        {
            Open(ScopeHardwareType.ScopeHardwareType_LSPI, Probe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY, 1000.0), ScopeType.ScopeType_GraphingMeter);
            hardware.StartRecording();

            Assert.InRange(NextReading1(), 50.2f, 50.3f);
            Assert.InRange(NextTrace1().Average(), 50.2f, 50.3f);
        }

        [Fact]
        public void DutyCycleFollowsTheThreshold()
        {
            Open(ScopeHardwareType.ScopeHardwareType_LSPI, Probe(TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE, 100.0), ScopeType.ScopeType_GraphingMeter);
            hardware.StartRecording();
            Assert.InRange(NextReading1(), 60f, 60.6f);

            // Falling slope: the share of the period below the threshold grows as it rises.
            ScopeSettings next = new ScopeSettings(settings);
            next.Traces[T1].ThresholdValue1.Value = 3.8f;
            hardware.ScopeBusiness_OnScopeSettingsChangeEvent(this, new ScopeSettingsChangeEventArgs(false, next, settings));

            Assert.InRange(NextReading1(), 69f, 69.6f);
        }

        [Theory]
        [InlineData(ScopeHardwareType.ScopeHardwareType_LSPI)]
        [InlineData(ScopeHardwareType.ScopeHardwareType_M4)]
        public void RecordingDeliversTheDeviceSignalScaledAndTriggered(ScopeHardwareType type)
        {
            Open(type);
            hardware.StartRecording();
            float[] points = NextTrace1();

            Assert.NotNull(points);
            Assert.Equal(500, points.Length);
            Assert.InRange(points.Min(), -2.7f, -2.3f);
            // 10 % of 500 points before the trigger: the level is crossed falling at point 50.
            Assert.True(points[49] > 2f && points[50] <= 2f, points[49] + " " + points[50]);

            hardware.StopRecording();
            hardware.Close(ScopeInstanceType.ScopeInstanceType_Labscope, true);
            Assert.False(hardware.IsRecording());
            Assert.Null(NextTrace1(500));
            Assert.False(new EzScopeApi().GetStatus().labScopePower);
        }

        [Fact]
        public void ScaleChangeWhileRecordingRestartsOnTheNewRange()
        {
            Open(ScopeHardwareType.ScopeHardwareType_LSPI);
            hardware.StartRecording();
            Assert.NotNull(NextTrace1());

            ScopeSettings next = new ScopeSettings(settings);
            next.Traces[T1].Scale = new TraceScale(5, TraceScale.Units.V, 1, 0);
            hardware.ScopeBusiness_OnScopeSettingsChangeEvent(this, new ScopeSettingsChangeEventArgs(false, next, settings));
            float[] points = NextTrace1();

            // Same volts on the 5 V range, now in steps of 5 V / 1800 counts.
            Assert.InRange(points.Min(), -2.7f, -2.3f);
            float[] levels = points.Distinct().OrderBy(p => p).ToArray();
            Assert.InRange(levels.Zip(levels.Skip(1), (a, b) => b - a).Min(), 0.002f, 0.004f);
        }

        [Fact]
        public void StopEndsACaptureWaitingForANormalTriggerThatNeverComes()
        {
            Open(ScopeHardwareType.ScopeHardwareType_LSPI, s =>
            {
                s.Triggers.SelectedTrigger.Mode.Value = TriggerMode.TriggerModeType.Normal;
                s.Triggers.SelectedTrigger.Level.Value = 15;
            });
            hardware.StartRecording();
            Assert.Null(NextTrace1(1000));

            Assert.True(Task.Run(() => hardware.StopRecording()).Wait(5000));
        }

        [Fact]
        public void IgnitionParadeDeliversOneFiringPerCylinderWithKvAndRpm()
        {
            var kv = new BlockingCollection<IgnitionDigitalValueList>();
            var rpm = new BlockingCollection<RpmValueList>();
            hardware.OnUpdateIgnitionDigitalValues += (s, e) => kv.Add(e.IgnitionDigitalValueList);
            hardware.OnUpdateRpmValues += (s, e) => rpm.Add(e.RpmValueList);
            Open(ScopeHardwareType.ScopeHardwareType_LSPI, s => s.Sweep = new Sweep(Sweep.SweepType.Ignition_Parade_5ms), ScopeType.ScopeType_IgnitionScope);
            hardware.StartRecording();
            float[] points = NextTrace1();

            // 6 cylinders x 500 points, each window with its firing spike (about -9 to -12 kV, 1 V per kV) at 10 %.
            Assert.Equal(3000, points.Length);
            for (int c = 0; c < 6; c++) Assert.InRange(Array.IndexOf(points, points.Skip(500 * c).Take(500).Min()) - 500 * c, 50, 51);
            hardware.RequestUpdateDigitalValues();
            hardware.RequestUpdateRpmValues();
            Assert.True(kv.TryTake(out IgnitionDigitalValueList values, 5000));
            Assert.True(rpm.TryTake(out RpmValueList rpms, 5000));

            // Traces 1 and 2 for each cylinder; trace 1 has the negative kV, min nearer zero than max, burn times in ms.
            Assert.Equal(12, values.Count);
            IgnitionDigitalValue first = values[0];
            Assert.Equal(1, first.TraceId.Value);
            Assert.InRange(first.FiringValue, -10f, -8f);
            Assert.True(first.FiringMax <= first.FiringValue && first.FiringValue <= first.FiringMin);
            Assert.InRange(first.SparkValue, -1.6f, -1.4f);
            Assert.InRange(first.BurnTimeValue, 1.19f, 1.21f);
            // The DSP counts the number 1 plug pickup; conventional ignition with a plug trigger takes it as is.
            Assert.Equal(800, rpms[0].Value);
        }
    }
}
