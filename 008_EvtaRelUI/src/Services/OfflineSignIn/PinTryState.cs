using System;
using System.Buffers.Binary;

namespace EvtaRel.UI.Services.OfflineSignIn;

public readonly record struct PinTryState(int ConsecutiveWrong, DateTimeOffset? PausedUntil)
{
    /// <summary>
    /// Zero wrong answers and no pause.
    /// </summary>
    public static PinTryState Fresh => default;
    public bool IsFresh => ConsecutiveWrong == 0 && PausedUntil is null;
}

// the bytes an implementor gets back, and the ordering the caller holds with them
public readonly record struct PinTryRecord(PinTryState State, long Sequence)
{
    // the first byte is how a shape the store does not know reads as already erased rather
    // than being read as whatever it later turned out to mean
    const byte  Version = 1;
    /// <summary>
    /// One version byte, a four-byte count, an eight-byte tick value and an eight-byte sequence: 21
    /// bytes.
    /// </summary>
    static int Size => 1 + sizeof(int) + sizeof(long) + sizeof(long);

    // what an account with no record yet has been through: nothing
    public static PinTryRecord None => default;

    // the succeeding record, stamped past this one *here* - if that is done where the write
    // lands, two calls that landed together both post the same number, and "the last write
    // wins" has no answer
    public PinTryRecord Next(PinTryState state)
        => new(state, Sequence == long.MaxValue ? Sequence : Sequence + 1);

    public byte[] ToBytes()
    {
        var bytes = new byte[Size];
        // Version at byte 0, count at 1, ticks at 5, sequence at 13, all little-endian.
        bytes[0] = Version;
        BinaryPrimitives.WriteInt32LittleEndian(bytes.AsSpan(1, sizeof(int)), State.ConsecutiveWrong);
        BinaryPrimitives.WriteInt64LittleEndian(bytes.AsSpan(5, sizeof(long)),
            State.PausedUntil?.UtcTicks ?? 0);
        BinaryPrimitives.WriteInt64LittleEndian(bytes.AsSpan(13, sizeof(long)), Sequence);
        return bytes;
    }

    // false for anything of the wrong shape, and an empty record reads as the starting point
    // of the order
    public static bool TryRead(ReadOnlySpan<byte> bytes, out PinTryRecord record)
    {
        // Left as None whenever the read fails.
        record = None;
        if (bytes.Length != Size || bytes[0] != Version) return false;

        var count = BinaryPrimitives.ReadInt32LittleEndian(bytes.Slice(1, sizeof(int)));
        var ticks = BinaryPrimitives.ReadInt64LittleEndian(bytes.Slice(5, sizeof(long)));
        var sequence = BinaryPrimitives.ReadInt64LittleEndian(bytes.Slice(13, sizeof(long)));
        // Negative counts or sequences and ticks past the largest DateTimeOffset are refused as
        // out of shape.
        if (count < 0 || ticks < 0 || ticks > DateTimeOffset.MaxValue.UtcTicks || sequence < 0) return false;

        record = new PinTryRecord(
            new PinTryState(count, ticks == 0 ? null : new DateTimeOffset(ticks, TimeSpan.Zero)), sequence);
        return true;
    }
}
