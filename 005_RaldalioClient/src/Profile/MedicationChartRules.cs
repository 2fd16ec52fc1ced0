using System.Globalization;
using Raldalio.Application.DTOs.Medications;
using Raldalio.Core;
using Raldalio.Core.Medications;
using Raldalio.Core.Time;

namespace Raldalio.Client.Profile;

/// <summary>
/// The medication chart's record-to-words logic. Pure. No markup, no service, no state. The chart's
/// judgements about a record live here: which rounds are still to do, which are done, what is warned
/// and when a refused dose can be offered again. They can be tested without a browser.
/// </summary>
public static class MedicationChartRules
{
    /// <summary>
    /// Every date in these lines is formatted with the one shared culture, so the wording matches
    /// wherever it is shown.
    /// </summary>
    private static readonly CultureInfo Nz = NzCulture.Nz;
    private static readonly string[] DayNames = { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };

    /// <summary>A dose not given, as the chart shows one. A record, no behaviour.</summary>
    public sealed record NotGivenRow(string Title, string Meta, string Why, bool Critical);

    public const string PaneChart = "chart";
    public const string PaneMedicines = "medicines";

    /// <summary>The analogue safety-net line shown with the second check.</summary>
    public const string SecondCheckNote = "Compare it with the prescription itself. "
        + "Prescription files come into Raldalio NEXT with the move; until then use the copy in the medication folder.";

    /// <summary>
    /// 2 September 2025 reads "2 Sep 2025".
    /// </summary>
    public static string Day(DateTime d) => d.ToString("d MMM yyyy", Nz);

    public static string Short(DateTime d) => d.ToString("d MMM", Nz);

    /// <summary>"500 mg · oral".</summary>
    public static string DoseLine(string dosage, MedicationRoute route)
        => dosage + " · " + MedicationRules.RouteWord(route).ToLowerInvariant();

    /// <summary>The second check's rows: dose and route, rounds, who entered it and when, and the
    /// prescription.</summary>
    public static IReadOnlyList<(string Label, string Text)> SecondCheckRows(string dosage, MedicationRoute route, bool isPrn,
        IReadOnlyList<BoardSlotDto> slots, string? enteredBy, DateTime? enteredOn, string? prescriber, string? pack)
        =>
        [
            ("Dose", dosage + ", " + MedicationRules.RouteWord(route).ToLowerInvariant()),
            ("Rounds", isPrn ? "As needed" : string.Join(", ", slots.Select(s => s.Round is { } r ? MedicationRules.RoundWord(r) : "Once a day, any round"))),
            ("Entered by", (enteredBy ?? "Someone") + (enteredOn is { } on ? ", " + Day(on.ToLocalTime()) : "")),
            ("Prescription", (prescriber ?? "Prescriber not recorded") + (pack is null ? "" : " · " + pack)),
        ];

    /// <summary>When a line is given, in plain words. As needed carries its indication, because that is
    /// its whole instruction.</summary>
    public static string Schedule(bool isPrn, string? prnIndication, IReadOnlyList<BoardSlotDto> slots, MedicationFrequency frequency)
    {
        if (isPrn) return "As needed" + (string.IsNullOrWhiteSpace(prnIndication) ? "" : " · " + prnIndication.Trim());
        if (slots.Count == 0) return "No rounds set";
        // A round named by several slots is listed once. Slots without a round are dropped from
        // the list when any slot has one.
        var rounds = slots.All(s => s.Round is null) ? "Once a day, any round"
            : string.Join(", ", slots.Where(s => s.Round is not null).Select(s => MedicationRules.RoundWord(s.Round!.Value)).Distinct());
        // The slots' day masks are OR-ed together, with bit 0 for Mon through bit 6 for Sun. Mon
        // and Wed give 1|4 = 5, which reads "Mon, Wed". All seven bits give 127, which reads
        // "every day".
        var all = slots.Aggregate((byte)0, (b, s) => (byte)(b | s.Days));
        // Weekly, fortnightly and monthly lines ignore the day mask in their wording.
        var when = frequency switch
        {
            MedicationFrequency.Weekly => "weekly",
            MedicationFrequency.Fortnightly => "fortnightly",
            MedicationFrequency.Monthly => "monthly",
            _ => all == 127 ? "every day" : DaysWord(all),
        };
        return rounds + " · " + when;
    }

