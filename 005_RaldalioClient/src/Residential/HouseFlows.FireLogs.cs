/*
 * Builds the screen data for a house's damage reports, fire safety logs and layout file.
 * DamageRecord and FireLogRecord turn a DTO into a Record: a title, rows of label and value pairs,
 * and the actions the permission flags on the DTOs allow. FireFor and LayoutFor map an action id
 * to a form Spec, or to null when the id is not theirs or its preconditions fail. FireLogFields
 * builds the fire log inputs and is shared by the add and edit forms.
 */
namespace Raldalio.Client.Residential;

using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;
using Raldalio.Core.Time;

public static partial class HouseFlows
{
    /// <summary>
    /// Gathers the report's actions, its display rows and its document lines into one Record, using
    /// p's permissions and the report's open status.
    /// </summary>
    public static HouseFlows.Record DamageRecord(HouseDto h, HousePropertyDto p, DamageReportDto d)
    {
        // Booking, clearing a visit and recording a repair are only offered while DamageRules says
        // the status is open.
        var open = DamageRules.IsOpen(d.Status);

        var acts = new List<HouseFlows.Act>();

        // For an open report with a booked visit and p.CanChange, the actions are "Change the
        // visit", "Clear the visit", "Record the repair", "Edit report" and "Add documents", in
        // that order. For a report that is not open, only the last two are offered.
        if (p.CanChange)
        {
            if (open)
            {
                acts.Add(new HouseFlows.Act(HouseFlows.DamageBook, d.BookedOn is null ? "Book a repair visit" : "Change the visit", false));
            }

            if (open && d.BookedOn is not null)
            {
                acts.Add(new HouseFlows.Act(HouseFlows.DamageBookClear, "Clear the visit", false));
            }

            if (open)
            {
                acts.Add(new HouseFlows.Act(HouseFlows.DamageRepair, "Record the repair", false));
            }

            acts.Add(new HouseFlows.Act(HouseFlows.DamageEdit, "Edit report", false));
            acts.Add(new HouseFlows.Act(HouseFlows.DamageDocument, "Add documents", false));
        }

        // Delete depends only on p.CanDelete, so it can appear even when CanChange is false.
        if (p.CanDelete)
        {
            acts.Add(new HouseFlows.Act(HouseFlows.DamageDelete, "Delete report", true));
        }

        // These six rows always appear. Fields that are absent are filled with fallback text
        // rather than being left out.
        var main = new List<(string, string)>
        {
            ("Status", DamageRules.StatusWord(d.Status)),
            ("How bad", DamageRules.SeverityWord(d.Severity)),
            ("Reported", ResidentialCentreRules.Day(d.ReportedOn) + (d.FromLegacy ? " · from SiteTerminal" : d.ReportedBy is null ? "" : " · " + d.ReportedBy)),
            ("Where", d.Location ?? "Not recorded"),
            ("Tradesperson", d.TradespersonName is null ? "Not recorded" : d.TradespersonName + (d.TradespersonPhone is null ? "" : " · " + d.TradespersonPhone)),
            ("Visit", d.BookedOn is { } on ? ResidentialCentreRules.Day(on) + (d.BookedStart is { } t ? " · " + ResidentialCentreRules.Time(t) + (d.BookedEnd is { } e ? " to " + ResidentialCentreRules.Time(e) : "") : "") : "Not booked"),
        };

        // more refers to the same list as main, so the optional rows below are added after the six
        // fixed ones.
        var more = main;

        // Each optional row is added only when its main value is present. Its secondary parts,
        // such as a date or payer, are appended after " · " only when they are set too.
        if (d.AssessmentNotes is not null)
        {
            more.Add(new("Assessment", d.AssessmentNotes));
        }

        if (d.QuoteAmount is { } q)
        {
            more.Add(new("Quote", ResidentialCentreRules.Money(q) + (d.QuoteOn is { } qo ? " · " + ResidentialCentreRules.Day(qo) : "")));
        }

        if (d.ApprovedOn is { } ap)
        {
            more.Add(new("Approved", ResidentialCentreRules.Day(ap) + (d.ApprovedBy is null ? "" : " · " + d.ApprovedBy)));
        }

        if (d.RepairOn is { } r)
        {
            more.Add(new("Repaired", ResidentialCentreRules.Day(r) + (d.RepairCost is { } rc ? " · " + ResidentialCentreRules.Money(rc) : "") + (d.PaidOn is { } rp ? " · paid " + ResidentialCentreRules.Day(rp) : "")));
        }

        if (d.RepairNotes is not null)
        {
            more.Add(new("What was done", d.RepairNotes));
        }

        if (d.InsuranceClaimNumber is { } c)
        {
            more.Add(new("Insurance claim", c + (d.InsuranceClaimOn is { } co ? " · " + ResidentialCentreRules.Day(co) : "")));
        }

        if (d.InsurancePaid is { } ic)
        {
            more.Add(new("Insurance paid", ResidentialCentreRules.Money(ic) + (d.InsurancePaidOn is { } io ? " · " + ResidentialCentreRules.Day(io) : "")));
        }

        if (d.Notes is not null)
        {
            more.Add(new("Notes", d.Notes));
        }

        // Each document becomes a line with no actions, keyed by the file's Id. Its upload time
        // passes through NzClock.FromUtc before it is shown as a day.
        var files = d.Documents
            .Select(f => new HouseFlows.Line(f.FileName, ResidentialCentreRules.Day(NzClock.FromUtc(f.UploadedAt)) + (f.UploadedBy is null ? "" : " · " + f.UploadedBy), Array.Empty<HouseFlows.LineAct>(), f.Id))
            .ToList();

        // The title uses the house code and the report description sits under it. There is one
        // section, headed Documents, which shows the file count formatted with HouseFlows.Inv and
        // has a text for when the list is empty.
        return new HouseFlows.Record(
            "Damage at " + HouseFlows.Code(h),
            d.Description,
            more,
            acts,
            null,
            [new("Documents", files.Count.ToString(HouseFlows.Inv), files, "No documents.")],
            null,
            "Open profile");
    }

