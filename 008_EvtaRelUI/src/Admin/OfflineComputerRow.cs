using Raldalio.Application.DTOs.Offline;
using Raldalio.Core.Offline;

namespace EvtaRel.UI.Admin;

// ─────────────────────────────────────────────────────────────────────────────
//  The offline computers — the rows the Admin page shows, and the words.
//
//  One row is one personal device someone has registered for offline use:
//  the account, the machine's name, the state it is in, how ready its
//  safeguard is, and where the approval stands.
//
//  The classifying and the wording live here, where a test can reach them
//  without standing up a page.
// ─────────────────────────────────────────────────────────────────────────────

/// <summary>
///   One offline computer as the Admin page renders it. Built from an
///   `OfflineDeviceDto` rather than shaped by the page, with the status
///   written out here rather than in the view.
/// </summary>
/// <param name="Id">The device.</param>
/// <param name="Person">Whose computer it is.</param>
/// <param name="Machine">The name the computer gave itself.</param>
/// <param name="Status">The state as the service reports it.</param>
/// <param name="StatusWord">The same state, as the page words it.</param>
/// <param name="Reason">Why the state is what it is.</param>
/// <param name="Ready">Whether the computer carries the safeguard that stops
/// the offline copy being read on another machine.</param>
/// <param name="Readiness">The wording of that readiness.</param>
/// <param name="Registered">When the computer was enrolled, as written.</param>
/// <param name="RegisteredUtc">The same moment, as ordered.</param>
/// <param name="ApprovedBy">Who approved it, or that nobody has.</param>
/// <param name="ApprovedWhen">When it was approved, as written; null when it
/// has not been.</param>
/// <param name="LastCheck">Last time the computer reported in.</param>
/// <param name="LastCheckUtc">The same moment, as ordered. Null is "never".</param>
/// <param name="UsableUntil">The last moment at which the computer's own copy
/// still opens offline, as written.</param>
/// <param name="UsableUntilUtc">The same moment, as ordered.</param>
/// <param name="IsPhone">Whether the device is a phone.</param>
public sealed record OfflineComputerRow(
    Guid Id,
    string Person,
    string Machine,
    string Status,
    string StatusWord,
    string Reason,
    bool Ready,
    string Readiness,
    string Registered,
    DateTime RegisteredUtc,
    string ApprovedBy,
    string ApprovedWhen,
    string LastCheck,
    DateTime? LastCheckUtc,
    string UsableUntil,
    DateTime? UsableUntilUtc,
    bool IsPhone = false)
{
    /// <summary>"Computer" or "Phone" — what the page labels this row.</summary>
    public string Kind => OfflineComputerRules.KindWord(IsPhone);

    /// <summary>The device's name as the page labels it; a phone appends
    /// its own word for what it is.</summary>
    public string Device => IsPhone ? $"{Machine} · Phone" : Machine;

    /// <summary>The device's name for the spoken summary and for search,
    /// so that typing "phone" finds one.</summary>
    public string Named => IsPhone ? $"{Machine} (phone)" : Machine;

    /// <summary>Waiting on an approver.</summary>
    public bool Waiting => OfflineComputerRules.StatusOf(Status) is OfflineDeviceStatus.AwaitingApproval;

    /// <summary>The states a person should be warned about.</summary>
    public bool Warns => OfflineComputerRules.StatusOf(Status) is
        OfflineDeviceStatus.Installing
        or OfflineDeviceStatus.Approved
        or OfflineDeviceStatus.Revoked;

    /// <summary>What the page is offering for this row.</summary>
    public IReadOnlyList<OfflineComputerAction> Actions => OfflineComputerRules.ActionsFor(Status);

    /// <summary>Build the row from the DTO the service returns.</summary>
    public static OfflineComputerRow From(OfflineDeviceDto d)
    {
        // A null DTO fails here, before any field is read, rather than as a null reference deep
        // inside the row's construction.
        ArgumentNullException.ThrowIfNull(d);

        // Written as a suffix on the approval moment when the approval was
        // made as privacy officer.
        var asOfficer = string.Equals(d.ApprovedAs, "PrivacyOfficer", StringComparison.OrdinalIgnoreCase)
            ? " · as privacy officer" : string.Empty;

        // The arguments are positional and several neighbours share a type, so their order must
        // follow the record's parameters exactly; swapping two strings or two dates compiles and
        // silently mislabels a column.
        return new OfflineComputerRow(
            d.Id,
            string.IsNullOrWhiteSpace(d.HolderName) ? "Somebody no longer on file" : d.HolderName!,
            d.MachineName,
            d.Status,
            OfflineComputerRules.StatusWord(d.Status),
            OfflineComputerRules.ReasonWord(d.Reason),
            d.IsPhone
                ? OfflineComputerRules.IsPhoneReady(d.HasTpm2, d.DiskProtection)
                : OfflineComputerRules.IsReady(d.HasTpm2, d.DiskProtection),
            d.IsPhone
                ? OfflineComputerRules.PhoneReadiness(d.HasTpm2, d.DiskProtection)
                : OfflineComputerRules.Readiness(d.HasTpm2, d.DiskProtection),
            OfflineComputerRules.When(d.EnrolledAt, "Never"),
            d.EnrolledAt,
            d.ApprovedAt is not null ? (d.ApprovedByName ?? "Somebody no longer on file") : "Not approved",
            d.ApprovedAt is not null ? OfflineComputerRules.When(d.ApprovedAt, string.Empty) + asOfficer : null,
            OfflineComputerRules.When(d.LastCheckAt, "Never"),
            d.LastCheckAt,
            OfflineComputerRules.When(d.UsableUntil, "Not set yet"),
            d.UsableUntil,
            d.IsPhone);
    }

    /// <summary>
    /// Whether the page hides it until its audience asks to see it.
    /// </summary>
    public bool Hidden => OfflineComputerRules.HiddenByDefault(Status);
}
