using System;
using System.Security.Cryptography;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// Whose behalf a sealed file is being written or read on, since the same body sealed under a
/// different account, device or place must not open.
/// </summary>
public readonly record struct SealScope(Guid TenantId, Guid AccountId, Guid DeviceId)
{
    /// <summary>
    /// The place within this scope, which is the other half of what a sealed file is bound to.
    /// </summary>
    /// <exception cref="ArgumentException"><paramref name="relativePath"/> is not one file the lock file and the repository agree on.</exception>
    public SealingContext At(string relativePath) => new(this, relativePath);
}

/// <summary>
/// The scope and place a sealed file is bound to, so that a file that has been moved does not
/// open at the place it is being read from.
/// </summary>
public sealed class SealingContext
{
    /// <param name="relativePath">
    /// Which file of the sealing it was written as, and which no other file shares, held to the
    /// one form the lock file and the repository agree on.
    /// </param>
    /// <exception cref="ArgumentException"><paramref name="relativePath"/> is not one file the lock file and the repository agree on.</exception>
    public SealingContext(SealScope scope, string relativePath)
    {
        Scope = scope;
        // Held to the one form every other holder uses, so writing and reading cannot settle
        // on place names differently.
        RelativePath = SealedPath.Canonical(relativePath);
    }

    public SealScope Scope { get; }

    /// <summary>The file's place within the sealing, held as <see cref="SealedPath.Canonical"/> made it.</summary>
    public string RelativePath { get; }

    public Guid TenantId => Scope.TenantId;
    public Guid AccountId => Scope.AccountId;
    public Guid DeviceId => Scope.DeviceId;

    /// <summary>This place within another file's scope, for one sealed file holding others.</summary>
    public SealingContext At(string relativePath) => new(Scope, relativePath);

    /// <summary>
    /// Only the identifiers and the path, never the key or body, so this can be logged.
    /// </summary>
    public override string ToString() => $"{RelativePath} ({TenantId:D}, {AccountId:D}, {DeviceId:D})";
}
