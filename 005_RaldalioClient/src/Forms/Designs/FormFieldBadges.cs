/*
 * Builds the short labels shown against one field row in the form designer. For takes the field
 * and a Context carrying the draft body, the published body if any, the next version number and
 * two flags. It compares the field with its published copy by key, then appends badges in a fixed
 * order from the field's own settings and kind. LimitWords, DateWords and NotMoreWords turn limits
 * into words, naming referenced fields from the draft body and falling back to words saying the
 * field is gone.
 */
using Raldalio.Core.Forms;

namespace Raldalio.Client.Forms.Designs;

/// <summary>One small label against a field row — what it is, where it is filled, what is still owed.</summary>
public sealed record FormBadge(string Label, string Tone = "");

/// <summary>
/// The small words against each field row on the builder. Only claims the code can back:
/// a mapped field is named where it goes, an unmapped one says so, a required or skipped
/// or limited one is named. Nothing is said about whether a mapped target exists —
/// renaming one is legitimate and would turn the badge into a lie.
/// </summary>
public static class FormFieldBadges
{
    /// <summary>What a step asks to know — everything the designer already came holding.</summary>
    public sealed record Context(FormDefinitionBody Body, FormDefinitionBody? Published, int NextVersion, bool Answered, bool ShowsMaps);

    public static List<FormBadge> For(FormFieldDef f, Context c)
    {
        var badges = new List<FormBadge>();
        // The result is null both when nothing is published and when the key is absent from the
        // published body; the check below tells these apart through Published.
        var was = c.Published?.Field(f.Key);

        if (f.IsSystem)
        {
            badges.Add(new FormBadge("System", "fixed"));
        }
        if (c.ShowsMaps)
        {
            badges.Add(new FormBadge(!string.IsNullOrEmpty(f.Maps)
                ? $"Fills {f.Maps}"
                : "No staff record field yet"));
        }
        // With no published body, no row is marked new; with NextVersion 3 a row missing from the
        // published body reads "New in v3".
        if (c.Published != null && was == null)
        {
            badges.Add(new FormBadge($"New in v{c.NextVersion}", "new"));
        }
        else if (was != null && was.Label != f.Label && f.Label.Length > 0)
        {
            // A label cleared to empty is never reported as relabelled.
            badges.Add(new FormBadge($"Relabelled in v{c.NextVersion}", "new"));
        }
        if (f.Off)
        {
            badges.Add(new FormBadge(c.Answered
                ? "Off new forms · filed forms hold answers"
                : "Off new forms", "off"));
            // An off row returns here, so it shows none of the required, rule, limit or kind
            // badges that follow.
            return badges;
        }
        // "submit" is a literal value; any other non-null value is taken as a step key and named
        // through the body.
        if (f.Required == "submit")
        {
            badges.Add(new FormBadge("Required on submit"));
        }
        else if (f.Required is { } step)
        {
            badges.Add(new FormBadge("Required at " + FormDesignWords.StepName(c.Body, step)));
        }
        if (f.When is { } rule)
        {
            badges.Add(new FormBadge("Shown when " + FormDesignWords.Condition(rule, c.Body)));
        }
        if (f.LabelWhen is { } name)
        {
            var by = c.Body.Field(name.Field);
            // When the driving field is no longer in the body, ValueWord is still called with null
            // for it.
            badges.Add(new FormBadge($"Label changes when {(by == null ? "an earlier answer" : FormDesignWords.RowLabel(by))} is {FormDesignWords.ValueWord(by, name.Is)}"));
        }
        // An empty format string adds no badge.
        if (f.Format is { Length: > 0 } format)
        {
            badges.Add(new FormBadge("Format " + format));
        }
        if (f.Detail)
        {
            badges.Add(new FormBadge("In the list"));
        }
        if (FormRules.IsSecret(f))
        {
            badges.Add(new FormBadge("Encrypted"));
        }
        if (f.OptionsList is { } list)
        {
            badges.Add(new FormBadge(FormDesignWords.ListName(list) + " list"));
        }
        else if (f.Default is { } key && f.OptionsList == null)
        {
            // A default is only described for a field with its own options; a key that matches no
            // option adds nothing.
            var option = f.Option(key);
            if (option != null)
            {
                badges.Add(new FormBadge("Starts at " + option.Label));
            }
        }
        if (f.Kind == FormFieldKind.Textarea)
        {
            badges.Add(new FormBadge(Height(f.Size)));
        }
        if (f.MaxLength is { } most)
        {
            // N0 groups thousands with no decimals, so 2000 reads "Up to 2,000 characters" under a
            // culture that uses commas.
            badges.Add(new FormBadge($"Up to {most:N0} characters"));
        }
        foreach (var say in LimitWords(f, c.Body))
        {
            badges.Add(new FormBadge(say));
        }
        if (f.Kind == FormFieldKind.RiskMatrix)
        {
            badges.Add(new FormBadge(f.HazardOn == null ? "Never a hazard" : "Hazard when " + FormDesignWords.HazardOn(f.HazardOn)));
            // The pattern only matches when Skips has a non-null Sections list with at least one
            // entry.
            if (f.Skips is { Sections: { Count: > 0 } skips })
            {
                badges.Add(new FormBadge($"Skips {f.Skips.Sections.Count} {(f.Skips.Sections.Count == 1 ? "section" : "sections")} on {FormDesignWords.HazardOn(f.Skips.On)}"));
            }
        }
        if (f.Kind == FormFieldKind.Statement)
        {
            if (f.Text is { Length: > 0 } said)
            {
                badges.Add(new FormBadge(said));
            }
        }
        if (f.Kind == FormFieldKind.Practice)
        {
            if (f.Critical)
            {
                badges.Add(new FormBadge("Critical practice"));
            }
            if (f.Self != null)
            {
                badges.Add(new FormBadge("Self assessment beside it"));
            }
            if (f.Provisional)
            {
                badges.Add(new FormBadge("Drafted wording"));
            }
        }
        if (f.Kind == FormFieldKind.Score)
        {
            badges.Add(new FormBadge(f.Parts.Count > 0 ? "Averages per part and overall" : "Average and suggested action"));
        }
        if (f.Kind == FormFieldKind.Table && f.Sub.Count > 0)
        {
            badges.Add(new FormBadge(f.Sub.Count == 1 ? "1 column" : $"{f.Sub.Count} columns"));
        }
        if (f.Quiz is { } quiz && f.Kind == FormFieldKind.Quiz)
        {
            badges.Add(new FormBadge(quiz.Several ? $"Tick all that apply · {quiz.Correct.Count} right" : "One answer"));
            badges.Add(new FormBadge(quiz.RetryWhenWrong ? "When wrong: read and answer again" : "When wrong: read and acknowledge"));
            // Each absent source becomes null and OfType<string> drops it, keeping the order text,
            // document, link, video.
            var read = new[] { quiz.Reading == null ? null : "text", quiz.DocumentId == null ? null : "a document", quiz.LinkUrl == null ? null : "a link", quiz.VideoUrl == null ? null : "a video link" }.OfType<string>().ToList();
            if (read.Count > 0)
            {
                badges.Add(new FormBadge("Reading: " + string.Join(", ", read)));
            }
        }
        return badges;
    }

