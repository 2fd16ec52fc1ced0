/*
 * Defines the pay query form, which staff start themselves and which is split by the "kind"
 * choice. Conditions built at the top decide which detail fields carry a When: the km fields for
 * mileage, and the date, time and person fields for shift times or a missing shift. The why and
 * proof fields carry none. The form passes to the author's manager for approval and then to a
 * system Payroll step. Outcomes cover a fix in the pay run, a roster change at approval, a
 * decline, or the shared Withdrawn outcome.
 */
using Raldalio.Core.Payroll;

namespace Raldalio.Core.Forms;

/// <summary>The discussion behind forms people start on their own, each one an <c>is-system</c> form
/// tied to something real in the system. The reporter side is in <see cref="SystemForms"/>; this is
/// the rest of them, kept apart because each is a page on its own.
/// </summary>
public static partial class SystemForms
{
    /// <summary>The discussion behind a pay question. Opened from a shift (<see cref="PayQueryRules"/>):
    /// the shift is a choice of information the form records, <i>Missing shift</i> swapping the list
    /// to a date and times typed by hand. The outcome reports into payroll, which puts the pay right
    /// in the run and leaves shift times and roster entries to the managers who sign those steps off.
    /// </summary>
    private static FormDefinitionBody PayQueryBody()
    {
        // Each of these is used as a field's When and names values of the "kind" field. OneKm
        // serves the cause and km fields, and missingShift serves the date and person name fields.
        var oneKm = Is("kind", "mileage");
        var shiftTimes = Is("kind", "shift-times");
        var missingShift = Is("kind", "missing-shift");
        // This condition carries both shift-times and missing-shift and is the When of start and
        // end, whereas date and the person name carry missingShift alone.
        var times = Is("kind", "shift-times", "missing-shift");

        // Unlike the review forms, Start is Staff rather than Cadence and no Cancellation value is
        // set here. PQ is this form's own prefix.
        return new FormDefinitionBody
        {
            Settings = new FormSettingsDef
            {
                Start = FormStart.Staff,
                Client = FormClientRule.Never,
                Prefix = "PQ",
            },
            Steps =
            [
                new FormStepDef
                {
                    // The author's manager decides first, against a 72 hour target (three days),
                    // with four possible decisions; the appr section and the rostered outcome name
                    // this step. The Payroll step that follows is marked System, and the settled
                    // outcome is tied to it.
                    Key = "approval",
                    Name = "Approval",
                    Who = Who(FormWhoKind.AuthorsManager),
                    TargetHours = 72,
                    Decisions =
                    [
                        FormDecision.Approve, FormDecision.SendBack, FormDecision.Ask, FormDecision.Decline,
                    ],
                },
                new FormStepDef
                {
                    Key = Payroll,
                    Name = "Payroll",
                    Who = Who(FormWhoKind.System, "Payroll, in the pay run"),
                    System = true,
                },
            ],
            Sections =
            [
                new FormSectionDef
                {
                    // This section has no Step, unlike appr, and each field required here uses
                    // "submit". The payshift part has neither a When nor a Required.
                    Key = "query",
                    Title = "Your pay query",
                    Fields =
                    [
                        new FormFieldDef
                        {
                            // Every condition in this method reads this key, so renaming it or the
                            // values they name breaks them. Something else has no field of its own
                            // beyond why and proof, which have no When. The km field has a minimum
                            // of 0 and a step of 0.1, so 12.3 fits and -1 does not. The cause
                            // options come from PayQueryRules.Causes, turned into an array for
                            // Opts. The person name field is the only conditioned field with no
                            // Required and no IsSystem, capped at 200 characters; why allows 2000.
                            Key = "kind",
                            Label = "What is wrong",
                            Kind = FormFieldKind.OneChoice,
                            IsSystem = true,
                            Required = "submit",
                            Detail = true,
                            Options = Opts("Mileage", "Shift times", "Missing shift", "Something else"),
                        },
                        new FormFieldDef
                        {
                            Key = "payshift",
                            Label = "How it was paid",
                            Kind = FormFieldKind.SystemPart,
                            IsSystem = true,
                            Text = "The shift's pay as Raldalio worked it out: the hours, the pay code, the km "
                                + "and the rule behind each",
                        },
                        new FormFieldDef
                        {
                            Key = "cause",
                            Label = "Why the km are wrong",
                            Kind = FormFieldKind.OneChoice,
                            IsSystem = true,
                            Required = "submit",
                            Options = Opts(PayQueryRules.Causes.ToArray()),
                            When = oneKm,
                        },
                        new FormFieldDef
                        {
                            Key = "km",
                            Label = "Km you expected",
                            Kind = FormFieldKind.Number,
                            Unit = "km",
                            IsSystem = true,
                            Required = "submit",
                            Half = true,
                            Limits = new FormLimits { Min = 0m, Step = 0.1m },
                            When = oneKm,
                        },
                        new FormFieldDef
                        {
                            Key = "date",
                            Label = "Day of the shift",
                            Kind = FormFieldKind.Date,
                            IsSystem = true,
                            Required = "submit",
                            Detail = true,
                            When = missingShift,
                        },
                        new FormFieldDef
                        {
                            Key = "start",
                            Label = "Start you worked",
                            Kind = FormFieldKind.Time,
                            IsSystem = true,
                            Required = "submit",
                            Half = true,
                            When = times,
                        },
                        new FormFieldDef
                        {
                            Key = "end",
                            Label = "Finish you worked",
                            Kind = FormFieldKind.Time,
                            IsSystem = true,
                            Required = "submit",
                            Half = true,
                            When = times,
                        },
                        new FormFieldDef
                        {
                            Key = PersonName,
                            Label = "Who the shift was with",
                            Kind = FormFieldKind.ShortText,
                            MaxLength = 200,
                            When = missingShift,
                        },
                        new FormFieldDef
                        {
                            Key = "why",
                            Label = "What happened",
                            Kind = FormFieldKind.LongText,
                            IsSystem = true,
                            Required = "submit",
                            Size = FormTextSize.Short,
                            MaxLength = 2000,
                            Help = "What you expected to be paid and why",
                        },
                        new FormFieldDef
                        {
                            Key = "proof",
                            Label = "Anything that shows it",
                            Kind = FormFieldKind.Documents,
                            Help = "A message, a photo, a receipt. Not needed.",
                        },
                    ],
                },
                new FormSectionDef
                {
                    Key = "appr",
                    Title = "Approval",
                    Step = "approval",
                    Fields =
                    [
                        new FormFieldDef
                        {
                            // The approval section's only field, and it has no Required.
                            Key = "mnote",
                            Label = "Manager note",
                            Kind = FormFieldKind.LongText,
                            Size = FormTextSize.Short,
                            Help = "If the pay period is still open, change the shift on the roster before you approve.",
                        },
                    ],
                },
            ],
            Outcomes =
            [
                new FormOutcomeDef
                {
                    // Settled is the only outcome with System reach and is tied to the Payroll
                    // step. Rostered belongs to the approval step, and declined names no step.
                    // Withdrawn is a shared value placed last, as is.
                    Key = "settled",
                    Label = "Put right in the pay run",
                    Result = FormResult.Done,
                    Reach = FormOutcomeReach.System,
                    Step = Payroll,
                    IsSystem = true,
                },
                new FormOutcomeDef
                {
                    Key = "rostered",
                    Label = "Changed on the roster",
                    Result = FormResult.Done,
                    Reach = FormOutcomeReach.Approve,
                    Step = "approval",
                    IsSystem = true,
                },
                new FormOutcomeDef
                {
                    Key = "declined",
                    Label = "Declined",
                    Result = FormResult.Declined,
                    Reach = FormOutcomeReach.Decline,
                    IsSystem = true,
                },
                Withdrawn,
            ],
        };
    }
}
