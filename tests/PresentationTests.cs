/*
 * Drives the scope page's dialogs and plot through real WinForms controls, checking that each
 * choice made in them reaches ScopeBusiness.ScopeSettings. The constructor gives every test a
 * fresh controller and window and starts the same volts preset, so dialogs open on known values
 * such as 10 V and 5 ms. Dialogs are opened through the page's command interface and worked by
 * clicking buttons found by text, tag or control name; the cursor test reaches a private field and
 * protected mouse handlers by reflection, and the ignition test reads the rendered plot's pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Dortatro.Scope.Business;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Module.Presentation;
using Dortatro.Scope.Presentation;
using Dortatro.Scope.Presentation.Graph;
using Dortatro.Scope.Presentation.Interfaces;
using Xunit;
using static Dortatro.Scope.Tests.TestHost;
using Probe = Dortatro.Scope.Common.Library.TraceProbe.TraceProbeType;

namespace Dortatro.Scope.Tests
{
    /// <summary>
    /// The scope page of a Labscope controller, built as ScopeModuleControl builds it, on a shown
    /// window, running a 10 V / 5 ms volts preset started as PresetControl starts one.
    /// </summary>
    public class PresentationTests : IDisposable
    {
        static readonly TraceId T1 = new TraceId(1);
        readonly Form window = new Form { Size = new Size(1000, 700) };
        readonly ScopeController controller;
        readonly ScopeBusiness business;

        public PresentationTests()
        {
            // The control is added and the window shown before Initialize, and the preset is
            // loaded and started last; DoEvents then lets queued window messages run before a test
            // begins.
            TestHost.Start();
            controller = new ScopeController(true, ScopeInstanceType.ScopeInstanceType_Labscope, null);
            controller.Control.Dock = DockStyle.Fill;
            window.Controls.Add(controller.Control);
            window.Show();
            controller.Initialize();
            // The host's peripheral manager reports the stand-in LSPI scope; settings can be changed while it records.
            controller.ModuleActivated(true);
            business = (ScopeBusiness)controller.ScopeBusinessViewer;
            // The array holds scope type, probe, scale and sweep: a 10 V scale and a 5 ms sweep,
            // which the dialog tests expect to find selected.
            business.LoadSettings(new object[] { ScopeType.ScopeType_LabScope, Probe.PROBE_TEST_LEAD_VOLTS, new TraceScale(10, TraceScale.Units.V, 1, 0), new Sweep(0.005) });
            business.Start();
            Application.DoEvents();
        }

        public void Dispose()
        {
            // The controller is closed before the window hosting its control is disposed.
            controller.Close();
            window.Dispose();
        }

        IScopePresentationCommands Page => controller.ScopePresentation.ScopePresentationCommands;

        /// <summary>A selected button shows the selected colours.</summary>
        static bool IsSelected(SelectedButton b) => b.BackColor == b.SelectedBackColor && b.BackColor != b.UnselectedBackColor;

        /// <summary>
        /// Single throws unless exactly one button shows the selected colours, so two highlighted
        /// choices fail as surely as none.
        /// </summary>
        static string Selected(Control group) => All<SelectedButton>(group).Single(IsSelected).Text;

        /// <summary>
        /// Searches nested controls; Single fails on a missing or repeated name.
        /// </summary>
        static Button Named(Form form, string name) => (Button)form.Controls.Find(name, true).Single();

        [Fact]
        public void TraceScaleFormShowsTheScaleAndItsChoiceReachesTheSettings()
        {
            // The preset's 10 V must be highlighted on opening; clicking 5 V must set trace 1's
            // full scale to 5.
            InDialog<TraceScaleForm>(() => Page.ShowTraceScaleForm(T1, true), form =>
            {
                Assert.Equal("10 V", Selected(form));
                All<SelectedButton>(form).Single(b => b.Text == "5 V").PerformClick();
            });
            Assert.Equal(5, business.ScopeSettings.Traces[T1].Scale.FullScaleValue);
        }

        [Fact]
        public void SweepFormShowsTheSweepAndItsChoiceReachesTheSettings()
        {
            // 5 ms comes from the preset; choosing 1 ms must give a 0.001 s sweep.
            InDialog<SweepForm>(() => Page.ShowSweepForm(true), form =>
            {
                Assert.Equal("5 ms", Selected(form));
                All<SelectedButton>(form).Single(b => b.Text == "1 ms").PerformClick();
            });
            Assert.Equal(0.001, business.ScopeSettings.Sweep.Seconds);
        }

        [Fact]
        public void TriggerFormShowsTheTriggerAndItsSlopeChoiceReachesTheSettings()
        {
            // The current slope is read first so the test clicks the other one and holds whichever
            // slope the preset starts with.
            bool up = business.ScopeSettings.Triggers.SelectedTrigger.Slope.Value == TriggerSlope.SlopeType.Up;
            InDialog<TriggerFormLS>(() => Page.ShowTriggerForm(true), form =>
            {
                Assert.True(IsSelected((SelectedButton)Named(form, "trace1Button")));
                Assert.True(IsSelected((SelectedButton)Named(form, up ? "positiveButton" : "negativeButton")));
                Named(form, up ? "negativeButton" : "positiveButton").PerformClick();
            });
            Assert.Equal(up ? TriggerSlope.SlopeType.Down : TriggerSlope.SlopeType.Up, business.ScopeSettings.Triggers.SelectedTrigger.Slope.Value);
        }

        [Fact]
        public void SetupFormUnitsChoiceReachesTheSettings()
        {
            PressureUnits before = business.ScopeSettings.PressureUnits;
            // kPa, or bar when kPa is already set, so the click always changes the unit.
            PressureUnits wanted = before == PressureUnits.kPa ? PressureUnits.bar : PressureUnits.kPa;
            try
            {
                InDialog<SetupForm>(() => Page.ShowSetupForm(0), form =>
                {
                    SelectedButton[] pressure = All<SelectedButton>(form).Where(b => b.Tag is PressureUnits).ToArray();
                    Assert.Equal(before, pressure.Single(IsSelected).Tag);
                    pressure.Single(b => wanted.Equals(b.Tag)).PerformClick();
                    Assert.Equal(wanted, pressure.Single(IsSelected).Tag);
                });
                Assert.Equal(wanted, business.ScopeSettings.PressureUnits);
            }
            finally
            {
                // The unit lives in ScopeConfiguration.Instance, which outlives this test's
                // controller, so the old unit is restored even when an assertion fails.
                ScopeConfiguration.Instance.SetPressureUnitsSetting(before);
            }
        }

        [Fact]
        public void CursorFormOpenedFromTheSettingsStripMovesACursor()
        {
            SettingsToolStrip strip = All<SettingsToolStrip>(controller.Control).Single();
            double before = business.ScopeSettings.Cursors[0].Position.Value;
            ((ToolStripButton)typeof(SettingsToolStrip).GetField("cursorsButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(strip)).PerformClick();
            PercentageScrollBar bar = Application.OpenForms.OfType<CursorForm>().Single().Controls.Find("cursorPosition1", true).OfType<PercentageScrollBar>().Single();
            // The right arrow sits at the bar's right end.
            Point right = new Point(bar.Width - 2, bar.Height / 2);
            // The protected handlers get a left press and release at the arrow's point, as a click
            // there would raise them.
            foreach (string name in new[] { "OnMouseDown", "OnMouseUp" })
            {
                typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bar, new object[] { new MouseEventArgs(MouseButtons.Left, 1, right.X, right.Y, 0) });
            }
            Assert.True(business.ScopeSettings.Cursors[0].Position.Value > before);
        }

        [Fact]
        public void IgnitionRasterStacksTheCylindersAndCylinderDisplayNamesTheCylinder()
        {
            // Same ignition probe and kV scale of 20000.0 each time; only the sweep type changes.
            Func<Sweep.SweepType, object[]> preset = type => new object[] { ScopeType.ScopeType_IgnitionScope, Probe.PROBE_IGNITION, new TraceScale(20000.0, TraceScale.Units.kV, 1, 0), new Sweep(type) };
            business.LoadSettings(preset(Sweep.SweepType.Ignition_Raster_5ms));
            business.Start();
            // Four fifths along, every cylinder's window is back on its own flat baseline: count the trace's rows there.
            GraphPlotControl plot = All<GraphPlotControl>(controller.Control).Single(p => p.Visible);
            int baselines = 0;
            // Polls every 50 ms for up to 10 s, redrawing the plot each time, and stops once six
            // rows are found.
            for (DateTime end = DateTime.Now.AddSeconds(10); baselines < 6 && DateTime.Now < end; System.Threading.Thread.Sleep(50))
            {
                Application.DoEvents();
                using (Bitmap picture = new Bitmap(plot.Width, plot.Height))
                {
                    plot.DrawToBitmap(picture, new Rectangle(Point.Empty, plot.Size));
                    Color trace = Color.Yellow;
                    // One pixel column at four fifths of the width, true where the pixel is
                    // exactly yellow, the colour taken here as the trace.
                    bool[] lit = Enumerable.Range(0, plot.Height).Select(y => picture.GetPixel(plot.Width * 4 / 5, y).ToArgb() == trace.ToArgb()).ToArray();
                    // Counts the top edge of each lit run: lit rows 10 to 12 and 40 to 41 make two
                    // baselines.
                    baselines = Enumerable.Range(1, plot.Height - 1).Count(y => lit[y] && !lit[y - 1]);
                }
            }
            Assert.Equal((int)business.ScopeSettings.Ignition.NumberOfCylinders, baselines);
            // Trace 2 on a volts probe keeps its own scale, and its raster spacing bar follows that scale.
            TraceId t2 = new TraceId(2);
            // On the volts probe, trace 2 must get a scale that differs from trace 1's ignition
            // scale.
            business.SetTraceProbe(t2, business.ScopeSettings.Probes[Probe.PROBE_TEST_LEAD_VOLTS]);
            double volts = business.ScopeSettings.Traces[t2].Scale.FullScaleValue;
            Assert.NotEqual(business.ScopeSettings.Traces[T1].Scale.FullScaleValue, volts);
            // Trace 2's raster spacing bar must take its full-scale value from trace 2's scale.
            InDialog<TraceForm>(() => Page.ShowTracesForm(1, true), f =>
                Assert.Equal(volts, All<PercentageScrollBar>(f).Single(b => b.Name == "trace2RasterSpacingScrollBar").FullScaleValue));

            business.LoadSettings(preset(Sweep.SweepType.Ignition_Cylinder_5ms));
            ScopeSettings cylinder = business.ScopeSettings;
            // After the cylinder preset loads, cylinder number and sweep name must read 1 Cylinder
            // 5 ms.
            Assert.Equal("1 Cylinder 5 ms", cylinder.SelectedTriggers.CylinderNumber + " " + cylinder.Sweep.Name);
            // The trigger cylinder form picks the trigger cylinder and leaves the cylinder count.
            uint count = cylinder.Ignition.NumberOfCylinders;
            InDialog<CylinderForm>(() => Page.ShowTriggerCylinderForm(true), f =>
            {
                // Picks cylinder 2 and leaves by the back button; the trigger cylinder must become
                // 2 while the cylinder count stays as it was.
                Named(f, "cylinder2").PerformClick();
                Named(f, "backButton").PerformClick();
            });
            Assert.Equal(2u, business.ScopeSettings.SelectedTriggers.CylinderNumber.Value);
            Assert.Equal(count, business.ScopeSettings.Ignition.NumberOfCylinders);
        }
    }
}
