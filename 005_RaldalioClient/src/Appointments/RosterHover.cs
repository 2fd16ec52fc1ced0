using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

// The reveal. The name and the times stay unbraced once the popover opens — a grid cell is
// tight and hit-tested, so what belongs to the detail is said here. Inside a group nothing of
// those ever appeared: asked for, the first thing that stops being guesswork is, whose shift,
// when, and how long.
public static class RosterHover
{
    // Shown when the line reads 'Leave requested' or 'Away · requested' — both say the same
    // thing, and a hint that prints twice in one popover reads as careless.
    public const string LeaveAskedWords = "Requested, not approved. The shift stays as it is until the leave is approved.";

    // The hover strings, beside every other piece of copy on the roster.
    public const string NotesLabel = "Notes";
    public const string ManagementNotesLabel = "Management notes";

    // clipped, not cut short — the full note is on the shift itself
    public const int NoteClip = 100;

    public static Hover Of(RosterCardModel.Content c, RosterContext ctx)
    {
        return Base(c, ctx);
    }

    private static Hover Base(RosterCardModel.Content c, RosterContext ctx)
    {
        // a card holding one thing repeats nothing
        if (c.Members.Count == 1 && c.Kind is RosterCardModel.CardKind.Single or RosterCardModel.CardKind.Span)
            return OfVisit(c, c.Members[0], ctx);

        // a first shift with an earlier one off to the side is still only the one — but
        // the card's whole word is the tail's, so the body must say which thing the
        // mouth is on
        if (c.Kind == RosterCardModel.CardKind.Tail && c.Ghosts.Count > 0)
            return OfTail(c, ctx);

        var date = c.Start.ToString("ddd d MMM", RosterView.En);
        var rows = c.Members.OrderBy(v => v.Start)
            .Select(v => new Row(
                RosterView.Span(v.Start, v.End),
                string.Join(" · ", new[]
                {
                    v.Leave ?? RosterCardModel.OtherParty(v, ctx),
                    v.IsLeave ? null : v.KindName,
                    v.IsLeave ? null : RosterCardModel.StateWord(v, ctx).Word
                }.Where(x => !string.IsNullOrEmpty(x))))).ToList();

        // A Together card uses its title and colour for the head. Stack cards count c.Count and
        // other groups count members, so a stack may read a different number from its row count.
        return new Hover(
            c.Kind switch
            {
                RosterCardModel.CardKind.Together => c.Title,
                RosterCardModel.CardKind.Stack => c.Count + " at once",
                _ => c.Members.Count + " shifts"
            },
            date,
            null,
            c.Word,
            c.WordTone,
            c.Kind == RosterCardModel.CardKind.Together ? c.KindColour : "",
            rows);
    }

    // the two things at once — the mouth is on the first shift's face, so the body is
    // that shift and whatever of it has come off to the side
    private static Hover OfTail(RosterCardModel.Content c, RosterContext ctx)
    {
        // Only the first ghost is described; any further ghosts on a tail card are not listed.
        var g = c.Ghosts[0];
        var rows = new List<Row>
        {
            new("When", g.Visit.Start.ToString("ddd d MMM", RosterView.En) + ", " + g.Time)
        };
        rows.AddRange(g.InPlace.Select(v => new Row("Instead",
            RosterView.Span(v.Start, v.End) + " · " + RosterCardModel.OtherParty(v, ctx))));

        return new Hover(
            g.Name,
            g.Visit.KindName,
            null,
            g.Word,
            RosterCardModel.WordTone.None,
            g.Visit.KindColour,
            rows);
    }

