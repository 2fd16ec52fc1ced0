/*
 * Builds three probation review forms (30 day, 60 day and final) from shared helpers, each
 * returning fresh objects. Every body takes settings from ReviewSettings with its own prefix, plus
 * the scales, the single staff step and sections in a fixed order: ReviewHead, a rated area
 * section closed by ProbScore, ProbSummary and StaffPart. Keys join a stage code (p30, p60, pf) to
 * a suffix, so p30 gives p30d, p30date and p30sum. The 60 day and final forms add the competency
 * set and a RoleRow pair keyed to it. The final form also inserts FinalDecision and picks among
 * three outcomes by its answer.
 */
namespace Raldalio.Core.Forms;

/// <summary>The staff member's probation reviews: 30 day, 60 day and final, plus the probation
/// decision behind the final one.
/// </summary>
public static partial class SystemForms
{
    // The two rating scales: probation four-way (three rated, one not yet observed) and appraisal
    // five-way (four rated, one not observed).
    private static Dictionary<string, List<FormRatingDef>> ReviewScales() => new()
    {
        ["prob"] =
        [
            new("meeting", "Meeting requirements",
                "The employee is showing the expected practice for this stage.", 3),
            new("partly", "Partly meeting requirements",
                "Some expectations are met, but coaching, practice or follow up is needed.", 2),
            new("not-meeting", "Not meeting requirements",
                "Important expectations are not being met and prompt action is required.", 1),
            new("not-yet", "Not yet observed",
                "There is not enough evidence yet. Record how and when this will be checked.", null),
        ],
        ["appr"] =
        [
            new("exemplary", "Exemplary",
                "Consistently exceeds the role standard and strengthens practice for others.", 4),
            new("effective", "Effective",
                "Consistently meets the role standard independently.", 3),
            new("developing", "Developing",
                "Partly meets the standard. Coaching, practice or closer follow up is needed.", 2),
            new("improvement", "Improvement required",
                "Does not yet meet the standard or practice creates material concern. Prompt action is required.", 1),
            new("not-observed", "Not observed",
                "Not observed or outside the assigned role. Explain why.", null),
        ],
    };

    /// <summary>
    /// Builds one rating field whose scale names a key of ReviewScales; every shown caller passes
    /// "prob". Required is always "submit", so each rated area must be answered at submit. With no
    /// role the field has no When; with a role, When comes from Is over the key "set", the
    /// CompetencySet field, and that role. For example, Rate("p60rr", ..., "prob", Residential,
    /// provisional: true) yields a required rating with Scale "prob", Provisional true, Critical
    /// false and Self null.
    /// </summary>
    private static FormFieldDef Rate(
        string key, string label, string standard, string evidence, string scale, string? role = null,
        bool critical = false, string? self = null, bool provisional = false) => new()
        {
            Key = key, Label = label, Kind = FormFieldKind.Rating, Scale = scale,
            Standard = standard, Evidence = evidence,
            Critical = critical, Self = self, Provisional = provisional,
            Required = "submit",
            When = role is null ? null : Is("set", role),
        };

    /// <summary>
    /// The key "set" must stay equal to the key Rate passes to Is, or the role specific rows lose
    /// the field their condition reads. Its two options use the same Residential and Community
    /// values that RoleRow hands to Rate as roles. ReviewHead adds it only when called with set:
    /// true, which the 60 day and final reviews do and the 30 day review does not.
    /// </summary>
    private static FormFieldDef CompetencySet() => new()
    {
        Key = "set", Label = "Competency set", Kind = FormFieldKind.OneChoice,
        IsSystem = true, Required = "submit", Half = true,
        Options =
        [
            new FormOptionDef(Residential, "Residential Support Worker"),
            new FormOptionDef(Community, "Community Support Worker"),
        ],
        Help = "Which role competencies this review rates",
    };

