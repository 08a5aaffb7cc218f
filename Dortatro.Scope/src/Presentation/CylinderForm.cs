/*
 * A Windows Forms dialog that shows cylinder numbers as a vertical column of SelectedButton
 * controls and writes the clicked number straight to SettingsCommands. The caller picks a mode
 * (trigger cylinder or ignition cylinder count) and whether Exit is shown. ColorSettings should be
 * assigned before ScopeSettings, because the ScopeSettings setter builds the buttons once and
 * highlights the current value. Back closes with OK and Exit closes with Cancel, while any other
 * close goes through the Back path. The form can be dragged by its client area, and its center is
 * stored as a percentage of the screen under "CylinderForm" on close and restored on layout.
 */
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Properties;

namespace Dortatro.Scope.Presentation
{
    using System;

    /// <summary>
    /// Cylinder form to display ignition cylinder or trigger cylinder
    /// </summary>
    public class CylinderForm : Form
    {
        #region ENUM
        /// <summary>
        /// Chooses what the buttons edit: trigger mode lists 1 to NumberOfCylinders and calls
        /// SetTriggerCylinderNumber, and ignition mode lists Ignition.GetCylinders() and calls
        /// SetIgnitionNumberOfCylinders.
        /// </summary>
        public enum DisplayCylinder
        {
            DisplayCylinder_TriggerCylinder,
            DisplayCylinder_IgnitionCylinder
        }
        #endregion ENUM

        #region Constants
        /// <summary>
        /// Layout used by SetupForm: the first button sits at (6, 19) inside cylinderGroup, and
        /// each later one is 29 pixels lower, so button tops run 19, 48, 77 and so on.
        /// </summary>
        private const int ButtonStartLocationX = 6;
        private const int ButtonStartLocationY = 19;
        private const int ButtonVerticalSize = 25;
        private const int ButtonVerticalSpacing = 29;
        /// <summary>
        /// Button width, also used in the form's minimum width calculation in SetupForm.
        /// </summary>
        private const int ButtonHorizontalSize = 75;
        private const int ButtonHorizontalSpacing = 10;
        /// <summary>
        /// Drag threshold in pixels, checked on either axis in OnFormMouseMove.
        /// </summary>
        private const int AllowedPointOffset = 3;
        /// <summary>
        /// Tab index of the first cylinder button; each later button gets one more, within
        /// cylinderGroup's own tab order.
        /// </summary>
        private const int StartingTabIndex = 2;
        #endregion Constants

        #region Members
        /// <summary>
        /// Set by OnFormClosing before it runs the Back path, so that ButtonClickHandler does not
        /// call Close while the form is already closing.
        /// </summary>
        private bool formClosing;
        private bool disposed;
        private bool dragging;
        private Point pointClicked;
        /// <summary>
        /// Holds the Text of the highlighted button. ButtonClickHandler compares it with the
        /// clicked button's Tag string to ignore a click on the cylinder already chosen.
        /// </summary>
        private string selected = string.Empty;   // cash selected cylinder for verification

        private bool showExit;
        private DisplayCylinder displayCylinder;
        /// <summary>
        /// Becomes true after the first non-null ScopeSettings assignment; later assignments are
        /// then ignored entirely, so buttons are built only once.
        /// </summary>
        private bool formLoaded;

        private System.ComponentModel.IContainer components;
        private GroupBox cylinderGroup;
        private Button backButton;
        private ToolTip toolTip;
        private Button exitButton;
        #endregion Members

        #region Constructor
        /// <summary>
        /// Constructor for the form setup
        /// </summary>
        /// <param name="displayCylinder"></param>
        /// <param name="showExit"></param>
        public CylinderForm(DisplayCylinder displayCylinder, bool showExit)
        {
            // The wait cursor set here stays until OnFormLoad restores the default.
            this.displayCylinder = displayCylinder;

            this.Cursor = Cursors.WaitCursor;

            this.showExit = showExit;

            // Must run before SetLocalizedText and the event subscriptions below, which use the
            // controls it creates.
            InitializeComponent();
            SetLocalizedText();

            this.Icon = Dortatro.Scope.Presentation.Properties.Resources.TitleBar_ChannelSetupIcon;
            this.Load += OnFormLoad;

            this.MouseDown += OnformMouseDown;
            this.MouseUp += OnFormMouseUp;
            this.MouseMove += OnFormMouseMove;

            this.FormClosing += OnFormClosing;
            this.Layout += OnFormLayout;

            // register the events
            this.backButton.Click += ButtonClickHandler;
            this.exitButton.Click += ButtonClickHandler;
        }

