/*
 * Tests of the scope settings model and its helpers, most of them on LabScope settings that
 * ScopeSettingsVerus creates for LSPI hardware in psi, inHg and degF. They check how a settings
 * copy owns or shares its parts, the XML round trip through ConfigurationSettings, scale and sweep
 * list lookups, value formatting, the autoscaler, zoom steps and buffer arithmetic. The
 * configuration test sends ApplicationData to a temp folder through XDG_CONFIG_HOME and loads
 * fresh instances through NewConfiguration. The last test restarts an UpdateThread while one of
 * its updates is held.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Serialization;
using Dortatro.Scope.Business;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Common.Library.Exceptions;
using Dortatro.Scope.Common.Library.Interfaces;
using Xunit;
using P = Dortatro.Scope.Common.Library.TraceProbe.TraceProbeType;

namespace Dortatro.Scope.Tests
{
    /// <summary>Rules of the settings model and configuration that the jobs rest on.</summary>
    public class CommonLibraryTests
    {
        static ScopeSettings LabScope()
        {
            return new ScopeSettingsVerus().CreateScopeSettings(ScopeHardwareType.ScopeHardwareType_LSPI, ScopeType.ScopeType_LabScope, PressureUnits.psi, VacuumUnits.inHg, TemperatureUnits.degF);
        }

        [Fact]
        public void SettingsCopy_OwnsItsTracesAndTriggers_SharesSweepsAndProbes()
        {
            ScopeSettings s = LabScope();
            // Selecting trace 2's trigger makes the copy find its own counterpart, which is
            // checked to have source 2.
            s.Triggers.SelectedTrigger = s.Triggers[new TraceId(2)];
            s.ZoomFactor.Value = ZoomFactor.Zoom.x4;
            ScopeSettings c = new ScopeSettings(s);

            Assert.Same(s.Sweeps, c.Sweeps);
            Assert.Same(s.Sweep, c.Sweep);
            Assert.Same(s.Probes, c.Probes);
            // The copy's trace probe is the entry held in the shared probe list, and its scale is
            // that probe's 20 V entry.
            Assert.Same(c.Probes[P.PROBE_TEST_LEAD_VOLTS], c.Traces[0].Probe);
            Assert.Same(c.Traces[0].Probe.Scales[20.0], c.Traces[0].Scale);
            // Each trace of the copy is a new object, its links to its trigger point both ways
            // inside the copy, and the original's links are left alone.
            for (int i = 0; i < c.Traces.Count; i++)
            {
                Assert.NotSame(s.Traces[i], c.Traces[i]);
                Assert.Same(c.Traces[i], c.Triggers[i].AssociatedTrace);
                Assert.Same(c.Triggers[i], c.Traces[i].AssociatedTrigger);
                Assert.Same(s.Triggers[i], s.Traces[i].AssociatedTrigger);
            }
            Assert.Contains(c.Triggers.SelectedTrigger, c.Triggers);
            Assert.Equal(2, c.Triggers.SelectedTrigger.Source.Value);

            // Each change on the copy is then checked on the original; the original trigger level
            // must still be 2.0 to 6 decimals.
            c.Traces[1].Enabled.Value = true;
            c.Traces[0].Position.Value = 7;
            c.Triggers[0].Level.Value = 3;
            c.ZoomFactor.Value = ZoomFactor.Zoom.x1;
            c.Ignition.NumberOfCylinders = 8;
            Assert.False(s.Traces[1].Enabled.Value);
            Assert.NotEqual(7, s.Traces[0].Position.Value);
            Assert.Equal(2.0, s.Triggers[0].Level.Value, 6);
            Assert.Equal(ZoomFactor.Zoom.x4, s.ZoomFactor.Value);
            // 8u is used because NumberOfCylinders is compared as an unsigned value.
            Assert.NotEqual(8u, s.Ignition.NumberOfCylinders);
            Assert.NotSame(s.Cursors[0], c.Cursors[0]);
        }

        [Fact]
        public void SettingsXml_RoundTripsThroughConfigurationSettings()
        {
            ScopeSettings s = LabScope();
            s.PressureUnits = PressureUnits.kPa;
            s.Sweep = s.Sweeps[0.5];
            Trace t2 = s.Traces[1];
            t2.Enabled.Value = true;
            t2.Probe = s.Probes[P.PROBE_LOW_AMPS_40];
            t2.Scale = t2.Probe.Scales[40.0];
            t2.Probe.SelectedScale = t2.Scale;
            t2.Position.Value = 12.5;
            s.Triggers.SelectedTrigger = s.Triggers[new TraceId(2)];

            // The settings are wrapped in ConfigurationSettings, so they go through the same XML
            // root that a saved configuration uses.
            XmlSerializer xs = new XmlSerializer(typeof(ConfigurationSettings));
            MemoryStream ms = new MemoryStream();
            xs.Serialize(ms, new ConfigurationSettings { ScopeSettings = s });
            // The stream is rewound, or Deserialize would start reading at its end.
            ms.Position = 0;
            ScopeSettings r = ((ConfigurationSettings)xs.Deserialize(ms)).ScopeSettings;

            Assert.Equal(ScopeType.ScopeType_LabScope, r.ScopeType);
            Assert.Equal(ScopeHardwareType.ScopeHardwareType_LSPI, r.ScopeHardwareType);
            Assert.Equal(PressureUnits.kPa, r.PressureUnits);
            Assert.Equal(s.Sweeps.Count, r.Sweeps.Count);
            // Same, not only equal: the deserialized sweep is the entry in the deserialized list.
            Assert.Same(r.Sweeps[0.5], r.Sweep);
            Assert.Equal(4, r.Traces.Count);
            Assert.True(r.Traces[1].Enabled.Value);
            Assert.Equal(P.PROBE_LOW_AMPS_40, r.Traces[1].Probe.Type);
            Assert.Equal("40 A", r.Traces[1].Scale.Name);
            Assert.Equal(12.5, r.Traces[1].Position.Value);
            TraceProbe amps = r.Probes[P.PROBE_LOW_AMPS_40];
            // The probe's selected scale comes back as the very entry of its own scale list, not
            // as a separate object.
            Assert.Same(amps.Scales[40.0], amps.SelectedScale);
            Assert.True(amps.IsSupported);
            // The test expects the volts lead's 500 V scale to come back flagged as not supported.
            Assert.False(r.Probes[P.PROBE_TEST_LEAD_VOLTS].Scales[500.0].IsSupported);
            Assert.Equal(s.Triggers.Count, r.Triggers.Count);
            // SelectedTriggers is the property read here; the selection made on trace 2's trigger
            // survives.
            Assert.Equal(2, r.SelectedTriggers.Source.Value);
            Assert.NotNull(r.ZoomFactor);
        }

        [Fact]
        public void ProbeScales_AscendingByValueNotPosition_AndKeepSelectionOnUnitChange()
        {
            ScopeSettings s = LabScope();
            TraceScaleList volts = s.Probes[P.PROBE_TEST_LEAD_VOLTS].Scales;
            // Scales rise strictly by value, and each Code equals its index in the list.
            for (int i = 1; i < volts.Count; i++)
            {
                Assert.True(volts[i - 1].FullScaleValue < volts[i].FullScaleValue);
                Assert.Equal(i, volts[i].Code);
            }
            // An int argument selects the by-index indexer, so volts[2] is the third scale (5 V);
            // a double argument such as 20.0 looks a scale up by full-scale value.
            Assert.Equal(5.0, volts[2].FullScaleValue);
            Assert.Equal(20.0, volts[20.0].FullScaleValue);
            Assert.Same(volts[20.0], volts["20 V"]);
            // A value that is not in the list gives null.
            Assert.Null(volts[3.0]);

            TraceProbe p = s.Probes[P.PROBE_PRESSURE_100];
            int selected = p.Scales.IndexOf(p.SelectedScale);
            // Clearing the flag first shows that SetPressureUnits keeps each scale's support flag.
            p.Scales[0].IsSupported = false;
            p.SetPressureUnits(PressureUnits.kPa);
            Assert.Equal(TraceScale.Units.kPa, p.SelectedScale.Unit);
            Assert.Equal(selected, p.Scales.IndexOf(p.SelectedScale));
            // A 50 psi scale becomes 50 × 6.894757 ≈ 344.738 kPa, checked to 3 decimals.
            Assert.Equal(50 * 6.894757, p.SelectedScale.FullScaleValue, 3);
            Assert.False(p.Scales[0].IsSupported);
        }

        [Fact]
        public void ScaleReading_ShownInTheDisplayPrefixAtTheHardwarePrecision()
        {
            // The hardware counts decimals of the base unit (ignition: of kV).
            Assert.Equal("0.0503", new TraceScale(1000, TraceScale.Units.Hz, 1, 0).FormatValue(50.25, 1));
            // 12345 Ω to -1 decimal is 12350 Ω, shown as 12.35 kΩ; the Hz case is 50.25 Hz shown
            // as 0.0503 kHz.
            Assert.Equal("12.35", new TraceScale(40000, TraceScale.Units.Ohms, 1, 0).FormatValue(12345, -1));
            // Expected result: with 2 decimals of kV, 9123 is shown as 9.12.
            Assert.Equal("9.12", new TraceScale(20000, TraceScale.Units.kV, 1, 0).FormatValue(9123, 2));
        }

        [Fact]
        public void AutoScaler_StepsOneSupportedScaleWithHysteresisGoingDown()
        {
            Trace t = LabScope().Traces[0];
            AutoScaler a = new AutoScaler();
            TraceScale sc = null;
            // Starting from the default 20 V scale, the first call is expected to move up one
            // scale to 50 V.
            Assert.True(a.DetermineTraceScale(t, 0, -30, 5, ref sc));
            Assert.Equal(50.0, sc.FullScaleValue);
            t.Scale = sc;
            // With 9.5 on the 50 V scale, the expected step is back down to 20 V.
            Assert.True(a.DetermineTraceScale(t, 0, 0, 9.5, ref sc));
            Assert.Equal(20.0, sc.FullScaleValue);
            t.Scale = sc;
            // Repeating the same reading on 20 V gives false, because no further change is due.
            Assert.False(a.DetermineTraceScale(t, 0, 0, 9.5, ref sc));
            t.Scale = t.Probe.Scales[400.0];
            // From the 400 V scale, a reading of 900 gives false, and sc is expected to still hold
            // the 20 V scale left by the earlier calls.
            Assert.False(a.DetermineTraceScale(t, 0, 0, 900, ref sc));
            Assert.Equal(20.0, sc.FullScaleValue);
        }

        [Fact]
        public void SweepList_OrderDefaultAndLookupBySeconds()
        {
            ScopeSettings s = new ScopeSettingsVerus().CreateScopeSettings(ScopeHardwareType.ScopeHardwareType_LSPI, ScopeType.ScopeType_IgnitionScope, PressureUnits.psi, VacuumUnits.inHg, TemperatureUnits.degF);
            SweepList l = s.Sweeps;
            // For an ignition scope the default sweep is 0.01 s, and the settings start on that
            // very entry.
            Assert.Equal(0.01, l.DefaultSweep.Seconds);
            Assert.Same(l.DefaultSweep, s.Sweep);
            // The ascending check stops at the first entry that is not a time sweep, because other
            // sweep types come after the time sweeps.
            for (int i = 1; i < l.Count && l[i].Type == Sweep.SweepType.Time; i++)
            {
                Assert.True(l[i - 1].Seconds < l[i].Seconds);
            }
            Assert.Equal(Sweep.SweepType.Time, l[0.01].Type);
            // A lookup within a relative 1e-9 of a listed value still finds that entry.
            Assert.Same(l[0.01], l[0.01 * (1 + 1e-9)]);
            Assert.Same(l[0.01], l[l[0.01].Name]);
            // Non-time sweeps are found by name, since they have no seconds to match.
            Assert.Equal(Sweep.SweepType.Ignition_Parade_10ms, l[new Sweep(Sweep.SweepType.Ignition_Parade_10ms).Name].Type);
            Assert.Null(l[0.003]);

            // Setting a sweep that is not in the list throws SweepInvalidException, while a listed
            // value such as 0.5 is swapped for the list's own entry.
            Assert.Throws<SweepInvalidException>(() => s.Sweep = new Sweep(0.003));
            s.Sweep = new Sweep(0.5);
            Assert.Same(l[0.5], s.Sweep);
        }

        [Fact]
        public void ZoomFactor_StepsAndStopsAtTheWholeBuffer()
        {
            // The worked numbers use a 1000-point frame in a 10000-point buffer.
            BufferPosition frame = new BufferPosition(1000), buffer = new BufferPosition(10000);
            ZoomFactor z = new ZoomFactor();
            z.ZoomOut(frame, buffer);
            Assert.Equal(ZoomFactor.Zoom.x2, z.Value);
            z.ZoomOut(frame, buffer);
            z.ZoomOut(frame, buffer);
            Assert.Equal(ZoomFactor.Zoom.x8, z.Value);
            // x8 gives 8 × 1000 = 8000 points, which still fits the buffer.
            Assert.Equal(8000u, z.ZoomFrameSize(frame, buffer).Value);
            // The next step, x16, would need 16000 points, so the factor goes to Out, the whole
            // buffer; Percent is then 1000 / 10000 = 10.
            z.ZoomOut(frame, buffer);
            Assert.Equal(ZoomFactor.Zoom.Out, z.Value);
            Assert.Equal(10.0, z.Percent(frame, buffer), 6);
            Assert.Equal(10000u, z.ZoomFrameSize(frame, buffer).Value);
            // Zooming in from Out returns to x8, not to x16.
            z.ZoomIn(frame, buffer);
            Assert.Equal(ZoomFactor.Zoom.x8, z.Value);

            ZoomFactor none = new ZoomFactor();
            // When the frame already fills the buffer, zooming out stays at x1.
            none.ZoomOut(frame, frame);
            Assert.Equal(ZoomFactor.Zoom.x1, none.Value);
        }

        [Fact]
        public void BufferCalculations_CountWindowsAcrossWrapAndClampPosition()
        {
            uint size, pos;
            // Window ids 10 to 19 inclusive give size 10, and id 14 is at position 14 - 10 = 4.
            BufferCalcuations.CalculateBufPosAndSizeFromAdcStopWids(10, 19, 14, out size, out pos);
            Assert.Equal(10u, size);
            Assert.Equal(4u, pos);
            // An id past the stop is clamped to the last position, 9.
            BufferCalcuations.CalculateBufPosAndSizeFromAdcStopWids(10, 19, 25, out size, out pos);
            Assert.Equal(9u, pos);
            // Across the wrap the ids are 0xFFFFFFFE, 0xFFFFFFFF, 0 and 1, so the size is 4 and id
            // 0 is at position 2.
            BufferCalcuations.CalculateBufPosAndSizeFromAdcStopWids(0xFFFFFFFE, 1, 0, out size, out pos);
            Assert.Equal(4u, size);
            Assert.Equal(2u, pos);
        }

        [Fact]
        public void Configuration_LoadsUserCopyRecoversItAndAnswersSaveDirectory()
        {
            // The old value is kept so the finally block can put it back for other tests.
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string tmp = Path.Combine(Path.GetTempPath(), "cfgtest" + Guid.NewGuid().ToString("N"));
            string user = Path.Combine(tmp, "Diagnostics", "DaqDisplay", "Scope.config");
            string docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", tmp);
            try
            {
                // This first checks that the runtime takes ApplicationData from XDG_CONFIG_HOME,
                // so the user copy lands under tmp.
                Assert.Equal(tmp, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                IScopeConfiguration c = NewConfiguration();
                Assert.True(File.Exists(user));
                Assert.Equal(Path.Combine(docs, "ShopStream\\Scope Multimeter Data Folder"), c.GetSaveDirectory());
                Assert.Equal(Path.Combine(docs, "ShopStream\\CTM Data Folder"), c.GetSaveDirectory(ScopeInstanceType.ScopeInstanceType_ComponentTestScope));

                // The saved path uses the @My Documents@ token, which the next load is expected to
                // turn into the Personal folder.
                c.SetSaveDirectory(ScopeInstanceType.ScopeInstanceType_Labscope, "@My Documents@\\Scans");
                c = NewConfiguration();
                Assert.Equal(docs + "\\Scans", c.GetSaveDirectory());
                // Changing the Labscope folder leaves the component-test folder at its default.
                Assert.Equal(Path.Combine(docs, "ShopStream\\CTM Data Folder"), c.GetSaveDirectory(ScopeInstanceType.ScopeInstanceType_ComponentTestScope));

                // Damaged XML is expected to be recovered, so the next load falls back to the
                // default folder.
                File.WriteAllText(user, "<Scope><damaged");
                c = NewConfiguration();
                Assert.Equal(Path.Combine(docs, "ShopStream\\Scope Multimeter Data Folder"), c.GetSaveDirectory());
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
                Directory.Delete(tmp, true);
            }
        }

        /// <summary>
        /// A fresh instance (the singleton may be loaded already). Its finalizer, which saves again,
        /// is suppressed before the constructor runs, so a failing load cannot crash the runner later.
        /// </summary>
        static IScopeConfiguration NewConfiguration()
        {
            // The object is made without running its constructor, so its finalizer can be
            // suppressed before any load can fail.
            object c = FormatterServices.GetUninitializedObject(typeof(ScopeConfiguration));
            GC.SuppressFinalize(c);
            // The private parameterless constructor is then run on that same object through
            // ConstructorInfo.Invoke.
            typeof(ScopeConfiguration).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null).Invoke(c, null);
            return (IScopeConfiguration)c;
        }

        /// <summary>An update thread whose Update records its thread and holds until Leave is set or one second passes.</summary>
        class HeldUpdateThread : UpdateThread
        {
            public readonly ManualResetEvent Entered = new ManualResetEvent(false), Leave = new ManualResetEvent(false);
            public Thread Worker;

            protected override void Update()
            {
                // Only the first thread to enter is recorded, so an update by the restarted thread
                // does not replace it.
                Worker = Worker ?? Thread.CurrentThread;
                Entered.Set();
                // The bounded wait keeps a thread from hanging forever if the test never sets
                // Leave.
                Leave.WaitOne(1000);
            }
        }

        [Fact]
        public void UpdateThread_RestartedDuringAnUpdate_LeavesOnlyTheNewThreadRunning()
        {
            // Stop and Start both happen while the first thread is still held in Update; after
            // Leave is set, the first thread is expected to end within 2 s, and finally stops the
            // new one.
            HeldUpdateThread u = new HeldUpdateThread();
            u.Start();
            Assert.True(u.Entered.WaitOne(2000));
            u.Stop();
            u.Start();
            u.Leave.Set();
            try { Assert.True(u.Worker.Join(2000)); }
            finally { u.Stop(); }
        }
    }
}