    // The top of a review: who it is about, from live records
    private static FormSectionDef ReviewHead(string p, bool set, FormFieldDef? period = null) => new()
    {
        Key = p + "d", Title = "Review",
        Fields =
        [
            new()
            {
                // Unlike every other key in this section, "rv" is not prefixed with p, so each
                // review form holds a field with this same key. It has Text but no Required. The
                // fields then follow in a fixed order: this one, the period field if one is
                // passed, the prefixed review date (p30date, p60date, pfdate) and, with set true,
                // the competency set.
                Key = "rv", Label = "Review details", Kind = FormFieldKind.SystemPart, IsSystem = true,
                Text = "Employee, manager, position, start date and probation end, read from the staff record",
            },
            .. period is null ? Array.Empty<FormFieldDef>() : [period],
            new()
            {
                Key = p + "date", Label = "Review date", Kind = FormFieldKind.Date,
                IsSystem = true, Required = "submit", Half = true,
            },
            .. set ? (IEnumerable<FormFieldDef>)[CompetencySet()] : [],
        ],
    };

    // The score and suggested action. The score itself is the manager's call, reached in the summary
    private static FormFieldDef ProbScore(string key, string stage) => new()
    {
        Key = key, Label = "Summary score and suggested action", Kind = FormFieldKind.Score,
        Scale = "prob", Stage = stage, IsSystem = true,
    };

    // One competency, shown whole for one role and not the other. The other role keeps its own key.
    private static FormFieldDef[] RoleRow(
        string p,
        string label,
        (string standard, string evidence) community,
        (string standard, string evidence) residential) =>
    [
        Rate(p + "rc", label, community.standard, community.evidence, "prob", Community),
        Rate(p + "rr", label, residential.standard, residential.evidence, "prob", Residential, provisional: true),
    ];

    // What is going well, and where it falls short. The manager's outcome is asked only where the
    // review carries no probation decision of its own
    private static FormSectionDef ProbSummary(string p, bool decision) => new()
    {
        Key = p + "sum", Title = "Summary, support and outcome",
        Fields =
        [
            new() { Key = p + "well", Label = "What is going well", Kind = FormFieldKind.LongText, Size = FormTextSize.Short, Required = "submit" },
            new() { Key = p + "need", Label = "What needs support or improvement", Kind = FormFieldKind.LongText, Size = FormTextSize.Short, Required = "submit" },
            new() { Key = p + "acts", Label = "Agreed actions, support and timeframe", Kind = FormFieldKind.LongText, Size = FormTextSize.Medium },
            .. decision ? Array.Empty<FormFieldDef>() :
            [
                new FormFieldDef
                {
                    // Only the 30 and 60 day reviews get this field, as p30out and p60out, because
                    // they pass decision: false. The final review passes true, so the spread adds
                    // Array.Empty and the senior reviewer's choice in FinalDecision takes its
                    // place. The well and need notes before it are required at submit, while the
                    // agreed actions note has no Required.
                    Key = p + "out", Label = "Manager outcome", Kind = FormFieldKind.OneChoice, IsSystem = true,
                    Required = "submit", Detail = true,
                    Options = Opts("On track", "Additional support and closer monitoring", "Employment review"),
                },
            ],
        ],
    };

    /// <summary>
    /// The section key "pfdec" is fixed rather than built from a prefix, and only ReviewFinalBody
    /// calls this method. Both fields name IncidentSignOff as Required, the same value the section
    /// names as its Step, rather than the "submit" used by the review fields. The decision and any
    /// new end date are therefore tied to that step.
    /// </summary>
    private static FormSectionDef FinalDecision() => new()
    {
        Key = "pfdec", Title = "Probation decision", Step = IncidentSignOff,
        Fields =
        [
            new()
            {
                // FinalDecisionField is the key on which the final body builds onward, extended
                // and ended, so the three outcomes and the termination suggestion all follow this
                // one answer. The new probation end date below has a When pairing
                // FinalDecisionField with FinalExtend, the same pair the extended outcome uses,
                // and its earliest limit is "today".
                Key = FinalDecisionField, Label = "Senior reviewer's decision", Kind = FormFieldKind.OneChoice,
                IsSystem = true, Required = IncidentSignOff, Detail = true,
                Options = Opts("Endorse ongoing employment", "Extend the probation", "End employment"),
            },
            new()
            {
                Key = NewProbationEnd, Label = "New probation end", Kind = FormFieldKind.Date,
                IsSystem = true, Required = IncidentSignOff, Half = true,
                When = Is(FinalDecisionField, FinalExtend),
                Limits = new FormLimits { Earliest = "today" },
                Help = "A new Final probation review is due 14 days before it",
            },
        ],
    };

