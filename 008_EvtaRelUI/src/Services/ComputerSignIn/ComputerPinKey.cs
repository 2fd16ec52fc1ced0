namespace EvtaRel.UI.Services.ComputerSignIn;

/// <summary>
/// The PIN key side of nothing: somewhere with no browser. Never available, and
/// every ask answers null.
/// </summary>
public sealed class NoComputerPinKey : IComputerPinKey
{
    /// <summary>
    /// Never available, so the PIN choice should not be offered where this is in use.
    /// </summary>
    public bool IsAvailable => false;
    /// <summary>
    /// Null stands for no key, the same as a failed key ask, so callers cannot tell the two apart
    /// here.
    /// </summary>
    public Task<byte[]?> EnsurePublicKeyAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<byte[]?>(null);
    public Task<byte[]?> SignDigestAsync(byte[] sha256Digest, CancellationToken cancellationToken = default)
        => Task.FromResult<byte[]?>(null);
}

/// <summary>
/// The passkey's answer from the browser: how the ceremony ended, and the answer's
/// JSON where there is one.
/// </summary>
public sealed record PasskeyBrowserAnswer(PasskeyBrowserEnding Ending, string? Json = null)
{
    /// <summary>An answer that ended in failure and carries nothing.</summary>
    public static PasskeyBrowserAnswer Failed { get; } = new(PasskeyBrowserEnding.Failed);
}
