/*
 * Builds the form definitions for three staff-started forms: an accident report, an expense claim
 * and a leave request. Each private method returns a new FormDefinitionBody that holds settings,
 * an ordered list of steps, sections of fields, outcomes and, for the accident report, a follow-up
 * suggestion and a link to another form type. Sections and fields name a step by its key string,
 * through Step and Required, so renaming a step key means changing every use of that string in the
 * same body. A Required value is either "submit" or a step key. Fields that appear only
 * conditionally take a When condition. Conditions used by several fields are built once in a local
 * and then reused or joined with `with { And = ... }`.
 */
using System.Linq;

namespace Raldalio.Core.Forms;

public static partial class SystemForms
{
    /// <summary>
    /// Defines a single manager step whose key is InductionManager. The "mgr" section and the
    /// Required values of its cause, witness, how and prevent fields use that same key, which ties
    /// the manager's part and its required answers to that step. The staff part needs date,
    /// reported, loc, desc, where and nature at submit, and date cannot be later than "today".
    /// Hours on lost and antic have Min 0 and Step 0.25, which matches the help text's 15 minutes:
    /// 1.5 hours is six steps of 0.25. The only non-shared outcome is "reviewed", reached by
    /// approval at the manager step. The link copies date, time and desc into the Incident type's
    /// date, start and desc keys.
    /// </summary>
    private static FormDefinitionBody AccidentBody()
    {
        // This one condition is shared by ceased, lost and antic, and also by the accclaim
        // suggestion that goes to administrators with Must set and DueDays of 2. Changing its
        // arguments therefore changes when the three fields show and when the suggestion is
        // raised.
        var acc = Is("acc", "yes");
        return new FormDefinitionBody
        {
            Settings = new FormSettingsDef { Cancellation = true, Start = FormStart.Staff, Client = FormClientRule.Optional, Prefix = "ACC" },
            Steps = [new FormStepDef { Key = InductionManager, Name = "Manager's part", Who = Who(FormWhoKind.AuthorsManager), Decisions = Full, TargetHours = 72 }],
            Sections =
            [
                new FormSectionDef { Key = "staff", Title = "To be completed by staff", Fields =
                [
                    new FormFieldDef { Key = "date", Label = "Date of accident", Kind = FormFieldKind.Date, IsSystem = true, Required = "submit", Half = true, Limits = new FormLimits { Latest = "today" } },
                    new FormFieldDef { Key = "time", Label = "Time of accident", Kind = FormFieldKind.Time, Half = true },
                    new FormFieldDef { Key = "reported", Label = "Date and time reported", Kind = FormFieldKind.DateTime, Required = "submit" },
                    new FormFieldDef { Key = "loc", Label = "Location of accident", Kind = FormFieldKind.ShortText, Required = "submit", Half = true },
                    new FormFieldDef { Key = "addr", Label = "Address of accident", Kind = FormFieldKind.ShortText, Half = true },
                    new FormFieldDef { Key = "desc", Label = "Description of the accident", Kind = FormFieldKind.LongText, Size = FormTextSize.Fill, Required = "submit" },
                    new FormFieldDef { Key = "where", Label = "Location of the injury", Kind = FormFieldKind.SeveralChoices, IsSystem = true, Required = "submit", Detail = true, Limits = new FormLimits { Fewest = 1 },
                        Options = Opts("Head", "Eyes", "Neck", "Arm", "Leg", "Trunk", "General", "Unspecified") },
                    new FormFieldDef { Key = "nature", Label = "Nature of the injury", Kind = FormFieldKind.SeveralChoices, IsSystem = true, Required = "submit", Detail = true,
                        Options = Opts("Sprain", "Fracture", "Contusion", "Laceration", "Concussion", "Dislocation", "Burn", "Superficial", "Amputation", "Other") },
                    new FormFieldDef { Key = "naturec", Label = "Nature of the injury comments", Kind = FormFieldKind.LongText, Size = FormTextSize.Short },
                    new FormFieldDef { Key = "injdesc", Label = "Description of the injury", Kind = FormFieldKind.LongText },
                    new FormFieldDef { Key = "medical", Label = "Medical treatment was required", Kind = FormFieldKind.YesNo, Half = true },
                    new FormFieldDef { Key = "acc", Label = "This is an ACC work related injury", Kind = FormFieldKind.YesNo, IsSystem = true, Half = true },
                    new FormFieldDef { Key = "ceased", Label = "Date ceased work", Kind = FormFieldKind.Date, When = acc },
                    new FormFieldDef { Key = "lost", Label = "Time lost to date", Kind = FormFieldKind.Number, Unit = "hours", IsSystem = true, Help = "In hours, to the closest 15 minutes", When = acc, Half = true, Limits = new FormLimits { Min = 0m, Step = 0.25m } },
                    new FormFieldDef { Key = "antic", Label = "Anticipated time lost", Kind = FormFieldKind.Number, Unit = "hours", Help = "In hours, to the closest 15 minutes", When = acc, Half = true, Limits = new FormLimits { Min = 0m, Step = 0.25m } },
                ] },
                new FormSectionDef { Key = "mgr", Title = "To be completed by Managers", Step = InductionManager, Fields =
                [
                    new FormFieldDef { Key = "cause", Label = "What caused the accident", Kind = FormFieldKind.OneChoice, Required = InductionManager,
                        Options = Opts("Slip, trip or fall", "Lifting or carrying", "Pushing or pulling", "Struck by an object", "Struck against an object", "Client behaviour", "Vehicle", "Sharp object", "Hot surface or liquid", "Chemical", "Animal", "Repetitive movement", "Other") },
                    new FormFieldDef { Key = "witness", Label = "Who saw the accident happen", Kind = FormFieldKind.ShortText, Help = "If no one, specify ‘No one’", Required = InductionManager },
                    new FormFieldDef { Key = "how", Label = "How did the accident happen", Kind = FormFieldKind.LongText, Required = InductionManager },
                    new FormFieldDef { Key = "prevent", Label = "How to prevent it from happening again", Kind = FormFieldKind.LongText, Required = InductionManager },
                    new FormFieldDef { Key = "follow", Label = "Actions taken", Kind = FormFieldKind.OneChoice,
                        Options = Opts("No action required", "Labour Department advised", "Hazard register updated", "Client hazard register updated") },
                ] },
            ],
            Outcomes = [new() { Key = "reviewed", Label = "Reviewed", Result = FormResult.Done, Reach = FormOutcomeReach.Approve, Step = InductionManager }, Withdrawn, Cancelled],
            Suggestions = [new() { Key = "accclaim", What = "Lodge the ACC claim", When = acc, Who = Who(FormWhoKind.Administrators), DueDays = 2, Must = true }],
            Links = [new() { ToType = Incident, Map = [new("date", "date"), new("time", "start"), new("desc", "desc")] }],
        };
    }

