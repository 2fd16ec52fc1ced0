namespace EvtaRel.UI.Platform;

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Deciding what a Clear sweep takes, and what is said about it, apart from the page.
/// </summary>
/// <remarks>
/// Holds no Blazor type and reaches over no link.
/// </remarks>
public static class FeedbackClearing
{
    /// <summary>What a Clear sweep takes: the reports showing that are not cleared already.</summary>
    public static List<FeedbackRow> ToClear(IEnumerable<FeedbackRow> shown) => shown.Where(r => r.List != FeedbackRow.ClearedTile).ToList();

    /// <summary>What a put-back takes: the reports showing that are cleared.</summary>
    public static List<FeedbackRow> ToPutBack(IEnumerable<FeedbackRow> shown) => shown.Where(r => r.List == FeedbackRow.ClearedTile).ToList();

    /// <summary>The confirmation's description. Reports still awaiting a decision say so plainly.</summary>
    public static string ClearBody(int taking, int open, int staying)
    {
        // The number still open is given separately because a sweep can clear reports that are
        // still awaiting a decision.
        var awaiting = open switch
        {
            0 => "Every one has been answered.",
            1 => "1 is still open.",
            _ => $"{open:N0} are still open.",
        };

        var goes = taking == 1 ? "1 report leaves" : $"{taking:N0} reports leave";

        // When rows outside the current view are untouched, the count showing and the count
        // staying are both given, so the user can see the sweep is not everything.
        var leaves = staying is 0
            ? $"{goes} the list."
            : $"The {taking:N0} {(taking == 1 ? "report showing leaves" : "reports showing leave")} the list. {staying:N0} more {(staying == 1 ? "is" : "are")} not showing and {(staying == 1 ? "stays" : "stay")}.";

        // Clearing only sets a cleared state; the sentence promises they can be put back, which
        // ToPutBack provides.
        return $"{leaves} {awaiting} Nothing is deleted: they are kept under Cleared, and can be put back. Each sender still sees theirs, with its answer, in their own list.";
    }

    /// <summary>The confirm button's caption, by whether anything is left out.</summary>
    public static string ClearConfirm(int taking, int staying) =>
        staying is 0 ? $"Clear all {taking:N0}" : $"Clear the {taking:N0} showing";

    /// <summary>The put-back confirmation's description.</summary>
    public static string PutBackBody(int taking) =>
        $"The {taking:N0} cleared {(taking == 1 ? "report showing goes" : "reports showing go")} back where {(taking == 1 ? "it was" : "they were")}: In the list if still being worked, Closed if answered.";
}
