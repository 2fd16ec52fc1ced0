using Raldalio.Client;
using Raldalio.Core.Offline;

namespace EvtaRel.UI.Admin;

/// <summary>
/// What the offline computers list says, sorts by and asks before doing, kept where a
/// test can reach it. The page holds the list, the buttons and what an action has to
/// ask, and nothing else.
///
/// The reasons here are worded for the people who hold the keys, not how they were
/// written to the log. A reason that only repeats how the computer came to be in its
/// status reads as nothing.
/// </summary>
public static class OfflineComputerRules
{
    /// <summary>How long a note on an action may be.</summary>
    public const int ReasonMax = 500;

    /// <summary>
    /// The two things Raldalio reads about a phone's secure hardware, one phrase for
    /// each, used wherever a phone's readiness is worded.
    /// </summary>
    public const string PhoneNoSecureHardware = "its PIN check is not kept in secure hardware";

    /// <summary>
    /// PhoneReadiness joins this with PhoneNoSecureHardware using "and", so it is worded to follow
    /// that phrase.
    /// </summary>
    public const string PhoneStorageUnencrypted = "its storage is reported unencrypted";

    /// <summary>The caption over the note box, marked optional so nobody is held up by it.</summary>
    public const string ReasonLabel = "Why? (optional)";

    /// <summary>The State of an approve or a restore aimed at its own computer, which they may not do.</summary>
    public const string HolderDecides = "HOLDER_DECIDES";

    /// <summary>The State of the same name in the API, kept as a constant so it is compared by name.</summary>
    public const string NotADecider = "NOT_A_DECIDER";

    /// <summary>
    /// Failure picks this for any action other than Restore that comes back as HolderDecides.
    /// </summary>
    public const string OwnComputerApprove = "You cannot approve your own computer. Another administrator or the privacy officer must approve it.";

    public const string OwnComputerRestore = "You cannot restore your own computer. Another administrator must restore it.";

    /// <summary>The Settings switch is off, so the whole view is told that rather than shown empty.</summary>
    public const string SwitchedOffTitle = "Offline sign-in is off for this organisation";

    public const string SwitchedOffNote = "No computer can be registered, and none is listed, until it is turned on in the Settings view.";

    /// <summary>This account is not among the deciders, so the wording names them.</summary>
    public const string NotADeciderTitle = "Only an administrator or the privacy officer can see these";

    public const string NotADeciderNote = "Only an administrator or the organisation's privacy officer can see and approve the computers registered for offline sign-in.";

    /// <summary>What the Usable until column means.</summary>
    public const string UsableUntilNote = "Usable until: the copy opens offline with the PIN until then, and moves forward each time the computer reaches Raldalio.";

    /// <summary>Nothing is filtered out and nothing has ever been registered.</summary>
    public const string EmptyTitle = "No computers registered";

    public const string EmptyNote = "A computer appears here when somebody whose position has Sign in offline registers it in Settings › This computer.";

    /// <summary>Something is registered, but the filter hides all of it.</summary>
    public const string AllHiddenNote = "Every computer here is turned off or barred. Show them with the switch above.";

    public const string Never = "Never";

    public const string NotApproved = "Not approved";

    /// <summary>
    /// A computer that is listed but may not open offline yet. "Not approved" reads as
    /// though a decision had been made against it, which is the one word this view must
    /// not imply.
    /// </summary>
    public const string NoLimit = "Not set yet";

    /// <summary>
    /// The status as it was written, or nothing when the text is not one this release
    /// understands.
    /// </summary>
    public static OfflineDeviceStatus? StatusOf(string? status) =>
        Enum.TryParse<OfflineDeviceStatus>(status, true, out var value) && Enum.IsDefined(value) ? value : null;

    /// <summary>The reason as it was written, or nothing when the text is not one this release understands.</summary>
    public static OfflineStatusReason? ReasonOf(string? reason) =>
        Enum.TryParse<OfflineStatusReason>(reason, true, out var value) && Enum.IsDefined(value) ? value : null;

    /// <summary>A status read as a workstation would read it.</summary>
    public static string StatusWord(string? status) => StatusOf(status) switch
    {
        OfflineDeviceStatus.AwaitingApproval => "Waiting for approval",
        OfflineDeviceStatus.Approved => "Approved",
        OfflineDeviceStatus.Suspended => "Suspended",
        OfflineDeviceStatus.TurnedOff => "Turned off",
        OfflineDeviceStatus.Barred => "Barred",
        _ => status ?? string.Empty
    };

