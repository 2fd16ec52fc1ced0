using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The line of a conversation: its days, messages and events, with the braces that tie
/// each reply to the message it answers.
/// </summary>
public static class MailLine
{
    public enum Kind
    {
        /// <summary>A day between the two around it.</summary>
        Day,

        /// <summary>A thing somebody said: the spine, the dot and the tracks all here.</summary>
        Message,

        /// <summary>Something that happened with nobody saying anything: the <c>┊</c>.</summary>
        Event,
    }

    public enum Piece
    {
        /// <summary>The end with nothing there.</summary>
        None,

        /// <summary>A line drawn in the conversation's own colour.</summary>
        Plain,

        /// <summary>A line in the part that is new.</summary>
        New,

        /// <summary>A line that reaches a message still pending.</summary>
        Pending,
    }

    /// <summary>
    /// One thing a row does at a lane — a branch's <c>╭</c>, <c>├</c> or <c>╰</c>, or the
    /// passes a span makes on its way down the spine. Bits, so a row can hold several.
    /// </summary>
    [Flags]
    public enum Tie
    {
        None,

        /// <summary>╭ — the top of a branch.</summary>
        Start = 1,

        /// <summary>│ — the lane carries on through this row.</summary>
        Through = 2,

        /// <summary>╰ — the bottom.</summary>
        End = 4,

        /// <summary>├ — the asker's own row.</summary>
        Open = 8,

        /// <summary>
        /// ┬ — a reply the span ties in, between its start and its end.
        /// </summary>
        Branch = 16,
    }

    public readonly record struct TiePart(Tie Part, int Lane);

    public sealed record Row(
        Kind Kind,
        MailItemDto? Item,
        DateTime? Day,
        bool NewFromHere,
        Piece In,
        Piece Out,
        Tie Tie,
        IReadOnlyList<TiePart> Ties);

    private sealed class Draft
    {
        public Kind Kind;
        public MailItemDto? Item;
        public DateTime? Day;
        public bool NewFromHere;
        public bool New;
        public readonly List<TiePart> Parts = [];
    }

    /// <summary>
    /// The rows of a conversation, oldest first: a day row opens each new day, and a
    /// message's replies are tied to it by a brace.
    /// </summary>
    public static IReadOnlyList<Row> Rows(IReadOnlyList<MailItemDto> items)
    {
        var rows = new List<Draft>(items.Count + 4);
        // The separator goes above the first message that has not been read.
        var firstNew = items.FirstOrDefault(i => i.Kind == "message" && i.IsNew);
        DateTime? day = null;
        foreach (var item in items)
        {
            var when = item.At.ToNz();
            var onThe = when.Date;
            // Only that exact item opens the new part, even if another compares equal.
            var opens = ReferenceEquals(item, firstNew);

            // Only a later day opens a day row; an item dated earlier than the one before stays
            // under the current day.
            if (day is null || onThe > day)
            {
                rows.Add(new Draft { Kind = Kind.Day, Day = onThe, NewFromHere = opens });
                day = onThe;
            }
            else if (opens)
            {
                // The day above says when; what a new separator is for is the point further down.
                rows.Add(new Draft { Kind = Kind.Day, NewFromHere = true });
            }

            rows.Add(new Draft
            {
                Kind = item.Kind == "message" ? Kind.Message : Kind.Event,
                Item = item,
            });
        }

        if (rows.Count == 0) return [];

        // Everything from the separator down to the last new message is new.
        var fromHere = rows.FindIndex(r => r.NewFromHere);
        // With no separator nothing is marked; if the last new message sits above it, the loop
        // runs no times.
        for (int end = rows.FindLastIndex(r => r.Item is { Kind: "message", IsNew: true }), i = fromHere;
             fromHere >= 0 && i <= end; i++)
        {
            rows[i].New = true;
        }

        // A message's row, by its id.
        var rowOf = new Dictionary<int, int>();
        for (var i = 0; i < rows.Count; i++)
        {
            if (rows[i].Item is { Kind: "message" } m && m.MessageId is { } id) rowOf[id] = i;
        }

        // A span for each asked message: its row, and the rows of the replies below it.
        var spans = new SortedDictionary<int, SortedSet<int>>();
        for (var i = 0; i < rows.Count; i++)
        {
            if (rows[i].Item is not { Kind: "message" } m) continue;
            foreach (var a in m.RepliesTo)
            {
                // Only asks above the reply count; an ask not in the list, or at or below it,
                // draws no brace.
                if (!rowOf.TryGetValue(a.AskMessageId, out var j) || j >= i) continue;
                if (!spans.TryGetValue(j, out var arms)) spans[j] = arms = [];
                arms.Add(i);
            }
        }

        // A hooked ask that opens no span of its own gets an open.
        var hooks = new List<int>();
        for (var i = 0; i < rows.Count; i++)
        {
            if (rows[i].Item is not { Kind: "message" } m) continue;
            var asked = m.Asked;
            // An ask that opens a span draws its own Start there, so it needs no Open.
            if (asked is not { Hook: true } || spans.ContainsKey(i)) continue;
            hooks.Add(i);
        }

        var drawn = new List<Bracket>();
        var crossing = new List<List<int>>();   // drawn[n] -> the braces it crosses
        var lanes = new List<int>();            // drawn[n]'s track, 0 or 1

        // Oldest span first; a brace that cannot be kept apart from those it crosses
        // is dropped.
        foreach (var (start, arms) in spans)
        {
            var bracket = new Bracket(start, arms.Max, arms);
            var n = drawn.Count;
            // Found before the brace is added, so it never counts itself as crossing.
            var over = Enumerable.Range(0, n).Where(b => drawn[b].Crosses(bracket)).ToList();
            drawn.Add(bracket);
            crossing.Add(over);
            lanes.Add(0);
            // The new brace goes last in each list, so undoing it below is a RemoveAt of the last
            // entry.
            foreach (var o in over) crossing[o].Add(n);

            if (!Settle(n, drawn, crossing, hooks, lanes))
            {
                // Rolls back every list to how it stood, so a dropped brace leaves no trace in
                // later settling.
                foreach (var o in over) crossing[o].RemoveAt(crossing[o].Count - 1);
                drawn.RemoveAt(n);
                crossing.RemoveAt(n);
                lanes.RemoveAt(n);
            }
        }

        for (var k = 0; k < drawn.Count; k++)
        {
            var (r0, r1, arms) = drawn[k];
            var lane = lanes[k];

            rows[r0].Parts.Add(new(Tie.Start, lane));
            for (var r = r0 + 1; r < r1; r++)
                rows[r].Parts.Add(new(arms.Contains(r) ? Tie.Branch : Tie.Through, lane));
            rows[r1].Parts.Add(new(Tie.End, lane));
        }

        foreach (var w in hooks)
        {
            // Opens always sit on lane 0; Settle gives a brace passing over a hook lane 1 (with
            // its group).
            rows[w].Parts.Add(new(Tie.Open, 0));
        }

        var last = rows.Count - 1;
        // In is drawn from this row and Out from the next, so the line between two rows matches on
        // both; the first row has no In and the last no Out.
        return rows.Select((r, i) => new Row(
            r.Kind, r.Item, r.Day, r.NewFromHere,
            i == 0 ? Piece.None : Of(r),
            i == last ? Piece.None : Of(rows[i + 1]),
            r.Parts.Aggregate(Tie.None, (all, p) => all | p.Part),
            r.Parts)).ToList();
    }

