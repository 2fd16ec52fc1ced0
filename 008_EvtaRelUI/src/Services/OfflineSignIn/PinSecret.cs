using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace EvtaRel.UI.Services.OfflineSignIn;

public sealed class PinSecret : IDisposable
{
    /// <summary>
    /// This cap only bounds what can be held; the five-digit rule is applied separately by
    /// PinRules.
    /// </summary>
    public const int MaximumLength = 64;

    // pinned and freshly allocated so there is exactly one copy and it is wiped -
    // no implicit conversions and no string form, because anything that produced a
    // string would copy the digits somewhere that cannot be zeroed
    readonly char[] _digits;
    bool _disposed;

    PinSecret(char[] digits) => _digits = digits;

    public static bool TryCreate(ReadOnlySpan<char> typed, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out PinSecret? pin)
    {
        pin = null;
        // Empty or over-long input yields no secret, and out stays null.
        if (typed.IsEmpty || typed.Length > MaximumLength) return false;
        foreach (var c in typed) if (c is < '0' or > '9') return false;

        // A single pinned array, so the collector never moves it and leaves an unwiped copy
        // behind.
        var copy = GC.AllocateUninitializedArray<char>(typed.Length, pinned: true);
        typed.CopyTo(copy);
        pin = new PinSecret(copy); return true;
    }

    /// <summary>
    /// Goes through Digits, so reading Length after disposal throws too.
    /// </summary>
    public int Length => Digits.Length;

    // a view rather than a copy - callers that retype to check twice were each holding
    // an unzeroable duplicate
    public ReadOnlySpan<char> Digits
    {
        get { ObjectDisposedException.ThrowIf(_disposed, this); return _digits; }
    }

    // constant time, so having the PIN typed twice does not print how close the two
    // were - a shorter-circuiting comparison does
    public bool SameAs(PinSecret other)
        => CryptographicOperations.FixedTimeEquals(MemoryMarshal.AsBytes(Digits), MemoryMarshal.AsBytes(other.Digits));

    public void Dispose()
    {
        // Repeated disposal is harmless; the wipe runs once.
        if (_disposed) return;
        CryptographicOperations.ZeroMemory(MemoryMarshal.AsBytes(_digits.AsSpan()));
        _disposed = true;
    }

    /// <summary>
    /// Keeps logging and string interpolation from ever producing the digits.
    /// </summary>
    public override string ToString() => "(a PIN, withheld)";
}
