using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Medications;
using Raldalio.Core.Time;

namespace Raldalio.Client.Residential;

/// <summary>
/// What you can do at a house: upload the layout, record a medication dose, supply it, or check it.
/// </summary>
public static partial class HouseFlows
{
    /// <summary>
    /// The house, as someone stood in it would describe it, and the things you are allowed to do
    /// with it.
    /// </summary>
    public static Record LayoutRecord(HouseDto h)
    {
        List<Act> actions = [];
        // A sold house keeps its layout visible, but nobody can upload, replace or remove it,
        // whatever the viewer's own permission says.
        if (h.Viewer.CanChangeHouse && h.Status != Core.Houses.HouseStatus.Sold)
        {
            actions.Add(new Act(LayoutUpload, h.Layout is null ? "Upload the layout" : "Replace the layout"));
            // Removal is offered only when there is a layout to remove; the third argument marks
            // it apart from the upload action.
            if (h.Layout is not null) actions.Add(new Act(LayoutRemove, "Remove the layout", true));
        }
        // The layout row reads as day, then uploader if known, then a count of earlier versions if
        // any. For example, two earlier uploads add "· 2 earlier versions".
        List<Line> floorPlans = h.Layout is { } l
            ? [new(l.FileName, ResidentialCentreRules.Day(NzClock.FromUtc(l.UploadedAt)) + (l.UploadedBy is null ? "" : " · " + l.UploadedBy) + (h.EarlierLayouts > 0 ? " · " + ResidentialCentreRules.Plural(h.EarlierLayouts, "earlier version", "earlier versions") : ""), FileId: l.Id)]
            : [];
        return new Record(
            Title: "House at " + Code(h),
            Eyebrow: "House layout",
            Facts: [],
            Acts: actions,
            Sections: [ new Section("Layout", floorPlans.Count > 0 ? "1" : "None", floorPlans, "No layout attached.") ]);
    }

    // ------------------------------------------------- medication, in the house workspace

