using System.Collections.Generic;

namespace Raldalio.Core.Forms;

/// <summary>
/// A ready-made form as the pick-one screen offers it: its key, its name, a short explanation of
/// how it works, and the things it starts with.
/// </summary>
public sealed record FormStartDesign(
    string Key,
    string Name,
    string What,
    IReadOnlyList<string> StartsWith);

/// <summary>
/// The ready-made forms: the key of each, the working setup each one starts with, and the list the
/// pick-one screen offers, in order.
/// </summary>
public static class FormStarts
{
    public const string Report = "report";
    public const string Request = "request";
    public const string Checklist = "checklist";
    public const string TwoReviews = "two-reviews";
    public const string ReadAndSign = "read-and-sign";

    /// <summary>
    /// The setup for a start, carrying the receiving form's prefix, or null for a key that is not a start.
    /// </summary>
    public static FormDefinitionBody? Of(string key, string name, string prefix)
    {
        // Each body is built fresh on every call, so the `with` copy below never changes a shared
        // instance.
        FormDefinitionBody? body = key switch
        {
            Report => ReportBody(),
            Request => RequestBody(),
            Checklist => ChecklistBody(name),
            TwoReviews => TwoReviewsBody(),
            ReadAndSign => ReadAndSignBody(name),
            _ => null
        };
        // The start bodies never set a prefix; it is copied in here so every start carries the
        // receiving form's prefix. An unknown key gives null rather than a form with no steps.
        return body is null ? null : body with { Settings = body.Settings with { Prefix = prefix } };
    }

    /// <summary>
    /// A property, not a field, so each step gets its own new list; a step that edits its decisions
    /// cannot change another start's. Review steps have no Decline, so their forms end only as
    /// closed, withdrawn or cancelled.
    /// </summary>
    private static List<FormDecision> Review => [FormDecision.Approve, FormDecision.SendBack, FormDecision.Ask, FormDecision.HandOn];

    /// <summary>
    /// Like Review but with Decline added; only steps that own a declined outcome use this list.
    /// </summary>
    private static List<FormDecision> Decide => [FormDecision.Approve, FormDecision.SendBack, FormDecision.Ask, FormDecision.Decline, FormDecision.HandOn];

    /// <summary>
    /// Staff start it and it can be cancelled; whether a client is asked for is up to the start.
    /// The prefix is set later, by the receiving form.
    /// </summary>
    private static FormSettingsDef Settings(FormClientRule client = FormClientRule.Optional) => new()
    {
        Start = FormStart.Staff,
        Client = client,
        Cancellation = true
    };

    /// <summary>A long-text question, required on submit when asked to be.</summary>
    private static FormFieldDef Long(string key, string label, bool required = false) => new()
    {
        Key = key,
        Label = label,
        Kind = FormFieldKind.LongText,
        Required = required ? "submit" : null
    };

    /// <summary>An end reached from one of the form's own steps, either done or declined.</summary>
    private static FormOutcomeDef Ends(string key, string label, string step, bool declined = false) => new()
    {
        Key = key,
        Label = label,
        Step = step,
        Result = declined ? FormResult.Declined : FormResult.Done,
        Reach = declined ? FormOutcomeReach.Decline : FormOutcomeReach.Approve
    };

    /// <summary>
    /// Has no step, so it serves the step-less starts, which close as soon as they are filed.
    /// </summary>
    private static FormOutcomeDef Closed => new()
    {
        Key = "closed",
        Label = "Closed",
        Result = FormResult.Done,
        Reach = FormOutcomeReach.Approve
    };

    /// <summary>
    /// Marked as a system outcome, reached by withdrawing. Every start lists it with Cancelled.
    /// </summary>
    private static FormOutcomeDef Withdrawn => new()
    {
        Key = "withdrawn",
        Label = "Withdrawn",
        Result = FormResult.Withdrawn,
        Reach = FormOutcomeReach.Withdraw,
        IsSystem = true
    };

    /// <summary>
    /// Reached by cancelling, which Settings always allows; also a system outcome.
    /// </summary>
    private static FormOutcomeDef Cancelled => new()
    {
        Key = "cancelled",
        Label = "Cancelled",
        Result = FormResult.Cancelled,
        Reach = FormOutcomeReach.Cancel,
        IsSystem = true
    };

    /// <summary>
    /// One review step, by the author's manager. A what-happened section with a date, and the
    /// manager's notes on the review step.
    /// </summary>
    private static FormDefinitionBody ReportBody() => new()
    {
        Settings = Settings(),
        Steps =
        [
            new FormStepDef
            {
                // The review section and the closed outcome both name this key; renaming it means
                // changing them too.
                Key = "review",
                Name = "Review",
                Who = new FormWho { Kind = FormWhoKind.AuthorsManager },
                TargetHours = 72,
                Decisions = Review
            }
        ],
        Sections =
        [
            new FormSectionDef
            {
                // With no Step, this section belongs to the author's filing; the review section is
                // tied to the step instead.
                Key = "report",
                Title = "What happened",
                Fields = [Long("what", "What happened", required: true), new FormFieldDef { Key = "when", Label = "When", Kind = FormFieldKind.Date }]
            },
            new FormSectionDef
            {
                Key = "review",
                Title = "Review",
                Step = "review",
                Fields = [Long("notes", "Manager's notes")]
            }
        ],
        Outcomes = [Ends("closed", "Closed", "review"), Withdrawn, Cancelled]
    };

