/*
 * Shows a small fixed dialog with one stacked button per ZoomFactor.Zoom value plus an OK button,
 * and passes a clicked zoom level to PlaybackCommands.Zoom at the current zoom focus position. The
 * constructor builds the buttons and enables only as many levels, in enum order, as the
 * buffer-to-frame ratio allows; Zoom.Out is always enabled. Each layout pass restacks the buttons,
 * sizes the form around them and docks it to the bottom right of the primary screen's working
 * area. The paint handler draws a bar behind the stack, and assigning ScopeSettings highlights the
 * button whose label matches the current zoom.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Presentation.Interfaces;
using Dortatro.Scope.Presentation.Properties;

namespace Dortatro.Scope.Presentation
{
    public class ZoomForm : Form
    {
        /// <summary>
        /// Pixel constants: BarLeading is the column's left margin, and ButtonSpacing is the gap
        /// between buttons, the top and bottom padding, and the bar's overhang in ZoomFormPaint.
        /// </summary>
        private const int BarLeading = 8;
        private const int ButtonSpacing = 8;
        private const int DefaultButtonWidth = 55;
        private const int DefaultButtonHeight = 25;
        private const int BottomOffset = 0;

        /// <summary>
        /// Set by OnFormClosing so that ButtonClickHandler does not call Close again while a close
        /// is already in progress.
        /// </summary>
        private bool formClosing = false;
        private bool disposed = false;
        private ScopeSettings scopeSettings = null;
        private BufferPosition bufferSize = null;
        private BufferPosition frameSize = null;
        
        /// <summary>
        /// Holds one button per enum value, in enum order. The layout and paint code read the size
        /// from the last element because CalculateButtonSize gives every button the same size.
        /// </summary>
        private SelectedButton[] buttonArray = null;
        private int widthButtons = DefaultButtonWidth;
        private int heightButtons = DefaultButtonHeight;

        /// <summary>
        /// Maps each label, which is also the button's Name, back to its zoom value.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, ZoomFactor.Zoom> zoomDictionary = null;

        private System.ComponentModel.IContainer components = null;
        private Button okButton;
        private ToolTip toolTip;
        /// <summary>
        /// Never shown; it only holds the ForeColor that ZoomFormPaint uses for the bar.
        /// </summary>
        private Button hiddenButtonColorOnly;

        /// <summary>
        /// InitializeComponent must run first so the font and okButton exist when the buttons are
        /// measured. The sizes must be stored before SetupForm, which divides one by the other to
        /// decide how many buttons start enabled.
        /// </summary>
        public ZoomForm(BufferPosition bufferSize, BufferPosition frameSize)
        {
            this.bufferSize = bufferSize;
            this.frameSize = frameSize;
            InitializeComponent();
            SetupForm();
            SetLocalizedText();
            disposed = false;
            this.Icon = Presentation.Properties.Resources.TitleBar_ZoomIcon;
            this.Load += OnFormLoad;
            this.FormClosing += OnFormClosing;
            this.Layout += OnFormLayout;
            this.okButton.Click += new System.EventHandler(ButtonClickHandler);
        }

        /// <summary>
        /// Dispatches on the control Name, and only okButton is handled. DialogResult is set first,
        /// so a close that comes back through OnFormClosing already sees OK and does not route here
        /// again.
        /// </summary>
        private void ButtonClickHandler(object sender, EventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "okButton":
                    DialogResult = DialogResult.OK;
                    if (!formClosing) Close();
                    break;
            }
        }

        private void ZoomButtonClick(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                string zoomButtonName = ((SelectedButton)sender).Name;
                ZoomFactor.Zoom zoom;
                // Every zoom button's Name was added as a key in SetupForm, so the lookup finds
                // it.
                if (zoomDictionary.TryGetValue(zoomButtonName, out zoom))
                {
                    // Any exception thrown here, including one from an unassigned
                    // PlaybackCommands, is logged, and the finally block restores the cursor.
                    BufferPosition zoomFocusPosition = PlaybackCommands.ZoomFocusPosition;
                    ZoomFactor zoomFactor = new ZoomFactor();
                    zoomFactor.Value = zoom;
                    PlaybackCommands.Zoom(zoomFactor, zoomFocusPosition);
                }
            }
            catch (Exception ex)
            {
                Logging.Error("Error Message: ", ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// ColorSettings can only be assigned after the constructor returns, so colors are applied
        /// here on load.
        /// </summary>
        void OnFormLoad(object sender, EventArgs e)
        {
            this.Font = CommonFont.GetDefaultFont();
            SetFormColors();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Any close not started by OK, such as the title-bar close box, is routed through
        /// ButtonClickHandler, so the dialog ends with DialogResult OK. The formClosing flag
        /// prevents a second Close.
        /// </summary>
        void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult != DialogResult.OK)
            {
                formClosing = true;
                ButtonClickHandler(this.okButton, null);
            }
        }

        //Draw a vertical bar from top of top button to bottom of bottom button at center
        //Set the width of the button vertical bar so it is always aligned with the single mark on the slider bar
        private void ZoomFormPaint(object sender, PaintEventArgs e)
        {
            if (buttonArray == null) return;
            int buttonWidth = buttonArray[(buttonArray.Length - 1)].Width;
            int buttonHeight = buttonArray[(buttonArray.Length - 1)].Height;
            // Example: with 55-pixel buttons, barWidth is 55 / 8 = 6 in integer division, and the
            // bar's left edge sits at the button X plus 27 - 3 = 24, centred on the column.
            int barWidth = buttonWidth / 8;
            int top;
            int left;
            int bottom;
            left = buttonArray[(buttonArray.Length - 1)].Location.X;
            top = buttonArray[0].Location.Y;
            bottom = buttonArray[(buttonArray.Length - 1)].Location.Y;
            // The bar runs from ButtonSpacing above the first button to ButtonSpacing below the
            // last. It is painted on the form surface, so it is visible only in the gaps between
            // the buttons.
            Rectangle verticalBar = new Rectangle(new Point(left + buttonWidth / 2 - barWidth / 2, top - ButtonSpacing), new Size(barWidth, bottom - top + buttonHeight + 2 * ButtonSpacing));
            using (SolidBrush colorKey = new SolidBrush(hiddenButtonColorOnly.ForeColor))
            {
                e.Graphics.FillRectangle(colorKey, verticalBar);
            }
        }

        private void OnFormLayout(object sender, LayoutEventArgs e)
        {
            // Suspending layout keeps the button moves and the form resize from each starting a
            // nested layout pass.
            this.SuspendLayout();
            SetZoomFormPosition();
            this.ResumeLayout();
        }

        public bool Disposed
        {
            get { return disposed; }
        }

        /// <summary>
        /// Only ZoomButtonClick reads this, so it must be assigned before any zoom button is
        /// clicked.
        /// </summary>
        public IScopePresentationPlaybackCommands PlaybackCommands { private get; set; }

        /// <summary>
        /// The value must be non-null with a ZoomFactor, because HighlightSelectedZoomButton reads
        /// it immediately.
        /// </summary>
        public ScopeSettings ScopeSettings
        {
            set
            {
                scopeSettings = value;
                HighlightSelectedZoomButton();
            }
        }

        public ColorSettings ColorSettings { get; set; }

        private void SetLocalizedText()
        {
            this.Text = Presentation.Properties.Resources.ZoomForm_CaptionText;
            toolTip.SetToolTip(this.okButton, Presentation.Properties.Resources.ZoomForm_OkButtonToolTip);
            okButton.Text = Presentation.Properties.Resources.DescriptionForm_OkButtonText;
        }


        private void HighlightSelectedZoomButton()
        {
            SelectedButton selectedButton = null;
            // Labels are unique because Dictionary.Add in SetupForm throws on a duplicate. If no
            // label matches, every button ends up unselected.
            string selectedButtonText = ZoomFactor.ZoomLabelText(scopeSettings.ZoomFactor.Value);
            foreach (SelectedButton button in buttonArray)
            {
                if (button.Text == selectedButtonText) selectedButton = button;
                else button.Selected = false;
            }
            if (selectedButton != null)
            {
                selectedButton.Selected = true;
            }
        }

        private void SetZoomFormPosition()
        {
            int clientWidth;
            int clientHeight;
            SetButtonLocations(out clientWidth, out clientHeight);
            //Resize window to just contain the clientsize values
            Size formSize = new Size(clientWidth + (2 * SystemInformation.Border3DSize.Width), clientHeight + SystemInformation.CaptionHeight + (2 * SystemInformation.Border3DSize.Height));
            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            // The Y coordinate uses the form's size before the assignment below; once a previous
            // layout has run, that size already equals formSize.
            Point formPosition = new Point(workingArea.Width - clientWidth, Screen.PrimaryScreen.WorkingArea.Height - this.Size.Height);
            this.Size = formSize;
            this.Location = formPosition;
        }

        private void SetupForm()
        {
            // Counted first so that each button can be enabled or disabled as it is created.
            int enabledCount = CalculateZoomsEnabled();
            buttonArray = new SelectedButton[Enum.GetValues(typeof(ZoomFactor.Zoom)).Length];
            zoomDictionary = new System.Collections.Generic.Dictionary<string,ZoomFactor.Zoom>();
            CalculateButtonSize();
            //Build button list
            int index = 0;
            foreach (ZoomFactor.Zoom zoomValue in Enum.GetValues(typeof(ZoomFactor.Zoom)))
            {
                string zoomText = ZoomFactor.ZoomLabelText(zoomValue);
                zoomDictionary.Add(zoomText, zoomValue);
                // Buttons whose enum index is below enabledCount start enabled; for example,
                // enabledCount 3 enables the first three. Tab indexes start at 1.
                SelectedButton zoomButton = CreateZoomButton(this, zoomText, widthButtons, heightButtons, this.Font, index + 1, index < enabledCount);
                if (zoomValue == ZoomFactor.Zoom.Out) zoomButton.Enabled = true;
                buttonArray[index]=zoomButton;
                index++;
            }
            //Draw buttons on the form
            this.Controls.AddRange(buttonArray);
            okButton.Size = new Size(widthButtons, heightButtons);
        }

        /// <summary>
        /// Name and Text are both the label, which the click and highlight code use to find the
        /// zoom value. Colors are copied only if ColorSettings is already set.
        /// </summary>
        private SelectedButton CreateZoomButton(Control parent, string buttonText, int width, int height, Font font, int tabIndex, bool enabled)
        {
            SelectedButton button = new SelectedButton();
            button.Name = buttonText;
            button.Text = buttonText;
            button.Location = new Point(0, 0);
            button.Font = font;
            button.Selected = false;
            button.Size = new Size(width, height);
            button.Dock = DockStyle.None;
            button.Click += ZoomButtonClick;
            button.TabIndex = tabIndex;
            button.Enabled = enabled;
            button.Parent = parent;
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
            return button;
        }

        /// <summary>
        /// Example with three 25-pixel buttons: the tops are 16, 49 and 82, buttonTop ends at 115,
        /// OK goes at 131, clientHeight is 131 + 25 + 8 = 164, and clientWidth is 8 + 55 + 8 = 71.
        /// </summary>
        private void SetButtonLocations(out int clientWidth, out int clientHeight)
        {
            clientWidth = 0;
            clientHeight = 0;
            if (buttonArray == null) return;
            int buttonWidth = buttonArray[(buttonArray.Length - 1)].Width;
            int buttonHeight = buttonArray[(buttonArray.Length - 1)].Height;
            clientWidth = BarLeading + buttonWidth + ButtonSpacing;
            int buttonTop = 2 * ButtonSpacing;
            int buttonLeft = BarLeading;
            foreach (SelectedButton button in buttonArray)
            {
                button.Location = new Point(buttonLeft, buttonTop);
                buttonTop = buttonTop + buttonHeight + ButtonSpacing;
            }
            buttonTop += (2 * ButtonSpacing);
            okButton.Location = new Point(buttonLeft, buttonTop);
            clientHeight = buttonTop + buttonHeight + ButtonSpacing;
        }
        
        /// <summary>
        /// Counts the halvings needed to bring the buffer-to-frame ratio to 1 or below. A ratio of
        /// 8 goes 4, 2, 1 and returns 3; a ratio of 5 goes 2.5, 1.25, 0.625 and also returns 3. A
        /// ratio of 1 or less is raised to 1, so the first button is always enabled.
        /// </summary>
        private int CalculateZoomsEnabled()
        {
            int zoomsUsed = 0;
            double bfr = bufferSize.Value / frameSize.Value;
            while (bfr > 1)
            {
                bfr = bfr / 2;
                zoomsUsed++;
            }
            if (zoomsUsed < 1) zoomsUsed = 1;
            return zoomsUsed;
        }

        /// <summary>
        /// Uses the largest label plus 10 percent, never less than 55 by 25. For example, a label
        /// measuring 60 pixels wide gives a width of 66. Labels are measured with the form's font
        /// as it is at construction.
        /// </summary>
        private void CalculateButtonSize()
        {
            Graphics g = this.CreateGraphics();
            widthButtons = DefaultButtonWidth;
            heightButtons = DefaultButtonHeight;
            foreach (ZoomFactor.Zoom zoomValue in Enum.GetValues(typeof(ZoomFactor.Zoom)))
            {
                string zoomText = ZoomFactor.ZoomLabelText(zoomValue);
                widthButtons = Math.Max(widthButtons, (int)(g.MeasureString(zoomText, this.Font).Width * 1.1));
                heightButtons = Math.Max(heightButtons, (int)(g.MeasureString(zoomText, this.Font).Height * 1.1));
            }
            g.Dispose();
        }

        /// <summary>
        /// With ColorSettings set, the form, OK button, tooltip and hidden button take its colors,
        /// but the bar keeps the system ActiveCaption color. Without it, only the OK button's
        /// visual-style background is switched on.
        /// </summary>
        private void SetFormColors()
        {
            if (ColorSettings != null)
            {
                this.BackColor = ColorSettings.FormBackColor;
                this.ForeColor = ColorSettings.FormForeColor;
                this.okButton.BackColor = ColorSettings.FormButtonBackColor;
                this.okButton.ForeColor = ColorSettings.FormButtonForeColor;
                this.okButton.UseVisualStyleBackColor = ColorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
                this.toolTip.BackColor = ColorSettings.FormBackColor;
                this.toolTip.ForeColor = ColorSettings.FormForeColor;
                this.hiddenButtonColorOnly.BackColor = ColorSettings.FormButtonBackColor;
                this.hiddenButtonColorOnly.ForeColor = System.Drawing.SystemColors.ActiveCaption;
                this.hiddenButtonColorOnly.UseVisualStyleBackColor = false;
            }
            else
            {
                this.okButton.UseVisualStyleBackColor = true;
            }
        }

        /// <summary>
        /// InitializeComponent always creates components, so the handlers are removed whenever
        /// disposing is true. Removing with a new EventHandler works because delegates compare
        /// equal by target and method.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                this.Load -= OnFormLoad;
                this.FormClosing -= OnFormClosing;
                this.Layout -= OnFormLayout;
                this.okButton.Click -= new System.EventHandler(ButtonClickHandler);
                foreach (SelectedButton button in buttonArray) button.Click -= ZoomButtonClick;
            }
            base.Dispose(disposing);
            disposed = true;
        }

        /// <summary>
        /// The OK button's position and size and the client size set here are placeholders that
        /// SetupForm and SetZoomFormPosition replace.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.okButton = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.hiddenButtonColorOnly = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(0, 12);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(16, 16);
            this.okButton.TabIndex = 11;
            this.okButton.Text = "&OK";
            this.toolTip.SetToolTip(this.okButton, "Closes the window");
            // 
            // hiddenButtonColorOnly
            // 
            this.hiddenButtonColorOnly.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.hiddenButtonColorOnly.Location = new System.Drawing.Point(0, 0);
            this.hiddenButtonColorOnly.Name = "hiddenButtonColorOnly";
            this.hiddenButtonColorOnly.Size = new System.Drawing.Size(5, 5);
            this.hiddenButtonColorOnly.TabIndex = 14;
            this.hiddenButtonColorOnly.Visible = false;
            // 
            // ZoomForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(105, 399);
            this.Controls.Add(this.hiddenButtonColorOnly);
            this.Controls.Add(this.okButton);
            this.Font = new System.Drawing.Font("Arial", 8F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ShowIcon = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ControlBox = true;
            this.Name = "ZoomForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Zoom";
            this.toolTip.SetToolTip(this, "Zoom");
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ZoomFormPaint);
            this.ResumeLayout(false);
        }
    }
}
