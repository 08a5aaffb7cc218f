namespace Dortatro.Scope.Presentation
{
    public partial class FrameControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Height in pixels of the rpm strip. The ignition kV view starts below it when rpm is
        /// visible.
        /// </summary>
        private const int RpmFixedHeight = 45;
        #region Events

        /// <summary>
        /// Event for when the size of the plot/graph area may have changed.
        /// </summary>
        public event Dortatro.Scope.Common.Library.SizeEvent OnPlotSizeEvent;

        #endregion

        #region Fields

        private Dortatro.Scope.Presentation.Interfaces.IScopePresentationCommands scopePresentationCommands = null;
        private Dortatro.Scope.Presentation.Graph.IGraphControlInterface graphControl = null;
        private Dortatro.Scope.Presentation.Graph.IGraphControlInterface[] graphControls = null;
        private Dortatro.Scope.Presentation.Graph.IDigitalControl digitalMeterControl = null;
        private Dortatro.Scope.Presentation.Interfaces.IDigitalISControl ignitionScopeDigitalKVControl = null;
        private Dortatro.Scope.Presentation.Graph.IDetailControl detailControl = null;
        private Dortatro.Scope.Presentation.Graph.RpmControl rpmControl = null;

        /// <summary>
        /// Only ever set to true, so graph visibility depends on mode and layout alone.
        /// </summary>
        private bool graphVisible = false;
        private bool rpmVisible = false;
        private bool ignitionScopeDigitalKvVisible = false;
        private bool invertColors = false;
        
        private Dortatro.Scope.Common.Library.ScopeSettings scopeSettings = null;

        #endregion

        #region Construction

        public FrameControl()
        {
            InitializeComponent();

            // This configuration instance supplies the saved display settings. The setters below
            // write them back.
            Dortatro.Scope.Common.Library.Interfaces.IScopeConfiguration configuration = Dortatro.Scope.Common.Library.ScopeConfiguration.Instance;

            // Set the initial display settings, from configuration.
            this.rpmVisible = configuration.GetDisplaySetting(Dortatro.Scope.Common.Library.Interfaces.DisplaySetting.DisplaySetting_RPM);
            this.detailVisible = configuration.GetDisplaySetting(Dortatro.Scope.Common.Library.Interfaces.DisplaySetting.DisplaySetting_Details);
            this.invertColors = configuration.GetDisplaySetting(Dortatro.Scope.Common.Library.Interfaces.DisplaySetting.DisplaySetting_InvertColors);
            bool grid = configuration.GetDisplaySetting(Dortatro.Scope.Common.Library.Interfaces.DisplaySetting.DisplaySetting_Grid);

            //----------------------------------------------------------------------------------------
            // Create child controls.
            //----------------------------------------------------------------------------------------
            this.graphVisible = true;
            // graphVisible is true here, so the ignition kV view starts hidden.
            this.ignitionScopeDigitalKvVisible = !this.graphVisible;
            this.graphControl = new Dortatro.Scope.Presentation.Graph.GraphControl();
            this.graphControls = new Dortatro.Scope.Presentation.Graph.GraphControl[4];
            for (int i = 0; i < this.graphControls.Length; i++)
            {
                this.graphControls[i] = new Dortatro.Scope.Presentation.Graph.GraphControl();
            }
            this.rpmControl = new Dortatro.Scope.Presentation.Graph.RpmControl();
            this.digitalMeterControl = new Dortatro.Scope.Presentation.Graph.DigitalControl(this.invertColors);
            this.ignitionScopeDigitalKVControl = new Dortatro.Scope.Presentation.Graph.DigitalViewISControl();
            this.detailControl = new Dortatro.Scope.Presentation.Graph.DetailControl();

            // Layout is suspended so that sizing and adding the children does not trigger
            // intermediate layouts. ResumeLayout(false) below skips an immediate layout, and the
            // next resize lays everything out.
            this.SuspendLayout();

            this.graphControl.Control.SuspendLayout();
            for (int i = 0; i < this.graphControls.Length; i++)
            {
                this.graphControls[i].Control.SuspendLayout();
            }
            this.rpmControl.Control.SuspendLayout();
            this.digitalMeterControl.Control.SuspendLayout();
            this.ignitionScopeDigitalKVControl.Control.SuspendLayout();
            this.detailControl.Control.SuspendLayout();

            //----------------------------------------------------------------------------------------
            // Layout graphControl (multi-trace graph).
            //----------------------------------------------------------------------------------------
            this.graphControl.Control.Anchor = System.Windows.Forms.AnchorStyles.Top
                                            | System.Windows.Forms.AnchorStyles.Left
                                            | System.Windows.Forms.AnchorStyles.Right;
            // These heights use the control's size at construction time. ResizeAllChildControls
            // replaces them once a real size arrives.
            this.graphControl.Control.Height = this.Height - this.detailControl.DefaultControlHeight;
            this.graphControl.DisplaySweepLabels = true;
            this.graphControl.Grid = grid;
            this.graphControl.RpmVisible = rpmVisible;
            // The RpmVisible getter reads graphControl, so this depends on the line above having
            // been set first. Only the first grid graph shows rpm.
            this.graphControls[0].RpmVisible = this.RpmVisible; // only one control view RpmVisible
            for (int i = 0; i < this.graphControls.Length; i++)
            {
                // Default mapping: grid graph i shows trace i + 1. The ScopeSettings setter remaps
                // this from the enabled state of each trace.
                this.graphControls[i].DisplayOnlyTraceId = new Dortatro.Scope.Common.Library.TraceId(i + 1);
                this.graphControls[i].Grid = grid;
            }

            //----------------------------------------------------------------------------------------
            // Layout rpmControl (RPM graph).
            //----------------------------------------------------------------------------------------
            this.rpmControl.Anchor = System.Windows.Forms.AnchorStyles.Top
                                   | System.Windows.Forms.AnchorStyles.Left
                                   | System.Windows.Forms.AnchorStyles.Right;
            this.rpmControl.Height = RpmFixedHeight;

            //----------------------------------------------------------------------------------------
            // Layout digitalMeterControl (digital meter display).
            //----------------------------------------------------------------------------------------
            this.digitalMeterControl.Control.Anchor = System.Windows.Forms.AnchorStyles.Top
                                                    | System.Windows.Forms.AnchorStyles.Left
                                                    | System.Windows.Forms.AnchorStyles.Right;
            this.digitalMeterControl.Control.Height = this.Height - this.detailControl.DefaultControlHeight;
            this.digitalMeterControl.DigitalBorder = Dortatro.Scope.Presentation.Graph.DigitalBorder.Top
                                                   | Dortatro.Scope.Presentation.Graph.DigitalBorder.Bottom;
            this.digitalMeterControl.Control.Visible = true;

            //----------------------------------------------------------------------------------------
            // Layout ignition digital control
            //----------------------------------------------------------------------------------------
            // put the border on the top of the ignitionScopeDigitalKvControl.
            this.ignitionScopeDigitalKVControl.DigitalBorder = Dortatro.Scope.Presentation.Interfaces.DigitalBorderIS.Top;
            this.ignitionScopeDigitalKVControl.Control.Visible = true;
            this.ignitionScopeDigitalKVControl.Control.Anchor = System.Windows.Forms.AnchorStyles.Bottom
                                                                | System.Windows.Forms.AnchorStyles.Left
                                                                | System.Windows.Forms.AnchorStyles.Right;
            this.ignitionScopeDigitalKVControl.Control.Top = this.Top;
            this.ignitionScopeDigitalKVControl.Control.Height = this.Height;

            //----------------------------------------------------------------------------------------
            // Layout detailControl (numeric details display).
            //----------------------------------------------------------------------------------------
            this.detailControl.Control.Anchor = System.Windows.Forms.AnchorStyles.Bottom
                                              | System.Windows.Forms.AnchorStyles.Left
                                              | System.Windows.Forms.AnchorStyles.Right;
            this.detailControl.Control.Top = this.Height - this.detailControl.DefaultControlHeight;
            this.detailControl.Control.Height = this.detailControl.DefaultControlHeight;

            //----------------------------------------------------------------------------------------
            // Set the initial visibilities and layout.
            //----------------------------------------------------------------------------------------
            // NOTE: This should be after the above Anchor[s] and Height[s].
            SetAllChildControlVisibility();

            // NOTE: This should be after the above SetControlVisibility call.
            SetRowsColumns( true, 1, 1 );

            //----------------------------------------------------------------------------------------
            // Add child controls to this control collection.
            //----------------------------------------------------------------------------------------
            this.Controls.Add(this.graphControl.Control);
            // The order of addition sets the z-order: controls added earlier are drawn in front
            // where children overlap.
            for (int i = 0; i < this.graphControls.Length; i++)
            {
                this.Controls.Add(this.graphControls[i].Control);
            }
            this.Controls.Add(this.rpmControl.Control);
            this.Controls.Add(this.digitalMeterControl.Control);
            this.Controls.Add(this.ignitionScopeDigitalKVControl.Control);
            this.Controls.Add(this.detailControl.Control);

            this.graphControl.Control.ResumeLayout();
            for (int i = 0; i < this.graphControls.Length; i++)
            {
                this.graphControls[i].Control.ResumeLayout();
            }
            this.rpmControl.Control.ResumeLayout();
            this.digitalMeterControl.Control.ResumeLayout();
            this.ignitionScopeDigitalKVControl.Control.ResumeLayout();
            this.detailControl.Control.ResumeLayout();

            this.ResumeLayout(false);
        }

        #endregion

        #region Framework Overrides

        private void ResizeAll()
        {
            //----------------------------------------------------------------------------------------
            // Layout for change in size.
            //----------------------------------------------------------------------------------------
            ResizeAllChildControls();

            // Layout happens first, so listeners receive the size that was just applied.
            if (this.OnPlotSizeEvent != null)
            {
                // what type of control was resized?
                Dortatro.Scope.Common.Library.SizeEventArgs sizeEventArgs = null;
                // The reported size is the combined graph's, or in grid mode the first cell's. In
                // a grid with more than one row, that cell does not include the sweep-label
                // height.
                if (allInOne)
                {
                    // all-in-one
                    sizeEventArgs = new Dortatro.Scope.Common.Library.SizeEventArgs(graphControl.PlotSize);
                }
                else
                {
                    // multiple
                    sizeEventArgs = new Dortatro.Scope.Common.Library.SizeEventArgs(graphControls[0].PlotSize);
                }

                this.OnPlotSizeEvent(this, sizeEventArgs);
            }

            // Forces an immediate repaint after the children have moved.
            this.Refresh();
        }

        /// <summary>
        /// Esures the child controls are positioned after a size change.
        /// </summary>
        /// <param name="e">EventArgs of the event.</param>
        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);

            //----------------------------------------------------------------------------------------
            // Layout for change in width.
            //----------------------------------------------------------------------------------------
            this.graphControl.Control.Width = this.Width;
            // The rpm strip and the kV view get their width from their Left|Right anchors instead.
            this.detailControl.Control.Width = this.Width;
            this.digitalMeterControl.Control.Width = this.Width;
            ResizeAll();
        }

        #endregion

        #region Customizations

        public void EnlargeDetailControl(bool isEnlarged)
        {
            // Nothing here reruns the layout. The new detail height takes effect at the next
            // resize, visibility or layout change.
            this.detailControl.Enlarged = isEnlarged;
        }

        public bool IsDetailControlEnlarged()
        {
            // Return whether the detail control is currently enlarged.
            return this.detailControl.Enlarged;
        }

        public void SetRowsColumns(bool allInOne, int rows, int columns)
        {
            // If the values are the same as the current ones, nothing is done and no layout is
            // run.
            if (this.allInOne != allInOne || rows != this.rows || columns != this.columns)
            {
                // More cells than there are grid graphs (4) are ignored silently, and the previous
                // layout stays.
                if (rows >= 0 &&
                    columns >= 0 &&
                    ((rows * columns) <= (graphControls.Length)))
                {
                    this.allInOne = allInOne;
                    this.rows = rows;
                    this.columns = columns;

                    // Set the visibilities and layout.
                    SetAllChildControlVisibility();
                    ResizeAll();
                }
            }
        }

        #endregion

        #region Private Methods

        public void IsViewerRestricted(Dortatro.Scope.Common.Library.ScopeInstanceType instanceType, bool isViewerRestricted)
        {
            this.graphControl.IsViewerRestricted(instanceType, isViewerRestricted);

            foreach (Dortatro.Scope.Presentation.Graph.IGraphControlInterface singleControl in this.graphControls)
            {
                singleControl.IsViewerRestricted(instanceType, isViewerRestricted);
            }
            this.digitalMeterControl.IsViewerRestricted(instanceType, isViewerRestricted );
        }

        public void IsHardwareFound(bool isHardwareFound)
        {
            this.graphControl.IsHardwareFound(isHardwareFound);

            foreach (var singleControl in this.graphControls)
            {
                singleControl.IsHardwareFound(isHardwareFound);
            }
            this.digitalMeterControl.IsHardwareFound(isHardwareFound);
        }

        public void PeripheralCommState(DortaTro.Interfaces.PeripheralManager.PeripheralCommunicationState peripheralCommState)
        {
            this.graphControl.PeripheralCommState(peripheralCommState);

            foreach (var singleControl in this.graphControls)
            {
                singleControl.PeripheralCommState(peripheralCommState);
            }
            this.digitalMeterControl.PeripheralCommState(peripheralCommState);
        }

        /// <summary>
        /// Sets the visibility of the child controls based on the current settings.
        /// </summary>
        protected void SetAllChildControlVisibility()
        {
            // With no settings yet, the scope type is the enum's zero value and the sweep counts
            // as not an ignition sweep.
            Dortatro.Scope.Common.Library.ScopeType scopeType = this.scopeSettings == null ? 0 : this.scopeSettings.ScopeType;
            bool ignitionSweep = this.scopeSettings == null ? false : this.scopeSettings.Sweep.IsIgnitionSweep();

            // Digital meter mode is tested first, so it wins over any ignition flags.
            if (scopeType == Dortatro.Scope.Common.Library.ScopeType.ScopeType_DigitalMeter)
            {
                //----------------------------------------------------------------------------------------
                // Set the visibilities of the child controls to digital mode.
                //----------------------------------------------------------------------------------------
                this.rpmControl.Visible = false;
                this.graphControl.Control.Visible = false;
                foreach (Dortatro.Scope.Presentation.Graph.IGraphControlInterface singleControl in this.graphControls)
                {
                    singleControl.Control.Visible = false;
                }
                this.digitalMeterControl.Control.Visible = true;	// Always visible.
                this.ignitionScopeDigitalKVControl.Control.Visible = false;
                this.detailControl.Control.Visible = true;
            }
            else if (scopeType == Dortatro.Scope.Common.Library.ScopeType.ScopeType_IgnitionScope && ignitionSweep && this.ignitionScopeDigitalKvVisible)
            {
                //----------------------------------------------------------------------------------------
                // Set the visibilities of the child controls to ignition key value mode.
                //----------------------------------------------------------------------------------------
                this.rpmControl.Visible = this.rpmVisible;
                this.graphControl.Control.Visible = false;
                foreach (Dortatro.Scope.Presentation.Graph.IGraphControlInterface singleControl in this.graphControls)
                {
                    singleControl.Control.Visible = false;
                }
                this.digitalMeterControl.Control.Visible = false;
                this.ignitionScopeDigitalKVControl.Control.Visible = true;
                this.detailControl.Control.Visible = false;
            }
            else
            {
                int targetCount = this.rows * this.columns;

                this.rpmControl.Visible = false;
                // The combined graph and the grid graphs are never visible together.
                this.graphControl.Control.Visible = this.allInOne ? this.graphVisible : false;
                for (int i = 0; i < this.graphControls.Length; i++)
                {
                    // In grid mode only the first rows * columns graphs are shown. The rest stay
                    // hidden until a larger grid is chosen.
                    this.graphControls[i].Control.Visible = !this.allInOne && this.graphVisible && (i < targetCount);
                }
                this.digitalMeterControl.Control.Visible = false;
                this.ignitionScopeDigitalKVControl.Control.Visible = false;
                this.detailControl.Control.Visible = this.detailVisible;
            }
        }


        /// <summary>
        /// Checks the height of a control to ensure it's not a negative value.
        /// Sets to 0 if height is negative.
        /// </summary>
        /// <param name="height">Height that needs to be validated.</param>
        /// <returns>Height</returns>
        int CheckHeight(int height)
        {
            if (height < 0)
                return 0;
            else
                return height;
        }


        /// <summary>
        /// Checks the height of a control to ensure it's not a negative value.
        /// Sets to 0 if width is negative.
        /// </summary>
        /// <param name="width">Width that needs to be validated.</param>
        /// <returns>Width</returns>
        int CheckWidth(int width)
        {
            if (width < 0)
                return 0;
            else
                return width;
        }


        /// <summary>
        /// Adjust the heights and widths of all the child controls.
        /// This method will need to be modified when new controls are added.
        /// </summary>
        protected void ResizeAllChildControls()
        {
            Dortatro.Scope.Common.Library.ScopeType scopeType = this.scopeSettings == null ? 0 : this.scopeSettings.ScopeType;
            Dortatro.Scope.Common.Library.ScopeHardwareType hardwareType = this.scopeSettings == null ? 0 : this.scopeSettings.ScopeHardwareType;
            bool ignitionSweep = this.scopeSettings == null ? false : this.scopeSettings.Sweep.IsIgnitionSweep();
            int digitalMeterControlHeight = 0;

            // This must match the ignition branch in SetAllChildControlVisibility, so the sizes
            // applied fit the controls that are actually shown.
            if (scopeType == Dortatro.Scope.Common.Library.ScopeType.ScopeType_IgnitionScope && ignitionSweep != false && this.ignitionScopeDigitalKvVisible)
            {
                if (rpmVisible)
                {
                    // The kV view sits under the fixed-height rpm strip and fills the rest. For
                    // example, with Height 300 and an rpm strip of 45, it gets Top 45 and height
                    // 255.
                    this.ignitionScopeDigitalKVControl.Control.Top = this.rpmControl.Height;
                    digitalMeterControlHeight = this.Height - this.rpmControl.Height;
                }
                else
                {
                    this.ignitionScopeDigitalKVControl.Control.Top = 0;
                    digitalMeterControlHeight = this.Height;
                }
                this.ignitionScopeDigitalKVControl.Control.Height = CheckHeight(digitalMeterControlHeight);
                // Mono does not anchor a hidden control, so its width is set here.
                this.ignitionScopeDigitalKVControl.Control.Width = this.Width;
            }
            else
            {
                int detailControlHeight = 0;
                int graphControlHeight = 0;
                int digitalControlHeight = 0;

                if (this.detailVisible)
                {
                    //----------------------------------------------------------------------------------------
                    // Check detail enlarged.
                    //----------------------------------------------------------------------------------------
                    if (!this.detailControl.Enlarged)
                    {
                        detailControlHeight = this.detailControl.DefaultControlHeight;
                    }
                    else
                    {
                        detailControlHeight = this.detailControl.EnlargedControlHeight;
                        // If the enlarged detail would leave no more than the default detail
                        // height for the graph or meter, the detail falls back to 120% of its
                        // default height. For example, with default 60, enlarged 250 and Height
                        // 300, 300 - 250 = 50 is at most 60, so the detail becomes 72.
                        if (this.Height - (detailControlHeight) <= this.detailControl.DefaultControlHeight)
                        {
                            // 1.2 == 20% - you don't want to cover all the graph/digital control
                            detailControlHeight = (int)((this.detailControl.DefaultControlHeight) * 1.2);
                        }
                    }
                    // When details are hidden, detailControlHeight stays 0 and the graph or meter
                    // below takes the full height.
                    this.detailControl.Control.Top = this.Height - detailControlHeight;
                    this.detailControl.Control.Height = CheckHeight(detailControlHeight);
                }

                // This can go negative on a very small control. CheckHeight clamps such heights to
                // 0 before they are applied.
                graphControlHeight = this.Height - detailControlHeight;
                digitalControlHeight = this.Height - detailControlHeight;

                if (this.allInOne)
                {
                    //----------------------------------------------------------------------------------------
                    // Adjust for just the Graph control.
                    //----------------------------------------------------------------------------------------
                    this.graphControl.Control.Height = CheckHeight(graphControlHeight);
                    // The digital meter height is only updated in the combined-graph layout. In
                    // grid layout it keeps its previous height.
                    this.digitalMeterControl.Control.Height = CheckHeight(digitalControlHeight);
                }
                else
                {
                    //----------------------------------------------------------------------------------------
                    // Adjust for each Graph control.
                    //----------------------------------------------------------------------------------------
                    int sweepLabelHeight = this.graphControl.SweepLabelHeight;
                    // Integer division, so leftover pixels stay unused at the right edge. For
                    // example, a width of 803 with 2 columns gives cells 401 wide, leaving 1
                    // pixel.
                    int graphControlWidth = this.Width / this.columns;
                    // The sweep-label height is reserved once, for the bottom row only, and the
                    // rest is split evenly between rows. For example, with a graph height of 400,
                    // a label height of 20 and 2 rows, each row gets 190; the top row is 190 high
                    // and the bottom row is 210, filling 400.
                    int individualHeight = (graphControlHeight - sweepLabelHeight) / this.rows;

                    int startX = 0;
                    int startY = 0;
                    int count = this.rows * this.columns;
                    for (int i = 0; i < count; i++)
                    {
                        // The last `columns` cells form the bottom row. Only those cells show
                        // sweep labels and get the extra label height.
                        bool displaySweepLabels = (i >= (count - this.columns)) && (i < count) ? true : false;
                        this.graphControls[i].DisplaySweepLabels = displaySweepLabels;
                        int individualSweepLabelHeight = displaySweepLabels ? sweepLabelHeight : 0;
                        int tempHeight = individualHeight + individualSweepLabelHeight;
                        this.graphControls[i].Control.Location = new System.Drawing.Point(startX, startY);
                        this.graphControls[i].Control.Size = new System.Drawing.Size(CheckWidth(graphControlWidth), CheckHeight(tempHeight));

                        // A row ends after every `columns` cells. Then x returns to 0 and y moves
                        // down by that row's height. All cells in one row share a height, so the
                        // last cell's height is the row's height.
                        if (((i + 1) % this.columns) == 0)
                        {
                            startX = 0;
                            startY += tempHeight;
                        }
                        else
                        {
                            startX += graphControlWidth;
                        }
                    }
                }
            }

            // This is null until ScopePresentationCommands is set. The touch button image is
            // refreshed after every layout.
            if (this.scopePresentationCommands != null)
            {
                this.scopePresentationCommands.UpdateTouchButtonImage();
            }
        }

        /// <summary>
        /// Set the zoom line position in the graph. The graph converts the time to pixels.
        /// </summary>
        /// <param name="drag">Whether the line is being dragged or not.</param>
        /// <param name="position">Position of the line.</param>
        public void ZoomLinePosition(bool drag, int position)
        {
            // Every graph is updated, visible or not, so a hidden graph is already in step when it
            // is shown.
            for (int i = 0; i < this.graphControls.Length; i++)
            {
                this.graphControls[i].ZoomLinePosition(drag, position);
            }
            this.graphControl.ZoomLinePosition(drag, position);
        }

        /// <summary>
        /// Sets the cursor line position in the plot/graph area.
        /// </summary>
        /// <param name="drag">Whether the line is being dragged or not.</param>
        /// <param name="id">Cursor ID</param>
        /// <param name="position">Horizontal position of the cursor.</param>
        public void CursorLinePosition(bool drag, Dortatro.Scope.Common.Library.CursorId id, int position)
        {
            // Sent to all graphs, including hidden ones, for the same reason as the zoom line.
            for (int i = 0; i < this.graphControls.Length; i++)
            {
                this.graphControls[i].CursorLinePosition(drag, id, position);
            }
            this.graphControl.CursorLinePosition(drag, id, position);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Sets the presentation settings commands interface object.
        /// </summary>
        public Dortatro.Scope.Business.Interfaces.IScopeBusinessSettingsCommands SettingsCommands
        {
            set
            {
                // Hidden controls receive the commands too, so they work as soon as they are
                // shown.
                this.graphControl.SettingsCommands = value;
                foreach (Dortatro.Scope.Presentation.Graph.IGraphControlInterface singleControl in this.graphControls)
                {
                    singleControl.SettingsCommands = value;
                }
                this.digitalMeterControl.SettingsCommands = value;
                this.ignitionScopeDigitalKVControl.SettingsCommands = value;
                this.detailControl.SettingsCommands = value;
            }
        }

        /// <summary>
        /// Sets the presentation commands interface object.
        /// </summary>
        public Dortatro.Scope.Presentation.Interfaces.IScopePresentationCommands ScopePresentationCommands
        {
            set
            {
                this.scopePresentationCommands = value;
                              this.graphControl.PresentationCommands = value;
                foreach (Dortatro.Scope.Presentation.Graph.IGraphControlInterface singleControl in this.graphControls)
                {
                    singleControl.PresentationCommands = value;
                }
                this.detailControl.ScopePresentationCommands = value;

            }
        }

        /// <summary>
        /// Sets the presentation playback commands interface object.
        /// </summary>
        public Dortatro.Scope.Presentation.Interfaces.IScopePresentationPlaybackCommands PlaybackCommands
        {
            set
            {
                // The rpm strip gets playback commands here but not settings commands.
                this.graphControl.PlaybackCommands = value;
                foreach (Dortatro.Scope.Presentation.Graph.IGraphControlInterface singleControl in this.graphControls)
                {
                    singleControl.PlaybackCommands = value;
                }
                this.rpmControl.PlaybackCommands = value;
                this.digitalMeterControl.PlaybackCommands = value;
                this.ignitionScopeDigitalKVControl.PlaybackCommands = value;
                this.detailControl.PlaybackCommands = value;
            }
        }

        /// <summary>
        /// Sets all the current setting information from the Scope.
        /// </summary>
        public Dortatro.Scope.Common.Library.ScopeSettings ScopeSettings
        {
            set
            {
                if (value == null)
                {
                    return;
                }

                // The old scope type and sweep kind are captured before the settings are replaced,
                // so a change of mode can be detected below.
                Dortatro.Scope.Common.Library.ScopeType oldScopeType = this.scopeSettings == null ? 0 : this.scopeSettings.ScopeType;
                bool oldIgnitionSweep = this.scopeSettings == null ? false : this.scopeSettings.Sweep.IsIgnitionSweep();

                // Set the settings object.
                this.scopeSettings = value;

                // Inform the child objects of the settings change.
                this.graphControl.ScopeSettings = value;
                foreach (Dortatro.Scope.Presentation.Graph.IGraphControlInterface singleControl in this.graphControls)
                {
                    singleControl.ScopeSettings = value;
                }
                this.digitalMeterControl.ScopeSettings = value;
                this.ignitionScopeDigitalKVControl.ScopeSettings = value;
                this.detailControl.ScopeSettings = value;

                // Decide which child controls can have details displayed.
                int gcIndex = 0;
                // Enabled traces take the first grid graphs in list order, and disabled traces
                // take the graphs after them. Because of this, the cells made visible by rows *
                // columns show enabled traces first.
                foreach (Dortatro.Scope.Common.Library.Trace graphTrace in value.Traces)
                {
                    if (graphTrace.Enabled.Value)
                    {
                        // Replaces the default trace-per-graph mapping set in the constructor.
                        if (gcIndex < this.graphControls.Length)
                            this.graphControls[gcIndex].DisplayOnlyTraceId = graphTrace.Id;
                        gcIndex++;
                    }
                }
                foreach (Dortatro.Scope.Common.Library.Trace graphTrace in value.Traces)
                {
                    if (!graphTrace.Enabled.Value)
                    {
                        if (gcIndex < this.graphControls.Length)
                            this.graphControls[gcIndex].DisplayOnlyTraceId = graphTrace.Id;
                        gcIndex++;
                    }
                }

                // Only a change of scope type or of ignition sweep reruns visibility and layout.
                // Other setting changes only reach the children.
                if ((oldScopeType != this.scopeSettings.ScopeType) ||
                    (oldIgnitionSweep != this.scopeSettings.Sweep.IsIgnitionSweep()))
                {
                    // something changed 
                    SetAllChildControlVisibility();
                    ResizeAll();
                }
            }
        }

        /// <summary>
        /// Sets/gets grid visibility.
        /// </summary>
        public bool Grid
        {
            set
            {
                this.graphControl.Grid = value;
                foreach (Dortatro.Scope.Presentation.Graph.IGraphControlInterface singleControl in this.graphControls)
                {
                    singleControl.Grid = value;
                }
            }
            get
            {
                return this.graphControl.Grid;
            }
        }

        /// <summary>
        /// Sets/gets the ignition digital display visibility.
        /// </summary>
        public bool DigitalISVisible
        {
            get
            {
                bool isVisible = this.ignitionScopeDigitalKvVisible;
                // This reports false whenever the scope is not an ignition scope. The stored flag
                // is kept, so the view comes back when ignition mode returns.
                Dortatro.Scope.Common.Library.ScopeType scopeType = this.scopeSettings == null ? 0 : this.scopeSettings.ScopeType;
                if (scopeType != Dortatro.Scope.Common.Library.ScopeType.ScopeType_IgnitionScope)
                {
                    isVisible = false;
                }
                return isVisible;

            }
            set
            {
                if (this.graphControl != null)
                {
                    // The combined graph is also told, so it can adjust its own display.
                    this.graphControl.DigitalISVisible = value;
                }

                this.ignitionScopeDigitalKvVisible = value;
                // The visibility must be recalculated before resizing, since the layout branch
                // depends on it.
                SetAllChildControlVisibility();
                ResizeAll();
            }
        }


        public bool RpmVisible
        {
            set
            {
                // Only the first grid graph and the combined graph carry rpm. The rpm strip's
                // visibility follows the ignition branch of SetAllChildControlVisibility.
                this.rpmVisible = value;
                this.graphControl.RpmVisible = value;
                if (this.graphControls.Length > 0)
                {
                    this.graphControls[0].RpmVisible = value;
                }
                SetAllChildControlVisibility();
                ResizeAll();

                // Saved to configuration only after the layout has been updated. The constructor
                // reads this value back.
                Dortatro.Scope.Common.Library.ScopeConfiguration.Instance.SetDisplaySetting(
                    Dortatro.Scope.Common.Library.Interfaces.DisplaySetting.DisplaySetting_RPM,
                    value);
            }
            get
            {
                return this.graphControl.RpmVisible;
            }
        }


        /// <summary>
        /// Sets/gets the detail visibility.
        /// </summary>
        public bool DetailVisible
        {
            set
            {
                this.detailVisible = value;
                SetAllChildControlVisibility();
                ResizeAll();

                // Saved to configuration, and the constructor reads it as the starting state.
                Dortatro.Scope.Common.Library.ScopeConfiguration.Instance.SetDisplaySetting(
                    Dortatro.Scope.Common.Library.Interfaces.DisplaySetting.DisplaySetting_Details,
                    value);
            }
            get { return this.detailVisible; }
        }

        /// <summary>
        /// Sets/gets the invert colors setting.
        /// </summary>
        public bool InvertColors
        {
            set
            {
                this.invertColors = value;

                Dortatro.Scope.Common.Library.ScopeConfiguration.Instance.SetDisplaySetting(
                    Dortatro.Scope.Common.Library.Interfaces.DisplaySetting.DisplaySetting_InvertColors,
                    value);

                if (this.digitalMeterControl != null)
                {
                    // Only the digital meter uses this flag, and it also received the initial
                    // value through its constructor. The graphs take their colours from
                    // ColorSettings.
                    this.digitalMeterControl.InvertColors = this.invertColors;
                }
            }
            get { return this.invertColors; }
        }

        /// <summary>
        /// Starting value only. The constructor replaces it from configuration.
        /// </summary>
        private bool detailVisible = true;

        /// <summary>
        /// Get the allInOne value that was set on the last call to SetRowsColumns.
        /// </summary>
        public bool AllInOne
        {
            get
            {
                return this.allInOne;
            }
        }
        private int rows = 1;

        /// <summary>
        /// Get the rows value that was set on the last call to SetRowsColumns.
        /// </summary>
        public int Rows
        {
            get
            {
                return this.rows;
            }
        }
        private int columns = 1;

        /// <summary>
        /// Get the columns value that was set on the last call to SetRowsColumns.
        /// </summary>
        public int Columns
        {
            get
            {
                return this.columns;
            }
        }
        /// <summary>
        /// Together with rows and columns, the defaults describe one combined graph in a 1 by 1
        /// grid.
        /// </summary>
        private bool allInOne = true;

        /// <summary>
        /// Sets the scale displaying value in the details.
        /// </summary>
        public Dortatro.Scope.Common.Library.ShowUnits ShowTraceScaleDisplayAs
        {
            set
            {
                this.detailControl.ShowTraceScaleDisplayAs = value;
            }
        }

        /// <summary>
        /// Sets the number of vertical divisions displayed on the chart.
        /// </summary>
        public int NumberOfVerticalDivisions
        {
            set
            {
                this.graphControl.NumberOfVerticalDivisions = value;
                foreach (Dortatro.Scope.Presentation.Graph.IGraphControlInterface singleControl in this.graphControls)
                {
                    singleControl.NumberOfVerticalDivisions = value;
                }
            }
        }

        /// <summary>
        /// Sets the number of horizontal divisions displayed on the chart.
        /// </summary>
        public int NumberOfHorizontalDivisions
        {
            set
            {
                this.graphControl.NumberOfHorizontalDivisions = value;
                foreach (Dortatro.Scope.Presentation.Graph.IGraphControlInterface singleControl in this.graphControls)
                {
                    singleControl.NumberOfHorizontalDivisions = value;
                }
            }
        }

        /// <summary>
        /// Sets the Waveforms collection for the graph.
        /// </summary>
        public Dortatro.Scope.Common.Library.WaveformList Waveforms
        {
            set
            {
                this.graphControl.Waveforms = value;
                foreach (Dortatro.Scope.Presentation.Graph.IGraphControlInterface singleControl in this.graphControls)
                {
                    singleControl.Waveforms = value;
                }
                this.detailControl.Waveforms = value;
            }
        }

        /// <summary>
        /// Set whether the detail control should display cursor data.
        /// </summary>
        public bool DisplayCursorData
        {
            set
            {
                this.detailControl.DisplayCursorData = value;
            }
        }

        /// <summary>
        /// Set whether the detail control should display trigger found.
        /// </summary>
        public bool DisplayTriggerFound
        {
            set
            {
                this.detailControl.Triggered = value;
            }
        }

        /// <summary>
        /// Sets data for the digital data update. The control doesn't accumulate
        /// values. This means that the object passed in should be the new values
        /// for the control. Previous values should be thrown away.
        /// </summary>
        public Dortatro.Scope.Common.Library.DigitalValueList DigitalDataUpdate
        {
            set
            {
                Dortatro.Scope.Common.Library.ScopeType scopeType = this.scopeSettings == null ? 0 : this.scopeSettings.ScopeType;
                if (scopeType == Dortatro.Scope.Common.Library.ScopeType.ScopeType_DigitalMeter)
                {
                    // Meter mode shows only the first value. A null or empty list clears both the
                    // meter and the details.
                    if (value != null && value.Count > 0)
                    {
                        this.digitalMeterControl.DigitalUpdate = value[0];
                        this.detailControl.DigitalUpdate = value[0];
                    }
                    else
                    {
                        // Send the update with no reading that will reset
                        // the control to " ".
                        this.digitalMeterControl.DigitalUpdate = null;
                        this.detailControl.DigitalUpdate = null;
                    }
                }
                else
                {
                    // Using list of DigitalValues.
                    // The detail control supports more than one digital update at once, so send
                    // only the ones with new readings.
                    // The detail control may keep previous values from previous
                    // calls to this function.
                    if (value != null)
                    {
                        // Each value is passed to the detail control separately, and it may keep
                        // earlier readings. An empty list sends nothing, so previous readings
                        // stay. Null clears them.
                        foreach (Dortatro.Scope.Common.Library.DigitalValue singleValue in value)
                        {
                            this.detailControl.DigitalUpdate = singleValue;
                        }
                    }
                    else
                    {
                        this.detailControl.DigitalUpdate = null;
                    }
                }
            }
        }


        /// <summary>
        /// Sets data for the rpm data update. The control doesn't accumulate
        /// values. This means that the object passed in should be the new values
        /// for the control. Previous values should be thrown away.
        /// </summary>
        public Dortatro.Scope.Common.Library.RpmValueList RpmDataUpdate
        {
            set
            {
                // The rpm data goes to every rpm-capable view: the combined graph, the first grid
                // graph and the strip.
                this.graphControl.RpmDataUpdate = value;
                if (this.graphControls.Length > 0)
                {
                    this.graphControls[0].RpmDataUpdate = value;
                }
                this.rpmControl.RpmDataUpdate = value;
            }
        }


        /// <summary>
        /// Sets data for the ignition digital on/off data update. The control doesn't 
        /// accumulate values. This means that the object passed in should be the new 
        /// values for the control. Previous values should be thrown away.
        /// </summary>
        public Dortatro.Scope.Common.Library.IgnitionDigitalValueList IgnitionDigitalDataUpdate
        {
            set
            {
                this.ignitionScopeDigitalKVControl.IgnitionDigitalUpdateList = value;
            }
        }

        /// <summary>
        /// Sets the current colors to use on the chart, plot background, conditions
        /// around the plot area (detail, digital control) and the form.
        /// </summary>
        public Dortatro.Scope.Common.Library.ColorSettings ColorSettings
        {
            set
            {
                // The value must not be null: BackgroundPlot is read before anything is passed on.
                this.BackColor = value.BackgroundPlot;
                // NOTE: For the BackColor of this control to affect its background, 
                // you must set the Paint event handler of this control. e.Graphic.Clear(BackColor).

                // Pass the colors down to the child controls.
                foreach (Dortatro.Scope.Presentation.Graph.IGraphControlInterface singleControl in this.graphControls)
                {
                    singleControl.ColorSettings = value;
                }
                this.graphControl.ColorSettings = value;
                this.digitalMeterControl.ColorSettings = value;
                this.ignitionScopeDigitalKVControl.ColorSettings = value;
                this.detailControl.ColorSettings = value;
            }
        }

        /// <summary>
        /// Returns the size of the Plot area contained in the chart.
        /// </summary>
        public System.Drawing.Size PlotSize
        {
            get
            {
                System.Drawing.Size plotSize;
                if (!allInOne)
                {
                    // In grid mode this is the size of the first cell.
                    plotSize = this.graphControls[0].Control.Size;
                }
                else
                {
                    plotSize = this.graphControl.Control.Size;
                }

                return plotSize;
            }
        }

        /// <summary>
        /// Sets the Z Order of the traces. This determines what is displayed when
        /// traces overlap one another. If set to Fore, the fore-most trace will
        /// take prescendence and be shown over the other traces that intersect it.
        /// Otherwise the background-most trace will take precendence.
        /// </summary>
        public Dortatro.Scope.Common.Library.TraceZOrder TraceZOrder
        {
            set
            {
                this.graphControl.TraceZOrder = value;
                foreach (Dortatro.Scope.Presentation.Graph.IGraphControlInterface singleControl in this.graphControls)
                {
                    singleControl.TraceZOrder = value;
                }
            }
        }

        /// <summary>
        /// Sets the Z Order of the cursors. This determines what is displayed when
        /// cursors overlap one another. If set to Fore, the fore-most cursor will
        /// take prescendence and be shown over the other cursors that intersect it.
        /// Otherwise the background-most cursor will take precendence.
        /// </summary>
        public Dortatro.Scope.Common.Library.CursorZOrder CursorZOrder
        {
            set
            {
                this.graphControl.CursorZOrder = value;
                foreach (Dortatro.Scope.Presentation.Graph.IGraphControlInterface singleControl in this.graphControls)
                {
                    singleControl.CursorZOrder = value;
                }
            }
        }

        /// <summary>
        /// The hardware type used by the application.
        /// </summary>
        public Dortatro.Scope.Common.Library.ScopeHardwareType HardwareType
        {
            set
            {
                this.digitalMeterControl.HardwareType = value;
            }
        }

        #endregion
    }
}
