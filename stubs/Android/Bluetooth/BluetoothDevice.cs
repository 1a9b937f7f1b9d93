// Stands in for Android.Bluetooth.BluetoothDevice (Mono.Android): a paired classic device with
// its name, MAC and the loopback port its RFCOMM sockets connect to (see BluetoothAdapter.cs).
using System.Net;
using System.Text.RegularExpressions;

namespace Android.Bluetooth
{
    public sealed class BluetoothDevice
    {
        internal IPEndPoint? EndPoint { get; }

        internal BluetoothDevice(string? name, string address, IPEndPoint? endPoint)
        {
            Name = name;
            Address = address;
            EndPoint = endPoint;
        }

        /// <summary>The friendly name; null for a device that is not paired.</summary>
        public string? Name { get; }

        /// <summary>The MAC, upper case "00:11:22:AA:BB:CC".</summary>
        public string? Address { get; }

        /// <summary>An RFCOMM socket for the service UUID (the SPP UUID for serial devices), not
        /// yet connected.</summary>
        public BluetoothSocket? CreateRfcommSocketToServiceRecord(Java.Util.UUID? uuid)
        {
            ArgumentNullException.ThrowIfNull(uuid);
            return new BluetoothSocket(this, uuid);
        }

        internal static bool IsValidAddress(string address)
            => Regex.IsMatch(address, "^[0-9A-Fa-f]{2}(:[0-9A-Fa-f]{2}){5}$");

        public override string ToString() => Address ?? "";
    }
}
