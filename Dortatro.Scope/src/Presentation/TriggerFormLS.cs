/*
 * Shows and edits one trigger's source, mode, slope, vertical level and horizontal delay, and lets
 * the user drag the dialog by its client area. The caller sets SettingsCommands, PlaybackCommands,
 * ColorSettings and GraphSize, then assigns ScopeSettings. That setter sizes the two scroll bars,
 * shows, hides and enables the groups, does one-time setup on its first call, and highlights the
 * buttons that match the selected trigger. Clicks and scrolls never write to scopeSettings. They
 * build new trigger values and hand them to the settings commands object, and the controls only
 * change again when ScopeSettings is assigned anew. On closing, the form's centre is saved as a
 * percentage of the screen size, and each Layout pass restores it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Dortatro.Scope.Common.Core;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Presentation.Interfaces;
using Dortatro.Scope.Presentation.Properties;

namespace Dortatro.Scope.Presentation
{
    /// <summary>
    /// TriggerForm displays the trigger settings.
    /// </summary>
    public class TriggerFormLS : Form
    {
        #region Constants

        /// <summary>
        /// This is the minimum mouse movement in pixels, on either axis, before a drag moves the
        /// form.
        /// </summary>
        private const int AllowedPointOffset = 3;
        /// <summary>
        /// Gap in pixels between Back and Exit when both are shown. SetupForm gives half of it, in
        /// integer math, to each side of the centre line. With a form width of 384 and a button
        /// width of 75, Back.Left = 192 - 7 - 75 = 110 and Exit.Left = 192 + 7 = 199.
        /// </summary>
        private const int ButtonHorizontalSpacing = 15;
        /// <summary>
        /// Shown in the level display instead of a number when the selected trigger's source is a
        /// cylinder.
        /// </summary>
        private const string Dashes = "----";

        // Used to indicate which group(s) of controls are to be modified.
        private enum Group
        {
            /// <summary>
            /// Each member picks one GroupBox in ResetTriggerButtons and one branch in
            /// UpdateTriggerSettings. Any other value throws in both.
            /// </summary>
            Source,
            Mode,
            Slope
        }

        #endregion

        #region Fields

        /// <summary>
        /// Set only by Form_Closing before it reuses the back-button path. ButtonClickHandler then
        /// skips its own Close() call, which would otherwise start a second close while one is in
        /// progress.
        /// </summary>
        private Boolean formClosing = false;
        /// <summary>
        /// Becomes true at the end of Dispose and is exposed through the Disposed property.
        /// </summary>
        private Boolean disposed = false;
        /// <summary>
        /// True only while UpdateScrollBarValues writes CurrentValue on the bars.
        /// PercentageScrollBarHandler ignores any Scroll event raised in that window, so a value
        /// copied from the settings is not sent back to the commands object as a user change.
        /// </summary>
        private Boolean settingScrollBarValue = false;
        /// <summary>
        /// False until the first ScopeSettings assignment has run the one-time button reset,
        /// SetupForm and SetFormColors.
        /// </summary>
        private Boolean formLoaded = false;
        /// <summary>
        /// Taken from the constructor. SetupForm reads it to choose between a centred Back button
        /// alone, or Back and Exit side by side.
        /// </summary>
        private Boolean showExit = false;
        /// <summary>
        /// May stay null. Every call site checks it first, and when it is null user changes are
        /// simply not sent anywhere.
        /// </summary>
        private IScopeBusinessSettingsCommands settingsCommands = null;
        /// <summary>
        /// Used only to read frame and buffer sizes for the delay text. The delay label is not
        /// updated while this is null.
        /// </summary>
        private IScopePresentationPlaybackCommands playbackCommands = null;
        /// <summary>
        /// Null until ScopeSettings is assigned. The scroll handler and UpdateScrollBarValues read
        /// it without a null check, so it must be assigned before the user can touch the form.
        /// </summary>
        private ScopeSettings scopeSettings = null;
        /// <summary>
        /// Holds the Text of the highlighted source button. UpdateTriggerSettings matches it
        /// against each trigger's Source.ToString().
        /// </summary>
        private string selectedSource = String.Empty;
        /// <summary>
        /// Holds the Tag string of the highlighted mode button, for example "Auto" or "Normal" once
        /// SetupForm has set the tags.
        /// </summary>
        private string selectedMode = String.Empty;
        /// <summary>
        /// Holds the Tag string of the highlighted slope button. A click on the button already
        /// recorded here does nothing.
        /// </summary>
        private string selectedSlope = String.Empty;
        /// <summary>
        /// Width sets the delay bar's range. Height sets the level bar's step, and SetupScrollBars
        /// rounds the stored height down to a multiple of 10.
        /// </summary>
        private Size graphSize;
        /// <summary>
        /// True from MouseDown to MouseUp. Form_MouseMove moves the form only while it is set.
        /// </summary>
        private bool dragging = false;
        /// <summary>
        /// The client-area point where the mouse went down. It is kept fixed for the whole drag so
        /// the grabbed spot stays under the cursor.
        /// </summary>
        private Point pointClicked;

        /// <summary>
        /// Owns the tooltip and is disposed in Dispose. It is always created by
        /// InitializeComponent, so the handler-removal branch there runs whenever disposing is
        /// true.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Button backButton;
        private System.Windows.Forms.GroupBox sourceGroup;
        private System.Windows.Forms.GroupBox modeGroup;
        private SelectedButton manualButton;
        private SelectedButton autoButton;
        private System.Windows.Forms.GroupBox slopeGroup;
        private SelectedButton negativeButton;
        private SelectedButton positiveButton;
        private SelectedButton trace4Button;
        private SelectedButton trace3Button;
        private SelectedButton trace2Button;
        private SelectedButton trace1Button;
        private SelectedButton noneButton;
        private SelectedButton cylinderButton;
        private System.Windows.Forms.GroupBox delayGroup;
        private System.Windows.Forms.GroupBox levelGroup;
        private System.Windows.Forms.Label delayValueDisplay;
        private System.Windows.Forms.Label levelValueDisplay;
        private System.Windows.Forms.Button exitButton;
        /// <summary>
        /// Holds the tick marks and the 0 / top / bottom labels drawn beside the level scroll bar.
        /// </summary>
        private System.Windows.Forms.Panel scrollbarlevelPanel;
        /// <summary>
        /// Bottom tick label. SetupScrollBars rewrites it as minus ten steps of the trace scale.
        /// </summary>
        private System.Windows.Forms.Label levelN5;
        /// <summary>
        /// Top tick label, rewritten by SetupScrollBars as plus ten steps of the trace scale.
        /// </summary>
        private System.Windows.Forms.Label levelP5;
        private System.Windows.Forms.Label markP1;
        private System.Windows.Forms.Label mark0;
        private System.Windows.Forms.Label level0;
        private System.Windows.Forms.Label markP3;
        private System.Windows.Forms.Label markP2;
        private System.Windows.Forms.Label markN1;
        private System.Windows.Forms.Label markN2;
        private System.Windows.Forms.Label markN3;
        private System.Windows.Forms.Label markN4;
        private System.Windows.Forms.Label markN5;
        /// <summary>
        /// Horizontal bar for the delay. Its range is set to 0..graph width in SetupScrollBars.
        /// </summary>
        private PercentageScrollBar delayScrollBar;
        /// <summary>
        /// Vertical bar for the level. Its range is set to 0..twice the graph height in
        /// SetupScrollBars.
        /// </summary>
        private PercentageScrollBar levelScrollBar;
        private System.Windows.Forms.Label markP5;
        private System.Windows.Forms.Label markP4;
        #endregion

        #region Construction

        /// <summary>
        /// Builds the controls and wires all handlers. No scope data is touched here, so the form
        /// stays mostly empty until ScopeSettings is assigned.
        /// </summary>
        public TriggerFormLS(bool showExit)
        {
            // Stored before InitializeComponent, but read only later by SetupForm.
            this.showExit = showExit;

            //
            // Required for Windows Form Designer support.
            //
            InitializeComponent();

            // Must follow InitializeComponent, because it overwrites the designer's text and
            // tooltips on controls that exist only after that call.
            SetLocalizedText();

            // Stays a wait cursor until Form_Load resets it.
            this.Cursor = Cursors.WaitCursor;

            Icon = Resources.TitleBar_TriggerSetupIcon;

            // Double buffering is on to reduce flicker when the many small controls repaint.
            DoubleBuffered = true;

            #region Set Handlers

            // Set the Form's main event handlers.
            this.Load += new EventHandler(this.Form_Load);
            // Form_Closing routes closes from outside the two buttons through the back-button path
            // and then saves the window position.
            this.FormClosing += new FormClosingEventHandler(this.Form_Closing);
            // Form_Layout runs on every Layout event and places the form at its saved or centred
            // position each time.
            this.Layout += new LayoutEventHandler(this.Form_Layout);

            // These three handlers let the user drag the borderless-looking dialog by any point of
            // its client area.
            MouseDown += new MouseEventHandler(Form_MouseDown);
            MouseUp += new MouseEventHandler(Form_MouseUp);
            MouseMove += new MouseEventHandler(Form_MouseMove);

            // Set the Form's button click handlers.
            this.backButton.Click += new EventHandler(ButtonClickHandler);
            // All twelve buttons share one handler, which dispatches on the control's Name. The
            // names set in InitializeComponent must match the case labels there.
            this.exitButton.Click += new EventHandler(ButtonClickHandler);
            this.trace1Button.Click += new EventHandler(ButtonClickHandler);
            this.trace2Button.Click += new EventHandler(ButtonClickHandler);
            this.trace3Button.Click += new EventHandler(ButtonClickHandler);
            this.trace4Button.Click += new EventHandler(ButtonClickHandler);
            this.cylinderButton.Click += new EventHandler(ButtonClickHandler);
            this.noneButton.Click += new EventHandler(ButtonClickHandler);
            this.autoButton.Click += new EventHandler(ButtonClickHandler);
            this.manualButton.Click += new EventHandler(ButtonClickHandler);
            this.positiveButton.Click += new EventHandler(ButtonClickHandler);
            this.negativeButton.Click += new EventHandler(ButtonClickHandler);

            // Set the Form's PercentageScrollBar event handlers.
            this.levelScrollBar.Scroll += new ScrollEventHandler(PercentageScrollBarHandler);
            // Both bars share one handler, which dispatches on Name ("delayScrollBar" or
            // "levelScrollBar").
            this.delayScrollBar.Scroll += new ScrollEventHandler(PercentageScrollBarHandler);
            #endregion
        }

        #endregion

        #region Handlers

        #region Form Button Handler

        /// <summary>
        /// This routine handles all Button.Click events.
        /// </summary>
        /// <param name="sender">Object that generated event (assumed to be a Button because only assigned to Buttons).</param>
        /// <param name="e">Click EventArgs (not used).</param>
        private void ButtonClickHandler(Object sender, EventArgs e)
        {
            // Reset to the default cursor only at the end of the switch.
            Cursor = Cursors.WaitCursor;
            // Back and Exit close the form. The source, mode and slope cases act only when the
            // clicked button differs from the one recorded in the matching selected* field.
            switch (((Button)sender).Name)
            {
                #region Exit Buttons

                // Back gives OK and Exit gives Cancel. Form_Closing checks for exactly these two
                // results to tell a button close from any other close.
                case "backButton":
                    DialogResult = DialogResult.OK;
                    // formClosing is true only when Form_Closing itself invoked this case. Close()
                    // is then skipped because the form is already closing.
                    if (!this.formClosing)
                    {
                        this.Close();
                    }
                    break;
                case "exitButton":
                    // Cancel tells the caller the dialog was left through Exit rather than Back.
                    DialogResult = DialogResult.Cancel;
                    if (!this.formClosing)
                    {
                        this.Close();
                    }
                    break;
                #endregion
                #region Source Group

                // Depending upon which Trigger Source button was clicked,
                // set that source as the new source and make all other button
                // appear unselected.
                case "trace1Button":
                case "trace2Button":
                case "trace3Button":
                case "trace4Button":
                case "cylinderButton":
                case "noneButton":
                    // Source buttons compare by Text, not Tag, because UpdateTriggerSettings
                    // matches selectedSource against Source.ToString(). A button's Text must equal
                    // its source's string form for the source to be found.
                    if (this.selectedSource != ((SelectedButton)sender).Text)
                    {
                        // Clears the highlight on every source button. This handler sets no
                        // button's Selected; DisplaySettings does that the next time ScopeSettings
                        // is assigned.
                        this.ResetTriggerButtons(Group.Source);
                        this.selectedSource = ((SelectedButton)sender).Text;
                        UpdateTriggerSettings(Group.Source);
                    }
                    break;

                #endregion
                #region Mode Group

                // Depending upon which Trigger Mode button was clicked,
                // set that mode as the new mode and make all other button
                // appear unselected.
                case "autoButton":
                case "manualButton":
                    // Mode buttons compare by the Tag strings that SetupForm sets from enum names.
                    if (this.selectedMode != ((SelectedButton)sender).Tag.ToString())
                    {
                        this.ResetTriggerButtons(Group.Mode);
                        this.selectedMode = ((SelectedButton)sender).Tag.ToString();
                        // Sends the selected trigger's current mode after Switch(), not the
                        // clicked Tag. The click only gets this far when the Tag differs from
                        // selectedMode.
                        UpdateTriggerSettings(Group.Mode);
                    }
                    break;

                #endregion
                #region Slope Group

                // Depending upon which Trigger Slope button was clicked,
                // set that slope as the new slope and make all other button
                // appear unselected.
                case "positiveButton":
                case "negativeButton":
                    // Slope buttons compare by the "Up"/"Down" tags set in SetupForm. The
                    // designer's empty tags are replaced before any click can arrive.
                    if (this.selectedSlope != ((SelectedButton)sender).Tag.ToString())
                    {
                        this.ResetTriggerButtons(Group.Slope);
                        this.selectedSlope = ((SelectedButton)sender).Tag.ToString();
                        // Like the mode case, sends the current slope after Switch() rather than
                        // the clicked Tag.
                        UpdateTriggerSettings(Group.Slope);
                    }
                    break;

                #endregion

                // Invalid name passed so throw an exception.
                default:
                    // Reached by any control wired to this handler whose Name has no case. A new
                    // button needs a case here.
                    throw new Exception("Invalid Button Name");
            }
            Cursor = Cursors.Default;
        }

        #endregion

        #region Percentage Scrollbar Handler

        /// <summary>
        /// This routine handles all PercentageScrollBar.Scroll events.
        /// </summary>
        /// <param name="sender">Object that generated event (assumed to be a PercentageScrollBar because only assigned to
        /// PercentageScrollBar objects).</param>
        /// <param name="e"></param>
        private void PercentageScrollBarHandler(Object sender, EventArgs e)
        {
            // The cast throws if the handler is ever attached to another control type.
            PercentageScrollBar scrollBar = (PercentageScrollBar)sender;
            // Events are dropped while UpdateScrollBarValues is writing, when no trigger is
            // selected, or when there is no sweep yet. The level case also needs AssociatedTrace,
            // because it reads that trace's scale below.
            if (!this.settingScrollBarValue && this.scopeSettings.Triggers.SelectedTrigger != null &&
                this.scopeSettings.Sweep != null)
            {
                // Holds the delay step in the first case and the centred level in the second.
                double delayAmount = 0;

                // Depending upon which PercentageScrollBar has invoked the scroll
                // event, adjust the level and delay accordingly.
                switch (scrollBar.Name)
                {
                    case "delayScrollBar":
                        // Delay Bar.
                        delayAmount = this.delayScrollBar.CurrentValue;
                        // At the left end, where both CurrentValue and the raw Value are 0, the
                        // delay is first set to exactly 0. The Increment/Decrement step below
                        // still runs afterwards.
                        if ((delayAmount == 0) && (delayScrollBar.Value ==0))
                        {
                            TriggerDelay Delay = new TriggerDelay(0);
                            if (this.settingsCommands != null)
                            {
                                this.settingsCommands.SetTriggerDelay(Delay);
                            }
                        }
                       
                        // The bar's CurrentValue is used as a step, not a position. Decrement
                        // subtracts it from the trigger's delay, Increment adds it, and any other
                        // ActionType sends nothing. With a delay of 2.0, a CurrentValue of 0.5 and
                        // Increment, MoveTriggerDelay sends 2.5.
                        if (scrollBar.ActionType == PercentageScrollBar.ChangeType.Decrement)
                        {
                            MoveTriggerDelay(-delayAmount);
                        }
                        else if (scrollBar.ActionType == PercentageScrollBar.ChangeType.Increment)
                        {
                            MoveTriggerDelay(delayAmount);                           
                        }
                        break;
                    case "levelScrollBar":
                        // Level Bar.
                        delayAmount = (this.levelScrollBar.CurrentValue - this.scopeSettings.Triggers.SelectedTrigger.AssociatedTrace.Scale.FullScaleValue);
                        // An inverted trace mirrors the level, so the example value of 5 becomes
                        // -5. UpdateScrollBarValues applies the same flip in reverse.
                        if (this.scopeSettings.Triggers.SelectedTrigger.AssociatedTrace.Inverted.Value == true)
                        {
                            delayAmount = -delayAmount;
                        }
                        // Unlike the delay, the level is sent as an absolute value rather than a
                        // step.
                        MoveTriggerLevel(delayAmount);
                        break;

                    // Invalid scrollbar name passed so throw an exception.
                    default:
                        // Reached only if the handler is attached to a bar whose Name has no case.
                        throw new Exception("Invalid PercentageScrollBar Name");
                }
            }
        }

        #endregion

        #region TriggerForm Load Handler

        /// <summary>
        /// This routine handles TriggerForm.Load events.
        /// </summary>
        /// <param name="sender">Object that generated event (not used).</param>
        /// <param name="e">Event EventArgs (not used).</param>
        private void Form_Load(Object sender, EventArgs e)
        {
            // The font is applied at load time, after the designer layout was built with the
            // default font and AutoScaleMode.Font.
            Font = Dortatro.Scope.Common.Library.CommonFont.GetDefaultFont();

            // Form_Layout still overrides the position on every layout pass through SetBounds.
            StartPosition = FormStartPosition.CenterScreen;
            // Ends the wait cursor set in the constructor.
            Cursor = Cursors.Default;
        }

        #endregion

        #region TriggerForm Closing Handler

        /// <summary>
        /// This routine handles TriggerForm.Closing events.
        /// </summary>
        /// <param name="sender">Object that generated event (not used).</param>
        /// <param name="e">Closing EventArgs (not used).</param>
        private void Form_Closing(Object sender, FormClosingEventArgs e)
        {
            // If not closed via the close button, invoke the back button handler.
            if ((DialogResult != DialogResult.OK) && (DialogResult != DialogResult.Cancel))
            {
                // When the close came from somewhere other than Back or Exit, such as the
                // title-bar close, DialogResult is neither OK nor Cancel. The form then marks
                // itself as closing and runs the Back path, so the result becomes OK and Close()
                // is not called twice.
                formClosing = true;
                ButtonClickHandler(this.backButton, null);
            }

            // Get Trigger form center point location on given screen
            Double centerWidth = Math.Round(((Location.X + (this.Width / 2f)) * 100f )/ Screen.GetBounds(this).Width, 4);
            // The form's centre is stored as a percentage of the screen size, rounded to 4
            // decimals. For a form at X 400, width 378, on a 1920-wide screen: (400 + 189) · 100 /
            // 1920 = 30.6771. For Y 300, height 341, on a 1080-high screen: 470.5 · 100 / 1080 =
            // 43.5648. The float halves keep the .5 pixels.
            Double centerHeight = Math.Round(((Location.Y + (this.Height / 2f)) * 100f) / Screen.GetBounds(this).Height, 4);

            // Saved under the key "TriggerFormLS". Form_Layout reads the same key back.
            ScopeConfiguration.Instance.SetFormCenterLocationPercent("TriggerFormLS", centerWidth, centerHeight);
        }

        #endregion

        #region TriggerForm Layout Handler

        /// <summary>
        /// This routine handles TriggerForm.Layout events.
        /// </summary>
        /// <param name="sender">Object that generated event (not used).</param>
        /// <param name="e">Layout EventArgs (not used).</param>
        private void Form_Layout(Object sender, LayoutEventArgs e)
        {
            // Screen centre is the default position when nothing has been saved. Integer division
            // drops odd half-pixels.
            Int32 left;
            Int32 top;

            // Check to see that if there are any previously saved form positions
            // If yes then place the form accordingly otherwise in the screen center
            left = Screen.GetBounds(this).Width / 2 - this.Width / 2;
            top = Screen.GetBounds(this).Height / 2 - this.Height / 2;

            Double formLeft, formTop;
            // Reads the centre percentages saved by Form_Closing.
            ScopeConfiguration.Instance.GetFormCenterLocationPercent("TriggerFormLS", out formLeft, out formTop);
            // Either value being negative is taken to mean no saved position, and the screen
            // centre is kept.
            if (formLeft >= 0 && formTop >= 0)
            {
                // Reverses the percentage saved on closing. 30.6771 · 1920 / 100 = 589.0003, minus
                // 378/2 = 189, gives 400.0003, which the cast truncates to 400. This recovers the
                // left edge that was saved.
                left = (int)((Double)(formLeft * Screen.GetBounds(this).Width) / 100 - this.Width / 2);
                top = (int)((Double)(formTop * Screen.GetBounds(this).Height) / 100 - this.Height / 2);
            }

            // Only the location is applied. Width and height are passed through unchanged and
            // ignored because of BoundsSpecified.Location.
            this.SetBounds(left, top, this.Width, this.Height, BoundsSpecified.Location);
        }
        /// <summary>
        /// Any mouse button starts a drag. The point is kept in client coordinates.
        /// </summary>
        private void Form_MouseDown(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.NoMove2D;
            this.dragging = true;
            this.pointClicked = new Point(e.X, e.Y);
        }

        /// <summary>
        /// Ends the drag. Form_MouseMove then stops moving the form even if the mouse keeps moving.
        /// </summary>
        private void Form_MouseUp(object sender, MouseEventArgs e)
        {
            this.dragging = false;
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// The threshold is measured from pointClicked, so small jitter right after a click does
        /// not move the window.
        /// </summary>
        private void Form_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only after the mouse has moved at least AllowedPointOffset pixels on
            // either axis.
            if (Math.Abs(e.X - this.pointClicked.X) >= AllowedPointOffset ||
                Math.Abs(e.Y - this.pointClicked.Y) >= AllowedPointOffset)
            {
                // Have the form follow the mouse around the screen, but
                // make sure that it is far enough from the clicked point.
                if (this.dragging)
                {
                    // We need to convert this into the new screen coordinates.
                    Point newLocation = this.PointToScreen(new System.Drawing.Point(e.X, e.Y));

                    // Now we need to move the form so that its relative position
                    // to the mouse position is the same as it was when the user
                    // clicked the left mouse button down on the dialog box.
                    newLocation.Offset(-this.pointClicked.X, -this.pointClicked.Y);
                    // The clicked client offset is subtracted from the cursor's screen position,
                    // keeping the grabbed point under the cursor. With a click at (50,20) and the
                    // cursor now at screen (650,420), the form moves to (600,400).
                    this.Location = newLocation;
                }
            }
        }

        #endregion

        #region Get/Set Methods

        /// <summary>
        /// This routine gets the disposed status.
        /// </summary>
        /// <value>Form's dispose flag.</value>
        public new bool Disposed
        {
            // The new modifier hides the Disposed event that Form inherits from Component. Code
            // typed as TriggerFormLS sees this bool instead of the event.
            get { return disposed; }
        }

        /// <summary>
        /// This read/write property gets/sets the IScopeBusinessSettingsCommands to be used.
        /// </summary>
        /// <value>Form's IScopeBusinessSettingsCommands object.</value>
        public IScopeBusinessSettingsCommands SettingsCommands
        {
            // Write-only. Leaving it null makes every change on the form a no-op.
            set { this.settingsCommands = value; }
        }

        /// <summary>
        /// This read/write property gets/sets the IScopePresentationPlaybackCommands to be used.
        /// </summary>
        /// <value>Form's IScopePresentationPlaybackCommands object.</value>
        public IScopePresentationPlaybackCommands PlaybackCommands
        {
            // Write-only. Read only by UpdateScrollBarValues for the delay text.
            set { this.playbackCommands = value; }
        }

        /// <summary>
        /// This sets the scope settings from the setting in the given scopeSettings structure if
        /// form handler.  It will set the form's Controls for the new Scope settings values.
        /// </summary>
        /// <value>A ScopeSettings structure object.</value>
        public ScopeSettings ScopeSettings
        {
            // Each assignment refreshes the whole form from the given settings. The value is
            // dereferenced at once, so null is not accepted.
            set
            {
                Cursor = Cursors.WaitCursor;

                // Stored first, because every helper called below reads the field rather than the
                // value.
                this.scopeSettings = value;

                // Sweep could be null if this is called too early before scope has been
                // setup.  Thus, only setup the group if not null.
                if (this.scopeSettings.Sweep != null && this.graphSize.Width != 0) // handle exception at time of SetupScrollBars
                {
                    // Setup the Group's Controls.                    
                    SetupScrollBars();
                    // Ranges are set before values, so CurrentValue is placed on the new scale.
                    // This pair runs only when a sweep exists and GraphSize has a non-zero width.
                    UpdateScrollBarValues();

                    // The selected trigger is read without a null check. Its Supported flags
                    // decide visibility and its Modifiable flags decide whether each group can be
                    // used.
                    Trigger trigger = this.scopeSettings.Triggers.SelectedTrigger;                   

                    // A group is shown when its feature is supported. It can still be shown and
                    // disabled if the feature is not modifiable.
                    if (trigger.IsSupportedSource)
                    {
                        this.sourceGroup.Show();
                    }
                    else
                    {
                        this.sourceGroup.Hide();
                    }
                    if (trigger.IsSupportedLevel)
                    {
                        this.levelGroup.Show();
                    }
                    else
                    {
                        this.levelGroup.Hide();
                    }
                    if (trigger.IsSupportedDelay)
                    {
                        this.delayGroup.Show();
                    }
                    else
                    {
                        this.delayGroup.Hide();
                    }
                    if (trigger.IsSupportedSlope)
                    {
                        this.slopeGroup.Show();
                    }
                    else
                    {
                        this.slopeGroup.Hide();
                    }
                    if (trigger.IsSupportedMode)
                    {
                        this.modeGroup.Show();
                    }
                    else
                    {
                        this.modeGroup.Hide();
                    }

                    // Set whether or not the controls for each group are active.
                    this.sourceGroup.Enabled = trigger.IsModifiableSource;
                    // Enabling is set independently of visibility, so a hidden group may still be
                    // marked enabled.
                    this.levelGroup.Enabled = trigger.IsModifiableLevel;
                    this.delayGroup.Enabled = trigger.IsModifiableDelay;
                    this.slopeGroup.Enabled = trigger.IsModifiableSlope;
                    this.modeGroup.Enabled = trigger.IsModifiableMode;
                }

                // If form not loaded yet, load it.
                if (!this.formLoaded)
                {
                    // Runs once. Buttons are cleared, source buttons are shown, enabled and
                    // tagged, scroll bars are set up, the title and close buttons are placed, and
                    // colours are applied. ColorSettings must therefore be assigned before the
                    // first ScopeSettings.
                    ResetTriggerButtons(Group.Source);
                    ResetTriggerButtons(Group.Mode);
                    ResetTriggerButtons(Group.Slope);
                    // SetupForm calls SetupScrollBars and UpdateScrollBarValues again without the
                    // sweep and width check above. SetupScrollBars guards each bar on its own.
                    SetupForm();
                    SetFormColors();
                    this.formLoaded = true;
                }

                // Runs on every assignment, after SetupForm has set the mode and slope Tags that
                // DisplaySettings compares against.
                DisplaySettings();
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// This gets or sets the trigger group color settings.
        /// </summary>
        /// <value>ColorSettings object</value>
        public ColorSettings ColorSettings
        {
            // Read only by SetFormColors. When it is null, the designer's colours stay.
            get;
            set;
        }
        /// <summary>
        /// Set Graph display size 
        /// </summary>
        public Size GraphSize
        {
            set
            {
                // Must be set before ScopeSettings for the setter to size the scroll bars, because
                // a width of 0 skips that step. SetupScrollBars later replaces the stored height
                // with its rounded value.
                this.graphSize = value;
            }
        }
        #endregion

        #region Private routines

        /// <summary>
        /// This routine calls the commands object to move the trigger delay.
        /// </summary>
        /// <param name="value">Double containing percentage of whole.</param>
        private void MoveTriggerDelay(double value)
        {
            // Needs both a selected trigger and a sweep, matching the guard in the scroll handler.
            if (scopeSettings.Triggers.SelectedTrigger != null && this.scopeSettings.Sweep != null)
            {
                // The step is added to the delay currently held in scopeSettings. A delay of 3.0
                // with value -0.5 sends 2.5.
                double percentage = scopeSettings.Triggers.SelectedTrigger.Delay.Value + value;
                TriggerDelay Delay = new TriggerDelay(percentage);
                if (this.settingsCommands != null)
                {
                    // The wait cursor is shown only around the command call.
                    Cursor = Cursors.WaitCursor;
                    this.settingsCommands.SetTriggerDelay(Delay);
                    Cursor = Cursors.Default;
                }
            }
        }
        /// <summary>
        /// This routine sets all buttons in the Form as per trigger scope settings.
        /// </summary>
        private void DisplaySettings()
        {
            // Clears all three groups, then highlights at most one button per group. The loops
            // stop at the first match.
            ResetTriggerButtons(Group.Source);
            ResetTriggerButtons(Group.Mode);
            ResetTriggerButtons(Group.Slope);

            // Set the values for the Trigger Source Group.
            #region Trigger Source Group

            foreach (Control cntl in this.sourceGroup.Controls)
            {
                // If Control is valid for groups...
                if (cntl is SelectedButton && ((SelectedButton)cntl).Text == this.scopeSettings.Triggers.SelectedTrigger.Source.ToString())
                {
                    ((SelectedButton)cntl).Selected = true;
                    // The source is matched by button Text against Source.ToString(). If nothing
                    // matches, the group stays unselected and selectedSource keeps its previous
                    // value.
                    this.selectedSource = ((SelectedButton)cntl).Text;
                    break;
                }
            }

            #endregion

            // Set the values for the Trigger Mode Group.
            #region Trigger Mode Group

            foreach (Control cntl in this.modeGroup.Controls)
            {
                // If Control is valid for groups...
                if (cntl is SelectedButton && ((SelectedButton)cntl).Tag.ToString() == this.scopeSettings.Triggers.SelectedTrigger.Mode.ToString())
                {
                    ((SelectedButton)cntl).Selected = true;
                    // The mode is matched by button Tag against the selected trigger's
                    // Mode.ToString(). The Tags are the enum names set in SetupForm.
                    this.selectedMode = ((SelectedButton)cntl).Tag.ToString();
                    break;
                }
            }
            
            #endregion

            // Set the values for the Trigger Slope Group.
            #region Trigger Slope Group

            foreach (Control cntl in this.slopeGroup.Controls)
            {
                // If Control is valid for groups...
                if (cntl is SelectedButton && ((SelectedButton)cntl).Tag.ToString() == this.scopeSettings.Triggers.SelectedTrigger.Slope.ToString())
                {
                    ((SelectedButton)cntl).Selected = true;
                    // The slope is matched by Tag against Slope.ToString(). The Tags are "Up" and
                    // "Down" from SetupForm.
                    this.selectedSlope = ((SelectedButton)cntl).Tag.ToString();
                    break;
                }
            }

            #endregion
        }

        /// <summary>
        /// This routine calls the commands object to move the trigger level.
        /// </summary>
        /// <param name="value">Double containing percentage of whole.</param>
        private void MoveTriggerLevel(double value)
        {
            // The trace is required here, unlike MoveTriggerDelay, because a level only has
            // meaning against an associated trace.
            if (this.scopeSettings.Triggers.SelectedTrigger != null && scopeSettings.Triggers.SelectedTrigger.AssociatedTrace != null)
            {
                // The value is the absolute centred level worked out in
                // PercentageScrollBarHandler, not a step.
                TriggerLevel LevelAmount = new TriggerLevel(value);
                if (this.settingsCommands != null)
                {
                    Cursor = Cursors.WaitCursor;
                    this.settingsCommands.SetTriggerLevel(LevelAmount);
                    Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// This routine resets all the SelectedButtons in a group to non-selected
        /// mode.
        /// </summary>
        /// <param name="group">Group member (Source, Mode, Slope).</param>
        private void ResetTriggerButtons(Group gp)
        {
            // Clears Selected on every SelectedButton in one group box. Other child controls are
            // skipped.
            Control group = null;

            // Maps the enum to its group box. Adding a group needs a case here and in
            // UpdateTriggerSettings.
            switch (gp)
            {
                case Group.Source:
                    group = this.sourceGroup;
                    break;
                case Group.Mode:
                    group = this.modeGroup;
                    break;
                case Group.Slope:
                    group = this.slopeGroup;
                    break;
                default:
                    // Reached only for an enum value that is not one of the three members.
                    throw new Exception("Invalid Group");
            }

            // Only direct children of the group box are visited.
            foreach (Control cntrl in group.Controls)
            {
                if (cntrl is SelectedButton)
                {
                    ((SelectedButton)cntrl).Selected = false;
                }
            }
        }

        /// <summary>
        /// Sets the localized text strings for:
        /// Buttons and their tool tip texts. 
        /// Group boxes text.
        /// </summary>
        private void SetLocalizedText()
        {         
            // Source group boxes.
            this.sourceGroup.Text = Resources.TriggerFormLS_SourceGroupText;
            // Only the literal "{0}" is replaced, with the trace number. Any other placeholder in
            // the resource text is left as it is.
            this.trace1Button.Text = Resources.TriggerFormLS_TraceButtonText.Replace("{0}", "1");
            this.trace2Button.Text = Resources.TriggerFormLS_TraceButtonText.Replace("{0}", "2");
            this.trace3Button.Text = Resources.TriggerFormLS_TraceButtonText.Replace("{0}", "3");
            this.trace4Button.Text = Resources.TriggerFormLS_TraceButtonText.Replace("{0}", "4");
            // Tooltips use the same "{0}" replacement with the trace number.
            this.toolTip.SetToolTip(this.trace1Button, Resources.TriggerFormLS_TraceButtonToolTip.Replace("{0}", "1"));
            this.toolTip.SetToolTip(this.trace2Button, Resources.TriggerFormLS_TraceButtonToolTip.Replace("{0}", "2"));
            this.toolTip.SetToolTip(this.trace3Button, Resources.TriggerFormLS_TraceButtonToolTip.Replace("{0}", "3"));
            this.toolTip.SetToolTip(this.trace4Button, Resources.TriggerFormLS_TraceButtonToolTip.Replace("{0}", "4"));
            // Cylinder and None get fixed resource text. Their Text is also what DisplaySettings
            // compares with Source.ToString().
            this.cylinderButton.Text = Resources.TriggerFormLS_CylinderButtonText;
            this.toolTip.SetToolTip(this.cylinderButton, Resources.TriggerFormLS_CylinderButtonToolTip);
            this.noneButton.Text = Resources.TriggerFormLS_NoneButtonText;
            this.toolTip.SetToolTip(this.noneButton, Resources.TriggerFormLS_NoneButtonToolTip);

            // Mode group boxes.
            this.modeGroup.Text = Resources.TriggerFormLS_ModeGroupText;
            // Only Text changes here. The Tags that the mode logic relies on are set later in
            // SetupForm.
            this.autoButton.Text = Resources.TriggerFormLS_AutoButtonText;
            this.toolTip.SetToolTip(this.autoButton, Resources.TriggerFormLS_AutoButtonToolTip);
            this.manualButton.Text = Resources.TriggerFormLS_ManualButtonText;
            this.toolTip.SetToolTip(this.manualButton, Resources.TriggerFormLS_ManualButtonToolTip);

            // Slope group boxes.
            this.slopeGroup.Text = Resources.TriggerFormLS_SlopeGroupText;
            // Slope buttons get tooltips only. They show the images set in InitializeComponent
            // rather than text.
            this.toolTip.SetToolTip(this.positiveButton, Resources.TriggerFormLS_PositiveButtonToolTip);
            this.toolTip.SetToolTip(this.negativeButton, Resources.TriggerFormLS_NegativeButtonToolTip);

            // Level group boxes.
            this.levelGroup.Text = Resources.TriggerFormLS_LevelGroupText;
            // The level bar gets only a tooltip here. Its tick labels are rewritten later in
            // SetupScrollBars.
            this.toolTip.SetToolTip(this.levelScrollBar, Resources.TriggerFormLS_LevelScrollBarToolTip);

            // Delay group boxes.
            this.delayGroup.Text = Resources.TriggerFormLS_DelayGroupText;
            // The delay group's title and its bar's tooltip come from resources.
            this.toolTip.SetToolTip(this.delayScrollBar, Resources.TriggerFormLS_DelayScrollBarToolTip);

            // Exit buttons text and tool tips.
            this.backButton.Text = Resources.TriggerFormLS_BackButtonText;
            // Back and Exit get localized text and tooltips, replacing "&Back" and "&Exit" from
            // the designer.
            this.exitButton.Text = Resources.TriggerFormLS_ExitButtonText;
            this.toolTip.SetToolTip(this.backButton, Resources.TriggerFormLS_BackButtonToolTip);
            this.toolTip.SetToolTip(this.exitButton, Resources.TriggerFormLS_ExitButtonToolTip);
        }

        /// <summary>
        /// Sets the Form text to reference the type of scope only.
        /// </summary>
        private void SetTitle()
        {
            // Set the label type and prefix.
            switch (scopeSettings.ScopeType)
            {
                case ScopeType.ScopeType_LabScope:
                    // The title is the scope type's name, then " - ", then the trigger-form title.
                    this.Text = Resources.FormTitle_LabScope + " - " + Resources.TriggerFormTitle;
                    break;
                case ScopeType.ScopeType_DigitalMeter:
                    this.Text = Resources.FormTitle_DigitalMeter + " - " + Resources.TriggerFormTitle;
                    break;
                case ScopeType.ScopeType_GraphingMeter:
                    this.Text = Resources.FormTitle_GraphingMeter + " - " + Resources.TriggerFormTitle;
                    break;
                case ScopeType.ScopeType_IgnitionScope:
                    this.Text = Resources.FormTitle_IgnitionScope + " - " + Resources.TriggerFormTitle;
                    break;
                default:
                    // Any scope type without a case throws while SetupForm runs on the first
                    // ScopeSettings assignment.
                    throw new Exception("Invalid Scope Type");
            }
        }

        /// <summary>
        /// Setup the Form control such as states.
        /// </summary>
        private void SetupForm()
        {
            // Initially hide the Source buttons.
            this.trace1Button.Hide();
            // Every source button starts hidden. The loop below shows one for each trigger whose
            // source is supported.
            this.trace2Button.Hide();
            this.trace3Button.Hide();
            this.trace4Button.Hide();
            this.cylinderButton.Hide();
            this.noneButton.Hide();

            // Show all supported sources.
            foreach (Trigger trigger in this.scopeSettings.Triggers)
            {
                // Each trigger maps to exactly one source button by source type. Showing follows
                // IsSupportedSource, while enabling follows separate rules. This loop only ever
                // turns Enabled on, and the designer creates these buttons disabled.
                switch (trigger.Source.Type)
                {
                    case TriggerSource.SourceType.Trace:
                        if (trigger.AssociatedTrace != null)
                        {
                            // Trace Ids 1 to 4 map to the four trace buttons, and any other Id
                            // throws. A Trace trigger without an AssociatedTrace gets no button.
                            switch (trigger.AssociatedTrace.Id.Value)
                            {
                                case 1:
                                    if (trigger.IsSupportedSource)
                                    {
                                        this.trace1Button.Show();
                                    }
                                    // A trace button is enabled only when its trace is enabled.
                                    // Otherwise it stays disabled from the designer.
                                    if(trigger.AssociatedTrace.Enabled.Value)
                                    {
                                        this.trace1Button.Enabled = true;
                                    }
                                        break;
                                case 2:
                                    if (trigger.IsSupportedSource)
                                    {
                                        this.trace2Button.Show();
                                    }
                                    if (trigger.AssociatedTrace.Enabled.Value)
                                    {
                                        this.trace2Button.Enabled = true;
                                    }
                                        break;
                                case 3:
                                    if (trigger.IsSupportedSource)
                                    {
                                        this.trace3Button.Show();
                                    }
                                    if (trigger.AssociatedTrace.Enabled.Value)
                                    {
                                        this.trace3Button.Enabled = true;
                                    }
                                        break;
                                case 4:
                                    if (trigger.IsSupportedSource)
                                    {
                                        this.trace4Button.Show();
                                    }
                                    if (trigger.AssociatedTrace.Enabled.Value)
                                    {
                                        this.trace4Button.Enabled = true;
                                    }
                                        break;
                                default:
                                    throw new Exception("Invalid Trace Id");
                            }
                        }
                        break;
                    // Cylinder and None are enabled whether or not they are shown.
                    case TriggerSource.SourceType.Cylinder:
                        if (trigger.IsSupportedSource)
                        {
                            this.cylinderButton.Show();
                        }
                        this.cylinderButton.Enabled = true;
                        break;
                    case TriggerSource.SourceType.None:
                        if (trigger.IsSupportedSource)
                        {
                            this.noneButton.Show();
                        }
                        this.noneButton.Enabled = true;
                        break;
                    default:
                        // An unknown source type throws during first-time setup.
                        throw new Exception("Invalid Trigger Source Type");
                }
            }

            // Initially set tags on the mode buttons.
            this.autoButton.Tag = TriggerMode.TriggerModeType.Auto.ToString();
            // Enum names become the Tags: Auto gives "Auto", and Normal gives "Normal" on the
            // manual button. DisplaySettings and ButtonClickHandler compare these strings.
            this.manualButton.Tag = TriggerMode.TriggerModeType.Normal.ToString();

            // Initially set tags on the slope buttons.
            this.positiveButton.Tag = TriggerSlope.SlopeType.Up.ToString();
            // Replaces the designer's empty slope Tags with "Up" and "Down".
            this.negativeButton.Tag = TriggerSlope.SlopeType.Down.ToString();

            // Initially setup the group scrollbars.
            SetupScrollBars();
            // Repeats the scroll bar setup so the bars are ready even when the setter's sweep and
            // width check skipped it.
            UpdateScrollBarValues();

            // Set the forms title per the type of scope.
            SetTitle();

            // With Exit shown, the two buttons sit on either side of the form's centre line. See
            // ButtonHorizontalSpacing for the numbers.
            if (this.showExit)
            {
                // Position the close buttons in accordance to button width.
                backButton.Left = this.Width / 2 - ButtonHorizontalSpacing / 2 - backButton.Width;
                exitButton.Left = this.Width / 2 + ButtonHorizontalSpacing / 2;
            }
            else
            {
                // Alone, Back is centred. With a form width of 384 and a button width of 75, Left
                // = 192 - 37 = 155.
                backButton.Left = this.Width / 2 - backButton.Width / 2;
                exitButton.Visible = false;
            }
        }

        /// <summary>
        /// This routine sets up the scrollbars.
        /// </summary>
        private void SetupScrollBars()
        {
            // Each bar is set up only when its source data is ready: a trace with a non-zero full
            // scale for the level bar, and a sweep with non-zero seconds for the delay bar.
            Double verticalValue = 0.0;


            // Handle Exception : FullScaleValue set to non zero, once  Associated Trace is non-null
            if (scopeSettings.Triggers.SelectedTrigger.AssociatedTrace != null &&
                (scopeSettings.Triggers.SelectedTrigger.AssociatedTrace.Scale.FullScaleValue != 0))
            {
                // The level bar's FullScaleValue is twice the trace's, so the span from -full to
                // +full fits the range 0..2·full that PercentageScrollBarHandler centres back.
                levelScrollBar.FullScaleValue = 2 * scopeSettings.Triggers.SelectedTrigger.AssociatedTrace.Scale.FullScaleValue;
                levelScrollBar.Minimum = 0;
                // Calculate the actual size of Graph by deviding by 10 the height
                // Add 0.5 as the value will be typecated to Integer to remove the loss of precision
                verticalValue = (graphSize.Height / 10.0) + 0.5;
                // Large Change value should be set as a value based on Graph height devided by 10.
                levelScrollBar.LargeChange = (int)verticalValue;
                // Total size of trace scale for the graph
                graphSize.Height = levelScrollBar.LargeChange * 10;
                // LargeChange is one tenth of the graph height, rounded to nearest, and the stored
                // height is then cut to exactly ten LargeChanges. Height 412 gives 41.7, then 41,
                // then a height of 410 and Maximum 820. Height 415 gives 42.0, then 420 and 840. A
                // second call leaves 410 unchanged.
                levelScrollBar.Maximum = (2 * graphSize.Height);
                levelScrollBar.ActualMaximum = levelScrollBar.Maximum;
                // This local level0 hides the label field of the same name inside this block. With
                // a trace full scale of 20, the bar's FullScaleValue is 40, so 40 / 20 = 2 per
                // tick. After FormatLevel and parsing, the labels show " 20" and "-20".
                Double level0 = levelScrollBar.FullScaleValue / 20;
                level0 = Convert.ToDouble(scopeSettings.Triggers.SelectedTrigger.AssociatedTrace.Scale.FormatLevel(level0, 2));
                // Ten ticks from centre to each end. The top label gets a leading space and the
                // bottom one a minus sign.
                levelP5.Text = (" " + (level0 * 10));
                levelN5.Text = ("-" + (level0 * 10));
            }

            // Handle Exception  : Sweep.Seconds set to non zero once form is loaded : update form with sweep of current application instance settings, 
            // in case last running scope instance was terminated without graceful exit
            if (scopeSettings.Sweep != null && (scopeSettings.Sweep.Seconds != 0))
            {
                // The delay bar's FullScaleValue is the sweep length in seconds.
                delayScrollBar.FullScaleValue = scopeSettings.Sweep.Seconds;
                delayScrollBar.Minimum = 0;  
                // The range is 0..graph width. The LargeChange below is (width / 100) · 10 in
                // integer math: 500 gives 50, 480 gives 40, and anything under 100 gives 0.
                delayScrollBar.Maximum = graphSize.Width;
                // Large Change value should be a value which equals tick values count take.
                delayScrollBar.LargeChange = (delayScrollBar.Maximum / 100) * 10;
                delayScrollBar.ActualMaximum = delayScrollBar.Maximum;
            }
        }

        /// <summary>
        /// This routine updates the values in the groups scrollbars to reflect
        /// the current settings.
        /// </summary>
        private void UpdateScrollBarValues()
        {
            // Raised so the scroll handler ignores events during the writes below. It is lowered
            // again at the end of the method.
            this.settingScrollBarValue = true;

            Trigger trigger = this.scopeSettings.Triggers.SelectedTrigger;
            // Passed unchanged to FormatLevel for the level text.
            int closestIndex = 2;
            double levelValue = trigger.Level.Value;
            double delayValue = trigger.Delay.Value;

            // Setup the bars.
            if (trigger.AssociatedTrace != null)
            {
                // Mirrors the level for inverted traces. This reverses the flip in
                // PercentageScrollBarHandler.
                if (trigger.AssociatedTrace.Inverted.Value == true)
                {
                    levelValue = -levelValue;
                }
                // Shifts the level onto the bar's 0-based range. A level of 5 with a full scale of
                // 20 puts the bar at 25.
                this.levelScrollBar.CurrentValue = levelValue + scopeSettings.Triggers.SelectedTrigger.AssociatedTrace.Scale.FullScaleValue;
            }
            else
            {
                // With no trace there is no full scale to shift by, so the bar is parked at 0.
                this.levelScrollBar.CurrentValue = 0;
            }
            // The delay bar gets the absolute delay, although the scroll handler treats the bar's
            // value as a step.
            this.delayScrollBar.CurrentValue = delayValue;

            // Setup the displays.
            if (this.scopeSettings.Triggers.SelectedTrigger.Source.IsCylinder())
            {
                // A cylinder source shows dashes instead of a level, whether or not a trace is
                // attached.
                this.levelValueDisplay.Text = Dashes;
            }
            else
            {
                if (trigger.AssociatedTrace != null)
                {
                    // Shows the level, already negated for inverted traces, in the trace's format
                    // and unit, separated by one space.
                    this.levelValueDisplay.Text = trigger.AssociatedTrace.Scale.FormatLevel(levelValue, closestIndex) + ' ' + trigger.AssociatedTrace.Scale.UnitString;
                }
                else
                {
                    // Without a trace, the raw level is shown with grouping and two decimals in
                    // the current culture, for example 1234.5 as "1,234.50".
                    this.levelValueDisplay.Text = levelValue.ToString("#,##0.00");
                }

            }


            // The delay text is updated only when playback commands and a sweep are set. It is
            // scaled by the zoom compression of the frame size against the buffer size.
            if (this.playbackCommands != null && this.scopeSettings.Sweep != null)
            {
                // The frame and buffer sizes feed the zoom compression used to scale the delay
                // text.
                BufferPosition size = this.playbackCommands.FrameSize;
                BufferPosition bufferSize = this.playbackCommands.BufferSize;

                Double compression = this.scopeSettings.ZoomFactor.Compression(size, bufferSize);

                // Without playbackCommands or a sweep, the delay label keeps its previous text.
                this.delayValueDisplay.Text = this.scopeSettings.Sweep.FormatTriggerDelay(delayValue, compression) + ' ' + this.scopeSettings.Sweep.Units;
            }

            // Lowered last, so every write above is covered by the guard.
            this.settingScrollBarValue = false;
        }

        /// <summary>
        /// This method updates the trigger settings.
        /// </summary>
        /// <param name="Group">Group enum specifying which group of settings to update.</param>
        /// <returns>Boolean containing true if settings were updated.</returns>
        private Boolean UpdateTriggerSettings(Group gp)
        {
            // Returns true when a commands object exists and the group is handled, even if the
            // Source branch found no matching trigger. Returns false when no commands object is
            // set.
            Boolean settingsUpdated = true;

            if (this.settingsCommands != null)
            {
                switch (gp)
                {
                    case Group.Source:
                        if (this.settingsCommands != null)
                        {
                            // Sends the Source of the first trigger whose Source.ToString() equals
                            // the clicked button's Text. If none matches, nothing is sent.
                            foreach (Trigger trigger in this.scopeSettings.Triggers)
                            {
                                if (trigger.Source.ToString() == this.selectedSource)
                                {
                                    this.settingsCommands.SetTriggerSource(trigger.Source);
                                    break;
                                }
                            }
                        }
                        break;
                    case Group.Mode:
                        if (this.scopeSettings.Triggers.SelectedTrigger != null)
                        {
                            // A new TriggerMode is built from the selected trigger's mode and
                            // Switch() is called on it before sending, so the mode sent is the
                            // switched one and not the clicked button's Tag.
                            TriggerMode mode = new TriggerMode(this.scopeSettings.Triggers.SelectedTrigger.Mode);
                            mode.Switch();
                            if (this.settingsCommands != null)
                            {
                                this.settingsCommands.SetTriggerMode(mode);
                            }
                        }
                        break;
                    case Group.Slope:
                        if (this.scopeSettings.Triggers.SelectedTrigger != null)
                        {
                            // Same pattern as the mode branch: a new TriggerSlope is built from
                            // the current slope, Switch() is called, and it is sent.
                            TriggerSlope Slope = new TriggerSlope(scopeSettings.Triggers.SelectedTrigger.Slope);
                            Slope.Switch();
                            if (this.settingsCommands != null)
                            {
                                this.settingsCommands.SetTriggerSlope(Slope);
                            }
                        }
                        break;
                    default:
                        settingsUpdated = false;
                        // The exception leaves the method, so the false assigned just above is
                        // never returned.
                        throw new Exception("Invalid Group");
                }
            }
            else
            {
                // No commands object means nothing can be changed, so false is returned.
                settingsUpdated = false;
            }

            return settingsUpdated;
        }

        /// <summary>
        /// This method sets the color preferences based on the traces color settings.
        /// </summary>
        private void SetFormColors()
        {
            // Runs once, from the first ScopeSettings assignment. With no ColorSettings, the
            // designer's colours remain.
            if (this.ColorSettings != null)
            {
                // The form's background uses the tab background colour, and its text uses the form
                // foreground colour.
                this.BackColor = ColorSettings.FormTabBackColor;
                this.ForeColor = ColorSettings.FormForeColor;

                this.backButton.BackColor = ColorSettings.FormButtonBackColor;
                this.backButton.ForeColor = ColorSettings.FormButtonForeColor;
                // Back and Exit are plain Buttons, so they take the unselected-style visual flag.
                this.backButton.UseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                this.exitButton.BackColor = ColorSettings.FormButtonBackColor;
                this.exitButton.ForeColor = ColorSettings.FormButtonForeColor;
                this.exitButton.UseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                // Set the Trigger Mode Group Controls's colors.
                #region Trigger Mode Group Controls

                this.manualButton.UnselectedBackColor = ColorSettings.FormNotSelectedButtonBackColor;
                // Each SelectedButton receives both an unselected and a selected colour set, taken
                // from the same ColorSettings fields for every button, so all groups look alike.
                this.manualButton.UnselectedForeColor = ColorSettings.FormNotSelectedButtonForeColor;
                this.manualButton.UnselectedUseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                this.manualButton.SelectedBackColor = ColorSettings.FormSelectedButtonBackColor;
                this.manualButton.SelectedForeColor = ColorSettings.FormSelectedButtonForeColor;
                this.manualButton.SelectedUseVisualStyleBackColor = ColorSettings.FormSelectedButtonUseVisualStyleBackColor;

                this.autoButton.UnselectedBackColor = ColorSettings.FormNotSelectedButtonBackColor;
                this.autoButton.UnselectedForeColor = ColorSettings.FormNotSelectedButtonForeColor;
                this.autoButton.UnselectedUseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                this.autoButton.SelectedBackColor = ColorSettings.FormSelectedButtonBackColor;
                this.autoButton.SelectedForeColor = ColorSettings.FormSelectedButtonForeColor;
                this.autoButton.SelectedUseVisualStyleBackColor = ColorSettings.FormSelectedButtonUseVisualStyleBackColor;

                #endregion

                // Set the Source Group Controls's colors.
                #region Source Group Controls

                this.trace1Button.UnselectedBackColor = ColorSettings.FormNotSelectedButtonBackColor;
                // The six source buttons get the same two colour sets as the mode buttons.
                this.trace1Button.UnselectedForeColor = ColorSettings.FormNotSelectedButtonForeColor;
                this.trace1Button.UnselectedUseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                this.trace1Button.SelectedBackColor = ColorSettings.FormSelectedButtonBackColor;
                this.trace1Button.SelectedForeColor = ColorSettings.FormSelectedButtonForeColor;
                this.trace1Button.SelectedUseVisualStyleBackColor = ColorSettings.FormSelectedButtonUseVisualStyleBackColor;

                this.trace2Button.UnselectedBackColor = ColorSettings.FormNotSelectedButtonBackColor;
                this.trace2Button.UnselectedForeColor = ColorSettings.FormNotSelectedButtonForeColor;
                this.trace2Button.UnselectedUseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                this.trace2Button.SelectedBackColor = ColorSettings.FormSelectedButtonBackColor;
                this.trace2Button.SelectedForeColor = ColorSettings.FormSelectedButtonForeColor;
                this.trace2Button.SelectedUseVisualStyleBackColor = ColorSettings.FormSelectedButtonUseVisualStyleBackColor;

                this.trace3Button.UnselectedBackColor = ColorSettings.FormNotSelectedButtonBackColor;
                this.trace3Button.UnselectedForeColor = ColorSettings.FormNotSelectedButtonForeColor;
                this.trace3Button.UnselectedUseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                this.trace3Button.SelectedBackColor = ColorSettings.FormSelectedButtonBackColor;
                this.trace3Button.SelectedForeColor = ColorSettings.FormSelectedButtonForeColor;
                this.trace3Button.SelectedUseVisualStyleBackColor = ColorSettings.FormSelectedButtonUseVisualStyleBackColor;

                this.trace4Button.UnselectedBackColor = ColorSettings.FormNotSelectedButtonBackColor;
                this.trace4Button.UnselectedForeColor = ColorSettings.FormNotSelectedButtonForeColor;
                this.trace4Button.UnselectedUseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                this.trace4Button.SelectedBackColor = ColorSettings.FormSelectedButtonBackColor;
                this.trace4Button.SelectedForeColor = ColorSettings.FormSelectedButtonForeColor;
                this.trace4Button.SelectedUseVisualStyleBackColor = ColorSettings.FormSelectedButtonUseVisualStyleBackColor;

                this.cylinderButton.UnselectedBackColor = ColorSettings.FormNotSelectedButtonBackColor;
                this.cylinderButton.UnselectedForeColor = ColorSettings.FormNotSelectedButtonForeColor;
                this.cylinderButton.UnselectedUseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                this.cylinderButton.SelectedBackColor = ColorSettings.FormSelectedButtonBackColor;
                this.cylinderButton.SelectedForeColor = ColorSettings.FormSelectedButtonForeColor;
                this.cylinderButton.SelectedUseVisualStyleBackColor = ColorSettings.FormSelectedButtonUseVisualStyleBackColor;

                this.noneButton.UnselectedBackColor = ColorSettings.FormNotSelectedButtonBackColor;
                this.noneButton.UnselectedForeColor = ColorSettings.FormNotSelectedButtonForeColor;
                this.noneButton.UnselectedUseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                this.noneButton.SelectedBackColor = ColorSettings.FormSelectedButtonBackColor;
                this.noneButton.SelectedForeColor = ColorSettings.FormSelectedButtonForeColor;
                this.noneButton.SelectedUseVisualStyleBackColor = ColorSettings.FormSelectedButtonUseVisualStyleBackColor;

                #endregion

                // Set the Slope Group Controls's colors.
                #region Slope Group Controls

                this.negativeButton.UnselectedBackColor = ColorSettings.FormNotSelectedButtonBackColor;
                // The slope buttons get the same two colour sets as the other groups.
                this.negativeButton.UnselectedForeColor = ColorSettings.FormNotSelectedButtonForeColor;
                this.negativeButton.UnselectedUseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                this.negativeButton.SelectedBackColor = ColorSettings.FormSelectedButtonBackColor;
                this.negativeButton.SelectedForeColor = ColorSettings.FormSelectedButtonForeColor;
                this.negativeButton.SelectedUseVisualStyleBackColor = ColorSettings.FormSelectedButtonUseVisualStyleBackColor;

                this.positiveButton.UnselectedBackColor = ColorSettings.FormNotSelectedButtonBackColor;
                this.positiveButton.UnselectedForeColor = ColorSettings.FormNotSelectedButtonForeColor;
                this.positiveButton.UnselectedUseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                this.positiveButton.SelectedBackColor = ColorSettings.FormSelectedButtonBackColor;
                this.positiveButton.SelectedForeColor = ColorSettings.FormSelectedButtonForeColor;
                this.positiveButton.SelectedUseVisualStyleBackColor = ColorSettings.FormSelectedButtonUseVisualStyleBackColor;

                #endregion
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            // Handlers are detached only on an explicit dispose. The mouse handlers added in the
            // constructor are not removed here.
            if (disposing && (components != null))
            {
                // Disposes the tooltip owned by the container.
                components.Dispose();

                // Disconnect Form's main event handlers.
                this.Load -= new EventHandler(this.Form_Load);
                this.FormClosing -= new FormClosingEventHandler(this.Form_Closing);
                this.Layout -= new LayoutEventHandler(this.Form_Layout);

                // Disconnect Form's button click handlers.
                this.backButton.Click -= new EventHandler(ButtonClickHandler);
                this.exitButton.Click -= new EventHandler(ButtonClickHandler);
                this.trace1Button.Click -= new EventHandler(ButtonClickHandler);
                this.trace2Button.Click -= new EventHandler(ButtonClickHandler);
                this.trace3Button.Click -= new EventHandler(ButtonClickHandler);
                this.trace4Button.Click -= new EventHandler(ButtonClickHandler);
                this.cylinderButton.Click -= new EventHandler(ButtonClickHandler);
                this.noneButton.Click -= new EventHandler(ButtonClickHandler);
                this.autoButton.Click -= new EventHandler(ButtonClickHandler);
                this.manualButton.Click -= new EventHandler(ButtonClickHandler);
                this.positiveButton.Click -= new EventHandler(ButtonClickHandler);
                this.negativeButton.Click -= new EventHandler(ButtonClickHandler);

                // Disconnect the Form's PercentageScrollBar event handlers.
                this.levelScrollBar.Scroll -= new ScrollEventHandler(PercentageScrollBarHandler);
                this.delayScrollBar.Scroll -= new ScrollEventHandler(PercentageScrollBarHandler);
            }
            // base.Dispose runs on both the explicit and the finalizer path.
            base.Dispose(disposing);
            // Set last, after base.Dispose has run, and on both paths.
            this.disposed = true;
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.manualButton = new SelectedButton();
            this.autoButton = new SelectedButton();
            this.noneButton = new SelectedButton();
            this.cylinderButton = new SelectedButton();
            this.trace4Button = new SelectedButton();
            this.trace3Button = new SelectedButton();
            this.trace2Button = new SelectedButton();
            this.trace1Button = new SelectedButton();
            this.delayScrollBar = new PercentageScrollBar();
            this.levelScrollBar = new PercentageScrollBar();
            this.negativeButton = new SelectedButton();
            this.positiveButton = new SelectedButton();
            this.backButton = new System.Windows.Forms.Button();
            this.sourceGroup = new System.Windows.Forms.GroupBox();
            this.modeGroup = new System.Windows.Forms.GroupBox();
            this.slopeGroup = new System.Windows.Forms.GroupBox();
            this.delayGroup = new System.Windows.Forms.GroupBox();
            this.delayValueDisplay = new System.Windows.Forms.Label();
            this.levelGroup = new System.Windows.Forms.GroupBox();
            this.scrollbarlevelPanel = new System.Windows.Forms.Panel(); 
            this.markN1 = new System.Windows.Forms.Label();
            this.markN2 = new System.Windows.Forms.Label();
            this.markN3 = new System.Windows.Forms.Label();
            this.markN4 = new System.Windows.Forms.Label();
            this.markN5 = new System.Windows.Forms.Label();
            this.markP5 = new System.Windows.Forms.Label();
            this.markP4 = new System.Windows.Forms.Label();
            this.markP3 = new System.Windows.Forms.Label();
            this.markP2 = new System.Windows.Forms.Label();
            this.markP1 = new System.Windows.Forms.Label();
            this.mark0 = new System.Windows.Forms.Label();
            this.level0 = new System.Windows.Forms.Label();
            this.levelP5 = new System.Windows.Forms.Label();
            this.levelN5 = new System.Windows.Forms.Label();
            this.levelValueDisplay = new System.Windows.Forms.Label();
            this.exitButton = new System.Windows.Forms.Button();
            this.sourceGroup.SuspendLayout();
            this.modeGroup.SuspendLayout();
            this.slopeGroup.SuspendLayout();
            this.delayGroup.SuspendLayout();
            this.levelGroup.SuspendLayout();
            this.scrollbarlevelPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // manualButton
            // 
            this.manualButton.BackColor = System.Drawing.SystemColors.Control;
            this.manualButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.manualButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.manualButton.Location = new System.Drawing.Point(19, 46);
            this.manualButton.Name = "manualButton";
            this.manualButton.Size = new System.Drawing.Size(100, 23);
            this.manualButton.TabIndex = 1;
            this.manualButton.Tag = "Normal";
            this.manualButton.Text = "Manual";
            this.toolTip.SetToolTip(this.manualButton, "Select manual mode");
            // 
            // autoButton
            // 
            this.autoButton.BackColor = System.Drawing.SystemColors.Control;
            this.autoButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.autoButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.autoButton.Location = new System.Drawing.Point(19, 16);
            this.autoButton.Name = "autoButton";
            this.autoButton.Size = new System.Drawing.Size(100, 23);
            this.autoButton.TabIndex = 0;
            this.autoButton.Tag = "Auto";
            this.autoButton.Text = "Auto";
            this.toolTip.SetToolTip(this.autoButton, "Select auto mode");
            // 
            // noneButton
            // 
            this.noneButton.BackColor = System.Drawing.SystemColors.Control;
            this.noneButton.Enabled = false;
            this.noneButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.noneButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.noneButton.Location = new System.Drawing.Point(14, 163);
            this.noneButton.Name = "noneButton";
            this.noneButton.Size = new System.Drawing.Size(100, 23);
            this.noneButton.TabIndex = 5;
            this.noneButton.Text = "None";
            this.toolTip.SetToolTip(this.noneButton, "Select no source");
            // 
            // cylinderButton
            // 
            this.cylinderButton.BackColor = System.Drawing.SystemColors.Control;
            this.cylinderButton.Enabled = false;
            this.cylinderButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cylinderButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cylinderButton.Location = new System.Drawing.Point(14, 135);
            this.cylinderButton.Name = "cylinderButton";
            this.cylinderButton.Size = new System.Drawing.Size(100, 23);
            this.cylinderButton.TabIndex = 4;
            this.cylinderButton.Text = "Cylinder";
            this.toolTip.SetToolTip(this.cylinderButton, "Select cylinder as source");
            // 
            // trace4Button
            // 
            this.trace4Button.Enabled = false;
            this.trace4Button.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.trace4Button.Location = new System.Drawing.Point(14, 105);
            this.trace4Button.Name = "trace4Button";
            this.trace4Button.Size = new System.Drawing.Size(100, 23);
            this.trace4Button.TabIndex = 3;
            this.trace4Button.Text = "Trace 4";
            this.toolTip.SetToolTip(this.trace4Button, "Select trace 4 as source");
            // 
            // trace3Button
            // 
            this.trace3Button.Enabled = false;
            this.trace3Button.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.trace3Button.Location = new System.Drawing.Point(14, 75);
            this.trace3Button.Name = "trace3Button";
            this.trace3Button.Size = new System.Drawing.Size(100, 23);
            this.trace3Button.TabIndex = 2;
            this.trace3Button.Text = "Trace 3";
            this.toolTip.SetToolTip(this.trace3Button, "Select trace 3 as source");
            // 
            // trace2Button
            // 
            this.trace2Button.Enabled = false;
            this.trace2Button.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.trace2Button.Location = new System.Drawing.Point(14, 46);
            this.trace2Button.Name = "trace2Button";
            this.trace2Button.Size = new System.Drawing.Size(100, 23);
            this.trace2Button.TabIndex = 1;
            this.trace2Button.Text = "Trace 2";
            this.toolTip.SetToolTip(this.trace2Button, "Select trace 2 as source");
            // 
            // trace1Button
            // 
            this.trace1Button.Enabled = false;
            this.trace1Button.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.trace1Button.Location = new System.Drawing.Point(14, 16);
            this.trace1Button.Name = "trace1Button";
            this.trace1Button.Size = new System.Drawing.Size(100, 23);
            this.trace1Button.TabIndex = 0;
            this.trace1Button.Text = "Trace 1";
            this.toolTip.SetToolTip(this.trace1Button, "Select trace 1 as source");
            // 
            // delayScrollBar
            // 
            this.delayScrollBar.ActualMaximum = ((int)(0));
            this.delayScrollBar.ArrowDownArea = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.delayScrollBar.ArrowLeftArea = new System.Drawing.Rectangle(0, 0, 28, 31);
            this.delayScrollBar.ArrowRightArea = new System.Drawing.Rectangle(211, 0, 28, 31);
            this.delayScrollBar.ArrowSizePercent = 0.12D;
            this.delayScrollBar.ArrowUpArea = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.delayScrollBar.BarArea = new System.Drawing.Rectangle(28, 0, 183, 31);
            this.delayScrollBar.CurrentValue = double.NaN;
            this.delayScrollBar.FullScaleValue = 0;
            this.delayScrollBar.HorizontalScrollImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_lower_scroll_40x1;
            this.delayScrollBar.LargeChangeDecimal = new decimal(new int[] {
            100,
            0,
            0,
            65536});
            this.delayScrollBar.LeftArrowClickImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_left_arrow_40x40_sel;
            this.delayScrollBar.LeftArrowImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_left_arrow_40x40;
            this.delayScrollBar.Location = new System.Drawing.Point(14, 46);
            this.delayScrollBar.MaximumDecimal = new decimal(new int[] {
            1000,
            0,
            0,
            65536});
            this.delayScrollBar.MinimumDecimal = new decimal(new int[] {
            0,
            0,
            0,
            65536});
            this.delayScrollBar.Name = "delayScrollBar";
            this.delayScrollBar.RightArrowClickImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_right_arrow_40x40_sel;
            this.delayScrollBar.RightArrowImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_right_arrow_40x40;
            this.delayScrollBar.Size = new System.Drawing.Size(239, 31);
            this.delayScrollBar.SmallChangeDecimal = new decimal(new int[] {
            10,
            0,
            0,
            65536});
            this.delayScrollBar.TabIndex = 8;
            this.delayScrollBar.ThumbArea = new System.Drawing.Rectangle(28, 0, 36, 31);
            this.delayScrollBar.ThumbIdle = global::Dortatro.Scope.Presentation.Properties.Resources.uni_nav_bar_large_button_70x40_up;
            this.delayScrollBar.ThumbSizeMinimum = 36;
            this.toolTip.SetToolTip(this.delayScrollBar, "Move trigger delay manually");
            this.delayScrollBar.UseSystemTheme = false;
            this.delayScrollBar.ValueDecimal = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // levelScrollBar
            // 
            this.levelScrollBar.ActualMaximum = ((int)(0));
            this.levelScrollBar.ArrowDownArea = new System.Drawing.Rectangle(0, 194, 31, 26);
            this.levelScrollBar.ArrowLeftArea = new System.Drawing.Rectangle(0, 0, 18, 16);
            this.levelScrollBar.ArrowRightArea = new System.Drawing.Rectangle(62, 0, 18, 16);
            this.levelScrollBar.ArrowSizePercent = 0.12D;
            this.levelScrollBar.ArrowUpArea = new System.Drawing.Rectangle(0, 0, 31, 26);
            this.levelScrollBar.BarArea = new System.Drawing.Rectangle(0, 26, 31, 168);
            this.levelScrollBar.CurrentValue = double.NaN;
            this.levelScrollBar.DownArrowClickImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_down_arrow_40x40_sel;
            this.levelScrollBar.DownArrowImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_down_arrow_40x40;
            this.levelScrollBar.FullScaleValue = 0;
            this.levelScrollBar.LargeChange = 51;
            this.levelScrollBar.LargeChangeDecimal = new decimal(new int[] {
            51,
            0,
            0,
            0});
            this.levelScrollBar.Location = new System.Drawing.Point(12, 40);
            this.levelScrollBar.MaximumDecimal = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.levelScrollBar.Minimum = -1;
            this.levelScrollBar.MinimumDecimal = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.levelScrollBar.Name = "levelScrollBar";
            this.levelScrollBar.Orientation = System.Windows.Forms.ScrollOrientation.VerticalScroll;
            this.levelScrollBar.Size = new System.Drawing.Size(31, 220);
            this.levelScrollBar.SmallChangeDecimal = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.levelScrollBar.TabIndex = 4;
            this.levelScrollBar.TabStop = false;
            this.levelScrollBar.Tag = "0";
            this.levelScrollBar.ThumbArea = new System.Drawing.Rectangle(0, 27, 30, 36);
            this.levelScrollBar.ThumbIdle = global::Dortatro.Scope.Presentation.Properties.Resources.uni_nav_bar_large_button_70x40_up;
            this.levelScrollBar.ThumbSizeMinimum = 36;
            this.toolTip.SetToolTip(this.levelScrollBar, "Move trigger level manually");
            this.levelScrollBar.UpArrowClickImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_up_arrow_40x40_sel;
            this.levelScrollBar.UpArrowImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_up_arrow_40x40;
            this.levelScrollBar.UseSystemTheme = false;
            this.levelScrollBar.ValueDecimal = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.levelScrollBar.VerticalScrollImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_scroll_1x40_gradient;
            // 
            // negativeButton
            // 
            this.negativeButton.BackColor = System.Drawing.SystemColors.Control;
            this.negativeButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.negativeButton.Image = global::Dortatro.Scope.Presentation.Properties.Resources.SCOPE_ICON_CH_SLOPE_NEGATIVE;
            this.negativeButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.negativeButton.Location = new System.Drawing.Point(19, 48);
            this.negativeButton.Name = "negativeButton";
            this.negativeButton.Size = new System.Drawing.Size(100, 23);
            this.negativeButton.TabIndex = 1;
            this.negativeButton.Tag = "";
            this.toolTip.SetToolTip(this.negativeButton, "Select negative slope");
            // 
            // positiveButton
            // 
            this.positiveButton.BackColor = System.Drawing.SystemColors.Control;
            this.positiveButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.positiveButton.Image = global::Dortatro.Scope.Presentation.Properties.Resources.SCOPE_ICON_CH_SLOPE_POSITIVE;
            this.positiveButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.positiveButton.Location = new System.Drawing.Point(19, 19);
            this.positiveButton.Name = "positiveButton";
            this.positiveButton.Size = new System.Drawing.Size(100, 23);
            this.positiveButton.TabIndex = 0;
            this.positiveButton.Tag = "";
            this.toolTip.SetToolTip(this.positiveButton, "Select positive slope");
            // 
            // backButton
            // 
            this.backButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.backButton.Location = new System.Drawing.Point(12, 303);
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(75, 25);
            this.backButton.TabIndex = 5;
            this.backButton.Text = "&Back";
            this.backButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.backButton, "Closes the window");
            // 
            // sourceGroup
            // 
            this.sourceGroup.Controls.Add(this.noneButton);
            this.sourceGroup.Controls.Add(this.cylinderButton);
            this.sourceGroup.Controls.Add(this.trace4Button);
            this.sourceGroup.Controls.Add(this.trace3Button);
            this.sourceGroup.Controls.Add(this.trace2Button);
            this.sourceGroup.Controls.Add(this.trace1Button);
            this.sourceGroup.Location = new System.Drawing.Point(10, 6);
            this.sourceGroup.Name = "sourceGroup";
            this.sourceGroup.Size = new System.Drawing.Size(128, 194);
            this.sourceGroup.TabIndex = 0;
            this.sourceGroup.TabStop = false;
            this.sourceGroup.Text = "Source";
            // 
            // modeGroup
            // 
            this.modeGroup.Controls.Add(this.manualButton);
            this.modeGroup.Controls.Add(this.autoButton);
            this.modeGroup.Location = new System.Drawing.Point(144, 6);
            this.modeGroup.Name = "modeGroup";
            this.modeGroup.Size = new System.Drawing.Size(138, 77);
            this.modeGroup.TabIndex = 1;
            this.modeGroup.TabStop = false;
            this.modeGroup.Text = "Mode";
            // 
            // slopeGroup
            // 
            this.slopeGroup.Controls.Add(this.negativeButton);
            this.slopeGroup.Controls.Add(this.positiveButton);
            this.slopeGroup.Location = new System.Drawing.Point(144, 123);
            this.slopeGroup.Name = "slopeGroup";
            this.slopeGroup.Size = new System.Drawing.Size(138, 77);
            this.slopeGroup.TabIndex = 2;
            this.slopeGroup.TabStop = false;
            this.slopeGroup.Text = "Slope";
            // 
            // delayGroup
            // 
            this.delayGroup.Controls.Add(this.delayScrollBar);
            this.delayGroup.Controls.Add(this.delayValueDisplay);
            this.delayGroup.Location = new System.Drawing.Point(10, 203);
            this.delayGroup.Name = "delayGroup";
            this.delayGroup.Size = new System.Drawing.Size(272, 91);
            this.delayGroup.TabIndex = 4;
            this.delayGroup.TabStop = false;
            this.delayGroup.Text = "Horizontal";
            // 
            // delayValueDisplay
            // 
            this.delayValueDisplay.AutoSize = true;
            this.delayValueDisplay.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.delayValueDisplay.Location = new System.Drawing.Point(14, 16);
            this.delayValueDisplay.Name = "delayValueDisplay";
            this.delayValueDisplay.Size = new System.Drawing.Size(64, 13);
            this.delayValueDisplay.TabIndex = 0;
            this.delayValueDisplay.Text = "Delay Value";
            this.delayValueDisplay.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // levelGroup
            // 
            this.levelGroup.Controls.Add(this.scrollbarlevelPanel);
            this.levelGroup.Controls.Add(this.levelScrollBar);
            this.levelGroup.Controls.Add(this.levelValueDisplay);
            this.levelGroup.Location = new System.Drawing.Point(288, 6);
            this.levelGroup.Name = "levelGroup";
            this.levelGroup.Size = new System.Drawing.Size(88, 288);
            this.levelGroup.TabIndex = 3;
            this.levelGroup.TabStop = false;
            this.levelGroup.Text = "Vertical";
            // 
            // scrollbarlevelPanel
            // 
            this.scrollbarlevelPanel.AutoSize = true;
            this.scrollbarlevelPanel.BackColor = System.Drawing.Color.White;
            this.scrollbarlevelPanel.Controls.Add(this.markN1);
            this.scrollbarlevelPanel.Controls.Add(this.markN2);
            this.scrollbarlevelPanel.Controls.Add(this.markN3);
            this.scrollbarlevelPanel.Controls.Add(this.markN4);
            this.scrollbarlevelPanel.Controls.Add(this.markN5);
            this.scrollbarlevelPanel.Controls.Add(this.markP5);
            this.scrollbarlevelPanel.Controls.Add(this.markP4);
            this.scrollbarlevelPanel.Controls.Add(this.markP3);
            this.scrollbarlevelPanel.Controls.Add(this.markP2);
            this.scrollbarlevelPanel.Controls.Add(this.markP1);
            this.scrollbarlevelPanel.Controls.Add(this.mark0);
            this.scrollbarlevelPanel.Controls.Add(this.level0);
            this.scrollbarlevelPanel.Controls.Add(this.levelP5);
            this.scrollbarlevelPanel.Controls.Add(this.levelN5);
            this.scrollbarlevelPanel.Location = new System.Drawing.Point(48, 48);
            this.scrollbarlevelPanel.Name = "scrollbarlevelPanel";
            this.scrollbarlevelPanel.Size = new System.Drawing.Size(35, 207);
            this.scrollbarlevelPanel.TabIndex = 3;
            // 
            // markN1
            // 
            this.markN1.BackColor = System.Drawing.SystemColors.ControlText;
            this.markN1.Location = new System.Drawing.Point(0, 119);
            this.markN1.Name = "markN1";
            this.markN1.Size = new System.Drawing.Size(5, 1);
            this.markN1.TabIndex = 61;
            // 
            // markN2
            // 
            this.markN2.BackColor = System.Drawing.SystemColors.ControlText;
            this.markN2.Location = new System.Drawing.Point(0, 139);
            this.markN2.Name = "markN2";
            this.markN2.Size = new System.Drawing.Size(5, 1);
            this.markN2.TabIndex = 60;
            // 
            // markN3
            // 
            this.markN3.BackColor = System.Drawing.SystemColors.ControlText;
            this.markN3.Location = new System.Drawing.Point(0, 158);
            this.markN3.Name = "markN3";
            this.markN3.Size = new System.Drawing.Size(5, 1);
            this.markN3.TabIndex = 59;
            // 
            // markN4
            // 
            this.markN4.BackColor = System.Drawing.SystemColors.ControlText;
            this.markN4.Location = new System.Drawing.Point(1, 176);
            this.markN4.Name = "markN4";
            this.markN4.Size = new System.Drawing.Size(5, 1);
            this.markN4.TabIndex = 58;
            // 
            // markN5
            // 
            this.markN5.BackColor = System.Drawing.SystemColors.ControlText;
            this.markN5.Location = new System.Drawing.Point(0, 195);
            this.markN5.Name = "markN5";
            this.markN5.Size = new System.Drawing.Size(5, 1);
            this.markN5.TabIndex = 57;
            // 
            // markP5
            // 
            this.markP5.BackColor = System.Drawing.SystemColors.ControlText;
            this.markP5.Location = new System.Drawing.Point(0, 8);
            this.markP5.Name = "markP5";
            this.markP5.Size = new System.Drawing.Size(5, 1);
            this.markP5.TabIndex = 56;
            // 
            // markP4
            // 
            this.markP4.BackColor = System.Drawing.SystemColors.ControlText;
            this.markP4.Location = new System.Drawing.Point(0, 27);
            this.markP4.Name = "markP4";
            this.markP4.Size = new System.Drawing.Size(5, 1);
            this.markP4.TabIndex = 55;
            // 
            // markP3
            // 
            this.markP3.BackColor = System.Drawing.SystemColors.ControlText;
            this.markP3.Location = new System.Drawing.Point(0, 45);
            this.markP3.Name = "markP3";
            this.markP3.Size = new System.Drawing.Size(5, 1);
            this.markP3.TabIndex = 54;
            // 
            // markP2
            // 
            this.markP2.BackColor = System.Drawing.SystemColors.ControlText;
            this.markP2.Location = new System.Drawing.Point(0, 64);
            this.markP2.Name = "markP2";
            this.markP2.Size = new System.Drawing.Size(5, 1);
            this.markP2.TabIndex = 53;
            // 
            // markP1
            // 
            this.markP1.BackColor = System.Drawing.SystemColors.ControlText;
            this.markP1.Location = new System.Drawing.Point(0, 83);
            this.markP1.Name = "markP1";
            this.markP1.Size = new System.Drawing.Size(5, 1);
            this.markP1.TabIndex = 52;
            // 
            // mark0
            // 
            this.mark0.BackColor = System.Drawing.SystemColors.ControlText;
            this.mark0.Location = new System.Drawing.Point(0, 102);
            this.mark0.Name = "mark0";
            this.mark0.Size = new System.Drawing.Size(5, 1);
            this.mark0.TabIndex = 51;
            // 
            // level0
            // 
            this.level0.AutoSize = true;
            this.level0.BackColor = System.Drawing.Color.White;
            this.level0.Location = new System.Drawing.Point(6, 95);
            this.level0.Name = "level0";
            this.level0.Size = new System.Drawing.Size(13, 13);
            this.level0.TabIndex = 50;
            this.level0.Text = "0";
            this.level0.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // levelP5
            // 
            this.levelP5.AutoSize = true;
            this.levelP5.BackColor = System.Drawing.Color.White;
            this.levelP5.Location = new System.Drawing.Point(6, 3);
            this.levelP5.Name = "levelP5";
            this.levelP5.Size = new System.Drawing.Size(19, 13);
            this.levelP5.TabIndex = 49;
            this.levelP5.Text = "20";
            this.levelP5.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // levelN5
            // 
            this.levelN5.AutoSize = true;
            this.levelN5.BackColor = System.Drawing.Color.White;
            this.levelN5.Location = new System.Drawing.Point(6, 188);
            this.levelN5.Name = "levelN5";
            this.levelN5.Size = new System.Drawing.Size(22, 13);
            this.levelN5.TabIndex = 34;
            this.levelN5.Text = "-20";
            this.levelN5.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // levelValueDisplay
            // 
            this.levelValueDisplay.AutoSize = true;
            this.levelValueDisplay.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.levelValueDisplay.Location = new System.Drawing.Point(4, 20);
            this.levelValueDisplay.Name = "levelValueDisplay";
            this.levelValueDisplay.Size = new System.Drawing.Size(63, 13);
            this.levelValueDisplay.TabIndex = 0;
            this.levelValueDisplay.Text = "Level Value";
            this.levelValueDisplay.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // exitButton
            // 
            this.exitButton.Location = new System.Drawing.Point(297, 304);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(75, 25);
            this.exitButton.TabIndex = 6;
            this.exitButton.Text = "&Exit";
            this.exitButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // TriggerFormLS
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(378, 341);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.delayGroup);
            this.Controls.Add(this.levelGroup);
            this.Controls.Add(this.slopeGroup);
            this.Controls.Add(this.modeGroup);
            this.Controls.Add(this.sourceGroup);
            this.Controls.Add(this.backButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TriggerFormLS";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Trigger Setup";
            this.sourceGroup.ResumeLayout(false);
            this.modeGroup.ResumeLayout(false);
            this.slopeGroup.ResumeLayout(false);
            this.delayGroup.ResumeLayout(false);
            this.delayGroup.PerformLayout();
            this.levelGroup.ResumeLayout(false);
            this.levelGroup.PerformLayout();
            this.scrollbarlevelPanel.ResumeLayout(false);
            this.scrollbarlevelPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        #endregion
    }
}
