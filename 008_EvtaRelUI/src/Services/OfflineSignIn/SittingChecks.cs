#nullable enable

using System.Threading.Tasks;
using Raldalio.Client.Offline;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Replay;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>One Screen 4 preflight: whether a sitting may even start, the sentence to show when it may
/// not, and the standing the copy stands on. The sheet shows the sentence; the cases the host OWNS stop
/// the click from reaching the PIN — <see cref="SittingRefusal.NotSetUp"/> (<see
/// cref="SittingRefusal.NoTpm"/>) when the Vault has nothing to unwrap it with, and
/// <see cref="SittingRefusal.DiskProtectionOff"/>, the one decision Screen 1 made that is enforced here,
/// because BitLocker is a host fact the renderer cannot read. A failed preflight touches NO counter and
/// opens NO copy.
/// </summary>
public sealed record SittingPreflight(
    SittingRefusal Refusal,
    string Sentence,
    OfflineEnrolmentRecord? Enrolment = null,
    CopyMeta? Meta = null,
    DateTime? UsableUntilUtc = null,
    DateTime? AsOfUtc = null)
{
    /// <summary>True when the PIN prompt may appear.</summary>
    public bool Allowed => Refusal == SittingRefusal.None;
}

/// <summary>
/// The host's Screen 4 preflights and the mid-sitting re-read — the questions asked on every attempt,
/// before the pad takes the PIN, and the re-read for every unlock already open.
///
/// These are the HOST HALVES of <see cref="SittingRules"/>' reader-floor and clock gates: they read the
/// facts from the stores, so a caller that skips the sheet meets the same refusals as one who used the
/// button.
/// </summary>
/// <remarks>
/// Nothing here prints a copy's id, path or hash: a refusal is code + sentence.
/// </remarks>
public sealed class OfflineSittingChecks
{
    // IDevicePostureReader is injected so the tests assert instead of skip — the decision is the
    // host's, and what it reads never leaves the device.

    private readonly IOfflineEnrolmentStore _enrolments;
    private readonly ICopyStore _copies;
    private readonly IOfflineFiles _files;
    private readonly IOfflineLocalKeys _keys;
    private readonly IPinKeySource _pinKeys;
    private readonly IDevicePostureReader _posture;
    private readonly OfflineBuild _build;
    private readonly TimeProvider _clock;

    public OfflineSittingChecks(
        IOfflineEnrolmentStore enrolments,
        ICopyStore copies,
        IOfflineFiles files,
        IOfflineLocalKeys keys,
        IPinKeySource pinKeys,
        IDevicePostureReader posture,
        OfflineBuild? build = null,
        TimeProvider? clock = null)
    {
        _enrolments = enrolments;
        _copies = copies;
        _files = files;
        _keys = keys;
        _pinKeys = pinKeys;
        _posture = posture;
        _build = build ?? OfflineBuild.Current;
        _clock = clock ?? TimeProvider.System;
    }

