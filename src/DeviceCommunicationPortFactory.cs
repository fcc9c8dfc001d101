/*
 * Abstract creator that each medium's factory overrides to return a new port.
 */
namespace Talvedex.Device.CommunicationLayer
{
    public abstract class DeviceCommunicationPortFactory
    {
        public abstract DeviceCommunicationPort GetDeviceCommunicationPort();
    }
}