    private static Hover OfVisit(RosterCardModel.Content c, LayoutVisit v, RosterContext ctx)
    {
        // a leave entry carries the three things: who, which leave, and paid or unpaid.
        // On a client card the 'who' is the staff member it is for, so that
        // line stays — the name on the face is the leave, and naming it twice is what
        // had the boxed entry saying 'Annual leave' ×3.
        var onClient = ctx.Side == RosterSide.Client;
        var other = RosterCardModel.OtherParty(v, ctx);
        // The head is the leave or holiday itself on such entries: the kind name when no client is
        // attached, otherwise the other party. Every other shift takes the card title.
        var what = v.IsLeave || c.Holiday ? v.Clients.Count == 0 ? v.KindName : other : c.Title;
        // what the shift actually is, where the name says something else of it: when a
        // gap carries a business payroll name, the line the client reads above this card
        // is that name. Naming the same place twice is what had Town Hall saying
        // itself; and this line exists for the gap allowance, which makes a gap read
        // 'Client travel · Travel' — the line says the one thing it is
        var kind = string.Equals(v.KindName, what, StringComparison.Ordinal) ? null : v.KindName;

        // the service this day is delivered under, named where the day is — the visit
        // card repeats what the client's own roster says, and the job card repeats the
        // client beneath it
        // The day's service, deduped for the staff. On the client card the active one is
        // shown.
        var agreed = RosterCardModel.DrawnClient(v, ctx)?.Service
            ?? (onClient ? null : string.Join(", ", v.Clients.Select(x => x.Service).Where(s => !string.IsNullOrEmpty(s)).Distinct()));

        var rows = new List<Row>();
        rows.Add(new Row("When", v.Start.ToString("ddd d MMM", RosterView.En) + ", " + RosterView.Span(v.Start, v.End)));
        rows.Add(new Row("Length", RosterView.HoursText(RosterView.Hours(v.Start, v.End))));

        // The whole stretch this visit earns the staff its pay for — the originating travel and
        // the leave turnaround travel each drew once, so the wages report, the timesheet, the
        // wage finalisation, the cancellation pay and the stretch bill cannot disagree about what the
        // gap was. In the body and not under the face because the face names the span the visit
        // occupies, and the paid keeper is not one.
        if (v is not null && v.ShiftStart is { } _s && v.ShiftEnd is { } _e)
            rows.Add(new Row("Whole shift", RosterView.Span(_s, _e)));

        // a two-place run that starts where the last one ended reads as one shift in the
        // client's own roster, so its two rows land together as one line; a stretch with
        // a real gap between its places is two shifts and keeps a line each
        if (RosterTwoPlaces.Differs(v))
            rows.AddRange(RosterTwoPlaces.Rows(v));
        else if (RosterView.PlaceLine(v.Place, v.Suburb) is { Length: > 0 } p)
            rows.Add(new Row("Where", p));

        if (onClient)
        {
            // The client row is added only when a drawn client with a non-empty name exists; a
            // client card with none shows no client line.
            if (RosterCardModel.DrawnClient(v, ctx)?.Name is { Length: > 0 } o)
                rows.Add(new Row("Client", o));
        }
        else if (!v.IsLeave)
        {
            // Leave entries on a staff card skip the staff row, since the leave rows from
            // LeaveWords name who it is for.
            if (RosterCardModel.Who(v) is { Length: > 0 } w)
                rows.Add(new Row("Staff", w));
        }
        if (!string.IsNullOrEmpty(agreed))
            rows.Add(new Row("Service", agreed));
        // the leave rows — which, paid or unpaid, and who got covered — name the staff
        // leave. Agency leave on a client's card names the client regardless
        if (v.IsLeave)
        {
            rows.AddRange(LeaveWords.Rows(v));
        }
        else if (!onClient && LeaveAskedRow(v.WorkerZoneWord) is { } askedRow)
            rows.Add(askedRow);

        // what has happened round the vacancy, in order - unstaffed, board open, reopened, claimed
        if (v.OpenLapsed)
        {
            // the first round ran out: there is no open vacancy now, and saying there was would
            // be a lie. The board re-opens it in a moment; until then it reads as what it is — a
            // vacancy that has lapsed, and why
            if (v.VacatedName is not null && v.OpenWhy is { } lastWhy)
                rows.Add(new Row("Why", lastWhy));
        }
        else if (v.IsOpen && v.OpenWhy is { } why)
            rows.Add(new Row("Open", why + (v.OpenSince is { } since
                ? " · since " + since.ToString("d MMM", RosterView.En) : "")));
        // An explicit cover reason wins. The bare name is used only when this visit covers no
        // linked shifts, which would otherwise be named again below as their own "Covering" rows.
        if (v.CoverWhy is { } covering)
            rows.Add(new Row("Covering", covering));
        else if (v.CoverForName is { Length: > 0 } for_ && v.Covering.Count == 0)
            rows.Add(new Row("Covering", for_));

        // Handover ghosts are left out here because they get their own "Handover" rows below.
        // Ghosts are deduplicated by visit key so one shift off the card is named once.
        foreach (var g in c.Ghosts.Where(g => !g.Handover).DistinctBy(g => g.Visit.Key))
        {
            // what the other card had on it, with where it was going - the status word names it
            // twice: 'Reassigned · to the other staff' next to an arrow already pointing there
            var was = g.Name + ", " + Lower(g.Word.Split(" · ")[0]);
            // on the client's card, a covering shift whose sickness was logged already
            // says what it was, off the claim
            if (onClient)
            {
                // On a client card with a cover reason, the "Covering" row above already said it,
                // so the ghost adds nothing.
                if (v.CoverWhy is null)
                    rows.Add(new Row("Covering", was));
            }
            else
                rows.Add(new Row("Reassigned from", was));
        }

        // back-end links in place, where the name alone said nothing: which staff won the
        // shift, who the sickness was passed to, and which staff takes the shift
        // over from another — each with what the shift there became
        // A link the ghosts already told of said nothing here — the end term reads
        // 'out to the other staff, claimed' while its own row says 'Covered by the
        // other staff, claimed'
        var drawn = c.Ghosts.Select(g => g.Visit.Key).ToHashSet();

        foreach (var l in v.ReassignedTo)
            rows.Add(new Row("Reassigned to", l.Title + ", " + RosterView.SpanBeside(v.Start, l.Start, l.End)));

        foreach (var l in v.CoveredBy)
            rows.Add(new Row("Covered by", l.Title + ", " + RosterView.SpanBeside(v.Start, l.Start, l.End)));

        // 'skips the whole occurrence' is about the staff — the client's card ends the
        // skip with its own one-line set of words, and this row said the same negative
        // again at worse length
        foreach (var l in v.ReassignedFrom.Where(l => !drawn.Contains(l.Key)))
            rows.Add(new Row("Reassigned from", LinkWhat(l)));

        // the client card whites out the visit a covering shift badges in place, the
        // way it whites out the one a reassignment badges — this is that the inside
        // and not the outside
        if (v.CoverWhy is null)
            foreach (var l in v.Covering.Where(l => !drawn.Contains(l.Key)))
                rows.Add(new Row("Covering", LinkWhat(l)));

        // the handover pair's who and where, which the handover word leaves out
        // element first in a pair — the one that went off, then the one that came in
        // to it — so the common case (end, then start) keeps its old order
        foreach (var d in new[] { c.HandoverIn, c.HandoverOut }.OfType<string>())
            rows.Add(new Row("Handover", d["Handover ".Length..]));

        if (c.Routines && c.RoutinesTip is { } routine)
            rows.Add(new Row("Routines", routine));

        if (c.Over && c.OverTip is { } over)
            rows.Add(new Row("Funding", over));

        // if this run is one of many, the tooltip
        if (!string.IsNullOrEmpty(c.SeriesTip))
            rows.Add(new Row("Repeats", c.SeriesTip));

        // the notes, clipped — a wall of text is what stopped anyone reading them at all.
        // Both notes, in the same order they read on the shift sheet
        if (Clip(v.Note) is { } note) rows.Add(new Row(NotesLabel, note));
        if (Clip(v.ManagementNote) is { } management) rows.Add(new Row(ManagementNotesLabel, management));

        var word = c.Word;
        var tone = c.WordTone;
        var review = false;
        // Only an empty word or a "Review" word is recomputed here. Any other word the card
        // already carries is kept with its own tone.
        if (word is null or "Review")
        {
            // A visit awaiting review shows the phase word and flags Review, which makes WordKey
            // paint it as "review" whatever the tone.
            if (v.Phase == VisitPhase.AwaitingReview)
            {
                word = RosterCardModel.PhaseWords(v.Phase);
                review = true;
                tone = RosterCardModel.WordTone.None;
            }
            else if (!v.IsLeave && RosterCardModel.OutcomeOf(v, ctx) is null && !v.Cleared
                     && v.Phase != VisitPhase.Proposed)
            {
                // 3567: proposed never owes an answer — no claim is expected in advance,
                // and the sync marks one claimed when an invoice names the shift
                word = RosterCardModel.PhaseWords(v.Phase);
                tone = RosterCardModel.WordTone.None;
            }
            else
            {
                // Leave, cleared, proposed or already-resolved visits show no status word, so the
                // popover carries no stale "Review".
                word = null;
                tone = RosterCardModel.WordTone.None;
            }
        }

        return new Hover(
            what,
            kind,
            c.Holiday ? "Public holiday taken" : v.Leave,
            word,
            tone,
            v.KindColour,
            rows,
            c.Holiday)
        {
            Review = review,
            Cancelled = c.Ghosts.DistinctBy(g => g.Visit.Key)
                .Select(g => GoneOf(g, ctx))
                .ToList(),
            LeaveUnpaid = v.LeaveWhollyUnpaid
        };
    }

