using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Raldalio.Core.Forms;

/// <summary>
/// The design's own logic, kept where it can be read apart from the thing it
/// draws: which fields a reader can hand in, and what is wrong with what a
/// candidate has put in them.
///
/// <para>A candidate is only ever offered what they can do next, and is told
/// plainly what is wrong with it - never a red field with nothing said.</para>
/// </summary>
public static class FormRules
{
    /// <summary>The step a required field is checked at when no step is given.</summary>
    public const string OnSubmit = "submit";

    /// <summary>What a card's reference to a list or scorecard is kept as.</summary>
    public const string ReadingEntity = "FormReading";

    // The category the supplement's reading rows sit under. Defined here once
    // so the string is not spelled out in several places.
    public const string ReadingCategory = "QuizReading";

    /// <summary>A limit that compares against a sum written on the same card:
    /// `rows-total:{field key}.{column key}`.</summary>
    public const string RowsTotal = "rows-total:";

    /// <summary>One field per reading, named from its link, so a card that
    /// reads the same one twice holds both answers separately</summary>
    public static string ReadingId(string fieldKey) => "q-" + fieldKey;

    /// <summary>Every field is shown, unless its drawer shows by an answer, in
    /// which case only when that answer matches.</summary>
    public static bool IsShown(FormFieldDef field, IReadOnlyDictionary<string, FormValue> answers)
        => field.When == null || Matches(field.When, answers);

    /// <summary>Whether the answers meet a condition and the one it is joined to.</summary>
    public static bool Matches(FormCondition condition, IReadOnlyDictionary<string, FormValue> answers)
    {
        // The joined condition is checked first and must also hold. The whole chain is an AND over
        // every link.
        if (condition.And is { } next && !Matches(next, answers)) return false;
        // An absent or empty answer never matches, even for an Any condition. Otherwise Any
        // matches any answer, and the plain case needs at least one key in Values.
        return answers.TryGetValue(condition.Field, out var given)
            && !given.IsEmpty
            && (condition.Any || given.Keys.Any(condition.Values.Contains));
    }

    /// <summary>The label a field is shown with: the alternative one where the
    /// answer it names is given, else its own.</summary>
    public static string LabelOf(FormFieldDef field, IReadOnlyDictionary<string, FormValue> answers)
    {
        var when = field.LabelWhen;
        // The alternative label is used only when the named field's answer holds the exact key
        // When.Is. Otherwise the field's own label is kept.
        return when is not null && answers.TryGetValue(when.Field, out var given) && given.Keys.Contains(when.Is)
            ? when.Label : field.Label;
    }

    /// <summary>The sections filled in at the given step.</summary>
    public static IEnumerable<FormSectionDef> SectionsFilledAt(FormDefinitionBody body, string stepKey)
        => body.Sections.Where(s => s.Step == stepKey);

    /// <summary>The answers, minus anything empty or on a field that is no
    /// longer shown.</summary>
    public static Dictionary<string, FormValue> Prune(FormDefinitionBody body, IReadOnlyDictionary<string, FormValue> answers)
    {
        var kept = new Dictionary<string, FormValue>();
        // Only keys that are fields of the body survive. Visibility is checked against the
        // unpruned answers, so a field hidden by a pruned answer can still be kept.
        foreach (var field in body.AllFields())
            if (answers.TryGetValue(field.Key, out var v) && !v.IsEmpty && IsShown(field, answers))
                kept[field.Key] = v;
        return kept;
    }

    /// <summary>The body's lists put in the options, wherever a field names a
    /// list. A list that is not given leaves its field as it was. Reaches into
    /// each field's sub-fields too.</summary>
    public static FormDefinitionBody FillLists(FormDefinitionBody body, IReadOnlyDictionary<string, List<FormOptionDef>> lists)
    {
        // With no lists, the same body instance comes back without being copied.
        if (lists.Count == 0) return body;
        FormFieldDef Fill(FormFieldDef f)
        {
            var one = f.OptionsList is not null && lists.TryGetValue(f.OptionsList, out var options)
                ? f with { Options = options } : f;
            // Sub-fields are filled recursively, so a nested field naming a list also gets its
            // options.
            return one with { Sub = [.. f.Sub.Select(Fill)] };
        }
        // Every section and field is rebuilt as a new record. The input body is left unchanged.
        return body with { Sections = [.. body.Sections.Select(s => s with { Fields = [.. s.Fields.Select(Fill)] })] };
    }