    /// <summary>
    /// A reason a person might want to read, or nothing for a reason that is not one.
    /// Never a half-made sentence with nowhere to put it.
    /// </summary>
    public static string? ReasonWord(string? reason) => ReasonOf(reason) switch
    {
        OfflineStatusReason.RestoredByHolder or OfflineStatusReason.RegisterAgainWhilePending => null,
        OfflineStatusReason.RestoredByAdmin => "Restored by an administrator",
        OfflineStatusReason.HolderDeactivated => "Turned off by an administrator",
        OfflineStatusReason.HolderTurnedOff => "Turned off by the person who uses it",
        OfflineStatusReason.HolderLostEligibility => "Their position no longer has Sign in offline",
        OfflineStatusReason.FreshPasswordSignIn => "By an administrator, until they next sign in with their password",
        OfflineStatusReason.FreshPasswordComputerReactivated => "Back on after they signed in with their password",
        OfflineStatusReason.HolderBarred => "Reported lost or stolen",
        OfflineStatusReason.ComputerBarred => "Barred by an administrator",
        OfflineStatusReason.LoginDisabled => "Their Raldalio account is switched off",
        OfflineStatusReason.NoLongerACompanyUser => "They no longer belong to this organisation",
        OfflineStatusReason.CompanyOffboarded => "This organisation is not active",
        OfflineStatusReason.NoPersonLink => "They have no record in this organisation",
        OfflineStatusReason.WorkspaceDeactivated => "Their record is deactivated",
        OfflineStatusReason.WorkspaceLeft => "They have left the organisation",
        OfflineStatusReason.WorkspaceDeparted => "Their last day has passed",
        OfflineStatusReason.WorkspaceOnHold => "Their sign-in is on hold",
        OfflineStatusReason.DesktopLoginDisabled => "Desktop access is off for them in Admin › Logins",
        OfflineStatusReason.SupportAccount => "An Raldalio support account never signs in offline",
        OfflineStatusReason.OfflineDisabled => "Offline sign-in is off for the organisation",
        OfflineStatusReason.DeviceWiped => "The phone was taken off Raldalio",
        _ => null
    };

    /// <summary>What does not need showing first: a turned off or barred computer is shown only when asked for.</summary>
    public static bool HiddenByDefault(string? status) => StatusOf(status) is
        OfflineDeviceStatus.TurnedOff or OfflineDeviceStatus.Barred;

    /// <summary>
    /// The statuses in the order they are written in, so a newly waiting computer is never
    /// walked past on the row above it, and a status this build does not know sorts at the
    /// end.
    /// </summary>
    public static int StatusOrder(string? status) => StatusOf(status) switch
    {
        OfflineDeviceStatus.AwaitingApproval => 0,
        OfflineDeviceStatus.Approved => 1,
        OfflineDeviceStatus.Suspended => 2,
        OfflineDeviceStatus.TurnedOff => 3,
        OfflineDeviceStatus.Barred => 4,
        _ => 5
    };

