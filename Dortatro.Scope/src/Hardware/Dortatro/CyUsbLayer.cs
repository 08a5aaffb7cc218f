/*
 * Finds the scope on USB through the CyUSB library, sends it vendor request 0xD0 and exposes its
 * three endpoints. Separately, it writes one of two values to a board register over I2C or SMBus,
 * choosing the library by the platform recorded in the registry. All state is static and shared:
 * the device list, the current device, the endpoints and the hardware type. ScopeHardwareType must
 * be set before PowerOn and AssignEndPoints, because both derive the product ID from it. The
 * endpoint properties stay null until AssignEndPoints succeeds, and ClearEndPoints disposes the
 * device, so AssignEndPoints has to run again afterwards.
 */
namespace Dortatro.Scope.Hardware.Dortatro
{
	using System;
    using System.Runtime.InteropServices;

	using CyUSB;

	using Microsoft.Win32;

	using global::Dortatro.Scope.Common.Library;
	
    internal static class CyUsbLayer
    {
        #region Fields
        /// <summary>
        /// FindVerusType opens this path under HKEY_LOCAL_MACHINE, and its PlatformMfg and Platform
        /// values pick which register-access library is used.
        /// </summary>
        private const string m_SubkeyForVerusType = "SOFTWARE\\Dortatro\\PlatformName";

        /// <summary>
        /// PowerOn and AssignEndPoints look up only the 0xF011, 0xF023 and 0xF049 product IDs under
        /// this vendor ID.
        /// </summary>
        const ushort m_vendorId = 0x0F3F;
        const ushort m_lspiProductIdWithoutFirmware = 0xF010;
        const ushort m_lpsiProductId = 0xF011;
        const ushort m_m4ProductIdWithoutFirmware = 0xF022;
        const ushort m_m4ProductId = 0xF023;
        const ushort m_m5ProductIdWithoutFirmware = 0xF048;
        const ushort m_m5ProductId = 0xF049;

        /// <summary>
        /// By the USB convention, bit 7 set marks an IN endpoint, so 0x86 and 0x81 read from the
        /// device and 0x02 writes to it.
        /// </summary>
        const byte m_outEndpointNumber = 0x02;
        const byte m_inEndpointNumber = 0x86;
        const byte m_dspInterruptEndpointNumber = 0x81;

        /// <summary>
        /// The static constructor fills this list, and only PowerOn rebuilds it, and only when it
        /// is empty. AssignEndPoints searches whatever list is current.
        /// </summary>
        static USBDeviceList m_usbDevices;
        static CyUSBDevice m_ezScopeDev;

        static CyUSBEndPoint m_inEndpoint;
        static CyUSBEndPoint m_outEndpoint;
        static CyBulkEndPoint m_dspInterruptEndpoint;
        static ScopeHardwareType m_scopeHardwareType;

        #endregion
            
        /// <summary>
        /// Runs once before the first member is used. It enumerates the devices bound to the CyUSB
        /// driver and defaults the type to LSPI, so an unset type looks for product 0xF011.
        /// </summary>
        static CyUsbLayer()
        {
            m_usbDevices = new USBDeviceList(CyConst.DEVICES_CYUSB);
            m_scopeHardwareType = ScopeHardwareType.ScopeHardwareType_LSPI;
        }

