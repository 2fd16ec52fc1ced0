using Raldalio.Application.DTOs.Management;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.AppFeedback;
using Raldalio.Client.Modules;
using Raldalio.Client.Offline.Copy;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Offline;
using Raldalio.Core.Time;
using EvtaRel.UI.Services.OfflineSignIn;

namespace EvtaRel.UI.Settings;

/// <summary>
/// Words and pure answers for this computer's offline section on the personal
/// security page, and for the list of the user's offline computers.
/// </summary>
public static class ThisComputerOfflineWording
{
    /// <summary>The section's heading.</summary>
    public const string Label = "Offline access";

    /// <summary>The section's role — what it is and whom it is for.</summary>
    public const string Intro =
        "A PIN lets you sign in to this computer with no connection, using a copy of your work held on this disk. Both belong to this machine only.";

    /// <summary>Said when Windows gave no answer about this computer's readiness.</summary>
    public const string ReadinessNotRead = "Windows did not say whether this computer is ready.";

    /// <summary>First offline-sign-in setup CTA: on first setup.</summary>
    public const string SetUp = "Set up offline sign-in";

    /// <summary>First offline-sign-in CTA, in progress.</summary>
    public const string SettingUp = "Setting up…";

    /// <summary>Why no setup button is offered: the organisation's switch is off.</summary>
    public const string OrganisationOff =
        "Offline access is switched off for your organisation, so offline sign-in cannot be set up on this computer.";

    /// <summary>Choosing-a-PIN prompt title at first setup.</summary>
    public const string ChooseTitle = "Choose your offline PIN";

    /// <summary>Choosing-a-PIN prompt title on a change.</summary>
    public const string ChangeTitle = "Choose a new offline PIN";

    /// <summary>
    /// The prompt's aside on a change.
    /// </summary>
    public const string ChangeNote =
        "The new PIN replaces the old one on this computer. The offline copy is made again at the next sync.";

    /// <summary>The prompt's commit button, on a change and at first setup alike.</summary>
    public const string SetPin = "Set PIN";

    /// <summary>No PIN can be checked against the holder's birth date at all.</summary>
    public const string HolderNotRead =
        "Your own record could not be read just now, so a PIN cannot be checked against your birth date and phone numbers. Try again.";

    /// <summary>The Windows gate did not open.</summary>
    public const string NoPinWindow = "The PIN window could not open. Try again.";

    /// <summary>The on-demand check's button.</summary>
    public const string CheckNow = "Check now";

    /// <summary>On-demand check, in flight.</summary>
    public const string Checking = "Checking…";

    /// <summary>It asked, and this computer could not read its own record.</summary>
    public const string EnrolmentNotRead =
        "This computer's offline record could not be read just now. Try again later.";

    /// <summary>The offline-copy section's heading once a PIN is set.</summary>
    public const string PinIsSet = "PIN is set";

    /// <summary>The change-PIN button.</summary>
    public const string Change = "Change";

    /// <summary>The offline-copy section's parameter headings.</summary>
    public const string LastSynced = "Last synced";
    /// <summary>
    /// Row labels for the copy details, shown as a group. NotYet stands in for a value that does
    /// not exist yet.
    /// </summary>
    public const string CopyOnThisDisk = "Copy on this disk";
    public const string UsableUntil = "Usable until";
    public const string WaitingToSend = "Waiting to send";
    public const string NotYet = "Not yet";

    /// <summary>The sync button.</summary>
    public const string SyncNow = "Sync now";

    /// <summary>Sync, in flight.</summary>
    public const string Syncing = "Syncing…";

    /// <summary>The removal section's heading — the section's risk, said first.</summary>
    public const string RiskLabel = "Removes work from this computer";

    /// <summary>What both of this section's buttons actually do, and what neither does.</summary>
    public const string RiskLead =
        "Both of these delete the copy on this disk. Neither touches the server, and neither can be undone from here.";

    /// <summary>Its two buttons' headings.</summary>
    public const string RemoveTitle = "Remove the PIN and the offline copy";
    public const string Remove = "Remove";
    public const string ClearTitle = "Clear the offline copy";
    public const string Clear = "Clear";

    /// <summary>Each button's confirmation, and the button that backs out of it.</summary>
    public const string ConfirmRemove =
        "Remove the PIN and the offline copy from this computer? This cannot be undone from here.";

