// Stands in for Android.Bluetooth.BluetoothSocket (Mono.Android): an RFCOMM stream socket.
// Connect opens a TCP connection to the paired device's loopback port (see BluetoothAdapter.cs);
// InputStream/OutputStream are that connection's stream. Failures throw System.IO.IOException
// where Android throws java.io.IOException.
using System.Net.Sockets;

namespace Android.Bluetooth
{
    public sealed class BluetoothSocket : IDisposable
    {
        readonly Java.Util.UUID _uuid;
        TcpClient? _client;
        Stream? _stream;

        internal BluetoothSocket(BluetoothDevice device, Java.Util.UUID uuid)
        {
            RemoteDevice = device;
            _uuid = uuid;
        }

        public BluetoothDevice RemoteDevice { get; }

        /// <summary>True once Connect succeeded and until Close (like Android, a peer hang-up
        /// shows as a read of 0 / an exception, not here).</summary>
        public bool IsConnected => _stream != null;

        public Stream? InputStream => _stream;

        public Stream? OutputStream => _stream;

        /// <summary>Blocks until connected; throws IOException when the device is not paired,
        /// not listening or the socket was closed.</summary>
        public void Connect()
        {
            if (_stream != null)
                throw new IOException("socket already connected");
            var endPoint = RemoteDevice.EndPoint
                ?? throw new IOException($"read failed, socket might closed or timeout (device {RemoteDevice.Address} not paired)");
            var client = new TcpClient(endPoint.AddressFamily) { NoDelay = true };
            try
            {
                client.Connect(endPoint);
            }
            catch (SocketException ex)
            {
                client.Dispose();
                Console.WriteLine($"[Bluetooth] RFCOMM {RemoteDevice.Address} ({_uuid}) via {endPoint} failed: {ex.Message}");
                throw new IOException("read failed, socket might closed or timeout", ex);
            }
            _client = client;
            _stream = client.GetStream();
            Console.WriteLine($"[Bluetooth] RFCOMM {RemoteDevice.Address} ({_uuid}) connected via {endPoint}");
        }

        public void Close()
        {
            _stream?.Dispose();
            _client?.Dispose();
            _stream = null;
            _client = null;
        }

        public void Dispose() => Close();
    }
}
