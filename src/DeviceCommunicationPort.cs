/*
 * Contract for a text transport to a device: set Address and Timeout, open, send, receive and
 * close.
 */
namespace Talvedex.Device.CommunicationLayer
{
    public abstract class DeviceCommunicationPort
    {
        public abstract string Address { get; set; }
        public abstract string LastMessage { get; }
        public abstract string LastResponse { get; }
        public abstract bool IsOpen { get; set; }
        public abstract int Timeout { get; set; }

        public abstract void Open(bool isLocal = false);

        public abstract void Close();

        public abstract void SendMessage(string message, int delay = 50);

        public abstract string ReceiveMessage(bool checkIfDataAvailable = false);

        /// <summary>
        /// No-op by default; the Ethernet port overrides it to build its socket.
        /// </summary>
        public virtual void Configure()
        {
        }
    }
}
