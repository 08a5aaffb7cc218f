/*
 * Xunit tests that drive ScopeBusiness in one of two ways: through a real ScopeController, or
 * joined to a RealProxy fake of IScopeHardware. The fake records the name of each call made to it
 * and answers from a table of delegates, so tests count hardware calls and use SpinWait to wait
 * for the business's background threads. The raised field is shared state: only the handler that
 * Labscope attaches increments it, and Changed compares it before and after a change. Dispose
 * closes the controller only when Labscope built one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Dortatro.Scope.Business;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Common.Library.Exceptions;
using Dortatro.Scope.Data;
using Dortatro.Scope.Hardware.Interface;
using Dortatro.Scope.Module.Presentation;
using DortaTro.Interfaces.PeripheralManager;
using Xunit;
using Probe = Dortatro.Scope.Common.Library.TraceProbe.TraceProbeType;

namespace Dortatro.Scope.Tests
{
    /// <summary>
    /// Xunit makes a new instance for each test and calls Dispose after it, so raised and
    /// controller start fresh for each test.
    /// </summary>
    public class BusinessTests : IDisposable
    {
        /// <summary>An interface answered from a table of member name to answer; other calls give defaults and are counted.</summary>
        public class Fake<T> : RealProxy
        {
            /// <summary>
            /// Keys are method names as the proxy reports them, so property accessors are "get_X"
            /// and "set_X", and overloads of one name share a single entry.
            /// </summary>
            public readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();
            /// <summary>
            /// Guarded by lock in both Invoke and Count, because the business's update and playback
            /// threads call the hardware while the test thread reads the list.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            /// <summary>
            /// RealProxy needs T to be an interface or a MarshalByRefObject, and every test here
            /// uses an interface.
            /// </summary>
            public Fake() : base(typeof(T)) { }

            public T Object => (T)GetTransparentProxy();

            /// <summary>
            /// Counts exact name matches, so Count("StartRecording") includes calls from every
            /// thread since the fake was made.
            /// </summary>
            public int Count(string name) { lock (Calls) return Calls.FindAll(c => c == name).Count; }

            /// <summary>
            /// The call's name is recorded before its answer runs, so a call is counted even if its
            /// answer delegate throws.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                lock (Calls) Calls.Add(call.MethodName);
                // With no answer given, a value-type return gets its default, such as 0, false,
                // the first enum member or a zeroed struct, and a reference type gets null.
                object result = Answers.TryGetValue(call.MethodName, out var answer) ? answer(call.Args)
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                // A void method discards whatever its answer returned, so the set_BufferPosition
                // answer may return the assigned value harmlessly.
                result = type == typeof(void) ? null : result;
                // No out arguments are passed back, so out and ref parameters of the faked
                // interface keep their defaults.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        static readonly TraceId T1 = new TraceId(1);
        /// <summary>
        /// Only the handler attached in Labscope increments this, so it stays 0 in tests built with
        /// JoinedToFakeHardware.
        /// </summary>
        int raised;
        /// <summary>
        /// Set only by Labscope, so Dispose has nothing to close after the fake-hardware tests.
        /// </summary>
        ScopeController controller;

        public void Dispose()
        {
            controller?.Close();
        }

        /// <summary>A Labscope controller as ScopeModuleControl builds it, with a 10 V / 5 ms volts preset loaded as PresetControl loads one.</summary>
        ScopeBusiness Labscope()
        {
            TestHost.Start();
            controller = new ScopeController(true, ScopeInstanceType.ScopeInstanceType_Labscope, null);
            controller.Initialize();
            // The tests depend on the controller's viewer being a ScopeBusiness, and the cast
            // throws if it is not.
            ScopeBusiness business = (ScopeBusiness)controller.ScopeBusinessViewer;
            // The handler is attached before LoadSettings, so the preset's own change already
            // counts, which the first test checks with raised > 0.
            business.OnScopeSettingsChangeEvent += (s, e) => raised++;
            // The array holds, in order, the type, the probe, a 10 V full-scale TraceScale and a
            // 0.005 s (5 ms) Sweep.
            business.LoadSettings(new object[] { ScopeType.ScopeType_LabScope, Probe.PROBE_TEST_LEAD_VOLTS, new TraceScale(10, TraceScale.Units.V, 1, 0), new Sweep(0.005) });
            return business;
        }

        /// <summary>A stand-in hardware with a 400-point buffer, joined to a business and a ScopeData as ScopeController joins them.</summary>
        static ScopeBusiness JoinedToFakeHardware(Fake<IScopeHardware> hardware)
        {
            TestHost.Start();
            // One local is captured by both the getter and the setter answers, so the business
            // reads back the last position it set, as the playback test needs.
            BufferPosition position = new BufferPosition(0);
            hardware.Answers["Open"] = a => OpenStatus.Open;
            hardware.Answers["get_ScopeHardwareType"] = a => ScopeHardwareType.ScopeHardwareType_M4;
            // A 400-point buffer with 100-point frames gives four frame starts, 0, 100, 200 and
            // 300, before the position wraps.
            hardware.Answers["get_BufferSize"] = a => new BufferPosition(400);
            hardware.Answers["get_FrameSize"] = a => new BufferPosition(100);
            hardware.Answers["get_BufferPosition"] = a => position;
            hardware.Answers["set_BufferPosition"] = a => position = (BufferPosition)a[0];
            // Settings are built as the hardware layer builds them with no scope attached (ScopeHardware is internal).
            IScopeHardware builder = (IScopeHardware)Activator.CreateInstance(typeof(ScopeBusiness).Assembly.GetType("Dortatro.Scope.Hardware.ScopeHardware"));
            // The proxy passes arguments in declaration order, so a[0] to a[3] are cast to the
            // four parameter types of CreateScopeSettings.
            hardware.Answers["CreateScopeSettings"] = a => builder.CreateScopeSettings((ScopeType)a[0], (PressureUnits)a[1], (VacuumUnits)a[2], (TemperatureUnits)a[3]);
            // Every call returns a fresh list holding one three-point waveform for trace 1, which
            // the save-and-open test expects back after reopening the file.
            hardware.Answers["GetWaveforms"] = a => new WaveformList { new Waveform { TraceId = T1, Points = new float[] { 1, 2, 3 },
                NumberPointsPerSweep = new BufferPosition(3), IndexOfPartialWaveform = new BufferPosition(0) } };
            ScopeBusiness business = new ScopeBusiness();
            business.ScopeInstanceType = ScopeInstanceType.ScopeInstanceType_Labscope;
            ScopeData data = new ScopeData();
            business.ScopeHardware = hardware.Object;
            business.ScopeData = data;
            data.ScopeDataPlayback = hardware.Object;
            // The data and the business itself are both subscribed to the settings-change event,
            // the data first.
            business.OnScopeSettingsChangeEvent += data.ScopeBusiness_OnScopeSettingsChangeEvent;
            business.OnScopeSettingsChangeEvent += business.ScopeBusiness_OnScopeSettingsChangeEvent;
            business.Initialize();
            // Only the type is given, so probe, scale and sweep stay as the created settings set
            // them.
            business.LoadSettings(new object[] { ScopeType.ScopeType_LabScope });
            return business;
        }

        /// <summary>Runs a change and checks that it committed new settings and told the listeners.</summary>
        ScopeSettings Changed(ScopeBusiness business, Action change)
        {
            // This can only pass for a business whose event feeds raised, which means one built by
            // Labscope.
            int before = raised;
            ScopeSettings old = business.ScopeSettings;
            change();
            // NotSame requires a new settings object to be committed; changing the old one in
            // place would fail here.
            Assert.NotSame(old, business.ScopeSettings);
            Assert.True(raised > before);
            return business.ScopeSettings;
        }

        /// <summary>
        /// Scales[5.0] and Sweeps[0.001] look entries up by full-scale value and by seconds, so
        /// each step picks an entry that already exists in the lists.
        /// </summary>
        [Fact]
        public void PresetAndEachSettingChangeReachScopeSettingsAndListeners()
        {
            ScopeBusiness business = Labscope();
            ScopeSettings settings = business.ScopeSettings;
            Assert.True(raised > 0);
            Assert.Equal(ScopeType.ScopeType_LabScope, settings.ScopeType);
            Assert.Equal(10, settings.Traces[T1].Scale.FullScaleValue);
            Assert.Equal(0.005, settings.Sweep.Seconds);

            Assert.Equal(5, Changed(business, () => business.SetTraceScale(T1, settings.Traces[T1].Probe.Scales[5.0])).Traces[T1].Scale.FullScaleValue);
            Assert.Equal(0.001, Changed(business, () => business.SetSweep(business.ScopeSettings.Sweeps[0.001])).Sweep.Seconds);
            Assert.Equal(1.5, Changed(business, () => business.SetTriggerLevel(new TriggerLevel(1.5))).Triggers.SelectedTrigger.Level.Value);
            // A level beyond the trace's full scale is clamped to it.
            Assert.Equal(5, Changed(business, () => business.SetTriggerLevel(new TriggerLevel(7))).Triggers.SelectedTrigger.Level.Value);
            // A new probe brings its own scales with it.
            settings = Changed(business, () => business.SetTraceProbe(T1, business.ScopeSettings.Probes[Probe.PROBE_LOW_AMPS_20]));
            Assert.Equal(Probe.PROBE_LOW_AMPS_20, settings.Traces[T1].Probe.Type);
            Assert.Equal(TraceScale.Units.A, settings.Traces[T1].Scale.Unit);
        }

        [Fact]
        public void TriggerChangesWithTheNoneSourceAreRefusedAndLeaveTheSettings()
        {
            ScopeBusiness business = Labscope();
            // The none trigger is selected first, so later trigger changes meet the rule that
            // refuses them.
            business.SetTriggerSource(business.ScopeSettings.Triggers.NoneTrigger.Source);
            ScopeSettings before = business.ScopeSettings;
            Assert.True(before.Triggers.SelectedTrigger.Source.IsNone());

            // The commands are run directly against a change event, so their exceptions reach the
            // test instead of being handled inside the business.
            ScopeSettingsChangeEventArgs args = new ScopeSettingsChangeEventArgs(false, new ScopeSettings(before), before);
            Assert.Throws<BusinessRulesTriggerLevelInvalidForNonTraceTriggers>(() => new ChangeTriggerLevel().Execute(new TriggerLevel(1), args));
            Assert.Throws<BusinessRulesTriggerModeInvalidForNoneTrigger>(() => new ChangeTriggerMode().Execute(new TriggerMode(TriggerMode.TriggerModeType.Normal), args));

            ScopeSettings announced = null;
            business.OnScopeSettingsChangeEvent += (s, e) => announced = e.NewScopeSettings;
            double level = before.Triggers.SelectedTrigger.Level.Value;
            // Through the business the same refusal does not throw; the settings stay the same
            // object and the old level is kept.
            business.SetTriggerLevel(new TriggerLevel(level + 1));
            Assert.Same(before, business.ScopeSettings);
            Assert.Equal(level, business.ScopeSettings.Triggers.SelectedTrigger.Level.Value);
            // Listeners are told to show the previous settings again.
            Assert.Same(before, announced);
        }

        /// <summary>What the scope shows of its settings: type, sweep, each trace's switch, probe and scale, and the trigger.</summary>
        static string Shown(ScopeSettings settings)
        {
            // Joining these fields into one string lets a whole configuration be compared with a
            // single Assert.Equal.
            Trigger trigger = settings.Triggers.SelectedTrigger;
            return string.Join("; ", settings.Traces.Select(t => $"{t.Id.Value} {t.Enabled.Value} {t.Probe.Type} {t.Scale.Name}"))
                + $"; {settings.ScopeType} {settings.Sweep.Name} {trigger.Source} {trigger.Level.Value} {trigger.Slope.Value} {trigger.Mode.Value}";
        }

        [Fact]
        public void SingleFrameSavedThroughTheFileCommandsOpensWithTheSameSettings()
        {
            Fake<IScopeHardware> hardware = new Fake<IScopeHardware>();
            ScopeBusiness business = JoinedToFakeHardware(hardware);
            IScopeBusinessFileCommands files = business;
            business.SetSweep(business.ScopeSettings.Sweeps[0.002]);
            business.SetTraceScale(T1, business.ScopeSettings.Traces[T1].Probe.Scales[2.0]);
            business.SetTriggerLevel(new TriggerLevel(1.5));
            string saved = Shown(business.ScopeSettings);
            // A Guid-named folder keeps runs from colliding and lets the finally block delete
            // everything the save wrote.
            string folder = Path.Combine(Path.GetTempPath(), "scope-business-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string file = Path.Combine(folder, "frame.vss");
                files.SaveSingleFrame(file, "frame");
                // Switching to another scope type changes what Shown returns, and the next assert
                // proves that, so the later equality can only come from the file.
                business.LoadSettings(new object[] { ScopeType.ScopeType_GraphingMeter });
                Assert.NotEqual(saved, Shown(business.ScopeSettings));

                WaveformList shown = null;
                business.OnBusinessWaveformDataUpdate += (s, e) => shown = e.Waveforms;
                Assert.True(files.OpenFiles(file, false));
                Assert.Equal(saved, Shown(business.ScopeSettings));
                // The frame's samples come back with it.
                Assert.Equal(new float[] { 1, 2, 3 }, shown[T1].Points);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WhileRecordingARepaintRequestWakesTheUpdateThreadWhichAsksTheHardware()
        {
            Fake<IScopeHardware> hardware = new Fake<IScopeHardware>();
            ScopeBusiness business = JoinedToFakeHardware(hardware);
            // Before recording starts, a repaint request must not reach the hardware.
            business.RequestWaveformUpdate();
            Assert.Equal(0, hardware.Count("RequestUpdateWaveformValues"));

            business.StartRecording();
            try
            {
                Assert.Equal(1, hardware.Count("StartRecording"));
                // SpinUntil polls for up to 2000 ms, because the request is made on the update
                // thread and not on the test thread.
                Assert.True(SpinWait.SpinUntil(() => hardware.Count("RequestUpdateWaveformValues") == 1, 2000));
                // Without a request the thread does not ask again.
                Thread.Sleep(400);
                Assert.Equal(1, hardware.Count("RequestUpdateWaveformValues"));
                business.RequestWaveformUpdate();
                Assert.True(SpinWait.SpinUntil(() => hardware.Count("RequestUpdateWaveformValues") == 2, 2000));
            }
            finally
            {
                // Stopping in finally ends the update thread even when an assert fails, so it does
                // not run into later tests.
                business.StopRecording();
            }
            Assert.Equal(1, hardware.Count("StopRecording"));
        }

        [Fact]
        public void PlaybackStepsOneViewAtEachRepaintAndWrapsAtTheBufferEnd()
        {
            Fake<IScopeHardware> hardware = new Fake<IScopeHardware>();
            ScopeBusiness business = JoinedToFakeHardware(hardware);
            business.OnBusinessWaveformDataUpdate += (s, e) => { };
            List<uint> shown = new List<uint>();
            Func<object[], object> setPosition = hardware.Answers["set_BufferPosition"];
            // The original setter answer is wrapped, so every position is logged under its own
            // lock and the fake's position still changes.
            hardware.Answers["set_BufferPosition"] = a => { lock (shown) shown.Add(((BufferPosition)a[0]).Value); return setPosition(a); };
            business.StartRecording();
            business.StopRecording();
            Func<int, bool> shownCount = n => SpinWait.SpinUntil(() => { lock (shown) return shown.Count == n; }, 2000);
            // Stopping the recording sets one position, which the final check shows is 0.
            Assert.True(shownCount(1));

            business.StartPlaying();
            try
            {
                // Playing starts with one step; each later step waits for a repaint's request.
                Assert.True(shownCount(2));
                // Each request adds exactly one position; n counts the expected total of recorded
                // positions.
                for (int n = 3; n <= 5; n++)
                {
                    business.RequestWaveformUpdate();
                    Assert.True(shownCount(n));
                }
            }
            finally
            {
                business.StopPlaying();
            }
            // Traced: 0 on stopping the recording, 100 when playing starts, 200 and 300 on the
            // first two requests, and the third request's 400 equals the buffer size, so it wraps
            // to 0.
            Assert.Equal(new uint[] { 0, 100, 200, 300, 0 }, shown);
        }

        [Fact]
        public void WasteSparkLeavesTheSecondTraceOfAnIgnitionScopeOn()
        {
            // The fake answers nothing beyond the defaults set by JoinedToFakeHardware, so these
            // steps only exercise the business and settings logic.
            ScopeBusiness business = JoinedToFakeHardware(new Fake<IScopeHardware>());
            business.LoadSettings(new object[] { ScopeType.ScopeType_IgnitionScope });
            TraceId t2 = new TraceId(2);
            business.SetTraceEnabled(t2, new TraceEnabled(true));
            Assert.True(business.ScopeSettings.Traces[t2].Enabled.Value);
            // The ignition type is kept in the shared configuration, so it is put back afterwards.
            Ignition.Type type = business.ScopeSettings.Ignition.IgnitionType;
            business.SetIgnitionType(Ignition.Type.WasteSpark);
            try
            {
                Assert.Equal(Ignition.Type.WasteSpark, business.ScopeSettings.Ignition.IgnitionType);
                Assert.True(business.ScopeSettings.Traces[t2].Enabled.Value);
            }
            finally { business.SetIgnitionType(type); }
        }

        [Fact]
        public void CommunicationLostDuringPlaybackStopsItSoRecordingCanStartAgain()
        {
            Fake<IScopeHardware> hardware = new Fake<IScopeHardware>();
            ScopeBusiness business = JoinedToFakeHardware(hardware);
            business.StartRecording();
            business.StopRecording();
            business.StartPlaying();
            // CommBad shares value 2 with Disconnected and NotCommunicating, and the handler is
            // called directly with a null sender.
            business.ScopeHardware_PeripheralCommState(null, new PeripheralCommunicationEventArgs2("Scope", PeripheralDeviceType.Scope, PeripheralCommunicationState.CommBad, PeripheralConnectionType.USB));
            Assert.Equal(1, hardware.Count("StopPlaying"));
            // READY has value 1, the communicating state, so the link is up again before recording
            // is retried.
            business.ScopeHardware_PeripheralCommState(null, new PeripheralCommunicationEventArgs2("Scope", PeripheralDeviceType.Scope, PeripheralCommunicationState.READY, PeripheralConnectionType.USB));
            business.StartRecording();
            business.StopRecording();
            // A count of 2 shows that the second StartRecording reached the hardware after
            // playback was stopped.
            Assert.Equal(2, hardware.Count("StartRecording"));
        }
    }
}