    /// <summary>Everything missing, wrong, or wanting at the card being sent.
    /// Kept here rather than on the reader so that any preview reaches the
    /// same answer.</summary>
    public static List<FormProblem> Check(FormDefinitionBody body, IReadOnlyDictionary<string, FormValue> answers,
        string? stepKey, DateTime today)
    {
        var problems = new List<FormProblem>();
        var step = stepKey ?? OnSubmit;
        // The fillable set is built from stepKey as given, not from the "submit" fallback. With a
        // null step, only sections whose Step is null are fillable, and only those get their
        // limits checked.
        var fillable = SectionsFilledAt(body, stepKey).SelectMany(s => s.Fields).Select(f => f.Key).ToHashSet();
        foreach (var field in body.AllFields())
        {
            // A derived field takes no answer: it is drawn off the other answers
            if (field.Off || field.Derived || !IsShown(field, answers)) continue;
            answers.TryGetValue(field.Key, out var v);

            // A quiz field with no quiz attached falls through to the ordinary checks below.
            if (field.Kind == FormFieldKind.Quiz && field.Quiz is not null)
            {
                // A quiz only blocks at the step where its section is filled in, and it never
                // gives a required message of its own.
                if (fillable.Contains(field.Key) && !FormQuiz.Passed(field, v))
                    problems.Add(new FormProblem(field.Key, "Answer this question, and check it."));
                continue;
            }
            if (field.Kind == FormFieldKind.Consequences)
            {
                // A consequences field is checked when it is required at this step. It is also
                // checked when it is fillable here and has any value. The && binds tighter than
                // the ||, so the second test is one condition on its own.
                if (field.Required == step || fillable.Contains(field.Key) && v is not null)
                    problems.AddRange(FormConsequences.Check(body, field, v, answers));
                continue;
            }
            // The total scores nothing a candidate said, so it is never empty to them
            if (field.Kind == FormFieldKind.Score)
                continue;
            // A rating field counts as missing when no key is picked, even if its value is not
            // otherwise empty.
            var missing = v is null || v.IsEmpty || (field.Kind == FormFieldKind.Rating && v.Keys.Count == 0);
            // A required field that is missing reports only the missing message. Its limits are
            // checked only when it is present and fillable at this step.
            if (field.Required == step && missing)
                problems.Add(new FormProblem(field.Key, RequiredWords(field, answers)));
            else if (!missing && fillable.Contains(field.Key))
            {
                // Here v is not null because missing is false.
                var limited = Limit(field, v!, answers, today);
                if (limited is not null) problems.Add(new FormProblem(field.Key, limited));
            }
        }
        // A level that came up short, whose field itself is fine. Runs on every step.
        var levels = body.Levels;
        // This runs whatever the step is, and it needs a scale with minimums and a picked level. A
        // level key or floor that is not on the scale gives index -1. An unknown picked key
        // therefore reads as below any floor that is found.
        if (levels is not null && body.Field(levels.Field) is { Minimums: not null } scale &&
            answers.TryGetValue(levels.Field, out var given) && given.Keys.FirstOrDefault() is { } key &&
            MinimumLevel(scale, answers) is { } floor && LevelIndex(scale, key) < LevelIndex(scale, floor))
        {
            // The floor comes from the scale's own pairs, so First expects the floor key to be one
            // of the scale's levels. It throws if the floor is not.
            var got = scale.ScaleLevels.First(l => l.Key == floor).Name;
            problems.Add(new FormProblem(levels.Field, $"This is graded {got} or above. Pick {got} or a higher level."));
        }
        return problems;
    }

