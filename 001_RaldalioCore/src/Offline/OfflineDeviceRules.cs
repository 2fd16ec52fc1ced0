using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace Raldalio.Core.Offline;

/// <summary>The decisions that have to agree, everywhere: what a device's
/// answer is, who may make each decision and who may not, and where an offline
/// device's records stop being usable.</summary>
public static class OfflineDeviceRules
{
    /// <summary>
    /// The limit is measured in UTF-16 chars after trimming, not in bytes.
    /// </summary>
    public const int MachineNameMax = 100;
    public const int ClientVersionMax = 32;
    /// <summary>Most people waiting on one machine, per holder.</summary>
    public const int WaitingPerHolderMax = 3;

    /// <summary>How long, in hours, a waiting request is held.</summary>
    public const int WaitingHeldHours = 24;

    /// <summary>How far, in seconds, the clock on a machine may be out from ours
    /// before the approver is told so.</summary>
    public const int ClockSkewFlagSeconds = 300;

    // ---- what a device's answer is --------------------------------------

    /// <summary>The answer a device gets, given what is stored and whether the
    /// person may be answered at all.
    ///
    /// A stored BARRED reads first and is kept as it is. Then a sign-in refusal
    /// or a platform account bars the device, and that is stored. A stored
    /// WITHDRAWN keeps saying what it says. A missing key withdraws the device
    /// and is stored; a switch turned off withdraws it without storing.</summary>
    public static Verdict Decide(
        OfflineDeviceStatus stored, OfflineStatusReason storedReason,
        SignInRefusal? refusal,
        bool platformAccount, bool holdsKey, bool switchOn)
    {
        // The barring is the board's word, and the reason travels with it.
        if (stored == OfflineDeviceStatus.Barred)
        {
            // Already stored, so there is nothing to write. The stored reason is passed on
            // unchanged instead of being re-derived from the current refusal.
            return new(OfflineDeviceStatus.Barred, storedReason, Store: false);
        }

        // A refusal outranks a stored WITHDRAWN, so a withdrawn device whose person can no longer
        // sign in is moved to BARRED and stored that way.
        if (refusal is { } room)
        {
            return new(OfflineDeviceStatus.Barred, ReasonFor(room), Store: true);
        }

        if (platformAccount)
        {
            return new(OfflineDeviceStatus.Barred, OfflineStatusReason.PlatformAccount, Store: true);
        }

        if (stored == OfflineDeviceStatus.Withdrawn)
        {
            return new(OfflineDeviceStatus.Withdrawn, storedReason, Store: false);
        }

        // No key on hand: this machine cannot open a single record it says it has.
        if (!holdsKey)
        {
            return new(OfflineDeviceStatus.Withdrawn, OfflineStatusReason.KeyRemoved, Store: true);
        }

        if (!switchOn)
        {
            // Not stored, so turning the switch back on returns the device to whatever answer is
            // stored, with no other change needed.
            return new(OfflineDeviceStatus.Withdrawn, OfflineStatusReason.OfflineSwitchedOff, Store: false);
        }

        // Nothing applies, so the stored answer stands and there is nothing new to write.
        return new(stored, storedReason, Store: false);
    }

    /// <summary>Approval is a desktop decision, and a phone cannot approve. A
    /// phone refused only because desktop access is off gets no refusal, so it
    /// is not barred for having opened the wrong program.</summary>
    public static SignInRefusal? RefusalFor(SignInRefusal? refusal, bool isPhone)
        => isPhone && refusal == SignInRefusal.DesktopAccessOff ? null : refusal;

    /// <summary>The reason a device is barred for, given the sign-in refusal.</summary>
    public static OfflineStatusReason ReasonFor(SignInRefusal refusal) => refusal switch
    {
        SignInRefusal.AccountSwitchedOff => OfflineStatusReason.AccountSwitchedOff,
        SignInRefusal.MembershipRemoved => OfflineStatusReason.MembershipRemoved,
        SignInRefusal.OrganisationInactive => OfflineStatusReason.OrganisationInactive,
        SignInRefusal.NoProfile => OfflineStatusReason.NoProfile,
        SignInRefusal.Deactivated => OfflineStatusReason.Deactivated,
        SignInRefusal.TerminationDatePassed => OfflineStatusReason.TerminationDatePassed,
        SignInRefusal.SignInHeld => OfflineStatusReason.SignInHeld,
        SignInRefusal.DesktopAccessOff => OfflineStatusReason.DesktopAccessOff,
        SignInRefusal.ClientLoginOff => OfflineStatusReason.DesktopAccessOff,
        SignInRefusal.PlatformAccountOutsideValraNix or SignInRefusal.NotAPlatformAccount
            => OfflineStatusReason.PlatformAccount,
        _ => throw new ArgumentOutOfRangeException(nameof(refusal)),
    };

