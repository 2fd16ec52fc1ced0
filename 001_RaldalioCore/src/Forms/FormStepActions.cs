namespace Raldalio.Core.Forms;

/// <summary>
/// The things a step can do once it is approved, and the rules each one follows.
/// </summary>
public static class FormStepActions
{
    public const string Issue = "issue";
    public const string TakeBack = "takeback";
    public const string Tell = "tell";
    public const string Note = "note";
    public const string ApplyChanges = "changes";
    public const string PayRun = "payrun";
    public const string CashOut = "cashout";
    public const string FileTo = "file";

    /// <summary>The groups the kinds are offered under.</summary>
    public const string HandOut = "Hand out and take back";

    public const string Pay = "Pay";

    public const string TheirRecord = "Their record";

    public const string Telling = "Telling";

    /// <summary>The parts an action reads from the answers.</summary>
    public const string PartText = "text";

    public const string PartFiles = "files";

    /// <summary>
    /// The question a tell reads its day from.
    /// </summary>
    public const string PartOn = "on";

    /// <summary>
    /// The most days after that a tell can be set for.
    /// </summary>
    public const int MaxDays = 366;

    /// <summary>
    /// The expense form's step that the pay run pays.
    /// </summary>
    public const string ExpensePaymentStep = "payment";

    /// <summary>
    /// Null for a key no kind has, such as one saved by a later version; callers must check before
    /// reading Title.
    /// </summary>
    public static FormActionKind KindOf(string key) =>
        Kinds.FirstOrDefault(k => k.Key == key);

    /// <summary>The kinds any form can use.</summary>
    public static IEnumerable<FormActionKind> Offered => Kinds.Where(k => k.AnyForm);

    /// <summary>
    /// The actions a type's step has without being chosen. They are preset, so they
    /// are never stored with the step.
    /// </summary>
    public static IReadOnlyList<FormStepAction> Presets(string typeKey, string stepKey) =>
        (typeKey, stepKey) switch
        {
            ("changepersonal" or "changepayroll", "check") =>
                [new FormStepAction { Kind = ApplyChanges, Preset = true }],
            ("leavepayout", "payroll") =>
                [new FormStepAction { Kind = PayRun, Preset = true }],
            ("leavepayout", _) =>
                [new FormStepAction { Kind = CashOut, Preset = true }],
            ("expense", ExpensePaymentStep) =>
                [new FormStepAction { Kind = PayRun, Preset = true }],
            _ => []
        };

    /// <summary>
    /// What a step does: every preset, an issue picker where the step names a Property
    /// kind and has no issue of its own, what the builder chose, and a tell for whoever
    /// is told when it is done, where the step has no tell of its own.
    /// </summary>
    public static List<FormStepAction> Of(FormStepDef step, string typeKey = null)
    {
        // Presets come first so the order is always preset, then issue picker, then the builder's
        // own, then tell. They are never stored, so a list built here and passed back to Stored
        // loses them again.
        var actions = new List<FormStepAction>(Presets(typeKey, step.Key));

        // An older step names its Property kind on the step itself; it only becomes a picker while
        // the builder has not added an issue of their own, so one step never ends up with two.
        if (step.IssuesPropertyTypeId is { } kind
            && step.Actions.All(a => a.Kind != Issue))
        {
            actions.Add(new FormStepAction
            {
                Kind = Issue,
                PropertyTypeId = kind,
                Label = step.IssuesLabel,
            });
        }

        // Preset actions that reached the stored list are skipped here, since the presets for this
        // type were already added above and would otherwise show twice.
        actions.AddRange(step.Actions.Where(a => !a.Preset));

        // The older told list only becomes a tell when the step has no tell of its own, so a
        // chosen tell always wins over it.
        if (step.ToldWhenDone.Count > 0
            && step.Actions.All(a => a.Kind != Tell))
        {
            actions.Add(new FormStepAction { Kind = Tell, Who = step.ToldWhenDone });
        }

        return actions;
    }

    /// <summary>
    /// What is kept of a shown list, in the order it now has; the presets are dropped,
    /// and the older issue picker and told list are cleared, since the list now holds them.
    /// </summary>
    public static FormStepDef Stored(FormStepDef step, IEnumerable<FormStepAction> actions) =>
        step with
        {
            Actions = actions.Where(a => !a.Preset).ToList(),
            IssuesPropertyTypeId = null,
            IssuesLabel = null,
            ToldWhenDone = [],
        };

