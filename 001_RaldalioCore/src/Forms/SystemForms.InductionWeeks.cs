namespace Raldalio.Core.Forms;

public static partial class SystemForms
{
    /// <summary>
    /// The sections of one induction week, in order: the week's own questions,
    /// with the policy acknowledgements and the learning time; then the buddy's
    /// check, where any of the week's activities is the buddy's; then the
    /// service manager's review, with the readiness choice where the week
    /// asks for it.
    /// </summary>
    private static IEnumerable<FormSectionDef> Build(IndWeek w)
    {
        // Week keys carry a one-character prefix before the number, so dropping the first
        // character gives the number shown in the title. A key of length zero would throw here.
        var n = w.Key[1..];
        // The starter's section is always first. Questions, then activity descriptions, then
        // policy acknowledgements, then time keep the order in which they are listed on the week.
        yield return new FormSectionDef
        {
            Key = $"{w.Key}-answers",
            Title = $"Week {n} · {w.Name}",
            Week = w.Key,
            Step = SystemForms.InductionStarter,
            Sub = "A sentence or two is enough. Your answers save as you go.",
            Fields =
            [
                ..w.Questions.Select(q => new FormFieldDef
                {
                    Key = q.Key,
                    Label = q.Text,
                    Kind = FormFieldKind.LongText,
                    Size = FormTextSize.Short,
                    Help = q.Section,
                    Required = SystemForms.InductionStarter,
                    When = Evaluate(q.For),
                }),
                ..w.Activities.Select(a => new FormFieldDef
                {
                    Key = $"{a.Key}-about",
                    Label = a.Title,
                    Kind = FormFieldKind.FixedText,
                    When = Evaluate(a.For),
                    Paragraphs = ["With " + Descriptor(a) + ". " + a.Learning],
                }),
                ..w.Policies.Select((p, i) => new FormFieldDef
                {
                    Key = $"{w.Key}-policy{i + 1}",
                    Label = p,
                    Kind = FormFieldKind.Acknowledgement,
                    Required = SystemForms.InductionStarter,
                    PolicyTitle = p,
                    Text = "I have read the current " + p + " policy.",
                }),
                new FormFieldDef
                {
                    Key = $"{w.Key}-time",
                    Label = "Learning time this week",
                    Kind = FormFieldKind.Number,
                    Unit = "minutes",
                    Half = true,
                    Help = "Minutes spent outside a shift",
                    Limits = new FormLimits { Min = 0, Max = 2400 },
                },
            ],
        };

        // Each activity is checked by exactly one person: those marked Buddy go to the buddy's
        // section, and the rest to the manager's.
        var buddySide = w.Activities.Where(a => a.Buddy).ToArray();
        // With no buddy activities the week has no buddy section at all, so its evidence note is
        // not required either.
        if (buddySide.Length > 0)
        {
            // The evidence note follows the buddy's ratings and is required of the buddy whenever
            // this section exists.
            yield return new FormSectionDef
            {
                Key = $"{w.Key}-buddy",
                Title = "Buddy’s check",
                Week = w.Key,
                Step = SystemForms.InductionBuddy,
                Sub = "Rate only what you saw or checked. Anything you could not check is Not yet observed.",
                Fields =
                [
                    ..buddySide.Select(a => Activity(a, SystemForms.InductionBuddy)),
                    new FormFieldDef { Key = $"{w.Key}-evidence", Label = "Evidence note", Kind = FormFieldKind.LongText, Size = FormTextSize.Medium, Required = SystemForms.InductionBuddy, Help = "When and how you checked, what the new starter did, and any prompting" },
                ],
            };
        }

        // The manager's section is always produced, even for a week with no manager activities,
        // because the feedback, responsibilities and limits fields belong to every week.
        yield return new FormSectionDef
        {
            Key = $"{w.Key}-manager",
            Title = "Service manager’s review",
            Week = w.Key,
            Step = SystemForms.InductionManager,
            Fields =
            [
                ..w.Activities.Where(a => !a.Buddy).Select(a => Activity(a, SystemForms.InductionManager)),
                new FormFieldDef { Key = $"{w.Key}-feedback", Label = "Feedback to the new starter", Kind = FormFieldKind.LongText, Size = FormTextSize.Short },
                new FormFieldDef { Key = $"{w.Key}-scope", Label = "Responsibilities reviewed", Kind = FormFieldKind.LongText, Size = FormTextSize.Short, Required = SystemForms.InductionManager },
                new FormFieldDef { Key = $"{w.Key}-limits", Label = "Supervision and limits", Kind = FormFieldKind.LongText, Size = FormTextSize.Short, Required = SystemForms.InductionManager, Help = "What they must not do yet, or only with someone there" },
                ..w.Readiness ? new[] { new FormFieldDef { Key = "ready", Label = "Readiness", Kind = FormFieldKind.OneChoice, Required = SystemForms.InductionManager, Options =
                [
                    new FormOptionDef("ready", "Ready for the responsibilities reviewed"),
                    new FormOptionDef("limited", "Continue with supervision or limits"),
                    new FormOptionDef("extend", "Extend the induction"),
                ] } } : [],
            ],
        };
    }