        private void ButtonClickHandler(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            // The first eight characters identify the source: "backButt" from backButton,
            // "exitButt" from exitButton, and "cylinder" from names such as "cylinder4" made in
            // SetupForm.
            string name = ((Button)sender).Name.Substring(0, 8);
            uint ignitionCylinder;

            switch (name)
            {
                case "backButt":
                    // OK marks the Back path; OnFormClosing checks for OK or Cancel to tell
                    // whether a button has already set the result.
                    this.DialogResult = DialogResult.OK;
                    if (!formClosing)
                    {
                        Close();
                    }
                    break;

                case "exitButt":
                    this.DialogResult = DialogResult.Cancel;
                    if (!formClosing)
                    {
                        Close();
                    }
                    break;

                case "cylinder":
                    // Tag and Text are both set from the same uint in SetupForm, so clicking "4"
                    // while "4" is held does nothing.
                    if (this.selected != ((SelectedButton)sender).Tag.ToString())
                    {
                        // All highlights are cleared first, because DisplaySelCylinder only sets a
                        // match and never clears the others. SettingsCommands must be assigned
                        // before a cylinder is clicked.
                        ResetSelectedButtons();
                        this.selected = ((SelectedButton)sender).Text;
                        DisplaySelCylinder(this.selected);

                        // Text is always the decimal form of a uint set in SetupForm. The value is
                        // passed to the settings as soon as the button is clicked, before the
                        // dialog closes: the trigger cylinder or the ignition's cylinder count.
                        ignitionCylinder = Convert.ToUInt32(this.selected);
                        if (this.displayCylinder == DisplayCylinder.DisplayCylinder_TriggerCylinder)
                        {
                            this.SettingsCommands.SetTriggerCylinderNumber(new TriggerCylinder(ignitionCylinder));
                        }
                        else
                        {
                            this.SettingsCommands.SetIgnitionNumberOfCylinders(ignitionCylinder);
                        }
                    }
                    break;

                // The cursor is restored here because the throw skips the reset at the end of the
                // method.
                default:
                    this.Cursor = Cursors.Default;
                    throw new Exception("Invalid Button Name");
            }

            this.Cursor = Cursors.Default;
        }

        #region Form events

        private void OnFormLoad(object sender, EventArgs e)
        {
            // Ends the wait cursor started in the constructor and applies the shared default font.
            this.Font = CommonFont.GetDefaultFont();
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Cursor = Cursors.Default;
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // A close with neither OK nor Cancel, such as from the title bar's close box, is
            // treated as Back: the result becomes OK, and formClosing keeps the handler from
            // calling Close again.
            if (DialogResult != DialogResult.OK && DialogResult != DialogResult.Cancel)
            {
                this.formClosing = true;
                this.ButtonClickHandler(this.backButton, null);
            }

            double x;
            double y;

            // Stores the form's center as a percentage of the screen, rounded to four places.
            // Example: Location.X 800, Width 200, screen width 1920 gives (800 + 100) * 100 / 1920
            // = 46.875.
            x = Math.Round(((Location.X + Width / 2f) * 100f) / Screen.GetBounds(this).Width, 4);
            y = Math.Round(((Location.Y + Height / 2f) * 100f) / Screen.GetBounds(this).Height, 4);

            ScopeConfiguration.Instance.SetFormCenterLocationPercent("CylinderForm", x, y);
        }

        private void OnFormLayout(object sender, LayoutEventArgs e)
        {
            int X;
            int Y;

            double x;
            double y;

            // Default position: centered on the screen.
            X = Screen.GetBounds(this).Width / 2 - Width / 2;
            Y = Screen.GetBounds(this).Height / 2 - Height / 2;

            ScopeConfiguration.Instance.GetFormCenterLocationPercent("CylinderForm", out x, out y);
            // A negative percentage on either axis keeps the screen-centered default.
            if ((x >= 0) && (y >= 0))
            {
                // Inverse of the calculation in OnFormClosing: 46.875 * 1920 / 100 - 100 = 800,
                // which recovers the stored Location.X.
                X = (int)(x * Screen.GetBounds(this).Width / 100.0 - Width / 2);
                Y = (int)(y * Screen.GetBounds(this).Height / 100.0 - Height / 2);
            }

            // This runs on every Layout event, so each layout pass places the form at the position
            // stored at the last close, or at the screen center; only the location changes.
            this.SetBounds(X, Y, this.Width, this.Height, BoundsSpecified.Location);
        }

