using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Forms;

namespace EvtaRel.UI.Forms;

/// <summary>One position in the form's path, and whether it is behind, under, or ahead.</summary>
public sealed record StripStep(string Label, string State, string Word)
{
    /// <summary>
    /// Compares against the same "now" string FormStepStrip uses for its current state.
    /// </summary>
    public bool Current => State == "now";
}

/// <summary>The path's positions, their order, and their names, resolved once from a
/// form read.</summary>
public static partial class FormStepStrip
{
    private const string Done = "done";
    private const string Now = "now";
    private const string Next = "next";
    private const string Skipped = "Skipped";

    /// <summary>The strip for a record: its steps, less those its level skips unless
    /// they were already filled in or are the current stage. A loop step that is in
    /// a later round adds the round's "Actions" and "Final" positions after it.</summary>
    /// <param name="typed">The answers to grade the levels by, when the record's own
    /// set is not the one to read. Null reads the record's.</param>
    public static IReadOnlyList<StripStep> Of(FormRecordDto r, IReadOnlyDictionary<string, FormValue>? typed = null)
    {
        var body = r.Body;
        if (body.Steps.Count == 0) return Array.Empty<StripStep>();
        var row = r.Row;
        var stage = r.StageKey;
        var skips = Skips(body, typed ?? r.Answers);
        // A skipped step stays visible if someone already filled it or it is the current stage, so
        // work done is never hidden.
        var steps = body.Steps.Where(s => !skips.Contains(s.Key) || r.PartsBy.ContainsKey(s.Key) || stage == s.Key).ToList();
        var loop = steps.FirstOrDefault(s => s.Decisions.Contains(FormDecision.Loops));
        var looped = loop is not null && r.Round > 0;
        // The starting position has an empty key, which no stage matches; CurrentIndex reaches it
        // only through the draft or author rule.
        var items = new List<(string Label, string Key)> { (row.TypeKey == "incident" ? "Report" : "Write", "") }; // the starting point itself has no step key
        foreach (var step in steps)
        {
            items.Add((step.Name, step.Key));
            if (looped && step == loop)
            {
                items.Add(("Actions", "#actions"));
                items.Add(("Final " + Lower(step.Name), "#final"));
            }
        }
        // Without a loop round, "Actions" is added only when the form is on hold or has an action
        // that must be done.
        if (!looped && (row.State == FormRecordState.WaitingOnActions || r.Actions.Any(a => a.MustBeDone)))
            items.Add(("Actions", "#actions"));
        // The end position is always last, so a stage naming no item falls on it.
        items.Add((EndLabel(row), "#end"));

        // A finished record's strip is all passed.
        if (row.State is FormRecordState.Completed or FormRecordState.Withdrawn)
            return items.Select(i => Ended(i, r)).ToList();

        // The loop's null-forgiving operator is only relied on when looped is true, which requires
        // loop to be non-null.
        var at = CurrentIndex(items, r, loop!, looped);
        var word = WordNow(r, items[at].Key);
        // Positions before "now" read Done, or Skipped when they were optional and left empty;
        // positions after it carry no word.
        return items.Select((i, k) => k < at
            ? Passed(r, i.Key) ? new StripStep(i.Label, Next, Skipped) : new StripStep(i.Label, Done, "Done")
            : k == at ? new StripStep(i.Label, Now, word) : new StripStep(i.Label, Next, "")).ToList();
    }

    /// <summary>A position of a finished record: passed over when skipped, else done.</summary>
    private static StripStep Ended((string Label, string Key) i, FormRecordDto r) =>
        Passed(r, i.Key) ? new StripStep(i.Label, Next, Skipped) : new StripStep(i.Label, Done, "Done");

    /// <summary>A step the form moved past without it: optional, unfilled, and with
    /// no answer in its section — so it reads "Skipped" rather than "Done".</summary>
    private static bool Passed(FormRecordDto r, string key)
    {
        // A required step, or one someone has filled, is never reported as skipped.
        if (r.Body.Step(key) is not { Optional: true } || r.PartsBy.ContainsKey(key)) return false;
        // Any entry opens the optional step's section, so an answer in it is the
        // subject's having entered the step, however small a share that is.
        return !Answered(r, key);
    }

