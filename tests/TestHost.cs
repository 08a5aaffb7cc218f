using Host;

namespace Dortatro.Scope.Tests
{
    /// <summary>
    /// The stand-in host's broker and services, set up once for the test process the way the host
    /// program does it: the scope's viewer provider is initialised first (it sets up ServiceBroker).
    /// </summary>
    public static class TestHost
    {
        public static readonly HostBroker Broker = new HostBroker();
        public static readonly HostServices Services = new HostServices(Program.DeviceFor("LSPI"));
        public static readonly Dortatro.Scope.Viewer.ScopeViewer ViewerProvider = new Dortatro.Scope.Viewer.ScopeViewer();

        static TestHost()
        {
            Broker.Providers.Add(Services);
            ViewerProvider.Initialize(Broker);
            Broker.Providers.Add(ViewerProvider);
        }

        /// <summary>Makes sure the broker is set up before a test uses the scope's classes.</summary>
        public static HostServices Start()
        {
            return Services;
        }
    }
}
