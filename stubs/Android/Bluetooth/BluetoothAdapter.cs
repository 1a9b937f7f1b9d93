// Stands in for Android.Bluetooth.BluetoothAdapter (Mono.Android), classic Bluetooth only.
// The paired ("bonded") devices come from the setting SYSAREN_BLC_DEVICES:
//   "Name=MAC@127.0.0.1:port" entries separated by ';' (the host may be left out: "Name=MAC@port"),
//   e.g. "EV-16-03-01=00:11:22:33:44:55@127.0.0.1:7301". Default: none, so no bonded devices.
// SYSAREN_BLC_STATE: "on" (default), "off" (IsEnabled false) or "unavailable" (no DefaultAdapter).
// An RFCOMM socket to such a device is a TCP connection to that loopback port, where a device
// stand-in (stubs/Devices "blc") answers. Only loopback ports are ever connected.
using System.Net;

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter
    {
        static readonly BluetoothAdapter _default = new();

        BluetoothAdapter() { }

        static string State => (Environment.GetEnvironmentVariable("SYSAREN_BLC_STATE") ?? "on").Trim().ToLowerInvariant();

        /// <summary>The phone's adapter; null when SYSAREN_BLC_STATE is "unavailable".</summary>
        public static BluetoothAdapter? DefaultAdapter => State == "unavailable" ? null : _default;

        /// <summary>False when SYSAREN_BLC_STATE is "off".</summary>
        public bool IsEnabled => State != "off";

        /// <summary>The paired devices from SYSAREN_BLC_DEVICES; empty while the adapter is off
        /// (Android returns an empty set then).</summary>
        public ICollection<BluetoothDevice>? BondedDevices
            => IsEnabled ? ReadDevices() : new List<BluetoothDevice>();

        /// <summary>The device with this MAC; one that is not paired gets no endpoint, so its
        /// sockets fail to connect. A malformed MAC throws ArgumentException.</summary>
        public BluetoothDevice? GetRemoteDevice(string? address)
        {
            if (address == null || !BluetoothDevice.IsValidAddress(address.Trim()))
                throw new ArgumentException($"{address} is not a valid Bluetooth address");
            address = address.Trim().ToUpperInvariant();
            return ReadDevices().FirstOrDefault(d => d.Address == address)
                ?? new BluetoothDevice(null, address, null);
        }

        static List<BluetoothDevice> ReadDevices()
        {
            var list = new List<BluetoothDevice>();
            var setting = Environment.GetEnvironmentVariable("SYSAREN_BLC_DEVICES") ?? "";
            foreach (var raw in setting.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var at = raw.LastIndexOf('@');
                var eq = raw.LastIndexOf('=', at < 0 ? raw.Length - 1 : at);
                if (at < 0 || eq < 0)
                {
                    Console.WriteLine($"[Bluetooth] SYSAREN_BLC_DEVICES entry ignored (want Name=MAC@127.0.0.1:port): {raw}");
                    continue;
                }
                var name = raw[..eq].Trim();
                var mac = raw[(eq + 1)..at].Trim().ToUpperInvariant();
                var endpoint = ParseLoopback(raw[(at + 1)..].Trim());
                if (!BluetoothDevice.IsValidAddress(mac) || endpoint == null)
                {
                    Console.WriteLine($"[Bluetooth] SYSAREN_BLC_DEVICES entry ignored (bad MAC or not a 127.0.0.1 port): {raw}");
                    continue;
                }
                list.Add(new BluetoothDevice(name, mac, endpoint));
            }
            return list;
        }

        static IPEndPoint? ParseLoopback(string text)
        {
            var host = "127.0.0.1";
            var portText = text;
            var colon = text.LastIndexOf(':');
            if (colon >= 0)
            {
                host = text[..colon];
                portText = text[(colon + 1)..];
            }
            if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                host = "127.0.0.1";
            if (!IPAddress.TryParse(host, out var ip) || !IPAddress.IsLoopback(ip))
                return null;
            if (!int.TryParse(portText, out var port) || port <= 0 || port > 65535)
                return null;
            return new IPEndPoint(ip, port);
        }
    }
}
