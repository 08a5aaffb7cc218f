/*
 * Holds one static framework broker set by Initialize and resolves a service type through it,
 * returning the instance from the first registered provider.
 */
using System;
using DortaTro.XtFramework;

namespace Dortatro.Scope.Common.Library
{
    public class ServiceBroker
    {
        private static IXtServiceBroker m_broker;

        public static void Initialize(IXtServiceBroker broker)
        {
            m_broker = broker;
        }

        public static object GetService(Type serviceType)
        {
            if (m_broker != null)
            {
                System.Collections.ObjectModel.ReadOnlyCollection<IXtServiceProvider> providers = m_broker.GetProvidersOf(serviceType);

                if (providers != null && providers.Count > 0)
                {
                    return providers[0].GetService(serviceType);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // GetService throws until Initialize has run. If no provider exists for the type,
                // it returns null instead.
                throw new Exception("ServiceProvider not initialize with broker.");
            }
        }
    }
}
