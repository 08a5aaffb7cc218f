using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using DortaTro.XtFramework;
using TALTANOR.Viewer.Interface;

namespace TALTANOR.DataManagement.VisualComponents
{
    /// <summary>
    /// The data manager's screen: opens saved data files with the file viewers the host offers.
    /// </summary>
    public class DataManagerMain : UserControl
    {
        #region Private Data Members

        private IXtServiceBroker m_broker;
        private MenuStrip m_menuStrip;
        private ToolStripMenuItem m_openFileMenuItem;
        private Label m_statusLabel;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the screen; host services are used only after Initialize.
        /// </summary>
        public DataManagerMain()
        {
            m_statusLabel = new Label();
            m_statusLabel.Dock = DockStyle.Fill;
            m_statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            Controls.Add(m_statusLabel);

            m_openFileMenuItem = new ToolStripMenuItem("Open Data File...");
            m_openFileMenuItem.Click += new EventHandler(OpenFileMenuItem_Click);
            ToolStripMenuItem fileMenuItem = new ToolStripMenuItem("File");
            fileMenuItem.DropDownItems.Add(m_openFileMenuItem);
            m_menuStrip = new MenuStrip();
            m_menuStrip.Items.Add(fileMenuItem);
        }

        #endregion

        #region Public Members

        /// <summary>
        /// The screen's menu; the same instance for the screen's whole life.
        /// </summary>
        public MenuStrip MenuStrip
        {
            get
            {
                return m_menuStrip;
            }
        }

        /// <summary>
        /// Receives the host's service broker; the first point where host services may be used.
        /// </summary>
        public void Initialize(IXtServiceBroker broker)
        {
            m_broker = broker;
            m_statusLabel.Text = GetFileViewers().Count == 0 ? NoViewerMessage : string.Empty;
        }

        /// <summary>
        /// Shows the file with the first viewer that supports its extension.
        /// </summary>
        /// <returns>false when no viewer supports the file, which the screen then says.</returns>
        public bool ShowFile(string filePath)
        {
            string extension = Path.GetExtension(filePath);
            foreach (IFileViewerService viewer in GetFileViewers())
            {
                foreach (string supported in viewer.SupportedFileExtensions)
                {
                    if (string.Equals(supported, extension, StringComparison.OrdinalIgnoreCase))
                    {
                        m_statusLabel.Text = filePath;
                        viewer.ShowFile(filePath);
                        return true;
                    }
                }
            }
            m_statusLabel.Text = NoViewerMessage;
            return false;
        }

        /// <summary>
        /// The text the screen shows when no viewer serves a file.
        /// </summary>
        public const string NoViewerMessage = "No file viewer is available for this kind of data file.";

        #endregion

        #region Private Members

        private List<IFileViewerService> GetFileViewers()
        {
            List<IFileViewerService> viewers = new List<IFileViewerService>();
            if (m_broker != null)
            {
                IList<IXtServiceProvider> providers = m_broker.GetProvidersOf(typeof(IFileViewerService));
                if (providers != null)
                {
                    foreach (IXtServiceProvider provider in providers)
                    {
                        IFileViewerService viewer = provider.GetService(typeof(IFileViewerService)) as IFileViewerService;
                        if (viewer != null)
                        {
                            viewers.Add(viewer);
                        }
                    }
                }
            }
            return viewers;
        }

        private void OpenFileMenuItem_Click(object sender, EventArgs e)
        {
            List<string> patterns = new List<string>();
            foreach (IFileViewerService viewer in GetFileViewers())
            {
                foreach (string extension in viewer.SupportedFileExtensions)
                {
                    // Both cases: the dialog matches case-sensitively where the file system does.
                    patterns.Add("*" + extension.ToLowerInvariant());
                    patterns.Add("*" + extension.ToUpperInvariant());
                }
            }
            if (patterns.Count == 0)
            {
                m_statusLabel.Text = NoViewerMessage;
                MessageBox.Show(this, NoViewerMessage, m_openFileMenuItem.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                string filter = string.Join(";", patterns.ToArray());
                dialog.Filter = "Data files (" + filter + ")|" + filter;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    ShowFile(dialog.FileName);
                }
            }
        }

        #endregion
    }
}