    /// <summary>
    /// Has an expression body because, unlike the other two, it needs no shared condition locals.
    /// The steps run in order: an optional review by the client's team leader, a required pay
    /// approval by the senior management band, and a system payment step done by the pay run.
    /// "Paid" is a system outcome reached only at payment. "Declined" names no step, so no single
    /// step is tied to it. The lines field is a repeating row set with date, what, cat and amt, and
    /// needs at least one row at submit. Receipts needs at least one document, though the help asks
    /// for one per expense. In the approval section, the purpose default is written with the
    /// invariant culture, so its text does not depend on the server locale. The approved amount
    /// must be at least 0.01, and its NotMore rule points at the sum of the amt sub-field across
    /// lines. For example, rows of 12.50 and 7.50 cap the approved amount at 20.00.
    /// </summary>
    private static FormDefinitionBody ExpenseBody() => new()
    {
        Settings = new FormSettingsDef { Cancellation = true, Start = FormStart.Staff, Client = FormClientRule.Optional, Prefix = "EXP", SystemRevision = 1 },
        Steps =
        [
            new FormStepDef { Key = ExpenseReviewStep, Name = "Review", Who = Who(FormWhoKind.ClientsTeamLeader), TargetHours = 120, Optional = true, Decisions = [FormDecision.Approve, FormDecision.SendBack, FormDecision.Ask, FormDecision.Decline] },
            new FormStepDef { Key = "approval", Name = "Pay approval", Who = Who(FormWhoKind.SeniorManagementBand), TargetHours = 72, Decisions = [FormDecision.Approve, FormDecision.SendBack, FormDecision.Ask, FormDecision.Decline] },
            new FormStepDef { Key = "payment", Name = "Payment", Who = Who(FormWhoKind.System, "The pay run"), System = true },
        ],
        Sections =
        [
            new FormSectionDef { Key = "claim", Title = "Your claim", Fields =
            [
                new FormFieldDef { Key = "client", Label = "Client", Kind = FormFieldKind.Client, IsSystem = true, Half = true },
                new FormFieldDef { Key = "lines", Label = "Expenses", Kind = FormFieldKind.Rows, RowNoun = Expense, IsSystem = true, Required = "submit", Detail = true, Limits = new FormLimits { Fewest = 1 }, Sub =
                [
                    new FormFieldDef { Key = "date", Label = "Date of receipt", Kind = FormFieldKind.Date },
                    new FormFieldDef { Key = "what", Label = "What it was for", Kind = FormFieldKind.ShortText },
                    new FormFieldDef { Key = "cat", Label = "Category", Kind = FormFieldKind.OneChoice, Options = Opts("Other", "Parking", "Transport cost") },
                    new FormFieldDef { Key = "amt", Label = "Amount", Kind = FormFieldKind.Money },
                ] },
                new FormFieldDef { Key = "receipts", Label = "Receipts", Kind = FormFieldKind.Documents, IsSystem = true, Required = "submit", Help = "One per expense", Limits = new FormLimits { Fewest = 1 } },
            ] },
            new FormSectionDef { Key = "appr", Title = "Approval", Step = "approval", Fields =
            [
                new FormFieldDef { Key = "purpose", Label = "Funding purpose", Kind = FormFieldKind.OneChoice, OptionsList = "funding-purposes", Default = 8.ToString(System.Globalization.CultureInfo.InvariantCulture), Required = "approval" },
                new FormFieldDef { Key = "approved", Label = "Approved amount", Kind = FormFieldKind.Money, IsSystem = true, Required = "approval", Help = "Less than claimed needs a note", Limits = new FormLimits { Min = 0.01m, NotMore = "rows-total:lines.amt" } },
            ] },
        ],
        Outcomes = [new() { Key = "paid", Label = "Paid", Result = FormResult.Done, Reach = FormOutcomeReach.System, Step = "payment", IsSystem = true }, new() { Key = "declined", Label = "Declined", Result = FormResult.Declined, Reach = FormOutcomeReach.Decline }, Withdrawn, Cancelled],
    };