    public sealed record Row(string Label, string Value);

    // The shift that stopped being there when the roster was built — swung off, sent
    // home early, or covered — said in full, dated, with the line it left where that
    // could be read from the visit alone. A status word is too short for the one question
    // a staff member comes here asking: what actually happened to that shift.
    public sealed record Gone(string Heading, string Name, string Time, string What, string Money,
        bool Struck = true);

    public sealed record Hover(
        string Head,
        string Sub,
        string Leave,
        string Word,
        RosterCardModel.WordTone WordTone,
        string KindColour,
        IReadOnlyList<Row> Rows,
        bool Holiday = false)
    {
        // 'warn', 'err', 'review', '' — what the hover paints the word as, computed once:
        // on a stack this word is drawn again above every card inside it, and the
        // rule cascaded from a class the way each card had its own mouth
        public string WordKey => Review ? "review" : WordTone switch
        {
            RosterCardModel.WordTone.Warn => "warn",
            RosterCardModel.WordTone.Error => "err",
            _ => ""
        };

        // the mouth is the review owner, not a different scheduling meaning
        public bool Review { get; init; }

        // every coloured symbol on this one card, read back from the same words it
        // was drawn from — names itself, so a symbol beats any other naming of it;
        // appended after Rows because init-only properties fill in any order
        public IReadOnlyList<RosterKey.Line> Key { get; init; } = [];

        // a leave entry that is wholly unpaid
        public bool LeaveUnpaid { get; init; }

        // what stopped being there while this card is shown — most of the time there is
        // nothing, and the section stays off the popover
        public IReadOnlyList<Gone> Cancelled { get; init; } = [];
    }

