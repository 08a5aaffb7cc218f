/*
 * A Windows Forms control that draws an oscilloscope plot and lets the user edit it with the
 * mouse. It paints a grid and tick marks as the background, then the waveforms, cursors, zoom
 * focus line, RPM label, trigger marker, direction overlay and status text. Normal sweeps are
 * drawn as polylines, zoomed frames as one min/max bar per pixel column, and ignition sweeps in
 * cylinder, parade, raster or superimposed layouts. Settings, waveforms, colors and command
 * objects come in through setters, and the grab rectangles are recomputed from them whenever the
 * size or settings change. A mouse press picks one drag mode by priority, moves preview the new
 * position and repaint, and the release writes the result through the command interfaces.
 * ColorSettings has to be assigned before the first background paint, because tick drawing reads
 * it without a null check.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Common.Library.Interfaces;
using Dortatro.Scope.Presentation.Graph.Properties;
using Dortatro.Scope.Presentation.Interfaces;
using DortaTro.Interfaces.PeripheralManager;
using Cursor = Dortatro.Scope.Common.Library.Cursor;

namespace Dortatro.Scope.Presentation.Graph
{
    public class GraphPlotControl : UserControl
    {
        /// <summary>
        /// Minor ticks per division. DrawMinorTickMarks multiplies the division count by this value
        /// and halves the product when the ticks would be packed closer than 2 pixels.
        /// </summary>
        private const int NumberOfMinorTicksPerMajor = 10;
        /// <summary>
        /// Pixel gap between cylinder slices in parade mode. It is subtracted once per cylinder
        /// from the plot width when working out samples per pixel, and added to x after each slice.
        /// </summary>
        private const float IgnitionWaveformSpacing = 5f;
        private const int MinZoomWidth = 30;
        private const int MinScrollPointWidth = 30;
        private const int MinScrollFrameWidth = 250;
        /// <summary>
        /// Minimum movement, in pixels on either axis, away from the mouse-down point before the
        /// RPM label starts to follow the mouse. Both the mouse-move handler and DrawRpm test it,
        /// so a plain click on the label leaves it in place.
        /// </summary>
        private const int AllowedPointOffset = 3;
        /// <summary>
        /// Text shown in place of a reading when no RPM data is present. CalculateRpmRectangle also
        /// measures it to size the label box.
        /// </summary>
        private const string RpmDefaultValueStr = "-----";
        /// <summary>
        /// Lower bound for the RPM label box width, and the box's starting width and height before
        /// the first measurement.
        /// </summary>
        private const int MinRpmStringWidth = 140;
        /// <summary>
        /// Trace position, trigger level/delay and cursor position are written through this
        /// interface on drop, not stored in scopeSettings here.
        /// </summary>
        private IScopeBusinessSettingsCommands settingsCommands;
        private IScopePresentationPlaybackCommands playbackCommands;
        private IScopePresentationCommands scopePresentationCommands;
        private ColorSettings colorSettings;
        private bool grid;
        private WaveformList waveforms;
        private ScopeSettings scopeSettings;
        /// <summary>
        /// When non-null, only the trace with this id is drawn, hit-tested for zero-line drags and
        /// allowed to show its trigger. Null means every trace.
        /// </summary>
        private TraceId displayOnlyTraceId;
        private System.ComponentModel.IContainer components;
        private bool ticks = true;
        /// <summary>
        /// Division counts drive the grid lines and both tick passes. Each division boundary gets
        /// one line or major tick.
        /// </summary>
        private int numberOfVerticalDivisions = 10;
        private int numberOfHorizontalDivisions = 10;
        private int majorTickLength = 5;
        private int minorTickLength = 2;
        /// <summary>
        /// Hit area for grabbing the trigger, in plot pixels. CalculateTriggerRectangle sets it,
        /// either as a square near the trigger cross or as the bounds of the off-screen arrow.
        /// </summary>
        private Rectangle triggerRectangle;
        private bool draggingTrigger;
        /// <summary>
        /// Half the arm length of the trigger cross drawn by DrawTrigger. DrawIgnitionTrigger
        /// derives its triangle size from it.
        /// </summary>
        private int triggerPlusOffset = 7;
        private int triggerGrabOffset = 12;
        private Point triggerMousePosition;
        /// <summary>
        /// Full-height grab bands, stored by position in scopeSettings.Cursors. The mouse-down code
        /// looks them up with cursor id minus one, so this relies on the ids being 1-based in list
        /// order.
        /// </summary>
        private Rectangle[] cursorRectangles;
        private bool draggingCursor;
        /// <summary>
        /// While a cursor drag is in progress, DrawCursors draws the cursor with this id at
        /// draggingCursorPosition instead of its stored position. CursorLinePosition fills both
        /// fields.
        /// </summary>
        private CursorId draggingCursorId;
        private int draggingCursorPosition;
        private int cursorPlusOffset = 12;
        /// <summary>
        /// Zero-based index of the cursor grabbed at the last mouse-down. The release uses it to
        /// commit the new position and to aim the direction overlay.
        /// </summary>
        private int cursorIndex;
        /// <summary>
        /// Zero-line grab bands, stored by position in scopeSettings.Traces, each centered on that
        /// trace's zero line.
        /// </summary>
        private Rectangle[] traceRectangles;
        private bool draggingTraceZeroLine;
        private TraceId traceZeroLineTraceId;
        /// <summary>
        /// Preview y of the zero line while it is being dragged, in control pixels from the top.
        /// </summary>
        private int traceZeroLineDragPosition;
        private int traceZeroLineGrabOffset = 12;
        private Rectangle zoomLineRectangle;
        private bool draggingZoomLine;
        /// <summary>
        /// Preview x of the zoom focus line while it is being dragged, clamped by ZoomLinePosition.
        /// </summary>
        private int zoomLineMousePosition;
        private int zoomLineGrabOffset = 12;
        /// <summary>
        /// Replaced by the ColorSettings setter with a wide dash-dot pen in the cursor color.
        /// </summary>
        private Pen penZoom = new Pen(Color.White);
        /// <summary>
        /// Set while DragDropTrigger writes both level and delay. DrawTrigger and
        /// DrawStringWaitingForTrigger return at once while it is true.
        /// </summary>
        private bool ignorePaints;
        /// <summary>
        /// Draw order of traces. The last entry is painted last and so appears on top; the
        /// mouse-down hit test walks it from the end for the same reason.
        /// </summary>
        private TraceZOrder traceZOrder = new TraceZOrder(new TraceList());
        private CursorZOrder cursorZOrder = new CursorZOrder();
        private bool draggingScroll;
        /// <summary>
        /// Start and end x of a swipe. A horizontal distance above 25 pixels between them pages the
        /// playback buffer.
        /// </summary>
        private int scollStartPoint;
        private int scrollEndPoint;
        /// <summary>
        /// Used to tell a click from a drag (for the RPM label and the direction overlay) and by
        /// the double-click handler to choose the zoom focus.
        /// </summary>
        private Point lastMouseDownPoint = new Point(0, 0);
        private Point lastMouseMovePoint = new Point(0, 0);
        private SolidBrush brushPaintString = new SolidBrush(Color.White);
        private StringFormat drawFormatLeftCenter = new StringFormat();
        private bool draggingRpm;
        private bool rpmVisible;
        private bool digitalISVisible;
        private string rpmLabel = string.Empty;
        /// <summary>
        /// Layout box for the RPM text, also used as the hit area on mouse-down.
        /// CalculateRpmRectangle sizes and places it; DrawRpm moves it during a drag.
        /// </summary>
        private Rectangle rectRpmString = new Rectangle(10, 10, MinRpmStringWidth, MinRpmStringWidth);
        private Font fontRpmString = new Font("Arial", 24, FontStyle.Bold, GraphicsUnit.Pixel);
        private Font fontWaitForTriggerString = new Font("Arial", 12, FontStyle.Bold, GraphicsUnit.Pixel);
        private Font fontIsHardwareAvailable = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);
        /// <summary>
        /// Top-left corner the RPM label is being dragged to. DrawRpm copies it into rectRpmString
        /// once the mouse has moved far enough.
        /// </summary>
        private Point rpmLocation = new Point(10, 10);
        private RpmValueList rpmData;
        private string waitForTrigger = string.Empty;
        /// <summary>
        /// On-screen nudge control. It appears after a trigger, cursor or trace drop, is painted
        /// last in OnPaint and takes mouse input while visible.
        /// </summary>
        private DirectionControl directionControl = new DirectionControl();
        private IScopeConfiguration configuration;
        private bool isViewerRestricted;
        /// <summary>
        /// Color the trigger was last painted in. It is handed to the direction overlay after a
        /// trigger drop so both match.
        /// </summary>
        private Color colorTrigger = Color.Transparent;
        /// <summary>
        /// Starts true, so no "hardware not found" message appears until IsHardwareFound(false) is
        /// called.
        /// </summary>
        private bool isHardwareFound = true;

        public GraphPlotControl()
        {
            InitializeComponent();

            // Painting into an off-screen buffer first keeps the repeated Refresh calls during
            // drags from showing the background alone between frames.
            DoubleBuffered = true;

            // Left-aligned, vertically centered, single-line format shared by the RPM label and
            // the waiting-for-trigger text.
            SetStringFormat(drawFormatLeftCenter, StringAlignment.Near, StringAlignment.Center, StringFormatFlags.NoWrap);

            // The separator is part of the label, so DrawRpm only appends the reading or the
            // dashes.
            rpmLabel = TranslatedStrings.RPM + ": ";

            configuration = ScopeConfiguration.Instance;

            waitForTrigger = TranslatedStrings.WaitingForTrigger;

            // The overlay needs the plot size from the start. OnSizeChanged keeps it current
            // afterwards.
            directionControl.PlotSize = PlotSize;

            this.MouseDown += OnGraphPlotMouseDown;
            this.MouseUp += OnGraphPlotMouseUp;
            this.MouseMove += OnGraphPlotMouseMove;
            this.DoubleClick += OnGraphPlotDoubleClick;
        }

        /// <summary>
        /// Only the flag is kept; instanceType is not read. No repaint is requested, so the
        /// restricted message appears on the next paint.
        /// </summary>
        public void IsViewerRestricted(ScopeInstanceType instanceType , bool isViewerRestricted)
        {
            this.isViewerRestricted = isViewerRestricted;
        }

        /// <summary>
        /// Starts as scope present. Switching to COMM_NO_COMM makes OnPaint draw the
        /// communication-lost message over the plot.
        /// </summary>
        private PeripheralCommunicationState peripheralCommState = PeripheralCommunicationState.COMM_SCOPE_PRESENT;
        public void PeripheralCommState(PeripheralCommunicationState peripheralCommState)
        {
            this.peripheralCommState = peripheralCommState;
        }

        #region Zoom Line

        /// <summary>
        /// Sets or clears the zoom line drag preview. Positions are clamped to 0..Width-1, so on an
        /// 800 pixel plot 900 becomes 799 and -5 becomes 0. Clearing the drag (drag false) only
        /// resets the flag and does not repaint.
        /// </summary>
        public void ZoomLinePosition(bool drag, int position)
        {
            draggingZoomLine = drag;
            if (draggingZoomLine)
            {
                int maxPos = PlotSize.Width;
                zoomLineMousePosition = (position < 0) ? 0 : ((position > maxPos - 1) ? maxPos - 1 : position);
                Refresh();
            }
        }

        #endregion

        /// <summary>
        /// Sets or clears the cursor drag preview for the given cursor id, clamping exactly as
        /// ZoomLinePosition does. It repaints only while dragging.
        /// </summary>
        public void CursorLinePosition(bool drag, CursorId id, int position)
        {
            draggingCursor = drag;
            if (draggingCursor)
            {
                draggingCursorId = id;

                int maxPos = PlotSize.Width;
                draggingCursorPosition = (position < 0) ? 0 : ((position > maxPos - 1) ? maxPos - 1 : position);
                Refresh();
            }
        }

        public void IsHardwareFound(bool isHardwareFound)
        {
            this.isHardwareFound = isHardwareFound;
        }

        /// <summary>
        /// Every grab rectangle and the RPM box are in pixels, so all of them are rebuilt for the
        /// new size. The direction overlay is hidden and given the new plot size.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            directionControl.PlotSize = PlotSize;
            directionControl.IsVisible = false;

            CalculateZoomLineRectangle();
            CalculateTraceRectangles();
            CalculateTriggerRectangle();
            CalculateCursorRectangles();
            CalculateRpmRectangle();
        }

        /// <summary>
        /// Grid lines are drawn first and the ticks over them. Nothing is drawn while the control
        /// is hidden, apart from the base background.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            if (!this.Visible)
            {
                return;
            }

            SuspendLayout();

            DrawGridLines(e);

            DrawMajorTickMarks(e);

            DrawMinorTickMarks(e);

            ResumeLayout();
        }

        /// <summary>
        /// Layers are painted bottom to top: zero lines, waveforms, cursors, zoom focus line, RPM
        /// label, both trigger markers, the waiting text, the overlay, and last any status message.
        /// The waveform drawer depends on the zoom factor first and the sweep type second.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!this.Visible || scopeSettings == null)
            {
                return;
            }

            SuspendLayout();

            DrawZeroLines(e);

            if (scopeSettings.ZoomFactor.Value == ZoomFactor.Zoom.x1)
            {
                if (scopeSettings.Sweep.IsIgnitionSweep())
                {
                    DrawIgnitionWaveforms(e);
                }
                else
                {
                    DrawWaveforms(e);
                }
            }   
            else
            {
                DrawZoomWaveforms(e);
            }

            DrawCursors(e);

            if (playbackCommands != null)
            {
                if (waveforms != null && waveforms.Count > 0)
                {
                    // The focus line is drawn only when the zoom frame size equals the first
                    // waveform's points per sweep, that is, when the waveform on screen is that
                    // frame.
                    if (playbackCommands.ZoomFrameSize.Value == waveforms[0].NumberPointsPerSweep.Value)
                    {
                        DrawZoomFocusLine(e);
                    }
                }
            }

            DrawRpm(e);

            DrawTrigger(e);

            DrawIgnitionTrigger(e);

            DrawStringWaitingForTrigger(e);

            directionControl.DrawDirectionControl(e);

            ResumeLayout();

            if (playbackCommands != null)
            {
                // Every completed paint asks the playback side for a fresh waveform, so waveform
                // updates follow repaints.
                playbackCommands.RequestWaveformUpdate();
            }

            // When several conditions hold, one message wins: hardware not found first, then
            // restricted viewing with the scope present, then lost communication. A restricted
            // viewer in any other communication state gets no text.
            if (isViewerRestricted || !isHardwareFound || (peripheralCommState == PeripheralCommunicationState.COMM_NO_COMM))
            {
                using (StringFormat drawFormatIsHardwareAvailable = new StringFormat())
                {
                    drawFormatIsHardwareAvailable.Alignment = StringAlignment.Center;
                    drawFormatIsHardwareAvailable.LineAlignment = StringAlignment.Center;

                    string isHardwareAvailableString = TranslatedStrings.GraphPlot_IsHardwareAvailableMessage_DisplayText;
                    string isHardwareFoundString = TranslatedStrings.GraphPlot_IsHardwareFoundMessage_DisplayText;
                    string commLostString = TranslatedStrings.GraphPlot_CommLostMessage_DisplayText;
                    // The layout box is the whole control and both alignments are centered, so the
                    // message sits in the middle of the plot.
                    RectangleF r = new RectangleF(0, 0, Width, Height);

                    if (!isHardwareFound)
                    {
                        e.Graphics.DrawString(isHardwareFoundString, fontIsHardwareAvailable, brushPaintString, r, drawFormatIsHardwareAvailable);
                    }
                    else if (isViewerRestricted && (peripheralCommState == PeripheralCommunicationState.COMM_SCOPE_PRESENT))
                    {
                        e.Graphics.DrawString(isHardwareAvailableString, fontIsHardwareAvailable, brushPaintString, r, drawFormatIsHardwareAvailable);
                    }
                    else if (peripheralCommState == PeripheralCommunicationState.COMM_NO_COMM)
                    {
                        e.Graphics.DrawString(commLostString, fontIsHardwareAvailable, brushPaintString, r, drawFormatIsHardwareAvailable);
                    }
                }  
            }
        }

        /// <summary>
        /// A press starts at most one drag, checked in this order: zoom line, trigger, direction
        /// overlay, RPM label, cursors from the top down, trace zero lines from the top down, and
        /// otherwise a swipe. A press that arrives while any drag is still active is ignored.
        /// </summary>
        private void OnGraphPlotMouseDown(object sender, MouseEventArgs e)
        {
            if (draggingTraceZeroLine || draggingTrigger || draggingCursor || draggingZoomLine || directionControl.Dragging)
            {
                return;
            }

            lastMouseDownPoint = new Point(e.X, e.Y);

            // The zoom line can only be grabbed while zoomed in and while playback is paused. The
            // hit area is the band built by CalculateZoomLineRectangle.
            if (scopeSettings.ZoomFactor.Value != ZoomFactor.Zoom.x1 && playbackCommands != null && !playbackCommands.IsPlaying && zoomLineRectangle.Contains(e.X, e.Y))
            {
                DragDropZoomLine(true, e.X, e.Y);
                return;
            }

            // The trigger can be grabbed only if its level or its delay may be changed.
            if (scopeSettings.SelectedTriggers.IsModifiableLevel || scopeSettings.SelectedTriggers.IsModifiableDelay)
            {
                if (triggerRectangle.Contains(e.X, e.Y))
                {
                    DragDropTrigger(true, e.X, e.Y);
                    return;
                }
            }

            // While the overlay is visible it takes the press, and nothing further down the list
            // is hit-tested.
            if (directionControl.IsVisible)
            {
                directionControl.DirectionMouseDown(sender, e);
                return;
            }

            #region RPM String

            if (rpmVisible && rectRpmString.Contains(lastMouseDownPoint))
            {
                draggingRpm = true;
                return;
            }

            #endregion

            if (cursorRectangles != null)
            {
                // cursors are bottom up..., so need to only check if we selected the top-most one
                foreach (CursorId cursorId in cursorZOrder.ZOrderTopToBottom)
                {
                    // Cursor ids map to array slots by subtracting one. Ids outside both the
                    // settings list and the rectangle array, and cursors whose position is fixed,
                    // are passed over.
                    int index = cursorId.Value - 1;
                    if (index < 0 || index >= scopeSettings.Cursors.Count || index >= cursorRectangles.Length || !scopeSettings.Cursors[index].IsModifiablePosition)
                    {
                        continue;
                    }

                    if (!cursorRectangles[index].Contains(e.X, e.Y))
                    {
                        continue;
                    }

                    // The grabbed cursor is also moved to the top of the z-order, so it is hit
                    // first next time and DrawCursors paints it last.
                    cursorIndex = index;
                    directionControl.CursorIndex = cursorIndex;
                    cursorZOrder.MoveToTop(cursorId);
                    DragDropCursor(true, e.X, e.Y);
                    return;
                }
            }

            if (traceRectangles != null)
            {
                // Walks from the end of the z-order so the trace drawn on top is the one that gets
                // grabbed when zero-line bands overlap.
                for (int index = traceZOrder.ZOrder.Count - 1; index >= 0; index--)
                {
                    TraceId traceId = traceZOrder.ZOrder[index];
                    if (traceId == null)
                    {
                        continue;
                    }

                    Trace trace = scopeSettings.Traces[traceId];
                    if (trace == null || !trace.Enabled.Value || !trace.IsModifiablePosition)
                    {
                        continue;
                    }

                    // The rectangle slot is the trace's position in the settings list, and the
                    // dragged id is set to that position plus one rather than taken from trace.Id.
                    int indexToTrace = scopeSettings.Traces.IndexOf(trace);
                    if (indexToTrace < 0 || indexToTrace >= traceRectangles.Length || (displayOnlyTraceId != null && displayOnlyTraceId.Value != traceId.Value))
                    {
                        continue;
                    }

                    if (!traceRectangles[indexToTrace].Contains(e.X, e.Y))
                    {
                        continue;
                    }

                    PlotZeroLineTraceId = new TraceId(indexToTrace + 1);
                    DragDropTrace(true, e.X, e.Y);
                    traceZOrder.SetTopmost(trace.Id);
                    return;
                }
            }

            // A press that hits nothing records the swipe start x.
            if (!draggingScroll)
            {
                DragDropScroll(true, e.X, e.Y);
            }
        }

        /// <summary>
        /// The release point is clamped to 0..size-1 on each axis, so x = -20 becomes 0. Trigger,
        /// cursor and trace drops then commit through DragDrop* and open the direction overlay at
        /// the drop point. Each of these sets its own color and Direction value (0, 2 and 1
        /// respectively).
        /// </summary>
        private void OnGraphPlotMouseUp(object sender, MouseEventArgs e)
        {
            // Take into account the boundry when mouse goes outside the plot area.
            int xPos = LimitPositionToPlotBoundary(e.X, PlotSize.Width);
            int yPos = LimitPositionToPlotBoundary(e.Y, PlotSize.Height);

            if (draggingZoomLine)
            {
                DragDropZoomLine(false, xPos, yPos);
                return;
            }
            else if (draggingTrigger)
            {
                DragDropTrigger(false, xPos, yPos);

                directionControl.Color = colorTrigger;
                directionControl.Direction = 0;
                // The overlay is given the delay and level read back from the settings after
                // DragDropTrigger has written them.
                directionControl.UpdateTriggerDelayPosition(scopeSettings.Triggers.SelectedTrigger.Delay.Value);
                directionControl.UpdateTriggerLevelPosition(scopeSettings.Triggers.SelectedTrigger.Level.Value);
                directionControl.ShowDirectionControl(xPos, yPos);
                return;
            }
            else if (draggingCursor)
            {
                DragDropCursor(false, xPos, yPos);

                directionControl.Color = colorSettings.Cursor;
                directionControl.Direction = 2;
                directionControl.UpdateCursorPosition(cursorIndex);
                directionControl.ShowDirectionControl(xPos, yPos);
                return;
            }
            else if (draggingTraceZeroLine)
            {
                DragDropTrace(false, xPos, yPos);

                // The overlay's trace index is the dragged id minus one, matching how mouse-down
                // formed that id from a list position.
                directionControl.ActiveTraceIndex = PlotZeroLineTraceId.Value - 1;
                directionControl.Color = colorSettings.Traces[directionControl.ActiveTraceIndex];
                directionControl.Direction = 1;
                directionControl.UpdateTracePosition();
                directionControl.UpdateUpDownRectangleWidth();
                directionControl.ShowDirectionControl(xPos, yPos);
                return;
            }
            else if (draggingScroll)
            {
                DragDropScroll(false, xPos, yPos);
                return;
            }

            #region RPM String

            // The assignments of System.Windows.Forms.Cursors values here go to the control's
            // Cursor property, not to the scope Cursor alias. The drop point is saved as a
            // percentage of the plot rounded to 4 decimals: x 200 on an 800 pixel plot saves 25.
            // CalculateRpmRectangle reads these percentages back on the next size change.
            if (draggingRpm)
            {
                Cursor = System.Windows.Forms.Cursors.Default;
                draggingRpm = false;
                rpmLocation = new Point(xPos, yPos);
                double xPercent = Math.Round((double)(xPos * 100.0f / PlotSize.Width), 4);
                double yPercent = Math.Round((double)(yPos * 100.0f / PlotSize.Height), 4);
                configuration.SetRpmStringLocation(xPercent, yPercent);
                return;
            }

            #endregion

            // With the overlay showing, a release at exactly the press point counts as a click and
            // goes to the overlay. Any other release just ends an overlay drag.
            if (directionControl.IsVisible)
            {
                if (lastMouseDownPoint.X == e.X && lastMouseDownPoint.Y == e.Y)
                {
                    directionControl.DirectionMouseUp(sender, e);
                    return;
                }
                if (directionControl.Dragging)
                {
                    directionControl.Dragging = false;
                }
            }
        }

        /// <summary>
        /// Double-clicking while zoomed sets the focus at the buffer position under the last press
        /// and zooms back out to x1 around it. Frame 10000, current position 5000, press x 200 and
        /// width 800 give 5000 + 10000*200/800 = 7500. The long cast keeps the product from
        /// wrapping in 32 bits.
        /// </summary>
        private void OnGraphPlotDoubleClick(object sender, EventArgs e)
        {
            if (playbackCommands != null && scopeSettings.ZoomFactor.Value != ZoomFactor.Zoom.x1)
            {
                uint zoomframesize = playbackCommands.ZoomFrameSize.Value;
                uint zoompos = playbackCommands.CurrentBufferPosition.Value + (uint)((long)zoomframesize * lastMouseDownPoint.X / this.Width);

                playbackCommands.ZoomFocusPosition = new BufferPosition(zoompos);
                ZoomFactor zf = new ZoomFactor();
                zf.Value = ZoomFactor.Zoom.x1;
                playbackCommands.Zoom(zf, playbackCommands.ZoomFocusPosition);
            }
        }

        /// <summary>
        /// Only the first active drag in this chain is updated. If any drag is active afterwards,
        /// both this control and its parent repaint.
        /// </summary>
        private void OnGraphPlotMouseMove(object sender, MouseEventArgs e)
        {
            lastMouseMovePoint = new Point(e.X, e.Y);
            int nMouseXPos;

            if (draggingZoomLine)
            {
                // The clamped x goes through scopePresentationCommands rather than into
                // zoomLineMousePosition directly.
                scopePresentationCommands.ZoomLinePosition(true, LimitPositionToPlotBoundary(e.X, PlotSize.Width));
            }
            else if (draggingTraceZeroLine)
            {
                // Negative y becomes 0 and y beyond the plot height becomes Height-1. The result
                // is the preview that DrawZeroLines and other readers of PlotZeroLineDragPosition
                // see.
                int yPos = (e.Y < 0) ? 0 : ((e.Y > PlotSize.Height) ? (this.Height - 1) : e.Y);
                PlotZeroLineDragPosition = yPos;
            }
            else if (draggingTrigger)
            {
                // The trigger preview follows the mouse, clamped into the plot. DrawTrigger paints
                // a second marker there.
                triggerMousePosition = new Point(LimitPositionToPlotBoundary(e.X, PlotSize.Width), LimitPositionToPlotBoundary(e.Y, PlotSize.Height));
            }
            else if (draggingCursor)
            {
                // A zero-width plot is skipped. Otherwise the clamped x of the grabbed cursor is
                // sent through scopePresentationCommands with that cursor's id.
                Size size = PlotSize;
                if (size.Width > 0)
                {
                    nMouseXPos = (e.X < 0) ? 0 : ((e.X >= PlotSize.Width) ? PlotSize.Width : e.X);

                    int nIndex = (cursorIndex == 1) ? 0 : 1;
                    if (nIndex >= 0 && nIndex < scopeSettings.Cursors.Count)
                    {
                        scopePresentationCommands.CursorLinePosition(true, scopeSettings.Cursors[cursorIndex].Id, LimitPositionToPlotBoundary(e.X, PlotSize.Width));
                    }
                }
            }
            else if (draggingRpm && (Math.Abs(lastMouseDownPoint.X - e.X) >= AllowedPointOffset || Math.Abs(lastMouseDownPoint.Y - e.Y) >= AllowedPointOffset))
            {
                #region RPM String

                // The label is held inside the plot by clamping its top-left corner to the plot
                // size minus the label size. With an 800 pixel plot and a 160 pixel wide label, x
                // stays within 0..639.
                if (draggingRpm)
                {
                    Cursor = System.Windows.Forms.Cursors.NoMove2D;
                    rpmLocation = new Point(LimitPositionToPlotBoundary(e.X, PlotSize.Width - rectRpmString.Width), LimitPositionToPlotBoundary(e.Y, PlotSize.Height - rectRpmString.Height));
                }

                #endregion
            }
            else if (directionControl.IsVisible)
            {
                // lock in the dragging event if the user dragged the mouse beyond the mouse down location
                if (directionControl.ClickedButton == 1 && !directionControl.Dragging && directionControl.MouseState == 1)
                {
                    // A move that meets the overlay conditions checked here becomes an overlay
                    // drag. During it MouseState is set to 2 and the anchor follows the mouse
                    // within the overlay's own limits.
                    directionControl.Dragging = true;
                }

                if (directionControl.Dragging)
                {
                    directionControl.MouseState = 2;
                    directionControl.LimitAnchorLocation(e.X, e.Y);
                }

            }
            // The parent is refreshed as well as this control, which redraws the containing
            // control during the drag too.
            if (directionControl.Dragging || draggingRpm || draggingTraceZeroLine || draggingTrigger || draggingCursor || draggingZoomLine)
            {
                Refresh();
                Parent.Refresh();
            }
        }

        /// <summary>
        /// Called when a trace grabber is released
        /// </summary>
        /// <param name="id">The trace id</param>
        /// <param name="yMouseUp">Mouse Y position</param>
        public void OnTraceGrabberMouseUp(TraceId id, int yMouseUp)
        {
            directionControl.TraceGrabberMouseUp(id, yMouseUp);
        }

        /// <summary>
        /// Called when a cursor grabber is released
        /// </summary>
        /// <param name="id">The cursor id</param>
        /// <param name="xMouseUp">Mouse X position</param>
        public void OnCursorGrabberMouseUp(CursorId id, int xMouseUp)
        {
            directionControl.CursorGrabber_MouseUp(id, xMouseUp);
        }

        /// <summary>
        /// Clamps pos into 0..maxPos-1: (850, 800) gives 799 and (-3, 800) gives 0. With maxPos 0
        /// the result is -1.
        /// </summary>
        private int LimitPositionToPlotBoundary(int pos, int maxPos)
        {
            int position = (pos < 0) ? 0 : ((pos > maxPos - 1) ? maxPos - 1 : pos);
            return position;
        }

        #region Paint

        /// <summary>
        /// Draws the graph plot grid lines.
        /// </summary>
        /// <param name="e">The paint event args pass from OnPaint.</param>
        protected void DrawGridLines(PaintEventArgs e)
        {
            // One dotted line per division boundary in each direction. Line i sits at (i+1) times
            // the division size, so the last one falls on the far edge: width 800 with 10
            // divisions gives x = 80, 160, …, 800.
            if (grid)
            {
                using (Pen pen = new Pen(colorSettings.Grid))
                {
                    pen.DashStyle = DashStyle.Dot;

                    // Horizontal Lines
                    double deltaX = (double)PlotSize.Width / numberOfHorizontalDivisions;

                    for (int i = 0; i < numberOfHorizontalDivisions; i++)
                    {
                        Point p1 = new Point(0, 0);
                        p1.X += (int)((i + 1) * deltaX);
                        Point p2 = p1;
                        p2.Y += this.Size.Height;
                        e.Graphics.DrawLine(pen, p1, p2);
                    }

                    // Vertical Lines
                    double deltaY = (double)this.Size.Height / numberOfVerticalDivisions;

                    for (int i = 0; i < numberOfVerticalDivisions; i++)
                    {
                        Point p1 = new Point(0, 0);
                        p1.Y += (int)((i + 1) * deltaY);
                        Point p2 = p1;
                        p2.X += PlotSize.Width;
                        e.Graphics.DrawLine(pen, p1, p2);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the plot's major tick marks along the perimeter of the plot.
        /// </summary>
        /// <param name="e">The paint event args pass from OnPaint.</param>
        protected void DrawMajorTickMarks(PaintEventArgs e)
        {
            // A major tick of majorTickLength pixels is drawn inward from both opposite edges at
            // each division boundary: top and bottom for the x divisions, left and right for the y
            // divisions.
            if (ticks)
            {
                using (Pen pen = new Pen(colorSettings.Tick))
                {
                    Point p1 = new Point(0, 0);
                    Point p2 = new Point(0, 0);

                    double deltaX = (double)PlotSize.Width / numberOfHorizontalDivisions;
                    for (int i = 0; i < numberOfHorizontalDivisions; i++)
                    {
                        p1.X = (int)((i + 1) * deltaX);
                        p1.Y = 0;
                        p2.X = p1.X;
                        p2.Y = p1.Y + majorTickLength;
                        e.Graphics.DrawLine(pen, p1, p2);

                        p1.X = (int)((i + 1) * deltaX);
                        p1.Y = this.Size.Height;
                        p2.X = p1.X;
                        p2.Y = p1.Y - majorTickLength;
                        e.Graphics.DrawLine(pen, p1, p2);
                    }

                    double deltaY = (double)this.Size.Height / numberOfVerticalDivisions;
                    for (int i = 0; i < numberOfVerticalDivisions; i++)
                    {
                        p1.X = 0;
                        p1.Y = (int)((i + 1) * deltaY);
                        p2.X = p1.X + majorTickLength;
                        p2.Y = p1.Y;
                        e.Graphics.DrawLine(pen, p1, p2);

                        p1.X = PlotSize.Width;
                        p1.Y = (int)((i + 1) * deltaY);
                        p2.X = p1.X - majorTickLength;
                        p2.Y = p1.Y;
                        e.Graphics.DrawLine(pen, p1, p2);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the plot's minor tick marks along the perimeter of the plot.
        /// </summary>
        /// <param name="e">The paint event args pass from OnPaint.</param>
        protected void DrawMinorTickMarks(PaintEventArgs e)
        {
            if (ticks)
            {
                using (Pen pen = new Pen(colorSettings.Tick))
                {
                    Point p1 = new Point(0, 0);
                    Point p2 = new Point(0, 0);

                    // Horizontal Minor Ticks
                    int numberOfTicks = numberOfHorizontalDivisions * NumberOfMinorTicksPerMajor;
                    double deltaX = (double)PlotSize.Width / numberOfTicks;

                    // Minor tick spacing adapts to size. Width 150 with 100 ticks gives 1.5
                    // pixels, under 2, so the count halves to 50 and the spacing becomes 3. Width
                    // 40 gives 0.4, then 0.8 after halving, so no minor ticks are drawn.
                    if (deltaX < 2) // just draw 1 per major tick instead of 10
                    {
                        numberOfTicks = numberOfHorizontalDivisions * NumberOfMinorTicksPerMajor / 2; // half
                        deltaX = (double)PlotSize.Width / numberOfTicks;
                    }

                    // The vertical minor ticks sit inside this branch, so when the horizontal
                    // spacing is below 1 pixel no minor ticks are drawn on any edge.
                    if (deltaX >= 1) // cut off if there is less than 1 pixel div
                    {
                        for (int i = 0; i < numberOfTicks; i++)
                        {
                            p1.X = (int)((i + 1) * deltaX);
                            p1.Y = 0;
                            p2.X = p1.X;
                            p2.Y = p1.Y + minorTickLength;
                            e.Graphics.DrawLine(pen, p1, p2);

                            p1.X = (int)((i + 1) * deltaX);
                            p1.Y = this.Size.Height;
                            p2.X = p1.X;
                            p2.Y = p1.Y - minorTickLength;
                            e.Graphics.DrawLine(pen, p1, p2);
                        }

                        // Vertical Minor Ticks
                        numberOfTicks = numberOfVerticalDivisions * NumberOfMinorTicksPerMajor;
                        double deltaY = (double)this.Size.Height / numberOfTicks;

                        if (deltaY < 2) // just draw 1 per major tick instead of 10
                        {
                            numberOfTicks = numberOfVerticalDivisions * NumberOfMinorTicksPerMajor / 2; // half
                            deltaY = (double)this.Size.Height / numberOfTicks;
                        }

                        if (deltaY >= 1) // cut off if there is less than 1 pixel div
                        {
                            for (int i = 0; i < numberOfTicks; i++)
                            {
                                p1.X = 0;
                                p1.Y = (int)((i + 1) * deltaY);
                                p2.X = p1.X + minorTickLength;
                                p2.Y = p1.Y;
                                e.Graphics.DrawLine(pen, p1, p2);

                                p1.X = PlotSize.Width;
                                p1.Y = (int)((i + 1) * deltaY);
                                p2.X = p1.X - minorTickLength;
                                p2.Y = p1.Y;
                                e.Graphics.DrawLine(pen, p1, p2);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the plot's waveforms on the screen.
        /// </summary>
        /// <param name="e">The paint event args pass from OnPaint.</param>
        protected void DrawWaveforms(PaintEventArgs e)
        {
            // Draws each trace as a polyline with one sample per x step, going through the traces
            // in z-order so later traces cover earlier ones. Hidden, disabled and zero-full-scale
            // traces are skipped.
            if (scopeSettings == null || scopeSettings.Traces == null || waveforms == null)
            {
                return;
            }

            foreach (TraceId traceId in traceZOrder.ZOrder)
            {
                Waveform waveform = waveforms[traceId];
                if (waveform == null)
                {
                    continue;
                }

                if (displayOnlyTraceId != null && displayOnlyTraceId.Value != waveform.TraceId.Value)
                {
                    continue;
                }

                Trace trace = scopeSettings.Traces[waveform.TraceId];
                if (!trace.Enabled.Value || trace.Scale.FullScaleValue == 0)
                {
                    continue;
                }

                int index = trace.Id.Value - 1;
                using (Pen pen = new Pen(colorSettings.Traces[index]))
                {
                    // Pixels per sample: width 800 with 1000 points per sweep gives 0.8.
                    float spacing = (float)this.Width / waveform.NumberPointsPerSweep.Value;
                    double fullScale = trace.Scale.FullScaleValue;
                    double position = trace.Position.Value;
                    // Baseline pixel for the trace's zero, counted up from the bottom. Height 401,
                    // position 2 and full scale 10 give 2*400/10 = 80, so the offset is 400 - 80 =
                    // 320.
                    int offset = (int)(position * (this.Height - 1) / fullScale);
                    offset = this.Height - 1 - offset;
                    Point[] points = new Point[waveform.Points.Length];
                    // Pixels per display unit. An inverted trace flips its sign, so larger values
                    // move down instead of up.
                    double multiplier = this.Height / fullScale;
                    if (trace.Inverted.Value)
                    {
                        multiplier = -multiplier;
                    }
                    int index2 = 0;
                    // Samples within the device limits are scaled and appended. Samples over the
                    // high limit are pinned just above the top (or at the bottom when inverted),
                    // and samples under the low limit are pinned opposite. Any other invalid
                    // sample flushes the points collected so far and starts a new segment, which
                    // leaves a gap.
                    for (int j = 0; j < waveform.Points.Length; j++)
                    {
                        points[index2].X = (int)(j * spacing);
                        float value = waveform.Points[j];

                        // some special rules from the devices
                        if ((!waveform.IsHighLimitExceeded(value)) && (!waveform.IsLowLimitExceeded(value)) && (waveform.IsValidValue(value)))
                        {
                            // sometimes a scaling value will cause the points to go way off the bounds of the screen, which usually crashes the application.
                            // so we will clamp these points to slightly off screen, so the result doesn't look too off and doesn't crash.
                            value = trace.Scale.ConvertToUnits(value);
                            int yPos = offset - (int)(value * multiplier);
                            points[index2].Y = Math.Max(Math.Min(yPos, 100000000), -100000000); // these values were determined by math guess work.

                            index2++;
                        }
                        else if (waveform.IsHighLimitExceeded(value))
                        {
                            points[index2].Y = trace.Inverted.Value ? this.Height : -1;
                            index2++;
                        }
                        else if (waveform.IsLowLimitExceeded(value))
                        {
                            points[index2].Y = trace.Inverted.Value ? -1 : this.Height;
                            index2++;
                        }
                        else
                        {
                            PlotPoints(points, index2, e.Graphics, pen);
                            index2 = 0;
                        }
                    }
                    // If remaining points were not ploted.
                    PlotPoints(points, index2, e.Graphics, pen);
                    index2 = 0;
                }
            }
        }

        /// <summary>
        /// Picks the ignition layout from the sweep. A parade sweep with only one cylinder is drawn
        /// like a single-cylinder view.
        /// </summary>
        protected void DrawIgnitionWaveforms(PaintEventArgs e)
        {
            if (scopeSettings.Sweep.IsIgnitionCylinderSweep() || (scopeSettings.Sweep.IsIgnitionParadeSweep() && scopeSettings.Ignition.NumberOfCylinders == 1))
            {
                DrawCylinderWaveforms(e);
            }
            else if (scopeSettings.Sweep.IsIgnitionParadeSweep())
            {
                DrawParadeWaveforms(e);
            }
            else if (scopeSettings.Sweep.IsIgnitionRasterSweep())
            {
                DrawRasterWaveforms(e);
            }
            else if (scopeSettings.Sweep.IsIgnitionSuperimposedSweep())
            {
                DrawSuperimposedWaveforms(e);
            }
        }

        /// <summary>
        /// Draws only the selected cylinder's slice of the sweep across the full width. With 4000
        /// points and 4 cylinders, spacing is 1000 samples per slice and numPoints is 800/1000 =
        /// 0.8 pixels per sample on an 800 pixel plot. Out-of-limit and invalid samples both break
        /// the line here instead of being pinned.
        /// </summary>
        protected void DrawCylinderWaveforms(PaintEventArgs e)
        {
            if (scopeSettings == null || scopeSettings.Traces == null || waveforms == null || scopeSettings.Ignition == null)
            {
                return;
            }

            foreach (TraceId traceId in traceZOrder.ZOrder)
            {
                Waveform waveform = waveforms[traceId];
                if (waveform == null)
                {
                    continue;
                }

                if (displayOnlyTraceId != null && displayOnlyTraceId.Value != waveform.TraceId.Value)
                {
                    continue;
                }

                Trace trace = scopeSettings.Traces[waveform.TraceId];
                if (!trace.Enabled.Value || trace.Scale.FullScaleValue == 0)
                {
                    continue;
                }

                int index = trace.Id.Value - 1;
                using (Pen pen = new Pen(colorSettings.Traces[index]))
                {
                    float spacing = (float)waveform.NumberPointsPerSweep.Value / scopeSettings.Ignition.NumberOfCylinders;
                    float numPoints = this.Width / spacing;
                    double fullScale = trace.Scale.FullScaleValue;
                    double position = trace.Position.Value;
                    int offset = (int)(position * this.Height / fullScale);
                    offset = this.Height - offset;
                    double multiplier = this.Height / fullScale;
                    if (trace.Inverted.Value)
                    {
                        multiplier = -multiplier;
                    }
                    Point[] points = new Point[(int)spacing];
                    int index2 = 0;
                    // Start sample of the slice: the selected cylinder's position in the firing
                    // order times samples per slice. Position 2 with 1000 samples per slice starts
                    // at sample 2000. Samples past the end of the array are skipped.
                    uint firingOrderDiv = scopeSettings.Ignition.GetFiringOrderCylinderIndex(scopeSettings.SelectedTriggers.CylinderNumber.Value) * (uint)spacing;
                    for (int i = 0; i < points.Length; i++)
                    {
                        if ((firingOrderDiv + i) < waveform.Points.Length)
                        {
                            points[index2].X = (int)(i * numPoints);

                            float value = waveform.Points[firingOrderDiv + i];

                            // some special rules from the devices
                            if ((!waveform.IsHighLimitExceeded(value)) && (!waveform.IsLowLimitExceeded(value)) && (waveform.IsValidValue(value)))
                            {
                                value = trace.Scale.ConvertToUnits(value);
                                int yPos = offset - (int)(value * multiplier);
                                points[index2].Y = yPos;
                                index2++;
                            }
                            else
                            {
                                PlotPoints(points, index2, e.Graphics, pen);
                                index2 = 0;
                            }
                        }
                    }
                    // If remaining points were not ploted.
                    PlotPoints(points, index2, e.Graphics, pen);
                    index2 = 0;
                }
            }
        }

        /// <summary>
        /// Lays the cylinder slices side by side with an IgnitionWaveformSpacing gap between them,
        /// reducing each slice to about one point per pixel column. With 4000 points, 4 cylinders
        /// and width 820, each slice gets (820 - 20)/4 = 200 pixels for 1000 samples, so
        /// pixelSpacingPerStep is 5 samples per pixel.
        /// </summary>
        protected void DrawParadeWaveforms(PaintEventArgs e)
        {
            if (scopeSettings == null || scopeSettings.Traces == null || waveforms == null)
            {
                return;
            }

            float pixelSpacingPerStep = (float)waveforms[0].NumberPointsPerSweep.Value / scopeSettings.Ignition.NumberOfCylinders / ((PlotSize.Width - (IgnitionWaveformSpacing * scopeSettings.Ignition.NumberOfCylinders)) / scopeSettings.Ignition.NumberOfCylinders);

            foreach (TraceId traceId in traceZOrder.ZOrder)
            {
                Waveform waveform = waveforms[traceId];
                if (waveform == null)
                {
                    continue;
                }

                if (displayOnlyTraceId != null && displayOnlyTraceId.Value != waveform.TraceId.Value)
                {
                    continue;
                }

                Trace trace = scopeSettings.Traces[waveform.TraceId];
                if (!trace.Enabled.Value || trace.Scale.FullScaleValue == 0)
                {
                    continue;
                }

                float numPointsPerCylinder = (float)waveform.NumberPointsPerSweep.Value / scopeSettings.Ignition.NumberOfCylinders;
                pixelSpacingPerStep = numPointsPerCylinder / ((PlotSize.Width - (IgnitionWaveformSpacing * scopeSettings.Ignition.NumberOfCylinders)) / scopeSettings.Ignition.NumberOfCylinders);
                int index = trace.Id.Value - 1;
                using (Pen pen = new Pen(colorSettings.Traces[index]))
                {
                    double fullScale = trace.Scale.FullScaleValue;
                    double position = trace.Position.Value;
                    int offset = (int)(position * this.Height / fullScale);
                    offset = this.Height - offset;
                    double multiplier = this.Height / fullScale;
                    if (trace.Inverted.Value)
                    {
                        multiplier = -multiplier;
                    }
                    // One buffer per cylinder, each as long as a slice (truncated), which is
                    // enough because a slice yields at most one point per sample.
                    int numPoints = (int)numPointsPerCylinder;
                    Point[][] points;
                    CreatePointArrays(out points, numPoints);

                    float min = Single.PositiveInfinity, max = Single.NegativeInfinity;
                    int x = 0;
                    float oldMod = 0;
                    int firstIndexInStep = 0;
                    int pointsIndex = 0;
                    int n = 0, n2 = 0, n3 = 0;
                    // n is the cylinder, n2 the sample within its slice, and n3 the running index
                    // into the whole waveform. x keeps increasing across slices so each slice
                    // starts right of the previous one.
                    for (n = 0; n < points.Length; n++)
                    {
                        for (n2 = 0; n2 < points[n].Length; n2++)
                        {
                            // The first sample of a slice is placed directly at the current x,
                            // without grouping.
                            if (n2 == 0)
                            {
                                if (n3 < waveform.Points.Length)
                                {
                                    if (!(Single.IsNaN(waveform.Points[n3]) || Single.IsInfinity(waveform.Points[n3])))
                                    {
                                        float value = waveform.Points[n3++];
                                        value = trace.Scale.ConvertToUnits(value);
                                        points[n][pointsIndex] = new Point(x, offset - (int)(value * multiplier));
                                        pointsIndex++;
                                    }
                                }
                            }
                            else
                            {
                                // A pixel column ends when (n2+1) modulo the samples-per-pixel
                                // value wraps below its previous value. With 5 it goes 2, 3, 4 and
                                // then 0 at n2 = 4, which emits the column's point and moves x one
                                // pixel to the right.
                                float mod = (n2 + 1f) % pixelSpacingPerStep;
                                if (mod >= oldMod)
                                {
                                    // do nothing
                                }
                                else
                                {
                                    if (!(Single.IsNaN(min) ||
                                    Single.IsNaN(max) ||
                                    Single.IsInfinity(min) ||
                                    Single.IsInfinity(max)))
                                    {
                                        // The column keeps whichever extreme has the larger
                                        // magnitude, so short spikes survive the reduction: min -3
                                        // and max 2 plot -3.
                                        float value = (Math.Abs(min) > Math.Abs(max)) ? min : max;
                                        value = trace.Scale.ConvertToUnits(value);
                                        points[n][pointsIndex] = new Point(x, offset - (int)(value * multiplier));
                                        pointsIndex++;
                                    }
                                    x++;
                                    min = Single.PositiveInfinity;
                                    max = Single.NegativeInfinity;
                                    firstIndexInStep = n2;
                                }
                                oldMod = mod;
                                if (n3 < waveform.Points.Length)
                                {
                                    // NaN samples are left out of the column. An infinite sample
                                    // still enters min or max, and the finite check before
                                    // emitting then drops that whole column.
                                    if (!Single.IsNaN(waveform.Points[n3]))
                                    {
                                        min = Math.Min(min, waveform.Points[n3]);
                                        max = Math.Max(max, waveform.Points[n3]);
                                    }
                                }
                                n3++;
                            }
                        }
                        x++;
                        if (firstIndexInStep < waveform.Points.Length)
                        {
                            if (!(Single.IsNaN(min) ||
                                Single.IsNaN(max) ||
                                Single.IsInfinity(min) ||
                                Single.IsInfinity(max)))
                            {
                                float value = (Math.Abs(min) > Math.Abs(max)) ? min : max;
                                value = trace.Scale.ConvertToUnits(value);
                                points[n][pointsIndex] = new Point(x, offset - (int)(value * multiplier));
                            }
                        }
                        // Leaves the fixed gap before the next cylinder's slice.
                        x += (int)IgnitionWaveformSpacing;
                        // A slice that produced fewer than two points draws nothing. Per-slice
                        // state is then reset for the next cylinder.
                        if (pointsIndex > 1)
                        {
                            PlotPoints(points[n], pointsIndex, e.Graphics, pen);
                        }
                        pointsIndex = 0;
                        oldMod = 0;
                        firstIndexInStep = 0;
                        min = Single.PositiveInfinity;
                        max = Single.NegativeInfinity;
                    }
                }
            }
        }

        /// <summary>
        /// Stacks the cylinder slices vertically. Each slice spans the full width, and slice n is
        /// raised by RasterSpacing times n in trace units. Out-of-limit and invalid samples break
        /// the line.
        /// </summary>
        protected void DrawRasterWaveforms(PaintEventArgs e)
        {
            if (scopeSettings == null || scopeSettings.Traces == null || waveforms == null || scopeSettings.Ignition == null)
            {
                return;
            }

            foreach (TraceId traceId in traceZOrder.ZOrder)
            {
                Waveform waveform = waveforms[traceId];
                if (waveform == null)
                {
                    continue;
                }

                if (displayOnlyTraceId != null && displayOnlyTraceId.Value != waveform.TraceId.Value)
                {
                    continue;
                }

                Trace trace = scopeSettings.Traces[waveform.TraceId];
                if (!trace.Enabled.Value || trace.Scale.FullScaleValue == 0)
                {
                    continue;
                }

                int index = trace.Id.Value - 1;
                using (Pen pen = new Pen(colorSettings.Traces[index]))
                {
                    // Pixels per sample within one slice: width 800 with 1000 samples per slice
                    // gives 0.8.
                    float spacing = (float)this.Width / ((float)waveform.NumberPointsPerSweep.Value / scopeSettings.Ignition.NumberOfCylinders);
                    double fullScale = trace.Scale.FullScaleValue;
                    double position = trace.Position.Value;
                    int offset = (int)(position * this.Height / fullScale);
                    offset = this.Height - offset;
                    double multiplier = this.Height / fullScale;
                    if (trace.Inverted.Value)
                    {
                        multiplier = -multiplier;
                    }
                    // Samples per slice, using integer division, so any remainder samples are not
                    // drawn.
                    int numPoints = (int)(waveform.NumberPointsPerSweep.Value / scopeSettings.Ignition.NumberOfCylinders);
                    Point[][] points;
                    CreatePointArrays(out points, numPoints);
                    int index2 = 0, index3 = 0;
                    double rasterMultiplier = scopeSettings.Traces[waveform.TraceId].RasterSpacing.Value;
                    for (int n = 0; n < points.Length; n++)
                    {
                        for (int n2 = 0; n2 < points[n].Length; n2++)
                        {
                            if (index2 < waveform.Points.Length)
                            {
                                points[n][index3].X = (int)(n2 * spacing);
                                float value = waveform.Points[index2++];

                                // some special rules from the devices
                                if ((!waveform.IsHighLimitExceeded(value)) && (!waveform.IsLowLimitExceeded(value)) && (waveform.IsValidValue(value)))
                                {
                                    value = trace.Scale.ConvertToUnits(value);

                                    // Both branches lift slice n by the same number of pixels,
                                    // because multiplier already carries the inverted sign. With
                                    // RasterSpacing 2 and 40 pixels per unit, slice 1 sits 80
                                    // pixels higher and slice 2 160 pixels higher.
                                    if (trace.Inverted.Value)
                                    {
                                        points[n][index3].Y = offset - (int)(value * multiplier) + (int)(rasterMultiplier * n * multiplier);
                                    }
                                    else
                                    {
                                        points[n][index3].Y = offset - (int)(value * multiplier) - (int)(rasterMultiplier * n * multiplier);
                                    }

                                    index3++;
                                }
                                else
                                {
                                    PlotPoints(points[n], index3, e.Graphics, pen);
                                    index3 = 0;
                                }
                            }
                        }
                        // If remaining points were not ploted.
                        PlotPoints(points[n], index3, e.Graphics, pen);
                        index3 = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the first pointsToPlot entries of the array as one connected line; a count of 0
        /// draws nothing. Graphics.DrawLines needs at least two points, so a single point is passed
        /// to DrawLine as both ends. A count equal to the array length uses the array as it is; any
        /// other count copies the prefix first.
        /// </summary>
        protected void PlotPoints(Point[] sourceArray, int pointsToPlot, Graphics graphics, Pen pen)
        {
            if (pointsToPlot > 0)
            {
                if (pointsToPlot == 1 && sourceArray.Length >=1)
                {
                    //Attempt to grab the single point sent
                    graphics.DrawLine(pen, sourceArray[0], sourceArray[0]);
                }
                else if (pointsToPlot == sourceArray.Length)
                {
                    // the pointsToPlot is the same size as the sourceArray, so don't bother copying and simply use the entire array
                    graphics.DrawLines(pen, sourceArray);
                }
                else
                {
                    // copy the array
                    Point[] plotPoints = new Point[pointsToPlot];
                    Array.Copy(sourceArray, 0, plotPoints, 0, pointsToPlot);
                    graphics.DrawLines(pen, plotPoints);
                }
            }
        }

        /// <summary>
        /// Draws every cylinder slice from the left edge over the same baseline, so all slices
        /// overlap in one view. Out-of-limit and invalid samples break the line within a slice.
        /// </summary>
        protected void DrawSuperimposedWaveforms(PaintEventArgs e)
        {
            if (scopeSettings == null || scopeSettings.Traces == null || waveforms == null || scopeSettings.Ignition == null)
            {
                return;
            }

            foreach (TraceId traceId in traceZOrder.ZOrder)
            {
                Waveform waveform = waveforms[traceId];
                if (waveform == null)
                {
                    continue;
                }

                if (displayOnlyTraceId != null && displayOnlyTraceId.Value != waveform.TraceId.Value)
                {
                    continue;
                }

                Trace trace = scopeSettings.Traces[waveform.TraceId];
                if (!trace.Enabled.Value || trace.Scale.FullScaleValue == 0)
                {
                    continue;
                }

                int index = trace.Id.Value - 1;
                using (Pen pen = new Pen(colorSettings.Traces[index]))
                {
                    float spacing = (float)this.Width / ((float)waveform.NumberPointsPerSweep.Value / scopeSettings.Ignition.NumberOfCylinders);
                    double fullScale = trace.Scale.FullScaleValue;
                    double position = trace.Position.Value;
                    int offset = (int)(position * this.Height / fullScale);
                    offset = this.Height - offset;
                    double multiplier = this.Height / fullScale;
                    if (trace.Inverted.Value)
                    {
                        multiplier = -multiplier;
                    }
                    int numPoints = (int)(waveform.NumberPointsPerSweep.Value / scopeSettings.Ignition.NumberOfCylinders);
                    Point[][] points;
                    CreatePointArrays(out points, numPoints);
                    int pointsIndex = 0, index2 = 0;
                    for (int n = 0; n < points.Length; n++)
                    {
                        for (int n2 = 0; n2 < points[n].Length; n2++)
                        {
                            if (index2 < waveform.Points.Length)
                            {
                                points[n][pointsIndex].X = (int)(n2 * spacing);
                                float value = waveform.Points[index2++];

                                // some special rules from the devices
                                if ((!waveform.IsHighLimitExceeded(value)) && (!waveform.IsLowLimitExceeded(value)) && (waveform.IsValidValue(value)))
                                {
                                    value = trace.Scale.ConvertToUnits(value);
                                    points[n][pointsIndex].Y = offset - (int)(value * multiplier);
                                    pointsIndex++;
                                }
                                else
                                {
                                    PlotPoints(points[n], pointsIndex, e.Graphics, pen);
                                    pointsIndex = 0;
                                }
                            }
                        }
                        // If remaining points were not ploted.
                        PlotPoints(points[n], pointsIndex, e.Graphics, pen);
                        pointsIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// One point buffer per cylinder, each arrayLengths long. With zero cylinders the outer
        /// array is empty and the ignition drawers draw nothing.
        /// </summary>
        private void CreatePointArrays(out Point[][] points, int arrayLengths)
        {
            points = new Point[scopeSettings.Ignition.NumberOfCylinders][];
            for (int i = 0; i < points.Length; ++i)
            {
                points[i] = new Point[arrayLengths];
            }
        }

        /// <summary>
        /// Draws the plot's zoom waveforms on the screen.
        /// </summary>
        /// <param name="e">The paint event args pass from OnPaint.</param>
        protected void DrawZoomWaveforms(PaintEventArgs e)
        {
            // Draws a zoomed frame as one vertical min/max bar per pixel column. When there are
            // fewer than 2 samples per pixel it uses the plain polyline drawer instead. Values are
            // converted to units before min and max are taken.
            if (scopeSettings == null || scopeSettings.Traces == null || waveforms == null)
            {
                return;
            }

            float ratio = (float)waveforms[0].NumberPointsPerSweep.Value / this.Width;
            if (ratio < 2)
            {
                DrawWaveforms(e);
                return;
            }

            foreach (TraceId traceId in traceZOrder.ZOrder)
            {
                Waveform waveform = waveforms[traceId];
                if (waveform == null)
                {
                    continue;
                }

                if (displayOnlyTraceId != null && displayOnlyTraceId.Value != waveform.TraceId.Value)
                {
                    continue;
                }

                Trace trace = scopeSettings.Traces[waveform.TraceId];
                if (!trace.Enabled.Value || trace.Scale.FullScaleValue == 0)
                {
                    continue;
                }

                ratio = (float)waveform.NumberPointsPerSweep.Value / this.Width;
                int index = trace.Id.Value - 1;
                using (Pen pen = new Pen(colorSettings.Traces[index]))
                {
                    double fullScale = trace.Scale.FullScaleValue;
                    double position = trace.Position.Value;
                    int offset = (int)(position * this.Height / fullScale);
                    offset = this.Height - offset;
                    double multiplier = this.Height / fullScale;
                    if (trace.Inverted.Value)
                    {
                        multiplier = -multiplier;
                    }

                    float min = Single.PositiveInfinity, max = Single.NegativeInfinity;
                    bool oldMin = false;
                    float oldMinValue = Single.PositiveInfinity, oldMaxValue = Single.NegativeInfinity;
                    int x = 0;
                    float oldmod = 0;
                    int firstIndexInStep = 0;
                    bool foundValue = false;
                    for (int j = 0; j < waveform.Points.Length; j++)
                    {
                        // Column boundaries use the same modulo wrap as parade mode. With 2.5
                        // samples per pixel the wrap falls at j = 2, 4 and 7, so columns hold 2, 2
                        // and then 3 samples, averaging 2.5.
                        float mod = (j + 1) % ratio;
                        if (mod >= oldmod)
                        {
                            // do nothing
                        }
                        else
                        {
                            Point p1 = new Point(x, offset - 1);
                            Point p2 = new Point(x, offset - 1);

                            bool drawBar = false;

                            // A column made only of NaN samples draws nothing, but x still
                            // advances and its infinite extremes are carried forward as the
                            // previous column.
                            if (foundValue)
                            {
                                if (!Single.IsInfinity(min) && !Single.IsInfinity(max))
                                {
                                    if (oldMin)
                                    {
                                        if (!Single.IsInfinity(oldMinValue) && !Single.IsInfinity(oldMaxValue))
                                        {
                                            // Each bar is stretched to reach the previous column's
                                            // range so neighboring bars join into one trace. A
                                            // previous column of 1..3 followed by 5..6 draws the
                                            // second bar from 3 to 6.
                                            min = Math.Min(min, oldMaxValue);
                                            max = Math.Max(max, oldMinValue);
                                        }
                                        else if (!Single.IsInfinity(oldMinValue))
                                        {
                                            max = Math.Max(max, oldMinValue);
                                        }
                                        else if (!Single.IsInfinity(oldMaxValue))
                                        {
                                            min = Math.Min(min, oldMaxValue);
                                        }
                                    }

                                    p1 = new Point(x, offset - (int)(min * multiplier));
                                    p2 = new Point(x, offset - (int)(max * multiplier));
                                    if (p1.Y == p2.Y)
                                    {
                                        // this case makes it hard to tell if waveform points are in zoom,
                                        // to address this, we will shift the start point one pixel to the left.
                                        p1.X -= 1;
                                    }
                                    drawBar = true;
                                }
                                else if (Single.IsInfinity(min) && Single.IsInfinity(max))
                                {
                                    // An infinite extreme is drawn at the plot edge. Negative
                                    // infinity goes to the bottom (Height) and positive infinity
                                    // to the top (-1), so an all-infinite column draws a slanted
                                    // stub from the previous column's extreme to that edge.
                                    if (min != max) // both min and max are inf but are not equal ( min is -inf and max is inf)
                                    {
                                        p1 = new Point(x, Height);
                                        p2 = new Point(x, -1);
                                        drawBar = true;
                                    }
                                    else if (oldMin)
                                    {
                                        if (!Single.IsPositiveInfinity(max) && !Single.IsInfinity(oldMinValue))
                                        {
                                            p1 = new Point(x - 1, offset - (int)(oldMinValue * multiplier));
                                            p2 = new Point(x, Height);
                                            drawBar = true;
                                        }
                                        else if (!Single.IsNegativeInfinity(min) && !Single.IsInfinity(oldMaxValue))
                                        {
                                            p1 = new Point(x - 1, offset - (int)(oldMaxValue * multiplier));
                                            p2 = new Point(x, -1);
                                            drawBar = true;
                                        }
                                    }
                                }
                                else if (!Single.IsInfinity(max))
                                {
                                    if (oldMin && !Single.IsInfinity(oldMinValue))
                                    {
                                        max = Math.Max(max, oldMinValue);
                                    }
                                    p1 = new Point(x, Height);
                                    p2 = new Point(x, offset - (int)(max * multiplier));
                                    if (p1.Y == p2.Y)
                                    {
                                        // this case makes it hard to tell if waveform points are in zoom,
                                        // to address this, we will shift the start point one pixel to the left.
                                        p1.X -= 1;
                                    }
                                    drawBar = true;
                                }
                                else if (!Single.IsInfinity(min))
                                {
                                    if (oldMin && !Single.IsInfinity(oldMaxValue))
                                    {
                                        min = Math.Min(min, oldMaxValue);
                                    }
                                    p1 = new Point(x, offset - (int)(min * multiplier));
                                    p2 = new Point(x, -1);
                                    if (p1.Y == p2.Y)
                                    {
                                        // this case makes it hard to tell if waveform points are in zoom,
                                        // to address this, we will shift the start point one pixel to the left.
                                        p1.X -= 1;
                                    }
                                    drawBar = true;
                                }

                                if (drawBar)
                                {
                                    e.Graphics.DrawLine(pen, p1, p2);
                                }
                            }
                            // Moves to the next pixel column and keeps this column's extremes so
                            // the next bar can join to them.
                            x++;
                            oldMinValue = min;
                            oldMaxValue = max;
                            oldMin = true;
                            min = Single.PositiveInfinity;
                            max = Single.NegativeInfinity;
                            firstIndexInStep = j;
                            foundValue = false;
                        }
                        oldmod = mod;
                        if (!(Single.IsNaN(waveform.Points[j])))
                        {
                            foundValue = true;

                            float value = trace.Scale.ConvertToUnits(waveform.Points[j]);
                            min = Math.Min(min, value);
                            max = Math.Max(max, value);
                        }
                    }
                    // The last, partial column is drawn only when both of its extremes are finite.
                    if ((firstIndexInStep < waveform.Points.Length) && !Single.IsInfinity(min) && !Single.IsInfinity(max))
                    {
                        if (oldMin && !Single.IsInfinity(oldMinValue) && !Single.IsInfinity(oldMaxValue))
                        {
                            min = Math.Min(min, oldMaxValue);
                            max = Math.Max(max, oldMinValue);
                        }

                        Point p1 = new Point(x, offset - (int)(min * multiplier));
                        Point p2 = new Point(x, offset - (int)(max * multiplier));
                        e.Graphics.DrawLine(pen, p1, p2);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the plot's zero lines on the screen.
        /// </summary>
        /// <param name="e">The paint event args pass from OnPaint.</param>
        protected void DrawZeroLines(PaintEventArgs e)
        {
            bool dashedLines = false;

            if (scopeSettings == null || scopeSettings.Traces == null)
                return;

            if (!dashedLines)
                return;

            foreach (TraceId traceId in traceZOrder.ZOrder)
            {
                Trace trace = scopeSettings.Traces[traceId];
                if (trace == null || ((displayOnlyTraceId != null) && (displayOnlyTraceId.Value != trace.Id.Value)) || !trace.Enabled.Value)
                {
                    continue;
                }

                int index = scopeSettings.Traces.IndexOf(trace);
                using (Pen pen = new Pen(colorSettings.Traces[index]))
                {
                    pen.DashStyle = DashStyle.Dash;

                    int pos = 0;
                    if (draggingTraceZeroLine && ((int)trace.Id.Value == (int)PlotZeroLineTraceId.Value))
                    {
                        pos = PlotZeroLineDragPosition;
                    }
                    else if (((GraphControl)this.Parent).ZeroGrabberIsDragging && ((int)trace.Id.Value == (int)((GraphControl)this.Parent).ZeroGrabberTraceId.Value))
                    {
                        pos = ((GraphControl)this.Parent).ZeroGrabberDragPosition - ((GraphControl)this.Parent).MarginToPlotWindow;
                    }
                    else
                    {
                        double fullScaleValue = trace.Scale.FullScaleValue == 0 ? 1 : trace.Scale.FullScaleValue;
                        pos = (int)(trace.Position.Value * this.Height / (fullScaleValue));
                        pos = this.Height - pos;
                    }

                    e.Graphics.DrawLine(pen, 0, pos, PlotSize.Width, pos);
                }
            }
        }

        /// <summary>
        /// Draws the plot's cursors on the screen.
        /// </summary>
        /// <param name="e">The paint event args pass from OnPaint.</param>
        protected void DrawCursors(PaintEventArgs e)
        {
            // Each enabled cursor becomes a full-height vertical line, drawn from the bottom of
            // the z-order to the top. Position 0.25 s in a 1 s sweep on an 800 pixel plot gives x
            // = 200. With a sweep length of 0 only a dragged cursor is drawn.
            using (Pen pen = new Pen(colorSettings.Cursor))
            {
                if (scopeSettings != null && scopeSettings.Cursors != null)
                {
                    foreach (CursorId cursorId in cursorZOrder.ZOrderBottomToTop)
                    {
                        Cursor cursor = scopeSettings.Cursors[cursorId];
                        if (cursor == null || !cursor.Enabled.Value)
                        {
                            continue;
                        }

                        if (draggingCursor && draggingCursorId != null && (int)cursor.Id.Value == (int)draggingCursorId.Value)
                        {
                            e.Graphics.DrawLine(pen, draggingCursorPosition, 0, draggingCursorPosition, this.Height);
                        }
                        else
                        {
                            if (scopeSettings.Sweep.Seconds > 0)
                            {
                                int position = (int)(cursor.Position.Value * PlotSize.Width / scopeSettings.Sweep.Seconds);
                                e.Graphics.DrawLine(pen, position, 0, position, this.Height);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the zoom focus line on screen.
        /// </summary>
        /// <param name="e">The paint event args pass from OnPaint.</param>
        protected void DrawZoomFocusLine(PaintEventArgs e)
        {
            // Drawn only while zoomed and paused. During a drag the line follows the mouse;
            // otherwise the stored focus is mapped into the visible frame. Each draw also moves
            // the zoom line grab band to the line.
            if (scopeSettings == null || scopeSettings.ZoomFactor.Value == ZoomFactor.Zoom.x1 || playbackCommands == null || playbackCommands.IsPlaying)
                return;

            if (draggingZoomLine)
            {
                e.Graphics.DrawLine(penZoom, zoomLineMousePosition, 0, zoomLineMousePosition, this.Height);

                CalculateZoomLineRectangle();
            }
            else
            {
                // only draw the zoom line if it is in between the boundaries of the plot.
                if (playbackCommands.ZoomFocusPosition.Value < playbackCommands.CurrentBufferPosition.Value || playbackCommands.ZoomFocusPosition.Value > playbackCommands.CurrentBufferPosition.Value + playbackCommands.ZoomFrameSize.Value)
                    return;

                // The range check above guarantees focus ≥ current position, so this unsigned
                // difference cannot wrap. Current 5000, frame 10000, focus 7500 and width 800 give
                // x = 200.
                uint nPosition = playbackCommands.ZoomFocusPosition.Value - playbackCommands.CurrentBufferPosition.Value;
                int x = (int)(this.Width * nPosition / playbackCommands.ZoomFrameSize.Value);
                if (x < 0 || x >= this.Width)
                    return;

                e.Graphics.DrawLine(penZoom, x, 0, x, this.Height);

                CalculateZoomLineRectangle();
            }
        }

        /// <summary>
        /// Draws the RPM value on the screen.
        /// </summary>
        /// <param name="e">Paint event.</param>
        protected void DrawRpm(PaintEventArgs e)
        {
            // Shows the first RPM value, or dashes when there is none. The label box moves only
            // during a drag past the movement threshold. Each draw asks playback for a new RPM
            // value, the same way OnPaint asks for waveforms.
            if (rpmVisible)
            {
                string rpmData_ = RpmDefaultValueStr;
                if (rpmData != null && rpmData.Count > 0)
                {
                    rpmData_ = rpmData[0].Value.ToString();
                }
                string displayText = rpmLabel + rpmData_;
                if (Math.Abs(lastMouseDownPoint.X - lastMouseMovePoint.X) >= AllowedPointOffset || Math.Abs(lastMouseDownPoint.Y - lastMouseMovePoint.Y) >= AllowedPointOffset)
                {
                    if (draggingRpm)
                    {
                        rectRpmString.X = rpmLocation.X;
                        rectRpmString.Y = rpmLocation.Y;
                    }
                }
                e.Graphics.DrawString(displayText, fontRpmString, brushPaintString, rectRpmString, drawFormatLeftCenter);

                if (playbackCommands != null)
                {
                    playbackCommands.RequestRpmUpdate();
                }
            }
        }

        /// <summary>
        /// Draws the "Wait for Trigger" labeling on the screen.
        /// </summary>
        /// <param name="e">Paint event.</param>
        protected void DrawStringWaitingForTrigger(PaintEventArgs e)
        {
            // The text appears only when a trigger source is set, its trace is not hidden by the
            // single-trace filter, and the waveform list reports no trigger found. It is placed in
            // the bottom-right corner, 7 pixels above the bottom edge.
            if (ignorePaints ||
                scopeSettings == null ||
                scopeSettings.Triggers == null ||
                scopeSettings.Triggers.SelectedTrigger == null)
            {
                return;
            }
            Trigger trigger = scopeSettings.Triggers.SelectedTrigger;
            Trace trace = scopeSettings.Triggers.SelectedTrigger.AssociatedTrace;
            if (trigger.Source.IsNone())
            {
                return;
            }

            if (displayOnlyTraceId != null && trace != null && displayOnlyTraceId.Value != trace.Id.Value)
            {
                return;
            }
            if (waveforms != null && !waveforms.DisplayTriggerFound)
            {
                SizeF sizeF = e.Graphics.MeasureString(waitForTrigger, fontWaitForTriggerString);
                int width = (int) sizeF.Width;
                int height = (int)e.Graphics.MeasureString(waitForTrigger, fontWaitForTriggerString).Height;
                Rectangle rectangle = new Rectangle(Control.Width - width, Control.Height - height - 7, width + 7, height);

                e.Graphics.DrawString(waitForTrigger, fontWaitForTriggerString, brushPaintString, rectangle, drawFormatLeftCenter);
            }
        }

        private void SetStringFormat(StringFormat format, StringAlignment alignment, StringAlignment lineAlignment, StringFormatFlags flags)
        {
            format.Alignment = alignment;
            format.LineAlignment = lineAlignment;
            format.FormatFlags = flags;
        }

        /// <summary>
        /// Draws the trigger on the screen.
        /// </summary>
        /// <param name="e">The paint event args pass from OnPaint.</param>
        protected void DrawTrigger(PaintEventArgs e)
        {
            // Skipped for ignition sweeps, which DrawIgnitionTrigger handles instead. The pen is
            // the trigger color for cylinder sources and for traces other than 1–4, and the
            // trace's own color otherwise. The finally block releases the pen on every return
            // path.
            if (ignorePaints || scopeSettings == null || scopeSettings.Triggers == null || scopeSettings.Triggers.SelectedTrigger == null || scopeSettings.Sweep.IsIgnitionSweep())
                return;

            Trigger trigger = scopeSettings.Triggers.SelectedTrigger;
            Trace trace = scopeSettings.Triggers.SelectedTrigger.AssociatedTrace;

            Pen pen = null;
            try
            {
                if (trigger.Source.IsNone())
                {
                    return;
                }

                if (displayOnlyTraceId != null && trace != null && displayOnlyTraceId.Value != trace.Id.Value)
                {
                    return;
                }

                if (trace != null && trace.Scale.FullScaleValue == 0)
                {
                    return;
                }

                if (trigger.Source.IsCylinder())
                {
                    pen = new Pen(colorSettings.Trigger);
                }
                else
                {
                    if (trace != null)
                    {
                        switch (trace.Id.Value)
                        {
                            case TraceId.ID_1:
                            case TraceId.ID_2:
                            case TraceId.ID_3:
                            case TraceId.ID_4:
                                int index = trace.Id.Value - 1;
                                pen = new Pen(colorSettings.Traces[index]);
                                break;
                            default:
                                pen = new Pen(colorSettings.Trigger);
                                break;
                        }
                    }
                    else
                    {
                        pen = new Pen(colorSettings.Trigger);
                    }

                }

                int xCenter;
                int yCenter;
                CalculateTriggerCenter(trace, trigger, out xCenter, out yCenter);

                Bitmap templateBitmap;
                Rectangle r;

                // An on-screen trigger is a plus sign; an off-screen one becomes an up or down
                // arrow pinned to the nearest edge.
                if (IsTriggerInView(xCenter, yCenter, out templateBitmap, out r))
                {
                    e.Graphics.DrawLine(pen, xCenter, yCenter - triggerPlusOffset, xCenter, yCenter + triggerPlusOffset);
                    e.Graphics.DrawLine(pen, xCenter - triggerPlusOffset, yCenter, xCenter + triggerPlusOffset, yCenter);

                }
                else
                {
                    DrawWithTemplateBitmap(e.Graphics, templateBitmap, pen.Color, r.X, r.Y);
                }


                // During a drag a second cross is drawn at the mouse position, while the first
                // still marks the stored trigger.
                if (draggingTrigger)
                {
                    xCenter = triggerMousePosition.X;
                    yCenter = triggerMousePosition.Y;
                    e.Graphics.DrawLine(pen, xCenter, yCenter - triggerPlusOffset, xCenter, yCenter + triggerPlusOffset);
                    e.Graphics.DrawLine(pen, xCenter - triggerPlusOffset, yCenter, xCenter + triggerPlusOffset, yCenter);
                }

                colorTrigger = pen.Color;
            }
            finally
            {
                Utility.DisposeAndClear(ref pen);
            }

        }

        /// <summary>
        /// Works on a clone, so the shared template bitmap is never changed. White becomes
        /// transparent, and magenta is remapped to the requested color while drawing.
        /// </summary>
        private void DrawWithTemplateBitmap(Graphics graphics, Bitmap templateBitmap, Color newColor, int x, int y)
        {
            using(Bitmap bitmap = (Bitmap) templateBitmap.Clone())
            {
                using(ImageAttributes imageAttributes = new ImageAttributes())
                {
                    bitmap.MakeTransparent(Color.White);

                    ColorMap colorMap = new ColorMap();
                    colorMap.OldColor = Color.Magenta;
                    colorMap.NewColor = newColor;
                    imageAttributes.SetRemapTable(new ColorMap[] {colorMap});

                    Rectangle destinationRect = new Rectangle(x, y, bitmap.Width, bitmap.Height);
                    graphics.DrawImage(bitmap, destinationRect, 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, imageAttributes);
                }
            }            
        }

        /// <summary>
        /// Draws the ignition trigger on the screen.
        /// </summary>
        /// <param name="e">The paint event args pass from OnPaint.</param>
        protected void DrawIgnitionTrigger(PaintEventArgs e)
        {
            // Drawn only for ignition sweeps on the ignition scope type with a cylinder trigger
            // source, using trace 1 for the level. The marker is a right-pointing triangle, 8
            // pixels from center to each vertex, at the left edge.
            if (scopeSettings == null || !scopeSettings.Sweep.IsIgnitionSweep())
            {
                return;
            }

            Trigger trigger = scopeSettings.Triggers.SelectedTrigger;
            Trace trace = null;
            using (Brush brush = new SolidBrush(colorSettings.Trigger))
            {
                if (scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope && scopeSettings.Triggers.SelectedTrigger.Source.IsCylinder())
                {
                    trace = scopeSettings.Traces[new TraceId(TraceId.ID_1)];
                }

                if (trace == null)
                {
                    return;
                }

                if (!trigger.Source.IsCylinder())
                {
                    return;
                }

                if (trace.Scale.FullScaleValue == 0)
                {
                    return;
                }

                int size = triggerPlusOffset + 1;

                int xCenter;
                int yCenter;
                CalculateTriggerCenter(trace, trigger, out xCenter, out yCenter);

                Bitmap templateBitmap;
                Rectangle r;

                if (IsTriggerInView(xCenter, yCenter, out templateBitmap, out r))
                {
                    e.Graphics.FillPolygon(brush, new Point[]
                                                     {
                                                         new Point(xCenter, yCenter - size),
                                                         new Point(xCenter, yCenter + size),
                                                         new Point(xCenter + size, yCenter),
                                                         new Point(xCenter, yCenter - size)
                                                     });
                }
                else
                {
                    DrawWithTemplateBitmap(e.Graphics, templateBitmap, this.colorSettings.Trigger, r.X, r.Y);
                }

                // During a drag a second triangle follows the mouse height at the left edge.
                if (draggingTrigger)
                {
                    xCenter = 0;
                    yCenter = triggerMousePosition.Y;

                    e.Graphics.FillPolygon(brush, new Point[]
                                             {
                                                 new Point(xCenter, yCenter - size),
                                                 new Point(xCenter, yCenter + size),
                                                 new Point(xCenter + size, yCenter),
                                                 new Point(xCenter, yCenter - size)
                                             });
                }
            }
        }

        /// <summary>
        /// Draws the plot's border on the screen.
        /// </summary>
        /// <param name="e">The paint event args pass from OnPaint.</param>
        protected void DrawPlotBorder(PaintEventArgs e)
        {
            // Vertical lines on the left edge and on the last pixel column, so the right line
            // stays inside the control.
            using (Pen pen = new Pen(colorSettings.Border))
            {
                e.Graphics.DrawLine(pen, 0, 0, 0, this.Size.Height);
                e.Graphics.DrawLine(pen, this.Size.Width - 1, 0, this.Size.Width - 1, this.Size.Height);
            }
        }
        #endregion

        /// <summary>
        /// Calculate the trace's rectangle.
        /// </summary>
        protected void CalculateTraceRectangles()
        {
            // The array is reallocated only when the trace count changes. Each band is 24 pixels
            // tall across the full width, centered on the zero line: height 400, position 2 and
            // full scale 10 give y = 320 and a band from 308 to 332. A trace with zero full scale
            // stops the loop, and later slots keep their old bands.
            if (scopeSettings != null)
            {
                if (traceRectangles == null || traceRectangles.Length != scopeSettings.Traces.Count)
                {
                    traceRectangles = new Rectangle[scopeSettings.Traces.Count];
                }

                for (int i = 0; i < scopeSettings.Traces.Count; ++i)
                {
                    Trace trace = scopeSettings.Traces[i];

                    if (trace.Scale.FullScaleValue == 0)
                    {
                        return;
                    }

                    int x = 0;
                    int y = (int)(trace.Position.Value * this.Height / (trace.Scale.FullScaleValue));
                    y = this.Height - y;
                    traceRectangles[i] = new Rectangle(x, y - traceZeroLineGrabOffset, PlotSize.Width, traceZeroLineGrabOffset * 2);
                }
            }
        }

        /// <summary>
        /// Calculate the position of the center of the trigger grab rectangle.
        /// </summary>
        protected void CalculateTriggerCenter(Trace trace, Trigger trigger, out int x, out int y)
        {
            // x is the trigger delay as a fraction of the sweep times the width, or 0 for ignition
            // sweeps. y is (level + position) over full scale times height, measured from the
            // bottom. Level 1, position 2, full scale 10 and height 400 give 120, so y = 280.
            // Inversion negates the level, and ignition sweeps flip that sense. Without a trace, y
            // sits 10% up from the bottom.
            if (scopeSettings.Sweep.IsIgnitionSweep())
            {
                x = 0;
            }
            else
            {
                x = (int)(trigger.Delay.Value * this.PlotSize.Width / scopeSettings.Sweep.Seconds);
            }

            if (trace != null)
            {
                bool isTraceInverted = trace.Inverted.Value;
                if (scopeSettings.Sweep.IsIgnitionSweep())
                {
                    isTraceInverted = !isTraceInverted;
                }

                if (isTraceInverted)
                {
                    y = (int)Math.Round((-trigger.Level.Value + trace.Position.Value) * this.Height / trace.Scale.FullScaleValue);
                }
                else
                {
                    y = (int)Math.Round((trigger.Level.Value + trace.Position.Value) * this.Height / trace.Scale.FullScaleValue);
                }
            }
            else
            {
                y = (int)(0.1 * this.Height);
            }

            // Shift the point between 1 and Ground
            y = this.Height - y;
        }

        /// <summary>
        /// In view means 0 ≤ y &lt; Height, in which case the bitmap is null and the rectangle
        /// empty. Otherwise an arrow bitmap is chosen for the side the trigger went off, centered
        /// on x but kept inside 0..Width-bitmapWidth, and pinned to the top or bottom edge.
        /// </summary>
        protected bool IsTriggerInView(int x, int y, out Bitmap bitmapOutOfView, out Rectangle rectOutOfView)
        {
            bool isTriggerInView = false;
            bitmapOutOfView = null;
            rectOutOfView = Rectangle.Empty;

            if (y >= 0 && y < this.Height)
            {
                isTriggerInView = true;
            }
            else
            {
                bool isAboveView = (y < 0);
                bitmapOutOfView = isAboveView ? DigitalGraphics.SCOPE_ICON_TriggerArrowUp : DigitalGraphics.SCOPE_ICON_TriggerArrowDown;

                int xPosition = Math.Min(Math.Max(x - (bitmapOutOfView.Width / 2), 0), this.Width - bitmapOutOfView.Width);
                int yPosition = (isAboveView) ? 0 : this.Height - bitmapOutOfView.Height;
                rectOutOfView = new Rectangle(xPosition, yPosition, bitmapOutOfView.Width, bitmapOutOfView.Height);
            }

            return isTriggerInView;
        }

        /// <summary>
        /// Calculate the trigger's rectangle.
        /// </summary>
        protected void CalculateTriggerRectangle()
        {
            // For an on-screen trigger the grab square starts 12 pixels up and left of the center
            // and is 30 pixels wide and tall, so it reaches 18 pixels right and down: center (100,
            // 50) gives (88, 38, 30, 30). For an off-screen trigger the arrow's bounds become the
            // grab area. Ignition sweeps always use trace 1.
            if (scopeSettings != null)
            {
                // Calculate the "X" center
                Trigger trigger = scopeSettings.Triggers.SelectedTrigger;
                Trace trace = scopeSettings.Triggers.SelectedTrigger.AssociatedTrace;

                if (trigger.Source.IsNone())
                {
                    return;
                }

                if (scopeSettings.Sweep.IsIgnitionSweep())
                {
                    trace = scopeSettings.Traces[new TraceId(TraceId.ID_1)];
                }

                if (trace != null && trace.Scale.FullScaleValue == 0)
                {
                    return;
                }

                int xCenter;
                int yCenter;
                CalculateTriggerCenter(trace, trigger, out xCenter, out yCenter);

                Bitmap templateBitmap;
                Rectangle templateRectangle;

                if (IsTriggerInView(xCenter, yCenter, out templateBitmap, out templateRectangle))
                {
                    triggerRectangle = new Rectangle(xCenter - triggerGrabOffset, yCenter - triggerGrabOffset, (int)(triggerGrabOffset * 2.5), (int)(triggerGrabOffset * 2.5));
                }
                else
                {
                    triggerRectangle = templateRectangle;
                }
            }
        }

        /// <summary>
        /// Calculate the position of the center of the cursor grab rectangle.
        /// </summary>
        protected void CalculateCursorRectangles()
        {
            // The array is reallocated only when the cursor count changes. Each cursor gets a
            // full-height band 24 pixels wide centered on its x.
            if (scopeSettings != null)
            {
                if (cursorRectangles == null || cursorRectangles.Length != scopeSettings.Cursors.Count)
                {
                    cursorRectangles = new Rectangle[scopeSettings.Cursors.Count];
                }

                for (int i = 0; i < scopeSettings.Cursors.Count; ++i)
                {
                    Cursor cursor = scopeSettings.Cursors[i];

                    // Calculate the "X" center
                    int x = (int)(cursor.Position.Value * PlotSize.Width / scopeSettings.Sweep.Seconds);

                    cursorRectangles[i] = new Rectangle(x - cursorPlusOffset, 0, cursorPlusOffset * 2, this.Height);
                }
            }
        }

        /// <summary>
        /// Calculate the position of the center of the zoom line grab rectangle.
        /// </summary>
        protected void CalculateZoomLineRectangle()
        {
            // The band is 24 pixels wide around the zoom focus line, following the mouse during a
            // drag. A zero frame size places it at x = 0.
            if (scopeSettings == null || scopeSettings.ZoomFactor.Value == ZoomFactor.Zoom.x1 || playbackCommands == null || playbackCommands.IsPlaying)
                return;

            int x = 0;

            if (draggingZoomLine)
            {
                x = zoomLineMousePosition;
            }
            else
            {
                uint nPosition = playbackCommands.ZoomFocusPosition.Value - playbackCommands.CurrentBufferPosition.Value;
                if (playbackCommands.ZoomFrameSize.Value != 0)
                    x = (int)(this.Width * nPosition / playbackCommands.ZoomFrameSize.Value);
                else
                    x = 0;
            }

            zoomLineRectangle = new Rectangle(x - zoomLineGrabOffset, 0, zoomLineGrabOffset * 2, this.Height);
        }

        /// <summary>
        /// The box width comes from the label plus the dashes, but never less than
        /// MinRpmStringWidth. A saved location of (25, 50) on an 800x400 plot places the box at
        /// (200, 200). A negative saved value centers the box horizontally a quarter of the way
        /// down.
        /// </summary>
        private void CalculateRpmRectangle()
        {
            // Measured on the screen: creating this control's handle here, before its parent has
            // one, leaves the plot unpainted under mono once a hidden graph is shown.
            Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);
            int width, height;
            string displayText = rpmLabel + RpmDefaultValueStr;
            SizeF sizeF = graphics.MeasureString(displayText, fontRpmString);
            width = (int)sizeF.Width;
            height = (int)graphics.MeasureString(rpmLabel, fontRpmString).Height;
            graphics.Dispose();
            rectRpmString.Width = Math.Max(width, MinRpmStringWidth);
            rectRpmString.Height = height;
            double x, y;
            configuration.GetRpmStringLocation(out x, out y);
            if ((x >= 0) && (y >= 0))
            {
                rpmLocation.X = (int)x * PlotSize.Width / 100;
                rpmLocation.Y = (int)y * PlotSize.Height / 100;
                rectRpmString.X = rpmLocation.X;
                rectRpmString.Y = rpmLocation.Y;
            }
            else
            {
                rectRpmString.X = (PlotSize.Width - width) / 2;
                rectRpmString.Y = PlotSize.Height / 4;
            }
        }

        /// <summary>
        /// A grab only sets the drag flag. A drop turns the clamped y back into a trace position
        /// measured from the bottom, the inverse of CalculateTraceRectangles: height 400, y 320 and
        /// full scale 10 give 80*10/400 = 2. The trace is looked up by the id set at mouse-down.
        /// </summary>
        protected void DragDropTrace(bool grab, int x, int y)
        {
            draggingTraceZeroLine = grab;
            if (grab)
                return;

            if (scopeSettings == null || settingsCommands == null || this.Height <= 0)
                return;

            int yPos = (y < 0) ? 0 : ((y > PlotSize.Height) ? (this.Height - 1) : y);
            yPos = this.Height - yPos;

            Trace trace = scopeSettings.Traces[PlotZeroLineTraceId];
            if (trace.IsModifiablePosition)
            {
                TracePosition position = new TracePosition((double)yPos * trace.Scale.FullScaleValue / this.Height);
                settingsCommands.SetTracePosition(trace.Id, position);
            }
        }

        /// <summary>
        /// A drop maps x to a buffer position the same way the double-click handler does, stores it
        /// as the zoom focus, clears the preview through scopePresentationCommands and repaints.
        /// </summary>
        protected void DragDropZoomLine(bool grab, int x, int y)
        {
            draggingZoomLine = grab;
            if (grab)
                return;

            if (settingsCommands == null || this.Height <= 0)
                return;

            uint nFrameSize = playbackCommands.ZoomFrameSize.Value;
            uint nPosition = playbackCommands.CurrentBufferPosition.Value + (uint)((long)nFrameSize * x / this.Width);
            playbackCommands.ZoomFocusPosition = new BufferPosition((uint)nPosition);

            scopePresentationCommands.ZoomLinePosition(false, 0);

            Refresh();
        }

        /// <summary>
        /// A drop further than 25 pixels from the grab pages the buffer by one frame. Dragging
        /// right goes back (floored at 0) and dragging left goes forward, capped so the frame ends
        /// at the buffer end. With frame 1000, buffer 5000 and position 4500, a left swipe gives
        /// 4000 and a right swipe 3500.
        /// </summary>
        protected void DragDropScroll(bool grab, int x, int y)
        {
            draggingScroll = grab;

            // grab the start position
            if (grab)
            {
                scollStartPoint = x;
                return;
            }

            if (playbackCommands == null || this.Height <= 0)
                return;
            scrollEndPoint = x;
            draggingScroll = false;

            if (Math.Abs(scrollEndPoint - scollStartPoint) > 25)
            {
                int framesize = (int)playbackCommands.ZoomFrameSize.Value;
                int oldposition = (int)playbackCommands.CurrentBufferPosition.Value;
                int buffersize = (int)playbackCommands.BufferSize.Value;
                int position;
                if (scrollEndPoint > scollStartPoint)
                {
                    if (oldposition - framesize > 0)
                    {
                        position = oldposition - framesize;
                    }
                    else
                    {
                        position = 0;
                    }
                }
                else if (oldposition + framesize < playbackCommands.BufferSize.Value)
                {
                    position = oldposition + framesize;
                }
                else if (buffersize - framesize > 0)
                {
                    position = buffersize - framesize;
                }
                else
                {
                    position = 0;
                }
                playbackCommands.RequestWaveform(new BufferPosition((uint)position));
            }
        }

        /// <summary>
        /// Drag and drop the trigger length and height.
        /// </summary>
        /// <param name="grab">True grab.</param>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position.</param>
        protected void DragDropTrigger(bool grab, int x, int y)
        {
            // The y flip and level formula undo CalculateTriggerCenter. Height 400, y 120 from the
            // top becomes 280, and with full scale 10 and position 2 the level is 280*10/400 - 2 =
            // 5. Delay is x times sweep seconds over width. What is modifiable decides which
            // setter runs: level and delay together, level only, or delay only.
            draggingTrigger = grab;
            if (grab)
                return;

            if (scopeSettings == null || settingsCommands == null)
                return;

            // Get the selected trigger and trace.
            Trigger trigger = scopeSettings.Triggers.SelectedTrigger;
            Trace trace = trigger.AssociatedTrace;

            if (scopeSettings.Sweep.IsIgnitionSweep())
            {
                trace = scopeSettings.Traces[new TraceId(TraceId.ID_1)];
            }

            // Just in case we flip flop in and out of this function the drag/drop code might get confused
            // so we will use an "on/off" toggle to ignore WM_PAINT messages. If we get a WM_PAINT
            // while ignoring the WM_PAINT, then we will force a refresh later
            y = this.Height - y;

            // Paints are suppressed only when both level and delay are modifiable, and the flag is
            // cleared before the closing Refresh.
            ignorePaints = (trigger.IsModifiableDelay && trigger.IsModifiableLevel);

            // check for trace-based triggers
            if (trace != null && trigger.IsModifiableLevel && trigger.IsModifiableDelay)
            {
                TriggerLevel level = new TriggerLevel((double)y * trace.Scale.FullScaleValue / this.Height - trace.Position.Value);
                if (!scopeSettings.Sweep.IsIgnitionSweep())
                {
                    if (trace.Inverted.Value)
                    {
                        level.Value = -level.Value;
                    }
                }
                else
                {
                    if (!trace.Inverted.Value)
                    {
                        level.Value = -level.Value;
                    }
                }
                TriggerDelay delay = new TriggerDelay((double)x * scopeSettings.Sweep.Seconds / PlotSize.Width);
                settingsCommands.SetTriggerLevelDelay(level, delay);
            }
            else if (trace != null && (trigger.IsModifiableLevel))
            {
                TriggerLevel level = new TriggerLevel((double)y * trace.Scale.FullScaleValue / this.Height - trace.Position.Value);
                if (!scopeSettings.Sweep.IsIgnitionSweep())
                {
                    if (trace.Inverted.Value)
                    {
                        level.Value = -level.Value;
                    }
                }
                else
                {
                    if (!trace.Inverted.Value)
                    {
                        level.Value = -level.Value;
                    }
                }
                settingsCommands.SetTriggerLevel(level);
            }
            else if (trigger.IsModifiableDelay)
            {
                TriggerDelay delay = new TriggerDelay((double)x * scopeSettings.Sweep.Seconds / PlotSize.Width);
                settingsCommands.SetTriggerDelay(delay);
            }

            ignorePaints = false;
            this.Refresh();
        }

        /// <summary>
        /// Drag and drop the cursors distance from the beginning of trace
        /// </summary>
        /// <param name="grab">True to start grab, false to drop.</param>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position (not used).</param>
        protected void DragDropCursor(bool grab, int x, int y)
        {
            // The drop x is clamped to 0..Width (the full width is allowed here) and turned into
            // seconds: x 200 on an 800 pixel plot with a 1 s sweep gives 0.25. After the position
            // is written, the drag preview is cleared through scopePresentationCommands.
            draggingCursor = grab;
            if (grab)
            {
                return;
            }

            if (scopeSettings == null || settingsCommands == null)
                return;

            Size size = PlotSize;
            if (size.Width <= 0)
                return;
            int xPos = (x < 0) ? 0 : ((x > PlotSize.Width) ? PlotSize.Width : x);

            Cursor cursor = scopeSettings.Cursors[cursorIndex];

            if (!cursor.IsModifiablePosition)
                return;
            CursorPosition position = new CursorPosition(xPos * scopeSettings.Sweep.Seconds / (double)PlotSize.Width);
            settingsCommands.SetCursorPosition(cursor.Id, position);
            if (scopePresentationCommands != null)
            {
                scopePresentationCommands.CursorLinePosition(false, cursor.Id, 0);
            }
        }

        /// <summary>
        /// Sets the settings commands object for this class.
        /// </summary>
        public IScopeBusinessSettingsCommands SettingsCommands
        {
            set
            {
                settingsCommands = value;
                // The direction overlay gets the same command object so its nudges write settings
                // too.
                directionControl.SettingsCommands = settingsCommands;
            }
        }

        /// <summary>
        /// Sets the playback commands object for this class.
        /// </summary>
        public IScopePresentationPlaybackCommands PlaybackCommands
        {
            set
            {
                playbackCommands = value;
                // The direction overlay shares the playback commands as well.
                directionControl.PlaybackCommands = value;
            }
        }

        /// <summary>
        /// Sets the scope presentation commands object.
        /// </summary>
        public IScopePresentationCommands ScopePresentationCommands
        {
            set { scopePresentationCommands = value; }
        }

        /// <summary>
        /// Sets the scope settings.
        /// </summary>
        public ScopeSettings ScopeSettings
        {
            set 
            {
                // The new settings reach the overlay, and every grab rectangle except the RPM box
                // is rebuilt from them.
                scopeSettings = value;
                directionControl.ScopeSettings = scopeSettings;
                Invalidate();

                CalculateZoomLineRectangle();
                CalculateTraceRectangles();
                CalculateTriggerRectangle();
                CalculateCursorRectangles();
            }
        }

        /// <summary>
        /// Sets the trace to display.
        /// </summary>
        public TraceId DisplayOnlyTraceId
        {
            set
            {
                // No repaint is requested, so the filter takes effect on the next paint.
                displayOnlyTraceId = value;
            }
        }

        /// <summary>
        /// Gets or sets whether ticks should be drawn.
        /// </summary>
        public bool Ticks
        {
            get { return ticks; }
            set
            {
                ticks = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Sets the number of vertical divisions.
        /// </summary>
        public int NumberOfVerticalDivisions
        {
            set
            {
                numberOfVerticalDivisions = value;

                // A repaint is requested only when ticks are on; otherwise the new count shows on
                // the next paint.
                if (ticks)
                {
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Sets the number of horizontal divisions.
        /// </summary>
        public int NumberOfHorizontalDivisions
        {
            set
            {
                numberOfHorizontalDivisions = value;

                if (ticks)
                {
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the grid should be drawn.
        /// </summary>
        public bool Grid
        {
            get
            {
                return grid;
            }
            set
            {
                grid = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the waveforms.
        /// </summary>
        public Dortatro.Scope.Common.Library.WaveformList Waveforms
        {
            get
            {
                return waveforms;
            }
            set
            {
                waveforms = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets the outer most control. (In this class it is always the this object).
        /// </summary>
        public Control Control
        {
            // Used to size the waiting-for-trigger text box from the control's own size.
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Gets the plot size.
        /// </summary>
        public System.Drawing.Size PlotSize
        {
            // All plot math uses the whole control size; there is no margin inside the control.
            get { return this.Size; }
        }

        /// <summary>
        /// Sets the colors.
        /// </summary>
        public ColorSettings ColorSettings
        {
            set
            {
                // Sets the plot background and swaps in a 4-pixel dash-dot zoom pen in the cursor
                // color and a text brush in the border color.
                colorSettings = value;

                directionControl.ColorSettings = colorSettings;

                // Set this object's background.
                this.BackColor = colorSettings.BackgroundPlot;

                Utility.DisposeAndSet(ref penZoom, new Pen(colorSettings.Cursor));
                penZoom.Width = 4;
                penZoom.DashStyle = DashStyle.DashDot;

                Utility.DisposeAndSet(ref brushPaintString, new SolidBrush(colorSettings.Border));
            }
        }

        /// <summary>
        /// Gets or sets whether the plot's zero line is being dragged.
        /// </summary>
        public bool PlotZeroLineIsDragging
        {
            // Mouse-down and mouse-up drive this flag; DrawZeroLines reads it together with the id
            // and preview position below.
            get { return draggingTraceZeroLine; }
            set { draggingTraceZeroLine = value; }
        }

        /// <summary>
        /// Gets or sets the trace's id that is being dragged.
        /// </summary>
        public TraceId PlotZeroLineTraceId
        {
            get { return traceZeroLineTraceId; }
            set { traceZeroLineTraceId = value; }
        }

        /// <summary>
        /// Gets or sets the current drag position.
        /// </summary>
        public int PlotZeroLineDragPosition
        {
            get { return traceZeroLineDragPosition; }
            set { traceZeroLineDragPosition = value; }
        }

        /// <summary>
        /// Sets the trace Z-Orderer.
        /// The Z-Order changes based on the trace selected for grab dragging.
        /// </summary>
        public TraceZOrder TraceOrder
        {
            // Unlike the cursor z-order, no change event is hooked here.
            set { traceZOrder = value; }
        }

        /// <summary>
        /// Gets or sets the cursor Z-Orderer, null is invalid
        /// The Z-Order changes based on the cursor selected for grab dragging.
        /// </summary>
        public CursorZOrder CursorZOrder
        {
            get
            {
                return cursorZOrder;
            }
            // Moves the change subscription from the old object to the new one. The object created
            // by the field initializer never goes through this setter, so it has no subscription
            // until one is assigned here.
            set
            {
                if (cursorZOrder != null)
                {
                    cursorZOrder.CursorZOrderChanged -= OnCursorZOrderChanged;
                }

                cursorZOrder = value;

                if (cursorZOrder != null)
                {
                    cursorZOrder.CursorZOrderChanged += OnCursorZOrderChanged;
                }
            }
        }

        /// <summary>
        /// Repaints only the grab band of the enabled cursor whose id matches the event, using slot
        /// id minus one.
        /// </summary>
        private void OnCursorZOrderChanged(object sender, CursorZOrderChangedEventArgs args)
        {
            foreach (Cursor cursor in scopeSettings.Cursors)
            {
                if (!cursor.Enabled.Value)
                {
                    continue;
                }

                if (!args.CursorId.Equals(cursor.Id))
                {
                    continue;
                }

                int i = cursor.Id.Value - 1;
                if (i >= 0 && i < cursorRectangles.Length)
                {
                    Invalidate(cursorRectangles[i]);
                }
            }
        }

        public RpmValueList RpmDataUpdate
        {
            set
            {
                rpmData = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets whether the rpm is visible.
        /// </summary>
        public bool RpmVisible
        {
            get { return rpmVisible; }
            set
            {
                rpmVisible = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Sets whether the digital input state is visible.
        /// </summary>
        public bool DigitalISVisible
        {
            set { digitalISVisible = value; }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the fonts, brush, string format, zoom pen and direction overlay, setting
            // each field to null after disposal.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                if (drawFormatLeftCenter != null)
                {
                    drawFormatLeftCenter.Dispose();
                    drawFormatLeftCenter = null;
                }

                if (brushPaintString != null)
                {
                    brushPaintString.Dispose();
                    brushPaintString = null;
                }

                if (fontIsHardwareAvailable != null)
                {
                    fontIsHardwareAvailable.Dispose();
                    fontIsHardwareAvailable = null;
                }

                if (fontWaitForTriggerString != null)
                {
                    fontWaitForTriggerString.Dispose();
                    fontWaitForTriggerString = null;
                }

                if (fontRpmString != null)
                {
                    fontRpmString.Dispose();
                    fontRpmString = null;
                }

                if (penZoom != null)
                {
                    penZoom.Dispose();
                    penZoom = null;
                }

                if (directionControl != null)
                {
                    directionControl.Dispose();
                    directionControl = null;
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
