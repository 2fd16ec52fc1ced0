using System.Buffers.Binary;
using System.Security.Cryptography;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// The key ring file held on the device: the public key its ring key is wrapped to, the wrapped
/// keys still pending, and the ids of the keys already erased.
/// </summary>
public static class KeyRingFile
{
    /// <summary>The ring as read, or null when it could not be read.</summary>
    public static Layout? Read(ReadOnlySpan<byte> file)
    {
        // Any failure, newer format included, comes back as null; callers that need the reason use
        // StateOf.
        return TryRead(file, out var layout) is null ? layout : null;
    }

    public static KeyRingFileState StateOf(ReadOnlySpan<byte> file, PublicKeyId pinKey, out Layout? layout)
    {
        if (TryRead(file, out layout) is { } failure)
        {
            layout = null;
            // Only a newer format is told apart; every other failure counts as damage to the file.
            return failure == SealFailure.NewerFormat ? KeyRingFileState.NewerFormat : KeyRingFileState.Damaged;
        }
        // Read only compares the wrapped-to key; the caller decides what a ring wrapped to another
        // pin key means.
        return layout!.RingKeyWrappedTo == pinKey ? KeyRingFileState.ThisPinKey : KeyRingFileState.AnotherPinKey;
    }

    /// <summary>
    /// Null when the ring could be read; otherwise why it could not. The pending wrapped keys are
    /// kept whole and only parsed when they are asked for.
    /// </summary>
    private static SealFailure? TryRead(ReadOnlySpan<byte> file, out Layout? read)
    {
        read = null;
        // CountPending is checked first; the fixed reads below do no bounds checks of their own.
        var count = KeyRing.CountPending(file);
        if (!count.Succeeded)
            return count.Failure;
        // The ring's wrapped key length sits at offset six, so six bytes come before it.
        var at = 6;
        var wrapLength = BinaryPrimitives.ReadUInt16BigEndian(file[at..]);
        at += 2;
        var sorting = WrappedKey.FromBytes(file.Slice(at, wrapLength));
        if (!sorting.Succeeded)
            return sorting.Failure == SealFailure.NewerFormat ? SealFailure.NewerFormat : SealFailure.Malformed;
        at += wrapLength;
        var idLength = (int)BinaryPrimitives.ReadUInt32BigEndian(file[at..]);
        // The id block is skipped whole, four length bytes plus the id, and is not kept.
        at += 4 + idLength;
        var pendings = BinaryPrimitives.ReadUInt16BigEndian(file[at..]);
        at += 2;
        var pending = new List<byte[]>(pendings);
        for (var i = 0; i < pendings; i++)
        {
            var length = BinaryPrimitives.ReadUInt16BigEndian(file[at..]);
            at += 2;
            // Each pending wrap is copied out, since the layout outlives the span it was read
            // from.
            pending.Add(file.Slice(at, length).ToArray());
            at += length;
        }
        var erasedCount = BinaryPrimitives.ReadUInt16BigEndian(file[at..]);
        at += 2;
        var erased = new List<SealKeyId>(erasedCount);
        for (var i = 0; i < erasedCount; i++)
        {
            // Erased ids are fixed sixteen bytes each, with no length prefix.
            erased.Add(SealKeyId.FromBytes(file.Slice(at, 16)));
            at += 16;
        }
        read = new(sorting.Value.WrappedTo, pending, erased);
        return null;
    }

    /// <summary>The fingerprint reported to the operator, who matches it against the key's own.</summary>
    public static string Fingerprint(ReadOnlySpan<byte> wrap)
    {
        // Lowercase hex of SHA-256 over the whole wrap: always sixty-four characters.
        return Convert.ToHexStringLower(SHA256.HashData(wrap));
    }

    public sealed record Layout(
        PublicKeyId RingKeyWrappedTo,
        IReadOnlyList<byte[]> Pending,
        IReadOnlyList<SealKeyId> Erased)
    {
        /// <summary>The ids of the pending wrapped keys that can be parsed.</summary>
        public IReadOnlyList<SealKeyId> PendingKeyIds => Pending
            .Select(wrap => WrappedKey.FromBytes(wrap))
            .Where(wrap => wrap.Succeeded)
            .Select(wrap => wrap.Value.KeyId)
            .ToList();
    }
}

public enum KeyRingFileState
{
    ThisPinKey,
    AnotherPinKey,
    NewerFormat,
    Damaged,
}