    /// <summary>
    /// Days come out in Mon to Sun order whatever order they were set in. An empty mask gives an
    /// empty string.
    /// </summary>
    public static string DaysWord(byte days)
        => string.Join(", ", Enumerable.Range(0, 7).Where(i => (days & (1 << i)) != 0).Select(i => DayNames[i]));

    private static string PeriodWord(SupplyPeriod p) => p switch
    {
        SupplyPeriod.WeeklyPack => "7 days a supply",
        SupplyPeriod.FortnightlyPack => "14 days a supply",
        _ => "30 days a supply",
    };

    /// <summary>
    /// The supply line's words, pack, next supply, period and a countdown when one is known: "Pack: 50 ·
    /// Next supply 2 Sep · 30 days a supply · 51 supplies left".
    /// </summary>
    public static string Supply(ChartLineDto l)
    {
        // A pack with zero supplies replaces the whole line with an instruction. Without a pack,
        // zero still shows as "no supplies left" among the other parts.
        if (l.SuppliesRemaining is 0 && l.Pack is not null) return "No supplies left: take it out of the pack";
        var bits = new List<string>();
        if (l.Pack is not null) bits.Add("Pack: " + l.Pack);
        if (l.NextSupplyOn is { } next) bits.Add("Next supply " + Short(next));
        if (l.SupplyPeriod is { } p) bits.Add(PeriodWord(p));
        if (l.SuppliesRemaining is { } n) bits.Add(n == 0 ? "no supplies left" : n + (n == 1 ? " supply left" : " supplies left"));
        // With nothing known, an as-needed line falls back to "As needed" and any other line to an
        // empty string.
        return bits.Count > 0 ? string.Join(" · ", bits) : (l.IsPrn ? "As needed" : "");
    }

    /// <summary>The check, named. A check by the entering pharmacist is a legacy and says so.</summary>
    public static string CheckWord(ChartLineDto l)
        => l.Checked
            ? (l.CheckedByEnterer ? "Checked by the enterer (legacy)" : "Checked by " + (l.CheckedBy ?? "someone") + (l.CheckedOn is { } on ? ", " + Short(on) : ""))
            : "Not checked";

    /// <summary>True until a line is checked by someone other than its enterer.</summary>
    public static bool NeedsCheck(ChartLineDto l) => !l.Checked || l.CheckedByEnterer;

    /// <summary>The flags a line carries, each with its words: never colour alone.</summary>
    public static IReadOnlyList<(string Text, string? Extra)> LineFlags(ChartLineDto l, DateTime today)
    {
        var f = new List<(string, string?)>();
        if (l.Critical) f.Add(("Critical", "warn"));
        if (l.StopDecided) f.Add(("Stop decided", "warn"));
        if (l.NewPrescriptionNeeded) f.Add(("New prescription needed", "warn"));
        // The end date is compared by calendar day, so a line ending today is still flagged. Past
        // end dates drop the flag.
        if (l.EndsOn is { } ends && ends.Date >= today.Date) f.Add(("Ending on " + Day(ends), null));
        return f;
    }

    /// <summary>The not-given section's title, with the number of days it covers.</summary>
    public static string NotGivenTitle => "Not given, last " + 7 + " days";

    /// <summary>
    /// Newest first. Empty or blank parts of the meta, such as a missing round or person, are
    /// dropped rather than left as a stray separator.
    /// </summary>
    public static IReadOnlyList<NotGivenRow> NotGiven(ClientChartDto c)
        => c.NotGiven.OrderByDescending(n => n.At).Select(n => new NotGivenRow(
            n.Medicine + " · " + MedicationRules.StatusWord(n.Status),
            string.Join(" · ", new[] { n.Round is { } r ? MedicationRules.RoundWord(r) + " round" : null, Short(n.At) + " " + MedicationRules.Clock(n.At.TimeOfDay), n.By }.Where(x => !string.IsNullOrWhiteSpace(x))),
            string.IsNullOrWhiteSpace(n.Reason) ? "No reason recorded" : "Why: " + n.Reason.Trim(),
            n.Critical)).ToList();

    /// <summary>The allergy the chart shows, without the panel's own prefix (the line reads "Allergy:").</summary>
    public static string AllergyText(ClientChartDto c)
        => c.Allergy.StartsWith("Allergy: ", StringComparison.Ordinal) ? c.Allergy["Allergy: ".Length..] : c.Allergy;