    private static string RequiredWords(FormFieldDef f, IReadOnlyDictionary<string, FormValue> answers) => f.Kind switch
    {
        FormFieldKind.Documents => "Add " + LabelOf(f, answers).ToLowerInvariant() + " to send this on.",
        FormFieldKind.Acknowledgement => "Tick this to send the form on.",
        FormFieldKind.Rows => "Add at least one " + (f.RowNoun ?? "row") + ".",
        FormFieldKind.Rating => $"Rate {LabelOf(f, answers)}.",
        FormFieldKind.YesNo or FormFieldKind.OneChoice or FormFieldKind.SeveralChoices
            or FormFieldKind.Scale => $"Pick an answer for {LabelOf(f, answers)}.",
        _ => $"Answer {LabelOf(f, answers)}.",
    };

    /// <summary>What is wrong with an answer, where there is a limit it can
    /// break: a length, a format, a number, a date, a required value or a
    /// count. Null where nothing is wrong.</summary>
    public static string? Limit(FormFieldDef f, FormValue v, IReadOnlyDictionary<string, FormValue> answers, DateTime today)
    {
        // Length is checked only for one-line and many-line text. For example, 55 characters with
        // a limit of 50 gives "5 characters over the limit of 50".
        if (f.MaxLength is { } most && f.Kind is FormFieldKind.ShortText or FormFieldKind.LongText
            && (v.Text?.Length ?? 0) > most)
            return $"{v.Text!.Length - most} characters over the limit of {most}. Shorten it to send.";

        // A blank answer is not checked against the format until the candidate has typed anything.
        if (f.Format is { } shape && f.Kind is FormFieldKind.ShortText && !String.IsNullOrEmpty(v.Text) && !FitsFormat(shape, v.Text))
            return "Type it as " + shape + ".";

        // A rows field's own number and money columns have to hold numbers.
        if (f.Kind == FormFieldKind.Rows)
        {
            static bool Counted(FormFieldDef s) => s.Kind is FormFieldKind.Number or FormFieldKind.Money;
            // This finds the first number or money column where any non-empty cell does not read
            // as a number. Blank cells pass.
            var short_ = f.Sub.FirstOrDefault(s => Counted(s)
                && v.Rows.Any(r => r.TryGetValue(s.Key, out var x) && !x.IsEmpty && NumberOf(x) is null));
            if (short_ is not null)
                return $"Type each {short_.Label.ToLowerInvariant()} as a number{(short_.Kind == FormFieldKind.Money ? ", like 28.50" : "")}.";
        }

        // A number, and money likewise, has to be one.
        if (f.Kind is FormFieldKind.Number or FormFieldKind.Money)
        {
            var amount = NumberOf(v);
            if (amount is null) return f.Kind == FormFieldKind.Money ? "Type the amount as a number, like 28.50." : "Type it as a number.";
        }

        var limits = f.Limits;
        if (limits is null) return null;
        if (f.Kind is FormFieldKind.Number or FormFieldKind.Money)
        {
            // Number and money answers reach here only once they parse, because a null amount
            // already returned above.
            if (NumberOf(v) is { } n)
            {
                // Below the minimum and above the maximum share one message: the first limit
                // phrase, such as "5 to 50 minutes". A minimum with no maximum is stated on its own.
                if (limits.Min is { } lo && n < lo) return limits.Max is null
                    ? "At least " + (f.Kind == FormFieldKind.Money ? Money(lo) : Num(lo) + Unit(f, lo)) + "."
                    : String.Concat(LimitWords(f).First(), ".");
                if (limits.Max is { } hi && n > hi) return String.Concat(LimitWords(f).First(), ".");
                // The step is measured from zero, not from Min. For example, with a step of 15, 45
                // passes and 50 fails. A step of zero or less is ignored.
                if (limits.Step is { } s && s > 0 && decimal.Remainder(n, s) != 0) return "In steps of " + Num(s) + Unit(f) + ".";
                // A cap that cannot be read, such as an absent answer or a malformed rows-total
                // key, imposes no limit.
                if (limits.NotMore is { } less && ValueOf(less, answers) is { } cap && n > cap)
                    return "No more than " + (f.Kind == FormFieldKind.Money ? Money(cap) : Num(cap)) + ".";
            }
        }
        // Date and DateTime both limit on the date the candidate typed, so a time does not widen nor narrow either one.
        if (f.Kind is FormFieldKind.Date or FormFieldKind.DateTime && v.Date is { } day)
        {
            // Only the calendar day is compared, so a time on either side is dropped. For example,
            // "today-3" on 10 Jun means not before 7 Jun.
            if (DateOf(limits.Earliest, answers, today) is { } soon && day.Date < soon.Date)
                return limits.Earliest == "today" ? "Not in the past." : $"Not before {soon:d MMM yyyy}.";
            if (DateOf(limits.Latest, answers, today) is { } late && day.Date > late.Date)
                return limits.Latest == "today" ? "Not in the future." : $"Not after {late:d MMM yyyy}.";
        }
        // MustBe compares against the first key only. An acknowledgement with no keys does not
        // equal the needed value and fails.
        if (limits.MustBe is { } needed && f.Kind is FormFieldKind.YesNo or FormFieldKind.Acknowledgement
            && v.Keys.FirstOrDefault() != needed)
            return limits.MustBeWords ?? "This must be done before it is approved.";

        // A rows field's fewest and most count its own rows, the same as a list
        // kind's do the options they hold
        int? counted = f.Kind switch
        {
            FormFieldKind.SeveralChoices => v.Keys.Count,
            FormFieldKind.Documents => v.Documents.Count,
            FormFieldKind.Rows => v.Rows.Count,
            _ => null,
        };
        // Only several-choice, documents and rows fields have a count. Other kinds skip Fewest and
        // Most.
        if (counted is { } count)
        {
            if (limits.Fewest is { } few && count < few) return $"At least {few}.";
            if (limits.Most is { } many && count > many) return $"At most {many}.";
        }
        return null;
    }

