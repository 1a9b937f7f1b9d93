// Stands in for Java.Util.UUID (Mono.Android): the 128-bit service UUID handed to
// BluetoothDevice.CreateRfcommSocketToServiceRecord. Only FromString and ToString are called.
namespace Java.Util
{
    public sealed class UUID
    {
        readonly Guid _value;

        UUID(Guid value) => _value = value;

        /// <summary>Parses "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx"; anything else throws
        /// ArgumentException, as Java throws IllegalArgumentException.</summary>
        public static UUID FromString(string? name)
        {
            if (name == null || !Guid.TryParse(name, out var value))
                throw new ArgumentException($"Invalid UUID string: {name}");
            return new UUID(value);
        }

        public override string ToString() => _value.ToString("D");

        public override bool Equals(object? obj) => obj is UUID other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
    }
}
