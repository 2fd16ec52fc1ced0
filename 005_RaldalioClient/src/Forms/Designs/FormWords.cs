using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Forms;

namespace Raldalio.Client.Forms.Designs;

/// <summary>
/// Plain sentences for the approval-step actions in the form designer, so a person can check them
/// before they save.
/// </summary>
public static class FormActionWords
{
    /// <summary>
    /// Shown above the list of actions on a step. The order it describes is the order the actions
    /// run in.
    /// </summary>
    public const string ListHelp =
        "Each runs in order when this step is approved. An action brings its own checks, and Approve is refused while one fails.";

    /// <summary>What a preset says about itself, anywhere a kind can be added.</summary>
    public const string PresetHelp = "Built into this form. It can be added to, not taken away.";

    /// <summary>What a preset says about its own checks.</summary>
    public const string ChecksHelp =
        "These cannot be turned off. Approve is refused, with the reason, while one fails.";

    /// <summary>
    /// The marker word put next to an action someone has added, as distinct from a preset that
    /// cannot be taken away.
    /// </summary>
    public const string Added = "added";

    /// <summary>The choices for when the people told hear of it.</summary>
    public const string TellNow = "As soon as it is approved";
    /// <summary>
    /// Goes with TellWhenHelp, which says what a later day does and what it does not do.
    /// </summary>
    public const string TellAfterDays = "Some days after it is approved";
    public const string TellWhenHelp =
        "A later day puts the line on their To do list that morning, and nothing before. It is not a reminder: nobody's own reminders are written by a form.";

    /// <summary>
    /// Shown where a "file" action picks its place. It states how copying and restriction work.
    /// </summary>
    public const string FilePlaceHelp =
        "Each file is copied, so the form and the profile keep their own. A restricted file stays restricted, and identity documents go only under an identity heading.";

    /// <summary>
    /// The text shown before a question has been chosen.
    /// </summary>
    public const string NoQuestion = "Choose a question";

    /// <summary>
    /// What a step's action does, said so a person can read it.
    /// </summary>
    /// <remarks>
    /// Each lookup is allowed to find nothing: a form can point at a question,
    /// kind or category that has since been deleted or moved, and the line then
    /// says so rather than failing.
    /// </remarks>
    public static string Line(FormStepAction a, FormDefinitionBody body,
        IReadOnlyList<FormPositionDto> positions, IReadOnlyList<FormTierDto> tiers,
        IReadOnlyList<FormPropertyKindDto> kinds, IReadOnlyList<FormPropertyKindDto> categories) => a.Kind switch
    {
        "issue" =>
            Kind(a, kinds) + ": the person here picks one in store, and it is issued to the author.",
        "takeback" =>
            Kind(a, kinds) + ": the person here picks one the author holds, and it goes back into store.",
        "tell" =>
            ToldWho(a, positions, tiers) + ": " + When(a, body) + ", with a line on their To do list until they clear it.",
        "file" =>
            "The files on " + Answer(a, "files", body) + " are copied to the author's profile, under " + Filing(a) + ".",
        "note" =>
            "A note on the author's profile from " + Answer(a, "text", body) + ", under "
            + Category(a, categories) + ".",
        "changes" =>
            "Writes each change ticked on the form onto the author's staff record.",
        "payrun" =>
            "The form waits here until the pay run pays it.",
        "cashout" =>
            "The cash-out is checked against the balance rules again before it is approved.",
        _ => FormStepActions.KindOf(a.Kind)?.Line ?? "An action this version does not know.",
    };

    /// <summary>
    /// Puts the chosen question's name into the choice "on a day given in the form".
    /// </summary>
    public static string TellOnDay(string question) => "On the day in " + question;

    // The question names and mappings a step points at. Each one is asked of a
    // form that has had its questions deleted, moved, or pointed at from
    // somewhere else, so each one has to be allowed to find nothing and say so.
    private static string Category(FormStepAction a, IReadOnlyList<FormPropertyKindDto> categories)
        => a.CategoryId is { } id
            ? categories.FirstOrDefault(x => x.Id == id)?.Name ?? "a category no longer on record"
            : "a category not chosen yet";

    // A kind that Property has since deleted falls back to the name the action
    // carries, so it still says something true here.
    private static string Kind(FormStepAction a, IReadOnlyList<FormPropertyKindDto> kinds)
        => a.PropertyTypeId is { } id
            ? kinds.FirstOrDefault(k => k.Id == id)?.Name ?? a.Label ?? "A kind no longer in Property"
            : "Choose a Property kind";

    /// <summary>
    /// A part that is missing from the map and a question id that no longer resolves give the same
    /// text. This keeps the line readable after questions are deleted.
    /// </summary>
    private static string Answer(FormStepAction a, string part, FormDefinitionBody body)
    {
        // GetValueOrDefault returns null for a part that was never mapped, so an empty map causes
        // no exception.
        var id = a.Map.GetValueOrDefault(part);
        var field = id is null ? null : body.Field(id);
        return field is null ? "a question not chosen yet" : field.Label;
    }

    /// <summary>
    /// A category with no known label, including one that was never set, reads as not chosen yet.
    /// </summary>
    private static string Filing(FormStepAction a) => FormFileFiling.LabelOf(a.FileCategory) ?? "a place not chosen yet";

    /// <summary>
    /// A mapped date question wins over a day count. With neither set, the line falls back to a
    /// plain "notified".
    /// </summary>
    private static string When(FormStepAction a, FormDefinitionBody body)
    {
        // Here a mapped question that is gone says it is no longer on the form, unlike Answer,
        // which calls it not chosen.
        var on = a.Map.GetValueOrDefault("on");
        return on is null
            ? (a.Days is { } n ? $"told {n} {(n == 1 ? "day" : "days")} after it is approved" : "notified")
            : "told on the day in " + (body.Field(on)?.Label ?? "a question no longer on the form");
    }

    /// <summary>Who is told, by the positions and tiers the action names.</summary>
    private static string ToldWho(FormStepAction a, IReadOnlyList<FormPositionDto> positions, IReadOnlyList<FormTierDto> tiers)
        => a.Who.Count == 0 ? "Nobody yet" : FormDesignWords.ToldWhenDone(a.Who, positions, tiers);

    /// <summary>
    /// Distinct removes repeated words when several field types share a name, e.g. "A date or text
    /// question." With no fits, the line reads "A  question."
    /// </summary>
    public static string Fits(FormActionPart part) => "A " + string.Join(" or ", part.Fits.Select(FormDesignWords.Kind).Distinct()) + " question.";
}

/// <summary>
/// One stop in the route above the designer: where a decision is, and what
/// happens there.
/// </summary>
/// <param name="Head">The step's name.</param>
/// <param name="Words">What happens there, and who is asked.</param>
public sealed record FormRouteStop(string Head, string Words);
