using System;
using System.Windows.Forms;
using Dortatro.Scope.Module.Properties;
using Dortatro.Scope.Common.Library;
using DortaTro.Interfaces.Logger;
using DortaTro.Interfaces.Host;
using DortaTro.Interfaces.DaqDisplay;
using DortaTro.Interfaces.PeripheralManager;
using DortaTro.XtFramework;

namespace Dortatro.Scope.Module
{
    /// <summary>
    /// The AtlasModule interface component.
    /// </summary>
    public class ScopeModule : IAtlasModule, IXtMenuProvider, IScopeViewerService2
    {
        /// <summary>
        /// The control exists from construction, before the host calls InitializeModule.
        /// </summary>
        private Dortatro.Scope.Module.Presentation.ScopeModuleControl m_scopeModuleControl;
        private bool m_passedAuthentication;
        private int m_contextKey;
        private IModuleHost4 m_moduleHost;
        private ICommandManager2 m_cmdManager;
        /// <summary>
        /// The image key, the command id and the name passed to Logging are fixed for every
        /// instance.
        /// </summary>
        private String m_imageKey = "labscope";
        private String m_commandId = "Scope Multimeter";
        private String m_componentName = "DaqDisplay";

        public ScopeModule()
        {
            m_passedAuthentication = false;

            // The logger service is optional. Without it, Logging.Initialize is not called.
            ILogger logger = ServiceBroker.GetService(typeof(ILogger)) as ILogger;
            if (logger != null)
            {
                Logging.Initialize(logger, m_componentName);
            }

            m_scopeModuleControl = new Presentation.ScopeModuleControl();
        }

        /// <summary>
        /// Handles the Parent Control SizeChanged event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">
        /// A <see cref="System.EventArgs"/>
        /// that contains the event data.
        /// </param>
        protected void Parent_SizeChanged(object sender, EventArgs e)
        {
            // The control copies its parent's size, so a Parent must be set when this event fires.
            m_scopeModuleControl.Size = m_scopeModuleControl.Parent.Size;
        }
        #region AtlasModule

        /// <summary>
        /// Gets the module control component.
        /// </summary>
        /// <value>The control component.</value>
        public Control Control
        {
            get
            {
                return m_scopeModuleControl;
            }
        }

        /// <summary>
        /// Gets the unique context key for this AtlasModule instance.
        /// </summary>
        /// <value>The context key.</value>
        public int ContextKey
        {
            get
            {
                return m_contextKey;
            }
        }

        /// <summary>
        /// Gets the name of the module. This is a unique string that identifies this
        /// AtlasModule
        /// instance to the Host and the user.
        /// </summary>
        /// <value>The name of the module.</value>
        public string ModuleName
        {
            get
            {
                // This resource string names the main-menu command. The host events are matched
                // against it case-insensitively, so it must differ from every other module's name.
                return Resource.tabScopeCaption;
            }
        }

        /// <summary>
        /// Called by the Host just prior to the module being displayed.
        /// </summary>
        /// <param name="contextKey">The context key.</param>
        public void InitializeModule(int contextKey)
        {
            try 
            {
                // The key is stored first because AddHomePageCommand and the control both read it.
                m_contextKey = contextKey;

                // A service of another type makes this cast throw. The catch below then skips the
                // command and the context key.
                m_moduleHost = (IModuleHost4)ServiceBroker.GetService(typeof(IModuleHost4));
                if (m_moduleHost != null)
                {
                    // Every call subscribes again. ModuleHost_Close removes only one subscription
                    // of each handler.
                    m_moduleHost.ActiveModuleChanged += new EventHandler<ModuleChangingEventArgs>(ModuleHost_ActiveModuleChanged);
                    m_moduleHost.Close += new EventHandler(ModuleHost_Close);
                }

                m_cmdManager = (ICommandManager2)ServiceBroker.GetService(typeof(ICommandManager2));
                AddHomePageCommand();
                // The control reads this key lazily, when its Menu is read or the module is
                // activated.
                m_scopeModuleControl.ContextKey = m_contextKey;
            }
            catch(Exception e)
            {
                Dortatro.Scope.Common.Library.Logging.Error("Error Message: ", e);
            }

        }

