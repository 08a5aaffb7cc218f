// Stand-in for the host's DortaTro.Interfaces.PeripheralManager interface assembly (not part of
// this project). Written from the plug-in's callers: device detection, link state, reprogramming.
using System;
using System.Collections.ObjectModel;

namespace DortaTro.Interfaces.PeripheralManager
{
    /// <summary>The host's peripheral manager.</summary>
    public interface IPeripheralManagerService2
    {
        event EventHandler<ConnectionNotificationEventArgs2> NewDeviceArrived;
        event EventHandler<ConnectionNotificationEventArgs2> DeviceRemoved;
        IPeripheralDevice GetPeripheralDevice(PeripheralCategory category);
    }

    /// <summary>A device known to the peripheral manager.</summary>
    public interface IPeripheralDevice
    {
        PeripheralCategory PeripheralCategory { get; }
        PeripheralDeviceType DeviceType { get; }
        string DeviceName { get; }
        PeripheralConnectionType ConnectType { get; }
        int COMPortIndex { get; }
        string DeviceAddress { get; }
    }

    public class ConnectionNotificationEventArgs2 : EventArgs
    {
        public ConnectionNotificationEventArgs2(IPeripheralDevice device)
        {
            Device = device;
        }

        public IPeripheralDevice Device { get; private set; }
    }

    public enum PeripheralCategory { Hardware, Oscilloscope, Scope }

    public enum PeripheralDeviceType { PD_SCAN_USB_HS2, PD_SCAN_USB_i, PD_SCAN_TOUCH, PD_SCAN_PLUS2, Bluetooth, Scope, IScopeM4, IScopeM5, Obdelia, VerusScope, Micro }

    public enum PeripheralConnectionType { Unknown, USB, ComPort }

    /// <summary>
    /// The link state. Producers and consumers name the same state differently, so the names of
    /// one state share one value: 0 idle, 1 communicating, 2 not communicating.
    /// </summary>
    public enum PeripheralCommunicationState
    {
        Idle = 0,
        READY = 1,
        Connected = 1,
        CommOK = 1,
        Communicating = 1,
        Online = 1,
        COMM_SCOPE_PRESENT = 1,
        PeripheralCommunicationState_CommunicatingAsScope = 1,
        Disconnected = 2,
        CommBad = 2,
        NotCommunicating = 2,
        COMM_NO_COMM = 2
    }

    public class PeripheralCommunicationEventArgs2 : EventArgs
    {
        public PeripheralCommunicationEventArgs2(string deviceName, PeripheralDeviceType deviceType, PeripheralCommunicationState state, PeripheralConnectionType connectionType)
        {
            DeviceName = deviceName;
            DeviceType = deviceType;
            PeripheralCommState = state;
            ConnectionType = connectionType;
        }

        public string DeviceName { get; private set; }
        public PeripheralDeviceType DeviceType { get; private set; }
        public PeripheralCommunicationState PeripheralCommState { get; private set; }
        public PeripheralConnectionType ConnectionType { get; private set; }
    }

    /// <summary>Link-state events of a device.</summary>
    public interface IPeripheralCommunication2
    {
        event EventHandler<PeripheralCommunicationEventArgs2> PeripheralCommState;
    }

    /// <summary>Firmware download of a device.</summary>
    public interface IPeripheralReprogramming5
    {
        ReadOnlyCollection<PeripheralReprogrammingFile> GetFilesToReprogram(bool forceDownloadOfAllFiles);
        PeripheralDeviceType DeviceType { get; }
        PeripheralCategory PeripheralCategory { get; }
        bool Download();
        void DownloadAbort();
        event PeripheralReprogrammingStatusEvent3 OnReprogrammingStatusEvent3;
        event PeripheralReprogrammingRequestEvent3 OnPeripheralReprogrammingRequestEvent3;
    }

    /// <summary>A file to download to a device.</summary>
    public class PeripheralReprogrammingFile
    {
        public PeripheralReprogrammingFile(string fileName, string version)
        {
            FileName = fileName;
            Version = version;
        }

        public string FileName { get; private set; }
        public string Version { get; private set; }
    }

    public delegate void PeripheralReprogrammingStatusEvent3(object sender, PeripheralReprogrammingStatusEventArgs3 eventArgs);

    public class PeripheralReprogrammingStatusEventArgs3 : EventArgs
    {
        public PeripheralReprogrammingStatusEventArgs3(int percentComplete, string message)
        {
            PercentComplete = percentComplete;
            Message = message;
        }

        public int PercentComplete { get; private set; }
        public string Message { get; private set; }
    }

    public delegate void PeripheralReprogrammingRequestEvent3(object sender, PeripheralReprogrammingRequestEventArgs3 eventArgs);

    public class PeripheralReprogrammingRequestEventArgs3 : EventArgs
    {
        public PeripheralReprogrammingRequestEventArgs3(DownloadOption option)
        {
            Option = option;
        }

        public DownloadOption Option { get; private set; }
    }

    public enum DownloadOption { StandardDownload }
}