    /// <summary>
    /// Can a sitting START on <paramref name="account"/>'s copy on this device: at all, against its
    /// standing, and readable here. <paramref name="reEntry"/> opens the grace window AFTER the cap —
    /// the shape the target's re-entry dialog needs and the sheet does not. Callers invoke this strictly
    /// before the PIN is asked for.
    /// </summary>
    public async Task<SittingPreflight> BeforePinAsync(
        OfflineAccount account,
        bool reEntry,
        CancellationToken cancellationToken = default)
    {
        var now = _clock.GetUtcNow();
        var deviceNow = now.UtcDateTime;

        // ── the way in. Without the enrolment row there is nothing to sit. ─────────────────────────
        var enrolmentRead = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        // A store that answers but cannot be read is a retryable refusal, kept apart from "not
        // enrolled" so the sentence says try again rather than set up.
        if (enrolmentRead.Outcome == OfflineReadOutcome.CouldNotRead)
        {
            return Refuse(SittingRefusal.CouldNotRead);
        }
        // A row found under another account is treated as no row: the preflight never sits one
        // account on another's enrolment.
        if (!enrolmentRead.Found || enrolmentRead.Value.Account != account)
        {
            return Refuse(SittingRefusal.NotEnrolled);
        }
        var enrolment = enrolmentRead.Value;

        // ── the host's own status, read early so the refusal costs nothing. ────────────────────────
        if (!SittingRules.StatusOpensCopy(enrolment.Status))
        {
            return Refuse(SittingRefusal.OffHere, enrolment);
        }

        // ── the standing the copy stands on. Without a committed copy there is nothing to open. ─────
        var status = await _copies.StatusAsync(account, cancellationToken).ConfigureAwait(false);
        // Generation zero means nothing has been committed yet, so any meta the store returns
        // alongside it is ignored.
        var committed = status.CommittedGeneration > 0 ? status.Meta : null;
        if (committed is null)
        {
            return Refuse(SittingRefusal.NoCopy, enrolment);
        }

        // An unreadable format is one we cannot open, not a damaged file: it heals with an update, and
        // the copy is left untouched.
        if (committed.Format != 1)
        {
            return Refuse(SittingRefusal.NeedsUpdate, enrolment, committed);
        }

        var checkRead = await OfflineHostRecords.ReadAsync<OfflineCheckRecord>(
            _files, _keys, account, OfflineCheckRecord.File, cancellationToken).ConfigureAwait(false);
        // An unreadable Check record refuses, while a missing one falls through: without a held
        // Check there is no floor and no standing cap to apply.
        if (checkRead.Outcome == OfflineReadOutcome.CouldNotRead)
        {
            return Refuse(SittingRefusal.CouldNotRead, enrolment, committed);
        }
        // The account's held Check's reader floor. Checked before the clock gate: a reader that cannot
        // open the copy says THAT — an update fixes it, the clock does not.
        if (checkRead.Found && BelowReaderFloor(checkRead.Value.CopyReaderFloor))
        {
            return Refuse(SittingRefusal.NeedsUpdate, enrolment, committed);
        }
        // Held validity caps the copy's own on this device, before any gate reads either.
        committed = SittingRules.WithStandingCap(committed, checkRead.Found ? checkRead.Value : null);

        // ── the clock. Behind the copy's standing, the sheet must never call the copy current. ──────
        if (SittingRules.ClockBehind(deviceNow, committed))
        {
            return Refuse(SittingRefusal.ClockBehind, enrolment, committed);
        }

        // ── open against the standing, or the grace window after it on re-entry. ───────────────────
        if (!(reEntry ? SittingRules.WithinGrace(committed, deviceNow) : SittingRules.Usable(committed, deviceNow)))
        {
            // Once its standing has run out, the refusal names when it did where that is known.
            var usable = SittingRules.UsableUntil(committed);
            // When the standing has no known end, the refusal falls back to the no-copy sentence,
            // the same wording SentenceFor gives Expired.
            return new SittingPreflight(
                SittingRefusal.Expired,
                usable is { } value
                    ? OfflineSittingWording.Expired(value, now)
                    : "There is no offline copy on this computer. Sign in online to make one.",
                enrolment, committed, usable, committed.BuiltAtUtc);
        }

        // ── the host's own encryption-at-rest facts: the naming key must be readable on this device
        //    and match the enrolment, and the posture Screen 1 warned on is enforced, never assumed. ─
        var namingKeySecret = await _keys.NamingKeyAsync(account, OfflineKeyUse.OpenCopy, cancellationToken)
            .ConfigureAwait(false);
        // No naming key on this device means the copy cannot be addressed here; that is reported
        // as a read failure, not as a foreign copy.
        if (namingKeySecret is null)
        {
            return Refuse(SittingRefusal.CouldNotRead, enrolment, committed);
        }
        // The key's id is derived inside try so the secret bytes are zeroed even when deriving the
        // id throws.
        string namingKeyId;
        try
        {
            namingKeyId = OfflineNamingKeys.Id(namingKeySecret);
        }
        finally
        {
            System.Security.Cryptography.CryptographicOperations.ZeroMemory(namingKeySecret);
        }
        // Ordinal comparison: key ids are exact tokens, never culture-sensitive text.
        if (!string.Equals(namingKeyId, enrolment.NamingKeyId, StringComparison.Ordinal))
        {
            return Refuse(SittingRefusal.CopyNotReadable, enrolment, committed);
        }

        // ── the Vault's side of the key: a missing public half means offline sign-in is not set up,
        //    and a foreign one is a copy that cannot be opened here. ─────────────────────────────────
        var pinPublicKey = await _pinKeys.CurrentAsync(account, cancellationToken).ConfigureAwait(false);
        if (pinPublicKey is null)
        {
            return Refuse(SittingRefusal.NotSetUp, enrolment, committed);
        }
        // A copy with no recorded PIN key id skips this match and is judged by the naming key
        // alone.
        if (committed.PinKeyId is { } fingerprint
            && !string.Equals(fingerprint, pinPublicKey.Id.ToString(), StringComparison.Ordinal))
        {
            return Refuse(SittingRefusal.CopyNotReadable, enrolment, committed);
        }

        // The host's OWN fresh read — the sheet's snapshot and any earlier read may both be stale.
        var posture = await _posture.ReadAsync(cancellationToken).ConfigureAwait(false);
        // The pattern requires both a ready chip and version 2.0; a null Tpm, a 1.2 chip or any
        // other state all refuse.
        if (posture.Tpm is not { State: TpmState.Ready, Version: TpmVersion.Tpm20 })
        {
            return Refuse(SittingRefusal.NoTpm, enrolment, committed);
        }
        // Checked after the chip, so a computer lacking both is told about the chip first.
        if (!posture.MeetsOfflineFloor)
        {
            return Refuse(SittingRefusal.DiskProtectionOff, enrolment, committed);
        }

        // Success carries an empty sentence; the caller tests Allowed, not the text.
        return new SittingPreflight(SittingRefusal.None, string.Empty, enrolment, committed,
            SittingRules.UsableUntil(committed), committed.BuiltAtUtc);
    }