        #region Mouse events
        // Handled the mouse event to DRAG the form
        private void OnformMouseDown(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.NoMove2D;
            this.dragging = true;
            // The press point is in client coordinates and becomes the offset kept between cursor
            // and form while dragging.
            this.pointClicked = new Point(e.X, e.Y);
        }

        private void OnFormMouseUp(object sender, MouseEventArgs e)
        {
            this.dragging = false;
            this.Cursor = Cursors.Default;
        }

        private void OnFormMouseMove(object sender, MouseEventArgs e)
        {
            // The form moves only after the cursor has moved at least AllowedPointOffset pixels on
            // either axis since the press.
            if (((Math.Abs(e.X - this.pointClicked.X) >= AllowedPointOffset) || (Math.Abs(e.Y - this.pointClicked.Y) >= AllowedPointOffset)) &&
                this.dragging)
            {
                // The cursor position is converted to screen coordinates, then the press offset is
                // subtracted so the grabbed point stays under the cursor. Example: a press at (10,
                // 5) with the cursor now at screen (500, 300) moves the form to (490, 295).
                Point point = this.PointToScreen(new Point(e.X, e.Y));
                point.Offset(-this.pointClicked.X, -this.pointClicked.Y);
                this.Location = point;
            }
        }
        #endregion Mouse events
        #endregion Form events

        #endregion Constructor

        #region Properties

        /// <summary>
        /// True once Dispose has run, whether it was called with disposing true or false.
        /// </summary>
        public bool Disposed
        {
            get { return this.disposed; }
        }

        /// <summary>
        /// IScopeBusinessSettingsCommands interface
        /// </summary>
        public IScopeBusinessSettingsCommands SettingsCommands { get; set; }

