/*
 * Runs scope jobs the way a user reaches them, through the whole ScopeModuleControl on a shown
 * window. The constructor activates the module and clicks LAB SCOPE and then 4 CHANNEL, so every
 * test starts on a recording 4-channel lab scope. Page finds the module's single ScopeControl, and
 * Business reads that control's private scopeBusiness field. Tests then press host commands, menu
 * items, playback strip buttons and buttons on the setting forms, nesting InDialog calls where one
 * form opens another, and read the results back from the page, the business settings or
 * ScopeConfiguration. Tests that write to the shared configuration restore it in a finally block.
 * Dispose closes the module and removes its commands from the host.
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
using Host;
using Xunit;
using static Dortatro.Scope.Tests.TestHost;

namespace Dortatro.Scope.Tests
{
    /// <summary>
    /// Scope page jobs as the user reaches them: the module's pages on a shown window, the
    /// 4 CHANNEL lab scope preset picked on the preset page (the stand-in LSPI records), then the
    /// host's command bar, the menu, the playback strip and the setting forms.
    /// </summary>
    public class ScopeJobsTests : IDisposable
    {
        /// <summary>
        /// The module registers its commands with this context key. Tests pick the commands out by
        /// it, and Dispose removes them by it.
        /// </summary>
        const int Key = 43;
        static readonly TraceId T1 = new TraceId(1);
        /// <summary>
        /// Field initializers run in order before the constructor body, so the host is started
        /// before the window and the module are created.
        /// </summary>
        readonly HostServices host = TestHost.Start();
        readonly Form window = new Form { Size = new Size(1000, 700) };
        readonly ScopeModuleControl module = new ScopeModuleControl { ContextKey = Key, Dock = DockStyle.Fill };

        public ScopeJobsTests()
        {
            window.Controls.Add(module);
            window.Show();
            module.ModuleActivated(true);
            // The clicks happen in this order, and each one must match exactly one visible button
            // with that text at the moment it is made.
            foreach (string item in new[] { "LAB SCOPE", "4 CHANNEL" })
            {
                All<Button>(module).Single(b => b.Visible && b.Text == item).PerformClick();
            }
            Application.DoEvents();
        }

        public void Dispose()
        {
            module.HostClosing();
            host.Commands.RemoveAll(c => c.ContextKey == Key);
            window.Dispose();
        }

        /// <summary>
        /// Single throws if the module holds no ScopeControl or more than one.
        /// </summary>
        ScopeControl Page => All<ScopeControl>(module).Single();

        ScopeBusiness Business => Field<ScopeBusiness>(Page, "scopeBusiness");

        /// <summary>
        /// GetField looks only at the owner's runtime type. A private field declared on a base
        /// class, or a wrong name, makes it return null, and the call throws.
        /// </summary>
        static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        static T Named<T>(Control parent, string name) where T : Control => parent.Controls.Find(name, true).OfType<T>().Single();

        /// <summary>
        /// Unlike a plain sleep, this loop keeps processing window messages and timers every 20 ms
        /// while the time runs out.
        /// </summary>
        static void Pump(int milliseconds)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end; System.Threading.Thread.Sleep(20))
            {
                Application.DoEvents();
            }
        }

        /// <summary>A click as the mouse gives it, for controls that have no PerformClick.</summary>
        static void Click(Control control) =>
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });

        [Fact]
        public void CommandBarConfigurationLeadsToTheViewLayoutWhichReachesThePageAndTheConfiguration()
        {
            string[] bar = host.Commands.Where(c => c.ContextKey == Key).Select(c => c.Text).ToArray();
            // The first argument is the superset: all seven names must be on the bar, and the bar
            // may hold more.
            Assert.Subset(new HashSet<string>(bar), new HashSet<string> { "Configuration", "Data Display", "Cursors", "Refresh", "File", "Print", "Power Off" });
            // The saved layout is read first, so that the finally block can put it back.
            ScopeConfiguration.Instance.GetLayoutSettings(out bool allInOne, out int rows, out int columns);
            try
            {
                InDialog<PreferenceForm>(() => host.Commands.Single(c => c.ContextKey == Key && c.Text == "Configuration").Execute(), preferences =>
                {
                    Func<string, Button> item = text => All<Button>(preferences).Single(b => b.Text == text);
                    item("View").PerformClick();
                    // The Layout button opens a second dialog from inside the preferences dialog,
                    // and Quad is chosen there.
                    InDialog<ViewForm>(() => item("Layout").PerformClick(), view => All<SelectedButton>(view).Single(b => b.Text == "Quad").PerformClick());
                });
                Assert.False(Page.AllInOne);
                Assert.Equal(4, Page.Rows);
                ScopeConfiguration.Instance.GetLayoutSettings(out bool savedAllInOne, out int savedRows, out int savedColumns);
                // Quad must be saved as not all-in-one, with 4 rows and 1 column.
                Assert.Equal(new object[] { false, 4, 1 }, new object[] { savedAllInOne, savedRows, savedColumns });
            }
            finally
            {
                ScopeConfiguration.Instance.SetLayoutSettings(allInOne, rows, columns);
            }
        }

        [Fact]
        public void ZoomButtonOnTheStoppedRecordingOpensTheZoomFormWhoseChoiceZoomsTheFrame()
        {
            PlaybackToolStrip strip = All<PlaybackToolStrip>(Page).Single();
            // Recording for 1.5 s gives the buffer data before the stop.
            Pump(1500);
            Field<ToolStripItem>(strip, "stopButton").PerformClick();
            Application.DoEvents();
            Field<ToolStripItem>(strip, "zoomButton").PerformClick();
            ZoomForm zoom = Application.OpenForms.OfType<ZoomForm>().Single();
            try
            {
                // The first zoom of a recording shows the whole buffer.
                Assert.Equal(ZoomFactor.Zoom.Out, Business.ScopeSettings.ZoomFactor.Value);
                All<SelectedButton>(zoom).Single(b => b.Text == "x4").PerformClick();
                Assert.Equal(ZoomFactor.Zoom.x4, Business.ScopeSettings.ZoomFactor.Value);
                // At x4 the zoomed frame holds four times the points of the normal frame.
                Assert.Equal(Page.FrameSize.Value * 4, Page.ZoomFrameSize.Value);
            }
            finally
            {
                // The zoom form opened without InDialog, so it is closed here even if an assertion
                // fails.
                zoom.Close();
            }
        }

        [Fact]
        public void PresetLoadedWhilePlayingBackTheRecordingClearsTheDisplay()
        {
            PlaybackToolStrip strip = All<PlaybackToolStrip>(Page).Single();
            Pump(1500);
            Field<ToolStripItem>(strip, "stopButton").PerformClick();
            Application.DoEvents();
            Field<ToolStripItem>(strip, "playButton").PerformClick();
            // The wait lets playback deliver at least one frame to the page.
            Pump(300);
            Assert.NotNull(Field<WaveformList>(Page, "lastWaveforms"));
            // A preset with only a scope type and a sweep is loaded while playback is running.
            Business.LoadSettings(new object[] { ScopeType.ScopeType_LabScope, new Sweep(0.01) });
            Assert.Null(Field<WaveformList>(Page, "lastWaveforms"));
        }

        [Fact]
        public void TraceFormBoxesAndZeroLineReachTheTrace()
        {
            Trace before = Business.ScopeSettings.Traces[T1];
            InDialog<TraceForm>(() => Page.ShowTracesForm(0, true), form =>
            {
                // Each box is clicked once, so each of the three settings must end up different
                // from its value before.
                foreach (string box in new[] { "trace1Inverted", "trace1CouplingAC", "trace1Filter" })
                {
                    Click(Named<CheckBox>(form, box));
                }
                PercentageScrollBar zeroLine = Named<PercentageScrollBar>(form, "trace1ZeroLineScrollBar");
                foreach (string name in new[] { "OnMouseDown", "OnMouseUp" })
                {
                    typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(zeroLine, new object[] { new MouseEventArgs(MouseButtons.Left, 1, zeroLine.Width / 2, 30, 0) });
                }
            });
            Trace after = Business.ScopeSettings.Traces[T1];
            Assert.NotEqual(before.Inverted.Value, after.Inverted.Value);
            Assert.NotEqual(before.Coupling.Value, after.Coupling.Value);
            Assert.NotEqual(before.Filter.Value, after.Filter.Value);
            Assert.NotEqual(before.Position.Value, after.Position.Value);
        }

        [Fact]
        public void TriggerFormSourceButtonsChooseATraceOrTheCylinder()
        {
            TriggerSource source = null;
            InDialog<TriggerFormLS>(() => Page.ShowTriggerForm(true), form =>
            {
                Named<Button>(form, "trace3Button").PerformClick();
                // The source is read between the two clicks, because the cylinder click replaces
                // it.
                source = Business.ScopeSettings.Triggers.SelectedTrigger.Source;
                Named<Button>(form, "cylinderButton").PerformClick();
            });
            Assert.Equal(TriggerSource.SourceType.Trace, source.Type);
            Assert.Equal(3, source.Value);
            Assert.True(Business.ScopeSettings.Triggers.SelectedTrigger.Source.IsCylinder());
        }

        [Fact]
        public void IgnitionSystemMenuChoosesCylindersAndFiringOrderThroughTheirForms()
        {
            // The saved ignition settings are put back in the finally block, since the forms write
            // to the shared configuration.
            Ignition saved = ScopeConfiguration.Instance.GetIgnitionSettings();
            // Only second-level menu items are searched. Cast throws if a top-level item is not a
            // ToolStripMenuItem.
            ToolStripMenuItem menuItem = module.Menu.Items.Cast<ToolStripMenuItem>()
                .SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()).Single(m => m.Name == "m_ignitionSystemMenuItem");
            try
            {
                InDialog<SetupForm>(() => menuItem.PerformClick(), setup =>
                {
                    // The cylinder and firing order dialogs open from inside the setup dialog,
                    // which stays open around them.
                    InDialog<CylinderForm>(() => Field<Button>(setup, "cylinderButton").PerformClick(), form =>
                    {
                        Named<Button>(form, "cylinder4").PerformClick();
                        Named<Button>(form, "backButton").PerformClick();
                    });
                    InDialog<FiringOrderForm>(() => Field<Button>(setup, "firingOrderButton").PerformClick(), form =>
                    {
                        All<SelectedButton>(form).Single(b => b.Text == "1 3 4 2").PerformClick();
                        Named<Button>(form, "backButton").PerformClick();
                    });
                    // The firing order button on the setup form shows the order chosen.
                    Assert.Equal("1 3 4 2", Field<Button>(setup, "firingOrderButton").Text);
                });
                // The value is compared as 4u because NumberOfCylinders is checked as an unsigned
                // number.
                Assert.Equal(4u, Business.ScopeSettings.Ignition.NumberOfCylinders);
                Assert.Equal("1 3 4 2", Business.ScopeSettings.Ignition.FiringOrder);
                // The firing order must reach both the live settings and the saved configuration.
                Assert.Equal("1 3 4 2", ScopeConfiguration.Instance.GetIgnitionSettings().FiringOrder);
            }
            finally
            {
                ScopeConfiguration.Instance.SetIgnitionSettings(saved);
            }
        }
    }
}