    /// <summary>
    /// Returns null for any id other than the three fire log ids. It also returns null when the
    /// context lacks the safety permissions or the log that the form needs.
    /// </summary>
    private static HouseFlows.Spec? FireFor(string id, HouseFlows.Ctx c)
    {
        var h = c.House;
        var s = c.Safety;

        switch (id)
        {
            case FireLogAdd:
                {
                    if (s is null)
                    {
                        return null;
                    }

                    // Inspection and Drill need s.CanChange, while an alarm activation also
                    // accepts s.CanLog. With only CanLog, the single option is AlarmActivation and
                    // it becomes the default. With CanChange, all three are offered and Inspection
                    // is the default.
                    var opts = new List<HouseFlows.Option>();

                    if (s.CanChange)
                    {
                        opts.Add(new("Inspection", FireLogRules.KindWord(FireLogKind.Inspection)));
                        opts.Add(new("Drill", FireLogRules.KindWord(FireLogKind.Drill)));
                    }

                    if (s.CanLog || s.CanChange)
                    {
                        opts.Add(new("AlarmActivation", FireLogRules.KindWord(FireLogKind.AlarmActivation)));
                    }

                    // A user with neither permission gets no form at all.
                    if (opts.Count == 0)
                    {
                        return null;
                    }

                    var fields = new List<HouseFlows.Field>
                    {
                        new("kind", HouseFlows.Kind.Seg, "What happened", true, opts[0].Value, opts),
                    };

                    // Enum.Parse relies on each option Value matching a FireLogKind name exactly.
                    // Fields for every offered kind are built here, each carrying the condition
                    // from HouseFlows.Show.
                    fields.AddRange(HouseFlows.FireLogFields(h, null, opts.Select(k => Enum.Parse<FireLogKind>(k.Value))));

                    fields.AddRange(HouseFlows.AlsoFields(h, null));

                    return new HouseFlows.Spec(id, "Record fire safety", "At " + h.Name, "Save record", fields, false, "Recorded", false);
                }

            case FireLogEdit:
                {
                    var x = c.FireLog;

                    if (x is null)
                    {
                        break;
                    }

                    // An existing record keeps its kind, so only that kind's fields are built. The
                    // house selection is prefilled from x.Houses.
                    var fields = HouseFlows.FireLogFields(h, x, [x.Kind]);

                    fields.AddRange(HouseFlows.AlsoFields(h, x.Houses));

                    return new HouseFlows.Spec(id, "Edit " + FireLogRules.KindWord(x.Kind).ToLowerInvariant(), ResidentialCentreRules.Day(x.OccurredOn), "Save record", fields, false, "Saved", false);
                }

            case FireLogDelete:
                {
                    var x = c.FireLog;

                    if (x is null)
                    {
                        break;
                    }

                    // The delete form shows a notice and asks for a reason. Its subtitle is the
                    // day the event occurred.
                    return new HouseFlows.Spec(id, "Delete " + FireLogRules.KindWord(x.Kind).ToLowerInvariant(), ResidentialCentreRules.Day(x.OccurredOn), "Delete record",
                        [
                            new("warn", HouseFlows.Kind.Warn, "It stays in the house history.", false, null, null, null, null, null, "info"),
                            HouseFlows.Reason("Reason"),
                        ], true, "Deleted", false);
                }
        }

        return null;
    }

