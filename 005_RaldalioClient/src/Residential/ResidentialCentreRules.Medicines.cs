using Raldalio.Application.DTOs.Medications;
using Raldalio.Core.Enums;
using Raldalio.Core.Medications;
using Raldalio.Core.Time;

namespace Raldalio.Client.Residential;

// The medication board's rows and rails, read from the board alone: which lines a round is due,
// the as-needed lines, what needs attention, and what was not given.
public static partial class ResidentialCentreRules
{
    /// <summary>The initials a resident's card carries, as the site feed writes them.</summary>
    public static string Initials(string? name) => SiteFeedText.Initials(name);

    /// <summary>The round's own window on the board, or the standard one where the board has none.</summary>
    private static RoundWindow WindowOn(PlaceBoardDto b, MedicationRound round) =>
        b.Rounds.FirstOrDefault(r => r.Round == round) is { } own
            ? new RoundWindow(round, own.From, own.To)
            : MedicationRules.WindowOf(round);

    /// <summary>Where a round stands against the board's clock: over, on now, or still to come.</summary>
    private static Phase PhaseOf(PlaceBoardDto b, MedicationRound round)
    {
        var (from, to) = MedicationRules.Span(WindowOn(b, round), b.Day);
        return b.Now >= to ? Phase.Past : b.Now >= from ? Phase.Now : Phase.Later;
    }

    /// <summary>A round's standard window in words, as "8:00am to 10:00am".</summary>
    public static string WindowWord(MedicationRound round)
    {
        var w = MedicationRules.WindowOf(round);
        return $"{MedicationRules.Clock(w.From)} to {MedicationRules.Clock(w.To)}";
    }

    /// <summary>The board's round bar: one cell a round, with its window, where it stands (read
    /// as <see cref="DueRoundsNow"/> reads it) and whether it is on now.</summary>
    public static IReadOnlyList<RoundCell> RoundBar(PlaceBoardDto b) =>
        [.. b.Rounds.Select(round =>
        {
            var due = b.Residents.Where(r => !r.Away || !b.CanRecord)
                .SelectMany(r => r.Lines.Where(l => l.Slots.Any(round.Window.IsNow))).ToList();
            var recorded = due.Count(l => DoseAt(b, l, round.Round) is not null);
            var (state, tone) = PhaseOf(b, round.Round) switch
            {
                _ when due.Count == 0 => ("Nothing due", "muted"),
                Phase.Past => recorded < due.Count ? ("Still due", "warn") : ("Done", "past"),
                Phase.Now => ($"{recorded} of {due.Count} entered", recorded > 0 ? "warn" : "cur"),
                _ => ($"{due.Count} due", "next"),
            };
            return new RoundCell(round.Round, round.Label,
                $"{MedicationRules.Clock(round.From)} to {MedicationRules.Clock(round.To)}", state, tone, b.NowRound == round.Round);
        })];

    /// <summary>Why a dose on record was not given, for the statuses that need a reason; null otherwise.</summary>
    private static string? WhyWord(BoardDoseDto? call) =>
        call is { } d && MedicationRules.NeedsReason(d.Status)
            ? string.IsNullOrWhiteSpace(d.Notes) ? "No reason recorded" : d.Notes.Trim()
            : null;

    /// <summary>Whether a dose refused at the round may still be offered: the board records and the
    /// round's window has not closed.</summary>
    public static bool OpenAfterRefusal(PlaceBoardDto b, BoardLineDto l, MedicationRound round) =>
        b.CanRecord && l.EntryActive && MedicationRules.CanOfferAgain(WindowOn(b, round), b.Day, b.Now);

    /// <summary>A note cut to its first line and at most 60 characters; null when blank.</summary>
    private static string? Short(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var line = text.Trim().Split('\n')[0].Trim();
        return line.Length <= 60 ? line : line[..59].TrimEnd() + "…";
    }

