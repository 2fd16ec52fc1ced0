using System.Globalization;
using Raldalio.Core.Forms;

namespace Raldalio.Core.StaffReviews;

/// <summary>
/// The decisions a final probation review can record, when a chosen decision is
/// refused, and the answers and form definition around extending the probation.
/// </summary>
public static class StaffReviewFinalDecision
{
    /// <summary>
    /// The decision keys and their words.
    /// </summary>
    private static readonly (string Key, string Label, string Hint) Continue =
        ("endorse-ongoing-employment", "Continue employment", "The probation is confirmed");

    /// <summary>
    /// Extension is the only decision that needs a second answer, the new end date, and the only
    /// one dropped for a trial period or an open record.
    /// </summary>
    private static readonly (string Key, string Label, string Hint) Extend =
        ("extend-the-probation", "Extend the probation", "To a new end, with a new final probation review before it");

    /// <summary>
    /// Ending the employment.
    /// </summary>
    private static readonly (string Key, string Label, string Hint) End =
        ("end-employment", "End employment", "Payroll is asked to start the termination");

    /// <summary>The three decisions, in the order the service shows them.</summary>
    public static readonly IReadOnlyList<(string Key, string Label, string Hint)> Choices = new[] { Continue, Extend, End };

    /// <summary>
    /// True once the probation's end date is before today.
    /// </summary>
    public static bool Ended(DateTime? endsOn, DateTime today) => endsOn.HasValue && endsOn.Value.Date < today.Date;

    /// <summary>
    /// The decisions open for this probation: only continuing once it has ended,
    /// and no extension for a trial period.
    /// </summary>
    /// <param name="term">The probation term being decided on.</param>
    /// <param name="endsOn">When the probation ends, <c>null</c> when unknown.</param>
    /// <param name="today">Today.</param>
    /// <returns>The decisions the person can choose from.</returns>
    public static IReadOnlyList<(string Key, string Label, string Hint)> ChoicesFor(StaffPeriodTerm term, DateTime? endsOn, DateTime today)
    {
        // Ended wins over the trial check, so an ended trial period also gets only Continue, not
        // Continue and End.
        if (Ended(endsOn, today))
            return new[] { Continue };

        // A trial period can be continued or ended but never extended.
        if (term == StaffPeriodTerm.TrialPeriod)
            return new[] { Continue, End };

        // Any other term still running gets all three, in the shared order.
        return Choices;
    }

    /// <summary>The note saying the probation has ended and is confirmed, or <c>null</c> while it has not ended.</summary>
    public static string? EndedNote(DateTime? endsOn, DateTime today)
        => Ended(endsOn, today)
            ? "The probation ended on " + Day(endsOn!.Value) + ", so it is confirmed. Employment continues."
            : null;

    /// <summary>The words a decision key is recorded and shown with, <c>null</c> when the key is not one of the three.</summary>
    public static string? LabelOf(string key)
        => Choices.FirstOrDefault(c => c.Key == key).Label;

    /// <summary>
    /// The stored decision when it is one of the decisions open for this
    /// probation, otherwise <c>null</c>.
    /// </summary>
    public static string? Chosen(string? stored, StaffPeriodTerm term, DateTime? endsOn, DateTime today)
        => ChoicesFor(term, endsOn, today).Any(c => c.Key == stored) ? stored : null;

    /// <summary>
    /// Why a chosen decision cannot be recorded, or <c>null</c> when it can: a new
    /// end has to be given, cannot be before today and has to be after the end the
    /// probation has now, and a trial period cannot be extended.
    /// </summary>
    public static string? Refusal(string? decision, StaffPeriodTerm term, DateTime? endsOn, DateTime? newEnd, DateTime today)
    {
        // A key that is not one of the three reads as no choice at all, the same as null.
        if (decision is null || LabelOf(decision) is null)
            return "Pick the probation decision before you approve it.";

        // Checked before the ended rule, so a trial period asking for an extension hears about the
        // trial rule even once it has ended.
        if (decision == Extend.Key && term == StaffPeriodTerm.TrialPeriod)
            return "A trial period cannot be extended. Choose Continue employment or End employment.";

        // Once the end date has passed, both Extend and End are refused; Continue is the only
        // decision that gets through here.
        if (decision != Continue.Key && Ended(endsOn, today))
            return "The probation has ended, so it is confirmed. Choose Continue employment.";

        // Continue and End need no date, so the date rules below apply only to an extension.
        if (decision != Extend.Key)
            return null;

        // Extension without a date is refused rather than recorded open-ended.
        if (newEnd is null)
            return "Enter the new probation end.";

        // Dates are compared by day, so today itself is allowed as a new end.
        if (newEnd.Value.Date < today.Date)
            return "The new probation end cannot be before today.";

        // The new end has to be strictly later: with a current end of 30 Jun, 30 Jun is refused
        // and 1 Jul passes. With no current end, only the today rule applies.
        if (endsOn is DateTime currentEnd && newEnd.Value.Date <= currentEnd.Date)
            return "The new probation end has to be after " + Day(currentEnd) + ", when it ends now.";

        return null;
    }

