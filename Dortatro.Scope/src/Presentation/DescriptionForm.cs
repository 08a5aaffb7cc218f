/*
 * Asks the user for a free-text description in a multiline box. When OK is pressed, it copies the
 * text to DescriptionText, stores the form centre as a screen percentage and closes with
 * DialogResult.OK. The caller sets ColorSettings before the form loads, since colours are applied
 * in OnFormLoad, and reads DescriptionText afterwards. The Layout handler places the form at the
 * stored centre, or at the screen centre when a stored percentage is negative. The form can be
 * dragged by its body.
 */
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Properties;

namespace Dortatro.Scope.Presentation
{
    using System;

    /// <summary>
    /// Generalized dialog form displayed when the user enters a free form file description
    /// </summary>
    public class DescriptionForm : Form
    {
        #region Constants
        /// <summary>
        /// Drag threshold in pixels, applied in OnFormMouseMove.
        /// </summary>
        private const int AllowedPointOffset = 3;
        #endregion Constants

        #region Members
        private bool dragging;
        private Point pointClicked;

        private System.ComponentModel.IContainer components;
        private Button okButton;
        private TextBox description;
        private Label prompt;
        private ToolTip toolTip;
        #endregion Members

        #region Constructor
        /// <summary>
        /// Constructor for the description form.  
        /// </summary>
        public DescriptionForm()
        {
            // Stays empty unless OK is pressed, so a caller that reads it after any other close
            // gets an empty string.
            this.DescriptionText = string.Empty;
            this.Cursor = Cursors.WaitCursor;

            // Creates the controls before SetLocalizedText and the Click registration use them.
            InitializeComponent();
            SetLocalizedText();
            this.Load += OnFormLoad;

            this.MouseDown += OnFormMouseDown;
            this.MouseUp += OnFormMouseUp;
            this.MouseMove += OnFormMouseMove;

            this.Layout += OnFormLayout;

            // register the events
            this.okButton.Click += ButtonClickHandler;
        }  // DescriptionForm constructor

        private void ButtonClickHandler(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor; 
            // Uses the whole Name, not a prefix; only "okButton" is handled.
            string name = ((Button)sender).Name;

            double x;
            double y;

            switch (name)
            {
                case "okButton":
                    // The text box limits input to 500 characters.
                    this.DescriptionText = this.description.Text;
                    this.DialogResult = DialogResult.OK;

                    // The position is stored only on OK. Example: Location.Y 300, Height 200 and
                    // screen height 1080 give (300 + 100) * 100 / 1080, rounded to 37.037.
                    x = Math.Round(((Location.X + Width / 2f) * 100f) / Screen.GetBounds(this).Width, 4);
                    y = Math.Round(((Location.Y + Height / 2f) * 100f) / Screen.GetBounds(this).Height, 4);

                    ScopeConfiguration.Instance.SetFormCenterLocationPercent("DescriptionForm", x, y);

                    this.Close();
                    break;

                default:
                    // Any other sender throws, and the wait cursor set above is not reset first.
                    throw new Exception("Invalid Button Name");
            }
            // Runs after Close and restores the cursor.
            this.Cursor = Cursors.Default;
        }

        #region Form events

