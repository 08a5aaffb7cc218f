// Stand-in for the host program's services (not part of this project): the broker and the plain
// services the modules ask it for. Only what the modules call is here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using DortaTro.Interfaces.AtlasResource;
using DortaTro.Interfaces.CommonControls;
using DortaTro.Interfaces.Configuration;
using DortaTro.Interfaces.Host;
using DortaTro.Interfaces.Logger;
using DortaTro.Interfaces.PeripheralManager;
using DortaTro.Interfaces.SystemSettings;
using DortaTro.Interfaces.VehicleIdentification;
using DortaTro.XtFramework;
using TALTANOR.PrintService.Interface;

namespace Host
{
    /// <summary>Hands each service type to the providers that support it.</summary>
    public class HostBroker : IXtServiceBroker
    {
        public readonly List<IXtServiceProvider> Providers = new List<IXtServiceProvider>();

        public ReadOnlyCollection<IXtServiceProvider> GetProvidersOf(Type serviceType)
        {
            return Providers.FindAll(p => p.SupportedServices.Contains(serviceType)).AsReadOnly();
        }
    }

    /// <summary>A command the host shows as a button or menu item.</summary>
    public class HostCommand : ICommand2
    {
        private bool m_enabled = true;

        public HostCommand(int contextKey, string text, CommandType type, bool kept, string id)
        {
            ContextKey = contextKey;
            Text = text;
            Type = type;
            Kept = kept;
            Id = id;
        }

        public int ContextKey { get; private set; }
        /// <summary>Added with the flag set (main-menu and back commands): ClearCommands keeps it.</summary>
        public bool Kept { get; private set; }
        public string Id { get; private set; }
        public string Text { get; private set; }
        public CommandType Type { get; private set; }
        public event EventHandler Executed;
        public event EventHandler Changed;

        public bool Enabled
        {
            get { return m_enabled; }
            set { if (m_enabled != value) { m_enabled = value; Changed?.Invoke(this, EventArgs.Empty); } }
        }

