/*
 * Builds the wording for issuing items from, or taking them back to, Property. The two kind
 * methods find the action on the record's write step and return its label as the noun, which the
 * heading and message methods then place into fixed sentences.
 */
using Raldalio.Application.DTOs.Forms;

namespace EvtaRel.UI.Forms;

/// <summary>The words for a record of what left the property or came back to it;
/// one word for both sides, derived from the step's action.</summary>
public static class FormIssueWords
{
    /// <summary>The noun an issue supplies, for an open form; null when nothing is issued.</summary>
    public static string? IssuingKind(FormRecordDto r)
    {
        // Null unless the record's decisions include Issues, its write step is set and the body
        // defines that step.
        if (!r.Decisions.Contains(Raldalio.Core.Forms.FormDecision.Issues)
            || r.WriteStep is not { } step || r.Body.Step(step) is not { } action) return null;

        var issuing = Raldalio.Core.Forms.FormStepActions.Issuing(action);
        // A step with an issuing action but an empty label falls back to "item".
        return issuing is null ? null : issuing.Label is { Length: > 0 } label ? label : "item";
    }

    public static string? TakingBackKind(FormRecordDto r)
    {
        if (!r.Decisions.Contains(Raldalio.Core.Forms.FormDecision.Issues)
            || r.WriteStep is not { } step || r.Body.Step(step) is not { } action) return null;

        var taking = Raldalio.Core.Forms.FormStepActions.TakingBack(action);
        return taking is null ? null : taking.Label is { Length: > 0 } label ? label : "item";
    }

    public static string Heading(string kind) => kind + " from Property";

    public static string BackHeading(string kind) => kind + " to take back";

    /// <summary>
    /// The kind is lowercased and given an "s", so "Key" gives "The keys in store did not load".
    /// </summary>
    public static string NotLoaded(string kind) => "The " + kind.ToLowerInvariant()
        + "s in store did not load";

    public static string BackNotLoaded(string kind) => "The " + kind.ToLowerInvariant()
        + "s they hold did not load";

    public static string NoneHeld(string kind) => "They hold no " + kind.ToLowerInvariant()
        + " in Property, so there is nothing to take back. You can still save or ask someone.";

    public static string NoneInStore(string kind) => "No " + kind.ToLowerInvariant()
        + " is in store. Add one in Property, then come back to issue it. You can still save or ask someone.";

    public static string Note(FormIssuableDto item)
    {
        var full = item.Full;
        // Full shows before the note only when non-empty and different from Ident: Full "Blue
        // van", Ident "V1", Note "spare" gives "Blue van · spare".
        return full is { Length: > 0 } && full != item.Ident ? full + " · " + item.Note : item.Note;
    }
}
