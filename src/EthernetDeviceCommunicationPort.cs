/*
 * Sends and receives ASCII text as UDP datagrams through one UdpClient. Callers set Address, the
 * port numbers, Timeout and PortType, then call Configure, which builds the client and endpoints
 * for that PortType. Open then connects or binds, and SendMessage and ReceiveMessage use the
 * socket Configure built. Timeout reaches the socket only inside Configure, so later changes have
 * no effect until Configure runs again.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Talvedex.Device.CommunicationLayer
{
    public class EthernetDeviceCommunicationPort : DeviceCommunicationPort
    {
        /// <summary>
        /// Chooses how Configure forms the endpoints; the default value 0 is LocalDevice, so a port
        /// whose PortType is never set is configured as LocalDevice.
        /// </summary>
        public enum PortAddressType
        {
            LocalDevice = 0,
            RemoteDevice,
            Broadcast,
            Any
        }

        private string _lastMessage;
        private string _lastResponse;
        /// <summary>
        /// Set by Configure; null until then.
        /// </summary>
        private UdpClient _client;
        /// <summary>
        /// Bind target for Open(true); set only by the LocalDevice case.
        /// </summary>
        private IPEndPoint _localEP;
        private IPEndPoint _remoteEP;

        public override string Address { get; set; }

        public override string LastMessage
        {
            get { return _lastMessage; }
        }

        public override string LastResponse
        {
            get { return _lastResponse; }
        }

        public override bool IsOpen { get; set; }

        /// <summary>
        /// Used only by the LocalDevice case for the bind endpoint.
        /// </summary>
        public int LocalPortNumber { get; set; }
        /// <summary>
        /// Destination port for LocalDevice, RemoteDevice and Broadcast; for Any it is the local
        /// port the client listens on.
        /// </summary>
        public int RemotePortNumber { get; set; }

        public sealed override int Timeout { get; set; }

        public PortAddressType PortType { get; set; }

        public override void Configure()
        {
            ConfigureClient();
        }

        /// <summary>
        /// With isLocal false, connect errors are only traced and IsOpen stays false. With isLocal
        /// true, the socket binds to _localEP, bind errors are rethrown, and a bind sets IsOpen.
        /// </summary>
        public override void Open(bool isLocal = false)
        {
            if (!isLocal)
            {
                try
                {
                    // Connecting a UDP socket sends nothing; it only fixes the default peer, so it
                    // succeeds even when no device listens.
                    _client.Client.Connect(_remoteEP);

                    IsOpen = true;
                }
                catch (SocketException ex)
                {
                    Trace.WriteLine(ex.Message);
                }
            }
            else
            {
                try
                {
                    _client.Client.Bind(_localEP);

                    IsOpen = true;
                }
                catch (SocketException ex)
                {
                    Trace.WriteLine(ex.Message);
                    throw;
                }
            }
        }

        public override void Close()
        {
            IsOpen = false;
            if (_client.Client != null)
                if (PortType != PortAddressType.RemoteDevice)
                {
                    if (_client.Client.Connected)
                        _client.Client.Shutdown(SocketShutdown.Both);
                    _client.Client.Close();
                }
        }

        public override void SendMessage(string message, int delay = 50)
        {
            try
            {
                _lastMessage = message;
                // Encoding.ASCII turns characters outside ASCII into '?'.
                var bytes = Encoding.ASCII.GetBytes(message);
                // Before Configure the client is null and the message is recorded but not sent.
                if (_client != null)
                {
                    _client.Send(bytes, bytes.Length, _remoteEP);
                }
            }
            catch (SocketException ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Reads into an 8096-byte buffer and decodes the bytes received. A longer datagram fails
        /// with a SocketException.
        /// </summary>
        public override string ReceiveMessage(bool checkIfDataAvailable = false)
        {
            string receiveData = null;
            try
            {
                var received = new byte[8096];
                if (_client != null)
                {
                    if (checkIfDataAvailable)
                    {
                        // Polling mode reads only when bytes are already queued; otherwise it
                        // returns null and keeps the previous LastResponse.
                        if (_client.Client.Available > 0)
                        {
                            receiveData = Encoding.ASCII.GetString(received, 0, _client.Client.Receive(received));
                            _lastResponse = receiveData;
                        }
                    }
                    else
                    {
                        // Blocks up to the ReceiveTimeout set in Configure; a timeout surfaces as
                        // a SocketException and is rethrown.
                        receiveData = Encoding.ASCII.GetString(received, 0, _client.Client.Receive(received));
                        _lastResponse = receiveData;
                    }
                }
            }
            catch (SocketException ex)
            {
                Trace.WriteLine(ex.Message);
                throw;
            }
            return receiveData;
        }

        private void ConfigureClient()
        {
            switch (PortType)
            {
                case PortAddressType.LocalDevice:
                    IPAddress ipAddress;
                    if (IPAddress.TryParse(Address, out ipAddress))
                    {
                        _localEP = new IPEndPoint(ipAddress, LocalPortNumber);
                        // Sends from a LocalDevice port go to the broadcast address on
                        // RemotePortNumber, from the address bound by Open(true).
                        _remoteEP = new IPEndPoint(IPAddress.Broadcast, RemotePortNumber);
                        _client = new UdpClient();
                    }
                    break;

                case PortAddressType.RemoteDevice:
                    _remoteEP = new IPEndPoint(IPAddress.Parse(Address), RemotePortNumber);
                    _client = new UdpClient();
                    break;

                case PortAddressType.Broadcast:
                    _remoteEP = new IPEndPoint(IPAddress.Broadcast, RemotePortNumber);
                    _client = new UdpClient();
                    // Sockets refuse broadcast sends unless this is set.
                    _client.EnableBroadcast = true;
                    break;

                case PortAddressType.Any:
                    _remoteEP = new IPEndPoint(IPAddress.Any, 0);
                    // This constructor binds to RemotePortNumber on all local addresses at once,
                    // so an Any port can receive without Open.
                    _client = new UdpClient(RemotePortNumber);
                    break;
            }
            // Timeout is in milliseconds; 0 means no timeout, so reads and sends can block
            // indefinitely.
            _client.Client.ReceiveTimeout = Timeout;
            _client.Client.SendTimeout = Timeout;
        }
    }
}
