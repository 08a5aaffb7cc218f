/*
 * Frames the plot child control with per-trace scale labels on the left, colored zero-line
 * grabbers on the right, and a row of sweep labels and cursor grabbers along the bottom. It also
 * turns mouse drags on those grabbers into trace and cursor position commands. Setting
 * ScopeSettings measures the label text to size the margins and the grabber arrays, and
 * ResizeGraphPlot then places the plot between those margins. OnPaint redraws every decoration and
 * records each grabber's rectangle, and the mouse handlers hit-test those recorded rectangles.
 * During a drag, positions are held here in pixels; on mouse-up they are converted back to trace
 * or sweep units and handed to the settings commands. Many setters also forward their value to the
 * plot child so both controls stay in step.
 */
using System;
using System.ComponentModel;
using DortaTro.Interfaces.PeripheralManager;
using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Presentation.Interfaces;
using Dortatro.Scope.Common.Library;
using System.Drawing;
using Cursor = Dortatro.Scope.Common.Library.Cursor;

namespace Dortatro.Scope.Presentation.Graph
{
    /// <summary>
    /// Displays a grid inside a LightGray border.
    /// The left margin is 5 pixels wide.
    /// The right margin is 7 pixels wide.
    /// The top and bottom borders are 1 pixel each.
    /// </summary>
    public class GraphControl : UserControl, IGraphControlInterface
    {
        #region Constants

        // Amount of offset of the edges of the outside plot border rectangle from the
        // plot control edges. The purpose of the offset is to leave a border around
        // the plot control.
        private const int PlotBorderOffset = 2;

        // Distance in pixels the ignition sweep text is displayed left from the right
        // edge of the plot.
        private const int SweepTextRightPosition = 210;

        // Width in pixels of the rectangle in which the ignition sweep text is displayed.
        private const int SweepTextRectWidth = 250;

        // Height in pixels of the rectangle in which the ignition sweep text is displayed.
        private const int SweepTextRectHeight = 20;

        // Distance in pixels the ignition sweep text is displayed below the bottom edge of the plot.
        private const int SweepTextBottomPosition = 12;

        // Width in pixels of the graph item icon.
        private const int ZeroLineWidth = 7;

        // Height in pixels of the Cursor item
        private const int CursorLineHeight = 5;

        // Spacing between top of sweep label and plot.
        private const int SweepTopSpacing = 2;

        #endregion Constants

        #region Locals

        /// <summary>
        /// Receives the new trace and cursor positions when a drag ends; the mouse-up handler does
        /// nothing further when this is null.
        /// </summary>
        private IScopeBusinessSettingsCommands settingsCommands;
        /// <summary>
        /// Supplies frame and buffer sizes for the zoom compression used by the sweep labels; while
        /// it is null, no regular sweep labels are measured or drawn.
        /// </summary>
        private IScopePresentationPlaybackCommands playbackCommands;
        /// <summary>
        /// Used to broadcast a cursor's pixel position while it is dragged, and to broadcast the
        /// end of that drag.
        /// </summary>
        private IScopePresentationCommands presentationCommands;
        /// <summary>
        /// Source of the traces, cursors, sweep and ignition data that every drawing method and
        /// mouse handler reads.
        /// </summary>
        private ScopeSettings scopeSettings;
        /// <summary>
        /// OnPaint and the drawing methods read this without a null check, so it must be assigned
        /// before the first paint.
        /// </summary>
        private ColorSettings colorSettings;
        /// <summary>
        /// When null, all enabled traces get labels and grabbers; otherwise only the trace with
        /// this Value is drawn and hit-tested, and LeftMargin is not multiplied by the trace count.
        /// </summary>
        private TraceId displayOnlyTraceId;
        /// <summary>
        /// Number of enabled traces counted in the last ScopeSettings assignment; LeftMargin
        /// multiplies the per-trace column width by it.
        /// </summary>
        private int numberOfTracesDisplayed;

        /// <summary>
        /// Width of one trace's scale-label column, recomputed from the widest label when
        /// ScopeSettings is set; the LeftMargin property is what layout actually uses.
        /// </summary>
        private int leftMargin = 5;
        /// <summary>
        /// Space right of the plot for the zero-line stubs and grabbers, recomputed as the larger
        /// of minZeroGrabberWidth and the widest trace ID.
        /// </summary>
        private int rightMargin = 7;
        /// <summary>
        /// Grid division counts shared with the plot child; they set how many scale labels and
        /// sweep labels are requested and how far apart they are spaced.
        /// </summary>
        private int numberOfVerticalDivisions = 10;
        private int numberOfHorizontalDivisions = 10;
        /// <summary>
        /// Lower bound for rightMargin, so the grabbers keep room even when trace IDs measure
        /// narrow.
        /// </summary>
        private int minZeroGrabberWidth = 45;

        /// <summary>
        /// Size of the widest scale label of any enabled trace, used as the layout box for every
        /// scale label drawn.
        /// </summary>
        private SizeF scaleLabelSize;
        private int scaleLabelSpacing = 3;
        /// <summary>
        /// Pixel-sized font used for all label, ID and sweep text; Dispose releases it and sets it
        /// to null.
        /// </summary>
        private Font fontSweepLabel = new Font("Arial", 14, FontStyle.Bold, GraphicsUnit.Pixel);
        /// <summary>
        /// Widest sweep label measured; each sweep label box is this wide and centered on its grid
        /// line. It stays zero for parade sweeps or when playback commands are missing.
        /// </summary>
        private SizeF sweepLabelSize;
        /// <summary>
        /// Thickness of the top border; the plot child is placed this many pixels below the top of
        /// the control.
        /// </summary>
        private int borderHeight = 1;
        /// <summary>
        /// Height of the sweep label row when labels are shown; it is added to borderHeight to form
        /// SweepLabelHeight.
        /// </summary>
        private int sweepLabelFixedHeight = 20;

        /// <summary>
        /// One hit rectangle per trace, indexed by the trace's position in Traces. DrawZeroLines
        /// rewrites it and MouseDown tests it. The ScopeSettings setter resizes it to the trace
        /// count.
        /// </summary>
        private Rectangle[] zeroLineGrabbers = new Rectangle[4];
        /// <summary>
        /// Widest cursor ID text measured; the cursor grabber is three times this width.
        /// </summary>
        private SizeF cursorIdSize;
        /// <summary>
        /// Widest enabled trace ID text measured; it sets the zero grabber size and takes part in
        /// the right margin.
        /// </summary>
        private SizeF traceIdSize;

        /// <summary>
        /// True from a mouse-down on a cursor grabber until mouse-up; cursorIndex is that cursor's
        /// index in Cursors, which is its Id.Value minus one.
        /// </summary>
        private bool cursorDragging;
        private int cursorIndex;
        /// <summary>
        /// One hit rectangle per cursor, written by DrawCursors and tested by MouseDown; the
        /// ScopeSettings setter resizes it to the cursor count.
        /// </summary>
        private Rectangle[] cursorGrabbers = new Rectangle[2];

        /// <summary>
        /// Cursor drag state pushed in from outside through CursorLinePosition; the position is a
        /// plot-relative pixel, and DrawCursors adds LeftMargin to it.
        /// </summary>
        private bool subscriberCursorDragging;
        private int subscriberCursorDraggingPosition;
        private CursorId subscriberCursorDraggingId;

