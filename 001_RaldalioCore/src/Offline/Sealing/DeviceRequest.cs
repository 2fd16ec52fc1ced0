using System.Buffers.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// The canonical form of a request a device sends the server, which the device signs.
///
/// The signature is over the canonical request below, which holds the method, the path, a nonce,
/// the hash of the body, the device and the time, so a signature over one request cannot stand for
/// another.
/// </summary>
public sealed class DeviceRequest
{
    /// <summary>
    /// The nonce a request carries, and part of what is signed.
    /// </summary>
    /// <desc>
    /// A random value naming this one fetch.
    /// </desc>
    public const string NonceHeader = "X-Raldalio-Device-Nonce";

    /// <summary>
    /// The UTC time a request carries, and part of what is signed.
    /// </summary>
    /// <desc>
    /// The time a fetch was signed.
    /// </desc>
    public const string TimeHeader = "X-Raldalio-Device-Signed-At";

    /// <summary>
    /// The signature itself.
    /// </summary>
    /// <desc>
    /// The RSA signature over the request.
    /// </desc>
    public const string SignatureHeader = "X-Raldalio-Device-Signature";

    /// <summary>
    /// The time format itself. Whole seconds, always UTC, always this layout and nothing else.
    /// </summary>
    private const string TimeFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";

    /// <summary>
    /// The path of a device's check of whether it is still on the list, for the device to send.
    /// </summary>
    public static string CheckPath(Guid deviceId) => $"api/offline/devices/{deviceId:D}/check";

    /// <summary>
    /// The path of a device's check of whether the server still has its PIN key, for it to send.
    /// </summary>
    public static string PinKeyPath(Guid deviceId) => $"api/offline/devices/{deviceId:D}/pin-key";

    /// <summary>
    /// Sets a request from its method, its path inside the signing prefix, its nonce, the SHA-256
    /// of its body, the device it claims and the UTC second it was made in.
    /// </summary>
    /// <param name="deviceId">
    /// The device the request claims.
    /// </param>
    private DeviceRequest(string method, string path, string nonce, string bodySha256, Guid deviceId, DateTime timeUtc)
    {
        Method = method;
        Path = path;
        Nonce = nonce;
        BodySha256 = bodySha256;
        DeviceId = deviceId;
        TimeUtc = timeUtc;

        // The domain line is part of the signed text, so a signature made over this layout can
        // never be taken as one over some other message signed with the same key. A change to the
        // layout changes the label, and every old signature stops verifying.
        const string domain = "Raldalio device request 1\n";
        // Each field sits on its own line, and none of them can hold a newline: the method is
        // letters, the route is a checked set of characters, the nonce is base64url, the hash is
        // hex, the id is in D form and the time is fixed. So one canonical text comes from only
        // one set of fields.
        Canonical = string.Create(CultureInfo.InvariantCulture,
            $"{domain}{Method}\n{Path}\n{Nonce}\n{BodySha256}\n{DeviceId:D}\n{FormatTime(TimeUtc)}");
    }

    /// <summary>
    /// Returns the method in upper case, which is how it is signed.
    /// </summary>
    public string Method { get; }

    /// <summary>
    /// Returns the path of the request, without the prefix each site adds in front of it, so the one
    /// signature stands where each site happens to be mounted.
    /// </summary>
    public string Path { get; }

    /// <summary>
    /// Returns the nonce, 16 to 128 base64url characters.
    /// </summary>
    public string Nonce { get; }

    /// <summary>
    /// Returns the SHA-256 of the request body, in lower-case hex.
    /// </summary>
    public string BodySha256 { get; }

    /// <summary>
    /// Returns the device the request claims.
    /// </summary>
    public Guid DeviceId { get; }

    /// <summary>
    /// Returns the second the request was made in.
    /// </summary>
    public DateTime TimeUtc { get; }

    /// <summary>
    /// Returns the exact text that is signed.
    /// </summary>
    public string Canonical { get; }

    /// <summary>
    /// Sets a request from its method and its path as the device sends it, the nonce, and the body.
    /// </summary>
    /// <param name="method">
    /// What the device does, such as GET or POST.
    /// </param>
    /// <param name="path">
    /// The path of the request without the prefix each site adds in front of it, so the one
    /// signature stands where each site happens to be mounted.
    /// </param>
    /// <param name="nonce">
    /// Never used twice, and not guessable.
    /// </param>
    /// <param name="body">
    /// The bytes the device sends, which may be nothing.
    /// </param>
    /// <param name="timeUtc">
    /// The time of the request in UTC, trimmed to whole seconds since that is all the canonical
    /// request holds.
    /// </param>
    public static DeviceRequest Create(string method, string path, string nonce, ReadOnlySpan<byte> body, Guid deviceId, DateTime timeUtc)
    {
        // A body of no bytes still hashes, to the SHA-256 of the empty input, so a GET and a POST
        // with no body are both signed.
        string bodyHash = Convert.ToHexStringLower(SHA256.HashData(body));
        return Create(method, path, nonce, bodyHash, deviceId, timeUtc);
    }

