/*
 * Checks the ScopeHardware facade: which layer class SwitchHardwareLayer installs for each
 * hardware type, the change event it raises, and the trace, trigger, probe, scale and sweep
 * support CreateScopeSettings reports for each combination of hardware and scope type. The
 * installed layer is read by reflection from the private m_currentScopeHardware field, so renaming
 * that field breaks these tests. Each test reuses one facade across many switches, and the H, P
 * and S aliases shorten the enum names in the case tables.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Hardware;
using Dortatro.Scope.Hardware.Dortatro;
using Dortatro.Scope.Hardware.Obdelia;
using Xunit;
using H = Dortatro.Scope.Common.Library.ScopeHardwareType;
using P = Dortatro.Scope.Common.Library.TraceProbe.TraceProbeType;
using S = Dortatro.Scope.Common.Library.ScopeType;

namespace Dortatro.Scope.Tests
{
    /// <summary>The hardware facade: which layer each hardware type gets, and the settings each layer builds.</summary>
    public class HardwareTests
    {
        /// <summary>
        /// Reads the facade's private layer field; null means no layer is installed.
        /// </summary>
        static object Layer(ScopeHardware h)
        {
            return typeof(ScopeHardware).GetField("m_currentScopeHardware", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h);
        }

        [Fact]
        public void SwitchHardwareLayer_CreatesTheMappedLayerAndRaisesTheEvent()
        {
            ScopeHardware h = new ScopeHardware();
            List<H> seen = new List<H>();
            // Records the type each change event carries and checks that the sender is the facade
            // itself.
            h.OnHardwareLayerChanged += (sender, e) => { Assert.Same(h, sender); seen.Add(e.HardwareType); };
            // Expected layer class for each hardware type; null marks types that are expected to
            // get no layer.
            var cases = new[]
            {
                Tuple.Create(H.ScopeHardwareType_LSPI, typeof(ScopeHardwareDortatro)),
                Tuple.Create(H.ScopeHardwareType_M4, typeof(ScopeHardwareDortatro)),
                Tuple.Create(H.ScopeHardwareType_M5, typeof(ScopeHardwareDortatro)),
                Tuple.Create(H.ScopeHardwareType_OBDELIA_M2, typeof(ScopeHardwareObdelia)),
                Tuple.Create(H.ScopeHardwareType_GEP_2channel, (Type)null),
                Tuple.Create(H.ScopeHardwareType_Unknown, (Type)null),
            };
            foreach (var c in cases)
            {
                h.SwitchHardwareLayer(c.Item1, "dev");
                object layer = Layer(h);
                Assert.Equal(c.Item2, layer == null ? null : layer.GetType());
                // When no layer is created, the facade reports Unknown instead of the requested
                // type.
                Assert.Equal(layer == null ? H.ScopeHardwareType_Unknown : c.Item1, h.ScopeHardwareType);
            }
            // The event fires once per switch, in order, and carries the requested type even when
            // no layer was created.
            Assert.Equal(Array.ConvertAll(cases, c => c.Item1), seen.ToArray());

            // Switching to M4 raises one more event. Switching again to M4 with a different device
            // string keeps the same layer object and raises no event, so the count ends at the
            // number of cases plus one.
            h.SwitchHardwareLayer(H.ScopeHardwareType_M4, "dev");
            object m4 = Layer(h);
            h.SwitchHardwareLayer(H.ScopeHardwareType_M4, "other");
            Assert.Same(m4, Layer(h));
            Assert.Equal(cases.Length + 1, seen.Count);
        }

        [Fact]
        public void CreateScopeSettings_GivesEachHardwareItsTracesProbesAndSweeps()
        {
            ScopeHardware h = new ScopeHardware();
            // Switches the shared facade and builds settings. It checks that the scope type is
            // kept and that Unknown hardware falls back to M4 settings.
            Func<H, S, ScopeSettings> create = (hw, type) =>
            {
                h.SwitchHardwareLayer(hw, "");
                ScopeSettings s = h.CreateScopeSettings(type, PressureUnits.psi, VacuumUnits.inHg, TemperatureUnits.degF);
                Assert.Equal(type, s.ScopeType);
                Assert.Equal(hw == H.ScopeHardwareType_Unknown ? H.ScopeHardwareType_M4 : hw, s.ScopeHardwareType);
                return s;
            };

            // LSPI lab scope: four traces, six triggers, filters, a test-lead scale of 400 but not
            // 500, and a 0.00005 s sweep limited to one enabled trace.
            ScopeSettings lab = create(H.ScopeHardwareType_LSPI, S.ScopeType_LabScope);
            Assert.Equal(4, lab.Traces.Count);
            Assert.Equal(6, lab.Triggers.Count);
            Assert.True(lab.Traces[0].IsSupportedFilter);
            Assert.True(lab.Probes[P.PROBE_IGNITION].IsSupported);
            Assert.False(lab.Probes[P.PROBE_EEDM506D_TEMPERATURE].IsSupported);
            Assert.True(lab.Probes[P.PROBE_PRESSURE_100].IsCalibrationSupported);
            Assert.True(lab.Probes[P.PROBE_TEST_LEAD_VOLTS].Scales[400.0].IsSupported);
            Assert.False(lab.Probes[P.PROBE_TEST_LEAD_VOLTS].Scales[500.0].IsSupported);
            Assert.True(lab.Sweeps[0.00005].IsSupportedSweep);
            Assert.Equal(1, lab.Sweeps[0.00005].MaxNumberOfEnabledTraces);
            Assert.Equal(0, lab.Sweeps[0.0005].MaxNumberOfFilters);
            Assert.True(lab.Sweeps[0.01].IsPeakDetectAndFilterExclusive);

            // An OBDELIA_M2 lab scope differs: two traces, no cylinder trigger, no filters, a
            // supported temperature probe, and the 500 test-lead scale instead of 400.
            ScopeSettings obd = create(H.ScopeHardwareType_OBDELIA_M2, S.ScopeType_LabScope);
            Assert.Equal(2, obd.Traces.Count);
            Assert.Null(obd.Triggers.CylinderTrigger);
            Assert.False(obd.Traces[0].IsSupportedFilter);
            Assert.True(obd.Probes[P.PROBE_EEDM506D_TEMPERATURE].IsSupported);
            Assert.False(obd.Probes[P.PROBE_TEST_LEAD_VOLTS].Scales[400.0].IsSupported);
            Assert.True(obd.Probes[P.PROBE_TEST_LEAD_VOLTS].Scales[500.0].IsSupported);
            Assert.Equal(0, obd.Sweeps[0.0001].MaxNumberOfPeakDetects);

            // Trace counts per hardware and scope type, and which ohms probes and sweep lengths
            // the graphing meter allows on each hardware.
            Assert.Equal(4, create(H.ScopeHardwareType_M5, S.ScopeType_GraphingMeter).Traces.Count);
            Assert.Single(create(H.ScopeHardwareType_OBDELIA_M2, S.ScopeType_GraphingMeter).Traces);
            Assert.Equal(2, create(H.ScopeHardwareType_M4, S.ScopeType_IgnitionScope).Traces.Count);
            Assert.False(create(H.ScopeHardwareType_LSPI, S.ScopeType_GraphingMeter).Probes[P.PROBE_OHMS].IsSupported);
            ScopeSettings graph = create(H.ScopeHardwareType_M4, S.ScopeType_GraphingMeter);
            Assert.True(graph.Probes[P.PROBE_OHMS].IsSupported);
            Assert.True(graph.Sweeps[300.0].IsSupportedSweep);
            Assert.False(graph.Sweeps[3600.0].IsSupportedSweep);
            Assert.True(create(H.ScopeHardwareType_OBDELIA_M2, S.ScopeType_GraphingMeter).Sweeps[3600.0].IsSupportedSweep);

            // Digital-meter ohms scales: 40 is rejected on LSPI but accepted on the M4 settings
            // used for Unknown, and of the three, only OBDELIA_M2 accepts 4e7.
            TraceScaleList lspiOhms = create(H.ScopeHardwareType_LSPI, S.ScopeType_DigitalMeter).Probes[P.PROBE_OHMS].Scales;
            ScopeSettings dmm = create(H.ScopeHardwareType_Unknown, S.ScopeType_DigitalMeter);
            Assert.Single(dmm.Traces);
            Assert.Single(dmm.Triggers);
            Assert.False(lspiOhms[40.0].IsSupported);
            Assert.True(dmm.Probes[P.PROBE_OHMS].Scales[40.0].IsSupported);
            Assert.False(lspiOhms[4e7].IsSupported);
            Assert.False(dmm.Probes[P.PROBE_OHMS].Scales[4e7].IsSupported);
            Assert.True(create(H.ScopeHardwareType_OBDELIA_M2, S.ScopeType_DigitalMeter).Probes[P.PROBE_OHMS].Scales[4e7].IsSupported);
        }
    }
}