    /// <summary>
    /// Puts the braces reached from the one just added on two tracks, so that no two that
    /// cross share one. False where that cannot be done, or where the braces that pass over
    /// a hook would not all share a track.
    /// </summary>
    private static bool Settle(int added, List<Bracket> drawn, List<List<int>> crossing, List<int> hooks,
        List<int> lanes)
    {
        // A walk over the braces' crossings: each newly reached brace takes the side
        // the one it was reached from did not.
        var side = new Dictionary<int, bool> { [added] = false };
        // A breadth-first two-colouring over crossings: it fails only when two crossing braces
        // would get the same side.
        var queue = new List<int> { added };

        for (var at = 0; at < queue.Count; at++)
        {
            var n = queue[at];
            foreach (var other in crossing[n])
            {
                if (!side.TryGetValue(other, out var theirs))
                {
                    side[other] = !side[n];
                    queue.Add(other);
                }
                else if (theirs == side[n])
                {
                    // An odd ring of crossings: three braces that all cross each other cannot fit
                    // on two tracks.
                    return false;
                }
            }
        }

        // The braces that pass over a hook must all sit on the same side.
        var wanted = queue.Where(n => hooks.Any(drawn[n].Passes)).ToList();
        for (var w = 1; w < wanted.Count; w++)
        {
            if (side[wanted[w]] != side[wanted[0]]) return false;
        }

        // With none of those, the widest brace sets the side.
        if (wanted.Count == 0 && queue.Count > 1)
        {
            // Ties in length go to the older brace, the lower index.
            var widest = queue.OrderByDescending(n => drawn[n].Length).ThenBy(n => n).First();
            wanted.Add(widest);
        }

        // Every reached brace is set again here, so earlier braces may change track when a new one
        // joins them.
        foreach (var n in queue) lanes[n] = wanted.Count > 0 && side[n] == side[wanted[0]] ? 1 : 0;
        return true;
    }

    // How the line that reaches the given row is drawn.
    private static Piece Of(Draft next) => next.Item switch
    {
        { Kind: "message", Pending: true } => Piece.Pending,
        _ when next.New && !next.NewFromHere => Piece.New,
        _ => Piece.Plain,
    };

    /// <summary>
    /// A brace from an asked message's row to its last reply; the arms are the rows of
    /// the replies.
    /// </summary>
    private readonly record struct Bracket(int Start, int End, IReadOnlySet<int> Arms)
    {
        public int Length => End - Start;

        public bool Passes(int row) => Start < row && row < End;

        /// <summary>
        /// Two braces that overlap cross, unless they end on the same row.
        /// </summary>
        public bool Crosses(Bracket other) => Start < other.End && other.Start < End && End != other.End;
    }
}
