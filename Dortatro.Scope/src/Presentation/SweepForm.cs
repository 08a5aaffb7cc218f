/*
 * Shows a fixed-size dialog where the user picks one sweep from a grid of SelectedButton controls,
 * one button for each supported entry in ScopeSettings.Sweeps. The first assignment to
 * ScopeSettings builds and sizes the grid, applies ColorSettings and sets the title. Every
 * assignment refreshes which buttons are modifiable and highlights the current sweep. A click on a
 * new sweep sends it to SettingsCommands. On close, the form's center is saved as a percentage of
 * the screen size, and each layout pass moves the form back to that saved spot or to the screen
 * center; the user can also drag the form by its body.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Properties;
using Dortatro.Scope.Business.Interfaces;

namespace Dortatro.Scope.Presentation
{
    public class SweepForm : Form
    {
        /// <summary>
        /// Max Buttons per column
        /// </summary>
        private const int MaxButtonsPerColumn = 9;
        /// <summary>
        /// Vertical Spacing to be used between the Top of the Form and the first Button
        /// </summary>
        private const int VerticalSpacing = 4;

        /// <summary>
        /// The height of the Button
        /// </summary>
        private const int ButtonHeight = 25;
        /// <summary>
        /// The vertical spacing between 2 buttons vertically
        /// </summary>
        private const int ButtonVerticalSpacing = 29;
        /// <summary>
        /// The Horizontal Spacing between 2 buttons horizontally
        /// </summary>
        private const int ButtonHorizontalSpacing = 15;
        /// <summary>
        /// The Horizontal Spacing between 2 buttons horizontally
        /// </summary>
        private const int ButtonHorizontalSpacingIS = 130;
        /// <summary>
        /// The Starting Left location of the Buttons
        /// </summary>
        private const int ButtonStartLocationX = 12;
        /// <summary>
        /// The starting Top location of the Buttons
        /// </summary>
        private const int ButtonStartLocationY = 19;

        /// <summary>
        /// The Minimum Width of the Form
        /// </summary>
        private const int MinFormWidth = 200;
        /// <summary>
        /// The Minimum Height of the Form
        /// </summary>
        private const int MinFormHeight = 320;
        /// <summary>
        /// The starting TabIndex to be used to start tab for Buttons
        /// </summary>
        private const int StartingTabIndex = 3;

        /// <summary>
        /// The tolerance allowed to start dragging the form 
        /// </summary>
        private const int AllowPointOffset = 3;

        /// <summary>
        /// Set only when the form is closing without an OK or Cancel result, so that
        /// ButtonClickHandler sets the result but does not call Close again from inside
        /// FormClosing.
        /// </summary>
        private bool formClosing;
        private bool disposed;
        /// <summary>
        /// Ensures SetupForm and SetFormColors run only on the first ScopeSettings assignment;
        /// later assignments only refresh the modifiable flags and the highlight.
        /// </summary>
        private bool formLoaded;
        private bool showExit = false;
        private ScopeSettings scopeSettings;

        private bool dragging;
        /// <summary>
        /// Client coordinates of the mouse press; used both as the drag threshold origin and as the
        /// offset that keeps the grabbed point under the cursor.
        /// </summary>
        private Point pointClicked;

        private System.ComponentModel.IContainer components;
        private ToolTip toolTip;
        private GroupBox sweepGroup;
        private Button backButton;
        private Button exitButton;

        /// <summary>
        /// Text of the sweep button currently chosen; empty until DisplaySweepSetting finds a match
        /// or the user clicks a sweep.
        /// </summary>
        private string selected = string.Empty;

        /// <summary>
        /// The wait cursor set here stays until OnFormLoad resets it. The drag handlers are
        /// attached to the form itself, so dragging starts only from the form surface and not from
        /// its child controls.
        /// </summary>
        public SweepForm(bool showExit)
        {
            this.showExit = showExit;
            Cursor = Cursors.WaitCursor;

            InitializeComponent();

            SetLocalizedText();

            this.Icon = Dortatro.Scope.Presentation.Properties.Resources.TitleBar_SweepSetupIcon;

            Load += new EventHandler(OnFormLoad);
            FormClosing += new FormClosingEventHandler(OnFormClosing);
            Layout += new LayoutEventHandler(OnFormLayout);
            MouseDown += new MouseEventHandler(OnFormMouseDown);
            MouseUp += new MouseEventHandler(OnFormMouseUp);
            MouseMove += new MouseEventHandler(OnFormMouseMove);

            backButton.Click += new EventHandler(ButtonClickHandler);
            exitButton.Click += new EventHandler(ButtonClickHandler);
        }

        /// <summary>
        /// Dispatches on the first five characters of the sender's Name: "backB" and "exitB" come
        /// from the designer buttons, and "sweep" is the prefix SetupForm gives every generated
        /// sweep button; any other name throws.
        /// </summary>
        private void ButtonClickHandler(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;

            switch (((Button)sender).Name.Substring(0, 5))
            {
                case "backB":
                    DialogResult = DialogResult.OK;
                    // When called from OnFormClosing, formClosing is already true, so only the
                    // result is set.
                    if (formClosing == false)
                    {
                        Close();
                    }
                    break;
                case "exitB":
                    DialogResult = DialogResult.Cancel;
                    if (formClosing == false)
                    {
                        Close();
                    }
                    break;
                case "sweep":
                    // Clicking the sweep that is already chosen does nothing, so the same sweep is
                    // not sent to the controller twice.
                    if (selected != ((SelectedButton)sender).Text)
                    {
                        ResetSweepButtons();

                        selected = ((SelectedButton)sender).Text;
                        SetSweep();
                    }
                    break;
                default:
                    throw new Exception("Invalid Button Name");
            }
            Cursor = Cursors.Default;
        }
        private void OnFormLoad(object sender, EventArgs e)
        {
            // NOTE: Form appears on the center of the screen
            Font = CommonFont.GetDefaultFont();
            StartPosition = FormStartPosition.CenterScreen;
            Cursor = Cursors.Default;
        }
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // A close with any result other than OK or Cancel is treated as Back, so the caller
            // receives OK.
            if (DialogResult != DialogResult.OK &&
                DialogResult != DialogResult.Cancel)
            {
                formClosing = true;
                ButtonClickHandler(backButton, null);
            }


            double x, y;
            // Stores the center as a percentage of the screen, rounded to four decimals. For
            // example, with Location.X 860, Width 200 and a 1920-wide screen, (860 + 100) * 100 /
            // 1920 gives 50.
            x = Math.Round((double)((this.Location.X + Width / 2f) * 100f / Screen.GetBounds(this).Width), 4);
            y = Math.Round((double)((this.Location.Y + Height / 2f) * 100f / Screen.GetBounds(this).Height), 4);
            ScopeConfiguration.Instance.SetFormCenterLocationPercent("SweepForm", x, y);
        }
        private void OnFormLayout(object sender, LayoutEventArgs e)
        {
            // Default position centers the form; for example, on a 1920-wide screen with Width
            // 200, w is 960 - 100 = 860.
            int w = Screen.GetBounds(this).Width / 2 - Width / 2;
            int h = Screen.GetBounds(this).Height / 2 - Height / 2;

            double xp, yp;
            ScopeConfiguration.Instance.GetFormCenterLocationPercent("SweepForm", out xp, out yp);
            // A negative percentage from the lookup keeps the centered default.
            if (xp >= 0 && yp >= 0)
            {
                // Turns the saved center percentage back into a top-left corner; for example, xp
                // 50 on a 1920-wide screen with Width 200 gives 960 - 100 = 860.
                w = (int)(xp * Screen.GetBounds(this).Width / 100 - Width / 2);
                h = (int)(yp * Screen.GetBounds(this).Height / 100 - Height / 2);
            }
            // Only the location is changed; the size set by SetupForm is kept.
            SetBounds(w, h, Width, Height, BoundsSpecified.Location);
        }
        private void OnFormMouseDown(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.NoMove2D;
            this.dragging = true;
            this.pointClicked = new Point(e.X, e.Y);
        }
        private void OnFormMouseUp(object sender, MouseEventArgs e)
        {
            this.dragging = false;
            Cursor = Cursors.Default;
        }
        private void OnFormMouseMove(object sender, MouseEventArgs e)
        {
            // The mouse must move at least AllowPointOffset pixels on either axis before the form
            // follows it.
            if ((Math.Abs(e.X - pointClicked.X) >= AllowPointOffset) ||
                (Math.Abs(e.Y - pointClicked.Y) >= AllowPointOffset))
            {
                if (this.dragging)
                {
                    // Converts the cursor to screen coordinates, then subtracts the press point,
                    // so the spot where the form was grabbed stays under the cursor.
                    Point pt = PointToScreen(new Point(e.X, e.Y));
                    pt.Offset(-this.pointClicked.X, -this.pointClicked.Y);
                    this.Location = pt;
                }
            }
        }
        /// <summary>
        /// Gets a value indicating whether the SweepForm has been disposed.
        /// </summary>
        /// <value>
        /// <c>true</c> if the SweepForm has been disposed; otherwise, 
        /// <c>false</c>.
        /// </value>
        public bool Disposed
        {
            get { return this.disposed; }
        }
        /// <summary>
        /// The Setting Commands
        /// </summary>
        public IScopeBusinessSettingsCommands SettingsCommands { get; set; }
        /// <summary>
        /// The Scope Settings
        /// </summary>
        public ScopeSettings ScopeSettings
        {
            // Write-only. ColorSettings must be assigned before the first assignment here, because
            // SetupForm and SetFormColors read it only once. SettingsCommands is needed only
            // later, when a sweep is clicked.
            set
            {
                Cursor = Cursors.WaitCursor;

                scopeSettings = value;
                // If First Time Loaded
                if (formLoaded == false)
                {
                    SetupForm();
                    SetFormColors();
                    formLoaded = true;
                }

                // Runs on every assignment, so new settings update the buttons without rebuilding
                // them.
                EnableDisableSweeps();
                DisplaySweepSetting();
                Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// The Color Settings
        /// </summary>
        public ColorSettings ColorSettings { get; set; }
        /// <summary>
        /// The Name of the Selected Sweep
        /// </summary>
        public string SelectedSweep
        {
            get
            {
                return selected;
            }
        }

        /// <summary>
        /// Highlights the button whose text equals the current sweep's name. If no button matches,
        /// the highlights and the selected field stay as they were.
        /// </summary>
        private void DisplaySweepSetting()
        {
            // Set the Current Setting
            foreach (Control ctl in sweepGroup.Controls)
            {
                if ((ctl is SelectedButton) &&
                    (((SelectedButton)ctl).Text == scopeSettings.Sweep.Name))
                {
                    ResetSweepButtons();
                    ((SelectedButton)ctl).Selected = true;
                    selected = ((SelectedButton)ctl).Text;
                    break;
                }
            }
        }
        private void ResetSweepButtons()
        {

            foreach (Control ctl in sweepGroup.Controls)
            {
                if (ctl is SelectedButton)
                {
                    ((SelectedButton)ctl).Selected = false;
                }
            }
        }
        /// <summary>
        /// Replaces the designer's default captions and tooltips with resource strings.
        /// </summary>
        private void SetLocalizedText()
        {
            sweepGroup.Text = Resources.SweepForm_SweepGroupText;
            backButton.Text = Resources.SweepForm_BackButtonText;
            exitButton.Text = Resources.SweepForm_ExitButtonText;

            toolTip.SetToolTip(backButton, Resources.SweepForm_BackButtonToolTip);
            toolTip.SetToolTip(exitButton, Resources.SweepForm_ExitButtonToolTip);
        }
        /// <summary>
        /// Set the Sweep in the controller
        /// </summary>
        public void SetSweep()
        {
            if (SettingsCommands != null)
            {
                SettingsCommands.SetSweep(scopeSettings.Sweeps[selected]);
            }
        }

        /// <summary>
        /// Builds the caption from the scope type's title and the sweep title; a scope type not
        /// listed here throws.
        /// </summary>
        private void SetTitle()
        {
            switch (scopeSettings.ScopeType)
            {
                case ScopeType.ScopeType_LabScope:
                    this.Text = Resources.FormTitle_LabScope + " - " + Resources.SweepFormTitle;
                    break;
                case ScopeType.ScopeType_IgnitionScope:
                    this.Text = Resources.FormTitle_IgnitionScope + " - " + Resources.SweepFormTitle;
                    break;
                case ScopeType.ScopeType_DigitalMeter:
                    this.Text = Resources.FormTitle_DigitalMeter + " - " + Resources.SweepFormTitle;
                    break;
                case ScopeType.ScopeType_GraphingMeter:
                    this.Text = Resources.FormTitle_GraphingMeter + " - " + Resources.SweepFormTitle;
                    break;
                default:
                    throw new Exception("Invalid Scope Type");
            }
        }

        /// <summary>
        /// Builds the sweep buttons and sizes the form around them. Buttons fill columns top to
        /// bottom, MaxButtonsPerColumn per column, starting at (12, 19) and stepping 29 pixels
        /// down. The Left values set in this loop are replaced once the widest button is known.
        /// </summary>
        private void SetupForm()
        {
            SelectedButton sweepButton = null;

            int w = SweepForm.ButtonStartLocationX;
            int h = SweepForm.ButtonStartLocationY;

            int nSweeps = 0;
            int columns = 1;
            int nextTabIndex = StartingTabIndex;

            foreach (Sweep swp in scopeSettings.Sweeps)
            {
                if (swp.IsSupportedSweep)
                {
                    sweepButton = new SelectedButton();
                    sweepButton.AutoSize = true;
                    sweepButton.Location = new Point(w, h);
                    sweepButton.TabStop = true;
                    sweepButton.TabIndex = nextTabIndex++;
                    // Every supported sweep name must contain a space, since the part of the name
                    // before the first space is used. The "sweep" prefix is what
                    // ButtonClickHandler matches on.
                    sweepButton.Name = "sweep" + swp.Name.Substring(0, swp.Name.IndexOf(" "));
                    sweepButton.Text = swp.Name;
                    sweepButton.Tag = swp.Name;

                    // Selected and unselected colors are applied only when ColorSettings was
                    // assigned before this runs.
                    if (this.ColorSettings != null)
                    {
                        sweepButton.SelectedBackColor = this.ColorSettings.FormSelectedButtonBackColor;
                        sweepButton.SelectedForeColor = this.ColorSettings.FormSelectedButtonForeColor;
                        sweepButton.SelectedUseVisualStyleBackColor = this.ColorSettings.FormSelectedButtonUseVisualStyleBackColor;
                        sweepButton.UnselectedBackColor = this.ColorSettings.FormNotSelectedButtonBackColor;
                        sweepButton.UnselectedForeColor = this.ColorSettings.FormNotSelectedButtonForeColor;
                        sweepButton.UnselectedUseVisualStyleBackColor = this.ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
                        sweepButton.Selected = false;
                    }
                    sweepGroup.Controls.Add(sweepButton);
                    sweepButton.Click += new EventHandler(ButtonClickHandler);

                     nSweeps++;

                     // After the ninth button in a column, the next button starts a new column at
                     // the top row; for example, after nine buttons nSweeps returns to 0 and
                     // columns becomes 2.
                     if (nSweeps == MaxButtonsPerColumn)
                     {
                         h = ButtonStartLocationY;
                         w += ButtonHorizontalSpacing;
                         nSweeps = 0;
                         columns++;
                     }
                     else
                     {
                         h += SweepForm.ButtonVerticalSpacing;
                     }
                }
            }

            // A column that ended exactly full has already counted a following empty column. For
            // example, 9 sweeps gives columns 2, which drops to 1; 12 sweeps leaves nSweeps at 3
            // and columns at 2.
            if (nSweeps == 0)
            {
                columns--;
            }

            // Determines the widest button in the list
            int width = 0;
            // Buttons are measured while AutoSize is still on; turning it off afterwards lets
            // every button be set to the same width.
            foreach (Control ctl in sweepGroup.Controls)
            {
                if (ctl.Width > width)
                {
                    width = ctl.Width;
                }
                // Stretch the Button to be wide for all
                ctl.AutoSize = false;
            }

            // Set the Width of the Group
            int frameWidth = 2 * (sweepGroup.Left + ButtonStartLocationX) + columns * width + (columns - 1) * ButtonHorizontalSpacing;
            // frameWidth above is two margins of group Left plus ButtonStartLocationX, plus the
            // buttons and the gaps between columns. For example, with group Left 12, width 80 and
            // 2 columns: 2 * 24 + 160 + 15 = 223.
            if (columns % 2 != 0)
            {   // Cosmetic if we have an odd number of columns add another bit of space restoring symmetry
                frameWidth += ButtonStartLocationX;
            }

            int formWidth;

            // Minimum width that fits the bottom buttons; with the designer sizes this is 3 * 12 +
            // 71 + 71 = 178 with Exit shown, or 2 * 12 + 71 = 95 without it.
            if (showExit)
            {
                formWidth = 3 * sweepGroup.Left + backButton.Width + exitButton.Width;
            }
            else
            {
                formWidth = 2 * sweepGroup.Left + backButton.Width;
            }

            // All sweep buttons are taken to have the height of the first one, which requires at
            // least one supported sweep. The tallest column holds min(9, count) buttons; for
            // example, 12 buttons gives 9.
            int sweepButtonHeight = sweepGroup.Controls[0].Height;
            int nButtonsInColumn = Math.Min(MaxButtonsPerColumn, sweepGroup.Controls.Count);

            // Height is the rows of buttons plus the space currently below the group box. Because
            // the group is anchored on all sides and the Back and Exit buttons to the bottom,
            // resizing keeps both in place relative to the new size.
            int frameHeight = sweepGroup.Top + ButtonStartLocationY + nButtonsInColumn * SweepForm.ButtonVerticalSpacing
                            + (Height - sweepGroup.Bottom);

            Size = new Size(Math.Max(frameWidth, formWidth), frameHeight);

            int i = 0;
            int c;
            // A single column is centered inside the group. Otherwise, column c = i / 9 follows
            // the order in which the buttons were added; for example, i = 10 with width 80 gives c
            // = 1 and Left = 12 + 95 = 107.
            foreach (Control ctl in sweepGroup.Controls)
            {
                ctl.Width = width;

                if (columns == 1)
                {
                    ctl.Left = sweepGroup.Width / 2 - ctl.Width / 2;
                }
                else
                {
                    c = i / 9;
                    ctl.Left = ButtonStartLocationX + c * (width + ButtonHorizontalSpacing);
                }
                i++;
            }

            // Back and Exit sit 7 pixels on either side of the form's horizontal midpoint, leaving
            // a 14-pixel gap between them.
            if (showExit)
            {
                backButton.Left = Width / 2 - 7 - backButton.Width;
                exitButton.Left = Width / 2 + 7;
            }
            else
            {
                backButton.Left = Width / 2 - backButton.Width / 2;

                // Hide the Exit button
                exitButton.Visible = false;
            }

            // Reset the Current Setting
            selected = string.Empty;

            SetTitle();
        }

        /// <summary>
        /// Sets each button's Modifiable flag from the sweep found by the button's text; controls
        /// with no matching sweep are skipped.
        /// </summary>
        private void EnableDisableSweeps()
        {
            Sweep swp;

            foreach (Control ctl in sweepGroup.Controls)
            {
                swp = scopeSettings.Sweeps[ctl.Text];
                if ((swp != null) && (ctl is SelectedButton))
                {
                    ((SelectedButton)ctl).Modifiable = swp.IsModifiableSweep;
                }
            }
        }
        /// <summary>
        /// The Back and Exit buttons use the same visual-style flag as unselected sweep buttons.
        /// </summary>
        private void SetFormColors()
        {
            if (ColorSettings != null)
            {
                BackColor = ColorSettings.FormBackColor;
                ForeColor = ColorSettings.FormForeColor;
                backButton.BackColor = ColorSettings.FormButtonBackColor;
                backButton.ForeColor = ColorSettings.FormButtonForeColor;
                backButton.UseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
                exitButton.BackColor = ColorSettings.FormButtonBackColor;
                exitButton.ForeColor = ColorSettings.FormButtonForeColor;
                exitButton.UseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
            }
        }
        /// <summary>
        /// Handlers are removed only when disposing with a non-null container, and this includes
        /// every generated sweep button's Click handler.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();

                Load -= new EventHandler(OnFormLoad);
                FormClosing -= new FormClosingEventHandler(OnFormClosing);
                Layout -= new LayoutEventHandler(OnFormLayout);

                this.backButton.Click -= new EventHandler(ButtonClickHandler);
                this.exitButton.Click -= new EventHandler(ButtonClickHandler);

                foreach (Control ctl in sweepGroup.Controls)
                {
                    if (ctl is SelectedButton)
                    {
                        ctl.Click -= new EventHandler(ButtonClickHandler);
                    }
                }
            }

            base.Dispose(disposing);
            // Set after base disposal on both the disposing and finalizing paths, so the Disposed
            // property reports true either way.
            this.disposed = true;
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Designer defaults: SetLocalizedText replaces the captions, and SetupForm later replaces
        /// the sizes and button positions.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.backButton = new System.Windows.Forms.Button();
            this.exitButton = new System.Windows.Forms.Button();
            this.sweepGroup = new System.Windows.Forms.GroupBox();
            this.SuspendLayout();
            // 
            // backButton
            // 
            this.backButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.backButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.backButton.Location = new System.Drawing.Point(SweepForm.ButtonStartLocationX, 240);
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(71, SweepForm.ButtonHeight);
            this.backButton.TabIndex = 0;
            this.backButton.Text = "&Back";
            this.backButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.backButton, "Closes the window");
            // 
            // exitButton
            // 
            this.exitButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.exitButton.Location = new System.Drawing.Point(109, 240);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(71, SweepForm.ButtonHeight);
            this.exitButton.TabIndex = 1;
            this.exitButton.Text = "&Exit";
            this.exitButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip.SetToolTip(this.exitButton, "Closes the window");
            // 
            // sweepGroup
            // 
            this.sweepGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.sweepGroup.Location = new System.Drawing.Point(SweepForm.ButtonStartLocationX, 6);
            this.sweepGroup.Name = "sweepGroup";
            this.sweepGroup.Size = new System.Drawing.Size(168, 222);
            this.sweepGroup.TabIndex = 1;
            this.sweepGroup.TabStop = false;
            this.sweepGroup.Text = "Sweep Setup";
            // 
            // SweepForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(192, 277);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.backButton);
            this.Controls.Add(this.sweepGroup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ShowIcon = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ControlBox = true;
            this.Name = "SweepForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Sweep Setup";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