    /// <summary>The instructions for a field's limits, in the form's own
    /// words: `5 to 50 minutes`, `In steps of 15 minutes`, `Not in the past`,
    /// `At least 4`.</summary>
    public static List<string> LimitWords(FormFieldDef f)
    {
        string Minimum(decimal n) => f.Kind == FormFieldKind.Money
            ? Money(n) : Num(n) + Unit(f, n);

        var limits = f.Limits;
        var words = new List<string>();
        if (limits is null) return words;
        // A minimum of zero or less is only stated when paired with a maximum. The maximum carries
        // the unit, with "hour" used for exactly 1.
        if (limits.Min is { } lo && limits.Max is { } hi) words.Add(Minimum(lo) + " to " + Minimum(hi));
        else if (limits.Max is { } most) words.Add("At most " + Minimum(most));
        else if (limits.Min is { } floor && floor > 0) words.Add("At least " + Minimum(floor));
        if (limits.Step is { } step) words.Add("In steps of " + Num(step) + Unit(f));
        if (limits.NotMore is { } less) words.Add("No more than " + NotMoreWords(less));
        if (limits.Earliest is { } soon) words.Add(soon == "today" ? "Not in the past" : "Not before " + soon);
        if (limits.Latest is { } last) words.Add(last == "today" ? "Not in the future" : "Not after " + last);
        if (limits.Fewest is { } few && limits.Most is { } many) words.Add($"{few} to {many}");
        else if (limits.Fewest is { } least) words.Add($"At least {least}");
        else if (limits.Most is { } max) words.Add($"At most {max}");
        return words;
    }

    private static string NotMoreWords(string key) =>
        key.StartsWith(RowsTotal, StringComparison.Ordinal) ? "the total claimed" : key;

    /// <summary>What a field's `NotMore` names: another answer on the card in
    /// full, or `rows-total:` with a rows field's own sum over one of its
    /// columns.</summary>
    private static decimal? ValueOf(string key, IReadOnlyDictionary<string, FormValue> answers)
    {
        if (key.StartsWith(RowsTotal, StringComparison.Ordinal))
        {
            // The key after the prefix must split into exactly field and column. A column key
            // holding a dot therefore yields null.
            var parts = key[RowsTotal.Length..].Split('.');
            if (parts.Length != 2 || !answers.TryGetValue(parts[0], out var lines)) return null;
            // Cells that are absent or unreadable add 0 to the sum, so they do not void it.
            return lines.Rows.Sum(r => r.TryGetValue(parts[1], out var x) ? NumberOf(x) ?? 0 : 0);
        }
        // A plain key reads the other answer's number, or its text parsed as money.
        return answers.TryGetValue(key, out var a) ? NumberOf(a) : null;
    }