    /// <summary>
    /// The confirm text repeats the irreversibility from RiskLead, because the confirm may be read
    /// on its own.
    /// </summary>
    public const string ConfirmClear = "Delete the offline copy on this computer? This cannot be undone from here.";
    public const string Cancel = "Cancel";

    /// <summary>Clear, as the service reports it.</summary>
    public const string Cleared =
        "The offline copy is deleted. The next sync makes a new one.";

    /// <summary>
    /// Shown when a clear deleted only part of the copy, so the user is sent back to the same
    /// button.
    /// </summary>
    public const string NotCleared =
        "The offline copy could not all be deleted just now. Try Clear again.";

    // Administering this user's offline computers.

    /// <summary>The section's heading. Plural, because this is every computer the user registered.</summary>
    public const string YourComputers = "Your computers";

    /// <summary>What the section is for.</summary>
    public const string YourComputersNote =
        "Every computer you have registered for offline access in this organisation. If one is lost or stolen, report it here from any computer.";

    /// <summary>
    /// These two keep an empty list apart from a failed load, so a load failure never reads as
    /// having no computers.
    /// </summary>
    public const string NoComputers = "You have not registered a computer for offline access.";
    public const string ComputersNotLoaded = "Your computers could not be loaded just now.";

    /// <summary>The two review actions and the notice when one fails.</summary>
    public const string TurnOff = "Turn off";

    /// <summary>
    /// The review actions act on another computer by name. DecisionFailed is their shared failure
    /// notice.
    /// </summary>
    public const string ReportLost = "Report lost or stolen";
    public const string DecisionFailed = "That did not go through. Try again.";

    /// <summary>The lead of the choosing-a-PIN prompt.</summary>
    public static string ChooseLead { get; } =
        "Use 5 digits, then type them again. The same digit five times, counting up or down, and the commonest PINs such as 13579 are not accepted.";

    /// <summary>
    /// The one line saying whether this computer is ready for offline access.
    /// </summary>
    public static string ReadinessLine(ReadinessLine line)
    {
        // Recall is shown on both branches, so the line always reports it whether or not the floor
        // is met.
        return line.MeetsFloor
            ? "This computer has the security chip and the disk protection that offline access needs. Windows Recall: " + line.Recall + "."
            : "You can still set it up, but approval is refused until this computer is ready. Ask IT. Windows Recall: " + line.Recall + ".";
    }

    /// <summary>
    /// Unknown values map to "Not known" rather than throwing, since statuses come from the server.
    /// </summary>
    public static string StatusTitle(OfflineDeviceStatus status)
        => status switch
        {
            OfflineDeviceStatus.Pending => "Waiting for approval",
            OfflineDeviceStatus.Active => "Approved",
            OfflineDeviceStatus.Suspended => "Suspended",
            OfflineDeviceStatus.Withdrawn => "Turned off",
            OfflineDeviceStatus.Barred => "Barred",
            _ => "Not known",
        };

    /// <summary>What the status means, followed by the reason when one is known.</summary>
    public static string StatusLine(OfflineDeviceStatus status, string? reason)
    {
        var what = status switch
        {
            OfflineDeviceStatus.Pending => "Another administrator, or the privacy officer, needs to approve it before the offline copy is made.",
            OfflineDeviceStatus.Active => "You can sign in on this computer with your PIN when Raldalio cannot be reached.",
            OfflineDeviceStatus.Suspended => "Offline sign-in is off here until you next sign in with your password.",
            OfflineDeviceStatus.Withdrawn => "Offline access is turned off on this computer and its offline copy is removed. It needs approving again before it works.",
            OfflineDeviceStatus.Barred => "Offline sign-in is off on this computer, and its offline copy and PIN are erased. Only an administrator can restore it.",
            _ => "Raldalio has not said where this computer stands.",
        };

        // The reason is added only when Reason recognises it. An unknown reason leaves just the
        // status sentence, with no trailing space.
        var because = Reason(reason);
        return because is null ? what : what + " " + because;
    }

