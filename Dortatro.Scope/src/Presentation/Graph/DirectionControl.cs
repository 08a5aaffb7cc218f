/*
 * Draws a small overlay of arrow buttons on top of a scope plot and turns clicks on them into
 * small steps of a trace position, a cursor position, or the selected trigger's level and delay.
 * One of three layouts is active: UpDown for a trace, LeftRight for a cursor, and All for the
 * trigger, whose up/down arrows move the level and left/right arrows move the delay. A grabber
 * mouse-up picks the layout and color, refreshes the readout text and anchors the overlay through
 * ShowDirectionControl. DrawDirectionControl paints it and records the hot rectangles that the
 * mouse handlers later hit-test. Pressing an arrow starts a 250 ms timer that repeats the step
 * while the button stays down. For the trigger, timer ticks only build a preview value, and
 * mouse-up sends it as one command.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Presentation.Graph.Properties;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;

#endregion//Using Directives

namespace Dortatro.Scope.Presentation.Graph
{
    /// <summary>
    /// Before any of its methods do useful work, the host must set ScopeSettings, ColorSettings,
    /// PlotSize and the two command properties, and isActivated must be true; every public entry
    /// point returns early otherwise.
    /// </summary>
    public class DirectionControl : UserControl
    {
        #region Declarations

        /// <summary>
        /// Number of digits passed to the scale formatters for the trace position and trigger level
        /// readouts.
        /// </summary>
        private const int DigitPrecision = 2;
        /// <summary>
        /// Shown in place of a trigger level when the selected trigger's source reports IsCylinder.
        /// </summary>
        private const string Dashes = "----";

        /// <summary>
        /// Each arrow step moves a value by one thousandth of its full range. For example, a 0.5 s
        /// sweep gives steps of 0.0005 s.
        /// </summary>
        private const double TotalIntervals = 1000;

        // Control parameters
        private const int SizeArrow = 39;
        private const int SizeCenter = 62;
        private const int WSpacing = 3;
        private const int WArrowCushion = 11;
        private const int HArrowCushion = 12;
        private const int HCenterRectAll = 86;
        private const int HRectUpDown = SizeCenter + SizeArrow + SizeArrow;	// = 140
        private const int HRectArrow = 42;
        private const int WArrowNCenter = 104;
        private const int HArrowNCenter = 125;
        private const int WRectAll = 146;
        private const int HRectAll = 164;

        /// <summary>
        /// Gate checked by every public method and by the timer tick; while it is false nothing is
        /// shown, moved or drawn.
        /// </summary>
        private bool isActivated;

        private IScopeBusinessSettingsCommands settingsCommands;
        private Dortatro.Scope.Presentation.Interfaces.IScopePresentationPlaybackCommands playbackCommands;

        private ScopeSettings scopeSettings;
        private ColorSettings colorSettings;

        /// <summary>
        /// Outline, fill and text color; set to the trace color or the cursor color by the grabber
        /// handlers.
        /// </summary>
        private Color color = Color.Transparent;

        private Size plotSize;

        /// <summary>
        /// Zero-based index into the cursor list; CursorId values are rebuilt from it by adding
        /// one.
        /// </summary>
        private int cursorIndex;
        /// <summary>
        /// Fires every 250 ms while a button is held, so each tick repeats the current arrow step.
        /// </summary>
        private Timer timerMouseDown = new Timer();

        /// <summary>
        /// Number of timer ticks counted while an arrow is held in the All layout. Each counter
        /// multiplies the step size for the preview value and is cleared when mouse-up commits that
        /// value.
        /// </summary>
        private int counterTriggerDelay;
        private int counterTriggerLevel;
        private int activeTraceIndex;

        /// <summary>
        /// Preview values built during a hold. DirectionMouseUp sends them to the settings commands
        /// only when the matching counter is above zero.
        /// </summary>
        private double savedTriggerDelay;
        private double savedTriggerLevel;

        /// <summary>
        /// Used to fill a clicked arrow once the mouse is no longer down, so its pressed fill is
        /// painted over with no visible color.
        /// </summary>
        private SolidBrush brushTransparent = new SolidBrush(Color.Transparent);

        private Font font = new Font("Arial", 14, FontStyle.Bold, GraphicsUnit.Pixel);
        private Font fontOK = new Font("Arial", 24, FontStyle.Bold, GraphicsUnit.Pixel);

        private string stringOK = "OK";

        /// <summary>
        /// Readout texts. The string above the OK button shows the trace, cursor or trigger level
        /// value. The string below it shows the trigger delay and is drawn only in the All layout.
        /// </summary>
        private string stringAboveOKbutton = String.Empty;
        private string stringBelowOKbutton = String.Empty;
        private string cursorPositionString = String.Empty;
        private string tracePositionString = String.Empty;
        private string triggerLevelPositionString = String.Empty;
        private string triggerDelayPositionString = String.Empty;

        private StringFormat drawFormatCenterCenter = new StringFormat();

        /// <summary>
        /// The button found under the last mouse-down. None means the press missed every button,
        /// which starts a drag.
        /// </summary>
        private enum DirectionClickedButton
        {
            None,
            OK,
            UpArrow,
            DownArrow,
            LeftArrow,
            RightArrow
        }

        /// <summary>
        /// Up between presses and Down while a press is in progress. The handlers in this class
        /// assign only these two values.
        /// </summary>
        private enum DirectionMouseState
        {
            Up,
            Down,
            Dragging
        }

        /// <summary>
        /// Selects the layout. All is the trigger cross, UpDown is a trace column and LeftRight is
        /// a cursor row. The Direction property maps 0, 1 and 2 to these values in this order.
        /// </summary>
        private enum DirectionDir
        {
            All,
            UpDown,
            LeftRight
        }

        private DirectionDir direction = DirectionDir.All;
        private DirectionClickedButton clickedButton = DirectionClickedButton.None;

        private DirectionMouseState mouseState = DirectionMouseState.Up;

        /// <summary>
        /// Bounding boxes of the three layouts, used to decide whether a mouse-down lands on the
        /// overlay at all. Their X and Y follow the anchor location, and rectUpDown also takes a
        /// measured width.
        /// </summary>
        private Rectangle rectAll = new Rectangle(0, 0, WRectAll, HRectAll);
        private Rectangle rectLeftRight = new Rectangle(0, 0, WRectAll, SizeCenter);
        private Rectangle rectUpDown = new Rectangle(0, 0, SizeCenter, HRectUpDown);

        /// <summary>
        /// Hit areas of the five buttons, rewritten on every paint by the Draw methods. Hit-testing
        /// therefore uses the geometry of the last paint.
        /// </summary>
        private Rectangle hotButtonUpArrow = new Rectangle();
        private Rectangle hotButtonDownArrow = new Rectangle();
        private Rectangle hotButtonLeftArrow = new Rectangle();
        private Rectangle hotButtonRightArrow = new Rectangle();
        private Rectangle hotButtonOK = new Rectangle();

        /// <summary>
        /// Top-left anchor of the overlay in plot coordinates, already limited so the chosen layout
        /// fits inside the plot.
        /// </summary>
        private Point location = new Point(0, 0);

        /// <summary>
        /// Scratch arrays refilled on each paint with the template points below shifted by the
        /// anchor. Their lengths must match the templates.
        /// </summary>
        private Point[] anchoredPtsLeftRight = new Point[4];
        private Point[] anchoredPtsUpDown = new Point[4];
        private Point[] anchoredPtsAll = new Point[12];
        private Point[] anchoredPtsUpArrow = new Point[7];
        private Point[] anchoredPtsDownArrow = new Point[7];
        private Point[] anchoredPtsLeftArrow = new Point[7];
        private Point[] anchoredPtsRightArrow = new Point[7];

        /// <summary>
        /// Backing rectangle for the LeftRight layout, relative to the anchor: 146 wide and 62
        /// tall.
        /// </summary>
        private Point[] ptsLeftRight = new Point[4] { new Point(0, 0), new Point(WRectAll, 0), 
            new Point(WRectAll, SizeCenter), new Point(0, SizeCenter) };

        /// <summary>
        /// Backing rectangle for the UpDown layout. Points 1 and 2 have their X rewritten by
        /// UpdateUpDownRectangleWidth so the column grows to fit its text.
        /// </summary>
        private Point[] ptsUpDown = new Point[4] { new Point(0, 0), new Point(SizeCenter, 0), 
            new Point(SizeCenter, HRectUpDown), new Point(0, HRectUpDown) };

        /// <summary>
        /// Twelve-point outline of the cross: a 62-wide column from y 0 to 164 joined to a
        /// full-width band from y 39 to 125.
        /// </summary>
        private Point[] ptsAll = new Point[12] { new Point(HRectArrow, 0), // 42, 0
            new Point(WArrowNCenter, 0), new Point(WArrowNCenter, SizeArrow), // 104, 0... 104, 39
            new Point(WRectAll, SizeArrow), new Point(WRectAll, HArrowNCenter), // 146, 39 ... 146, 125
            new Point(WArrowNCenter, HArrowNCenter), new Point(WArrowNCenter, HRectAll), // 104, 125... 104, 164
            new Point(HRectArrow, HRectAll), new Point(HRectArrow, HArrowNCenter), // 42, 164 ...42, 125
            new Point(0, HArrowNCenter), new Point(0, SizeArrow), // 0, 125 ... 0, 39
            new Point(HRectArrow, SizeArrow) };	// 42, 39

        /// <summary>
        /// Arrow templates drawn inside a 39-by-39 box, each a triangle head with a short stem,
        /// matching the square hot area the Draw methods record.
        /// </summary>
        private Point[] ptsUpArrow = new Point[7] { new Point(20, 1), new Point(37, 33),
            new Point(27, 33), new Point(27, 38),
            new Point(12, 38), new Point(12, 33), new Point(2, 33) };

        private Point[] ptsDownArrow = new Point[7] { new Point(20, 38), new Point(2, 6),
            new Point(12, 6), new Point(12, 1),
            new Point(27, 1), new Point(27, 6), new Point(37, 6) };

        private Point[] ptsLeftArrow = new Point[7] { new Point(1, 20), new Point(33, 2),
            new Point(33, 12), new Point(38, 12),
            new Point(38, 27), new Point(33, 27), new Point(33, 37) };

        private Point[] ptsRightArrow = new Point[7] { new Point(38, 20), new Point(6, 37),
            new Point(6, 27), new Point(1, 27),
            new Point(1, 12), new Point(6, 12), new Point(6, 2) };

        /// <summary>
        /// isSendingTriggerCommand is true only during the step that DirectionMouseUp runs, so
        /// trigger moves send a command at that point; timer ticks clear it so they only update the
        /// preview.
        /// </summary>
        private bool isVisible;
        private bool isDragging;
        private bool isSendingTriggerCommand;

        #endregion //Declarations

        #region Construction / Destruction

        public DirectionControl()
        {
            // Double buffering paints the control off-screen first, which avoids flicker as the
            // overlay is redrawn on every step.
            DoubleBuffered = true;

            // String format used to center string above or below OK button...
            SetStringFormat(drawFormatCenterCenter, StringAlignment.Center, StringAlignment.Center, StringFormatFlags.NoWrap);

            // The OK caption comes from the translated resource strings rather than the "OK"
            // initializer above.
            stringOK = TranslatedStrings.Direction_OK;

            // A held button repeats at four steps per second; the first repeat comes 250 ms after
            // the press.
            timerMouseDown.Interval = 250;
            timerMouseDown.Tick += new System.EventHandler(MouseDownTimerTick);
        }

        /// <summary>
        /// Releases the brush, string format and fonts created by this control. Each field is
        /// nulled after disposal so a second call skips it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (brushTransparent != null)
                {
                    brushTransparent.Dispose();
                    brushTransparent = null;
                }

                if (drawFormatCenterCenter != null)
                {
                    drawFormatCenterCenter.Dispose();
                    drawFormatCenterCenter = null;
                }

                if (font != null)
                {
                    font.Dispose();
                    font = null;
                }

                if (fontOK != null)
                {
                    fontOK.Dispose();
                    fontOK = null;
                }
            }
        }

        #endregion //Construction / Destruction

        #region Method Implementation

        /// <summary>
        /// Opens the UpDown layout for a trace after its grabber is released. The trace color is
        /// used, and the overlay is placed at the right edge of the plot at the release height.
        /// </summary>
        public void TraceGrabberMouseUp(TraceId id, int yMouseUp)
        {
            if (false == isActivated)
                return;

            // The trace id is offset by one to index the color and trace lists.
            activeTraceIndex = id.Value -1;
            color = colorSettings.Traces[activeTraceIndex];
            direction = DirectionDir.UpDown;

            // The readout must be refreshed before the width is measured, because
            // UpdateUpDownRectangleWidth measures stringAboveOKbutton, and the width must be known
            // before x is computed from it.
            UpdateTracePosition();
            UpdateUpDownRectangleWidth();

            // Places the column flush with the right edge. For example, a 900-wide plot with a
            // 62-wide column gives x = 837.
            int x = LimitPositionToPlotBoundary(
                PlotSize.Width - rectUpDown.Width - 1,
                PlotSize.Width);

            // Clamps the release height into 0 to Height-1. ShowDirectionControl clamps again so
            // the whole 140-pixel column fits.
            int y = LimitPositionToPlotBoundary(yMouseUp, PlotSize.Height);

            ShowDirectionControl(x, y);
        }

        /// <summary>
        /// Opens the LeftRight layout for a cursor after its grabber is released. The overlay sits
        /// along the bottom of the plot at the release x and is drawn in the cursor color.
        /// </summary>
        public void CursorGrabber_MouseUp(CursorId id, int xMouseUp)
        {
            if (false == isActivated)
                return;

            int x = LimitPositionToPlotBoundary(xMouseUp, PlotSize.Width);
            // Bottom placement: with a 600-tall plot and the 62-tall row, y = 537.
            int y = LimitPositionToPlotBoundary(
                        PlotSize.Height - rectLeftRight.Height - 1,
                        PlotSize.Height);

            // The cursor index must be set before UpdateCursorPosition reads it to build the
            // readout.
            cursorIndex = id.Value -1;
            color = colorSettings.Cursor;
            direction = DirectionDir.LeftRight;

            UpdateCursorPosition(cursorIndex);
            ShowDirectionControl(x, y);
        }

        /// <summary>
        /// Direction Control MouseDown event handler
        /// </summary>
        public void DirectionMouseDown(object sender, MouseEventArgs e)
        {
            // Handles presses on the overlay. Presses outside the active layout's bounding box are
            // ignored. A press on OK hides the overlay. Any other press records the button, marks
            // the mouse down and starts the repeat timer; a press that hits no button turns on
            // dragging instead.
            if (false == isActivated)
                return;

            Point pt = new Point(e.X, e.Y);

            // We only go into rectangle if point is contained...
            if ((direction == DirectionDir.All && rectAll.Contains(pt))
                || (direction == DirectionDir.LeftRight && rectLeftRight.Contains(pt))
                || (direction == DirectionDir.UpDown && rectUpDown.Contains(pt)))
            {
                // Sets clickedButton from the hot rectangles of the last paint. On a miss it keeps
                // its previous value, which is None after a mouse-up or ShowDirectionControl.
                FindOutWhichButtonIsClicked(pt);

                // OK takes effect immediately on press and resets the state so the next show
                // starts clean.
                if (clickedButton == DirectionClickedButton.OK)
                {
                    mouseState = DirectionMouseState.Up;
                    clickedButton = DirectionClickedButton.None;

                    IsVisible = false;
                }
                else if (mouseState == DirectionMouseState.Down)
                {
                    // MouseUp event wasn't being called by some reason, so we'll 
                    // just do it here. It works to call DirectionMouseUp from this
                    // point, since it would only get here if the mouse hasn't moved
                    // since the last DirectionMouseDown event...

                    DirectionMouseUp(sender, e);
                }
                else
                {
                    // Dragging is cleared first so it becomes true only for a press that hits no
                    // button.
                    Dragging = false;

                    if (clickedButton == DirectionClickedButton.None)
                    {
                        Dragging = true;
                    }

                    // Down must be set before the timer starts, because MouseDownTimerTick steps
                    // only while the state is Down.
                    mouseState = DirectionMouseState.Down;

                    isSendingTriggerCommand = false;

                    // The timer is restarted on each press, so the first repeat comes a full
                    // interval after this point.
                    timerMouseDown.Enabled = true;
                    timerMouseDown.Start();
                } 
            }
        }

        /// <summary>
        /// Direction Control MouseUp event handler
        /// </summary>
        public void DirectionMouseUp(object sender, MouseEventArgs e)
        {
            if (false == isActivated)
                return;

            // Ends a press. In the All layout, any preview built by timer ticks is committed first
            // and the timer stopped. Then one more step runs with sending on, and the state is
            // reset to Up with no button.
            if (mouseState == DirectionMouseState.Down)
            {
                // In the UpDown and LeftRight layouts the timer is not stopped here. Later ticks
                // do nothing, because MouseDownTimerTick steps only while mouseState is Down.
                if (timerMouseDown.Enabled == true
				 && direction == DirectionDir.All)	// Not sure if the 'IF's made the difference, but it does fix an intermittent issue
				 {
					// A counter above zero means at least one tick ran during the hold, so
					// savedTriggerLevel holds a preview that has not yet been sent.
					if (counterTriggerLevel > 0)
					 {
						 // It's triggerstate for trigger level....

						 if (settingsCommands != null)
						 {
							 TriggerLevel level = new TriggerLevel(savedTriggerLevel);
							 settingsCommands.SetTriggerLevel(level);
						 }

						 counterTriggerLevel = 0;
						 savedTriggerLevel = 0.0;
					 }

					 // Same commit for the delay. The counters and saved values are reset so the
					 // next hold builds its preview from the current settings again.
					 if (counterTriggerDelay > 0)
					 {
						 // It's triggerstate for trigger delay....

						 if (settingsCommands != null)
						 {
							 TriggerDelay delay = new TriggerDelay(savedTriggerDelay);
							 settingsCommands.SetTriggerDelay(delay);
						 }

						 counterTriggerDelay = 0;
						 savedTriggerDelay = 0.0;
					 }

					 timerMouseDown.Stop();
					 timerMouseDown.Enabled = false;
				 } 

                // The final step reads the level or delay from the settings at this moment, adds
                // one step and, for the trigger, sends the result. A quick click with no ticks
                // therefore moves exactly one step.
                isSendingTriggerCommand = true;
                MovePosition();
            }

            mouseState = DirectionMouseState.Up;
            clickedButton = DirectionClickedButton.None;
        }

        /// <summary>
        /// Repeat handler for a held button. It steps only while the state is Down.
        /// </summary>
        private void MouseDownTimerTick(Object sender, EventArgs e)
        {
            if (false == isActivated)
                return;

            // If it did get here, then perform another MovePosition
            // with the gathered values from the looped coordinate...
            if (mouseState == DirectionMouseState.Down)
            {
                // Ticks never send trigger commands. MoveTriggerLevel and MoveTriggerDelay only
                // grow the preview, while trace and cursor moves are applied on every tick.
                isSendingTriggerCommand = false;
                MovePosition();
            }
        }

        /// <summary>
        /// Maps the clicked button and layout to a move. The All layout drives trigger level
        /// (up/down) and delay (left/right). UpDown drives the trace and LeftRight the cursor. No
        /// button, OK, or an arrow that does not belong to the layout does nothing.
        /// </summary>
        private void MovePosition()
        {
            switch (clickedButton)
            {
                case DirectionClickedButton.UpArrow:
                    if (direction == DirectionDir.All)
                        MoveTriggerLevel(1);
                    else
                    {
                        if (direction == DirectionDir.UpDown)
                            MoveTracePosition(1);
                    }
                    break;
                case DirectionClickedButton.DownArrow:
                    if (direction == DirectionDir.All)
                        MoveTriggerLevel(-1);
                    else
                    {
                        if (direction == DirectionDir.UpDown)
                            MoveTracePosition(-1);
                    }
                    break;
                case DirectionClickedButton.LeftArrow:
                    if (direction == DirectionDir.All)
                        MoveTriggerDelay(-1);
                    else
                    {
                        if (direction == DirectionDir.LeftRight)
                            MoveCursorPosition(-1);
                    }
                    break;
                case DirectionClickedButton.RightArrow:
                    if (direction == DirectionDir.All)
                        MoveTriggerDelay(1);
                    else
                    {
                        if (direction == DirectionDir.LeftRight)
                            MoveCursorPosition(1);
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves the current cursor by one step of sweep/1000 and sends the new position at once.
        /// Values above the sweep are clamped to it. Values at or below zero fall back to zero,
        /// because the default position is fromValue and the range test excludes zero.
        /// </summary>
        private void MoveCursorPosition(int directionValue)
        {
            if (scopeSettings.Cursors != null)
            {
                double fromValue = 0.0;
                double toValue = scopeSettings.Sweep.Seconds;

                // For example, with a 2 s sweep each step is 0.002 s.
                double intervalDistance =   (toValue - fromValue) / TotalIntervals;

                CursorId id = new CursorId(cursorIndex + 1);

                // Starts from the cursor's current setting, so repeated ticks advance only if the
                // command updates that setting between ticks.
                double newValue = scopeSettings.Cursors[id].Position.Value + (directionValue * intervalDistance);

                CursorPosition position = new CursorPosition(fromValue);

                if (newValue <= toValue && newValue > fromValue)
                    position = new CursorPosition(newValue);
                else
                {
                    if (newValue > toValue)
                    {
                        position = new CursorPosition(toValue);
                    }
                }

                // The readout is refreshed only when a command was sent.
                if (settingsCommands != null)
                {
                    settingsCommands.SetCursorPosition(id, position);
                    UpdateCursorPosition(cursorIndex);
                }
            }
        }

        /// <summary>
        /// Moves the active trace by one step of full scale/1000 and clamps the result to 0 to full
        /// scale, as in MoveCursorPosition.
        /// </summary>
        private void MoveTracePosition(int directionValue)
        {
            double fromValue = 0.0;
            // The range starts at zero, so a trace position here is never negative.
            double toValue = scopeSettings.Traces[activeTraceIndex].Scale.FullScaleValue;

            double intervalDistance = (toValue - fromValue) / TotalIntervals;

            double newValue =
                scopeSettings.Traces[activeTraceIndex].Position.Value + (directionValue * intervalDistance);

            // Rounds toward zero to the step's precision. With full scale 2000 the step is 2 and
            // 13.7 + 2 becomes 15. With full scale 100 the step is 0.1 and 12.34 + 0.1 becomes
            // 12.4. Smaller steps keep the raw value.
            if (intervalDistance >= 1.0)
            {
                newValue = (int)newValue;
            }
            else if (intervalDistance >= 0.1)
            {
                newValue = ((int)(newValue * 10)) / 10.0;
            }

            TracePosition position = new TracePosition(fromValue);

            if (newValue <= toValue && newValue > fromValue)
                position = new TracePosition(newValue);
            else
            {
                if (newValue > toValue)
                {
                    position = new TracePosition(toValue);
                }
            }

            if (settingsCommands != null)
            {
                settingsCommands.SetTracePosition(scopeSettings.Traces[activeTraceIndex].Id, position);
                UpdateTracePosition();
            }
        }

        /// <summary>
        /// Moves the selected trigger's level by one step of 2 × full scale/1000 within minus to
        /// plus full scale of its associated trace. Nothing happens without a selected trigger that
        /// has an associated trace. The direction is reversed for an inverted trace.
        /// </summary>
        private void MoveTriggerLevel(int directionValue)
        {
            if (scopeSettings.Triggers.SelectedTrigger != null
                && scopeSettings.Triggers.SelectedTrigger.AssociatedTrace != null)
            {
                // For an inverted trace the arrow direction is flipped, and
                // UpdateTriggerLevelPosition also negates the level it displays, so the arrow and
                // the readout move together on screen.
                if (scopeSettings.Triggers.SelectedTrigger.AssociatedTrace.Inverted.Value == true)
                {
                    directionValue = -directionValue;
                }

                double fromValue = -scopeSettings.Triggers.SelectedTrigger.AssociatedTrace.Scale.FullScaleValue;
                double toValue = scopeSettings.Triggers.SelectedTrigger.AssociatedTrace.Scale.FullScaleValue;

                // For example, full scale 5 gives a range of -5 to 5 and a step of 0.01.
                double intervalDistance = (toValue - fromValue) / TotalIntervals;

                // Sending happens only on the step run from DirectionMouseUp; it takes one step
                // from the stored level and clamps it as in the other move methods.
                if (isSendingTriggerCommand == true)
                {
                    double newValue = scopeSettings.Triggers.SelectedTrigger.Level.Value
                        + (directionValue * intervalDistance);

                    TriggerLevel level = new TriggerLevel(fromValue);

                    if (newValue <= toValue && newValue > fromValue)
                        level = new TriggerLevel(newValue);
                    else
                    {
                        if (newValue > toValue)
                        {
                            level = new TriggerLevel(toValue);
                        }
                    }

                    if (settingsCommands != null)
                    {
                        settingsCommands.SetTriggerLevel(level);
                        UpdateTriggerLevelPosition(level.Value);
                    }
                }
                else
                {
                    // On a tick the counter grows by one. The preview is the stored level plus
                    // counter steps, so after three ticks at a 0.01 step it reads the level plus
                    // 0.03.
                    if (timerMouseDown.Enabled == true)
                        ++counterTriggerLevel;

                    double localSavedTriggerlevel = scopeSettings.Triggers.SelectedTrigger.Level.Value
                        + (counterTriggerLevel * directionValue * intervalDistance);

                    // Clamping here is inclusive at both ends, so the preview can equal fromValue.
                    if (localSavedTriggerlevel > toValue)
                    {
                        localSavedTriggerlevel = toValue;
                    }
                    else
                    {
                        if (localSavedTriggerlevel < fromValue)
                            localSavedTriggerlevel = fromValue;
                    }

                    // Kept for DirectionMouseUp to send and shown immediately in the readout.
                    savedTriggerLevel = localSavedTriggerlevel;
                    UpdateTriggerLevelPosition(localSavedTriggerlevel);
                }
            }
        }


        /// <summary>
        /// Moves the selected trigger's delay by one step of sweep/1000 within 0 to the sweep
        /// length. It uses the same split as MoveTriggerLevel: an immediate command on the mouse-up
        /// step, and an accumulated preview on timer ticks.
        /// </summary>
        private void MoveTriggerDelay(int directionValue)
        {
            if (scopeSettings.Triggers.SelectedTrigger != null && scopeSettings.Sweep != null)
            {
                double fromValue = 0.0;
                double toValue = scopeSettings.Sweep.Seconds;

                double intervalDistance = (toValue - fromValue) / TotalIntervals;

                // Sends a single step from the stored delay. Values at or below zero become zero,
                // and values above the sweep become the sweep.
                if (isSendingTriggerCommand == true)
                {
                    double newValue = scopeSettings.Triggers.SelectedTrigger.Delay.Value
                        + (directionValue * intervalDistance);

                    TriggerDelay delay = new TriggerDelay(fromValue);

                    if (newValue <= toValue && newValue > fromValue)
                        delay = new TriggerDelay(newValue);
                    else
                    {
                        if (newValue > toValue)
                        {
                            delay = new TriggerDelay(toValue);
                        }
                    }

                    if (settingsCommands != null)
                    {
                        settingsCommands.SetTriggerDelay(delay);
                        UpdateTriggerDelayPosition(delay.Value);
                    }
                }
                else
                {
                    // Each tick adds one step to the preview. For example, a 1 s sweep held for
                    // four ticks previews the stored delay plus 0.004 s.
                    if (timerMouseDown.Enabled == true)
                        ++counterTriggerDelay;

                    double localSavedTriggerDelay = scopeSettings.Triggers.SelectedTrigger.Delay.Value
                        + (counterTriggerDelay * directionValue * intervalDistance);

                    if (localSavedTriggerDelay > toValue)
                    {
                        localSavedTriggerDelay = toValue;
                    }
                    else
                    {
                        if (localSavedTriggerDelay < fromValue)
                            localSavedTriggerDelay = fromValue;
                    }

                    savedTriggerDelay = localSavedTriggerDelay;
                    UpdateTriggerDelayPosition(savedTriggerDelay);
                }
            }
        }

        /// <summary>
        /// Makes the overlay visible at the requested point, limited so the active layout fits
        /// inside the plot. It clears dragging and any old button, then moves all three bounding
        /// boxes to the new anchor.
        /// </summary>
        public void ShowDirectionControl(int x, int y)
        {
            if (false == isActivated)
                return;

            // IsVisible stores the value even though its getter reports false while the control is
            // not activated.
            IsVisible = true;

            Dragging = false;

            // Clearing the button here is what lets a later press that misses every button start a
            // drag.
            clickedButton = DirectionClickedButton.None;

            // The direction must already be set, because the limit depends on the size of the
            // active layout.
            LimitAnchorLocation(x, y);

            // Re-assign upper corner and sym rectangles so correctly set if
            // Direction is changed...
            rectAll.X = location.X;
            rectAll.Y = location.Y;

            rectLeftRight.X = location.X;
            rectLeftRight.Y = location.Y;

            rectUpDown.X = location.X;
            rectUpDown.Y = location.Y;
        }

        /// <summary>
        /// Paints the active layout at the anchor: the backing outline, the arrows and the center
        /// readout with its OK box. Each arrow and center call also refreshes the hot rectangle
        /// used by the next mouse-down.
        /// </summary>
        public void DrawDirectionControl(PaintEventArgs e)
        {
            if (false == isActivated)
                return;

            if (IsVisible == false)
                return;

            // While dragging, the three bounding boxes are re-aligned with the anchor clamped to 0
            // to size-1 of the plot. The polygons below are still drawn at location.
            if (Dragging)
            {
                // Always keep in boundaries of plot area....
                int newX = LimitPositionToPlotBoundary(location.X, PlotSize.Width);
                int newY = LimitPositionToPlotBoundary(location.Y, PlotSize.Height);

                rectAll.X = newX;
                rectAll.Y = newY;

                rectLeftRight.X = newX;
                rectLeftRight.Y = newY;

                rectUpDown.X = newX;
                rectUpDown.Y = newY;
            }

            // Pen and brush are created per paint in the current color and disposed at the end of
            // the block.
            using (Pen pen = new Pen(color))
            using (Brush brush = new SolidBrush(color))
            {
                switch (direction)
                {
                    case DirectionDir.All:
                        // Shifts the cross template by the anchor into the scratch array before
                        // drawing.
                        for (int i = 0; i < ptsAll.Length; ++i)
                        {
                            anchoredPtsAll[i].X = ptsAll[i].X + location.X;
                            anchoredPtsAll[i].Y = ptsAll[i].Y + location.Y;
                        }

                        e.Graphics.DrawPolygon(pen, anchoredPtsAll);

                        // 53 = 42 + (62 - 39) / 2, which centers the 39-pixel arrows in the
                        // 62-pixel column. offsetY places the side arrows inside the 39-to-125
                        // middle band.
                        int offsetX = 53;
                        int offsetY = 63;

                        DrawUpArrow(location.X + offsetX, location.Y, e, pen, brush);
                        DrawDownArrow(location.X + offsetX, location.Y + HArrowNCenter, e, pen, brush);
                        DrawLeftArrow(location.X, location.Y + offsetY, e, pen, brush);
                        // The right arrow starts at 104 + 3 = 107, so its 39-pixel box ends at
                        // 146, the width of the cross.
                        DrawRightArrow(location.X + WArrowNCenter + WSpacing, location.Y + offsetY, e, pen, brush);

                        // The center area starts where the column meets the band, at (42, 39) from
                        // the anchor.
                        DrawCenterDetails(location.X + HRectArrow, location.Y + SizeArrow, e, pen, brush);
                        break;

                    case DirectionDir.LeftRight:
                        // Draw backing rectangle...
                        for (int i = 0; i < ptsLeftRight.Length; ++i)
                        {
                            anchoredPtsLeftRight[i].X = ptsLeftRight[i].X + location.X;
                            anchoredPtsLeftRight[i].Y = ptsLeftRight[i].Y + location.Y;
                        }

                        e.Graphics.DrawPolygon(pen, anchoredPtsLeftRight);

                        // The 12-pixel offset places the 39-pixel arrows near the vertical middle
                        // of the 62-pixel row.
                        DrawLeftArrow(location.X, location.Y + HArrowCushion, e, pen, brush);
                        DrawRightArrow(location.X + WArrowNCenter + WSpacing, location.Y + HArrowCushion, e, pen, brush);

                        // The center starts just right of the left arrow (39 + 3), leaving 62
                        // pixels up to the right arrow at 107.
                        DrawCenterDetails(location.X + SizeArrow + WSpacing, location.Y, e, pen, brush);
                        break;

                    case DirectionDir.UpDown:
                        // Draw backing rectangle...
                        int offsetXupDown = (rectUpDown.Width - SizeArrow) / 2;
                        int offsetYupDown = (rectUpDown.Width - SizeCenter) / 2;

                        for (int i = 0; i < ptsUpDown.Length; ++i)
                        {
                            anchoredPtsUpDown[i].X = ptsUpDown[i].X + location.X;
                            anchoredPtsUpDown[i].Y = ptsUpDown[i].Y + location.Y;
                        }

                        e.Graphics.DrawPolygon(pen, anchoredPtsUpDown);

                        DrawUpArrow(location.X + offsetXupDown, location.Y, e, pen, brush);
                        DrawDownArrow(location.X + offsetXupDown, location.Y + SizeArrow + SizeCenter, e, pen, brush);

                        // The center sits between the arrows, 39 pixels down. The down arrow
                        // starts after 39 + 62 = 101.
                        DrawCenterDetails(location.X + offsetYupDown, location.Y + SizeArrow, e, pen, brush);
                        break;
                }
            }
        }

        /// <summary>
        /// Draws the up arrow with its box's top-left at (x, y). The arrow is filled while it is
        /// the pressed button, and its hot rectangle is recorded as the 39-pixel square at that
        /// spot.
        /// </summary>
        private void DrawUpArrow(int x, int y, PaintEventArgs e, Pen pen, Brush brush)
        {
            for (int i = 0; i < ptsUpArrow.Length; ++i)
            {
                anchoredPtsUpArrow[i].X = ptsUpArrow[i].X + x;
                anchoredPtsUpArrow[i].Y = ptsUpArrow[i].Y + y;
            }

            // A clicked arrow is filled with the trace color while the mouse is down and with the
            // transparent brush otherwise. Arrows that are not clicked get an outline only.
            if (clickedButton == DirectionClickedButton.UpArrow)
            {
                if (mouseState == DirectionMouseState.Down)
                    e.Graphics.FillPolygon(brush, anchoredPtsUpArrow);
                else
                    e.Graphics.FillPolygon(brushTransparent, anchoredPtsUpArrow);
            }

            e.Graphics.DrawPolygon(pen, anchoredPtsUpArrow);

            // The hit area is the whole square, not the arrow shape, so the corners around the
            // head also count as a press.
            hotButtonUpArrow.X = x;
            hotButtonUpArrow.Y = y;
            hotButtonUpArrow.Width = SizeArrow;
            hotButtonUpArrow.Height = SizeArrow;
        }

        /// <summary>
        /// Mirror of DrawUpArrow for the down arrow. It uses the same fill rule and 39-pixel hit
        /// square.
        /// </summary>
        private void DrawDownArrow(int x, int y, PaintEventArgs e, Pen pen, Brush brush)
        {
            for (int i = 0; i < ptsDownArrow.Length; ++i)
            {
                anchoredPtsDownArrow[i].X = ptsDownArrow[i].X + x;
                anchoredPtsDownArrow[i].Y = ptsDownArrow[i].Y + y;
            }

            if (clickedButton == DirectionClickedButton.DownArrow)
            {
                if (mouseState == DirectionMouseState.Down)
                    e.Graphics.FillPolygon(brush, anchoredPtsDownArrow);
                else
                    e.Graphics.FillPolygon(brushTransparent, anchoredPtsDownArrow);
            }

            e.Graphics.DrawPolygon(pen, anchoredPtsDownArrow);

            hotButtonDownArrow.X = x;
            hotButtonDownArrow.Y = y;
            hotButtonDownArrow.Width = SizeArrow;
            hotButtonDownArrow.Height = SizeArrow;
        }

        /// <summary>
        /// Mirror of DrawUpArrow for the left arrow. In the All and LeftRight layouts this hit
        /// square moves the delay or the cursor left.
        /// </summary>
        private void DrawLeftArrow(int x, int y, PaintEventArgs e, Pen pen, Brush brush)
        {
            for (int i = 0; i < ptsLeftArrow.Length; ++i)
            {
                anchoredPtsLeftArrow[i].X = ptsLeftArrow[i].X + x;
                anchoredPtsLeftArrow[i].Y = ptsLeftArrow[i].Y + y;
            }

            if (clickedButton == DirectionClickedButton.LeftArrow)
            {
                if (mouseState == DirectionMouseState.Down)
                    e.Graphics.FillPolygon(brush, anchoredPtsLeftArrow);
                else
                    e.Graphics.FillPolygon(brushTransparent, anchoredPtsLeftArrow);
            }

            e.Graphics.DrawPolygon(pen, anchoredPtsLeftArrow);

            hotButtonLeftArrow.X = x;
            hotButtonLeftArrow.Y = y;
            hotButtonLeftArrow.Width = SizeArrow;
            hotButtonLeftArrow.Height = SizeArrow;
        }

        /// <summary>
        /// Mirror of DrawUpArrow for the right arrow.
        /// </summary>
        private void DrawRightArrow(int x, int y, PaintEventArgs e, Pen pen, Brush brush)
        {
            for (int i = 0; i < ptsRightArrow.Length; ++i)
            {
                anchoredPtsRightArrow[i].X = ptsRightArrow[i].X + x;
                anchoredPtsRightArrow[i].Y = ptsRightArrow[i].Y + y;
            }

            if (clickedButton == DirectionClickedButton.RightArrow)
            {
                if (mouseState == DirectionMouseState.Down)
                    e.Graphics.FillPolygon(brush, anchoredPtsRightArrow);
                else
                    e.Graphics.FillPolygon(brushTransparent, anchoredPtsRightArrow);
            }

            e.Graphics.DrawPolygon(pen, anchoredPtsRightArrow);

            hotButtonRightArrow.X = x;
            hotButtonRightArrow.Y = y;
            hotButtonRightArrow.Width = SizeArrow;
            hotButtonRightArrow.Height = SizeArrow;
        }

        /// <summary>
        /// Draws the OK box 28 pixels below the top of the center area, with the readouts above and
        /// below it. For a cross anchored at the origin the box is (43, 67, 60, 30), its middle is
        /// (73, 82), the upper text is centered at y 54 and the lower at y 112.
        /// </summary>
        private void DrawCenterDetails(int x, int y, PaintEventArgs e, Pen pen, Brush brush)
        {
            // The OK hot rectangle is stored here, so a press is only recognized as OK after a
            // paint has placed it.
            hotButtonOK.X = x + 1;
            hotButtonOK.Y = y + 28;
            hotButtonOK.Width = 60;
            hotButtonOK.Height = 30;

            // Every string in this method is centered on this point, or on it shifted vertically,
            // through the center/center NoWrap format.
            int pointX = hotButtonOK.X + hotButtonOK.Width / 2;
            int pointY = hotButtonOK.Y + hotButtonOK.Height / 2;

            e.Graphics.DrawRectangle(pen, hotButtonOK);

            // Draw OK Button...
            e.Graphics.DrawString(
                stringOK,
                fontOK,
                brush,
                pointX,
                pointY,
                drawFormatCenterCenter);

            // Draw String above OK Button...
            e.Graphics.DrawString(
                stringAboveOKbutton,
                font,
                brush,
                pointX,
                pointY - hotButtonOK.Height + 2,
                drawFormatCenterCenter);

            // Draw String below OK Button...
            if (direction == DirectionDir.All)
            {
                // Only the trigger layout has a second readout, the delay, so the UpDown and
                // LeftRight layouts leave this row empty.
                e.Graphics.DrawString(
                    stringBelowOKbutton,
                    font,
                    brush,
                    pointX,
                    pointY + hotButtonOK.Height,
                    drawFormatCenterCenter);
            }
        }

        /// <summary>
        /// Builds the cursor readout from the sweep's cursor formatter, adjusted by the zoom
        /// compression for the current frame and buffer sizes. Without playback commands the
        /// previous text is kept.
        /// </summary>
        public void UpdateCursorPosition(int cursorIndex)
        {
            if (false == isActivated)
                return;

            if (playbackCommands != null)
            {
                // Compression depends on the playback frame and buffer sizes, so the same position
                // can read differently at different zoom levels.
                double compression = scopeSettings.ZoomFactor.Compression(playbackCommands.FrameSize, playbackCommands.BufferSize);

                cursorPositionString = scopeSettings.Sweep.FormatCursorPosition(
                    scopeSettings.Cursors[cursorIndex].Position.Value, compression) + " " + scopeSettings.Sweep.Units;

                // The parameter hides the field of the same name; the value passed in indexes
                // Cursors by integer here, while MoveCursorPosition indexes by CursorId.
                stringAboveOKbutton = cursorPositionString;
            }
        }

        /// <summary>
        /// Builds the trace readout from the active trace's scale formatter with two digits and its
        /// unit string, then places it above the OK button.
        /// </summary>
        public void UpdateTracePosition()
        {
            if (false == isActivated)
                return;

            // activeTraceIndex must already be set, either by TraceGrabberMouseUp or through the
            // ActiveTraceIndex property.
            Dortatro.Scope.Common.Library.Trace trace = scopeSettings.Traces[activeTraceIndex];

            tracePositionString =
                trace.Scale.FormatPosition(trace.Position.Value, DigitPrecision) + " " + trace.Scale.UnitString;

            stringAboveOKbutton = tracePositionString;
        }

        /// <summary>
        /// Sizes the UpDown column to the text above OK. The width never drops below the 62-pixel
        /// center, and both the bounding box and the backing outline are changed together.
        /// </summary>
        public void UpdateUpDownRectangleWidth()
        {
            if (false == isActivated)
                return;

            int calculatedWidth;
            // A temporary Graphics for this control is created only to measure text and is
            // disposed right away.
            using (Graphics graphics = this.CreateGraphics())
            {
                // Adding 0.5 before truncating rounds to the nearest pixel: 87.6 becomes 88 and
                // 87.4 becomes 87.
                calculatedWidth = (int)(graphics.MeasureString(stringAboveOKbutton, font).Width + 0.5);
            }

            calculatedWidth = (calculatedWidth < SizeCenter) ? SizeCenter : calculatedWidth;

            // rectUpDown and ptsUpDown points 1 and 2 must keep the same width, or the painted
            // outline and the area tested by DirectionMouseDown would differ.
            rectUpDown.Width = ptsUpDown[1].X = ptsUpDown[2].X = calculatedWidth;
        }

        /// <summary>
        /// Builds the trigger level readout. The sign is flipped for an inverted trace, dashes are
        /// shown for a source that reports IsCylinder, the trace scale formatter is used when there
        /// is an associated trace, and a plain number otherwise.
        /// </summary>
        public void UpdateTriggerLevelPosition(double level)
        {
            if (false == isActivated)
                return;

            Dortatro.Scope.Common.Library.Trigger trigger = scopeSettings.Triggers.SelectedTrigger;

            // The selected trigger itself is read without a null check, so callers need one
            // selected. MoveTriggerLevel checks this before calling.
            if (trigger.AssociatedTrace != null && trigger.AssociatedTrace.Inverted.Value)
            {
                level = -level;
            }

            if (scopeSettings.Triggers.SelectedTrigger.Source.IsCylinder())
            {
                triggerLevelPositionString = Dashes;
            }
            else
            {
                if (trigger.AssociatedTrace != null)
                {
                    triggerLevelPositionString =
                        trigger.AssociatedTrace.Scale.FormatLevel(level, DigitPrecision) + " " + trigger.AssociatedTrace.Scale.UnitString;
                }
                else
                {
                    // Without an associated trace the level prints with grouping and two decimals.
                    // For example, 1234.5 becomes "1,234.50".
                    triggerLevelPositionString = level.ToString("#,##0.00");
                }
            }

            // The trigger level shares the upper readout slot with the trace and cursor texts; the
            // delay uses the lower one.
            stringAboveOKbutton = triggerLevelPositionString;
        }

        /// <summary>
        /// Builds the delay readout with the sweep's trigger delay formatter and zoom compression,
        /// as for the cursor. It needs playback commands, and it writes to the lower slot, which
        /// only the All layout draws.
        /// </summary>
        public void UpdateTriggerDelayPosition(double delay)
        {
            if (false == isActivated)
                return;

            if (playbackCommands != null)
            {
                double compression = scopeSettings.ZoomFactor.Compression(playbackCommands.FrameSize, playbackCommands.BufferSize);

                triggerDelayPositionString = scopeSettings.Sweep.FormatTriggerDelay(delay, compression)
                    + " " + scopeSettings.Sweep.Units;

                stringBelowOKbutton = triggerDelayPositionString;
            }
        }

        /// <summary>
        /// Tests the hot rectangles of the active layout in a fixed order, so OK wins wherever it
        /// overlaps an arrow. Arrows that do not belong to the layout are never checked.
        /// </summary>
        private void FindOutWhichButtonIsClicked(Point pt)
        {
            switch (direction)
            {
                case DirectionDir.All:
                    // The All layout checks all four arrows; the other layouts check only their
                    // two.
                    if (PointInRectangle(pt, hotButtonOK))
                        clickedButton = DirectionClickedButton.OK;
                    else if (PointInRectangle(pt, hotButtonUpArrow))
                        clickedButton = DirectionClickedButton.UpArrow;
                    else if (PointInRectangle(pt, hotButtonDownArrow))
                        clickedButton = DirectionClickedButton.DownArrow;
                    else if (PointInRectangle(pt, hotButtonLeftArrow))
                        clickedButton = DirectionClickedButton.LeftArrow;
                    else if (PointInRectangle(pt, hotButtonRightArrow))
                        clickedButton = DirectionClickedButton.RightArrow;
                    break;

                case DirectionDir.LeftRight:
                    if (PointInRectangle(pt, hotButtonOK))
                        clickedButton = DirectionClickedButton.OK;
                    else if (PointInRectangle(pt, hotButtonLeftArrow))
                        clickedButton = DirectionClickedButton.LeftArrow;
                    else if (PointInRectangle(pt, hotButtonRightArrow))
                        clickedButton = DirectionClickedButton.RightArrow;
                    break;

                case DirectionDir.UpDown:
                    if (PointInRectangle(pt, hotButtonOK))
                        clickedButton = DirectionClickedButton.OK;
                    else if (PointInRectangle(pt, hotButtonUpArrow))
                        clickedButton = DirectionClickedButton.UpArrow;
                    else if (PointInRectangle(pt, hotButtonDownArrow))
                        clickedButton = DirectionClickedButton.DownArrow;
                    break;
            }
        }

        /// <summary>
        /// Containment with inclusive edges, unlike Rectangle.Contains. A point on the right or
        /// bottom border line still counts, so the 39-pixel square accepts 40 positions in each
        /// direction.
        /// </summary>
        private bool PointInRectangle(Point pt, Rectangle rect)
        {
            bool locationFound = false;

            // For example, with rect (10, 10, 39, 39) the point (49, 49) is inside here.
            if (pt.X >= rect.X && pt.X <= rect.X + rect.Width
                && pt.Y >= rect.Y && pt.Y <= rect.Y + rect.Height)
            {
                locationFound = true;
            }

            return locationFound;
        }

        /// <summary>
        /// Sets the anchor so the active layout fits in the plot. Each coordinate ends in 0 to
        /// (plot size minus layout size minus 1).
        /// </summary>
        public void LimitAnchorLocation(int x, int y)
        {
            if (false == isActivated)
                return;

            // The cross is the default. For example, an 800-by-600 plot gives maxX 654 and maxY
            // 436, so the anchor stays within x 0–653 and y 0–435.
            int maxX = PlotSize.Width - rectAll.Width;
            int maxY = PlotSize.Height - rectAll.Height;

            // For UpDown the current measured width is used, so UpdateUpDownRectangleWidth has to
            // run before this for the width to take effect.
            if (direction == DirectionDir.LeftRight)
            {
                maxX = PlotSize.Width - rectLeftRight.Width;
                maxY = PlotSize.Height - rectLeftRight.Height;
            }
            else
            {
                if (direction == DirectionDir.UpDown)
                {
                    maxX = PlotSize.Width - rectUpDown.Width;
                    maxY = PlotSize.Height - rectUpDown.Height;
                }
            }

            // Stored as a new Point, so the bounding boxes only follow once ShowDirectionControl
            // copies it into them.
            location = new Point(LimitPositionToPlotBoundary(x, maxX),
                                 LimitPositionToPlotBoundary(y, maxY));
        }

        /// <summary>
        /// Fills in an existing StringFormat in place; the constructor uses it to center the OK and
        /// readout texts without wrapping.
        /// </summary>
        private void SetStringFormat(StringFormat format, StringAlignment alignment,
	        StringAlignment lineAlignment, StringFormatFlags flags)
        {
            format.Alignment = alignment;
            format.LineAlignment = lineAlignment;
            format.FormatFlags = flags;
        }

        /// <summary>
        /// Clamps pos into 0 to maxPos-1. For example, 500 with maxPos 400 gives 399, and -7 gives
        /// 0. When maxPos is 0 or less, a non-negative pos yields maxPos-1, which is negative.
        /// </summary>
        private int LimitPositionToPlotBoundary(int pos, int maxPos)
        {
            int position = (pos < 0) ? 0 : (pos > maxPos - 1) ? maxPos - 1 : pos;

            return position;
        }

        #endregion //Method Implementation

        #region Properties

        /// <summary>
        /// Reads false while the control is not activated, whatever was stored.
        /// DrawDirectionControl draws nothing when this reads false.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (false == isActivated)
                    return false;

                return isVisible;
            }
            set
            {
                isVisible = value;
            }
        }

        /// <summary>
        /// True after a press that hits no button, and cleared by the next press or by
        /// ShowDirectionControl. Like IsVisible, it reads false while the control is not activated.
        /// </summary>
        public bool Dragging
        {
            get
            {
                if (false == isActivated)
                    return false;

                return isDragging;
            }
            set { isDragging = value; }
        }

        /// <summary>
        /// Settings command sink. When it is null, moves still update previews and readouts but
        /// nothing is sent.
        /// </summary>
        public Dortatro.Scope.Business.Interfaces.IScopeBusinessSettingsCommands SettingsCommands
        {
            set { settingsCommands = value; }
        }

        public Dortatro.Scope.Presentation.Interfaces.IScopePresentationPlaybackCommands PlaybackCommands
        {
            set { playbackCommands = value; }
        }

        public ScopeSettings ScopeSettings
        {
            set { scopeSettings = value; }
        }

        public ColorSettings ColorSettings
        {
            set { colorSettings = value; }
        }

        /// <summary>
        /// Plot area in pixels. Every placement and clamp in this class depends on it, so it must
        /// be set before the overlay is shown.
        /// </summary>
        public Size PlotSize
        {
            get { return plotSize; }
            set { plotSize = value; }
        }

        /// <summary>
        /// Zero-based trace index, also set by TraceGrabberMouseUp from the trace id minus one.
        /// </summary>
        public int ActiveTraceIndex
        {
            get { return activeTraceIndex; }
            set { activeTraceIndex = value; }
        }

        /// <summary>
        /// Zero-based cursor index. CursorGrabber_MouseUp overwrites it.
        /// </summary>
        public int CursorIndex
        {
            set { this.cursorIndex = value; }
        }

        public Color Color
        {
            set { color = value; }
        }

        /// <summary>
        /// Takes the raw integer of the layout: 0 All, 1 UpDown, 2 LeftRight. The value is cast
        /// without a range check, and a value outside these matches no case when drawing or
        /// hit-testing.
        /// </summary>
        public int Direction
        {
            set { direction = (DirectionDir)value; }
        }

        /// <summary>
        /// Integer form of the last button: 0 None, 1 OK, 2–5 the up, down, left and right arrows.
        /// </summary>
        public int ClickedButton
        {
            get { return (int)clickedButton; }
        }

        /// <summary>
        /// Integer form of the press state. Setting 1 (Down) makes the next timer tick step, and
        /// the next press run the mouse-up path.
        /// </summary>
        public int MouseState
        {
            get { return (int)mouseState; }
            set { mouseState = (DirectionMouseState)value; }
        }

        #endregion //Properties
    }
}
