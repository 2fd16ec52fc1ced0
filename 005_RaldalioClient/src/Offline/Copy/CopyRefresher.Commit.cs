using System.Globalization;
using System.Security.Cryptography;
using Raldalio.Application.DTOs.Maintenance;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Copy;

public sealed partial class CopyRefresher
{
    private async Task<CopyRefreshOutcome> CommitAsync(Run run, CancellationToken cancellationToken)
    {
        var generation = run.Generation!.Value;
        var replaceWhole = run.ReplaceWhole!.Value;
        var manifest = run.Manifest(replaceWhole);

        // The keys this copy uses after the commit: every key an entry draws on, recorded
        // in the copy's meta and used to tidy the ring.
        var keyIds = manifest.Entries.Select(entry => entry.KeyId)
            .Distinct(StringComparer.Ordinal)
            .Order(StringComparer.Ordinal)
            .ToList();

        var people = manifest.Entries.Count(entry => entry.Kind == "person");

        // The manifest and the meta are written under the copy lock, with everything this
        // run stands on checked again once the lock is in hand.
        {
            using var held = await _files.TryLockAsync(run.Account, OfflineLock.Copy, OfflineLocks.DiskWait, cancellationToken).ConfigureAwait(false);
            if (held is null)
            {
                return new CopyRefreshOutcome(CopyRefreshEnding.NotKept, Code: "COPY_BUSY_HERE");
            }

            if (StillOurs(run) is { } gone)
            {
                return gone;
            }

            // Another process may have committed the copy while this run was in flight.
            if (await StillFromAsync(run, cancellationToken).ConfigureAwait(false) is { } moved)
            {
                return moved;
            }

            // The enrolment is checked again immediately before the first write of the commit.
            var latest = await _enrolments.ReadAsync(run.Account, cancellationToken).ConfigureAwait(false);
            if (!latest.Found || latest.Value.Status != OfflineDeviceStatus.Active
                || latest.Value.DeviceId != run.Enrolment.DeviceId)
            {
                return CopyRefreshOutcome.Skipped(CopyRefreshSkip.NotActive);
            }

            // The manifest is written before the meta points at its generation; if the meta write
            // fails, the new manifest file sits unreferenced.
            var manifested = await CopyHostFiles.WriteAsync(
                _files, _keys, run.Account, CopyManifestRecord.FileFor(generation),
                _options.WriterVersion, manifest, cancellationToken).ConfigureAwait(false);
            if (!manifested.Kept)
            {
                return new CopyRefreshOutcome(CopyRefreshEnding.NotKept, Code: "MANIFEST_NOT_KEPT");
            }

            // A full refresh or a copy replaced whole is built as of the server's time now;
            // a narrow refresh keeps the time the copy was built, where one is recorded.
            var grant = run.LastGrant!;
            // A narrow refresh of a held copy keeps its original build time, so freshness is not
            // overstated; with none recorded it falls back to the first grant's time.
            var builtAt = run.Mode == "full" || replaceWhole
                ? run.Grant!.ServerUtc
                : run.Committed.Meta?.BuiltAtUtc ?? run.Grant!.ServerUtc;
            var committedMeta = await _meta.UpdateAsync(
                run.Account,
                meta => CopyMetaRules.SawServerTime(
                    meta with
                    {
                        Format = grant.CopyFormat,
                        Schema = 1,
                        CommittedGeneration = generation,
                        PinKeyId = run.PinKey.Id.ToString(),
                        KeyIds = keyIds,
                        BuiltAtUtc = builtAt,
                        // The acknowledgment of this generation is recorded once it is earned.
                        AckedAtUtc = null,
                        UsableUntilUtc = grant.UsableUntilUtc,
                        ExpiredSeenAtUtc = null,
                    },
                    run.ServerHighWater!.Value),
                cancellationToken).ConfigureAwait(false);
            if (committedMeta is null)
            {
                return new CopyRefreshOutcome(CopyRefreshEnding.NotKept, Code: "RECORD_NOT_KEPT");
            }

            // Tidying runs inside the copy lock, so no other writer lists or deletes files under
            // offline/copy/ at the same time.
            await TidyAsync(run, manifest, keyIds, replaceWhole, cancellationToken).ConfigureAwait(false);
        }

        return await AcknowledgeAsync(run, manifest, people, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The acknowledgment: one signed call carrying the committed manifest's hash. The copy
    /// is committed either way; only an answered call records the acknowledgment.
    /// </summary>
    private async Task<CopyRefreshOutcome> AcknowledgeAsync(Run run, CopyManifestRecord manifest, int people,
        CancellationToken cancellationToken)
    {
        var generation = manifest.Generation;

        CopyRefreshOutcome Outcome(bool acknowledged, string? code = null) =>
            new(CopyRefreshEnding.Committed, CopyRefreshSkip.None, code, null, generation, acknowledged, people);

        // The copy is already committed, so an outcome that takes the run away still reports the
        // generation and people count.
        if (StillOurs(run) is { } gone)
        {
            return gone with
            {
                Generation = generation,
                People = people,
            };
        }

        var ack = new CopyAckRequest(generation, manifest.Hash(), manifest.ToWire(), run.PinKey.Id.ToString(), run.AckToken);
        var acked = await SendSignedAsync(
            run,
            _client.Routes.Ack(run.Enrolment.DeviceId),
            OfflineCopyJson.Serialize(ack),
            (deviceId, body, ct) => _client.AckAsync(deviceId, body, ct),
            cancellationToken).ConfigureAwait(false);
        var (call, _) = acked;
        if (!call.Answered)
        {
            if (call.Code == "STALE_PIN_KEY")
            {
                // The copy stays committed; the enrolment is marked so the next registration
                // replaces the PIN key.
                await MarkPinKeyReplacePendingAsync(run.Account, cancellationToken).ConfigureAwait(false);
                return new CopyRefreshOutcome(CopyRefreshEnding.StalePinKey, Code: call.Code,
                    Generation: generation, People: people);
            }

            // The copy is committed; only the acknowledgment failed.
            return Outcome(false, call.Code ?? call.Ending.ToString());
        }

        var answer = call.Value!;

        using (var held = await _files.TryLockAsync(
                   run.Account, OfflineLock.Copy, OfflineLocks.DiskWait, cancellationToken).ConfigureAwait(false))
        {
            // The epoch is checked whether or not the lock was won; the meta update below needs
            // both.
            if (_epochs.Of(run.Account) != run.Epoch)
            {
                return CopyRefreshOutcome.Skipped(CopyRefreshSkip.Erased)
                    with
                    {
                        Generation = generation,
                        People = people,
                    };
            }

            // Recorded best-effort — the copy is committed already.
            if (held is not null)
            {
                await _meta.UpdateAsync(
                    run.Account,
                    meta => meta.CommittedGeneration == generation
                        ? CopyMetaRules.SawServerTime(
                            meta with
                            {
                                AckedAtUtc = answer.ServerUtc,
                                UsableUntilUtc = answer.UsableUntilUtc ?? meta.UsableUntilUtc,
                            },
                            answer.ServerUtc)
                        : CopyMetaRules.SawServerTime(meta, answer.ServerUtc),
                    cancellationToken).ConfigureAwait(false);
            }
        }

        return Outcome(true);
    }

    private static CopyRefreshOutcome Ended<T>(CopyCall<T> call)
    {
        // The order of the arms matters: maintenance is checked before the general server-fault
        // arm, and 429 before any refusal code.
        return call.Ending switch
        {
            CopyCallEnding.Off => new CopyRefreshOutcome(CopyRefreshEnding.Off),

            // Maintenance is not an outage: busy, for the wait the refusal allows.
            CopyCallEnding.ServerFault when IsMaintenance(call) => new CopyRefreshOutcome(
                CopyRefreshEnding.Busy, Code: call.Code,
                RetryAfter: MaintenanceWait(call.RetryAfter)),

            // A server fault, a timeout or a transport failure ends the refresh as failed.
            CopyCallEnding.ServerFault or CopyCallEnding.TimedOut or CopyCallEnding.TransportFailed => new CopyRefreshOutcome(
                CopyRefreshEnding.Failed, Code: call.Code ?? call.Ending.ToString()),

            _ => call.Status is 429
                ? new CopyRefreshOutcome(
                    CopyRefreshEnding.Busy, Code: call.Code,
                    RetryAfter: CopyCodes.BusyWait(call.RetryAfter))
                : call.Code switch
                {
                    "STALE_PIN_KEY" => new CopyRefreshOutcome(
                        CopyRefreshEnding.StalePinKey, Code: call.Code),
                    "NAMING_KEY_MISSING" => new CopyRefreshOutcome(
                        CopyRefreshEnding.NamingKeyMissing, Code: call.Code),
                    "READER_TOO_OLD" => new CopyRefreshOutcome(
                        CopyRefreshEnding.ReaderTooOld, Code: call.Code),
                    "COPY_FORMAT" => new CopyRefreshOutcome(
                        CopyRefreshEnding.FormatMismatch, Code: call.Code),
                    _ when call.Status is 426 => new CopyRefreshOutcome(
                        CopyRefreshEnding.ReaderTooOld, Code: call.Code),

                    // Any other refusal carries its code, or the status where there is none.
                    _ => new CopyRefreshOutcome(
                        CopyRefreshEnding.Refused, Code: call.Code ?? call.Status?.ToString(CultureInfo.InvariantCulture)),
                },
        };
    }

    /// <summary>Whether the call was refused for maintenance: 503 with the maintenance code.</summary>
    private static bool IsMaintenance<T>(CopyCall<T> call) =>
        call.Status is 503 && string.Equals(call.Code, "MAINTENANCE", StringComparison.Ordinal);

    /// <summary>
    /// The wait after a maintenance refusal: a Retry-After missing or not positive gets the
    /// default, below the minimum gets the minimum, above the maximum gets the maximum.
    /// </summary>
    internal static TimeSpan MaintenanceWait(TimeSpan? retryAfter) => retryAfter switch
    {
        { } wait when wait <= TimeSpan.Zero => MaintenanceRefusal.DefaultRetryAfter,
        { } wait when wait < MaintenanceRefusal.MinRetryAfter => MaintenanceRefusal.MinRetryAfter,
        { } wait when wait > MaintenanceRefusal.MaxRetryAfter => MaintenanceRefusal.MaxRetryAfter,
        { } wait => wait,
        _ => MaintenanceRefusal.DefaultRetryAfter,
    };

    /// <summary>
    /// The outcome of a call that went unanswered; a stale PIN key also marks the enrolment.
    /// </summary>
    private async Task<CopyRefreshOutcome> EndedAsync<T>(Run run, CopyCall<T> call, CancellationToken cancellationToken)
    {
        // A stale PIN key from a page call marks the enrolment the same way a stale acknowledgment
        // does.
        var outcome = Ended(call);
        if (outcome.Ending is CopyRefreshEnding.StalePinKey)
        {
            await MarkPinKeyReplacePendingAsync(run.Account, cancellationToken).ConfigureAwait(false);
        }

        return outcome;
    }

    /// <summary>
    /// Marks the enrolment as owing the next registration a new PIN key. Best-effort: a
    /// write that doesn't land is only logged.
    /// </summary>
    private async Task MarkPinKeyReplacePendingAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        var updated = await _enrolments.UpdateAsync(
            account,
            record => record.PinKeyReplacePending
                ? record
                : record with { PinKeyReplacePending = true },
            cancellationToken).ConfigureAwait(false);
        if (updated is null)
        {
            _logger?.LogWarning("The offline enrolment could not be marked as owing the register its new PIN key");
        }
    }

    private async Task<SignedCopyBody?> SignAsync(Run run, string path, byte[] body, string nonce, CancellationToken cancellationToken)
    {
        try
        {
            var request = DeviceRequest.Create(HttpMethod.Post.Method, path, nonce, body, run.Enrolment.DeviceId, Now);

            // Signing runs on the thread pool so a slow key store does not block the caller.
            var signature = await Task.Run(() => DeviceSignature.Sign(request, run.Signer), cancellationToken).ConfigureAwait(false);
            return new SignedCopyBody(body, request, signature);
        }
        catch (Exception exception) when (exception is CryptographicException or ArgumentException)
        {
            // The caller turns this into a refusal with its cause.
            _logger?.LogWarning("A copy refresh page could not be signed ({Exception})", exception.GetType().Name);
            return null;
        }
    }

    private bool IsThisSession(OfflineAccount account) =>
        _session.SessionId is not null && OfflineAccount.Of(_session) == account;

    /// <summary>Whether the device's stop orders cover this enrolment.</summary>
    private bool Stopped(OfflineEnrolmentRecord enrolment) => Stop?.Covers(enrolment) ?? false;

    /// <summary>What, if anything, ended this refresh's claim on everything it was about to change.</summary>
    private CopyRefreshOutcome? StillOurs(Run run)
    {
        // The epoch check comes first: an erased account ends the run whatever the session says.
        if (_epochs.Of(run.Account) != run.Epoch)
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.Erased);
        }

