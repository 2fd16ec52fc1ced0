using Raldalio.Core.Forms;
using Raldalio.Application.DTOs.Forms;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>
/// The mobile action rules: the problems a composed or given action list has, and the thread bar
/// and its moves.
/// </summary>
public static partial class PfRules
{
    /// <summary>The problem with a composed action list, or null when there is none.</summary>
    public static string? ActionsProblem(IReadOnlyCollection<ComposedAction> actions, bool naming, bool needsOne)
    {
        // Unticked actions are ignored by every check below.
        var included = actions.Where(a => a.Included).ToList();
        if (needsOne && included.Count == 0)
        {
            // The empty check comes first, so an empty list shows this message rather than the
            // other two.
            return "Add at least one action.";
        }

        // A blank or whitespace-only What counts as unsaid. What is assumed to be non-null.
        if (included.Any(a => a.What.Trim().Length == 0))
        {
            return "Say what each action is, or untick it.";
        }

        // An assignee is only checked when naming is on.
        return naming && included.Any(a => !a.AssigneeId.HasValue) ? "Choose who does each action." : null;
    }

    /// <summary>The send problem for given actions: null when every action is assigned.</summary>
    public static string? GivenProblem(IReadOnlyCollection<GivenAction> given) =>
        given.Any(g => !g.To.HasValue) ? "Give each action to a person." : null;

    /// <summary>
    /// The bar for the thread: a closed staff review reads its status and when it closed, any other
    /// staff review reads its status word; every other form takes the shared thread bar.
    /// </summary>
    public static ThreadBar BarOf(FormRecordDto r, DateTime now, IReadOnlyDictionary<string, FormValue>? typed = null) => IsStaffReview(r)
        ? r.Row.State switch
        {
            FormRecordState.Closed => new(r.Row.Status + " on " + Stamp(r.Row.ClosedAt ?? now), null, Array.Empty<ThreadButton>()),
            _ => new(FormThreadWords.Status(r, now).Word, null, Array.Empty<ThreadButton>()),
        }
        : FormThreadWords.Bar(r, now, typed);

    /// <summary>Review moves do not live on this phone; every other bar splits into its button row and
    /// the moves named in prose.</summary>
    public static (IReadOnlyList<ThreadButton> Buttons, IReadOnlyList<string> Moves) MovesOf(FormRecordDto r, ThreadBar bar) => IsStaffReview(r)
        ? (Array.Empty<ThreadButton>(), r.Row.State == FormRecordState.Closed ? Array.Empty<string>() : new[] { ReviewOnPcWords })
        : Split(bar);

    /// <summary>A form tied to a staff review, which the phone only shows.</summary>
    private static bool IsStaffReview(FormRecordDto r) => r.Row.StaffReviewId is not null;
}
