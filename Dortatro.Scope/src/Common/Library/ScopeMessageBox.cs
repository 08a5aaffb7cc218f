/*
 * Builds a wrap-to-fit dialog from code: an icon and a text label above a row of buttons. Show and
 * ShowModeless both start with SetContent, which resets the text, icon, buttons and the
 * Enter/Escape links so one instance can be shown again. Show then adds buttons through AddButton,
 * which picks the Enter and Escape buttons from the order they are added, and runs the box
 * modally. ShowModeless adds no buttons and returns at once.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// The scope's own message box. Show is modal and may be called again on the same instance;
    /// ShowModeless shows a "please wait" box without buttons that the caller closes.
    /// </summary>
    public class ScopeMessageBox : Form
    {
        private PictureBox m_iconBox = new PictureBox();
        private Label m_textLabel = new Label();
        private FlowLayoutPanel m_buttonPanel = new FlowLayoutPanel();

        public ScopeMessageBox()
        {
            // Two-by-two grid: icon top left, text top right, and the button row spans the bottom
            // row.
            TableLayoutPanel layout = new TableLayoutPanel();
            layout.AutoSize = true;
            layout.ColumnCount = 2;
            layout.RowCount = 2;
            layout.Padding = new Padding(10);
            m_iconBox.Size = new Size(32, 32);
            m_iconBox.SizeMode = PictureBoxSizeMode.Zoom;
            m_textLabel.AutoSize = true;
            // A height of 0 means no height limit, so long text wraps at 400 px and the label
            // grows downward.
            m_textLabel.MaximumSize = new Size(400, 0);
            m_textLabel.Margin = new Padding(10);
            m_buttonPanel.AutoSize = true;
            // With right-to-left flow, the first button added sits at the right edge.
            m_buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            m_buttonPanel.Anchor = AnchorStyles.Right;
            layout.Controls.Add(m_iconBox, 0, 0);
            layout.Controls.Add(m_textLabel, 1, 0);
            layout.Controls.Add(m_buttonPanel, 0, 1);
            layout.SetColumnSpan(m_buttonPanel, 2);
            Controls.Add(layout);
            // GrowAndShrink refits the form to each new content, which matters when the same
            // instance is shown again with shorter text.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Font = CommonFont.GetDefaultFont();
        }

        /// <summary>
        /// Shows the box modally and returns the button pressed; closing the window gives Cancel.
        /// Owner and caption may be null.
        /// </summary>
        public DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            SetContent(text, caption, icon);
            // Cancel is added first so it lands rightmost and answers Escape. For example,
            // YesNoCancel reads Yes, No, Cancel from left to right; Enter gives Yes and Escape
            // gives Cancel.
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    AddButton(Properties.Resources.ScopeMessageBox_CancelButton, DialogResult.Cancel);
                    AddButton(Properties.Resources.ScopeMessageBox_OkButton, DialogResult.OK);
                    break;
                case MessageBoxButtons.YesNoCancel:
                    AddButton(Properties.Resources.ScopeMessageBox_CancelButton, DialogResult.Cancel);
                    AddButton(Properties.Resources.ScopeMessageBox_NoButton, DialogResult.No);
                    AddButton(Properties.Resources.ScopeMessageBox_YesButton, DialogResult.Yes);
                    break;
                case MessageBoxButtons.YesNo:
                    AddButton(Properties.Resources.ScopeMessageBox_NoButton, DialogResult.No);
                    AddButton(Properties.Resources.ScopeMessageBox_YesButton, DialogResult.Yes);
                    break;
                // Any other value, such as RetryCancel, gets a single OK button, which then
                // answers both Enter and Escape.
                default:
                    AddButton(Properties.Resources.ScopeMessageBox_OkButton, DialogResult.OK);
                    break;
            }
            return ShowDialog(owner);
        }

        /// <summary>
        /// Shows the box without buttons and paints it before returning, since the caller then
        /// keeps the UI thread busy. The caller closes it.
        /// </summary>
        public void ShowModeless(IWin32Window owner, string text, string caption, MessageBoxIcon icon)
        {
            SetContent(text, caption, icon);
            // This is the non-modal Form.Show(IWin32Window) overload, so it returns without
            // waiting.
            Show(owner);
            // Refresh paints the box now instead of waiting for the message loop.
            Refresh();
        }

        private void SetContent(string text, string caption, MessageBoxIcon icon)
        {
            Text = caption ?? string.Empty;
            m_textLabel.Text = text;
            // Clearing the buttons and the Accept/Cancel links is what makes reuse work. Otherwise
            // the old buttons would stay, and AddButton would never take the first new button as
            // the Escape button.
            m_buttonPanel.Controls.Clear();
            DialogResult = DialogResult.None;
            AcceptButton = null;
            CancelButton = null;
            // Hand and Stop share Error's value and Asterisk shares Information's, so they get
            // those images. Warning, Exclamation and None get no image.
            switch (icon)
            {
                case MessageBoxIcon.Error:
                    m_iconBox.Image = Properties.Resources.ErrorBackgroundImage;
                    break;
                case MessageBoxIcon.Information:
                    m_iconBox.Image = Properties.Resources.InfoBackgroundImage;
                    break;
                case MessageBoxIcon.Question:
                    m_iconBox.Image = Properties.Resources.QuestionBackgroundImage;
                    break;
                default:
                    m_iconBox.Image = null;
                    break;
            }
            // With no image, the picture box is hidden rather than left as an empty square.
            m_iconBox.Visible = m_iconBox.Image != null;
        }

        /// <summary>
        /// Buttons are added right to left. The first one added answers Escape, the last one Enter.
        /// </summary>
        private void AddButton(string text, DialogResult result)
        {
            Button button = new Button();
            button.Text = text;
            button.DialogResult = result;
            button.AutoSize = true;
            button.MinimumSize = new Size(75, 25);
            m_buttonPanel.Controls.Add(button);
            // Only the first button added sets CancelButton. Every later button overwrites
            // AcceptButton, so the last one added answers Enter.
            if (CancelButton == null)
            {
                CancelButton = button;
            }
            AcceptButton = button;
        }
    }
}