        /// <summary>
        /// Horizontal offset between the cursor line and the pointer at grab time, so the cursor
        /// keeps that distance rather than jumping to the pointer. A line at x=100 clicked at x=104
        /// gives -4, so a pointer at 150 places the line at 146.
        /// </summary>
        private int grabberClickOffset;

        /// <summary>
        /// Trace drawing order. DrawZeroLines paints from first to last, so the last trace ends on
        /// top, and MouseDown hit-tests from last to first to match what is visible.
        /// </summary>
        private TraceZOrder traceZOrder = new TraceZOrder(new TraceList());

        /// <summary>
        /// Cursor stacking order: painted bottom to top and hit-tested top to bottom.
        /// </summary>
        private CursorZOrder cursorZOrder = new CursorZOrder();

        /// <summary>
        /// Height of the sweep label row: zero when labels are hidden, otherwise borderHeight plus
        /// sweepLabelFixedHeight, which is 21 with the defaults.
        /// </summary>
        private int sweepHeight;
        private bool displaySweepLabels;
        /// <summary>
        /// Zero-grabber drag state. The drag position is a control y pixel clamped to 1 through the
        /// plot height, and DrawZeroLines draws the dragged trace's line there.
        /// </summary>
        private bool zeroGrabberIsDragging;
        private int zeroGrabberDragPosition;
        private TraceId zeroGrabberTraceId;

        private IContainer components;
        /// <summary>
        /// The child control that draws the grid and waveforms; this control positions and sizes it
        /// and paints around it.
        /// </summary>
        private GraphPlotControl graphPlotControl;

        #endregion Locals

        #region Lifecycle

        public GraphControl()
        {
            // Creates graphPlotControl, so it must run before the division counts are pushed to
            // it.
            InitializeComponent();

            // Set the number of times each 
            // grid will be divided.
            graphPlotControl.NumberOfVerticalDivisions = numberOfVerticalDivisions;
            graphPlotControl.NumberOfHorizontalDivisions = numberOfHorizontalDivisions;

            // Drags call Refresh on every mouse move, and double buffering keeps those repeated
            // full repaints from flickering.
            this.DoubleBuffered = true;

            this.MouseDown += new MouseEventHandler(OnGraphControlMouseDown);
            this.MouseUp += new MouseEventHandler(OnGraphControlMouseUp);
            this.MouseMove += new MouseEventHandler(OnGraphControlMouseMove);

            // Until the first paint writes real positions, each grabber is a 1x1 rectangle at the
            // origin.
            InitializeZeroLineGrabberRects();
            InitializeCursorGrabberRects();
        }

        #endregion Lifecycle

        #region Event Callbacks

        /// <summary>
        /// Raises the System.Windows.Forms.Control.Resize event.
        /// </summary>
        /// <param name="e">An Sytem.EventArgs that contains the event data.</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // The plot's position and size depend on the control size, so the plot is laid out
            // again on every resize.
            ResizeGraphPlot();
        }

        /// <summary>
        /// Raises the System.Windows.Forms.Control.Paint event.
        /// </summary>
        /// <param name="e">A System.Windows.Forms.PaintEventArgs that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Drawing order matters: zero lines and cursors come after the border, so their
            // grabbers paint over it.
            DrawScalesLabels(e);
            DrawSweepLabels(e);
            DrawPlotBorder(e);
            DrawZeroLines(e);
            DrawCursors(e);