    /// <summary>The prescription's registration, span and entry, as one short line.</summary>
    public static string PrescriptionMeta(ChartPrescriptionDto p)
        => string.Join(" · ", new[] { p.Registration, (p.To is { } t ? Day(p.From) + " to " + Day(t) : "from " + Day(p.From)), p.EnteredBy is { } by ? "entered by " + by : null }
            .Where(x => !string.IsNullOrWhiteSpace(x)));

    /// <summary>A prescription's whole state: active once every line on it is checked, else waiting.</summary>
    public static (string State, string? Extra) PrescriptionState(ChartPrescriptionDto p)
        => p.Lines.Any(l => !l.Checked) ? ("Waiting on a check", "warn") : ("Active", null);

    /// <summary>A prescription that cannot be acted on yet says why in words, or is null when none is.</summary>
    public static string? Blocked(ChartPrescriptionDto p)
    {
        // The names of unchecked lines are kept in prescription order for the sentence below.
        var wanting = p.Lines.Where(l => !l.Checked).Select(l => l.Name).ToList();
        if (wanting.Count == 0) return null;
        // One name stands alone, and more are joined as "A, B and C".
        var names = wanting.Count == 1 ? wanting[0] : string.Join(", ", wanting.Take(wanting.Count - 1)) + " and " + wanting[^1];
        return "No dose on this prescription can be recorded as given until " + names
            + (wanting.Count == 1 ? " has had its second check." : " have had their second check.")
            + " A refusal, a withheld or a missed dose can be.";
    }

    /// <summary>A past prescription's words: prescriber, the span, how it ended or what replaced it,
    /// and its number of lines.</summary>
    public static (string Head, string Sub) Ended(ChartEndedDto e)
    {
        var head = (e.Prescriber ?? "Prescriber not recorded") + " · " + Day(e.From) + (e.To is { } t ? " to " + Day(t) : "");
        var lines = " · " + e.LineCount + (e.LineCount == 1 ? " line" : " lines");
        // A replaced prescription names its successor's start date when known. Any other status
        // reads as ended, with the end date when there is one.
        var sub = e.Status == PrescriptionStatus.Replaced
            ? (e.ReplacedByFrom is { } r ? "Replaced by the prescription of " + Day(r) : "Replaced") + lines
            : "Ended" + (e.To is { } x ? " " + Day(x) : "") + lines;
        return (head, sub);
    }

    /// <summary>
    /// Today's rounds, in the order of the round windows and then every any-round line once, each named
    /// with the state the chart finds. Only lines whose days fall on today are counted.
    /// </summary>
    public static IReadOnlyList<DueRound> DueToday(ClientChartDto c)
    {
        // As-needed lines are left out of today's rounds.
        var lines = c.Prescriptions.SelectMany(p => p.Lines).Where(l => !l.IsPrn).ToList();
        var rounds = new List<DueRound>();
        foreach (var w in MedicationRules.Windows)
        {
            // A line joins a window's round only if one of its slots names that round and its day
            // bits include today.
            var due = lines.Where(l => l.Slots.Any(s => s.Round == w.Round && MedicationRules.FallsOn(s.Days, c.Today))).ToList();
            if (due.Count == 0) continue;
            rounds.Add(Round(c, MedicationRules.RoundWord(w.Round), due, w.Round, MedicationRules.Span(w, c.Today)));
        }
        // Any-round lines are those whose slots all lack a round. A line that mixes named and
        // unnamed slots appears only under its named rounds.
        var anyRound = lines.Where(l => l.Slots.Count > 0 && l.Slots.All(s => s.Round is null) && l.Slots.Any(s => MedicationRules.FallsOn(s.Days, c.Today))).ToList();
        if (anyRound.Count > 0) rounds.Add(Round(c, "Any round", anyRound, null, null));
        return rounds;
    }

    public sealed record DueRound(string Round, string Medicines, string State, bool Warn);

