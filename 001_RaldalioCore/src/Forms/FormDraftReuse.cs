namespace Raldalio.Core.Forms;

/// <summary>
/// What the screen says when a worker opens a form they already have an
/// unfinished draft of: carry on with the draft, or start a new one,
/// which deletes it.
/// </summary>
public static class FormDraftReuse
{
    /// <summary>The question the confirmation asks.</summary>
    public const string Title = "You have a draft of this form";

    /// <summary>The choice that keeps the draft.</summary>
    public const string CarryOnLabel = "Carry on with your draft";

    /// <summary>The choice that starts again and deletes the draft.</summary>
    public const string StartNewLabel = "Start a new one";

    /// <summary>The note a discarded empty draft leaves behind the next time its list is opened.</summary>
    public const string LeftEmpty = "The empty draft was not kept.";

    /// <summary>
    /// Says when the draft was started and who it was about.
    /// </summary>
    public static string Body(DateTime startedAt, string? clientName)
    {
        // A blank or whitespace name leaves out the "about" clause.
        return "You started it on " + Day(startedAt) + (string.IsNullOrWhiteSpace(clientName) ? "" : ", about " + clientName)
            + ". Carry on with it, or start a new one. Starting a new one deletes that draft.";
    }

    /// <summary>How a draft reads for choosing between drafts ("Tue 14 May at 2:05pm").</summary>
    public static string Day(DateTime at)
    {
        // Invariant culture pins English day and month names whatever the server locale. The time
        // is lower-cased, so "PM" reads "pm".
        return at.ToString("ddd d MMM", System.Globalization.CultureInfo.InvariantCulture)
            + " at " + at.ToString("h:mm tt", System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant();
    }

    /// <summary>
    /// A draft that said nothing: every recorded field equal to what the
    /// form opens to, over the union of both sides' keys, so a field the
    /// draft holds that the default doesn't still counts as work.
    /// </summary>
    public static bool Untouched(IReadOnlyDictionary<string, FormValue> answers, IReadOnlyDictionary<string, FormValue> defaults)
    {
        // A key missing on one side compares as its default, null, and Same decides whether that
        // matches.
        return answers.Keys.Union(defaults.Keys)
            .All(k => FormAnswerChanges.Same(answers.GetValueOrDefault(k), defaults.GetValueOrDefault(k)));
    }
}
