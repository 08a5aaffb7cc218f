using System.Windows.Forms;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Shows plain message boxes for code that has no window of its own.
    /// </summary>
    public class MessageBoxProvider
    {
        /// <summary>
        /// Shows a modal message box and returns the button pressed.
        /// </summary>
        public DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