    /// <summary>
    /// When a tell falls due: the date a question holds, or that many days
    /// from today.
    ///
    /// Null when there is no date behind it, or the date is not after today.
    /// </summary>
    public static DateTime? DueOn(
        FormStepAction a,
        IReadOnlyDictionary<string, FormValue> answers,
        DateTime today)
    {
        // A question named for the day takes precedence over Days, even when that question has no
        // date in its answer, which gives null.
        var onKey = a.Map.GetValueOrDefault(PartOn);

        // For example, with today the 10th and Days 5 the tell falls due on the 15th; Days of
        // zero, below zero or unset give no date.
        DateTime? date = onKey is null
            ? a.Days is { } days && days > 0 ? today.Date.AddDays(days) : null
            : answers.GetValueOrDefault(onKey)?.Date?.Date;

        // A date today or earlier gives null, so the tell is not held back for a later day.
        return date is { } d && d > today.Date ? d : null;
    }

    /// <summary>
    /// The action a step issues an item with, if any.
    /// </summary>
    public static FormStepAction Issuing(FormStepDef step) =>
        Of(step).FirstOrDefault(a => a.Kind == Issue);

    /// <summary>
    /// The action a step takes an item back with, if any.
    /// </summary>
    public static FormStepAction TakingBack(FormStepDef step) =>
        Of(step).FirstOrDefault(a => a.Kind == TakeBack);

    /// <summary>
    /// What a saved step has wrong with it, in a form anyone can read.
    /// </summary>
    public static List<string> Problems(FormDefinitionBody body, FormStepDef step)
    {
        var problems = new List<string>();

        // Presets come from the form type and are not the builder's to fix, so only chosen actions
        // are checked.
        foreach (var a in step.Actions.Where(x => !x.Preset))
        {
            // An unknown kind has no parts or rules to check against, so it gets one problem and
            // nothing more.
            if (KindOf(a.Kind) is not { } kind)
            {
                problems.Add($"{step.Name}: an action this version does not know ({a.Kind}).");
                continue;
            }

            if (!kind.AnyForm)
                problems.Add($"{step.Name}: {kind.Title} is only on the forms built with it.");

            foreach (var part in kind.Parts)
            {
                var key = a.Map.GetValueOrDefault(part.Key);
                // An unmapped optional part is left alone; an unmapped required one is a problem,
                // and neither has a question to check.
                if (key is null)
                {
                    if (part.Required)
                        problems.Add(
                            $"{step.Name}: {kind.Title} needs a question for {part.Label.ToLowerInvariant()}.");
                    continue;
                }

                var field = body.Field(key);
                if (field is null)
                {
                    problems.Add($"{step.Name}: {kind.Title} reads a question no longer on the form.");
                }
                else if (!part.Fits.Contains(field.Kind))
                {
                    problems.Add(
                        $"{step.Name}: {kind.Title} cannot read {field.Label} for {part.Label.ToLowerInvariant()}.");
                }
            }

            // Issue and TakeBack both work on one Property kind, so neither can run without it.
            if (a.Kind is Issue or TakeBack && a.PropertyTypeId is null)
                problems.Add($"{step.Name}: {kind.Title} needs a Property kind.");

            if (a.Kind == Tell && a.Who.Count == 0)
                problems.Add($"{step.Name}: {kind.Title} needs somebody.");

            if (a.Kind == Note && a.CategoryId is null)
                problems.Add($"{step.Name}: {kind.Title} needs a note category.");

            if (a.Kind == Tell)
            {
                // The day question is checked on its own, since Tell declares no parts for the
                // loop above to cover.
                if (a.Map.GetValueOrDefault(PartOn) is { } onKey)
                {
                    var dateField = body.Field(onKey);

                    if (dateField is null)
                    {
                        problems.Add(
                            $"{step.Name}: {kind.Title} reads its day from a question no longer on the form.");
                    }
                    else if (dateField.Kind != FormFieldKind.Date)
                    {
                        problems.Add($"{step.Name}: {kind.Title} cannot read its day from {dateField.Label}.");
                    }
                }
            }

            // An unset Days matches neither bound, so a tell with no day count passes; only a
            // count outside 1 to MaxDays is a problem.
            if (a.Kind == Tell && a.Days is < 1 or > MaxDays)
                problems.Add(
                    $"{step.Name}: {kind.Title} is set from 1 to {MaxDays} days after.");

            if (a.Kind == FileTo)
            {
                if (a.FileCategory is null)
                {
                    problems.Add($"{step.Name}: {kind.Title} needs a place on the profile.");
                }
                else if (a.Map.GetValueOrDefault(PartFiles) is { } filesKey)
                {
                    // The files may not land somewhere on the profile that more people
                    // can read than on the form.
                    if (body.Field(filesKey) is { } filesField)
                    {
                        // A null reply means the question and the chosen place on the profile
                        // agree; anything else is appended to the question's label.
                        var why = FormFileFiling.Problem(filesField.Key, a.FileCategory);
                        if (why is not null)
                            problems.Add($"{step.Name}: {filesField.Label} {why}");
                    }
                }
            }
        }

        // One of each kind is all the step can do once: two take backs would pick
        // two items from one waiting answer, and two issues would hand out two.
        foreach (var dup in step.Actions
                     .GroupBy(a => a.Kind)
                     .Where(g => g.Count() > 1 && g.Key is Issue or TakeBack))
        {
            // This runs over every action, presets included, so a preset issue or take back stored
            // alongside a chosen one is counted too.
            problems.Add($"{step.Name}: {KindOf(dup.Key).Title} is on the step twice.");
        }

        return problems;
    }