    /// <summary>
    /// A null x means a new record. In that case the inputs are empty and the day starts at
    /// h.Today; otherwise every input is prefilled from x.
    /// </summary>
    private static List<HouseFlows.Field> FireLogFields(HouseDto h, FireLogDto? x, IEnumerable<FireLogKind> kinds)
    {
        var adding = x is null;

        var fields = new List<HouseFlows.Field>
        {
            new("date", HouseFlows.Kind.Date, "Day", true, (x?.OccurredOn ?? h.Today).ToString("yyyy-MM-dd"), null, "Not in the future."),
            new("time", HouseFlows.Kind.Time, "Time", false, x?.OccurredAt is { } t ? t.ToString("hh\\:mm") : null),
        };

        foreach (var kind in kinds)
        {
            // adding is passed along so Show can decide the condition for this kind's fields.
            var when = HouseFlows.Show(kind, adding);

            switch (kind)
            {
                case FireLogKind.Inspection:
                    fields.AddRange(
                    [
                        new("insBy", HouseFlows.Kind.Text, "Done by", true, x?.ConductedBy, null, null, "Fire Protection Ltd", when),
                        new("result", HouseFlows.Kind.Seg, "Result", true, x?.Result?.ToString() ?? nameof(FireInspectionResult.Pass),
                        [
                            new("Pass", "Pass"),
                            new("ActionRequired", "Action required"),
                            new("Fail", "Fail"),
                        ], null, null, when),
                        new("checked", HouseFlows.Kind.Area, "What was checked", false, x?.ItemsChecked, null, null, "Smoke alarms, extinguishers, exit signs", when),
                        new("issues", HouseFlows.Kind.Area, "Issues found", false, x?.IssuesFound, null, null, null, when),
                        new("insAction", HouseFlows.Kind.Area, "Action required", false, x?.ActionRequired, null, null, null, when),
                        new("next", HouseFlows.Kind.Date, "Next inspection due", false, x?.NextDueOn is { } dd ? dd.ToString("yyyy-MM-dd") : null, null, "After this one.", null, when),
                    ]);
                    break;

                case FireLogKind.Drill:
                    fields.AddRange(
                    [
                        new("drillBy", HouseFlows.Kind.Text, "Run by", false, x?.ConductedBy, null, null, null, when),
                        new("people", HouseFlows.Kind.Int, "People who took part", true, x?.ParticipantCount?.ToString(HouseFlows.Inv), null, null, null, when),
                        new("minutes", HouseFlows.Kind.Int, "Time to get everyone out (minutes)", false, x?.EvacuationMinutes?.ToString(HouseFlows.Inv), null, null, null, when),
                        new("observations", HouseFlows.Kind.Area, "Observations", false, x?.Observations, null, null, null, when),
                    ]);
                    break;

                case FireLogKind.AlarmActivation:
                    fields.AddRange(
                    [
                        new("reason", HouseFlows.Kind.Area, "What set it off", true, x?.Reason, null, null, "Burnt toast", when),
                        new("outcome", HouseFlows.Kind.Area, "Outcome", false, x?.Outcome, null, null, null, when),
                        new("alarmAction", HouseFlows.Kind.Area, "Further action required", false, x?.ActionRequired, null, null, null, when),
                    ]);
                    break;
            }
        }

        return fields;
    }