    /// <summary>
    /// The section's Step "staff" matches the key of the only step in ReviewSteps, so these fields
    /// belong to that step. The comment field is optional, while the acknowledgement is Required at
    /// "staff" and carries its statement in Text, leaving Label empty. Keys follow the prefix, for
    /// example p60emp, p60ec and p60ack. Every shown caller passes "Employee comments", the same
    /// text as the default.
    /// </summary>
    private static FormSectionDef StaffPart(string p, string label = "Employee comments") => new()
    {
        Key = p + "emp", Title = "Staff member's comments", Step = "staff",
        Fields =
        [
            new() { Key = p + "ec", Label = label, Kind = FormFieldKind.LongText, Size = FormTextSize.Medium },
            new()
            {
                Key = p + "ack", Label = "", Kind = FormFieldKind.Acknowledgement, IsSystem = true,
                Required = "staff", Text = "I have read this review and talked it through with my manager.",
            },
        ],
    };

    // The staff member's own half: a week to read it, add to it and sign at the end
    private static List<FormStepDef> ReviewSteps() =>
    [
        new FormStepDef
        {
            // StaffPart's section, its acknowledgement's Required and every outcome's Step all
            // name the key "staff", so changing it here means changing all of them. TargetHours
            // 168 is 7 × 24. Acknowledge is the only decision offered, and this is the only step
            // in each review form.
            Key = "staff", Name = "Staff member's comments", Who = Who(FormWhoKind.Subject),
            TargetHours = 168, Decisions = [FormDecision.Acknowledge],
        },
    ];

    /// <summary>
    /// Returns a new settings object per call, with R30, R60 or RFP as prefix and Cadence start,
    /// Client Never and Cancellation false for all three reviews. Because each call builds a new
    /// object, the final review's with expression adding SystemRevision = 1 produces a copy and
    /// leaves the other forms untouched.
    /// </summary>
    private static FormSettingsDef ReviewSettings(string prefix) => new()
    {
        Cancellation = false, Start = FormStart.Cadence, Client = FormClientRule.Never, Prefix = prefix,
    };

    /// <summary>
    /// The single outcome for the 30 and 60 day reviews. It has no When, names the staff step and
    /// uses Approve reach. The final review does not call this and lists three outcomes of its own.
    /// </summary>
    private static List<FormOutcomeDef> Signed() =>
    [
        new FormOutcomeDef
        {
            Key = "signed", Label = "Signed", Result = FormResult.Done, Reach = FormOutcomeReach.Approve,
            Step = "staff", IsSystem = true,
        },
    ];

