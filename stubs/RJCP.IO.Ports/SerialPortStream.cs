// Replacement for the RJCP.IO.Ports SerialPortStream package, which no registry here serves.
// It holds only the members GalroTec calls and hands the real serial I/O on to the served
// System.IO.Ports package, on a device path such as /dev/ttyUSB0 or a pty.
using System;

namespace RJCP.IO.Ports
{
    // The values carry System.IO.Ports' numbers, so they are handed on by a cast.
    public enum Parity { None = 0 }

    public enum StopBits { One = 1 }

    public enum Handshake { None = 0 }

    public enum SerialError { RXOver = 1, Overrun = 2, RXParity = 4, Frame = 8, TXFull = 256 }

    public class SerialErrorReceivedEventArgs : EventArgs
    {
        public SerialErrorReceivedEventArgs(SerialError eventType) => EventType = eventType;

        public SerialError EventType { get; }
    }

    public class SerialDataReceivedEventArgs : EventArgs
    {
    }

    public class SerialPortStream
    {
        private readonly System.IO.Ports.SerialPort port = new System.IO.Ports.SerialPort();

        public SerialPortStream()
        {
            port.ErrorReceived += (sender, e) => ErrorReceived?.Invoke(this, new SerialErrorReceivedEventArgs((SerialError)e.EventType));
            port.DataReceived += (sender, e) => DataReceived?.Invoke(this, new SerialDataReceivedEventArgs());
        }

        public event EventHandler<SerialErrorReceivedEventArgs> ErrorReceived;

        /// <summary>Raised on another thread when bytes have arrived to be read.</summary>
        public event EventHandler<SerialDataReceivedEventArgs> DataReceived;

        public string PortName { get => port.PortName; set => port.PortName = value; }
        public int BaudRate { get => port.BaudRate; set => port.BaudRate = value; }
        public Parity Parity { get => (Parity)port.Parity; set => port.Parity = (System.IO.Ports.Parity)value; }
        public int DataBits { get => port.DataBits; set => port.DataBits = value; }
        public StopBits StopBits { get => (StopBits)port.StopBits; set => port.StopBits = (System.IO.Ports.StopBits)value; }
        public Handshake Handshake { get => (Handshake)port.Handshake; set => port.Handshake = (System.IO.Ports.Handshake)value; }

        /// <summary>
        /// Milliseconds that Read waits for the first byte before it throws TimeoutException.
        /// </summary>
        public int ReadTimeout { get => port.ReadTimeout; set => port.ReadTimeout = value; }
        public int WriteTimeout { get => port.WriteTimeout; set => port.WriteTimeout = value; }

        public bool IsOpen => port.IsOpen;

        public int BytesToRead => port.BytesToRead;

        public void Open() => port.Open();

        public void Close() => port.Close();

        public int Read(byte[] buffer, int offset, int count) => port.Read(buffer, offset, count);

        public void Write(byte[] buffer, int offset, int count) => port.Write(buffer, offset, count);

        public void Write(string text) => port.Write(text);
    }
}
