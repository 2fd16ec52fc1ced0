/*
 * Builds the residential client's safety records and its resident-appointment forms. HazardRecord
 * and PlanRecord turn a house's safety data into a Record of labelled rows, permission-gated
 * actions and sections for photos, documents and reviews. ResidentTimesFor picks the form Spec for
 * adding, changing or removing a resident appointment, and takes its day, time and purpose fields
 * from ResidentTimeFields. The purpose options mix work types, which TypeValue marks with a "t"
 * prefix, and reasons written as bare numbers; WhatFor parses a picked value back into a pair of
 * ids. ResidentTimeLine formats one appointment or away period as a single roster line.
 */
using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using static Raldalio.Client.Residential.ResidentialCentreRules;

namespace Raldalio.Client.Residential;

public static partial class HouseFlows
{
    /// <summary>One residential house's hazard record.</summary>
    public static Record HazardRecord(HouseDto h, HouseSafetyDto s, HazardDto x)
    {
        // Any status other than Open counts as closed here. This one test drives the status row,
        // the extra Closed row and the choice between Close and Reopen, so exactly one of those
        // two is ever offered.
        var open = x.Status == HazardStatus.Open;
        // Only an open hazard's review actions enable.
        var acts = new List<Act>();
        if (open && s.CanChange) acts.Add(new(HazardReview, "Review", false));
        if (open && s.CanChange) acts.Add(new(HazardEdit, "Edit hazard", false));
        if (s.CanLog) acts.Add(new(HazardPhoto, "Add photos", false));
        if (open && s.CanDecide) acts.Add(new(HazardClose, "Close hazard", false));
        if (!open && s.CanDecide) acts.Add(new(HazardReopen, "Reopen hazard", false));
        // The third Act argument marks a destructive action, and Delete hazard is the only one
        // here that sets it.
        if (s.CanDelete) acts.Add(new(HazardDelete, "Delete hazard", true));
        var rows = new List<(string, string)>
        {
            ("Rating", PropertyRules.RiskWord(x.Rating) + " · " + PropertyRules.LikelihoodWord(x.Likelihood)
                + ", " + PropertyRules.ConsequenceWord(x.Consequence)),
            ("Status", open ? "Open" : "Closed"),
            ("Identified", Day(x.DateIdentified) + (x.RaisedBy is null ? "" : " · " + x.RaisedBy)),
            ("Next review", x.NextReview is { } n ? Day(n) + " · " + RelativeDays(n, s.Today) : "Not set"),
            ("Who may be harmed", x.WhoMayBeHarmed),
            ("Possible harm", x.PossibleHarm),
            ("Controls", x.Controls ?? "None recorded"),
            ("Further action", x.FurtherAction ?? "None"),
            ("Person responsible", x.PersonResponsible ?? "Not set"),
            ("Target date", x.Target is { } t ? Day(t) : "Not set"),
        };
        // ClosedAt is converted from UTC to NZ time before formatting. Each of the three parts
        // drops out when it is null, so a closure with nothing recorded still adds the row, with
        // an empty value.
        if (!open) rows.Add(("Closed", (x.ClosedAt is { } c ? Day(NzClock.FromUtc(c)) : "")
            + (x.ClosedBy is null ? "" : " · " + x.ClosedBy)
            + (x.ActionTaken is null ? "" : ": " + x.ActionTaken)));
        // The Houses row is added only when HousesWords gives a non-null string.
        if (HousesWords(x.Houses) is { } places) rows.Add(("Houses", places));
        // The name is inserted last at index 0, so it heads the rows whatever optional rows were
        // appended above.
        rows.Insert(0, ("Hazard", x.Hazard));

        // Each photo line carries its own Delete action only for users who may delete, and keeps
        // the file id so the action can name which photo it removes.
        var photos = x.Photos.Select(f => new Line(f.FileName,
            Day(NzClock.FromUtc(f.UploadedAt)) + (f.UploadedBy is null ? "" : " · " + f.UploadedBy),
            s.CanDelete ? new[] { new LineAct(HazardPhotoDelete, "Delete", f.Id, Danger: true) } : Array.Empty<LineAct>(),
            Id: f.Id)).ToList();
        // Blank or null parts are filtered out before joining, so no stray separators appear. For
        // example, a re-rate that leaves the rating unchanged, with controls updated and a note,
        // reads "Re-rated · day" over "controls updated · note · by".
        var reviews = x.Reviews.Select(r => new Line(
            (r.Kind switch { HazardReviewKind.ReRate => "Re-rated", HazardReviewKind.Reopen => "Reopened", _ => "Reviewed" })
                + " · " + Day(r.ReviewedOn),
            string.Join(" · ", new[] { r.RatingAfter == r.RatingBefore ? null : "Rated " + PropertyRules.RiskWord(r.RatingAfter) + ", was " + PropertyRules.RiskWord(r.RatingBefore), r.ControlsUpdated ? "controls updated" : null, r.Note, r.By }.Where(v => !string.IsNullOrWhiteSpace(v))))).ToList();
        // The title pairs the hazard code with its risk word, and the area is shown as the
        // subtitle.
        return new Record(x.Code + " · " + PropertyRules.RiskWord(x.Rating), x.Area, rows, acts,
            Sections: new[]
            {
                new Section("Photos", photos.Count.ToString(Inv), photos, "No photos."),
                new Section("Reviews", reviews.Count.ToString(Inv), reviews, "Not reviewed yet."),
            }, OpenContext: "Open profile");
    }