        /// <summary>
        /// settings to determine visibilty of items on panel, parameters, trigger and uiMode settings
        /// </summary>
        public ScopeSettings ScopeSettings
        {
            // Write-only; null is ignored, and nothing happens once formLoaded is true.
            set
            {
                ScopeSettings _scopeSettings = value;

                if (_scopeSettings != null && this.formLoaded == false)
                {
                    switch (this.displayCylinder)
                    {
                        case DisplayCylinder.DisplayCylinder_IgnitionCylinder:
                            {
                                // Setup the form only once
                                if (!this.formLoaded)
                                {
                                    // Ignition mode: buttons come from GetCylinders, and the one
                                    // matching NumberOfCylinders is highlighted.
                                    SetupForm(_scopeSettings.Ignition.GetCylinders());
                                    SetFormColors();
                                    this.formLoaded = true;
                                }

                                // Display the currently selected cylinder
                                DisplaySelCylinder(_scopeSettings.Ignition.NumberOfCylinders.ToString());
                                break;
                            }
                        case DisplayCylinder.DisplayCylinder_TriggerCylinder:
                            {
                                // Create the uint array for all of the cylinders in the ignition
                                uint[] cylinders = new uint[_scopeSettings.Ignition.NumberOfCylinders];
                                for (uint x = 0; x < cylinders.Length; ++x)
                                {
                                    cylinders[x] = x + 1;
                                }

                                // Setup the form only once
                                if (!this.formLoaded)
                                {
                                    SetupForm(cylinders);
                                    SetFormColors();
                                    this.formLoaded = true;
                                }
                                // Display the currently selected cylinder
                                DisplaySelCylinder(_scopeSettings.SelectedTriggers.CylinderNumber.Value.ToString());
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// setting color parameters for the users setup
        /// </summary>
        public ColorSettings ColorSettings
        {
            get;
            set;
        }

        #endregion Properties

        #region PROTECTED METHODS
        # region DisplaySelCylinder
        /// <summary>
        /// find the matching cylinder on the form and sets the radio button to be selected.
        /// </summary>
        /// <param name="selectedCylinder">the cylinder number to be set on the form</param>
        protected void DisplaySelCylinder(string selectedCylinder)
        {
            // Matches the argument against each button's Tag string and highlights the first match
            // only. If nothing matches, no button changes and selected keeps its old value.
            foreach (Control control in cylinderGroup.Controls)
            {
                if (control is SelectedButton)
                {
                    if (((SelectedButton)control).Tag != null && (((SelectedButton)control).Tag.ToString() == selectedCylinder))
                    {
                        ((SelectedButton)control).Selected = true;
                        this.selected = ((SelectedButton)control).Text; // capture selected cylinder
                        break;  // found one so we dont have to keep looping
                    }
                }
            }
        }
        # endregion

        #region ResetSelectedButtons
        /// <summary>
        /// Reset all buttons on the form to a non-selected state.
        /// </summary>
        private void ResetSelectedButtons()
        {
            // Only SelectedButton controls are touched; ButtonClickHandler calls this before
            // highlighting a new choice.
            foreach (Control control in cylinderGroup.Controls)
            {
                if (control is SelectedButton)
                {
                    ((SelectedButton)control).Selected = false;
                }
            }
        }
        #endregion
        # endregion

        #region PRIVATE METHODS

        #region SetLocalizedText
        /// <summary>
        /// Method to update the localizable string values
        /// </summary>
        private void SetLocalizedText()
        {
            // Replaces the designer's fixed texts with values from the resource file.
            this.backButton.Text = Resources.CylinderForm_BackButtonText;
            this.exitButton.Text = Resources.CylinderForm_ExitButtonText;

            // Set the ToolTip Strings
            this.toolTip.SetToolTip(this.backButton, Resources.CylinderForm_BackButtonToolTip);
            this.toolTip.SetToolTip(this.exitButton, Resources.CylinderForm_ExitButtonToolTip);
        }
        #endregion SetLocalizedText

        #region SetupForm
        /// <summary>
        /// created the cylinder form base on the sent array of cylinders
        /// </summary>
        /// <param name="cylinders"></param>
        protected void SetupForm(uint[] cylinders)
        {
            // Called once, from the ScopeSettings setter, while cylinderGroup is still empty, so
            // its control count equals the number of buttons made here.
            SelectedButton button = null;
            int x = ButtonStartLocationX;
            int y = ButtonStartLocationY;
            int tabIndex = StartingTabIndex;

            // setup the cylinder radio button information
            for (int i = 0; i < cylinders.Length; ++i)
            {
                button = new SelectedButton();
                button.AutoSize = true;
                button.Location = new Point(x, y);
                button.Size = new Size(ButtonHorizontalSize, ButtonVerticalSize);
                button.TabStop = true;
                button.TabIndex = tabIndex++;
                // The "cylinder" prefix is what ButtonClickHandler switches on, and the uint Tag
                // is what DisplaySelCylinder matches by its string form.
                button.Name = "cylinder" + cylinders[i].ToString();
                button.Text = cylinders[i].ToString();
                button.Tag = cylinders[i];  // save the actual cylinder index

                // Without ColorSettings the buttons keep their default colors, so ColorSettings
                // has to be assigned before ScopeSettings.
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

                this.cylinderGroup.Controls.Add(button);
                button.Click += ButtonClickHandler;
                y += ButtonVerticalSpacing;
            }

            // Resize the form to fit the cylinder buttons
            int formMinimumWidthRequired = (this.cylinderGroup.Left * 2) + 20 + ButtonHorizontalSize;
            int buttonMinimumWidthRequired;
            if (this.showExit)
            {
                // With Exit shown, the bottom buttons need 36 + 75 + 75 = 186 at designer sizes;
                // with Back alone they need 24 + 75 = 99. The wider of the two results is used.
                buttonMinimumWidthRequired = (this.cylinderGroup.Left * 3) + this.backButton.Width + this.exitButton.Width;
            }
            else
            {
                buttonMinimumWidthRequired = (this.cylinderGroup.Left * 2) + this.backButton.Width;
            }

            // Height is the group's top, the first button offset and 29 pixels per button, plus
            // the space below the group. Example: 4 buttons with the group top at 6 give 6 + 19 +
            // 116 plus that bottom margin.
            int height = this.cylinderGroup.Top + ButtonStartLocationY + (this.cylinderGroup.Controls.Count * ButtonVerticalSpacing) +
                (this.Height - this.cylinderGroup.Bottom);

            this.Size = new Size(Math.Max(formMinimumWidthRequired, buttonMinimumWidthRequired), height);

            // The group is anchored on all sides, so it has already resized with the form here,
            // and each button is centered within its new width.
            foreach (Control control in this.cylinderGroup.Controls)
            {
                control.Left = this.cylinderGroup.Width / 2 - control.Width / 2;
            }

            if (this.showExit)
            {
                // Back and Exit sit 10 pixels apart, centered on the form's midline.
                this.backButton.Left = this.Width / 2 - 5 - this.backButton.Width;
                this.exitButton.Left = this.Width / 2 + 5;
            }
            else
            {
                this.backButton.Left = this.Width / 2 - this.backButton.Width / 2;
                this.exitButton.Visible = false;
            }
            this.selected = String.Empty;       // unselect cylinder until form displays and cylinder readings are obtained
        }  // SetupForm
        #endregion SetupForm

        #region SetFormColors
        /// <summary>
        /// Set the form colors based on the ColorSettings object
        /// </summary>
        private void SetFormColors()
        {
            // Without ColorSettings the designer colors stay.
            if (this.ColorSettings != null)
            {
                this.BackColor = this.ColorSettings.FormBackColor;
                this.ForeColor = this.ColorSettings.FormForeColor;

                this.backButton.BackColor = this.ColorSettings.FormButtonBackColor;
                this.backButton.ForeColor = this.ColorSettings.FormButtonForeColor;
                // Both plain buttons use the not-selected visual style flag.
                this.backButton.UseVisualStyleBackColor = this.ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                this.exitButton.BackColor = this.ColorSettings.FormButtonBackColor;
                this.exitButton.ForeColor = this.ColorSettings.FormButtonForeColor;
                this.exitButton.UseVisualStyleBackColor = this.ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                this.toolTip.BackColor = this.ColorSettings.FormBackColor;
                this.toolTip.ForeColor = this.ColorSettings.FormForeColor;
            }
        }
        #endregion

        #endregion

        # region Destructor

        /// <summary>
        /// Override for Dispose disposing parameter will be false when called from finalizers
        /// </summary>
        /// <param name="disposing">Flag indicating called from IDisposable.Dispose or finalizer</param>
        protected override void Dispose(bool disposing)
        {
            // Handlers are removed only when disposing and components exists; the disposed flag is
            // set in either case.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();

                // Unregister form events
                this.Load -= this.OnFormLoad;
                this.FormClosing -= this.OnFormClosing;
                this.Layout -= this.OnFormLayout;

                //CLEAR MOUNSE EVENTS
                this.MouseDown -= OnformMouseDown;
                this.MouseUp -= OnFormMouseUp;
                this.MouseMove -= OnFormMouseMove;

                // Unregister button events
                this.backButton.Click -= ButtonClickHandler;
                this.exitButton.Click -= ButtonClickHandler;

                // Removes the Click handlers that SetupForm attached to each cylinder button.
                foreach (Control control in this.cylinderGroup.Controls)
                {
                    control.Click -= ButtonClickHandler;
                }
            }
            base.Dispose(disposing);

            disposed = true;
        }
        # endregion

        # region Initialize Components
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cylinderGroup = new System.Windows.Forms.GroupBox();
            this.backButton = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.exitButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cylinderGroup
            // 
            this.cylinderGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cylinderGroup.Location = new System.Drawing.Point(12, 6);
            this.cylinderGroup.Name = "cylinderGroup";
            this.cylinderGroup.Size = new System.Drawing.Size(147, 373);
            this.cylinderGroup.TabIndex = 1;
            this.cylinderGroup.TabStop = false;
            // 
            // backButton
            // 
            this.backButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.backButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.backButton.Location = new System.Drawing.Point(12, 394);
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(75, 25);
            this.backButton.TabIndex = 0;
            this.backButton.Text = "Back";
            this.backButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // exitButton
            // 
            this.exitButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.exitButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.exitButton.Location = new System.Drawing.Point(93, 394);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(75, 25);
            this.exitButton.TabIndex = 2;
            this.exitButton.Text = "Exit";
            this.exitButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // CylinderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(173, 431);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.cylinderGroup);
            this.Controls.Add(this.backButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ShowIcon = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ControlBox = true;
            this.Name = "CylinderForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Cylinders";
            this.ResumeLayout(false);

        }
        # endregion

    }
}
