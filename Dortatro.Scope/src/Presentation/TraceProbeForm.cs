/*
 * Presents a dialog for choosing the probe used by one trace from the supported probes in the
 * scope settings. Assigning ScopeSettings builds a grid of probe buttons on the first assignment
 * only, sizes the form around it, and highlights the button whose text matches the trace's current
 * probe; both steps read the trace id, so Id is expected to be set first, and ColorSettings must
 * be set before it for the colors to apply. Clicking a probe button records its tag and pushes
 * that probe through SettingsCommands, while Back and Exit close the dialog with OK or Cancel. The
 * form's center is saved as screen percentages on closing and restored on every layout pass.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Properties;


namespace Dortatro.Scope.Presentation
{
    public class TraceProbeForm : Form
    {
        #region Private Members

        /// <summary>
        /// Probe buttons stack downward until this many are in a column, then the next button
        /// starts at the top of a new column.
        /// </summary>
        private const Int32 MaxButtonsPerColumn = 9;
        private const Int32 ButtonVerticalSpacing = 29;
        /// <summary>
        /// Added to x when a column wraps; the final left edge of each button is recomputed later
        /// from the widest button, so this value alone does not set the column pitch.
        /// </summary>
        private const Int32 ButtonHorizontalSpacing = 15;
        private const Int32 ButtonStartLocationX = 6;
        private const Int32 ButtonStartLocationY = 19;
        /// <summary>
        /// Probe buttons take tab indexes from here upward, after the designer's back button (0),
        /// group (1) and exit button (2).
        /// </summary>
        private const Int32 StartingTabIndex = 3;
        private const Int32 ButtonGraphicWidth = 20;       
        /// <summary>
        /// Minimum movement in pixels, on either axis, before a drag moves the window.
        /// </summary>
        private const int AllowedPointOffset = 3;

        /// <summary>
        /// Set when OnFormClosing routes an unfinished close through the Back path, so that
        /// ButtonClickHandler does not call Close on a form that is already closing.
        /// </summary>
        private bool formClosing;
        /// <summary>
        /// Set at the end of Dispose and exposed through Disposed.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Guards the one-time button construction in the ScopeSettings setter; later assignments
        /// only refresh the highlight.
        /// </summary>
        private bool formLoaded;
        private bool showExit;
        private ScopeSettings scopeSettings;
        private TraceId id;
        private Boolean dragging;
        /// <summary>
        /// Mouse-down position in client coordinates, used both as the drag threshold origin and as
        /// the grab offset while moving.
        /// </summary>
        private Point pointClicked;

        private ToolTip toolTip;
        private Button backButton;
        private GroupBox probeGroup;
        private Button exitButton;

        /// <summary>
        /// Tag, which is the probe name, of the highlighted probe button, or empty when none
        /// matches; it is used as the key into scopeSettings.Probes.
        /// </summary>
        private String selected = String.Empty;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public TraceProbeForm(Boolean showExit)
        {
            // Stored now but read only in SetupForm, where it decides whether the exit button is
            // shown and how the bottom row is laid out.
            this.showExit = showExit;

            // The wait cursor stays until OnFormLoad resets it.
            Cursor = Cursors.WaitCursor;      

            InitializeComponent();

            // Runs after InitializeComponent because it overwrites the designer's text and
            // tooltips for the back and exit buttons.
            SetLocalizedText();

            Icon = Resources.TitleBar_ChannelSetupIcon;

            Load += OnFormLoad;
            MouseDown += OnFormMouseDown;
            MouseUp += OnFormMouseUp;
            MouseMove += OnFormMouseMove;
            FormClosing += OnFormClosing;
            Layout += OnFormLayout;
            // Back and exit share one handler that dispatches on the button name; probe buttons
            // are attached to it as SetupForm creates them.
            backButton.Click += ButtonClickHandler;

            exitButton.Click += ButtonClickHandler;
        }

        #endregion Constructor

        #region Button Click methods

        /// <summary>
        /// The methods handles all button-click events
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        void ButtonClickHandler(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor; 

            // Dispatches on the first five characters of the button name: "backButton" gives
            // "backB", "exitButton" gives "exitB", and probe buttons named "probe" plus the probe
            // name give "probe".
            switch (((Button)sender).Name.Substring(0,5))
            {
                case "backB":
                    DialogResult = DialogResult.OK;
                    // When this runs from OnFormClosing, formClosing is already true, so only the
                    // result is set and Close is not called again.
                    if (!formClosing) Close();                    
                    break;

                case "exitB":
                    DialogResult = DialogResult.Cancel;
                    if (!formClosing) Close();
                    break;

                case "probe":
                    // Clicking the probe that is already selected does nothing, so no repeated
                    // command is sent.
                    if (selected != ((SelectedButton)sender).Tag.ToString())
                    {
                        // Clears every probe button's highlight before recording the new tag;
                        // SetProbe reads selected, so the assignment must come before it.
                        ResetSelectedButtons();
                        selected = ((SelectedButton)sender).Tag.ToString();
                        SetProbe();                        
                    }
                    break;

                default:
                    throw new Exception("Invalid Button Name");
            }
            Cursor = Cursors.Default; 
        }

        #endregion

        #region Form Event Handlers

        /// <summary>
        /// Sets the font
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnFormLoad(object sender, EventArgs e)
        {
            Font = CommonFont.GetDefaultFont();
            // Resets the wait cursor set in the constructor; the form's actual position is applied
            // by OnFormLayout.
            StartPosition = FormStartPosition.CenterScreen;
            Cursor = Cursors.Default; 
        }

        /// <summary>
        /// Save the form center location
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // A close that leaves DialogResult as neither OK nor Cancel is handled as a Back
            // click, which sets OK; formClosing is raised first so the handler skips its own Close
            // call.
            if (DialogResult != DialogResult.OK && DialogResult != DialogResult.Cancel)
            {
                formClosing = true;
                ButtonClickHandler(backButton, null);
            }

            // This code saves the current position of the form.
            Double xPercentage;
            Double yPercentage;
            Point p = Location;

            // Center as a percentage of the screen, rounded to four places; for example, X 300 and
            // width 462 give a center of 531, and on a 1600-pixel-wide screen 531 * 100 / 1600 =
            // 33.1875.
            xPercentage = Math.Round(((p.X + this.Width / 2f) * 100) / System.Windows.Forms.Screen.GetBounds(this).Width, 4);
            yPercentage = Math.Round(((Location.Y + this.Height / 2f) * 100) / System.Windows.Forms.Screen.GetBounds(this).Height, 4);
            // Stored under the fixed key "TraceProbeForm", which OnFormLayout reads back.
            ScopeConfiguration.Instance.SetFormCenterLocationPercent("TraceProbeForm", xPercentage, yPercentage);
        }

        /// <summary>
        /// This method is responsible for moving the form to the users last saved center location.
        /// </summary>
        /// <param name="e">LayoutEventArgs</param>
        void OnFormLayout(object sender, LayoutEventArgs e)
        {
            int xLoc, yLoc;
            Double xCenterLocation, yCenterLocation;
            // Default position centers the form on the screen it occupies.
            xLoc = System.Windows.Forms.Screen.GetBounds(this).Width / 2 - this.Width / 2;
            yLoc = System.Windows.Forms.Screen.GetBounds(this).Height / 2 - this.Height / 2;

            ScopeConfiguration.Instance.GetFormCenterLocationPercent("TraceProbeForm", out xCenterLocation, out yCenterLocation);
            // A negative value from the configuration leaves the screen-centered default; both
            // values must be zero or more for the saved position to be used.
            if (xCenterLocation >= 0 && yCenterLocation >= 0)
            {
                // Reverses the saved percentage; for example, 33.1875 * 1600 / 100 = 531, minus
                // half of a 462 width gives a left edge of 300.
                xLoc = (int)((xCenterLocation * System.Windows.Forms.Screen.GetBounds(this).Width / 100) - this.Width / 2);
                yLoc = (int)((yCenterLocation * System.Windows.Forms.Screen.GetBounds(this).Height / 100) - this.Height / 2);
            }
            // Runs on every Layout event, so each layout pass moves the form back to the saved or
            // centered location.
            this.SetBounds(xLoc, yLoc, this.Width, this.Height, BoundsSpecified.Location);
        }

        /// <summary>
        /// Dragging the form...track when the user is dragging the form.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseEventArgs</param>
        void OnFormMouseDown(object sender, MouseEventArgs e)
        {
            // Only presses on the form's own surface start a drag; the grab point is kept in
            // client coordinates.
            Cursor = Cursors.NoMove2D;
            this.dragging = true;
            this.pointClicked = new Point(e.X, e.Y);        
        }

        void OnFormMouseUp(object sender, MouseEventArgs e)
        {
            this.dragging = false;
            Cursor = Cursors.Default;
        }

        void OnFormMouseMove(object sender, MouseEventArgs e)
        {
            // Either axis must move at least AllowedPointOffset pixels before the window follows, so
            // a plain click does not nudge it.
            if (((Math.Abs(e.X - this.pointClicked.X) >= AllowedPointOffset) || 
                  (Math.Abs(e.Y - this.pointClicked.Y) >= AllowedPointOffset)) && dragging)
            {
                // The cursor's screen position, shifted back by the grab point, becomes the new
                // form location so the form follows the pointer.
                Point pointMoveTo = this.PointToScreen(new Point(e.X, e.Y));
                pointMoveTo.Offset(-this.pointClicked.X, -this.pointClicked.Y);
                this.Location = pointMoveTo;
            }           
        }

        #endregion Form Event Handlers

        #region Public Members

        /// <summary>
        /// Get the form Disposed flag
        /// </summary>
       public Boolean Disposed
        {
            get { return disposed; }
        }

        /// <summary>
        /// Get/Set the commands for the form
        /// </summary>
        public IScopeBusinessSettingsCommands SettingsCommands { get; set; }

        /// <summary>
        /// Set the scope settings for the form.
        /// </summary>
        public ScopeSettings ScopeSettings
        {
            set
            {
                Cursor = Cursors.WaitCursor;

                scopeSettings = value;
                
                // Buttons and colors are set up only on the first assignment, so ColorSettings
                // assigned later does not recolor existing buttons.
                if (!formLoaded)
                {
                    SetupForm();
                    SetFormColors();
                    formLoaded = true;
                }

                // Every assignment refreshes the highlight from the trace's current probe.
                DisplayProbeSetting();

                Cursor = Cursors.Default;
            }
        }

        public ColorSettings ColorSettings { get; set; }

       /// <summary>
       /// Set the id for the form
       /// </summary>
        public TraceId Id
        {            
            set
            {
                id = value;
                // Puts the trace id value into the title; SetupForm later replaces this title with
                // its own on the first ScopeSettings assignment.
                Text = Resources.TraceProbeFormText.Replace("{0}", id.Value.ToString());
            }
        }

       /// <summary>
       /// Get the selected value.
       /// </summary>
        public String SelectedProbe
        {
            // Probe name from the highlighted button's tag, or empty when no button matched.
            get { return selected; }
        }

        #endregion

        #region Private Methods

        private void DisplayProbeSetting()
        {
            // Matches a button's text against the trace's current probe name and takes the first
            // match; if none matches, selected stays empty and nothing is highlighted.
            ResetSelectedButtons();
            selected = String.Empty;
            foreach (Control control in probeGroup.Controls)
            {
                if ((control is SelectedButton) && (((SelectedButton)control).Text == scopeSettings.Traces[id].Probe.Name))
                {
                    ((SelectedButton)control).Selected = true;
                    selected = ((SelectedButton)control).Tag.ToString();
                    break;
                }
            }
        }

        private void ResetSelectedButtons()
        {
            foreach (Control control in probeGroup.Controls)
            {
                if (control is SelectedButton)
                {
                    ((SelectedButton)control).Selected = false;
                }
            }
        }

        private void SetLocalizedText()
        {
            backButton.Text = Resources.TraceProbeForm_BackButtonText;
            exitButton.Text = Resources.TraceProbeForm_ExitButtonText;

            toolTip.SetToolTip(backButton, Resources.TraceProbeForm_BackButtonToolTip);
            toolTip.SetToolTip(exitButton, Resources.TraceProbeForm_ExitButtonToolTip);
        }

        private void SetupForm()
        {
            Text = Resources.TraceProbeFormTitle.Replace("{0}", id.Value.ToString());

            SelectedButton button = null;

            Int32 x = ButtonStartLocationX;
            Int32 y = ButtonStartLocationY;
            Int32 count = 0;
            Int32 column = 1;
            Int32 tab = StartingTabIndex;
            Int32 maxRowWidth = 0;
            // Unsupported probes get no button and take no position in the grid.
            foreach (TraceProbe probe in scopeSettings.Probes)
            {
                if (probe.IsSupported)
                {
                    button = new SelectedButton();

                    button.AutoSize = true;
                    button.Image = GetProbeGraphic(probe.Type);
                    button.ImageAlign = ContentAlignment.MiddleLeft;
                    button.Location = new Point(x, y);
                    button.TabStop = true;
                    button.TabIndex = tab++;
                    // The "probe" prefix is what ButtonClickHandler dispatches on, and the tag
                    // holds the name used as the key in SetProbe.
                    button.Name = "probe" + probe.Name;
                    button.Tag = probe.Name;                  
                    button.Text = probe.Name;

                    // Button colors are applied only when ColorSettings was assigned before this
                    // runs.
                    if (ColorSettings != null)
                    {
                        button.SelectedBackColor = ColorSettings.FormSelectedButtonBackColor;
                        button.SelectedForeColor = ColorSettings.FormSelectedButtonForeColor;
                        button.SelectedUseVisualStyleBackColor = ColorSettings.FormSelectedButtonUseVisualStyleBackColor;
			
                        button.UnselectedBackColor = ColorSettings.FormNotSelectedButtonBackColor;
                        button.UnselectedForeColor = ColorSettings.FormNotSelectedButtonForeColor;
                        button.UnselectedUseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
                        button.Selected = false;
                    }

                    if (maxRowWidth == 0)
                        maxRowWidth = button.Image.Width;
                    probeGroup.Controls.Add(button);
                    button.Click += ButtonClickHandler;
                    count++;

                    // For example, 20 supported probes put buttons 1 to 9 in column 1 and 10 to 18
                    // in column 2, then 19 and 20 in column 3, ending with count 2 and column 3.
                    if (count == MaxButtonsPerColumn)
                    {
                        y = ButtonStartLocationY;
                        x += ButtonHorizontalSpacing;
                        count = 0;
                        column++;
                    }
                    else
                    {
                        y += ButtonVerticalSpacing;
                    }
                }
            }

            // If the last column filled exactly, as with 18 probes, column was advanced to an
            // empty column, so it is stepped back to 2.
            if (count == 0)
                column--;


            // Finds the widest autosized button, then turns AutoSize off on each control so the
            // common width set below sticks.
            Int32 maxControlWidth = 0;
            foreach (Control control in probeGroup.Controls)
            {
                if (control.Width > maxControlWidth)
                {
                    maxControlWidth = control.Width;
                }

                // This happens after the maximum width of the buttons is determined.
                control.AutoSize = false;
            }

            maxControlWidth += 40;

            // For example, with group left 12, two columns and a padded width of 120: 2 * (12 + 6)
            // + 2 * 120 + 1 * 15 = 291.
            Int32 widthNeeded = 2 * (probeGroup.Left + ButtonStartLocationX) + 
                              column * maxControlWidth + 
                              (column - 1) * ButtonHorizontalSpacing;

            if (column % 2 != 0)
            {
                // This adds some room so that the groupbox can fit on the dialog.  Without this, the width will
                // be slightly smaller, so the groupbox will be an odd size.  The lines for the groupbox will
                // appear to stop to soon.
                widthNeeded += 6;
            }

            Int32 neededControlWidth;

            // Minimum width for the bottom row: both buttons with three margins when exit is
            // shown, or the back button with two margins otherwise.
            if (showExit)
                neededControlWidth = (3 * probeGroup.Left) + backButton.Width + exitButton.Width;
            else
                neededControlWidth = (2 * probeGroup.Left) + backButton.Width;

            Int32 height = probeGroup.Controls[0].Height;
            // Rows are capped at the column height; for example, 20 buttons give 9 rows, so height
            // is group top plus 19 plus 9 * 29 plus the space below the group.
            Int32 numRows = Math.Min(MaxButtonsPerColumn, probeGroup.Controls.Count);
            Int32 heightNeeded = (probeGroup.Top + ButtonStartLocationY) +
                                 (numRows * ButtonVerticalSpacing) +
                                 (this.Height - probeGroup.Bottom);

            // The group box is anchored on all four sides, so it grows or shrinks with this new
            // form size.
            Size = new Size(Math.Max(widthNeeded, neededControlWidth), heightNeeded);
            Int32 rowCount = 1;
            Int32 columnCount = 1;
            // Second pass gives every button the common width and sets only its left edge; the top
            // edges set in the first pass are kept.
            foreach (Control control in probeGroup.Controls)
            {
                control.Width = maxControlWidth;
                if (column == 1)// a single column is centered in the group
                {
                    control.Left = probeGroup.Width / 2 - control.Width / 2;
                }
                else
                {
                    // For example, a button in column 2 with width 120 sits at 6 + 1 * (120 + 15)
                    // = 141.
                    control.Left = ButtonStartLocationX + ((columnCount - 1) * (maxControlWidth + ButtonHorizontalSpacing));
                }
                rowCount++;
                if (rowCount > MaxButtonsPerColumn)
                {
                    columnCount++;
                    rowCount = 1;
                }
            }

            if (showExit)
            {
                // Places the two buttons 7 pixels either side of the form's center, leaving a
                // 14-pixel gap between them.
                backButton.Left = Width / 2 - 7 - backButton.Width;
                exitButton.Left = Width / 2 + 7;
            }
            else
            {
                backButton.Left = Width / 2 - backButton.Width / 2;
                exitButton.Visible = false;
            }

            // Left empty here; the ScopeSettings setter calls DisplayProbeSetting right after,
            // which sets it from the current probe.
            selected = String.Empty;
        }

        /// <summary>
        /// Sets the trace probe of the corresponding button.
        /// </summary>
        private void SetProbe()
        {
            // Without SettingsCommands the choice is only recorded locally; selected must be a key
            // in scopeSettings.Probes, which holds because tags come from probe names.
            if (SettingsCommands != null) 
            {
                SettingsCommands.SetTraceProbe(scopeSettings.Traces[id].Id, scopeSettings.Probes[selected]);
            }
        }

        #endregion
   
        #region Image retrieval

        /// <summary>
        /// This method Returns the correct image for trace probe form
        /// </summary>
        /// <param name="probeType">TraceProbeType</param>
        /// <returns>Image</returns>
        public static Image GetProbeGraphic(TraceProbe.TraceProbeType probeType)
        {
            Image image = null;
            // Maps each probe type to a 16x16 button image; user-defined types and any type not
            // listed fall back to the test-lead image.
            switch (probeType)
            {
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS:
                    image = Properties.Resources.tripoli_button_test_leads_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60:
                    image = Properties.Resources.tripoli_button_mcdwell60_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90:
                    image = Properties.Resources.tripoli_button_mcdwell90_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH:
                    image = Properties.Resources.tripoli_button_inj_pulse_width_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH:
                    image = Resources.tripoli_button_pulse_width_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE:
                    image = Properties.Resources.tripoli_button_dutycycle_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY:
                    image = Properties.Resources.tripoli_button_hz_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_AC_RMS:
                    image = Properties.Resources.tripoli_button_volts_ac_rms_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS_DC_AVE:
                    image = Properties.Resources.tripoli_button_volts_avg_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_VACUUM_100:
                    image = Properties.Resources.tripoli_button_vacuum100_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_100:
                    image = Properties.Resources.tripoli_button_pressure100_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_500:
                    image = Properties.Resources.tripoli_button_pressure500_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_PRESSURE_5000:
                    image = Properties.Resources.tripoli_button_pressure5000_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_20:
                    image = Properties.Resources.tripoli_button_20amp_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_40:
                    image = Properties.Resources.tripoli_button_40amp_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_LOW_AMPS_60:
                    image = Properties.Resources.tripoli_button_60amp_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_IGNITION:
                    image = Properties.Resources.tripoli_button_ignition_probe_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_OHMS:
                    image = Properties.Resources.tripoli_button_ohms_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_DIODE:
                    image = Properties.Resources.tripoli_button_diode_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_USER_DEFINED:
                    image = Resources.tripoli_button_test_leads_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_EEDM506D_TEMPERATURE:
                    image = Resources.tripoli_button_EEDM506D_temperature_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_MT5030_VACUUM:
                    image = Resources.tripoli_button_MT5030_vacuum_16x16;
                    break;
                case TraceProbe.TraceProbeType.PROBE_MT5030_PRESSURE:
                    image = Resources.tripoli_button_MT5030_pressure_16x16;
                    break;

                default:
                    image = Resources.tripoli_button_test_leads_16x16;
                    break;
            }
            return image;
        }

        #endregion Image retrieval

        #region Misc Methods

        private void SetFormColors()
        {
            if (ColorSettings != null)
            {
                BackColor = ColorSettings.FormBackColor;
                ForeColor = ColorSettings.FormForeColor;

                backButton.BackColor = ColorSettings.FormButtonBackColor;
                backButton.ForeColor = ColorSettings.FormButtonForeColor;
                // The back and exit buttons take the not-selected visual-style flag, matching
                // unselected probe buttons.
                backButton.UseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                exitButton.BackColor = ColorSettings.FormButtonBackColor;
                exitButton.ForeColor = ColorSettings.FormButtonForeColor;
                exitButton.UseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
            }
        }

        #endregion

        #region Dispose Method
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">bool</param>
        protected override void Dispose(bool disposing)
        {
            // Handlers are detached only when disposing and the designer container exists, and
            // this happens before the base class disposes the controls.
            if ((disposing) && (components != null))
            {
                components.Dispose();

                // Unregister events
                Load -= OnFormLoad;
                FormClosing -= OnFormClosing;
                Layout -= OnFormLayout;

                backButton.Click -= ButtonClickHandler;
                exitButton.Click -= ButtonClickHandler;

                foreach (Control control in probeGroup.Controls)
                {
                    if (control is SelectedButton)
                    {
                        ((SelectedButton)control).Click -= ButtonClickHandler;
                    }
                }
            }

            base.Dispose(disposing);

            // Set after the base dispose on both paths, so Disposed reports true even when called
            // from a finalizer.
            disposed = true;
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.backButton = new System.Windows.Forms.Button();
            this.exitButton = new System.Windows.Forms.Button();
            this.probeGroup = new System.Windows.Forms.GroupBox();
            this.SuspendLayout();
            // 
            // backButton
            // 
            this.backButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.backButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.backButton.Location = new System.Drawing.Point(12, 287);
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(75, 25);
            this.backButton.TabIndex = 0;
            this.backButton.Text = "&Back";
            this.backButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.backButton, "Closes the window");
            // 
            // exitButton
            // 
            this.exitButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.exitButton.Location = new System.Drawing.Point(375, 287);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(75, 25);
            this.exitButton.TabIndex = 2;
            this.exitButton.Text = "&Exit";
            this.exitButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.exitButton, "Exits Window");
            // 
            // probeGroup
            // 
            this.probeGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.probeGroup.Location = new System.Drawing.Point(12, 12);
            this.probeGroup.Name = "probeGroup";
            this.probeGroup.Size = new System.Drawing.Size(438, 262);
            this.probeGroup.TabIndex = 1;
            this.probeGroup.TabStop = false;
            // 
            // TraceProbeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(462, 324);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.probeGroup);
            this.Controls.Add(this.backButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ShowIcon = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ControlBox = true;
            this.Name = "TraceProbeForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Trace Probe X Setup";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
