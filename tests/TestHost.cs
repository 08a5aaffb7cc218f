using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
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

        /// <summary>Every control of type T below parent, depth first.</summary>
        public static IEnumerable<T> All<T>(Control parent) where T : Control =>
            parent.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(All<T>(c)));

        /// <summary>Runs open; once a dialog of type T shows, runs drive on it, then closes it if still open.</summary>
        public static void InDialog<T>(Action open, Action<T> drive) where T : Form
        {
            Exception failure = null;
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                    if (form != null)
                    {
                        timer.Stop();
                        try { drive(form); }
                        catch (Exception ex) { failure = ex; }
                        if (!form.IsDisposed && form.Visible) form.Close();
                    }
                };
                timer.Start();
                open();
            }
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }
    }
}