    /// <summary>What a device does with records it holds when it stops being
    /// approved.</summary>
    public static OfflineErase EraseFor(OfflineDeviceStatus status) => status switch
    {
        OfflineDeviceStatus.Barred or OfflineDeviceStatus.Withdrawn => OfflineErase.Copy,
        _ => OfflineErase.None,
    };

    // ---- where a result stops being usable ------------------------------

    /// <summary>The furthest in the future a device's records may be worked from.
    ///
    /// - A BARRED or WITHDRAWN device may use them no longer than now.
    /// - A PENDING device has no cap.
    /// - Otherwise the earliest of: the end of the NZ day of the termination
    ///   date, the last successful sync plus the records hours, and now when a
    ///   standing narrowing cuts open work off.</summary>
    public static DateTime? UsableUntilCap(
        OfflineDeviceStatus status, DateTime nowUtc,
        DateTime? lastSyncUtc, int recordsHours,
        DateTime? terminationDate,
        DateTime? narrowedAtUtc, OfflineNarrowing? narrowedWhy)
    {
        if (status is OfflineDeviceStatus.Barred or OfflineDeviceStatus.Withdrawn)
        {
            // Now rather than null, so records are unusable from this moment and not left
            // uncapped.
            return nowUtc;
        }

        if (status == OfflineDeviceStatus.Pending)
        {
            // Null means no cap, so callers must not read null as "already expired".
            return null;
        }

        DateTime? cap = null;
        // Keeps the earliest candidate seen so far, and on a tie keeps the one already held. The
        // cap is therefore the minimum of whichever bounds apply.
        void Take(DateTime candidate)
            => cap = cap is { } earlier && earlier <= candidate ? earlier : candidate;

        // DateTime.MinValue is treated the same as no termination date, so it never pulls the cap
        // back to the start of time.
        if (terminationDate is { } day && day > DateTime.MinValue)
        {
            Take(EndOfNzDayUtc(day));
        }

        if (lastSyncUtc is { } heard)
        {
            // For example, a last sync at 08:00 UTC with recordsHours 72 gives a candidate of
            // 08:00 UTC three days later.
            Take(heard.AddHours(recordsHours));
        }

        // Bounded only while the narrowing stands.
        if (MarkStands(narrowedAtUtc, lastSyncUtc) && NarrowsToNow(narrowedWhy))
        {
            // Applies only when the mark was written after the last sync and its reason is one
            // that cuts work off at once. Other reasons leave the cap at the other bounds.
            Take(nowUtc);
        }

        // Null when no bound applied, for example with no termination date, no sync and no
        // standing narrowing. Null means no cap, as for PENDING.
        return cap;
    }

    /// <summary>Whether a narrowing's reason cuts open work off at once.</summary>
    public static bool NarrowsToNow(OfflineNarrowing? why) => why is
        OfflineNarrowing.PositionChanged
        or OfflineNarrowing.NamingEnded
        or OfflineNarrowing.SettingsChanged;

    /// <summary>Whether a narrowing mark still stands: it was written and the
    /// device has not synced since it.</summary>
    public static bool MarkStands(DateTime? narrowedAtUtc, DateTime? lastSyncUtc)
        => narrowedAtUtc is { } at && (lastSyncUtc is not { } since || at > since);

    /// <summary>The device's clock minus ours: rounded to whole seconds and
    /// clamped into int range.</summary>
    public static int ClockSkewSeconds(DateTime signedAtUtc, DateTime nowUtc)
        => (int)Math.Clamp(Math.Round((signedAtUtc - nowUtc).TotalSeconds), -int.MaxValue, int.MaxValue);

    /// <summary>Whether the spread is worth saying to the approver.</summary>
    public static bool ClockSkewFlagged(int skewSeconds) => Math.Abs(skewSeconds) > ClockSkewFlagSeconds;

    /// <summary>The copy generation to record: the reported one when it is
    /// positive and the copy is sealed to the very key the device is pinned on
    /// now; otherwise none.</summary>
    public static int RecordedCopyGeneration(int reportedGeneration, string? copySealedTo, string? pinKeyThumbprint)
        => reportedGeneration > 0 && pinKeyThumbprint is not null
                                  && string.Equals(copySealedTo, pinKeyThumbprint, StringComparison.Ordinal)
            ? reportedGeneration
            : 0;

