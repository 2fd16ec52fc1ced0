/*
 * Builds the profile editor's service-line forms. One form edits an existing line and one adds a
 * new line; each fills Items with rows and stores a _commit closure that checks the fields and
 * calls the API when the form is saved. Lines whose status is not Exited count as live, and they
 * decide the same-type rule and which service types are offered. Helpers provide labels, status
 * wording, date and allocation parsing, week and continuity refusals for authorisation periods, a
 * reload of a line's documents, and a rollback when an authorisation's file fails to attach. Dates
 * in year 1900 or earlier are treated as not recorded.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    /// <summary>
    /// Returns a refusal when the type's id is among the client's live lines, otherwise null. The
    /// add-line commit checks it at save time, which matters for administrators because held types
    /// are still offered to them.
    /// </summary>
    private string? SameTypeRule(ServiceTypeDto type)
    {
        if (!HeldTypeIds().Contains(type.Id)) return null;
        return "This client already holds a live " + type.Name + " line. End it before adding another.";
    }

    private List<ServiceLineListDto> LiveLines()
    {
        // Only Exited lines are dropped. Every other status counts as live, including a current
        // line with an exit pending.
        return _serviceLines.Where(l => l.Status != ServiceLineStatus.Exited).ToList();
    }

    private HashSet<int> HeldTypeIds()
    {
        // Duplicates collapse, so two live lines of one type give one id.
        return LiveLines().Select(l => l.ServiceTypeId).ToHashSet();
    }

    private static string NascLabel(NascOptionDto n) => n.Name;

    private static string? NascFunderHint(NascOptionDto? n)
    {
        // A null option or one without a funder name gives no hint under the NASC picker.
        if (string.IsNullOrEmpty(n?.FunderName)) return null;
        return "Funded by " + n.FunderName + ". Every NASC belongs to one funder: pick a NASC of another funder to fund this line from that funder.";
    }

    private ServiceLineListDto? ServiceLine(int id)
    {
        // Null when no loaded line has the id, and BuildServiceLine then declines to build.
        return _serviceLines.FirstOrDefault(l => l.Id == id);
    }

    internal static string ServiceLineStatusWords(ServiceLineListDto line)
    {
        // An exited line with a real end date (year after 1900) names the exit date. An exited
        // line without one falls through to StatusDisplay, as does every other status except a
        // current line whose exit is pending.
        if (line.Status == ServiceLineStatus.Exited)
        {
            if (line.EndDate.Year > 1900)
                return "Exited · from the service exit of " + FundingText.Day(line.EndDate);
        }
        else if (line.Status == ServiceLineStatus.Current && line.IsExitPending)
        {
            return "Processing exit · waiting on the general manager";
        }
        return line.StatusDisplay;
    }

    private bool BuildServiceLine(int lineId)
    {
        var line = ServiceLine(lineId);
        if (line == null) return false;

        SetHead("Service line", "One enrolment — the service, the NASC that funds it, and who to contact there.",
            "The service period is not set here. It is derived from the service authorisations on this line, so it changes when one is added — and the team leader and plan date belong to the client's team and service agreement.");
        if (line.Status == ServiceLineStatus.Exited)
            ReferralScope = $"newreferral:{line.Id}";

        Items.Add(new FieldRow(new LockedField("Service type", LineLabel(line), "Read-only once the line exists: the documents under it take their whole field shape from the service type."), null));
        Items.Add(new FieldRow(new LockedField("Status", ServiceLineStatusWords(line), null), null));
        var primary = new SelectField("Primary service", ["Yes", PrimaryNo], line.IsPrimary ? "Yes" : PrimaryNo, false, null, "One per client.", false);
        Items.Add(new FieldRow(primary, null));
        Items.Add(new GroupHead("The NASC that funds it", null));

        SelectField? nasc = null;
        // The copy lets the recorded NASC be appended without touching _nascs. The commit reads
        // ids from this copy by selected index, so option order must match label order.
        var nascOptions = _nascs.ToList();
        if (nascOptions.Count > 0)
        {
            // A line funded by a NASC missing from the loaded list gets an option built from its
            // recorded id and name. The picker can then show the current value, and saving without
            // a change keeps that id.
            if (line.NascId > 0 && nascOptions.All(n => n.Id != line.NascId))
                nascOptions.Add(new NascOptionDto(line.NascId, FundingText.Or(line.NascName), null, 0, string.Empty));
            var current = nascOptions.FirstOrDefault(n => n.Id == line.NascId);
            nasc = new SelectField("NASC", nascOptions.Select(NascLabel).ToList(), current != null ? NascLabel(current) : null, true, null, NascFunderHint(current), false);
            Items.Add(new FieldRow(nasc, null));
        }
        else
        {
            // With no options, nasc stays null and the commit reuses the line's recorded NascId.
            Items.Add(new FieldRow(new LockedField("NASC", FundingText.Or(line.NascName), "The NASC list could not be read, so the agency stays as recorded."), null));
        }

        var coordinator = new TextField("NASC coordinator", line.NascCoordinator, false, null, "The named person at the NASC. Free text — they are not a user of this system.", null);
        var email = new TextField("NASC email", line.NascEmail, false, null, "Overrides the NASC's own address, for this line only.", null);
        Items.Add(new FieldRow(coordinator, null));
        Items.Add(new FieldRow(email, null));

        Items.Add(new GroupHead("Service period", null));
        Items.Add(new FieldRow(new LockedField("Start", line.StartDate.Year > 1900 ? FundingText.Day(line.StartDate) : "Not recorded", "Derived from the earliest service authorisation on this line."), null));
        Items.Add(new FieldRow(new LockedField("End", line.EndDate.Year > 1900 ? FundingText.Day(line.EndDate) : "Not recorded", "Derived from the latest service authorisation on this line."), null));
        // OrNull turns a default or pre-1901 referral date into an empty field.
        var referral = new DateField("Referral date", OrNull(line.ReferralDate), false, "When the referral arrived from the NASC.");
        Items.Add(new FieldRow(referral, null));

        // Runs when the form saves and returns null on success, or otherwise the message to show.
        _commit = async () =>
        {
            if (!referral.TryParse(out var referralDate))
                return "The referral date does not read as a date.";
            // A null picker keeps the recorded id, and no selection gives 0. A recorded id of 0
            // with no list also gives 0, so the next check refuses both.
            var nascId = nasc == null ? line.NascId : nasc.SelectedIndex >= 0 ? nascOptions[nasc.SelectedIndex].Id : 0;
            if (nascId == 0)
                return "Pick the NASC that funds this line.";
            try
            {
                await _apiClient.UpdateServiceLineAsync(lineId, new UpdateServiceLineRequest
                {
                    NascId = nascId,
                    NascCoordinator = coordinator.Blank,
                    NascEmail = email.Blank,
                    ReferralDate = referralDate,
                    IsPrimary = primary.Selected == "Yes"
                });
                return null;
            }
            catch (Exception ex)
            {
                return Said(ex);
            }
        };
        return true;
    }

    private bool BuildAddServiceLine()
    {
        // No client id, or a blocker on adding, means no form is built.
        if (_serviceClientId == 0) return false;
        if (AddServiceLineBlocker != null) return false;

        var held = HeldTypeIds();
        // Switched-off types are never offered. Administrators also see types the client already
        // holds, while others see only types not held. The commit indexes offered by the selected
        // position, so this name order must match the labels.
        var offered = _serviceTypes
            .Where(t => !t.SwitchedOff && (IsAdministrator || !held.Contains(t.Id)))
            .OrderBy(t => t.Name)
            .ToList();
        // An empty offer means no form, for example a non-administrator whose client holds every
        // enabled type.
        if (offered.Count == 0) return false;

        MarkAdd(true);
        SetHead("Service line", "A new enrolment for this client. The funding arrives later, as a service authorisation.",
            "A new line starts Awaiting service authorisation and has no period until the first one is added. "
            + (IsAdministrator
                ? "Every service type is offered to an administrator — one this client already holds saves only after a warning."
                : "Service types this client already holds are not offered — one active line per type."));

        var type = new SelectField("Service type", offered.Select(TypeLabel).ToList(), null, true, null, "Cannot be changed once the line exists.", false);
        Items.Add(new FieldRow(type, null));
        Items.Add(new GroupHead("The NASC that funds it", null));

        // Captured list; the commit maps the picker's index straight into it.
        var nascs = _nascs.ToList();
        var nasc = new SelectField("NASC", nascs.Select(NascLabel).ToList(), null, true, null, null, false);
        var coordinator = new TextField("NASC coordinator", null, false, null, "The named person at the NASC. Free text — they are not a user of this system.", null);
        var email = new TextField("NASC email", null, false, null, "Overrides the NASC's own address, for this line only.", null);
        Items.Add(new FieldRow(nasc, null));
        Items.Add(new FieldRow(coordinator, null));
        Items.Add(new FieldRow(email, null));

        Items.Add(new GroupHead("Referral", null));
        var referral = new DateField("Referral date", null, true, "When the referral arrived from the NASC.");
        Items.Add(new FieldRow(referral, null));

        // The team group appears, and choosing a team becomes required, only when
        // ReturningTeamField yields a field.
        var returningTeam = ReturningTeamField(_buildingFor);
        if (returningTeam != null)
        {
            Items.Add(new GroupHead("Their team", null));
            Items.Add(new FieldRow(returningTeam.Field, null));
            Items.Add(new NoteLine(ReturningTeamNote, null));
        }

        // Copied into a local so the closure sends the client the form was built for, even if
        // _serviceClientId changes before saving.
        var clientId = _serviceClientId;
        _commit = async () =>
        {
            // Field checks run before the rule checks, and the first failing check's message is
            // returned.
            if (type.SelectedIndex < 0)
                return "Pick a service type.";
            if (nasc.SelectedIndex < 0)
                return "Pick the NASC that funds this line.";
            if (!referral.TryParse(out var referralDate))
                return "The referral date does not read as a date.";
            // TryParse can succeed on an empty field while giving no value, so presence is checked
            // on its own.
            if (!referralDate.HasValue)
                return "The referral date is required.";
            if (returningTeam != null && returningTeam.Field.SelectedIndex < 0)
                return "Pick the team this client returns to.";

            // Rule checks run in order: line limit, same type, then HoldForOverride. The
            // Overriding flag travels in the request as OverrideRules.
            var maxLines = Rule(MaxLinesRule());
            if (maxLines != null) return maxLines;
            var sameType = Rule(SameTypeRule(offered[type.SelectedIndex]));
            if (sameType != null) return sameType;
            var hold = HoldForOverride();
            if (hold != null) return hold;

            try
            {
                await _apiClient.CreateServiceLineAsync(new CreateServiceLineRequest
                {
                    ServiceClientId = clientId,
                    ServiceTypeId = offered[type.SelectedIndex].Id,
                    NascId = nascs[nasc.SelectedIndex].Id,
                    NascCoordinator = coordinator.Blank,
                    NascEmail = email.Blank,
                    ReferralDate = referralDate,
                    ReturningPrimaryTeamId = returningTeam?.SelectedId,
                    OverrideRules = Overriding
                });
                return null;
            }
            catch (Exception ex)
            {
                return Refused(ex);
            }
        };
        return true;
    }

    public bool CanAddAuthorisation { get; set; }

    /// <summary>
    /// Gives "Name · Code", or the bare name when the code is empty.
    /// </summary>
    internal static string LineLabel(ServiceLineListDto line)
    {
        var code = line.ServiceTypeCode;
        if (string.IsNullOrEmpty(code)) return line.ServiceTypeName;
        return line.ServiceTypeName + " · " + code;
    }

    internal static string NewLineLabel(ServiceTypeDto type) => "New line — " + TypeLabel(type);

    /// <summary>
    /// Builds an unsaved line (Id 0, AwaitingAuthorisation) from a service type, so week and period
    /// checks can run against a line that is not yet created. IsResidential is fixed at false.
    /// </summary>
    private static ServiceLineListDto LineFor(ServiceTypeDto type)
    {
        return new ServiceLineListDto
        {
            Id = 0,
            ServiceTypeId = type.Id,
            ServiceTypeName = type.Name,
            ServiceTypeCode = type.Code,
            UsesFunding = type.UsesFunding,
            AllowsClaims = type.AllowsClaims,
            IsResidential = false,
            MondayizeStartDate = type.MondayizeStartDate,
            SundayizeEndDate = type.SundayizeEndDate,
            Status = ServiceLineStatus.AwaitingAuthorisation
        };
    }

    /// <summary>
    /// Returns null when either date is missing or unreadable, or when the end precedes the start.
    /// Only a well-formed range reaches the week rule, so bad input is left to the field checks.
    /// </summary>
    private static string? WeekRefusalFor(ServiceLineListDto target, DateField from, DateField to)
    {
        if (!from.TryParse(out var start) || !start.HasValue) return null;
        if (!to.TryParse(out var end) || !end.HasValue || end.Value < start.Value) return null;
        return AuthorisationWeek.Refusal(target, start.Value, end.Value, null, null);
    }

    private string? PeriodRefusalFor(ServiceLineListDto target, DateField from, DateField to)
    {
        if (!from.TryParse(out var start) || !start.HasValue) return null;
        if (!to.TryParse(out var end) || !end.HasValue || end.Value < start.Value) return null;
        // The continuity check runs only when the week check returns no refusal.
        return AuthorisationWeek.Refusal(target, start.Value, end.Value, null, null)
            ?? AuthorisationContinuity.Refusal(Continuity(target.Id, from, to, null));
    }

    /// <summary>
    /// A failed fetch is swallowed and the documents stay as they were. Changed fires in both cases
    /// so the view redraws.
    /// </summary>
    private async Task EnsureLineDocumentsAsync(int lineId)
    {
        try
        {
            var detail = await _apiClient.GetServiceLineByIdAsync(lineId);
            if (detail != null)
                SetServiceDocuments(lineId, detail.Documents, detail.Holds);
        }
        catch
        {
        }
        Changed?.Invoke();
    }

    /// <summary>
    /// Deletes the written authorisation document, and also the line when createdLineId is
    /// positive, meaning a line created in the same save. Both deletes run inside one Continuation
    /// scope.
    /// </summary>
    private async Task<string> RollBackAsync(int documentId, string attachFailure, int createdLineId = 0)
    {
        try
        {
            using (Continuation.Begin())
            {
                await _apiClient.DeleteServiceDocumentAsync(documentId);
                if (createdLineId > 0)
                    await _apiClient.DeleteServiceLineAsync(createdLineId);
            }
        }
        catch (Exception ex)
        {
            // If either delete throws, what was written may remain, so the message reports both
            // the attach failure and the removal failure.
            return "The file could not be attached, and the service authorisation that was written for it could not be removed again — it is on the line without its paperwork. "
                + attachFailure + " Removing it failed with: " + ex.ToUserMessage();
        }
        // Only after every delete succeeds is the commit marked as not having landed.
        _commitMayHaveLanded = false;
        // The NotAttached text is stripped from the attach failure before it is appended.
        return "The service authorisation was not added: its file could not be attached, so nothing was kept. " + attachFailure.Replace(NotAttached, string.Empty);
    }

    private static DateTime Parsed(DateField @field)
    {
        // An unreadable or empty field gives DateTime.MinValue.
        return @field.TryParse(out var value) && value.HasValue ? value.Value : DateTime.MinValue;
    }

    private static string TypeLabel(ServiceTypeDto type)
    {
        var code = type.Code;
        if (string.IsNullOrEmpty(code)) return type.Name;
        return type.Name + " · " + code;
    }

    private static DateTime? OrNull(DateTime? value)
    {
        // A value such as 0001-01-01, or any day in 1900 or earlier, becomes null.
        if (value is { } day && day.Year > 1900) return day;
        return null;
    }

    private static bool TryAllocation(TextField? allocation, TextField? units, out decimal money, out string? refusal)
    {
        money = 0m;
        refusal = null;
        if (units != null)
        {
            if (!TryDecimal(units.Value, out var unitCount))
            {
                refusal = "Allocation units read like 6365 — the figure in the Units column of the service authorisation.";
                return false;
            }
            money = AllocationUnits.ToDollars(unitCount);
            return true;
        }
        if (allocation != null && !TryDecimal(allocation.Value, out money))
        {
            refusal = "An annual allocation reads like 54800.";
            return false;
        }
        return true;
    }

    private static string AllocationText(TextField units)
    {
        // Unreadable units show an em dash, while empty units show the dollar figure for 0 units.
        if (!TryDecimal(units.Value, out var unitCount)) return "—";
        return FundingText.Money(AllocationUnits.ToDollars(unitCount));
    }

    private static bool TryDecimal(string? raw, out decimal value)
    {
        value = 0m;
        // Blank input counts as success with 0, so an empty field never refuses. With the
        // invariant culture and NumberStyles.Number, "54,800" reads as 54800 and " 12.5 " as 12.5.
        if (string.IsNullOrWhiteSpace(raw)) return true;
        return decimal.TryParse(raw.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out value);
    }

    public bool CanEditHr { get; set; }
    public bool CanChangePosition { get; set; }
    public bool CanChangeBankDetails { get; set; }
    public bool CanChangePayrollInputs { get; set; }

    public bool CanSetGuaranteedHours { get; set; }
}
