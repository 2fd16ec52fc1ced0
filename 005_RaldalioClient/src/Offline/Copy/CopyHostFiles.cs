using System.Text.Json;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// Seals a record on the account's local key, scoped to this computer, and writes it at the
/// record's path.
/// </summary>
internal static class CopyHostFiles
{
    /// <summary>Seals the body as the given record file and writes it; returns how the write went.</summary>
    public static async Task<OfflineWrite> WriteAsync<T>(IOfflineFiles files, IOfflineLocalKeys keys, OfflineAccount account,
        OfflineHostRecordFile file, string writerVersion, T body, CancellationToken cancellationToken)
    {
        // An incomplete account has no path under this store, so nothing is written for it.
        if (!account.IsComplete)
        {
            return OfflineWrite.NotKept("The path is not one this store keeps.");
        }

        var machineId = await keys.MachineIdAsync(cancellationToken).ConfigureAwait(false);
        // An unread or empty machine id would leave the seal scoped to no computer, so the write
        // stops instead.
        if (machineId is not { } machine || machine == Guid.Empty)
        {
            return OfflineWrite.NotKept("This computer's offline id could not be read.");
        }

        // The key is disposed when the method ends, after sealing has used it.
        using var key = await keys.LocalKeyAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        if (key is null)
        {
            return OfflineWrite.NotKept("The account's local key could not be read.");
        }

        byte[] sealedBytes;
        try
        {
            // The scope binds tenant, account, computer and the record's path, so a sealed file
            // opens only as that record on this computer.
            var scope = OfflineScopes.Local(account.TenantId, account.AccountId, machine);
            sealedBytes = SealedEnvelope.Seal(
                SealedDocument.Create(file.Kind, file.Schema, writerVersion, body, default(JsonSerializerOptions)),
                key, scope.At(file.Path));
        }
        catch (Exception exception) when (exception is JsonException or ArgumentException)
        {
            // Only serialization and argument faults become a NotKept result; any other exception
            // still propagates to the caller.
            return OfflineWrite.NotKept("The record could not be sealed as it stands.");
        }

        // The files layer's own result is returned, so a failed write is reported the same way as
        // the refusals above.
        return await files.WriteAsync(account, file.Path, new ReadOnlyMemory<byte>(sealedBytes), cancellationToken)
            .ConfigureAwait(false);
    }
}
