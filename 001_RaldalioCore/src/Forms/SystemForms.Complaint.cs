/*
 * Builds the complaint form as plain data, in two revisions that share the prefix "CMP", the
 * sending settings and the invitation templates. ComplaintBody is revision 2, with three steps
 * (acknowledge, investigate, communicate), each owning one section. ComplaintFirstDesign is
 * revision 1, with one investigation step that holds everything after the complaint itself. Small
 * helpers at the end build the repeated pieces: option lists through Opts and Slug, step assignees
 * through Who, the withdrawn and cancelled outcomes, and the Full decision list. IsSystem and
 * HoldOf look up the All collection by exact key, and HoldOf gives null when no entry matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Forms;

/// <summary>
/// The forms this system provides and maintains.
/// </summary>
public static partial class SystemForms
{
    /// <summary>
    /// A complaint: we acknowledge it, we investigate it, we tell the person what we found.
    /// </summary>
    private static FormDefinitionBody ComplaintBody() => new()
    {
        Settings = new()
        {
            Cancellation = false,
            Start = FormStart.Staff,
            Client = FormClientRule.Optional,
            Prefix = "CMP",
            FiledByLabel = "Anyone, or sent to the person complaining",
            SystemRevision = 2,
        },
        Steps =
        [
            new()
            {
                // The steps run in the order listed, and each offers every decision in Full
                // (approve, send back, ask, hand on) to the senior management band. Target hours
                // are 168 (7 days) to acknowledge, 336 (14 days) to investigate and 72 (3 days) to
                // report the outcome, so a complaint that meets every target closes within 576
                // hours, or 24 days. The investigation reuses the key ComplaintStep, the same key
                // as the single step in ComplaintFirstDesign, so both revisions name that step
                // alike. ApproveWord is the approval wording each step uses.
                Key = ComplaintAcknowledge, Name = "Acknowledgement",
                Who = Who(FormWhoKind.SeniorManagementBand), TargetHours = 168,
                Decisions = Full, ApproveWord = "Acknowledged",
            },
            new()
            {
                Key = ComplaintStep, Name = "Investigation",
                Who = Who(FormWhoKind.SeniorManagementBand), TargetHours = 336,
                Decisions = Full, ApproveWord = "Investigated",
            },
            new()
            {
                Key = ComplaintCommunicate, Name = "Communication of the outcome",
                Who = Who(FormWhoKind.SeniorManagementBand), TargetHours = 72,
                Decisions = Full, ApproveWord = "Resolve",
            },
        ],
        Sections =
        [
            new()
            {
                // Required holds either "submit", meaning the field must be filled when the form
                // is filed, or a step's key, meaning it must be filled by that step. Each later
                // section carries Step so its fields belong to one step. Option keys come from
                // Slug. "Whānau or family" lower-cases to "whānau or family", and since ā counts
                // as a letter only the spaces turn into hyphens, giving "whānau-or-family".
                // "Partly upheld" likewise becomes "partly-upheld". The date fields carry a Latest
                // limit of "today". The single outcome, "resolved", is reached by approving
                // ComplaintCommunicate, not the investigation.
                Key = Complaint, Title = "The complaint",
                Fields =
                [
                    new() { Key = "source", Label = "Who is the complaint from", Kind = FormFieldKind.OneChoice, IsSystem = true,
                        Required = "submit",
                        Options = Opts("Client", "Whānau or family", "Funder", "Staff", "Member of the public", "Other") },
                    new() { Key = "name", Label = "Name", Kind = FormFieldKind.ShortText, MaxLength = 120,
                        Required = "submit", Half = true },
                    new() { Key = "contact", Label = "Phone or email", Kind = FormFieldKind.ShortText, MaxLength = 120,
                        Half = true, Help = "How we reach you about it" },
                    new() { Key = "received", Label = "Date the complaint was made", Kind = FormFieldKind.Date, IsSystem = true,
                        Half = true, Help = "Leave it empty for today",
                        Limits = new FormLimits { Latest = "today" } },
                    new() { Key = "client", Label = "Client", Kind = FormFieldKind.Client, IsSystem = true,
                        Help = "If it is about a client's support", Half = true },
                    new() { Key = "issue", Label = "What it is about", Kind = FormFieldKind.ShortText, MaxLength = 120, IsSystem = true,
                        Required = "submit", Detail = true, Help = "In a line" },
                    new() { Key = "what", Label = "What happened", Kind = FormFieldKind.LongText, Size = FormTextSize.Fill,
                        Required = "submit" },
                    new() { Key = "want", Label = "What would put it right", Kind = FormFieldKind.LongText, Size = FormTextSize.Medium },
                    new() { Key = "files", Label = "Files", Kind = FormFieldKind.Documents, Help = "Anything that helps explain it" },
                ],
            },
            new()
            {
                Key = "ack", Title = "Acknowledgement", Step = ComplaintAcknowledge,
                Fields =
                [
                    new() { Key = "acked", Label = "Acknowledged on", Kind = FormFieldKind.Date, Required = ComplaintAcknowledge,
                        Half = true, Help = "When the person was told it was received",
                        Limits = new FormLimits { Latest = "today" } },
                    new() { Key = "ackhow", Label = "How", Kind = FormFieldKind.OneChoice, Required = ComplaintAcknowledge, Half = true,
                        Options = Opts("Email", "Letter", "Phone", "Text", "In person") },
                    new() { Key = "acknote", Label = "What they were told", Kind = FormFieldKind.LongText,
                        Size = FormTextSize.Short, Help = "Who is looking into it and when to expect an answer" },
                ],
            },
            new()
            {
                Key = "inv", Title = "Investigation", Step = ComplaintStep,
                Fields =
                [
                    new() { Key = "found", Label = "What we found", Kind = FormFieldKind.LongText, Required = ComplaintStep },
                    new() { Key = "upheld", Label = "Upheld", Kind = FormFieldKind.OneChoice, IsSystem = true,
                        Required = ComplaintStep, Half = true,
                        Options = Opts("Upheld", "Partly upheld", "Not upheld") },
                    new() { Key = "outcome", Label = "Outcome", Kind = FormFieldKind.LongText, Size = FormTextSize.Short,
                        IsSystem = true, Required = ComplaintStep, Help = "What was done about it" },
                    new() { Key = "learning", Label = "Learning", Kind = FormFieldKind.LongText, Size = FormTextSize.Short,
                        IsSystem = true, Help = "What changes because of it, for the Governance register" },
                ],
            },
            new()
            {
                Key = "told", Title = "Communication of the outcome", Step = ComplaintCommunicate,
                Fields =
                [
                    new() { Key = "toldon", Label = "Told on", Kind = FormFieldKind.Date, Required = ComplaintCommunicate,
                        Half = true, Help = "When the person was told the outcome",
                        Limits = new FormLimits { Latest = "today" } },
                    new() { Key = "toldhow", Label = "How", Kind = FormFieldKind.OneChoice, Required = ComplaintCommunicate, Half = true,
                        Options = Opts("Letter", "Email", "Phone", "In person", "Text") },
                    new() { Key = "toldwhat", Label = "What they were told", Kind = FormFieldKind.LongText, Size = FormTextSize.Short },
                    new() { Key = "toldletter", Label = "Copy of the letter or email", Kind = FormFieldKind.Documents },
                ],
            },
        ],
        Outcomes =
        [
            new() { Key = "resolved", Label = "Resolved", Result = FormResult.Done, Reach = FormOutcomeReach.Approve,
                Step = ComplaintCommunicate, IsSystem = true },
            Withdrawn,
        ],
        Sending = new()
        {
            LinkDays = 14,
            Code = "Text, with email if there is no mobile",
            KeepDays = 90,
            Privacy = "We collect this to look into your complaint. It is read only by the people who look into it, kept securely, and used for nothing else. You can ask to see or correct it at any time.",
            Senders = ["General manager band"],
        },
        Templates =
        [
            new() { Key = "invEmail", Name = "Invitation email", Channel = "Email",
                Subject = "{tenant}: your complaint form",
                Body = "Kia ora {first name},\n\nThank you for raising this with {tenant}. Please tell us what happened using this form. The link works for {expiry}.\n\n{link}\n\nWe will text a code to {mobile} when you open it.\n\n{sender}" },
            new() { Key = "invText", Name = "Invitation text", Channel = "Text",
                Body = "{tenant}: we have emailed you a link to our complaint form. {sender}" },
            new() { Key = "invEmailOnly", Name = "Invitation email, no mobile", Channel = "Email",
                Subject = "{tenant}: your complaint form",
                Body = "Kia ora {first name},\n\nThank you for raising this with {tenant}. Please tell us what happened using this form. The link works for {expiry}.\n\n{link}\n\nWe will email you a code when you open it.\n\n{sender}" },
            new() { Key = "invTextOnly", Name = "Invitation text, no email", Channel = "Text",
                Body = "{tenant}: thank you for raising this with us. Please tell us what happened using our form, which works for {expiry}: {link} We will text you a code when you open it. {sender}" },
            new() { Key = "code", Name = "Code text", Channel = "Text",
                Body = "Your {tenant} code is {code}. It works for 10 minutes." },
        ],
    };

    /// <summary>
    /// A complaint as it was first designed: one step for the whole investigation and a
    /// toggle for whether the person was told.
    /// </summary>
    public static FormDefinitionBody ComplaintFirstDesign() => new()
    {
        Settings = new()
        {
            Cancellation = false,
            Start = FormStart.Staff,
            Client = FormClientRule.Optional,
            Prefix = "CMP",
            FiledByLabel = "Anyone, or sent to the person complaining",
            SystemRevision = 1,
        },
        Steps =
        [
            new()
            {
                // The first design has one step with a 120-hour target (5 days) and no
                // ApproveWord. Its approval is the point where the "resolved" outcome is reached,
                // since that outcome's Step is ComplaintStep here. The acknowledgement date sits
                // inside the investigation section and is not required. Whether the person heard
                // the outcome is a required YesNo field, "toldoutcome", rather than a step of its
                // own. Revision 2 replaces these with the "ack" and "told" sections, which record
                // the date, method and wording.
                Key = ComplaintStep, Name = "Investigation",
                Who = Who(FormWhoKind.SeniorManagementBand), TargetHours = 120,
                Decisions = Full,
            },
        ],
        Sections =
        [
            new()
            {
                // The field keys, kinds, labels and options in this section match the complaint
                // section of ComplaintBody one for one. A filed complaint's opening answers
                // therefore use the same keys under either revision, and only the sections after
                // it differ. The source options are built through Opts from the same six labels,
                // so they produce the same slugs in both designs.
                Key = Complaint, Title = "The complaint",
                Fields =
                [
                    new() { Key = "source", Label = "Who is the complaint from", Kind = FormFieldKind.OneChoice, IsSystem = true,
                        Required = "submit",
                        Options = Opts("Client", "Whānau or family", "Funder", "Staff", "Member of the public", "Other") },
                    new() { Key = "name", Label = "Name", Kind = FormFieldKind.ShortText, MaxLength = 120,
                        Required = "submit", Half = true },
                    new() { Key = "contact", Label = "Phone or email", Kind = FormFieldKind.ShortText, MaxLength = 120,
                        Half = true, Help = "How we reach you about it" },
                    new() { Key = "received", Label = "Date the complaint was made", Kind = FormFieldKind.Date, IsSystem = true,
                        Half = true, Help = "Leave it empty for today",
                        Limits = new FormLimits { Latest = "today" } },
                    new() { Key = "client", Label = "Client", Kind = FormFieldKind.Client, IsSystem = true,
                        Help = "If it is about a client's support", Half = true },
                    new() { Key = "issue", Label = "What it is about", Kind = FormFieldKind.ShortText, MaxLength = 120, IsSystem = true,
                        Required = "submit", Detail = true, Help = "In a line" },
                    new() { Key = "what", Label = "What happened", Kind = FormFieldKind.LongText, Size = FormTextSize.Fill,
                        Required = "submit" },
                    new() { Key = "want", Label = "What would put it right", Kind = FormFieldKind.LongText, Size = FormTextSize.Medium },
                    new() { Key = "files", Label = "Files", Kind = FormFieldKind.Documents, Help = "Anything that helps explain it" },
                ],
            },
            new()
            {
                Key = "inv", Title = "Investigation", Step = ComplaintStep,
                Fields =
                [
                    new() { Key = "acked", Label = "Acknowledged on", Kind = FormFieldKind.Date,
                        Half = true, Help = "When the person was told it was received",
                        Limits = new FormLimits { Latest = "today" } },
                    new() { Key = "found", Label = "What we found", Kind = FormFieldKind.LongText, Required = ComplaintStep },
                    new() { Key = "upheld", Label = "Upheld", Kind = FormFieldKind.OneChoice, IsSystem = true,
                        Required = ComplaintStep, Half = true,
                        Options = Opts("Upheld", "Partly upheld", "Not upheld") },
                    new() { Key = "outcome", Label = "Outcome", Kind = FormFieldKind.LongText, Size = FormTextSize.Short,
                        IsSystem = true, Required = ComplaintStep, Help = "What was done about it" },
                    new() { Key = "learning", Label = "Learning", Kind = FormFieldKind.LongText, Size = FormTextSize.Short,
                        IsSystem = true, Help = "What changes because of it, for the Governance register" },
                    new() { Key = "toldoutcome", Label = "The person was told the outcome", Kind = FormFieldKind.YesNo,
                        Required = ComplaintStep, Half = true },
                ],
            },
        ],
        Outcomes =
        [
            new() { Key = "resolved", Label = "Resolved", Result = FormResult.Done, Reach = FormOutcomeReach.Approve,
                Step = ComplaintStep, IsSystem = true },
            Withdrawn,
        ],
        Sending = new()
        {
            LinkDays = 14,
            Code = "Text, with email if there is no mobile",
            KeepDays = 90,
            Privacy = "We collect this to look into your complaint. It is read only by the people who look into it, kept securely, and used for nothing else. You can ask to see or correct it at any time.",
            Senders = ["General manager band"],
        },
        Templates =
        [
            new() { Key = "invEmail", Name = "Invitation email", Channel = "Email",
                Subject = "{tenant}: your complaint form",
                Body = "Kia ora {first name},\n\nThank you for raising this with {tenant}. Please tell us what happened using this form. The link works for {expiry}.\n\n{link}\n\nWe will text a code to {mobile} when you open it.\n\n{sender}" },
            new() { Key = "invText", Name = "Invitation text", Channel = "Text",
                Body = "{tenant}: we have emailed you a link to our complaint form. {sender}" },
            new() { Key = "invEmailOnly", Name = "Invitation email, no mobile", Channel = "Email",
                Subject = "{tenant}: your complaint form",
                Body = "Kia ora {first name},\n\nThank you for raising this with {tenant}. Please tell us what happened using this form. The link works for {expiry}.\n\n{link}\n\nWe will email you a code when you open it.\n\n{sender}" },
            new() { Key = "invTextOnly", Name = "Invitation text, no email", Channel = "Text",
                Body = "{tenant}: thank you for raising this with us. Please tell us what happened using our form, which works for {expiry}: {link} We will text you a code when you open it. {sender}" },
            new() { Key = "code", Name = "Code text", Channel = "Text",
                Body = "Your {tenant} code is {code}. It works for 10 minutes." },
        ],
    };

    /// <summary>True of a key this system maintains.</summary>
    public static bool IsSystem(string key) => All.Any(s => s.Key == key);

    /// <summary>
    /// What it does to the record -- the rule the editor is kept to. Null for a form that
    /// has none.
    /// </summary>
    public static string? HoldOf(string key) => All.FirstOrDefault(s => s.Key == key)?.Hold;

    /// <summary>OneChoice options; the label is what is shown, the key is its slug.</summary>
    static List<FormOptionDef> Opts(params string[] labels) =>
        [.. labels.Select(l => new FormOptionDef(Slug(l), l))];

    /// <summary>
    /// An option's own key: the label in lower case, every character that is not a letter
    /// or a digit becoming a hyphen, so "didn't" and "didn’t" -- the same word, separated
    /// with the two different marks a keyboard can type for one apostrophe -- come out as
    /// the same key, written down once instead of very nearly.
    /// </summary>
    public static string Slug(string label) =>
        string.Join('-', new string([.. label.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '-')])
            .Split('-', StringSplitOptions.RemoveEmptyEntries));

    /// <summary>
    /// Builds a condition that matches when the named field holds one of the listed values. The
    /// params array is spread into a new collection, so passing no values gives an empty Values
    /// list rather than null.
    /// </summary>
    static FormCondition Is(string field, params string[] values) => new() { Field = field, Values = [.. values] };
    /// <summary>
    /// Builds a condition on the field alone. Any set to true matches a field that has any answer
    /// at all, whatever its value.
    /// </summary>
    static FormCondition Answered(string field) => new() { Field = field, Any = true };
    /// <summary>
    /// Label defaults to null, so the steps here pass only a kind and leave the assignee's label
    /// unset. A caller can add a label when the kind alone does not name who acts.
    /// </summary>
    static FormWho Who(FormWhoKind kind, string? label = null) => new() { Kind = kind, Label = label };

    /// <summary>
    /// An expression-bodied property, so every read builds a new outcome object. ComplaintBody and
    /// ComplaintFirstDesign each hold their own instance, and changing one does not touch the
    /// other. Its Reach is Withdraw and its Result is Withdrawn, and it is marked as a system
    /// outcome.
    /// </summary>
    static FormOutcomeDef Withdrawn => new()
        { Key = "withdrawn", Label = "Withdrawn", Result = FormResult.Withdrawn, Reach = FormOutcomeReach.Withdraw, IsSystem = true };

    /// <summary>
    /// Built fresh on each read in the same way as Withdrawn, with Reach Cancel and Result
    /// Cancelled. Neither complaint design lists it among its outcomes, and both set Cancellation
    /// to false in their settings.
    /// </summary>
    static FormOutcomeDef Cancelled => new()
        { Key = "cancelled", Label = "Cancelled", Result = FormResult.Cancelled, Reach = FormOutcomeReach.Cancel, IsSystem = true };

    /// <summary>Every decision a step can offer.</summary>
    static List<FormDecision> Full => [FormDecision.Approve, FormDecision.SendBack, FormDecision.Ask, FormDecision.HandOn];
}