    /// <summary>An amount as typed, with any spaces, `$` and thousands commas
    /// left out. Null where what is left is no number.</summary>
    public static decimal? ParseMoney(string? text) =>
        text is null
        || !decimal.TryParse(string.Concat(text.Where(c => !char.IsWhiteSpace(c) && c != '$' && c != ',')),
            NumberStyles.Number, CultureInfo.InvariantCulture, out var n)
        ? null : n;

    /// <summary>The number an answer holds, falling back to its typed text read
    /// as an amount.</summary>
    public static decimal? NumberOf(FormValue v) => v.Number ?? ParseMoney(v.Text);

    /// <summary>One end of a date limit: today, a day a number of days apart
    /// from today, or an earlier question's date.</summary>
    private static DateTime? DateOf(string? rule, IReadOnlyDictionary<string, FormValue> answers, DateTime today)
    {
        if (String.IsNullOrEmpty(rule)) return null;
        if (rule == "today") return today;
        // Only whole days are accepted, such as "today+7" or "today-30". Any other rule is read as
        // a field key whose answer supplies a date.
        var relative = Regex.Match(rule, @"^today([+-]\d+)$");
        if (relative.Success) return today.AddDays(int.Parse(relative.Groups[1].Value, CultureInfo.InvariantCulture));
        // An unknown key or an undated answer gives null, which leaves that end of the limit open.
        return answers.TryGetValue(rule, out var a) ? a.Date : null;
    }

    /// <summary>Whether text fits a stroke and `0` cut-out: the same length, and a
    /// digit wherever the `0` is, every other character as it stands.</summary>
    public static bool FitsFormat(string format, string text)
    {
        if (text.Length != format.Length) return false;
        for (var i = 0; i < format.Length; i++)
            if (format[i] == '0' ? !Char.IsDigit(text[i]) : text[i] != format[i]) return false;
        return true;
    }

    /// <summary>What a stroke and `0` cut-out shows for what was typed: each digit
    /// as it lands, a stroke where the format has one. Returns what to show rather
    /// than writing into the box.</summary>
    public static string ApplyFormat(string format, string raw)
    {
        // Non-digits in the raw text are thrown away, and any digits beyond the format's 0 count
        // are dropped.
        var digits = new string(raw.Where(Char.IsDigit).ToArray());
        var room = format.Count(c => c == '0');
        if (digits.Length > room) digits = digits[..room];

        var shown = new System.Text.StringBuilder();
        var next = 0;
        foreach (var c in format)
        {
            // Output stops at the first position with no digit left to place. A literal after the
            // last typed digit is not shown, so "00-00" with "12" shows "12" and with "123" shows
            // "12-3".
            if (next >= digits.Length) break;
            shown.Append(c == '0' ? digits[next++] : c);
        }
        return shown.ToString();
    }

    /// <summary>
    /// Trailing zeros are dropped up to two decimals, so 2.50 shows as "2.5" and 3 shows as "3".
    /// </summary>
    private static string Num(decimal d) => d.ToString("0.##", CultureInfo.InvariantCulture);
    private static string Money(decimal d) => d.ToString("$#,0.00", CultureInfo.InvariantCulture);

    /// <summary>The symbol after a number, with the space it gets: `hours`,
    /// `%`, `mm`, `kg`. Empty where there is none.</summary>
    private static string Unit(FormFieldDef f) => f.Unit is null ? "" : " " + f.Unit;

    /// <summary>The symbol as a stood-alone value is put: `hour` for 1,
    /// `hours` otherwise. A `%` has no plural to drop.</summary>
    private static string Unit(FormFieldDef f, decimal n) => f.Unit is null ? ""
        : " " + (n == 1 && f.Unit.EndsWith('s') ? f.Unit[..^1] : f.Unit);

    /// <summary>Where a level sits in a scale, by the scale's own order</summary>
    public static int LevelIndex(FormFieldDef scale, string key) => scale.ScaleLevels.FindIndex(l => l.Key == key);

