using System.Globalization;
using Raldalio.Core;
using Raldalio.Core.Forms;
using Raldalio.Core.Time;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Plan;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>
/// Pure translators from the form engine's model to what a finger and a screen label show. No state,
/// no network. The engine decides what is true; this file decides which piece of that truth a small
/// screen asks for first, in which order, and in which words. Nothing here decides a move, a gate, or a limit.
/// </summary>
public static partial class PfRules
{
    /// <summary>
    /// The pseudo-page the form reads from: every part showing read-only lands on this one page.
    /// </summary>
    public const string ReadPage = "_read";

    /// <summary>
    /// The title of the read page while the form is being written.
    /// </summary>
    public const string ReadTitle = "What was filed";

    /// <summary>
    /// The page title of a writing part that has no title of its own.
    /// </summary>
    public const string WriteTitle = "Your answers";

    /// <summary>
    /// Shown in place of a sensitive field's value until the person presses Show.
    /// </summary>
    public const string Covered = "Hidden. Press Show to read it.";
    public const string SensitiveNote = "Kept encrypted. It is shown only on this form.";

    /// <summary>What the old form shared is carried over, and says so.</summary>
    public const string CarriedWords = "The answers the two forms share are carried over into the new one.";

    /// <summary>The in-thread notice for a suggested type.</summary>
    public const string SuggestedLine = "This form's answers call for it as well. The answers the two forms share are carried over into it.";

    /// <summary>The note under a suggested <c>LinkToType</c> option.</summary>
    public const string SuggestedNote = "Suggested by this form's answers";

    /// <summary>The line near the raise button: the new form is filed in the raiser's name.</summary>
    public const string RaisedAsAuthorWords = "You start it as its author: it is filed in your name, not the name of the person who filed this one.";

    /// <summary>Words for a staff review, which is written, sent, approved and signed on the PC.</summary>
    public const string ReviewOnPcWords = "A staff review is written, sent for review, approved and signed on the PC: People, then the staff member, then Reviews.";

    /// <summary>The sentence asked before a draft is deleted.</summary>
    public const string DiscardAsk = "Discard this draft? It is deleted, with every answer in it, and cannot be brought back.";

    // --- modes -------------------------------------------------------------------

    /// <summary>How one step's part of the form shows.</summary>
    public static PfMode ModeOf(FormDefinitionBody body, FormSectionDef s, bool writing, string? writeStep, IReadOnlyCollection<string> reached)
    {
        // A section with no step gets 0, and a step key missing from the body also gets 0
        // (FindIndex gives -1), so both sort before every real step.
        var mine = StepIndex(body, s.Step);
        if (!writing)
        {
            // reading, a part whose step has not been reached yet waits; every other part is read
            return s.Step is not null && !reached.Contains(s.Step) ? PfMode.Waiting : PfMode.Read;
        }

        // No write step means a draft: only the submit-step sections, which have a null step, are
        // written.
        if (writeStep is null)
        {
            // a draft: the submit-step parts are the person's own to write; a step's part stays hidden
            return s.Step is null ? PfMode.Write : PfMode.Hidden;
        }

        // Sections of earlier steps read, the current one writes, later ones stay hidden. A
        // stepless section has index 0, so it reads once any step is being written.
        var at = StepIndex(body, writeStep);
        return mine == at ? PfMode.Write : mine < at ? PfMode.Read : PfMode.Hidden;
    }

    /// <summary>The 1-based order of a step on the form; 0 for no step.</summary>
    private static int StepIndex(FormDefinitionBody body, string? step)
    {
        if (step is null)
        {
            return 0;
        }

        // Steps are compared with ordinal string equality; a key that is not found gives 0, the
        // same as no step.
        return body.Steps.FindIndex(x => x.Key == step) + 1;
    }

