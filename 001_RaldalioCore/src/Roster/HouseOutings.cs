using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Roster;

/// <summary>
/// Cuts a window of a house-level run up at its house-level absences.
///
/// At house level a client's absence splits the house run rather than
/// removing the client: the time before and after the absence becomes a
/// run of its own, and the absence itself is a piece carrying that
/// client's id.
/// </summary>
public static class HouseOutings
{
    /// <summary>
    /// Split a window into runs, cutting at each absence gap, taken in order
    /// of their start.
    ///
    /// The time between gaps becomes a <see cref="Piece"/> with no client id;
    /// each gap becomes a piece with the absent client's id. With no gaps, a
    /// non-empty window comes back whole as one piece.
    /// </summary>
    public static IReadOnlyList<Piece> Pieces(
        DateTime start,
        DateTime end,
        IEnumerable<(int ClientId, DateTime From, DateTime To)> away)
    {
        var pieces = new List<Piece>();
        var cursor = start;
        // Gaps are taken by start time, whatever order the caller supplies.
        foreach (var (clientId, from, to) in away.OrderBy(a => a.From))
        {
            // A gap starting exactly at the cursor adds no zero-length run before it.
            if (from > cursor)
            {
                pieces.Add(new Piece(cursor, from, null));
            }

            pieces.Add(new Piece(from, to, clientId));
            // The next run starts where the latest-ending gap so far ends. For a 09:00 to 17:00 window with one gap
            // from 11:00 to 13:00, the result is 09:00 to 11:00 with no id, then 11:00 to 13:00
            // with the id, then 13:00 to 17:00 with no id.
            cursor = to > cursor ? to : cursor;
        }

        // With no gaps and end at or before start, the list comes back empty.
        if (end > cursor)
        {
            pieces.Add(new Piece(cursor, end, null));
        }

        return pieces;
    }

    /// <summary>
    /// One run of a house, and which client (if any) was away for this gap.
    /// <see cref="ClientId"/> is null for the runs between the gaps.
    /// </summary>
    public sealed record Piece(DateTime From, DateTime To, int? ClientId);
}
