/*
 * Drives the scope module through the host's entry points on real Windows Forms windows and checks
 * the results on the ScopeBusiness behind each form. Recorded writes a 3000-point recording with
 * 500-point frames, in which trace k point i is 1000k + i. View opens files through the host's
 * viewer service, and Controller and Business reach each form's private controller by reflection.
 * Frame requests a position and captures the update event raised for it. WhenShown answers modal
 * dialogs while the call that opened them is still blocked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using ThreadExceptionEventHandler = System.Threading.ThreadExceptionEventHandler;
using System.Windows.Forms;
using Dortatro.Scope.Business;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Data;
using Dortatro.Scope.Data.Interfaces;
using Dortatro.Scope.Module;
using Dortatro.Scope.Module.Presentation;
using DortaTro.Interfaces.DaqDisplay;
using Host;
using TALTANOR.Viewer.Interface;
using Xunit;
using static Dortatro.Scope.Tests.TestHost;

namespace Dortatro.Scope.Tests
{
    /// <summary>
    /// The module's jobs as the host joins them: activation through the host's ActiveModuleChanged,
    /// the file viewer service, files saved from a viewer, print and the component-test viewer.
    /// </summary>
    public class ModuleTests : IDisposable
    {
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "moduletest" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Forms shown during a test; Dispose closes them so that no window outlives the test.
        /// </summary>
        readonly List<Form> m_forms = new List<Form>();

        public ModuleTests()
        {
            // TestHost.Start also runs inside some tests, which then use the HostServices it
            // returns.
            TestHost.Start();
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            foreach (Form form in m_forms)
            {
                form.Close();
            }
            Directory.Delete(m_dir, true);
        }

        string Recorded()
        {
            string path = Path.Combine(m_dir, "recorded.vsm");
            // The settings come from a ScopeData with no playback and the frames from the fake
            // recording; the write's return value is not checked.
            ScopeSettings settings = new ScopeData().CreateScopeSettings(ScopeType.ScopeType_LabScope, PressureUnits.psi, VacuumUnits.inHg, TemperatureUnits.degF);
            new VerusWriteFile(new DataTests.Recording(3000, 500) { ScopeHardwareType = ScopeHardwareType.ScopeHardwareType_LSPI }).WriteAllFramesData(path, "2020", "Make", "Model", "recorded", settings);
            return path;
        }

        /// <summary>
        /// Reads the form's private m_controller field by reflection, so renaming that field breaks
        /// these tests.
        /// </summary>
        static ScopeController Controller(Form form) =>
            (ScopeController)form.GetType().GetField("m_controller", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>
        /// Casts the viewer-side business to the concrete ScopeBusiness so tests can call its
        /// request and save methods.
        /// </summary>
        static ScopeBusiness Business(Form form) => (ScopeBusiness)Controller(form).ScopeBusinessViewer;

        /// <summary>Opens a file as the host's file viewer service shows it.</summary>
        ScopeFileViewerForm View(string path)
        {
            // Asks the host's viewer provider for the service through IServiceProvider, as the
            // host does, then casts it to reach GetScopeForm.
            ScopeFileViewerService service = (ScopeFileViewerService)((IServiceProvider)TestHost.ViewerProvider).GetService(typeof(IFileViewerService));
            ScopeFileViewerForm form = service.GetScopeForm(path);
            Assert.NotNull(form);
            form.Show();
            m_forms.Add(form);
            return form;
        }

        /// <summary>The frame the business shows at a position, trace k.</summary>
        static float[] Frame(ScopeBusiness business, uint position, int k)
        {
            WaveformList shown = null;
            // Keeps only the last update. If none arrives before RequestWaveform returns, shown
            // stays null and the lookup below fails.
            BusinessDataUpdate handler = (s, e) => shown = e.Waveforms;
            business.OnBusinessWaveformDataUpdate += handler;
            business.RequestWaveform(new BufferPosition(position));
            // Unsubscribes at once so that later requests in the same test are not captured.
            business.OnBusinessWaveformDataUpdate -= handler;
            return shown.Single(w => w.TraceId.Value == k).Points;
        }

        /// <summary>Runs open; once a dialog of type T shows, runs act on it and closes it.</summary>
        static void WhenShown<T>(Action<T> act, Action open) where T : Form
        {
            // A Forms timer ticks on the UI thread, so it keeps firing while open blocks inside a
            // modal dialog's message loop.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // Only a visible modal form of type T counts; with T = Form, the first such
                    // window is taken.
                    T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.Modal);
                    if (form != null)
                    {
                        // Stopped before act runs, so that a later tick cannot handle the same
                        // dialog a second time.
                        timer.Stop();
                        act(form);
                        form.Close();
                    }
                };
                timer.Start();
                // open blocks until the dialog closes, so the using block disposes the timer only
                // afterwards.
                open();
            }
        }

        [Fact]
        public void HostActivationBuildsThePresetPageAndBackLeavesAScopePage()
        {
            HostServices host = TestHost.Start();
            ScopeModule module = new ScopeModule();
            // 41 is the context key; the Previous screen command below is looked up by this key.
            module.InitializeModule(41);
            Form window = new Form { Size = new Size(1000, 700) };
            module.Control.Dock = DockStyle.Fill;
            window.Controls.Add(module.Control);
            window.Show();
            m_forms.Add(window);
            try
            {
                // Activation goes through the host, so the module receives the host's
                // ActiveModuleChanged notification.
                host.ActivateModule(module);
                // Finds the single visible button with the given caption anywhere under the
                // module's control.
                Func<string, Button> preset = text => All<Button>(module.Control).Single(b => b.Visible && b.Text == text);
                preset("LAB SCOPE").PerformClick();
                preset("4 CHANNEL").PerformClick();
                // Each preset pressed adds a breadcrumb, and the last breadcrumb names the current
                // page.
                Assert.Equal("4 CHANNEL", host.Breadcrumbs.Last());

                // Going back returns to LAB SCOPE, where the 4 CHANNEL preset is visible again.
                host.Commands.Single(c => c.ContextKey == 41 && c.Text == "Previous screen").Execute();
                Assert.Equal("LAB SCOPE", host.Breadcrumbs.Last());
                Assert.NotNull(preset("4 CHANNEL"));
            }
            finally
            {
                // Raises the host's close and clears the active module so that the next test
                // starts without it.
                host.RaiseClose();
                host.ActiveModule = null;
            }
        }

        [Fact]
        public void FileViewerFormHoldsTheFilesFrames()
        {
            ScopeBusiness business = Business(View(Recorded()));
            Assert.Equal(3000u, business.BufferSize.Value);
            Assert.Equal(500u, business.FrameSize.Value);
            // The frame at 500 for trace 3 is points 500 to 999 of that trace, each 3000 + i.
            Assert.Equal(Enumerable.Range(500, 500).Select(i => 3000f + i), Frame(business, 500, 3));
        }

        [Fact]
        public void FileViewerSliderAtItsRightEndShowsTheLastFrame()
        {
            ScopeFileViewerForm form = View(Recorded());
            ScopeBusiness business = Business(form);
            TrackBar slider = All<TrackBar>(form).Single();
            WaveformList shown = null;
            business.OnBusinessWaveformDataUpdate += (s, e) => shown = e.Waveforms;
            // Setting Value does not raise Scroll, so OnScroll is invoked by reflection, as a user
            // drag would trigger it.
            slider.Value = slider.Maximum;
            typeof(TrackBar).GetMethod("OnScroll", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(slider, new object[] { EventArgs.Empty });
            Assert.NotNull(shown);
            // At the right end, trace 3's first point is the buffer's last sample, 3000 + 2999, so
            // the shown frame begins at position 2999.
            Assert.Equal(3000f + 2999, shown.Single(w => w.TraceId.Value == 3).Points[0]);
        }

        [Fact]
        public void ConfigurationAndFramesSavedFromAViewerReadBack()
        {
            ScopeBusiness business = Business(View(Recorded()));
            // A 0.002 s sweep is set before saving, so the configuration read back can be told
            // apart from the recording's settings.
            business.SetSweep(business.ScopeSettings.Sweeps[0.002]);
            string vsc = Path.Combine(m_dir, "saved.vsc"), vss = Path.Combine(m_dir, "saved.vss"), vsm = Path.Combine(m_dir, "saved.vsm");
            business.SaveConfiguration(vsc, "config");
            // Position 1000 is requested before SaveSingleFrame, which is expected to save the
            // frame shown there.
            business.RequestWaveform(new BufferPosition(1000));
            business.SaveSingleFrame(vss, "frame");
            business.SaveAllFrames(vsm, "all");

            ScopeData data = new ScopeData();
            // No playback is attached, because a configuration read needs only the file.
            data.ScopeDataPlayback = null;
            Assert.Equal(0.002, data.ReadConfigurationData(vsc).Sweep.Seconds);
            ScopeBusiness single = Business(View(vss));
            // A single-frame file holds one frame, so its buffer and frame sizes match, and its
            // frame at 0 must equal the original frame at 1000.
            Assert.Equal(single.FrameSize.Value, single.BufferSize.Value);
            Assert.Equal(Frame(business, 1000, 2), Frame(single, 0, 2));
            ScopeBusiness all = Business(View(vsm));
            Assert.Equal(3000u, all.BufferSize.Value);
            // The all-frames file keeps the whole 3000-point buffer and the same data at position
            // 2500.
            Assert.Equal(Frame(business, 2500, 4), Frame(all, 2500, 4));
        }

        [Fact]
        public void PrintSavesTheScopePageAsAPicture()
        {
            HostServices host = TestHost.Start();
            ScopeFileViewerForm form = View(Recorded());
            // The page is cut out of a screen capture, so the viewer must lie on the screen.
            form.Location = Point.Empty;
            string folder = host.PrintFolder;
            // PrintFolder points at the temp folder and is restored in finally, so the picture is
            // written where the test can find it and Dispose deletes it.
            host.PrintFolder = m_dir;
            try
            {
                // "Yes" to the ink question prints the scope page alone.
                WhenShown<ScopeMessageBox>(box => box.DialogResult = DialogResult.Yes, Controller(form).ScopePresentation.ScopePresentationCommands.Print);
            }
            finally
            {
                host.PrintFolder = folder;
            }
            using (Image printed = Image.FromFile(Directory.GetFiles(m_dir, "*.png").Single()))
            {
                // The saved picture must have the controller control's size, which shows that the
                // scope page alone was captured.
                Assert.Equal(Controller(form).Control.Size, printed.Size);
            }
        }

        [Fact]
        public void HelpAboutListsTheAssembliesBesideTheModule()
        {
            HostServices host = TestHost.Start();
            ScopeModule module = new ScopeModule();
            module.InitializeModule(43);
            try
            {
                // Finds the About item by its name among the drop-down items of all top-level
                // menus.
                ToolStripItem about = module.MenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.Cast<ToolStripItem>()).Single(i => i.Name == "m_scopeAboutMenuItem");
                List<string> listed = null;
                // With T = Form, the first visible modal window is taken as the About box, and the
                // item texts of its list views are collected.
                WhenShown<Form>(box => listed = All<ListView>(box).SelectMany(l => l.Items.Cast<ListViewItem>()).Select(i => i.Text).ToList(), about.PerformClick);
                Assert.Contains("Dortatro.Scope.dll", listed);
            }
            finally
            {
                host.RaiseClose();
            }
        }

        [Fact]
        public void ComponentTestViewerLoadsTheHostsDefaultSettingsAsALabScope()
        {
            ScopeModule module = new ScopeModule();
            Panel parent = new Panel { Size = new Size(800, 600), Tag = 42 };
            IScopeViewerForm2 viewer = ((IScopeViewerService2)module).CreateScopeViewerForm(parent, true);
            Exception failure = null;
            // Exceptions thrown in event handlers while DoEvents pumps messages are routed to
            // Application.ThreadException; capturing them lets a failing load fail the test.
            ThreadExceptionEventHandler failed = (s, e) => failure = e.Exception;
            Application.ThreadException += failed;
            viewer.Form.Show();
            m_forms.Add(viewer.Form);
            Application.DoEvents();
            Application.ThreadException -= failed;
            Assert.Null(failure);
            // Loading the host's default component settings must leave the viewer's business with
            // lab-scope settings.
            viewer.LoadSettings(Program.DefaultComponentSettings());
            Assert.Equal(ScopeType.ScopeType_LabScope, Business(viewer.Form).ScopeSettings.ScopeType);
        }
    }
}