        /// <summary>
        /// Adds the home page command.
        /// </summary>
        private void AddHomePageCommand()
        {
            if (m_cmdManager != null)
            {
                ICommand2 cmdHomePage = m_cmdManager.AddCommand(m_contextKey, ModuleName, m_imageKey, CommandType.MainMenu, CommandPriority.Normal, true, m_commandId);
                if (cmdHomePage != null)
                {
                    cmdHomePage.Executed += new EventHandler(HomePageCommand_Executed);
                    // The menu entry is disabled until m_passedAuthentication is true.
                    if (!m_passedAuthentication)
                    {
                        cmdHomePage.Enabled = false;
                    }
                    // The change is committed after the Enabled state is set, so the host receives
                    // the final state.
                    m_cmdManager.CommitChange(m_contextKey);
                }
            }
        }


        /// <summary>
        /// Handles the HomePageCommand Executing event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">
        /// A <see cref="System.EventArgs"/>
        /// that contains the event data.
        /// </param>
        private void HomePageCommand_Executed(object sender, EventArgs e)
        {
            if (m_moduleHost != null)
            {
                m_moduleHost.SetActiveModule(this);
            }
        }

        /// <summary>
        /// Handles the ModuleHost ActiveModuleChanged event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">
        /// A <see cref="DortaTro.Interfaces.Host.ModuleChangingEventArgs"/>
        /// that contains the event data.
        /// </param>
        private void ModuleHost_ActiveModuleChanged(object sender, ModuleChangingEventArgs e)
        {
            // ChangingTo is checked first, so a change to and from this module counts as an
            // activation.
            if (String.Equals(e.ChangingTo.ModuleName, ModuleName, StringComparison.OrdinalIgnoreCase))
            {
                // Activate
                m_scopeModuleControl.ModuleActivated(true);
                // Activation can add menu state, and that state is committed for this context.
                m_cmdManager.CommitChange(m_contextKey);
            }
            else if (String.Equals(e.ChangingFrom.ModuleName, ModuleName, StringComparison.OrdinalIgnoreCase))
            {
                // Deactivate
                m_scopeModuleControl.ModuleActivated(false);
                m_cmdManager.CommitChange(m_contextKey);
            }
        }

        /// <summary>
        /// Handles the ModuleHost Close event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ModuleHost_Close(object sender, EventArgs e)
        {
            try
            {
                // Pages are deactivated and closed before the commands are cleared.
                m_scopeModuleControl.HostClosing();
                if (m_cmdManager != null)
                {
                    m_cmdManager.ClearCommands(m_contextKey);
                    m_cmdManager.CommitChange(m_contextKey);
                }

                #region ScopeGLU
                // Unsubscribing last means a failure in the earlier steps leaves these handlers
                // attached.
                m_moduleHost.ActiveModuleChanged -= ModuleHost_ActiveModuleChanged;
                m_moduleHost.Close -= ModuleHost_Close;
                #endregion
            }
            catch (Exception excp)
            {
                Dortatro.Scope.Common.Library.Logging.Error("Error Message: ", excp);
            }
        }
        #endregion
        #region IXtMenuProvider
        /// <summary>
        /// Gets the menu strip.
        /// </summary>
        /// <value>The menu strip.</value>
        public MenuStrip MenuStrip
        {
            get
            {
                // Reading this may build the preset and scope pages on first access.
                return m_scopeModuleControl.Menu;
            }
        }
        #endregion
        #region IFlashUtility
        /// <summary>
        /// Gets the peripheral reprogramming interface.
        /// </summary>
        /// <value>The peripheral reprogramming.</value>
        public IPeripheralReprogramming5 PeripheralReprogramming
        {
            get
            {
                IPeripheralReprogramming5 ret = null;
                if (m_scopeModuleControl != null)
                {
                    // Both peripheral getters return null whenever no scope controller is
                    // available.
                    ret = m_scopeModuleControl.PeripheralReprogramming;
                }
                return ret;
            }
        }

        /// <summary>
        /// Gets the peripheral communication interface.
        /// </summary>
        /// <value>The peripheral communication.</value>
        public IPeripheralCommunication2 PeripheralCommunication
        {
            get
            {
                IPeripheralCommunication2 ret = null;
                if (m_scopeModuleControl != null)
                {
                    ret = m_scopeModuleControl.PeripheralCommunication;
                }
                return ret;
            }
        }
        #endregion
        #region IScopeViewerService2 Members
        IScopeViewerForm2 IScopeViewerService2.CreateScopeViewerForm(Control parent, bool withHardware)
        {
            // Each call makes a separate viewer with its own controller. Closing that viewer shuts
            // down only that controller.
            Presentation.ScopeViewer scopeViewer = new Presentation.ScopeViewer(parent, withHardware);
            return scopeViewer;
        }
        #endregion
    }
}
