/*
 * Shows a drill-down menu of measurement presets in a hosted single-item list. When the user picks
 * a leaf preset or a saved custom file, it loads settings into the scope business viewer and
 * starts it. The host must supply the viewer, the file commands and the command-bar context key.
 * The key setter builds the Back command and the breadcrumb trail, which the selection and Back
 * handlers then walk. State lives in pageShown (which list is up), goneToScopeControl (scope view
 * running in front) and hardwareType, which picks the lists, trace counts and custom-file
 * extension. A hardware change rebuilds every list and returns to the root list.
 */
#region
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Interfaces;
using Dortatro.Scope.Presentation.Properties;
using DortaTro.Interfaces.AtlasResource;
using DortaTro.Interfaces.CommonControls;
using DortaTro.Interfaces.Host;
using BusinessFileCommands = Dortatro.Scope.Business.Interfaces.IScopeBusinessFileCommands;

#endregion

namespace Dortatro.Scope.Presentation
{
    /// <summary>
    /// Hosts the preset menu inside displayPanel. Picks arrive through the SelectionMade event of
    /// the single-item command built in the constructor, and Back arrives through the command
    /// registered by CommandBarContextKey. Both handlers read and write pageShown and
    /// goneToScopeControl and step the breadcrumb trail. Any new navigation path must keep those
    /// two fields and the breadcrumb steps matched, or a later Back will show the wrong list or
    /// remove the wrong crumb.
    /// </summary>
    public class PresetControl : UserControl, IPresetPresentation // Interface Base Class
    {
        /// <summary>
        /// Image key given to the command manager for the Back command's icon.
        /// </summary>
        private const string ImageKeyBackButton = "back";
        /// <summary>
        /// Command id string passed along when the Back command is registered.
        /// </summary>
        private const string CommandIdBackButton = "CommandIdBackButton";
        /// <summary>
        /// Image key used for the first entry of the breadcrumb trail.
        /// </summary>
        private const string ImageKeyBreadcrumb = "labscope";

        /// <summary>
        /// Root menu, with one entry per category, each carrying a category value from ScopePresets
        /// (Labscope through CustomPresets, 0 to 4). All six lists are readonly and reused: the
        /// populate methods Clear and refill the same instances rather than creating new ones.
        /// </summary>
        private readonly List<SelectionItem> scopeMultimeterList = new List<SelectionItem>();
        /// <summary>
        /// Sub-page lists, one per category. Their entries carry leaf presets, which go to
        /// CreateInitialSettings when picked.
        /// </summary>
        private readonly List<SelectionItem> labScopeList = new List<SelectionItem>();
        private readonly List<SelectionItem> ignitionScopeList = new List<SelectionItem>();
        private readonly List<SelectionItem> graphingMultimeterList = new List<SelectionItem>();
        private readonly List<SelectionItem> digitalMultimeterList = new List<SelectionItem>();
        /// <summary>
        /// Rebuilt from the save directory each time the custom page opens. Its entries carry
        /// values from 500 upward rather than ScopePresets members.
        /// </summary>
        private readonly List<SelectionItem> customPresetList = new List<SelectionItem>();
        /// <summary>
        /// May be null. Every use is guarded, so selection and Back still work without it and only
        /// skip the closing flag, zoom-form removal and command-bar cleanup.
        /// </summary>
        private IScopePresentationCommands presentationCommands;

        private ICommonControlFactory commonControlFactory;
        /// <summary>
        /// Created in the constructor over displayPanel. It stays null if the factory service or
        /// its result is missing. Every later SetItems call goes through it.
        /// </summary>
        private ISingleItemCommand2 singleItemCommand;
        /// <summary>
        /// Set by the host. The setter ignores null, so once a value is set it stays. Used to
        /// report the probe, load settings, start the scope view and stop it.
        /// </summary>
        private IScopeBusinessViewer scopeBusinessViewer;
        private IScopeBusinessFileCommands scopeBusinessFileCommands;

        /// <summary>
        /// True from the moment a leaf preset or custom file starts the viewer until Back or a
        /// hardware change returns to the menu. It decides whether Back stops the viewer and
        /// whether a hardware change must remove two crumbs.
        /// </summary>
        private bool goneToScopeControl;
        /// <summary>
        /// The list currently showing. Entering the scope view does not change it, so when Back
        /// leaves the scope view, the sub page the preset was picked from can be shown again.
        /// </summary>
        private PageType pageShown = PageType.Root;
        /// <summary>
        /// Starts at Unknown. Until the host reports hardware, OnPaint draws the not-found message
        /// and PopulateScopeItemLists leaves every list empty.
        /// </summary>
        private ScopeHardwareType hardwareType = ScopeHardwareType.ScopeHardwareType_Unknown;
        /// <summary>
        /// Font (16 pixel bold) and brush for the hardware-not-found message. Both are owned here
        /// and released in Dispose.
        /// </summary>
        private Font fontIsHardwareAvailable = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);
        private SolidBrush brushIsHardwareAvailable = new SolidBrush(Color.White);

        private ICommandManager2 cmdManager;
        /// <summary>
        /// Command-bar context holding the Back command and the breadcrumb trail. Every
        /// ClearCommands, CommitChange and breadcrumb step uses it.
        /// </summary>
        private Int32 contextKey;
        /// <summary>
        /// The Back command currently registered. It is kept so its handler can be detached before
        /// a replacement is added.
        /// </summary>
        private ICommand2 cmdBack;


        /// <summary>
        /// Created only in the CommandBarContextKey setter. That setter must therefore run before
        /// any pick, Back press or hardware change while the scope view is up, since all of these
        /// step this trail.
        /// </summary>
        private BreadcrumbTrailManager breadcrumbTrailManager;
        /// <summary>
        /// Looked up in the CommandBarContextKey setter. If the lookup gave null, Back on the root
        /// page does nothing.
        /// </summary>
        private IModuleHost4 moduleHost = null;
        private IContainer components = null;
        private Panel displayPanel;

        /// <summary>
        /// Order matters here. InitializeComponent creates displayPanel, which both the single-item
        /// command and SetAtlasResource use, so it must run before them. The Font is set from
        /// CommonFont first. The selection handler is wired only when the factory service and the
        /// command it creates both exist.
        /// </summary>
        public PresetControl()
        {
            Font = CommonFont.GetDefaultFont();
            InitializeComponent();

            cmdManager =
                (ICommandManager2) ServiceBroker.GetService(typeof (ICommandManager2));

            commonControlFactory =
                (ICommonControlFactory) (ServiceBroker.GetService(typeof (ICommonControlFactory)));
            if (commonControlFactory != null)
            {
                singleItemCommand = commonControlFactory.CreateSingleItemCommand(displayPanel);
                if (singleItemCommand != null)
                {
                    singleItemCommand.SelectionMade += new EventHandler<SelectionMadeEventArgs>(ControlSelectionMade);
                }
            }
            // Host colors are applied last, so they replace the white panel background set in
            // InitializeComponent.
            SetAtlasResource();
        }

        /// <summary>
        /// Write-only. Null is accepted and simply turns off the presentation-command calls in the
        /// Back and selection handlers.
        /// </summary>
        public IScopePresentationCommands ScopePresentationCommands
        {
            set { presentationCommands = value; }
        }

        /// <summary>
        /// Raised with true and the chosen item's display text (a preset name or a file name) when
        /// the scope view starts. Raised with false and an empty string when a hardware change
        /// forces the scope view closed. Leaving the scope view through Back does not raise it.
        /// </summary>
        public event ChangeToScopeEvent OnChangeToScopeEvent;

        /// <summary>
        /// Returns this control itself. The Back handler calls BringToFront on it when leaving the
        /// scope view.
        /// </summary>
        public Control Control
        {
            get { return this; }
        }

        /// <summary>
        /// Write-only. A null value is ignored and the previous viewer is kept.
        /// </summary>
        public IScopeBusinessViewer ScopeBusinessViewer
        {
            set
            {
                if (value != null)
                {
                    scopeBusinessViewer = value;
                }
            }
        }

