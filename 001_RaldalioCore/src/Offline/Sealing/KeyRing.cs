using System.Buffers;
using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Raldalio.Core.Offline.Sealing;

// The key list holds the content keys a device carries. It also holds the wraps
// of keys the device cannot open right now. All of it is in one file.
//
// A keyring file is four blobs in a fixed layout. Every length is stored where
// the walk over them checks it.
//
// magic "INXR" | version u16 | ring-key wrap u16 + bytes | sealed list u32
// + envelope bytes | pending count u16 + (u16 + wrap bytes) each | erased
// count u16 + 16 bytes each
//
// The ring key is a fresh content key, wrapped to this device's own pin and
// bound as KeyBinding.RingKey(scope). The sealed list is a schema-1 document of
// kind key-ring, sealed under the ring key. Its body is
// {"keys":[{"id":"...","key":"<base64>"}, ...]} in ordinal order of id text.
// The pending wraps are keys bound to KeyBinding.RingEntry(scope), at most 256
// of them. The erased set is keys this device must not open any more, as
// 16-byte ids, at most 256.
//
// Every field above is mandatory.
//
// Adding a pending wrap or erasing a key copies the ring key and the sealed
// list as they stand. Neither one re-seals the list.

/// <summary>
/// A device's key list: the content keys it carries and the pending wraps of keys
/// it cannot open yet. It is written sealed, so a key is never on a device unwrapped.
/// A wrap that names a key the device holds stays beside it until that key is erased.
/// </summary>
public sealed class KeyRing : IContentKeySource, IDisposable
{
    /// <summary>The format version of a keyring file this build writes and reads.</summary>
    public const int FormatVersion = 1;

    /// <summary>The kind recorded in the sealed list.</summary>
    public const string ListKind = "key-ring";

    /// <summary>The schema version of the sealed list this build writes and reads.</summary>
    public const int ListSchema = 1;

    /// <summary>The most pending wraps one keyring file may hold.</summary>
    public const int MaxPending = 256;

    /// <summary>
    /// The most erased key ids one keyring file may hold. Once this is reached, an erase
    /// throws and the copy must be replaced.
    /// </summary>
    public const int MaxErased = 256;

    private static ReadOnlySpan<byte> Magic => "INXR"u8;

    private readonly Dictionary<SealKeyId, ContentKey> _keys = new();
    private readonly List<byte[]> _carried = new();
    private readonly object _gate = new();
    private bool _disposed;

    /// <summary>How many keys the ring holds.</summary>
    public int Count { get { lock (_gate) return _keys.Count; } }

    /// <summary>The ids of the keys the ring holds.</summary>
    public IReadOnlyList<SealKeyId> KeyIds { get { lock (_gate) return _keys.Keys.ToArray(); } }