        /// <summary>
        /// Native calls bind to these absolute paths when first invoked. A missing DLL therefore
        /// fails only inside the register writers, where the try blocks in UsbSuspendDriver and
        /// UsbResumeDriver log it.
        /// </summary>
        [DllImport("c:\\Windows\\system32\\Jida.dll", EntryPoint = "JidaDllInstall")]
        private static extern bool JidaDllInstall(bool install);
        [DllImport("c:\\Windows\\system32\\Jida.dll", EntryPoint = "JidaDllInitialize")]
        private static extern bool JidaDllInitialize();
        [DllImport("c:\\Windows\\system32\\Jida.dll", EntryPoint = "JidaI2CIsAvailable")]
        private static extern bool JidaI2CIsAvailable(uint hJida, uint dwType);
        [DllImport("c:\\Windows\\system32\\Jida.dll", EntryPoint = "JidaI2CReadRegister")]
        private static unsafe extern bool JidaI2CReadRegister(uint hJida, uint dwType, byte bAddr, ushort wReg, byte* pDataByte);
        [DllImport("c:\\Windows\\system32\\Jida.dll", EntryPoint = "JidaI2CWriteRegister")]
        private static extern bool JidaI2CWriteRegister(uint hJida, uint dwType, byte bAddr, ushort wReg, byte bData);
        [DllImport("c:\\Windows\\system32\\VerusFanControl\\SUSI.dll", EntryPoint = "SusiDllInit")]
        public static extern int SusiDllInit();
        [DllImport("c:\\Windows\\system32\\VerusFanControl\\SUSI.dll", EntryPoint = "SusiDllUnInit")]
        public static extern int SusiDllUnInit();
        [DllImport("c:\\Windows\\system32\\VerusFanControl\\SUSI.dll", EntryPoint = "SusiSMBusReadByte")]
        private static unsafe extern bool SusiSMBusReadByte(byte SlaveAddress, byte RegisterOffset, byte* Result);
        [DllImport("c:\\Windows\\system32\\VerusFanControl\\SUSI.dll", EntryPoint = "SusiSMBusWriteByte")]
        private static extern bool SusiSMBusWriteByte(byte SlaveAddress, byte RegisterOffset, byte Result);

        /// <summary>
        /// Powers up the 7410 device
        /// </summary>
        public static void PowerOn()
		{
			// Any exception is logged and swallowed, so the caller gets no sign that the request
			// was not sent.
			try
			{
                // An empty list gets one 2-second wait and one re-enumeration. If the list is
                // still empty after that, the lookup below yields a null device.
                if ( m_usbDevices.Count == 0 ) {
                    System.Threading.Thread.Sleep( 2000 ); // Attempt to give time to find system devices
                    m_usbDevices = new USBDeviceList( CyConst.DEVICES_CYUSB );
                }

                CyUSBDevice scopeDevice;
                // LSPI maps to 0xF011 and M4 to 0xF023; every other value falls through to the M5
                // ID 0xF049.
                if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI)
                {
                    scopeDevice = m_usbDevices[m_vendorId, m_lpsiProductId] as CyUSBDevice;
                }
                else if (m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4)
                {
                    scopeDevice = m_usbDevices[m_vendorId, m_m4ProductId] as CyUSBDevice;
                }
                else
                {
                    scopeDevice = m_usbDevices[m_vendorId, m_m5ProductId] as CyUSBDevice;
                }

                // Request is vendor specific
                CyControlEndPoint ctrlEndPt = null;
                // A missing device, or an entry that is not a CyUSBDevice, leaves ctrlEndPt null,
                // and the request is then skipped without any error.
                if (scopeDevice != null)
                {
                    ctrlEndPt = scopeDevice.ControlEndPt;
                }

                if (ctrlEndPt != null)
                {
                    // Device is the recipient
                    ctrlEndPt.Target = CyConst.TGT_DEVICE;

                    // Initiate vendor request
                    ctrlEndPt.ReqType = CyConst.REQ_VENDOR;

                    // Direction is OUT
                    ctrlEndPt.Direction = CyConst.DIR_TO_DEVICE;

                    // Request code of 0xD0
                    ctrlEndPt.ReqCode = 0xD0;

                    // Value and Index are don't care
                    ctrlEndPt.Value = 0;
                    ctrlEndPt.Index = 0;

                    // A zero-length buffer makes this a setup-only control transfer with no data
                    // stage. The XferData result is not checked.
                    int len = 0; // No data transfer
                    byte[] cmdbuf = new byte[len];

                    ctrlEndPt.XferData( ref cmdbuf, ref len );
                }
			}
			catch (Exception ex)
			{
				Logging.Error("Error Message: ", ex);
			}
		}

		/// <summary>
		/// Power off the 7410 device
		/// </summary>
		public static void PowerOff()
		{
			// Returns at once; no request is sent to the device.
			return;
		}