    /// <summary>
    /// A null span means the any-round group. That group has no window, so it can be offered again
    /// all day.
    /// </summary>
    private static DueRound Round(ClientChartDto c, string label, List<ChartLineDto> due, MedicationRound? round, (DateTime Start, DateTime End)? span)
    {
        var medicines = string.Join(", ", due.Select(l => l.Name));
        // An unchecked line outranks every dose record, so a round with one unchecked medicine
        // always shows "Not checked yet" and warns.
        if (due.Any(l => !l.Checked)) return new DueRound(label, medicines, "Not checked yet", true);
        // Only the latest record per line for this round counts, so a later Given after an earlier
        // Refused reads as given. A line with no record yields null, which keeps the round out of
        // both the "given" and the "refused" branches.
        var recs = due.Select(l => l.Doses.Where(d => d.Round == round).OrderBy(d => d.GivenAt).LastOrDefault()).ToList();
        // Every line in the round must end on Given. One line still to give keeps the whole round
        // open.
        if (recs.All(d => d?.Status == DoseStatus.Given))
        {
            // The null-forgiving operator holds here because the branch above passes only when
            // every record is non-null and Given. The reported time and person come from the
            // latest of them.
            var last = recs.Select(d => d!).OrderBy(d => d.GivenAt).Last();
            return new DueRound(label, medicines, "Given " + MedicationRules.Clock(NzClock.FromUtc(last.GivenAt).TimeOfDay) + (last.By is { } by ? " by " + by : ""), false);
        }
        // A refusal on any one line marks the whole round refused, even if the other lines were
        // given.
        if (recs.Any(d => d?.Status == DoseStatus.Refused))
            return new DueRound(label, medicines, span is { } s
                ? (c.Now < s.End ? "Refused, can be offered again until " + MedicationRules.Clock(s.End.TimeOfDay) : "Refused")
                : "Refused, can be offered again today", true);
        // Past the window's end, a round with neither a full set of gives nor a refusal reads "Not
        // given". Any-round lines have no span, so they never reach this state and stay "Due
        // today".
        if (span is { } t && c.Now >= t.End) return new DueRound(label, medicines, "Not given", true);
        return new DueRound(label, medicines, span is { } u ? "Due " + MedicationRules.Clock(u.Start.TimeOfDay) + " to " + MedicationRules.Clock(u.End.TimeOfDay) : "Due today", false);
    }

    /// <summary>A medicine's review state.</summary>
    public static MedicineReviewState ReviewState(ChartMedicineDto m, DateTime today)
        => MedicationRules.ReviewState(m.IsActive, m.NextReviewOn, today);

    /// <summary>The medicine's subtitle: dose, then the last review if any.</summary>
    public static string MedicineSub(ChartMedicineDto m)
        => DoseLine(m.Dosage, m.Route) + (m.LastOutcome is { } o && m.LastReviewedOn is { } d ? " · last review " + Short(d) + ", " + MedicationRules.OutcomeWord(o).ToLowerInvariant() : "");

    /// <summary>
    /// The default schedule names rounds only, without days or frequency.
    /// </summary>
    public static string DefaultSchedule(ChartMedicineDto m)
        => !m.IsPrn
            ? (m.Slots.Count == 0 ? "Not set" : (m.Slots.All(s => s.Round is null) ? "Once a day, any round" : string.Join(", ", m.Slots.Where(s => s.Round is not null).Select(s => MedicationRules.RoundWord(s.Round!.Value)).Distinct())))
            : "As needed";

    /// <summary>The review sheet's meta line, dose and review date, with the overdue warning in words.</summary>
    public static string ReviewMeta(ChartMedicineDto m, DateTime today)
        => m.Dosage + (m.NextReviewOn is { } d
            ? " · review " + (ReviewState(m, today) == MedicineReviewState.Overdue ? "overdue since " : "due ") + Day(d)
            : " · no review date set");

    /// <summary>Whether a medicine's last review decided a change still to be carried out: changed, stopped or
    /// re-prescribed. None yet, or continue, is not.</summary>
    public static bool IsOpenForChange(ReviewOutcome? last)
        => last is ReviewOutcome.Changed or ReviewOutcome.Stop or ReviewOutcome.RePrescribed;

    /// <summary>The review's next-review default: three months after the review.</summary>
    public static DateTime DefaultNextReview(DateTime reviewedOn) => reviewedOn.Date.AddMonths(3);

    /// <summary>The prompt a review outcome raises, where one is warranted, null when not.</summary>
    public static (string Label, string Text)? WhatField(ReviewOutcome outcome) => outcome switch
    {
        ReviewOutcome.RePrescribed => ("What changes", "The line is marked New prescription needed until a prescription carries the change."),
        ReviewOutcome.Stop => ("Why it stops", "The line is marked Stop decided. It ends when a new prescription leaves it out."),
        _ => null,
    };
}