        /// <summary>
        /// OnLoad form.
        /// </summary>
        /// <param name="sender">DescriptionScreen</param>
        /// <param name="e">EventArgs</param>
        private void OnFormLoad(object sender, EventArgs e)
        {
            // Puts the caret in the description box so typing starts there.
            this.description.Focus();
            this.Font = CommonFont.GetDefaultFont();
            this.StartPosition = FormStartPosition.CenterScreen;
            // Colours are applied at load, so a ColorSettings value set after construction but
            // before the form loads still takes effect.
            SetFormColors();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// On Layout event
        /// </summary>
        private void OnFormLayout(object sender, LayoutEventArgs e)
        {
            int X;
            int Y;

            double x;
            double y;

            // Default placement centres the form on the screen.
            X = Screen.GetBounds(this).Width / 2 - Width / 2;
            Y = Screen.GetBounds(this).Height / 2 - Height / 2;

            ScopeConfiguration.Instance.GetFormCenterLocationPercent("DescriptionForm", out x, out y);
            // Both stored percentages must be zero or more; otherwise the screen-centred position
            // computed above is kept.
            if ((x >= 0) && (y >= 0))
            {
                // Turns the stored centre back into a top-left corner: the percentage of the
                // screen size minus half the form size.
                X = (int)(x * Screen.GetBounds(this).Width / 100.0 - Width / 2);
                Y = (int)(y * Screen.GetBounds(this).Height / 100.0 - Height / 2);
            }

            this.SetBounds(X, Y, this.Width, this.Height, BoundsSpecified.Location);
        }

        #region Mouse events
        // Handled the mouse event to DRAG the form
        private void OnFormMouseDown(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.NoMove2D;
            this.dragging = true;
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
            if (((Math.Abs(e.X - this.pointClicked.X) >= AllowedPointOffset) || (Math.Abs(e.Y - this.pointClicked.Y) >= AllowedPointOffset))
                && this.dragging)
            {
                // Keeps the pressed point under the cursor: the cursor in screen coordinates minus
                // the press offset in client coordinates.
                Point point = this.PointToScreen(new Point(e.X, e.Y));
                point.Offset(-this.pointClicked.X, -this.pointClicked.Y);
                this.Location = point;
            }
        }

        #endregion Mouse events

        #endregion Form events

        #endregion Constructor

        #region Public properties
        public ColorSettings ColorSettings { get; set; }

        public string DescriptionText { get; set; }
        #endregion Public properties

        #region Private methods

        /// <summary>
        /// Method to update the localizable string values
        /// </summary>
        private void SetLocalizedText()
        {
            this.Text = Resources.DescriptionFormText;
            this.prompt.Text = Resources.DescriptionForm_PromptText;
            this.okButton.Text = Resources.DescriptionForm_OkButtonText;

            // Set the ToolTip Strings
            this.toolTip.SetToolTip(this.okButton, Resources.DescriptionForm_OkButtonToolTip);
        }

        /// <summary>
        /// Set the form colors based on the ColorSettings object
        /// </summary>
        private void SetFormColors()
        {
            if (this.ColorSettings != null)
            {
                this.BackColor = this.ColorSettings.FormBackColor;
                this.ForeColor = this.ColorSettings.FormForeColor;

                this.okButton.BackColor = this.ColorSettings.FormButtonBackColor;
                this.okButton.ForeColor = this.ColorSettings.FormButtonForeColor;
                this.okButton.UseVisualStyleBackColor = this.ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;

                this.toolTip.BackColor = this.ColorSettings.FormBackColor;
                this.toolTip.ForeColor = this.ColorSettings.FormForeColor;
            }
        }
        #endregion Private methods

        #region Destructor

        /// <summary>
        /// Override for Dispose disposing parameter will be false when called from finalizers
        /// </summary>
        /// <param name="disposing">Flag indicating called from IDisposable.Dispose or finalizer</param>
        protected override void Dispose(bool disposing)
        {
            // On the disposing path, removes the Load, Layout and OK Click handlers after the
            // components are disposed.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();

                // Unregister the events
                this.Load -= this.OnFormLoad;
                this.Layout -= this.OnFormLayout;
                this.okButton.Click -= this.ButtonClickHandler;
            }

            base.Dispose(disposing);
        }
        #endregion Destructor

        #region Initialize Components
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.okButton = new System.Windows.Forms.Button();
            this.description = new System.Windows.Forms.TextBox();
            this.prompt = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.okButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.okButton.Location = new System.Drawing.Point(112, 144);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 25);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "&OK";
            this.okButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // description
            // 
            this.description.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.description.Location = new System.Drawing.Point(12, 29);
            this.description.MaxLength = 500;
            this.description.Multiline = true;
            this.description.Name = "description";
            this.description.Size = new System.Drawing.Size(270, 109);
            this.description.TabIndex = 1;
            // 
            // prompt
            // 
            this.prompt.AutoSize = true;
            this.prompt.Location = new System.Drawing.Point(12, 9);
            this.prompt.Name = "prompt";
            this.prompt.Size = new System.Drawing.Size(129, 13);
            this.prompt.TabIndex = 0;
            this.prompt.Text = "Please enter a description";
            // 
            // DescriptionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(298, 198);
            this.ControlBox = false;
            this.Controls.Add(this.prompt);
            this.Controls.Add(this.description);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.ShowIcon = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ControlBox = true;
            this.Name = "DescriptionForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "File Description";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion Initialize Components
    } // class DescriptionForm
} // namespace Dortatro.Scope.Presentation
