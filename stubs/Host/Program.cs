// Stand-in for the host program's start (not part of this project). It sets up the broker and
// services, initialises the scope's viewer provider first (it sets up the scope's broker), then
// creates the scope module and the data manager, shows them and activates the scope module.
//
// usage: Host.exe [--device LSPI|M4|M5|OBDELIA|none] [--component KEY=VALUE;...] [file]
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DortaTro.Interfaces.PeripheralManager;
using Dortatro.Scope.Module;
using TALTANOR.DataManagement;

namespace Host
{
    public static class Program
    {
        /// <summary>The device the peripheral manager reports for a --device name.</summary>
        public static HostDevice DeviceFor(string name)
        {
            PeripheralDeviceType type;
            switch (name.ToUpperInvariant())
            {
                case "LSPI": type = PeripheralDeviceType.PD_SCAN_USB_i; break;
                case "M4": type = PeripheralDeviceType.PD_SCAN_TOUCH; break;
                case "M5": type = PeripheralDeviceType.PD_SCAN_PLUS2; break;
                case "OBDELIA": type = PeripheralDeviceType.PD_SCAN_USB_HS2; break;
                default: return null;
            }
            return new HostDevice
            {
                PeripheralCategory = PeripheralCategory.Hardware,
                DeviceType = type,
                DeviceName = name.ToUpperInvariant(),
                ConnectType = type == PeripheralDeviceType.PD_SCAN_USB_HS2 ? PeripheralConnectionType.ComPort : PeripheralConnectionType.USB,
                COMPortIndex = 1,
                DeviceAddress = "7F0000000001"
            };
        }

        /// <summary>The meter settings the component-test viewer loads without --component: a lab scope.</summary>
        public static Dictionary<string, string> DefaultComponentSettings()
        {
            return new Dictionary<string, string> { { "CONTROLTYPE", "1" }, { "VIEW", "2" } };
        }

        [STAThread]
        public static void Main(string[] args)
        {
            string device = "LSPI";
            string file = null;
            Dictionary<string, string> componentSettings = DefaultComponentSettings();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--device" && i + 1 < args.Length)
                {
                    device = args[++i];
                }
                else if (args[i] == "--component" && i + 1 < args.Length)
                {
                    componentSettings.Clear();
                    foreach (string pair in args[++i].Split(';'))
                    {
                        string[] parts = pair.Split('=');
                        componentSettings[parts[0]] = parts.Length > 1 ? parts[1] : string.Empty;
                    }
                }
                else
                {
                    file = args[i];
                }
            }

            Application.EnableVisualStyles();
            HostBroker broker = new HostBroker();
            HostServices services = new HostServices(DeviceFor(device));
            broker.Providers.Add(services);
            Dortatro.Scope.Viewer.ScopeViewer viewerProvider = new Dortatro.Scope.Viewer.ScopeViewer();
            viewerProvider.Initialize(broker);
            broker.Providers.Add(viewerProvider);

            ScopeModule scopeModule = new ScopeModule();
            scopeModule.InitializeModule(HostWindow.ScopeContextKey);
            DataManagerModule dataManager = new DataManagerModule(broker);
            dataManager.InitializeModule();

            HostWindow window = new HostWindow(services, viewerProvider, scopeModule, dataManager, dataManager.Title, componentSettings);
            window.Shown += (s, e) =>
            {
                window.SelectModule(scopeModule);
                if (file != null)
                {
                    window.OpenFile(file);
                }
            };
            Application.Run(window);
        }
    }
}
