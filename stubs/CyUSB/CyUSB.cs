// Stand-in for the CyUSB driver library (not part of this project): the types and members that
// Hardware/Dortatro/CyUsbLayer.cs and EzScopeApi.cs call. No device is attached: the device list
// is empty and every transfer fails.
using System;
using Microsoft.Win32.SafeHandles;

namespace CyUSB
{
    public static class CyConst
    {
        public const byte DEVICES_CYUSB = 1;
        public const byte TGT_DEVICE = 0;
        public const byte REQ_VENDOR = 2;
        public const byte DIR_TO_DEVICE = 0;
    }

    /// <summary>The USB devices that the driver serves.</summary>
    public class USBDeviceList
    {
        public USBDeviceList(byte deviceMask)
        {
        }

        public int Count
        {
            get { return 0; }
        }

        public CyUSBDevice this[ushort vendorId, ushort productId]
        {
            get { return null; }
        }
    }

    /// <summary>A device and its endpoints.</summary>
    public class CyUSBDevice : IDisposable
    {
        private readonly CyControlEndPoint m_controlEndPoint = new CyControlEndPoint();

        public CyControlEndPoint ControlEndPt
        {
            get { return m_controlEndPoint; }
        }

        /// <summary>The endpoint with this address, or null.</summary>
        public CyUSBEndPoint EndPointOf(byte address)
        {
            return null;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>An endpoint of a device.</summary>
    public class CyUSBEndPoint
    {
        public int MaxPktSize { get; protected set; }

        public uint TimeOut { get; set; }

        public SafeFileHandle hSafeDeviceHandle { get; protected set; }

        public virtual bool XferData(ref byte[] buffer, ref int length)
        {
            length = 0;
            return false;
        }

        public virtual bool Abort()
        {
            return true;
        }
    }

    public class CyBulkEndPoint : CyUSBEndPoint
    {
    }

    public class CyControlEndPoint : CyUSBEndPoint
    {
        public byte Target { get; set; }
        public byte ReqType { get; set; }
        public byte Direction { get; set; }
        public byte ReqCode { get; set; }
        public ushort Value { get; set; }
        public ushort Index { get; set; }
    }
}
