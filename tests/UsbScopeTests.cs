using System;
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
    /// CyUSB stand-in device, whose channel 1 carries a 4 V, 20 ms sine.
    /// </summary>
    public class UsbScopeTests : IDisposable
    {
        static readonly TraceId T1 = new TraceId(1);
        readonly ScopeHardware hardware = new ScopeHardware();
        readonly List<WaveformList> frames = new List<WaveformList>();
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
        }

        public void Dispose()
        {
            if (hardware.IsRecording()) hardware.StopRecording();
            hardware.Close(ScopeInstanceType.ScopeInstanceType_Labscope, true);
        }

        /// <summary>Switches to the type, gives it the Lab scope settings the layer creates (trace 1, 20 V, 10 ms, 2 V falling, 10 % delay) and opens it.</summary>
        void Open(ScopeHardwareType type, Action<ScopeSettings> change = null)
        {
            hardware.SwitchHardwareLayer(type, type.ToString());
            settings = hardware.CreateScopeSettings(ScopeType.ScopeType_LabScope, PressureUnits.psi, VacuumUnits.inHg, TemperatureUnits.degF);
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
            Assert.InRange(points.Min(), -4.2f, -3.8f);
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
            Assert.InRange(points.Min(), -4.2f, -3.8f);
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
    }
}
