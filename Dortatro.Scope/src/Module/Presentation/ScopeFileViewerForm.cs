using System.Drawing;
using System.Windows.Forms;
using Dortatro.Scope.Module.Presentation;
using Dortatro.Scope.Presentation.Interfaces;

namespace Dortatro.Scope.Module.Presentation
{
    /// <summary>
    /// This form wraps the scope file viewer.
    /// This minimally satisfies the scope file viewer when it is
    /// contained outside the main Scope form.
    /// </summary>
    public partial class ScopeFileViewerForm : Form
    {
        ScopeController m_controller;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScopeFileViewerForm"/> class.
        /// </summary>
        /// <param name="controller">The scope controller.</param>
        public ScopeFileViewerForm(ScopeController controller)
        {
            m_controller = controller;
            InitializeComponent();
            // Manual placement is needed so the saved Location is used instead of the position
            // Windows picks by default.
            StartPosition = FormStartPosition.Manual;
            // This runs before MinimumSize is set, so a saved size smaller than 640x480 is
            // enlarged to that minimum.
            SetFormState();
            this.MinimumSize = new Size(640, 480);
            Icon = Dortatro.Scope.Module.Presentation.Properties.Resource.TitleBar_LabScope;
            FormClosing += new FormClosingEventHandler(ScopeViewer_FormClosing);
        }

        /// <summary>
        /// Sets the form state based on the latest user settings.
        /// </summary>
        private void SetFormState()
        {
            if (Settings1.Default.IsMaximized)
            {
                WindowState = FormWindowState.Maximized;
            }
            else
            {
                Size = Settings1.Default.LastFormState.Size;
                Location = Settings1.Default.LastFormState.Location;
            }
        }

        /// <summary>
        /// Handles the <see cref="Form.FormClosing"/> event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">
        /// A <see cref="FormClosingEventArgs"/>
        /// that contains the event data.
        /// </param>
        protected void ScopeViewer_FormClosing(object sender, FormClosingEventArgs e)
        {
            Form f = sender as Form;

            // The handler removes itself, so the controller shutdown and the settings save run at
            // most once per form.
            FormClosing -= new FormClosingEventHandler(ScopeViewer_FormClosing);

            if (m_controller != null)
            {
                m_controller.Close();
                Controls.Remove(m_controller.Control);
                // Clearing the field makes any later pass skip Close and the control removal.
                m_controller = null;
            }

            if (f != null)
            {
                Settings1.Default.IsMaximized = f.WindowState == FormWindowState.Maximized;
                // Outside the normal state the restore bounds are saved; SetFormState ignores them
                // while IsMaximized is true.
                Settings1.Default.LastFormState = f.WindowState == FormWindowState.Normal ? f.DesktopBounds : f.RestoreBounds;
                Settings1.Default.Save();
            }
        }
    }
}
