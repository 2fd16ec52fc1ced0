/*
 * Describes the shifts a slot replaced. Heading sums up the whole set, and Rows lays out one
 * replaced shift as labelled rows, using Money for its money row. OpenLabel gives the wording for
 * opening that shift. Whether a shift counts as cancelled comes from Cancelled, which both Heading
 * and OpenLabel share.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>The shifts a slot replaced: a heading, and rows of what happened to each.</summary>
public static class DetailReplaced
{
    public sealed record Row(string Label, string Value, bool Struck = false);

    /// <summary>Named cancelled only when every replaced shift was.</summary>
    public static string Heading(IReadOnlyList<ApptReplacedDto> gone)
    {
        var cancelled = gone.All(Cancelled);
        // The count picks singular or plural wording. For example, three shifts with one not
        // cancelled give "Replaced 3 shifts that did not go ahead".
        return gone.Count == 1
            ? "Replaced " + (cancelled ? "a cancelled shift" : "a shift that did not go ahead")
            : "Replaced " + gone.Count + (cancelled ? " cancelled shifts" : " shifts that did not go ahead");
    }

    public static IReadOnlyList<Row> Rows(ApptReplacedDto g, bool asClient)
    {
        // The first row names the other party, so its label flips with asClient, and its title is
        // marked struck.
        var rows = new List<Row>
        {
            new(asClient ? "Staff" : "Client", g.Title, Struck: true),
            new("When",
                g.Start.ToString("ddd d MMM", RosterView.En) + ", " + RosterView.Span(g.Start, g.End)),
            new("What happened", g.What),
            new(asClient ? "Funding" : "Pay and claim", Money(g, asClient))
        };
        // Recorded appears only when there is a name or a time. Where drops whichever is empty, so
        // a name alone gives just that name with no separator.
        if (!string.IsNullOrEmpty(g.ByName) || g.At is not null)
            rows.Add(new("Recorded",
                string.Join(" · ", new[] { g.ByName, g.At is { } at ? at.ToString("d MMM", RosterView.En) + ", " + RosterView.Clock(at) : null }
                    .Where(x => !string.IsNullOrEmpty(x)))));
        return rows;
    }

    /// <summary>Pay and claim for a worker; the claim alone for a client.</summary>
    public static string Money(ApptReplacedDto g, bool asClient) => asClient
        ? g.Charged ? "Claimed" : "Not claimed"
        : (g.Paid == true ? "Paid" : "Not paid") + ", " + (g.Charged ? "claimed" : "not claimed");

    public static string OpenLabel(ApptReplacedDto g)
        => Cancelled(g) ? "Open the cancelled shift" : "Open that shift";

    /// <summary>
    /// Only these four outcomes count as cancelled. Any other outcome reads as "did not go ahead".
    /// </summary>
    private static bool Cancelled(ApptReplacedDto g) => g.Outcome is VisitOutcome.WorkerDidntTurnUp
        or VisitOutcome.ClientMovedOut or VisitOutcome.ClientServiceAlsoEnded or VisitOutcome.ClientAbsent;
}
