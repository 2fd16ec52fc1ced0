using System.Text.Json.Serialization;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Items;

/// <summary>The list of phones someone has barred from this place, kept sealed under a key that is
/// local to this machine.</summary>
public sealed class HeldDeviceBars : IHeldDeviceBars
{
    /// <summary>Where it is kept.</summary>
    public const string Path = "items/bars.bin";

    /// <summary>The thing it holds.</summary>
    public const string Kind = "item.bars";

    /// <summary>How the shape of it is named.</summary>
    public const int Schema = 1;

    private readonly IOfflineFiles _files;
    private readonly IOfflineLocalKeys _keys;
    private readonly string _writerVersion;
    private readonly ILogger? _logger;

    /// <summary>Builds it over the account's files and its local-only keys.</summary>
    public HeldDeviceBars(IOfflineFiles files, IOfflineLocalKeys keys, string writerVersion, ILogger? logger = null)
    {
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _keys = keys ?? throw new ArgumentNullException(nameof(keys));
        _writerVersion = string.IsNullOrWhiteSpace(writerVersion) ? "0.0.0" : writerVersion;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<HeldBarsRead> ReadAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        if (!account.IsComplete)
            return HeldBarsRead.None;

        // A missing file means nothing was ever barred, so the answer is None; a file that is
        // there but cannot be opened means CannotTell, so a caller never reads an unreadable list
        // as an empty one.
        var (kept, bars) = await ReadFileAsync(account, cancellationToken).ConfigureAwait(false);
        if (!kept)
            return HeldBarsRead.None;
        return bars == null
            ? HeldBarsRead.CannotTell
            : new HeldBarsRead(true, bars.Bars.Select(bar => bar.DeviceId).ToHashSet());
    }

