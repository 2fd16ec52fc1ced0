/*
 * Builds the definition bodies for three system forms: a leave cash-out form, a hazard assessment
 * form and a payroll information form, each returned as a new FormDefinitionBody. In the leave
 * form, the chosen leave type decides which amount field applies. Annual leave asks for weeks from
 * 0.2 to 1 in steps of 0.2, so 0.6 weeks is three days by the help text; alternative leave asks
 * for whole days from 1. Hazard questions get their key, store number and hazard-raising answer
 * from HazardQuestion, which turns the nullable result of HazardAssessmentRules.HazardOn into
 * "yes", "no" or null. WithSkips then rewrites a finished body so each question carries the
 * section keys its answer skips, so it must run only after every section is in place. The payroll
 * body shares one KiwiSaver condition between two fields and also defines how its invitation is
 * sent and worded.
 */
using Raldalio.Core.Plan;
namespace Raldalio.Core.Forms;

/// The system-supplied form types and the bodies they are delivered with.
public static partial class SystemForms
{
    /// The leave cash-out form: approved by the author's manager, then paid out by the pay run.
    /// Annual leave is asked for in weeks, alternative leave in days.
    static FormDefinitionBody LeavePayoutBody() => new()
    {
        Settings = new FormSettingsDef { Start = FormStart.Staff, Client = FormClientRule.Never, Prefix = "LPO", SystemRevision = 1 },
        Steps =
        [
            new FormStepDef { Key = "approval", Name = "Approval", Who = Who(FormWhoKind.AuthorsManager, null), TargetHours = 72, Decisions = [FormDecision.Approve, FormDecision.SendBack, FormDecision.Ask, FormDecision.Decline] },
            new FormStepDef { Key = SystemForms.Payroll, Name = "Paid out", Who = Who(FormWhoKind.System, "The pay run"), System = true }
        ],
        Sections =
        [
            new FormSectionDef { Key = "req", Title = "What you want cashed out", Fields =
            [
                new FormFieldDef { Key = "type", Label = "Leave to cash out", Kind = FormFieldKind.OneChoice, IsSystem = true, Required = "submit", Detail = true, Options = Opts("Annual leave", "Alternative leave") },
                new FormFieldDef { Key = "weeks", Label = "How much", Kind = FormFieldKind.Number, Unit = "weeks", IsSystem = true, Required = "submit", Detail = true, Half = true, Help = "0.2 weeks is a day of a five-day week.", Limits = new FormLimits { Min = 0.2m, Max = 1m, Step = 0.2m }, When = Is("type", "annual-leave") },
                new FormFieldDef { Key = "days", Label = "How many days", Kind = FormFieldKind.Number, Unit = "days", IsSystem = true, Required = "submit", Detail = true, Half = true, Limits = new FormLimits { Min = 1m, Step = 1m }, When = Is("type", "alternative-leave") },
                new FormFieldDef { Key = "bal", Label = "Leave available", Kind = FormFieldKind.SystemPart, IsSystem = true, Text = "Your balance now and after this cash-out, and for annual leave what is left to cash out this leave year" },
                new FormFieldDef { Key = "why", Label = "Reason", Kind = FormFieldKind.LongText, Size = FormTextSize.Short },
                new FormFieldDef { Key = "decl", Label = "", Kind = FormFieldKind.Acknowledgement, IsSystem = true, Required = "submit", Text = "I understand that the leave cashed out comes off my balance and cannot be taken as time off." } ] }
        ],
        Outcomes =
        [
            new FormOutcomeDef { Key = "paidout", Label = "Paid out", Result = FormResult.Done, Reach = FormOutcomeReach.System, Step = SystemForms.Payroll, IsSystem = true },
            new FormOutcomeDef { Key = "declined", Label = "Declined", Result = FormResult.Declined, Reach = FormOutcomeReach.Decline, Step = "approval" },
            Withdrawn
        ]
    };

    /// One hazard question, keyed by its number, with the answer that raises the hazard where the
    /// hazard rules give one.
    public static FormFieldDef HazardQuestion(int n, string text) =>
    new() { Key = $"q{n}", Label = text, Kind = FormFieldKind.Hazard, StoreId = n, HazardOn = HazardAssessmentRules.HazardOn(n) is { } o ? o ? "yes" : "no" : null };

