
namespace Raldalio.Client.Offline.Items;

/// <summary>
/// Whether this computer holds any held item file, decided from what sits on its own drive.
/// </summary>
public sealed class HeldItemsOnDisk : IHeldItemsOnDisk
{
    private readonly IOfflineFiles _files;

    public HeldItemsOnDisk(IOfflineFiles files)
    {
        _files = files ?? throw new ArgumentNullException(nameof(files));
    }

    /// <summary>
    /// Whether this account's own drive area holds any held item file.
    /// </summary>
    public Task<bool> HoldsAnyAsync(OfflineAccount account,
        CancellationToken cancellationToken = default) => AnyAsync(_files, account, cancellationToken);

    /// <summary>The same question without an instance behind it. An incomplete account holds
    /// nothing; a folder that could not be listed is taken to hold something.</summary>
    public static async Task<bool> AnyAsync(IOfflineFiles files, OfflineAccount account,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(files);
        // An incomplete account is answered without touching the drive.
        if (!account.IsComplete)
        {
            return false;
        }
        // Only the items/ area is listed; an index file there does not match as an item path, so
        // it alone does not count.
        OfflineList listed = await files.ListAsync(account, "items/", cancellationToken)
            .ConfigureAwait(false);
        // A listing that failed is read as holding something, so a passing read error cannot make
        // held work look absent.
        return !listed.Listed || listed.Paths.Any(path => HeldItemStore.TryItemPath(path, out _, out _));
    }
}