    /// <summary>
    /// What one activity is described with, what counts as good, and whether
    /// its check belongs to the buddy.
    /// </summary>
    private sealed partial record IndActivity
    {
        /// <summary>
        /// Learning is appended after the descriptor in the starter's read-only paragraph for the
        /// activity.
        /// </summary>
        public string Learning { get; init; } = Learning;

        public string Good { get; init; } = Good;

        public bool Critical { get; init; } = Critical;

        public bool Buddy { get; init; } = Buddy;

        public string[]? For { get; init; } = For;

        /// <summary>
        /// The induction's shape: the aspect is the title, the detail what is learnt, what is
        /// observed what counts as good; Induction marks a critical activity and Reflect one the
        /// buddy checks on shift.
        /// </summary>
        public IndActivity(string Key, string Aspect, string Detail, string Observe,
            string[]? Who = null, bool Induction = false, bool Reflect = false)
            : this(Key, Aspect, Detail, Observe, Induction, Reflect, Who ?? []) { }

        public string Aspect => Title;

        public string Detail => Learning;

        public string Observe => Good;

        public bool Induction => Critical;

        public bool Reflect => Buddy;

        public string[]? Who => For;
    }

    /// <summary>
    /// One week of the induction: its own questions, the activities checked,
    /// the policies acknowledged, and whether it ends with the readiness review.
    /// </summary>
    private sealed record IndWeek(
        string Key,
        string Name,
        IndQuestion[] Questions,
        IndActivity[] Activities,
        string[] Policies,
        bool Readiness = false)
    {
        /// <summary>
        /// The induction's shape: the topics the week covers, and OutOfScope where the week ends
        /// with the review of what is still out of the starter's scope, the readiness choice.
        /// </summary>
        public IndWeek(string Key, string Name, IndQuestion[] Questions, string[] Topics,
            bool OutOfScope, IndActivity[] Activities)
            : this(Key, Name, Questions, Activities, [], OutOfScope) => this.Topics = Topics;

        public string[] Topics { get; init; } = [];

        public bool OutOfScope => Readiness;
    }

    /// <summary>
    /// The sections of one induction week as Build gives them, with the topics the week covers
    /// shown first to the new starter.
    /// </summary>
    private static IEnumerable<FormSectionDef> InductionWeekSections(IndWeek w)
    {
        var sections = Build(w).ToList();
        if (w.Topics.Length > 0)
            sections[0].Fields.Insert(0, new FormFieldDef
            {
                Key = $"{w.Key}-topics", Label = "This week covers", Kind = FormFieldKind.FixedText,
                Paragraphs = [.. w.Topics],
            });
        return sections;
    }
}
