/*
 * Wraps the link to the data-acquisition unit behind one API that runs over either a Bluetooth
 * socket to the serial-port service or a COM port, chosen by m_useSocket. Initialize picks the
 * transport, first from the peripheral manager service and then from a port-name text file. Open
 * calls Initialize, tears down the old link and connects. Write, ReadLine, Read and
 * ClearReadBuffer all dispatch on the same flag. On the socket path, ReadLine keeps bytes that
 * arrived after a newline for its next call. Write clears pending input before sending, so a
 * command is followed by ReadLine to get its reply.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;

using System.Net.Sockets;
using InTheHand.Net.Sockets;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using DortaTro.Interfaces.PeripheralManager;

namespace Dortatro.Scope.Hardware.Obdelia
{
    class DAQ
    {
        /// <summary>
        /// Applied to the socket stream in Open; the serial port gets its own 2000 ms timeouts
        /// there.
        /// </summary>
        public const int DEFAULT_READ_TIME_OUT_MS = 1000;

        private SerialPort m_serialPort = null;
        private int m_comPortNumber = 0;

        /// <summary>
        /// Every member dispatches on this flag. Initialize resets it, so it reflects the last
        /// Initialize call, which Close relies on to pick what to release.
        /// </summary>
        private bool m_useSocket = true;
        private BluetoothClient m_socket = null;
        private NetworkStream m_socketStream = null;
        private long m_socketAddress = 0;
        private ASCIIEncoding m_encoding = new ASCIIEncoding();
        /// <summary>
        /// Holds one socket line of at most 100 bytes plus any bytes received after its newline.
        /// m_readLinePending counts those carried-over bytes, which sit at the start of the buffer.
        /// </summary>
        private byte[] m_readLineBuffer = new byte[100];
        private int m_readLinePending = 0;
        /// <summary>
        /// Scratch space that ClearReadBuffer reads socket data into and then ignores.
        /// </summary>
        private byte[] m_clearBuffer = new byte[1000];
        /// <summary>
        /// Candidate names for the port file's first line. The non-digit check in Initialize stops
        /// COM3 from matching a line reading COM30.
        /// </summary>
        private string[] m_ports = { "COM30", "COM29", "COM28", "COM27", "COM26", "COM25", "COM24", "COM23", "COM22", "COM21", "COM20", 
            "COM19", "COM18", "COM17", "COM16", "COM15", "COM14", "COM13", "COM12", "COM11", "COM10", "COM9", "COM8", "COM7", "COM6", "COM5", "COM4", "COM3", "COM2", "COM1"};

        /// <summary>
        /// Returns true once a transport has been chosen, without opening anything. The socket path
        /// is used only when the service reports an oscilloscope that is a Bluetooth device with a
        /// COM-port connection type. Its DeviceAddress is parsed as hexadecimal into a 64-bit
        /// Bluetooth address.
        /// </summary>
        internal bool Initialize()
        {
            bool rc = false;
            m_useSocket = false; // default to serial port

            // try finding a valid socket connection first
            try
            {
                Object objPeripheralManager = global::Dortatro.Scope.Common.Library.ServiceBroker.GetService(typeof(DortaTro.Interfaces.PeripheralManager.IPeripheralManagerService2));

                if (objPeripheralManager != null)
                {
                    DortaTro.Interfaces.PeripheralManager.IPeripheralManagerService2 peripheralManager = (DortaTro.Interfaces.PeripheralManager.IPeripheralManagerService2)objPeripheralManager;
                    DortaTro.Interfaces.PeripheralManager.IPeripheralDevice pmDevice = peripheralManager.GetPeripheralDevice(DortaTro.Interfaces.PeripheralManager.PeripheralCategory.Oscilloscope);
                    if (pmDevice != null)
                    {
                        if (pmDevice.DeviceType == DortaTro.Interfaces.PeripheralManager.PeripheralDeviceType.Bluetooth &&
                            pmDevice.ConnectType == DortaTro.Interfaces.PeripheralManager.PeripheralConnectionType.ComPort)
                        {
                            m_comPortNumber = (int)pmDevice.COMPortIndex;
                            m_socketAddress = System.Convert.ToInt64(pmDevice.DeviceAddress, 16);
                            m_useSocket = true;
                            rc = true;
                        }
                    }
                }
            }
            catch
            {
                // don't stress the exception, just try serial port next
            }

            // Any failure above, including a missing service or an unparsable address, falls
            // through to the port file.
            if (false == rc)
            {
                try
                {
                    // Only the first line is used. For example, 'COM12' or 'COM12 x' selects port
                    // 12, while 'COM123' matches no entry and leaves rc false.
                    System.IO.StreamReader fileReader = System.IO.File.OpenText("C:\\Program Files\\Dortatro Diagnostics\\Atlas\\Installed Providers\\DaqDisplay\\ScopePort.txt");
                    if (fileReader != null)
                    {
                        string port = fileReader.ReadLine();
                        if (null != port)
                        {
                            foreach (string s in m_ports)
                            {
                                if (port.Length >= s.Length && port.Substring(0, s.Length) == s &&
                                    (port.Length == s.Length || !char.IsDigit(port[s.Length])))
                                {
                                    // Substring(3) drops the 'COM' prefix to leave the port
                                    // number.
                                    m_comPortNumber = int.Parse(s.Substring(3));
                                    m_useSocket = false;
                                    rc = true;
                                    break;
                                }
                            }
                        }
                        fileReader.Close();
                    }
                }
                catch
                {
                    // just use the default
                }
            }
            // False means neither source named a device, and Open then opens nothing.
            return rc;
        }

        internal bool IsOpen
        {
            get 
            {
                bool rc = false;
                if (true == m_useSocket)
                {
                    if (null != m_socket)
                    {
                        rc = m_socket.Connected;
                    }
                }
                else if (null != m_serialPort)
                {
                    rc = m_serialPort.IsOpen;
                }
                return rc; 
            }
        }

        /// <summary>
        /// Closes the previous link, reselects the transport, then closes again with the newly
        /// chosen mode before creating the new connection object. Socket connect failures are
        /// caught and reported as false. Serial open failures are not caught here and propagate to
        /// the caller.
        /// </summary>
        internal bool Open()
        {
            bool rc = false;
            DateTime start = new DateTime();
            DateTime end = new DateTime();

            start = DateTime.Now;
            Close();
            rc = Initialize();
            if (true == rc)
            {
                if (true == m_useSocket)
                {
                    Close();

                    m_socket = new BluetoothClient();

                    try
                    {
                        // The stream's ReadTimeout set below bounds each socket Read made by
                        // ReadLine and Read.
                        m_socket.Connect(new BluetoothAddress(m_socketAddress), BluetoothService.SerialPort);
                        m_socketStream = m_socket.GetStream();

                        if (null != m_socketStream)
                        {
                            m_socketStream.ReadTimeout = DEFAULT_READ_TIME_OUT_MS;

                            rc = true;
                        }
                    }
                    catch (System.Exception)
                    {
                        Close();
                        rc = false;
                    }
                }
                else
                {
                    string portName = "COM" + m_comPortNumber.ToString();
                    int baudRate = 115200;

                    Close();
                    // 115200 baud, 8 data bits, no parity, one stop bit, no handshake, and a
                    // 6144-byte driver read buffer.
                    m_serialPort = new SerialPort(portName, baudRate);
                    if (null != m_serialPort)
                    {
                        m_serialPort.Encoding = Encoding.Default;
                        m_serialPort.Parity = Parity.None;
                        m_serialPort.DataBits = 8;
                        m_serialPort.StopBits = StopBits.One;
                        m_serialPort.WriteTimeout = 2000;
                        m_serialPort.ReadTimeout = 2000;
                        m_serialPort.Handshake = Handshake.None;
                        m_serialPort.ReadBufferSize = 6144;
                        // The port is closed and left for 200 ms before opening, and anything
                        // already buffered when it opens is discarded, so reads start with fresh
                        // data.
                        m_serialPort.Close();
                        Thread.Sleep(200);
                        m_serialPort.Open();
                        m_serialPort.DiscardInBuffer();
                        rc = true;
                    }
                }
            }

            end = DateTime.Now;
            TimeSpan dif = end - start;
            return rc;
        }

        /// <summary>
        /// Only the transport selected by m_useSocket is released. Open calls this before
        /// Initialize, so the transport of the previous Open is the one released.
        /// </summary>
        internal bool Close()
        {
            bool rc = false;
            DateTime start = new DateTime();
            DateTime end = new DateTime();

            start = DateTime.Now;
                if (true == m_useSocket)
                {
                    if (null != m_socketStream)
                    {
                        m_socketStream.Close(0);
                        m_socketStream.Dispose();
                        m_socketStream = null;
                    }

                    if (null != m_socket)
                    {
                        m_socket.Close();
                        m_socket.Dispose();
                        m_socket = null;
                    }
                    // Dropping m_readLinePending here keeps bytes from an old socket link out of
                    // the next ReadLine. Both branches return true.
                    m_readLinePending = 0;

                    rc = true;
                }
                else
                {
                    if (null != m_serialPort)
                    {
                        m_serialPort.Close();
                        m_serialPort = null;
                    }

                    rc = true;
                }
            end = DateTime.Now;
            TimeSpan dif = end - start;
            return rc;
        }

        /// <summary>
        /// Counts bytes waiting at the transport. Bytes that ReadLine has carried over in
        /// m_readLineBuffer are not included.
        /// </summary>
        internal int NumberBytesToRead
        {
            get 
            {
                int rc = 0;

                if (true == m_useSocket)
                {
                    if (null != m_socketStream)
                    {
                        rc = m_socket.Available;
                    }
                }
                else if (null != m_serialPort)
                {
                    rc = m_serialPort.BytesToRead;
                }
                return rc; 
            }
        }

        /// <summary>
        /// Acts only on the active transport. With nothing open, the getter returns 0 and the
        /// setter does nothing.
        /// </summary>
        internal int ReadTimeout
        {
            get 
            {
                int rc = 0; 
                if (true == m_useSocket)
                {
                    if (null != m_socketStream)
                    {
                        rc = m_socketStream.ReadTimeout;
                    }
                }
                else if (null != m_serialPort)
                {
                    rc = m_serialPort.ReadTimeout;
                }
                return rc; 
            }

            set 
            {
                if (true == m_useSocket)
                {
                    if (null != m_socketStream)
                    {
                        m_socketStream.ReadTimeout = value;
                    }
                }
                else if (null != m_serialPort)
                {
                    m_serialPort.ReadTimeout = value;
                }
            }
        }

        /// <summary>
        /// Discards any unread input, including bytes carried over by ReadLine, so the next read
        /// returns the reply to this command. ASCIIEncoding turns any non-ASCII character into '?'.
        /// </summary>
        internal void Write(string command)
        {
            ClearReadBuffer();

            Trace.WriteLine("To DAQ '" + command + "'");
            byte[] buffer = m_encoding.GetBytes(command);
            Write(buffer, buffer.Length);
        }

        /// <summary>
        /// Sends nothing when the selected transport is not connected.
        /// </summary>
        internal void Write(byte[] buffer, int length)
        {
            if (true == m_useSocket)
            {
                if ((null != m_socket) && (true == m_socket.Connected) && (null != m_socketStream))
                {
                    m_socketStream.Write(buffer, 0, length);
                }
            }
            else if (null != m_serialPort)
            {
                m_serialPort.Write(buffer, 0, length);
            }
        }

        /// <summary>
        /// Reads a line of text from either a socket or a serial port connection to the DAQ. On the socket the
        /// incoming data is read until a \n character is found, the buffer is full or no more data arrives.
        /// </summary>
        /// <returns>A string of data retrieved from the DAQ</returns>
        internal string ReadLine()
        {
            string data = string.Empty;

            if (true == m_useSocket)
            {
                if ((null != m_socket) && (true == m_socket.Connected))
                {

                    if ((null != m_socketStream) && (null != m_readLineBuffer))
                    {
                        int bytesRead = 0;
                        bool eoFound = false;

                        // clear out the read line buffer beyond bytes kept from the last call
                        int bytesFilled = m_readLinePending;
                        m_readLinePending = 0;

                        // Carried-over bytes already sit at the start of the buffer, so only the
                        // rest is zeroed.
                        System.Array.Clear(m_readLineBuffer, bytesFilled, m_readLineBuffer.Length - bytesFilled);

                        // while the end of line char has not been found, keep reading
                        // from the socket 

                        while (false == eoFound && bytesRead < m_readLineBuffer.Length)
                        {
                            // Counts bytes in the buffer that have not been scanned yet; these are
                            // scanned before any new socket read. Example: a previous call left
                            // 'AB', so bytesFilled is 2. The first pass scans both bytes, and the
                            // second pass finds nothing unscanned and reads more from offset 2.
                            int bytesJustRead = bytesFilled - bytesRead;
                            if (0 == bytesJustRead)
                            {
                                // Because ReadTimeout is set on the stream, a read that times out
                                // throws rather than returning. A return of 0 means the remote
                                // side closed the stream.
                                bytesJustRead = m_socketStream.Read(m_readLineBuffer, bytesRead, m_readLineBuffer.Length - bytesRead);
                                bytesFilled += bytesJustRead;
                            }

                            // nothing more was read, exit while loop 
                            
                            if (0 == bytesJustRead)
                            {
                                break;
                            }
                            
                            // bytesRead moves one byte at a time. Bytes that arrived after the
                            // '\n' in the same Read are kept for the next call.
                            for (int i = 0; i < bytesJustRead; ++i)
                            {
                                if (m_readLineBuffer[bytesRead] == '\n')
                                {   
                                    ++bytesRead;
                                    eoFound = true;
                                    break;
                                }
                                ++bytesRead;
                            }
                        }

                        // The result includes the '\n'. If the buffer fills with 100 bytes and no
                        // newline, or a read returns zero bytes, the result is whatever was
                        // gathered. Example: one Read of 'OK\nAB' returns 'OK\n', and 'AB' is
                        // moved to the buffer start for the next call.
                        data = m_encoding.GetString(m_readLineBuffer, 0, bytesRead);
                        m_readLinePending = bytesFilled - bytesRead;
                        System.Array.Copy(m_readLineBuffer, bytesRead, m_readLineBuffer, 0, m_readLinePending);
                        Trace.WriteLine("From DAQ '" + data + "'");
                    }
                }
                else
                {
                    // A socket that is not connected is reported as a timeout.
                    throw new System.TimeoutException();
                }
            }
            else if (null != m_serialPort)
            {
                // SerialPort.ReadLine blocks up to ReadTimeout and strips the NewLine, so unlike
                // the socket path the result has no trailing '\n'.
                data = m_serialPort.ReadLine();
                Trace.WriteLine("From DAQ '" + data + "'");
            }
            return data;
        }

        /// <summary>
        /// Raw read from the transport that bypasses any bytes ReadLine has carried over. Returns 0
        /// when no transport is open.
        /// </summary>
        internal int Read(byte[] buffer, int offset, int length)
        {
            int bytesRead = 0;
            if (true == m_useSocket)
            {
                if ((null != m_socket) && (true == m_socket.Connected) && (null != m_socketStream))
                {
                    bytesRead = m_socketStream.Read(buffer, offset, length);
                }
            }
            else if (m_serialPort != null)
            {
                bytesRead = m_serialPort.Read(buffer, offset, length);
            }
            return bytesRead;
        }

        /// <summary>
        /// Drains input until the transport reports nothing available, pausing 50 ms between rounds
        /// so bytes still in flight are dropped too.
        /// </summary>
        internal void ClearReadBuffer()
        {
            if (true == m_useSocket)
            {
                m_readLinePending = 0;
                if ((null != m_socket) && (true == m_socket.Connected) && (null != m_socketStream))
                {
                    if (0 != m_socket.Available)
                    {
                        int readC = 0;
                        while (0 != m_socket.Available)
                        {
                            readC += m_socketStream.Read(m_clearBuffer, 0, m_clearBuffer.Length);
                            Thread.Sleep(50);
                        }
                    }
                }
            }
            else if (m_serialPort != null)
            {
                if (0 != m_serialPort.BytesToRead)
                {
                    int j = 0;
                    while (0 != m_serialPort.BytesToRead)
                    {
                        j += m_serialPort.BytesToRead;
                        m_serialPort.DiscardInBuffer();
                        Thread.Sleep(50);
                    }
                }
            }
        }

    }
}