        /// <summary>
        /// Write-only. Null is ignored. Only LoadCustomPresetSettings uses it, to open a saved
        /// file.
        /// </summary>
        public IScopeBusinessFileCommands ScopeBusinessFileCommands
        {
            set
            {
                if (value != null)
                {
                    scopeBusinessFileCommands = value;
                }
            }
        }

        /// <summary>
        /// Rebuilds the command bar and breadcrumb trail for a context key, in this order: clear
        /// the context, detach the old Back handler, add and enable a new Back command, commit,
        /// then attach the handler. Detaching first means repeated sets leave no stale subscription
        /// on the old command. A fresh breadcrumb manager replaces any previous one, so setting the
        /// key again also restarts the trail.
        /// </summary>
        public int CommandBarContextKey
        {
            set
            {
                contextKey = value;
                cmdManager.ClearCommands(contextKey);
                if (cmdBack != null)
                {
                    cmdBack.Executed -= new EventHandler(BackButton_Executed);
                }

                cmdBack = cmdManager.AddCommand(
                    contextKey,
                    Resources.BackButton,
                    ImageKeyBackButton,
                    CommandType.Action,
                    CommandPriority.Normal,
                    true,
                    CommandIdBackButton);
                cmdBack.Enabled = true;

                cmdManager.CommitChange(contextKey);

                // Attached after the -= above, so only the current Back command is wired to
                // BackButton_Executed.
                cmdBack.Executed += new EventHandler(BackButton_Executed);

                breadcrumbTrailManager = new BreadcrumbTrailManager();
                if (breadcrumbTrailManager != null)
                {
                    breadcrumbTrailManager.StartBreadCrumbTrail(contextKey, Resources.tabScopeCaption,
                                                                ImageKeyBreadcrumb);
                    // The trail starts with the scope caption, steps back once, then steps forward
                    // to the profile label. ControlSelectionMade and the Back handler expect this
                    // profile crumb to be the last one while the root page is showing.
                    breadcrumbTrailManager.StepBack(contextKey);

                    breadcrumbTrailManager.StepForward(contextKey, Resources.BreadcrumProfile);
                }

                // Fetched here rather than in the constructor. Used only to navigate home from the
                // root page.
                moduleHost = ServiceBroker.GetService(typeof (IModuleHost4)) as IModuleHost4;
            }
        }

        public BreadcrumbTrailManager BreadcrumbTrailManager
        {
            get { return breadcrumbTrailManager; }
        }

        /// <summary>
        /// Handles a hardware switch. It records the new type and hides the list panel for Unknown
        /// so the painted message can show. If the scope view is up, it raises the change event
        /// with false, removes the preset and category crumbs, restores the profile crumb, empties
        /// the command bar and returns to Root. In every case it then rebuilds the lists for the
        /// new type, shows the root list and repaints.
        /// </summary>
        public void ScopeHardwareSwitcher_OnHardwareLayerChanged(object sender, HardwareLayerChangedEventArgs eventArgs)
        {
            hardwareType = eventArgs.HardwareType;
            // Example: a switch to Unknown sets Visible to false, while a switch to M4 or
            // OBDELIA_M2 sets it to true.
            displayPanel.Visible = eventArgs.HardwareType != ScopeHardwareType.ScopeHardwareType_Unknown;
            if (goneToScopeControl)
            {
                // Currently in scopecontrol, so must exit.
                goneToScopeControl = false;
                // The event is raised only when something has subscribed. The flag was just
                // cleared, so listeners receive false together with an empty name.
                if (OnChangeToScopeEvent != null)
                {
                    OnChangeToScopeEvent(goneToScopeControl, string.Empty);
                }

                // Since commands are changing, exit from zoom and telemetry control views
                breadcrumbTrailManager.StepBack(contextKey);
                // Two steps back remove the preset crumb added on selection and the category crumb
                // added when the sub page opened.
                breadcrumbTrailManager.StepBack(contextKey);

                // Now we are back in the preset control, so current breadcrumb trail is removed, so redraw it.
                breadcrumbTrailManager.StepForward(contextKey, Resources.BreadcrumProfile);

                // Clears the commands the scope view left in the context and commits the empty
                // set.
                cmdManager.ClearCommands(contextKey);
                cmdManager.CommitChange(contextKey);
                pageShown = PageType.Root;
            }
            // Depending on which hardware is connected, we need to change which
            // scope options are available to the user. Verus users should be able to see ignition, metering and lab scope,
            // while verdict users do not get the ignition scope.
            PopulateScopeItemLists();
            // Shows the root list whatever page was up. For Unknown hardware,
            // PopulateScopeItemLists changes nothing, so the lists handed over are the previous
            // ones, behind the hidden panel.
            singleItemCommand.SetItems(scopeMultimeterList);
            Refresh(); // this will force the font or display element to be shown
        }

        /// <summary>
        /// Write-only alternative to the hardware event. It rebuilds the lists and shows the root
        /// list only when the value actually changes. Unlike the event handler, it does not change
        /// panel visibility, pageShown or the scope view.
        /// </summary>
        public ScopeHardwareType ScopeHardwareType
        {
            set
            {
                if (hardwareType != value)
                {
                    hardwareType = value;
                    PopulateScopeItemLists();
                    singleItemCommand.SetItems(scopeMultimeterList);
                }
            }
        }

