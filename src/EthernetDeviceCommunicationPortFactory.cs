/*
 * Returns a new unconfigured Ethernet port per call; Configure must run before it can open.
 */
namespace Talvedex.Device.CommunicationLayer
{
    public class EthernetDeviceCommunicationPortFactory : DeviceCommunicationPortFactory
    {
        public override DeviceCommunicationPort GetDeviceCommunicationPort()
        {
            return new EthernetDeviceCommunicationPort();
        }
    }
}