    /// <summary>
    /// Sets the request from the body's hash already taken, for a body too large to hold twice. The
    /// canonical string is the same whichever way the hash is taken.
    /// </summary>
    /// <param name="bodySha256">
    /// The SHA-256 of the bytes, lower-case hex, sixty-four characters.
    /// </param>
    public static DeviceRequest Create(string method, string path, string nonce, string bodySha256, Guid deviceId, DateTime timeUtc)
    {
        // A null method gives null here and fails the check below rather than throwing
        // NullReferenceException. "get" and "GET" sign alike.
        string verb = method?.ToUpperInvariant();
        if (string.IsNullOrEmpty(verb) || verb.Length > 16 || !verb.All(c => c is >= 'A' and <= 'Z'))
            throw new ArgumentException("A method is 1 to 16 letters.", nameof(method));

        // Only one leading slash is dropped, so "/a/b" and "a/b" sign alike. "//a" keeps an empty
        // first part, which IsRoute refuses.
        string route = path is { Length: > 0 } && path[0] == '/' ? path[1..] : path;
        if (!IsRoute(route))
            throw new ArgumentException("A path is a route of letters, digits, slash, dot, underscore and hyphen, with no empty or dot part and no query.", nameof(path));

        // The nonce is checked only for shape here. Refusing a nonce already seen is left to
        // whoever keeps them.
        if (string.IsNullOrEmpty(nonce) || nonce.Length is < 16 or > 128 || !nonce.All(IsBase64UrlChar))
            throw new ArgumentException("A nonce is 16 to 128 base64url characters.", nameof(nonce));

        // Thirty-two bytes are sixty-four lower-case hex characters, so an upper-case hash is
        // refused rather than signed as a different string.
        if (!HexId.IsLowerHex(bodySha256, 32))
            throw new ArgumentException("A body hash is 64 lower-case hex characters.", nameof(bodySha256));

        // A Local or Unspecified time would format its clock reading with a 'Z' and name the wrong
        // instant, so it is refused rather than converted.
        if (timeUtc.Kind != DateTimeKind.Utc)
            throw new ArgumentException("The time must be UTC.", nameof(timeUtc));

        // The time is trimmed to whole seconds so that TimeUtc matches what the canonical text
        // says. For example, 12:00:05.9 becomes 12:00:05.
        DateTime trimmed = new(timeUtc.Ticks - timeUtc.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        return new DeviceRequest(verb, route, nonce, bodySha256, deviceId, trimmed);
    }

    /// <summary>
    /// Returns the hash that is signed: the SHA-256 of the canonical request in UTF-8.
    /// </summary>
    public byte[] Digest() => SHA256.HashData(Encoding.UTF8.GetBytes(Canonical));

    /// <summary>
    /// Creates a nonce of 32 random bytes in base64url, the generator a client uses.
    /// </summary>
    public static string CreateNonce() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));

    /// <summary>
    /// Returns a UTC time formatted as the request carries it: whole seconds, always UTC, always one
    /// layout.
    /// </summary>
    public static string FormatTime(DateTime timeUtc)
    {
        // This is the same rule Create keeps, so the 'Z' written in the text is true.
        if (timeUtc.Kind != DateTimeKind.Utc)
            throw new ArgumentException("The time must be UTC.", nameof(timeUtc));
        return timeUtc.ToString(TimeFormat, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads a time a request carried, which must be in exactly the shape such a time is formatted
    /// in: whole seconds, always UTC, always this one layout. Anything else fails to parse.
    /// </summary>
    public static bool TryParseTime(string? text, out DateTime timeUtc)
        => DateTime.TryParseExact(
            text, TimeFormat, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
            out timeUtc);

    private static bool IsRoute(string route)
    {
        // An empty route is refused; so is one of more than 512 characters.
        if (string.IsNullOrEmpty(route) || route.Length > 512)
            return false;

        foreach (string part in route.Split('/'))
        {
            // Empty parts, "." and ".." are refused, so "a//b", "a/./b" and "a/../b" cannot name
            // the same place as another route while signing as different text.
            if (part.Length == 0 || part == "." || part == "..")
                return false;
            foreach (char c in part)
            {
                bool ok = c is >= 'a' and <= 'z' or >= 'A' and <= 'Z' or >= '0' and <= '9' or '.' or '-' or '_';
                if (!ok)
                    return false; // and so no query string, fragment, percent-sign or space.
            }
        }

        return true;
    }

    private static bool IsBase64UrlChar(char c)
        => c is >= 'A' and <= 'Z' or >= 'a' and <= 'z' or >= '0' and <= '9' or '-' or '_';
}