    /// <inheritdoc />
    public async Task<bool> BarAsync(OfflineAccount account, Guid deviceId, DateTime? serverUtc,
        CancellationToken cancellationToken = default)
    {
        if (!account.IsComplete || deviceId == Guid.Empty)
            return false;

        // A bar records when it began to be believed, and each answer says for how much later it
        // holds: a later stamp over an earlier one, and a lift only against its own stamp.
        return await ChangeAsync(
                account,
                bars =>
                {
                    // The stamp is taken as UTC whatever Kind it came with, so comparisons with
                    // kept stamps are never shifted by a local offset.
                    var later = serverUtc is { } stamp ? DateTime.SpecifyKind(stamp, DateTimeKind.Utc) : (DateTime?)null;
                    var existing = bars.FirstOrDefault(bar => bar.DeviceId == deviceId);
                    if (existing == null)
                        return [.. bars, new Bar(deviceId, later)];
                    // A bar without a stamp takes any stamp; one with a stamp moves only to a
                    // strictly later one. A null stamp never clears a kept one.
                    if (later is { } next && (existing.BarredServerUtc == null || next > existing.BarredServerUtc))
                        return bars.Select(bar => bar.DeviceId == deviceId ? bar with { BarredServerUtc = next } : bar).ToList();
                    // Returning the same list instance tells ChangeAsync nothing changed, so no
                    // write is made.
                    return bars;
                },
                wantBarred: deviceId,
                cancellationToken: cancellationToken)
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<bool> LiftAsync(OfflineAccount account, Guid deviceId, DateTime? serverUtc,
        CancellationToken cancellationToken = default)
    {
        if (!account.IsComplete || deviceId == Guid.Empty)
            return false;
        // No file to lift from is a block that was never kept: the phone is not barred.
        if (!(await ReadFileAsync(account, cancellationToken).ConfigureAwait(false)).Kept)
            return true;

        return await ChangeAsync(
                account,
                bars =>
                {
                    var existing = bars.FirstOrDefault(bar => bar.DeviceId == deviceId);
                    if (existing == null)
                        return bars;
                    // A lift older than the bar it would remove is stale and is ignored, so the
                    // phone stays barred. A lift without a stamp, or against an unstamped bar,
                    // always removes it.
                    if (existing is { BarredServerUtc: { } began } && serverUtc is { } stamp
                        && DateTime.SpecifyKind(stamp, DateTimeKind.Utc) < began)
                        return bars;
                    return bars.Where(bar => bar.DeviceId != deviceId).ToList();
                },
                wantBarred: null,
                lifting: deviceId,
                cancellationToken: cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>Reads the list, writes the change, and checks the result — all under the lock, so no
    /// two changes can keep one of two changed lists.</summary>
    /// <remarks>It cannot change a list it failed to read: a list that is there and will not open is
    /// left as it is.</remarks>
    private async Task<bool> ChangeAsync(OfflineAccount account,
        Func<IReadOnlyList<Bar>, IReadOnlyList<Bar>> change, Guid? wantBarred, CancellationToken cancellationToken,
        Guid? lifting = null)
    {
        // Every change is made under the items lock; if the lock cannot be had in time nothing is
        // read or written and the call reports false.
        using var held = await _files.TryLockAsync(account, OfflineLock.Items, OfflineLocks.DiskWait, cancellationToken)
            .ConfigureAwait(false);
        if (held == null)
            return false;

        var machine = await _keys.MachineIdAsync(cancellationToken).ConfigureAwait(false);
        // The scope is bound to this machine's id, so with no id, or an empty one, nothing can be
        // sealed or opened.
        if (machine is not { } thisMachine || thisMachine == Guid.Empty)
            return false;

        // ReadOrMake may create the local key, so a first bar on a fresh account can be sealed.
        var key = await _keys.LocalKeyAsync(account, OfflineKeyUse.ReadOrMake, cancellationToken).ConfigureAwait(false);
        if (key is null)
            return false;
        using (key)
        {
            var scope = OfflineScopes.Local(account.TenantId, account.AccountId, thisMachine).At(Path);
            IReadOnlyList<Bar> bars = Array.Empty<Bar>();

            var raw = await _files.ReadAsync(account, Path, cancellationToken).ConfigureAwait(false);
            if (raw.Found)
            {
                var opened = Open(raw.Bytes!, key, scope);
                // A list that exists but will not open is never overwritten: writing over it would
                // drop every bar it holds.
                if (opened == null)
                {
                    _logger?.LogWarning("The list of barred phones did not open; it is left as it is");
                    return false;
                }
                bars = opened.Bars;
            }
            else if (raw.Outcome != OfflineReadOutcome.Absent)
            {
                // Any outcome other than found or absent, such as a failed read, stops the change
                // so an empty list never replaces a kept one.
                return false;
            }

            var next = change(bars);
            // Only a new list instance is written; the reference check is how the change functions
            // say "no change".
            if (!ReferenceEquals(next, bars))
            {
                byte[] bytes;
                try
                {
                    bytes = SealedEnvelope.Seal(
                        SealedDocument.Create(Kind, Schema, _writerVersion, new BarsFile(next)), key, scope);
                }
                catch (Exception ex) when (ex is ArgumentException or System.Text.Json.JsonException)
                {
                    _logger?.LogWarning("The list of barred phones was not kept: it could not be sealed ({Exception})",
                        ex.GetType().Name);
                    return false;
                }
                var write = await _files.WriteAsync(account, Path, bytes, cancellationToken).ConfigureAwait(false);
                if (!write.Kept)
                {
                    _logger?.LogWarning("The list of barred phones was not kept: {Why}", write.Why);
                    return false;
                }
            }

            // The answer is read from the list as it now stands, so a bar already present, or a
            // lift refused as stale, still reports the true state.
            return wantBarred is { } barred
                ? next.Any(bar => bar.DeviceId == barred)
                : lifting is not { } lifted || next.All(bar => bar.DeviceId != lifted);
        }
    }

    /// <summary>Reads the list as they made it. Absence is a list that was never kept — nothing is
    /// barred; a list that is there and will not be read is one the phone cannot yet tell.</summary>
    private async Task<(bool Kept, BarsFile? File)> ReadFileAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        var raw = await _files.ReadAsync(account, Path, cancellationToken).ConfigureAwait(false);
        if (raw.Outcome == OfflineReadOutcome.Absent)
            return (false, null);
        if (!raw.Found)
            return (true, null);

        // Failure to get the machine id or key after the file is found is reported as kept but
        // unreadable, never as no list.
        var machine = await _keys.MachineIdAsync(cancellationToken).ConfigureAwait(false);
        if (machine is not { } thisMachine || thisMachine == Guid.Empty)
            return (true, null);
        // ReadOnly is used here so a read never creates a key that the kept file could not have
        // been sealed with.
        var key = await _keys.LocalKeyAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        using (key)
        {
            return key == null
                ? (true, null)
                : (true, Open(raw.Bytes!, key, OfflineScopes.Local(account.TenantId, account.AccountId, thisMachine).At(Path)));
        }
    }

    /// <summary>Opens one list as it was made, or declines it: a list made by some other shape is one
    /// this reader does not use.</summary>
    private static BarsFile? Open(byte[] bytes, ContentKey key, SealingContext scope)
    {
        var opened = SealedEnvelope.Open(bytes, key, scope);
        // A list of another kind or schema is declined as unreadable rather than read under the
        // wrong shape.
        if (!opened.Succeeded || opened.Value.Kind != Kind || opened.Value.SchemaVersion != Schema)
            return null;
        try
        {
            var value = opened.Value.Read<BarsFile>();
            // A file whose Bars is missing is treated as unreadable, not as an empty list.
            return value is { Bars: not null } ? value : null;
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>The whole list as it is kept.</summary>
    public sealed record BarsFile(IReadOnlyList<Bar> Bars);

    /// <summary>One phone that has been barred, and since when.</summary>
    public sealed record Bar(Guid DeviceId, [property: JsonConverter(typeof(CopyUtcConverter))] DateTime? BarredServerUtc);
}
