/*
 * Stands in for a device without any I/O: Open and Close only toggle IsOpen, sends are traced, and
 * every receive returns ">".
 */
using System.Diagnostics;

namespace Talvedex.Device.CommunicationLayer
{
    public class EmulationDeviceCommunicationPort : DeviceCommunicationPort
    {
        public override string Address { get; set; }
        public override string LastMessage
        {
            // No traffic is recorded, so both Last properties always return null.
            get { return null; }
        }

        public override string LastResponse
        {
            get { return null; }
        }

        public override bool IsOpen { get; set; }
        /// <summary>
        /// Stored only; nothing here reads Timeout or Address.
        /// </summary>
        public override int Timeout { get; set; }

        public override void Open(bool isLocal = false)
        {
            IsOpen = true;
        }

        public override void Close()
        {
            IsOpen = false;
        }

        public override void SendMessage(string message, int delay = 50)
        {
            Trace.WriteLine("Emulator: SendMessage " + message);
        }

        /// <summary>
        /// Ignores checkIfDataAvailable and never blocks.
        /// </summary>
        public override string ReceiveMessage(bool checkIfDataAvailable = false)
        {
            string lastResponse = ">";
            Trace.WriteLine("Emulator: ReadMessage " + lastResponse);
            return lastResponse;
        }
    }
}