    /// <summary>The resident's lines booked into the round on the board's day, each banded as its row reads.</summary>
    public static IReadOnlyList<DueRow> DueRows(PlaceBoardDto b, BoardResidentDto r, MedicationRound round) =>
        r.Lines
            .Where(l => !l.IsPrn && l.Slots.Any(s => (s.Round == round || s.Round is null) && MedicationRules.FallsOn(s.Days, b.Day)))
            .Select(l => DueLine(b, l, round, r))
            .ToList();

    /// <summary>The resident's as-needed lines: what each is for and when it was last recorded today.
    /// One may be recorded only on a board that records, for a resident who is here, once checked.</summary>
    public static IReadOnlyList<PrnRow> AsNeeded(PlaceBoardDto b, BoardResidentDto r) =>
        r.Lines
            .Where(l => l.IsPrn)
            .Select(l =>
            {
                var last = l.Doses.OrderBy(d => d.GivenAt).LastOrDefault();
                var sub = string.Join(" · ", new[]
                {
                    l.PrnIndication,
                    last is null ? "Not given today"
                        : MedicationRules.StatusWord(last.Status) + " " + MedicationRules.Clock(NzClock.FromUtc(last.GivenAt).TimeOfDay) + FirstName(last.By),
                }.Where(x => !string.IsNullOrWhiteSpace(x)));
                return new PrnRow(l, sub, b.CanRecord && !r.Away && l.Checked);
            })
            .ToList();

    /// <summary>
    /// What the board asks someone to see to, by kind: lines waiting for their second check, lines
    /// due a review, and lines whose next supply is due. Kinds with nothing in them are left out.
    /// </summary>
    public static IReadOnlyList<AttentionGroup> MedsAttention(PlaceBoardDto b)
    {
        IReadOnlyList<AttentionItem> Items(Func<BoardLineDto, bool> needs, Func<BoardLineDto, string> sub) =>
            b.Residents.SelectMany(r => r.Lines.Where(l => l.EntryActive && needs(l)).Select(l => new AttentionItem(r, l, sub(l)))).ToList();

        var groups = new[]
        {
            new AttentionGroup("Second check", HouseFlows.MedCheck, Items(l => !l.Checked,
                l => "Entered by " + (l.EnteredBy ?? "someone") + (l.EnteredOn is { } on ? " on " + Short(on) : ""))),
            new AttentionGroup("Review due", ReviewDueFlow, Items(l => l.ReviewOn is { } due && due.Date <= b.Day.Date,
                l => "Due " + Day(l.ReviewOn!.Value))),
            new AttentionGroup("Supply due", HouseFlows.MedSupply, Items(l => l.NextSupplyOn is { } next && next.Date <= b.Day.Date,
                l => "Next supply " + Day(l.NextSupplyOn!.Value))),
        };
        return groups.Where(g => g.Items.Count > 0).ToList();
    }

    /// <summary>How many lines need attention; none without a board.</summary>
    public static int MedsAttentionCount(PlaceBoardDto? b) => b is null ? 0 : MedsAttention(b).Sum(g => g.Items.Count);

    /// <summary>One line a kind of attention, as "Second check · 2".</summary>
    public static IEnumerable<string> MedsAttentionLines(PlaceBoardDto b) =>
        MedsAttention(b).Select(g => g.Name + " · " + g.Items.Count);

    /// <summary>Every dose the boards record as not given, newest first, in the board's words.</summary>
    public static IReadOnlyList<NotGivenNote> NotGivenNotes(IEnumerable<PlaceBoardDto?> boards) =>
        boards.Where(b => b is not null)
            .SelectMany(b => b!.NotGiven)
            .OrderByDescending(n => n.At)
            .Select(n => new NotGivenNote(
                MedicationRules.NotGivenLine(n.Resident, n.Medicine, n.Status, n.Round, n.Critical ? LeaderTold.Critical : LeaderTold.None),
                MedicationRules.Clock(NzClock.FromUtc(n.At).TimeOfDay) + FirstName(n.By),
                string.IsNullOrWhiteSpace(n.Reason) ? "No reason recorded" : n.Reason.Trim(),
                n.Critical))
            .ToList();
}