    /// <summary>
    /// A computer counts as ready only when Windows has said BitLocker is on and a TPM 2.0
    /// chip is present.
    /// </summary>
    public static bool IsReady(bool hasTpm2, string? diskProtection) =>
        hasTpm2 && string.Equals(diskProtection, "On", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A phone counts as ready when its PIN check is held in secure hardware and its
    /// storage is not reported unencrypted. Undetermined storage stays approvable on a
    /// phone.
    /// </summary>
    public static bool IsPhoneReady(bool hardwareKey, string? diskProtection) =>
        hardwareKey && !string.Equals(diskProtection, "Off", StringComparison.OrdinalIgnoreCase);

    /// <summary>Whether a phone can be approved, and if not, what is missing.</summary>
    public static string PhoneReadiness(bool hardwareKey, string? diskProtection)
    {
        // The same test as IsPhoneReady runs first, so the list below only records what failed.
        // Storage that is unknown or blank is never added to it.
        if (IsPhoneReady(hardwareKey, diskProtection)) return "Ready";

        // There are at most two reasons, one for each check below.
        var missing = new List<string>(2);
        if (!hardwareKey) missing.Add(PhoneNoSecureHardware);
        if (string.Equals(diskProtection, "Off", StringComparison.OrdinalIgnoreCase))
            missing.Add(PhoneStorageUnencrypted);

        // When only one check failed, the join gives just that phrase, for example "its storage is
        // reported unencrypted".
        return EvtaRel.UI.Services.OfflineSignIn.ReadinessWording.NotReady(string.Join(" and ", missing));
    }

    /// <summary>How the signing badge describes whatever is signing.</summary>
    public static string KindWord(bool isPhone) => isPhone ? "Phone" : "Computer";

    /// <summary>Whether a computer can be approved, and if not, what is missing. <see cref="OfflineComputerRules.IsReady"/> is what decides it.</summary>
    public static string Readiness(bool hasTpm2, string? diskProtection)
    {
        // The disk protection text must be exactly "On", in any case. Anything else, blank
        // included, counts as not ready.
        if (IsReady(hasTpm2, diskProtection)) return "Ready";

        var missing = new List<string>(2);
        if (!hasTpm2) missing.Add("no TPM 2.0 security chip was found");
        // Text that does not parse, or is a number not in DiskProtection, is treated as Unknown,
        // so a missing report is worded and never passed over.
        var mode = Enum.TryParse<DiskProtection>(diskProtection, true, out var parsed) && Enum.IsDefined(parsed) ? parsed : DiskProtection.Unknown;
        // Any mode not named below, including one that counts as on, adds nothing. That leaves
        // only the TPM reason when the chip is missing.
        switch (mode)
        {
            case DiskProtection.Off: missing.Add("BitLocker is off"); break;
            case DiskProtection.Suspended: missing.Add("BitLocker protection is suspended"); break;
            case DiskProtection.Unknown: missing.Add("Windows did not say whether BitLocker is on"); break;
        }

        // When both checks fail, the two reasons join as, for example, "no TPM 2.0 security chip
        // was found and BitLocker is off".
        return EvtaRel.UI.Services.OfflineSignIn.ReadinessWording.NotReady(string.Join(" and ", missing));
    }

    /// <summary>The actions a computer in this status may be offered, in the order they are shown.</summary>
    public static IReadOnlyList<OfflineComputerAction> ActionsFor(string? status) => StatusOf(status) switch
    {
        OfflineDeviceStatus.AwaitingApproval => [OfflineComputerAction.Approve, OfflineComputerAction.Refuse],
        OfflineDeviceStatus.Approved => [OfflineComputerAction.Suspend, OfflineComputerAction.TurnOff, OfflineComputerAction.LostOrStolen],
        OfflineDeviceStatus.Suspended => [OfflineComputerAction.Restore, OfflineComputerAction.TurnOff],
        OfflineDeviceStatus.TurnedOff => [OfflineComputerAction.Approve],
        OfflineDeviceStatus.Barred => [OfflineComputerAction.Restore],
        _ => []
    };

    /// <summary>The label on a row button, and a phrase on a message.</summary>
    public static string Label(OfflineComputerAction action) => action switch
    {
        OfflineComputerAction.Approve => "Approve",
        OfflineComputerAction.Refuse => "Refuse",
        OfflineComputerAction.Suspend => "Suspend",
        OfflineComputerAction.TurnOff => "Turn off",
        OfflineComputerAction.LostOrStolen => "Lost or stolen",
        OfflineComputerAction.Restore => "Restore",
        _ => action.ToString()
    };

    /// <summary>"Suspend …" and so on: the action, the machine and, when there is one, the person.</summary>
    public static string ActionName(OfflineComputerAction action, string machine, string holder) =>
        Label(action) + " " + machine + (string.IsNullOrWhiteSpace(holder) ? string.Empty : " for " + holder);

    /// <summary>
    /// These are the actions that stop offline sign-in or restrict a device. Each one is asked
    /// about before it is carried out.
    /// </summary>
    public static bool Stops(OfflineComputerAction action) => action is
        OfflineComputerAction.Refuse or OfflineComputerAction.Suspend or OfflineComputerAction.TurnOff or OfflineComputerAction.LostOrStolen;

    /// <summary>
    /// Whether an action pauses to ask first: anything that stops offline sign-in or
    /// restricts a device, and the restore that lifts a bar. An approve and an ordinary
    /// restore open nothing.
    /// </summary>
    public static bool Asks(OfflineComputerAction action, string? status) =>
        Stops(action) || (action == OfflineComputerAction.Restore && StatusOf(status) == OfflineDeviceStatus.Barred);

    public static string AskTitle(OfflineComputerAction action, string machine) => action switch
    {
        OfflineComputerAction.Refuse => "Refuse " + machine + "?",
        OfflineComputerAction.Suspend => "Suspend " + machine + "?",
        OfflineComputerAction.TurnOff => "Turn off offline sign-in on " + machine + "?",
        OfflineComputerAction.LostOrStolen => "Report " + machine + " lost or stolen?",
        OfflineComputerAction.Restore => "Restore " + machine + "?",
        _ => Label(action) + " " + machine + "?"
    };

    /// <summary>What the action will do, said in full before it is carried out.</summary>
    /// <remarks>
    /// The person is named by <paramref name="holder"/>, or described when it is blank.
    /// The wording is a computer's unless <paramref name="isPhone"/> is set; a phone
    /// action without a wording of its own uses the computer's.
    /// </remarks>
    public static string AskBody(OfflineComputerAction action, string holder, bool isPhone = false)
    {
        var person = string.IsNullOrWhiteSpace(holder) ? "The person who uses it" : holder;

        // A phone has no Refuse wording of its own, so Refuse falls through to the computer text
        // through the call with isPhone false.
        if (isPhone) return action switch
        {
            OfflineComputerAction.Suspend => person + " cannot open this phone without Raldalio until an administrator restores it. Its approval is kept.",
            OfflineComputerAction.TurnOff => "This phone stops opening without Raldalio, and its PIN check and its copy are erased the next time it reaches Raldalio. Notes and journal entries kept on it are still sent the next time its person signs in.",
            OfflineComputerAction.LostOrStolen => "The phone is barred. Its PIN check and its copy are erased the next time it reaches Raldalio, and notes and journal entries kept on it are never sent from it while it is barred. Only an administrator can restore it.",
            OfflineComputerAction.Restore => "The phone goes back to how it was approved, so it can open without Raldalio again after its next sign-in. Restore it only if you know where it is.",
            _ => AskBody(action, holder, false)
        };

        // Approve gets an empty body, which is fine because Asks never opens a question for it.
        return action switch
        {
            OfflineComputerAction.Refuse => person + " cannot sign in offline on this computer. Nothing was copied to it. You can still approve it later from this list.",
            OfflineComputerAction.Suspend => person + " cannot sign in offline on this computer until they next sign in to Raldalio with their password. Its approval is kept.",
            OfflineComputerAction.TurnOff => "Offline sign-in stops on this computer, and its offline copy is removed the next time it reaches Raldalio. It must be approved again before it can be used offline.",
            OfflineComputerAction.LostOrStolen => "The computer is barred. Its offline copy and PIN are erased the next time it reaches Raldalio, and notes kept on it are never sent while it is barred. Only an administrator can restore it.",
            OfflineComputerAction.Restore => "The computer goes back to how it was approved, so offline sign-in can be used on it again. Restore it only if you know where it is.",
            _ => string.Empty
        };
    }

    /// <summary>The confirming button, which names the action rather than saying "Confirm".</summary>
    public static string AskLabel(OfflineComputerAction action) => action == OfflineComputerAction.LostOrStolen ? "Report it" : Label(action);

    /// <summary>The status line shown once the action has been carried out.</summary>
    public static string Done(OfflineComputerAction action, string machine) => action switch
    {
        OfflineComputerAction.Approve => machine + " is approved for offline sign-in.",
        OfflineComputerAction.Refuse => machine + " was refused.",
        OfflineComputerAction.Suspend => machine + " is suspended.",
        OfflineComputerAction.TurnOff => "Offline sign-in is turned off on " + machine + ".",
        OfflineComputerAction.LostOrStolen => machine + " is barred as lost or stolen.",
        OfflineComputerAction.Restore => machine + " is restored.",
        _ => string.Empty
    };

    /// <summary>
    /// What to say when an action is refused or fails. A refusal's own message reads as
    /// given; everything else is turned into a message for the user.
    /// </summary>
    public static string Failure(OfflineComputerAction action, Exception ex)
    {
        // The HolderDecides check must come before IsRefusal, so that the server's own text does
        // not replace the sentence written for one's own computer.
        ArgumentNullException.ThrowIfNull(ex);

        // An approve or a restore aimed at this holder's own computer gets a sentence of
        // its own.

        if (ex is ApiException api && api.ErrorCode == HolderDecides)
            return action == OfflineComputerAction.Restore ? OwnComputerRestore : OwnComputerApprove;

        // A refusal's own message is shown word for word. Any other failure, such as a network
        // error, goes through ToUserMessage.
        return ex.IsRefusal() ? ex.Message : ex.ToUserMessage();
    }

    /// <summary>When something last happened, in New Zealand time the way every other date in this interface is written.</summary>
    public static string When(DateTime? utc, string none) =>
        utc is { } stamp ? Raldalio.Core.Time.NzStamp.ToStamp(Raldalio.Core.Time.NzClock.ToNz(stamp), "d MMM yyyy") : none;
}