    /// <summary>Where a level has to reach, by the card's own answers, or null where
    /// nothing on the card holds it to one</summary>
    public static string? MinimumLevel(FormFieldDef scale, IReadOnlyDictionary<string, FormValue> answers)
    {
        var minimums = scale.Minimums;
        // Of all the options picked, the highest level they require wins. A pair whose level is
        // not on the scale sorts lowest.
        return minimums is not null && answers.TryGetValue(minimums.Field, out var v)
            ? minimums.Pairs.Where(p => v.Keys.Contains(p.Option)).Select(p => p.Level)
                .OrderByDescending(l => LevelIndex(scale, l)).FirstOrDefault() : null;
    }

    /// <summary>The level the card says. What a form does with it is the
    /// definition's <see cref="FormLevelsDef.Timings">timings</see>.
    /// Null where the form has no levels, or the card none set.</summary>
    public static string? LevelOf(FormDefinitionBody body, IReadOnlyDictionary<string, FormValue> answers)
    {
        var levels = body.Levels;
        return levels is not null && answers.TryGetValue(levels.Field, out var v) ? v.Keys.FirstOrDefault() : null;
    }

    public static FormLevelTiming? TimingOf(FormDefinitionBody body, string? level) =>
        level is not null && body.Levels is { } levels && levels.Timings.TryGetValue(level, out var timing) ? timing : null;

    /// <summary>The next step along for a level: the step after wherever it is,
    /// or the first where no step is given. Skips whatever the definition's
    /// timing for the level says is left out.</summary>
    public static FormStepDef? NextStep(FormDefinitionBody body, string? current, string? level)
    {
        var skips = TimingOf(body, level)?.Skips ?? [];
        var at = current is null ? 0 : body.Steps.FindIndex(s => s.Key == current) + 1;
        // NextStep returns null when the current key is not among the steps, since FindIndex gives
        // -1 and the index ends up 0. Skipped steps are passed over, so it also returns null when
        // every remaining step is skipped. With no current step, the walk starts at the first
        // step.
        return at <= 0 && current is not null ? null : body.Steps.Skip(at).FirstOrDefault(s => !skips.Contains(s.Key));
    }

    /// <summary>Where the card is passed on from an optional step: the next step
    /// for the level, unless that is a system step.</summary>
    public static FormStepDef? PassedTo(FormDefinitionBody body, FormStepDef step, string? level)
        => step.Optional && NextStep(body, step.Key, level) is { System: false } continuing ? continuing : null;

    /// <summary>Who handles a step: its own, which a level's timing may swap</summary>
    public static FormWho ActorOf(FormDefinitionBody body, FormStepDef step, string? level)
        => TimingOf(body, level) is { } t && t.Actors.TryGetValue(step.Key, out var who) ? who : step.Who;

    /// <summary>When a step is due: a level's number for it in hours off when
    /// that step came up, else the step's own target</summary>
    public static DateTime? DueAt(FormDefinitionBody body, FormStepDef step, string? level, DateTime from)
    {
        int? hours = TimingOf(body, level) is { } timing && timing.DueHours.TryGetValue(step.Key, out var chosen)
            ? chosen : step.TargetHours;
        return hours is { } n ? from.AddHours(n) : null;
    }

    /// <summary>Whether the level marks the card as urgent</summary>
    public static bool IsUrgent(FormDefinitionBody body, string? level) => TimingOf(body, level)?.Urgent == true;

    /// <summary>The <see cref="FormOutcomeDef"/> the <paramref name="reach"/> means
    /// where a card gets there: <c>answers</c> only decides which of the outcomes
    /// the card takes where a definition holds more than one. Null where nothing
    /// is defined.</summary>
    public static FormOutcomeDef? OutcomeFor(FormDefinitionBody body, FormOutcomeReach reach, string? step,
        IReadOnlyDictionary<string, FormValue>? answers = null)
    {
        // The ones whose condition the card meets outrank the plain one on the
        // same reach and step
        var fits = body.Outcomes.Where(o => o.When is null || (answers is not null && Matches(o.When, answers)))
            .OrderBy(o => o.When is null ? 1 : 0).ToList();
        // Matching falls back in order: exact reach and step, then reach with no step, and for
        // Submit an Approve outcome. Conditional outcomes are ordered ahead, so they win at each
        // tier. OrderBy is stable, so the definition's order breaks ties.
        return fits.FirstOrDefault(o => o.Reach == reach && o.Step == step)
            ?? fits.FirstOrDefault(o => o.Reach == reach && o.Step is null)
            ?? (reach == FormOutcomeReach.Submit ? fits.FirstOrDefault(o => o.Reach == FormOutcomeReach.Approve) : null);
    }