        if (Stopped(run.Enrolment))
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.Revoked);
        }

        // A signed refresh holds only while no session is present and nothing asks it to
        // stand aside.
        if (run.SignedAlone)
        {
            if (_session.SessionId is not null)
            {
                return CopyRefreshOutcome.Skipped(CopyRefreshSkip.NotThisSession);
            }

            if (run.StandAside?.Invoke() is true)
            {
                return CopyRefreshOutcome.Skipped(CopyRefreshSkip.StoodAside);
            }

            return null;
        }

        if (_viewingAs.IsViewingAs)
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.ViewingAs);
        }

        return IsThisSession(run.Account) ? null : CopyRefreshOutcome.Skipped(CopyRefreshSkip.NotThisSession);
    }

    /// <summary>
    /// Whether the committed generation on disk is still the one this run started from;
    /// a copy another process moved on is not committed over.
    /// </summary>
    private async Task<CopyRefreshOutcome?> StillFromAsync(Run run, CancellationToken cancellationToken)
    {
        var latest = await _meta.ReadAsync(run.Account, cancellationToken).ConfigureAwait(false);
        if (latest.Outcome == OfflineReadOutcome.Failed)
        {
            return new CopyRefreshOutcome(CopyRefreshEnding.NotKept, Code: "RECORD_NOT_READ");
        }

        // A missing meta counts as generation 0, the same value a run that started with no copy
        // records.
        var now = latest.Found ? latest.Value.CommittedGeneration : 0;
        var was = run.Committed.Meta?.CommittedGeneration ?? 0;
        if (now == was)
        {
            return null;
        }

        _logger?.LogWarning("The offline copy moved on while a refresh ran; the refresh committed nothing");
        return new CopyRefreshOutcome(CopyRefreshEnding.NotKept, Code: MovedOnCode);
    }

    /// <summary>The id of the naming key in hand — null when there is none.</summary>
    private async Task<string?> NamingKeyIdAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        var key = await _keys.NamingKeyAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        if (key is null)
        {
            return null;
        }

        try
        {
            return OfflineNamingKeys.Id(key);
        }
        finally
        {
            // The naming key bytes are zeroed even if computing the id throws; only the id leaves
            // this method.
            CryptographicOperations.ZeroMemory(key);
        }
    }

    /// <summary>
    /// The committed manifest with only the entries whose files are still on disk, so the
    /// new manifest never names a file that isn't there.
    /// </summary>
    private async Task<CopyManifestRecord?> OnDiskAsync(OfflineAccount account, CommittedCopy committed, CancellationToken cancellationToken)
    {
        if (!committed.Held)
        {
            // With no copy held there is nothing to check on disk; an empty manifest at generation
            // 0 stands for it.
            return new CopyManifestRecord { Generation = 0 };
        }

        var listed = await _files.ListAsync(account, "offline/copy/", cancellationToken).ConfigureAwait(false);
        if (!listed.Listed)
        {
            // A listing that cannot be read stops the refresh, so the new manifest never carries
            // entries for files that may be gone.
            return null; // can't see what's on disk — better to write nothing this run
        }

        var present = listed.Paths.ToHashSet(StringComparer.Ordinal);
        return committed.Manifest with
        {
            Entries = committed.Manifest.Entries.Where(entry => present.Contains(entry.Path)).ToList(),
        };
    }

    private async Task TidyAsync(Run run, CopyManifestRecord manifest, IReadOnlyList<string> keyIds, bool replaceWhole, CancellationToken cancellationToken)
    {
        var ringPath = "offline/keyring.bin";
        var context = OfflineScopes.Copy(run.Account.TenantId, run.Account.AccountId, run.Enrolment.DeviceId).At(ringPath);

        if (replaceWhole)
        {
            // A fresh ring with only the key this run added.
            var fresh = EmptyRing(run, context);
            // If this run added no key, and so wrote no pages, the fresh ring holds no keys at
            // all.
            if (run.KeyAdded
                && KeyRing.AddPending(fresh, run.CopyKey!) is { Succeeded: true, Value: var keepOne })
            {
                fresh = keepOne;
            }

            if (!(await _files.WriteAsync(run.Account, ringPath, fresh, cancellationToken).ConfigureAwait(false)).Kept)
            {
                _logger?.LogWarning("The fresh key ring for a copy replaced whole was not kept; the old ring still holds its key");
            }
        }
        else
        {
            // Re-read: the ring is judged as it has become, not as it was.
            var ring = await _files.ReadAsync(run.Account, ringPath, cancellationToken).ConfigureAwait(false);
            if (ring.Found && KeyRingFile.Read(ring.Bytes) is { } layout && layout.RingKeyWrappedTo == run.PinKey.Id)
            {
                // A key the committed copy no longer uses is erased.
                var keep = keyIds.ToHashSet(StringComparer.Ordinal);
                // Candidates are keys the old meta listed and keys pending in the ring; any the
                // new manifest uses are kept. Ids that do not parse become the empty id and are
                // dropped.
                var spent = (run.Committed.Meta?.KeyIds ?? [])
                    .Select(id => SealKeyId.TryParse(id, out var parsed) ? parsed : default)
                    .Concat(layout.PendingKeyIds)
                    .Where(id => !id.IsEmpty && !keep.Contains(id.ToString()))
                    .Distinct()
                    .ToList();
                var bytes = ring.Bytes!;
                foreach (var id in spent)
                {
                    try
                    {
                        if (KeyRing.Erase(bytes, id) is not { Succeeded: true, Value: var erased })
                        {
                            // An erase that fails stops the loop; keys erased so far are still
                            // written, and those left over are tried again on the next refresh.
                            break;
                        }

                        bytes = erased;
                    }
                    catch (InvalidOperationException)
                    {
                        break;
                    }
                }

                if (spent.Count > 0 && !(await _files.WriteAsync(run.Account, ringPath, bytes, cancellationToken).ConfigureAwait(false)).Kept)
                {
                    _logger?.LogWarning("Keys the copy no longer uses could not be erased from its ring yet");
                }
            }
        }

        // Files no manifest entry names.
        var used = manifest.Entries.Select(entry => entry.Path)
            .Append(CopyPaths.Manifest(manifest.Generation))
            .ToHashSet(StringComparer.Ordinal);
        var listed = await _files.ListAsync(run.Account, "offline/copy/", cancellationToken).ConfigureAwait(false);
        if (!listed.Listed)
        {
            // A listing that cannot be read leaves stray files for a later tidy; the commit has
            // already landed.
            return;
        }

        foreach (var path in listed.Paths.Where(path => !used.Contains(path)))
        {
            await _files.DeleteAsync(run.Account, path, cancellationToken).ConfigureAwait(false);
        }
    }
}
