/*
 * Presents a small fixed dialog for the ignition-scope trigger. It lets the user step the trigger
 * cylinder up or down and move a vertical scroll bar to set the trigger level, and it forwards
 * each change to IScopeBusinessSettingsCommands. The caller supplies SettingsCommands, GraphSize
 * and ColorSettings and then assigns ScopeSettings. That setter sizes the level bar from the
 * associated trace, shows or enables the groups for the selected trigger, lays out buttons and
 * colors on first use, and refreshes the cylinder display. Levels move between the trace's signed
 * range and the bar's zero-based range by adding or subtracting the trace's full-scale value, with
 * the sign flipped for non-inverted traces. The form can be dragged by its body, and its center is
 * saved as screen percentages on closing and restored on layout.
 */
namespace Dortatro.Scope.Presentation
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Dortatro.Scope.Business.Interfaces;
    using Dortatro.Scope.Common.Library;
    using Dortatro.Scope.Presentation.Properties;

    /// <summary>
    /// For Trigger selection for Ignition scope
    /// </summary>
    public class TriggerFormIS : Form
    {
        /// <summary>
        /// Allowed Point Offset
        /// </summary>
        private const int AllowedPointOffset = 3;

        /// <summary>
        /// Button Horizontal Spacing
        /// </summary>
        private const int ButtonHorizontalSpacing = 15;

        /// <summary>
        /// Flag to indicate if form is closing
        /// </summary>
        private bool formClosing;

        /// <summary>
        /// Flag to indicate if form is disposing
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Flag to indicate if setting scroll bar is setting value
        /// </summary>
        private bool settingScrollBarValue;

        /// <summary>
        /// Flag to indicate if form is loaded
        /// </summary>
        private bool formLoaded;

        /// <summary>
        /// Flag to indicate if close button has been clicked
        /// </summary>
        private bool showExit;

        /// <summary>
        /// The Selected Cylinder Index
        /// </summary>
        private int selectedCylinderIndex;

        /// <summary>
        /// The settings commands
        /// </summary>
        private IScopeBusinessSettingsCommands settingsCommands;

        /// <summary>
        /// The scope settings
        /// </summary>
        private ScopeSettings scopeSettings;

        /// <summary>
        /// Size of the Graph control
        /// </summary>
        private Size graphSize;

        /// <summary>
        /// Cyclinder List
        /// </summary>
        private string[] cylinderList;

        /// <summary>
        /// Enumerated type to indicate if the cylinder is increment or decrement
        /// </summary>
        private enum CylinderType
        {
            /// <summary>
            /// Tells ChangeCylinder to step to the next higher cylinder number, clamped at the last
            /// list entry.
            /// </summary>
            Increment,
            /// <summary>
            /// Tells ChangeCylinder to step to the next lower cylinder number, clamped at the first
            /// list entry.
            /// </summary>
            Decrement
        }

        /// <summary>
        /// Flag to indicate mouse is dragging
        /// </summary>
        private bool dragging;

        /// <summary>
        /// Point coordinate of mouse position
        /// </summary>
        private Point pointClicked;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// The tool tip
        /// </summary>
        private ToolTip toolTip;

        /// <summary>
        /// The back (OK) button
        /// </summary>
        private Button backButton;

        /// <summary>
        /// The cylinder increment button
        /// </summary>
        private Button cylinderIncrementButton;

        /// <summary>
        /// The cylinder decrement button
        /// </summary>
        private Button cylinderDecrementButton;

        /// <summary>
        /// The cylinder display
        /// </summary>
        private TextBox cylinderDisplay;

        /// <summary>
        /// The cylinder label
        /// </summary>
        private Label cylinderLabel;

        /// <summary>
        /// The cylinder group
        /// </summary>
        private GroupBox cylinderGroup;

        /// <summary>
        /// The level group
        /// </summary>
        private GroupBox levelGroup;

        /// <summary>
        /// The level value display
        /// </summary>
        private Label levelValueDisplay;

        /// <summary>
        /// The exit button
        /// </summary>
        private Button exitButton;

        /// <summary>
        /// The level scroll bar
        /// </summary>
        private PercentageScrollBar levelScrollBar;

        /// <summary>
        /// Initializes a new instance of the TriggerFormIS class.        
        /// </summary>
        /// <param name="showExit">To show or hide the close button</param>
        public TriggerFormIS(bool showExit)
        {
            // Kept so that SetupForm can decide, on the first ScopeSettings assignment, whether to
            // show Exit beside OK or to hide Exit and center OK.
            this.showExit = showExit;
            this.InitializeComponent();
            this.SetLocalizedText();
            // The wait cursor stays until OnFormLoad resets it to the default.
            this.Cursor = Cursors.WaitCursor;
            this.Icon = Resources.TitleBar_TriggerSetupIcon;
            this.DoubleBuffered = true;
            this.Load += this.OnFormLoad;
            this.FormClosing += this.OnFormClosing;
            this.Layout += this.OnFormLayout;
            // These three mouse handlers together let the user drag the form by its client area.
            this.MouseDown += this.OnFormMouseDown;
            this.MouseUp += this.OnFormMouseUp;
            this.MouseMove += this.OnFormMouseMove;
            // All four buttons share one handler, which tells them apart by the Name set in
            // InitializeComponent.
            this.backButton.Click += this.ButtonClickHandler;
            this.exitButton.Click += this.ButtonClickHandler;
            this.cylinderIncrementButton.Click += this.ButtonClickHandler;
            this.cylinderDecrementButton.Click += this.ButtonClickHandler;
            this.levelScrollBar.Scroll += this.PercentageVScrollBarHandler;            
        }

        /// <summary>
        /// Button handler
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument</param>
        private void ButtonClickHandler(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            // Dispatch is by the designer Name string, so renaming a button there also needs the
            // matching case renamed here; any other name throws.
            switch (((Button)sender).Name)
            {                
                case "backButton":
                    this.DialogResult = DialogResult.OK;
                    // OnFormClosing sets formClosing before calling this handler, so Close is
                    // skipped when the form is already closing rather than being entered again.
                    if (!this.formClosing)
                    {
                        this.Close();
                    }

                    break;
                case "exitButton":
                    // Cancel lets the code that shows the dialog tell an Exit press apart from OK.
                    this.DialogResult = DialogResult.Cancel;
                    if (!this.formClosing)
                    {
                        this.Close();
                    }

                    break;                
                case "cylinderIncrementButton":
                    this.ChangeCylinder(TriggerFormIS.CylinderType.Increment);
                    break;
                case "cylinderDecrementButton":
                    this.ChangeCylinder(TriggerFormIS.CylinderType.Decrement);
                    break;
                default:
                    throw new Exception("Invalid Button Name");
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Percentage VScrollBar Handler
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument</param>
        private void PercentageVScrollBarHandler(object sender, EventArgs e)
        {
            // The cast assumes that only PercentageScrollBar controls are wired to this handler.
            PercentageScrollBar vScrollBar = (PercentageScrollBar)sender;
            Trace workingTrace;

            // settingScrollBarValue is true while UpdateScrollBarValues writes the bar, so those
            // writes are not sent back as a new level. The handler also needs a selected trigger
            // and a sweep.
            if (this.settingScrollBarValue == false && this.scopeSettings.Triggers.SelectedTrigger != null && this.scopeSettings.Sweep != null)
            {
                double newTriggerLevel = 0.0;
                switch (vScrollBar.Name)
                {
                    case "levelScrollBar":
                        workingTrace = this.GetAssociatedTrace();
                        if (workingTrace != null)
                        {
                            // Calculate the target value relative to unity gain
                            newTriggerLevel = this.levelScrollBar.CurrentValue - workingTrace.Scale.FullScaleValue;
                            // Undoes the mapping in UpdateScrollBarValues: with a full-scale value
                            // of 5 and the bar at 3, 3 - 5 = -2, and for a non-inverted trace the
                            // sign flips to give a level of 2.
                            if (workingTrace.Inverted.Value == false)
                            {
                                newTriggerLevel = -newTriggerLevel;
                            }

                            // Only increment and decrement actions send a level; other action
                            // types reported by the bar send nothing.
                            if (vScrollBar.ActionType == PercentageScrollBar.ChangeType.Decrement ||
                                vScrollBar.ActionType == PercentageScrollBar.ChangeType.Increment)
                            {
                                this.MoveTriggerLevel(newTriggerLevel);
                            }
                        }

                        break;
                    default:
                        throw new Exception("Invalid PercentageScrollBar Name");
                }
            }
        }

        /// <summary>
        /// Form loading event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument</param>
        private void OnFormLoad(object sender, EventArgs e)
        {
            // Font and start position are applied at load; OnFormLayout then sets the location
            // explicitly.
            this.Font = CommonFont.GetDefaultFont();
            this.StartPosition = FormStartPosition.CenterScreen;
            // Ends the wait cursor set in the constructor.
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Form closing handler
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument</param>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // FormClosing is a terminal event and can be called arbitrarily so we use our
            // own method for consistency
            if (this.DialogResult != DialogResult.OK && this.DialogResult != DialogResult.Cancel)
            {
                // A close that came from neither button, so DialogResult is still neither OK nor
                // Cancel, is handled as an OK press. The flag makes ButtonClickHandler skip its
                // own Close call.
                this.formClosing = true;
                this.ButtonClickHandler(this.backButton, null);
            }

            // Save form location
            double xPercent;
            double yPercent;
            
            Point locationPoint = this.Location;
            // Stores the form's center as a percentage of the screen, rounded to four places. For
            // example, screen width 1920, Location.X 800 and Width 277 give (800 + 138.5) * 100 /
            // 1920 = 48.8802.
            xPercent = Math.Round((((locationPoint.X + (this.Width / 2F)) * 100) / Screen.GetBounds(this).Width), 4);
            yPercent = Math.Round((((this.Location.Y + (this.Height / 2F)) * 100) / Screen.GetBounds(this).Height), 4);
            // The key matches the one OnFormLayout reads, so the next layout restores this
            // position.
            ScopeConfiguration.Instance.SetFormCenterLocationPercent("TriggerFormIS", xPercent, yPercent);
        }

        /// <summary>
        /// Sets the location of the form.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument</param>
        private void OnFormLayout(object sender, LayoutEventArgs e)
        {
            // Center the form on the screen unless a saved center location exists
            int newPositionX = Screen.GetBounds(this).Width / 2 - this.Width / 2;
            // The default is the centered position, computed with integer division: screen height
            // 1080 and form height 296 give 540 - 148 = 392.
            int newPositionY = Screen.GetBounds(this).Height / 2 - this.Height / 2;
            double xCenterPercent;
            double yCenterPercent;

            ScopeConfiguration.Instance.GetFormCenterLocationPercent("TriggerFormIS", out xCenterPercent, out yCenterPercent);
            // A saved position is used only when both percentages are non-negative; otherwise the
            // centered position stands.
            if (xCenterPercent >= 0 && yCenterPercent >= 0)
            {
                // Reverses the save in OnFormClosing: 48.8802 * 1920 / 100 = 938.49984, minus 277
                // / 2 = 138 by integer division, gives 800.49984, which is truncated to 800.
                newPositionX = (int)(((xCenterPercent * Screen.GetBounds(this).Width) / 100) - (this.Width / 2));
                newPositionY = (int)(((yCenterPercent * Screen.GetBounds(this).Height) / 100) - (this.Height / 2));
            }

            // BoundsSpecified.Location limits the change to position, although width and height
            // are also passed. The handler runs on every Layout event, so the form is put back at
            // this position each time layout is performed.
            this.SetBounds(newPositionX, newPositionY, this.Width, this.Height, BoundsSpecified.Location);
        }

        /// <summary>
        /// Activates cursor to move form
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument</param>
        private void OnFormMouseDown(object sender, MouseEventArgs e)
        {
            // Records the press point in client coordinates; OnFormMouseMove keeps this point
            // under the cursor while dragging.
            this.Cursor = Cursors.NoMove2D;
            this.dragging = true;
            this.pointClicked = new Point(e.X, e.Y);
        }

        /// <summary>
        /// Deactivates cursor to move form
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument</param>
        private void OnFormMouseUp(object sender, MouseEventArgs e)
        {
            // Ends dragging, so later mouse moves without a press do not move the form.
            this.dragging = false;
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Moves form location based on mouse cursor
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument</param>
        private void OnFormMouseMove(object sender, MouseEventArgs e)
        {
            // Check if pixels exceeded allowed offset
            if (Math.Abs(e.X - this.pointClicked.X) >= AllowedPointOffset ||
                Math.Abs(e.Y - this.pointClicked.Y) >= AllowedPointOffset)
            {
                // The form moves only once the cursor is at least AllowedPointOffset (3) pixels
                // from the press point on either axis, so a plain click does not nudge the form.
                if (this.dragging == true)
                {
                    // Get current mouse position
                    Point newLocation = this.PointToScreen(new Point(e.X, e.Y));
                    // Subtracting the press offset keeps the grabbed spot under the cursor: a
                    // press at (40, 10) with the cursor at screen (500, 300) puts the form at
                    // (460, 290).
                    newLocation.Offset(-this.pointClicked.X, -this.pointClicked.Y);
                    this.Location = newLocation;
                }
            }
        }

        /// <summary>
        /// Gets Disposed flag
        /// </summary>
        public bool Disposed
        {
            // True once Dispose has run, whether or not disposing was true.
            get
            {
                return this.disposed;
            }
        }

        /// <summary>
        /// Sets Settings Commands
        /// </summary>
        public IScopeBusinessSettingsCommands SettingsCommands
        {
            // MoveTriggerLevel checks this for null, but ChangeCylinder uses it directly, so it
            // must be set before the cylinder buttons are used.
            set
            {
                this.settingsCommands = value;
            }
        }

        /// <summary>
        /// Sets Scope Settings
        /// </summary>
        public ScopeSettings ScopeSettings
        {
            set
            {
                this.Cursor = Cursors.WaitCursor;
                this.scopeSettings = value;
                // Scroll-bar setup and group visibility run only when the settings have a sweep
                // and GraphSize has a non-zero width, so GraphSize must be set before this
                // property for them to take effect.
                if (this.scopeSettings.Sweep != null)
                {
                    if (this.graphSize.Width != 0)
                    {
                        this.SetupScrollBars();
                        this.UpdateScrollBarValues();
                        // Assumes a selected trigger exists, since its properties are read without
                        // a null check.
                        Trigger trg = this.scopeSettings.Triggers.SelectedTrigger;
                        // Hiding the level group removes the scroll bar for triggers without level
                        // support. The two enabled flags let a trigger lock either control while
                        // it stays visible.
                        if (trg.IsSupportedLevel == true)
                        {
                            this.levelGroup.Show();
                        }
                        else
                        {
                            this.levelGroup.Hide();
                        }

                        this.cylinderGroup.Enabled = trg.IsModifiableCylinderNumber;
                        this.levelGroup.Enabled = trg.IsModifiableLevel;
                    }
                }

                // Runs on the first assignment only: SetupForm and SetFormColors run once, so
                // ColorSettings must be set before the first assignment to be applied.
                if (!this.formLoaded)
                {
                    this.SetupForm();
                    this.SetFormColors();
                    this.formLoaded = true;
                }

                // Runs on every assignment, so the cylinder text and arrow states follow the new
                // settings.
                this.DisplaySettings();
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Gets or sets Color Settings
        /// </summary>
        public ColorSettings ColorSettings { get; set; }

        /// <summary>
        /// Sets the size of the graph control
        /// </summary>
        public Size GraphSize
        {
            set
            {
                // Only stored here; it is read when ScopeSettings is assigned, for the width check
                // and for the range set in SetupScrollBars.
                this.graphSize = value;
            }
        }

        /// <summary>
        /// Changes the cylinder in the combo box
        /// </summary>
        /// <param name="typ">Cylinder Type</param>
        private void ChangeCylinder(CylinderType typ)
        {
            // The index is clamped to the list bounds rather than wrapping, so pressing past
            // either end sends the first or last cylinder again.
            if (typ == CylinderType.Increment)
            {
                this.selectedCylinderIndex += 1;
                if (this.selectedCylinderIndex >= this.cylinderList.Length)
                {
                    this.selectedCylinderIndex = this.cylinderList.Length - 1;
                }
            }
            else
            {
                this.selectedCylinderIndex -= 1;
                if (this.selectedCylinderIndex < 0)
                {
                    this.selectedCylinderIndex = 0;
                }
            }

            // Converts the list entry back to a number, so index 2 sends cylinder 3. The text box
            // and arrow states are not touched here; DisplayCylinder recomputes them when
            // ScopeSettings is assigned.
            this.settingsCommands.SetTriggerCylinderNumber(new TriggerCylinder(uint.Parse(this.cylinderList[this.selectedCylinderIndex])));
        }

        /// <summary>
        /// Display Cylinder on the text field
        /// </summary>
        private void DisplayCylinder()
        {
            // Create the cylinder selection
            this.cylinderList = new string[(int)this.scopeSettings.Ignition.NumberOfCylinders];
            // With four cylinders the list holds "1" to "4", and index i holds cylinder i + 1.
            for (int i = 0; i < (int)this.scopeSettings.Ignition.NumberOfCylinders; i++)
            {
                this.cylinderList[i] = (i + 1).ToString();
            }

            // Display the cylinder selection
            this.selectedCylinderIndex = (int)this.scopeSettings.Triggers.SelectedTrigger.CylinderNumber.Value - 1;
            // The trigger's one-based cylinder number becomes a zero-based index, so cylinder 3
            // gives index 2. The number must lie between 1 and the cylinder count for this lookup.
            this.cylinderDisplay.Text = this.cylinderList[this.selectedCylinderIndex];

            // The arrows are disabled at the ends. With four cylinders, index 3 disables increment
            // and index 0 disables decrement; with a single cylinder both are disabled.
            if (this.selectedCylinderIndex >= this.cylinderList.Length - 1)
            {
                this.cylinderIncrementButton.Enabled = false;
            }
            else
            {
                this.cylinderIncrementButton.Enabled = true;
            }

            if (this.selectedCylinderIndex <= 0)
            {
                this.cylinderDecrementButton.Enabled = false;
            }
            else
            {
                this.cylinderDecrementButton.Enabled = true;
            }
        }

        /// <summary>
        /// Displays settings on the Trigger Form screen
        /// </summary>
        private void DisplaySettings()
        {            
            // Only the cylinder is refreshed here; the level bar and its label are refreshed by
            // UpdateScrollBarValues.
            this.DisplayCylinder();
        }

        /// <summary>
        /// Moves the trigger level
        /// </summary>
        /// <param name="value">Triggle Level value</param>
        private void MoveTriggerLevel(double value)
        {
            // No command is sent without a selected trigger or without SettingsCommands.
            if (this.scopeSettings.Triggers.SelectedTrigger != null)
            {
                TriggerLevel triggerLevel = new TriggerLevel(value);
                if (this.settingsCommands != null)
                {
                    this.Cursor = Cursors.WaitCursor;
                    this.settingsCommands.SetTriggerLevel(triggerLevel);
                    this.Cursor = Cursors.Default;                    
                }
            }
        }

        /// <summary>
        /// Sets the localized text.
        /// </summary>
        private void SetLocalizedText()
        {
            // Resource strings replace the designer's default texts. This runs from the
            // constructor right after InitializeComponent, which creates these controls.
            this.cylinderGroup.Text = Dortatro.Scope.Presentation.Properties.Resources.TriggerFormIS_CylinderGroupText;
            this.cylinderLabel.Text = Dortatro.Scope.Presentation.Properties.Resources.TriggerFormIS_CylinderLabelText;
            this.levelGroup.Text = Dortatro.Scope.Presentation.Properties.Resources.TriggerFormIS_LevelGroupText;
            this.backButton.Text = Dortatro.Scope.Presentation.Properties.Resources.TriggerFormIS_BackButtonText;
            this.exitButton.Text = Dortatro.Scope.Presentation.Properties.Resources.TriggerFormIS_ExitButtonText;
            this.toolTip.SetToolTip(this.backButton, Dortatro.Scope.Presentation.Properties.Resources.TriggerFormIS_BackButtonToolTip);
            this.toolTip.SetToolTip(this.exitButton, Dortatro.Scope.Presentation.Properties.Resources.TriggerFormIS_ExitButtonToolTip);
        }

        /// <summary>
        /// Sets the Title based on ScopeType on the Title Bar
        /// </summary>
        private void SetTitle()
        {
            // The title is the scope's own title and the trigger title joined by " - "; any other
            // scope type throws.
            switch (this.scopeSettings.ScopeType)
            {
                case ScopeType.ScopeType_LabScope:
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
                    throw new Exception("Invalid Scope Type");
            }
        }

        /// <summary>
        /// Sets up the form in the screen
        /// </summary>
        private void SetupForm()
        {
            // Resets the index; DisplayCylinder, which runs after SetupForm in the ScopeSettings
            // setter, then sets it from the trigger.
            this.selectedCylinderIndex = 0;
            // Unlike the setter's branch, these run without checking the sweep or GraphSize.
            this.SetupScrollBars();
            this.UpdateScrollBarValues();
            this.SetTitle();
            if (this.showExit)
            {
                // Places OK and Exit symmetrically about the center. With Width 280, OK's left
                // edge is 140 - 7 - 75 = 58 and Exit's is 147, leaving 14 pixels between them
                // because 15 / 2 is 7 in integer division.
                this.backButton.Left = this.Width / 2 - ButtonHorizontalSpacing / 2 - this.backButton.Width;
                this.exitButton.Left = this.Width / 2 + ButtonHorizontalSpacing / 2;
            }
            else
            {
                // Without Exit, OK is centered alone: 140 - 37 = 103 for Width 280.
                this.backButton.Left = this.Width / 2 - this.backButton.Width / 2;
                this.exitButton.Visible = false;
            }
        }

        /// <summary>
        /// Setup scroll bars
        /// </summary>
        private void SetupScrollBars()
        {
            Trace workingTrace = this.GetAssociatedTrace();

            // With no trace, or with a zero full-scale value, the bar keeps its previous range.
            if (workingTrace != null && workingTrace.Scale.FullScaleValue != 0)
            {
                // By making the value 2x the actual scale, we can adjust the scale at 
                // runtime and not have to adjust the scroll bar
                levelScrollBar.FullScaleValue = 2.0 * workingTrace.Scale.FullScaleValue;
                // The bar's integer range is twice the graph height, for example 0 to 400 for a
                // 200-pixel graph. Its value scale is twice the trace's full scale, and a level of
                // zero maps to a CurrentValue equal to the full-scale value.
                levelScrollBar.Minimum = 0;
                levelScrollBar.ActualMaximum = 2 * this.graphSize.Height;
                levelScrollBar.Maximum = 2 * this.graphSize.Height;
            }
        }

        /// <summary>
        /// Updates the scroll bar values
        /// </summary>
        private void UpdateScrollBarValues()
        {
            Trigger trigger = this.scopeSettings.Triggers.SelectedTrigger;
            Trace workingTrace;
            // Number of decimal places passed to FormatLevel.
            int mvDecimalPlaces = 2;
            double triggerLevel = trigger.Level.Value;

            // Stays raised for the writes below, so PercentageVScrollBarHandler ignores any Scroll
            // event they cause; it is cleared at the end.
            this.settingScrollBarValue = true;
            workingTrace = this.GetAssociatedTrace();
            if (workingTrace != null)
            {
                // The trigger is based on unity gain.  This gives us the offset from unity
                if (workingTrace.Inverted.Value == false)
                {
                    triggerLevel = -triggerLevel;
                }

                // Maps the signed level into the bar's zero-based range: a full scale of 5 and a
                // level of 2 on a non-inverted trace give -2 + 5 = 3.
                this.levelScrollBar.CurrentValue = triggerLevel + workingTrace.Scale.FullScaleValue;
            }
            else
            {
                this.levelScrollBar.CurrentValue = 0;
            }

            if (workingTrace != null)
            {
                // The label formats the level after the sign change above and appends the trace's
                // unit.
                this.levelValueDisplay.Text = workingTrace.Scale.FormatLevel(triggerLevel, mvDecimalPlaces) + " " + workingTrace.Scale.UnitString;
            }
            else
            {
                // Without a trace, the level is shown with grouping and two decimals; for example,
                // 1234.5 becomes 1,234.50 in an English culture.
                this.levelValueDisplay.Text = triggerLevel.ToString("#,##0.00");
            }

            this.settingScrollBarValue = false;
        }

        /// <summary>
        /// Get Associated Trace
        /// </summary> 
        /// <returns>Trace</returns>
        protected Trace GetAssociatedTrace()
        {
            // The trigger's own trace is used when it has one.
            Trace result = this.scopeSettings.Triggers.SelectedTrigger.AssociatedTrace;
            // A missing trace falls back to trace 1 only for the ignition scope with a cylinder
            // source. Otherwise null is returned, and callers skip the level mapping.
            if (result == null && this.scopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope &&
                this.scopeSettings.Triggers.SelectedTrigger.Source.IsCylinder() == true)
            {
                result = this.scopeSettings.Traces[new TraceId(1)];
            }

            return result;
        }

        /// <summary>
        /// Sets Form Colors
        /// </summary>
        private void SetFormColors()
        {
            // Without ColorSettings the designer colors remain, including the white background.
            if (this.ColorSettings != null)
            {
                this.BackColor = this.ColorSettings.FormTabBackColor;
                this.ForeColor = this.ColorSettings.FormForeColor;
                this.backButton.BackColor = this.ColorSettings.FormButtonBackColor;
                this.backButton.ForeColor = this.ColorSettings.FormButtonForeColor;
                this.backButton.UseVisualStyleBackColor = this.ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
                this.exitButton.BackColor = this.ColorSettings.FormButtonBackColor;
                this.exitButton.ForeColor = this.ColorSettings.FormButtonForeColor;
                this.exitButton.UseVisualStyleBackColor = this.ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;                
            }
        }

        /// <summary>
        /// Clean up
        /// </summary>
        /// <param name="disposing">Flag to indicate disposing side</param>
        protected override void Dispose(bool disposing)
        {
            // Handlers are removed only when disposing with a component container already created.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
                this.Load -= this.OnFormLoad;
                this.FormClosing -= this.OnFormClosing;
                this.Layout -= this.OnFormLayout;
                this.backButton.Click -= this.ButtonClickHandler;
                this.exitButton.Click -= this.ButtonClickHandler;                
                this.cylinderIncrementButton.Click -= this.ButtonClickHandler;
                this.cylinderDecrementButton.Click -= this.ButtonClickHandler;
                this.levelScrollBar.Scroll -= this.PercentageVScrollBarHandler;                
            }

            base.Dispose(disposing);
            // Set after the base call, so Disposed reports true even when disposing is false.
            this.disposed = true;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.backButton = new System.Windows.Forms.Button();
            this.cylinderIncrementButton = new System.Windows.Forms.Button();
            this.cylinderDecrementButton = new System.Windows.Forms.Button();
            this.exitButton = new System.Windows.Forms.Button();
            this.levelScrollBar = new PercentageScrollBar();
            this.cylinderDisplay = new System.Windows.Forms.TextBox();
            this.cylinderLabel = new System.Windows.Forms.Label();
            this.cylinderGroup = new System.Windows.Forms.GroupBox();
            this.levelGroup = new System.Windows.Forms.GroupBox();
            this.levelValueDisplay = new System.Windows.Forms.Label();
            this.cylinderGroup.SuspendLayout();
            this.levelGroup.SuspendLayout();
            this.SuspendLayout();

            // backButton
            this.backButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.backButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.backButton.Location = new System.Drawing.Point(12, 220);
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(75, 25);
            this.backButton.TabIndex = 2;
            this.backButton.Text = "&OK";
            this.backButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.backButton, "Closes the window");

            // cylinderIncrementButton
            this.cylinderIncrementButton.Image = global::Dortatro.Scope.Presentation.Properties.Resources.Up;
            this.cylinderIncrementButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cylinderIncrementButton.Location = new System.Drawing.Point(115, 24);
            this.cylinderIncrementButton.Name = "cylinderIncrementButton";
            this.cylinderIncrementButton.Size = new System.Drawing.Size(25, 25);
            this.cylinderIncrementButton.TabIndex = 2;
            this.toolTip.SetToolTip(this.cylinderIncrementButton, "Move to next cylinder");

            // cylinderDecrementButton
            this.cylinderDecrementButton.Image = global::Dortatro.Scope.Presentation.Properties.Resources.Down;
            this.cylinderDecrementButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cylinderDecrementButton.Location = new System.Drawing.Point(115, 55);
            this.cylinderDecrementButton.Name = "cylinderDecrementButton";
            this.cylinderDecrementButton.Size = new System.Drawing.Size(25, 25);
            this.cylinderDecrementButton.TabIndex = 3;
            this.toolTip.SetToolTip(this.cylinderDecrementButton, "Move to previous cylinder");

            // exitButton
            this.exitButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.exitButton.Location = new System.Drawing.Point(180, 220);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(75, 25);
            this.exitButton.TabIndex = 5;
            this.exitButton.Text = "Exit";
            this.exitButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.exitButton, "Exits from Window");

            // levelScrollBar
            this.levelScrollBar.ActualMaximum = 0;
            this.levelScrollBar.ArrowDownArea = new System.Drawing.Rectangle(0, 126, 31, 24);
            this.levelScrollBar.ArrowLeftArea = new System.Drawing.Rectangle(0, 0, 18, 16);
            this.levelScrollBar.ArrowRightArea = new System.Drawing.Rectangle(62, 0, 18, 16);
            this.levelScrollBar.ArrowSizePercent = 0.165;
            this.levelScrollBar.ArrowUpArea = new System.Drawing.Rectangle(0, 0, 31, 24);
            this.levelScrollBar.BarArea = new System.Drawing.Rectangle(0, 24, 31, 102);
            this.levelScrollBar.CurrentValue = double.NaN;
            this.levelScrollBar.DownArrowClickImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_down_arrow_40x40_sel;
            this.levelScrollBar.DownArrowImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_down_arrow_40x40;
            this.levelScrollBar.FullScaleValue = 0D;
            this.levelScrollBar.LargeChangeDecimal = new decimal(new int[] { 10, 0, 0, 0 });
            this.levelScrollBar.Location = new System.Drawing.Point(25, 44);
            this.levelScrollBar.MaximumDecimal = new decimal(new int[] { 100, 0, 0, 0 });
            this.levelScrollBar.Minimum = -100;
            this.levelScrollBar.MinimumDecimal = new decimal(new int[] { 100, 0, 0, -2147483648 });
            this.levelScrollBar.Name = "levelScrollBar";
            this.levelScrollBar.Orientation = System.Windows.Forms.ScrollOrientation.VerticalScroll;
            this.levelScrollBar.Size = new System.Drawing.Size(31, 150);
            this.levelScrollBar.SmallChangeDecimal = new decimal(new int[] { 1, 0, 0, 0 });
            this.levelScrollBar.TabIndex = 2;
            this.levelScrollBar.TabStop = false;
            this.levelScrollBar.ThumbArea = new System.Drawing.Rectangle(0, 57, 30, 36);
            this.levelScrollBar.ThumbIdle = global::Dortatro.Scope.Presentation.Properties.Resources.uni_nav_bar_large_button_70x40_up;
            this.levelScrollBar.ThumbSizeMinimum = 36;
            this.toolTip.SetToolTip(this.levelScrollBar, "Move trigger level manually");
            this.levelScrollBar.UpArrowClickImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_up_arrow_40x40_sel;
            this.levelScrollBar.UpArrowImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_up_arrow_40x40;
            this.levelScrollBar.UseSystemTheme = false;
            this.levelScrollBar.ValueDecimal = new decimal(new int[] { 0, 0, 0, 0 });
            this.levelScrollBar.ValueMode = CustomScrollbar.ValueModeType.Decimal;
            this.levelScrollBar.VerticalScrollImage = global::Dortatro.Scope.Presentation.Properties.Resources.scroll_bars_scroll_1x40_gradient;

            // cylinderDisplay
            this.cylinderDisplay.BackColor = System.Drawing.SystemColors.Info;
            this.cylinderDisplay.Location = new System.Drawing.Point(69, 41);
            this.cylinderDisplay.Name = "cylinderDisplay";
            this.cylinderDisplay.ReadOnly = true;
            this.cylinderDisplay.Size = new System.Drawing.Size(40, 20);
            this.cylinderDisplay.TabIndex = 1;
            this.cylinderDisplay.TabStop = false;

            // cylinderLabel
            this.cylinderLabel.AutoSize = true;
            this.cylinderLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cylinderLabel.Location = new System.Drawing.Point(19, 44);
            this.cylinderLabel.Name = "cylinderLabel";
            this.cylinderLabel.Size = new System.Drawing.Size(44, 13);
            this.cylinderLabel.TabIndex = 0;
            this.cylinderLabel.Text = "Cylinder";

            // cylinderGroup
            this.cylinderGroup.Controls.Add(this.cylinderLabel);
            this.cylinderGroup.Controls.Add(this.cylinderDecrementButton);
            this.cylinderGroup.Controls.Add(this.cylinderDisplay);
            this.cylinderGroup.Controls.Add(this.cylinderIncrementButton);
            this.cylinderGroup.Location = new System.Drawing.Point(6, 6);
            this.cylinderGroup.Name = "cylinderGroup";
            this.cylinderGroup.Size = new System.Drawing.Size(162, 102);
            this.cylinderGroup.TabIndex = 0;
            this.cylinderGroup.TabStop = false;
            this.cylinderGroup.Text = "Cylinder";

            // levelGroup
            this.levelGroup.Controls.Add(this.levelScrollBar);
            this.levelGroup.Controls.Add(this.levelValueDisplay);
            this.levelGroup.Location = new System.Drawing.Point(174, 6);
            this.levelGroup.Name = "levelGroup";
            this.levelGroup.Size = new System.Drawing.Size(80, 200);
            this.levelGroup.TabIndex = 4;
            this.levelGroup.TabStop = false;
            this.levelGroup.Text = "Vertical";

            // levelValueDisplay
            this.levelValueDisplay.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.levelValueDisplay.Location = new System.Drawing.Point(9, 24);
            this.levelValueDisplay.Name = "levelValueDisplay";
            this.levelValueDisplay.Size = new System.Drawing.Size(63, 13);
            this.levelValueDisplay.TabIndex = 0;
            this.levelValueDisplay.Text = "Level Value";
            this.levelValueDisplay.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // TriggerFormIS
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(261, 257);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.levelGroup);
            this.Controls.Add(this.cylinderGroup);
            this.Controls.Add(this.backButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TriggerFormIS";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Trigger Setup";
            this.cylinderGroup.ResumeLayout(false);
            this.cylinderGroup.PerformLayout();
            this.levelGroup.ResumeLayout(false);
            this.levelGroup.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
