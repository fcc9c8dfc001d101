/*
 * MSTest checks of the manager and its ports. Each test gets a fresh manager from TestInitialize.
 * The factory tests compare the runtime type of the port each medium yields, and the emulation
 * test needs no hardware. The serial and network tests drive the real ports against a controller
 * that sends back what it receives. Network tests follow the Ethernet port's required order: set
 * properties, Configure, then Open.
 */
using System;
using System.Net.Sockets;
using Talvedex.Device.CommunicationLayer.Enums;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Talvedex.Device.CommunicationLayer.Unit_Tests
{
    [TestClass]
    public class DeviceCommunicationPortFactoryUnitTest
    {
        /// <summary>
        /// Recreated before each test, so no state carries between tests.
        /// </summary>
        private DeviceCommunicationPortManager _deviceCommunicationPortManager;
        /// <summary>
        /// The network tests need a controller reachable at this address on UDP port 30313: the
        /// setting CONTROLLER_ADDRESS, else 127.0.0.1, where stubs/controller.sh answers.
        /// </summary>
        private static readonly string IPAddress =
            Environment.GetEnvironmentVariable("CONTROLLER_ADDRESS") ?? "127.0.0.1";
        /// <summary>
        /// The serial test needs a controller on this port: the setting CONTROLLER_SERIAL_PORT,
        /// else the line that stubs/controller.sh opens.
        /// </summary>
        private static readonly string SerialPortName =
            Environment.GetEnvironmentVariable("CONTROLLER_SERIAL_PORT") ?? "/tmp/ttyController";

        #region Additional test attributes

        // Use ClassInitialize to run code before running the first test in the class
        [ClassInitialize]
        public static void ClassInitialize(TestContext testContext)
        {
        }

        // Use ClassCleanup to run code after all tests in a class have run
        [ClassCleanup]
        public static void ClassCleanup()
        {
        }

        // Use TestInitialize to run code before running each test
        [TestInitialize]
        public void TestInitialize()
        {
            _deviceCommunicationPortManager =
                new DeviceCommunicationPortManager();
        }
        #endregion

        [TestMethod]
        [TestCategory("Talvedex.Device.CommunicationLayer")]
        public void CreateUDPEthernetDeviceCommunicationPort()
        {
            // AreEqual compares the Type objects, so a subclass of the expected port would fail.
            Assert.AreEqual(
                _deviceCommunicationPortManager.CreateFactory(Enums.Enums.CommunicationMedium.Ethernet).
                    GetDeviceCommunicationPort().GetType(), typeof(EthernetDeviceCommunicationPort));
        }

        [TestMethod]
        [TestCategory("Talvedex.Device.CommunicationLayer")]
        public void CreateSerialDeviceCommunicationPort()
        {
            Assert.AreEqual(
                _deviceCommunicationPortManager.CreateFactory(Enums.Enums.CommunicationMedium.Serial).
                    GetDeviceCommunicationPort().GetType(), typeof(SerialDeviceCommunicationPort));
        }

        [TestMethod]
        [TestCategory("Talvedex.Device.CommunicationLayer")]
        [ExpectedException(typeof(NotSupportedException))]
        public void CreateUSBDeviceCommunicationPort()
        {
            // The exception comes from CreateFactory itself; no factory or port is made.
            _deviceCommunicationPortManager.CreateFactory(Enums.Enums.CommunicationMedium.Usb);
        }

        [TestMethod]
        [TestCategory("Talvedex.Device.CommunicationLayer")]
        public void CreateFactoryOutsideCommunicationMediumReturnsNull()
        {
            // 4 lies past Usb = 3, so no switch case matches and CreateFactory returns null
            // without throwing.
            Assert.IsNull(_deviceCommunicationPortManager.CreateFactory((Enums.Enums.CommunicationMedium)4));
        }

        [TestMethod]
        [TestCategory("Talvedex.Device.CommunicationLayer")]
        public void SendToReceiveFromEmulationDeviceCommunicationPortTest()
        {
            var deviceCommunPort = _deviceCommunicationPortManager.CreateDeviceCommunicationPort(
                _deviceCommunicationPortManager.CreateFactory(Enums.Enums.CommunicationMedium.Emulation));
            // The emulated Open cannot fail, so IsOpen is true at once.
            deviceCommunPort.Open();
            Assert.IsTrue(deviceCommunPort.IsOpen);
            deviceCommunPort.SendMessage("TestMessage");
            // ">" is the fixed reply; the sent text does not influence it.
            Assert.AreEqual(">", deviceCommunPort.ReceiveMessage());
            deviceCommunPort.Close();
            Assert.IsFalse(deviceCommunPort.IsOpen);
        }

        [TestMethod]
        [TestCategory("Talvedex.Device.CommunicationLayer")]
        public void SendToReceiveFromSerialDeviceCommunicationPortTest()
        {
            var deviceCommunPort = _deviceCommunicationPortManager.CreateDeviceCommunicationPort(
                _deviceCommunicationPortManager.CreateFactory(Enums.Enums.CommunicationMedium.Serial));
            // Address must be set before Open, since it supplies the port name.
            deviceCommunPort.Address = SerialPortName;
            // Overrides the constructor's 1000 ms with the same value, bounding each blocking read
            // at one second.
            deviceCommunPort.Timeout = 1000;
            deviceCommunPort.Open();
            Assert.IsTrue(deviceCommunPort.IsOpen);
            deviceCommunPort.SendMessage("TestMessage");
            // The controller sends the line back with the newline WriteLine appended.
            Assert.AreEqual("TestMessage\n", deviceCommunPort.ReceiveMessage());
            // With delay 0 there is no pause, yet the blocking read still waits up to the timeout
            // for the reply.
            deviceCommunPort.SendMessage("TestMessage", 0);
            Assert.AreEqual("TestMessage\n", deviceCommunPort.ReceiveMessage());
            // Nothing remains buffered, so polling returns the empty string instead of throwing.
            Assert.AreEqual("", deviceCommunPort.ReceiveMessage(true));
            // A blocking read with nothing arriving times out after 1000 ms, which ReceiveMessage
            // turns into a SocketException.
            Assert.ThrowsExactly<SocketException>(() => deviceCommunPort.ReceiveMessage(false));
            deviceCommunPort.Close();
            Assert.IsFalse(deviceCommunPort.IsOpen);
        }

        [TestMethod]
        [TestCategory("Talvedex.Device.CommunicationLayer")]
        public void OpenMissingSerialDeviceCommunicationPortTest()
        {
            var deviceCommunPort = _deviceCommunicationPortManager.CreateDeviceCommunicationPort(
                _deviceCommunicationPortManager.CreateFactory(Enums.Enums.CommunicationMedium.Serial));
            // A name with no device behind it makes SerialPort.Open throw; Open traces that and
            // returns with IsOpen false.
            deviceCommunPort.Address = "/tmp/noSuchSerialPort";
            deviceCommunPort.Open();
            Assert.IsFalse(deviceCommunPort.IsOpen);
        }

        [TestMethod]
        [TestCategory("Talvedex.Device.CommunicationLayer")]
        public void SendToEthernetDeviceCommunicationPortTest()
        {
            // The cast is needed because PortType, RemotePortNumber and LocalPortNumber exist only
            // on the Ethernet port.
            var deviceCommunPort =
                (EthernetDeviceCommunicationPort)
                _deviceCommunicationPortManager.CreateFactory(Enums.Enums.CommunicationMedium.Ethernet).
                    GetDeviceCommunicationPort();
            deviceCommunPort.Address = IPAddress;
            deviceCommunPort.PortType = EthernetDeviceCommunicationPort.PortAddressType.RemoteDevice;
            deviceCommunPort.RemotePortNumber = 30313;
            deviceCommunPort.Timeout = 1000;
            // Must follow the property setters: Configure reads them to build the client and
            // applies the 1000 ms timeout.
            deviceCommunPort.Configure();
            // Open(false) connects the UDP socket to the controller endpoint; this succeeds
            // without any reply.
            deviceCommunPort.Open(false);
            Assert.IsTrue(deviceCommunPort.IsOpen);
            // The send is not checked further.
            deviceCommunPort.SendMessage("TestMessage");
        }


        [TestMethod]
        [TestCategory("Talvedex.Device.CommunicationLayer")]
        public void SendToReceiveFromEthernetDeviceCommunicationPortTest()
        {
            var deviceCommunPort =
                (EthernetDeviceCommunicationPort)
                _deviceCommunicationPortManager.CreateFactory(Enums.Enums.CommunicationMedium.Ethernet).
                    GetDeviceCommunicationPort();
            deviceCommunPort.Address = IPAddress;
            deviceCommunPort.PortType = EthernetDeviceCommunicationPort.PortAddressType.RemoteDevice;
            deviceCommunPort.RemotePortNumber = 30313;
            deviceCommunPort.Timeout = 1000;
            deviceCommunPort.Configure();
            deviceCommunPort.Open(false);
            deviceCommunPort.SendMessage("TestMessage");
            // Blocks up to 1000 ms for the controller's reply to the datagram.
            Assert.AreEqual("TestMessage", deviceCommunPort.ReceiveMessage(false),
                "No response");
            // No second datagram is queued, so polling returns null rather than an empty string.
            Assert.IsNull(deviceCommunPort.ReceiveMessage(true));
        }

        /// <summary>
        /// A LocalDevice port bound to 127.0.0.1 broadcasts on loopback only, where an Any port
        /// listens; both then close without a throw.
        /// </summary>
        [TestMethod]
        [TestCategory("Talvedex.Device.CommunicationLayer")]
        public void BroadcastFromLocalToAnyEthernetDeviceCommunicationPortTest()
        {
            // One factory serves both ports, since each GetDeviceCommunicationPort call returns a
            // new port.
            var factory =
                _deviceCommunicationPortManager.CreateFactory(Enums.Enums.CommunicationMedium.Ethernet);
            var listeningPort = (EthernetDeviceCommunicationPort)factory.GetDeviceCommunicationPort();
            // The Any port binds 30315 inside Configure, so it can receive without Open.
            listeningPort.PortType = EthernetDeviceCommunicationPort.PortAddressType.Any;
            listeningPort.RemotePortNumber = 30315;
            listeningPort.Timeout = 1000;
            // Configuring the listener first binds 30315 before the send, so the datagram has
            // somewhere to arrive.
            listeningPort.Configure();
            var localPort = (EthernetDeviceCommunicationPort)factory.GetDeviceCommunicationPort();
            localPort.Address = "127.0.0.1";
            localPort.LocalPortNumber = 30316;
            localPort.RemotePortNumber = 30315;
            localPort.Timeout = 1000;
            localPort.Configure();
            localPort.Open(true);
            Assert.IsTrue(localPort.IsOpen);
            localPort.SendMessage("TestMessage");
            // Blocks up to the listener's 1000 ms timeout for the broadcast datagram.
            Assert.AreEqual("TestMessage", listeningPort.ReceiveMessage(false));
            // Neither port is RemoteDevice, so Close closes each socket.
            localPort.Close();
            listeningPort.Close();
        }

        [TestMethod]
        [TestCategory("Talvedex.Device.CommunicationLayer")]
        [ExpectedException(typeof(SocketException), "Controller connected!")]
        public void SendToReceiveFromDisconnectedEthernetDeviceCommunicationPortTest()
        {
            var deviceCommunPort =
                (EthernetDeviceCommunicationPort)
                _deviceCommunicationPortManager.CreateFactory(Enums.Enums.CommunicationMedium.Ethernet).
                    GetDeviceCommunicationPort();
            deviceCommunPort.Address = IPAddress;
            deviceCommunPort.PortType = EthernetDeviceCommunicationPort.PortAddressType.RemoteDevice;
            // Port 30314 differs from the 30313 the controller uses, so no reply arrives.
            deviceCommunPort.RemotePortNumber = 30314;
            deviceCommunPort.Timeout = 1000;
            deviceCommunPort.Configure();
            // Open still succeeds, because connecting a UDP socket needs no peer.
            deviceCommunPort.Open(false);
            deviceCommunPort.SendMessage("TestMessage");
            // Times out after 1000 ms, or fails sooner if the host reports the port unreachable;
            // either SocketException is rethrown, which the test expects.
            deviceCommunPort.ReceiveMessage(false);
        }
    }
}
