/*
 * Shows a small preferences menu for the scope inside the designer's display panel and routes each
 * pick to a page of items or to another settings form. The menu's single-item command control
 * comes from the service broker's factory, or is a MockSingleItemCommand when no factory is
 * registered. Assigning ScopeSettings derives the trigger and digital-meter flags, builds four
 * item lists and shows the root list. Each item's integer value is a PageType base plus an item
 * offset, and ControlSelectionMade decodes it by range. Closing through a menu choice saves the
 * form's centre as a screen percentage, which OnFormLayout reads back to place the form next time,
 * and the form can also be dragged by the mouse.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Presentation;
using DortaTro.Interfaces.CommonControls;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Interfaces;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Presentation.Properties;

namespace Dortatro.Scope.Presentation
{
    public partial class PreferenceForm : Form
    {
        #region enum
        /// <summary>
        /// Base values for item codes; each page's items add a small offset to their page's base,
        /// so a code's range tells which page it belongs to, while Close (0) and Back (9999) stand
        /// alone.
        /// </summary>
        private enum PageType
        {
            Close = 0,
            Root = 10,
            Traces = 100,
            Sweep = 200,
            Trigger = 300,
            View = 400,
            Setup = 500,
            Back = 9999
        }
        /// <summary>
        /// Offsets added to PageType.Root, giving root codes 10 to 14, e.g. View is 10 + 3 = 13.
        /// </summary>
        private enum RootItemType
        {
            Traces = 0,
            Sweep = 1,
            Trigger = 2,
            View = 3,
            Setup = 4
        }
        /// <summary>
        /// Offsets added to PageType.Traces (codes 100 to 103); the offset is passed on as the
        /// zero-based trace index.
        /// </summary>
        private enum TracesItemType
        {
            Trace1 = 0,
            Trace2 = 1,
            Trace3 = 2,
            Trace4 = 3
        }
        /// <summary>
        /// Offsets added to PageType.View (codes 400 to 402), passed on as the view tab index.
        /// </summary>
        private enum ViewItemType
        {
            Display = 0,
            Layout = 1,
            Units = 2
        }
        /// <summary>
        /// Offsets added to PageType.Setup (codes 500 to 502), passed on as the setup tab index.
        /// </summary>
        private enum SetupItemType
        {
            Units = 0,
            Snapshot = 1,
            Ignition = 2
        }
        #endregion

        #region private members
        /// <summary>
        /// Minimum pointer travel in pixels, on either axis, before a press turns into a drag.
        /// </summary>
        private const int AllowedPointOffset = 3;
        private bool disposed = false;
        private ScopeSettings scopeSettings;
        private ICommonControlFactory commonControlFactory;
        private ISingleItemCommand2 singleItemCommand;
        private bool isDigitalMeter;
        /// <summary>
        /// True between a mouse press and its release on the form; OnFormMouseMove only moves the
        /// form while this is set.
        /// </summary>
        private bool dragging;
        /// <summary>
        /// Press point in client coordinates, kept so the form moves with the pointer without
        /// jumping.
        /// </summary>
        private Point pointClicked;
        /// <summary>
        /// Hardware type from the constructor; decides whether the Setup list gets the Ignition
        /// item.
        /// </summary>
        private ScopeHardwareType hardwareType;
        /// <summary>
        /// Root menu list; the other three lists are the submenus swapped into the control by
        /// ControlSelectionMade.
        /// </summary>
        private System.Collections.Generic.List<SelectionItem> preferenceList = new System.Collections.Generic.List<SelectionItem>();
        private System.Collections.Generic.List<SelectionItem> tracesList = new System.Collections.Generic.List<SelectionItem>();
        private System.Collections.Generic.List<SelectionItem> viewList = new System.Collections.Generic.List<SelectionItem>();
        private System.Collections.Generic.List<SelectionItem> setupList = new System.Collections.Generic.List<SelectionItem>();
        /// <summary>
        /// True only for ignition scopes or the enum's default ScopeType; hides the Trigger root
        /// item otherwise.
        /// </summary>
        private bool triggerButtonActive = true;
        #endregion

        //======================================================================
        #region Construction
        /// <summary>
        /// Constructor for class.
        /// </summary>
        public PreferenceForm(ScopeHardwareType hardwareType)
        {
            this.hardwareType = hardwareType;
            Font = CommonFont.GetDefaultFont();
            Cursor = Cursors.WaitCursor;

            SettingsCommands = null;
            ScopePresentationCommands = null;

            // Must run before the command control is created below, because that control is built
            // on displayPanel.
            InitializeComponent();

            SetLocalizedText();
            this.Icon = Dortatro.Scope.Presentation.Properties.Resources.TitleBar_SetupIcon;
            this.Load += new System.EventHandler(this.OnFormLoad);
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.OnFormLayout);
            this.MouseDown += new MouseEventHandler(this.OnFormMouseDown);
            this.MouseUp += new MouseEventHandler(this.OnFormMouseUp);
            this.MouseMove += new MouseEventHandler(this.OnFormMouseMove);
            // With no factory registered, the mock command stands in so the form still has a
            // control to raise SelectionMade.
            this.commonControlFactory = Dortatro.Scope.Common.Library.ServiceBroker.GetService(typeof(ICommonControlFactory)) as ICommonControlFactory;
            if (this.commonControlFactory != null)
            {
                this.singleItemCommand = this.commonControlFactory.CreateSingleItemCommand(this.displayPanel);
                if (this.singleItemCommand != null)
                {
                    this.singleItemCommand.SelectionMade += new EventHandler<SelectionMadeEventArgs>(this.ControlSelectionMade);
                }
            }
            else
            {
                this.singleItemCommand = new MockSingleItemCommand(this.displayPanel);
                if (this.singleItemCommand != null)
                {
                    this.singleItemCommand.SelectionMade += new EventHandler<SelectionMadeEventArgs>(this.ControlSelectionMade);
                }
            }
        }
        #endregion
        #region Public property members.
        public bool Disposed
        {
            get { return this.disposed; }
        }
        /// <summary>
        /// Not used inside this form; assigned by the caller.
        /// </summary>
        public IScopeBusinessSettingsCommands SettingsCommands { get; set; }
        /// <summary>
        /// Must be assigned before the user picks Sweep, Trigger, a trace, a view tab or a setup
        /// tab, since ControlSelectionMade calls it without a null check.
        /// </summary>
        public IScopePresentationCommands ScopePresentationCommands { get; set; }
        /// <summary>
        /// Setting this is what fills and shows the menu; the flags must be set before
        /// PopulatePreferenceList, which reads them to decide which items exist.
        /// </summary>
        public ScopeSettings ScopeSettings
        {
            set
            {
                this.Cursor = Cursors.WaitCursor;
                scopeSettings = value;
                if (scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope || scopeSettings.ScopeType == default(ScopeType))
                { triggerButtonActive = true; }
                else
                { triggerButtonActive = false; }

                if (scopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter)
                { isDigitalMeter = true; }
                else
                { isDigitalMeter = false; }

                PopulatePreferenceList();
                this.singleItemCommand.SetItems(preferenceList);
                this.Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// Read on Load by SetFormColors, so it takes effect only if assigned before the form is
        /// shown.
        /// </summary>
        public ColorSettings ColorSettings { get; set; }
        #endregion

        //======================================================================
        #region private event handlers
        private void OnFormLoad(object sender, EventArgs e)
        {
            Font = CommonFont.GetDefaultFont();
            this.StartPosition = FormStartPosition.CenterScreen;
            // Colours are applied here and not in the constructor because ColorSettings is
            // normally set after construction.
            SetFormColors();
            Cursor = Cursors.Default;

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                this.Load -= new System.EventHandler(this.OnFormLoad);
                this.Layout -= new System.Windows.Forms.LayoutEventHandler(this.OnFormLayout);
                this.MouseDown -= new MouseEventHandler(this.OnFormMouseDown);
                this.MouseUp -= new MouseEventHandler(this.OnFormMouseUp);
                this.MouseMove -= new MouseEventHandler(this.OnFormMouseMove);
            }
            base.Dispose(disposing);
            // Set after the base dispose so Disposed reports true even when no components
            // container was created.
            this.disposed = true;

        }
        /// <summary>
        /// Places the form on each layout pass: screen centre by default, or the centre saved by
        /// ClosePreferenceFrom when both stored percentages are non-negative.
        /// </summary>
        private void OnFormLayout(object sender, System.Windows.Forms.LayoutEventArgs e)
        {
            int x;
            int y;
            double dXLocationPercent;
            double dYLocationPercent;

            //  lets do our initial location
            Rectangle r = Screen.GetBounds(this);
            x = (r.Width / 2) - (this.Width / 2);
            r = Screen.GetBounds(this);
            y = (r.Height / 2) - (this.Height / 2);

            Scope.Common.Library.ScopeConfiguration.Instance.GetFormCenterLocationPercent("PreferenceForm",
                                                                                                           out dXLocationPercent,
                                                                                                           out dYLocationPercent);
            if (dXLocationPercent >= 0 && dYLocationPercent >= 0)
            {
                // Converts a stored centre percent back to a top-left corner, e.g. 28.3854 percent
                // of a 1920-pixel width is 545, minus half of a 290-pixel width gives x = 400.
                x = (int)(((dXLocationPercent * Screen.GetBounds(this).Width) / 100.0) - (this.Width / 2));
                y = (int)(((dYLocationPercent * Screen.GetBounds(this).Height) / 100.0) - (this.Height / 2));
            }

            this.SetBounds(x, y, this.Width, this.Height, BoundsSpecified.Location);

        }
        private void OnFormMouseDown(object sender, MouseEventArgs e)
        {
            // pointClicked is in client coordinates of the form.
            this.Cursor = Cursors.NoMove2D;
            this.dragging = true;
            this.pointClicked = new Point(e.X, e.Y);
        }
        private void OnFormMouseUp(object sender, MouseEventArgs e)
        {
            this.dragging = false;
            this.Cursor = Cursors.Default;
        }
        /// <summary>
        /// Keeps the pressed point under the pointer: the pointer's screen position minus the press
        /// offset becomes the new top-left, e.g. a press at (20, 10) with the pointer at screen
        /// (520, 310) puts the form at (500, 300).
        /// </summary>
        private void OnFormMouseMove(object sender, MouseEventArgs e)
        {
            // Either axis must move at least AllowedPointOffset (3) pixels from the press point
            // before the form moves.
            if (((Math.Abs(e.X - this.pointClicked.X) >= AllowedPointOffset) ||
                (Math.Abs(e.Y - this.pointClicked.Y) >= AllowedPointOffset)) &&
                this.dragging)
            {
                Point point = this.PointToScreen(new Point(e.X, e.Y));
                point.Offset(-this.pointClicked.X, -this.pointClicked.Y);
                this.Location = point;
            }
        }
        #endregion
        #region private methods.

        private void SetLocalizedText()
        {
            Text = Dortatro.Scope.Presentation.Properties.Resources.FormTitle_ScopeMultimeterPreferences;
        }


        /// <summary>
        /// Fills the root, traces, view and setup lists from scopeSettings and the two flags; each
        /// list after the root starts with a Back item whose code 9999 returns to the root.
        /// </summary>
        private void PopulatePreferenceList()
        {
            preferenceList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.BackButton, (int)PageType.Close));
            preferenceList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.SettingsToolStrip_TracesButton, (int)PageType.Root + (int)RootItemType.Traces));
            // Digital meters get neither Sweep nor Setup in the root list.
            if (!isDigitalMeter) { preferenceList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.SettingsToolStrip_SweepButton, (int)PageType.Root + (int)RootItemType.Sweep)); }
            if (triggerButtonActive == true) { preferenceList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.SettingsToolStrip_TriggerButton, (int)PageType.Root + (int)RootItemType.Trigger)); }
            preferenceList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.ViewToolStrip_ViewButton, (int)PageType.Root + (int)RootItemType.View));
            if (!isDigitalMeter) { preferenceList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.CommandToolStrip_SetupButtonText, (int)PageType.Root + (int)RootItemType.Setup)); }

            tracesList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.BackButton, (int)PageType.Back));
            // Each trace in the settings adds one item, coded 100 plus its zero-based index; ids
            // outside 1 to 4 add nothing.
            foreach (Scope.Common.Library.Trace tmpTrace in scopeSettings.Traces)
            {
                switch (tmpTrace.Id.Value)
                {
                    case 1:
                        if (scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI || 
                            scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4 ||
                            scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
                        {
                            // For an LSPI, M4 or M5 digital meter with one trace on an ohms or
                            // diode probe, trace 1 is labelled with 4 yet still coded as Trace1
                            // (100); the break leaves the switch so the normal label is not added
                            // as well.
                            if (scopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter &&
                                scopeSettings.Traces.Count == 1)
                            {
                                if (scopeSettings.Traces[new TraceId(1)].Probe.Type == TraceProbe.TraceProbeType.PROBE_OHMS ||
                                    scopeSettings.Traces[new TraceId(1)].Probe.Type == TraceProbe.TraceProbeType.PROBE_DIODE)
                                {
                                    // The tab text's "{0}" placeholder is replaced with the trace
                                    // number shown to the user.
                                    tracesList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.TraceForm_TabText.Replace("{0}", "4"), (int)PageType.Traces + (int)TracesItemType.Trace1));
                                    break;
                                }
                            }
                        }

                        tracesList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.TraceForm_TabText.Replace("{0}", "1"), (int)PageType.Traces + (int)TracesItemType.Trace1));
                        break;
                    case 2:
                        tracesList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.TraceForm_TabText.Replace("{0}", "2"), (int)PageType.Traces + (int)TracesItemType.Trace2));
                        break;
                    case 3:
                        tracesList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.TraceForm_TabText.Replace("{0}", "3"), (int)PageType.Traces + (int)TracesItemType.Trace3));
                        break;
                    case 4:
                        tracesList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.TraceForm_TabText.Replace("{0}", "4"), (int)PageType.Traces + (int)TracesItemType.Trace4));
                        break;
                }
            }

            viewList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.BackButton, (int)PageType.Back));
            viewList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.ViewForm_DisplayTabText, (int)PageType.View + (int)ViewItemType.Display));
            // On a digital meter the view list keeps only Back and Display, and the setup list
            // stays empty.
            if (!isDigitalMeter)
            {
                viewList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.ViewForm_LayoutTabText, (int)PageType.View + (int)ViewItemType.Layout));
                viewList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.ViewForm_UnitsTabText, (int)PageType.View + (int)ViewItemType.Units));

                setupList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.BackButton, (int)PageType.Back));
                setupList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.SetupForm_UnitsTabText, (int)PageType.Setup + (int)SetupItemType.Units));
                setupList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.SetupForm_SnapshotTabText, (int)PageType.Setup + (int)SetupItemType.Snapshot));
                // Uses the constructor's hardwareType, not scopeSettings.ScopeHardwareType, which
                // the traces list checks.
                if (this.hardwareType == ScopeHardwareType.ScopeHardwareType_LSPI || this.hardwareType == ScopeHardwareType.ScopeHardwareType_M4 || this.hardwareType == ScopeHardwareType.ScopeHardwareType_M5)
                {   setupList.Add(new SelectionItem(Dortatro.Scope.Presentation.Properties.Resources.SetupForm_IgnitionTabText, (int)PageType.Setup + (int)SetupItemType.Ignition)); }
            }
        }



        /// <summary>
        /// Decodes the chosen item's code by range: 0 closes, 10 to 99 is a root item, 100 to 199 a
        /// trace, 400 to 499 a view tab, 500 to 9998 a setup tab, and 9999 or more goes back to the
        /// root. Codes 200 to 399 match no branch and do nothing.
        /// </summary>
        private void ControlSelectionMade(object sender, SelectionMadeEventArgs e)
        {
            bool tabSelected = false;
            int curSelType = (int)e.SelectionItem.Value;
            if (curSelType == (int)PageType.Close)
            { ClosePreferenceFrom(); return; }

            // Root items either swap the displayed list for a submenu or open a form directly.
            if (curSelType >= (int)PageType.Root && curSelType < (int)PageType.Traces)
            {

                switch (curSelType)
                {
                    case (int)PageType.Root + (int)RootItemType.Traces:
                        singleItemCommand.SetItems(tracesList);
                        break;
                    case (int)PageType.Root + (int)RootItemType.Sweep:
                        // Opening another form closes this one only when the call returns true;
                        // otherwise the menu stays as it is.
                        tabSelected = ScopePresentationCommands.ShowSweepForm(true);
                        if (tabSelected)
                        {   ClosePreferenceFrom(); return; }
                        break;
                    case (int)PageType.Root + (int)RootItemType.Trigger:
                        // Repeats the check done when building the list, so a trigger pick is
                        // ignored when the trigger item should not exist.
                        if (triggerButtonActive == false)
                        {   break; }
                        tabSelected = ScopePresentationCommands.ShowTriggerForm(true);
                        if (tabSelected)
                        {   ClosePreferenceFrom(); return; }
                        break;
                    case (int)PageType.Root + (int)RootItemType.View:
                        singleItemCommand.SetItems(viewList);
                        break;
                    case (int)PageType.Root + (int)RootItemType.Setup:
                        // Same guard for Setup, which digital meters never list.
                        if (isDigitalMeter)
                        {   break; }
                        else { singleItemCommand.SetItems(setupList); break; }
                }
            }
            else
            {
                if (curSelType >= (int)PageType.Traces && curSelType < (int)PageType.Sweep)
                {
                    // The offset becomes the zero-based trace index, e.g. code 102 opens trace
                    // index 2, the third trace.
                    tabSelected = ScopePresentationCommands.ShowTracesForm(curSelType - (int)PageType.Traces, true);
                    if (tabSelected)
                    {   ClosePreferenceFrom(); return; }
                }
                else
                {
                    if (curSelType >= (int)PageType.View && curSelType < (int)PageType.Setup)
                    {
                        tabSelected = ScopePresentationCommands.ShowViewForm(curSelType - (int)PageType.View);
                        if (tabSelected)
                        {   ClosePreferenceFrom(); return; }
                    }
                    else
                    {
                        // The upper bound is Back rather than the next page base, so any code from
                        // 500 up to 9998 is treated as a setup tab.
                        if (curSelType >= (int)PageType.Setup && curSelType < (int)PageType.Back)
                        {
                            tabSelected = ScopePresentationCommands.ShowSetupForm(curSelType - (int)PageType.Setup);
                            if (tabSelected)
                            {   ClosePreferenceFrom(); return; }
                        }
                        else
                        {
                            // Back items return to the root list without rebuilding it.
                            if (curSelType >= (int)PageType.Back)
                            { singleItemCommand.SetItems(preferenceList); }
                        }
                    }
                }

            }



        }
        /// <summary>
        /// Saves the form's centre as a percentage of screen size, rounded to four places, for
        /// OnFormLayout to reuse, then closes. Example: x 400 and width 290 on a 1920-pixel screen
        /// gives (400 + 145) * 100 / 1920 = 28.3854.
        /// </summary>
        private void ClosePreferenceFrom()
        {
            double dXLocationPercent;
            double dYLocationPercent;
            // Width / 2 is integer division before the float cast, so an odd width loses half a
            // pixel.
            dXLocationPercent = Math.Round((double)((this.Location.X + (float)(this.Width / 2)) * 100f / Screen.GetBounds(this).Width), 4);
            dYLocationPercent = Math.Round((double)((this.Location.Y + (float)(this.Height / 2)) * 100f / Screen.GetBounds(this).Height), 4);
            Scope.Common.Library.ScopeConfiguration.Instance.SetFormCenterLocationPercent("PreferenceForm",
                                                                                                           dXLocationPercent,
                                                                                                           dYLocationPercent);

            this.Close();
        }

        /// <summary>
        /// Does nothing when ColorSettings is null, leaving the white colours set in the designer.
        /// </summary>
        private void SetFormColors()
        {
            if (ColorSettings != null)
            {
                this.BackColor = ColorSettings.FormBackColor;
                this.ForeColor = ColorSettings.FormForeColor;

                displayPanel.BackColor = ColorSettings.FormBackColor;
                displayPanel.ForeColor = ColorSettings.FormForeColor;
            }
        }

        #endregion

    }
}
