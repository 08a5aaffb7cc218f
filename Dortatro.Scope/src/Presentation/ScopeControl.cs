/*
 * Hosts the scope display and its tool strips as one Windows Forms user control, and sits between
 * the user and an IScopeBusiness object. User actions come back to it through command interfaces
 * that the constructor hands to every child control. It opens modal settings dialogs and routes
 * saving, printing, zooming and playback calls to the business object. Business events arrive on
 * other threads and are marshalled onto the UI thread before they touch the frame, tool strips or
 * open dialogs. The shared state is scopeSettings, colorSettings, lastWaveforms and
 * zoomFocusPosition. The ScopeBusiness and ScopeSettings setters must run before dialogs, zooming
 * or saving are used.
 */
#region Using Directives

using Microsoft.Win32;

using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Common.Library.Interfaces;
using Dortatro.Scope.Common.Library.Properties;
using Dortatro.Scope.Presentation.Interfaces;

using DortaTro.Interfaces.DaqDisplay;
using DortaTro.Interfaces.Host;
using DortaTro.Interfaces.PeripheralManager;

using TALTANOR.PrintService.Interface;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

#endregion

namespace Dortatro.Scope.Presentation
{
    public partial class ScopeControl : UserControl, IScopePresentation, IScopePresentationCommands,
                                        IScopePresentationPlaybackCommands
    {
        #region Properties

        /// <summary>
        /// Copied into numberOfHorizontalDivisions by the constructor. It is the frame's horizontal
        /// division count for every sweep except the ignition parade sweep, which uses the cylinder
        /// count instead.
        /// </summary>
        private const int                               NumberHorizontalDivisions       = 10;
        private const int                               ToolStripContainerVerticalSpace = 0;
        /// <summary>
        /// BottomToolStripResize pins the bottom tool strip panel to this height on every resize.
        /// It also sizes the playback strip to match the panel.
        /// </summary>
        private const int                               BottomToolStripPanelHeight      = 54;
        /// <summary>
        /// Image keys handed to cmdManager.AddCommand as each command bar button is created, one
        /// key per button.
        /// </summary>
        private const string                            ImageKeyConfigurationButton     = "setup";
        private const string                            ImageKeyDataDisplayButton       = "view_data";
        private const string                            ImageKeyCursorsButton           = "cursors";
        private const string                            ImageKeyRefreshButton           = "refresh";
        private const string                            ImageKeyFileButton              = "file";
        private const string                            ImageKeyPrintButton             = "print";
        private const string                            ImageKeyPowerOffButton          = "power_off";
        /// <summary>
        /// Command ids passed as the last AddCommand argument, one per button. Each string equals
        /// its constant's name.
        /// </summary>
        private const string                            CommandIdConfigurationButton    = "CommandIdConfigurationButton";
        private const string                            CommandIdDataDisplayButton      = "CommandIdDataDisplayButton";
        private const string                            CommandIdCursorsButton          = "CommandIdCursorsButton";
        private const string                            CommandIdRefreshButton          = "CommandIdRefreshButton";
        private const string                            CommandIdFileButton             = "CommandIdFileButton";
        private const string                            CommandIdPrintButton            = "CommandIdPrintButton";
        private const string                            CommandIdPowerOffButton         = "CommandIdPowerOffButton";

        /// <summary>
        /// Leftmost tool strip in the top panel. It receives the presentation commands, the
        /// settings commands and the scope settings like the other strips.
        /// </summary>
        private Preferences                             preferences;
        /// <summary>
        /// Set to this control in the constructor. It is handed to the zoom form, the LS trigger
        /// form and the setup form, and the data display and zoom code call through it.
        /// </summary>
        private IScopePresentationPlaybackCommands      playbackCommands;
        /// <summary>
        /// Set only through the ScopeBusiness setter, which ignores null. The Start, Stop and
        /// Request wrappers check it for null. ZoomIn, ZoomOut, Zoom, the save entry points and the
        /// buffer-size properties use it without a check, so the setter must run before those are
        /// reached.
        /// </summary>
        private IScopeBusiness                          scopeBusiness;
        /// <summary>
        /// Replaced as a whole by the ScopeSettings setter, normally from UpdateScopeSettings.
        /// Dialog openers, SaveNotAvailable and AddScopeCommandBarButtons read it without a null
        /// check.
        /// </summary>
        private ScopeSettings                           scopeSettings;
        /// <summary>
        /// Rebuilt by UpdateColorScheme and HandleInvertColors from hardwareType and a colour
        /// scheme. It is handed to child controls and to each dialog as the dialog opens.
        /// </summary>
        private ColorSettings                           colorSettings;
        /// <summary>
        /// The waveform list last handed to the frame. UpdateWaveformData merges partial updates
        /// into it. When it is null, the next update replaces it instead of merging, which is why
        /// cleanup and several playback transitions set it to null.
        /// </summary>
        private WaveformList                            lastWaveforms;
        /// <summary>
        /// True when the selected trigger source is not none. It is recomputed in the ScopeSettings
        /// setter and passed to WaveformsUpdate when partial waveforms are merged.
        /// </summary>
        private bool                                    isTriggered;
        /// <summary>
        /// Units used by the setup dialogs and by the units used on the display. Both are loaded
        /// from configuration in the constructor and written back by their property setters.
        /// </summary>
        private ShowUnits                               showTraceScaleSetupAs;
        private ShowUnits                               showTraceScaleDisplayAs;
        private IScopeConfiguration                     configuration;
        private DescriptionForm                         descriptionForm;
        private ZoomForm                                zoomForm;
        /// <summary>
        /// Last activation status from the controller. It decides whether the zoom form is owned by
        /// this control or floats without an owner.
        /// </summary>
        private bool                                    isActivated = false;
        /// <summary>
        /// Only stored here. UpdateZoomFormVisibilityAndOwner reads it, so a new meter state takes
        /// effect on the next activation change.
        /// </summary>
        private MeterState                              meterState;
        /// <summary>
        /// Handshake between UpdateWaveformData and CleanupWaveForm. pendingWaveform is set when a
        /// waveform is queued to the UI thread. If a cleanup runs while it is set, dropNextWaveform
        /// makes the queued waveform be discarded, so stale data is not drawn over the cleared
        /// display. Each UI-thread waveform pass resets both flags.
        /// </summary>
        private bool                                    dropNextWaveform;
        private bool                                    pendingWaveform;
        /// <summary>
        /// Set through the ScopeInstanceType property. It keys the save directory stored in
        /// configuration and is passed to frameControl.IsViewerRestricted.
        /// </summary>
        private ScopeInstanceType                       instanceType;
        /// <summary>
        /// Copied from each playback status event. IsPlaying and IsRecording expose them, and
        /// UpdateWaveformData reads isRecording.
        /// </summary>
        private bool                                    isPlaying;
        private bool                                    isRecording;
        /// <summary>
        /// Each dialog field is created on demand by its Show method, shown modally, then disposed
        /// and set to null. So a field is normally non-null only while its dialog is open, and the
        /// forwarding setters test both null and Disposed before touching one.
        /// </summary>
        private PreferenceForm                          preferenceForm;
        private TraceForm                               traceForm;
        private TraceProbeForm                          traceProbeForm;
        private TraceScaleForm                          traceScaleForm;
        private ManualThresholdForm                     manualThresholdForm;
        private SweepForm                               sweepForm;
        private ViewForm                                viewForm;
        /// <summary>
        /// These record the tab index the user left selected when the view, setup or trace dialog
        /// closed.
        /// </summary>
        private ViewTabs                                viewTab = 0;
        private TriggerFormLS                           triggerFormLS;
        private TriggerFormIS                           triggerFormIS;
        private SetupForm                               setupForm;
        private SetupTabs                               setupTab = 0;
        private TraceTabs                               traceTabs = 0;
        private CylinderForm                            cylinderForm;
        private FiringOrderForm                         firingOrderForm;
        /// <summary>
        /// Vertical division count pushed to the frame, the settings strip and the trace and
        /// trace-scale dialogs. Nothing in this class changes it from 10.
        /// </summary>
        private int                                     numberOfVeriticalDivisions   = 10;
        private int                                     numberOfHorizontalDivisions  = 10;
        /// <summary>
        /// Drawing order of the traces. UpdateScopeSettings updates it with the id of the trace
        /// that caused the change, and the ScopeSettings setter hands it to the frame.
        /// </summary>
        private TraceZOrder                             traceZOrder = new TraceZOrder(new TraceList());
        /// <summary>
        /// Obtained from ServiceBroker in the constructor. ClearScopeCommandbarButton tolerates
        /// null here, but AddScopeCommandBarButtons and EnableDisablePowerOffButton call it
        /// directly.
        /// </summary>
        private ICommandManager2                        cmdManager;
        /// <summary>
        /// Command bar and breadcrumb context for this scope, set through CommandBarContextKey.
        /// Every AddCommand, RemoveCommand, CommitChange, StepBack and StepForward call passes it.
        /// </summary>
        private int                                     contextKey;
        /// <summary>
        /// Cursor drawing order, synchronized with the settings' cursor list each time
        /// ScopeSettings is set.
        /// </summary>
        private CursorZOrder                            cursorZOrder = new CursorZOrder();
        /// <summary>
        /// Handles returned by AddCommand. They are kept so their Executed handlers can be detached
        /// and the commands removed when the command bar is rebuilt.
        /// </summary>
        private ICommand2                               cmdConfiguration;
        private ICommand2                               cmdDataDisplay;
        private ICommand2                               cmdCursors;
        private ICommand2                               cmdRefresh;
        private ICommand2                               cmdFile;
        private ICommand2                               cmdPrint;
        private ICommand2                               cmdPowerOff;
        /// <summary>
        /// Bitmap being printed. PrintPage sets it and disposes it after handing it to the print
        /// service. PrintDocument_PrintPage also disposes it after drawing a page.
        /// </summary>
        Bitmap screenCapture;
        /// <summary>
        /// True when only the control's area is printed. In that case PrintDocument_PrintPage draws
        /// the breadcrumb trail above the image and vehicle details below it.
        /// </summary>
        private bool                                    printHeaderFooter;
        /// <summary>
        /// Supplied by the host. The breadcrumb update helpers use it to replace the last trail
        /// node after a probe or sweep change, and do nothing while it is null.
        /// </summary>
        private BreadcrumbTrailManager                  breadcrumbTrailManager;
        private AboutForm                               aboutBox;
        /// <summary>
        /// Starts unknown and is updated by hardware-layer events and by settings changes. It
        /// selects the colour set, the power off button, the dialog constructors' variant and the
        /// extension used for saving the configuration.
        /// </summary>
        private ScopeHardwareType                       hardwareType = ScopeHardwareType.ScopeHardwareType_Unknown;
        /// <summary>
        /// Set by each save entry point just before SaveFile. It selects the dialog filter, the
        /// default extension and which business save method runs.
        /// </summary>
        private DefaultExtType                          defaultExtType = DefaultExtType.vss;

        /// <summary>
        /// Buffer position the zoom centres on. RequestWaveform changes this object's Value in
        /// place, while the ZoomFocusPosition setter and Zoom replace the object itself.
        /// </summary>
        private BufferPosition                          zoomFocusPosition = new BufferPosition(0);
        /// <summary>
        /// While true, the next zoom request made through ShowModelessZoomForm or ZoomOut resets
        /// the focus to the middle of the buffer and zooms fully out. UpdatePlaybackStatus sets it
        /// again whenever recording is active.
        /// </summary>
        private bool                                    forceFirstZoomToZoomOut = true;

        // Containers
        private IContainer                              components;

        // Controls
        private ToolStrip                               toolStripFill;
        /// <summary>
        /// Child controls created in InitializeComponent. OnSizeChanged lays them out again by
        /// hand.
        /// </summary>
        private ToolStripContainer                      toolStripContainer;
        private FrameControl                            frameControl;
        private SettingsToolStrip                       settingsToolStrip;
        private ViewToolStrip                           viewToolStrip;
        private CommandToolStrip                        commandToolStrip;
        private PlaybackToolStrip                       playbackToolStrip;

        //Verdict 2.0 - Stop merging waveform with recorded over written data.
        //Default scopemode(s) do merge and therefore is true
        //The merge occurs in the methdod WaveFormsUpdate of the WaveformList class
        private bool                                    mergePartialWaveforms = true;

        /// <summary>
        /// Set by the host while the scope shuts down. It stops playback status updates from
        /// enabling or disabling the power off command.
        /// </summary>
        public bool                                     IsScopeClosing { get; set; }

        #endregion

        #region Construction and Initialize

        /// <summary>
        /// The order matters here. Children must exist before they are configured, the saved units
        /// and layout are applied before the children receive their command sinks, and colours are
        /// built before the event handlers are attached.
        /// </summary>
        public ScopeControl()
        {
            // Every later line uses child controls created here, so this call has to come first.
            InitializeComponent();
            toolStripContainer.BottomToolStripPanel.BackColor = Color.Black;
            
            
            // The cast throws if the broker returns an object of another type. A null result
            // passes the cast and only fails later, when commands are added.
            cmdManager = (ICommandManager2)ServiceBroker.GetService(typeof(ICommandManager2));
            // Shared configuration store. It is read here for the units and layout and written
            // back by the Grid, units and layout setters.
            configuration = ScopeConfiguration.Instance;


            // Stored as a field so the ScopeSettings setter can restore 10 divisions after an
            // ignition parade sweep ends.
            numberOfHorizontalDivisions = NumberHorizontalDivisions;
            
            // The configuration stores units as integers, so the value is cast to ShowUnits.
            showTraceScaleSetupAs = (ShowUnits)configuration.GetDisplayUnitsSetting(DisplayUnitsSettings.DisplayUnitsSettings_Setup);
            settingsToolStrip.ShowTraceScaleSetupAs = showTraceScaleSetupAs;

            if ((traceForm != null) &&
                !traceForm.Disposed)
            {
                traceForm.ShowTraceScaleSetupAs = showTraceScaleSetupAs;
            }
            // Display units go only to the frame, while setup units go to the settings strip and
            // the trace dialog.
            showTraceScaleDisplayAs = (ShowUnits)configuration.GetDisplayUnitsSetting(DisplayUnitsSettings.DisplayUnitsSettings_Display);
            frameControl.ShowTraceScaleDisplayAs = showTraceScaleDisplayAs;

            bool allInOne;
            int rows;
            int columns;
            // Restores the saved layout as three values, all in one, rows and columns, and applies
            // them to the frame.
            configuration.GetLayoutSettings(out allInOne, out rows, out columns);
            frameControl.SetRowsColumns(allInOne, rows, columns);

            // Now that we are sure the presentation has been initialized, initialize all objects having to do
            // with that initialization.
            frameControl.PlaybackCommands = this;
            // Every child gets this control as its command sink. The tool strips and the frame
            // then call back into this class, which forwards the calls to the business object.
            playbackToolStrip.PlaybackCommands = this;
            settingsToolStrip.PlaybackCommands = this;
            settingsToolStrip.ScopePresentationCommands = this;
            commandToolStrip.PlaybackCommands = this;
            frameControl.ScopePresentationCommands = this;
            viewToolStrip.ScopePresentationCommands = this;
            preferences.ScopePresentationCommands = this;
            commandToolStrip.PresentationCommands = this;
            playbackToolStrip.ScopePresentationCommands = this;
            playbackCommands = this;
            

            // The frame and the settings strip must agree on the division count so scale values
            // line up with the grid.
            frameControl.NumberOfVerticalDivisions = numberOfVeriticalDivisions;
            settingsToolStrip.NumberOfVerticalDivisions = numberOfVeriticalDivisions;

            if ((traceForm != null) &&
                 !traceForm.Disposed)
            {
                traceForm.NumberOfVerticalDivisions = numberOfVeriticalDivisions;
            }
            
            frameControl.NumberOfHorizontalDivisions = numberOfHorizontalDivisions;

            // HandleInvertColors builds colorSettings for the current invert state.
            // UpdateColorScheme then builds the matching scheme again and pushes it to the frame
            // and settings strip, with no refresh because the control is not shown yet.
            bool currentInvertColors =frameControl.InvertColors;
            HandleInvertColors(currentInvertColors);
            ColorScheme scheme = (currentInvertColors) ? ColorScheme.Inverse : ColorScheme.Default;
            UpdateColorScheme(scheme, false);
            // The command strip gets colorSettings here. UpdateColorScheme does not forward later
            // changes to it.
            commandToolStrip.ColorSettings = colorSettings;
            commandToolStrip.ScopePresentationCommands = this;

            // Plot size changes are forwarded to dependents, bottom panel resizes are re-pinned,
            // and colour scheme choices on the command strip are applied. Dispose detaches only
            // the colour scheme handler.
            frameControl.OnPlotSizeEvent += FrameControlOnPlotSizeEvent;
            toolStripContainer.BottomToolStripPanel.Resize += BottomToolStripResize;
            commandToolStrip.OnColorSchemeChangeEvent += OnChangeColorSchemeEventHandler;
        }

        /// <summary>
        /// Pins the control to the parent's origin. Any move is snapped back to (0,0), which raises
        /// LocationChanged once more; that second call finds (0,0) and stops.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            Point currentLocation = Location;
            if (currentLocation.X != 0 || Location.Y != 0)
                Location = new Point(0, 0);
            base.OnLocationChanged(e);
        }