    /// <summary>
    /// Has one approval step by the author's manager, whose decisions also include HandOn. Client
    /// is Never, so no client is set on this form. Both the approved and the declined outcomes are
    /// tied to the approval step. Many fields are SystemPart placeholders whose content comes from
    /// elsewhere: the linked report, the shifts the leave covers and the leave balances. The
    /// manager's matwork field shows only when the staff member chose "unsure" under the vol
    /// condition. It is then required at approval, which settles the at-work question the staff
    /// member left open.
    /// </summary>
    private static FormDefinitionBody LeaveBody()
    {
        // The vol condition controls atwork, injured, claim and cert directly. It also bounds
        // report, firstweek and matwork through `with { And = vol }`, so those three need both
        // their own atwork answer and vol. Changing the literal here changes all seven fields
        // together.
        var vol = Is("type", "11");
        // The bereavement keys come from the roster leave rules and are turned into an array for
        // the condition. Adding a key there brings rel, relwho and over into play for that leave
        // type with no change in this file. The rel options are also built from that class's
        // Relationships list, using each entry's Key and Label, so the two lists stay in step with
        // the roster rules.
        var bereavement = Is("type", Raldalio.Core.Roster.LeaveRequestRules.BereavementKeys.ToArray());
        // This condition applies when "Someone else" is chosen in the for field. It shows the
        // person field, which is required at submit, and the how field. If "Me" is chosen or the
        // field is left blank, both stay hidden.
        var other = Is("for", "other");
        return new FormDefinitionBody
        {
            Settings = new FormSettingsDef { Cancellation = true, Start = FormStart.Staff, Client = FormClientRule.Never, Prefix = "LVE", SystemRevision = 2 },
            Steps = [new FormStepDef { Key = "approval", Name = "Approval", Who = Who(FormWhoKind.AuthorsManager), TargetHours = 72, Decisions = [FormDecision.Approve, FormDecision.SendBack, FormDecision.Ask, FormDecision.Decline, FormDecision.HandOn] }],
            Sections =
            [
                new FormSectionDef { Key = "req", Title = "The leave", Fields =
                [
                    new FormFieldDef { Key = "for", Label = "Who is it for", Kind = FormFieldKind.OneChoice, IsSystem = true, Options = [new("me", "Me"), new("other", "Someone else")] },
                    new FormFieldDef { Key = "person", Label = "Who the leave is for", Kind = FormFieldKind.Person, IsSystem = true, Required = "submit", When = other,
                        Help = "Only people you can open are listed: in your teams and below your position." },
                    new FormFieldDef { Key = "how", Label = "How they asked", Kind = FormFieldKind.OneChoice, IsSystem = true, When = other,
                        Options = Opts("Phone call", "In person", "Text or email") },
                    new FormFieldDef { Key = "type", Label = "Leave type", Kind = FormFieldKind.OneChoice, IsSystem = true, Required = "submit", Detail = true, OptionsList = "leave-types" },
                    new FormFieldDef { Key = "atwork", Label = "Did it happen at work?", Kind = FormFieldKind.OneChoice, IsSystem = true, Required = "submit", When = vol,
                        Options = [new("yes", "Yes, at work"), new("no", "No, outside work"), new("unsure", "Not sure yet")],
                        Help = "At work means on shift, or travelling for work. Not sure yet: your manager will help." },
                    new FormFieldDef { Key = "injured", Label = "Date of the injury", Kind = FormFieldKind.Date, IsSystem = true, Required = "submit", When = vol, Half = true },
                    new FormFieldDef { Key = "report", Label = "Your accident report", Kind = FormFieldKind.SystemPart, IsSystem = true, When = Is("atwork", "yes") with { And = vol },
                        Text = "Your accident reports and client incident reports from the last 30 days, to link this leave to, or start one. It must be filed before the leave is approved." },
                    new FormFieldDef { Key = "rel", Label = "Relationship to the person who died", Kind = FormFieldKind.OneChoice, IsSystem = true, Required = "submit", When = bereavement,
                        Options = [.. Raldalio.Core.Roster.LeaveRequestRules.Relationships.Select(r => new FormOptionDef(r.Key, r.Label))],
                        Help = "The list follows the law's 3 day and 1 day groups, so the days are worked out for you." },
                    new FormFieldDef { Key = "relwho", Label = "Who were they to you", Kind = FormFieldKind.ShortText, IsSystem = true, Required = "submit", MaxLength = 200, When = Is("rel", "someone-else") with { And = bereavement } },
                    new FormFieldDef { Key = "span", Label = "Whole days or part of a day", Kind = FormFieldKind.OneChoice, IsSystem = true,
                        Options = [new("whole", "Whole days"), new("part", "Part of a day")] },
                    new FormFieldDef { Key = "start", Label = "Start", Kind = FormFieldKind.DateTime, IsSystem = true, Required = "submit", Detail = true, Half = true },
                    new FormFieldDef { Key = "end", Label = "End", Kind = FormFieldKind.DateTime, IsSystem = true, Required = "submit", Half = true },
                    new FormFieldDef { Key = "firstweek", Label = "The first week is paid as", Kind = FormFieldKind.OneChoice, IsSystem = true, Required = "submit", When = Is("atwork", "no") with { And = vol },
                        Options = [new("sick", "Sick leave"), new("unpaid", "Unpaid")],
                        Help = "We do not pay the first week of an injury outside work. ACC pays you from the second week once your claim is accepted." },
                    new FormFieldDef { Key = "over", Label = "Days over the allowance", Kind = FormFieldKind.OneChoice, IsSystem = true, When = bereavement,
                        Options = [new("annual", "Annual leave"), new("unpaid", "Unpaid bereavement leave")],
                        Help = "Only needed when the leave is longer than the days the relationship allows. The form splits it for you." },
                    new FormFieldDef { Key = "shifts", Label = "Shifts this leave covers", Kind = FormFieldKind.SystemPart, IsSystem = true,
                        Text = "Each rostered shift in the leave, and whether it comes off the roster or opens for cover" },
                    new FormFieldDef { Key = "bal", Label = "Leave available", Kind = FormFieldKind.SystemPart, IsSystem = true,
                        Text = "Your balances, what this leave uses, and what is left after it" },
                    new FormFieldDef { Key = "claim", Label = "ACC claim number", Kind = FormFieldKind.ShortText, IsSystem = true, MaxLength = 40, When = vol, Half = true,
                        Help = "Add it later if you do not have it yet." },
                    new FormFieldDef { Key = "cert", Label = "Medical certificate", Kind = FormFieldKind.Documents, IsSystem = true, When = vol,
                        Help = "The ACC medical certificate from your doctor. Add it later if you do not have it yet." },
                    new FormFieldDef { Key = "note", Label = "Note", Kind = FormFieldKind.LongText, Size = FormTextSize.Short, MaxLength = 500 },
                ] },
                new FormSectionDef { Key = "dec", Title = "Approval", Step = "approval", Fields =
                [
                    new FormFieldDef { Key = "matwork", Label = "Did it happen at work?", Kind = FormFieldKind.OneChoice, IsSystem = true, Required = "approval", When = Is("atwork", "unsure") with { And = vol },
                        Options = [new("yes", "Yes, at work"), new("no", "No, outside work")],
                        Help = "They were not sure. At work, the first week is paid by us at 80%; outside work, the first week is unpaid, as they did not choose sick leave." },
                    new FormFieldDef { Key = "mnote", Label = "Manager note", Kind = FormFieldKind.LongText },
                ] },
            ],
            Outcomes = [new() { Key = "approved", Label = "Approved", Result = FormResult.Done, Reach = FormOutcomeReach.Approve, Step = "approval" }, new() { Key = "declined", Label = "Declined", Result = FormResult.Declined, Reach = FormOutcomeReach.Decline, Step = "approval" }, Withdrawn, Cancelled],
        };
    }
}