    // one shift that is off this card, dated and timed and with what it is — everything
    // the roster can still say about it, since the shift itself is no longer there
    public static Gone GoneOf(RosterCardModel.Ghost g, RosterContext ctx)
    {
        var v = g.Visit;
        var when = v.Start.ToString("ddd d MMM", RosterView.En) + ", " + g.Time;

        // A handover ghost is not struck through and has no money line; its stored word is all it
        // says.
        if (g.Handover)
            return new Gone("Came off it", g.Name, when, g.Word, null, false);

        // 3565: the last word a ghost owed when it was drawn is a promise about a moment
        // that has gone — the shift came off, was removed, was covered, or paid. The
        // verdict it has now, read fresh, is what happened
        var now = RosterCardModel.OutcomeOf(v, ctx);
        // A fresh outcome overrides the word stored when the ghost was drawn. The stored word is
        // used only when there is no outcome now.
        var word = now switch
        {
            not null => v.OutcomeWordsOf(now.Value),
            _ => g.Word // last said — it still spoke an answer this client never gave
        };

        // Claimed means billed, or claimed late. Both money branches read this one flag so the two
        // sides cannot report opposite claim states.
        var claimed = now == VisitOutcome.Billed || RosterCardModel.LateClaimed(v, ctx, now);
        // what the invoice line did — 'on the agency's invoice' on the side that pays
        // carries a colour that nothing at this point had, though it is reason enough
        // for the position of the line; opposite claims are one falsehood
        var money = ctx.Side == RosterSide.Client
            ? claimed ? v.Contractor ? "On the agency's invoice" : "Claimed" : "Not claimed"
            : (v.Paid ? "Paid" : "Not paid") + ", " + (claimed ? v.Contractor ? "on the agency's invoice" : "claimed" : "not claimed");
        return new Gone(RosterGhosts.WhatWord([v], ctx), g.Name, when, word, money);
    }

    // the other end of a link, with its words only when they add something — the link
    // row above already names which kind the shift there is
    private static string LinkWhat(LayoutLink l) => l.Title + (string.IsNullOrEmpty(l.Words)
        ? "" : ", " + Lower(RosterView.Short(l.Words)));

    /// <summary>
    /// Only the first character is lowered, so names inside the word keep their case; an empty word
    /// comes back unchanged.
    /// </summary>
    private static string Lower(string word) =>
        word.Length == 0 ? word : char.ToLowerInvariant(word[0]) + word[1..];

    // Named partner for the two strings on the hover, so the hover model factory and its
    // test name the same placement once.
    public static Row LeaveAskedRow(string workerZoneWord) => workerZoneWord switch
    {
        "Leave requested" => new("Leave", LeaveAskedWords),
        "Away · requested" => new("Away", LeaveAskedWords),
        _ => null,
    };

    // and what a clipped note reads as — drawn with an ellipsis so it never looks complete
    public static string Clip(string note)
    {
        // Blank or whitespace-only notes give null, so the caller adds no row at all rather than
        // an empty "Notes" line.
        if (string.IsNullOrWhiteSpace(note)) return null;

        // Splitting on null separators breaks on any whitespace, so line breaks, tabs and runs of
        // spaces all collapse to single spaces before the length is measured.
        var t = string.Join(' ', note.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        if (t.Length <= NoteClip) return t;

        // Cut at the clip length first, then step back to a word boundary. A note of 130
        // characters keeps at most its first 100.
        var cut = t[..NoteClip];
        var space = cut.LastIndexOf(' ');
        // Back off to the last space only when it sits past the halfway mark (50). A long unbroken
        // word near the start would otherwise leave almost nothing, so the cut stays mid-word
        // instead.
        if (space > NoteClip / 2) cut = cut[..space];
        // Trailing punctuation is trimmed so the ellipsis never follows a comma or full stop. The
        // ellipsis is always added here, which keeps a clipped note from reading as complete.
        return cut.TrimEnd(' ', ',', ';', ':', '.', '-') + "…";
    }
}