    /// <summary>Take a key into the ring; the ring keeps what it does not have already.</summary>
    public void Add(ContentKey key)
    {
        ArgumentNullException.ThrowIfNull(key);
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            // The first copy of an id wins; a later Add with the same id is ignored.
            if (!_keys.ContainsKey(key.Id))
                _keys[key.Id] = key.Copy();
        }
    }

    /// <summary>Drop a key from the ring and wipe it.</summary>
    public bool Remove(SealKeyId id)
    {
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (!_keys.Remove(id, out var key))
                return false;
            // The removed key is wiped, not just dropped from the map.
            key.Dispose();
            return true;
        }
    }

    /// <summary>Find a key by id. A pending wrap does not count, because a wrap held opens nothing.</summary>
    public bool TryGetKey(SealKeyId id, [MaybeNullWhen(false)] out ContentKey key)
    {
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            return _keys.TryGetValue(id, out key);
        }
    }

    /// <summary>
    /// Carry a set-aside wrap forward, so the next keyring written from this ring still holds it.
    /// </summary>
    public void CarryForward(SetAsideKey setAside)
    {
        ArgumentNullException.ThrowIfNull(setAside);
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            Carry(setAside.Wrap.Span);
        }
    }

    /// <summary>
    /// The wrap a ring file stores for a key: the key, sealed to one pin under the scope's
    /// ring-entry binding.
    /// </summary>
    public static WrappedKey WrapEntry(ContentKey key, RsaPublicKey pinKey, SealScope scope) =>
        KeyWrap.Wrap(key, pinKey, KeyBinding.RingEntry(scope));

    /// <summary>The bytes of a new keyring file: a fresh ring key and the key list sealed under it.</summary>
    /// <param name="context">The scope and slot of this device's own store.</param>
    /// <param name="pinKey">This device's own pin, the key the ring key is wrapped to.</param>
    /// <param name="writerVersion">The package version this device is running.</param>
    public byte[] Seal(SealingContext context, RsaPublicKey pinKey, string writerVersion)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(pinKey);
        // A disposed ring fails here before a ring key is generated and wrapped. WriteKeyList
        // checks again under the lock.
        lock (_gate) { ObjectDisposedException.ThrowIf(_disposed, this); }

        using var ringKey = ContentKey.Generate();
        var wrappedRingKey = KeyWrap.Wrap(ringKey, pinKey, KeyBinding.RingKey(context.Scope)).ToBytes();

        (ArrayBufferWriter<byte> list, List<byte[]> carried) = WriteKeyList();
        SealedDocument? document = null;
        byte[] sealedList;
        try
        {
            document = SealedDocument.FromJson(ListKind, ListSchema, writerVersion, list.WrittenSpan);
            sealedList = SealedEnvelope.Seal(document, ringKey, context);
        }
        finally
        {
            // Clearing the buffer zeroes the plaintext JSON, whether sealing succeeded or threw.
            list.Clear();
            document?.Wipe();
        }

        // A freshly sealed file lists nothing as erased. The carried wraps become its pending
        // wraps.
        return Write(wrappedRingKey, sealedList, carried, Array.Empty<SealKeyId>());
    }

    /// <summary>Open a keyring file under this device's unwrapper.</summary>
    public static SealResult<KeyRingOpened> Open(ReadOnlySpan<byte> ringFile, SealingContext context,
        IKeyUnwrapper unwrapper)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(unwrapper);

        if (!TryReadLayout(ringFile, out var layout, out var failure, out var detail))
            return SealResult<KeyRingOpened>.Fail(failure, detail);

        SealResult<WrappedKey> ringWrap = WrappedKey.FromBytes(ringFile[layout.RingKey]);
        if (!ringWrap.Succeeded)
            return Inner(ringWrap.Failure!.Value, "the ring key's wrap is damaged");
        SealResult<ContentKey> ringKey = KeyWrap.Unwrap(ringWrap.Value, unwrapper,
            KeyBinding.RingKey(context.Scope));
        if (!ringKey.Succeeded)
            return ringKey.FailAs<KeyRingOpened>();

        var ring = new KeyRing();
        // Any early return or exception before the end leaves completed false, and the finally
        // block disposes the partly filled ring and wipes its keys.
        var completed = false;
        try
        {
            // The ring key is only needed to open the list. It is disposed before the pending
            // wraps are walked.
            using (ringKey.Value)
            {
                SealResult<SealedDocument> list = SealedEnvelope.Open(ringFile[layout.List],
                    ringKey.Value, context);
                if (!list.Succeeded)
                    return list.FailAs<KeyRingOpened>();
                try
                {
                    if (list.Value.Kind != ListKind)
                        return SealResult<KeyRingOpened>.Fail(SealFailure.Malformed,
                            $"the key list is of kind {list.Value.Kind}");
                    if (list.Value.SchemaVersion != ListSchema)
                        return SealResult<KeyRingOpened>.Fail(SealFailure.UnknownVersion,
                            $"the key list is in schema {list.Value.SchemaVersion}, which this build does not read");
                    if (!TryReadKeys(list.Value.Body.Span, ring))
                        return SealResult<KeyRingOpened>.Fail(SealFailure.Malformed,
                            "the key list is not in the form schema 1 writes");
                }
                finally
                {
                    // The decrypted body holds every key in plain form, so it is wiped on every
                    // path out.
                    list.Value.Wipe();
                }
            }

            // The erased set holds every key this device must not hold any more. A held key
            // the set names is wiped -- the whole point of erasure is that the bytes go.
            var erased = layout.Erased.ToHashSet();
            // Erasure runs before the pending wraps, so a wrap of an erased key is skipped below
            // and never imported.
            foreach (SealKeyId id in erased)
                ring.Remove(id);

            var imported = 0;
            var setAside = new List<SetAsideKey>();
            foreach (Range range in layout.Pending)
            {
                ReadOnlySpan<byte> wrapBytes = ringFile[range];
                SealResult<WrappedKey> wrap = WrappedKey.FromBytes(wrapBytes);
                if (!wrap.Succeeded)
                {
                    // The wrap could not be parsed, so there is no key id to report. An unknown
                    // version stays distinct so that SetAside carries it forward; every other
                    // parse failure becomes malformed.
                    setAside.Add(ring.SetAside(default,
                        wrap.Failure == SealFailure.UnknownVersion
                            ? SealFailure.UnknownVersion : SealFailure.Malformed,
                        wrapBytes));
                    continue;
                }
                // A key already held, or already erased, leaves the wrap behind: the wrap
                // no longer buys anything and an erased key never comes back.
                if (erased.Contains(wrap.Value.KeyId) || ring.TryGetKey(wrap.Value.KeyId, out _))
                    continue;

                SealResult<ContentKey> unwrapped = KeyWrap.Unwrap(wrap.Value, unwrapper,
                    KeyBinding.RingEntry(context.Scope));
                if (!unwrapped.Succeeded)
                {
                    SealFailure? failureKind = unwrapped.Failure;
                    // These failures abort the whole open, and the ring built so far is disposed.
                    // Any other unwrap failure only sets that one wrap aside and the walk goes on.
                    if (failureKind is SealFailure.AuthorisationRefused or SealFailure.LockedOut
                        or SealFailure.Tampered or SealFailure.Unavailable)
                        return unwrapped.FailAs<KeyRingOpened>();
                    setAside.Add(ring.SetAside(wrap.Value.KeyId, unwrapped.Failure!.Value, wrapBytes));
                    continue;
                }
                // Add stores its own copy, so the unwrapped key can be disposed straight away.
                using (unwrapped.Value)
                    ring.Add(unwrapped.Value);
                imported++;
            }

            completed = true;
            // imported counts only the keys newly opened. The pending total includes wraps skipped
            // or set aside.
            return SealResult<KeyRingOpened>.Ok(new KeyRingOpened(ring, imported, layout.Pending.Count,
                setAside, erased.Count));
        }
        finally
        {
            if (!completed)
                ring.Dispose();
        }
    }

    /// <summary>The keyring bytes with one more pending wrap, and that key no longer listed as erased.</summary>
    /// <exception cref="InvalidOperationException">The keyring already holds <see cref="MaxPending"/> pending wraps.</exception>
    public static SealResult<byte[]> AddPending(ReadOnlySpan<byte> ringFile, WrappedKey wrapped)
    {
        ArgumentNullException.ThrowIfNull(wrapped);

        if (!TryReadLayout(ringFile, out var layout, out var failure, out var detail))
            return SealResult<byte[]>.Fail(failure, detail);
        // A wrap already held comes back unchanged, so handing the same package again writes nothing.
        foreach (Range range in layout.Pending)
        {
            SealResult<WrappedKey> held = WrappedKey.FromBytes(ringFile[range]);
            // A wrap matches only on both key id and recipient. The same key wrapped to a
            // different pin is added as a second wrap.
            if (held.Succeeded && held.Value.KeyId == wrapped.KeyId
                && held.Value.WrappedTo == wrapped.WrappedTo)
            {
                // The file comes back byte for byte. On this path the erased list is left as it
                // is, even if it names this key.
                return SealResult<byte[]>.Ok(ringFile.ToArray());
            }
        }
        // The cap is checked after the duplicate search, so handing back a wrap already held still
        // succeeds at 256.
        if (layout.Pending.Count >= MaxPending)
            throw new InvalidOperationException(
                $"The ring already holds {MaxPending} pending keys; replace the copy instead of adding to it.");

        var pending = new List<byte[]>(layout.Pending.Count + 1);
        foreach (Range range in layout.Pending)
            pending.Add(ringFile[range].ToArray());
        pending.Add(wrapped.ToBytes());

        return SealResult<byte[]>.Ok(Write(ringFile[layout.RingKey], ringFile[layout.List], pending,
            layout.Erased.Where(id => id != wrapped.KeyId).ToList()));
    }

    /// <summary>The keyring bytes without any pending wrap of one key, and with the key listed as erased.</summary>
    /// <exception cref="InvalidOperationException">
    /// The keyring already lists <see cref="MaxErased"/> erased keys and not this one; a
    /// caller at the cap replaces the copy rather than erasing in it.
    /// </exception>
    public static SealResult<byte[]> Erase(ReadOnlySpan<byte> ringFile, SealKeyId keyId)
    {
        if (keyId.IsEmpty)
            throw new ArgumentException("An empty key id names no key.", nameof(keyId));

        if (!TryReadLayout(ringFile, out var layout, out var failure, out var detail))
            return SealResult<byte[]>.Fail(failure, detail);

        // An erase also drops any wrap of the key.
        var pending = new List<byte[]>(layout.Pending.Count);
        foreach (Range range in layout.Pending)
        {
            SealResult<WrappedKey> held = WrappedKey.FromBytes(ringFile[range]);
            // A wrap that cannot be parsed has no id to compare, so it is kept as it is.
            if (!held.Succeeded || held.Value.KeyId != keyId)
                pending.Add(ringFile[range].ToArray());
        }
        var erased = layout.Erased.ToList();
        // A key already listed does not count against the cap, so erasing it again at 256 still
        // succeeds.
        if (!erased.Contains(keyId))
        {
            if (erased.Count >= MaxErased)
                throw new InvalidOperationException(
                    $"The ring already lists {MaxErased} erased keys; replace the copy instead of erasing from it.");
            erased.Add(keyId);
        }

        return SealResult<byte[]>.Ok(Write(ringFile[layout.RingKey], ringFile[layout.List], pending, erased));
    }

    /// <summary>How many pending wraps the ring file holds, without opening any of them.</summary>
    public static SealResult<int> CountPending(ReadOnlySpan<byte> ringFile)
    {
        if (!TryReadLayout(ringFile, out var layout, out var failure, out var detail))
            return SealResult<int>.Fail(failure, detail);
        return SealResult<int>.Ok(layout.Pending.Count);
    }

    /// <summary>Wipe every key and forget every wrap carried.</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed)
                return;
            // The flag is set first, so a second Dispose returns without touching the keys again.
            _disposed = true;
            foreach (ContentKey key in _keys.Values)
                key.Dispose();
            _keys.Clear();
            _carried.Clear();
        }
    }

    // A damaged ring-key wrap: an unknown version stays one, everything else is malformed.
    private static SealResult<KeyRingOpened> Inner(SealFailure failure, string detail) =>
        SealResult<KeyRingOpened>.Fail(
            failure == SealFailure.UnknownVersion ? SealFailure.UnknownVersion : SealFailure.Malformed,
            detail);

    private SetAsideKey SetAside(SealKeyId keyId, SealFailure failure, ReadOnlySpan<byte> wrap)
    {
        // Only wraps of an unknown version are carried into the next Seal. Other set-aside wraps
        // are reported to the caller but are not written again.
        var forwarded = failure == SealFailure.UnknownVersion;
        if (forwarded)
        {
            lock (_gate)
                Carry(wrap);
        }
        return new SetAsideKey(keyId, failure, wrap.ToArray(), forwarded);
    }

    private void Carry(ReadOnlySpan<byte> wrap)
    {
        // Carrying the same wrap bytes twice keeps a single copy.
        foreach (byte[] held in _carried)
        {
            if (held.AsSpan().SequenceEqual(wrap))
                return;
        }
        // Each pending wrap is written behind a u16 length, so anything longer could not be
        // stored.
        if (wrap.Length > ushort.MaxValue)
            throw new ArgumentException("A pending wrap is at most 65,535 bytes.", nameof(wrap));
        // This keeps the carried set within what Write accepts as pending.
        if (_carried.Count >= MaxPending)
            throw new InvalidOperationException($"The ring already carries {MaxPending} pending keys.");
        _carried.Add(wrap.ToArray());
    }

    private (ArrayBufferWriter<byte> Json, List<byte[]> Carried) WriteKeyList()
    {
        // The 32 key bytes live on the stack and are zeroed in the finally block, whatever
        // happens.
        Span<byte> secret = stackalloc byte[32];
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            // This is an initial capacity of 8 KiB plus 128 bytes per key, e.g. 8,832 bytes for 5
            // keys. The writer grows if it needs more.
            var writer = new ArrayBufferWriter<byte>(8192 + 128 * _keys.Count);
            try
            {
                using (var json = new Utf8JsonWriter(writer))
                {
                    json.WriteStartObject();
                    json.WriteStartArray("keys"u8);
                    // Keys are written in ordinal order of their id text, as the format requires,
                    // so the same keys always give the same JSON.
                    foreach ((SealKeyId id, ContentKey key) in _keys.OrderBy(k => k.Key.ToString(), StringComparer.Ordinal))
                    {
                        key.CopyTo(secret);
                        json.WriteStartObject();
                        json.WriteString("id"u8, id.ToString());
                        json.WriteBase64String("key"u8, secret);
                        json.WriteEndObject();
                    }
                    json.WriteEndArray();
                    json.WriteEndObject();
                }
                // The caller gets copies of the carried wraps, so the ring's own list can change
                // afterwards without affecting it.
                return (writer, _carried.Select(wrap => wrap.ToArray()).ToList());
            }
            catch
            {
                // If writing fails, the partial JSON may already hold key bytes, so it is zeroed
                // before rethrowing.
                writer.Clear();
                throw;
            }
            finally
            {
                CryptographicOperations.ZeroMemory(secret);
            }
        }
    }

    private static byte[] Write(ReadOnlySpan<byte> wrappedRingKey, ReadOnlySpan<byte> sealedList,
        IReadOnlyList<byte[]> pending, IReadOnlyList<SealKeyId> erased)
    {
        if (pending.Count > MaxPending)
            throw new InvalidOperationException($"A ring file holds at most {MaxPending} pending keys.");
        if (erased.Count > MaxErased)
            throw new InvalidOperationException($"A ring file lists at most {MaxErased} erased keys.");

        var total = 6                                                   // magic + version
            + 2 + wrappedRingKey.Length                                  // ring key
            + 4 + sealedList.Length                                      // list
            + 2 + pending.Sum(wrap => 2 + wrap.Length)                   // pending
            + 2 + 16 * erased.Count;                                     // erased
        // One up-front size covers every byte written, so nothing grows the array as
        // it fills.
        var value = new byte[total];
        Span<byte> span = value.AsSpan();

        Magic.CopyTo(span);
        // The version is always written as FormatVersion, which is the only version TryReadLayout
        // accepts.
        BinaryPrimitives.WriteUInt16BigEndian(span[4..], FormatVersion);
        BinaryPrimitives.WriteUInt16BigEndian(span[6..], (ushort)wrappedRingKey.Length);
        wrappedRingKey.CopyTo(span[8..]);
        var at = 8 + wrappedRingKey.Length;
        BinaryPrimitives.WriteUInt32BigEndian(span[at..], (uint)sealedList.Length);
        sealedList.CopyTo(span[(at + 4)..]);
        at += 4 + sealedList.Length;
        BinaryPrimitives.WriteUInt16BigEndian(span[at..], (ushort)pending.Count);
        at += 2;
        foreach (byte[] wrap in pending)
        {
            BinaryPrimitives.WriteUInt16BigEndian(span[at..], (ushort)wrap.Length);
            wrap.CopyTo(span[(at + 2)..]);
            at += 2 + wrap.Length;
        }
        BinaryPrimitives.WriteUInt16BigEndian(span[at..], (ushort)erased.Count);
        at += 2;
        foreach (SealKeyId id in erased)
        {
            id.WriteTo(span[at..]);
            at += 16;
        }
        return value;
    }

    private static bool TryReadKeys(ReadOnlySpan<byte> json, KeyRing ring)
    {
        try
        {
            var reader = new Utf8JsonReader(json);
            if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
                return false;
            if (!reader.Read() || reader.TokenType != JsonTokenType.PropertyName || !reader.ValueTextEquals("keys"u8))
                return false;
            if (!reader.Read() || reader.TokenType != JsonTokenType.StartArray)
                return false;
            // The loop ends on the first token that is not an object start. That token must be the
            // end of the array.
            while (reader.Read() && reader.TokenType == JsonTokenType.StartObject)
            {
                if (!reader.Read() || reader.TokenType != JsonTokenType.PropertyName || !reader.ValueTextEquals("id"u8))
                    return false;
                if (!reader.Read() || reader.TokenType != JsonTokenType.String
                    || !SealKeyId.TryParse(reader.GetString(), out SealKeyId id))
                    return false;
                if (!reader.Read() || reader.TokenType != JsonTokenType.PropertyName || !reader.ValueTextEquals("key"u8))
                    return false;
                if (!reader.Read() || reader.TokenType != JsonTokenType.String || !reader.TryGetBytesFromBase64(out byte[]? key))
                    return false;
                try
                {
                    // Content keys are 32 bytes; any other length rejects the whole list.
                    if (key.Length != 32)
                        return false;
                    using ContentKey content = ContentKey.FromBytes(key);
                    // The stored id must equal the id the key bytes produce. A repeated id also
                    // rejects the list rather than keeping one copy.
                    if (content.Id != id || ring.TryGetKey(id, out _))
                        return false;
                    ring.Add(content);
                }
                finally
                {
                    // The decoded key bytes are zeroed whether the entry was accepted or not.
                    CryptographicOperations.ZeroMemory(key);
                }
                if (!reader.Read() || reader.TokenType != JsonTokenType.EndObject)
                    return false;
            }
            if (reader.TokenType != JsonTokenType.EndArray)
                return false;
            // The closing brace must be the last token; anything after it makes the list
            // malformed.
            return reader.Read() && reader.TokenType == JsonTokenType.EndObject && !reader.Read();
        }
        catch (JsonException)
        {
            return false;
        }
    }

    private static bool TryReadLayout(ReadOnlySpan<byte> file, out Layout layout, out SealFailure failure,
        out string detail)
    {
        layout = default;
        failure = SealFailure.Truncated;
        detail = "the ring file is cut short";

        if (file.Length < Magic.Length)
        {
            // A file shorter than the magic counts as cut short while it is still a prefix of
            // "INXR", and as foreign otherwise. An empty file is such a prefix, so it reads as cut
            // short; "IN" is cut short and "XY" is not a key ring file.
            if (!Magic.StartsWith(file))
            {
                failure = SealFailure.NotSealed;
                detail = "not a key ring file";
            }
            return false;
        }
        if (!file.StartsWith(Magic))
        {
            failure = SealFailure.NotSealed;
            detail = "not a key ring file";
            return false;
        }
        if (file.Length < Magic.Length + 2)
            return false;
        ushort format = BinaryPrimitives.ReadUInt16BigEndian(file[Magic.Length..]);
        if (format != FormatVersion)
        {
            detail = $"the ring file is in format {format}, which this build does not read";
            failure = SealFailure.UnknownVersion;
            return false;
        }

        var at = Magic.Length + 2;
        if (file.Length < at + 2)
            return false;
        var ringKeyLength = BinaryPrimitives.ReadUInt16BigEndian(file[at..]);
        at += 2;
        if (file.Length < at + ringKeyLength)
            return false;
        var ringKey = new Range(at, at + ringKeyLength);
        at += ringKeyLength;

        if (file.Length < at + 4)
            return false;
        var listLength = BinaryPrimitives.ReadUInt32BigEndian(file[at..]);
        at += 4;
        // The list length is a u32 and can exceed int.MaxValue, so the room left is compared as a
        // long. The cast to int on the next line is only reached once the length is known to fit
        // inside the file.
        if ((long)file.Length - at < listLength)
            return false;
        var list = new Range(at, at + (int)listLength);
        at += (int)listLength;

        if (file.Length < at + 2)
            return false;
        var pendingCount = BinaryPrimitives.ReadUInt16BigEndian(file[at..]);
        at += 2;
        // A count above the cap is rejected before any list is sized from it. No build writes such
        // a file, so it is reported as tampered rather than as cut short.
        if (pendingCount > MaxPending)
        {
            detail = $"the ring file lists {pendingCount} pending keys, more than the {MaxPending} any build writes";
            failure = SealFailure.Tampered;
            return false;
        }
        var pending = new List<Range>(pendingCount);
        for (var i = 0; i < pendingCount; i++)
        {
            if (file.Length < at + 2)
                return false;
            var wrapLength = BinaryPrimitives.ReadUInt16BigEndian(file[at..]);
            at += 2;
            if (file.Length < at + wrapLength)
                return false;
            pending.Add(new Range(at, at + wrapLength));
            at += wrapLength;
        }

        if (file.Length < at + 2)
            return false;
        var erasedCount = BinaryPrimitives.ReadUInt16BigEndian(file[at..]);
        at += 2;
        if (erasedCount > MaxErased)
        {
            detail = $"the ring file lists {erasedCount} erased keys, more than the {MaxErased} any build writes";
            failure = SealFailure.Tampered;
            return false;
        }
        var erased = new List<SealKeyId>(erasedCount);
        for (var i = 0; i < erasedCount; i++)
        {
            if (file.Length < at + 16)
                return false;
            erased.Add(SealKeyId.FromBytes(file.Slice(at, 16)));
            at += 16;
        }

        // Every length has now been walked. Any byte left over is reported as tampered, not
        // ignored.
        if (at != file.Length)
        {
            failure = SealFailure.Tampered;
            detail = "the ring file is longer than its own lengths say";
            return false;
        }

        layout = new Layout(ringKey, list, pending, erased);
        return true;
    }

    private readonly record struct Layout(Range RingKey, Range List, List<Range> Pending, List<SealKeyId> Erased);
}