    /// Sets on each hazard question the sections its answer skips, as the hazard rules give them;
    /// fields without such a rule are left as they are.
    public static FormDefinitionBody WithSkips(FormDefinitionBody body) => body with
    {
        Sections = [.. body.Sections.Select(s => s with
        {
            Fields = [.. s.Fields.Select(f =>
                f.StoreId is int q && HazardAssessmentRules.Skip(q) is (var on, var secs)
                    ? f with { Skips = new FormSkipDef { On = on ? "yes" : "no", Sections = [.. body.Sections.Where(x => x.StoreId is int i && secs.Contains(i)).Select(x => x.Key)] } }
                    : f)]
        })]
    };

    /// The hazard form's setup: the settings and the hazard sections, with their skips applied.
    static FormDefinitionBody HazardBody()
    {
        // The body is built in full before any skip is set, because WithSkips finds the sections a
        // question skips by searching this same Sections list. The hazard form starts from an
        // agreement and requires a client. Only Settings and Sections are set here, so no steps or
        // outcomes are given in this method. Each tuple pairs a number with the question text. The
        // numbers are not in running order across the sections, for example 1 and 18 in the first
        // and 2, 4, 5, 19 and 20 in the second, so a question's place in the list does not give
        // its number.
        var body = new FormDefinitionBody
        {
            Settings = new FormSettingsDef { Start = FormStart.Agreement, Client = FormClientRule.Required, Prefix = "HAZ" },
            Sections =
            [
                // The hazards, in five sections.
                HazardSection(1, "docs", "Documentation & Planning", "Personal information review and safety documentation", (1, "I have reviewed and updated client personal information and completed the risk and safety plan as required under the My Life Section on Raldalio."), (18, "Any issues related to clients safety, medical concerns, unsafe behaviours are documented and updated on Raldalio with a clear management plan.")),
                HazardSection(2, "access", "Access & Arrival", "Getting to and entering the property", (2, "There are specific instructions for staff to follow upon arrival at the client's house."), (4, "There are specific instructions for staff to park their vehicle at the client's home."), (5, "There are fall, trip and slip hazards when walking to a client's front door that staff need to be aware of."), (19, "The entrance and the premises have poor lighting."), (20, "All support will be based in the community, with no support session to be worked at the client's home.")),
                HazardSection(3, "inside", "Physical Environment", "Conditions inside the property", (7, "There are trip and slip hazards inside the house. For example, wet floors, ripped carpet or cords and other things across the floor."), (11, "The house / rooms are not well ventilated."), (12, "There are potential electrical and fire hazrds in the client's home i.e. frayed power cords, excessive hoarding of flammable material."), (13, "There are poor domestic hygiene issues in the house."), (14, "The house can can have extreme temperatures i.e. too hot or too cold."), (16, "The equipment or workspace on the property is unsafe or inadequate.")),
                HazardSection(4, "safety", "Safety & Security", "Personal safety and security concerns", (3, "There is poor cell phone coverage in the area where the support will be provided."), (8, "There are concerns due to illegal or gang related activity on the premises."), (9, "There are animals on the property."), (10, "Residents of the property smoke and vape inside the house.")),
                HazardSection(5, "service", "Service Delivery", "Equipment, communication, and support requirements", (15, "Support workers are required to use equipment in the house while providing support, including but not limted to a stove, air fryer, microwave, vaccum cleaner, hoist, shower chair, wheelchair etc."), (17, "There are issues that could it make it difficult to deliver the support appropriately, such as lack of privacy, language/communication barriers.")),
            ]
        };
        // WithSkips returns a changed copy through record `with` expressions and does not change
        // `body`, so only the returned value has the skips. For each field with a StoreId,
        // HazardAssessmentRules.Skip is asked for a rule. Fields with no rule come through
        // unchanged. With a rule the field gets a FormSkipDef whose On is "yes" or "no" from the
        // rule's flag. Its Sections are the keys of the sections whose StoreId is in the rule's
        // list, kept in body order. For example, a rule of (true, [3, 4]) gives On "yes" and the
        // keys of the sections numbered 3 and 4. A listed number that matches no section adds no
        // key, and no error is raised.
        return WithSkips(body);
    }

