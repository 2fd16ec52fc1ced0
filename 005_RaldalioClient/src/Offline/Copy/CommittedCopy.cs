using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// One account's copy at the point it had been committed: its directory, and the manifest that
/// seals it. Failed, when the directory and its manifest could not be opened here; held when both
/// were opened and only the people inside them are left.
/// </summary>
public sealed record CommittedCopy(
    CopyMeta? Meta,
    CopyManifestRecord? Manifest,
    SealFailure? Failure,
    string? Why)
{
    /// <summary>
    /// Meta may be present without a manifest: the directory was found but nothing has been
    /// committed to it yet.
    /// </summary>
    public static CommittedCopy None(CopyMeta? meta) => new(meta, null, null, null);

    public static CommittedCopy Of(CopyMeta meta, CopyManifestRecord manifest) => new(meta, manifest, null, null);

    /// <summary>
    /// A failed read carries no meta, so Held is false and Generation is zero whatever the failure
    /// was.
    /// </summary>
    public static CommittedCopy Failed(SealFailure failure, string why) => new(null, null, failure, why);

    /// <summary>How often the copy's key has been rolled; zero when the manifest is not open here.</summary>
    public int Generation => Manifest?.Generation ?? 0;

    /// <summary>
    /// Both halves must be open; a directory alone or a manifest alone is not a copy to start from.
    /// </summary>
    public bool Held => Manifest is not null && Meta is not null;
}

public sealed class NoCommittedCopyReader : ICommittedCopyReader
{
    public Task<CommittedCopy> ReadCommittedAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(CommittedCopy.None(null));
    }
}