        /// <summary>
        /// Looks up the scope device of the current hardware type and its OUT (0x02), IN (0x86) and
        /// DSP interrupt (0x81) endpoints. Returns false when the device or an endpoint is missing.
        /// </summary>
        internal static bool AssignEndPoints()
        {
            // Uses the same type-to-product mapping as PowerOn.
            ushort productId = m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI ? m_lpsiProductId
                : m_scopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4 ? m_m4ProductId : m_m5ProductId;
            m_ezScopeDev = m_usbDevices[m_vendorId, productId] as CyUSBDevice;
            // All three endpoints are cleared here so that endpoints from an earlier device are
            // never returned once it has gone.
            if (m_ezScopeDev == null)
            {
                m_inEndpoint = null;
                m_outEndpoint = null;
                m_dspInterruptEndpoint = null;
                return false;
            }
            m_outEndpoint = m_ezScopeDev.EndPointOf(m_outEndpointNumber);
            m_inEndpoint = m_ezScopeDev.EndPointOf(m_inEndpointNumber);
            // The cast yields null if the object for 0x81 is not a CyBulkEndPoint. The method then
            // returns false even though the device and the other two endpoints were found.
            m_dspInterruptEndpoint = m_ezScopeDev.EndPointOf(m_dspInterruptEndpointNumber) as CyBulkEndPoint;
            return m_outEndpoint != null && m_inEndpoint != null && m_dspInterruptEndpoint != null;
        }

		/// <summary>
		/// Clear the end points in preparation for device unplug. 
        /// NOTE: disposes the device, so m_ezScopeDev is no longer valid.
		/// </summary>
		public static void ClearEndPoints()
		{
			// The endpoints are cleared before the dispose so that the properties return null
			// rather than endpoints of a disposed device.
			m_inEndpoint = null;
			m_outEndpoint = null;
            m_dspInterruptEndpoint = null;
			if (m_ezScopeDev != null)
			{
				m_ezScopeDev.Dispose();
			}
			m_ezScopeDev = null;
        }

		/// <summary>
		/// Gets system end points
		/// </summary>
		internal static CyUSBEndPoint InEndpoint
		{
			// Null until AssignEndPoints succeeds, and null again after ClearEndPoints or a failed
			// AssignEndPoints.
			get { return (m_inEndpoint); }
        }

		/// <summary>
		/// Gets system end points
		/// </summary>
		internal static CyUSBEndPoint OutEndpoint
		{
			get { return (m_outEndpoint); }
        }
        /// <summary>
        /// Gets system end points
        /// </summary>
        internal static CyBulkEndPoint DspInterruptEndpoint
        {
            get { return (m_dspInterruptEndpoint); }
        }

		/// <summary>
		/// Suspend driver to allow other software to interact with Cypress chip
		/// </summary>
		internal static void UsbSuspendDriver()
		{
            try
            {
                // The registry is read on every call. Unknown matches no case, so nothing is
                // written and no delay follows.
                VerusType mcVerusType = FindVerusType();
                switch (mcVerusType)
                {
                    case VerusType.WirelessVerus:
                        CypressUsbEnable_Advantech(false);
                        // Blocks the calling thread for 3 seconds after the register write.
                        System.Threading.Thread.Sleep( 3000 );
                        break;
                    case VerusType.Verus:
                        CypressUsbEnable_Kontron(false);
                        System.Threading.Thread.Sleep( 3000 );
                        break;
                }
            }
            catch (Exception ex)
			{
				Logging.Error("Error Message: ", ex);
			}
        }

		/// <summary>
		/// Resume driver to allow drivers to interact with Cypress chip
		/// </summary>
		internal static void UsbResumeDriver()
		{
			try
			{
                VerusType mcVerusType = FindVerusType();
                switch (mcVerusType)
                {
                    case VerusType.WirelessVerus:
                        CypressUsbEnable_Advantech(true);
                        System.Threading.Thread.Sleep( 3000 );
                        break;
                    case VerusType.Verus:
                        CypressUsbEnable_Kontron(true);
                        System.Threading.Thread.Sleep( 3000 );
                        break;
                }
			}
			catch (Exception ex)
			{
				Logging.Error("Error Message: ", ex);
            }
			// The device reference is dropped without Dispose, and the endpoint fields are left as
			// they were. A later AssignEndPoints sets all four again.
			m_ezScopeDev = null;
        }