    /// <summary>
    /// The server's reason, said in words, or null when it is not one this build knows.
    /// </summary>
    public static string? Reason(string? reason)
    {
        // A null or unknown reason gives null, so callers leave the reason out. IsDefined is
        // needed because TryParse also accepts numeric text: "42" parses to an undefined value and
        // would otherwise fall through to the default arm.
        if (!Enum.TryParse(reason, true, out OfflineStatusReason parsed) || !Enum.IsDefined(parsed))
        {
            return null;
        }

        return parsed switch
        {
            OfflineStatusReason.Restored => "An administrator restored it.",
            OfflineStatusReason.TurnedOffByAdministrator => "An administrator turned it off.",
            OfflineStatusReason.TurnedOffByHolder => "You turned it off.",
            OfflineStatusReason.KeyRemoved => "You no longer have Use offline access.",
            OfflineStatusReason.SuspendedByAdministrator => "An administrator suspended it.",
            OfflineStatusReason.ResumedAtSignIn => "It came back on when you signed in.",
            OfflineStatusReason.LostOrStolen => "It was reported lost or stolen.",
            OfflineStatusReason.BarredByAdministrator => "An administrator barred it.",
            OfflineStatusReason.AccountSwitchedOff => "Your sign-in is switched off.",
            OfflineStatusReason.MembershipRemoved => "You are no longer a member of this organisation.",
            OfflineStatusReason.OrganisationInactive => "The organisation is not active.",
            OfflineStatusReason.NoProfile => "Your sign-in has no record in this organisation.",
            OfflineStatusReason.Deactivated => "Your record is deactivated.",
            OfflineStatusReason.Terminated => "A termination is recorded for you.",
            OfflineStatusReason.TerminationDatePassed => "Your termination date has passed.",
            OfflineStatusReason.SignInHeld => "Your sign-in is on hold.",
            OfflineStatusReason.DesktopAccessOff => "Your desktop access is off.",
            OfflineStatusReason.PlatformAccount => "A Brightwater platform account cannot use offline access.",
            OfflineStatusReason.OfflineSwitchedOff => "Offline access is switched off for the organisation.",
            OfflineStatusReason.PhoneTakenOff => "The phone was taken off Raldalio.",
            _ => null,
        };
    }

    /// <summary>
    /// When the server was last asked about this computer.
    /// </summary>
    public static string LastChecked(DateTime? checkedAtUtc, DateTimeOffset now)
        => checkedAtUtc is { } at
            ? "Last checked " + OfflineSignInWording.When(Utc(at), now) + "."
            : "Not checked yet.";

    /// <summary>
    /// A null result means the caller shows no message. Only Answered gives null here.
    /// </summary>
    public static string? CheckSaid(DeviceCheckEnding ending)
        => ending switch
        {
            // Never shown: the answer is the statement.
            DeviceCheckEnding.Answered => null,
            DeviceCheckEnding.NotComplete => "Raldalio did not answer in time. Try again in a minute.",
            DeviceCheckEnding.Refused => "Raldalio did not take the check just now. Try again later.",
            DeviceCheckEnding.NoSuchRoute =>
                "Raldalio does not know this computer, or offline access is switched off for the organisation.",
            DeviceCheckEnding.NoDeviceKey =>
                "This computer's security key is missing, so it cannot be checked. Remove the PIN and the offline copy, then set up offline sign-in again.",
            DeviceCheckEnding.NotSigned => "The security chip could not sign the check just now. Try again in a minute.",
            _ => "The check did not finish. Try again.",
        };

    /// <summary>The five digits, and the pause every failure on this computer shares.</summary>
    public static string PinLine(PinTryPolicy policy)
        => $"5 digits. After {policy.PauseFrom} wrong tries the PIN pauses; {policy.EraseAt} erases the offline copy. Waiting changes are kept.";

    /// <summary>
    /// How large what is on disk is, and whose.
    ///
    /// Under a megabyte it is given in kilobytes, never less than one, so a
    /// small copy does not read as zero.
    /// </summary>
    public static string CopySize(CopyOnDisk copy)
    {
        ArgumentNullException.ThrowIfNull(copy);
        // Generation zero or below means nothing is on disk. Bytes and People are then not read,
        // so this returns a bare "None" and not "0 KB · 0 people".
        if (copy.Generation <= 0)
        {
            return "None";
        }

        // The KB/MB cutoff is 1 MiB. 100 bytes rounds to 0 but shows "1 KB"; 1536 bytes is "2 KB";
        // 1572864 bytes is "1.5 MB". Values just under the cutoff can still show "1024 KB".
        var size = copy.Bytes < 1024L * 1024
            ? $"{Math.Max(1, (int)Math.Round(copy.Bytes / 1024.0))} KB"
            : $"{copy.Bytes / (1024.0 * 1024):0.#} MB";
        return $"{size} · {copy.People} {(copy.People == 1 ? "person" : "people")}";
    }