    /// <summary>
    /// The answers that record the decision: the probation question and, for an
    /// extension, the date of the new end.
    /// </summary>
    /// <param name="decision">The chosen decision key.</param>
    /// <param name="newEnd">The new probation end, ignored for any other decision.</param>
    /// <returns>The answers to hand the review service.</returns>
    public static Dictionary<string, FormValue> Answers(string decision, DateTime? newEnd)
    {
        // The decision is always recorded under pfout, whatever the key.
        var answers = new Dictionary<string, FormValue> { ["pfout"] = FormValue.OfKey(decision) };
        // A date given with Continue or End is dropped rather than stored, and only the day part
        // is kept.
        if (decision == Extend.Key && newEnd is DateTime date)
            answers["pfnewend"] = new FormValue { Date = date.Date };
        return answers;
    }

    /// <summary>
    /// The definition without the extend option and without the new end question.
    /// </summary>
    /// <param name="body">The current definition.</param>
    /// <returns>The same definition with the decision reduced to continue and end.</returns>
    public static FormDefinitionBody WithoutExtend(FormDefinitionBody body)
    {
        // Returns the same instance when there is nothing to take out, so callers can compare by
        // reference to see if anything changed.
        if (!body.AllFields().Any(f => f.Key == "pfnewend" || f.Key == "pfout" && f.Options.Any(o => o.Key == Extend.Key)))
            return body;

        // Records are copied with "with", so the body passed in is left as it was; only pfout
        // loses the extend option and pfnewend goes from every section.
        return body with
        {
            Sections = body.Sections.Select(s => s with
            {
                Fields = s.Fields
                    .Where(f => f.Key != "pfnewend")
                    .Select(f => f.Key == "pfout"
                        ? f with { Options = f.Options.Where(o => o.Key != Extend.Key).ToList() }
                        : f)
                    .ToList(),
            }).ToList(),
        };
    }

    /// <summary>
    /// The definition without the extend option while the record is open,
    /// unchanged otherwise.
    /// </summary>
    /// <param name="body">The current definition.</param>
    /// <param name="state">The record's position.</param>
    /// <returns>The body, reduced to continue and end for an open record.</returns>
    public static FormDefinitionBody WithoutExtend(FormDefinitionBody body, FormRecordState state)
        => IsOpen(state) ? WithoutExtend(body) : body;

    /// <summary>
    /// The answers without the extension's own while the record is open,
    /// unchanged otherwise.
    /// </summary>
    public static Dictionary<string, FormValue> WithoutExtend(FormRecordState state, Dictionary<string, FormValue> answers)
    {
        // Only a Draft or NeedChanges record is trimmed; a record in any other state keeps its
        // answers as they were.
        if (IsOpen(state))
        {
            // pfout is dropped only when it holds the extend key, so a stored Continue or End
            // survives. The dictionary passed in is changed in place as well as returned.
            if (answers.GetValueOrDefault("pfout") is { } out_ ? out_.Keys.Contains(Extend.Key) : false)
                answers.Remove("pfout");
            // The new end goes whatever pfout holds, since it only means anything with an
            // extension.
            answers.Remove("pfnewend");
        }
        return answers;
    }

    /// <summary>True while the record can still be changed by the manager.</summary>
    private static bool IsOpen(FormRecordState state)
        => state is FormRecordState.Draft or FormRecordState.Open;

    /// <summary>The day a date reads as on this screen and in the refusals.</summary>
    private static string Day(DateTime d) => d.ToString("d MMM yyyy", CultureInfo.InvariantCulture);
}
