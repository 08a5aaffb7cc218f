// Stand-in for the CyUSB driver library (not part of this project): the types and members that
// Hardware/Dortatro/CyUsbLayer.cs and EzScopeApi.cs call. The bus holds one stand-in scope
// (ScopeDevice.cs) for each scope product id; transfers go to that device.
using System;
using System.Threading;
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
            get { return ScopeDevice.ProductIds.Length; }
        }

        /// <summary>A new handle on the device with these ids, or null when none is attached.</summary>
        public CyUSBDevice this[ushort vendorId, ushort productId]
        {
            get
            {
                ScopeDevice device = vendorId == ScopeDevice.VendorId ? ScopeDevice.Of(productId) : null;
                return device == null ? null : new CyUSBDevice(device);
            }
        }
    }

    /// <summary>A device and its endpoints.</summary>
    public class CyUSBDevice : IDisposable
    {
        private readonly SafeFileHandle m_handle;
        private readonly CyControlEndPoint m_controlEndPoint;
        private readonly CyBulkEndPoint m_out, m_in, m_interrupt;

        internal CyUSBDevice(ScopeDevice device)
        {
            m_handle = new SafeFileHandle(new IntPtr(device.ProductId), false);
            m_controlEndPoint = new CyControlEndPoint(device, m_handle);
            m_out = new CyBulkEndPoint(device, m_handle, 0x02, 1024);
            m_in = new CyBulkEndPoint(device, m_handle, 0x86, 1024);
            m_interrupt = new CyBulkEndPoint(device, m_handle, 0x81, 64);
        }

        public CyControlEndPoint ControlEndPt
        {
            get { return m_controlEndPoint; }
        }

        /// <summary>The endpoint with this address, or null.</summary>
        public CyUSBEndPoint EndPointOf(byte address)
        {
            return address == 0x02 ? m_out : address == 0x86 ? m_in : address == 0x81 ? m_interrupt : null;
        }

        public void Dispose()
        {
            m_handle.Dispose();
        }
    }

    /// <summary>An endpoint of a device.</summary>
    public class CyUSBEndPoint
    {
        internal readonly ScopeDevice m_device;

        internal CyUSBEndPoint(ScopeDevice device, SafeFileHandle handle, byte address, int maxPktSize)
        {
            m_device = device;
            hSafeDeviceHandle = handle;
            Address = address;
            MaxPktSize = maxPktSize;
        }

        internal byte Address { get; private set; }

        public int MaxPktSize { get; protected set; }

        /// <summary>Milliseconds a transfer may wait; uint.MaxValue waits for ever.</summary>
        public uint TimeOut { get; set; }

        public SafeFileHandle hSafeDeviceHandle { get; protected set; }

        /// <summary>Moves data to or from the device; on return length is the number of bytes moved.</summary>
        public virtual bool XferData(ref byte[] buffer, ref int length)
        {
            if (hSafeDeviceHandle.IsClosed)
            {
                length = 0;
                return false;
            }
            return Address == 0x02 ? m_device.Request(buffer, length)
                : Address == 0x86 ? m_device.Reply(buffer, ref length)
                : m_device.Interrupt(buffer, ref length, TimeOut == uint.MaxValue ? Timeout.Infinite : (int)Math.Min(TimeOut, int.MaxValue));
        }

        /// <summary>Ends a transfer that is waiting on this device.</summary>
        public virtual bool Abort()
        {
            m_device.Abort();
            return true;
        }
    }

    public class CyBulkEndPoint : CyUSBEndPoint
    {
        internal CyBulkEndPoint(ScopeDevice device, SafeFileHandle handle, byte address, int maxPktSize)
            : base(device, handle, address, maxPktSize)
        {
        }
    }

    public class CyControlEndPoint : CyUSBEndPoint
    {
        internal CyControlEndPoint(ScopeDevice device, SafeFileHandle handle)
            : base(device, handle, 0, 64)
        {
        }

        public byte Target { get; set; }
        public byte ReqType { get; set; }
        public byte Direction { get; set; }
        public byte ReqCode { get; set; }
        public ushort Value { get; set; }
        public ushort Index { get; set; }

        /// <summary>Sends the vendor request; the device takes 0xD0 (power up) only.</summary>
        public override bool XferData(ref byte[] buffer, ref int length)
        {
            return !hSafeDeviceHandle.IsClosed && ReqType == CyConst.REQ_VENDOR && ReqCode == 0xD0;
        }
    }
}
