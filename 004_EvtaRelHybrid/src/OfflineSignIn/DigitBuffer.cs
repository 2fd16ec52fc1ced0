/*
 * Copies a SecureString's characters into a pinned managed array that Digits exposes as a span,
 * and wipes that array on Dispose. Read passes through an unmanaged copy, which is zeroed and
 * freed whether or not the copy succeeds.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>
/// A read-only view of the digits, copied out of a SecureString into a pinned buffer that is
/// zeroed on <see cref="Dispose"/>.
/// </summary>
internal sealed class DigitBuffer : IDisposable
{
    private readonly char[] _chars;
    private readonly int _length;
    private bool _disposed;

    private DigitBuffer(char[] chars, int length)
    {
        _chars = chars;
        _length = length;
    }

    public static DigitBuffer Empty() => new(GC.AllocateArray<char>(1, pinned: true), 0);

    public static DigitBuffer Read(System.Security.SecureString secure)
    {
        ArgumentNullException.ThrowIfNull(secure);
        int length = secure.Length;
        // The array has at least one element, so even an empty input gets a real pinned array,
        // while Length 0 keeps Digits empty. Pinning stops the GC from moving it and leaving stray
        // copies.
        char[] chars = GC.AllocateArray<char>(Math.Max(length, 1), pinned: true);
        if (length == 0)
            return new DigitBuffer(chars, 0);
        nint unmanaged = IntPtr.Zero;
        try
        {
            unmanaged = Marshal.SecureStringToGlobalAllocUnicode(secure);
            Marshal.Copy(unmanaged, chars, 0, length);
        }
        finally
        {
            if (unmanaged != IntPtr.Zero) Marshal.ZeroFreeGlobalAllocUnicode(unmanaged);
        }
        return new DigitBuffer(chars, length);
    }

    public int Length => _length;

    /// <summary>The digits, read in place; throws once disposed.</summary>
    public ReadOnlySpan<char> Digits
    {
        get
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            // The span reads the array in place, so a span held past Dispose sees zeros.
            return _chars.AsSpan(0, _length);
        }
    }

    public void Dispose()
    {
        if (_disposed) return;
        // The whole array is zeroed, not just the first _length chars. A second Dispose returns
        // early.
        CryptographicOperations.ZeroMemory(MemoryMarshal.AsBytes(_chars.AsSpan()));
        _disposed = true;
    }

    public override string? ToString() => "(digits, withheld)";
}
