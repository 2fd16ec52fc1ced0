#pragma warning disable CA1062 // the medications referenced here are non-null at their call sites
using Raldalio.Application.DTOs.Medications;
using Raldalio.Core.Medications;
using Raldalio.Core.Time;

namespace Raldalio.Client.Residential;

/// <summary>The decisions behind the Residential centre's medication surfaces:
/// which residents have doses a round window is bringing into view, what a resident's queue row
/// reads, and what a refusal's second offer may do. The server is the authority; the centre only
/// renders what the terminal's board carries.
///
/// Pure — no time source, no WinForms: the caller holds when "now" is.</summary>
public static partial class ResidentialCentreRules
{
    private enum Phase { Past, Now, Later }

    /// <summary>Every round of the board with a dose inside its window, one event per round, marked
    /// by the round's phase: done, still due, on now or due later.</summary>
    public static IEnumerable<Event> DueRoundsNow(PlaceBoardDto b)
    {
        foreach (var round in b.Rounds)
        {
            // A dose counts for the round when any of its slots falls inside the round's window; a
            // resident marked away still counts while the board cannot record, so a read-only
            // board shows their doses.
            var due = b.Residents
                .SelectMany(r => r.Lines.Where(l => l.Slots.Any(round.Window.IsNow)).Select(l => (r, l)))
                .Where(p => !p.r.Away || !b.CanRecord)
                .ToList();
            // A round with nothing due for anyone yields no event at all, rather than an empty "0
            // due" entry.
            if (due.Count == 0) continue;

            // One entry per due line, null where nothing is entered yet, so remaining plus
            // recorded always equals due.Count.
            var calls = due.Select(p => DoseAt(b, p.l, round.Round)).ToList();
            var remaining = calls.Count(d => d is null);
            var recorded = calls.Count(d => d is not null);
            var phase = PhaseOf(b, round.Round);
            // A past round reads "Done" only when no dose is left unentered; a current round turns
            // to the warning tone once any dose has been recorded.
            var (tone, tag) = phase switch
            {
                Phase.Past when remaining <= 0 => ("past", "Done"),
                Phase.Past => ("warn", "Still due"),
                Phase.Now when recorded <= 0 => ("cur", "On now"),
                Phase.Now => ("warn", "On now"),
                _ => ("next", "Due"),
            };
            var tally = RoundTally(calls.OfType<BoardDoseDto>(), due.Count, phase == Phase.Now);
            // Rounds still to come skip the tally and show only the count due and the closing
            // time.
            var when = phase switch
            {
                Phase.Past => tally,
                Phase.Now => $"{tally} · until {MedicationRules.Clock(round.To)}",
                _ => $"{due.Count} due · until {MedicationRules.Clock(round.To)}",
            };
            var route = $"{round.Label} medication round";
            // Ordered by the round's own start time.
            yield return new Event(Minutes(round.From), true, new TodayRound(
                MedicationRules.Clock(round.From), route, when, tone, tag,
                $"{route}, {MedicationRules.Clock(round.From)} to {MedicationRules.Clock(round.To)}"));
        }
    }

    /// <summary>One queue row, banded the way the resident's own card bands it.</summary>
    private static DueRow DueLine(PlaceBoardDto b, BoardLineDto l, MedicationRound round, BoardResidentDto r)
    {
        // The same call drives the status word, the "Why" and whether a second offer stands, so
        // all three agree.
        var call = DoseAt(b, l, round);
        var why = WhyWord(call);
        // Every "Why" reads the same chain: why, route, plan, notes, checker.
        var detail = string.Join(" · ", new[]
        {
            why,
            MedicationRules.RouteWord(l.Route),
            l.Slots.All(s => s.Round is null) ? "Once today, any round" : null,
            Short(l.Notes),
            l.Checked ? "checked by " + (l.CheckedByEnterer ? "the enterer (legacy)" : l.CheckedBy ?? "someone") : null,
        }.Where(x => !string.IsNullOrWhiteSpace(x)));
        // A second offer stands only for a refusal the round still leaves open.
        var offerAgain = call?.Status == DoseStatus.Refused
            && ResidentialCentreRules.OpenAfterRefusal(b, l, round);
        // An unchecked line is banded as a warning before the away and status checks, so an
        // unchecked entry is never shown as plain given or away.
        if (!l.Checked)
        {
            var note = "Entered by " + (l.EnteredBy ?? "someone")
                                     + (l.EnteredOn is { } t ? $" on {Short(t.ToLocalTime())}" : "")
                                     + ". Someone else checks it before it is given.";
            // Prefixing the reason keeps one combined note instead of two in a row.
            if (why is not null) note = why + " · " + note; // one "Why", not two notes in a row
            if (call is null)
            {
                // Recording is offered only when the board can record and the resident is not
                // away.
                return new(l, "Not checked", "warn", b.CanRecord && !r.Away, note, "warn", "Record");
            }

            // The stored time is UTC; the row shows it on the facility's clock.
            var at = NzClock.FromUtc(call.GivenAt); // the facility's clock
            return new(l, MedicationRules.StatusWord(call.Status) + " " + MedicationRules.Clock(at.TimeOfDay) + " · not checked", "warn", offerAgain && b.CanRecord && !r.Away, note, "warn",
                offerAgain ? OfferAgain : "Record");
        }

        // Away outranks every status below: the row is muted and offers no action.
        if (r.Away)
        {
            return new(l, "Away", "muted", false, detail);
        }

        var can = b.CanRecord;
        if (call is null)
        {
            return new(l, "Due", null, can, detail); // nothing entered: the row is the "not yet done" cue
        }

        var who = MedicationRules.StatusWord(call.Status) + " " + MedicationRules.Clock(
            NzClock.FromUtc(call.GivenAt).TimeOfDay) + FirstName(call.By); // facility clock again
        // The warning tag is set only when there is a reason to show.
        var tag = why is null ? null : "warn";
        return call.Status switch
        {
            DoseStatus.Given => new(l, "Given " + MedicationRules.Clock(
                NzClock.FromUtc(call.GivenAt).TimeOfDay) + FirstName(call.By), "ok", false, detail),
            DoseStatus.Refused when offerAgain => new(l,
                "Refused " + MedicationRules.Clock(NzClock.FromUtc(call.GivenAt).TimeOfDay) + FirstName(call.By)
                + " · " + MedicationRules.OfferAgainWord(
                    MedicationRules.WindowOf(round)), "warn", can, detail, tag, OfferAgain),
            DoseStatus.Refused => new(l,
                "Refused " + MedicationRules.Clock(NzClock.FromUtc(call.GivenAt).TimeOfDay) + FirstName(call.By),
                "warn", false, detail, tag),
            _ => new(l, who, "muted", false, detail, tag),
        };
    }
}
