using System.Security.Cryptography;
using System.Text;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// Revocation in a form an offline app can take: one ECDSA P‑256‑signed list
/// a receiver applies when the machine is next online, instead of a
/// synchronous status lookup it can not make.
///
/// <para>What the list can stop:</para>
/// <list type="bullet">
/// <item><b>A device</b> — one machine, by its id.</item>
/// <item><b>A tenant</b> — every device under that tenant.</item>
/// <item><b>Everything</b> — last resort; spares no one.</item>
/// </list>
///
/// <para>
/// P‑256, SHA‑256 and base64 all come from the runtime. The list is ASCII —
/// one line per revoked id, guids in lower case hyphenated form — and always
/// written in one canonical form, so the signature covers exactly one
/// encoding of a given list.
/// </para>
/// </summary>
public sealed class RevocationList
{
    /// <summary>
    /// The first line of every body; a file whose first line differs is refused, so changing this
    /// text orphans every list already signed.
    /// </summary>
    public const string Header = "Raldalio revocation list 1";

    /// <summary>The largest file, body and signature line together, that is read.</summary>
    public const int MaxFileBytes = 1 << 20;

    /// <summary>Length of a raw P‑256 signature (r and s, 32 bytes each).</summary>
    public const int SignatureBytes = 64;

    internal const string IssuedPrefix = "issued ";
    internal const string SequencePrefix = "sequence ";
    internal const string StopAllLine = "stop all";
    internal const string StopTenantPrefix = "stop tenant ";
    internal const string DevicePrefix = "device ";
    private const string TimeFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";
    internal const string SignaturePrefix = "signature ";

    /// <summary>UTF‑8 without a byte order mark; invalid bytes throw instead of being replaced.</summary>
    private static readonly UTF8Encoding StrictUtf8 = new(false, throwOnInvalidBytes: true);

    private RevocationList(DateTime issuedAtUtc, long sequence, bool stopsAll,
        Guid[] stoppedTenants, Guid[] devices)
    {
        IssuedAtUtc = issuedAtUtc;
        Sequence = sequence;
        StopsAll = stopsAll;
        StoppedTenants = stoppedTenants;
        Devices = devices;
    }

    /// <summary>UTC, to the second — the form the file carries.</summary>
    public DateTime IssuedAtUtc { get; }

    /// <summary>The list's sequence number, never negative.</summary>
    public long Sequence { get; }

    /// <summary>Stops everything: the last‑resort line.</summary>
    public bool StopsAll { get; }
    public IReadOnlyList<Guid> StoppedTenants { get; }
    public IReadOnlyList<Guid> Devices { get; }

    public static RevocationList Empty(DateTime issuedAtUtc, long sequence) =>
        Create(issuedAtUtc, sequence, false, Array.Empty<Guid>(), Array.Empty<Guid>());

    public static RevocationList Create(DateTime issuedAtUtc, long sequence, bool stopsAll,
        IEnumerable<Guid> stoppedTenants, IEnumerable<Guid> devices)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(sequence);
        ArgumentNullException.ThrowIfNull(stoppedTenants);
        ArgumentNullException.ThrowIfNull(devices);

