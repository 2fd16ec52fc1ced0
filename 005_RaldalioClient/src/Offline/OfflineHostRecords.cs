using Raldalio.Application.DTOs.Offline;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;

using System.Text.Json;

namespace Raldalio.Client.Offline;

/// <summary>
/// The one place the offline port reads a host-local record: one
/// keyed by its signed identity fields, under the account's own scope.
/// </summary>
public static class OfflineHostRecords
{
    /// <summary>
    /// These two messages are returned as the failure text when the scope or the local key is
    /// missing, so callers see which prerequisite was absent.
    /// </summary>
    private const string NoMachineId = "This computer's offline id could not be read.";
    private const string NoLocalKey = "The account's local key could not be read.";

    // The failures a later read will not cure: the file is there, but it is
    // not one this account on this computer opens.
    private static readonly HashSet<SealFailure> NeverOpens =
    [
        SealFailure.BadSignature,
        SealFailure.WrongKey,
        SealFailure.WrongEnvelopePath,
        SealFailure.WrongKind,
        SealFailure.BadCiphertext,
    ];

    /// <summary>
    /// Reads one, distinguishing "it has not been written" from "it was
    /// written and does not open".
    /// </summary>
    public static async Task<OfflineRecordRead<T>> ReadAsync<T>(
        IOfflineFiles files, IOfflineLocalKeys keys, OfflineAccount account, OfflineHostRecordFile file, CancellationToken cancellationToken = default)
        where T : class
    {
        ArgumentNullException.ThrowIfNull(files);
        ArgumentNullException.ThrowIfNull(keys);
        ArgumentNullException.ThrowIfNull(file);

        var raw = await files.ReadAsync(account, file.Path, cancellationToken).ConfigureAwait(false);
        // Absent is checked before Found so a file never written comes back as Absent rather than
        // as a failure.
        if (raw.Outcome == OfflineReadOutcome.Absent)
        {
            return OfflineRecordRead<T>.Absent;
        }

        // Any other read outcome is a failure a later read might cure, not a record that never
        // opens.
        if (!raw.Found)
        {
            return OfflineRecordRead<T>.Failed(raw.Why ?? "The file could not be read.");
        }

        var scope = await ScopeAsync(keys, account, cancellationToken).ConfigureAwait(false);
        if (scope is null)
        {
            return OfflineRecordRead<T>.Failed(NoMachineId);
        }

        // ReadOnly means a read never makes a key; an account that has not written anything
        // reports no key instead of getting one created.
        using var key = await keys.LocalKeyAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        return key is null
            ? OfflineRecordRead<T>.Failed(NoLocalKey)
            : Open<T>(raw.Bytes, key, scope.Value, file);
    }

    /// <summary>
    /// Applies <paramref name="change"/> to one under the records lock: the change gets the record
    /// kept, or null when none is kept or none opens, and gives back the record to keep, or null to
    /// keep nothing. Gives back what was kept, or null when nothing was.
    /// </summary>
    /// <remarks>
    /// A record that could not be read now but may open later is left as it is, never written over.
    /// </remarks>
    public static async Task<T?> UpdateAsync<T>(
        IOfflineFiles files, IOfflineLocalKeys keys, OfflineAccount account, OfflineHostRecordFile file,
        string writerVersion, Func<T?, T?> change, CancellationToken cancellationToken = default)
        where T : class
    {
        ArgumentNullException.ThrowIfNull(files);
        ArgumentNullException.ThrowIfNull(keys);
        ArgumentNullException.ThrowIfNull(file);
        ArgumentNullException.ThrowIfNull(change);

        using var held = await files.TryLockAsync(
            account, OfflineLock.Records, OfflineLocks.DiskWait, cancellationToken).ConfigureAwait(false);
        if (held is null)
        {
            return null;
        }

        var read = await ReadAsync<T>(files, keys, account, file, cancellationToken).ConfigureAwait(false);
        if (read.Outcome == OfflineReadOutcome.Failed)
        {
            return null;
        }

        var next = change(read.Value);
        var scope = await ScopeAsync(keys, account, cancellationToken).ConfigureAwait(false);
        if (next is null || scope is null)
        {
            return null;
        }

        using var key = await keys.LocalKeyAsync(account, OfflineKeyUse.ReadOrMake, cancellationToken).ConfigureAwait(false);
        if (key is null)
        {
            return null;
        }

        var bytes = SealedEnvelope.Seal(
            SealedDocument.Create(file.Kind, file.Schema, writerVersion, next), key, scope.Value.At(file.Path));
        var write = await files.WriteAsync(account, file.Path, bytes, cancellationToken).ConfigureAwait(false);
        return write.Kept ? next : null;
    }

    /// <summary>
    /// The scope a host record's own body is sealed under. None for an
    /// incomplete account or when this computer's offline id cannot be read.
    /// </summary>
    private static async Task<SealScope?> ScopeAsync(
        IOfflineLocalKeys keys, OfflineAccount account, CancellationToken cancellationToken)
    {
        if (!account.IsComplete)
        {
            return null;
        }

        var machine = await keys.MachineIdAsync(cancellationToken).ConfigureAwait(false);
        // A missing id and an all-zero id both give no scope, so nothing is sealed or opened under
        // an empty machine id.
        return machine is not { } machineId || machineId == Guid.Empty
            ? null
            : OfflineScopes.Local(account.TenantId, account.AccountId, machineId);
    }

    private static OfflineRecordRead<T> Open<T>(
        byte[] bytes, ContentKey key, SealScope scope, OfflineHostRecordFile file) where T : class
    {
        var read = SealedEnvelope.Open(bytes, key, scope.At(file.Path));
        if (!read.Succeeded)
        {
            // Failures outside NeverOpens may clear on a later read, so they are reported as
            // Failed rather than NoneThatOpens.
            if (!NeverOpens.Contains(read.Failure!.Value))
            {
                return OfflineRecordRead<T>.Failed($"It could not be opened now ({read.Failure}).");
            }

            return OfflineRecordRead<T>.NoneThatOpens($"It did not open ({read.Failure}).");
        }

        // A different kind at this path will not change on retry, so it counts as never opening.
        if (read.Value!.Kind != file.Kind)
        {
            return OfflineRecordRead<T>.NoneThatOpens("It is another kind of file.");
        }

        // An unknown schema is Failed, not NoneThatOpens, because a build that reads that schema
        // could still open it.
        if (read.Value.SchemaVersion != file.Schema)
        {
            return OfflineRecordRead<T>.Failed($"It is in schema {read.Value.SchemaVersion}, which this build does not read.");
        }

        try
        {
            var value = read.Value.Read<T>(OfflineCopyJson.Options);
            // A body that deserialises to null counts as empty and never opens.
            return value is null ? OfflineRecordRead<T>.NoneThatOpens("It is empty.") : OfflineRecordRead<T>.Of(value);
        }
        catch (JsonException)
        {
            return OfflineRecordRead<T>.NoneThatOpens("It is not the body its schema writes.");
        }
    }
}
