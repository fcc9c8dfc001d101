/*
 * Returns a new serial port per call, unopened and with no Address set.
 */
namespace Talvedex.Device.CommunicationLayer
{
    public class SerialDeviceCommunicationPortFactory : DeviceCommunicationPortFactory
    {
        public override DeviceCommunicationPort GetDeviceCommunicationPort()
        {
            return new SerialDeviceCommunicationPort();
        }
    }
}
