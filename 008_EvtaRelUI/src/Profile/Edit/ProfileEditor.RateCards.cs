using System.Globalization;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Import;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    private bool BuildRemoveEntry(UserDetailDto user, string kind, int id)
    {
        var client = user.ServiceClientDetails;
        if (client is null || id == 0) return false;

        var who = user.PreferredName is { Length: > 0 } preferred ? preferred : user.FirstName;
        string name;
        var kindLabel = string.Empty;
        var returnsTo = string.Empty;
        var isPrimary = false;

        switch (kind)
        {
            case "disability":
                if (!client.DisabilityIds.Contains(id)) return false;
                var disability = _disabilities?.FirstOrDefault(d => d.Id == id);
                // Without a reference entry, the name is taken from the client's own list at the
                // same position as the id, then a fixed fallback.
                name = disability?.Name ?? (client.Disabilities.ElementAtOrDefault(client.DisabilityIds.IndexOf(id)) ?? "This disability");
                kindLabel = disability?.TypeName ?? string.Empty;
                returnsTo = $"From {who}'s disabilities.";
                isPrimary = client.PrimaryDisabilityId == id;
                break;
            case "condition":
                var condition = client.Conditions.FirstOrDefault(c => c.DisabilityId == id);
                if (condition is null) return false;
                name = condition.Name;
                returnsTo = $"From {who}'s medical conditions.";
                break;
            case "mental":
                // Without the permission to change mental health, no removal is offered for it at
                // all.
                if (!CanChangeMentalHealth) return false;
                var entry = client.MentalHealthEntries.FirstOrDefault(c => c.DisabilityId == id);
                if (entry is null) return false;
                name = entry.Name;
                returnsTo = $"From {who}'s mental health entries.";
                break;
            case "allergy":
                var allergy = client.Allergies.FirstOrDefault(a => a.Id == id);
                if (allergy is null) return false;
                name = allergy.Allergen;
                returnsTo = $"From {who}'s allergies.";
                break;
            default:
                return false;
        }

        Confirm("Remove", "Remove this entry", isCaution: true);
        SetHead(name, returnsTo, "Anything written about it stays as written.");

        Items.Add(new FieldRow(new LockedField("Entry", name)));
        if (kindLabel.Length > 0) Items.Add(new FieldRow(new LockedField("Type", kindLabel)));

        // A null alert list counts as no mentions. An alert counts once even when several of its
        // fields name the entry.
        var mentions = (client.Alerts ?? []).Count(a =>
            Mentions(a.Note, name) || Mentions(a.PlanSteps, name) || Mentions(a.StaffDirective, name));

        Items.Add(new GroupHead("What mentions it on this record"));
        Items.Add(new FieldRow(new LockedField("Client alerts", mentions switch
        {
            0 => "None",
            1 => "1 alert names it",
            var n => $"{n} alerts name it"
        })));

        Items.Add(new GroupHead("What changes"));
        if (kind == "disability")
        {
            Items.Add(new FieldRow(new LockedField("Primary disability",
                isPrimary ? "Nothing will be primary until somebody sets one" : "Unchanged")));
            if (isPrimary)
                Items.Add(new FieldRow(new LockedField("Primary disability type",
                    kindLabel.Length > 0 ? kindLabel + " becomes Not recorded" : "Becomes Not recorded")));
        }
        // Mental-health removals get no History row here.
        if (kind != "mental")
            Items.Add(new FieldRow(new LockedField("This person's History", "Records the removal and the entry")));

        _apply = request =>
        {
            switch (kind)
            {
                case "disability":
                    request.DisabilityIds = client.DisabilityIds.Where(d => d != id).ToList();
                    // The primary is cleared only when it is the entry being removed; otherwise
                    // the current one is written back unchanged.
                    request.PrimaryDisabilityId = isPrimary ? null : client.PrimaryDisabilityId;
                    break;
                case "condition":
                    // Each request list is the client's current list with only this id taken out,
                    // so the other entries are sent back as they are.
                    request.ConditionIds = client.Conditions.Select(c => c.DisabilityId).Where(d => d != id).ToList();
                    break;
                case "mental":
                    request.MentalHealthIds = client.MentalHealthEntries.Select(c => c.DisabilityId).Where(d => d != id).ToList();
                    break;
                case "allergy":
                    request.Allergies = client.Allergies.Where(a => a.Id != id)
                        .Select(a => new ClientAllergyInput
                        {
                            Id = a.Id, Allergen = a.Allergen, Detail = a.Detail, Severity = a.Severity
                        }).ToList();
                    break;
            }
            // The null return means nothing is refused.
            return null;
        };
        return true;
    }

    /// <summary>
    /// Names of two characters or fewer are never counted, so short names do not match inside
    /// unrelated words.
    /// </summary>
    static bool Mentions(string? text, string name) =>
        !string.IsNullOrEmpty(text) && name.Length > 2 &&
        text.Contains(name, StringComparison.OrdinalIgnoreCase);

    // The disability type is, together with the band, what a residential line's daily rate is
    // looked up against.
    static DisabilityTypeField NewDisabilityTypeField(ResidentialDisabilityType? current)
    {
        var (field, values) = EnumSelect("Disability type", current, optional: true, help:
            "As on the service authorisation. With the band, it sets the daily rate.");
        return new(field, values);
    }

    DerivedField ResidentialRateField(
        Func<int?> lineId, DateField from, int? documentId,
        Func<ResidentialBand?> band, DisabilityTypeField type, ExceptionRateFields exception) => new("Daily rate",
        () => ClientServicesRules.ResidentialRateLine(
            RateCard(lineId.Invoke(), Parsed(from), documentId, type, out var loading), loading,
            band.Invoke(), type.Picked, ExceptionTyped(exception)),
        "Looked up from the band, the disability type and the client's house, from the " +
        "start date.");

    /// <summary>
    /// An override rate's value, or null while it is blank, not a number or not above zero.
    /// </summary>
    static decimal? ExceptionTyped(ExceptionRateFields exception)
    {
        if (!exception.HasRate) return null;
        // Accepts a leading dollar sign and thousands commas, so "$1,250.50" reads as 1250.50;
        // zero or a negative figure is treated as blank.
        return decimal.TryParse(exception.Rate!.Value.Trim().TrimStart('$').Replace(",", ""),
            NumberStyles.Number, CultureInfo.InvariantCulture, out var typed) && typed > 0m
            ? typed
            : null;
    }

    /// <summary>
    /// The house's daily rates at the service line's <i>start date</i> — looked up once
    /// per (line, date, document) and then read from memory, so the summary can be recomputed on every
    /// keystroke without a round trip each time.
    /// </summary>
    Raldalio.Application.DTOs.Services.ResidentialRateCardDto? RateCard(
        int? lineId, DateTime day, int? documentId, DisabilityTypeField type, out bool loading)
    {
        loading = false;
        // A line not yet saved (no id, zero or negative) has no rates to look up.
        if (lineId is not { } line || line <= 0) return null;

        // An unset start date (DateTime.MinValue) is keyed as today, so a blank date and today's
        // date share one card and one fetch.
        var key = (line, day == DateTime.MinValue ? Raldalio.Core.Time.NzClock.Today : day.Date, documentId);
        if (_rateCards.TryGetValue(key, out var card))
        {
            SeedDisabilityType(type, card);
            return card;
        }
        loading = true;
        // The add reports whether this call is the first for the key, so only one fetch is ever
        // started per key; later calls while it runs just report loading.
        if (_rateCardsLoading.Add(key)) _ = LoadRateCardAsync(key);
        return null;
    }

    /// <summary>
    /// Picks the card's stored disability type into the combo once, on the first answer that comes
    /// back — after that the person's own reading is what counts, because every reprice calls this
    /// again: seeding unconditionally would put a value back onto a field somebody had just
    /// deliberately cleared.
    /// </summary>
    void SeedDisabilityType(DisabilityTypeField type, ResidentialRateCardDto? card)
    {
        // Skipped once seeded, when a value is already picked, or when the card has no stored
        // type, so a cleared field is never refilled.
        if (type.Seeded || type.Field.Selected is not null || card?.DisabilityType is not { } stored) return;
        type.Seeded = true;
        _ = SeedAfterRenderAsync(type.Field, Humanize(stored.ToString()));
    }

    /// <summary>
    /// Sets the value after the current render has passed, so it is not overwritten by the same
    /// render that decided it belonged there.
    /// </summary>
    async Task SeedAfterRenderAsync(SelectField field, string value)
    {
        // Yielding lets the render in progress finish first; the selection is then re-checked,
        // because somebody may have picked a value in the meantime.
        await Task.Yield();
        if (field.Selected is null) field.Set(value);
        Changed?.Invoke();
    }

    /// <summary>
    /// The line's rates at one date, read once per (line, date, document) for the page's lifetime
    /// and then from memory. Null when nothing could be read.
    /// </summary>
    async Task LoadRateCardAsync((int LineId, DateTime Day, int? DocumentId) key)
    {
        ResidentialRateCardDto? card = null;
        try { card = await _apiClient.GetResidentialRatesAsync(key.LineId, key.Day, key.DocumentId); }
        catch { }
        // A failed read is stored as null too, so it is not retried on later reprices for this
        // page; the key leaves the loading set either way.
        _rateCards[key] = card;
        _rateCardsLoading.Remove(key);
        Changed?.Invoke();
    }

    /// <summary>
    /// The rules a save has broken that an administrator is asked to confirm saving over.
    /// </summary>
    public IReadOnlyList<string> OverrideRules { get; private set; } = [];

    public OverspendClaims? Overspend { get; private set; }

    string AskMove(OverspendClaims question)
    {
        Overspend = question;
        _askingMove = true;
        SaveQuestion = "The service authorisation that follows is added from this page in the same act, and the claims move onto it. Their amounts and statuses stay as they are.";
        return OverrideAsked;
    }

    /// <summary>
    /// What lowering a document's allocation runs into, or null when there is nothing to ask about.
    /// </summary>
    async Task<string?> ReductionRuleAsync(int documentId, decimal wasAllocation, decimal newAllocation, DateTime newEnd)
    {
        // Only a real lowering. Writing the same figure back again is not a reduction.
        if (newAllocation >= wasAllocation - 0.005m) return null;

        ServiceDocumentClaimsDto? on;
        try { on = await _apiClient.GetClaimsForDocumentAsync(documentId); }
        catch (Exception) { return null; }   // not the checker's to turn a save off

        if (on is null) return null;

        var verdict = OverspendList.Check(on, newAllocation, newEnd);
        if (verdict.Outcome is ReductionOutcome.Accepted) return null;

        // Overspend is set even when the refusal goes back to a non-administrator, so the title
        // and confirm text can come from it.
        Overspend = OverspendList.Build(OverspendList.Counted(on), newAllocation, IsAdministrator);
        return Rule(verdict.Refusal);
    }

    /// <summary>
    /// The title of the question asked before the save goes ahead.
    /// </summary>
    public string? SaveQuestionTitle => _askingMove && Overspend is not null ? Overspend.Title
        : _askingOverride ? OverrideRules.Count == 1 ? (Overspend?.Title ?? "This breaks a services rule")
        : $"This breaks {OverrideRules.Count} services rules"
        : _saveQuestionTitle ?? "No file attached";

    public string? SaveQuestionBack =>
        _askingOverride || _askingMove ? "Go back" : _saveQuestionBack ?? "Attach one first";

    public string? SaveQuestionConfirm => _askingMove && Overspend?.Confirm is { } confirm
            ? confirm
            : _askingOverride
                ? OverrideRules.Count == 1 && Overspend is not null
                    ? "Save over it"
                    : $"{SaveLabel} anyway"
                : _saveQuestionConfirm ?? $"{SaveLabel} anyway";

    /// <summary>
    /// Records a rule this save is about to break when an administrator is saving, returning
    /// the refusal untouched for anybody else.
    /// </summary>
    string? Rule(string? refusal)
    {
        if (refusal is null) return null;
        // A non-administrator gets the refusal back as a hard stop; an administrator's refusals
        // are gathered and asked about together when Save is pressed.
        if (!IsAdministrator) return refusal;
        // Each distinct refusal is kept once, so the question counts rules rather than repeats.
        if (!_ruleBreaks.Contains(refusal)) _ruleBreaks.Add(refusal);
        return null;
    }

    /// <summary>
    /// The question on screen the instant the save is pressed, if any rule is held against it —
    /// asked before the save is sent at all.
    /// </summary>
    string? HoldForOverride() =>
        _ruleBreaks.Count == 0 || _overrideConfirmed ? null : AskOverride(_ruleBreaks);

    /// <summary>Said on this save's way through, when an administrator has confirmed it.</summary>
    bool Overriding => _overrideConfirmed;

    string Refused(Exception ex)
    {
        // A rule the host refused with, turned into the same question for an administrator.
        if (ex is ApiException { ErrorCode: "SERVICE_RULE" } rule && IsAdministrator && !_overrideConfirmed)
        {
            // Host refusals are merged with the ones already gathered here, without duplicates.
            var rules = _ruleBreaks.Append(rule.Message).Distinct().ToList();
            return AskOverride(rules);
        }
        return Said(ex);
    }

    /// <summary>
    /// Said next to the field a refused rule is about, telling an administrator they can
    /// choose to save over it.
    /// </summary>
    string? RuleNote(string? refusal) => refusal is null ? null
        : IsAdministrator ? $"{refusal} As an administrator you can save over this — Save will ask you to confirm."
        : refusal;

    /// <summary>
    /// Asks an administrator to confirm saving over the given rules.
    /// </summary>
    string AskOverride(IReadOnlyList<string> rules)
    {
        OverrideRules = rules.ToArray();
        _askingOverride = true;
        SaveQuestion = "Everybody else is refused here. Save over it only where the record really does need to say this — saving over it is recorded against your name.";
        return OverrideAsked;
    }

    /// <summary>
    /// Resets every question flag together, so no leftover answer carries over to a later save.
    /// </summary>
    void ClearOverride()
    {
        _ruleBreaks.Clear();
        _overrideConfirmed = false;
        _askingOverride = false;
        _askingMove = false;
        _moveConfirmed = false;
        OverrideRules = [];
        Overspend = null;
    }

    bool BuildExitService(UserDetailDto user)
    {
        if (user.UserType != UserType.ServiceUser || _serviceClientId != user.Id || !CanExitServices)
            return false;

        // Every line is put into its end-state form once for the assessment; the display below
        // converts each line again.
        var lines = _serviceLines.Select(ClientServicesRules.EndLine).ToList();
        var before32 = true;
        var decision = ClientServiceEndRules.Assess(
            lines, before32, user.Status is UserStatus.ServiceEnded ? user.TerminationDate ?? user.TerminatedAt : null,
            Raldalio.Core.Time.NzClock.Today);
        // When the decision is not offered, no page is built and the caller gets false.
        if (!decision.IsOffered) return false;

        var who = user.PreferredName is { Length: > 0 } preferred ? preferred : user.FirstName;
        SetHead("Exit service", decision.CanEnd
            ? $"Every service line of {who}'s has ended. This ends them as a client."
            : decision.AvailableFrom is { } from
                ? $"{who}'s service ends by itself on {Long(from)}."
                : $"{who}'s service cannot be ended yet.",
            "To bring them back later, add a New referral on the Services tab. It opens a new line and puts them back on a team.");

        Items.Add(new GroupHead("Their service lines"));
        foreach (var line in _serviceLines)
            Items.Add(new FieldRow(new LockedField(LineLabel(line), LineEndWords(ClientServicesRules.EndLine(line)))));
        // When the service cannot end yet, the reason is shown as a warning and the page opens
        // view-only with no save button.
        if (!decision.CanEnd)
            Items.Add(new NoteLine(decision.Refusal!, "warn"));

        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField("Service ended on",
            decision.CanEnd && decision.LastDay is { } last
                ? $"{Long(last)}, their last day of service"
                : decision.AvailableFrom is { } later ? $"Ends by itself on {Long(later)}, the day after their last day of service"
                : "Once every line has ended")));
        Items.Add(new FieldRow(new LockedField("Their team", TeamLeaveWords(user))));
        Items.Add(new FieldRow(new LockedField("Where they are listed", "Under Ended on the People list, from the same date")));
        Items.Add(new FieldRow(new LockedField("Their record", "Unchanged: every line, exit, claim, note and document stays")));
        Items.Add(new FieldRow(new LockedField("Sign-in", "They can no longer sign in from the same date. Their login is kept.")));

        if (decision.CanEnd)
        {
            Confirm("Exit service", "Exit service", isCaution: true);
            var clientId = user.Id;
            _commit = async () =>
            {
                // Only a refusal from the host becomes the override question or a message; other
                // exceptions are not caught here.
                try { await _apiClient.ExitClientServiceAsync(clientId); return null; }
                catch (Exception ex) when (ex.IsRefusal()) { return Refused(ex); }
            };
        }
        else
        {
            Eyebrow = "Exit service";
            SaveLabel = string.Empty;
            IsConfirm = true;
            IsViewing = true;
            ViewEditScope = null;
        }
        return true;
    }

    static string LineEndWords(ClientEndLine line) => ClientServiceEndRules.StateOf(line) switch
    {
        ClientEndLineState.Pending when !line.ExitPending =>
            "Marked as ending with no exit document, so nobody can approve it",
        ClientEndLineState.Pending => line.LastDay is { } pending
            ? $"Exit waiting on approval · last day {Raldalio.Client.Funding.FundingText.Day(pending)}"
            : "Exit waiting on approval",
        ClientEndLineState.Ended =>
            (line.LastDay is { } ended ? $"Ended {Raldalio.Client.Funding.FundingText.Day(ended)}" : "Ended") +
            (line.ProcessedOn is { } approved && approved.Year > 1900 ? $" · approved {Stamp(approved)}" : "") +
            (line.ExitReason is ReasonForExit.AddedInError ? " · added in error" :
             line.ExitReason is ReasonForExit.TransferredToAnotherNsg ? " · transferred" : ""),
        _ => "Still running"
    };

    static string TeamLeaveWords(UserDetailDto user)
    {
        // The primary team is put first, so it is the one named; the rest are only counted.
        var teams = user.Teams.OrderByDescending(t => t.IsPrimaryTeam).ToList();
        if (teams.Count == 0) return "On no team";
        var more = teams.Count - 1;
        return "Leaves " + teams[0].TeamName + (more > 0 ? " and " + Raldalio.Client.Funding.FundingText.Plural(more, "other team", "other teams") : string.Empty);
    }

    static string Long(DateTime day) => day.ToString("d MMMM yyyy", Raldalio.Core.NzCulture.Nz);

    /// <summary>
    /// Which client the editor's links point at.
    /// </summary>
    public int ClientIdForLinks => _serviceClientId;

    public async Task SetServiceContextAsync(int serviceClientId, IReadOnlyList<ServiceLineListDto> lines)
    {
        _serviceClientId = serviceClientId;
        _serviceLines = lines;
        _typesUnreadable = false;
        _activeTypesSwitchedOff = false;
        _nascsUnreadable = false;

        // Cached across the editor's lifetime: every later visit is served straight from the cache.
        if (_serviceTypes.Count > 0 && _nascs.Count > 0) return;

        // Set before the first await, so the blocker already reports loading while the reads run.
        _referenceLoading = true;   // before the first await, so the button already reads as off
        try
        {
            if (_serviceTypes.Count == 0)
            {
                // Retired ones are read too; IsActive and SwitchedOff decide what gets offered.
                try
                {
                    // Inactive types are read too; what gets offered is decided from IsActive and
                    // SwitchedOff.
                    _serviceTypes = await _apiClient.GetServiceLineTypesAsync(includeInactive: true) ?? [];

                    // Empty may mean the active types are there but switched off for the organisation.
                    _activeTypesSwitchedOff = _serviceTypes.Count == 0
                        && (await ActiveTypesSwitchedOffAsync());
                }
                catch { _typesUnreadable = true; }   // cached once a good read is had; a retry is the caller's before opening
            }
            if (_nascs.Count == 0)
                try { _nascs = await _apiClient.GetServiceLineNascsAsync() ?? []; }
                catch { _nascsUnreadable = true; }   // likewise cached on success only
        }
        finally { _referenceLoading = false; }
    }

    async Task<bool> ActiveTypesSwitchedOffAsync()
    {
        try
        {
            var full = await _apiClient.GetServiceLineTypesAsync(includeInactive: false) ?? [];
            return full.Any(t => t.IsActive && t.SwitchedOff);
        }
        catch { return false; }
    }

    /// <summary>
    /// Why the Services tab's button is held off right now, or null when it is fine to offer it.
    /// </summary>
    public string? AddServiceLineBlocker
    {
        get
        {
            // The order matters: loading and read failures come first, so an empty list is not
            // reported as missing setup while it is still loading or unreadable.
            if (_serviceClientId == 0 || _referenceLoading)
                return "The service types are still loading. Try again in a moment.";
            if (_typesUnreadable)
                return "The service types could not be read, so there is nothing to choose from. Try again in a moment.";
            if (_activeTypesSwitchedOff || (_serviceTypes.Count > 0 && _serviceTypes.All(t => t.SwitchedOff)))
                return "This part of Raldalio is not switched on for your organisation.";
            if (_serviceTypes.Count == 0)
                return "No service type is marked active in your organisation's reference lists, so there is nothing to enrol this client in. An administrator turns them on in Admin → Reference data.";
            if (_nascsUnreadable)
                return "The NASC list could not be read, so the line cannot say who funds it. Try again in a moment.";
            if (_nascs.Count == 0)
                return "No NASC is recorded in your organisation's reference lists, and a service line has to name the agency that funds it. An administrator adds them in Admin → Reference data.";
            // Administrators skip the line-count and held-type checks below.
            if (IsAdministrator) return null;

            var maxLines = MaxLinesRule();
            if (maxLines is not null) return maxLines;

            var held = HeldTypeIds();
            // Once every type that is not switched off already has a line here, there is nothing
            // left to add.
            return _serviceTypes.All(t => t.SwitchedOff || held.Contains(t.Id))
                ? "This client already holds a line for every active service type. A line has to be ended before its type can be used again."
                : null;
        }
    }

    /// <summary>
    /// A primary and a secondary line is the most a client carries: refused once two lines are live.
    /// </summary>
    string? MaxLinesRule()
    {
        var live = LiveLines().Count;
        // Two live lines is the most allowed; a third is refused.
        return live < 2 ? null : $"This client already holds {live} live service lines — a primary and a secondary is the most a " +
            "client carries. End one before adding another.";
    }
}