    /// <summary>
    /// Actions follow the log's own CanEdit and CanDelete flags rather than the house's
    /// permissions.
    /// </summary>
    public static HouseFlows.Record FireLogRecord(HouseDto h, FireLogDto x)
    {
        var acts = new List<HouseFlows.Act>();

        if (x.CanEdit)
        {
            acts.Add(new HouseFlows.Act(HouseFlows.FireLogEdit, "Edit record", false));
        }

        if (x.CanDelete)
        {
            acts.Add(new HouseFlows.Act(HouseFlows.FireLogDelete, "Delete record", true));
        }

        // The time is appended to the day only when OccurredAt is set.
        var main = new List<(string, string)>
        {
            ("When", ResidentialCentreRules.Day(x.OccurredOn) + (x.OccurredAt is { } t ? " · " + ResidentialCentreRules.Time(t) : "")),
        };

        // Each kind shows its own rows. A missing value shows "Not recorded", "None recorded",
        // "None" or "Not set" depending on the row.
        switch (x.Kind)
        {
            case FireLogKind.Inspection:
                main.Add(("Result", x.Result is { } r ? FireLogRules.ResultWord(r) : "Not recorded"));
                main.Add(("Done by", x.ConductedBy ?? "Not recorded"));
                main.Add(("What was checked", x.ItemsChecked ?? "Not recorded"));
                main.Add(("Issues found", x.IssuesFound ?? "None recorded"));
                main.Add(("Action required", x.ActionRequired ?? "None"));
                // The due date is followed by RelativeDays measured against h.Today.
                main.Add(("Next inspection due", x.NextDueOn is { } d ? ResidentialCentreRules.Day(d) + " · " + ResidentialCentreRules.RelativeDays(d, h.Today) : "Not set"));
                break;

            case FireLogKind.Drill:
                main.Add(("Run by", x.ConductedBy ?? "Not recorded"));
                main.Add(("People who took part", x.ParticipantCount?.ToString(HouseFlows.Inv) ?? "Not recorded"));
                main.Add(("Time to get everyone out", x.EvacuationMinutes is { } minutes ? FireLogRules.MinutesWord(minutes) : "Not recorded"));
                main.Add(("Observations", x.Observations ?? "None recorded"));
                break;

            case FireLogKind.AlarmActivation:
                main.Add(("What set it off", x.Reason ?? "Not recorded"));
                main.Add(("Outcome", x.Outcome ?? "Not recorded"));
                main.Add(("Further action required", x.ActionRequired ?? "None"));
                break;
        }

        // The Houses row is added only when HousesWords returns text for x.Houses.
        if (HouseFlows.HousesWords(x.Houses) is { } houses)
        {
            main.Add(("Houses", houses));
        }

        // Legacy records show a fixed import note. Other records show the recorder, or
        // HouseFlows.ByStaff when none is stored, followed by the RecordedAt day after
        // NzClock.FromUtc.
        main.Add(("Recorded", x.FromLegacy ? "Brought across from SiteTerminal" : (x.RecordedBy ?? HouseFlows.ByStaff) + " · " + ResidentialCentreRules.Day(NzClock.FromUtc(x.RecordedAt))));

        return new HouseFlows.Record("Fire safety at " + HouseFlows.Code(h), FireLogRules.KindWord(x.Kind), main, acts, null, null, null, "Open profile");
    }

    /// <summary>
    /// Both layout forms require h.Viewer.CanChangeHouse; when it is missing, the break falls
    /// through to return null.
    /// </summary>
    private static HouseFlows.Spec? LayoutFor(string id, HouseFlows.Ctx c)
    {
        var h = c.House;

        switch (id)
        {
            case LayoutUpload:
                {
                    if (!h.Viewer.CanChangeHouse)
                    {
                        break;
                    }

                    // When a layout already exists, the title says "Replace" and the rule text
                    // notes that the current file is kept as an earlier version.
                    return new HouseFlows.Spec(id, h.Layout is null ? "House layout" : "Replace the house layout", h.Name, "Upload layout",
                    [
                        new("files", HouseFlows.Kind.File, "Layout", true, Rule: "PDF, JPEG or PNG, up to 10 MB" + (h.Layout is null ? "" : ". The current one stays as an earlier version."), Accept: HouseFlows.AcceptDocuments),
                    ], false, "Layout uploaded", false);
                }

            case LayoutRemove:
                {
                    if (!h.Viewer.CanChangeHouse)
                    {
                        break;
                    }

                    var layout = h.Layout;

                    // A house without a layout offers no remove form.
                    if (layout is null)
                    {
                        break;
                    }

                    return new HouseFlows.Spec(id, "Remove the house layout", layout.FileName, "Remove layout",
                        [
                            HouseFlows.Reason("Reason"),
                        ], true, "Layout removed", false);
                }
        }

        return null;
    }
}
