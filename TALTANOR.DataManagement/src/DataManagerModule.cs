/*
 * Wraps a data-management control as an XtFramework module. The constructor stores the service
 * broker and creates the main control. InitializeModule later passes that broker to the control.
 * The Control and MenuStrip properties expose the control and its menu to the host. Activate and
 * Deactivate do nothing.
 */
using System;
using System.Xml;
using System.Windows.Forms;

using DortaTro.XtFramework;
using TALTANOR.DataManagement.Interface;
using TALTANOR.DataManagement.VisualComponents;

namespace TALTANOR.DataManagement
{
    public class DataManagerModule : TALTANOR.DataManagement.Interface.IDataManagerModule, IXtModule, IXtMenuProvider
    {
        #region Private Data Members

        private IXtServiceBroker m_broker;
        private DataManagerMain m_moduleControl;

        #endregion

        #region Constructors

        /// <summary>
        /// The xml argument is ignored; this overload only chains to the broker-only constructor.
        /// </summary>
        [Obsolete("This constructor has been deprecated. Use DataManagerModule(IXtServiceBroker) instead")]
        public DataManagerModule(IXtServiceBroker broker, XmlElement xml)
            : this(broker)
        {
            // This constructor has been deprecated. Use DataManagerModule(IXtServiceBroker) instead.
        }

        public DataManagerModule(IXtServiceBroker broker)
        {
            m_broker = broker;
            m_moduleControl = new DataManagerMain();
        }

        #endregion

        #region IXtModule Members

        public void Activate()
        {
        }

        public Control Control
        {
            get
            {
                return m_moduleControl;
            }
        }

        public void Deactivate()
        {
        }

        public void InitializeModule()
        {
            // The control gets the broker here rather than at construction, so it has no broker
            // until the host calls this method.
            m_moduleControl.Initialize(m_broker);
        }

        #endregion

        #region IXtMenuProvider Members

        public string Title
        {
            get
            {
                return "Data Manager";
            }
        }

        public MenuStrip MenuStrip
        {
            get
            {
                // Passes through the main control's own menu, so whatever it builds is what the
                // host shows.
                return m_moduleControl.MenuStrip;
            }

        }

        #endregion
    }
}