    /// <summary>The steps the strip drops for the record's level so far: the chosen
    /// level's skips, or every level's skips while no level is chosen.</summary>
    private static HashSet<string> Skips(FormDefinitionBody body, IReadOnlyDictionary<string, FormValue> answers)
    {
        if (body.Levels is not { } graded) return [];
        // The level is the first key of the level field's answer; no answer means no level chosen
        // yet.
        var level = answers.TryGetValue(graded.Field, out var value) ? value.Keys.FirstOrDefault() : null;
        // While no level is chosen, every level's skips are applied, so the strip shows only steps
        // common to all levels.
        if (level is null) return new HashSet<string>(graded.Timings.Values.SelectMany(t => t.Skips));
        // A chosen level with no timing entry skips nothing.
        return graded.Timings.TryGetValue(level, out var timing)
            ? new HashSet<string>(timing.Skips)
            : [];
    }

    /// <summary>The position "now" sits at. A draft, or a record with the author,
    /// sits on the first step; a record on hold sits on "Actions"; in a loop round the
    /// loop step itself points at "Final", and an earlier step at "Actions". A stage
    /// that names no item sits on the last position.</summary>
    private static int CurrentIndex(List<(string Label, string Key)> items, FormRecordDto r, FormStepDef loop, bool looped)
    {
        var row = r.Row;
        // A draft or a null stage starts on the first position, and so does "_author", which
        // WordNow shows as "Returned".
        if (row.State == FormRecordState.Draft || r.StageKey is null or "_author") return 0;
        if (row.State == FormRecordState.WaitingOnActions) return Index(items, "#actions");
        if (looped)
        {
            if (r.StageKey == loop.Key) return Index(items, "#final");
            // Order comes from the full step list, not the filtered strip, so a step dropped from
            // the strip still compares correctly.
            var loopAt = r.Body.Steps.FindIndex(s => s.Key == loop.Key);
            var stepAt = r.Body.Steps.FindIndex(s => s.Key == r.StageKey);
            if (stepAt >= 0 && stepAt < loopAt) return Index(items, "#actions");
        }
        var index = Index(items, r.StageKey!);
        // A stage key not in the list, such as a skipped and hidden step, falls back to the end
        // position.
        return index >= 0 ? index : items.Count - 1;
    }

    /// <summary>The word a "now" position carries: "Draft" on a form not sent yet,
    /// "Returned" while the author is fixing what was sent back, "Checking" on the
    /// actions of a form in review with nothing to give out, "Now" otherwise.</summary>
    private static string WordNow(FormRecordDto r, string key)
    {
        if (r.Row.State == FormRecordState.Draft) return "Draft";
        if (r.StageKey == "_author") return "Returned";
        if (key == "#actions" && r.Row.State == FormRecordState.InReview && !FormThreadWords.ToGiveOut(r)) return "Checking";
        return "Now";
    }

    /// <summary>True when the record holds anything under the named step's section.</summary>
    private static bool Answered(FormRecordDto r, string step)
    {
        return r.Body.Sections.Where(s => s.Step == step).SelectMany(s => s.Fields)
            .Any(f => r.Answers.TryGetValue(f.Key, out var v) && !v.IsEmpty);
    }

    /// <summary>The last position, named by how the form stops there: a withdrawal,
    /// or a completed form's outcome.</summary>
    private static string EndLabel(FormListRowDto row) => row.State switch
    {
        FormRecordState.Withdrawn => "Withdrawn",
        FormRecordState.Completed when row.Result == FormResult.Declined => "Declined",
        FormRecordState.Completed when row.Result == FormResult.Cancelled => "Cancelled",
        _ => "Closed",
    };

    private static int Index(List<(string Label, string Key)> items, string key) => items.FindIndex(i => i.Key == key);

    /// <summary>
    /// Only the first letter is lowered, so "Review" becomes "Final review" and acronyms later in
    /// the name stay as written.
    /// </summary>
    private static string Lower(string name) => name.Length == 0 ? name : char.ToLowerInvariant(name[0]) + name[1..];
}