        public enum VerusType {Unknown, Verus, WirelessVerus}
        /// <summary>
        /// Returns WirelessVerus when PlatformMfg is "Advantech" and Verus when it is "Kontron",
        /// each only if Platform is VERUS in any letter case. A missing key, empty values, any
        /// other pair or a registry error all give Unknown.
        /// </summary>
        internal static VerusType FindVerusType()
        {
            VerusType localVerusType = VerusType.Unknown;
            RegistryKey hkcuVerusString = Registry.LocalMachine;
            try
            {
                RegistryKey subKey = hkcuVerusString.OpenSubKey(m_SubkeyForVerusType);
                if (subKey != null)
                {
                    // A value stored as a non-string type makes this cast throw
                    // InvalidCastException. The catch logs it, and the method returns Unknown.
                    string platformMfg = (string)subKey.GetValue("PlatformMfg");
                    string platformType = (string)subKey.GetValue("Platform");
                    if (!String.IsNullOrEmpty(platformMfg) && !String.IsNullOrEmpty(platformType))
                    {
                        // CompareTo is case-sensitive, so "advantech" does not match, while the
                        // Platform check ignores case.
                        if ((platformMfg.CompareTo("Advantech") == 0)
                            &&
                            (platformType.Equals("VERUS", StringComparison.OrdinalIgnoreCase)))
                        {
                            localVerusType = VerusType.WirelessVerus;
                        }
                        else if ((platformMfg.CompareTo("Kontron") == 0)
                            &&
                            (platformType.Equals("VERUS", StringComparison.OrdinalIgnoreCase)))
                        {
                            localVerusType = VerusType.Verus;
                        }
                        else
                        {
                            localVerusType = VerusType.Unknown;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Error("Error Message: ", ex);
            }
            return localVerusType;
        }

		/// <summary>
		/// Gets or sets the hardware type, M4, M5 or LSPI
		/// </summary>
		internal static ScopeHardwareType ScopeHardwareType
		{
			get { return (m_scopeHardwareType); }
			set { m_scopeHardwareType = value; }
        }

        /// <summary>
        /// Through the JIDA library, this writes 240 (0xF0) or 176 (0xB0) to register 1 at I2C
        /// address 0x30, then reads register 0. The two written values differ only in bit 6 (0x40).
        /// </summary>
        private static unsafe void CypressUsbEnable_Kontron(bool state)
        {
            // set the parameters
            uint hJida = 0x0001;
            byte* pDataByte;
            byte dataValue;
            pDataByte = &dataValue;
            const byte addr = 0x30;
            // Masking bit 0, the I2C read/write bit, keeps the address even; 0x30 is already even
            // and stays 0x30.
            byte bAddr = (byte)(addr & 0xFE); //Prevent Hardfault when access undefined I2C address

            // init variables
            bool isSuccess = true;
            // If initialization fails, the library install is attempted, and the availability
            // check runs either way.
            if (!JidaDllInitialize())
            {
                isSuccess = JidaDllInstall(true);
            }
            isSuccess = JidaI2CIsAvailable(hJida, 1);
            // Nothing is written unless the I2C bus reports as available.
            if (isSuccess == true)
            {
                if (state == true)
                {
                    isSuccess = JidaI2CWriteRegister(hJida, 1, bAddr, 1, 240);
                    isSuccess = JidaI2CReadRegister(hJida, 1, bAddr, 0, pDataByte);
                }
                else
                {
                    isSuccess = JidaI2CWriteRegister(hJida, 1, bAddr, 1, 176);
                    isSuccess = JidaI2CReadRegister(hJida, 1, bAddr, 0, pDataByte);
                }
            }
        }

        /// <summary>
        /// Makes the same register-1 write and register-0 read as the Kontron path, but sent over
        /// SMBus through SUSI.
        /// </summary>
        private static unsafe void CypressUsbEnable_Advantech(bool state)
        {
            // set the parameters
            byte* pResult;
            byte regValue;
            pResult = &regValue;
            const byte addr = 0x30;
            byte bAddr = (byte)(addr & 0xFE);

            // init variables
            int status = SusiDllInit();
            // Only a return of 1 counts as initialized, and SusiDllUnInit runs only in that case.
            if (status == 1)
            {
                if (state == true)
                {
                    SusiSMBusWriteByte(bAddr, 1, 240);
                    SusiSMBusReadByte(bAddr, 0, pResult);
                }
                else
                {
                    SusiSMBusWriteByte(bAddr, 1, 176);
                    SusiSMBusReadByte(bAddr, 0, pResult);
                }
                SusiDllUnInit();
            }
        }
    }
}