        /// <summary>
        /// A scheme change from the command strip is ignored while colours are inverted, so that
        /// strip cannot override the inverted display. Changes from any other sender, such as the
        /// view dialog, are applied whenever they arrive.
        /// </summary>
        protected void OnChangeColorSchemeEventHandler(object sender, ColorScheme colorScheme)
        {
            if (sender == commandToolStrip)
            {
               if(!(frameControl.InvertColors))
                UpdateColorScheme(colorScheme, true);
            }
            else
                UpdateColorScheme(colorScheme, true);
        }

        /// <summary>
        /// The playback strip and an open trace dialog need the plot's pixel size to map positions
        /// onto the graph.
        /// </summary>
        protected void FrameControlOnPlotSizeEvent(object graphControl, SizeEventArgs eventArgs)
        {
            Size size = frameControl.PlotSize;
            playbackToolStrip.GraphSize = size;
            if ((traceForm != null) &&
                 !traceForm.Disposed)
            {
                traceForm.GraphSize = size;
            }
        }

        /// <summary>
        /// Re-lays out the control by hand after each resize. The frame fills the content panel,
        /// the container fills the control, and the four top strips are placed left to right, each
        /// at the right edge of the previous one. For example, preferences 225 wide at x=0 puts the
        /// settings strip at x=225.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // Somehow the frameControl gets detached from the toolStripContainer when this presentation gets resized.
            // 'Seems to be a .NET Framesork or ToolStripContainer problem. The fix below forces the frameControl to
            // remain docked with the toolStripContainer.