    // 30 day review. No competency set: every area is rated the same for either role.
    private static FormDefinitionBody Review30Body() => new()
    {
        Settings = ReviewSettings("R30"),
        Scales = ReviewScales(),
        Steps = ReviewSteps(),
        Outcomes = Signed(),
        Sections =
        [
            ReviewHead("p30", set: false),
            new FormSectionDef
            {
                Key = "p30a", Title = "Review areas",
                Sub = "Focus: settling into the role, completing induction and identifying early support needs.",
                Fields =
                [
                    Rate("p30a1", "Attendance, reliability and professionalism",
                        standard: "Attends as rostered, is punctual, communicates promptly and follows professional boundaries.",
                        evidence: "Attendance, punctuality, communication and observed conduct.", scale: "prob"),
                    Rate("p30a2", "Induction, training and asking for help",
                        standard: "Completes induction tasks and required learning and asks for help when unsure.",
                        evidence: "Induction checklist, training records and examples of asking for guidance.", scale: "prob"),
                    Rate("p30a3", "Safety and reporting concerns",
                        standard: "Follows support plans and safety procedures and reports hazards, incidents and concerns promptly.",
                        evidence: "Observed practice, incident or hazard records and safety discussions.", scale: "prob"),
                    Rate("p30a4", "Person centred support",
                        standard: "Respects choice, dignity, culture and privacy and begins supporting agreed goals.",
                        evidence: "Feedback, observed practice and support notes.", scale: "prob"),
                    Rate("p30a5", "Communication and records",
                        standard: "Communicates respectfully and completes clear, accurate and timely notes and handovers.",
                        evidence: "Progress notes, handovers and communication with the team.", scale: "prob"),
                    Rate("p30a6", "Teamwork and response to feedback",
                        standard: "Works respectfully with others, accepts guidance and makes changes after feedback.",
                        evidence: "Manager and team observations and examples of acting on feedback.", scale: "prob"),
                    ProbScore("p30s", "early"),
                ],
            },
            ProbSummary("p30", decision: false),
            StaffPart("p30", "Employee comments"),
        ],
    };

    // 60 day review, with the competency set choosing the role specific row.
    private static FormDefinitionBody Review60Body() => new()
    {
        Settings = ReviewSettings("R60"),
        Scales = ReviewScales(),
        Steps = ReviewSteps(),
        Outcomes = Signed(),
        Sections =
        [
            ReviewHead("p60", set: true),
            new FormSectionDef
            {
                Key = "p60a", Title = "Review areas",
                Sub = "Focus: developing competence, applying learning consistently and working with less supervision.",
                Fields =
                [
                    Rate("p60a1", "Attendance, reliability and professionalism",
                        standard: "Is dependable, manages time, follows policies and takes responsibility for agreed actions.",
                        evidence: "Attendance, completed actions, supervision and policy compliance.", scale: "prob"),
                    Rate("p60a2", "Person centred support and independence",
                        standard: "Supports choices, goals, independence, wellbeing and meaningful participation.",
                        evidence: "Progress toward goals, feedback and examples of growing independence.", scale: "prob"),
                    Rate("p60a3", "Safety and reporting concerns",
                        standard: "Recognises changing risks, takes safe action and reports incidents or safeguarding concerns promptly.",
                        evidence: "Risk checks, incident learning and observed safe practice.", scale: "prob"),
                    Rate("p60a4", "Communication and records",
                        standard: "Provides accurate, useful and timely records, handovers and communication.",
                        evidence: "Progress notes, handovers, reports and follow up actions.", scale: "prob"),
                    Rate("p60a5", "Teamwork, attitude and feedback",
                        standard: "Contributes positively, adapts to change and uses feedback to improve practice.",
                        evidence: "Team feedback, supervision and examples of changed practice.", scale: "prob"),
                    .. RoleRow("p60", "Role specific safe practice",
                        (
                            "Plans sessions, works safely alone and supports independent travel and purchasing without creating dependence.",
                            "Session plans, check ins, risk records, travel learning, approved purchasing records and observed practice."),
                        (
                            "Follows the medication plan and procedures, supports daily living and independence, and provides clear handovers.",
                            "Medication records and competency, support records, handovers and observed practice.")),
                    ProbScore("p60s", "early"),
                ],
            },
            ProbSummary("p60", decision: false),
            StaffPart("p60", "Employee comments"),
        ],
    };