    /// <summary>The plan and its drill record.</summary>
    public static Record PlanRecord(HouseDto h, HouseSafetyDto s)
    {
        var p = s.Plan;
        var acts = new List<Act>();
        if (s.CanChange)
        {
            // Action labels follow the plan's state: "Write the plan" when none exists, and
            // "Upload" or "Replace" depending on whether a document is already held.
            acts.Add(new(PlanEdit, p.Exists ? "Edit plan" : "Write the plan", false));
            acts.Add(new(PlanReview, "Record a review", false));
            acts.Add(new(PlanDocument, p.Document is null ? "Upload the plan document" : "Replace the plan document", false));
        }
        // Removal needs delete rights and an existing document; it is the only danger-flagged plan
        // action.
        if (s.CanDelete && p.Document is not null) acts.Add(new(PlanDocumentRemove, "Remove the plan document", true));

        var rows = new List<(string, string)>
        {
            ("Assembly point", p.AssemblyPoint ?? "Not recorded"), ("Main exit", p.PrimaryExit ?? "Not recorded"),
            ("Other exits", p.SecondaryExit ?? "Not recorded"),
            ("Last reviewed", p.LastReviewedOn is { } d ? Day(d) + (p.LastReviewedBy is null ? "" : " · " + p.LastReviewedBy) : "Not reviewed"),
            ("Next review due", p.NextReviewDue is { } n ? Day(n) + " · " + RelativeDays(n, s.Today) : "Not set"),
        };
        if (p.Details is { } det) rows.Add(("Details", det));

        // The section holds at most one line, for the current document. Earlier uploads are only
        // counted in its detail text, for example "· 2 earlier versions".
        var docs = p.Document is null
            ? new List<Line>()
            : new List<Line> { new(p.Document.FileName,
                Day(NzClock.FromUtc(p.Document.UploadedAt)) + (p.Document.UploadedBy is null ? "" : " · " + p.Document.UploadedBy)
                    + (p.EarlierDocuments > 0 ? " · " + Plural(p.EarlierDocuments, "earlier version", "earlier versions") : ""),
                Array.Empty<LineAct>(), Id: p.Document.Id) };
        // Each review line joins reviewer, note, next due date and the import marker, skipping
        // whichever are absent.
        var reviews = p.Reviews.Select(r => new Line(Day(r.ReviewedOn),
            string.Join(" · ", new[] { r.Reviewer, r.Note, r.NextReviewDue is { } n ? "next due " + Day(n) : null,
                r.FromLegacy ? "Brought across from SiteTerminal" : null }.Where(v => !string.IsNullOrWhiteSpace(v))))).ToList();
        return new Record("Fire safety at " + Code(h), "Evacuation plan", rows, acts,
            Sections: new[]
            {
                new Section("Plan document", docs.Count > 0 ? "1" : "None", docs, "No document uploaded."),
                new Section("Reviews", reviews.Count.ToString(Inv), reviews, "No review recorded."),
            }, OpenContext: "Open profile");
    }

    // ---- a resident's own appointments ---------------------------------------------

    private static Spec? ResidentTimesFor(string id, Ctx c) => id switch
    {
        // A new block opens on the span picked, or on the next day 10 to 11, and with a
        // single resident that resident is picked already.
        ResidentTimeAdd when c.Roster is { CanBook: true, AppointmentResidents.Count: > 0, ResidentReasons.Count: > 0 } rr
            => new Spec(id, "Resident appointment", "No staff with them", "Save appointment",
                new List<Field>
                {
                    new Field("info", Kind.Warn, ResidentTimeInfo, Tone: "info"),
                    new Field("client", Kind.Pick, "Resident", true,
                        rr.AppointmentResidents.Count == 1 ? rr.AppointmentResidents[0].ClientId.ToString(Inv) : null,
                        rr.AppointmentResidents.Select(x => new Option(x.ClientId.ToString(Inv), x.Name)).ToList()),
                }.Concat(ResidentTimeFields(
                    rr,
                    null,
                    c.ResidentSpan?.Start.Date ?? c.House.Today.Date.AddDays(1),
                    c.ResidentSpan?.Start.TimeOfDay,
                    c.ResidentSpan?.End.TimeOfDay)).ToList(),
                Done: "Appointment added"),
        // Who a time off concerns is fixed once it is booked: it is shown, not asked.
        ResidentTimeEdit when c.Roster is { } rr && c.ResidentTime is { CanChange: true, Away: false } t
            => new Spec(id, "Change appointment", t.Name, "Save changes",
                new[] { new Field("who", Kind.Tag, "Resident", Pairs: new[] { ("Resident", t.Name) }) }
                    .Concat(ResidentTimeFields(rr, t, t.Start.Date)).ToArray(),
                Done: "Appointment changed"),
        // Takes the block out of the house roster and this resident's own.
        ResidentTimeRemove when c.ResidentTime is { CanChange: true, Away: false } t
            => new Spec(id, "Remove appointment", t.Name + " · " + Day(t.Start), "Remove appointment",
                new[] { new Field("warn", Kind.Warn, "It comes off the house roster and " + t.Name + "'s roster. It stays in the roster history.", Tone: "info") },
                Delete: true, Done: "Appointment removed"),
        _ => null,
    };

