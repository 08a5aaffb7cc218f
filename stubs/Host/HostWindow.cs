// Stand-in for the host program's window (not part of this project): one tab per module, the
// host's main menu on the Home tab, and a command bar with the active module's commands.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DortaTro.Interfaces.DaqDisplay;
using DortaTro.Interfaces.Host;
using DortaTro.XtFramework;
using TALTANOR.Viewer.Interface;

namespace Host
{
    /// <summary>A module of the host's own, or one that is not an IAtlasModule, by name.</summary>
    public class NamedModule : IAtlasModule
    {
        public NamedModule(string name, Control control)
        {
            ModuleName = name;
            Control = control;
        }

        public Control Control { get; private set; }
        public int ContextKey => 0;
        public string ModuleName { get; private set; }
        public void InitializeModule(int contextKey) { }
    }

    public class HostWindow : Form
    {
        public const int ScopeContextKey = 1;
        public const int ViewerContextKey = 2;

        private readonly HostServices m_services;
        private readonly IXtServiceProvider m_viewerProvider;
        private readonly IAtlasModule m_scopeModule;
        private readonly TabControl m_tabs = new TabControl();
        private readonly FlowLayoutPanel m_mainMenu = new FlowLayoutPanel();
        private readonly ToolStrip m_commandBar = new ToolStrip();
        private readonly ToolStripLabel m_breadcrumbs = new ToolStripLabel();
        private readonly Dictionary<TabPage, IAtlasModule> m_modules = new Dictionary<TabPage, IAtlasModule>();
        private readonly Dictionary<IAtlasModule, int> m_contextKeys = new Dictionary<IAtlasModule, int>();

        public HostWindow(HostServices services, IXtServiceProvider viewerProvider, IAtlasModule scopeModule, IXtModule dataManager, string dataManagerTitle, Dictionary<string, string> componentSettings)
        {
            m_services = services;
            m_viewerProvider = viewerProvider;
            m_scopeModule = scopeModule;
            Text = "Host";
            Width = 1024;
            Height = 768;

            MenuStrip hostMenu = new MenuStrip();
            ToolStripMenuItem hostItem = new ToolStripMenuItem("Host");
            hostItem.DropDownItems.Add("Open data file...", null, (s, e) => OpenFile());
            hostItem.DropDownItems.Add("Component-test viewer", null, (s, e) => OpenComponentViewer(componentSettings));
            hostItem.DropDownItems.Add("Exit", null, (s, e) => Close());
            hostMenu.Items.Add(hostItem);

            m_mainMenu.Dock = DockStyle.Fill;
            AddTab(new NamedModule("Home", m_mainMenu), null, 0);
            m_services.ActiveModule = m_modules[m_tabs.TabPages[0]];
            AddTab(scopeModule, ((IXtMenuProvider)scopeModule).MenuStrip, ScopeContextKey);
            AddTab(new NamedModule(dataManagerTitle, dataManager.Control), ((IXtMenuProvider)dataManager).MenuStrip, -1);
            m_tabs.Dock = DockStyle.Fill;
            m_tabs.SelectedIndexChanged += (s, e) => m_services.ActivateModule(m_modules[m_tabs.SelectedTab]);

            m_commandBar.Dock = DockStyle.Bottom;
            Controls.Add(m_tabs);
            Controls.Add(m_commandBar);
            Controls.Add(hostMenu);
            MainMenuStrip = hostMenu;

            m_services.Changed += (s, e) => RefreshCommands();
            m_services.ModuleRequested += (s, e) => SelectModule(e.ChangingTo);
            FormClosing += (s, e) => m_services.RaiseClose();
            RefreshCommands();
        }

        /// <summary>Shows a module's tab; the tab change tells the modules.</summary>
        public void SelectModule(IAtlasModule module)
        {
            foreach (KeyValuePair<TabPage, IAtlasModule> pair in m_modules)
            {
                if (module == null ? pair.Key == m_tabs.TabPages[0] : pair.Value == module)
                {
                    m_tabs.SelectedTab = pair.Key;
                }
            }
        }

        /// <summary>Opens a file with the file viewer service the scope's viewer provider serves.</summary>
        public void OpenFile(string path = null)
        {
            IFileViewerService viewer = (IFileViewerService)m_viewerProvider.GetService(typeof(IFileViewerService));
            if (path == null)
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    string extensions = string.Join(";*", viewer.SupportedFileExtensions);
                    string filter = "*" + extensions.ToLowerInvariant() + ";*" + extensions.ToUpperInvariant();
                    dialog.Filter = "Scope files (" + filter + ")|" + filter;
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    path = dialog.FileName;
                }
            }
            viewer.ShowFile(path);
        }

        /// <summary>Opens the component-test viewer and loads the given meter settings into it.</summary>
        public IScopeViewerForm2 OpenComponentViewer(Dictionary<string, string> settings)
        {
            Panel parent = new Panel { Size = ClientSize, Tag = ViewerContextKey };
            IScopeViewerForm2 viewer = ((IScopeViewerService2)m_scopeModule).CreateScopeViewerForm(parent, true);
            viewer.Form.Show(this);
            viewer.LoadSettings(settings);
            return viewer;
        }

        private void AddTab(IAtlasModule module, MenuStrip menu, int contextKey)
        {
            TabPage page = new TabPage(module.ModuleName);
            module.Control.Dock = DockStyle.Fill;
            page.Controls.Add(module.Control);
            if (menu != null)
            {
                menu.Dock = DockStyle.Top;
                page.Controls.Add(menu);
            }
            m_tabs.TabPages.Add(page);
            m_modules[page] = module;
            m_contextKeys[module] = contextKey;
        }

        private void RefreshCommands()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(RefreshCommands));
                return;
            }
            m_mainMenu.Controls.Clear();
            m_commandBar.Items.Clear();
            IAtlasModule active = m_tabs.SelectedTab == null ? null : m_modules[m_tabs.SelectedTab];
            int activeKey = active == null ? 0 : m_contextKeys[active];
            foreach (HostCommand command in m_services.Commands.ToArray())
            {
                HostCommand current = command;
                if (command.Type == CommandType.MainMenu)
                {
                    Button button = new Button { Text = command.Text, Enabled = command.Enabled, AutoSize = true };
                    button.Click += (s, e) => current.Execute();
                    m_mainMenu.Controls.Add(button);
                }
                else if (command.ContextKey == activeKey)
                {
                    ToolStripButton button = new ToolStripButton(command.Text) { Enabled = command.Enabled };
                    button.Click += (s, e) => current.Execute();
                    m_commandBar.Items.Add(button);
                }
            }
            m_breadcrumbs.Text = string.Join(" > ", m_services.Breadcrumbs);
            m_commandBar.Items.Add(m_breadcrumbs);
        }
    }
}
