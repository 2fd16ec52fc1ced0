using Raldalio.Core.Offline.Copy;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// Reads and writes copy-meta at a user's host, sealed on the account's local key.
/// </summary>
public sealed class CopyMetaStore : ICopyMetaStore
{
    private readonly IOfflineFiles _files;
    private readonly IOfflineLocalKeys _keys;
    private readonly CopyStoreOptions _options;

    /// <summary>Binds the store to the host's files, its local keys, and the copy's store options.</summary>
    public CopyMetaStore(IOfflineFiles files, IOfflineLocalKeys keys, CopyStoreOptions options)
    {
        // All three collaborators are required up front so no read or update fails later on a
        // null.
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _keys = keys ?? throw new ArgumentNullException(nameof(keys));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>Reads copy-meta as it was kept.</summary>
    public Task<OfflineRecordRead<CopyMeta>> ReadAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
        OfflineHostRecords.ReadAsync<CopyMeta>(_files, _keys, account, OfflineHostRecordFile.Meta, cancellationToken);

    /// <summary>Applies a change to the kept meta, starting from an empty meta when none is kept; returns the meta kept.</summary>
    public Task<CopyMeta> UpdateAsync(OfflineAccount account, Func<CopyMeta, CopyMeta> change,
        CancellationToken cancellationToken = default)
    {
        // Checked here so a null change throws before any file or key is touched.
        ArgumentNullException.ThrowIfNull(change);
        // When nothing is kept yet, the change is applied to a fresh CopyMeta, so the first update
        // creates the record rather than failing.
        return OfflineHostRecords.UpdateAsync<CopyMeta>(_files, _keys, account, OfflineHostRecordFile.Meta,
            _options.WriterVersion,
            current => CopyMetaRules.Update(current ?? new CopyMeta(), change), cancellationToken);
    }
}