    /// <summary>The suggestions a card's own answers meet, in the order the
    /// card lists them in</summary>
    public static IEnumerable<FormSuggestionDef> Suggested(FormDefinitionBody body, IReadOnlyDictionary<string, FormValue> answers)
        => body.Suggestions.Where(s => s.When is null || Matches(s.When, answers));

    /// <summary>The links a card's own answers meet</summary>
    public static IEnumerable<FormLinkDef> SuggestedLinks(FormDefinitionBody body, IReadOnlyDictionary<string, FormValue> answers)
        => body.Links.Where(l => l.When is null || Matches(l.When, answers));

    /// <summary>Answers carried from one card into another: first by the given
    /// table of what hands over to what, then any field of the same key and the
    /// same kind on both that the table does not name.</summary>
    public static Dictionary<string, FormValue> Carry(FormDefinitionBody from,
        IReadOnlyDictionary<string, FormValue> answers, FormDefinitionBody into,
        IReadOnlyList<FormFieldMap> map)
    {
        var carried = new Dictionary<string, FormValue>();
        foreach (var m in map)
            if (answers.TryGetValue(m.From, out var v) && into.Field(m.Into) is not null) carried[m.Into] = v;
        var said = map.Select(m => m.Into).ToHashSet();
        // Same-key carrying needs the same kind on both forms. It never overrides a target named
        // in the map, even when that mapped source had no answer.
        foreach (var field in into.AllFields())
            if (!said.Contains(field.Key) && !carried.ContainsKey(field.Key)
                && from.Field(field.Key) is { } before && before.Kind == field.Kind
                && answers.TryGetValue(field.Key, out var v))
                carried[field.Key] = v;
        return carried;
    }

    /// <summary>The word a submission is shown with, by its state, the stage it
    /// is at and the outcome it closed with.</summary>
    public static string StatusWord(FormDefinitionBody body, FormRecordState state, string stage, string? outcome) => state switch
    {
        FormRecordState.Draft => "Draft",
        FormRecordState.Withdrawn => "Withdrawn",
        FormRecordState.WaitingOnActions => "Waiting on actions",
        FormRecordState.Closed => body.Outcome(outcome)?.Label ?? "Closed",
        _ =>
            // What the account itself is waiting on takes the place
            // of a step name
            stage switch
            {
                "_author" => "Sent back",
                "_cancel" => "Cancellation requested",
                "_endearly" => "End early requested",
                "_candidate" => "With them to fill in",
                _ => body.Step(stage) is { } step ? WaitingWord(step) : "Open",
            },
    };

    /// <summary>The words to say who a stage is waiting on, from the step's own
    /// name: "Waiting for the welder" where the name ends in "'s part", else
    /// "Waiting for" and the name.</summary>
    public static string WaitingWord(FormStepDef step)
    {
        // A system step is always shown as approved and awaiting payment, whatever its name.
        if (step.System) return "Approved, to be paid";
        var name = step.Name.Trim();
        if (name.Length == 0) return "Open";
        const string part = "'s part";
        // The name must be longer than the suffix. For example, "Welder's part" gives "Waiting for
        // the welder", while a name that is exactly "'s part" falls through.
        if (name.Length > part.Length && name.EndsWith(part, StringComparison.OrdinalIgnoreCase))
            return "Waiting for the " + SmallFirst(name[..^part.Length]);
        return "Waiting for " + SmallFirst(name);
    }

    /// <summary>The name of who it is for, with its capital dropped unless its
    /// second letter is a capital too, so it can stand in the middle of a
    /// sentence.</summary>
    private static string SmallFirst(string s) => s.Length > 1 && char.IsUpper(s[1])
        ? s : Char.ToLowerInvariant(s[0]) + s[1..];

    /// <summary>Whether this form keeps what a candidate puts in from anybody who
    /// is not dealing with it: on when somebody can start without logging in,
    /// and for a payroll change.</summary>
    public static bool GuardsSecrets(FormDefinitionBody body, string typeKey) =>
        body.Settings.Start == FormStart.NoLogin || typeKey == "changepayroll";