    /// <summary>One approval step, by the author's manager, who can approve or decline; no client is asked for.</summary>
    private static FormDefinitionBody RequestBody() => new()
    {
        Settings = Settings(FormClientRule.Never),
        Steps =
        [
            new FormStepDef
            {
                // The decision section and both endings name "approval"; they must keep the same
                // key.
                Key = "approval",
                Name = "Approval",
                Who = new FormWho { Kind = FormWhoKind.AuthorsManager },
                TargetHours = 72,
                Decisions = Decide
            }
        ],
        Sections =
        [
            new FormSectionDef
            {
                // The section and its first field share the key "ask"; sections and fields are
                // keyed separately here.
                Key = "ask",
                Title = "Your request",
                Fields = [Long("ask", "What are you asking for", required: true), Long("why", "Why")]
            },
            new FormSectionDef
            {
                Key = "decision",
                Title = "Decision",
                Step = "approval",
                Fields = [Long("reason", "Reason")]
            }
        ],
        Outcomes = [Ends("approved", "Approved", "approval"), Ends("declined", "Declined", "approval", declined: true), Withdrawn, Cancelled]
    };

    /// <summary>
    /// No steps: it closes when filed. One section of Yes-No checks, with a notes question that is
    /// shown only when the first check is No.
    /// </summary>
    private static FormDefinitionBody ChecklistBody(string name) => new()
    {
        Settings = Settings(),
        Sections =
        [
            new FormSectionDef
            {
                // The fix question's condition names "check1" and matches the value "no"; renaming
                // that check or its value stops the question showing.
                Key = "checks",
                Title = name,
                Fields =
                [
                    new FormFieldDef { Key = "check1", Label = "First check", Kind = FormFieldKind.YesNo, Required = "submit" },
                    new FormFieldDef { Key = "check2", Label = "Second check", Kind = FormFieldKind.YesNo, Required = "submit" },
                    Long("fix", "What needs doing") with { When = new FormCondition { Field = "check1", Values = ["no"] } }
                ]
            }
        ],
        Outcomes = [Closed, Withdrawn, Cancelled]
    };

    /// <summary>
    /// Two steps: the author's manager as team leader, then whoever holds the Service Manager
    /// position, who can close or decline it. Each reviewer has a notes section of their own.
    /// </summary>
    private static FormDefinitionBody TwoReviewsBody() => new()
    {
        Settings = Settings(),
        Steps =
        [
            new FormStepDef
            {
                // Sections and outcomes refer to "first" and "second"; the order of the steps here
                // is the order of review.
                Key = "first",
                Name = "Team leader",
                Who = new FormWho { Kind = FormWhoKind.AuthorsManager },
                TargetHours = 48,
                Decisions = Review
            },
            new FormStepDef
            {
                Key = "second",
                Name = "Service manager",
                Who = new FormWho { Kind = FormWhoKind.Positions, Label = "Service Manager" },
                TargetHours = 72,
                Decisions = Decide
            }
        ],
        Sections =
        [
            new FormSectionDef
            {
                // Only "what" is required; the reviewers' notes are optional on both steps.
                Key = "report",
                Title = "What happened",
                Fields = [Long("what", "What happened", required: true)]
            },
            new FormSectionDef
            {
                Key = "first",
                Title = "Team leader",
                Step = "first",
                Fields = [Long("first-notes", "Team leader's notes")]
            },
            new FormSectionDef
            {
                Key = "second",
                Title = "Service manager",
                Step = "second",
                Fields = [Long("second-notes", "Service manager's notes")]
            }
        ],
        Outcomes =
        [
            Ends("closed", "Closed", "second"),
            Ends("declined", "Declined", "second", declined: true),
            Withdrawn,
            Cancelled
        ]
    };

    /// <summary>
    /// No steps: it closes when filed. One section, titled with the form's name, holding a single
    /// acknowledgement that the policy has been read; no client is asked for.
    /// </summary>
    private static FormDefinitionBody ReadAndSignBody(string name) => new()
    {
        Settings = Settings(FormClientRule.Never),
        Sections =
        [
            new FormSectionDef
            {
                // Titled with the name passed in, as the checklist is, so the section follows the
                // form's name.
                Key = "sign",
                Title = name,
                Fields =
                [
                    new FormFieldDef
                    {
                        // The label stays empty; the acknowledgement shows its Text instead, and
                        // submitting requires it to be ticked.
                        Key = "read",
                        Label = "",
                        Kind = FormFieldKind.Acknowledgement,
                        Required = "submit",
                        Text = "I have read and understood this policy."
                    }
                ]
            }
        ],
        Outcomes = [Closed, Withdrawn, Cancelled]
    };

    /// <summary>The starts, in the order the pick-one screen offers them.</summary>
    public static readonly IReadOnlyList<FormStartDesign> All =
    [
        new FormStartDesign(
            Report,
            "Report and review",
            "Staff file it. Their manager reads it and closes it, or sends it back.",
            ["A What happened question", "The manager's review section", "Closed, Withdrawn and Cancelled"]),
        new FormStartDesign(
            Request,
            "Request and approval",
            "Staff ask for something. A manager approves or declines it.",
            ["A What are you asking for question", "The manager's decision, with a reason", "Approved, Declined, Withdrawn and Cancelled"]),
        new FormStartDesign(
            Checklist,
            "Checklist",
            "One person ticks it off. It closes when it is filed.",
            ["A section of Yes or No checks", "A notes question shown when a check is No", "No steps: it closes when filed"]),
        new FormStartDesign(
            TwoReviews,
            "Two reviews",
            "A team leader checks it, then a service manager closes it.",
            ["A What happened question", "A section for each reviewer", "Closed, Declined, Withdrawn and Cancelled"]),
        new FormStartDesign(
            ReadAndSign,
            "Read and sign",
            "Staff read a policy and tick that they have. It closes when it is filed.",
            ["One acknowledgement, ready to link to a policy", "No steps: it closes when filed"])
    ];
}