    /// <summary>
    /// The fields of a medication command, given the chart the workspace has already loaded.
    /// </summary>
    private static Spec? MedsFor(string id, Ctx? c)
    {
        // Without a loaded board, resident and chart line there is nothing to build a form from,
        // so every command falls through to null rather than showing a partial form.
        if (c?.Board is not { } b || c.MedResident is not { } r || c.MedLine is not { } line) return null;
        switch (id)
        {
            case MedDose:
            {
                List<Field> fields = [];
                // Above everything else.
                if (r.AllergyTone == "warn") fields.Add(new("allergy", Kind.Note, r.Allergy, false, Tone: "warn"));
                // The second check gates the dose. Saying so now costs a line and saves the worker
                // filling the whole thing in and being told at the end.
                if (!line.Checked) fields.Add(new("unchecked", Kind.Note, "This medicine has not had its second check, so it cannot be recorded as given. A refusal, a withheld or a missed dose can be.", false, Tone: "warn"));
                // A refusal earlier this round, so the dose is being offered again.
                BoardDoseDto? prior = !line.IsPrn && c.MedRound is { } round ? ResidentialCentreRules.DoseAt(b, line, round) : null;
                // Only a scheduled dose can have been refused earlier this round; as-needed lines,
                // or a workspace with no round loaded, leave prior null and never count as offered
                // again.
                bool offeredAgain = prior is { Status: DoseStatus.Refused };
                if (offeredAgain)
                    fields.Add(new("before", Kind.Line, "", false, Defs: [("Refused at", MedicationRules.Clock(NzClock.FromUtc(prior!.GivenAt).TimeOfDay) + (prior.By is null ? "" : " by " + prior.By)), ("Why", string.IsNullOrWhiteSpace(prior.Notes) ? "Not given" : prior.Notes!.Trim())]));
                // Administered is offered only once the line has had its second check, and Missed
                // is dropped when the resident already refused this round, since they were offered
                // it. The first option left becomes the default status, so the list is never empty
                // while the refusal options remain.
                List<Option> statuses = DoseStatuses.Where(s => (line.Checked || s.Value != "Administered") && (!offeredAgain || s.Value != "Missed")).ToList();
                fields.Add(new("status", Kind.Choice, "What happened", false, Value: statuses[0].Value, Options: statuses));
                // The five rights are ticked one by one; they apply to a dose given and not a dose refused.
                if (line.Checked) fields.Add(new("rights", Kind.Checks, "Five rights", true, null, FiveRights, null, null, ("status", "Administered"), null, null, null, false, null, true));
                // The time starts at the board's current time of day; the help text states the
                // rule that it must be today and not after now.
                fields.Add(new("time", Kind.DateTime, "Time given", true, Value: Iso(b.Now.TimeOfDay), Help: "Today, and not later than now.", Snug: true));
                fields.Add(new("for", Kind.Line, "", false, Defs: [("For", DoseTimingWord(b, line, c.MedRound))]));
                if (line.IsPrn) fields.Add(new("why", Kind.Text, "Why it was needed", true, Hint: line.PrnIndication ?? "What it was given for", When: ("status", "Administered"), Help: ResidentialCentreRules.AsNeeded(b, r).FirstOrDefault(p => p.Line.Id == line.Id)?.Sub));
                // A "notes" field is added for each status, each shown only while that status is
                // chosen. Refused, withheld and missed doses make the reason required, and an
                // administered dose gets an optional notes field from the next loop.
                foreach (Option s in DoseStatuses.Where(s => s.Value != "Administered"))
                    fields.Add(new("notes", Kind.Area, "Why it was not given", true, Hint: "What they said, or what stopped it being given", When: ("status", s.Value)));
                foreach (Option s in DoseStatuses.Where(s => s.Value is "Administered"))
                    fields.Add(new("notes", Kind.Area, "Notes", false, When: ("status", s.Value)));

                return new Spec(
                    Id: MedDose,
                    Title: $"Record a dose · {(line.IsPrn ? "as needed" : c.MedRound is { } r1 && line.Slots.Any(s => s.Round is not null) ? MedicationRules.RoundWord(r1).ToLowerInvariant() + " round" : "today")}",
                    Eyebrow: $"{r.Name} · {line.Name} {line.Dosage}",
                    Commit: "Save dose",
                    Fields: fields,
                    Done: "Dose saved");
            }
            // The last argument disables the check when the line cannot be checked by this worker,
            // so the form still shows the rows but cannot be submitted.
            case MedCheck:
                return new Spec(
                    Id: id,
                    Title: "Second check",
                    Eyebrow: $"{r.Name} · {line.Name}",
                    Commit: "Check line",
                    Fields:
                    [
                        // The label against the order, which is what a second pair of eyes does.
                        new("info", Kind.Line, "", false, Defs: Raldalio.Client.Profile.MedicationChartRules.SecondCheckRows(line.Dosage, line.Route, line.IsPrn, line.Slots, line.EnteredBy, line.EnteredOn, line.Prescriber, line.Pack).ToList()),
                        new("file", Kind.Note, "Compare it with the prescription itself. Prescription files come into Raldalio NEXT with the move; until then use the copy in the medication folder.", false, Tone: "info"),
                        new("compared", Kind.Check, "I have compared this line with the prescription", true),
                    ],
                    Danger: false,
                    Done: "Line checked",
                    Blocked: !line.CanCheck);
            // Received defaults to the board's day. Tablet counts are optional, so a supply can be
            // recorded before anyone has counted.
            case MedSupply:
                return new Spec(
                    Id: id,
                    Title: "Record a supply",
                    Eyebrow: $"{r.Name} · {line.Name}",
                    Commit: "Save supply",
                    Done: "Supply saved",
                    Fields:
                    [
                        new("received", Kind.Date, "Received", true, Help: "Not in the future.", Value: Iso(b.Day), Snug: true),
                        new("covers", Kind.Choice, "Covers", false, Value: "Monthly", Options: [new("Weekly", "7 days"), new("Fortnightly", "14 days"), new("Monthly", "30 days")]),
                        new("count", Kind.Number, "Tablets received", false, Hint: "Optional", Snug: true),
                        new("left", Kind.Number, "Remaining before this", false, Hint: "Optional", Snug: true),
                        new("info", Kind.Line, "", false,
                            Defs: [("Next supply now", line.NextSupplyOn is { } n ? ResidentialCentreRules.Day(n) : "Not set"), ("Pack", line.Pack ?? "Loose, not in a pack")]),
                    ]);
            // Commands that are not medication ones get no fields from this method.
            default:
                return null;
        }
    }

    /// <summary>
    /// The line's timing in a phrase, for the card that asks for the dose.
    /// </summary>
    public static string DoseTimingWord(PlaceBoardDto b, BoardLineDto l, MedicationRound? round)
    {
        if (l.IsPrn) return "As needed";
        // With no round loaded, or a line whose slots carry no round, the dose is timed only by
        // the day.
        if (round is not { } r || l.Slots.All(s => s.Round is null)) return "Today, any round";
        DoseTimeliness w = MedicationRules.Timeliness(MedicationRules.WindowOf(r), b.Day, b.Now);
        // On time is spelled out here; every other timeliness uses its own word, lower-cased to
        // sit after the round.
        return MedicationRules.RoundWord(r) + " round · " + (w == DoseTimeliness.OnTime ? "on time" : MedicationRules.TimelinessWord(w).ToLowerInvariant());
    }

    /// A sum with its sign carried, for the line on a statement.
    public static string Signed(decimal amount) => (amount < 0 ? "−" : "+") + ResidentialCentreRules.Money(Math.Abs(amount));
}