    // Final probation review. A senior reviewer records the decision; the outcome follows it, and
    // ending employment suggests starting the termination.
    private static FormDefinitionBody ReviewFinalBody()
    {
        // The three conditions are built once and shared. Onward and extended each feed one
        // outcome, while ended feeds both the ended outcome and the termination suggestion. All
        // three read the FinalDecisionField set in FinalDecision.
        var onward = Is(FinalDecisionField, FinalContinue);
        var extended = Is(FinalDecisionField, FinalExtend);
        var ended = Is(FinalDecisionField, FinalEnd);

        // Sections run head, areas, summary with decision true, FinalDecision, then StaffPart.
        // Unlike the earlier reviews, this body lists its own Outcomes after Sections and adds
        // Suggestions.
        return new FormDefinitionBody
        {
            Settings = ReviewSettings("RFP") with { SystemRevision = 1 },
            Scales = ReviewScales(),
            Steps = ReviewSteps(),
            Sections =
            [
                ReviewHead("pf", set: true),
                new FormSectionDef
                {
                    Key = "pfa", Title = "Review areas",
                    Sub = "Focus: confirm whether the employee consistently meets the essential role requirements.",
                    Fields =
                    [
                        Rate("pfa1", "Attendance, reliability and professionalism",
                            standard: "Consistently meets attendance, conduct, confidentiality, boundary and accountability requirements.",
                            evidence: "Attendance, supervision, completed actions and policy compliance.", scale: "prob"),
                        Rate("pfa2", "Person centred support and independence",
                            standard: "Consistently provides respectful support that builds choice, goals, wellbeing and independence.",
                            evidence: "Goal progress, feedback, observed practice and support records.", scale: "prob"),
                        Rate("pfa3", "Safety and safeguarding",
                            standard: "Works safely, follows plans and procedures and responds correctly to risks, incidents and concerns.",
                            evidence: "Observed practice, incidents, hazards and safeguarding records.", scale: "prob"),
                        Rate("pfa4", "Communication and records",
                            standard: "Consistently communicates well and completes accurate, useful and timely records.",
                            evidence: "Progress notes, handovers, reports and follow up actions.", scale: "prob"),
                        Rate("pfa5", "Training and response to feedback",
                            standard: "Has completed required training and demonstrates learning, improvement and appropriate help seeking.",
                            evidence: "Training records, supervision and examples of improved practice.", scale: "prob"),
                        .. RoleRow("pf", "Role specific competence",
                            (
                                "Consistently plans sessions, works safely alone and supports independent travel and purchasing without creating dependence.",
                                "Session plans, check ins, risk records, travel learning, approved purchasing records and observed practice."),
                            (
                                "Consistently follows the medication plan and procedures, supports daily living and independence, and provides clear handovers.",
                                "Medication records and competency, support records, handovers and observed practice.")),
                        ProbScore("pfs", "final"),
                    ],
                },
                ProbSummary("pf", decision: true),
                FinalDecision(),
                StaffPart("pf", "Employee comments"),
            ],
            Outcomes =
            [
                new FormOutcomeDef
                {
                    // All three outcomes are Done, use Approve reach and are tied to the staff
                    // step. They differ only in key, label and When, so the recorded decision is
                    // what separates them.
                    Key = "ongoing", Label = "Ongoing employment", Result = FormResult.Done,
                    Reach = FormOutcomeReach.Approve, Step = "staff", IsSystem = true, When = onward,
                },
                new FormOutcomeDef
                {
                    Key = "extended", Label = "Probation extended", Result = FormResult.Done,
                    Reach = FormOutcomeReach.Approve, Step = "staff", IsSystem = true, When = extended,
                },
                new FormOutcomeDef
                {
                    Key = "ended", Label = "Employment ended", Result = FormResult.Done,
                    Reach = FormOutcomeReach.Approve, Step = "staff", IsSystem = true, When = ended,
                },
            ],
            Suggestions =
            [
                new FormSuggestionDef
                {
                    // Raised only under the ended condition, addressed to the Payroll Officer
                    // position, due one day out and marked Must.
                    Key = TerminateAction, What = "Start the termination", When = ended,
                    Who = Who(FormWhoKind.Positions, "Payroll Officer"),
                    DueDays = 1, Must = true,
                },
            ],
        };
    }
}