    /// <summary>How tall a long text box is drawn.</summary>
    public static string Height(FormTextSize? size) => size switch
    {
        FormTextSize.Small => "3 lines",
        FormTextSize.Fill => "Fills the panel",
        _ => "6 lines"
    };

    /// <summary>The words for what a row asks of the person's own answers.</summary>
    public static IEnumerable<string> LimitWords(FormFieldDef f, FormDefinitionBody body)
    {
        // A copy with the three limits below cleared is passed to FormRules.LimitWords, which
        // words the rest; these three refer to other fields or to today and are worded here
        // against the body.
        var open = f with { Limits = f.Limits == null ? null : f.Limits with { NotMore = null, Earliest = null, Latest = null } };
        foreach (var say in FormRules.LimitWords(open))
        {
            yield return say;
        }
        if (f.Limits?.NotMore is { } more)
        {
            yield return "No more than " + NotMoreWords(more, body);
        }
        if (f.Limits?.Earliest is { } first)
        {
            yield return DateWords(first, "Not in the past", "Not before", body);
        }
        if (f.Limits?.Latest is { } last)
        {
            yield return DateWords(last, "Not in the future", "Not after", body);
        }
    }

    public static string DateWords(string rule, string today, string prefix, FormDefinitionBody body)
    {
        // rule holds "today", "today" with a signed day offset, or a field key.
        if (rule == "today")
        {
            return today;
        }
        // rule[5..] is the text after "today"; int.TryParse accepts a sign, so "today+1" with "Not
        // after" gives "Not after 1 day from today", and "today-2" with "Not before" gives "Not
        // before 2 days ago".
        if (rule.StartsWith("today", StringComparison.Ordinal) && int.TryParse(rule[5..], out int a))
        {
            return a >= 0 ? $"{prefix} {a} {(a == 1 ? "day" : "days")} from today" : $"{prefix} {-a} {(a == -1 ? "day" : "days")} ago";
        }
        // Anything else is treated as the key of another date field.
        return prefix + " " + (body.Field(rule) is { } was ? FormDesignWords.RowLabel(was) : "a date no longer on the form");
    }

    public static string NotMoreWords(string key, FormDefinitionBody body)
    {
        // A key of this form names a table and a column, so only the part before the first dot is
        // looked up.
        if (key.StartsWith("rows-total:", StringComparison.Ordinal))
        {
            // "rows-total:costs.amount" looks up "costs" and reads as that row's label followed by
            // " total".
            var name = key["rows-total:".Length..].Split('.')[0];
            return body.Field(name) is { } was ? FormDesignWords.RowLabel(was) + " total" : "a total no longer on the form";
        }
        return body.Field(key) is { } asked ? FormDesignWords.RowLabel(asked) : "a value no longer on the form";
    }
}
