using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Module.Properties;
using Dortatro.Scope.Presentation;
using Dortatro.Scope.Presentation.Interfaces;
using DortaTro.Interfaces.PeripheralManager;

namespace Dortatro.Scope.Module.Presentation
{
    /// <summary>
    /// The control that presents the base scope implementation.
    /// </summary>
    public partial class ScopeModuleControl : UserControl
    {
        /// <summary>
        /// The constructor sets this to a default controller. The first Initialize call replaces it
        /// because no preset controller exists yet.
        /// </summary>
        private ScopeController m_scopeController;
        private IPresetPresentation m_presetController;

        #region Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="ScopeModuleControl"/> class.
        /// </summary>
        public ScopeModuleControl()
        {
            InitializeComponent();

            m_scopeController = new ScopeController();

            CreateControl();
        }

        public MenuStrip Menu
        {
            get
            {
                // Reading Menu can build both pages, because Initialize runs here on first use.
                Initialize(ContextKey);  
                MenuStrip ret = null;
                if (m_scopeController != null)
                {
                    ret = m_scopeController.Menu;
                }
                return ret;
            }
        }
        /// <summary>
        /// Handles the host closing.
        /// </summary>
        public void HostClosing()
        {
            // Deactivation runs before the controller is closed.
            ModuleActivated(false);
            if (m_scopeController != null)
            {
                m_scopeController.Close();
            }
        }

        /// <summary>
        /// Notification from the Host that this Module has been activated.
        /// </summary>
        /// <param name="isActivated">if set to <c>true</c> [is activated].</param>
        public void ModuleActivated(bool isActivated)
        {
            // After the first call both controllers are set, so later calls to Initialize change
            // nothing.
            Initialize(ContextKey);  
            
            if (m_scopeController != null)
            {
                m_scopeController.ModuleActivated(isActivated);
            }

        }

        /// <summary>
        /// Gets or sets the context key.
        /// </summary>
        /// <value>The context key.</value>
        public int ContextKey { get; set; }
        /// <summary>
        /// Gets the peripheral reprogramming interface.
        /// </summary>
        /// <value>The peripheral reprogramming.</value>
        public IPeripheralReprogramming5 PeripheralReprogramming
        {
            get
            {
                IPeripheralReprogramming5 ret = null;
                if (m_scopeController != null)
                {
                    ret = m_scopeController.PeripheralReprogramming;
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
                if (m_scopeController != null)
                {
                    ret = m_scopeController.PeripheralCommunication;
                }
                return ret;
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Called when the scope page wants to be shown or hidden. This method shows or hides the
        /// page as appropriate and sets the state on the preset page to match the scope page.
        /// </summary>
        /// <param name="goneToScopeControl">
        /// If <c>true</c> the scope page is being shown, 
        /// or if <c>false</c> it is being hidden.
        /// </param>
        /// <param name="displayValue">
        /// The breadcrumb trail display value if the scope page is shown.
        /// </param>
        protected void PresetsPage_ChangeToScope(
            bool goneToScopeControl,
            string displayValue)
        {
            // If either page is missing, no page is switched and only a repaint happens.
            if ((m_presetController != null) && (m_scopeController != null))
            {
                if (goneToScopeControl)
                {
                    m_presetController.Control.SendToBack();
                    m_scopeController.Control.BringToFront();
                    // An empty value keeps the current breadcrumb trail. A null value is not equal
                    // to String.Empty, so it is assigned.
                    if (displayValue != String.Empty)
                    {
                        m_scopeController.ScopePresentation.CurrentBreadcrumbTrail = displayValue;
                    }
                }
                else
                {
                    m_scopeController.Control.SendToBack();
                    m_presetController.Control.BringToFront();
                }

            }
            Refresh();
        }

        /// <summary>
        /// Initializes the controller the first time the module is shown.
        /// </summary>
        protected void Initialize(int contextKey)
        {
            // This discards the controller made in the constructor so both are rebuilt together.
            if ((m_presetController == null) && (m_scopeController != null))
            {
                m_scopeController = null;
            }

            if ((m_presetController == null) && (m_scopeController == null))
            {
                // The preset control is created first because the scope controller takes it as an
                // argument. The wiring back into the preset control has to wait until the scope
                // controller exists.
                m_presetController = new PresetControl();
                m_scopeController = new ScopeController(true, ScopeInstanceType.ScopeInstanceType_Labscope, m_presetController);
                m_presetController.ScopeBusinessViewer = m_scopeController.ScopeBusinessViewer;
                m_presetController.ScopeBusinessFileCommands = m_scopeController.ScopeBusinessFileCommands;
                m_presetController.ScopePresentationCommands = m_scopeController.ScopePresentation.ScopePresentationCommands;
                // The preset control takes the property while the scope controller takes the
                // argument. Both callers pass ContextKey, so the values match.
                m_presetController.CommandBarContextKey = ContextKey;
                m_scopeController.SetContextKey(contextKey);
                m_scopeController.BreadcrumbTrailManager = m_presetController.BreadcrumbTrailManager;

                // The preset page is added first and the scope page second. The SendToBack call
                // below leaves the preset page on top.
                m_pageControl.Controls.Add(m_presetController.Control);

                // Configure this control to fill its parent.
                m_presetController.Control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom ;
                m_presetController.Control.Dock = DockStyle.Fill;
                m_presetController.Control.Location = new Point(0, 0);
                m_presetController.Control.Size = new Size(799, 464);
                // This event is the only path in this class that switches between the two pages.
                m_presetController.OnChangeToScopeEvent += new ChangeToScopeEvent(PresetsPage_ChangeToScope);

                m_pageControl.Controls.Add(m_scopeController.Control);

                // Configure this control to fill its parent.
                m_scopeController.Control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
                m_scopeController.Control.Dock = DockStyle.Fill;
                m_scopeController.Control.Location = new Point(0, 0);
                m_scopeController.Control.Size = new Size(799, 464);

                // Initialize the controller after adding it to the form so that it can't have
                // a String or Message box displayed with an owner of null.  Having an owner of
                // null allows other applications to lose focus to the message box.
                m_scopeController.Initialize();
                // The preset page is the one shown first after initialization.
                m_scopeController.Control.SendToBack();
            }
        }

        #endregion

    }
}
