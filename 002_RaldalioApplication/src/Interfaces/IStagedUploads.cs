namespace Raldalio.Application.Interfaces;

/// <summary>
/// Idempotent staging of a claim attachment's bytes, keyed by the
/// device-generated client guid, so a resent upload finds the staged row
/// rather than writing a second one.
/// </summary>
public interface IStagedUploads
{
    /// <returns>What the bytes were staged as, and whether this call wrote
    /// them or found them already there.</returns>
    /// <exception cref="StagedUploadConflictException">
    /// The guid is already staged with different bytes.
    /// </exception>
    Task<StageResult> StageAsync(
        Guid clientGuid,
        string sha256,
        ReadOnlyMemory<byte> bytes,
        CancellationToken cancellationToken = default);

    /// <summary>Claims a staged upload under <paramref name="requestKey"/>.</summary>
    Task<ClaimResult> ClaimAsync(
        Guid clientGuid,
        string requestKey,
        CancellationToken cancellationToken = default);

    /// <summary>Renews staged uploads so they are not pruned. Returns how many
    /// were renewed.</summary>
    Task<int> RenewAsync(
        IReadOnlyCollection<Guid>? clientGuids = null,
        CancellationToken cancellationToken = default);
}

/// <summary>What staging a file's bytes produced (<see cref="IStagedUploads.StageAsync"/>).</summary>
public sealed record StageResult(int Id, Guid ClientGuid, string Sha256, bool Created);

/// <summary>What claiming staged bytes found (<see cref="IStagedUploads.ClaimAsync"/>).</summary>
public sealed record ClaimResult(int Id, Guid ClientGuid, string Sha256, bool Claimed);

/// <summary>The same client guid staged with different bytes.</summary>
public sealed class StagedUploadConflictException : InvalidOperationException
{
    /// <summary>
    /// The message carries only the guid; the bytes themselves are never put into it. Thrown when a
    /// resend reuses a guid for other content, so a device cannot overwrite what it staged earlier
    /// under that guid.
    /// </summary>
    public StagedUploadConflictException(Guid clientGuid)
        : base($"Upload {clientGuid} is already staged under a different identity.") { }
}