            frameControl.Location = new Point(0, 0);
            // The content panel's size is read before the container is resized on the next line,
            // so the frame takes the panel size from before this resize.
            frameControl.Size = new Size(toolStripContainer.ContentPanel.Size.Width, toolStripContainer.ContentPanel.Size.Height);
            toolStripContainer.Size = new Size(Width, Height);
            preferences.Location = new Point(0, 0);
            settingsToolStrip.Location = new Point(preferences.Width + preferences.Location.X, 0);
            viewToolStrip.Location = new Point(settingsToolStrip.Width + settingsToolStrip.Location.X, 0);
            commandToolStrip.Location = new Point(viewToolStrip.Width + viewToolStrip.Location.X, 0);
            toolStripFill.Location = new Point(commandToolStrip.Width + commandToolStrip.Location.X, 0);

        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

        }
                
        /// <summary>
        /// Creates a new factory for the current hardwareType, so the same scheme gives different
        /// colours per hardware. The result goes to the frame, the settings strip and an open trace
        /// dialog, and refresh repaints the whole control.
        /// </summary>
        protected void UpdateColorScheme(ColorScheme colorScheme, bool refresh)
        {

                ColorSettingsFactory colorFactory = new ColorSettingsFactory(hardwareType);
                colorSettings = colorFactory.GetColorSettings(colorScheme);
                frameControl.ColorSettings = colorSettings;
                settingsToolStrip.ColorSettings = colorSettings;

                if (traceForm != null && !traceForm.Disposed)
                {
                    traceForm.ColorSettings = colorSettings;
                }

                if (refresh)
                {
                    Refresh();
                }

        }

        #endregion

        #region Event handlers
        
        
        
        /// <summary>
        /// Setting the height inside the Resize handler raises Resize again only if the height
        /// actually changed, so this settles after at most one extra pass.
        /// </summary>
        private void BottomToolStripResize(Object sender, EventArgs e)
        {
            toolStripContainer.BottomToolStripPanel.Height = BottomToolStripPanelHeight;
            // Minimum and maximum are set to the panel's size, so the playback strip cannot take
            // any other size than the panel.
            playbackToolStrip.MaximumSize = new Size(toolStripContainer.BottomToolStripPanel.Size.Width, toolStripContainer.BottomToolStripPanel.Size.Height);
            playbackToolStrip.MinimumSize = new Size(toolStripContainer.BottomToolStripPanel.Size.Width, toolStripContainer.BottomToolStripPanel.Size.Height);
        }

        /// <summary>
        /// Chooses the configuration file extension from the hardware: OBDELIA_M2 gives v2c, and
        /// LSPI, M4 and M5 give vsc. GEP_2channel and any other type leave defaultExtType as the
        /// last save set it.
        /// </summary>
        public void ScopeBusiness_OnSaveConfiguration()
        {
            switch (hardwareType)
            {
                case ScopeHardwareType.ScopeHardwareType_OBDELIA_M2:
                  defaultExtType = DefaultExtType.v2c;
                  break;
                case ScopeHardwareType.ScopeHardwareType_LSPI:
	              case ScopeHardwareType.ScopeHardwareType_M4:
	              case ScopeHardwareType.ScopeHardwareType_M5:
                  defaultExtType = DefaultExtType.vsc;
                  break;
                case ScopeHardwareType.ScopeHardwareType_GEP_2channel:
                  break;
                default:
                  break;
            }
            SaveFile();
        }

        /// <summary>
        /// Asks for a description, shows a modeless saving notice and records the target directory.
        /// It then saves with up to three alternate names. If the data ended up under another name,
        /// the user is told which one; if every attempt failed, an error box is shown.
        /// </summary>
        private void SaveScopeData(SaveWithRecoveryDelegate saveDelegate, string filename)
        {
            descriptionForm = new DescriptionForm();
            descriptionForm.ColorSettings = colorSettings;

            if (descriptionForm.ShowDialog() == DialogResult.OK)
            {
                ScopeMessageBox msgBox = new ScopeMessageBox();
                msgBox.StartPosition = FormStartPosition.CenterScreen;
                msgBox.ShowModeless(null, Dortatro.Scope.Presentation.Properties.Resources.SavingDataMessage, Dortatro.Scope.Presentation.Properties.Resources.SavingDataTitle, MessageBoxIcon.Asterisk);
                Refresh();
                Cursor = Cursors.WaitCursor;

                Exception initialEx = null;
                
                try
                {
                    // The directory is stored before the save is tried, so the next save dialog
                    // opens there even if this save fails.
                    configuration.SetSaveDirectory(instanceType, Path.GetDirectoryName(filename));
					// Returns the name the data was actually written to. It differs from filename
					// only after at least one failed attempt.
					string finalFilename = SaveWithRecovery(saveDelegate, filename, descriptionForm.DescriptionText, out initialEx);
                    if (finalFilename != filename)
                    {
                        // Splits the final path into errorSavdFileName and filePath, which the
                        // recovery message then reads.
                        GetErrorSavedFileName(finalFilename);
                        // initialEx is set here, because the returned name only changes after a
                        // caught exception.
                        ShowSavingFileRecoveryMsgBox(ref msgBox, filename, initialEx.Message);
                    }
                }
                catch
                {
                    // Reached when all attempts failed and SaveWithRecovery rethrew. The out
                    // parameter is assigned inside that method, so initialEx holds the first
                    // failure. If an earlier step threw, it stays null and the error box shows no
                    // detail.
                    GetErrorSavedFileName(filename);
                    ShowErrorSavingFileMsgBox(ref msgBox, initialEx);
                }
                

                // Runs after success, after recovery and after failure, and closes whichever
                // message box msgBox now refers to, including a replacement created by the
                // helpers.
                Cursor = Cursors.Default;
                descriptionForm = null;
                msgBox.Close();
                msgBox = null;

            }
            
        }

        /// <summary>
        /// Single frame save. If the buffer is empty, the user is told why instead of being shown a
        /// file dialog.
        /// </summary>
        public void ScopeBusiness_OnSaveSingleFrame()
        {
            defaultExtType = DefaultExtType.vss;
            // A zero buffer size means nothing was captured, and SaveNotAvailable picks a message
            // that fits this save type.
            if(scopeBusiness.BufferSize.Value == 0) {
                SaveNotAvailable();
            } else {
            SaveFile();
            }
        }

        /// <summary>
        /// All frames save, with the same empty-buffer guard.
        /// </summary>
        public void ScopeBusiness_OnSaveAllFrames()
        {
            defaultExtType = DefaultExtType.vsm;
            if(scopeBusiness.BufferSize.Value == 0) {
                SaveNotAvailable();
            } else {
            SaveFile();
            }
        }

        /// <summary>
        /// Snapshot save. SaveFile offers the all-frames filter for it but routes it to
        /// SaveSnapshot.
        /// </summary>
        public void ScopeBusiness_OnSaveSnapshot()
        {
            defaultExtType = DefaultExtType.vsp;
            if(scopeBusiness.BufferSize.Value == 0) {
                SaveNotAvailable();
            } else {
            SaveFile();
            }
        }

        /// <summary>
        /// Picks the warning text. The ignition scope has its own message. Otherwise, a buffer and
        /// frame both zero gives the no-data message, with a snapshot variant for vsp. Any non-zero
        /// frame gives the no-communication message. Called with a zero buffer, that last branch
        /// needs a non-zero frame size.
        /// </summary>
        public void SaveNotAvailable()
        {
            string codeSaveMsg = string.Empty;
            switch (scopeSettings.ScopeType)
            {
                case ScopeType.ScopeType_IgnitionScope:
                    codeSaveMsg = Dortatro.Scope.Presentation.Properties.Resources.IgnitionNoDataNoSave;
                    break;
                default:
                    // For v2c and vsc the inner switch has no case, so codeSaveMsg stays empty
                    // when both sizes are zero.
                    if ((scopeBusiness.BufferSize.Value == 0) && (scopeBusiness.FrameSize.Value == 0))
                    {
                 
                    switch (defaultExtType)
                    {
                        case DefaultExtType.vss:
                        case DefaultExtType.vsm:
                            codeSaveMsg = Dortatro.Scope.Presentation.Properties.Resources.ScopeNoDataNoSave;
                            break;
                        case DefaultExtType.vsp:
                            codeSaveMsg = Dortatro.Scope.Presentation.Properties.Resources.ScopeNoDataNoSnapshot;
                            break;
                    }
                    }
                    else
                    {
                    codeSaveMsg = Dortatro.Scope.Presentation.Properties.Resources.ScopeNoCommNoSave;
                    }
                    break;
            }

          ScopeMessageBox msgBox = new ScopeMessageBox();
          msgBox.StartPosition = FormStartPosition.CenterParent;
 
          msgBox.Show(null, codeSaveMsg, Dortatro.Scope.Presentation.Properties.Resources.WarningCaption, 
              MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Builds the save dialog for defaultExtType and, on OK, passes the chosen path to the
        /// matching business save method through SaveScopeData. The extension set here only affects
        /// the dialog; the file content depends on the save method chosen in the second switch.
        /// </summary>
        public void SaveFile()
        {
            // Adding code to save file to the passed directory
            string strFile = string.Empty;
            // Each instance type keeps its own last save directory in configuration.
            string initialDirectory = configuration.GetSaveDirectory(instanceType);
            
            // Create new SaveFileDialog object
            SaveFileDialog                              myDlg = new SaveFileDialog();
            myDlg.InitialDirectory                        = initialDirectory;
            // Default file extension
            myDlg.FilterIndex                           = 1;
            // RestoreDirectory puts the process's current directory back after the dialog closes.
            myDlg.RestoreDirectory                      = true;

            switch (defaultExtType)
            {
                case DefaultExtType.v2c:
                  // Every case sets a filter and DefaultExt, and the enum name gives the
                  // extension; for example DefaultExtType.v2c.ToString() is "v2c".
                  myDlg.Filter                                = Dortatro.Scope.Presentation.Properties.Resources.ScopeControl_SaveVerdictConfigFilter;
                  myDlg.DefaultExt = DefaultExtType.v2c.ToString();
                  break;
                case DefaultExtType.vsc:
                    myDlg.Filter = Dortatro.Scope.Presentation.Properties.Resources.ScopeControl_SaveVerusConfigFilter;
                    myDlg.DefaultExt = DefaultExtType.vsc.ToString();
                  break;
                case DefaultExtType.vss:
                    myDlg.Filter = Dortatro.Scope.Presentation.Properties.Resources.ScopeControl_SaveSingleFrameFilter;
                    myDlg.DefaultExt = DefaultExtType.vss.ToString();
                  break;
                case DefaultExtType.vsm:
                case DefaultExtType.vsp:
                    myDlg.Filter = Dortatro.Scope.Presentation.Properties.Resources.ScopeControl_SaveAllFramesFilter;
                    // Snapshots share the all-frames filter and default to the vsm extension.
                    myDlg.DefaultExt = DefaultExtType.vsm.ToString();
                  break;
            }


        // Renames upper-case saved files in the initial directory to lower case before the dialog
        // lists them.
        ChangeFileExtToLowercase(initialDirectory);

        // Show the Dialog.
        if (myDlg.ShowDialog() == DialogResult.OK)
        {
        strFile = myDlg.FileName;
        
            // Each business method is converted to SaveWithRecoveryDelegate, so it must take a
            // file path and a description string.
            switch (defaultExtType)
            {
                case DefaultExtType.v2c:
                case DefaultExtType.vsc:
                    SaveScopeData(scopeBusiness.SaveConfiguration, strFile);
                    break;
                case DefaultExtType.vss:
                    SaveScopeData(scopeBusiness.SaveSingleFrame, strFile);
                    break;
                case DefaultExtType.vsm:
        SaveScopeData(scopeBusiness.SaveAllFrames, strFile);
                    break;
                case DefaultExtType.vsp:
                    SaveScopeData(scopeBusiness.SaveSnapshot, strFile);
                    break;
            }
        }

        }

        /// <summary>
        /// Tries the requested name first and, after each failure, the next free alternate. With
        /// C:\d\run.vsm failing each time, the attempts go to run.vsm, run(1).vsm, run(2).vsm and
        /// run(3).vsm; the fourth failure rethrows. Alternates that already exist as files are
        /// skipped.
        /// </summary>
        private string SaveWithRecovery(SaveWithRecoveryDelegate saveDelegate, string file, string description, out Exception initialEx)
        {
            string retname = file;
            int altname = 0;
            Exception ex = null;
            initialEx = null;

            // Four attempts in total: the original name plus three alternates.
            for (int recoveryAttempt = 0; recoveryAttempt < 4; ++recoveryAttempt)
            {
                try
                {
                    // ex is cleared before each attempt, so a success after earlier failures ends
                    // the loop.
                    ex = null;
                    saveDelegate.Invoke(retname, description);
                }
                catch (Exception e)
                {
                    // Only the first failure is kept for the recovery message. Later failures
                    // overwrite ex, so the last one is the one rethrown.
                    if (initialEx == null)
                    {
                        initialEx = e;
                    }
                    ex = e;
                    // Computed even after the fourth failure, but that name is never tried because
                    // the loop ends.
                    retname = GetAlternateFilename(file, ref altname);
                }

                if (ex == null)
                {
                    break;
                }
            }

            if (ex != null)
            {
                // The last failure goes back to SaveScopeData, whose catch shows the error box.
                throw ex;
            }

            return retname;
        }

        /// <summary>
        /// Builds "directory\name(N).ext" and raises the caller's counter until no file with that
        /// name exists. With counter 0 and run(1).vsm already present, the call returns run(2).vsm
        /// and leaves the counter at 2, so the next call starts from 3.
        /// </summary>
        private string GetAlternateFilename(string basefile, ref int altNameCount)
        {
            //Generate new filename
            string filename = basefile;
            do
            {
                // The counter is shared across calls through ref, so successive alternates never
                // reuse a number within one save.
                filename = string.Format("{0}({1}){2}", Path.Combine(Path.GetDirectoryName(basefile), Path.GetFileNameWithoutExtension(basefile)), ++altNameCount, Path.GetExtension(basefile));
            } while (File.Exists(filename));

            return filename;
        }


        /// <summary>
        /// Prints through the same path as the command bar Print button.
        /// </summary>
        public void ScopeBusiness_OnPrint()
        {
            Print();
        }

        /// <summary>
        /// Opens the setup dialog with the Units tab selected.
        /// </summary>
        public void ScopeBusiness_OnShowSetupUnits()
        {
            ShowSetupForm((int)SetupTabs.Units);
        }

        /// <summary>
        /// Opens the setup dialog on the Snapshot tab.
        /// </summary>
        public void ScopeBusiness_OnShowSetupSnapshot()
        {
            ShowSetupForm((int)SetupTabs.Snapshot);
        }

        /// <summary>
        /// Opens the setup dialog on the Ignition tab.
        /// </summary>
        public void ScopeBusiness_OnShowSetupIgnition()
        {
            ShowSetupForm((int)SetupTabs.Ignition);
        }

        public void ScopeBusiness_OnShowAbout()
        {

        }


        /// <summary>
        /// The flag is stored before the zoom form update, which reads it to choose ownership.
        /// </summary>
        public void ScopeController_OnActivationStatusChange(bool isActivated)
        {
            this.isActivated = isActivated;

            UpdateZoomFormVisibilityAndOwner();

            settingsToolStrip.ActivationStatusChange(isActivated);
        }

        /// <summary>
        /// Zoom form visibility does not change here; the new state is used on the next activation
        /// change.
        /// </summary>
        public void MeterStateChanged(MeterState meterState)
        {
            this.meterState = meterState;
        }

        /// <summary>
        /// Activated: the zoom form is shown with this control as owner. Deactivated and the meter
        /// not started: it is shown without an owner behind other windows. Deactivated and the
        /// meter started: it is hidden. Nothing happens if there is no live zoom form.
        /// </summary>
        private void UpdateZoomFormVisibilityAndOwner()
        {
            if ((zoomForm != null) &&
               !zoomForm.Disposed)
            {
                bool showZoomForm = (meterState != MeterState.MeterState_Started);

                if (isActivated || showZoomForm)
                {
                    if (!isActivated)
                    {
                        if (zoomForm.Owner != null)
                        {
                            // An owned form stays above its owner, so the owner is cleared while
                            // the form is hidden. The form is then shown on its own and sent to
                            // the back.
                            zoomForm.Visible = false;
                            zoomForm.Owner = null;
                            zoomForm.Show();
                            zoomForm.SendToBack();
                        }
                        else
                        {
                            zoomForm.Visible = true;
                        }
                    }
                    else if (zoomForm.Owner == null)
                    {
                         // Hidden first so it can be shown again with this control as owner, which
                         // keeps it above the scope while active.
                         zoomForm.Visible = false;
                         zoomForm.Show(this);
                         zoomForm.BringToFront();

                    }
                    else
                    {
                        zoomForm.Visible = true;
                    }
                }
                else
                {
                    zoomForm.Visible = false;
                }
            }
        }

        /// <summary>
        /// Colours are rebuilt only when the hardware type actually changes, because the colour
        /// factory is keyed by hardware. The frame always receives the type.
        /// </summary>
        public void ScopeHardwareSwitcher_OnHardwareLayerChanged(Object scopeHardwareSwitcher, HardwareLayerChangedEventArgs eventArgs)
        {
            ScopeHardwareType prevHardwareType = hardwareType;
            hardwareType = eventArgs.HardwareType;

            if (frameControl != null)
            {
                frameControl.HardwareType = hardwareType;
                if (hardwareType != prevHardwareType)
                {
                    ColorScheme scheme = (frameControl.InvertColors) ? ColorScheme.Inverse : ColorScheme.Default;
                    UpdateColorScheme(scheme, true);
                }
            }
        }

        #endregion

        #region IScopePresentation Implementation

        public Size PlotSize
        {
            get
            {
                return frameControl.PlotSize;
            }
        }

        /// <summary>
        /// The component test instance hides the detail panel as soon as the type is set.
        /// </summary>
        public ScopeInstanceType ScopeInstanceType
        {
            set
            {
                instanceType = value;

                if (instanceType == ScopeInstanceType.ScopeInstanceType_ComponentTestScope)
                {
                    DetailVisible = false;
                }
            }
        }

        /// <summary>
        /// The control is itself the command sink it hands to children and dialogs.
        /// </summary>
        public IScopePresentationCommands ScopePresentationCommands
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Registers the scope's buttons in the command bar context and commits once at the end.
        /// Before each handle is replaced, its Executed handler is detached so no handler runs
        /// twice. The digital meter gets no data display, cursors or file button, and only LSPI, M4
        /// and M5 get power off. scopeSettings and cmdManager must be set.
        /// </summary>
        private void AddScopeCommandBarButtons()
        {

            if (cmdConfiguration != null)
            {
                cmdConfiguration.Executed -= ConfigurationButtonExecuted;
            }
            cmdConfiguration = cmdManager.AddCommand(contextKey, Dortatro.Scope.Presentation.Properties.Resources.SettingsToolStrip_ConfigurationButton, ImageKeyConfigurationButton,
                                                     CommandType.CommandType_PushButton, CommandPriority.CommandPriority_Standard, false, CommandIdConfigurationButton);
            cmdConfiguration.Enabled = true;
            cmdConfiguration.Executed += ConfigurationButtonExecuted;

            // The old handle is disabled and detached before the scope type is checked, because
            // for a digital meter no replacement is created.
            if (cmdDataDisplay != null)
            {
                cmdDataDisplay.Enabled = false;
                cmdDataDisplay.Executed -= DataDisplayButtonExecuted;
            }
            if (scopeSettings.ScopeType != ScopeType.ScopeType_DigitalMeter)
            {
                cmdDataDisplay = cmdManager.AddCommand(contextKey, Dortatro.Scope.Presentation.Properties.Resources.SettingsToolStrip_DataDisplayButton, ImageKeyDataDisplayButton,
                                                       CommandType.CommandType_PushButton, CommandPriority.CommandPriority_Standard, false, CommandIdDataDisplayButton);
                cmdDataDisplay.Enabled = true;
                cmdDataDisplay.Executed += DataDisplayButtonExecuted;
            }


            if (cmdCursors != null)
            {
                cmdCursors.Enabled = false;
                cmdCursors.Executed -= CursorsButtonExecuted;
            }
            if (scopeSettings.ScopeType != ScopeType.ScopeType_DigitalMeter)
            {
                cmdCursors = cmdManager.AddCommand(contextKey, Dortatro.Scope.Presentation.Properties.Resources.SettingsToolStrip_CursorsButton, ImageKeyCursorsButton,
                                                    CommandType.CommandType_PushButton, CommandPriority.CommandPriority_Standard, false, CommandIdCursorsButton);
                cmdCursors.Enabled = true;
                cmdCursors.Executed += CursorsButtonExecuted;
            }


            if (cmdRefresh != null)
            {
                cmdRefresh.Executed -= RefreshButtonExecuted;
            }
            cmdRefresh = cmdManager.AddCommand(contextKey, Dortatro.Scope.Presentation.Properties.Resources.ViewToolStrip_RefreshButton, ImageKeyRefreshButton,
                                                CommandType.CommandType_PushButton, CommandPriority.CommandPriority_Standard, false, CommandIdRefreshButton);
            cmdRefresh.Enabled = true;
            cmdRefresh.Executed += RefreshButtonExecuted;



            if (cmdFile != null)
            {
                cmdFile.Enabled = false;
                cmdFile.Executed -= FileButtonExecuted;
            }
            if (scopeSettings.ScopeType != ScopeType.ScopeType_DigitalMeter)
            {
                cmdFile = cmdManager.AddCommand(contextKey, Dortatro.Scope.Presentation.Properties.Resources.CommandToolStrip_FileButtonText, ImageKeyFileButton,
                                                CommandType.CommandType_PushButton, CommandPriority.CommandPriority_Standard, false, CommandIdFileButton);
                cmdFile.Enabled = true;
                cmdFile.Executed += FileButtonExecuted;
            }


            if (cmdPrint != null)
            {
                cmdPrint.Executed -= PrintButtonExecuted;
            }
            cmdPrint = cmdManager.AddCommand(contextKey, Dortatro.Scope.Presentation.Properties.Resources.CommandToolStrip_PrintButtonText, ImageKeyPrintButton,
                                              CommandType.CommandType_PushButton, CommandPriority.CommandPriority_Standard, false, CommandIdPrintButton);
            cmdPrint.Enabled = true;
            cmdPrint.Executed += PrintButtonExecuted;

            // M4/LSPI has power off button
            if ((hardwareType == ScopeHardwareType.ScopeHardwareType_LSPI ||
                 hardwareType == ScopeHardwareType.ScopeHardwareType_M4 ||
                 hardwareType == ScopeHardwareType.ScopeHardwareType_M5))
            {
                if (cmdPowerOff != null)
                {
                    cmdPowerOff.Executed -= PowerOffButtonExecuted;
                }
                // Added as a menu command and left without an Enabled value here;
                // EnableDisablePowerOffButton sets it from each playback status update.
                cmdPowerOff = cmdManager.AddCommand(contextKey, Dortatro.Scope.Presentation.Properties.Resources.CommandToolStrip_PowerOffButtonText, ImageKeyPowerOffButton,
                                                    CommandType.CommandType_Menu, CommandPriority.CommandPriority_Standard, false, CommandIdPowerOffButton);
                cmdPowerOff.Executed += PowerOffButtonExecuted;
            }


            // Registration changes are committed once, after every button has been added.
            cmdManager.CommitChange(contextKey);
        }

 

        /// <summary>
        /// Focus is taken first so the scope holds keyboard focus when the dialog closes.
        /// </summary>
        private void ConfigurationButtonExecuted(object sender, System.EventArgs e)
        {
            Focus();
            ShowPreferenceForm();
        }

        /// <summary>
        /// Successive presses move the detail panel from hidden, to shown at normal size, to
        /// enlarged, and back to hidden. The state is read from frameControl each time, so changes
        /// made elsewhere are respected.
        /// </summary>
        private void DataDisplayButtonExecuted(object sender, System.EventArgs e)
        {
            Focus();
            if (playbackCommands != null)
            {
                if (!DetailVisible)
                {
                    // first time, enlarge the detail control
                    playbackCommands.EnlargeDetailControl(false);
                    // turn ON the detail visible flag so that the detail control will not be enlarged
                    DetailVisible = true;
                }
                else if (DetailVisible)
                {
                    //second time, not enlarged, then enlarge it
                    if (!playbackCommands.IsDetailControlEnlarged())
                    {
                        playbackCommands.EnlargeDetailControl(true);
                    }
                    // third time, already enlarged, turn off the detail control
                    else
                    {
                        DetailVisible = false;
                        playbackCommands.EnlargeDetailControl(false);
                    }
                }
            }
        }

        /// <summary>
        /// The settings strip gets the current plot size before it opens the modeless cursor form
        /// that works over the plot.
        /// </summary>
        private void CursorsButtonExecuted(object sender, System.EventArgs e)
        {
            Focus();
            Size size = frameControl.PlotSize;
            settingsToolStrip.GraphSize = size;
            settingsToolStrip.ShowModelessCursorForm();
        }

        /// <summary>
        /// Resets the digital minimum and maximum readings on the view strip.
        /// </summary>
        private void RefreshButtonExecuted(object sender, System.EventArgs e)
        {
            Focus();
            viewToolStrip.ResetDigitalMinMax();
        }

        /// <summary>
        /// Opens the command strip's file window, from which the save entry points are reached.
        /// </summary>
        private void FileButtonExecuted(object sender, System.EventArgs e)
        {
            Focus();
            commandToolStrip.ShowFileWindow();
        }

        private void PrintButtonExecuted(object sender, System.EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Sent only when the power off command exists, which is limited to LSPI, M4 and M5.
        /// </summary>
        private void PowerOffButtonExecuted(object sender, System.EventArgs e)
        {
            Focus();
            scopeBusiness.PowerOff();
        }

        /// <summary>
        /// The business event handlers below forward to methods that marshal onto the UI thread, so
        /// they may be raised from any thread.
        /// </summary>
        public void ScopeBusiness_OnBusinessWaveformDataUpdate(Object scopeBusiness, WaveformUpdateEventArgs eventArgs)
        {
            UpdateWaveformData(eventArgs);
        }

        public void ScopeBusiness_OnBusinessDigitalDataUpdate(Object scopeBusiness, DigitalUpdateEventArgs eventArgs)
        {
            UpdateDigitalData(eventArgs);
        }

  
        public void ScopeBusiness_OnBusinessRpmDataUpdate(Object scopeBusiness, RpmUpdateEventArgs eventArgs)
        {
            UpdateRpmValues(eventArgs);
        }

        public void ScopeBusiness_OnBusinessIgnitionDigitalDataUpdate(Object scopeBusiness, IgnitionDigitalUpdateEventArgs eventArgs)
        {
            UpdateIgnitionDigitalData(eventArgs);
        }

        /// <summary>
        /// Rebuilds the command bar from scratch, so the set of buttons matches the new scope type
        /// and hardware. Focus then moves to the playback strip.
        /// </summary>
        public void ScopeBusiness_OnLoadSettingsEvent(Object scopeBusiness, EventArgs eventArgs)
        {
          ClearScopeCommandbarButton();
          AddScopeCommandBarButtons();
          playbackToolStrip.Focus();
        }
        
        public void ScopeBusiness_OnScopeSettingsChangeEvent(Object scopeBusiness, ScopeSettingsChangeEventArgs eventArgs)
        {
            UpdateScopeSettings(eventArgs);
        }
        
        public void ScopeBusiness_OnPlaybackSatusUpdate(Object scopeBusiness, PlaybackStatusUpdateEventArgs eventArgs)
        {
            UpdatePlaybackStatus(eventArgs);
        }

        public void ScopeBusiness_OnUpdateBufferValues(Object sender, UpdateBufferValuesEventArgs eventArgs)
        {
            UpdateBufferValues(eventArgs);
        }

        public void ScopeBusiness_OnManualThresholdData(Object sender, ManualThresholdEventArgs eventArgs)
        {
            SetManualThresholdData(eventArgs);
        }

        public void ScopeBusiness_OnCleanupWaveForm(Object sender, EventArgs eventArgs)
        {
            CleanupWaveForm(eventArgs);
        }

        /// <summary>
        /// The about dialog is modal, and it is disposed and released as soon as it closes.
        /// </summary>
        public void ScopeBusiness_OnAboutBoxDataComplete(AboutBoxEventArgs eventArgs)
        {
            aboutBox = new AboutForm();
            aboutBox.Data = eventArgs.AboutData;
            aboutBox.ColorSettings = colorSettings;
            aboutBox.ShowDialog();
            aboutBox.Dispose();
            aboutBox = null;
        }


        #region BusinessHandlers

        /// <summary>
        /// Null is ignored, so a null value keeps the previous business object. Children get it at
        /// once, and open dialogs get it only if they are still alive.
        /// </summary>
        public IScopeBusiness ScopeBusiness
        {
            set
            {
                if (value != null)
                {
                    scopeBusiness = value;
                    frameControl.SettingsCommands = scopeBusiness;
                    settingsToolStrip.SettingsCommands = scopeBusiness;
                    viewToolStrip.SettingsCommands = scopeBusiness;
                    preferences.SettingsCommands = scopeBusiness;
                    commandToolStrip.SettingsCommands = scopeBusiness;

                    if ((traceForm != null) &&
                         !traceForm.Disposed)
                    {
                        traceForm.SettingsCommands = value;
                    }

                    if ((sweepForm != null) &&
                         !sweepForm.Disposed)
                    {
                        sweepForm.SettingsCommands = scopeBusiness;
                    }

                    if ((viewForm != null) &&
                         !viewForm.Disposed)
                    {
                        viewForm.SettingsCommands = scopeBusiness;
                    }

                    if ((setupForm != null) &&
                         !setupForm.Disposed)
                    {
                        setupForm.SettingsCommands = scopeBusiness;
                    }

                    if ((triggerFormIS != null) &&
                         !triggerFormIS.Disposed)
                    {
                        triggerFormIS.SettingsCommands = scopeBusiness;
                    }

                    if ((triggerFormLS != null) &&
                         !triggerFormLS.Disposed)
                    {
                        triggerFormLS.SettingsCommands = scopeBusiness;
                    }

                }
            }
        }

        #endregion //BusinessHandlers

        /// <summary>
        /// Null is ignored. The setter fixes trigger state and division count, syncs the cursor
        /// order, and then fans the same object out to the frame, the tool strips and every live
        /// dialog.
        /// </summary>
        public ScopeSettings ScopeSettings
        {
            set
            {
                if (value != null)
                {
                    scopeSettings = value;
                    // A trigger counts as set whenever the selected trigger's source is anything
                    // other than none.
                    isTriggered = !scopeSettings.Triggers.SelectedTrigger.Source.IsNone();

                    // The parade sweep uses one division per cylinder; for example six cylinders
                    // give six divisions. Any other sweep, or missing ignition data, goes back to
                    // numberOfHorizontalDivisions.
                    if (scopeSettings.Sweep.IsIgnitionParadeSweep())
                    {
                        if (scopeSettings.Ignition != null)
                        {
                            frameControl.NumberOfHorizontalDivisions = (int)scopeSettings.Ignition.NumberOfCylinders;
                        }
                        else
                        {
                            frameControl.NumberOfHorizontalDivisions = numberOfHorizontalDivisions;
                        }
                    }
                    else
                    {
                        frameControl.NumberOfHorizontalDivisions = numberOfHorizontalDivisions;
                    }

                    // Cursor order is synced and both orders are handed over before the frame
                    // receives the settings.
                    cursorZOrder.SynchronizeWithCursors(scopeSettings.Cursors);
                    frameControl.TraceZOrder = traceZOrder;
                    frameControl.CursorZOrder = cursorZOrder;

                    frameControl.ScopeSettings = value;
                    settingsToolStrip.ScopeSettings = value;
                    viewToolStrip.ScopeSettings = value;
                    preferences.ScopeSettings = value;
                    commandToolStrip.ScopeSettings = value;
                    playbackToolStrip.ScopeSettings = value;

                    if ((zoomForm != null) &&
                         !zoomForm.Disposed)
                    {
                        zoomForm.ScopeSettings = value;
                    }

                    if ((traceForm != null) &&
                         !traceForm.Disposed)
                    {
                        // Graph size is set before the settings so the dialog can map values with
                        // the current plot size.
                        traceForm.GraphSize = frameControl.PlotSize;
                        traceForm.ScopeSettings = value;
                    }

                    if ((traceProbeForm != null) &&
                         !traceProbeForm.Disposed)
                    {
                        traceProbeForm.ScopeSettings = value;
                    }

                    if ((traceScaleForm != null) &&
                         !traceScaleForm.Disposed)
                    {
                        traceScaleForm.ScopeSettings = value;
                    }

                    if ((sweepForm != null) &&
                         !sweepForm.Disposed)
                    {
                        sweepForm.ScopeSettings = value;
                    }

                    if ((viewForm != null) &&
                         !viewForm.Disposed)
                    {
                        viewForm.ScopeSettings = value;
                    }

                    if ((setupForm != null) &&
                         !setupForm.Disposed)
                    {
                        setupForm.ScopeSettings = value;
                    }

                    if ((triggerFormIS != null) &&
                         !triggerFormIS.Disposed)
                    {
                        triggerFormIS.GraphSize = frameControl.PlotSize;
                        triggerFormIS.ScopeSettings = value;
                    }

                    if ((triggerFormLS != null) &&
                         !triggerFormLS.Disposed)
                    {
                        triggerFormLS.GraphSize = frameControl.PlotSize;
                        triggerFormLS.ScopeSettings = value;
                    }

                    if ((cylinderForm != null) &&
                         !cylinderForm.Disposed)
                    {
                        cylinderForm.ScopeSettings = value;
                    }

                    if ((firingOrderForm != null) &&
                         !firingOrderForm.Disposed)
                    {
                        firingOrderForm.ScopeSettings = value;
                    }

                }
            }
        }
        #endregion //Event Handlers

        /// <summary>
        /// The host embeds the value returned here, which is this control.
        /// </summary>
        public System.Windows.Forms.Control Control
        {
            get { return this;                                                 }
        }

        /// <summary>
        /// Must be set before commands are added, since every command bar and breadcrumb call
        /// passes it.
        /// </summary>
        public int CommandBarContextKey
        {
            set
            {
                contextKey = value;
            }
        }
        
        
        public BreadcrumbTrailManager BreadcrumbTrailManager
        {
            set
            {
                breadcrumbTrailManager = value;
            }
        }

        /// <summary>
        /// Last breadcrumb node text from the host. It is compared with the preset node names and
        /// tested for a preset file extension before a probe change rewrites the trail.
        /// </summary>
        private string currentBreadcrumbTrail = string.Empty;
        public string CurrentBreadcrumbTrail
        {
            set
            {
                currentBreadcrumbTrail = value;
            }
        }

        /// <summary>
        /// On suspend the modeless zoom and cursor forms are closed. Other power modes are ignored.
        /// </summary>
        public void HandlePowerMode(PowerModes mode)
        {
            if (mode == PowerModes.Suspend)
            {
                RemoveModelessZoomForm();
                settingsToolStrip.RemoveModelessCursorForm();
            }
        }

        /// <summary>
        /// Closing the presentation disposes the control, which also disposes any dialogs still
        /// held.
        /// </summary>
        public void Close()
        {
            Dispose();
        }

        public void HideTopToolStripPanel()
        {
            toolStripContainer.TopToolStripPanel.Hide();
        }

        /// <summary>
        /// Changing the grid also stores it in configuration, so it survives a restart.
        /// </summary>
        public bool Grid
        {
            get
            {
                return frameControl.Grid;
            }

            set
            {
                frameControl.Grid = value;
                configuration.SetDisplaySetting(DisplaySetting.DisplaySetting_Grid, value);
            }
        }

        public bool RpmVisible
        {
            get
            {
                return frameControl.RpmVisible;
            }

            set
            {
                frameControl.RpmVisible = value;
            }
        }

        public bool DigitalISVisible
        {
            get
            {
                return frameControl.DigitalISVisible;
            }

            // The playback strip mirrors the frame's digital panel visibility.
            set
            {
                frameControl.DigitalISVisible = value;
                playbackToolStrip.DigitalISVisible = value;
            }
        }

        public bool InvertColors
        {
            get
            {
                return frameControl.InvertColors;
            }

            // The frame is updated, then only the colorSettings field is rebuilt. Child controls
            // get the new colours on the next UpdateColorScheme, and dialogs get them when they
            // open.
            set
            {
                frameControl.InvertColors = value;
                HandleInvertColors(frameControl.InvertColors);
            }
        }

        public bool DetailVisible
        {
            get
            {
                return frameControl.DetailVisible;
            }

            // Also used by DataDisplayButtonExecuted as the first step of its visibility cycle.
            set
            {
                frameControl.DetailVisible = value;
            }
        }

        public bool AllInOne
        {
            get
            {
                return frameControl.AllInOne;
            }
        }

        public int Rows
        {
            get
            {
                return frameControl.Rows;
            }
        }

        public int Columns
        {
            get
            {
                return frameControl.Columns;
            }
        }

        /// <summary>
        /// Applies the layout to the frame and stores it, so the constructor restores it next time.
        /// </summary>
        public void SetRowsColumns(bool allInOne, int rows, int columns)
        {
            frameControl.SetRowsColumns(allInOne, rows, columns);
            configuration.SetLayoutSettings(allInOne, rows, columns);
        }

        public ShowUnits ShowTraceScaleSetupAs
        {
            get
            {
                return showTraceScaleSetupAs;
            }

            // Stored as an integer in configuration and read back by the constructor.
            set
            {
                showTraceScaleSetupAs = value;
                settingsToolStrip.ShowTraceScaleSetupAs = value;

                if ((traceForm != null) &&
                    !traceForm.Disposed)
                {
                    traceForm.ShowTraceScaleSetupAs = value;
                }
                configuration.SetDisplayUnitsSetting(DisplayUnitsSettings.DisplayUnitsSettings_Setup,(int)value);
            }
        }

        public ShowUnits ShowTraceScaleDisplayAs
        {
            get
            {
                return showTraceScaleDisplayAs;
            }

            // Display units reach only the frame.
            set
            {
                showTraceScaleDisplayAs = value;
                frameControl.ShowTraceScaleDisplayAs = value;
                configuration.SetDisplayUnitsSetting(DisplayUnitsSettings.DisplayUnitsSettings_Display, (int)value);
            }
        }

        /// <summary>
        /// Closes and releases the modeless zoom form, so the next ShowModelessZoomForm creates a
        /// new one.
        /// </summary>
        public void RemoveModelessZoomForm()
        {
            if ((zoomForm != null) &&
                 !zoomForm.Disposed)
            {
                zoomForm.Close();
                zoomForm = null;
            }
        }

        /// <summary>
        /// All removals depend on the configuration command existing and being enabled, which
        /// AddScopeCommandBarButtons sets. Disabling it first makes a second call a no-op until the
        /// buttons are added again.
        /// </summary>
        public void ClearScopeCommandbarButton()
        {
            if (cmdManager != null)
            {
                if (cmdConfiguration != null)
                {
                    if (cmdConfiguration.Enabled)
                    {
                        cmdConfiguration.Enabled = false;

                        if (cmdConfiguration != null)
                        {
                            cmdManager.RemoveCommand(contextKey, cmdConfiguration);
                            cmdConfiguration = null;
                        }

                        if (cmdDataDisplay != null)
                        {
                            cmdManager.RemoveCommand(contextKey, cmdDataDisplay);
                            cmdDataDisplay = null;
                        }

                        if (cmdCursors != null)
                        {
                            cmdManager.RemoveCommand(contextKey, cmdCursors);
                            cmdCursors = null;
                        }

                        if (cmdRefresh != null)
                        {
                            cmdManager.RemoveCommand(contextKey, cmdRefresh);
                            cmdRefresh = null;
                        }

                        if (cmdFile != null)
                        {
                            cmdManager.RemoveCommand(contextKey, cmdFile);
                            cmdFile = null;
                        }

                        if (cmdPrint != null)
                        {
                            cmdManager.RemoveCommand(contextKey, cmdPrint);
                            cmdPrint = null;
                        }

                        if (cmdPowerOff != null)
                        {
                            cmdManager.RemoveCommand(contextKey, cmdPowerOff);
                            cmdPowerOff = null;
                        }
                        // One commit covers all removals.
                        cmdManager.CommitChange(contextKey);
                    }
                }
            }
        }


        /// <summary>
        /// Creates the zoom form when there is none. On the first zoom it zooms fully out around
        /// mid-buffer; for a 2000-point buffer the focus becomes 1000. Ownership follows
        /// activation. If a live form already exists, a visible one is only brought to the front.
        /// </summary>
        public void ShowModelessZoomForm(Control parent)
        {

            if ((playbackCommands != null) &&
                ((zoomForm == null) || zoomForm.Disposed))
            {
                    zoomForm = new ZoomForm(playbackCommands.BufferSize, playbackCommands.FrameSize);
                    zoomForm.ColorSettings = colorSettings;
                    zoomForm.ScopeSettings = scopeSettings;
                    zoomForm.PlaybackCommands = playbackCommands;

                    // The flag is cleared before zooming, so ZoomOut does not repeat the forced
                    // reset.
                    if (forceFirstZoomToZoomOut == true)
                    {
                        forceFirstZoomToZoomOut = false;
                        this.zoomFocusPosition.Value = this.scopeBusiness.BufferSize.Value / 2;
                        ZoomFactor zoomFactor = new ZoomFactor();
                        zoomFactor.Value = ZoomFactor.Zoom.Out;
                        playbackCommands.Zoom(zoomFactor, zoomFocusPosition);
                    }

                    if (this.isActivated)
                    {
                        zoomForm.Show(this);
                    }
                    else
                    {
                        zoomForm.Owner = null;
                        zoomForm.Show();
                    }
            }
            else
            {
                if ((zoomForm != null) &&
                     !zoomForm.Disposed &&
                     zoomForm.Visible)
                {
                    zoomForm.BringToFront();
                }
            }
        }

        /// <summary>
        /// Reuses or creates the trace dialog, loads it, shows it modally on the requested tab, and
        /// records the tab left selected. The dialog is then disposed. Returns true only when the
        /// user cancelled.
        /// </summary>
        public bool ShowTracesForm(int traceTabId, bool showExit)
        {
            bool cancelled = false;

            if ((traceForm == null) ||
                traceForm.Disposed)
            {
                traceForm = new TraceForm(showExit, hardwareType);
                traceForm.ScopePresentationCommands = this;
            }

            // Business commands go in before the settings, as the existing note says they refresh
            // the settings.
            traceForm.SettingsCommands = scopeBusiness; // This will cause the scope settings to be updated.
            traceForm.ShowTraceScaleSetupAs = showTraceScaleSetupAs;
            traceForm.NumberOfVerticalDivisions = numberOfVeriticalDivisions;
            traceForm.GraphSize = frameControl.PlotSize;
            traceForm.ColorSettings = colorSettings;
            traceForm.ScopeSettings = scopeSettings;
            traceForm.ColorSettings = colorSettings;
            traceForm.SelectedIndex = traceTabId;
            traceForm.ShowDialog(this);

            if (traceForm.DialogResult.Equals(DialogResult.Cancel))
            {
                cancelled = true;
            }

            traceTabs = (TraceTabs)(traceForm.SelectedIndex);

            traceForm.Dispose();
            traceForm = null;

            return cancelled;
        }

        public void ShowPreferenceForm()
        {
            if ((preferenceForm == null) ||
                preferenceForm.Disposed)
            {
                preferenceForm = new PreferenceForm(hardwareType);
            }

            preferenceForm.ScopePresentationCommands = this;
            preferenceForm.SettingsCommands = scopeBusiness;
            preferenceForm.ColorSettings = colorSettings;
            preferenceForm.ScopeSettings = scopeSettings;
            preferenceForm.ShowDialog(this);

            preferenceForm.Dispose();
            preferenceForm = null;
        }

        /// <summary>
        /// Returns true when cancelled. The probe is read before the dialog opens so a change can
        /// be detected afterwards. Only trace id 1 on a lab scope or graphing meter rewrites the
        /// breadcrumb, and only when the trail is neither a channel preset node nor a preset file.
        /// </summary>
        public bool ShowTraceProbeForm(TraceId id, bool showExit)
        {
            bool cancelled = false;

            if ((traceProbeForm == null) ||
                 traceProbeForm.Disposed)
            {
                traceProbeForm = new TraceProbeForm(showExit);
            }

            traceProbeForm.Id = id;
            traceProbeForm.SettingsCommands = scopeBusiness;
            traceProbeForm.ColorSettings = colorSettings;
            traceProbeForm.ScopeSettings = scopeSettings;
            // Places the dialog at the control's right edge, at the same top as the control.
            traceProbeForm.Location = new Point(Location.X + Width, Location.Y);
            string selectedProbe = traceProbeForm.SelectedProbe;
            traceProbeForm.ShowDialog(this);

            if (traceProbeForm.DialogResult.Equals(DialogResult.Cancel))
            {
                cancelled = true;
            }
            //  Update breadcrumb label for trace A if probe was changed for lab scope or graphing multimeter
            if (id.Value == (new TraceId(1)).Value)
            {
                if (traceProbeForm.SelectedProbe != selectedProbe)
                {
                    if((!IsCurrentBreadcrumbTrailTwoOrFourChannel()) &&
                      (!IsCurrentBreadcrumbTrailPresetFile()))
                    {
                      if ((scopeSettings.ScopeType == ScopeType.ScopeType_LabScope) ||
                        (scopeSettings.ScopeType == ScopeType.ScopeType_GraphingMeter))
                      {
                          // Runs before the dialog is disposed, because the helper reads the
                          // dialog's selected probe.
                          UpdateLabScopeOrGraphingMultimeterBreadcrumb();
                    }
                }
            }
            }
            traceProbeForm.Dispose();
            traceProbeForm = null;

            return cancelled;
        }

        /// <summary>
        /// A digital meter always edits full-scale values, whatever the setup units say.
        /// </summary>
        public bool ShowTraceScaleForm(TraceId id, bool showExit)
        {
            bool cancelled = false;

            if ((traceScaleForm == null) ||
                traceScaleForm.Disposed)
            {
                traceScaleForm = new TraceScaleForm(showExit);
            }

            traceScaleForm.Id = id;
            traceScaleForm.SettingsCommands = scopeBusiness;
            traceScaleForm.ShowTraceScaleSetupAs = showTraceScaleSetupAs;
            if (scopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter)
            {
                traceScaleForm.ShowTraceScaleSetupAs = ShowUnits.FullScale;
            }
            traceScaleForm.NumberOfVerticalDivisions = numberOfVeriticalDivisions;
            traceScaleForm.ColorSettings = colorSettings;
            traceScaleForm.ScopeSettings = scopeSettings;
            traceScaleForm.Location = new Point(Location.X + Width, Location.Y);
            traceScaleForm.ShowDialog(this);

            if (traceScaleForm.DialogResult.Equals(DialogResult.Cancel))
            {
                cancelled = true;
            }

            traceScaleForm.Dispose();
            traceScaleForm = null;

            return cancelled;
        }

        /// <summary>
        /// Without settings or traces no dialog opens and false is returned. An injector pulse
        /// width probe edits its second threshold and gets no slope; every other probe edits the
        /// first threshold and its slope. The field stays set while the dialog is open so
        /// DisplayManualThresholdData can fill in the limits.
        /// </summary>
        public bool ShowTraceManualThresholdForm(TraceId id, bool showExit)
        {
            bool cancelled = false;
            if (scopeSettings != null &&
                 scopeSettings.Traces != null)
            {
                Trace trace = scopeSettings.Traces[id];

                manualThresholdForm = new ManualThresholdForm(showExit);
                manualThresholdForm.ColorSettings = colorSettings;
                manualThresholdForm.SettingsCommands = scopeBusiness;
                manualThresholdForm.TraceId = id;

                if (trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH)
                {
                    manualThresholdForm.Threshold = new ThresholdValue(trace.ThresholdValue2);
                }
                else
                {
                    manualThresholdForm.Threshold = new ThresholdValue(trace.ThresholdValue1);
                    manualThresholdForm.Slope = new ThresholdSlope(trace.ThresholdSlope);
                }

                manualThresholdForm.ShowDialog(this);

                if (manualThresholdForm.DialogResult.Equals(DialogResult.Cancel))
                {
                    cancelled = true;
                }

                manualThresholdForm.Dispose();
                manualThresholdForm = null;
            }

            return cancelled;
        }

        /// <summary>
        /// Returns true when cancelled. The sweep text is taken before the dialog opens, and for
        /// the ignition scope a changed sweep rewrites the last breadcrumb node.
        /// </summary>
        public bool ShowSweepForm(bool showExit)
        {
            bool cancelled = false;

            if ((sweepForm == null) ||
                 sweepForm.Disposed)
            {
                sweepForm = new SweepForm(showExit);
            }


            sweepForm.SettingsCommands = scopeBusiness;
            sweepForm.ColorSettings = colorSettings;
            sweepForm.ScopeSettings = scopeSettings;

            string selectedSweep = sweepForm.SelectedSweep;
            sweepForm.ShowDialog(this);

            if (sweepForm.DialogResult == DialogResult.Cancel)
            {
                cancelled = true;
            }
            if(scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope)
            {
                if (sweepForm.SelectedSweep != selectedSweep)
                {
                    // Called while sweepForm is still alive, because the helper reads its selected
                    // sweep.
                    UpdateIgnitionScopeBreadcrumb();
                }
            }

            sweepForm.Dispose();
            sweepForm = null;

            return cancelled;
        }

        /// <summary>
        /// Ignition sweeps use the IS trigger dialog. All other sweeps use the LS dialog, which
        /// also gets the playback commands. Returns true when cancelled.
        /// </summary>
        public bool ShowTriggerForm(bool showExit)
        {
            bool cancelled = false;

            if (scopeSettings.Sweep.IsIgnitionSweep())
            {
                if ((triggerFormIS == null) ||
                     triggerFormIS.Disposed)
                {
                    triggerFormIS = new TriggerFormIS(showExit);
                }

                triggerFormIS.SettingsCommands = scopeBusiness;
                triggerFormIS.GraphSize = frameControl.PlotSize;
                triggerFormIS.ColorSettings = colorSettings;
                triggerFormIS.ScopeSettings = scopeSettings;
                triggerFormIS.ShowDialog(this);

                if (triggerFormIS.DialogResult.Equals(DialogResult.Cancel))
                {
                    cancelled = true;
                }

                triggerFormIS.Dispose();
                triggerFormIS = null;
            }
            else
            {
                if ((triggerFormLS == null) ||
                     triggerFormLS.Disposed)
                {
                    triggerFormLS = new TriggerFormLS(showExit);
                }

                triggerFormLS.SettingsCommands = scopeBusiness;
                triggerFormLS.PlaybackCommands = playbackCommands;
                triggerFormLS.GraphSize = frameControl.PlotSize;
                triggerFormLS.ColorSettings = colorSettings;
                triggerFormLS.ScopeSettings = scopeSettings;
                triggerFormLS.ShowDialog(this);

                if (triggerFormLS.DialogResult.Equals(DialogResult.Cancel))
                {
                    cancelled = true;
                }

                triggerFormLS.Dispose();
                triggerFormLS = null;
            }

            return cancelled;
        }

        /// <summary>
        /// A new dialog is sized for the current trace count, or 4 when settings are missing. Its
        /// colour scheme event is subscribed only while it is open, so scheme choices made in it
        /// apply at once.
        /// </summary>
        public bool ShowViewForm(int viewTabId)
        {

            bool cancelled = false;
            if ((viewForm == null) ||
                 viewForm.Disposed)
            {
                int numberOfTraces = 4;
                if (scopeSettings != null &&
                     scopeSettings.Traces != null)
                {
                    numberOfTraces = scopeSettings.Traces.Count;
                }
                viewForm = new ViewForm(numberOfTraces, hardwareType);
            }

            viewForm.SettingsCommands = scopeBusiness;
            viewForm.ColorSettings = colorSettings;
            viewForm.ScopeSettings = scopeSettings;
            viewForm.ScopePresentationCommands = this;
            viewForm.OnColorSchemeChangeEvent += OnChangeColorSchemeEventHandler;
            viewForm.SelectedIndex = viewTabId;
            viewForm.ShowDialog(this);

            if (viewForm.DialogResult.Equals(DialogResult.Cancel))
            {
                cancelled = true;
            }

            viewTab = (ViewTabs)(viewForm.SelectedIndex);
            // Unsubscribed before disposal so the disposed dialog holds no reference to this
            // control.
            viewForm.OnColorSchemeChangeEvent -= OnChangeColorSchemeEventHandler;
            viewForm.Dispose();
            viewForm = null;

            return cancelled;
        }

        /// <summary>
        /// Returns true when cancelled. The dialog is told to request RPM updates itself when the
        /// frame is not showing RPM. While it is open, UpdateRpmValues forwards those updates to
        /// it.
        /// </summary>
        public bool ShowSetupForm(int setupTabId)
        {
            bool cancelled = false;

            if ((setupForm == null) ||
                 setupForm.Disposed)
            {
                setupForm = new SetupForm(hardwareType);
            }

            setupForm.SettingsCommands = scopeBusiness;
            setupForm.ColorSettings = colorSettings;
            setupForm.ScopeSettings = scopeSettings;
            setupForm.PlaybackCommands = playbackCommands;
            setupForm.PresentationCommands = this;

            if (!RpmVisible)
            {
                setupForm.FormMustRequestRpmUpdates = true;
            }
            else
            {
                setupForm.FormMustRequestRpmUpdates = false;
            }
            setupForm.SelectedIndex = setupTabId;
            setupForm.ShowDialog(this);

            if (setupForm.DialogResult.Equals(DialogResult.Cancel))
            {
                cancelled = true;
            }

            setupTab = (SetupTabs)(setupForm.SelectedIndex);
            setupForm.Dispose();
            setupForm = null;

            return cancelled;
        }

        /// <summary>
        /// Shares cylinderForm with the trigger cylinder dialog. Since the form is disposed after
        /// each use, the display mode passed to the constructor is the one shown.
        /// </summary>
        public bool ShowIgnitionCylinderForm(bool showExit)
        {
            bool cancelled = false;

            if ((cylinderForm == null) ||
                 cylinderForm.Disposed)
            {
                cylinderForm = new CylinderForm(CylinderForm.DisplayCylinder.DisplayCylinder_IgnitionCylinder, showExit);
            }

            cylinderForm.SettingsCommands = scopeBusiness;
            cylinderForm.ColorSettings = colorSettings;
            cylinderForm.ScopeSettings = scopeSettings;
            cylinderForm.ShowDialog(this);

            if (cylinderForm.DialogResult == DialogResult.Cancel)
            {
                cancelled = true;
            }

            cylinderForm.Dispose();
            cylinderForm = null;

            return cancelled;
        }

        /// <summary>
        /// Same dialog as the ignition cylinder form, built in trigger-cylinder mode.
        /// </summary>
        public bool ShowTriggerCylinderForm(bool showExit)
        {
            bool cancelled = false;

            if ((cylinderForm == null) ||
                 cylinderForm.Disposed)
            {
                cylinderForm = new CylinderForm(CylinderForm.DisplayCylinder.DisplayCylinder_TriggerCylinder, showExit);
            }

            cylinderForm.SettingsCommands = scopeBusiness;
            cylinderForm.ColorSettings = colorSettings;
            cylinderForm.ScopeSettings = scopeSettings;
            cylinderForm.ShowDialog(this);

            if (cylinderForm.DialogResult == DialogResult.Cancel)
            {
                cancelled = true;
            }

            cylinderForm.Dispose();
            cylinderForm = null;

            return cancelled;
        }

        /// <summary>
        /// Returns true when the firing order dialog is cancelled.
        /// </summary>
        public bool ShowFiringOrderForm(bool showExit)
        {
            bool cancelled = false;

            if ((firingOrderForm == null) ||
                 firingOrderForm.Disposed)
            {
                firingOrderForm = new FiringOrderForm(showExit);
            }

            firingOrderForm.SettingsCommands = scopeBusiness;
            firingOrderForm.ColorSettings = colorSettings;
            firingOrderForm.ScopeSettings = scopeSettings;
            firingOrderForm.ShowDialog(this);

            if (firingOrderForm.DialogResult == DialogResult.Cancel)
            {
                cancelled = true;
            }

            firingOrderForm.Dispose();
            firingOrderForm = null;

            return cancelled;
        }

        /// <summary>
        /// Has an effect only while the manual threshold dialog is open; the limits are filled in
        /// and the dialog redraws them.
        /// </summary>
        public void DisplayManualThresholdData(ManualThresholdEventArgs eventArgs)
        {
            if (manualThresholdForm != null)
            {
                manualThresholdForm.MinimumThreshold = eventArgs.Min;
                manualThresholdForm.MaximumThreshold = eventArgs.Max;
                manualThresholdForm.DisplayData();
            }
        }

        public void ZoomLinePosition(bool drag, int position)
        {
            frameControl.ZoomLinePosition(drag, position);
        }

        public void CursorLinePosition(bool drag, CursorId id, int position)
        {
            frameControl.CursorLinePosition(drag, id, position);
        }
        #region Printers
        
        /// <summary>
        /// The whole primary screen is captured before the question box appears, so the box is not
        /// in the image. A Yes answer prints only the control area with header and footer; any
        /// other answer except Cancel prints the full screen.
        /// </summary>
        public void Print()
        {
            Bitmap bitmap = CaptureScopeImageFromEntireScreen();
            ScopeMessageBox msgBox = new ScopeMessageBox();
            msgBox.Show(null, Properties.Resources.ScopeControl_ReducePrinterInkInquiry, null, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            DialogResult result = msgBox.DialogResult;
            if (result != DialogResult.Cancel)
            {
                bool entireScreen = (result == DialogResult.No);
                PrintPage(entireScreen, bitmap);
            }
        }

        /// <summary>
        /// Resets the playback strip's touch button image.
        /// </summary>
        public void UpdateTouchButtonImage()
        {
            playbackToolStrip.SetTouchButtonToUp();
        }

        /// <summary>
        /// Each playback and recording command is forwarded only when a business object exists;
        /// otherwise the call does nothing.
        /// </summary>
        public void StartRecording()
        {
            if (scopeBusiness != null)
            {
                scopeBusiness.StartRecording();
            }
        }

        public void StopRecording()
        {
            if (scopeBusiness != null)
            {
                scopeBusiness.StopRecording();
            }
        }

        public void StartPlaying()
        {
            if (scopeBusiness != null)
            {
                scopeBusiness.StartPlaying();
            }
        }

        public void StopPlaying()
        {
            if (scopeBusiness != null)
            {
                scopeBusiness.StopPlaying();
            }
        }

        public void StartManualSnapshot()
        {
            if (scopeBusiness != null)
            {
                scopeBusiness.StartManualSnapshot();
            }
        }

        /// <summary>
        /// Size properties read straight from the business object and throw if it has not been set.
        /// </summary>
        public BufferPosition BufferSize
        {
            get
            {
                return scopeBusiness.BufferSize;
            }
        }

        public BufferPosition FrameSize
        {
            get
            {
                return scopeBusiness.FrameSize;
            }
        }

        /// <summary>
        /// Number of buffer points visible at the current zoom factor, derived from frame and
        /// buffer size.
        /// </summary>
        public BufferPosition ZoomFrameSize
        {
            get
            {
                return scopeSettings.ZoomFactor.ZoomFrameSize(FrameSize, BufferSize);
            }
        }

        public BufferPosition CurrentBufferPosition
        {
            get
            {
                return scopeBusiness.CurrentBufferPosition;
            }
        }

        public BufferPosition ZoomFocusPosition
        {
            get
            {
                return zoomFocusPosition;
            }

            // Replaces the focus object and refreshes the time display, passing the buffer size
            // for both of its first two arguments.
            set
            {
                zoomFocusPosition = value;
                playbackToolStrip.UpdateTimeDisplay(BufferSize.Value, BufferSize.Value, zoomFocusPosition.Value);
            }
        }

        /// <summary>
        /// Moves the zoom focus by the same distance the requested position differs from the
        /// current one, then asks for the waveform. For example, current 500, requested 800 and
        /// focus 600 give focus 900. With a buffer of 850 that is clamped to 849.
        /// </summary>
        public void RequestWaveform(BufferPosition bufferPosition)
        {
            if (scopeBusiness != null)
            {
                uint currentPosition = CurrentBufferPosition.Value;
                uint requestedPosition = bufferPosition.Value;
                uint bufferSize = BufferSize.Value;

                // Move the zoom focus by the same distance as the requested buffer position
                if (currentPosition > requestedPosition)
                {
                    // The focus object's Value is changed in place, so anyone holding the same
                    // object sees the new position.
                    zoomFocusPosition.Value -= currentPosition - requestedPosition;
                }
                else
                {
                    zoomFocusPosition.Value += requestedPosition - currentPosition;
                }

                if (zoomFocusPosition.Value > bufferSize)
                {
                    zoomFocusPosition.Value = bufferSize - 1;
                }

                scopeBusiness.RequestWaveform(bufferPosition);
            }
        }

        public void RequestWaveformUpdate()
        {
            if (scopeBusiness != null)
            {
                scopeBusiness.RequestWaveformUpdate();
            }
        }

        public void RequestDigitalUpdate()
        {
            if (scopeBusiness != null)
            {
                scopeBusiness.RequestDigitalUpdate();
            }
        }

        public void RequestRpmUpdate()
        {
            if (scopeBusiness != null)
            {
                scopeBusiness.RequestRpmUpdate();
            }
        }

        public void RequestBufferUpdate()
        {
            if (scopeBusiness != null)
            {
                scopeBusiness.RequestBufferUpdate();
            }
        }

        public void EnlargeDetailControl(bool isEnlarged)
        {
            frameControl.EnlargeDetailControl(isEnlarged);
        }

        public bool IsDetailControlEnlarged()
        {
            return frameControl.IsDetailControlEnlarged();
        }

        /// <summary>
        /// Steps a copy of the current zoom factor inward and applies it around the current focus.
        /// </summary>
        public void ZoomIn()
        {
            ZoomFactor zoomFactor = new ZoomFactor(scopeSettings.ZoomFactor);
            zoomFactor.ZoomIn(scopeBusiness.FrameSize, scopeBusiness.BufferSize);
            Zoom(zoomFactor, zoomFocusPosition);
        }

        /// <summary>
        /// On the first zoom after start or recording, focus jumps to mid-buffer and the factor
        /// goes straight to fully out. After that each call steps the factor out once.
        /// </summary>
        public void ZoomOut()
        {
            ZoomFactor zoomFactor = new ZoomFactor(scopeSettings.ZoomFactor);
            if (forceFirstZoomToZoomOut)
            {
                forceFirstZoomToZoomOut = false;
                zoomFocusPosition.Value = scopeBusiness.BufferSize.Value / 2;
                zoomFactor.Value = ZoomFactor.Zoom.Out;
            }
            else
            {
                zoomFactor.ZoomOut(scopeBusiness.FrameSize, scopeBusiness.BufferSize);
            }
            Zoom(zoomFactor, zoomFocusPosition);
        }

        /// <summary>
        /// The zoomed frame is the frame size times the factor's compression. Zoomed in, the view
        /// starts half a zoomed frame before the old focus, or at 0 when focus is closer than that.
        /// For example, frame 1000 and compression 0.25 give 250 points, and focus 600 gives start
        /// 475. Fully out always starts at 0.
        /// </summary>
        public void Zoom(ZoomFactor zoomFactor, BufferPosition zoomFocusPosition)
        {
            double compression = zoomFactor.Compression(scopeBusiness.FrameSize, scopeBusiness.BufferSize);
            uint zoomedFrameSize = (uint)(scopeBusiness.FrameSize.Value * compression);
            uint zoomStartPosition = 0;

            if (zoomFactor.Value != ZoomFactor.Zoom.Out && this.zoomFocusPosition.Value > zoomedFrameSize / 2)
            {
                zoomStartPosition = this.zoomFocusPosition.Value - zoomedFrameSize / 2;
            }
            // The start has already been computed from the previous focus before the new focus is
            // stored.
            this.zoomFocusPosition = zoomFocusPosition;

            // The modeless notice stays up while the blocking business zoom runs and closes once
            // it returns.
            ScopeMessageBox msgBox = new ScopeMessageBox();
            msgBox.StartPosition = FormStartPosition.CenterScreen;
            msgBox.ShowModeless(null, Dortatro.Scope.Presentation.Properties.Resources.ZoomingDataMessage, Dortatro.Scope.Presentation.Properties.Resources.ZoomingDataTitle, MessageBoxIcon.Asterisk);
            scopeBusiness.Zoom(zoomFactor, new BufferPosition(zoomStartPosition));
            msgBox.Close();
            msgBox = null;
        }

        public bool IsRecording
        {
            get
            {
                return isRecording;
            }
        }

        public bool IsPlaying
        {
            get
            {
                return isPlaying;
            }
        }

        /// <summary>
        /// Crops the capture when only the control is wanted and sends it to the print service from
        /// ServiceBroker. The capture is disposed only when that service was found.
        /// </summary>
        private void PrintPage(bool entireScreen, Bitmap bitmap)
        {
            printHeaderFooter = !entireScreen;

            screenCapture = CaptureScopeImageFromScreen(entireScreen, bitmap);

            TALTANOR.PrintService.Interface.IPrintService aPrintService;
            aPrintService = ServiceBroker.GetService(typeof(TALTANOR.PrintService.Interface.IPrintService)) as TALTANOR.PrintService.Interface.IPrintService;
            if (aPrintService != null)
            {
                aPrintService.PrintBmp((Bitmap)screenCapture);
                screenCapture.Dispose();
                screenCapture = null; 
            }
        }

        /// <summary>
        /// Saves an image in the format of the chosen filter: 1 is JPEG, 2 is BMP, 3 is GIF. A
        /// cancelled dialog leaves FileName empty and nothing is written.
        /// </summary>
        private void SaveImage(Image imageToSave)
        {
            //First bring up our save dialog
            SaveFileDialog myDialog = new SaveFileDialog();

            //Tell the user what types of files they can save and what filters should be applied
            myDialog.Filter = "Jpeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif";
            myDialog.Title = Dortatro.Scope.Presentation.Properties.Resources.SaveImageTitle;

            //Show the dialog which returns the overall dialog result.
            myDialog.ShowDialog();

            if (myDialog.FileName != string.Empty)
            {
                using (FileStream fs = (System.IO.FileStream)myDialog.OpenFile())
                {
                    switch (myDialog.FilterIndex)
                    {
                        case 1: imageToSave.Save(fs, ImageFormat.Jpeg);
                        break;
                        case 2: imageToSave.Save(fs, ImageFormat.Bmp);
                        break;
                        case 3: imageToSave.Save(fs, ImageFormat.Gif);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Draws one page. With header and footer, the capture is shrunk onto a white image, the
        /// breadcrumb trail is centred at the top and vehicle details are centred at the bottom.
        /// The page is then sent scaled to the printer and the capture is disposed.
        /// </summary>
        private void PrintDocument_PrintPage(Object sender, PrintPageEventArgs e)
        {
            using (Bitmap printImage = new Bitmap(screenCapture.Width, screenCapture.Height))
                {
                    if (printHeaderFooter)
                    {
                        // Uses the type's static GetTrailString with the lab scope title and a
                        // separator character, not the injected breadcrumbTrailManager instance.
                        string breadcrumbString = BreadcrumbTrailManager.GetTrailString(Properties.Resources.FormTitle_LabScope, '►');
                        string make, model, year;
                        scopeBusiness.GetVehicleInfo(out year, out make, out model);
                        
                        string vehicleInfoString = Properties.Resources.NoActiveVehicle;
                        // Null parts become empty. The "no active vehicle" text stays only when
                        // all three parts are empty.
                        make = (make == null) ? string.Empty : make;
                        model = (model == null) ? string.Empty : model;
                        year = (year == null) ? string.Empty : year;
                        if (!string.IsNullOrEmpty(make) || !string.IsNullOrEmpty(model) || !string.IsNullOrEmpty(year))
                        {
                            vehicleInfoString = string.Format("{0} {1} {2} ", make, model, year);
                        }
                        using (Graphics gc = Graphics.FromImage(printImage))
                        {
                            using (Font testFont = new Font("Arial", 12, FontStyle.Bold))
                            {
                                float fontHeight = testFont.GetHeight(gc);
                                // The inflate amount works out to three font heights on each side.
                                // With a 19-pixel font, 57 pixels come off every edge whatever the
                                // capture size, leaving room for the header and footer.
                                float percentX = (fontHeight * 3) / screenCapture.Width;
                                float percentY = (fontHeight * 3) / screenCapture.Height;
                                Rectangle scopeRect = new Rectangle(0, 0, screenCapture.Width, screenCapture.Height);
                                scopeRect.Inflate((int)(-screenCapture.Width * percentX), (int)(-screenCapture.Height * percentY));

                                gc.Clear(Color.White);
                                gc.DrawImage(screenCapture, scopeRect);

                                SizeF breadcrumbTextSize = gc.MeasureString(breadcrumbString, testFont);
                                SizeF vehicleInfoTextSize = gc.MeasureString(vehicleInfoString, testFont);

                                float centerXPos = printImage.Width * .5f;
                                PointF breadcrumbStartPoint = new PointF(centerXPos - (breadcrumbTextSize.Width * .5f), 0);
                                // The footer baseline sits one font height above the bottom edge,
                                // inside the margin left by the inflate.
                                PointF vehicleInfoStartPoint = new PointF(centerXPos - (vehicleInfoTextSize.Width * .5f), screenCapture.Height - fontHeight);

                                gc.DrawString(breadcrumbString, testFont, Brushes.Black, breadcrumbStartPoint);
                                gc.DrawString(vehicleInfoString, testFont, Brushes.Black, vehicleInfoStartPoint);
                            }
                        }
                        SendImageToPrinter(e, printImage);
                    }
                    else
                    {
                        SendImageToPrinter(e, screenCapture);
                    }
                }
                // Every capture fits on one page, so printing stops after this page.
                e.HasMorePages = false;
                screenCapture.Dispose();
                screenCapture = null; 
        }

        /// <summary>
        /// Converts pixels to hundredths of an inch using the bitmap's resolution, then shrinks by
        /// the larger overflow ratio when it is bigger than the margins. Smaller images are never
        /// enlarged. For example, 1920×1080 at 96 dpi gives 2000×1125; against 650×900 margins that
        /// is divided by 3.08, giving about 650×365.
        /// </summary>
        private void SendImageToPrinter(PrintPageEventArgs e, Bitmap bitmap)
        {
            float imageWidth = bitmap.Width * 100 / bitmap.HorizontalResolution;
            float imageHeight = bitmap.Height * 100 / bitmap.VerticalResolution;

            float widthScaling = imageWidth / e.MarginBounds.Width;
            float heightScaling = imageHeight / e.MarginBounds.Height;
            if (widthScaling > 1.0f | heightScaling > 1.0f)
            {
                if (widthScaling > heightScaling)
                {
                    imageWidth = imageWidth / widthScaling;
                    imageHeight = imageHeight / widthScaling;
                }
                else
                {
                    imageWidth = imageWidth / heightScaling;
                    imageHeight = imageHeight / heightScaling;
                }
            }
            float xpos = e.MarginBounds.Left;
            // The image is left-aligned and vertically centred within the margins.
            float ypos = e.MarginBounds.Top + e.MarginBounds.Height / 2 - imageHeight / 2;

            e.Graphics.DrawImage(bitmap, xpos, ypos, imageWidth, imageHeight);
        }

        /// <summary>
        /// Copies the whole primary screen. When colours are not already inverted, the scope is
        /// first switched to the DefaultInverse scheme and repainted so the capture shows it. It is
        /// switched to DefaultStandard afterwards.
        /// </summary>
        private Bitmap CaptureScopeImageFromEntireScreen()
        {
            Focus();

            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            Point location = bounds.Location;
            Size screenSize = Screen.PrimaryScreen.Bounds.Size;
            Bitmap captureImage = new Bitmap(screenSize.Width, screenSize.Height);

            bool invertColors = frameControl.InvertColors;
            if (!invertColors)
            {
                UpdateColorScheme(ColorScheme.DefaultInverse, true);
            }

            using (Graphics graphics = Graphics.FromImage(captureImage))
            {
                // Copies whatever is on screen at that moment, including other windows, which is
                // why the control repaints just before.
                graphics.CopyFromScreen(location.X, location.Y, 0, 0, screenSize, CopyPixelOperation.SourceCopy);
            }

            if (!invertColors)
            {
                UpdateColorScheme(ColorScheme.DefaultStandard, true);
            }

            return captureImage;
        }

        /// <summary>
        /// For a full-screen print the bitmap is returned unchanged. Otherwise the control's
        /// rectangle is cut out and the full-screen bitmap is disposed, so the caller must only use
        /// the returned image.
        /// </summary>
        private Bitmap CaptureScopeImageFromScreen(bool entireScreen, Bitmap bitmap)
        {
            Focus();

            if (entireScreen)
            {
                return bitmap;
            }

            Point captureArea = PointToScreen(Location);
            Size size = this.Size;
            Rectangle rect = new Rectangle(captureArea, size);
            Bitmap printImage = bitmap.Clone(rect, PixelFormat.Undefined);
            bitmap.Dispose();

                return printImage;
            
        }
        #endregion

        #region Invoked Calls for UpdateScopeControl

        /// <summary>
        /// Delegates used to re-enter each update method on the UI thread when it is called from
        /// another thread.
        /// </summary>
        private delegate void SetThresholdDataCallback(ManualThresholdEventArgs eventArgs);

        /// <summary>
        /// Unlike the other updates, this one uses Invoke, so the calling thread waits until the
        /// settings strip has shown the data. Errors are logged, not thrown.
        /// </summary>
        private void SetManualThresholdData(ManualThresholdEventArgs eventArgs)
        {
            if (this.InvokeRequired)
            {
                SetThresholdDataCallback setThresholdDataCallback = new SetThresholdDataCallback(this.SetManualThresholdData);
                this.Invoke(setThresholdDataCallback, new object[] { eventArgs });
            }
            else
            {
            try
            {
                if (settingsToolStrip != null)
                {
                    settingsToolStrip.DisplayManualThresholdData(eventArgs);
                }
            }
            #region Catch Exceptions

            catch (Exception exception)
            {
                Logging.Error("Error Message: ", exception);
            }
            #endregion
            }
        }

        #region Invoked Calls

        private delegate void UpdateBufferValuesCallback (UpdateBufferValuesEventArgs eventArgs);
        /// <summary>
        /// Queued with BeginInvoke so the business thread does not wait. On the UI thread the
        /// buffer size, maximum and position go to the playback strip.
        /// </summary>
        protected void UpdateBufferValues(UpdateBufferValuesEventArgs eventArgs)
        {
            if (this.InvokeRequired)
            {
                UpdateBufferValuesCallback updateBufferValueCallback = new UpdateBufferValuesCallback(this.UpdateBufferValues);
                if (updateBufferValueCallback != null)
                {
                    this.BeginInvoke(updateBufferValueCallback, new object[] { eventArgs });
                }
            }
            else
            {
                try
                {
                   playbackToolStrip.SetBufferSettings(eventArgs.BufferSize.Value, 
                                                       eventArgs.BufferMaxSize.Value,
                                                       eventArgs.BufferPosition.Value);
                }
                #region Catch Exceptions

                catch (Exception exception)
                {
                    Logging.Error("Error Message: ", exception);
                }
                #endregion
            }

        }

        private delegate void UpdateRpmValuesCallback(RpmUpdateEventArgs eventArgs);

        /// <summary>
        /// RPM values always go to the frame. They also go to the setup dialog, which is non-null
        /// only while it is open.
        /// </summary>
        protected void UpdateRpmValues(RpmUpdateEventArgs eventArgs)
        {
            if (this.InvokeRequired)
            {
                UpdateRpmValuesCallback updateRpmValuesCallback = new UpdateRpmValuesCallback(this.UpdateRpmValues);
                if (updateRpmValuesCallback != null)
                {
                    this.BeginInvoke(updateRpmValuesCallback, new object[] { eventArgs });
                }
            }
            else
            {
                try
                {
                    frameControl.RpmDataUpdate =
                        eventArgs.RpmValueList;

                    if (setupForm != null)
                    {
                        setupForm.RpmDataUpdate = eventArgs.RpmValueList;
                    }
                }
                #region Catch Exceptions

                catch (Exception exception)
                {
                    Logging.Error("Error Message: ", exception);
                }
                #endregion
            }
        }

        private delegate void UpdatePlaybackStatusCallback(PlaybackStatusUpdateEventArgs eventArgs);

        /// <summary>
        /// Applies a playback or recording change on the UI thread. It updates the flags and the
        /// playback strip, decides whether partial waveforms merge, clears data that no longer
        /// applies, toggles cursor readouts, reports viewer, hardware and communication state, and
        /// repaints.
        /// </summary>
        protected void UpdatePlaybackStatus(PlaybackStatusUpdateEventArgs eventArgs)
        {
            if (this.InvokeRequired)
            {
                UpdatePlaybackStatusCallback updatePlaybackStatusCallback = new UpdatePlaybackStatusCallback(this.UpdatePlaybackStatus);
                if (updatePlaybackStatusCallback != null)
                {
                    this.BeginInvoke(updatePlaybackStatusCallback, new object[] { eventArgs });
                }
            }
            else
            {
                try
                {

                    // These flags feed IsPlaying and IsRecording, and the flattening and zoom
                    // checks in UpdateWaveformData.
                    isPlaying = eventArgs.CurrentlyPlaying;
                    isRecording = eventArgs.CurrentlyRecording;

                        playbackToolStrip.SetPlaybackStatus(eventArgs.CanRecord, eventArgs.CurrentlyRecording,
                                                            eventArgs.CanPlay, eventArgs.CurrentlyPlaying);

                    /*
                    Verdict 1: When Recording is started from a playback state the screen should clear
                    the data from the previous recording (or playback.)
                    
                    Verdict 2.0 does not clear the screen and instead begins merging the recorded
                    data into the displayed waveforms starting at the buffer position selected for
                    recording/overwritting
                    
                    Set forceZoom flag to 1 to be sure scope zooms out to full buffer when we start to display
                    recorded waveforms
                    */
                    if (eventArgs.CurrentlyRecording)
                    {
                        // Set on every status update while recording, so the first zoom afterwards
                        // goes back to fully out.
                        forceFirstZoomToZoomOut = true;
                    }

                    // in Playback or Not Recording, Do not merge partial waveforms
                    // when in Recording, then merge partial waveforms with recorded waveform buffer
                    if (eventArgs.CurrentlyRecording)
                    {
                        // Merging follows the recording flag exactly: on while recording, off
                        // during playback or idle.
                        mergePartialWaveforms = true;
                    }
                    else
                    {
                        mergePartialWaveforms = false;
                    }


                    // When initiate recording we do not want to have to wait for the first waveformupdate
                    // before merging recorded data.
                    // Set waveforms to null to avoid request for values at the curretn BufferPosition
                    // The removal of the BufferPosition update in Scope.cs also addresses this same issue.
                    if (eventArgs.CurrentlyRecording)
                    {
                        // Clearing the held waveforms makes the next update replace rather than
                        // merge, so recording does not wait for a fresh full waveform.
                        lastWaveforms = null;
                        frameControl.Waveforms = lastWaveforms;
                    }

                    // With neither recording nor playback possible, both the waveform and the
                    // digital displays are cleared.
                    if (!eventArgs.CanRecord && !eventArgs.CanPlay)
                    {
                        lastWaveforms = null;
                        DigitalValueList digitalList = null;
                        frameControl.Waveforms = lastWaveforms;
                        frameControl.DigitalDataUpdate = digitalList;
                    }

                     // next time we are  in playback mode with the waveform position at 1/2 buffer size,
                     //      if no data was recorded then the waveform values were kept from last time.
                     //      This was showing the wrong data for playback waveform for the current position.
                     //      If no data is available for playback, then  set the waveforms to null.
                    if (!eventArgs.CurrentlyRecording && !eventArgs.CurrentlyPlaying && !eventArgs.CanPlay)
                    {
                        lastWaveforms = null;
                        frameControl.Waveforms = lastWaveforms;
                    }


                    // disable cursor data display during RECORDING or PLAYBACK
                    if (eventArgs.CurrentlyRecording || eventArgs.CurrentlyPlaying)
                    {
                        // Cursor readouts are off during recording or playback and on otherwise.
                        settingsToolStrip.DisplayCursorData = false;
                        frameControl.DisplayCursorData = false;
                    }
                    else
                    {
                        settingsToolStrip.DisplayCursorData = true;
                        frameControl.DisplayCursorData = true;
                    }

                    frameControl.IsViewerRestricted(instanceType, eventArgs.IsViewerRestricted);
                    frameControl.IsHardwareFound(eventArgs.IsHardwareFound);
                    if (scopeSettings != null)
                    {
                        // Only OBDELIA_M2 passes through the reported communication state. M4 and
                        // M5 always report communicating, and other hardware is left as it was.
                        if (scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_OBDELIA_M2)
                        {
                            frameControl.PeripheralCommState(eventArgs.PeripheralCommState);
                        }
                        else if (scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4 || scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
                        {
                            // always "communicating" with a software switch
                            frameControl.PeripheralCommState(PeripheralCommunicationState.PeripheralCommunicationState_CommunicatingAsScope);
                        }
                    }

                    if (!IsScopeClosing)
                    {
                        // The power off command is enabled exactly when recording is possible.
                        EnableDisablePowerOffButton(eventArgs.CanRecord);
                    }
                    this.Refresh();
                }
                #region Catch Exceptions

                catch (Exception exception)
                {
                    Logging.Error("Error Message: ", exception);
                }
                #endregion
            }
        }

        private delegate void UpdateDigitalDataCallback(DigitalUpdateEventArgs eventArgs);
        /// <summary>
        /// Queued to the UI thread, then the digital readings go to the frame.
        /// </summary>
        protected void UpdateDigitalData(DigitalUpdateEventArgs eventArgs)
        {
            if (this.InvokeRequired)
            {
                UpdateDigitalDataCallback updateDigitalDataCallback = new UpdateDigitalDataCallback(this.UpdateDigitalData);
                if (updateDigitalDataCallback != null)
                {
                    this.BeginInvoke(updateDigitalDataCallback, new object[] { eventArgs });
                }
            }
            else
            {
                try
                {
                    frameControl.DigitalDataUpdate =
                        eventArgs.DigitalValueList;
                }
                #region Catch Exceptions

                catch (Exception exception)
                {
                    Logging.Error("Error Message: ", exception);
                }
                #endregion
            }
        }

        private delegate void UpdateIgnitionDigitalDataCallback(IgnitionDigitalUpdateEventArgs eventArgs);
        /// <summary>
        /// Queued to the UI thread, then the ignition digital readings go to the frame.
        /// </summary>
        protected void UpdateIgnitionDigitalData(IgnitionDigitalUpdateEventArgs eventArgs)
        {
            if (this.InvokeRequired)
            {
                UpdateIgnitionDigitalDataCallback updateIgnitionDigitalDataCallback = new UpdateIgnitionDigitalDataCallback(this.UpdateIgnitionDigitalData);
                if (updateIgnitionDigitalDataCallback != null)
                {
                    this.BeginInvoke(updateIgnitionDigitalDataCallback, new object[] { eventArgs });
                }
            }
            else
            {
                try
                {
                    frameControl.IgnitionDigitalDataUpdate =
                        eventArgs.IgnitionDigitalValueList;
                }
                #region Catch Exceptions

                catch (Exception exception)
                {
                    Logging.Error("Error Message: ", exception);
                }
                #endregion
            }
        }

        private delegate void UpdateScopeSettingsCallback(ScopeSettingsChangeEventArgs eventArgs);
        /// <summary>
        /// The trace order is updated before ScopeSettings is assigned, because the setter hands
        /// traceZOrder to the frame. A new hardware type in the settings then rebuilds the colours.
        /// </summary>
        protected void UpdateScopeSettings(ScopeSettingsChangeEventArgs eventArgs)
        {
            if (this.InvokeRequired)
            {
                UpdateScopeSettingsCallback updateScopeSettingsCallback = new UpdateScopeSettingsCallback(this.UpdateScopeSettings);
                if (updateScopeSettingsCallback != null)
                {
                    this.BeginInvoke(updateScopeSettingsCallback, new object[] { eventArgs });
                }
            }
            else
            {
                try
                {
                    traceZOrder.Update(eventArgs.NewScopeSettings.Traces, eventArgs.TraceIdThatCausedChange);
                    ScopeSettings = eventArgs.NewScopeSettings;
                    ScopeHardwareType newHardwareType = scopeSettings.ScopeHardwareType;
                    if (hardwareType != newHardwareType)
                    {
                        hardwareType = newHardwareType;
                        ColorScheme scheme = (frameControl.InvertColors) ? ColorScheme.Inverse : ColorScheme.Default;
                        UpdateColorScheme(scheme, true);
                    }
                }
                #region Catch Exceptions

                catch (Exception exception)
                {
                    Logging.Error("Error Message: ", exception);
                }
                #endregion
            }
        }

        private delegate void UpdateWaveformDataCallback(WaveformUpdateEventArgs eventArgs);
        /// <summary>
        /// From another thread, pendingWaveform is set before the update is queued, so a cleanup
        /// can mark it for dropping. On the UI thread the update either replaces the held list,
        /// flattening it to the sweep length when not recording, or merges into it. Zoom focus is
        /// re-centred if it left the view, and the result is published to the frame and settings
        /// strip.
        /// </summary>
        protected void UpdateWaveformData(WaveformUpdateEventArgs eventArgs)
        {
            if (this.InvokeRequired)
            {
                UpdateWaveformDataCallback updateWaveformDataCallback = new UpdateWaveformDataCallback(this.UpdateWaveformData);
                if (updateWaveformDataCallback != null)
                {
                    pendingWaveform = true;
                    this.BeginInvoke(updateWaveformDataCallback, new object[] { eventArgs });
                }
            }
            else
            {

                try
                {
                    if (!dropNextWaveform)
                    {
                        // Keep existing waveform if we are updating with a partial waveform and the scope
                        // settings are not for single shot.
                        // ... or the previous waveform was in ignition mode  (meaning we changed contexts to timemode)
                        WaveformList currentWaveforms = lastWaveforms;

                        // Replace rather than merge when there is no new list, when it is full,
                        // when nothing is held, when the held list came from ignition, or when
                        // merging is off.
                        if ((eventArgs.Waveforms == null) ||
                            eventArgs.Waveforms.IsFullWaveform() ||
                            currentWaveforms == null ||
                            currentWaveforms.IsIgnitionWaveform ||
                            !mergePartialWaveforms)
                        {
                            // Outside of Merge Partial Waveform mode (ie In Playback or Not Recording) reoganized the
                            // waveform to place the recorded waveforms in the correct position.
                            // This is required to address the case where we switch from Not Recording to Recording.
                            // If we are in the middle of Merge mode, then we must keep the waveforms as they are
                            // becuase these partial waveforms that will be merged don;t have the same number of
                            // points per sweep as the recorded waveforms.  If reorgnaized, the partial waveform
                            // receives and xaxis and waveform points that are of different size and magnitude.
                            if (eventArgs.Waveforms != null && eventArgs.Waveforms.IsIgnitionWaveform)
                            {
                                eventArgs.Waveforms.ReorganizeIgnitionWaveform(scopeSettings);
                            }
                            currentWaveforms = eventArgs.Waveforms;

                            // Flatten partial waveforms.  This ensures the points per sweep is consistent.
                            // Do not flatten when recording because these waveforms will be merged
                            // into the recorded waveforms that have the desired point per sweep.
                            if (!IsRecording && currentWaveforms != null)
                            {
                                // Flattening pads each short waveform with NaN or truncates a long
                                // one to its points per sweep. For example, 300 points with 500
                                // per sweep get 200 NaN appended, and 600 points keep the first
                                // 500.
                                foreach (Waveform waveform in currentWaveforms)
                                {
                                    // Is the waveform of fewer points than required by the scope settings?
                                    if (waveform.Points.Length < waveform.NumberPointsPerSweep.Value)
                                    {
                                        // Make a temporary array that can hold the required # of points
                                        float[] points = new float[waveform.NumberPointsPerSweep.Value];

                                        // Copy the given waveform into the buffer
                                        System.Array.Copy(waveform.Points, 0, points, 0, waveform.Points.Length);

                                        // Fill the remaining points in the buffer with NaNs
                                        for (int j = waveform.Points.Length; j < waveform.NumberPointsPerSweep.Value; j++)
                                        {
                                            points[j] = float.NaN;
                                        }

                                        // Resize the waveform
                                        waveform.Points = points;
                                    }
                                    else
                                        if (waveform.Points.Length > waveform.NumberPointsPerSweep.Value) // Keep only N points in the waveform
                                        {
                                            float[] points = new float[waveform.NumberPointsPerSweep.Value];
                                            System.Array.Copy(waveform.Points, 0, points, 0, waveform.NumberPointsPerSweep.Value);
                                            waveform.Points = points;
                                        }
                                }
                            }
                            
                        }
                        else
                        {
                            // Merges the partial update into the held list in place, using the
                            // trigger state from the settings.
                            currentWaveforms.WaveformsUpdate(eventArgs.Waveforms, isTriggered);
                        }

                        // Update the zoom focus position out of bounds
                        if (scopeSettings.ZoomFactor.Value != ZoomFactor.Zoom.Out && !isRecording)
                        {
                            // When zoomed in and not recording, a focus outside the visible window
                            // moves to the window's middle. For example, position 1000, zoom frame
                            // 200 and focus 1300 give focus 1100.
                            if (ZoomFocusPosition.Value < CurrentBufferPosition.Value ||
                               ZoomFocusPosition.Value > CurrentBufferPosition.Value + ZoomFrameSize.Value)
                            {
                                ZoomFocusPosition = new BufferPosition(CurrentBufferPosition.Value + ZoomFrameSize.Value / 2);
                            }
                        }

                        frameControl.Waveforms = currentWaveforms;
                        if (eventArgs.Waveforms != null)
                        {
                            // The trigger indicator follows the incoming list, and is off when
                            // there is none.
                            frameControl.DisplayTriggerFound = eventArgs.Waveforms.DisplayTriggerFound;
                        }
                        else
                        {
                            frameControl.DisplayTriggerFound = false;
                        }


                        if (settingsToolStrip != null)
                        {
                            settingsToolStrip.Waveforms = currentWaveforms;
                        }

                        // Remembered so the next partial update can be merged into it.
                        lastWaveforms = currentWaveforms;
                    }

                    // Both flags reset after each UI-thread pass, including a dropped one, so a
                    // cleanup discards at most the one queued waveform.
                    pendingWaveform = false;
                    dropNextWaveform = false;
                }
                #region Catch Exceptions

                catch (Exception exception)
                {
                    Logging.Error("Error Message: ", exception);
                }
                #endregion
            }
        }

        private delegate void CleanupWaveFormCallback(EventArgs eventArgs);
        /// <summary>
        /// Clears the displayed waveforms on the UI thread. If a waveform is already queued, it is
        /// marked for dropping so it cannot redraw old data after the clear.
        /// </summary>
        protected void CleanupWaveForm(EventArgs eventArgs)
        {
            if (this.InvokeRequired)
            {
                CleanupWaveFormCallback cleanupWaveFormCallback = new CleanupWaveFormCallback(this.CleanupWaveForm);
                if (cleanupWaveFormCallback != null)
                {
                    this.BeginInvoke(cleanupWaveFormCallback, new object[] { eventArgs });
                }
            }
            else
            {
                try
                {
                    if (pendingWaveform)
                    {
                        dropNextWaveform = true;
                    }

                    WaveformList currentWaveforms = null;

                    frameControl.Waveforms = currentWaveforms;
                    frameControl.DisplayTriggerFound = false;

                    if (settingsToolStrip != null)
                    {
                        settingsToolStrip.Waveforms = currentWaveforms;
                    }

                    lastWaveforms = currentWaveforms;
                }
                #region Catch Exceptions
                catch (Exception exception)
                {
                    Logging.Error("Error Message: ", exception);
                }
                #endregion
            }
        }
        #endregion
        
        /// <summary>
        /// Only colorSettings is rebuilt; nothing is pushed to children or repainted here.
        /// </summary>
        protected void HandleInvertColors(bool invert)
        {
            ColorScheme scheme = (invert) ? ColorScheme.Inverse : ColorScheme.Default;

            ColorSettingsFactory colorFactory = new ColorSettingsFactory(hardwareType);
            colorSettings = colorFactory.GetColorSettings(scheme);
        }

        /// <summary>
        /// Renames saved files in the directory whose extension is exactly .VSM, .VSS, .VSC or .V2C
        /// to the same name with a lower-case extension. For example, RUN.VSM becomes RUN.vsm. A
        /// mixed-case extension such as .Vsm passes the filter but is left unchanged. A missing
        /// directory does nothing.
        /// </summary>
        protected void ChangeFileExtToLowercase(string filePath)
        {

            DirectoryInfo FileDirectory = new DirectoryInfo(filePath);
            // check to see if directory exists if not return
            if (FileDirectory.Exists == false)
            {
                return;
            }

            // get all the files in database directory
            List<FileInfo> fileList = new List<FileInfo>();
            fileList.AddRange(FileDirectory.GetFiles());


            // make a list of database files (.vss, .vsm, .vsc, .v2c)
            fileList = fileList.FindAll(f => f.Extension.ToLower() == ".vsm" || f.Extension.ToLower() == ".vss" || f.Extension.ToLower() == ".vsc" || f.Extension.ToLower() == ".v2c");

            // if extention string does not match the lower case extension string, change the extension
            foreach (FileInfo item in fileList)
            {
                if ( item.Extension == ".VSM" || item.Extension == ".VSS" || item.Extension == ".VSC" || item.Extension == ".V2C" )
                {
                    int index;
                    string newfilename;
                    index = item.FullName.LastIndexOf('.');
                    // Only the extension is lowered; the name before the last dot keeps its case.
                    newfilename = item.FullName.Substring(0, index) + item.Extension.ToLower();
                    item.MoveTo(newfilename);
                }
            }
        }

        /// <summary>
        /// Set by GetErrorSavedFileName and read by the save message boxes and the file delete
        /// helper.
        /// </summary>
        string errorSavdFileName = string.Empty;
        string filePath = string.Empty;

        /// <summary>
        /// Splits at the last backslash. For example, C:\d\run(1).vsm gives the name run(1).vsm and
        /// the path C:\d.
        /// </summary>
        private void GetErrorSavedFileName(String filePath)
        {
            int index;
            index = filePath.LastIndexOf('\\');
            errorSavdFileName = filePath.Substring(index + 1);
            this.filePath = filePath.Substring(0, index);
        }
        
        /// <summary>
        /// Takes the box by ref so the caller's variable ends up pointing to the new error box. The
        /// caller's later Close therefore acts on the error box, not the closed saving notice.
        /// </summary>
        private void ShowErrorSavingFileMsgBox(ref ScopeMessageBox msgBox, Exception ex)
        {
            msgBox.Close();
            msgBox = null;
            Refresh();
            msgBox = new ScopeMessageBox();
            msgBox.StartPosition = FormStartPosition.CenterScreen;
            msgBox.Show(null, Dortatro.Scope.Presentation.Properties.Resources.SavingErrorMessage + ": "
                + errorSavdFileName + ((ex != null) ? string.Format("\n {0}", ex.Message) : string.Empty),
                Dortatro.Scope.Presentation.Properties.Resources.SavingErrorCaption, MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Fills the recovery text with the original file name without its directory, the first
        /// error message, and the name the data was saved under.
        /// </summary>
        private void ShowSavingFileRecoveryMsgBox(ref ScopeMessageBox msgBox, string originalFileName, string error)
        {
            msgBox.Close();
            msgBox = null;
            Refresh();
            msgBox = new ScopeMessageBox();
            msgBox.StartPosition = FormStartPosition.CenterScreen;
			msgBox.Show(null, string.Format(Dortatro.Scope.Presentation.Properties.Resources.SavingRecoveryMessage, (object)Path.GetFileName(originalFileName), (object)error, (object)errorSavdFileName),
                Dortatro.Scope.Presentation.Properties.Resources.SavingRecoveryCaption, MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        // delete error file (lsc, isc,..)
        private void DeleteErrorFile()
        {
            // Deletes the first file in filePath whose name matches errorSavdFileName, ignoring
            // case. Any failure, including a missing directory, is swallowed.
            try
            {
                DirectoryInfo FileDirectory = new DirectoryInfo(filePath);
                foreach (FileInfo item in FileDirectory.GetFiles())
                {
                    if ( item.Name.ToLower() == errorSavdFileName.ToLower() )
                    {
                        item.Delete();

                        break;
                    }

                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The change is committed at once so the command bar shows the new state. Nothing happens
        /// on hardware without the power off command.
        /// </summary>
        private void EnableDisablePowerOffButton(bool isHardwareOpen)
        {
            if (cmdPowerOff != null)
            {
                cmdPowerOff.Enabled = isHardwareOpen;
                cmdManager.CommitChange(contextKey);
            }
        }

        /// <summary>
        /// True only for an exact match with one of the four channel or graphing meter preset node
        /// names.
        /// </summary>
        private bool IsCurrentBreadcrumbTrailTwoOrFourChannel()
        {
            if(currentBreadcrumbTrail == Dortatro.Scope.Presentation.Properties.Resources.PresetControl_2ChannelNode ||
              currentBreadcrumbTrail == Dortatro.Scope.Presentation.Properties.Resources.PresetControl_4ChannelNode ||
              currentBreadcrumbTrail == Dortatro.Scope.Presentation.Properties.Resources.PresetControl_QuadGraphingMeterNode ||
              currentBreadcrumbTrail == Dortatro.Scope.Presentation.Properties.Resources.PresetControl_SingleGraphingMeterNode)
              {
            	   return true;
            	}
            return false;
        }

		/// <summary>
		/// Updates the bread crumb when the file extension is edited for a preset file
		/// </summary>
        private bool IsCurrentBreadcrumbTrailPresetFile()
        {
            // Takes the text from the last dot to the end in lower case and tests it against
            // preset file extensions. For example, "brakes.LSC" gives ".lsc", which is a preset.
            // The dot must come after the first character.
            bool isPreset = false;
            int indexOfDot = currentBreadcrumbTrail.LastIndexOf(@".");
            if (indexOfDot > 0) // there is a "." in the bread crumb
            {
                string extension = currentBreadcrumbTrail.Substring(indexOfDot, currentBreadcrumbTrail.Length - indexOfDot).ToLower();
                if (extension == ".vsc" ||
                    extension == ".lsc" ||
                    extension == ".isc" ||
                    extension == ".mmc" ||
                    extension == ".v2c")
                {
                    isPreset = true;
                }
            }

		  return isPreset;
        }

        /// <summary>
        /// Replaces the last breadcrumb node with the node for the newly chosen probe. If the probe
        /// matches none of the listed names, the step back is not followed by a step forward and
        /// the trail ends one node shorter. It reads traceProbeForm, so it must run before that
        /// dialog is disposed.
        /// </summary>
        private void UpdateLabScopeOrGraphingMultimeterBreadcrumb()
        {       
            if (breadcrumbTrailManager != null)
            {
                breadcrumbTrailManager.StepBack(this.contextKey);
                if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeVoltsDC)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_VoltsDCNode);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeVacuum)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_100PsiVacuumNode);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbePressure100)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_100PsiPressureNode);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbePressure500)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_500PsiPressureNode);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbePressure5000)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_5000PsiPressureNode);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeLowAmps20)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_LowAmps20Node);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeLowAmps40)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_LowAmps40Node);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeLowAmps60)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_LowAmps60Node);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeIgnition)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_IgnitionScopeNode);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeMT5030Vacuum)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_MT5030VacuumNode);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeMT5030Pressure)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_MT5030PressureNode);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeEEDM506DTemperature)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_EEDM506DTemperatureNode);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeMCDwell60)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_McDwell60Node);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeMCDwell90)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_McDwell90Node);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeInjectorPulseWidth)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_InjectionPulseWidthNode);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbePulseWidth)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_PulseWidthNode);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeDutyCycle)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_DutyCycleNode);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeFrequency)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_FrequencyNode);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeVoltsACRms)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_VoltsACRmsNode);
                }
                else if (traceProbeForm.SelectedProbe == Dortatro.Scope.Common.Library.Properties.Resources.TraceProbeVoltsDCAvg)
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_VoltsDCAvgNode);
                }
            }
        }
        
        /// <summary>
        /// Replaces the last breadcrumb node according to the chosen sweep text. The tests run in
        /// order parade, cylinder, raster, superimposed, so the first name found wins. Any other
        /// sweep gets the single cylinder ignition node.
        /// </summary>
        private void UpdateIgnitionScopeBreadcrumb()
        {
            if (breadcrumbTrailManager != null)
            {
                breadcrumbTrailManager.StepBack(this.contextKey);
                if (sweepForm.SelectedSweep.Contains(Dortatro.Scope.Presentation.Properties.Resources.PresetControl_ParadeNode))
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_ParadeNode);
                }
                else if (sweepForm.SelectedSweep.Contains(Dortatro.Scope.Presentation.Properties.Resources.PresetControl_CylinderNode))
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_CylinderNode);
                }
                else if (sweepForm.SelectedSweep.Contains(Dortatro.Scope.Presentation.Properties.Resources.PresetControl_RasterNode))
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_RasterNode);
                }
                else if (sweepForm.SelectedSweep.Contains(Dortatro.Scope.Presentation.Properties.Resources.PresetControl_SuperimposedNode))
                {
                    breadcrumbTrailManager.StepForward(this.contextKey, Dortatro.Scope.Presentation.Properties.Resources.PresetControl_SuperimposedNode);
                }
                else
                {
                    breadcrumbTrailManager.StepForward(this.contextKey,Dortatro.Scope.Presentation.Properties.Resources.PresetControl_SingleCylinderIgnitionNode);
                }
            }
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Also disposes the probe, scale, sweep, trigger and manual threshold dialogs if one is
        /// still held and not already disposing, and detaches the command strip's colour scheme
        /// handler.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // The ScopeControl owns most of the forms.Deallocate its descriptor object style resources
                // explicitly.
                // The ToolStrips handle their own resources. We don’t have to worry about that.
                if (traceProbeForm != null && !traceProbeForm.Disposed && !traceProbeForm.Disposing)
                {
                    traceProbeForm.Dispose();
                }
                if (traceScaleForm != null && !traceScaleForm.Disposed && !traceScaleForm.Disposing)
                {
                    traceScaleForm.Dispose();
                }
                if (sweepForm != null && !sweepForm.Disposed && !sweepForm.Disposing)
                {
                    sweepForm.Dispose();
                }
                if (triggerFormLS != null && !triggerFormLS.Disposed && !triggerFormLS.Disposing)
                {
                    triggerFormLS.Dispose();
                }
                if (triggerFormIS != null && !triggerFormIS.Disposed && !triggerFormIS.Disposing)
                {
                    triggerFormIS.Dispose();
                }
                if (manualThresholdForm != null && !manualThresholdForm.Disposed && !manualThresholdForm.Disposing)
                {
                    manualThresholdForm.Dispose();
                }
                commandToolStrip.OnColorSchemeChangeEvent -= OnChangeColorSchemeEventHandler;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Selects the save dialog's filter and the business save method. Each name, through
        /// ToString, is also the default file extension.
        /// </summary>
        public enum DefaultExtType
        {
            v2c = 0,
            vsc = 1,
            vss = 2,
            vsm = 3,
            vsp = 4
        }

        /// <summary>
        /// Matches the business save methods, which take a target path and the description the user
        /// typed.
        /// </summary>
        private delegate void SaveWithRecoveryDelegate(string file, string description);

        /// <summary>
        /// Values are the tab indexes passed to ShowSetupForm by the show-setup handlers.
        /// </summary>
        public enum SetupTabs
        {
            Units    = 0,
            Snapshot = 1,
            Ignition = 2
        }

        /// <summary>
        /// Tab indexes of the trace dialog, one per trace.
        /// </summary>
        private enum TraceTabs
        {
            Trace_1 = 0,
            Trace_2 = 1,
            Trace_3 = 2,
            Trace_4 = 3
        }

        /// <summary>
        /// Tab indexes of the view dialog, recorded after it closes.
        /// </summary>
        private enum ViewTabs
        {
            Display = 0,
            Layout  = 1,
            Units   = 2
        }

        #endregion
    }
}