    /// <summary>
    /// Will the copy STILL open at this instant — the host's half of the mid-sitting re-read. The
    /// enrolment must still be this account's on this device, and its status must still open the copy.
    /// An unreadable enrolment answers <see cref="SittingRefusal.CouldNotRead"/>.
    /// </summary>
    public async Task<SittingRefusal> StillOpensAsync(
        OfflineAccount account,
        Guid deviceId,
        CancellationToken cancellationToken = default)
    {
        var enrolmentRead = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        if (enrolmentRead.Outcome == OfflineReadOutcome.CouldNotRead)
        {
            return SittingRefusal.CouldNotRead;
        }
        // Unlike the preflight, the re-read also pins the device id, so an enrolment moved to
        // another device ends a sitting that is already open.
        if (!enrolmentRead.Found || enrolmentRead.Value.Account != account || enrolmentRead.Value.DeviceId != deviceId)
        {
            return SittingRefusal.NotEnrolled;
        }

        return SittingRules.StatusOpensCopy(enrolmentRead.Value.Status)
            ? SittingRefusal.None
            : SittingRefusal.OffHere;
    }

    /// <summary>
    /// True when this UI build is below a reader floor. An empty floor is never below.
    /// </summary>
    public bool BelowReaderFloor(string? copyReaderFloor)
    {
        // Null, empty and whitespace floors all count as no floor, so an unset field never blocks
        // a reader.
        if (string.IsNullOrWhiteSpace(copyReaderFloor))
        {
            return false;
        }

        // The build version defaults to OfflineBuild.Current, and tests pass their own to move
        // across the floor.
        return ClientVersions.IsBelow(_build.Version, copyReaderFloor);
    }

    /// <summary>The sentence a preflight sheet shows for a refusal — one place, not five (the cause is
    /// rarely choosable by the reader, so one acceptable sentence per case is the contract).</summary>
    public static string SentenceFor(SittingRefusal refusal) => refusal switch
    {
        SittingRefusal.None => string.Empty,
        SittingRefusal.NotEnrolled => "Offline sign-in is not set up on this computer. Sign in online to set a PIN.",
        SittingRefusal.CouldNotRead => "The offline copy could not be read just now. Try again.",
        SittingRefusal.OffHere => "Offline sign-in is off on this computer. Sign in online to see why.",
        SittingRefusal.NoCopy => "There is no offline copy on this computer. Sign in online to make one.",
        SittingRefusal.NeedsUpdate => "This version cannot open this offline copy. Connect to update.",
        SittingRefusal.ClockBehind => "This computer's clock is behind. Check the date and time.",
        SittingRefusal.Expired => "There is no offline copy on this computer. Sign in online to make one.",
        SittingRefusal.CopyNotReadable =>
            "The offline copy on this computer cannot be read. Changes waiting to send are kept. Sign in online to get a new copy.",
        SittingRefusal.NotSetUp => "Offline sign-in is not set up on this computer. Sign in online to set a PIN.",
        SittingRefusal.NoTpm =>
            "This computer's security chip cannot be used, so offline sign-in is not available here.",
        SittingRefusal.DiskProtectionOff =>
            "This computer's disk protection is off, so the offline copy cannot open. Ask IT to turn BitLocker back on.",
        SittingRefusal.AlreadyOpening => "The offline copy is already being opened.",
        SittingRefusal.SessionHeld =>
            "The offline copy cannot open while you are signed in online.",
        _ => "The offline copy could not be read just now. Try again.",
    };

    /// <summary>
    /// Every refusal still carries whatever enrolment and meta were read, so the sheet can show the
    /// standing next to the sentence; with no meta both dates stay null.
    /// </summary>
    private static SittingPreflight Refuse(
        SittingRefusal refusal, OfflineEnrolmentRecord? enrolment = null, CopyMeta? meta = null)
        => new(refusal, SentenceFor(refusal), enrolment, meta, SittingRules.UsableUntil(meta), meta?.BuiltAtUtc);
}
