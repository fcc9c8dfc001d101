/*
 * Carries newline-terminated text over an RS-232 line through one SerialPort created at
 * construction with 115200 baud, 8 data bits, no parity and one stop bit. Address sets the port
 * name and Timeout sets both read and write timeouts, so both should be set before Open.
 * SendMessage and ReceiveMessage reopen the port when it has closed underneath them. They trace
 * any SystemException and throw a SocketException in its place.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;

namespace Talvedex.Device.CommunicationLayer
{
    public class SerialDeviceCommunicationPort : DeviceCommunicationPort
    {
        private readonly SerialPort _rs232SerialPort;
        private string _lastMessage;
        private string _lastResponse;

        private string _address;
        private int _timeout;

        public SerialDeviceCommunicationPort()
        {
            // Timeouts start at 1000 ms until the Timeout setter overrides them.
            _rs232SerialPort = new SerialPort
            {
                ReadTimeout = 1000,
                WriteTimeout = 1000,
                BaudRate = 115200,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
            };
        }

        public override string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                if (_rs232SerialPort != null)
                {
                    // PortName can be changed only while the port is closed; setting Address on an
                    // open port throws.
                    _rs232SerialPort.PortName = _address;
                }
            }
        }

        public override string LastMessage
        {
            get { return _lastMessage; }
        }

        public override string LastResponse
        {
            get { return _lastResponse; }
        }


        public override bool IsOpen { get; set; }

        public override int Timeout
        {
            get { return _timeout; }
            set
            {
                _timeout = value;
                if (_rs232SerialPort != null)
                {
                    _rs232SerialPort.ReadTimeout = _timeout;
                    _rs232SerialPort.WriteTimeout = _timeout;
                }
            }
        }


        public override void Open(bool isLocal = false)
        {
            // A second Open on an open port does nothing.
            if (!IsOpen)
            {
                if (_rs232SerialPort != null)
                {
                    // A missing or busy port is only traced, leaving IsOpen false, so callers must
                    // check IsOpen.
                    try
                    {
                        _rs232SerialPort.Open();
                        IsOpen = true;
                    }
                    catch (SystemException ex)
                    {
                        Trace.WriteLine(ex.Message);
                    }
                }
            }
        }

        public override void Close()
        {
            if (_rs232SerialPort != null)
            {
                try
                {
                    // Failures here are traced and rethrown, leaving IsOpen unchanged.
                    _rs232SerialPort.Close();

                    IsOpen = false;
                }
                catch (SystemException ex)
                {
                    Trace.WriteLine(ex.Message);
                    throw;
                }
            }
        }

        public override void SendMessage(string message, int delay = 50)
        {
            _lastMessage = message;
            if (_rs232SerialPort != null)
            {
                if (!_rs232SerialPort.IsOpen)
                {
                    IsOpen = false;     // force this - something happened with the connection to the port
                    Open(false);
                }
                // If the reopen above failed, WriteLine throws on the closed port and the caller
                // receives a SocketException.
                try
                {
                    // WriteLine appends NewLine, "\n" by default, so "TestMessage" goes out as
                    // "TestMessage\n".
                    _rs232SerialPort.WriteLine(message);
                    // Pauses delay milliseconds after each write; delay 0 skips the pause.
                    Thread.Sleep(delay);        // Ah those empiric delays!
                }
                catch (SystemException ex)
                {
                    Trace.WriteLine(ex.Message);
                    throw new SocketException();
                }
            }
        }

        public override string ReceiveMessage(bool checkIfDataAvailable = false)
        {
            // Cleared first, so a failed or skipped read leaves LastResponse null.
            _lastResponse = null;
            if (_rs232SerialPort != null)
            {
                if (!_rs232SerialPort.IsOpen)
                {
                    IsOpen = false;     // force this - something happened with the connection to the port
                    Open(false);
                }

                // Example: with "TestMessage\n" buffered, ReadChar takes 'T' and ReadExisting the
                // remaining "estMessage\n", which may be shorter if the rest has not arrived yet.
                try
                {
                    // Blocking mode waits up to ReadTimeout for the first character, and a timeout
                    // is rethrown as a SocketException. Polling mode may return the empty string.
                    _lastResponse = checkIfDataAvailable
                        ? _rs232SerialPort.ReadExisting()
                        : (char)_rs232SerialPort.ReadChar() + _rs232SerialPort.ReadExisting();
                    if (string.IsNullOrEmpty(_lastResponse) &&
                        !checkIfDataAvailable)
                        throw new SystemException(string.Format("{0} port has been disconnected at the device side!",
                                                                _address));
                }
                catch (SystemException ex)
                {
                    Trace.WriteLine(ex.Message);
                    // The caught exception's message goes only to the trace; callers see a new
                    // SocketException.
                    throw new SocketException();
                }
            }
            return _lastResponse;
        }
    }
}
