// Stand-in helper (no Plugin.BLE counterpart): the peripherals in range, read from the JSON file
// SYSAREN_BLE_DEVICES names (unset: none). The file is read again at each scan and connect.
//
// [ { "name": "HW-700",                      advertised name (a device without one is not listed by the app)
//     "id": "A4:C1:38:00:00:01",             MAC (becomes 00000000-0000-0000-0000-a4c138000001) or a Guid;
//                                            absent: a Guid made from the name
//     "service": "ffe0",                     16- or 32-bit UUID on the Bluetooth base UUID, or a full Guid
//     "characteristic": "ffe1",
//     "paired": false,                       also listed by GetSystemConnectedOrPairedDevices
//     "intervalMs": 500,                     pause before each notification
//     "notify": ["57-30-34", "text:H1653$R$"],   raised in order after StartUpdatesAsync, one
//                                            ValueUpdated each: hex bytes (spaces, '-' or ':' allowed)
//                                            or "text:" + UTF-8 text
//     "onWrite": [ { "match": "text:#!<REFR01#!>", "notify": ["..."] } ],
//                                            after a write whose bytes contain match (same syntax;
//                                            absent: any write), its chunks are notified too
//     "lostAfterNotify": false } ]           after the last "notify" chunk the connection drops
//                                            (DeviceConnectionLost)
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Plugin.BLE;

internal sealed class DeviceSpec
{
    public string? Name { get; set; }
    public string? Id { get; set; }
    public string? Service { get; set; }
    public string? Characteristic { get; set; }
    public bool Paired { get; set; }
    public int IntervalMs { get; set; } = 500;
    public List<string> Notify { get; set; } = new();
    public List<WriteReply> OnWrite { get; set; } = new();
    public bool LostAfterNotify { get; set; }

    public Guid DeviceId => ParseId(Id, Name);
    public Guid ServiceId => ParseUuid(Service, "service");
    public Guid CharacteristicId => ParseUuid(Characteristic, "characteristic");

    public static List<DeviceSpec> Load()
    {
        var path = Environment.GetEnvironmentVariable("SYSAREN_BLE_DEVICES");
        if (string.IsNullOrWhiteSpace(path)) return new();
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
        var specs = JsonSerializer.Deserialize<List<DeviceSpec>>(File.ReadAllText(path), options) ?? new();
        foreach (var spec in specs)
        {
            // check every field now, so a bad file fails the scan or connect with a clear message
            _ = spec.DeviceId;
            _ = spec.ServiceId;
            _ = spec.CharacteristicId;
            foreach (var chunk in spec.Notify) Bytes(chunk);
            foreach (var reply in spec.OnWrite)
            {
                if (reply.Match != null) Bytes(reply.Match);
                foreach (var chunk in reply.Notify) Bytes(chunk);
            }
        }
        return specs;
    }

    /// <summary>"text:..." is UTF-8 text; anything else is hex bytes.</summary>
    public static byte[] Bytes(string chunk)
    {
        if (chunk.StartsWith("text:", StringComparison.Ordinal)) return Encoding.UTF8.GetBytes(chunk[5..]);
        var hex = new string(chunk.Where(c => !char.IsWhiteSpace(c) && c != '-' && c != ':').ToArray());
        try
        {
            return Convert.FromHexString(hex);
        }
        catch (FormatException)
        {
            throw new InvalidDataException($"SYSAREN_BLE_DEVICES: \"{chunk}\" is neither hex bytes nor \"text:...\"");
        }
    }

    static Guid ParseId(string? id, string? name)
    {
        if (string.IsNullOrWhiteSpace(id)) return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name ?? "")));
        if (Guid.TryParse(id, out var guid)) return guid;
        var mac = id.Replace(":", "").Replace("-", "");
        if (mac.Length == 12 && mac.All(Uri.IsHexDigit)) return Guid.Parse("00000000-0000-0000-0000-" + mac.ToLowerInvariant());
        throw new InvalidDataException($"SYSAREN_BLE_DEVICES: id \"{id}\" is neither a Guid nor a MAC address");
    }

    static Guid ParseUuid(string? uuid, string what)
    {
        var text = uuid?.Trim() ?? "";
        if ((text.Length == 4 || text.Length == 8) && text.All(Uri.IsHexDigit))
            return Guid.Parse(text.PadLeft(8, '0') + "-0000-1000-8000-00805f9b34fb");
        if (Guid.TryParse(text, out var guid)) return guid;
        throw new InvalidDataException($"SYSAREN_BLE_DEVICES: {what} \"{uuid}\" is not a UUID");
    }
}

internal sealed class WriteReply
{
    public string? Match { get; set; }
    public List<string> Notify { get; set; } = new();
}
