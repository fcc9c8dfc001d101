/*
 * Maps a communication medium to its factory, then asks that factory for a port, so callers get a
 * port in two steps: CreateFactory, then CreateDeviceCommunicationPort.
 */
using System;
using Talvedex.Device.CommunicationLayer.Enums;

namespace Talvedex.Device.CommunicationLayer
{
    public class DeviceCommunicationPortManager
    {
        /// <summary>
        /// Each call returns a new factory; Usb throws NotSupportedException, and a value outside
        /// the enum, such as (CommunicationMedium)4, matches no case and yields null.
        /// </summary>
        public DeviceCommunicationPortFactory CreateFactory(Enums.Enums.CommunicationMedium communicationMedium)
        {
            DeviceCommunicationPortFactory deviceCommunicationPortFactory = null;
            switch (communicationMedium)
            {
                case Enums.Enums.CommunicationMedium.Emulation:
                    deviceCommunicationPortFactory =
                         new EmulationDeviceCommunicationPortFactory();
                    break;
                case Enums.Enums.CommunicationMedium.Ethernet:
                    deviceCommunicationPortFactory =
                         new EthernetDeviceCommunicationPortFactory();
                    break;
                case Enums.Enums.CommunicationMedium.Serial:
                    deviceCommunicationPortFactory =
                        new SerialDeviceCommunicationPortFactory();
                    break;
                case Enums.Enums.CommunicationMedium.Usb:
                    throw new NotSupportedException(string.Format("{0} communication medium not currently supported", communicationMedium));
            }

            return deviceCommunicationPortFactory;
        }

        public DeviceCommunicationPort CreateDeviceCommunicationPort(DeviceCommunicationPortFactory deviceCommunicationPortFactory)
        {
            // Passing the null factory from an unmatched medium throws NullReferenceException
            // here.
            return deviceCommunicationPortFactory.GetDeviceCommunicationPort();
        }
    }
}