    /// The payroll information form as it is delivered: the review step, the person's details mapped
    /// onto their record, the documents asked for, the outcomes, the sending and its message templates.
    /// The KiwiSaver condition is shared by the fields only asked where it applies.
    static FormDefinitionBody PayrollBody()
    {
        // One condition object is built here and set as the When of both the KiwiSaver rate field
        // and the KS2 document field. Both are tied to the "ks" yes/no field having the value
        // "yes". Changing this one condition changes when both fields apply. Neither dependent
        // field is marked required, unlike the enrolment question itself.
        var kiwiSaver = Is("ks", "yes");
        // The payroll form has a single review step keyed SystemForms.Payroll. The "added" and
        // "nothired" outcomes name that key, so renaming the step key means updating those
        // outcomes too. The "revoked" outcome names no step and is reached by withdrawal. Most
        // fields set Maps, the name of the record detail the answer is written to. The "ird" and
        // "bacct" fields carry digit patterns, and their help text asks for a leading 0 when the
        // number is short. Sending gives a 7-day link, 90 days of keeping and the two sender
        // positions. Templates fill placeholders such as {tenant}, {link}, {expiry} and {code}.
        // There are four invitation variants, one for each case of available contact details, plus
        // a code text.
        var body = new FormDefinitionBody
        {
            Settings = new FormSettingsDef { Cancellation = false, Start = FormStart.NoLogin, Client = FormClientRule.Never, Prefix = "PAY", FiledByLabel = "Payroll Officer, Administration Assistant" },
            Steps = [new FormStepDef { Key = SystemForms.Payroll, Name = "Payroll review", Who = Who(FormWhoKind.Positions, "Payroll Officer"), TargetHours = 48, Decisions = [FormDecision.Approve, FormDecision.SendBack, FormDecision.Decline] }],
            Sections =
            [
                new FormSectionDef { Key = "you", Title = "About you", Fields =
                [
                    new FormFieldDef { Key = "legal", Label = "Legal name", Kind = FormFieldKind.ShortText, IsSystem = true, Required = "submit", Maps = "Legal name", Half = true },
                    new FormFieldDef { Key = "pref", Label = "Preferred name", Kind = FormFieldKind.ShortText, MaxLength = 40, IsSystem = true, Maps = "Preferred name", Half = true },
                    new FormFieldDef { Key = "dob", Label = "Date of birth", Kind = FormFieldKind.Date, IsSystem = true, Required = "submit", Maps = "Date of birth", Half = true, Limits = new() { Latest = "today" } },
                    new FormFieldDef { Key = "mobile", Label = "Mobile", Kind = FormFieldKind.ShortText, IsSystem = true, Maps = "Mobile", Half = true },
                    new FormFieldDef { Key = "email", Label = "Personal email", Kind = FormFieldKind.ShortText, IsSystem = true, Maps = "Personal email" },
                    new FormFieldDef { Key = "addr", Label = "Home address", Kind = FormFieldKind.ShortText, IsSystem = true, Required = "submit", Maps = "Home address" },
                    new FormFieldDef { Key = "imm", Label = "Immigration status", Kind = FormFieldKind.OneChoice, IsSystem = true, Required = "submit", Maps = "Immigration status", Options = Opts("NZ citizen", "Permanent resident", "Work visa", "Student visa", "Partner visa", "Other visa") },
                    new FormFieldDef { Key = "lang", Label = "Languages", Kind = FormFieldKind.SeveralChoices, OptionsList = "languages", IsSystem = true, Maps = "Languages" },
                    new FormFieldDef { Key = "eth", Label = "Ethnicity", Kind = FormFieldKind.SeveralChoices, OptionsList = "ethnicities", IsSystem = true, Maps = "Ethnicity" } ] },
                new FormSectionDef { Key = "tax", Title = "Tax and KiwiSaver", Fields =
                [
                    new FormFieldDef { Key = "ird", Label = "IRD number", Kind = FormFieldKind.ShortText, Format = "000-000-000", Help = "If your number is less than nine digits, enter a 0 at the start", IsSystem = true, Required = "submit", Maps = "IRD number", Half = true },
                    new FormFieldDef { Key = "code", Label = "Tax code", Kind = FormFieldKind.OneChoice, IsSystem = true, Required = "submit", Maps = "Tax code", Half = true, Options = Opts("M", "M SL", "ME", "ME SL", "S", "SH", "ST", "SA", "ND") },
                    new FormFieldDef { Key = "ks", Label = "Enrolled in KiwiSaver", Kind = FormFieldKind.YesNo, IsSystem = true, Required = "submit", Maps = "KiwiSaver", Half = true },
                    new FormFieldDef { Key = "ksrate", Label = "KiwiSaver rate", Kind = FormFieldKind.OneChoice, IsSystem = true, Maps = "KiwiSaver rate", When = kiwiSaver, Half = true, Options = Opts("3%", "4%", "6%", "8%", "10%") } ] },
                new FormSectionDef { Key = "bank", Title = "Bank account", Fields =
                [
                    new FormFieldDef { Key = "bname", Label = "Bank Account Name", Kind = FormFieldKind.ShortText, IsSystem = true, Maps = "Account name", Half = true },
                    new FormFieldDef { Key = "bacct", Label = "Account number", Kind = FormFieldKind.ShortText, Format = "00-0000-0000000-000", Help = "If the last part of your number is two digits, enter a 0 at the start", IsSystem = true, Required = "submit", Maps = "Bank account", Half = true } ] },
                new FormSectionDef { Key = "nok", Title = "Next of kin", Fields =
                [
                    new FormFieldDef { Key = "nokname", Label = "Name", Kind = FormFieldKind.ShortText, IsSystem = true, Maps = "Next of kin name", Half = true },
                    new FormFieldDef { Key = "nokphone", Label = "Phone", Kind = FormFieldKind.ShortText, IsSystem = true, Maps = "Next of kin phone", Half = true } ] },
                new FormSectionDef { Key = "docs", Title = "Documents", Fields =
                [
                    new FormFieldDef { Key = "ir330", Label = "IR330 tax code declaration", Kind = FormFieldKind.Documents, IsSystem = true, Required = "submit" },
                    new FormFieldDef { Key = "ks2", Label = "KS2 KiwiSaver deduction form", Kind = FormFieldKind.Documents, IsSystem = true, When = kiwiSaver },
                    new FormFieldDef { Key = "proof", Label = "Proof of bank account", Kind = FormFieldKind.Documents, IsSystem = true, Required = "submit" },
                    new FormFieldDef { Key = "passport", Label = "Passport or visa", Kind = FormFieldKind.Documents, IsSystem = true, Required = "submit" } ] }
            ],
            Outcomes =
            [
                new FormOutcomeDef { Key = "added", Label = "Staff member added", Result = FormResult.Done, Reach = FormOutcomeReach.Approve, Step = SystemForms.Payroll, IsSystem = true },
                new FormOutcomeDef { Key = "nothired", Label = "Not hired", Result = FormResult.Declined, Reach = FormOutcomeReach.Decline, Step = SystemForms.Payroll },
                new FormOutcomeDef { Key = "revoked", Label = "Revoked", Result = FormResult.Withdrawn, Reach = FormOutcomeReach.Withdraw, IsSystem = true }
            ],
            Sending = new FormSendingDef
            {
                LinkDays = 7,
                Code = "Text, with email if there is no mobile",
                KeepDays = 90,
                Senders = ["Payroll Officer", "Administration Assistant"],
                Privacy = "We collect this information to set up your employment and pay. It is held securely and used only for that. You can ask to see or correct it at any time."
            },
            Templates =
            [
                new FormMessageTemplateDef { Key = "invEmail", Name = "Invitation email", Channel = "Email", Subject = "{tenant}: your payroll information form", Body = "Kia ora {first name},\n\nPlease fill in your payroll information before you start with {tenant}. The link works for {expiry}.\n\n{link}\n\nWe will text a code to {mobile} when you open it.\n\n{sender}" },
                new FormMessageTemplateDef { Key = "invText", Name = "Invitation text", Channel = "Text", Body = "{tenant}: please fill in your payroll information form. We have emailed you the link. {sender}" },
                new FormMessageTemplateDef { Key = "invEmailOnly", Name = "Invitation email, no mobile", Channel = "Email", Subject = "{tenant}: your payroll information form", Body = "Kia ora {first name},\n\nPlease fill in your payroll information before you start with {tenant}. The link works for {expiry}.\n\n{link}\n\nWe will email you a code when you open it.\n\n{sender}" },
                new FormMessageTemplateDef { Key = "invTextOnly", Name = "Invitation text, no email", Channel = "Text", Body = "{tenant}: please fill in your payroll information before you start. The link works for {expiry}: {link} We will text you a code when you open it. {sender}" },
                new FormMessageTemplateDef { Key = "code", Name = "Code text", Channel = "Text", Body = "Your {tenant} code is {code}. It works for 10 minutes." }
            ]
        };
        // The payroll body is returned as built, with no WithSkips pass. This differs from the
        // hazard body, because none of its fields are hazard questions with skip rules.
        return body;
    }
}