        // Unspecified kind is taken as already UTC; only Local is converted. Ticks are then
        // truncated to the whole second, since the file carries no fractions, e.g. 12:00:00.750
        // becomes 12:00:00.
        var utc = issuedAtUtc.Kind == DateTimeKind.Local ? issuedAtUtc.ToUniversalTime() : issuedAtUtc;
        return new RevocationList(
            new DateTime(utc.Ticks - utc.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc),
            sequence, stopsAll,
            Canonical(stoppedTenants, nameof(stoppedTenants)),
            Canonical(devices, nameof(devices)));
    }

    /// <summary>
    /// Whether this list stops the given device or tenant. An empty id is
    /// never matched.
    /// </summary>
    public bool Covers(Guid deviceId, Guid tenantId)
    {
        if (StopsAll)
        {
            return true;
        }
        // Guid.Empty never matches, so a caller with no tenant cannot be stopped by accident;
        // StopsAll wins over both checks.
        return (tenantId != Guid.Empty && StoppedTenants.Contains(tenantId))
            || (deviceId != Guid.Empty && Devices.Contains(deviceId));
    }

    /// <summary>Whether this list revokes anything at all.</summary>
    public bool StopsAny => StopsAll || StoppedTenants.Count > 0 || Devices.Count > 0;

    /// <summary>
    /// Going through Create re‑sorts and de‑duplicates, so adding an id already listed yields the
    /// same body bytes.
    /// </summary>
    public RevocationList WithDevice(Guid deviceId) =>
        Create(IssuedAtUtc, Sequence, StopsAll, StoppedTenants, Devices.Append(deviceId));

    /// <summary>
    /// Reinstate one device. Idempotent — lifting a device that is not
    /// listed is a no‑op.
    /// </summary>
    public RevocationList WithoutDevice(Guid deviceId) =>
        Create(IssuedAtUtc, Sequence, StopsAll, StoppedTenants, Devices.Where(id => id != deviceId));

    /// <summary>Stop the tenant: the user left the organization.</summary>
    public RevocationList WithTenantStop(Guid tenantId) =>
        Create(IssuedAtUtc, Sequence, StopsAll, StoppedTenants.Append(tenantId), Devices);

    /// <summary>
    /// Lift a tenant stop. Idempotent — lifting a tenant that is not
    /// listed is a no-op.
    /// </summary>
    public RevocationList WithoutTenantStop(Guid tenantId) =>
        Create(IssuedAtUtc, Sequence, StopsAll, StoppedTenants.Where(id => id != tenantId), Devices);

    /// <summary>
    /// Sequence and issue time are kept as they are; a list meant to supersede an earlier one needs
    /// WithIssue as well.
    /// </summary>
    public RevocationList WithStopAll(bool stopsAll) =>
        Create(IssuedAtUtc, Sequence, stopsAll, StoppedTenants, Devices);

    public RevocationList WithIssue(DateTime issuedAtUtc, long sequence) =>
        Create(issuedAtUtc, sequence, StopsAll, StoppedTenants, Devices);

    /// <summary>
    /// This list with <paramref name="other"/> folded in: the union of both
    /// lists' stops, keeping this list's issue time and sequence.
    /// </summary>
    public RevocationList Merge(RevocationList other)
    {
        ArgumentNullException.ThrowIfNull(other);
        // Create de‑duplicates the concatenation, so merging a list with itself gives the same
        // bytes.
        return Create(IssuedAtUtc, Sequence, StopsAll || other.StopsAll,
            StoppedTenants.Concat(other.StoppedTenants), Devices.Concat(other.Devices));
    }

    /// <summary>The canonical body text, exactly what the signature covers.</summary>
    public string BodyText()
    {
        var sb = new StringBuilder();
        // Every line, the last included, ends in a bare \n; the parser demands exactly this, so
        // any change here must be made there too.
        sb.Append(Header).Append('\n');
        sb.Append(IssuedPrefix).Append(
            IssuedAtUtc.ToString(TimeFormat, System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
        sb.Append(SequencePrefix).Append(
            Sequence.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
        if (StopsAll)
        {
            sb.Append(StopAllLine).Append('\n');
        }
        foreach (var tenant in StoppedTenants)
        {
            sb.Append(StopTenantPrefix).Append(Id(tenant)).Append('\n');
        }
        foreach (var device in Devices)
        {
            sb.Append(DevicePrefix).Append(Id(device)).Append('\n');
        }
        return sb.ToString();
    }

    public byte[] Body() => StrictUtf8.GetBytes(BodyText());

    /// <summary>
    /// Sign with a P‑256 private key, returning the file a client fetches:
    /// body, then a <c>signature </c> line whose base64 covers exactly those
    /// body bytes (SHA‑256, 64 raw bytes r‖s). The key stays the caller's
    /// to dispose.
    /// </summary>
    public byte[] Sign(ECDsa privateKey)
    {
        ArgumentNullException.ThrowIfNull(privateKey);
        if (!RevocationKeys.IsP256(privateKey))
        {
            throw new ArgumentException("The revocation list is signed with a P-256 key.", nameof(privateKey));
        }
        var body = Body();
        // IEEE P1363 gives the fixed 64‑byte r‖s form that TryReadSignature expects, not DER.
        var sig = privateKey.SignData(body, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        return Signed(body, sig);
    }

    /// <summary><paramref name="body"/> then its signature line.</summary>
    public static byte[] Signed(byte[] body, byte[] signature)
    {
        ArgumentNullException.ThrowIfNull(body);
        ArgumentNullException.ThrowIfNull(signature);
        // The signature line is appended after the body and never signed itself; the reader finds
        // it as the last line.
        var tail = StrictUtf8.GetBytes(SignaturePrefix + Convert.ToBase64String(signature) + "\n");
        var file = new byte[body.Length + tail.Length];
        body.CopyTo(file, 0);
        tail.CopyTo(file, body.Length);
        return file;
    }

    /// <summary>
    /// Parse and verify a signed list a client has fetched.
    /// <paramref name="publicKeySpki"/> is the pinned public key as base64
    /// SPKI, or null/empty when none is pinned, in which case the list is
    /// refused as having no key.
    /// </summary>
    public static RevocationRead ReadSigned(ReadOnlySpan<byte> file, string? publicKeySpki)
    {
        if (string.IsNullOrWhiteSpace(publicKeySpki))
        {
            return RevocationRead.Refused(RevocationReadOutcome.NoKey);
        }
        // Both limits are checked before any decoding, so an oversize file costs no parsing or
        // verification.
        if (file.Length == 0 || file.Length > MaxFileBytes)
        {
            return RevocationRead.Refused(RevocationReadOutcome.Malformed);
        }
        // A file not ending in \n has no complete signature line and cannot be split at a known
        // point.
        if (file[^1] != (byte)'\n')
        {
            return RevocationRead.Refused(RevocationReadOutcome.Malformed);
        }

        // the LAST LINE is the signature. There is no other way to separate
        // the two with certainty: the body is what the signature covers, and
        // cutting it off any other place is a guess about their bytes.
        var line = file[..^1];
        // Searching the file without its final \n finds the \n that ends the body; a file of one
        // line has none and is refused.
        var cut = line.LastIndexOf((byte)'\n');
        if (cut < 0)
        {
            return RevocationRead.Refused(RevocationReadOutcome.Malformed);
        }
        // The body keeps its own trailing \n, since the signed bytes include it.
        var body = file[..(cut + 1)];
        if (!TryReadSignature(line[(cut + 1)..], out var signature))
        {
            return RevocationRead.Refused(RevocationReadOutcome.Malformed);
        }

        // a malformed pin is a configuration mistake, not a reason to accept
        // or to crash.
        using var key = RevocationKeys.TryImportPublic(publicKeySpki);
        if (key is null)
        {
            return RevocationRead.Refused(RevocationReadOutcome.NoKey);
        }

        bool good;
        try
        {
            // The signature is checked before the body is parsed, so unsigned text never reaches
            // the parser.
            good = key.VerifyData(body, signature,
                HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        }
        catch (CryptographicException)
        {
            // A verifier that throws counts as a bad signature rather than escaping to the caller.
            good = false;
        }
        if (!good)
        {
            return RevocationRead.Refused(RevocationReadOutcome.BadSignature);
        }

        // A correctly signed but non‑canonical body still refuses as Malformed, never as Verified.
        var parsed = TryParseBody(body);
        return parsed is null
            ? RevocationRead.Refused(RevocationReadOutcome.Malformed)
            : new RevocationRead(RevocationReadOutcome.Verified, parsed);
    }

    /// <summary>Parse a body, without checking any signature over it.</summary>
    public static RevocationList? TryParseBody(ReadOnlySpan<byte> body)
    {
        if (body.Length == 0 || body.Length > MaxFileBytes)
        {
            return null;
        }
        string text;
        try
        {
            text = StrictUtf8.GetString(body);
        }
        catch (ArgumentException)
        {
            return null;
        }
        return TryParseBody(text);
    }

    /// <summary>Parse a body, without checking any signature over it.</summary>
    public static RevocationList? TryParseBody(string text)
    {
        // Carriage returns are refused outright, so a CRLF copy of a list cannot parse.
        if (string.IsNullOrEmpty(text) || !text.EndsWith('\n') || text.Contains('\r'))
        {
            return null;
        }
        var lines = text[..^1].Split('\n');
        if (lines.Length < 3 || lines[0] != Header)
        {
            return null;
        }
        if (!lines[1].StartsWith(IssuedPrefix, StringComparison.Ordinal)
            || !DateTime.TryParseExact(lines[1][IssuedPrefix.Length..], TimeFormat,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal,
                out var issued))
        {
            return null;
        }
        if (!lines[2].StartsWith(SequencePrefix, StringComparison.Ordinal))
        {
            return null;
        }
        var sequenceText = lines[2][SequencePrefix.Length..];
        if (sequenceText.Length == 0
            || sequenceText.Length > 19
            || !sequenceText.All(char.IsAsciiDigit)
            || (sequenceText.Length > 1 && sequenceText[0] == '0')
            || !long.TryParse(sequenceText,
                System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture,
                out var sequence))
        {
            return null;
        }
        var stopsAll = false;
        var tenants = new List<Guid>();
        var devices = new List<Guid>();
        foreach (var line in lines.Skip(3))
        {
            if (line == StopAllLine)
            {
                // A second "stop all" line would disappear on re‑serialising; refusing it here is
                // clearer than relying on the canonical check.
                if (stopsAll)
                {
                    return null;
                }
                stopsAll = true;
            }
            else if (line.StartsWith(StopTenantPrefix, StringComparison.Ordinal)
                     && TryId(line[StopTenantPrefix.Length..], out var tenant))
            {
                tenants.Add(tenant);
            }
            else if (line.StartsWith(DevicePrefix, StringComparison.Ordinal)
                     && TryId(line[DevicePrefix.Length..], out var device))
            {
                devices.Add(device);
            }
            else
            {
                return null;
            }
        }
        // In strict mode an empty id gives null rather than a throw, and the fallback to an empty
        // array lets the canonical comparison below refuse it.
        var list = new RevocationList(DateTime.SpecifyKind(issued, DateTimeKind.Utc), sequence, stopsAll,
            Canonical(tenants, "tenants", true) ?? Array.Empty<Guid>(),
            Canonical(devices, "devices", true) ?? Array.Empty<Guid>());
        // reject a body that is not the canonical form of what it parses to —
        // the signature covers bytes, and two encodings of one list are two
        // lists as far as the signature knows.
        if (!string.Equals(list.BodyText(), text, StringComparison.Ordinal))
        {
            return null;
        }
        return list;
    }

    private static string Id(Guid id) => id.ToString("D", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The round‑trip comparison rejects upper‑case or otherwise non‑canonical spellings that
    /// ParseExact still accepts.
    /// </summary>
    private static bool TryId(string text, out Guid id) =>
        Guid.TryParseExact(text, "D", out id) && id != Guid.Empty && string.Equals(Id(id), text, StringComparison.Ordinal);

    private static Guid[] Canonical(IEnumerable<Guid> ids, string name) => Canonical(ids, name, false) ?? [];

    private static Guid[]? Canonical(IEnumerable<Guid> ids, string name, bool strict)
    {
        var list = ids.ToList();
        if (list.Any(id => id == Guid.Empty))
        {
            if (strict)
            {
                return null;
            }
            throw new ArgumentOutOfRangeException(name, "An empty id stops nothing and is never listed.");
        }
        // distinct and sorted, so two constructions of the same set by two
        // different callers produce the same bytes and hence the same signature.
        return list.Distinct().OrderBy(Id, StringComparer.Ordinal).ToArray();
    }

    private static bool TryReadSignature(ReadOnlySpan<byte> line, out byte[] signature)
    {
        signature = [];
        var prefix = Encoding.ASCII.GetBytes(SignaturePrefix);
        if (!line.StartsWith(prefix))
        {
            return false;
        }
        var encoded = line[prefix.Length..];
        // Base64.DecodeFromUtf8 skips whitespace, so spaces and CRs are rejected first to keep one
        // encoding per signature.
        if (encoded.IndexOfAny((byte)'\r', (byte)' ') >= 0)
        {
            return false;
        }
        var decoded = new byte[SignatureBytes];
        if (System.Buffers.Text.Base64.DecodeFromUtf8(encoded, decoded, out var consumed, out var written, isFinalBlock: true)
            != System.Buffers.OperationStatus.Done
            || consumed != encoded.Length
            || written != SignatureBytes)
        {
            return false;
        }
        // Re‑encoding and comparing rejects base64 whose unused padding bits are set, which
        // decodes to the same bytes from different text.
        if (!encoded.SequenceEqual(Encoding.ASCII.GetBytes(Convert.ToBase64String(decoded))))
        {
            return false;
        }
        signature = decoded;
        return true;
    }
}

/// <summary>
/// What a client makes of a fetched list. Only a verified read carries a
/// <see cref="RevocationList"/>; a refused one carries none.
/// </summary>
public sealed record RevocationRead(RevocationReadOutcome Outcome, RevocationList? List)
{
    /// <summary>
    /// The List check also guards a record built directly with a Verified outcome but no list.
    /// </summary>
    public bool Verified => Outcome == RevocationReadOutcome.Verified && List is not null;

    public static RevocationRead Refused(RevocationReadOutcome outcome) => new(outcome, null);
}

/// <summary>
/// Creating, exporting and importing the ECDSA‑P256 keys revocation lists
/// are signed and verified with.
/// </summary>
public static class RevocationKeys
{
    /// <summary>A fresh P‑256 key for signing lists.</summary>
    public static ECDsa Create() => ECDsa.Create(ECCurve.NamedCurves.nistP256);

    public static string PublicSpki(ECDsa key)
    {
        ArgumentNullException.ThrowIfNull(key);
        return Convert.ToBase64String(key.ExportSubjectPublicKeyInfo());
    }

    /// <summary>
    /// Import a P‑256 public key, or null if the text is not base64, has
    /// bytes after the key, or is some other key or curve — never a
    /// half‑imported key left behind for the caller to dispose.
    /// </summary>
    public static ECDsa? TryImportPublic(string? spkiBase64)
    {
        if (string.IsNullOrWhiteSpace(spkiBase64))
        {
            return null;
        }
        ECDsa? key = null;
        try
        {
            var der = Convert.FromBase64String(spkiBase64.Trim());
            // Created before the import so the catch can dispose it if the import throws.
            key = ECDsa.Create();
            key.ImportSubjectPublicKeyInfo(der, out var read);
            // Trailing bytes or a non‑P‑256 curve both refuse, with the key disposed here rather
            // than returned.
            if (read != der.Length || !IsP256(key))
            {
                key.Dispose();
                return null;
            }
            return key;
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException or ArgumentException)
        {
            key?.Dispose();
            return null;
        }
    }

    /// <summary>
    /// Whether this key is on P‑256: a 256‑bit key on a named curve whose
    /// OID or friendly name is that of P‑256. A key whose parameters cannot
    /// be read counts as not P‑256.
    /// </summary>
    public static bool IsP256(ECDsa key)
    {
        ArgumentNullException.ThrowIfNull(key);
        try
        {
            var curve = key.ExportParameters(false).Curve;
            // Names are compared as well as the OID because the curve's OID can carry just a
            // friendly name, depending on the platform.
            return key.KeySize == 256
                && curve.IsNamed
                && (curve.Oid.Value == "1.2.840.10045.3.1.7"
                    || string.Equals(curve.Oid.FriendlyName, "nistP256", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(curve.Oid.FriendlyName, "ECDSA_P256", StringComparison.OrdinalIgnoreCase));
        }
        catch (CryptographicException)
        {
            return false;
        }
    }
}
