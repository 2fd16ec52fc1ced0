using System.Net;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// A label for the person's network, computed from an address — never the
/// address itself.
/// </summary>
public static class NetworkLabel
{
    /// <summary>
    /// "203.0.113.0/24" for IPv4; the first 48 bits as "xxxx:xxxx:xxxx::/48"
    /// for IPv6. Null for anything that is not a single parseable address — a
    /// blank address or a hostname forwarded in place of one.
    /// </summary>
    public static string? Of(string? address)
    {
        // Both a blank value and a hostname fail here, so the method never throws and returns null
        // instead.
        if (string.IsNullOrWhiteSpace(address) ||
            !IPAddress.TryParse(address, out var ip))
            return null;

        if (ip.IsIPv4MappedToIPv6)
            ip = ip.MapToIPv4();

        var bytes = ip.GetAddressBytes();

        if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
        {
            bytes[3] = 0;
            var network = new IPAddress(bytes);
            return $"{network}/24";
        }

        // Bytes 6 onward are cleared, leaving the first 48 bits; any scope id on the parsed
        // address is dropped with the new instance.
        Array.Clear(bytes, 6, bytes.Length - 6);
        var network6 = new IPAddress(bytes);
        return $"{network6}/48";
    }
}