    /// <summary>The fields an appointment takes.</summary>
    private static List<Field> ResidentTimeFields(
        ApptHouseRosterDto r, ApptResidentTimeDto? t, DateTime day, TimeSpan? from = null, TimeSpan? to = null)
    {
        // Times follow a precedence: the existing appointment first, then the passed-in span, then
        // 10:00 to 11:00.
        var inv = CultureInfo.InvariantCulture;
        // Work types come first in the list, with the "t" prefix, then reasons as bare numbers.
        // The prefix keeps a type and a reason with the same number apart.
        var opts = r.ClientShiftTypes.Select(x => new Option(TypeValue(x.Id), x.Name))
            .Concat(r.ResidentReasons.Select(x => new Option(x.Id.ToString(inv), x.Name))).ToList();
        // An edit keeps its own answer where it is still offered, else the first option.
        string? def = t?.ClientShiftTypeId is { } typeId && opts.Any(o => o.Value == TypeValue(typeId))
            ? TypeValue(typeId)
            : t?.ReasonId is { } reasonId && opts.Any(o => o.Value == reasonId.ToString(inv))
                ? reasonId.ToString(inv)
                : opts.FirstOrDefault()?.Value;
        // With no existing answer and no options, the default is null and the pick starts empty.
        return new()
        {
            new Field("date", Kind.Date, "Day", true, Iso(day)),
            new Field("from", Kind.Time, "From", true,
                Iso(t?.Start.TimeOfDay ?? from ?? TimeSpan.FromHours(10)),
                Hint: "On the quarter hour.", Quarter: true),
            new Field("to", Kind.Time, "To", true,
                Iso(t?.End.TimeOfDay ?? to ?? TimeSpan.FromHours(11)),
                Hint: "The same day.", Quarter: true),
            new Field("why", Kind.Pick, "What for", true, def, opts),
            new Field("note", Kind.Area, "Note",
                Hint: "Read only by staff who see the resident's Health section.",
                Value: t?.Note, Placeholder: "Dentist on Queen Street"),
        };
    }

    /// <summary>A work type's id as a pick value, told apart by its "t" prefix.</summary>
    public static string TypeValue(int typeId) => "t" + typeId.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>A pick value into its server fields: a "t"-prefixed number fills the
    /// second, any other number the first.</summary>
    public static (int Type, int? Reason) WhatFor(string? value)
    {
        // A bare "t", or "t" followed by anything that is not a number, fails this test. It then
        // fails the plain parse below too and gives (0, null), as do null and empty input.
        if (value is { Length: > 1 } v && v[0] == 't' && int.TryParse(v[1..], NumberStyles.Integer, CultureInfo.InvariantCulture, out int reason))
            return (0, reason);
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int type)
            ? (type, null)
            : (0, null);
    }

    /// <summary>One line on a resident's own roster: "Thu 12 Sep 10:00 to 11:00 · Dentist".
    /// Away is a run of days; anything else is one.</summary>
    public static string ResidentTimeLine(ApptResidentTimeDto t)
    {
        // For an away period, an open end reads "From day". A last day after the start gives a
        // range. Anything else, including a last day of null or on the start date, shows the start
        // day alone.
        string span = t.Away
            ? (BlockRules.IsOpenEnd(t.End)
                ? "From " + BlockRules.DayWords(t.Start)
                : BlockRules.LastDay(t.End) is { } last && last > t.Start.Date
                    ? BlockRules.DayWords(t.Start) + " to " + BlockRules.DayWords(last)
                    : BlockRules.DayWords(t.Start))
            : BlockRules.DayWords(t.Start) + " " + BlockRules.Span(t.Start, t.End);
        // An empty or null label leaves the span without a trailing separator.
        return string.IsNullOrEmpty(t.Label) ? span : span + " · " + t.Label;
    }
}