    /// <summary>Whether a sync may lift a suspension: the device would answer
    /// SUSPENDED, the session is the holder's own, the suspension has a date,
    /// and the session both started and was signed in after the suspension
    /// began.</summary>
    public static bool LiftsSuspension(
        OfflineDeviceStatus wouldAnswer, DateTime? suspendedAtUtc,
        bool holdersOwnSession,
        DateTime? sessionStartedUtc, DateTime? sessionSignedInUtc)
        => wouldAnswer == OfflineDeviceStatus.Suspended
           && holdersOwnSession
           && suspendedAtUtc is { } since
           && sessionStartedUtc is { } heardAfter && heardAfter > since
           && sessionSignedInUtc is { } signedIn
           && signedIn       > since;

    /// <summary>Midnight at the end of the NZ date, as UTC - the end of the
    /// last day anyone may work from under a key stopped that day.</summary>
    public static DateTime EndOfNzDayUtc(DateTime nzDate)
        => NzClock.ToUtc(nzDate.Date.AddDays(1));

    // ---- posture at approval --------------------------------------------

    /// <summary>A desktop may be approved only with a TPM 2.0 and disk
    /// protection on.</summary>
    public static bool PostureAllowsApproval(bool hasTpm2, DiskProtection disk)
        => hasTpm2 && disk == DiskProtection.On;

    /// <summary>A phone may be approved only with a hardware key and disk
    /// protection that is not off; "Unknown" counts as on.</summary>
    public static bool PhonePostureAllowsApproval(bool hardwareKey, DiskProtection disk)
        => hardwareKey && disk != DiskProtection.Off;

    // ---- deciders -------------------------------------------------------

    /// <summary>Who may decide: never a platform account; an administrator -
    /// by the Administers flag when given, else by a rank at system-admin
    /// level - or the organisation's privacy officer.</summary>
    public static (OfflineDecider? Who, Refusal? Refused) MayDecide(
        Decider who, int? privacyOfficerUserId)
    {
        // Platform accounts are turned away before any flag or rank is looked at, so they are
        // refused even when they carry administrator rank.
        if (who.IsSuperAdmin || who.IsPlatformAdmin)
        {
            return (null, Refusal.PlatformAccount);
        }

        // The ?? binds looser than ==, so an explicit Administers flag wins outright, and the rank
        // is consulted only when the flag is null.
        if (who.Administers ?? AuthorityLevelExtensions.FromRank(who.Rank) == AuthorityLevel.SystemAdmin)
        {
            return (OfflineDecider.Administrator, null);
        }

        if (privacyOfficerUserId is { } officer && officer == who.UserId)
        {
            return (OfflineDecider.PrivacyOfficer, null);
        }

        return (null, Refusal.NotADecider);
    }

    /// <summary>As MayDecide, but the device's own holder account is answered
    /// as the holder, with no decider and no refusal.</summary>
    public static (OfflineDecider? Who, bool IsHolder, Refusal? Refused) MayDecide(
        Decider who, int? privacyOfficerUserId, Guid? holderAccountId)
    {
        if (who.IsSuperAdmin || who.IsPlatformAdmin)
        {
            return (null, false, Refusal.PlatformAccount);
        }

        // An empty key is nobody.
        if (holderAccountId is { } holder && holder != Guid.Empty && holder == who.AccountId)
        {
            // The holder test runs before the decider test, so a holder who is also an
            // administrator is answered as the holder here, never as an administrator.
            return (null, true, null);
        }

        // Everyone other than the holder goes through the plain rule, including its
        // platform-account check.
        var (human, refused) = MayDecide(who, privacyOfficerUserId);
        return (human, false, refused);
    }

    /// <summary>Whether the holder may turn their own machine off: Active and
    /// Suspended only - never a BARRED machine.</summary>
    public static bool HolderMayTurnOff(OfflineDeviceStatus status)
        => status is OfflineDeviceStatus.Active or OfflineDeviceStatus.Suspended;

    /// <summary>Whether the holder may declare their own machine lost. Every
    /// status except an administrator's BARRED with LostOrStolen.</summary>
    public static bool HolderMayReportLost(OfflineDeviceStatus status, OfflineStatusReason reason)
        => status != OfflineDeviceStatus.Barred || reason != OfflineStatusReason.LostOrStolen;

    /// <summary>Whether a decider may widen a holder's reach - name a person
    /// onto their machine. The holder may not widen their own.</summary>
    public static (OfflineDecider? Who, Refusal? Refused) MayWiden(
        Decider who, int? privacyOfficerUserId,
        int holderUserId, Guid? holderAccountId)
    {
        var (human, refused) = MayDecide(who, privacyOfficerUserId);
        if (refused is not null)
        {
            return (default, refused);
        }

        // Either identity matches: the holder is caught by user id or by account id, even when
        // only one of the two lines up.
        if (who.UserId == holderUserId ||
            holderAccountId is { } account && account == who.AccountId)
        {
            // Only people who already passed MayDecide reach this point, so Holder always means an
            // eligible decider acting on their own machine.
            return (null, Refusal.Holder);
        }

        return (human, null);
    }

