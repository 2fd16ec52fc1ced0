using System.Collections.Generic;
using System.Linq;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Forms;

/// <summary>The keys by which the system's own forms are named, and the bodies of the two
/// change forms: a change of personal information and a change of payroll information.
/// Both are started by staff, have no client and are checked in a single step.</summary>
public static partial class SystemForms
{
    /// <summary>The change-of-personal-information form (key changepersonal).</summary>
    public const string ChangePersonal = "changepersonal";

    /// <summary>The change-of-payroll-information form (key changepayroll).</summary>
    public const string ChangePayroll = "changepayroll";

    /// <summary>The step of a change form that checks it and applies it to the records.</summary>
    public const string CheckStep = "check";

    /// <summary>The complaint process's acknowledgement step.</summary>
    public const string ComplaintAcknowledge = "acknowledge";

    /// <summary>The complaint process's investigation step.</summary>
    public const string ComplaintStep = "investigate";

    /// <summary>The complaint process's outcome step: what is done, and saying so.</summary>
    public const string ComplaintCommunicate = "communicate";

    /// <summary>The incident report (incident).</summary>
    public const string Incident = "incident";

    /// <summary>The accident report (accident).</summary>
    public const string Accident = "accident";

    /// <summary>The expense claim (expense).</summary>
    public const string Expense = "expense";

    /// <summary>The review step of the expense claim.</summary>
    public const string ExpenseReviewStep = "review";

    /// <summary>The payroll form (key payroll).</summary>
    public const string Payroll = "payroll";

    /// <summary>The leave request form (key leave).</summary>
    public const string Leave = "leave";

    /// <summary>The leave payout form (key leavepayout).</summary>
    public const string LeavePayout = "leavepayout";

    /// <summary>The health and safety hazard form (key hazard).</summary>
    public const string Hazard = "hazard";

    /// <summary>The 30-day probation review form (key review30).</summary>
    public const string Review30 = "review30";

    /// <summary>The 60-day probation review form (key review60).</summary>
    public const string Review60 = "review60";

    /// <summary>The final probation review form (key reviewfinal).</summary>
    public const string ReviewFinal = "reviewfinal";

    /// <summary>The appraisal form (key appraisal).</summary>
    public const string Appraisal = "appraisal";

    /// <summary>The self assessment form (key selfassess).</summary>
    public const string SelfAssess = "selfassess";

    /// <summary>The complaint form (key complaint).</summary>
    public const string Complaint = "complaint";

    /// <summary>The incident report's supervisor step.</summary>
    public const string IncidentReview = "supervisor";

    /// <summary>The incident report's senior sign-off step.</summary>
    public const string IncidentSignOff = "senior";

    /// <summary>Who was involved (the incident form's own people section).</summary>
    public const string IncidentPeople = "people";

    /// <summary>A person's name in the incident form's people section.</summary>
    public const string PersonName = "who";

    /// <summary>A person's role in the incident form's people section.</summary>
    public const string PersonRole = "role";

    /// <summary>A person's harm in the incident form's people section.</summary>
    public const string PersonHarm = "harm";

    /// <summary>The induction form (key induction).</summary>
    public const string Induction = "induction";

    /// <summary>The induction's starter step.</summary>
    public const string InductionStarter = "starter";

    /// <summary>The induction's buddy step.</summary>
    public const string InductionBuddy = "buddy";

    /// <summary>The induction's manager step.</summary>
    public const string InductionManager = "manager";

    /// <summary>The induction's services step.</summary>
    public const string InductionServices = "services";

    private const string Sil = "sil";

    private const string Quavavan = "quavavan";

    /// <summary>The leave in advance form (key leaveadvance).</summary>
    public const string LeaveAdvance = "leaveadvance";

    /// <summary>The pay query form (key payquery).</summary>
    public const string PayQuery = "payquery";

    /// <summary>The weekend form new staff send for their first fortnight (key weekend).</summary>
    public const string Weekend = "weekend";

    /// <summary>The residential form (key residential).</summary>
    public const string Residential = "residential";

    /// <summary>The community form (key community).</summary>
    public const string Community = "community";

    /// <summary>The field holding the final probation review's decision.</summary>
    public const string FinalDecisionField = "pfout";

    /// <summary>The final decision's answer: endorse ongoing employment.</summary>
    public const string FinalContinue = "endorse-ongoing-employment";

    /// <summary>The final decision's answer: extend the probation.</summary>
    public const string FinalExtend = "extend-the-probation";

    /// <summary>The final decision's answer: end the employment.</summary>
    public const string FinalEnd = "end-employment";

