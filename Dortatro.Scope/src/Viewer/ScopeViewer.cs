namespace Dortatro.Scope.Viewer
{
	using System;
	using System.Windows.Forms;
	using System.Collections.Generic;
    using Dortatro.Scope.Common.Library;
    using Dortatro.Scope.Module.Presentation;

    /// <summary>
    /// Scope Viewer provides the viewer functionality within the Intellect framework
    /// </summary>
    public class ScopeViewer : DortaTro.XtFramework.IXtServiceProvider, IServiceProvider, IDisposable
    {
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        // File Viewer
        private ScopeFileViewerService scopeFileViewerService = new ScopeFileViewerService();

        #region IServiceProvider Members
        /// <summary>
		/// Map the Viewer Interfaces to their implementation
		/// </summary>
		/// <param name="serviceType">Viewer Interface to map</param>
		/// <returns>The implementation of the interface</returns>
		object IServiceProvider.GetService(Type serviceType)
		{
			// Any service type other than IFileViewerService returns null. Callers must treat null
			// as meaning the service is not supported.
			object service = null;

			if (serviceType == typeof(TALTANOR.Viewer.Interface.IFileViewerService))
			{
				// The same viewer service instance is returned on every request, for the whole
				// lifetime of this provider.
				service = scopeFileViewerService;
			}

			return service;
		}	
        #endregion IServiceProvider Members

		#region IXtServiceProvider Members

		public string Name
		{
			get
			{
                return "ScopeViewer";
			}
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<System.Type> RequiredServices
		{
			get
			{
                // A new, empty list is returned on each call, so callers cannot alter this
                // provider's state through it.
                List<Type> list = new List<Type>();

                return list.AsReadOnly();
			}
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<System.Type> SupportedServices
		{
			get
			{
                // This list must stay in step with the types that GetService actually answers.
                return new List<Type>(
                    new System.Type[]
                    {
                        typeof(global::TALTANOR.Viewer.Interface.IFileViewerService)
                    }
                ).AsReadOnly();
			}
		}

        public void Initialize(DortaTro.XtFramework.IXtServiceBroker broker)
        {
            // The viewer application calls this method to supply its service broker to this viewer
            ServiceBroker.Initialize(broker);
        }

		#endregion IXtServiceProvider Members
	}
}