            // With sweep labels hidden, SweepLabelHeight is zero and the second line lands on the
            // bottom pixel row of the control.
            using (Pen borderPen = new Pen(this.colorSettings.Border, 1))
            {
                // Draw border above sweep labels.
                e.Graphics.DrawLine(borderPen, 0, 0, this.Width - 1, 0);
				
				// Changed to always draw the below sweep label border because when in pbm mode
				// the graph is fully collapsed if the sweep labels are not hidden.
                e.Graphics.DrawLine(borderPen,
                0, this.Height - this.SweepLabelHeight - 1,
                this.Width - 1, this.Height - this.SweepLabelHeight - 1);
            }
        }

        protected void OnGraphControlMouseDown(object sender, MouseEventArgs e)
        {
            // A new press during an active drag is ignored, so the drag target cannot change until
            // mouse-up.
            if (this.ZeroGrabberIsDragging || this.cursorDragging)
            {
                return;
            }

            // Check to see if the mouse was clicked on any of the zero grabbers.
            for (int i = traceZOrder.ZOrder.Count - 1; i >= 0; --i)
            {
                TraceId traceId = traceZOrder.ZOrder[i];
                if (traceId == null)
                {
                    continue;
                }

                // A Z-order entry that matches no trace in the settings is skipped.
                Trace trace = scopeSettings.Traces[traceId];
                if (trace == null || trace.Enabled.Value == false)
                {
                    continue;
                }

                if (this.displayOnlyTraceId != null && this.displayOnlyTraceId.Value != traceId.Value)
                {
                    continue;
                }

                // Grabbers are indexed by position in Traces, the same index DrawZeroLines uses
                // when it stores them.
                int traceIndex = scopeSettings.Traces.IndexOf(trace);
                if (traceIndex >= 0 && traceIndex < this.zeroLineGrabbers.Length)
                {
                    Rectangle zeroLineGrabber = this.zeroLineGrabbers[traceIndex];

                    // On a hit, the drag starts at the pointer's y, and the trace is moved to the
                    // top of the Z order so it draws last and is found first.
                    if (this.zeroLineGrabbers[traceIndex].Contains(e.X, e.Y))
                    {
                        ZeroGrabberIsDragging = true;
                        ZeroGrabberTraceId = trace.Id;
                        ZeroGrabberDragPosition = e.Y;
                        traceZOrder.SetTopmost(trace.Id);
                        return;
                    }
                }
            }

            // Check to see if the mouse was clicked on any cursor grabbers.
            foreach (CursorId cursorId in cursorZOrder.ZOrderTopToBottom)
            {
                // Cursor IDs start at 1 and map to Cursors and cursorGrabbers by ID minus one; IDs
                // outside either collection are skipped.
                int cursorIndex = cursorId.Value - 1;
                if(cursorIndex < 0 || cursorIndex > this.scopeSettings.Cursors.Count - 1 || cursorIndex > this.cursorGrabbers.Length - 1) continue;

                Rectangle cursorGrabber = this.cursorGrabbers[cursorIndex];
                
                // A grab needs a positive sweep length, because converting the cursor's position
                // to pixels divides by Sweep.Seconds.
                if (this.cursorGrabbers[cursorIndex].Contains(e.X, e.Y) && this.scopeSettings.Sweep.Seconds > 0)
                {
                    Cursor cursor = this.scopeSettings.Cursors[cursorIndex];
                    // Converts the cursor position to a plot pixel, proportional to Position over
                    // the sweep length, then shifts it into control coordinates so it can be
                    // compared with e.X.
                    int cursorPosition = (int)(cursor.Position.Value * this.graphPlotControl.PlotSize.Width /
                        scopeSettings.Sweep.Seconds);
                    cursorPosition += this.LeftMargin; // Because plot size does not have margins.

                    // Storing the negated pointer distance lets the move and up handlers compute
                    // e.X plus offset to get the line position.
                    this.grabberClickOffset = -(e.X - cursorPosition);
                    cursorZOrder.MoveToTop(cursorId);
                    this.cursorDragging = true;
                    this.cursorIndex = cursorIndex;
                    return;
                }
            }
        }

        protected void OnGraphControlMouseUp(object sender, MouseEventArgs e)
        {
            // The drag ends here even when the settings are missing or the trace position is not
            // modifiable; in that case nothing is committed.
            if (this.ZeroGrabberIsDragging == true)
            {
                ZeroGrabberIsDragging = false;

                if (this.scopeSettings != null &&
                    this.settingsCommands != null)
                {
                    if (this.graphPlotControl.PlotSize.Height != 0)
                    {
                        // Clamps the release y to 1 through the plot height, so a release outside
                        // the plot still commits a position inside it.
                        int clickPosition = e.Y < 1 ? 1 : e.Y > this.graphPlotControl.PlotSize.Height ? this.graphPlotControl.PlotSize.Height :
                            e.Y;

                        // Turns the y-from-top into height above the plot bottom plus the border.
                        // For a plot 200 high and a release at y=50, this gives (200-50)+1 = 151.
                        clickPosition =
                            (this.graphPlotControl.PlotSize.Height - clickPosition) +
                            this.borderHeight;

                        Trace trace = scopeSettings.Traces[this.ZeroGrabberTraceId];

                        if (trace.IsModifiablePosition)
                        {
                            // Scales pixels to trace units in proportion to the plot height;
                            // continuing the example with FullScaleValue 10, 151*10/200 = 7.55.
                            TracePosition newPosition = new TracePosition(
                                clickPosition * trace.Scale.FullScaleValue / this.graphPlotControl.PlotSize.Height);
                            settingsCommands.SetTracePosition(trace.Id, newPosition);

                            // Tells the plot child where the grabber was released, after the new
                            // position has been sent to the settings commands.
                            this.graphPlotControl.OnTraceGrabberMouseUp(trace.Id, e.Y);
                        }                                
                    }
                }
            }

            if (this.cursorDragging == true)
            {
                this.cursorDragging = false;

                if (this.scopeSettings != null &&
                    this.settingsCommands != null)
                {
                    if (this.graphPlotControl.PlotSize.Height > 0)
                    {
                        // Applies the grab offset, then clamps to the plot. Anything left of
                        // LeftMargin becomes 0, anything past its right edge becomes
                        // PlotSize.Width, and anything else is made plot-relative: with LeftMargin
                        // 36, x=200 gives 164.
                        int cursorPosition = e.X + this.grabberClickOffset;
                        cursorPosition = cursorPosition < this.LeftMargin ? 0 : cursorPosition > this.PlotSize.Width + this.LeftMargin ? this.PlotSize.Width : cursorPosition - this.LeftMargin;
                        Cursor cursor = this.scopeSettings.Cursors[this.cursorIndex];

                        if (cursor.IsModifiablePosition)
                        {
                            // The inverse of MouseDown's conversion: plot pixels scaled back to
                            // sweep seconds in proportion to PlotSize.Width.
                            CursorPosition newPosition = new CursorPosition(
                                cursorPosition * this.scopeSettings.Sweep.Seconds / this.PlotSize.Width);

                            // Broadcasts that the live drag is over before the final position is
                            // committed.
                            this.presentationCommands.CursorLinePosition(false, cursor.Id, 0);

                            settingsCommands.SetCursorPosition(cursor.Id, newPosition);
                        }
                    }
                }
            }
        }

        protected void OnGraphControlMouseMove(object sender, MouseEventArgs e)
        {
            if (this.ZeroGrabberIsDragging == true)
            {
                // Uses the same 1 through plot-height clamp as mouse-up, so the line drawn during
                // the drag matches the position that will be committed.
                int clickPosition = e.Y < 1 ? 1 : e.Y > this.graphPlotControl.PlotSize.Height ? this.graphPlotControl.PlotSize.Height :
                    e.Y;

                ZeroGrabberDragPosition = clickPosition;
            }

            if (this.cursorDragging == true)
            {
                if (this.PlotSize.Width > 0)
                {
                    // Uses the same offset and clamp as mouse-up, giving a plot-relative pixel.
                    int cursorPosition = e.X + this.grabberClickOffset;
                    cursorPosition = cursorPosition < this.LeftMargin ? 0 : cursorPosition > this.PlotSize.Width + this.LeftMargin ? this.PlotSize.Width : cursorPosition - this.LeftMargin;

                    // The broadcast is sent only when Cursors contains the other of the first two
                    // slots; with cursorIndex 0, this needs at least two cursors.
                    int otherIndex = this.cursorIndex == 1 ? 0 : 1;
                    if (otherIndex >= 0 && otherIndex < this.scopeSettings.Cursors.Count)
                    {
                        CursorPosition newValue = new CursorPosition(cursorPosition * this.scopeSettings.Sweep.Seconds /
                            this.PlotSize.Width);

                        // Broadcasts the plot-relative pixel of the dragged cursor to subscribers,
                        // which can include this control through CursorLinePosition.
                        this.presentationCommands.CursorLinePosition(true, this.scopeSettings.Cursors[this.cursorIndex].Id, cursorPosition);
                    }
                }
            }

            if (this.ZeroGrabberIsDragging == true || this.cursorDragging == true)
            {
                // Refresh repaints synchronously, so the dragged line or cursor follows the
                // pointer without waiting for the message queue.
                this.Refresh();
            }
        }

        #endregion Event Callbacks

        #region IGraphControlInterface Properties

        public void IsViewerRestricted(Dortatro.Scope.Common.Library.ScopeInstanceType instanceType, bool isViewerRestricted)
        {
            graphPlotControl.IsViewerRestricted(instanceType, isViewerRestricted);
        }

        public void PeripheralCommState(PeripheralCommunicationState peripheralCommState)
        {
            graphPlotControl.PeripheralCommState(peripheralCommState);
        }

        public void ZoomLinePosition(bool drag, int position)
        {
            graphPlotControl.ZoomLinePosition(drag, position);
        }

        /// <summary>
        /// Records an externally reported cursor drag so DrawCursors draws that cursor at the
        /// reported pixel. A call with drag false only clears the flag, and the next paint falls
        /// back to the stored position.
        /// </summary>
        public void CursorLinePosition(bool drag, CursorId id, int position)
        {
            subscriberCursorDragging = drag;
            if (subscriberCursorDragging)
            {
                subscriberCursorDraggingId = id;
                subscriberCursorDraggingPosition = position;
                this.Refresh();
            }
            graphPlotControl.CursorLinePosition(drag, id, position);
        }

        #endregion IGraphControlInterface Properties

        #region Internal Methods

        /// <summary>
        /// Puts the plot below the top border and between the margins. A 600x300 control with
        /// LeftMargin 36, RightMargin 45 and sweep labels shown gives a plot of 519 by 300-21-2 =
        /// 277.
        /// </summary>
        protected void ResizeGraphPlot()
        {
            graphPlotControl.Location = new Point(
                LeftMargin,
                this.borderHeight);

            graphPlotControl.Size = new Size(
                this.Size.Width - (LeftMargin + RightMargin),
                this.Size.Height - SweepLabelHeight - PlotBorderOffset * borderHeight);
        }

        /// <summary>
        /// Draws each enabled trace's scale labels in that trace's color, taken from
        /// colorSettings.Traces by the trace's index in Traces.
        /// </summary>
        protected void DrawScalesLabels(PaintEventArgs e)
        {
            if (this.scopeSettings == null)
                return;

            if (this.scopeSettings.Traces == null)
                return;
            
            int traceCount = 0;
            for( int traceIndex = 0 ; traceIndex < scopeSettings.Traces.Count ; traceIndex++ )
            {
                Trace trace = this.scopeSettings.Traces[traceIndex];

                if (this.displayOnlyTraceId != null &&
                    this.displayOnlyTraceId.Value != trace.Id.Value)
                {
                    continue;                
                }

                if (trace.Enabled.Value == false)
                {
                    continue;
                }

                using (SolidBrush traceBrush = new SolidBrush(this.colorSettings.Traces[traceIndex]))
                {
                    using (StringFormat stringFormat = new StringFormat())
                    {
                        stringFormat.Alignment = StringAlignment.Far;

                        // Find the trace position in pixels, relative to the bottom of the winodow, and 
                        // add the offset to move it to the plot's origin.
                        float tracePosition = (float)(trace.Position.Value * this.PlotSize.Height /
                            trace.Scale.FullScaleValue);
                        float verticalSpacing = (float)(this.PlotSize.Height) / (float)numberOfVerticalDivisions;
                        // Flips to a y measured from the top and adds the top border. With a plot
                        // 200 high, Position 5 and full scale 10, the height is 100 and y =
                        // 199-100+1 = 100.
                        tracePosition = (this.PlotSize.Height - 1) - tracePosition;
                        tracePosition += this.TopMargin;

                        float firstHorizontalPosition = 0;
                        // With all traces shown, each displayed trace gets its own column
                        // leftMargin wide; the second displayed trace starts at x = leftMargin.
                        if (this.displayOnlyTraceId == null)
                        {
                            // If we are drawing more than one trace, show them horizontally adjacent
                            // to each other.
                            firstHorizontalPosition = this.leftMargin * traceCount++;
                        }
                        // The label at index numberOfVerticalDivisions sits on the trace's zero
                        // line. Going down uses increasing indices from there, and going up uses
                        // decreasing indices from one less.
                        string[] scaleLabels = trace.Scale.CreateScaleLabels(numberOfVerticalDivisions);

                        if (scaleLabels.Length > 0)
                        {
                            // yPosition is the horizontal scale line position in pixels.
                            float yPosition = tracePosition;
                            // index is the scale label index.
                            int index = this.numberOfVerticalDivisions;

                            // Go down from tracePosition until either we are lower in the
                            // grid than the plot or we have displayed all of the scale labels.
                            while (yPosition <= this.Height && index >= 0 && index < scaleLabels.Length)
                            {
                                // Each label box is centered vertically on its grid line by
                                // shifting it up half the font height.
                                RectangleF textPosition = new RectangleF(new PointF(firstHorizontalPosition,
                                    yPosition - (fontSweepLabel.GetHeight() / 2)), this.scaleLabelSize);

                                // With the sweep row visible, labels below the plot bottom are not
                                // drawn, and a label that straddles the bottom is cut short just
                                // above it.
                                if (this.SweepLabelHeight > 0)
                                {
                                    int plotBottom = this.Height - this.SweepLabelHeight;
                                    if (textPosition.Y > plotBottom)
                                    {
                                        break;
                                    }

                                    if (textPosition.Y + textPosition.Height > plotBottom)
                                    {
                                        textPosition.Height = plotBottom - textPosition.Y - 1;
                                    }
                                }

                                e.Graphics.DrawString(scaleLabels[index++],
                                    fontSweepLabel, traceBrush, textPosition, stringFormat);

                                yPosition += verticalSpacing;
                            }

                            // Go up from tracePosition.
                            yPosition = tracePosition - verticalSpacing;
                            index = this.numberOfVerticalDivisions - 1;
                            // The upward pass stops at the top of the control or when the index
                            // drops below zero.
                            while (yPosition >= 0 && index >= 0 && index < scaleLabels.Length)
                            {
                                RectangleF textPosition = new RectangleF(new PointF(firstHorizontalPosition,
                                    yPosition - (fontSweepLabel.GetHeight() / 2)), this.scaleLabelSize);

                                e.Graphics.DrawString(scaleLabels[index--],
                                    fontSweepLabel, traceBrush, textPosition, stringFormat);

                                yPosition -= verticalSpacing;

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the bottom label row: cylinder numbers for parade sweeps, or sweep values with
        /// units otherwise. Nothing is drawn when sweep labels are hidden.
        /// </summary>
        protected void DrawSweepLabels(PaintEventArgs e)
        {
            if (this.scopeSettings == null)
                return;
            if (this.scopeSettings.Sweep == null)
                return;
            if (this.displaySweepLabels == false)
                return;

            Sweep sweep = this.scopeSettings.Sweep;
            float horizontalPosition = 0;
            float horizontalSpacing = 0;
            int verticalPosition = 0;

            RectangleF textPosition;
            // The brush is created outside the using blocks, so the finally block disposes it on
            // every path.
            Brush textBrush = new SolidBrush(this.colorSettings.Border);
            try
            {
                using (StringFormat stringFormat = new StringFormat())
                {
                    stringFormat.Alignment = StringAlignment.Center;
                    stringFormat.LineAlignment = StringAlignment.Near;

                    // When capturing, show sweep labels as cylinder numbers
                    if (sweep.IsIgnitionParadeSweep() == true)
                    {
                        // Labels start at the plot's left edge and step by one grid division, each
                        // box centered on its grid line.
                        horizontalSpacing = (float)this.PlotSize.Width / (float)numberOfHorizontalDivisions;
                        horizontalPosition = this.LeftMargin;
                        verticalPosition = this.Height - this.SweepLabelHeight + borderHeight + SweepTopSpacing;

                        char[] delim = { ' ' };
                        // The firing order is split on single spaces, and one entry is needed for
                        // each horizontal division. A compact order is expanded to its spaced built-in entry first.
                        String firingOrder = scopeSettings.Ignition.FiringOrder;
                        // Example: a compact order such as "1342" is replaced by the built-in text
                        // whose spaces-removed form matches, such as "1 3 4 2"; if nothing
                        // matches, the order is left as it is.
                        if (firingOrder.IndexOf(' ') < 0)
                        {
                            firingOrder = Array.Find(scopeSettings.Ignition.GetFiringOrderTexts(), text => text.Replace(" ", "") == firingOrder) ?? firingOrder;
                        }
                        // Splitting on single spaces gives one firing-order entry per division,
                        // read by division index below.
                        String[] firingOrderArray = firingOrder.Split(delim);
                        String fullText = String.Empty;

                        // When Waste Spark\ signal is selected fire orders would be in the order of 
                        // e.g.,1, 3, 4, 2 for Four Cylinder and 1, 5, 8, 4, 3, 6, 7, 2 for Eight Cylinder this needs to be changed 
                        // to show it as a combined value like 1/3,4/2 for Four Cylinder and 1/5,8/4,3/6,7/2 for Eight Cylinder.
                        if (scopeSettings.Ignition.IgnitionType == Dortatro.Scope.Common.Library.Ignition.Type.WasteSpark)
                        {
                            for (int horzDivisionIndex = 0; horzDivisionIndex < numberOfHorizontalDivisions; horzDivisionIndex++)
                            {
                                textPosition = new RectangleF(horizontalPosition - (sweepLabelSize.Width / 2), verticalPosition,
                                  sweepLabelSize.Width, sweepLabelSize.Height);

                                // Pairs each division with the entry half the division count away.
                                // With 10 divisions, index 2 shows entries 2 and 7, and index 7
                                // shows entries 7 and 2.
                                if (horzDivisionIndex < numberOfHorizontalDivisions / 2)
                                {
                                    fullText = firingOrderArray[horzDivisionIndex] + "/" + firingOrderArray[horzDivisionIndex + numberOfHorizontalDivisions / 2];
                                    e.Graphics.DrawString(fullText, fontSweepLabel, textBrush, textPosition);
                                    horizontalPosition += horizontalSpacing;
                                }
                                else
                                {
                                    fullText = firingOrderArray[horzDivisionIndex] + "/" + firingOrderArray[horzDivisionIndex - numberOfHorizontalDivisions / 2];
                                    e.Graphics.DrawString(fullText, fontSweepLabel, textBrush, textPosition);
                                    horizontalPosition += horizontalSpacing;
                                }
                            }
                        }
                        else
                        {
                            for (int horzDivisionIndex = 0; horzDivisionIndex < numberOfHorizontalDivisions; horzDivisionIndex++)
                            {
                                textPosition = new RectangleF(horizontalPosition - (sweepLabelSize.Width / 2), verticalPosition,
                                  sweepLabelSize.Width, sweepLabelSize.Height);

                                e.Graphics.DrawString(firingOrderArray[horzDivisionIndex], fontSweepLabel, textBrush, textPosition);
                                horizontalPosition += horizontalSpacing;
                            }
                        }
                    }
                    else
                    {
                        // When not capturing, show regular sweep labels.
                        using (Pen borderPen = new Pen(this.colorSettings.Border, 1))
                        {
                            // Changed to always draw the below sweep label border because when in pbm mode
                            // the graph is fully collapsed if the sweep labels are not hidden.
                            e.Graphics.DrawLine(borderPen, 0, this.Height - this.SweepLabelHeight, this.Width - 1, this.Height - this.SweepLabelHeight);
                        }

                        // Regular labels use the same start and spacing as parade labels, but with
                        // one label per grid line, including both edges.
                        horizontalSpacing = (float)this.PlotSize.Width / (float)numberOfHorizontalDivisions;
                        horizontalPosition = this.LeftMargin;
                        verticalPosition = this.Height - this.SweepLabelHeight + borderHeight + SweepTopSpacing;

                        if (this.playbackCommands != null)
                        {
                            BufferPosition frameSize = this.playbackCommands.FrameSize;
                            BufferPosition bufferSize = this.playbackCommands.BufferSize;

                            // The zoom compression lets the labels show the time or degree span
                            // actually visible at the current zoom.
                            double zoomFactor = this.scopeSettings.ZoomFactor.Compression(frameSize, bufferSize);

                            string[] sweepLabelPositions = sweep.CreateSweepLabels(numberOfHorizontalDivisions, zoomFactor);

                            // Runs numberOfHorizontalDivisions + 1 times, so the label array must
                            // hold at least that many entries.
                            for (int horzDivisionIndex = 0; horzDivisionIndex <= numberOfHorizontalDivisions; horzDivisionIndex++)
                            {
                                textPosition = new RectangleF(horizontalPosition - (sweepLabelSize.Width / 2), verticalPosition,
                                  sweepLabelSize.Width, sweepLabelSize.Height);

                                // Draw the sweep label (e.g. time or degree)
                                if (horzDivisionIndex == numberOfHorizontalDivisions)
                                {
                                    // Draw the sweep units after the last label.
                                    stringFormat.Alignment = StringAlignment.Near;
                                    // The last label is left-aligned, moved 10 pixels left and
                                    // widened to the control's right edge, so the units text fits
                                    // after the value.
                                    textPosition.X -= 10;
                                    textPosition.Width = this.Width - textPosition.X - 1;
                                    e.Graphics.DrawString(sweepLabelPositions[horzDivisionIndex] +
                                        " " + sweep.Units, fontSweepLabel, textBrush, textPosition, stringFormat);
                                }
                                else
                                {
                                    e.Graphics.DrawString(sweepLabelPositions[horzDivisionIndex],
                                        fontSweepLabel, textBrush, textPosition, stringFormat);
                                }

                                horizontalPosition += horizontalSpacing;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (textBrush != null)
                {
                    textBrush.Dispose();
                }
            }
        }

        /// <summary>
        /// Draws the sweep name in a fixed-size box at the bottom right, with bottom-right
        /// alignment, and only for ignition sweeps; cylinder sweeps are prefixed with the selected
        /// cylinder number.
        /// </summary>
        protected void DrawSweepName(PaintEventArgs e)
        {
            float horizontalPosition = 0;
            float verticalPosition = 0;

            RectangleF textPosition;

            String textDisplay = String.Empty;

            Sweep sweep = this.scopeSettings.Sweep;

            if (sweep.IsIgnitionSweep() == true)
            {
                // The box's left edge sits SweepTextRightPosition pixels left of the plot's right
                // edge, and its top sits SweepTextBottomPosition below the top of the sweep label
                // row.
                horizontalPosition = this.LeftMargin + this.PlotSize.Width - SweepTextRightPosition;
                verticalPosition = this.Height - this.SweepLabelHeight + borderHeight + SweepTopSpacing + SweepTextBottomPosition;
                textPosition = new RectangleF(horizontalPosition, verticalPosition,
                  SweepTextRectWidth, SweepTextRectHeight);

                Brush textBrush = new SolidBrush(this.colorSettings.Border);
                try
                {
                    using (StringFormat stringFormat = new StringFormat())
                    {
                        stringFormat.Alignment = StringAlignment.Far;
                        stringFormat.LineAlignment = StringAlignment.Far;

                        if (sweep.IsIgnitionCylinderSweep() == true)
                        {
                            textDisplay = this.scopeSettings.SelectedTriggers.CylinderNumber + " " + sweep.Name;
                            e.Graphics.DrawString(textDisplay,
                                    fontSweepLabel, textBrush, textPosition, stringFormat);
                        }
                        else
                        {
                            e.Graphics.DrawString(sweep.Name,
                                fontSweepLabel, textBrush, textPosition, stringFormat);
                        }
                    }
                }
                finally
                {
                    if (textBrush != null)
                    {
                        textBrush.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Draws each enabled trace's zero-line stub and ID grabber in Z order, so later traces
        /// cover earlier ones, and stores each grabber rectangle for hit-testing.
        /// </summary>
        protected void DrawZeroLines(PaintEventArgs e)
        {
            if (this.scopeSettings == null || 
                this.scopeSettings.Traces == null)
            {
                return;
            }

            foreach (TraceId traceId in traceZOrder.ZOrder)
            {
                Trace trace = this.scopeSettings.Traces[traceId];
                if (trace == null)
                {
                    continue;
                }

                if (this.displayOnlyTraceId != null &&
                    this.displayOnlyTraceId.Value != trace.Id.Value)
                {
                    continue;
                }

                if (trace.Enabled.Value == false)
                {
                    continue;
                }

                int traceIndex = this.scopeSettings.Traces.IndexOf(trace);

                using (Pen tracePen = new Pen(this.colorSettings.Traces[traceIndex]))
                {
                    using (SolidBrush traceBrush = new SolidBrush(this.colorSettings.Traces[traceIndex]))
                    {
                        using (StringFormat stringFormat = new StringFormat())
                        {
                            stringFormat.Alignment = StringAlignment.Center;
                            stringFormat.LineAlignment = StringAlignment.Center;

                            int iconRightPosition = this.LeftMargin + this.PlotSize.Width;
                            int traceHeightFromBottom = 0;
                            // The line's y comes from this control's own drag, from a drag inside
                            // the plot child (whose plot-relative y is shifted by the border), or
                            // otherwise from the trace's stored position.
                            if (ZeroGrabberIsDragging &&
                                trace.Id.Value == ZeroGrabberTraceId.Value)
                            {
                                traceHeightFromBottom = ZeroGrabberDragPosition;
                            }
                            else if (graphPlotControl.PlotZeroLineIsDragging &&
                                trace.Id.Value == graphPlotControl.PlotZeroLineTraceId.Value)
                            {
                                traceHeightFromBottom = graphPlotControl.PlotZeroLineDragPosition +
                                    this.borderHeight;
                            }
                            else
                            {
                                // A zero full scale is treated as 1 to avoid dividing by zero.
                                double fullScale = trace.Scale.FullScaleValue == 0 ? 1 : trace.Scale.FullScaleValue;
                                // Uses height minus one, so full scale lands on the top plot row.
                                // For height 200, Position 2.5 and full scale 10: 2.5*199/10 = 49,
                                // and y = 199-49+1 = 151.
                                traceHeightFromBottom = (int)(trace.Position.Value * (this.graphPlotControl.PlotSize.Height - 1) /
                                    fullScale);
                                traceHeightFromBottom = (this.graphPlotControl.PlotSize.Height - 1) - 
                                    traceHeightFromBottom;
                                traceHeightFromBottom += this.borderHeight;
                            }

                            // The stub runs ZeroLineWidth pixels to the right of the plot's right
                            // edge.
                            e.Graphics.DrawLine(tracePen,
                                iconRightPosition, traceHeightFromBottom,
                                iconRightPosition + ZeroLineWidth, traceHeightFromBottom);

                            int zeroIndex = this.scopeSettings.Traces.IndexOf(trace);

                            // Traces whose index lies outside the grabber array get a stub but no
                            // grabber.
                            if (zeroIndex < this.zeroLineGrabbers.Length)
                            {
                                // Centers the grabber on the line, then clamps it so it stays
                                // within the plot's vertical extent.
                                int labelTopPosition = traceHeightFromBottom - (int)(this.traceIdSize.Height / 2);
                                if (labelTopPosition < 0)
                                {
                                    // Label is too tall and would extend past the top of the plot area, so shift it down slightly.
                                    labelTopPosition = 0;
                                }
                                else if (labelTopPosition + (int)this.traceIdSize.Height > this.graphPlotControl.PlotSize.Height)
                                {
                                    // Label is too tall and would extend past the bottom of the plot area, so shift it up slightly.
                                    labelTopPosition = this.graphPlotControl.PlotSize.Height - (int)this.traceIdSize.Height + 1;
                                }

                                // The grabber starts at the end of the stub and is 16 pixels wider
                                // than the widest trace ID, so it is the same size for every
                                // trace.
                                this.zeroLineGrabbers[zeroIndex] = new Rectangle(
                                    iconRightPosition + ZeroLineWidth, labelTopPosition,
                                    (int)this.traceIdSize.Width + 16,
                                    (int)this.traceIdSize.Height);

                                e.Graphics.FillRectangle(traceBrush, this.zeroLineGrabbers[zeroIndex]);
                                e.Graphics.DrawString(trace.Id.Value.ToString(),
                                    fontSweepLabel, Brushes.Black, this.zeroLineGrabbers[zeroIndex],
                                    stringFormat);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a short tick and a numbered grabber for each enabled cursor at the top of the
        /// sweep label row. Cursors are drawn bottom to top so the topmost ends last, and each
        /// grabber rectangle is stored for hit-testing.
        /// </summary>
        protected void DrawCursors(PaintEventArgs e)
        {
            // The ID text uses the RGB complement of the cursor color for contrast; a cursor color
            // of (255,0,0) gives text (0,255,255).
            Color secondaryCursorColor = Color.FromArgb(255 - this.colorSettings.Cursor.R,
                255 - this.colorSettings.Cursor.G, 255 - this.colorSettings.Cursor.B);
            Pen tracePen = new Pen(this.colorSettings.Cursor);
            try
            {
                using (SolidBrush primaryCursorTextBrush = new SolidBrush(this.colorSettings.Cursor))
                {
                    using (SolidBrush secondaryCursorTextBrush = new SolidBrush(secondaryCursorColor))
                    {
                        using (StringFormat stringFormat = new StringFormat())
                        {
                            stringFormat.Alignment = StringAlignment.Center;

                            // Cursors live in the sweep label row, so none are drawn or refreshed
                            // while that row is hidden.
                            if (this.DisplaySweepLabels && this.scopeSettings != null && this.scopeSettings.Cursors != null)
                            {
                                int verticalPosition = this.Height - SweepLabelHeight + this.borderHeight;

                                foreach (CursorId cursorId in this.cursorZOrder.ZOrderBottomToTop)
                                {
                                    int cursorIndex = cursorId.Value - 1;
                                    if(cursorIndex < 0 || cursorIndex > this.scopeSettings.Cursors.Count - 1 || cursorIndex > this.cursorGrabbers.Length - 1) continue;

                                    Cursor cursor = this.scopeSettings.Cursors[cursorIndex];
                                    if (cursor.Enabled.Value == false)
                                    {
                                        continue;
                                    }

                                    int cursorPosition = 0;
                                    // An externally reported drag for this cursor overrides its
                                    // stored position.
                                    if (this.subscriberCursorDragging &&
                                        this.subscriberCursorDraggingId != null &&
                                        cursor.Id.Value == this.subscriberCursorDraggingId.Value)
                                    {
                                        cursorPosition = this.subscriberCursorDraggingPosition;
                                    }
                                    else if (this.scopeSettings.Sweep.Seconds > 0)
                                    {
                                        cursorPosition = (int)(cursor.Position.Value * this.PlotSize.Width /
                                            this.scopeSettings.Sweep.Seconds);
                                    }
                                    cursorPosition += this.LeftMargin; // Because plot size does not have margins.

                                    e.Graphics.DrawLine(tracePen,
                                        cursorPosition, verticalPosition,
                                        cursorPosition, verticalPosition + 2);

                                    // The grabber is three ID-widths wide, centered on the cursor
                                    // line, and sits just below the tick.
                                    this.cursorGrabbers[cursorIndex] = new Rectangle(
                                        cursorPosition - (int)(this.cursorIdSize.Width * 1.5), verticalPosition + 2,
                                        (int)this.cursorIdSize.Width * 3, (int)this.cursorIdSize.Height);

                                    e.Graphics.FillRectangle(primaryCursorTextBrush, this.cursorGrabbers[cursorIndex]);
                                    e.Graphics.DrawString(cursor.Id.Value.ToString(), fontSweepLabel,
                                        secondaryCursorTextBrush, this.cursorGrabbers[cursorIndex], stringFormat);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (tracePen != null)
                {
                    tracePen.Dispose();
                }
            }
        }

        protected void DrawPlotBorder(PaintEventArgs e)
        {
            // The rectangle starts PlotBorderOffset pixels left of the plot and is that much wider
            // than it, so it leaves a gap on the plot's left side.
            using(Pen borderPen = new Pen(this.colorSettings.Border))
            {
                e.Graphics.DrawRectangle(borderPen,
                        this.LeftMargin - PlotBorderOffset,
                        this.borderHeight,
                        this.graphPlotControl.Width+PlotBorderOffset,
                        this.graphPlotControl.Height);

            }
        }

        #endregion Internal Methods

        #region Internal Properties

        /// <summary>
        /// Resets every zero grabber to a 1x1 rectangle at the origin; it is used after
        /// construction and after the array is resized.
        /// </summary>
        private void InitializeZeroLineGrabberRects()
        {
            for (int i = 0; i < this.zeroLineGrabbers.Length; i++)
            {
                this.zeroLineGrabbers[i] = new Rectangle(0, 0, 1, 1);
            }
        }

        /// <summary>
        /// Resets every cursor grabber to a 1x1 rectangle at the origin.
        /// </summary>
        private void InitializeCursorGrabberRects()
        {
            for (int i = 0; i < this.cursorGrabbers.Length; i++)
            {
                this.cursorGrabbers[i] = new Rectangle(0, 0, 1, 1);
            }
        }

        #endregion Internal Properties

        #region IGraphControlInterface implementation
        /// <summary>
        /// Used to tell whether real hardware is connected.
        /// </summary>
        public void IsHardwareFound(bool isHardwareFound)
        {
            graphPlotControl.IsHardwareFound(isHardwareFound);
        }

        /// <summary>
        /// A reference to the scope business object that handles all actions that alter
        /// settings.
        /// </summary>
        public IScopeBusinessSettingsCommands SettingsCommands
        {
            // Kept here for committing drag results, and passed to the plot child as well.
            set
            {
                settingsCommands = value;
                graphPlotControl.SettingsCommands = value;
            }
        }

        /// <summary>
        /// A reference to the scope business object that handles playback.
        /// </summary>
        public IScopePresentationPlaybackCommands PlaybackCommands
        {
            set
            {
                playbackCommands = value;
                graphPlotControl.PlaybackCommands = value;
            }
        }

        /// <summary>
        /// A reference to the scope business object that handles general scope functions.
        /// </summary>
        public IScopePresentationCommands PresentationCommands
        {
            set
            {
                presentationCommands = value;
                graphPlotControl.ScopePresentationCommands = value;
            }
        }

        /// <summary>
        /// Gets and sets the instance of ScopeSettings that holds the current scope settings.
        /// </summary>
        public ScopeSettings ScopeSettings
        {
            // Forwards the settings, then measures the label and ID text to recompute the margins,
            // resizes the grabber arrays, and lays out the plot again.
            set
            {
                scopeSettings = value;
                graphPlotControl.ScopeSettings = scopeSettings;

                // CreateGraphics needs a live control, so a disposed control stops after
                // forwarding the settings.
                if (this.IsDisposed == true)
                    return;

                Graphics graphics = this.CreateGraphics();

                // Counts and maximum sizes are rebuilt from scratch over the enabled traces only.
                this.numberOfTracesDisplayed = 0; 
                this.scaleLabelSize.Width = 0;
                this.scaleLabelSize.Height = 0;
                this.traceIdSize.Width = 0;
                this.traceIdSize.Height = 0;
                foreach (Trace trace in scopeSettings.Traces)
                {
                    if (trace.Enabled.Value == true)
                    {
                        this.numberOfTracesDisplayed++;
                        string[] scaleLabels = trace.Scale.CreateScaleLabels(numberOfVerticalDivisions);
                        for (int labelIndex = 0; labelIndex < scaleLabels.Length; labelIndex++)
                        {
                            SizeF currentLabelSize = graphics.MeasureString(scaleLabels[labelIndex], fontSweepLabel);
                            
                            if (currentLabelSize.Width > this.scaleLabelSize.Width)
                            {
                                this.scaleLabelSize = currentLabelSize;
                            }
                        }

                        SizeF currentIdSize = graphics.MeasureString(trace.Id.Value.ToString(), fontSweepLabel);
                        if (currentIdSize.Width > this.traceIdSize.Width)
                        {
                            this.traceIdSize = currentIdSize;
                        }
                    }
                }

                // One trace column is the widest scale label plus spacing on both sides; a
                // 30-pixel label gives 2*3+30 = 36.
                this.leftMargin = 2 * this.scaleLabelSpacing + (int)this.scaleLabelSize.Width;

                rightMargin = Math.Max(this.minZeroGrabberWidth, (int)this.traceIdSize.Width);

                this.sweepLabelSize.Width = 0;
                this.sweepLabelSize.Height = 0;

                // Sweep labels are measured only when playback commands exist and the sweep is not
                // a parade sweep; otherwise sweepLabelSize stays zero.
                if (this.playbackCommands != null)
                {
                    BufferPosition frameSize = this.playbackCommands.FrameSize;
                    BufferPosition bufferSize = this.playbackCommands.BufferSize;

                    double zoomFactor = this.scopeSettings.ZoomFactor.Compression(frameSize, bufferSize);

                    if (scopeSettings.Sweep.IsIgnitionParadeSweep() == false)
                    {
                        string[] sweepLabels = scopeSettings.Sweep.CreateSweepLabels(numberOfHorizontalDivisions, zoomFactor);
                        for (int sweepLabelIndex = 0; sweepLabelIndex <= numberOfHorizontalDivisions; sweepLabelIndex++)
                        {
                            SizeF currentLabelSize = graphics.MeasureString(sweepLabels[sweepLabelIndex], fontSweepLabel);
                            if (currentLabelSize.Width > this.sweepLabelSize.Width)
                            {
                                this.sweepLabelSize = currentLabelSize;
                            }
                        }
                    }
                }

                foreach (Cursor cursor in scopeSettings.Cursors)
                {
                    SizeF currentIdSize = graphics.MeasureString(cursor.Id.Value.ToString(), fontSweepLabel);
                    if (currentIdSize.Width > this.cursorIdSize.Width)
                    {
                        this.cursorIdSize = currentIdSize;
                    }
                }
                graphics.Dispose();

                // The grabber arrays are replaced only when the count changes; otherwise the
                // rectangles from the last paint remain.
                if (scopeSettings.Traces.Count != this.zeroLineGrabbers.Length)
                {
                    this.zeroLineGrabbers = new Rectangle[scopeSettings.Traces.Count];
                    this.InitializeZeroLineGrabberRects();
                }

                if (scopeSettings.Cursors.Count != this.cursorGrabbers.Length)
                {
                    this.cursorGrabbers = new Rectangle[scopeSettings.Cursors.Count];
                    this.InitializeCursorGrabberRects();
                }
                

                // Both margins may have changed, so the control is invalidated and the plot is
                // placed again.
                this.Invalidate();
                ResizeGraphPlot();
            }
        }

        /// <summary>
        /// Gets and sets the SysId value of the only trace to be displayed.
        /// This is used to show traces one at a time when in single trace mode.
        /// Set to null to display all traces.
        /// </summary>
        public TraceId DisplayOnlyTraceId
        {
            // LeftMargin depends on whether a single trace is shown, so the plot is laid out
            // again.
            set
            {
                displayOnlyTraceId = value;

                graphPlotControl.DisplayOnlyTraceId = value;

                ResizeGraphPlot();
            }
        }

        public  bool Ticks
        {
            get { return graphPlotControl.Ticks; }
            set { graphPlotControl.Ticks = value; }
        }

        public  int NumberOfVerticalDivisions
        {
            set
            {
                numberOfVerticalDivisions = value;
                graphPlotControl.NumberOfVerticalDivisions = value;
            }
        }

        public  int NumberOfHorizontalDivisions
        {
            set
            {
                numberOfHorizontalDivisions = value;
                graphPlotControl.NumberOfHorizontalDivisions = value;
            }
        }

        /// <summary>
        /// Shares numberOfHorizontalDivisions with NumberOfHorizontalDivisions, but its setter
        /// updates only this control's copy.
        /// </summary>
        public  int NumberOfSweepTicks
        {
            get
            {
                return numberOfHorizontalDivisions;
            }
            set
            {
                numberOfHorizontalDivisions = value;
            }
        }

        public  bool Grid
        {
            get { return graphPlotControl.Grid; }
            set { graphPlotControl.Grid = value; }
        }

        public  WaveformList Waveforms
        {
            get { return graphPlotControl.Waveforms; }
            set { graphPlotControl.Waveforms = value; }
        }

        /// <summary>
        /// A reference to the graph as a control.
        /// </summary>
        public Control Control
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// The size of the drawing area.
        /// </summary>
        public Size PlotSize
        {
            // The plot child's size, which excludes the margins and the sweep label row.
            get { return graphPlotControl.Size; }
        }

        /// <summary>
        /// The set of colors to use in different controls.
        /// </summary>
        public ColorSettings ColorSettings
        {
            // Sets this control's background to the plot background color, then passes the
            // settings to the plot child.
            set
            {
                colorSettings = value;
                this.BackColor = this.colorSettings.BackgroundPlot;

                graphPlotControl.ColorSettings = colorSettings;
            }
        }

        public RpmValueList RpmDataUpdate
        {
            set { graphPlotControl.RpmDataUpdate = value; }
        }

        public bool RpmVisible
        {
            get { return graphPlotControl.RpmVisible; }
            set { graphPlotControl.RpmVisible = value; }
        }

        public bool DigitalISVisible
        {
            set { graphPlotControl.DigitalISVisible = value; }
        }

        /// <summary>
        /// With all traces shown, this is the per-trace column width times the number of enabled
        /// traces, for example 36*3 = 108; with one trace selected it is a single column.
        /// </summary>
        public int LeftMargin
        {
            get
            {
                int localLeftMargin = leftMargin;
                if (this.displayOnlyTraceId == null &&
                    this.scopeSettings != null &&
                    this.scopeSettings.Traces != null)
                {
                    localLeftMargin = localLeftMargin * this.numberOfTracesDisplayed;
                }

                return localLeftMargin;
            }
        }

        protected int TopMargin
        {
            get { return borderHeight; }
        }

        protected int BottomMargin
        {
            get { return SweepLabelHeight + borderHeight; }
        }

        protected int RightMargin
        {
            get { return rightMargin; }
        }

        public bool DisplaySweepLabels
        {
            get { return displaySweepLabels; }
            set
            {
                displaySweepLabels = value;
                // Changing this alters SweepLabelHeight, which ResizeGraphPlot and every drawing
                // method use for the bottom row.
                sweepHeight = value ? borderHeight + sweepLabelFixedHeight : 0;
            }
        }

        public  int SweepLabelHeight
        {
            get { return sweepHeight; }
        }

        public bool ZeroGrabberIsDragging
        {
            get
            {
                return zeroGrabberIsDragging;
            }
            set
            {
                zeroGrabberIsDragging = value;
            }
        }

        public int ZeroGrabberDragPosition
        {
            get
            {
                return zeroGrabberDragPosition;
            }
            set
            {
                zeroGrabberDragPosition = value;
            }
        }

        public TraceId ZeroGrabberTraceId
        {
            get
            {
                return this.zeroGrabberTraceId;
            }

            set
            {
                this.zeroGrabberTraceId = value;
            }
        }

        /// <summary>
        /// The distance from the top of the control to the plot, equal to the top border height.
        /// </summary>
        public  int MarginToPlotWindow
        {
            get { return borderHeight; }
        }

        public GraphPlotControl GraphPlotControl
        {
            get { return graphPlotControl; }
            set { graphPlotControl = value; }
        }

        public TraceZOrder TraceZOrder
        {
            set
            {
                // The same instance is passed to the plot child, so SetTopmost during a grab also
                // reorders the plot's traces.
                this.traceZOrder = value;
                this.graphPlotControl.TraceOrder = value;
            }
        }

        public CursorZOrder CursorZOrder
        {
            get { return this.cursorZOrder; }

            set
            {
                // Moves the change subscription from the old instance to the new one, so only the
                // current order triggers repaints.
                if (this.cursorZOrder != null)
                {
                    this.cursorZOrder.CursorZOrderChanged -= new CursorZOrderChangedEventHandler(OnCursorZOrderChanged);
                }

                this.cursorZOrder = value;

                if (this.cursorZOrder != null)
                {
                    this.cursorZOrder.CursorZOrderChanged += new CursorZOrderChangedEventHandler(OnCursorZOrderChanged);
                }

                this.graphPlotControl.CursorZOrder = value;
            }
        }

        /// <summary>
        /// Repaints only the grabber area of the enabled cursor whose order changed, using the
        /// rectangle from the last paint.
        /// </summary>
        private void OnCursorZOrderChanged(object sender, CursorZOrderChangedEventArgs args)
        {
            foreach (Cursor cursor in this.scopeSettings.Cursors)
            {
                if (cursor.Enabled.Value == true && args.CursorId.Equals(cursor.Id))
                {
                    int cursorIndex = cursor.Id.Value - 1;
                    if (cursorIndex >= 0 && cursorIndex < this.cursorGrabbers.Length)
                    {
                        this.Invalidate(this.cursorGrabbers[cursorIndex]);
                    }
                }
            }
        }

        #endregion IGraphControlInterface implementation

        #region IDispose Interfaxce

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // The label font is owned by this control, so it is released here along with the
                // designer components.
                if (this.fontSweepLabel != null)
                {
                    this.fontSweepLabel.Dispose();
                    this.fontSweepLabel = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion IDispose Interfaxce

        #region Windows Code

        /// <summary>
        /// The child's location and size set here are replaced by ResizeGraphPlot once this control
        /// is resized or receives its settings.
        /// </summary>
        private void InitializeComponent()
        {
            this.graphPlotControl = new GraphPlotControl();
            this.SuspendLayout();
            // 
            // graphPlot
            // 
            this.graphPlotControl.Location = new System.Drawing.Point(16, 3);
            this.graphPlotControl.Name = "graphPlot";
            this.graphPlotControl.Size = new System.Drawing.Size(120, 144);
            this.graphPlotControl.TabIndex = 0;
            // 
            // graphFrameControl
            // 
            this.BackColor = System.Drawing.Color.LightGray;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.graphPlotControl);
            this.Name = "graphFrameControl";
            this.ResumeLayout(false);

        }

        #endregion Windows Code
    }
}