    /// <summary>
    /// The fields a part shows: in write, every shown field that is neither Off nor derived; in read,
    /// every shown field that is not Off, and an Off one only when it is answered.
    /// </summary>
    public static IReadOnlyList<FormFieldDef> FieldsOf(
        FormSectionDef s, PfMode mode, IReadOnlyDictionary<string, FormValue> answers,
        // a reviewer's read keeps every answered field, shown or not; off by default
        bool readsEveryAnswer = false)
    {
        // A field shows in write only when FormRules.IsShown passes and it is neither Off nor
        // derived. In read, the readsEveryAnswer flag also lets in answered fields that are not
        // shown, but never while writing. An Off field reads only when it holds an answer.
        return s.Fields.Where(f =>
            (FormRules.IsShown(f, answers) || (readsEveryAnswer && mode != PfMode.Write && Answered(f, answers))) &&
            (mode == PfMode.Write ? (!f.Off && !f.Derived) : (!f.Off || Answered(f, answers)))).ToList();
    }

    /// <summary>Whether the field holds a non-empty answer.</summary>
    private static bool Answered(FormFieldDef f, IReadOnlyDictionary<string, FormValue> answers) =>
        answers.TryGetValue(f.Key, out var v) && !v.IsEmpty;

    /// <summary>
    /// The form's pages: one read page for every part showing Read, then one page per writing part.
    /// The read page carries its own title only when <paramref name="writing"/>. A part with no field
    /// showing is not produced.
    /// </summary>
    public static IReadOnlyList<PfPage> Pages(
        FormDefinitionBody body, IReadOnlyDictionary<string, FormValue> answers,
        bool writing, string? writeStep, IReadOnlyCollection<string> reached,
        // the reviewer's whole-form read, passed on to FieldsOf
        bool readsEveryAnswer = false)
    {
        // Waiting and Hidden sections are dropped before pages are built, and a section left with
        // no fields gives no page, so a page always has at least one field.
        var show = body.Sections
            .Select(s => (s, mode: ModeOf(body, s, writing, writeStep, reached)))
            .Where(x => x.mode is PfMode.Write or PfMode.Read)
            .Select(x => new PfPart(x.s, x.mode, FieldsOf(x.s, x.mode, answers, readsEveryAnswer)))
            .Where(p => p.Fields.Count > 0)
            .ToList();

        // Every read section goes onto the one read page, in body order, ahead of all the writing
        // pages.
        var read = show.Where(p => p.Mode == PfMode.Read).ToList();
        var pages = new List<PfPage>();
        if (read.Count > 0)
        {
            // While reading the whole form the read page has no title, because it is the only
            // content. While writing it is titled so it stands apart from the answer pages.
            pages.Add(new PfPage(PfRules.ReadPage, writing ? ReadTitle : null, null, false, read));
        }

        // Each writing section gets its own page, keyed by the section key. ReadPage's leading
        // underscore keeps it from clashing with those keys only if no section key equals "_read".
        foreach (var part in show.Where(p => p.Mode == PfMode.Write))
        {
            pages.Add(new PfPage(part.Section.Key,
                string.IsNullOrWhiteSpace(part.Section.Title) ? WriteTitle : part.Section.Title,
                part.Section.Sub, true, new[] { part }));
        }

        return pages;
    }

