// Stand-in for the InTheHand.Net Bluetooth library (not part of this project): the types and
// members that Hardware/Obdelia/DAQ.cs calls. No radio is here: Connect joins a loopback TCP
// socket pair whose far end is a stand-in AcquisitionModule answering on its own thread.
using System;
using System.Net;
using System.Net.Sockets;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        public BluetoothAddress(long address)
        {
            Address = address;
        }

        public long Address { get; private set; }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }
}

namespace InTheHand.Net.Sockets
{
    /// <summary>A Bluetooth RFCOMM client.</summary>
    public class BluetoothClient : IDisposable
    {
        private TcpClient m_client;

        /// <summary>Connects to a new acquisition module over 127.0.0.1.</summary>
        public void Connect(InTheHand.Net.BluetoothAddress address, Guid service)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                m_client = new TcpClient { NoDelay = true };
                m_client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                AcquisitionModule.Start(listener.AcceptSocket());
            }
            finally
            {
                listener.Stop();
            }
        }

        public NetworkStream GetStream()
        {
            return m_client == null ? null : m_client.GetStream();
        }

        public bool Connected
        {
            get { return m_client != null && m_client.Connected; }
        }

        public int Available
        {
            get { return m_client == null ? 0 : m_client.Available; }
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (m_client != null)
            {
                m_client.Close();
                m_client = null;
            }
        }
    }
}
