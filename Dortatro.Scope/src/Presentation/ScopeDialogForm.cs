using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Presentation
{
    /// <summary>
    /// Common part of the setting dialogs that are built in code: Back and Exit buttons, tabs, dragging,
    /// the centre position kept in the configuration and the form colours.
    /// </summary>
    public class ScopeDialogForm : Form
    {
        private const int AllowPointOffset = 3;

        private readonly string formName;
        private readonly bool showExit;
        private bool formClosing;
        private bool dragging;
        private Point pointClicked;
        private ColorSettings colorSettings;
        private readonly IContainer components = new Container();

        /// <summary>Tool tips of the form's controls.</summary>
        protected readonly ToolTip toolTip;
        /// <summary>Closes the form with OK.</summary>
        protected readonly Button backButton = new Button();
        /// <summary>Closes the form with Cancel, which tells the caller to leave its menu too.</summary>
        protected readonly Button exitButton = new Button();
        /// <summary>The pages of a dialog that has tabs (SetupForm, ViewForm).</summary>
        protected readonly TabControl tabMain = new TabControl();

        /// <summary>
        /// Builds the buttons; formName is the configuration table that keeps the form's centre.
        /// </summary>
        protected ScopeDialogForm(string formName, bool showExit, string backText, string backToolTip, string exitText, string exitToolTip)
        {
            Cursor = Cursors.WaitCursor;
            this.formName = formName;
            this.showExit = showExit;
            toolTip = new ToolTip(components);
            backButton.Name = "backButton";
            backButton.Text = backText;
            exitButton.Name = "exitButton";
            exitButton.Text = exitText;
            exitButton.Visible = showExit;
            toolTip.SetToolTip(backButton, backToolTip);
            toolTip.SetToolTip(exitButton, exitToolTip);
            foreach (Button button in new Button[] { backButton, exitButton })
            {
                button.Size = new Size(71, 25);
                button.Click += ButtonClickHandler;
                Controls.Add(button);
            }
            BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Gets whether the form has been disposed.
        /// </summary>
        public new bool Disposed { get; private set; }

        /// <summary>
        /// The colours of the form; assigning them repaints the form and its controls.
        /// </summary>
        public ColorSettings ColorSettings
        {
            protected get { return colorSettings; }
            set
            {
                colorSettings = value;
                SetFormColors(this);
            }
        }

        /// <summary>
        /// Places the content at the top left and the buttons centred below it, and sizes the form.
        /// </summary>
        protected void SetContent(Control content)
        {
            content.Location = new Point(12, 6);
            Controls.Add(content);
            int top = content.Bottom + 10;
            ClientSize = new Size(content.Width + 24, top + 35);
            int middle = ClientSize.Width / 2;
            backButton.Location = new Point(showExit ? middle - 7 - backButton.Width : middle - backButton.Width / 2, top);
            exitButton.Location = new Point(middle + 7, top);
        }

        /// <summary>
        /// Sets the caption to the scope type followed by the form's title.
        /// </summary>
        protected void SetTitle(ScopeSettings scopeSettings, string title)
        {
            switch (scopeSettings.ScopeType)
            {
                case ScopeType.ScopeType_LabScope:
                    title = Properties.Resources.FormTitle_LabScope + " - " + title;
                    break;
                case ScopeType.ScopeType_IgnitionScope:
                    title = Properties.Resources.FormTitle_IgnitionScope + " - " + title;
                    break;
                case ScopeType.ScopeType_DigitalMeter:
                    title = Properties.Resources.FormTitle_DigitalMeter + " - " + title;
                    break;
                case ScopeType.ScopeType_GraphingMeter:
                    title = Properties.Resources.FormTitle_GraphingMeter + " - " + title;
                    break;
            }
            Text = title;
        }

        /// <summary>
        /// Creates a selectable button with the form's selected and not selected colours.
        /// </summary>
        protected SelectedButton AddSelectedButton(Control parent, string text, object tag, Point location, int width, EventHandler click)
        {
            SelectedButton button = new SelectedButton();
            button.Text = text;
            button.Tag = tag;
            button.Location = location;
            button.Size = new Size(width, 25);
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// The index of the selected tab; an index beyond the tabs offered is ignored.
        /// </summary>
        public int SelectedIndex
        {
            get { return tabMain.SelectedIndex; }
            set
            {
                if (value < tabMain.TabCount)
                {
                    tabMain.SelectedIndex = value;
                }
            }
        }

        /// <summary>
        /// Adds a tab page of the given caption.
        /// </summary>
        protected TabPage AddTab(string text)
        {
            TabPage tab = new TabPage(text);
            tabMain.TabPages.Add(tab);
            return tab;
        }

        /// <summary>
        /// Creates a group box of the given caption and bounds.
        /// </summary>
        protected static GroupBox AddGroup(Control parent, string text, int x, int y, int width, int height)
        {
            GroupBox group = new GroupBox();
            group.Text = text;
            group.Bounds = new Rectangle(x, y, width, height);
            parent.Controls.Add(group);
            return group;
        }

        /// <summary>
        /// Applies the colour settings to the given control and everything inside it.
        /// </summary>
        protected void SetFormColors(Control parent)
        {
            if (colorSettings == null)
            {
                return;
            }
            if (parent == this)
            {
                BackColor = colorSettings.FormBackColor;
                ForeColor = colorSettings.FormForeColor;
                toolTip.BackColor = colorSettings.FormBackColor;
                toolTip.ForeColor = colorSettings.FormForeColor;
            }
            foreach (Control control in parent.Controls)
            {
                SelectedButton selectedButton = control as SelectedButton;
                if (selectedButton != null)
                {
                    selectedButton.SelectedBackColor = colorSettings.FormSelectedButtonBackColor;
                    selectedButton.SelectedForeColor = colorSettings.FormSelectedButtonForeColor;
                    selectedButton.SelectedUseVisualStyleBackColor = colorSettings.FormSelectedButtonUseVisualStyleBackColor;
                    selectedButton.UnselectedBackColor = colorSettings.FormNotSelectedButtonBackColor;
                    selectedButton.UnselectedForeColor = colorSettings.FormNotSelectedButtonForeColor;
                    selectedButton.UnselectedUseVisualStyleBackColor = colorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
                }
                else if (control is Button)
                {
                    control.BackColor = colorSettings.FormButtonBackColor;
                    control.ForeColor = colorSettings.FormButtonForeColor;
                    ((Button)control).UseVisualStyleBackColor = colorSettings.FormNotSelectedButtonUseVisualStyleBackColor;
                }
                else if (control is TabPage)
                {
                    control.BackColor = colorSettings.FormTabBackColor;
                    control.ForeColor = colorSettings.FormTabForeColor;
                }
                SetFormColors(control);
            }
        }

        private void ButtonClickHandler(object sender, EventArgs e)
        {
            // Back keeps the changes and returns to the caller; Exit tells the caller to close too.
            DialogResult = (sender == exitButton) ? DialogResult.Cancel : DialogResult.OK;
            if (!formClosing)
            {
                Close();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Font = CommonFont.GetDefaultFont();
            Cursor = Cursors.Default;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Any other way of closing is treated as Back.
            if (DialogResult != DialogResult.OK && DialogResult != DialogResult.Cancel)
            {
                formClosing = true;
                ButtonClickHandler(backButton, EventArgs.Empty);
            }
            Rectangle screen = Screen.GetBounds(this);
            ScopeConfiguration.Instance.SetFormCenterLocationPercent(formName,
                Math.Round((Left + Width / 2f) * 100f / screen.Width, 4), Math.Round((Top + Height / 2f) * 100f / screen.Height, 4));
            base.OnFormClosing(e);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // The saved centre is a percentage of the screen; a negative one keeps the form centred.
            Rectangle screen = Screen.GetBounds(this);
            double xPercent, yPercent;
            ScopeConfiguration.Instance.GetFormCenterLocationPercent(formName, out xPercent, out yPercent);
            int x = screen.Width / 2 - Width / 2;
            int y = screen.Height / 2 - Height / 2;
            if (xPercent >= 0 && yPercent >= 0)
            {
                x = (int)(xPercent * screen.Width / 100 - Width / 2);
                y = (int)(yPercent * screen.Height / 100 - Height / 2);
            }
            SetBounds(x, y, Width, Height, BoundsSpecified.Location);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Cursor = Cursors.NoMove2D;
            dragging = true;
            pointClicked = e.Location;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = false;
            Cursor = Cursors.Default;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragging && (Math.Abs(e.X - pointClicked.X) >= AllowPointOffset || Math.Abs(e.Y - pointClicked.Y) >= AllowPointOffset))
            {
                Point point = PointToScreen(e.Location);
                point.Offset(-pointClicked.X, -pointClicked.Y);
                Location = point;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            Disposed = true;
        }
    }
}