    /// <summary>A field mapped to a national number or a bank account, or one
    /// marked sensitive where its kind allows it.</summary>
    public static bool IsSecret(FormFieldDef f) => f.Maps is "IRD number" or "Bank account"
        || (f.Sensitive && CanBeSensitive(f.Kind));

    /// <summary>Which kinds may be marked sensitive at all</summary>
    public static bool CanBeSensitive(FormFieldKind kind) => kind is FormFieldKind.ShortText or FormFieldKind.LongText;

    /// <summary>The line of text an answered form is summarised into: the
    /// answers of every field marked as a detail, less any secret one, and the
    /// quiz result where the form is a quiz.</summary>
    public static string DetailLine(FormDefinitionBody body, IReadOnlyDictionary<string, FormValue> answers)
    {
        var lines = new List<string>();
        // Fields marked secret are left out of the summary even when they are marked as a detail.
        // Empty answers are skipped.
        foreach (var f in body.AllFields().Where(f => f.Detail && !IsSecret(f)))
            if (answers.TryGetValue(f.Key, out var v) && !v.IsEmpty)
                lines.Add(f.Kind == FormFieldKind.Rating ? FormRatings.ReadWords(body, f, v) : ReadWords(f, v));
        // The card's result on the quiz, since the quiz mark and the assessment are separate things
        if (FormQuiz.IsQuiz(body) && FormQuiz.ScoreOf(body, answers) is { Done: true } score)
            lines.Add((score.Passed ? "Passed" : "Below the pass mark") + $" · {score.RightFirst} of {score.Total}");
        return String.Join(" · ", lines);
    }

    /// <summary>What a field's answer boils down to, in words. A scale's words
    /// are the level's name, else its older word, else the key as it stands.</summary>
    public static string ReadWords(FormFieldDef f, FormValue v) => f.Kind switch
    {
        FormFieldKind.YesNo => v.Keys.FirstOrDefault() == "yes" ? "Yes" : (v.Keys.Count > 0 ? "No" : ""),
        FormFieldKind.OneChoice or FormFieldKind.SeveralChoices
            => string.Join(", ", v.Keys.Select(k => f.Option(k)?.Label ?? k)),
        FormFieldKind.Scale => string.Join(", ", v.Keys.Select(k =>
            f.ScaleLevels.FirstOrDefault(l => l.Key == k)?.Name
            ?? LegacyForms.LevelWord(k) ?? k)),
        FormFieldKind.Money => NumberOf(v) is { } cash ? Money(cash) : (v.Text ?? ""),
        FormFieldKind.Number => NumberOf(v) is { } n ? Num(n) + Unit(f, n) : (v.Text ?? ""),
        FormFieldKind.Date => v.Date is { } d ? d.ToString("d MMM yyyy", CultureInfo.InvariantCulture) : "",
        // A date and a time of day together
        FormFieldKind.DateTime => v.Date is { } dt
            ? dt.ToString("d MMM yyyy", CultureInfo.InvariantCulture)
              + (v.Time is { Length: > 0 } t ? ", " + t : "") : "",
        FormFieldKind.Time => v.Time ?? "",
        FormFieldKind.Consequences => FormConsequences.Summary(v),
        FormFieldKind.Quiz => FormQuiz.Status(f, v),
        // Counted by its own row noun, with the sum of its first money column
        FormFieldKind.Rows => (v.Rows.Count == 1 ? "1 " + (f.RowNoun ?? "row") : v.Rows.Count + " " + (f.RowNoun ?? "row") + "s")
            + (f.Sub.FirstOrDefault(s => s.Kind == FormFieldKind.Money) is { } price
                ? " · " + Money(v.Rows.Sum(r => r.TryGetValue(price.Key, out var x) ? FormRules.NumberOf(x) ?? 0 : 0))
                : ""),
        FormFieldKind.Documents => v.Documents.Count == 1 ? "1 file" : $"{v.Documents.Count} files",
        FormFieldKind.Acknowledgement => v.Flag is true ? "Confirmed" : "",
        _ => v.Text ?? "",
    };
}
