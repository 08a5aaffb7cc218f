/*
 * Turns presses on the playback buttons and movement of the slider into calls on
 * IScopePresentationPlaybackCommands, mostly RequestWaveform with a newly computed BufferPosition,
 * and shows recording and playback status back on the strip. The host pushes state in through the
 * ScopeSettings, PlaybackCommands and DigitalISVisible properties and through SetPlaybackStatus
 * and SetBufferSettings. UpdatePlaybackControls then rewrites each button's Tag and image, while
 * SetupTrackBars, SetupTrackBarMax and UpdateTrackBarValues set the slider's range and thumb. User
 * input arrives through one shared handler per mouse event kind, each dispatching on the item's
 * Name, and through slider handlers that share the trackBarClick, count and forward fields with
 * Back, FastBack, Forward and FastForward. ScopeSettings must be assigned before
 * SetBufferSettings, UpdateTimeDisplay, FastBack or FastForward run, because they read it without
 * a null test.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;


using Dortatro.Scope.IsNotSafeToDelete;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Presentation.Interfaces;
using Dortatro.Scope.Settings.Interfaces;
using Dortatro.Service.Interface;
using DortaTro.Interfaces.Configuration;

namespace Dortatro.Scope.Presentation
{
#region class: PlaybackToolStrip

    /// <summary>
    /// Toolbar of image-only ToolStripLabels acting as playback buttons, plus a position slider, a
    /// time readout and a zoom level label. A button's enabled state is held in its Tag as
    /// ButtonEnabledText or ButtonDisabledText, not in its Enabled property, and every handler
    /// checks the Tag before acting.
    /// </summary>
    public class PlaybackToolStrip : ToolStrip
    {
#region Const

        /// <summary>
        /// These four paddings serve two purposes. The shared padding field is built from them for
        /// item margins, and UpdateTrackbarWidth adds them into the width it reserves for the items
        /// other than the slider. Changing a value here changes both the layout and that width sum.
        /// </summary>
        const int LeftPadding = 10;
        const int RightPadding = 10;
        const int TopPadding = 5;
        const int BottomPadding = 5;
        /// <summary>
        /// Shown until the first time update. It is shown again whenever the frame size is 0,
        /// because the elapsed time cannot be derived without a divisor.
        /// </summary>
        private const String DefaultTimeLabelText = "00:00:000";

        /// <summary>
        /// Value stored in a button's Tag when the button may act. Every handler compares
        /// Tag.ToString() against this exact string, so any other Tag value counts as disabled.
        /// </summary>
        private const String ButtonEnabledText = "enabled";

        /// <summary>
        /// Counterpart of ButtonEnabledText. GetImage also uses it as the resource suffix for
        /// disabled images.
        /// </summary>
        private const String ButtonDisabledText = "disabled";
#endregion
        #region PlaybackButtonState
        /// <summary>
        /// Visual state of a button image, used only to choose the resource suffix in GetImage.
        /// FocusDown is shown while the mouse is held down, Focus after release, and Up once
        /// another button has been pressed. Disabled goes together with a ButtonDisabledText Tag.
        /// </summary>
        private enum PlaybackButtonState
        {
            Up = 0,
            Focus = 1,
            FocusDown = 2,
            Disabled = 3,
        };
        #endregion PlaybackButtonState

#region Global Member Successors
        /// <summary>
        /// Left 10, top 5, right 10, bottom 5, used as the margin of several buttons. Padding is a
        /// struct, so each button receives its own copy and later edits to this field do not reach
        /// them.
        /// </summary>
        private Padding padding = new Padding (LeftPadding, TopPadding, RightPadding, BottomPadding);
        private ToolStripLabel snapShotButton = null;
        private ToolStripLabel backButton = null;
        private ToolStripLabel fastBackButton = null;
        private ToolStripLabel stopButton = null;
        private ToolStripLabel recordButton = null;
        private ToolStripLabel playButton = null;
        private ToolStripLabel fastForwardButton = null;
        private ToolStripLabel forwardButton = null;
        private ToolStripLabel touchButton = null;
        private ToolStripLabel zoomButton = null;
        private ToolStripLabel timeLabel = null;
        private ToolStripLabel zoomLabel = null;
        /// <summary>
        /// The slider is hosted in a ToolStripControlHost. Its TrackBarState is switched between
        /// Normal, Disabled, Manual and Blinking by the control-update code.
        /// </summary>
        private TrackBar3State trackBar = null;
        /// <summary>
        /// Counts slider mouse-downs that happened while trackBarClick was set, and is cleared on
        /// mouse-up. The scroll handler reads 0 as the first event of a press and 1 or more as a
        /// repeat within the same press.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Direction picked by the last slider mouse-down: true when the click lay to the right of
        /// the thumb. On repeated scroll events the scroll handler moves the slider one page
        /// against this direction.
        /// </summary>
        private bool forward = false;
        /// <summary>
        /// While this is true, Back, FastBack, Forward and FastForward jump to trackBar.Value
        /// instead of stepping from the current buffer position. The scroll handler sets and clears
        /// it, and any button click clears it.
        /// </summary>
        private bool trackBarClick = false;
        /// <summary>
        /// Set once SetBufferSettings has applied the slider maximum, and cleared again at the end
        /// of UpdatePlaybackControls.
        /// </summary>
        private bool setupTrackbarMax;
        private ScopeSettings scopeSettings;
        /// <summary>
        /// These four flags are copied from SetPlaybackStatus and read by UpdatePlaybackControls,
        /// UpdatePlaybackZoomControls, Stop, UpdateTimeDisplay and UpdateTrackBarValues.
        /// </summary>
        private bool canRecord;
        private bool currentlyRecording;
        private bool canPlay;
        private bool currentlyPlaying;
        /// <summary>
        /// True only during UpdateTrackBarValues, so the scroll handler can tell value changes made
        /// by code apart from those made by the user.
        /// </summary>
        private bool settingTrackBarValue = false;
        /// <summary>
        /// Recomputed on every SetBufferSettings call, and read by UpdateTrackBarValues while
        /// recording.
        /// </summary>
        private bool isUpdateTooQuick;
        /// <summary>
        /// Flips on each UpdateTrackBarValues call made while isUpdateTooQuick is set. It picks
        /// which of the two top slider values is shown.
        /// </summary>
        private bool isBlinking = false;
        /// <summary>
        /// Set through DigitalISVisible. In an ignition sweep it disables snapshot, play, touch,
        /// navigation and the slider.
        /// </summary>
        private bool digitalISVisible = false;
        /// <summary>
        /// Recording progress placed on the slider: the fill count while the buffer is filling,
        /// then the write position. SetPlaybackStatus resets it to 0.
        /// </summary>
        private uint progressValue = 0;
        /// <summary>
        /// Chooses the background colour and the image set. The constructor overwrites this default
        /// with the configured style before any image is loaded.
        /// </summary>
        private PresentationStyle presentationStyle = PresentationStyle.Style2010;

        /// <summary>
        /// The names UpdateAllButtonState iterates over. Each entry needs a matching case in that
        /// method's switch, or it throws. The list holds the ten buttons but not the two labels or
        /// the slider.
        /// </summary>
        private String[] buttonNameArray = new string[] 
            {
                "snapShotButton", "stopButton", "playButton", "recordButton", "fastBackButton", "backButton",
                "forwardButton", "fastForwardButton", "touchButton", "zoomButton"
            };
#endregion
        /// <summary>
        /// Builds the thirteen strip items, lays them out inside one SuspendLayout/ResumeLayout
        /// pair, and then wires the events. The handlers are attached after the items exist, so no
        /// handler can run against a half-built strip.
        /// </summary>
        public PlaybackToolStrip()
        {
            // The presentation style must be known before the first GetImage call, because it
            // selects the image set.
            this.presentationStyle = this.GetPresentationStyle();

            // All items are created before any of them is configured. GetImage and the later
            // layout code then always find the fields non-null.
            this.snapShotButton = new ToolStripLabel();
            this.stopButton = new ToolStripLabel ();
            this.playButton = new ToolStripLabel();
            this.recordButton = new ToolStripLabel();
            this.fastBackButton = new ToolStripLabel();
            this.backButton = new ToolStripLabel();
            this.forwardButton = new ToolStripLabel();
            this.fastForwardButton = new ToolStripLabel();
            this.touchButton = new ToolStripLabel();
            this.zoomButton = new ToolStripLabel();
            this.timeLabel = new ToolStripLabel();
            this.zoomLabel = new ToolStripLabel();
            this.trackBar = new TrackBar3State();

            // Layout is held off while properties and items are set, and it resumes in a single
            // pass after AddRange.
            this.SuspendLayout();

            this.DoubleBuffered = true;
            // PlaybackToolStrip
            this.CanOverflow = false;
            this.Renderer = new ToolStripRender();
            // Style2010 uses a black background. Any other style uses the RGB colour 76, 114, 153.
            // The slider copies this colour further down.
            this.BackColor = this.presentationStyle == PresentationStyle.Style2010 ? Color.Black : Color.FromArgb(76, 114, 153);
            this.GripStyle = ToolStripGripStyle.Hidden;
            this.GripMargin = new Padding (0,0,0,0);
            this.Margin = new Padding (0,0,0,0);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            // These styles make the strip paint itself in WM_PAINT with double buffering. OnPaint
            // therefore runs on each repaint, and each run triggers a buffer update request.
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            // snapShotButton
            this.snapShotButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.snapShotButton.Name = "snapShotButton";
            this.snapShotButton.Size = new Size(44, 44);
            // At start most buttons are disabled in both image and Tag. Only recordButton and
            // touchButton start enabled, so until the first status update those are the only two
            // buttons that respond.
            this.snapShotButton.Image = this.GetImage(this.snapShotButton, PlaybackButtonState.Disabled);
            this.snapShotButton.ImageScaling = ToolStripItemImageScaling.None;
            this.snapShotButton.Dock = DockStyle.Fill;
            this.snapShotButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.snapShotButton.Alignment = ToolStripItemAlignment.Left;
            this.snapShotButton.ToolTipText = Dortatro.Scope.Presentation.Properties.Resources.PlaybackToolStrip_SnapshotButtonToolTip;
            this.snapShotButton.Tag = ButtonDisabledText;
            this.snapShotButton.BackColor = Color.Transparent;
            this.snapShotButton.Margin = this.padding;

            // stopButton
            this.stopButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new Size (44, 44);
            this.stopButton.Image = this.GetImage(this.stopButton, PlaybackButtonState.Disabled );
            this.stopButton.ImageScaling = ToolStripItemImageScaling.None;
            this.stopButton.Dock = DockStyle.Fill;
            this.stopButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.stopButton.ToolTipText = Dortatro.Scope.Presentation.Properties.Resources.PlaybackToolStrip_StopButtonToolTip;
            this.stopButton.Tag = ButtonDisabledText;
            this.stopButton.BackColor = Color.Transparent;
            this.stopButton.Margin = this.padding;

            // playButton
            this.playButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.playButton.Name = "playButton";
            this.playButton.Size = new Size(44, 44);
            this.playButton.Image = this.GetImage(this.playButton, PlaybackButtonState.Disabled);
            this.playButton.ImageScaling = ToolStripItemImageScaling.None;
            this.playButton.Dock = DockStyle.Fill;
            this.playButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.playButton.ToolTipText = Dortatro.Scope.Presentation.Properties.Resources.PlaybackToolStrip_PlayButtonToolTip;
            this.playButton.Tag = ButtonDisabledText;
            this.playButton.BackColor = Color.Transparent;
            this.playButton.Margin = this.padding;

            // recordButton
            this.recordButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.recordButton.Name = "recordButton";
            this.recordButton.Size = new Size(44, 44);
            // The record image and Tag start in the Up/enabled state. Record itself still does
            // nothing until PlaybackCommands is assigned.
            this.recordButton.Image = this.GetImage(this.recordButton, PlaybackButtonState.Up);
            this.recordButton.ImageScaling = ToolStripItemImageScaling.None;
            this.recordButton.Dock = DockStyle.Fill;
            this.recordButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.recordButton.ToolTipText = Dortatro.Scope.Presentation.Properties.Resources.PlaybackToolStrip_RecordButtonToolTip;
            this.recordButton.Tag = ButtonEnabledText;
            this.recordButton.BackColor = Color.Transparent;
            // Record uses its own margin with no right padding, so it sits directly against the
            // time readout that follows it.
            this.recordButton.Margin = new Padding(10, 5, 0, 5);

            // timeLabel
            this.timeLabel.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.timeLabel.Name = "timeLabel";
            // The readout has a fixed width with AutoSize off, and its text is right-aligned. Long
            // minute values therefore stay inside this box.
            this.timeLabel.Size = new System.Drawing.Size(137, 44);
            this.timeLabel.Text = DefaultTimeLabelText;
            this.timeLabel.AutoSize = false;
            this.timeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.timeLabel.BackColor = Color.Transparent;
            this.timeLabel.ForeColor = Color.White;
            this.timeLabel.Margin = new Padding(0, 5, 0, 5);

            // fastBackButton
            this.fastBackButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.fastBackButton.Name = "fastBackButton";
            this.fastBackButton.Size = new Size(44, 44);
            this.fastBackButton.Image = this.GetImage(this.fastBackButton, PlaybackButtonState.Disabled);
            this.fastBackButton.ImageScaling = ToolStripItemImageScaling.None;
            this.fastBackButton.Dock = DockStyle.Fill;
            this.fastBackButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.fastBackButton.ToolTipText = Dortatro.Scope.Presentation.Properties.Resources.PlaybackToolStrip_RewindButtonToolTip;
            this.fastBackButton.Tag = ButtonDisabledText;
            this.fastBackButton.BackColor = Color.Transparent;
            this.fastBackButton.Margin = padding;

            // backButton
            this.backButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.backButton.Name = "backButton";
            this.backButton.Size = new Size(44, 44);
            this.backButton.Image = this.GetImage(this.backButton, PlaybackButtonState.Disabled);
            this.backButton.ImageScaling = ToolStripItemImageScaling.None;
            this.backButton.Dock = DockStyle.Fill;
            this.backButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.backButton.ToolTipText = Dortatro.Scope.Presentation.Properties.Resources.PlaybackToolStrip_PreviousButtonToolTip;
            this.backButton.Tag = ButtonDisabledText;
            this.backButton.BackColor = Color.Transparent;
            this.backButton.Margin = new Padding(10, 5, 0, 5);

            // trackBar
            this.trackBar.Name = "trackBar";
            this.trackBar.AutoSize = false;
            // This starting width holds only until the first Resize event, when
            // UpdateTrackbarWidth replaces it with the space left over.
            this.trackBar.Size = new Size(213, 44);
            this.trackBar.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.trackBar.Orientation = Orientation.Horizontal;
            // No ticks are drawn at first. The ScopeSettings setter later sets the tick spacing to
            // one zoom frame.
            this.trackBar.TickFrequency = 0;
            this.trackBar.TickStyle = TickStyle.BottomRight;
            // Copies the strip colour set a few lines above, so this line has to stay after that
            // assignment.
            this.trackBar.BackColor = this.BackColor;
            this.trackBar.Margin = new Padding(0, 5, 0, 5);
            this.trackBar.Dock = DockStyle.Fill;

            // forwardButton
            this.forwardButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.forwardButton.Name = "forwardButton";
            this.forwardButton.Size = new Size(44, 44);
            this.forwardButton.Image = this.GetImage(this.forwardButton, PlaybackButtonState.Disabled);
            this.forwardButton.ImageScaling = ToolStripItemImageScaling.None;
            this.forwardButton.Dock = DockStyle.Fill;
            this.forwardButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.forwardButton.ToolTipText = Dortatro.Scope.Presentation.Properties.Resources.PlaybackToolStrip_NextButtonToolTip;
            this.forwardButton.Tag = ButtonDisabledText;
            this.forwardButton.BackColor = Color.Transparent;
            this.forwardButton.Margin = new Padding(0, 5, 10, 5);

            // fastForwardButton
            this.fastForwardButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.fastForwardButton.Name = "fastForwardButton";
            this.fastForwardButton.Size = new Size(44, 44);
            this.fastForwardButton.Image = this.GetImage(this.fastForwardButton, PlaybackButtonState.Disabled);
            this.fastForwardButton.ImageScaling = ToolStripItemImageScaling.None;
            this.fastForwardButton.Dock = DockStyle.Fill;
            this.fastForwardButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.fastForwardButton.ToolTipText = Dortatro.Scope.Presentation.Properties.Resources.PlaybackToolStrip_ForwardButtonToolTip;
            this.fastForwardButton.Tag = ButtonDisabledText;
            this.fastForwardButton.BackColor = Color.Transparent;
            this.fastForwardButton.Margin = padding;

            // touchButton
            this.touchButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.touchButton.Name = "touchButton";
            this.touchButton.Size = new Size(44, 44);
            // The command objects are still null at this point, so GetImage builds the touch image
            // name with "unknown" instead of a detail-view state.
            this.touchButton.Image = GetImage(this.touchButton, PlaybackButtonState.Up);
            this.touchButton.ImageScaling = ToolStripItemImageScaling.None;
            this.touchButton.Dock = DockStyle.Fill;
            this.touchButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.touchButton.ToolTipText = Dortatro.Scope.Presentation.Properties.Resources.PlaybackToolStrip_TouchButtonToolTip;
            this.touchButton.Tag = ButtonEnabledText;
            this.touchButton.BackColor = Color.Transparent;
            this.touchButton.Margin = new Padding(10, 5, 0, 5);

            // zoomLabel/Level
            this.zoomLabel.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.zoomLabel.Name = "zoomLabel";
            this.zoomLabel.Size = new Size (74, 44);
            this.zoomLabel.Text = String.Empty;
            // The zoom label stays disabled until UpdatePlaybackZoomControls finds zoom available.
            this.zoomLabel.Enabled = false;
            this.zoomLabel.AutoSize = false;
            this.zoomLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.zoomLabel.BackColor = Color.Transparent;
            this.zoomLabel.ForeColor = Color.White;
            this.zoomLabel.Margin = new Padding(0, 5, 0, 5);

            // zoomButton
            this.zoomButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.zoomButton.Name = "zoomButton";
            this.zoomButton.Size = new Size(44, 44);
            this.zoomButton.Image = this.GetImage(this.zoomButton, PlaybackButtonState.Disabled);
            this.zoomButton.ImageScaling = ToolStripItemImageScaling.None;
            this.zoomButton.Dock = DockStyle.Fill;
            this.zoomButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.zoomButton.ToolTipText = Dortatro.Scope.Presentation.Properties.Resources.PlaybackToolStrip_ZoomInButtonToolTip;
            this.zoomButton.Tag = ButtonDisabledText;
            this.zoomButton.BackColor = Color.Transparent;
            this.zoomButton.Margin = padding;

            // playbackToolStrip
            this.Items.AddRange(new ToolStripItem[] { this.snapShotButton, this.stopButton, this.playButton, this.recordButton,
                                                      this.timeLabel, this.fastBackButton, this.backButton, 
                                                      new ToolStripControlHost(this.trackBar), this.forwardButton,
                                                      this.fastForwardButton, this.touchButton, this.zoomLabel, this.zoomButton});

            // The items now run from left to right in AddRange order, with the slider in the
            // middle. UpdateTrackbarWidth's sum assumes this set of items.
            this.ResumeLayout();
            
            // Every resize of the strip gives the slider the width that the fixed items leave
            // free.
            this.Resize += PlaybackToolStripResize;
           
            // Add Event Handlers
            this.snapShotButton.Click += this.ToolStripButtonClickHandler;
            // All ten buttons share one Click handler, one MouseDown handler and one MouseUp
            // handler. Each handler finds the button by casting the sender to ToolStripLabel and
            // switching on its Name.
            this.backButton.Click += this.ToolStripButtonClickHandler;
            this.fastBackButton.Click += this.ToolStripButtonClickHandler;
            this.stopButton.Click += this.ToolStripButtonClickHandler;
            this.recordButton.Click += this.ToolStripButtonClickHandler;
            this.playButton.Click += this.ToolStripButtonClickHandler;
            this.fastForwardButton.Click += this.ToolStripButtonClickHandler;
            this.forwardButton.Click += this.ToolStripButtonClickHandler;
            this.touchButton.Click += this.ToolStripButtonClickHandler;
            this.zoomButton.Click += this.ToolStripButtonClickHandler;

            // The mouse-down and mouse-up handlers only swap images and manage the cursor and
            // layout suspension. The click handler runs the action.
            this.snapShotButton.MouseDown += this.ToolStripButtonMouseDownHandler;
            this.stopButton.MouseDown += this.ToolStripButtonMouseDownHandler;
            this.playButton.MouseDown += this.ToolStripButtonMouseDownHandler;
            this.recordButton.MouseDown += this.ToolStripButtonMouseDownHandler;
            this.fastBackButton.MouseDown += this.ToolStripButtonMouseDownHandler;
            this.backButton.MouseDown += this.ToolStripButtonMouseDownHandler;
            this.forwardButton.MouseDown += this.ToolStripButtonMouseDownHandler;
            this.fastForwardButton.MouseDown += this.ToolStripButtonMouseDownHandler;
            this.touchButton.MouseDown += this.ToolStripButtonMouseDownHandler;
            this.zoomButton.MouseDown += this.ToolStripButtonMouseDownHandler;

            this.snapShotButton.MouseUp += this.ToolStripButtonMouseUpHandler;
            this.stopButton.MouseUp += this.ToolStripButtonMouseUpHandler;
            this.playButton.MouseUp += this.ToolStripButtonMouseUpHandler;
            this.recordButton.MouseUp += this.ToolStripButtonMouseUpHandler;
            this.fastBackButton.MouseUp += this.ToolStripButtonMouseUpHandler;
            this.backButton.MouseUp += this.ToolStripButtonMouseUpHandler;
            this.forwardButton.MouseUp += this.ToolStripButtonMouseUpHandler;
            this.fastForwardButton.MouseUp += this.ToolStripButtonMouseUpHandler;
            this.touchButton.MouseUp += this.ToolStripButtonMouseUpHandler;
            this.zoomButton.MouseUp += this.ToolStripButtonMouseUpHandler;

            // The three slider handlers together decide whether a press is a thumb drag or a click
            // on the track. They share trackBarClick, count and forward.
            trackBar.Scroll += this.TrackBarScrollHandler;
            trackBar.MouseDown += this.TrackBarMouseDownHandler;
            trackBar.MouseUp += this.TrackBarMouseUpHandler;
            

            // The font is applied after layout resumes, and it comes from the shared CommonFont
            // helper.
            this.Font = CommonFont.GetDefaultFont();
        }

        /// <summary>
        /// The Tag check inside each case is what makes a disabled button inert, because the
        /// label's own Enabled property is never cleared.
        /// </summary>
        private void ToolStripButtonClickHandler(object sender, EventArgs e)
        {
            // Clearing the flag makes button clicks step by frames instead of jumping to the
            // slider value.
            this.trackBarClick = false;

            // Dispatches on the item's Name, so the names set in the constructor must match the
            // cases here and in buttonNameArray. An unknown name restores the cursor and then
            // throws.
            switch (((ToolStripLabel)sender).Name)
            {
                case "snapShotButton":
                    // Every button's Tag is set in the constructor and only ever replaced by one
                    // of the two constants, so ToString() is not called on null here.
                    if (snapShotButton.Tag.ToString() == ButtonEnabledText)
                    {
                        this.Snapshot();
                    }
                    break;
                case "backButton":
                    if (backButton.Tag.ToString() == ButtonEnabledText)
                    {
                        this.Back();
                    }
                    break;
                case "fastBackButton":
                    if (fastBackButton.Tag.ToString() == ButtonEnabledText)
                    {
                        this.FastBack();
                    }
                    break;
                case "stopButton":
                    if (stopButton.Tag.ToString() == ButtonEnabledText)
                    {
                        this.Stop();
                    }
                    break;
                case "recordButton":
                    if (recordButton.Tag.ToString () == ButtonEnabledText)
                    {
                        this.Record();
                    }
                    break;
                case "playButton":
                    if (playButton.Tag.ToString() == ButtonEnabledText)
                    {
                        this.Play();
                    }
                    break;
                case "fastForwardButton":
                    if (fastForwardButton.Tag.ToString() == ButtonEnabledText)
                    {
                        this.FastForward();
                    }
                    break;
                case "forwardButton":
                    if (forwardButton.Tag.ToString() == ButtonEnabledText)
                    {
                        this.Forward();
                    }
                    break;
                case "touchButton":
                    if (touchButton.Tag.ToString() == ButtonEnabledText)
                    {
                        this.Touch();
                    }
                    break;
                case "zoomButton":
                    if (zoomButton.Tag.ToString() == ButtonEnabledText)
                    {
                        this.Zoom();
                    }
                    break;
                default:
                    this.Cursor = Cursors.Default;
                    // This is reached only if an item whose Name is missing from the cases is
                    // wired to this handler.
                    throw new Exception("Invalid Button Name");
            }
        }

        /// <summary>
        /// Swaps an enabled button to its pressed image. A disabled button keeps its image, but the
        /// wait cursor and the suspended layout still apply to it.
        /// </summary>
        private void ToolStripButtonMouseDownHandler(object sender, EventArgs e)
        {

            // The wait cursor and the suspended layout stay in effect until the matching mouse-up
            // handler resumes them.
            this.Cursor = Cursors.WaitCursor;

            this.SuspendLayout();

            switch (((ToolStripLabel)sender).Name)
            {
                case "snapShotButton":
                    if (snapShotButton.Tag.ToString() == ButtonEnabledText)
                    {
                        // FocusDown is the only image change made on press. The Focus image and
                        // the reset of other buttons wait for mouse-up.
                        snapShotButton.Image = this.GetImage(snapShotButton, PlaybackButtonState.FocusDown);
                    }
                    break;
                case "stopButton":
                    if (stopButton.Tag.ToString() == ButtonEnabledText)
                    {
                        stopButton.Image = this.GetImage(stopButton, PlaybackButtonState.FocusDown);
                    }
                    break;
                case "playButton":
                    if (playButton.Tag.ToString() == ButtonEnabledText)
                    {
                        playButton.Image = this.GetImage(playButton, PlaybackButtonState.FocusDown);
                    }
                    break;
                case "recordButton":
                    if (recordButton.Tag.ToString() == ButtonEnabledText)
                    {
                        recordButton.Image = this.GetImage(recordButton, PlaybackButtonState.FocusDown);
                    }
                    break;
                case "fastBackButton":
                    if (fastBackButton.Tag.ToString() == ButtonEnabledText)
                    {
                        fastBackButton.Image = this.GetImage(fastBackButton, PlaybackButtonState.FocusDown);
                    }
                    break;
                case "backButton":
                    if (backButton.Tag.ToString() == ButtonEnabledText)
                    {
                        backButton.Image = this.GetImage(backButton, PlaybackButtonState.FocusDown);
                    }
                    break;
                case "forwardButton":
                    if (forwardButton.Tag.ToString() == ButtonEnabledText)
                    {
                        forwardButton.Image = this.GetImage(forwardButton, PlaybackButtonState.FocusDown);
                    }
                    break;
                case "fastForwardButton":
                    if (fastForwardButton.Tag.ToString() == ButtonEnabledText)
                    {
                        fastForwardButton.Image = this.GetImage(fastForwardButton, PlaybackButtonState.FocusDown);
                    }
                    break;
                case "touchButton":
                    if (touchButton.Tag.ToString() == ButtonEnabledText)
                    {
                        touchButton.Image = this.GetImage(touchButton, PlaybackButtonState.FocusDown);
                    }
                    break;
                case "zoomButton":
                    if (zoomButton.Tag.ToString() == ButtonEnabledText)
                    {
                        zoomButton.Image = this.GetImage(zoomButton, PlaybackButtonState.FocusDown);
                    }
                    break;
                default:
                    this.Cursor = Cursors.Default;
                    // The cursor is reset before the throw, so an unknown sender does not leave
                    // the wait cursor showing.
                    throw new Exception("Invalid Button Name");
                    
            }

        }

        /// <summary>
        /// Ends the press that started in the mouse-down handler. It shows Focus on the released
        /// button if enabled, resets the others, then resumes layout and restores the cursor.
        /// </summary>
        private void ToolStripButtonMouseUpHandler(object sender, EventArgs e)
        {

            // Stays false for a disabled button, so releasing a disabled button leaves the other
            // buttons' images as they are.
            Boolean isButtonEnabled = false;
            string buttonName = ((ToolStripLabel)sender).Name;
            switch (buttonName)
            {
                case "snapShotButton":
                    if (snapShotButton.Tag.ToString() == ButtonEnabledText)
                    {
                        isButtonEnabled = true;
                        snapShotButton.Image = this.GetImage(snapShotButton, PlaybackButtonState.Focus);
                    }
                    break;
                case "stopButton":
                    if (stopButton.Tag.ToString() == ButtonEnabledText)
                    {
                        isButtonEnabled = true;
                        stopButton.Image = this.GetImage(stopButton, PlaybackButtonState.Focus);
                    }
                    break;
                case "playButton":
                    if (playButton.Tag.ToString() == ButtonEnabledText)
                    {
                        isButtonEnabled = true;
                        playButton.Image = this.GetImage(playButton, PlaybackButtonState.Focus);
                    }
                    break;
                case "recordButton":
                    if (recordButton.Tag.ToString() == ButtonEnabledText)
                    {
                        isButtonEnabled = true;
                        recordButton.Image = this.GetImage(recordButton, PlaybackButtonState.Focus);
                    }
                    break;
                case "fastBackButton":
                    if (fastBackButton.Tag.ToString() == ButtonEnabledText)
                    {
                        isButtonEnabled = true;
                        fastBackButton.Image = this.GetImage(fastBackButton, PlaybackButtonState.Focus);
                    }
                    break;
                case "backButton":
                    if (backButton.Tag.ToString() == ButtonEnabledText)
                    {
                        isButtonEnabled = true;
                        backButton.Image = this.GetImage(backButton, PlaybackButtonState.Focus);
                    }
                    break;
                case "forwardButton":
                    if (forwardButton.Tag.ToString() == ButtonEnabledText)
                    {
                        isButtonEnabled = true;
                        forwardButton.Image = this.GetImage(forwardButton, PlaybackButtonState.Focus);
                    }
                    break;
                case "fastForwardButton":
                    if (fastForwardButton.Tag.ToString() == ButtonEnabledText)
                    {
                        isButtonEnabled = true;
                        fastForwardButton.Image = this.GetImage(fastForwardButton, PlaybackButtonState.Focus);
                    }
                    break;
                case "touchButton":
                    if (touchButton.Tag.ToString() == ButtonEnabledText)
                    {
                        isButtonEnabled = true;
                        touchButton.Image = this.GetImage(touchButton, PlaybackButtonState.Focus);
                    }
                    break;
                case "zoomButton":
                    if (zoomButton.Tag.ToString() == ButtonEnabledText)
                    {
                        isButtonEnabled = true;
                        zoomButton.Image = this.GetImage(zoomButton, PlaybackButtonState.Focus);
                    }
                    break;
                default:
                    this.Cursor = Cursors.Default;
                    throw new Exception("Invalid Button Name");

            }

            if (isButtonEnabled)
            {
                // After a button is pressed, every other enabled button is reset to its Up image,
                // so only one button shows focus at a time.
                this.UpdateAllButtonState(buttonName);
            }

            // This runs whether the button was enabled or not, which balances the SuspendLayout
            // that mouse-down made for every button.
            this.ResumeLayout();
            this.Cursor = Cursors.Default;

        }

        /// <summary>
        /// Resets each enabled button except the selected one to its Up image. Disabled buttons
        /// keep their Disabled image, and Tags are not changed. For example, after playButton is
        /// released, an enabled stopButton goes back to Up.
        /// </summary>
        private void UpdateAllButtonState(String selectedButtonName)
        {
            foreach (String buttonName in buttonNameArray)
            {
                // The selected button is skipped so that the Focus image set just before in the
                // mouse-up handler survives.
                if (buttonName != selectedButtonName)
                {
                    switch (buttonName)
                    {
                        case "snapShotButton":
                            if (snapShotButton.Tag.ToString() == ButtonEnabledText)
                            {
                                // Every case reloads the image through GetImage, so the touch
                                // image also picks up the current detail-view state here.
                                snapShotButton.Image = this.GetImage(snapShotButton, PlaybackButtonState.Up);
                            }
                            break;
                        case "stopButton":
                            if (stopButton.Tag.ToString() == ButtonEnabledText)
                            {
                                stopButton.Image = this.GetImage(stopButton, PlaybackButtonState.Up);
                            }
                            break;
                        case "playButton":
                            if (playButton.Tag.ToString() == ButtonEnabledText)
                            {
                                playButton.Image = this.GetImage(playButton, PlaybackButtonState.Up);
                            }
                            break;
                        case "recordButton":
                            if (recordButton.Tag.ToString() == ButtonEnabledText)
                            {
                                recordButton.Image = this.GetImage(recordButton, PlaybackButtonState.Up);
                            }
                            break;
                        case "fastBackButton":
                            if (fastBackButton.Tag.ToString() == ButtonEnabledText)
                            {
                                fastBackButton.Image = this.GetImage(fastBackButton, PlaybackButtonState.Up);
                            }
                            break;
                        case "backButton":
                            if (backButton.Tag.ToString() == ButtonEnabledText)
                            {
                                backButton.Image = this.GetImage(backButton, PlaybackButtonState.Up);
                            }
                            break;
                        case "forwardButton":
                            if (forwardButton.Tag.ToString() == ButtonEnabledText)
                            {
                                forwardButton.Image = this.GetImage(forwardButton, PlaybackButtonState.Up);
                            }
                            break;
                        case "fastForwardButton":
                            if (fastForwardButton.Tag.ToString() == ButtonEnabledText)
                            {
                                fastForwardButton.Image = this.GetImage(fastForwardButton, PlaybackButtonState.Up);
                            }
                            break;
                        case "touchButton":
                            if (touchButton.Tag.ToString() == ButtonEnabledText)
                            {
                                touchButton.Image = this.GetImage(touchButton, PlaybackButtonState.Up);
                            }
                            break;
                        case "zoomButton":
                            if (zoomButton.Tag.ToString() == ButtonEnabledText)
                            {
                                zoomButton.Image = this.GetImage(zoomButton, PlaybackButtonState.Up);
                            }
                            break;
                        default:
                            this.Cursor = Cursors.Default;
                            // Reached only if buttonNameArray holds a name that has no case in
                            // this switch.
                            throw new Exception("Invalid Button Name");

                    }
                }
                
            }
        }

        /// <summary>
        /// Sorts each slider move into one of three cases: a first track click (sets the flag), a
        /// repeated step within the same press (moves the slider back one page), or an ordinary
        /// drag (clears the flag). It then requests the waveform at the slider value unless a click
        /// is in progress or code is setting the value.
        /// </summary>
        private void TrackBarScrollHandler ( object sender, EventArgs e )
        {
            // Local copy of the slider value. The repeat-step branch adjusts this copy and then
            // writes it back to the slider.
            int value = this.trackBar.Value;
            uint currentBufferPosition = this.PlaybackCommands.CurrentBufferPosition.Value;
            uint zoomFrameSize = this.PlaybackCommands.ZoomFrameSize.Value;
            uint frameSize = this.PlaybackCommands.FrameSize.Value;
            // Integer division, so a zoom frame smaller than the frame gives 0. With zoomFrameSize
            // 1000 and frameSize 250 the ratio is 4, and one page is 4 * 250 = 1000. A frameSize
            // of 0 throws here.
            uint ratioOfZoomedSizeToFrameSize = zoomFrameSize / frameSize;
            
            // A scroll step equal to one zoom page (ratio * frameSize) or to the bare ratio, taken
            // before any mouse-down has been counted, is read as a click on the slider track
            // rather than a thumb drag. The flag it sets makes the navigation methods jump to
            // trackBar.Value instead of stepping by a frame.
            if ((Math.Abs(this.trackBar.Value - currentBufferPosition) == (ratioOfZoomedSizeToFrameSize * frameSize) && count == 0) ||
                (Math.Abs(this.trackBar.Value - currentBufferPosition) == ratioOfZoomedSizeToFrameSize && count == 0)) 
            {
                // Worked case: ZoomFrameSize 1000, FrameSize 250, position 2000, and the first
                // scroll of a press moves the slider to 3000. The difference of 1000 equals 4 *
                // 250 and count is 0, so the move counts as a click. The int slider value minus
                // the uint position is computed as a long, and Math.Abs makes a move to the left
                // match too.
                this.trackBarClick = true;
            }
            else if (this.trackBarClick && count >= 1)
            {
                // This branch runs on scroll events after the mouse-down handler has counted the
                // press and navigated. The slider is pushed one page back against the chosen
                // direction, with the same page size rule as the click test above.
                if (this.forward)
                {
                    // Outside ignition scope and ignition sweep, one page is ratio * frameSize
                    // buffer units. In ignition mode it is the bare ratio, matching LargeChange =
                    // 1 set for ignition sweeps.
                    if (this.scopeSettings.ScopeType != ScopeType.ScopeType_IgnitionScope && !this.scopeSettings.Sweep.IsIgnitionSweep())
                    {
                        // For example, with a page of 4 * 250 = 1000, a slider at 5000 moves to
                        // 4000 after a forward click.
                        value = value - (int)(ratioOfZoomedSizeToFrameSize * frameSize);
                    }
                    else
                    {
                        value = value - (int)ratioOfZoomedSizeToFrameSize;            
                    }
                    // TrackBar.Value throws when set outside Minimum..Maximum, so a result below
                    // the minimum is clamped instead of assigned.
                    if (value < this.trackBar.Minimum)
                    {
                        this.trackBar.Value = this.trackBar.Minimum;
                    }
                    else
                    {
                        this.trackBar.Value = value;
                    }
                    
                }
                else
                {
                    // Same page rule as the forward branch, applied upward for a click to the left
                    // of the thumb.
                    if (this.scopeSettings.ScopeType != ScopeType.ScopeType_IgnitionScope && !this.scopeSettings.Sweep.IsIgnitionSweep())
                    {
                        value = value + (int)(ratioOfZoomedSizeToFrameSize * frameSize);
                    }
                    else
                    {
                        value = value + (int)ratioOfZoomedSizeToFrameSize;
                    }
                    // Clamped at Maximum for the same range reason as the forward branch.
                    if (value > trackBar.Maximum)
                    {
                        this.trackBar.Value = this.trackBar.Maximum;
                    }
                    else
                    {
                        this.trackBar.Value = value;
                    }
                   
                }
            }
            else
            {
                // Any scroll that is neither a first click nor a repeat within a click counts as a
                // drag. From here on the navigation methods step normally again.
                this.trackBarClick = false;
            };

            // No waveform is requested while a track click is being handled, because the
            // mouse-down handler already navigates. It is also skipped while UpdateTrackBarValues
            // is setting the slider from code, so those programmatic changes are not echoed back
            // as requests.
            if (!trackBarClick && this.PlaybackCommands != null && !this.settingTrackBarValue)
            {
                // Only reached for drags. The waveform is requested synchronously under a wait
                // cursor.
                BufferPosition newPostition;
                this.Cursor = Cursors.WaitCursor;

                // The sender is cast to TrackBar3State and matched by the Name "trackBar" given in
                // the constructor.
                switch (((TrackBar3State)sender).Name)
                {
                    case "trackBar":
                        // Writes the slider value into CurrentBufferPosition and builds the
                        // requested position from the same value in a single expression.
                        newPostition = new BufferPosition(PlaybackCommands.CurrentBufferPosition.Value = (UInt32)((TrackBar3State)sender).Value);
                        // The new position is both stored in CurrentBufferPosition and sent with
                        // the request, so the next step from a button starts at the dragged
                        // position.
                        PlaybackCommands.RequestWaveform(newPostition);
                        break;
                    default:
                        this.Cursor = Cursors.Default;
                        throw new Exception("Invalid TrackBar Name");
                }
                // The cursor is restored on the normal path. The default case restores it before
                // throwing.
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Completes a track click that the scroll handler has recognised. It counts the press,
        /// works out the direction from the click position, and runs one fast step.
        /// </summary>
        private void TrackBarMouseDownHandler ( object sender, MouseEventArgs e )
        {
            // Stays 0 unless a track click is being handled. It holds the click position mapped
            // into the slider's value range.
            double trackBarValue = 0;
            // Acts only when the slider has drifted from the buffer position, which means a scroll
            // has just moved it. The click position is mapped to a value by the proportion e.X /
            // Width of the range. For example, X 50 on a 200-pixel slider over a range of 0..4000
            // gives 1000. That value is compared with the current value to choose the direction.
            if (this.trackBar.Value - this.PlaybackCommands.CurrentBufferPosition.Value != 0)
            {
                if (this.trackBarClick)
                {
                    // The count increase tells the next scroll event of this press that it is a
                    // repeat, not a first click.
                    count++;
                    // Minimum is set to 0 wherever it is assigned, so Maximum minus Minimum is the
                    // whole range and no offset is added.
                    trackBarValue = ((double)e.X / (double)this.trackBar.Width) * (trackBar.Maximum - trackBar.Minimum);
                    if (trackBarValue > this.trackBar.Value)
                    {
                        this.forward = true;
                        // trackBarClick is still set here, so FastForward jumps to trackBar.Value
                        // rather than adding a zoom frame.
                        this.FastForward();
                    }
                    else
                    {
                        this.forward = false;
                        // As with FastForward, FastBack takes its new position from the slider
                        // value while the click flag is set, as long as the current position is at
                        // least one frame.
                        this.FastBack();
                    }
                }
                // Refresh repaints at once. OnPaint then asks the playback side for a buffer
                // update that reflects the new position.
                this.Refresh();
            }
        }

        /// <summary>
        /// Clearing count ends the click sequence, so the next scroll is classified afresh.
        /// </summary>
        private void TrackBarMouseUpHandler(object sender, MouseEventArgs e)
        {
            this.count = 0;
        }


        /// <summary>
        /// Every repaint asks the playback side for a buffer update, and that update feeds back
        /// into SetBufferSettings, which calls Invalidate. The result is a repeating paint and
        /// refresh cycle while PlaybackCommands is set.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.PlaybackCommands != null)
            {
                this.PlaybackCommands.RequestBufferUpdate();
            }
        }

        private void PlaybackToolStripResize(object sender, EventArgs e)
        {
            // Called on every Resize, including resizes made by the host's layout.
            this.UpdateTrackbarWidth();
        }



        /// <summary>
        /// Finalizer that only detaches the event handlers. It runs on the finalizer thread, so the
        /// button and slider objects it touches may already have been finalized.
        /// </summary>
        ~PlaybackToolStrip()
        {
            this.Resize -= PlaybackToolStripResize;

            // Remove the Event Handlers
            this.snapShotButton.Click -= this.ToolStripButtonClickHandler;
            this.backButton.Click -= this.ToolStripButtonClickHandler;
            this.fastBackButton.Click -= this.ToolStripButtonClickHandler;
            this.stopButton.Click -= this.ToolStripButtonClickHandler;
            this.recordButton.Click -= this.ToolStripButtonClickHandler;
            this.playButton.Click -= this.ToolStripButtonClickHandler;
            this.fastForwardButton.Click -= this.ToolStripButtonClickHandler;
            this.forwardButton.Click -= this.ToolStripButtonClickHandler;
            this.touchButton.Click -= this.ToolStripButtonClickHandler;
            this.zoomButton.Click -= this.ToolStripButtonClickHandler;


            this.snapShotButton.MouseDown -= this.ToolStripButtonMouseDownHandler;
            this.stopButton.MouseDown -= this.ToolStripButtonMouseDownHandler;
            this.playButton.MouseDown -= this.ToolStripButtonMouseDownHandler;
            this.recordButton.MouseDown -= this.ToolStripButtonMouseDownHandler;
            this.fastBackButton.MouseDown -= this.ToolStripButtonMouseDownHandler;
            this.backButton.MouseDown -= this.ToolStripButtonMouseDownHandler;
            this.forwardButton.MouseDown -= this.ToolStripButtonMouseDownHandler;
            this.fastForwardButton.MouseDown -= this.ToolStripButtonMouseDownHandler;
            this.touchButton.MouseDown -= this.ToolStripButtonMouseDownHandler;
            this.zoomButton.MouseDown -= this.ToolStripButtonMouseDownHandler;

            this.snapShotButton.MouseUp -= this.ToolStripButtonMouseUpHandler;
            this.stopButton.MouseUp -= this.ToolStripButtonMouseUpHandler;
            this.playButton.MouseUp -= this.ToolStripButtonMouseUpHandler;
            this.recordButton.MouseUp -= this.ToolStripButtonMouseUpHandler;
            this.fastBackButton.MouseUp -= this.ToolStripButtonMouseUpHandler;
            this.backButton.MouseUp -= this.ToolStripButtonMouseUpHandler;
            this.forwardButton.MouseUp -= this.ToolStripButtonMouseUpHandler;
            this.fastForwardButton.MouseUp -= this.ToolStripButtonMouseUpHandler;
            this.touchButton.MouseUp -= this.ToolStripButtonMouseUpHandler;
            this.zoomButton.MouseUp -= this.ToolStripButtonMouseUpHandler;

            this.trackBar.Scroll -= TrackBarScrollHandler;
            this.trackBar.MouseDown -= TrackBarMouseDownHandler;
            this.trackBar.MouseUp -= TrackBarMouseUpHandler;
            
        }


        #region Public Communications
        
        public IScopeBusinessSettingsCommands SettingsCommands { get; set; }

       
        /// <summary>
        /// Used by Record, Touch, Zoom and the touch image lookup. While it is null, those actions
        /// do nothing and the touch image name uses "unknown".
        /// </summary>
        public IScopePresentationCommands ScopePresentationCommands { get; set; }

        /// <summary>
        /// Set-only property. The zoom text is refreshed only on the first assignment or when the
        /// zoom value changes. The value passed in must not be null, because its ZoomFactor is read
        /// before it is stored.
        /// </summary>
        public ScopeSettings ScopeSettings
        {
            set
            {
                // On the first assignment the stored settings are null, so the zoom label is
                // always filled. After that it is refilled only when the new ZoomFactor value
                // differs.
                if (this.scopeSettings == null || this.scopeSettings.ZoomFactor.Value != value.ZoomFactor.Value)
                {
                    this.SetZoomButtonText(value.ZoomFactor);
                }

                // Stored before the slider and controls are updated, because both paths read
                // this.scopeSettings instead of value.
                this.scopeSettings = value;

                // An ignition sweep pages the slider by 1. Other sweeps page by one zoom frame,
                // but only once PlaybackCommands is available; otherwise LargeChange keeps its
                // previous value.
                if (this.scopeSettings.Sweep.IsIgnitionSweep())
                {
                    this.trackBar.LargeChange = 1;
                }
                else if (this.PlaybackCommands != null)
                {
                    this.trackBar.LargeChange = (int)PlaybackCommands.ZoomFrameSize.Value;
                    // Tick marks follow the page size only in this setter. SetPlaybackStatus
                    // changes LargeChange but leaves TickFrequency alone. For example, a zoom
                    // frame of 1000 gives one tick every 1000 buffer units.
                    this.trackBar.TickFrequency = trackBar.LargeChange;
                }

                // Re-deriving the controls also calls UpdatePlaybackZoomControls, which rewrites
                // the zoom label from the new settings whether or not the factor changed.
                this.UpdatePlaybackControls();

                // Invalidate queues a repaint. The resulting OnPaint then asks for a buffer update
                // under the new settings.
                this.Invalidate();
            }
        }

        public Size GraphSize { get; set; }

        /// <summary>
        /// Most button actions check this for null, but UpdateTimeDisplay, UpdateTrackBarValues and
        /// the idle branch of UpdatePlaybackControls read it directly. It must be assigned before
        /// those paths are reached.
        /// </summary>
        public IScopePresentationPlaybackCommands PlaybackCommands { get; set; }

        /// <summary>
        /// Set-only. Every assignment re-derives the controls, even if the value did not change.
        /// Until ScopeSettings is assigned the value is only stored.
        /// </summary>
        public Boolean DigitalISVisible 
        {
            set 
            {
                this.digitalISVisible = value;
                this.UpdatePlaybackControls();
            }
        }
        

        /// <summary>
        /// Shows the zoom factor as a percentage of the buffer with two decimals, for example
        /// "12.50%". Without PlaybackCommands it returns the placeholder "????%". Requires
        /// scopeSettings to be set.
        /// </summary>
        protected String FormatZoomValue()
        {
            String returnValue;
            if (this.PlaybackCommands != null)
            {
                int decimalPlaces = 2;
                // The result is the standard numeric format "f2", a fixed-point value with two
                // decimals. It uses the current culture, so the decimal separator follows the
                // user's locale.
                string decimalPlacesString = "f" + decimalPlaces;

                // Percent receives the frame size and buffer size objects themselves rather than
                // their raw values.
                returnValue = this.scopeSettings.ZoomFactor.Percent(this.PlaybackCommands.FrameSize, this.PlaybackCommands.BufferSize).ToString(decimalPlacesString) + "%";
            }
            else
            {
                returnValue = "????%";
            }
            return returnValue;
        }


        /// <summary>
        /// The click handler has already checked that play is enabled. This method only guards
        /// against PlaybackCommands being unset.
        /// </summary>
        protected void Play()
        {
            if (this.PlaybackCommands != null)
            {
                this.PlaybackCommands.StartPlaying();
            }
        }


        /// <summary>
        /// Closes any modeless zoom form before recording starts, so that it is not left showing a
        /// buffer that is being overwritten.
        /// </summary>
        protected void Record()
        {
            if (this.PlaybackCommands != null)
            {
                if (this.ScopePresentationCommands != null)
                {
                   this.ScopePresentationCommands.RemoveModelessZoomForm();
                }
                this.PlaybackCommands.StartRecording();
            }
        }

        /// <summary>
        /// Called by the playback side with the fill count, the capacity and the current position.
        /// It updates progress, the slider range and thumb, and the time readout, then repaints.
        /// </summary>
        public void SetBufferSettings(uint bufferSize, uint bufferMaxSize ,uint bufferPosition)
        {
            // While the buffer is still filling, progress is shown as the fill count. Once the
            // buffer is full, progress follows the write position.
            this.progressValue = (bufferSize < bufferMaxSize) ? bufferSize : bufferPosition;
            // Sweeps of 5 ms or less that have wrapped the buffer update faster than the slider
            // can usefully follow. In that case UpdateTrackBarValues toggles the thumb between
            // Maximum and Maximum - 1 instead.
            if(this.scopeSettings.Sweep.Seconds <= 0.005 && bufferSize > bufferMaxSize)
            {
                // For example, a 0.005 s sweep with bufferSize 10001 and bufferMaxSize 10000 sets
                // the flag. A bufferSize equal to the maximum does not, because the test is
                // strictly greater.
                isUpdateTooQuick = true;
            }
            else
            {
                isUpdateTooQuick = false;
            }
            // The minimum is fixed at 0. The drag mapping in the mouse-down handler and the clamps
            // in the scroll handler rely on that.
            this.trackBar.Minimum = 0;
            // The maximum is set from bufferMaxSize only once per UpdatePlaybackControls cycle,
            // because that method resets the flag. SetupTrackBars can still override it from a
            // status change.
            if (!this.setupTrackbarMax)
            {
                this.SetupTrackBarMax(bufferMaxSize);
                this.setupTrackbarMax = true;
            }
            // The thumb is positioned after the range has been set, so the in-range checks in
            // UpdateTrackBarValues test against the new maximum.
            this.UpdateTrackBarValues();
            this.UpdateTimeDisplay(bufferMaxSize, bufferSize, bufferPosition);

            // The repaint this queues calls RequestBufferUpdate again, which keeps the stream of
            // buffer settings flowing.
            this.Invalidate();
        }

        /// <summary>
        /// Receives the four status flags, updates paging when recording starts, re-derives the
        /// controls, and then rebuilds the slider range before a synchronous repaint.
        /// </summary>
        public void SetPlaybackStatus(bool canRecord, bool currentlyRecording, bool canPlay, bool currentlyPlaying)
        {
            this.canRecord = canRecord;
            this.currentlyRecording = currentlyRecording;
            this.canPlay = canPlay;
            this.currentlyPlaying = currentlyPlaying;

            // Paging is re-derived when recording starts because the zoom frame size may have
            // changed since ScopeSettings was last assigned.
            if (this.currentlyRecording && PlaybackCommands != null && this.scopeSettings != null)
            {
               // This mirrors the paging rule in the ScopeSettings setter: 1 for an ignition
               // sweep, and one zoom frame otherwise.
               if (this.scopeSettings.Sweep.IsIgnitionSweep())
               {
                  this.trackBar.LargeChange = 1;    
               }
               else
               {
                 this.trackBar.LargeChange = (int)PlaybackCommands.ZoomFrameSize.Value;
               }

            }
            // UpdatePlaybackControls clears setupTrackbarMax. The range that SetupTrackBars sets
            // below therefore lasts only until the next SetBufferSettings call, which sets the
            // maximum from the buffer capacity again.
            this.UpdatePlaybackControls();
            // Progress is reset before SetupTrackBars so that the new range starts from zero
            // instead of a stale fill value.
            this.progressValue = 0;
            this.SetupTrackBars();

            // Refresh repaints at once, not on a later message, so the new button images appear
            // before this method returns.
            this.Refresh();
        }

        /// <summary>
        /// Chooses the slider range from the capture state and the current buffer size, then
        /// re-places the thumb. Nothing changes while PlaybackCommands is unset.
        /// </summary>
        private void SetupTrackBars()
        {
            if (this.PlaybackCommands != null)
            {
                // While recording, the slider uses a fixed 0..100 range. Otherwise it spans buffer
                // indexes 0..BufferSize-1, or 0..0 when the buffer is empty.
                if (this.currentlyRecording)
                {
                    this.trackBar.Minimum = 0;
                    this.trackBar.Maximum = 100;
                }
                else
                {
                    this.trackBar.Minimum = 0;
                    // For example, BufferSize 5000 gives a range of 0..4999 with one value per
                    // buffer index. An empty buffer gives 0..0 instead of -1, which TrackBar would
                    // reject as a maximum below the minimum.
                    this.trackBar.Maximum = PlaybackCommands.BufferSize.Value > 0 ? (int)PlaybackCommands.BufferSize.Value - 1 : 0;
                }
                // The thumb is moved only if the recording progress or the buffer position falls
                // inside the new range. Otherwise it stays where it was.
                this.UpdateTrackBarValues();
            }
        }

        /// <summary>
        /// For example, a capacity of 8192 gives a maximum of 8191, and a capacity of 0 gives 0
        /// instead of -1.
        /// </summary>
        private void SetupTrackBarMax(uint bufferMaxSize)
        {
            this.trackBar.Maximum = bufferMaxSize > 0 ? (int)bufferMaxSize - 1 : 0;
            
        }

        /// <summary>
        /// Reached only when the snapshot Tag is enabled, which UpdatePlaybackControls allows only
        /// while recording.
        /// </summary>
        protected void Snapshot()
        {
            if (this.PlaybackCommands != null)
            {
                this.PlaybackCommands.StartManualSnapshot();
            }
        }

        
         /// <summary>
         /// Moves the view one step toward the start of the buffer and requests the waveform there.
         /// From the very start it wraps to the last frame.
         /// </summary>
         protected void Back()
        {
            if(this.PlaybackCommands != null)
            { 
                // Step size for Back. It starts as the zoom-to-frame ratio, and a non-zero zoom
                // factor replaces it with one full frame.
                uint decreasingfactor = PlaybackCommands.ZoomFrameSize.Value / PlaybackCommands.FrameSize.Value;

                // Worked case: ZoomFrameSize 1000 and FrameSize 250 give a ratio step of 4. With a
                // non-zero zoom factor the step becomes 250 instead. A FrameSize of 0 makes the
                // division above throw.
                if (this.scopeSettings.ZoomFactor.Value != 0)
                {
                    decreasingfactor = PlaybackCommands.FrameSize.Value;
                }

                uint newBufferPosition = 0;
                BufferPosition newPosition;
                
                // If the position is at least one step from the start, it moves back one step, or
                // jumps to the slider value after a track click. From exactly 0 it wraps to the
                // last frame, BufferSize - FrameSize. From a position between 0 and one step it
                // clamps to 0.
                if (PlaybackCommands.CurrentBufferPosition.Value >= decreasingfactor)
                {
                    // The track-click jump is taken only when the current position is at least one
                    // step from the start. Near the start, a click still wraps or clamps like a
                    // button press.
                    if (this.trackBarClick)
                    {
                        // Only the jump branch writes CurrentBufferPosition. In the stepping
                        // branches the new position goes out only through RequestWaveform.
                        newBufferPosition = PlaybackCommands.CurrentBufferPosition.Value = (UInt32)trackBar.Value;
                    }
                    else
                    {
                        // For example, position 2000 with a step of 4 gives 1996, and with a step
                        // of 250 it gives 1750.
                        newBufferPosition = PlaybackCommands.CurrentBufferPosition.Value - decreasingfactor;
                    }
                }
                else if (PlaybackCommands.CurrentBufferPosition.Value == 0)
                {
                    // Unsigned subtraction. If BufferSize is smaller than FrameSize this wraps to
                    // a very large position.
                    newBufferPosition = PlaybackCommands.BufferSize.Value - PlaybackCommands.FrameSize.Value;
                }
                else
                {
                    // Example of the clamp: position 2 with a step of 4 lands on 0 rather than
                    // wrapping.
                    newBufferPosition = 0;
                }

                // The computed position is sent as a request. The buffer position shown on the
                // strip changes only when the playback side reports back.
                newPosition = new BufferPosition(newBufferPosition);
                PlaybackCommands.RequestWaveform(newPosition);
                
            }
        }

        /// <summary>
        /// Moves back by a frame, or by a zoom frame when zoomed, wrapping through the end of the
        /// buffer. In the ignition case it hands over to Back. scopeSettings is read before the
        /// PlaybackCommands check, so it must already be set.
        /// </summary>
        protected void FastBack()
        {
           // In ignition scope with an ignition sweep there is no fast step, so FastBack falls
           // back to a single Back step.
           if(this.scopeSettings.ScopeType ==  ScopeType.ScopeType_IgnitionScope && this.scopeSettings.Sweep.IsIgnitionSweep())
           {
               this.Back();
               return;
           }
             // This null test comes after the settings test above. Only the PlaybackCommands
             // lookups are guarded by it.
             if(this.PlaybackCommands != null)
             {

                uint newBufferPosition = 0;
                BufferPosition newPosition;
                // The frame-sized step applies only when the position is at least one frame. For
                // example, position 2000 with FrameSize 250 moves to 1750 when not zoomed.
                if (PlaybackCommands.CurrentBufferPosition.Value >= PlaybackCommands.FrameSize.Value)
                {
                    if (this.trackBarClick)
                    {
                        newBufferPosition = PlaybackCommands.CurrentBufferPosition.Value = (UInt32)trackBar.Value;
                    }
                    else
                    {
                        // The one-frame step is worked out first and then replaced when a zoom
                        // factor is set. So the zoomed step is always one zoom frame, wrapped if
                        // needed.
                        newBufferPosition = PlaybackCommands.CurrentBufferPosition.Value - PlaybackCommands.FrameSize.Value;
                        // When zoomed, the step is a whole zoom frame instead of one frame. A
                        // position before the first zoom frame wraps around the end of the buffer,
                        // for example with BufferSize 10000, position 300 and zoom frame 1000 the
                        // result is 10000 + 300 - 1000 = 9300.
                        if (this.scopeSettings.ZoomFactor.Value != 0)
                        {
                            if (PlaybackCommands.CurrentBufferPosition.Value >= PlaybackCommands.ZoomFrameSize.Value)
                            {
                                newBufferPosition = PlaybackCommands.CurrentBufferPosition.Value - PlaybackCommands.ZoomFrameSize.Value;
                            }
                            else
                            {
                                newBufferPosition = PlaybackCommands.BufferSize.Value + PlaybackCommands.CurrentBufferPosition.Value - PlaybackCommands.ZoomFrameSize.Value;
                            }
                        }
                    }
                }
                else if (PlaybackCommands.CurrentBufferPosition.Value == 0)
                {
                    // From the very start the move wraps to one zoom frame before the end, zoomed
                    // or not. For example, BufferSize 10000 and ZoomFrameSize 1000 give 9000.
                    newBufferPosition = PlaybackCommands.BufferSize.Value - PlaybackCommands.ZoomFrameSize.Value;
                }
                else
                {
                    // A position between 1 and one frame below FrameSize clamps to the start
                    // instead of wrapping.
                    newBufferPosition = 0;
                }

                newPosition = new BufferPosition(newBufferPosition);
                this.PlaybackCommands.RequestWaveform(newPosition);
             }
        }

        /// <summary>
        /// Moves one step toward the end of the buffer and wraps to the start when it passes the
        /// end. The step size follows the same rule as Back.
        /// </summary>
        protected void Forward()
        {
                  
          if(this.PlaybackCommands != null)
          {

                // With ZoomFrameSize 1000 and FrameSize 250, the step is 4 when not zoomed and 250
                // when zoomed. A FrameSize of 0 makes this division throw.
                uint decreasingfactor = PlaybackCommands.ZoomFrameSize.Value / PlaybackCommands.FrameSize.Value;
                
                // When zoomed, Forward steps by one frame; otherwise it steps by the zoom-to-frame
                // ratio, which is the same step rule as Back.
                if (this.scopeSettings.ZoomFactor.Value != 0)
                {
                    decreasingfactor = PlaybackCommands.FrameSize.Value;
                }

                uint newBufferPosition = 0;
                BufferPosition newPosition;
 
                // Unlike Back, the track-click jump here does not depend on the current position.
                if (this.trackBarClick)
                {
                    newBufferPosition = PlaybackCommands.CurrentBufferPosition.Value = (UInt32)trackBar.Value;
                }
                else
                {
                    // For example, position 9998 plus a step of 4 gives 10002. With BufferSize
                    // 10000 that is at or past the end, so the check below sends it back to 0.
                    newBufferPosition = PlaybackCommands.CurrentBufferPosition.Value + decreasingfactor;
                }

                // Moving past the end of the buffer wraps to position 0. Any result greater than
                // or equal to BufferSize is treated the same way.
                if (newBufferPosition >= PlaybackCommands.BufferSize.Value)
                {
                    // Any overshoot returns to 0 rather than keeping the remainder, so the start
                    // of the buffer is always the first position after the end.
                    newBufferPosition = 0;
                }
                newPosition = new BufferPosition(newBufferPosition);
                PlaybackCommands.RequestWaveform(newPosition);
            }
        }

        protected void FastForward()
        {
            // scopeSettings is read here before any null test, so it must be set before
            // FastForward runs. This includes the call from the slider mouse-down handler.
            if(this.scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope && this.scopeSettings.Sweep.IsIgnitionSweep())
            {
                this.Forward();
                return;
            }
            if (this.PlaybackCommands != null)
            {
                uint newBufferPosition = 0;
                BufferPosition newPosition;
                // A track click jumps straight to the slider value. The end-of-buffer check below
                // still applies to that value.
                if (this.trackBarClick)
                {
                    newBufferPosition = PlaybackCommands.CurrentBufferPosition.Value = (UInt32)trackBar.Value;
                }
                else
                {
                    // The fast step is always one zoom frame, whether zoomed or not. For example,
                    // 2000 + 1000 gives 3000, while 9500 + 1000 with BufferSize 10000 wraps to 0.
                    newBufferPosition = PlaybackCommands.CurrentBufferPosition.Value + PlaybackCommands.ZoomFrameSize.Value;
                }
                if (newBufferPosition >= PlaybackCommands.BufferSize.Value)
                {
                    newBufferPosition = 0;

                }
                newPosition = new BufferPosition(newBufferPosition);
                PlaybackCommands.RequestWaveform(newPosition);
            }
        }

        /// <summary>
        /// The stop button is enabled only while recording or playing. This method also relies on
        /// the stored flags, not on the playback side, to choose which call to make.
        /// </summary>
        protected void Stop()
        {
            if (this.PlaybackCommands != null)
            {
                // Recording takes precedence. Stop ends recording if it is active, otherwise
                // playback, and does nothing when neither is running.
                if (this.currentlyRecording)
                {
                    this.PlaybackCommands.StopRecording();
                }
                else if (currentlyPlaying)
                {
                    this.PlaybackCommands.StopPlaying();
                }
            }
        }

        /// <summary>
        /// Cycles the detail view through three states: hidden, shown at normal size, and shown
        /// enlarged, then back to hidden. The touch button image chosen in GetImage follows the
        /// same three states.
        /// </summary>
        protected void Touch()
        {
            // Touch does nothing unless both command objects are set. GetImage falls back to the
            // "unknown" touch image under the same condition.
            if ((this.PlaybackCommands != null) && (this.ScopePresentationCommands != null))
            {
                if (!this.ScopePresentationCommands.DetailVisible)
                {
                    // The enlarged flag is cleared before the view is shown, so showing the detail
                    // view always starts at normal size.
                    this.PlaybackCommands.EnlargeDetailControl(false);
                    this.ScopePresentationCommands.DetailVisible = true;
                }
                else if (this.ScopePresentationCommands.DetailVisible)
                {
                    if (!this.PlaybackCommands.IsDetailControlEnlarged())
                    {
                        // The second press enlarges the view that is already showing and leaves it
                        // visible.
                        this.PlaybackCommands.EnlargeDetailControl(true);
                    }
                    else
                    {
                        // The third press hides the view and clears the enlarged flag, so the next
                        // press starts the cycle again at normal size.
                        this.ScopePresentationCommands.DetailVisible = false;
                        this.PlaybackCommands.EnlargeDetailControl(false);
                    }
                }
            }
        }

        /// <summary>
        /// Re-derives every button's Tag, image and the slider state from the recording and playing
        /// flags and the scope settings. The later blocks deliberately override earlier ones: the
        /// zoom pass comes after, and the DigitalMeter and ignition overrides come last. Does
        /// nothing until scopeSettings is set.
        /// </summary>
        protected void UpdatePlaybackControls()
        {

            // Suspended for the whole rewrite and resumed at the end, even when scopeSettings is
            // null and nothing changes.
            this.SuspendLayout();

            if (this.scopeSettings != null)
            {
                // While recording or playing, stop is the only transport control left enabled.
                // Record, play and all navigation are disabled.
                if (this.currentlyRecording || this.currentlyPlaying)
                {
                    this.stopButton.Tag = ButtonEnabledText;
                    this.stopButton.Image = this.GetImage(stopButton, PlaybackButtonState.Up);
                    this.recordButton.Tag = ButtonDisabledText;
                    this.recordButton.Image = this.GetImage(recordButton, PlaybackButtonState.Disabled);
                    this.playButton.Tag = ButtonDisabledText;
                    this.playButton.Image = this.GetImage(playButton, PlaybackButtonState.Disabled);
                    this.HandleNavigationControls(false);
                    // Recording decides the snapshot button and the slider mode. Playing turns off
                    // both.
                    if (this.currentlyRecording)
                    {
                        if (this.scopeSettings.Sweep.IsIgnitionSweep())
                        {
                            // In an ignition sweep, a visible digital IS view disables snapshot
                            // and the slider. When the view is hidden, the slider switches to
                            // Manual.
                            this.snapShotButton.Tag = this.digitalISVisible ? ButtonDisabledText : ButtonEnabledText;
                            this.snapShotButton.Image = this.GetImage(snapShotButton, digitalISVisible ? PlaybackButtonState.Disabled : PlaybackButtonState.Up);
                            this.trackBar.TrackBarState = this.digitalISVisible ? TrackBarState.Disabled : TrackBarState.Manual;
                        }
                        else
                        {
                            // Other sweeps allow a snapshot at any point during recording, and the
                            // slider shows the Blinking state.
                            this.snapShotButton.Tag = ButtonEnabledText;
                            this.snapShotButton.Image = this.GetImage(snapShotButton, PlaybackButtonState.Up);
                            this.trackBar.TrackBarState = TrackBarState.Blinking;
                        }
                    }
                    else
                    {
                        // During playback no snapshot is possible and the slider cannot be
                        // dragged.
                        this.snapShotButton.Tag = ButtonDisabledText;
                        this.snapShotButton.Image = this.GetImage(snapShotButton, PlaybackButtonState.Disabled);
                        this.trackBar.TrackBarState = TrackBarState.Disabled;
                    }
                }
                else
                {
                    // The idle branch. Snapshot and stop are always off here, and record follows
                    // canRecord.
                    this.snapShotButton.Tag = ButtonDisabledText;
                    this.snapShotButton.Image = this.GetImage(snapShotButton, PlaybackButtonState.Disabled);
                    this.stopButton.Tag = ButtonDisabledText;
                    this.stopButton.Image = this.GetImage(stopButton, PlaybackButtonState.Disabled);
                    // The Tag and the image are chosen from the same flag, so the look and the
                    // behaviour stay in step.
                    this.recordButton.Tag = this.canRecord ? ButtonEnabledText : ButtonDisabledText;
                    this.recordButton.Image = this.GetImage(recordButton, this.canRecord ? PlaybackButtonState.Up : PlaybackButtonState.Disabled);

                    // In an ignition sweep, navigation and play are available only when the
                    // digital IS view is hidden and playback is possible.
                    if(this.scopeSettings.Sweep.IsIgnitionSweep())
                    {
                        // Play is enabled in an ignition sweep only when it can play and the
                        // digital IS view is hidden. The empty-buffer check further down can still
                        // turn it off.
                        if (!this.digitalISVisible && canPlay)
                        {
                            this.HandleNavigationControls(true);
                            this.playButton.Tag =  ButtonEnabledText;
                            this.playButton.Image = this.GetImage(playButton, PlaybackButtonState.Up);
                        }
                        else
                        {
                            this.HandleNavigationControls(false);
                            this.playButton.Tag = ButtonDisabledText;
                            this.playButton.Image = this.GetImage(playButton, PlaybackButtonState.Disabled);
                        }
                    }
                    else if (this.PlaybackCommands.BufferSize.Value <= this.PlaybackCommands.FrameSize.Value)
                    {
                        // A buffer no larger than one frame leaves nothing to navigate. The play
                        // button is not touched in this branch and keeps whatever Tag it already
                        // had.
                        this.HandleNavigationControls(false);
                    }
                    else
                    {
                        // Navigation and play are both driven by canPlay here.
                        this.HandleNavigationControls(this.canPlay);
                        this.playButton.Tag =  this.canPlay ? ButtonEnabledText : ButtonDisabledText;
                        this.playButton.Image = this.GetImage(playButton, this.canPlay ? PlaybackButtonState.Up : PlaybackButtonState.Disabled);
                    }

                    // Play is disabled again when there is nothing to play: an empty ignition
                    // buffer, or a zoom frame that already covers the whole buffer.
                    if(this.scopeSettings.Sweep.IsIgnitionSweep())
                    {
                        if(this.PlaybackCommands.BufferSize.Value < 1)
                        {
                            this.playButton.Tag = ButtonDisabledText;
                            this.playButton.Image = this.GetImage(playButton, PlaybackButtonState.Disabled);
                        }
                    }
                    else if (this.PlaybackCommands.ZoomFrameSize.Value >= this.PlaybackCommands.BufferSize.Value)
                    {
                        // For example, ZoomFrameSize 1000 with BufferSize 800 disables play even
                        // when canPlay is true.
                        this.playButton.Tag = ButtonDisabledText;
                        this.playButton.Image = this.GetImage(playButton, PlaybackButtonState.Disabled);
                    }
                }
                
                // Zoom is worked out after the capture-state rules above, so that the DigitalMeter
                // override that follows can still disable it.
                this.UpdatePlaybackZoomControls();

                // The DigitalMeter scope type disables snapshot, play, zoom and all navigation,
                // whatever the capture state.
                if (this.scopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter)
                {
                    this.snapShotButton.Tag = ButtonDisabledText;
                    this.snapShotButton.Image = this.GetImage(snapShotButton, PlaybackButtonState.Disabled);
                    this.playButton.Tag = ButtonDisabledText;
                    this.playButton.Image = this.GetImage(playButton, PlaybackButtonState.Disabled);
                    this.zoomButton.Tag = ButtonDisabledText;
                    this.zoomButton.Image = this.GetImage(zoomButton, PlaybackButtonState.Disabled);
                    this.zoomLabel.Enabled = false;
                    this.HandleNavigationControls(false);
                }                
                else if (this.scopeSettings.Sweep.IsIgnitionSweep())
                {
                    // Ignition sweeps never offer single-step back or forward, even after
                    // HandleNavigationControls(true) has enabled them above.
                    this.touchButton.Tag = this.digitalISVisible ? ButtonDisabledText : ButtonEnabledText;
                    this.touchButton.Image = this.GetImage(touchButton, this.digitalISVisible ? PlaybackButtonState.Disabled : PlaybackButtonState.Up);
                    this.backButton.Tag = ButtonDisabledText;
                    this.backButton.Image = this.GetImage(backButton, PlaybackButtonState.Disabled);
                    this.forwardButton.Tag = ButtonDisabledText;
                    this.forwardButton.Image = this.GetImage(forwardButton, PlaybackButtonState.Disabled);

                }
                else
                {
                    // Outside DigitalMeter and ignition sweeps, the touch button is always
                    // enabled.
                    this.touchButton.Tag = ButtonEnabledText;
                    this.touchButton.Image = this.GetImage(touchButton, PlaybackButtonState.Up);
                }

                // Lets the next SetBufferSettings call set the slider maximum again from the
                // buffer's maximum size.
                setupTrackbarMax = false;
            }
            // This matches the SuspendLayout at the top on every path through the method.
            this.ResumeLayout();
        }

        /// <summary>
        /// Sets the four navigation buttons and the slider together from one flag. Callers that
        /// need a single button changed afterwards set its Tag and image again after this call.
        /// </summary>
        protected void HandleNavigationControls(bool enable)
        {
            this.fastBackButton.Tag = enable ? ButtonEnabledText : ButtonDisabledText;
            this.fastBackButton.Image = this.GetImage(fastBackButton, enable ? PlaybackButtonState.Up : PlaybackButtonState.Disabled);
            this.fastForwardButton.Tag = enable ? ButtonEnabledText : ButtonDisabledText;
            this.fastForwardButton.Image = this.GetImage(fastForwardButton, enable ? PlaybackButtonState.Up : PlaybackButtonState.Disabled);
            this.backButton.Tag = enable ? ButtonEnabledText : ButtonDisabledText;
            this.backButton.Image = this.GetImage(backButton, enable ? PlaybackButtonState.Up : PlaybackButtonState.Disabled);
            this.forwardButton.Tag = enable ? ButtonEnabledText : ButtonDisabledText;
            this.forwardButton.Image = this.GetImage(forwardButton, enable ? PlaybackButtonState.Up : PlaybackButtonState.Disabled);
            // Normal lets the user drag. Disabled blocks the slider. Any other slider mode is set
            // directly by UpdatePlaybackControls.
            this.trackBar.TrackBarState = enable ? TrackBarState.Normal : TrackBarState.Disabled;
        }

        /// <summary>
        /// Refreshes the zoom label text, then enables the zoom button and label together only when
        /// play is possible, nothing is running, PlaybackCommands is set, and the zoom factor
        /// reports zoom as available for this frame and buffer size.
        /// </summary>
        protected void UpdatePlaybackZoomControls()
        {
            // The label text is updated even when zoom ends up disabled, so the current factor
            // stays visible.
            this.SetZoomButtonText(this.scopeSettings.ZoomFactor);

            // Without canPlay, zoom is off whatever the other conditions.
            if (this.canPlay)
            {
                if (this.currentlyRecording || this.currentlyPlaying)
                {
                    this.zoomButton.Tag = ButtonDisabledText;
                    this.zoomButton.Image = this.GetImage(zoomButton, PlaybackButtonState.Disabled);
                    this.zoomLabel.Enabled = false;
                }
                else if (this.PlaybackCommands != null)
                {
                    // Availability is decided by ZoomFactor from the frame and buffer sizes. This
                    // method only reflects the answer in the button and label.
                    if (this.scopeSettings.ZoomFactor.IsZoomAvailable(this.PlaybackCommands.FrameSize, this.PlaybackCommands.BufferSize))
                    {
                        this.zoomButton.Tag = ButtonEnabledText;
                        this.zoomButton.Image = this.GetImage(zoomButton, PlaybackButtonState.Up);
                        this.zoomLabel.Enabled = true;
                    }
                    else
                    {
                        this.zoomButton.Tag = ButtonDisabledText;
                        this.zoomButton.Image = this.GetImage(zoomButton, PlaybackButtonState.Disabled);
                        this.zoomLabel.Enabled = false;
                    }
                }
                else
                {
                    this.zoomButton.Tag = ButtonDisabledText;
                    this.zoomButton.Image = this.GetImage(zoomButton, PlaybackButtonState.Disabled);
                    this.zoomLabel.Enabled = false;
                }
            }
            else
            {
                this.zoomButton.Tag = ButtonDisabledText;
                this.zoomButton.Image = this.GetImage(zoomButton, PlaybackButtonState.Disabled);
                this.zoomLabel.Enabled = false;
            }
        }

        /// <summary>
        /// Writes the elapsed time at the chosen buffer position into the readout, or the raw
        /// position in the ignition case. The slider is resized if the readout's width changed.
        /// </summary>
        public void UpdateTimeDisplay(uint maxBufferSize, uint bufferSize, uint bufferPosition)
        {
            // The width is captured before the text changes so the comparison at the end can
            // detect a change.
            int oldWidth = this.timeLabel.Width;
            // The ignition readout shows the raw buffer position, and shows nothing while
            // recording.
            if (this.scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope && this.scopeSettings.Sweep.IsIgnitionSweep())
            {
               // For example, position 1234 is shown as the digits 1234 with no time formatting.
               this.timeLabel.Text = this.currentlyRecording ? String.Empty : bufferPosition.ToString();
            }
            else
            {
                // PlaybackCommands is read without a null test here, so it must be assigned before
                // any non-ignition call.
                uint frameSize = PlaybackCommands.FrameSize.Value;

                // A frame size of 0 would make the millisecond division below meaningless, so the
                // default text is shown instead.
                if (frameSize != 0)
                {

                    uint focusBufferPosition = bufferPosition;
                    // While recording with a full buffer the readout shows the full buffer
                    // duration. When zoomed and not recording it shows the zoom focus position
                    // instead.
                    if (this.currentlyRecording && (bufferSize == maxBufferSize))
                    {
                        focusBufferPosition = maxBufferSize;
                    }
                    if (!this.currentlyRecording && this.scopeSettings.ZoomFactor.Value != 0)
                    {
                        // When zoomed and idle, the readout follows the zoom focus, not the
                        // bufferPosition argument.
                        focusBufferPosition = PlaybackCommands.ZoomFocusPosition.Value;
                    }
                    // Elapsed milliseconds = position * sweep ms / frameSize. For example,
                    // position 500 with a 2 s sweep and a frame size of 250 gives 500 * 2000 / 250
                    // = 4000 ms, shown as 00:04:000. The cast to int overflows beyond about 24.8
                    // days.
                    TimeSpan displayTime = new TimeSpan(0, 0, 0, 0, (int)((focusBufferPosition) * (this.scopeSettings.Sweep.Seconds * 1000) / frameSize));

                    // Days and hours are folded into minutes, so the minutes field can run past 59
                    // and grow beyond two digits.
                    int displayMinutes = displayTime.Days * 24 * 60 + displayTime.Hours * 60 + displayTime.Minutes;

                    // Seconds and Milliseconds are the parts left after the whole minutes, so they
                    // stay in the ranges 0..59 and 0..999.
                    int displaySeconds = displayTime.Seconds;
                    int displayMilliseconds = displayTime.Milliseconds;

                    // For example, 3,725,000 ms gives 62 minutes, 5 seconds and 0 ms, shown as
                    // 62:05:000. The "00" format pads to at least two digits but does not cut off
                    // longer values.
                    this.timeLabel.Text = displayMinutes.ToString("00") + ":" + displaySeconds.ToString("00") + ":" + displayMilliseconds.ToString("000");
                }
                else
                {
                    // Used when FrameSize is 0, so no division by zero occurs.
                    this.timeLabel.Text = DefaultTimeLabelText;//this will draw default static time
                }
            }

            // The trackbar takes whatever width is left over, so a change in the readout's width
            // must resize it.
            if (this.timeLabel.Width != oldWidth)
            {
                // timeLabel Width has changed.  update trackbar length
                this.UpdateTrackbarWidth();
            }

            // The readout is repainted on every call, whether or not the text changed.
            this.Invalidate();
        }

        /// <summary>
        /// Places the thumb: at the recording progress while recording, otherwise at the current
        /// buffer position. The guard flag around it keeps the scroll handler from treating these
        /// changes as user requests.
        /// </summary>
        private void UpdateTrackBarValues()
        {
            // Guards the Scroll handler so that setting the value from code does not request a
            // waveform.
            this.settingTrackBarValue = true;
            if (this.currentlyRecording)
            {
                // Progress outside the current slider range is ignored instead of being clamped,
                // because setting a TrackBar value out of range throws.
                if ((int)this.progressValue >= this.trackBar.Minimum && (int)this.progressValue <= this.trackBar.Maximum)
                {
                    // This branch only runs when the progress value is already inside the range.
                    if (isUpdateTooQuick)
                    {
                        // Alternating between Maximum - 1 and Maximum keeps the thumb visibly
                        // moving while the buffer wraps faster than it can be shown.
                        this.isBlinking = !this.isBlinking;
                        if (this.isBlinking)
                        {
                            this.trackBar.Value = this.trackBar.Maximum - 1;
                        }
                        else
                        {
                            this.trackBar.Value = this.trackBar.Maximum;
                        }
                    }
                    else if (this.scopeSettings.Sweep.Seconds <= 0.005)
                    {
                        // Short sweeps that have not wrapped keep the thumb pinned at the right
                        // end.
                        this.trackBar.Value = this.trackBar.Maximum;
                    }
                    else
                    {
                        // For example, with a range of 0..100 and progressValue 40, the thumb sits
                        // at 40. A progress of 5000 in that range is ignored, and the thumb stays
                        // where it was.
                        this.trackBar.Value = (int)this.progressValue;
                    }
                }
            }
            else if ((int)this.PlaybackCommands.CurrentBufferPosition.Value >= this.trackBar.Minimum &&
                (int)this.PlaybackCommands.CurrentBufferPosition.Value <= this.trackBar.Maximum)
            {
                // Out of recording, the thumb tracks the buffer position. A position outside the
                // current range leaves the thumb where it is.
                this.trackBar.Value = (int)this.PlaybackCommands.CurrentBufferPosition.Value;
            }
            // Cleared after every path, so later scroll events from the user request waveforms
            // again.
            this.settingTrackBarValue = false;


            // The repaint that follows asks the playback side for another buffer update.
            this.Invalidate();
        }

        /// <summary>
        /// Opens the modeless zoom form with this strip as the argument. Record closes that form
        /// before capture starts.
        /// </summary>
        protected void Zoom()
        {
            if (this.ScopePresentationCommands != null)
            {
                this.ScopePresentationCommands.ShowModelessZoomForm (this);
            }
        }

        /// <summary>
        /// The text comes from the static ZoomFactor.ZoomLabelText, which is given only the raw
        /// zoom value.
        /// </summary>
        private void SetZoomButtonText (ZoomFactor zoomFactor)
        {
            this.zoomLabel.Text = ZoomFactor.ZoomLabelText (zoomFactor.Value);
        }

        /// <summary>
        /// Gives the slider all the strip width that the fixed items and their paddings do not use.
        /// It runs on resize and whenever the readout's width changes.
        /// </summary>
        private void UpdateTrackbarWidth()
        {
            // Sums the widths of every other item and its margin padding. The remainder goes to
            // the slider, and 0 is used when the strip is too narrow.
            int neededWidth = LeftPadding + snapShotButton.Width + LeftPadding + RightPadding + stopButton.Width + RightPadding +
                                            RightPadding + playButton.Width + RightPadding + RightPadding + recordButton.Width +
                                            timeLabel.Width + LeftPadding + fastBackButton.Width + LeftPadding + RightPadding + backButton.Width + LeftPadding +
                                            forwardButton.Width + LeftPadding + RightPadding + fastForwardButton.Width + LeftPadding +
                                            RightPadding + touchButton.Width + zoomLabel.Width + LeftPadding + zoomButton.Width + RightPadding;

            // For example, a 1400-pixel strip with 1100 pixels needed gives the slider 300 pixels.
            if (this.Width > neededWidth)
            {
                trackBar.Width = this.Width - neededWidth;
            }
            else
            {
                // A strip no wider than the fixed items leaves the slider 0 pixels wide instead of
                // a negative width.
                trackBar.Width = 0;
            }
        }

        /// <summary>
        /// Reloads the touch image in its Up state. Because GetImage reads the detail view state,
        /// this also updates which of the three touch images is shown.
        /// </summary>
        public void SetTouchButtonToUp()
        {
            this.touchButton.Image = this.GetImage(touchButton, PlaybackButtonState.Up);
        }
        #endregion
        #region Private GetPresentationStyle
        /// <summary>
        /// Reads the style from the configuration service found through ServiceBroker. Style2010 is
        /// used when the service is missing or is not an IConfigurationService4, because the as
        /// cast then yields null.
        /// </summary>
        private PresentationStyle GetPresentationStyle()
        {
            PresentationStyle presentationStyle = PresentationStyle.Style2010;
            // The as cast returns null rather than throwing when the broker returns nothing or an
            // object of another type.
            IConfigurationService4 configurationService = ServiceBroker.GetService(typeof(IConfigurationService4)) as IConfigurationService4;
            if (configurationService != null)
            {
                presentationStyle = configurationService.PresentationStyle;
            }
            return presentationStyle;
        }
        #endregion

        #region Private GetImage

        /// <summary>
        /// Builds the resource name from the style, the button and the state, in the form
        /// media_controls_&lt;style&gt;_&lt;button&gt;_44x44_&lt;state&gt;. A missing resource
        /// yields null, and the button is then shown without an image.
        /// </summary>
        private Image GetImage(ToolStripLabel button, PlaybackButtonState buttonState)
        {
            // Style2017 maps to "2017". Every other style, including Style2010, falls back to the
            // "2010" image set.
            String styleValue;
            switch (this.presentationStyle)
            {
                case PresentationStyle.Style2017:
                    styleValue = "2017";
                    break;
                default:
                    styleValue = "2010";
                    break;
            }

            String buttonValue;
            // Maps a button's Name to a resource token. A name missing from this switch gives the
            // token "unknown".
            switch (button.Name)
            {
                case "snapShotButton":
                    buttonValue = "snapshot";
                    break;
                case "backButton":
                    buttonValue = "back";
                    break;
                case "fastBackButton":
                    buttonValue = "fastback";
                    break;
                case "stopButton":
                    buttonValue = "stop";
                    break;
                case "recordButton":
                    buttonValue = "record";
                    break;
                case "playButton":
                    buttonValue = "play";
                    break;
                case "fastForwardButton":
                    buttonValue = "fastforward";
                    break;
                case "forwardButton":
                    buttonValue = "forward_1";
                    break;
                case "touchButton":
                    // The touch image depends on the detail view state: c1 hidden, c2 shown, c3
                    // enlarged. It only reflects changes when it is reloaded, for example through
                    // the mouse-up handler or SetTouchButtonToUp.
                    if((this.ScopePresentationCommands == null) || (this.PlaybackCommands == null))
                    {
                        // This branch is always taken during construction, before the command
                        // objects are assigned.
                        buttonValue = "unknown";
                    }
                    else if (!this.ScopePresentationCommands.DetailVisible)
                    {
                        buttonValue = "c1";
                    }
                    else if (!this.PlaybackCommands.IsDetailControlEnlarged())
                    {
                        buttonValue = "c2";
                    }
                    else
                    {
                        buttonValue = "c3";
                    }
                   break;
               case "zoomButton":
                   buttonValue = "zoom";
                   break;
                default:
                    buttonValue = "unknown";
                    break;
            }

            String buttonTypeValue;
            switch (buttonState)
            {
                case PlaybackButtonState.Disabled:
                    // The "disabled" resource suffix reuses ButtonDisabledText, so changing that
                    // constant also changes every disabled image name.
                    buttonTypeValue = ButtonDisabledText;
                    break;
                case PlaybackButtonState.Focus:
                    buttonTypeValue = "focus";
                    break;
                case PlaybackButtonState.FocusDown:
                    buttonTypeValue = "focus_down";
                    break;
                case PlaybackButtonState.Up:
                default:
                    buttonTypeValue = "up";
                    break;
            }

            // For example, the play button in its Up state under Style2017 looks up
            // media_controls_2017_play_44x44_up.
            String imageResourceName = "media_controls_" + styleValue + "_" + buttonValue + "_44x44_" + buttonTypeValue;

            // GetObject returns null for a name it does not know, and the as cast gives null for a
            // resource that is not an Image, so the button has no image in both cases.
            Image image = Dortatro.Scope.Presentation.Properties.Resources.ResourceManager.GetObject(imageResourceName) as Image;

            return image;
        }

        #endregion


    }
#endregion
}