    /// <summary>The field holding the new end of an extended probation.</summary>
    public const string NewProbationEnd = "pfnewend";

    /// <summary>The terminate action.</summary>
    public const string TerminateAction = "terminate";

    /// <summary>A change form, either sort.</summary>
    public static bool IsChange(string? key) => key is ChangePersonal or ChangePayroll;

    /// <summary>The decisions of a change's check: approve, send back or ask.</summary>
    private static List<FormDecision> CheckDecisions => [
        FormDecision.Approve,
        FormDecision.SendBack,
        FormDecision.Ask,
    ];

    /// <summary>The outcome of a change that was checked and applied.</summary>
    private static FormOutcomeDef Applied => new()
    {
        Key = "applied",
        Label = "Applied",
        Result = FormResult.Done,
        Reach = FormOutcomeReach.Approve,
        Step = CheckStep,
        IsSystem = true,
    };

    /// <summary>
    /// Builds the body of the change-of-personal-information form. Each call returns a new body,
    /// because the Applied outcome is also built afresh each time it is read.
    /// </summary>
    private static FormDefinitionBody ChangePersonalBody()
    {
        // Builds a condition on the "what" field, so the string passed in has to be the key of one
        // of the personal choices. A key that matches no option would keep the field it guards
        // hidden.
        FormCondition ticked(string choice) => Is("what", [ choice ]);
        // Kept in one variable because the next-of-kin fields share it. Ticking next of kin shows
        // the picker, relationship, phones and email together. The name field instead depends on
        // "nokwho" being "new", so it appears only for someone not already on file.
        FormCondition next = ticked("next-of-kin");

        // The settings and step are set here, and the section is assigned afterwards. The form is
        // staff-started and never has a client.
        var body = new FormDefinitionBody
        {
            Settings = new()
            {
                Cancellation = false,
                Start = FormStart.Staff,
                Client = FormClientRule.Never,
                // The prefix of the form's references.
                Prefix = "CPI",
            },
            Steps = [new()
            {
                // The step key must stay CheckStep, because the Applied outcome names its step by
                // that same constant. A different key here would leave the outcome pointing at no
                // step of this form. This form also offers HandOn on top of the shared check
                // decisions.
                Key = CheckStep,
                Name = "Check and apply",
                // Checked by the service managers of the person's own teams, within 48 hours.
                Who = Who(FormWhoKind.Positions, "Service Manager") with { InTheirTeams = true },
                TargetHours = 48,
                Decisions = [.. CheckDecisions, FormDecision.HandOn],
            }],
        };

        // A single section holds every field. Which fields show is decided only by their When
        // conditions on "what" (and, for the name, on "nokwho").
        body.Sections = [new()
        {
            // Both change forms use "staff" as their section key. That key is unique only within
            // each form.
            Key = "staff",
            Title = "Change of personal information",
            Fields =
            [
                new()
                {
                    // Fixed text takes no input, so its label is left empty and only the paragraph
                    // is shown.
                    Key = "intro",
                    Label = string.Empty,
                    Kind = FormFieldKind.FixedText,
                    Paragraphs =
                    [
                        "Tick what has changed. Send it once the change has happened: your record is updated when it is checked.",
                    ],
                },
                new()
                {
                    // Which personal details have changed; the options are the personal choices.
                    Key = "what",
                    Label = "What would you like to change?",
                    Kind = FormFieldKind.SeveralChoices,
                    IsSystem = true,
                    Required = "submit",
                    Detail = true,
                    Limits = new() { Fewest = 1 },
                    Options = [.. FormChanges.PersonalChoices
                        .Select(c => new FormOptionDef(c.Key, c.Label))],
                },
                new()
                {
                    Key = "mobile",
                    Label = "New mobile",
                    Kind = FormFieldKind.ShortText,
                    MaxLength = 40,
                    IsSystem = true,
                    Maps = "Mobile",
                    When = ticked("mobile"),
                    Required = "submit",
                    Half = true,
                },
                new()
                {
                    Key = "home",
                    Label = "New home phone",
                    Kind = FormFieldKind.ShortText,
                    MaxLength = 40,
                    IsSystem = true,
                    Maps = "Home phone",
                    When = ticked("home-phone"),
                    Required = "submit",
                    Half = true,
                },
                new()
                {
                    Key = "email",
                    Label = "New personal email",
                    Kind = FormFieldKind.ShortText,
                    MaxLength = 120,
                    IsSystem = true,
                    Maps = "Personal email",
                    When = ticked("personal-email"),
                    Required = "submit",
                },
                new()
                {
                    Key = "address",
                    Label = "New address",
                    Kind = FormFieldKind.ShortText,
                    MaxLength = 200,
                    IsSystem = true,
                    Maps = "Home address",
                    Help = "Start typing, then pick your address from the list so it is on the map",
                    When = ticked("address"),
                    Required = "submit",
                },
                new()
                {
                    Key = "nokwho",
                    Label = "Which next of kin?",
                    Kind = FormFieldKind.OneChoice,
                    IsSystem = true,
                    OptionsList = "own-contacts",
                    Help = "For someone already on file, fill in only what has changed",
                    When = next,
                    Required = "submit",
                },
                new()
                {
                    Key = "nokname",
                    Label = "Name",
                    Kind = FormFieldKind.ShortText,
                    MaxLength = 120,
                    IsSystem = true,
                    When = Is("nokwho", ["new"]),
                    Required = "submit",
                    Half = true,
                },
                new()
                {
                    Key = "nokrel",
                    Label = "Relationship",
                    Kind = FormFieldKind.OneChoice,
                    IsSystem = true,
                    When = next,
                    Half = true,
                    Options = [.. FormChanges.Relationships
                        .Select(r => new FormOptionDef(FormChanges.RelationshipKey(r), r.Display()))],
                },
                new()
                {
                    Key = "nokmobile",
                    Label = "Their mobile",
                    Kind = FormFieldKind.ShortText,
                    MaxLength = 40,
                    IsSystem = true,
                    When = next,
                    Half = true,
                },
                new()
                {
                    Key = "nokhome",
                    Label = "Their home phone",
                    Kind = FormFieldKind.ShortText,
                    MaxLength = 40,
                    IsSystem = true,
                    When = next,
                    Half = true,
                },
                new()
                {
                    Key = "nokemail",
                    Label = "Their email",
                    Kind = FormFieldKind.ShortText,
                    MaxLength = 120,
                    IsSystem = true,
                    When = next,
                },
            ],
        }];

        // Applied is the only outcome defined in this file. It is tied to the check step and
        // counts as an approval.
        body.Outcomes = [ Applied, Withdrawn, Cancelled ];
        // The caller receives the finished body. Nothing is cached here, so each call gives an
        // independent copy that can be changed without affecting others.
        return body;
    }