        /// <summary>
        /// Paints the hardware-not-found message over the whole control while hardwareType is
        /// Unknown. For any known type, only the base painting runs.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Visible && hardwareType == ScopeHardwareType.ScopeHardwareType_Unknown)
            {
                using (var stringFormat = new StringFormat())
                {
                    stringFormat.Alignment = StringAlignment.Center;
                    stringFormat.LineAlignment = StringAlignment.Center;
                    var messageString = Resources.PresetControl_HardwareNotFoundMessage_DisplayText;
                    // The message is centered both ways inside a black rectangle the size of the
                    // control, drawn with the font and white brush owned by this class.
                    var messageRectangle = new Rectangle(0, 0, Width, Height);
                    e.Graphics.FillRectangle(new SolidBrush(Color.Black), messageRectangle);
                    e.Graphics.DrawString(messageString, fontIsHardwareAvailable,
                                          brushIsHardwareAvailable,
                                          messageRectangle,
                                          stringFormat);
                }
            }
        }

        /// <summary>
        /// Back has three outcomes. On Root, it asks the module host to go home. Otherwise it first
        /// flags the scope as closing, removes the zoom form and clears the scope button. Then, if
        /// the scope view is up, it stops the viewer and reshows the sub page; if not, it goes from
        /// the sub page back to Root. Example: pick a lab scope preset, then press Back three
        /// times. The first press returns to the lab scope list, the second to the root list, the
        /// third goes home.
        /// </summary>
        private void BackButton_Executed(object sender, EventArgs e)
        {
            if (pageShown == PageType.Root)
            {
                if (moduleHost != null) moduleHost.NavigateToHome();
            }
            // back button on Preset Control root page takes the user back to the home screen
            else
            {
                if (presentationCommands != null)
                {
                    presentationCommands.IsScopeClosing = true;
                    presentationCommands.RemoveModelessZoomForm();
                    presentationCommands.ClearScopeCommandbarButton();
                }
                // pageShown still names the sub page the preset was picked from, which
                // ShowPresetSelectedPage reopens below.
                if (goneToScopeControl)
                {
                    // Currently in scopecontrol, so must back out to previous preset and repopulate the list and breadcrumb.
                    Cursor = Cursors.WaitCursor; // set waiting cursor.  code with wait could cause Frezze
                    scopeBusinessViewer.Stop();
                    // One step back removes only the preset crumb. The category crumb stays
                    // because its sub page is about to be shown again.
                    breadcrumbTrailManager.StepBack(contextKey);
                    Control.BringToFront();
                    Focus();
                    // Removes the scope view's commands from the context and commits, so the bar
                    // is left empty while the menu is up.
                    cmdManager.ClearCommands(contextKey);
                    cmdManager.CommitChange(contextKey);
                    // For the custom page this also rescans the save directory, so a file saved
                    // while the scope view was up appears in the list.
                    ShowPresetSelectedPage(pageShown);
                    goneToScopeControl = false; // this Screen is now display.
                    Cursor = Cursors.Default;
                }
                else
                {
                    // populate list and breadcrumb.
                    breadcrumbTrailManager.StepBack(contextKey);
                    // The step back drops the category crumb and the step forward restores the
                    // profile crumb. This matches the trail CommandBarContextKey built for the
                    // root page.
                    breadcrumbTrailManager.StepForward(contextKey, Resources.BreadcrumProfile);
                    singleItemCommand.SetItems(scopeMultimeterList);
                    pageShown = PageType.Root;
                }
            }
        }

        /// <summary>
        /// Reshows a sub page's list and records that page in pageShown. Root and Back have no
        /// case, so for them only pageShown changes and the list on screen stays as it is.
        /// </summary>
        private void ShowPresetSelectedPage(PageType selectedPage)
        {
            // Used on bale out of control.
            switch (selectedPage)
            {
                case PageType.LabScope:
                    singleItemCommand.SetItems(labScopeList);
                    break;
                case PageType.IgnitionScope:
                    singleItemCommand.SetItems(ignitionScopeList);
                    break;
                case PageType.GraphingMultimeter:
                    singleItemCommand.SetItems(graphingMultimeterList);
                    break;
                case PageType.DigitalMultimeter:
                    singleItemCommand.SetItems(digitalMultimeterList);
                    break;
                case PageType.CustomPresets:
                    // Since a user could have added custom presets, they need to be re-populated
                    // when reentering the custom preset page.
                    PopulateCustomPresets();
                    singleItemCommand.SetItems(customPresetList);
                    break;
            }
            pageShown = selectedPage;
        }

        /// <summary>
        /// Runs for every pick in the list. The breadcrumb is updated first: on Root the profile
        /// crumb is replaced by the category name, and on a sub page the pick is appended after the
        /// category. The item value is then cast to ScopePresets. A category value opens a sub
        /// page. Any other value on the custom page loads a file. Any other value elsewhere is a
        /// leaf preset that starts the scope view.
        /// </summary>
        private void ControlSelectionMade(object sender, SelectionMadeEventArgs e)
        {
            if (pageShown == PageType.Root)
            {
                breadcrumbTrailManager.StepBack(contextKey);
            }
            breadcrumbTrailManager.StepForward(contextKey, e.SelectionItem.DisplayValue);

            // Custom file entries carry 500 and up, above every ScopePresets member (the highest,
            // IG_Time, is 59). The cast therefore gives a value that matches no category and
            // always reaches the else branch below. Example: the second custom file has value 501.
            var selectedPreset = (ScopePresets) e.SelectionItem.Value;

            if (presentationCommands != null)
            {
                // Reset to false on every pick. Only the non-root Back path sets it to true.
                presentationCommands.IsScopeClosing = false;
            }
            if (selectedPreset == ScopePresets.Labscope ||
                selectedPreset == ScopePresets.GraphingMeter ||
                selectedPreset == ScopePresets.IgnitionScope ||
                selectedPreset == ScopePresets.DigitalMeter ||
                selectedPreset == ScopePresets.CustomPresets)
            {
                // These presets are no the end result, so we need to move deeper into the tree to bring up an additional list of items.
                switch (selectedPreset)
                {
                    case ScopePresets.Labscope:
                        pageShown = PageType.LabScope;
                        singleItemCommand.SetItems(labScopeList);
                        break;
                    case ScopePresets.GraphingMeter:
                        pageShown = PageType.GraphingMultimeter;
                        singleItemCommand.SetItems(graphingMultimeterList);
                        break;
                    case ScopePresets.IgnitionScope:
                        pageShown = PageType.IgnitionScope;
                        singleItemCommand.SetItems(ignitionScopeList);
                        break;
                    case ScopePresets.DigitalMeter:
                        pageShown = PageType.DigitalMultimeter;
                        singleItemCommand.SetItems(digitalMultimeterList);
                        break;
                    case ScopePresets.CustomPresets:
                        pageShown = PageType.CustomPresets;
                        PopulateCustomPresets();
                        singleItemCommand.SetItems(customPresetList);
                        break;
                }
                // Opening a sub page leaves the scope view flag false, so the next Back takes the
                // sub-page-to-root path.
                goneToScopeControl = false;
            }
            else
            {
                // On the custom page every pick is a file, and its displayed text is passed on as
                // the file name to open.
                if (pageShown == PageType.CustomPresets)
                {
                    // Load the file that the user wants in the scope
                    LoadCustomPresetSettings(e.SelectionItem.DisplayValue);
                }
                else
                {
                    // Start the Scope control with the selected preset
                    Cursor = Cursors.WaitCursor; // set waiting cursor.  code with wait could cause Frezze
                    // The sequence for a leaf preset is: report the display text as the selected
                    // probe, build the six-slot settings array from the preset and hardware type,
                    // load it, then start the viewer.
                    scopeBusinessViewer.CurrentSelectedProbe(e.SelectionItem.DisplayValue);
                    // CreateInitialSettings throws for a value it has no case for. Only leaf
                    // presets get here, because categories took the branch above and custom
                    // entries appear only on the custom page.
                    var initialSettings = CreateInitialSettings(selectedPreset);
                    scopeBusinessViewer.LoadSettings(initialSettings);
                    scopeBusinessViewer.Start();

                    // Set before the event is raised, so listeners and any later Back press see
                    // the scope view as up.
                    goneToScopeControl = true;
                    if (OnChangeToScopeEvent != null)
                    {
                        OnChangeToScopeEvent(goneToScopeControl, e.SelectionItem.DisplayValue);
                    }
                    Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Based on the hardware type, populate the correct list of available settings.
        /// </summary>
        private void PopulateScopeItemLists()
        {
            // LSPI, M4 and M5 share one builder and OBDELIA_M2 uses the other. Unknown and any
            // other type match no case, so every list keeps its current contents.
            switch (hardwareType)
            {
                case ScopeHardwareType.ScopeHardwareType_LSPI:
                case ScopeHardwareType.ScopeHardwareType_M4:
                case ScopeHardwareType.ScopeHardwareType_M5:
                    {
                        PopulateScopeItemListsVerus();
                        break;
                    }
                case ScopeHardwareType.ScopeHardwareType_OBDELIA_M2:
                    {
                        PopulateScopeItemListsVerdict();
                        break;
                    }
            }
        }

        /// <summary>
        /// Fills the lists for LSPI, M4 and M5, the only types PopulateScopeItemLists calls this
        /// builder for. The root list has five categories, including ignition. The lab scope list
        /// has ten entries and opens with the four-channel entry. The digital meter list offers DC
        /// average but not capacitance.
        /// </summary>
        private void PopulateScopeItemListsVerus()
        {
            // Each list this builder fills is cleared first, so repeated calls do not duplicate
            // entries.
            scopeMultimeterList.Clear();
            scopeMultimeterList.Add(new SelectionItem(Resources.PresetControl_LabScopeNode, ScopePresets.Labscope));
            scopeMultimeterList.Add(new SelectionItem(Resources.PresetControl_IgnitionScopeNode,
                                                      ScopePresets.IgnitionScope));
            scopeMultimeterList.Add(new SelectionItem(Resources.PresetControl_GraphingMultimeterNode,
                                                      ScopePresets.GraphingMeter));
            scopeMultimeterList.Add(new SelectionItem(Resources.PresetControl_DigitalMultimeterNode,
                                                      ScopePresets.DigitalMeter));
            scopeMultimeterList.Add(new SelectionItem(Resources.PresetControl_PresetsNode,
                                                      ScopePresets.CustomPresets));

            labScopeList.Clear();
            labScopeList.Add(new SelectionItem(Resources.PresetControl_4ChannelNode,
                                               ScopePresets.LS_FourChannelScope));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_VoltsDCNode, ScopePresets.LS_VoltsDC));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_LowAmps20Node, ScopePresets.LS_LowAmps20));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_LowAmps40Node, ScopePresets.LS_LowAmps40));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_LowAmps60Node, ScopePresets.LS_LowAmps60));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_IgnitionProbeNode,
                                               ScopePresets.LS_IgnitionProbe));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_100PsiVacuumNode, ScopePresets.LS_Vacuum100));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_100PsiPressureNode, ScopePresets.LS_Pressure100));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_500PsiPressureNode, ScopePresets.LS_Pressure500));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_5000PsiPressureNode,
                                               ScopePresets.LS_Pressure5000));

            ignitionScopeList.Clear();
            ignitionScopeList.Add(new SelectionItem(Resources.PresetControl_ParadeNode, ScopePresets.IG_Parade));
            ignitionScopeList.Add(new SelectionItem(Resources.PresetControl_CylinderNode, ScopePresets.IG_Cylinder));
            ignitionScopeList.Add(new SelectionItem(Resources.PresetControl_RasterNode, ScopePresets.IG_Raster));
            ignitionScopeList.Add(new SelectionItem(Resources.PresetControl_SuperimposedNode,
                                                    ScopePresets.IG_Superimposed));
            ignitionScopeList.Add(new SelectionItem(Resources.PresetControl_SingleCylinderIgnitionNode,
                                                    ScopePresets.IG_Time));

            graphingMultimeterList.Clear();
            // Every type that reaches this builder matches this condition, so the four-channel
            // meter entry is the one added.
            if (hardwareType == ScopeHardwareType.ScopeHardwareType_M4
                || hardwareType == ScopeHardwareType.ScopeHardwareType_M5
                || hardwareType == ScopeHardwareType.ScopeHardwareType_LSPI)
            {
                graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_QuadGraphingMeterNode,
                                                             ScopePresets.GM_FourChannelMeter));
            }
            else
            {
                graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_DualGraphingMeterNode,
                                                             ScopePresets.GM_TwoChannelMeter));
            }
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_VoltsDCNode, ScopePresets.GM_VoltsDC));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_VoltsDCAvgNode,
                                                         ScopePresets.GM_VoltsDCAverage));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_VoltsACRmsNode,
                                                         ScopePresets.GM_VoltsACRms));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_FrequencyNode,
                                                         ScopePresets.GM_Frequency));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_PulseWidthNode,
                                                         ScopePresets.GM_PulseWidth));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_InjectionPulseWidthNode,
                                                         ScopePresets.GM_InjPulseWidth));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_DutyCycleNode,
                                                         ScopePresets.GM_DutyCycle));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_LowAmps20Node,
                                                         ScopePresets.GM_LowAmps20));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_LowAmps40Node,
                                                         ScopePresets.GM_LowAmps40));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_LowAmps60Node,
                                                         ScopePresets.GM_LowAmps60));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_McDwell60Node,
                                                         ScopePresets.GM_MCDwell60));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_McDwell90Node,
                                                         ScopePresets.GM_MCDwell90));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_100PsiVacuumNode,
                                                         ScopePresets.GM_Vacuum100));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_100PsiPressureNode,
                                                         ScopePresets.GM_Pressure100));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_500PsiPressureNode,
                                                         ScopePresets.GM_Pressure500));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_5000PsiPressureNode,
                                                         ScopePresets.GM_Pressure5000));
            // Ohms is offered only on M4 and M5, so LSPI gets every graphing entry except Ohms.
            // Its settings use the OffOffOffOn layout, which enables only the fourth trace.
            if (hardwareType == ScopeHardwareType.ScopeHardwareType_M4 ||
                hardwareType == ScopeHardwareType.ScopeHardwareType_M5)
            {
                graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_OhmsNode,
                                                             ScopePresets.GM_Ohmns));
            }

            // Eight digital meter entries. CreateInitialSettings maps each of them to a single
            // enabled trace.
            digitalMultimeterList.Clear();
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_VoltsDCNode, ScopePresets.DM_VoltsDC));
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_VoltsDCAvgNode,
                                                        ScopePresets.DM_VoltsDCAverage));
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_VoltsACRmsNode,
                                                        ScopePresets.DM_VoltsACRms));
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_OhmsNode, ScopePresets.DM_Ohms));
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_DiodeNode, ScopePresets.DM_Diode));
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_LowAmps20Node,
                                                        ScopePresets.DM_LowAmps20));
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_LowAmps40Node,
                                                        ScopePresets.DM_LowAmps40));
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_LowAmps60Node,
                                                        ScopePresets.DM_LowAmps60));
        }

        /// <summary>
        /// Builds the lists for OBDELIA_M2. There is no ignition category, and the lab scope and
        /// graphing meter lists start with two-channel and one-channel entries.
        /// </summary>
        private void PopulateScopeItemListsVerdict()
        {
            // Only four categories here. With no ignition entry at the root, ignitionScopeList is
            // never reached for this hardware, and this builder leaves it as it was rather than
            // clearing it.
            scopeMultimeterList.Clear();
            scopeMultimeterList.Add(new SelectionItem(Resources.PresetControl_LabScopeNode, ScopePresets.Labscope));
            scopeMultimeterList.Add(new SelectionItem(Resources.PresetControl_GraphingMultimeterNode,
                                                      ScopePresets.GraphingMeter));
            scopeMultimeterList.Add(new SelectionItem(Resources.PresetControl_DigitalMultimeterNode,
                                                      ScopePresets.DigitalMeter));
            scopeMultimeterList.Add(new SelectionItem(Resources.PresetControl_PresetsNode,
                                                      ScopePresets.CustomPresets));

            labScopeList.Clear();
            labScopeList.Add(new SelectionItem(Resources.PresetControl_2ChannelNode,
                                               ScopePresets.LS_TwoChannelScope));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_VoltsDCNode, ScopePresets.LS_VoltsDC));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_LowAmps20Node, ScopePresets.LS_LowAmps20));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_LowAmps40Node, ScopePresets.LS_LowAmps40));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_LowAmps60Node, ScopePresets.LS_LowAmps60));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_IgnitionProbeNode,
                                               ScopePresets.LS_IgnitionProbe));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_100PsiVacuumNode, ScopePresets.LS_Vacuum100));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_100PsiPressureNode,
                                               ScopePresets.LS_Pressure100));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_500PsiPressureNode,
                                               ScopePresets.LS_Pressure500));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_5000PsiPressureNode,
                                               ScopePresets.LS_Pressure5000));
            // The lab scope list here has thirteen entries: the ten shared kinds (with the
            // two-channel entry in first place) plus these three sensor entries.
            labScopeList.Add(new SelectionItem(Resources.PresetControl_MT5030VacuumNode,
                                               ScopePresets.LS_MT5030Vacuum));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_MT5030PressureNode,
                                               ScopePresets.LS_MT5030Pressure));
            labScopeList.Add(new SelectionItem(Resources.PresetControl_EEDM506DTemperatureNode,
                                               ScopePresets.LS_EEDM506DTemperature));

            // Compared with the four-channel list, this one omits DC average, AC RMS, injector
            // pulse width, both dwell entries and Ohms. It adds the same three sensor entries as
            // the lab scope list.
            graphingMultimeterList.Clear();
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_SingleGraphingMeterNode,
                                                         ScopePresets.GM_OneChannelMeter));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_VoltsDCNode, ScopePresets.GM_VoltsDC));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_FrequencyNode,
                                                         ScopePresets.GM_Frequency));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_PulseWidthNode,
                                                         ScopePresets.GM_PulseWidth));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_DutyCycleNode,
                                                         ScopePresets.GM_DutyCycle));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_LowAmps20Node,
                                                         ScopePresets.GM_LowAmps20));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_LowAmps40Node,
                                                         ScopePresets.GM_LowAmps40));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_LowAmps60Node,
                                                         ScopePresets.GM_LowAmps60));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_100PsiVacuumNode,
                                                         ScopePresets.GM_Vacuum100));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_100PsiPressureNode,
                                                         ScopePresets.GM_Pressure100));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_500PsiPressureNode,
                                                         ScopePresets.GM_Pressure500));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_5000PsiPressureNode,
                                                         ScopePresets.GM_Pressure5000));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_MT5030VacuumNode,
                                                         ScopePresets.GM_MT5030Vacuum));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_MT5030PressureNode,
                                                         ScopePresets.GM_MT5030Pressure));
            graphingMultimeterList.Add(new SelectionItem(Resources.PresetControl_EEDM506DTemperatureNode,
                                                         ScopePresets.GM_EEDM506DTemperature));

            // Compared with the four-channel digital list, DC average is swapped for capacitance.
            // There are still eight entries.
            digitalMultimeterList.Clear();
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_VoltsDCNode, ScopePresets.DM_VoltsDC));
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_VoltsACRmsNode,
                                                        ScopePresets.DM_VoltsACRms));
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_OhmsNode, ScopePresets.DM_Ohms));
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_DiodeNode, ScopePresets.DM_Diode));
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_CapacitanceNode,
                                                        ScopePresets.DM_Capacitance));
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_LowAmps20Node,
                                                        ScopePresets.DM_LowAmps20));
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_LowAmps40Node,
                                                        ScopePresets.DM_LowAmps40));
            digitalMultimeterList.Add(new SelectionItem(Resources.PresetControl_LowAmps60Node,
                                                        ScopePresets.DM_LowAmps60));
        }

        /// <summary>
        /// Builds the array passed to LoadSettings. Each case sets the scope type, probe,
        /// TraceScale, sweep and trace layout. The file name is then derived from those values and
        /// hardwareType. Slots are filled by SettingsFormat index, so the array length of 6 must
        /// match SettingsFormat_Max. Any value with no case, such as a category or a block marker
        /// like LS_Presets, throws.
        /// </summary>
        private object[] CreateInitialSettings(ScopePresets selectedPreset)
        {
            var settings = new object[6];
            // scale and offset are never reassigned, so every TraceScale below gets scale 1 and
            // offset 0.
            var scale = 1.0f;
            var offset = 0f;
            var scopeType = ScopeType.ScopeType_LabScope;

            TraceProbe.TraceProbeType probe;
            TraceScale traceScale;
            Sweep sweepValue;
            TraceEnabledSetup traceEnabledSetup;

            // True for LSPI, M4 and M5. The hardware-dependent layouts below then produce four
            // trace entries on these types and fewer on the others.
            var is4Channel = hardwareType == ScopeHardwareType.ScopeHardwareType_LSPI ||
                             hardwareType == ScopeHardwareType.ScopeHardwareType_M4 ||
                             hardwareType == ScopeHardwareType.ScopeHardwareType_M5;
            // Verus has 4 channels, Verdict has 2...so the enabled traces has a different number of settings to it
            var traceEnabledSetups = is4Channel ? TraceEnabledSetup.OnOffOffOff : TraceEnabledSetup.OnOff;
            // Example: GM_VoltsDC on M5 gives OnOffOffOff, four entries with only the first on. On
            // OBDELIA_M2 it gives On, a single entry.
            var meterTraceEnabledSetup = is4Channel ? TraceEnabledSetup.OnOffOffOff : TraceEnabledSetup.On;
            // Resistance on four-channel hardware enables only the fourth trace: OffOffOffOn
            // becomes false, false, false, true. Elsewhere it is one enabled trace.
            var resistanceSetup = is4Channel ? TraceEnabledSetup.OffOffOffOn : TraceEnabledSetup.On;
            // Digital meter presets use this one-trace layout on every hardware type.
            var singleTraceEnabledSetup = TraceEnabledSetup.On;
            // Every ignition preset uses this two-entry layout, first trace on and second off,
            // even on four-channel hardware.
            var ignitionTraceEnabledSetup = TraceEnabledSetup.OnOff;
            // Set to true only by the multi-channel presets: the four- and two-channel lab scope
            // and the four-, two- and one-channel graphing meter. Passed to DetermineFileName.
            var useGraphingMeter = false;

            switch (selectedPreset)
            {
                // Every lab scope preset uses sweep 0.01. The multi-channel ones enable all traces
                // explicitly instead of using the hardware-dependent layout.
                case ScopePresets.LS_FourChannelScope:
                    scopeType = ScopeType.ScopeType_LabScope;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS;
                    traceScale = new TraceScale(20.0, TraceScale.Units.V, scale, offset);
                    sweepValue = new Sweep(0.01);
                    traceEnabledSetup = TraceEnabledSetup.OnOnOnOn;
                    useGraphingMeter = true;
                    break;

                case ScopePresets.LS_TwoChannelScope:
                    scopeType = ScopeType.ScopeType_LabScope;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS;
                    traceScale = new TraceScale(20.0, TraceScale.Units.V, scale, offset);
                    sweepValue = new Sweep(0.01);
                    traceEnabledSetup = TraceEnabledSetup.OnOn;
                    useGraphingMeter = true;
                    break;

                // Single-probe lab scope presets use traceEnabledSetups: OnOffOffOff on
                // four-channel hardware, OnOff otherwise.
                case ScopePresets.LS_VoltsDC:
                    scopeType = ScopeType.ScopeType_LabScope;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS;
                    traceScale = new TraceScale(20.0, TraceScale.Units.V, scale, offset);
                    sweepValue = new Sweep(0.01);
                    traceEnabledSetup = traceEnabledSetups;
                    break;

                case ScopePresets.LS_LowAmps20:
                    scopeType = ScopeType.ScopeType_LabScope;
                    probe = TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20;
                    traceScale = new TraceScale(10.0, TraceScale.Units.A, scale, offset);
                    sweepValue = new Sweep(0.01);
                    traceEnabledSetup = traceEnabledSetups;
                    break;

                case ScopePresets.LS_LowAmps40:
                    scopeType = ScopeType.ScopeType_LabScope;
                    probe = TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40;
                    traceScale = new TraceScale(20.0, TraceScale.Units.A, scale, offset);
                    sweepValue = new Sweep(0.01);
                    traceEnabledSetup = traceEnabledSetups;
                    break;

                case ScopePresets.LS_LowAmps60:
                    scopeType = ScopeType.ScopeType_LabScope;
                    probe = TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60;
                    traceScale = new TraceScale(20.0, TraceScale.Units.A, scale, offset);
                    sweepValue = new Sweep(0.01);
                    traceEnabledSetup = traceEnabledSetups;
                    break;

                // Uses the same probe and the same 20000 kV scale value as the ignition presets,
                // but with the lab scope type, a 0.01 sweep and the hardware-dependent layout.
                case ScopePresets.LS_IgnitionProbe:
                    scopeType = ScopeType.ScopeType_LabScope;
                    probe = TraceProbe.TraceProbeType.PROBE_IGNITION;
                    traceScale = new TraceScale(20000.0, TraceScale.Units.kV, scale, offset);
                    sweepValue = new Sweep(0.01);
                    traceEnabledSetup = traceEnabledSetups;
                    break;

                case ScopePresets.LS_Vacuum100:
                    scopeType = ScopeType.ScopeType_LabScope;
                    probe = TraceProbe.TraceProbeType.PROBE_VACUUM_100;
                    traceScale = new TraceScale(20.0, TraceScale.Units.inHg, scale, offset);
                    sweepValue = new Sweep(0.01);
                    traceEnabledSetup = traceEnabledSetups;
                    break;

                case ScopePresets.LS_Pressure100:
                    scopeType = ScopeType.ScopeType_LabScope;
                    probe = TraceProbe.TraceProbeType.PROBE_PRESSURE_100;
                    traceScale = new TraceScale(50.0, TraceScale.Units.psi, scale, offset);
                    sweepValue = new Sweep(0.01);
                    traceEnabledSetup = traceEnabledSetups;
                    break;

                case ScopePresets.LS_Pressure500:
                    scopeType = ScopeType.ScopeType_LabScope;
                    probe = TraceProbe.TraceProbeType.PROBE_PRESSURE_500;
                    traceScale = new TraceScale(250.0, TraceScale.Units.psi, scale, offset);
                    sweepValue = new Sweep(0.01);
                    traceEnabledSetup = traceEnabledSetups;
                    break;

                case ScopePresets.LS_Pressure5000:
                    scopeType = ScopeType.ScopeType_LabScope;
                    probe = TraceProbe.TraceProbeType.PROBE_PRESSURE_5000;
                    traceScale = new TraceScale(2500.0, TraceScale.Units.psi, scale, offset);
                    sweepValue = new Sweep(0.01);
                    traceEnabledSetup = traceEnabledSetups;
                    break;

                case ScopePresets.LS_MT5030Vacuum:
                    scopeType = ScopeType.ScopeType_LabScope;
                    probe = TraceProbe.TraceProbeType.PROBE_MT5030_VACUUM;
                    traceScale = new TraceScale(20, TraceScale.Units.inHg, scale, offset);
                    sweepValue = new Sweep(0.01);
                    traceEnabledSetup = traceEnabledSetups;
                    break;

                case ScopePresets.LS_MT5030Pressure:
                    scopeType = ScopeType.ScopeType_LabScope;
                    probe = TraceProbe.TraceProbeType.PROBE_MT5030_PRESSURE;
                    traceScale = new TraceScale(50, TraceScale.Units.psi, scale, offset);
                    sweepValue = new Sweep(0.01);
                    traceEnabledSetup = traceEnabledSetups;
                    break;

                case ScopePresets.LS_EEDM506DTemperature:
                    scopeType = ScopeType.ScopeType_LabScope;
                    probe = TraceProbe.TraceProbeType.PROBE_EEDM506D_TEMPERATURE;
                    traceScale = new TraceScale(100, TraceScale.Units.degF, scale, offset);
                    sweepValue = new Sweep(0.01);
                    traceEnabledSetup = traceEnabledSetups;
                    break;

                // Every graphing meter preset uses sweep 10.0. Apart from the multi-channel
                // entries and Ohms, they use meterTraceEnabledSetup.
                case ScopePresets.GM_FourChannelMeter:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS;
                    traceScale = new TraceScale(20.0, TraceScale.Units.V, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = TraceEnabledSetup.OnOnOnOn;
                    useGraphingMeter = true;
                    break;

                case ScopePresets.GM_TwoChannelMeter:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS;
                    traceScale = new TraceScale(20.0, TraceScale.Units.V, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = TraceEnabledSetup.OnOn;
                    useGraphingMeter = true;
                    break;

                case ScopePresets.GM_OneChannelMeter:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS;
                    traceScale = new TraceScale(20.0, TraceScale.Units.V, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = TraceEnabledSetup.On;
                    useGraphingMeter = true;
                    break;

                case ScopePresets.GM_VoltsDC:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS;
                    traceScale = new TraceScale(20.0, TraceScale.Units.V, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_VoltsDCAverage:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE;
                    traceScale = new TraceScale(20, TraceScale.Units.V, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_VoltsACRms:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS;
                    traceScale = new TraceScale(20, TraceScale.Units.V, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_Frequency:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY;
                    traceScale = new TraceScale(1000.0, TraceScale.Units.Hz, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_PulseWidth:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH;
                    traceScale = new TraceScale(0.1, TraceScale.Units.ms, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_InjPulseWidth:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH;
                    traceScale = new TraceScale(0.025, TraceScale.Units.ms, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_DutyCycle:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE;
                    traceScale = new TraceScale(100.0, TraceScale.Units.Percent, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                // Uses kOhms with the value 4000, while DM_Ohms below uses Ohms with the same
                // value.
                case ScopePresets.GM_Ohmns:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_OHMS;
                    traceScale = new TraceScale(4000.0, TraceScale.Units.kOhms, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = resistanceSetup;
                    break;

                case ScopePresets.GM_LowAmps20:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20;
                    traceScale = new TraceScale(10.0, TraceScale.Units.A, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_LowAmps40:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40;
                    traceScale = new TraceScale(20.0, TraceScale.Units.A, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_LowAmps60:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60;
                    traceScale = new TraceScale(20.0, TraceScale.Units.A, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_MCDwell60:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60;
                    traceScale = new TraceScale(60, TraceScale.Units.Degree, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_MCDwell90:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90;
                    traceScale = new TraceScale(90, TraceScale.Units.Degree, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_Vacuum100:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_VACUUM_100;
                    traceScale = new TraceScale(20.0, TraceScale.Units.inHg, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_Pressure100:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_PRESSURE_100;
                    traceScale = new TraceScale(50.0, TraceScale.Units.psi, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_Pressure500:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_PRESSURE_500;
                    traceScale = new TraceScale(250.0, TraceScale.Units.psi, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_Pressure5000:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_PRESSURE_5000;
                    traceScale = new TraceScale(2500.0, TraceScale.Units.psi, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_MT5030Vacuum:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_MT5030_VACUUM;
                    traceScale = new TraceScale(20, TraceScale.Units.inHg, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_MT5030Pressure:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_MT5030_PRESSURE;
                    traceScale = new TraceScale(50, TraceScale.Units.psi, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                case ScopePresets.GM_EEDM506DTemperature:
                    scopeType = ScopeType.ScopeType_GraphingMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_EEDM506D_TEMPERATURE;
                    traceScale = new TraceScale(100, TraceScale.Units.degF, scale, offset);
                    sweepValue = new Sweep(10.0);
                    traceEnabledSetup = meterTraceEnabledSetup;
                    break;

                // Every digital meter preset uses sweep 1.0 and the single-trace layout.
                case ScopePresets.DM_VoltsDC:
                    scopeType = ScopeType.ScopeType_DigitalMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS;
                    traceScale = new TraceScale(20.0, TraceScale.Units.V, scale, offset);
                    sweepValue = new Sweep(1.0);
                    traceEnabledSetup = singleTraceEnabledSetup;
                    break;

                case ScopePresets.DM_VoltsDCAverage:
                    scopeType = ScopeType.ScopeType_DigitalMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE;
                    traceScale = new TraceScale(20.0, TraceScale.Units.V, scale, offset);
                    sweepValue = new Sweep(1.0);
                    traceEnabledSetup = singleTraceEnabledSetup;
                    break;

                case ScopePresets.DM_VoltsACRms:
                    scopeType = ScopeType.ScopeType_DigitalMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS;
                    traceScale = new TraceScale(20.0, TraceScale.Units.V, scale, offset);
                    sweepValue = new Sweep(1.0);
                    traceEnabledSetup = singleTraceEnabledSetup;
                    break;

                case ScopePresets.DM_Ohms:
                    scopeType = ScopeType.ScopeType_DigitalMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_OHMS;
                    traceScale = new TraceScale(4000, TraceScale.Units.Ohms, scale, offset);
                    sweepValue = new Sweep(1.0);
                    traceEnabledSetup = singleTraceEnabledSetup;
                    break;

                case ScopePresets.DM_Diode:
                    scopeType = ScopeType.ScopeType_DigitalMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_DIODE;
                    traceScale = new TraceScale(2, TraceScale.Units.V, scale, offset);
                    sweepValue = new Sweep(1.0);
                    traceEnabledSetup = singleTraceEnabledSetup;
                    break;

                case ScopePresets.DM_Capacitance:
                    scopeType = ScopeType.ScopeType_DigitalMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_CAPACITANCE;
                    traceScale = new TraceScale(0.004, TraceScale.Units.mF, scale, offset);
                    sweepValue = new Sweep(1.0);
                    traceEnabledSetup = singleTraceEnabledSetup;
                    break;

                case ScopePresets.DM_LowAmps20:
                    scopeType = ScopeType.ScopeType_DigitalMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20;
                    traceScale = new TraceScale(10, TraceScale.Units.A, scale, offset);
                    sweepValue = new Sweep(1.0);
                    traceEnabledSetup = singleTraceEnabledSetup;
                    break;

                case ScopePresets.DM_LowAmps40:
                    scopeType = ScopeType.ScopeType_DigitalMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40;
                    traceScale = new TraceScale(20, TraceScale.Units.A, scale, offset);
                    sweepValue = new Sweep(1.0);
                    traceEnabledSetup = singleTraceEnabledSetup;
                    break;

                case ScopePresets.DM_LowAmps60:
                    scopeType = ScopeType.ScopeType_DigitalMeter;
                    probe = TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60;
                    traceScale = new TraceScale(20, TraceScale.Units.A, scale, offset);
                    sweepValue = new Sweep(1.0);
                    traceEnabledSetup = singleTraceEnabledSetup;
                    break;

                // Ignition presets use named sweep types from Sweep.SweepType. IG_Time alone
                // passes a numeric sweep, 0.02.
                case ScopePresets.IG_Parade:
                    scopeType = ScopeType.ScopeType_IgnitionScope;
                    probe = TraceProbe.TraceProbeType.PROBE_IGNITION;
                    traceScale = new TraceScale(20000.0, TraceScale.Units.kV, scale, offset);
                    sweepValue = new Sweep(Sweep.SweepType.Ignition_Parade_5ms);
                    traceEnabledSetup = ignitionTraceEnabledSetup;
                    break;

                case ScopePresets.IG_Raster:
                    scopeType = ScopeType.ScopeType_IgnitionScope;
                    probe = TraceProbe.TraceProbeType.PROBE_IGNITION;
                    traceScale = new TraceScale(20000.0, TraceScale.Units.kV, scale, offset);
                    sweepValue = new Sweep(Sweep.SweepType.Ignition_Raster_5ms);
                    traceEnabledSetup = ignitionTraceEnabledSetup;
                    break;

                case ScopePresets.IG_Superimposed:
                    scopeType = ScopeType.ScopeType_IgnitionScope;
                    probe = TraceProbe.TraceProbeType.PROBE_IGNITION;
                    traceScale = new TraceScale(20000.0, TraceScale.Units.kV, scale, offset);
                    sweepValue = new Sweep(Sweep.SweepType.Ignition_Superimposed_5ms);
                    traceEnabledSetup = ignitionTraceEnabledSetup;
                    break;

                case ScopePresets.IG_Cylinder:
                    scopeType = ScopeType.ScopeType_IgnitionScope;
                    probe = TraceProbe.TraceProbeType.PROBE_IGNITION;
                    traceScale = new TraceScale(20000.0, TraceScale.Units.kV, scale, offset);
                    sweepValue = new Sweep(Sweep.SweepType.Ignition_Cylinder_5ms);
                    traceEnabledSetup = ignitionTraceEnabledSetup;
                    break;

                case ScopePresets.IG_Time:
                    scopeType = ScopeType.ScopeType_IgnitionScope;
                    probe = TraceProbe.TraceProbeType.PROBE_IGNITION;
                    traceScale = new TraceScale(20000.0, TraceScale.Units.kV, scale, offset);
                    sweepValue = new Sweep(0.02);
                    traceEnabledSetup = ignitionTraceEnabledSetup;
                    break;

                // Reached by the category values, the block markers and any value cast in from
                // outside the enum's members.
                default:
                    throw new Exception("Invalid Preset");
            }
            // Example: LS_FourChannelScope on M4 passes useGraphingMeter true, the LabScope type,
            // the test-lead volts probe and a 0.01 sweep. The returned name goes into slot
            // FileName (index 0).
            var scopeFileName = ScopeFileName.DetermineFileName(useGraphingMeter, hardwareType, scopeType, probe,
                                                                sweepValue);
            settings[(int) SettingsFormat.ScopeType] = scopeType;
            settings[(int) SettingsFormat.Probe] = probe;
            settings[(int) SettingsFormat.Scale] = traceScale;
            settings[(int) SettingsFormat.SweepValue] = sweepValue;
            // Expanded into an array of TraceEnabled whose length follows the chosen layout: 4, 2
            // or 1 entries.
            settings[(int) SettingsFormat.TracesEnabled] = CreateTraceEnabledList(traceEnabledSetup);
            settings[(int) SettingsFormat.FileName] = scopeFileName;
            return settings;
        }

        /// <summary>
        /// Opens a saved file by name from the configured save directory. On success, it passes
        /// null to LoadSettings, starts the viewer and raises the change event with the file name.
        /// On failure, it shows an error box with no owner, and goneToScopeControl and the list on
        /// screen stay as they were.
        /// </summary>
        private void LoadCustomPresetSettings(string fileName)
        {
            var saveDirectory = ScopeConfiguration.Instance.GetSaveDirectory();
            var readTDMS = false;
            // The path is the directory, a backslash and the file name. false is passed as the
            // second OpenFiles argument.
            var success = scopeBusinessFileCommands.OpenFiles(saveDirectory + "\\" + fileName, readTDMS);
            if (success)
            {
                object[] initialSettings = null;
                scopeBusinessViewer.LoadSettings(initialSettings);
                scopeBusinessViewer.Start();

                // From here the flow matches a leaf preset: the flag is set before listeners are
                // told.
                goneToScopeControl = true;
                if (OnChangeToScopeEvent != null)
                {
                    OnChangeToScopeEvent(goneToScopeControl, fileName);
                }
            }
            else
            {
                var messageBox = new ScopeMessageBox();
                messageBox.Show(null,
                                Resources.OpenFileErrorMessage,
                                Resources.ErrorMessageTitle,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Rebuilds customPresetList from the save directory. Files with the hardware's extension
        /// come first (.v2c for OBDELIA_M2, .vsc for LSPI, M4 and M5), then files ending in .lsc,
        /// .isc or .mmc in any letter case. Empty files are skipped in both passes. Values count up
        /// from 500 across both passes. If the directory does not exist, the list stays empty.
        /// </summary>
        private void PopulateCustomPresets()
        {
            var presetCount = 0;
            FileInfo[] fileNames = null;
            customPresetList.Clear();

            var presetDirectory = ScopeConfiguration.Instance.GetSaveDirectory();
            var customPresetsDirectoryInfo = new DirectoryInfo(presetDirectory);
            if (customPresetsDirectoryInfo.Exists)
            {
                switch (hardwareType)
                {
                    case ScopeHardwareType.ScopeHardwareType_OBDELIA_M2:
                        fileNames = customPresetsDirectoryInfo.GetFiles("*.v2c");
                        break;

                    case ScopeHardwareType.ScopeHardwareType_LSPI:
                    case ScopeHardwareType.ScopeHardwareType_M4:
                    case ScopeHardwareType.ScopeHardwareType_M5:
                        fileNames = customPresetsDirectoryInfo.GetFiles("*.vsc");
                        break;
                }
                foreach (var fileInfo in fileNames)
                {
                    if (fileInfo.Length > 0) // Valid file if it contains any characters
                    {
                        // The full file name, extension included, is both the displayed text and
                        // the name later passed to LoadCustomPresetSettings. The value only has to
                        // stay clear of the category values 0 to 4.
                        customPresetList.Add(new SelectionItem(fileInfo.Name.Substring(0, (fileInfo.Name.Length)),
                                                               (500 + presetCount)));
                        // Example on M4: a.vsc (120 bytes), b.vsc (0 bytes) and c.LSC (40 bytes)
                        // give a.vsc = 500 and c.LSC = 501. b.vsc is left out, and the count
                        // carries on into the second pass.
                        presetCount += 1;
                    }
                }
                // Add any attachment files (MMC, LSC, ISC)
                {
                    var filteredFileInfo = new List<FileInfo>();
                    filteredFileInfo.AddRange(customPresetsDirectoryInfo.GetFiles());
                    // ToLower makes the match case-insensitive, so .LSC and .Isc count too. Files
                    // from the first pass do not match here because their extensions differ.
                    filteredFileInfo = filteredFileInfo.FindAll(delegate(FileInfo f)
                                                                    {
                                                                        return f.Extension.ToLower() == ".lsc"
                                                                               || f.Extension.ToLower() == ".isc"
                                                                               || f.Extension.ToLower() == ".mmc";
                                                                    });
                    foreach (var fileInfo in filteredFileInfo)
                    {
                        if (fileInfo.Length > 0) // Valid file if it contains any characters
                        {
                            customPresetList.Add(new SelectionItem(fileInfo.Name.Substring(0, (fileInfo.Name.Length)),
                                                                   (500 + presetCount)));
                            presetCount += 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a layout name into per-trace enable flags in channel order. The four-part names
        /// give four entries, OnOn and OnOff give two, and On gives one. Any other value throws.
        /// Each call builds a new array of new TraceEnabled objects.
        /// </summary>
        private TraceEnabled[] CreateTraceEnabledList(TraceEnabledSetup setup)
        {
            TraceEnabled[] traceEnabled = null;
            switch (setup)
            {
                case TraceEnabledSetup.OnOnOnOn:
                    traceEnabled = new[]
                                       {
                                           new TraceEnabled(true), new TraceEnabled(true), new TraceEnabled(true),
                                           new TraceEnabled(true)
                                       };
                    break;
                case TraceEnabledSetup.OnOnOffOff:
                    traceEnabled = new[]
                                       {
                                           new TraceEnabled(true), new TraceEnabled(true), new TraceEnabled(false),
                                           new TraceEnabled(false)
                                       };
                    break;
                case TraceEnabledSetup.OnOffOffOff:
                    traceEnabled = new[]
                                       {
                                           new TraceEnabled(true), new TraceEnabled(false), new TraceEnabled(false),
                                           new TraceEnabled(false)
                                       };
                    break;
                case TraceEnabledSetup.OffOffOffOn:
                    traceEnabled = new[]
                                       {
                                           new TraceEnabled(false), new TraceEnabled(false), new TraceEnabled(false),
                                           new TraceEnabled(true)
                                       };
                    break;
                case TraceEnabledSetup.OnOn:
                    traceEnabled = new[] {new TraceEnabled(true), new TraceEnabled(true)};
                    break;
                case TraceEnabledSetup.OnOff:
                    traceEnabled = new[] {new TraceEnabled(true), new TraceEnabled(false)};
                    break;
                case TraceEnabledSetup.On:
                    traceEnabled = new[] {new TraceEnabled(true)};
                    break;
                default:
                    throw new Exception("Invalid TraceEnabledSetup");
            }
            return traceEnabled;
        }

        /// <summary>
        /// Reads the form background and foreground colors from the IAtlasResource service and
        /// applies them to both the control and displayPanel. If the service is missing, the colors
        /// from InitializeComponent stay.
        /// </summary>
        private void SetAtlasResource()
        {
            // set the atlas-standard background color
            var atlasResource =
                ServiceBroker.GetService(typeof (IAtlasResource)) as IAtlasResource;
            if (atlasResource != null)
            {
                BackColor = atlasResource.FormBackgroundColor;
                ForeColor = atlasResource.FormForegroundColor;
                displayPanel.BackColor = atlasResource.FormBackgroundColor;
                displayPanel.ForeColor = atlasResource.FormForegroundColor;
            }
        }

        /// <summary>
        /// Releases the designer container only on explicit disposal, then the message font and
        /// brush. Setting those fields to null makes a second call skip them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            if (fontIsHardwareAvailable != null)
            {
                fontIsHardwareAvailable.Dispose();
                fontIsHardwareAvailable = null;
            }
            if (brushIsHardwareAvailable != null)
            {
                brushIsHardwareAvailable.Dispose();
                brushIsHardwareAvailable = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the panel that fills the control and hosts the single-item list. It starts with a
        /// white background and the same 965 by 612 size as the control. Layout is suspended while
        /// the properties are set and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            displayPanel = new Panel();
            SuspendLayout();
            displayPanel.AutoSize = true;
            displayPanel.BackColor = Color.White;
            displayPanel.Dock = DockStyle.Fill;
            displayPanel.Location = new Point(0, 0);
            displayPanel.Name = "m_displayPanel";
            displayPanel.Size = new Size(965, 612);
            displayPanel.TabIndex = 0;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(displayPanel);
            Name = "PresetControl";
            Size = new Size(965, 612);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Values shared by list items and CreateInitialSettings. Categories take 0 to 4. Each
        /// following block starts with a marker (5, 20, 44, 54) and its members count up from it
        /// with no gap, so the last member of one block sits just below the next marker. A member
        /// appended to a block would take the next marker's value. Custom file entries rely on
        /// values from 500 up matching no category.
        /// </summary>
        public enum ScopePresets
        {
            Labscope = 0,
            GraphingMeter,
            IgnitionScope,
            DigitalMeter,
            CustomPresets,

            LS_Presets = 5,
            LS_FourChannelScope,
            LS_TwoChannelScope,
            LS_VoltsDC,
            LS_LowAmps20,
            LS_LowAmps40,
            LS_LowAmps60,
            LS_IgnitionProbe,
            LS_Vacuum100,
            LS_Pressure100,
            LS_Pressure500,
            LS_Pressure5000,
            LS_MT5030Pressure,
            LS_MT5030Vacuum,
            LS_EEDM506DTemperature,

            GM_Presets = 20,
            GM_FourChannelMeter,
            GM_TwoChannelMeter,
            GM_OneChannelMeter,
            GM_VoltsDC,
            GM_VoltsDCAverage,
            GM_VoltsACRms,
            GM_Frequency,
            GM_PulseWidth,
            GM_InjPulseWidth,
            GM_DutyCycle,
            GM_Ohmns,
            GM_LowAmps20,
            GM_LowAmps40,
            GM_LowAmps60,
            GM_MCDwell60,
            GM_MCDwell90,
            GM_Vacuum100,
            GM_Pressure100,
            GM_Pressure500,
            GM_Pressure5000,
            GM_MT5030Pressure,
            GM_MT5030Vacuum,
            GM_EEDM506DTemperature,

            DM_Presets = 44,
            DM_VoltsDC,
            DM_VoltsDCAverage,
            DM_VoltsACRms,
            DM_Ohms,
            DM_Diode,
            DM_LowAmps20,
            DM_LowAmps40,
            DM_LowAmps60,
            DM_Capacitance,

            IG_Presets = 54,
            IG_Parade,
            IG_Raster,
            IG_Superimposed,
            IG_Cylinder,
            IG_Time
        }

        /// <summary>
        /// Pages of the menu, stored in pageShown. Root is the category list and the others match
        /// the sub-page lists. ShowPresetSelectedPage and the Back handler decide what to show from
        /// these values.
        /// </summary>
        private enum PageType
        {
            Root = 10,
            LabScope = 100,
            IgnitionScope = 200,
            GraphingMultimeter = 300,
            DigitalMultimeter = 400,
            CustomPresets = 500,
            Back = 9999
        }

        /// <summary>
        /// Category numbers 1 to 5, in the same order as the PageType sub pages.
        /// </summary>
        private enum ScopeMultimeterType
        {
            LabScope = 1,
            IgnitionScope,
            GraphingMultimeter,
            DigitalMultimeter,
            CustomPresets
        }

        /// <summary>
        /// Each name gives the enabled state of every trace in channel order.
        /// CreateTraceEnabledList turns it into an array of that length.
        /// </summary>
        private enum TraceEnabledSetup
        {
            OnOnOnOn,
            OnOnOffOff,
            OnOffOffOff,
            OffOffOffOn,
            OnOn,
            OnOff,
            On
        }

        /// <summary>
        /// Slot indexes into the array built by CreateInitialSettings. SettingsFormat_Max is 6, the
        /// array length.
        /// </summary>
        private enum SettingsFormat
        {
            FileName = 0,
            ScopeType = 1,
            Probe = 2,
            Scale = 3,
            SweepValue = 4,
            TracesEnabled = 5,
            SettingsFormat_Max
        }

        /// <summary>
        /// A four-slot layout with no file-name slot, in a different order from SettingsFormat.
        /// </summary>
        private enum IS_SettingsFormat
        {
            ScopeType = 0,
            Probe = 1,
            Scale = 2,
            SweepType = 3
        }
    }
}