    /// <summary>
    /// The expiry instant, with the whole days left when there is at least one.
    ///
    /// Computed as a <i>span</i> rather than a calendar difference, so the same
    /// delta gives the same number whatever hour the user reads it at.
    /// </summary>
    public static string UsableUntilValue(DateTime usableUntilUtc, DateTimeOffset now)
    {
        // The server value is relabelled as UTC, not converted. It must already be UTC, or the
        // expiry shifts by the local offset.
        var until = Utc(usableUntilUtc);
        // Expiry at exactly now already counts as ran out.
        if (until <= now)
        {
            return "Ran out " + Stamp(until, now);
        }

        // The value is floored, so 36 hours left shows "1 day" and 23 hours shows no day count at
        // all, only the stamp.
        var days = (int)Math.Floor((until - now).TotalDays);
        return days < 1
            ? Stamp(until, now)
            : $"{Stamp(until, now)} · {days} {(days == 1 ? "day" : "days")}";
    }

    /// <summary>
    /// What is waiting to go back to the server.
    ///
    /// "None", never "0" — and never a blank.
    /// </summary>
    public static string Waiting(int waiting)
        => waiting switch
        {
            <= 0 => "None",
            1 => "1 change",
            _ => $"{waiting} changes",
        };

    /// <summary>
    /// What a sync came to, in the page's own words.
    /// </summary>
    public static string SyncSaid(CopyRefreshOutcome outcome)
    {
        ArgumentNullException.ThrowIfNull(outcome);
        return outcome.Ending switch
        {
            CopyRefreshEnding.Passed => "Synced just now.",
            CopyRefreshEnding.Busy => "Raldalio is busy. Try again in a minute.",
            CopyRefreshEnding.Switched => "Offline copies are switched off for your organisation.",
            CopyRefreshEnding.Reissue or CopyRefreshEnding.Gone =>
                "Raldalio needs to hear from this computer again first. Sign out, sign in again, then sync.",
            CopyRefreshEnding.TooOld or CopyRefreshEnding.Locked =>
                "This version cannot make the offline copy. Update Raldalio, then sync.",
            CopyRefreshEnding.Skipped => outcome.Skip switch
            {
                CopyRefreshSkip.Concurrent => "A sync is already running.",
                CopyRefreshSkip.NotApproved => "The copy syncs once this computer is approved.",
                CopyRefreshSkip.FreeSpace => "This computer has less than 200 MB free, so the copy was not synced.",
                CopyRefreshSkip.Superseded => "Raldalio has not heard about your new PIN yet. Sign out, sign in again, then sync.",
                CopyRefreshSkip.Open => "The offline copy is open, so it was not synced.",
                _ => "The copy was not synced just now. It syncs by itself later.",
            },
            _ => "The copy did not sync just now. It tries again by itself.",
        };
    }

    /// <summary>What removing the PIN and the copy costs.</summary>
    public static string RemoveLine(int waiting)
        => "Offline sign-in stops working on this computer until you set a PIN again. " + StillSend(waiting);

    /// <summary>What clearing the copy costs.</summary>
    public static string ClearLine(int waiting)
        => "Deletes the copy. " + StillSend(waiting);

    /// <summary>
    /// Zero or negative counts get the plural-free wording, so the text never says "0 changes".
    /// </summary>
    public static string StillSend(int waiting)
        => waiting switch
        {
            <= 0 => "Changes waiting to send are kept.",
            1 => "The 1 change waiting to send still sends.",
            _ => $"The {waiting} changes waiting to send still send.",
        };

    /// <summary>
    /// What a removal came to, in the page's own words.
    /// </summary>
    public static string Removed(OfflineRemovalOutcome outcome)
    {
        // The discard arms are tried in order, so the chip-key message wins over the generic one
        // whenever the PIN key was not deleted.
        ArgumentNullException.ThrowIfNull(outcome);
        return outcome.Ending switch
        {
            OfflineRemovalEnding.Removed =>
                "The PIN and the offline copy are removed from this computer. Set up offline sign-in again to use it here.",
            OfflineRemovalEnding.Barred =>
                "This computer is barred, so it keeps its offline record until an administrator restores it. Nothing was removed.",
            OfflineRemovalEnding.CouldNotRead =>
                "This computer's offline record could not be read just now. Nothing was removed. Try again.",
            _ when !outcome.PinKeyDeleted =>
                "The PIN could not be removed from this computer's security chip just now. Try Remove again. If it keeps happening, ask IT.",
            _ => "Not everything could be removed just now. Try Remove again.",
        };
    }