    /// <summary>The order the kinds are offered in.</summary>
    public static readonly IReadOnlyList<string> Groups =
    [
        HandOut,
        Pay,
        TheirRecord,
        Telling,
    ];

    /// <summary>
    /// A note reads its text from either a short or a long text question.
    /// </summary>
    private static readonly FormFieldKind[] Texts = [FormFieldKind.ShortText, FormFieldKind.LongText];

    /// <summary>
    /// Every kind of action, with what it does and the rules it keeps.
    /// </summary>
    public static readonly IReadOnlyList<FormActionKind> Kinds =
    [
        new(
            Issue,
            HandOut,
            "Issues from Property",
            "Pick an item in store at this step. It is issued to the author.",
            [],
            [
                "The item must be in store when it is picked.",
                "It is issued to the author from today, at their office.",
                "Property's history names this form.",
            ],
            true),

        new(
            TakeBack,
            HandOut,
            "Takes back to Property",
            "Pick one of the author's items. It goes back into store.",
            [],
            [
                "Only an item the author holds can be picked.",
                "It goes back into store from today.",
                "Property's history names this form.",
            ],
            true),

        new(
            PayRun,
            Pay,
            "Paid in the pay run",
            "The form waits at this step until the pay run pays it.",
            [],
            [
                "Only payroll's pay run moves it on.",
                "Paid once: a form already paid is left alone.",
            ],
            false),

        new(
            CashOut,
            Pay,
            "Checks a leave cash-out",
            "The balance rules first, then the pay run pays it out.",
            [],
            [
                "No more than the year's week of annual leave, and no more than is held.",
                "Checked again when approved, since the balance may have moved.",
            ],
            false),

        new(
            ApplyChanges,
            TheirRecord,
            "Applies the changes to their record",
            "Writes the changes asked for onto their staff record.",
            [],
            [
                "Never their own details.",
                "Outranks them.",
                "A permission for each change.",
                "A new bank account is read back by a second person.",
                "Recorded in their history.",
            ],
            false),

        new(
            FileTo,
            TheirRecord,
            "Files a document to their profile",
            "The files on a question are copied onto the author's profile.",
            [
                new FormActionPart(PartFiles, "The files", [FormFieldKind.Documents], true),
            ],
            [
                "Written as the person approving, who must be able to file to that part of the author's record.",
                "Copied, so the form and the profile each keep their own.",
                "Never read by more people than on the form: a restricted file stays restricted.",
            ],
            true),

        new(
            Note,
            TheirRecord,
            "Adds a note",
            "A note on the author's profile, written from the answers.",
            [
                new FormActionPart(
                    PartText, "The note", Texts, true),
            ],
            [
                "Written as the person approving, who must be able to open the author.",
                "Read by whoever can read the author's notes.",
                "Recorded in their history.",
            ],
            true),

        new(
            Tell,
            Telling,
            "Tells them it is done",
            "Whoever you choose is notified and has a line until they clear it.",
            [],
            [
                "Never the person approving.",
                "A tell set for a later day shows on their To do list from that day.",
            ],
            true),
    ];
}
