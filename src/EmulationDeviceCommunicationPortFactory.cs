/*
 * Internal factory, reached through the manager's Emulation case; returns a new emulated port per
 * call.
 */
namespace Talvedex.Device.CommunicationLayer
{
    internal class EmulationDeviceCommunicationPortFactory : DeviceCommunicationPortFactory
    {
        public override DeviceCommunicationPort GetDeviceCommunicationPort()
        {
            return new EmulationDeviceCommunicationPort();
        }
    }
}
