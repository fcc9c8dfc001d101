/*
 * Builds a port for the medium named in the first argument, gives it the second argument as its
 * address and a 1000 timeout, then opens it and sends each later argument, printing one reply per
 * message before closing.
 */
using System;
using Talvedex.Device.CommunicationLayer.Enums;

namespace Talvedex.Device.CommunicationLayer.Example
{
    /// <summary>
    /// Sends each message to a controller and prints its answer.
    /// Usage: Example &lt;Emulation|Ethernet|Serial|Usb&gt; &lt;address&gt; &lt;message&gt;...
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // Enum.Parse is case-sensitive here and throws for a name that is not a member.
            var communicationMedium = Enum.Parse<Enums.Enums.CommunicationMedium>(args[0]);
            var deviceCommunicationPortManager = new DeviceCommunicationPortManager();
            var deviceCommunicationPort = deviceCommunicationPortManager.CreateDeviceCommunicationPort(
                deviceCommunicationPortManager.CreateFactory(communicationMedium));
            deviceCommunicationPort.Address = args[1];
            deviceCommunicationPort.Timeout = 1000;
            // The as cast gives null for the other media, so only Ethernet ports get the remote
            // port settings.
            var ethernetDeviceCommunicationPort = deviceCommunicationPort as EthernetDeviceCommunicationPort;
            if (ethernetDeviceCommunicationPort != null)
            {
                ethernetDeviceCommunicationPort.PortType = EthernetDeviceCommunicationPort.PortAddressType.RemoteDevice;
                ethernetDeviceCommunicationPort.RemotePortNumber = 30313;
            }

            deviceCommunicationPort.Configure();
            deviceCommunicationPort.Open();
            // Messages start at index 2, so with two arguments nothing is sent.
            for (int i = 2; i < args.Length; i++)
            {
                deviceCommunicationPort.SendMessage(args[i]);
                Console.WriteLine(deviceCommunicationPort.ReceiveMessage());
            }

            deviceCommunicationPort.Close();
        }
    }
}