    /// <summary>
    /// A machine's name in the user's words, marking the one the page is about.
    /// </summary>
    public static string ComputerName(string machineName, bool thisOne)
        => thisOne ? machineName + " (this computer)" : machineName;

    /// <summary>
    /// One machine's working state, its reason, and when Raldalio last had word from it.
    /// </summary>
    public static string ComputerLine(OfflineDeviceStatus? status, string? reason, DateTime? lastCheckUtc, DateTimeOffset now)
    {
        // Capacity is 3 because there is the status, an optional reason and the check-in line. A
        // null status still gives a "Not known." lead-in.
        var parts = new List<string>(3) { (status is { } known ? StatusTitle(known) : "Not known") + "." };
        if (Reason(reason) is { } because)
        {
            parts.Add(because);
        }

        // The check-in part is always added, so the line never ends on the status or the reason
        // alone.
        parts.Add(lastCheckUtc is { } at
            ? "Last checked in " + OfflineSignInWording.When(Utc(at), now) + "."
            : "Not checked in yet.");
        return string.Join(" ", parts);
    }

    /// <summary>The confirmation for turning a machine off.</summary>
    public static string ConfirmTurnOff(string machineName)
        => "Turn off offline access on " + machineName + "? Its offline copy is removed the next time it checks in, and it needs approving again before it works.";

    /// <summary>The confirmation for reporting a machine lost.</summary>
    public static string ConfirmReportLost(string machineName)
        => "Report " + machineName + " lost or stolen? Offline sign-in stops on it at once. Its offline copy and PIN are erased the next time it checks in, and only an administrator can restore it.";

    /// <summary>The notice once a machine has been turned off.</summary>
    public static string TurnedOff(string machineName)
        => "Offline access is turned off on " + machineName + ".";

    /// <summary>The notice once a machine has been reported lost.</summary>
    public static string ReportedLost(string machineName)
        => machineName + " is reported lost or stolen.";

    /// <summary>
    /// The offline-sign-in line for the support page: not offered, not set up,
    /// or the status with when the copy last synced.
    /// </summary>
    public static string SupportLine(bool shown, OfflineDeviceStatus? status, DateTime? lastSyncedUtc, DateTimeOffset now)
    {
        // The order matters. Not offered outranks not set up, which outranks a status, because a
        // null status is only meaningful once the section is shown.
        if (!shown)
        {
            return "Offline sign-in: not offered here";
        }

        if (status is not { } known)
        {
            return "Offline sign-in: not set up on this computer";
        }

        // The title is lowercased so it reads mid-sentence after the colon, for example "Offline
        // sign-in: waiting for approval".
        var line = "Offline sign-in: " + StatusTitle(known).ToLowerInvariant();
        return lastSyncedUtc is { } at
            ? line + ", copy synced " + Stamp(Utc(at), now)
            : line;
    }

    /// <summary>
    /// An instant in New Zealand time, named by where on the calendar it falls:
    /// "Today", "Yesterday" or "Tomorrow" where they are true, a weekday and
    /// date beyond that.
    /// </summary>
    /// <remarks>
    /// Compared by calendar date rather than by hours.
    /// </remarks>
    public static string Stamp(DateTimeOffset at, DateTimeOffset now)
    {
        // Both instants go to NZ time before their dates are compared. 23:50 today against 00:10
        // tomorrow reads "Tomorrow" although only 20 minutes apart, and 00:10 against 23:50 the
        // same day reads "Today".
        var local = NzClock.ToNz(at.UtcDateTime);
        var nowLocal = NzClock.ToNz(now.UtcDateTime);
        var time = NzStamp.Clock(local);
        // A difference of two or more days in either direction falls back to weekday and date. The
        // NZ culture is used so the names do not depend on the machine's locale.
        return (local.Date - nowLocal.Date).Days switch
        {
            0 => "Today, " + time,
            -1 => "Yesterday, " + time,
            1 => "Tomorrow, " + time,
            _ => local.ToString("ddd d MMM", NzCulture.Nz) + ", " + time,
        };
    }

    /// <summary>A server instant, carried to the offset the comparison needs.</summary>
    private static DateTimeOffset Utc(DateTime utc) => new(DateTime.SpecifyKind(utc, DateTimeKind.Utc));
}
