/*
 * Keeps the revocation list file in a property: a read returns whatever was last stored or
 * assigned, and null before anything is.
 */
namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Keeps the revocation list in memory; writes can be refused.</summary>
public sealed class MemoryRevocationListStore : IRevocationListStore
{
    public byte[]? File { get; set; }

    public bool RefuseWrites { get; set; }

    public Task<byte[]?> ReadAsync(CancellationToken cancellationToken = default) => Task.FromResult(File);

    public Task<bool> WriteAsync(byte[] file, CancellationToken cancellationToken = default)
    {
        // A refused write reports false and leaves the earlier file in place.
        if (RefuseWrites) return Task.FromResult(false);
        File = file;
        return Task.FromResult(true);
    }
}
