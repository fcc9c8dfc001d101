/*
 * Mediums the manager accepts; nesting in class Enums yields the Enums.Enums qualifier.
 */
namespace Talvedex.Device.CommunicationLayer.Enums
{
    public class Enums
    {
        public enum CommunicationMedium
        {
            Emulation = 0,
            Ethernet = 1,
            Serial = 2,
            Usb = 3,
        }
    }
}