    /// <summary>Where a first attempt should open the stepper: the first page carrying a field, or a
    /// sub-field of one, that a problem names; -1 when there is none.</summary>
    public static int PageOfProblem(IReadOnlyList<PfPage> pages, IReadOnlyCollection<FormProblem> problems)
    {
        // With no problems there is nothing to open on, so the pages themselves are never looked
        // at.
        if (problems.Count == 0)
        {
            return -1;
        }

        // A problem can name a sub-field, such as a grid column, so sub-field keys are matched as
        // well as top-level field keys.
        var keys = problems.Select(p => p.Field).ToHashSet(StringComparer.Ordinal);
        for (var i = 0; i < pages.Count; i++)
        {
            if (pages[i].Parts.Any(p => p.Fields.Any(f => keys.Contains(f.Key) || f.Sub.Any(s => keys.Contains(s.Key)))))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>The page's own line.</summary>
    public static string PageLine(int index, int count) => $"Part {index + 1} of {count}";

    /// <summary>A part's right word: who fills it while writing, else who filled it and when,
    /// else the step that fills it.</summary>
    public static string? PartBy(FormDefinitionBody body, FormSectionDef s, PfMode mode,
        IReadOnlyDictionary<string, FormPartByDto>? partsBy, string? authorName)
    {
        if (mode == PfMode.Write)
        {
            // While writing, a step's section belongs to the person; the submit section is shown
            // as the author filling it in.
            return s.Step is not null ? "Your part" : (authorName ?? "The author") + " · filling in";
        }

        // the submit step's part is looked up under the empty key
        if (partsBy is not null && partsBy.TryGetValue(s.Step ?? "", out var got))
        {
            // Who filled the part and when comes first, ahead of the step name, once a record of
            // it exists.
            return $"{got.Who} · {Stamp(got.At)}";
        }

        // A submit section that was never recorded gets no label. An unknown step falls back to
        // its raw key.
        return s.Step is not null ? "Filled at " + (body.Step(s.Step)?.Name ?? s.Step) : null;
    }

    /// <summary>Whether a field's required gate is the person's own step (the submit step on a draft).</summary>
    public static bool RequiredNow(FormFieldDef f, string? writeStep) =>
        f.Required is { } gate && gate == (writeStep ?? "submit");

    /// <summary>A later gate's plain name on a draft; null otherwise.</summary>
    public static string? NeededLater(FormDefinitionBody body, FormFieldDef f, string? writeStep) =>
        f.Required is { } gate && gate != "submit" && gate != writeStep && writeStep is null
            ? $"Needed by {body.Step(gate)?.Name ?? gate}"
            : null;

    /// <summary>A field whose length is counted: one-line or many-line text with a limit, as
    /// FormRules.Limit checks it.</summary>
    public static bool Counted(FormFieldDef f) =>
        f.MaxLength is not null && f.Kind is FormFieldKind.ShortText or FormFieldKind.LongText;

    /// <summary>Over a counted field's limit.</summary>
    public static bool Over(FormFieldDef f, FormValue? v) =>
        Counted(f) && (v?.Text?.Length ?? 0) > f.MaxLength;

    /// <summary>
    /// The second line under a field's label: the problem, else the over-limit words, else the scale's
    /// minimum reason or the help words, followed by the limit's words.
    /// </summary>
    public static string? MetaLine(FormFieldDef f, IReadOnlyDictionary<string, FormValue> answers, string? problem)
    {
        // the problem owns the slot
        if (problem is { Length: > 0 })
        {
            // A problem takes the whole line, so the help and limit words are not shown alongside
            // it.
            return problem;
        }

        // v stays null when the key is missing; Over and the text below deal with a null value.
        answers.TryGetValue(f.Key, out var v); // a missing key is no answer
        if (Over(f, v))
        {
            // MaxLength is non-null here because Over returned true only for a counted field. For
            // example, 540 characters against a limit of 500 reads "40 characters over the limit".
            return $"{(v?.Text?.Length ?? 0) - f.MaxLength!.Value} characters over the limit. Shorten it to send.";
        }

        var bits = new List<string>();
        // a scale's minimum reason takes the place of the help words
        if (f.Kind == FormFieldKind.RatingScale && MinimumReason(f, answers) is { } below)
        {
            bits.Add(below);
        }
        else if (f.Help is { Length: > 0 } help)
        {
            bits.Add(help);
        }

        // The limit words are added after the help words, and both kinds can appear together,
        // joined by " · ".
        bits.AddRange(FormRules.LimitWords(f));

        return bits.Count > 0 ? string.Join(" · ", bits) : null;
    }

    /// <summary>
    /// The minimum-grade note on a scale: the name of the lowest level the answers allow, or null when
    /// there is no minimum or no level carries it.
    /// </summary>
    public static string? MinimumReason(FormFieldDef scale, IReadOnlyDictionary<string, FormValue> answers)
    {
        // No text is given when the minimum level key matches none of the scale's levels.
        if (FormRules.MinimumLevel(scale, answers) is { } floor && scale.ScaleLevels.FirstOrDefault(l => l.Key == floor) is { } level)
        {
            return $"This type is graded {level.Name} or above.";
        }

        return null;
    }

    /// <summary>The keys of the levels below a scale's minimum; empty when there is no minimum.</summary>
    public static IReadOnlyCollection<string> BelowMinimum(FormFieldDef scale, IReadOnlyDictionary<string, FormValue> answers)
    {
        var floor = FormRules.MinimumLevel(scale, answers);
        if (floor is null)
        {
            return new List<string>();
        }

        // This takes the levels before the floor. Max(0, …) guards an index of -1 (floor not
        // found), which then gives an empty list.
        return scale.ScaleLevels.Take(Math.Max(0, FormRules.LevelIndex(scale, floor))).Select(l => l.Key).ToList();
    }

    /// <summary>The levels a scale offers: an Off level only when it is already picked.</summary>
    public static IReadOnlyList<FormOptionDef> ScaleChoices(FormFieldDef scale, IReadOnlyCollection<string> picked) =>
        scale.ScaleLevels.Where(l => !l.Off || picked.Contains(l.Key)).Select(l => new FormOptionDef(l.Key, l.Name)).ToList();

    /// <summary>The note under each level's switch, keyed by the level's key.</summary>
    public static IReadOnlyDictionary<string, string> ScaleNotes(FormFieldDef scale) =>
        scale.ScaleLevels.ToDictionary(l => l.Key, l => (l.Note + (l.Serious ? " Counts as serious." : "")).Trim());

    /// <summary>A secret field keeps its value off the read body.</summary>
    public static bool Sensitive(FormFieldDef f) => FormRules.IsSecret(f);

    /// <summary>A choice with more than 15 options renders as a select.</summary>
    public static bool AsSelect(int options) => options > 15;

    /// <summary>Type-to-narrow above 10 options.</summary>
    public static bool Filtered(int options) => options > 10;

    /// <summary>The filled word on the read page for one answer: a clock reads as a clock time, a
    /// yes/no as Yes or No.</summary>
    public static string ReadWords(FormFieldDef f, FormValue v) => f.Kind switch
    {
        FormFieldKind.Time => TimeWords(v.Time) ?? "",
        FormFieldKind.DateAndTime => v.Date is { } d
            ? Date(d) + (TimeWords(v.Time) is { } t ? ", " + t : "")
            : TimeWords(v.Time) ?? "",
        // only a ticked answer reads Yes; no answer reads as nothing
        FormFieldKind.YesNo => v.Keys.FirstOrDefault() == "yes" ? "Yes" : (v.Keys.Count > 0 ? "No" : ""),
        _ => FormRules.ReadWords(f, v)
    };

    /// <summary>An HH:mm answer as a clock time, or null when it does not parse.</summary>
    public static string? TimeWords(string hhmm) =>
        TimeFieldText.TryParse(hhmm, out var t) ? Time(DateTime.Today.Add(t)) : null;

    /// <summary>A date in the long form.</summary>
    public static string Date(DateTime d) => d.ToString("d MMM yyyy", NzCulture.Nz);
    /// <summary>
    /// The hour is written without a leading zero, in 12-hour form, with am or pm worked out from
    /// Hour rather than from culture text. For example, 14:05 gives "2:05pm".
    /// </summary>
    public static string Time(DateTime d) => d.ToString("h:mm", NzCulture.Nz) + (d.Hour < 12 ? "am" : "pm");
    public static string Stamp(DateTime d) => Date(d) + ", " + Time(d);

    /// <summary>A dollar figure: two decimals, the thousands grouped.</summary>
    public static string Money(decimal amount) => amount.ToString("$#,0.00", CultureInfo.InvariantCulture);

    /// <summary>A selected file's size: whole KB under one megabyte, MB with one decimal above.</summary>
    public static string Size(long bytes) => bytes < 1L << 20
        ? $"{Math.Max(1L, bytes / 1024L)} KB"
        : (bytes / (1024.0 * 1024.0)).ToString("0.0", CultureInfo.InvariantCulture) + " MB";

    /// <summary>The foot's claim figure: the total of the money column in the first grid that has one,
    /// the cap a money field sets on that total, and the picked funding purpose. Null while the form has no
    /// grid paying one money row.</summary>
    public static PfClaim? ClaimOf(FormDefinitionBody body, IReadOnlyDictionary<string, FormValue> answers)
    {
        // Only the first grid in field order that has a money column counts, and within it only
        // its first money sub-field.
        var grid = body.AllFields().FirstOrDefault(f =>
            f.Kind == FormFieldKind.Grid && f.Sub.Any(s => s.Kind == FormFieldKind.Money));
        if (grid is null)
        {
            return null;
        }

        var money = grid.Sub.First(s => s.Kind == FormFieldKind.Money);
        // Rows with no amount, or one that is not a number, add 0. A grid with no answer totals 0,
        // not null.
        var total = answers.TryGetValue(grid.Key, out var gv)
            ? gv.Rows.Sum(r => r.TryGetValue(money.Key, out var v) ? FormRules.NumberOf(v) ?? 0m : 0m)
            : 0m;

        // the cap is the money field whose NotMore limit names this grid's money column
        var cap = $"rows-total:{grid.Key}.{money.Key}";
        // The cap is matched by the exact text of the NotMore limit, for example
        // "rows-total:costs.amount" for grid "costs" and column "amount".
        var capField = body.AllFields().FirstOrDefault(f => f.Kind == FormFieldKind.Money && f.Limits?.NotMore == cap);
        // The limit is null when there is no cap field or when the cap field has no number
        // answered in it.
        var limit = capField is not null && answers.TryGetValue(capField.Key, out var cv) ? FormRules.NumberOf(cv) : null;

        // a picked funding purpose is the word it names; an unanswered field is no statement at all
        var purposes = body.AllFields().FirstOrDefault(f => f.Kind == FormFieldKind.Choice && f.OptionsList == "funding-purposes");
        // An empty answer leaves the situation null rather than giving empty words.
        string? situation = purposes is not null && answers.TryGetValue(purposes.Key, out var pv) && !pv.IsEmpty
            ? FormRules.ReadWords(purposes, pv)
            : null;

        // A claim is returned whenever such a grid exists, even with a total of 0 and no cap.
        return new PfClaim(total, limit, situation);
    }

    // --- the action-area move ----------------------------------------------------

    /// <summary>How a tapped button presents its move: at once, behind a confirm, on the PC, or in the
    /// compose overlay.</summary>
    public static PfMoveKind KindOf(ThreadAct act) => act switch
    {
        ThreadAct.Send or ThreadAct.Save or ThreadAct.TakeQuizAgain or ThreadAct.HandBack or ThreadAct.ApproveCancellation
            or ThreadAct.MarkDone or ThreadAct.Acknowledge or ThreadAct.ApproveEndEarly or ThreadAct.WithdrawEndEarly
            => PfMoveKind.Now,

        ThreadAct.Discard => PfMoveKind.Confirm,

        // the link moves are done on the PC
        ThreadAct.SendLinkAgain or ThreadAct.CancelLink => PfMoveKind.OnPc,

        _ => PfMoveKind.Compose
    };

    /// <summary>Words for a move done on the PC.</summary>
    public static string OnPcWords(ThreadAct act) => act switch
    {
        ThreadAct.SendLinkAgain or ThreadAct.CancelLink => "The link is sent again or cancelled on the PC: Forms, then this form.",
        _ => "This is done on the PC: Forms, then this form.",
    };

    /// <summary>The suggested type a raise note would carry: the first one the person can raise, only on
    /// their own form while the thread bar offers <c>RaiseLinked</c>.</summary>
    public static FormTypeRefDto? SuggestedRaise(FormRecordDto r, ThreadBar bar) =>
        r.Row.IsMine && bar.Buttons.Any(b => b.Act == ThreadAct.RaiseLinked) ? FirstSuggested(r) : null;

    /// <summary>The suggested type the Start page opens with, on the person's own form only.</summary>
    public static string? StartingLink(FormRecordDto r) => r.Row.IsMine ? FirstSuggested(r)?.Key : null;

    /// <summary>The first suggested type that is also one the person can link.</summary>
    public static FormTypeRefDto? FirstSuggested(FormRecordDto r) =>
        r.SuggestedLinks.FirstOrDefault(s => r.LinkableTypes.Any(t => t.Key == s.Key));

    /// <summary>LinkToType choices for the drafting field: the linkable types, suggestions first.</summary>
    public static IReadOnlyList<FormOptionDef> LinkChoices(FormRecordDto r) =>
        [.. r.LinkableTypes.OrderBy(t => !r.SuggestedLinks.Any(s => s.Key == t.Key)).Select(t => new FormOptionDef(t.Key, t.Name))];

    /// <summary>The note under each <c>LinkToType</c> option — a suggested type names this form's answers
    /// as the reason; an ordinary one carries none. Same shape as <see cref="ScaleNotes"/>.</summary>
    public static IReadOnlyDictionary<string, string> LinkNotes(FormRecordDto r) =>
        r.LinkableTypes.Where(t => r.SuggestedLinks.Any(s => s.Key == t.Key))
            .ToDictionary(t => t.Key, _ => SuggestedNote);

    // --- the plan pick -------------------------------------------------------------

    /// <summary>The plan picks: the most recent plan's own words first, then a line per still-open risk.</summary>
    public static IReadOnlyList<string> PlanPicks(ClientPlanReadDto plan)
    {
        var picks = new List<string>();
        // Entries with no type words are skipped. The most recent is ordered by the date it went
        // live, and falls back to the date it was completed.
        if (plan.History.Where(h => !string.IsNullOrWhiteSpace(h.TypeDisplay))
                .OrderByDescending(h => h.Livened ?? h.Completed).FirstOrDefault() is { } latest)
        {
            // Completed is assumed to have a value whenever Livened is null.
            picks.Add($"MyPlan · {latest.TypeDisplay}, {Date(latest.Livened ?? latest.Completed!.Value)}");
        }

        // A risk counts as open while it has no resolved reason. Duplicate titles give only one
        // line.
        picks.AddRange(plan.Risks.Values.Where(r => string.IsNullOrWhiteSpace(r.ResolvedReason) && !string.IsNullOrWhiteSpace(r.Title))
            .Select(r => $"Risk plan · {r.Title}").Distinct());

        return picks;
    }

    /// <summary>A pick on its own line after any text already there.</summary>
    public static string AddPick(string? text, string pick) =>
        string.IsNullOrWhiteSpace(text) ? pick : text.TrimEnd() + Environment.NewLine + pick;

    /// <summary>Every button but the on-the-PC moves stays tappable; those moves are named in prose.</summary>
    public static (IReadOnlyList<ThreadButton> Buttons, IReadOnlyList<string> Moves) Split(ThreadBar bar) => (
        bar.Buttons.Where(b => KindOf(b.Act) != PfMoveKind.OnPc).ToList(),
        bar.Buttons.Where(b => KindOf(b.Act) == PfMoveKind.OnPc).Select(b => OnPcWords(b.Act)).Distinct().ToList());
}