    /// <summary>
    /// Builds the body of the change-of-payroll-information form, a new instance on each call. It
    /// has the same shape as the personal form: one staff-started check step, one section and the
    /// same three outcomes.
    /// </summary>
    private static FormDefinitionBody ChangePayrollBody()
    {
        // Same helper as on the personal form. The strings used below must be keys of the payroll
        // choices offered by "what".
        FormCondition ticked(string choice) => Is("what", [ choice ]);
        // Each condition below guards a whole group: the new value, any fixed text and its proof
        // document. A proof is therefore shown and required only when its change is ticked.
        // Ticking two changes, say bank account and tax code, asks for both groups.
        FormCondition account = ticked("bank-account");
        FormCondition tax = ticked("tax-code");
        FormCondition kiwi = ticked("kiwisaver");
        FormCondition number = ticked("ird-number");

        // Same layout as the personal form, but it uses its own reference prefix so the references
        // of the two forms stay apart.
        var body = new FormDefinitionBody
        {
            Settings = new()
            {
                Cancellation = false,
                Start = FormStart.Staff,
                Client = FormClientRule.Never,
                // The prefix of the form's references.
                Prefix = "CPA",
            },
            Steps = [new()
            {
                // Same key as the personal form's check, for the same reason: Applied refers to
                // CheckStep. Unlike the personal form, this check is not limited to the person's
                // own teams, and it offers only the shared decisions, with no HandOn.
                Key = CheckStep,
                Name = "Check and apply",
                // Checked by the payroll officers, within 48 hours.
                Who = Who(FormWhoKind.Positions, "Payroll Officer"),
                TargetHours = 48,
                Decisions = CheckDecisions,
            }],
        };

        // A single section holds every field. The groups after "what" show or hide only through
        // the four conditions above.
        body.Sections = [new()
        {
            // Same section key as the personal form. That is fine, because keys need to be unique
            // only within one form.
            Key = "staff",
            Title = "Change of payroll information",
            Fields =
            [
                new()
                {
                    // Fixed text with an empty label, shown above the choices on every submission
                    // whatever is ticked.
                    Key = "intro",
                    Label = string.Empty,
                    Kind = FormFieldKind.FixedText,
                    Paragraphs =
                    [
                        "Tick what has changed. Each change needs its proof attached: payroll checks it against the proof before your record changes.",
                    ],
                },
                new()
                {
                    Key = "what",
                    Label = "What would you like to change?",
                    Kind = FormFieldKind.SeveralChoices,
                    IsSystem = true,
                    Required = "submit",
                    Detail = true,
                    Limits = new() { Fewest = 1 },
                    Options = [.. FormChanges.PayrollChoices
                        .Select(c => new FormOptionDef(c.Key, c.Label))],
                },
                new()
                {
                    Key = "bname",
                    Label = "Account name",
                    Kind = FormFieldKind.ShortText,
                    MaxLength = 60,
                    IsSystem = true,
                    Maps = "Account name",
                    When = account,
                    Required = "submit",
                    Half = true,
                },
                new()
                {
                    Key = "bacct",
                    Label = "New bank account number",
                    Kind = FormFieldKind.ShortText,
                    Format = "00-0000-0000000-000",
                    IsSystem = true,
                    Help = "If the last part of your number is two digits, enter a 0 at the start",
                    Maps = "Bank account",
                    When = account,
                    Required = "submit",
                    Half = true,
                },
                new()
                {
                    Key = "proof",
                    Label = "Proof of bank account",
                    Kind = FormFieldKind.Documents,
                    IsSystem = true,
                    When = account,
                    Required = "submit",
                    Help = "A bank letter, a deposit slip or a screenshot from your banking app showing your name and the number",
                },
                // Tax code (IR330)
                new()
                {
                    Key = "code",
                    Label = "New tax code",
                    Kind = FormFieldKind.OneChoice,
                    IsSystem = true,
                    Maps = "Tax code",
                    When = tax,
                    Required = "submit",
                    Half = true,
                    Options = Opts("M", "M SL", "ME", "ME SL", "S", "SH", "ST", "SA", "ND"),
                },
                new()
                {
                    Key = "ir330info",
                    Label = string.Empty,
                    Kind = FormFieldKind.FixedText,
                    When = tax,
                    Paragraphs =
                    [
                        "Fill in the IRD's tax code declaration (IR330), sign it and attach it below. It is on the IRD's website:",
                        "https://www.ird.govt.nz/income-tax/income-tax-for-individuals/tax-codes-and-tax-rates-for-individuals/complete-my-tax-code-declaration",
                    ],
                },
                new()
                {
                    Key = "ir330",
                    Label = "Your tax code declaration (IR330)",
                    Kind = FormFieldKind.Documents,
                    IsSystem = true,
                    When = tax,
                    Required = "submit",
                },
                // KiwiSaver (from KS2)
                new()
                {
                    Key = "ksrate",
                    Label = "New KiwiSaver rate",
                    Kind = FormFieldKind.OneChoice,
                    IsSystem = true,
                    Maps = "KiwiSaver rate",
                    When = kiwi,
                    Required = "submit",
                    Half = true,
                    Options = Opts([.. FormChanges.KiwiSaverRates]),
                },
                new()
                {
                    Key = "ks2info",
                    Label = string.Empty,
                    Kind = FormFieldKind.FixedText,
                    When = kiwi,
                    Paragraphs =
                    [
                        "Fill in the IRD's KiwiSaver deduction form (KS2) and attach it below. It is on the IRD's website:",
                        "https://www.ird.govt.nz/kiwisaver/kiwisaver-individuals/making-changes-to-my-kiwisaver/changing-my-kiwisaver-contribution-rate/change-my-kiwisaver-contribution-rate",
                    ],
                },
                new()
                {
                    Key = "ks2",
                    Label = "Your KiwiSaver deduction form (KS2)",
                    Kind = FormFieldKind.Documents,
                    IsSystem = true,
                    When = kiwi,
                    Required = "submit",
                },
                // IRD number
                new()
                {
                    Key = "ird",
                    Label = "Your correct IRD number",
                    Kind = FormFieldKind.ShortText,
                    Format = "000-000-000",
                    IsSystem = true,
                    Maps = "IRD number",
                    Help = "If your number is less than nine digits, enter a 0 at the start",
                    When = number,
                    Required = "submit",
                    Half = true,
                },
                new()
                {
                    Key = "irdletter",
                    Label = "A letter from the IRD showing your number",
                    Kind = FormFieldKind.Documents,
                    IsSystem = true,
                    When = number,
                    Required = "submit",
                },
            ],
        }];

        // The same three outcomes as the personal form, so both change forms end in the same ways.
        body.Outcomes = [ Applied, Withdrawn, Cancelled ];
        // Returns a new body on each call, as the personal form does.
        return body;
    }
}