        public void Execute()
        {
            if (m_enabled)
            {
                Executed?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>A peripheral as the peripheral manager reports it.</summary>
    public class HostDevice : IPeripheralDevice
    {
        public PeripheralCategory PeripheralCategory { get; set; }
        public PeripheralDeviceType DeviceType { get; set; }
        public string DeviceName { get; set; }
        public PeripheralConnectionType ConnectType { get; set; }
        public int COMPortIndex { get; set; }
        public string DeviceAddress { get; set; }
    }

    /// <summary>
    /// The host's services. The peripheral manager reports the scope chosen on the command line.
    /// </summary>
    public class HostServices : IXtServiceProvider, IModuleHost4, ICommandManager2, ICommonControlFactory,
        IPeripheralManagerService2, IPowerManager, ILogger, IPrintService, IVehicleAttributeSelector6,
        IConfigurationService4, IBreadcrumbManager3, IAtlasResource, IBackupRestore
    {
        private static readonly Type[] s_services =
        {
            typeof(IModuleHost4), typeof(ICommandManager2), typeof(ICommonControlFactory), typeof(IPeripheralManagerService2),
            typeof(IPowerManager), typeof(ILogger), typeof(IPrintService), typeof(IVehicleAttributeSelector6),
            typeof(IConfigurationService4), typeof(IBreadcrumbManager3), typeof(IAtlasResource), typeof(IBackupRestore)
        };

        public readonly List<HostCommand> Commands = new List<HostCommand>();
        public readonly List<string> Breadcrumbs = new List<string>();
        public readonly Dictionary<string, string> VehicleAttributes = new Dictionary<string, string>();
        public IAtlasModule ActiveModule;
        public string PrintFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Raised when the commands or the breadcrumb trail change.</summary>
        public event EventHandler Changed;

        /// <summary>Raised when a module asks to be shown or to go home.</summary>
        public event EventHandler<ModuleChangingEventArgs> ModuleRequested;

        public HostServices(HostDevice device)
        {
            Device = device;
        }

        public HostDevice Device { get; private set; }

        #region IXtServiceProvider
        public string Name => "Host";
        public ReadOnlyCollection<Type> RequiredServices => new List<Type>().AsReadOnly();
        public ReadOnlyCollection<Type> SupportedServices => new List<Type>(s_services).AsReadOnly();
        public void Initialize(IXtServiceBroker broker) { }
        public object GetService(Type serviceType) => Array.IndexOf(s_services, serviceType) >= 0 ? this : null;
        #endregion

        #region IModuleHost4
        public event EventHandler<ModuleChangingEventArgs> ActiveModuleChanged;
        public event EventHandler Close;

        /// <summary>Makes a module the active one and tells the modules, as the host does.</summary>
        public void ActivateModule(IAtlasModule module)
        {
            IAtlasModule from = ActiveModule;
            ActiveModule = module;
            ActiveModuleChanged?.Invoke(this, new ModuleChangingEventArgs(from, module));
        }

        public void RaiseClose() => Close?.Invoke(this, EventArgs.Empty);
        public void SetActiveModule(IAtlasModule module) => ModuleRequested?.Invoke(this, new ModuleChangingEventArgs(ActiveModule, module));
        public void NavigateToHome() => ModuleRequested?.Invoke(this, new ModuleChangingEventArgs(ActiveModule, null));
        #endregion

        #region ICommandManager2
        public ICommand2 AddCommand(int contextKey, string text, string imageKey, CommandType type, CommandPriority priority, bool flag, string commandId)
        {
            Commands.RemoveAll(c => c.ContextKey == contextKey && c.Id == commandId);
            HostCommand command = new HostCommand(contextKey, text, type, flag, commandId);
            command.Changed += (s, e) => Changed?.Invoke(this, EventArgs.Empty);
            Commands.Add(command);
            return command;
        }

        public void RemoveCommand(int contextKey, ICommand2 command) => Commands.Remove(command as HostCommand);
        public void ClearCommands(int contextKey) => Commands.RemoveAll(c => c.ContextKey == contextKey && !c.Kept);
        public void CommitChange(int contextKey) => Changed?.Invoke(this, EventArgs.Empty);
        #endregion

        public ISingleItemCommand2 CreateSingleItemCommand(Panel container) => new MockSingleItemCommand(container);

        #region IPeripheralManagerService2
        public event EventHandler<ConnectionNotificationEventArgs2> NewDeviceArrived;
        public event EventHandler<ConnectionNotificationEventArgs2> DeviceRemoved;

        public IPeripheralDevice GetPeripheralDevice(PeripheralCategory category)
        {
            if (Device == null)
            {
                return null;
            }
            if (category == PeripheralCategory.Oscilloscope && Device.DeviceType == PeripheralDeviceType.PD_SCAN_USB_HS2)
            {
                return new HostDevice { PeripheralCategory = category, DeviceType = PeripheralDeviceType.Bluetooth, DeviceName = Device.DeviceName, ConnectType = PeripheralConnectionType.ComPort, COMPortIndex = Device.COMPortIndex, DeviceAddress = Device.DeviceAddress };
            }
            return category == Device.PeripheralCategory ? Device : null;
        }

        /// <summary>Plugs a device in or, with null, pulls the current one out.</summary>
        public void ChangeDevice(HostDevice device)
        {
            HostDevice old = Device;
            Device = device;
            if (old != null)
            {
                DeviceRemoved?.Invoke(this, new ConnectionNotificationEventArgs2(old));
            }
            if (device != null)
            {
                NewDeviceArrived?.Invoke(this, new ConnectionNotificationEventArgs2(device));
            }
        }
        #endregion

        #region IPowerManager
        public event EventHandler SuspendInitiated;
        public event EventHandler ResumeInitiated;
        public bool SleepTimerDisabled { get; private set; }
        public bool DisableSleepTimer() => SleepTimerDisabled = true;
        public void EnableSleepTimer() => SleepTimerDisabled = false;
        public void Suspend() => SuspendInitiated?.Invoke(this, EventArgs.Empty);
        public void Resume() => ResumeInitiated?.Invoke(this, EventArgs.Empty);
        #endregion

        #region ILogger
        public LoggingLevel LoggingLevel => LoggingLevel.Debug;
        public void Information(string component, string message) => Console.WriteLine("INFO  " + component + ": " + message);
        public void Warning(string component, string message) => Console.WriteLine("WARN  " + component + ": " + message);
        public void Error(string component, string message) => Console.WriteLine("ERROR " + component + ": " + message);
        public void Debug(string component, string message) => Console.WriteLine("DEBUG " + component + ": " + message);
        public void WriteLog(LoggingLevel level, string component, string message, Exception exception) =>
            Console.WriteLine(level + " " + component + ": " + message + (exception == null ? "" : " " + exception));
        #endregion

        /// <summary>Saves the printed picture as a PNG file in the print folder.</summary>
        public void PrintBmp(Bitmap bitmap)
        {
            string path = Path.Combine(PrintFolder, "print-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".png");
            bitmap.Save(path, ImageFormat.Png);
            Console.WriteLine("Printed to " + path);
        }

        public VehicleAttribute GetAttribute(string diagType, string attributeName)
        {
            string value;
            return VehicleAttributes.TryGetValue(attributeName, out value) ? new VehicleAttribute { Value = value } : null;
        }

        public PresentationStyle PresentationStyle => PresentationStyle.Style2010;

        #region IBreadcrumbManager3
        public void StartBreadCrumbTrail(int contextKey, string text, string imageKey) { Breadcrumbs.Clear(); Breadcrumbs.Add(text); Changed?.Invoke(this, EventArgs.Empty); }
        public void StepBack(int contextKey) { if (Breadcrumbs.Count > 0) Breadcrumbs.RemoveAt(Breadcrumbs.Count - 1); Changed?.Invoke(this, EventArgs.Empty); }
        public void StepForward(int contextKey, string text) { Breadcrumbs.Add(text); Changed?.Invoke(this, EventArgs.Empty); }
        #endregion

        public Color FormBackgroundColor => SystemColors.Control;
        public Color FormForegroundColor => SystemColors.ControlText;

        public event EventHandler RestoreComplete;
    }
}