    /// <summary>As MayWiden, except that an administrator who is the holder may
    /// still approve when there is no other administrator and no privacy
    /// officer.</summary>
    public static (OfflineDecider? Who, Refusal? Refused) MayApprove(
        Decider who, int? privacyOfficerUserId,
        int holderUserId, Guid? holderAccountId,
        bool otherAdministrator)
    {
        var (human, refused) = MayWiden(who, privacyOfficerUserId, holderUserId, holderAccountId);
        // The exception applies only to an administrator holder. A privacy officer holder stays
        // refused, and so does anyone who would not be an administrator under MayDecide.
        if (refused == Refusal.Holder && !otherAdministrator &&
            privacyOfficerUserId is null &&
            MayDecide(who, privacyOfficerUserId).Who == OfflineDecider.Administrator)
        {
            // This is the lone administrator with no privacy officer, so nobody else could ever
            // approve the machine.
            return (OfflineDecider.Administrator, null);
        }

        return (human, refused);
    }

    /// <summary>Whether the named holder is the approver's own user or
    /// account.</summary>
    public static bool ApprovesOwn(Decider who, int holderUserId, Guid? holderAccountId)
        => who.UserId == holderUserId
           || holderAccountId is { } account && account == who.AccountId;

    /// <summary>A decision taken with the device's key: refused for a platform
    /// account and for a decider who holds no key.</summary>
    public static Refusal? MayDecideByKey(
        Decider who, bool holdsKey)
    {
        // A null decider throws here instead of being read as "not a platform account".
        ArgumentNullException.ThrowIfNull(who);

        if (who.IsSuperAdmin || who.IsPlatformAdmin)
        {
            return Refusal.PlatformAccount;
        }

        // Checked after the platform test, so a platform account is told PlatformAccount even when
        // it has no key.
        if (!holdsKey)
        {
            return Refusal.NoKey;
        }

        return null;
    }

    /// <summary>Restoring passes the widening rule and is an administrator's
    /// alone.</summary>
    public static (OfflineDecider? Who, Refusal? Refused) MayRestore(
        Decider who, int? privacyOfficerUserId,
        int holderUserId, Guid? holderAccountId)
    {
        var (human, refused) = MayWiden(who, privacyOfficerUserId, holderUserId, holderAccountId);
        if (refused is not null)
        {
            return (null, refused);
        }

        // A privacy officer passes the widening rule but is still refused restoring.
        if (human != OfflineDecider.Administrator)
        {
            return (null, Refusal.AdministratorOnly);
        }

        return (human, null);
    }

    // ---- reported names -------------------------------------------------

    /// <summary>The machine name trimmed, or null when it is empty, too long or
    /// holds control characters.</summary>
    public static string? CleanMachineName(string? name)
    {
        var trimmed = name?.Trim();
        // The length and control checks run on the trimmed text. Input that is only whitespace
        // becomes empty and gives null, and surrounding spaces do not count toward the limit.
        return string.IsNullOrEmpty(trimmed) || trimmed.Length > MachineNameMax || trimmed.Any(char.IsControl)
            ? null
            : trimmed;
    }

    /// <summary>The client version trimmed, or null when it is empty, too long
    /// or holds control characters.</summary>
    public static string? CleanClientVersion(string? version)
    {
        var trimmed = version?.Trim();
        // This follows the same rule as machine names, with the shorter limit.
        return string.IsNullOrEmpty(trimmed) || trimmed.Length > ClientVersionMax || trimmed.Any(char.IsControl)
            ? null
            : trimmed;
    }

    /// <summary>A device's answer, and whether it is to be stored.</summary>
    public sealed record Verdict(OfflineDeviceStatus Status, OfflineStatusReason Reason, bool Store);

    /// <summary>The person asking to decide.</summary>
    public sealed record Decider(
        int UserId, Guid AccountId, int Rank,
        bool IsSuperAdmin, bool IsPlatformAdmin,
        bool? Administers = null);

    /// <summary>
    /// These are refusal reasons for deciding. They are separate from OfflineStatusReason, which is
    /// stored with a device.
    /// </summary>
    public enum Refusal
    {
        PlatformAccount,
        NotADecider,
        Holder,
        Namer,
        AdministratorOnly,
        NoKey,
    }
}
