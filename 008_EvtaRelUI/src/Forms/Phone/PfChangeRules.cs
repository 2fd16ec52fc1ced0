using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Forms;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>The rules behind a change filing being applied: when applying is asked, and what it covers.</summary>
public static class PfChangeRules
{
    /// <summary>
    /// Fixed wording, so the heading reads the same on every change filing.
    /// </summary>
    public const string Heading = "If you apply this";
    /// <summary>
    /// Used alone when nothing is ticked, so the choice never claims zero changes.
    /// </summary>
    public const string ApplyWord = "Apply";

    /// <summary>
    /// A change filed and at the check step, with approving among the decisions on offer: someone is deciding
    /// whether to apply it.
    /// </summary>
    public static bool Deciding(FormRecordDto r)
        => SystemForms.IsChange(r.Row.TypeKey) && r.WriteStep == "check"
        && r.Decisions.Contains(FormDecision.Approve);

    /// <summary>
    /// The rows to apply: those the review lets be ticked, less any the person has taken out, in order.
    /// Null when there is no review to read.
    /// </summary>
    public static List<string>? Keys(FormChangeReviewDto? review, IReadOnlySet<string> unticked)
        => review?.Rows.Where(r => r.CanTick && !unticked.Contains(r.Key)).Select(r => r.Key).ToList();

    /// <summary>The applying choice, counted so the person sees how much it covers.</summary>
    public static string ApplyLabel(int count) => count switch
    {
        0 => ApplyWord,
        1 => "Apply 1 change",
        _ => $"Apply {count} changes",
    };
}
