/*
 * Describes the incident form entirely as data: IncidentFirstDesign returns a body holding
 * settings, two steps, three sections of fields, level timings, outcomes and suggestions. The step
 * keys IncidentReview and IncidentSignOff tie these parts together. They appear in the steps
 * themselves, in the Step of the supervisor and sign-off sections, in Required on the review
 * fields, and in the DueHours, Actors and Skips tables. Levels names the "nature" scale field, so
 * the level chosen there decides each step's deadline, who is told, and who is alerted when a step
 * runs late. Two further properties hold a pair of service values and a table from keys to
 * induction topic names.
 */
using System.Collections.Generic;

namespace Raldalio.Core.Forms;

/// <summary>
/// The incident form, stored as a designed form instead of as one fixed
/// C# class. Staff write it, and a supervisor goes over it and adds their
/// part, before a senior signs it off.
/// </summary>
public static partial class SystemForms
{
    /// <summary>
    /// Each call builds a new definition, so callers can change their copy without affecting the
    /// next one. Fields with Required = "submit" must be filled when staff submit, while those with
    /// Required = IncidentReview become required only at the supervisor's step. The type keys used
    /// in Minimums and in the Suggestions' Is conditions must match the keys the type options
    /// carry. For example, with type Death of client, Minimums puts the floor at critical, which
    /// gives review 2 hours and sign-off 24, flags the form urgent, and sends overdue alerts to the
    /// senior band.
    /// </summary>
    public static FormDefinitionBody IncidentFirstDesign() => new()
    {
        Settings = new()
        {
            Cancellation = false,
            Start = FormStart.Staff,
            Client = FormClientRule.Optional,
            Prefix = "INC",
            OnClientProfile = true,
        },
        // Step one is the supervisor's part: complete, and over to the
        // second step. Step two is the senior's part and does the signing
        // off.
        Steps = new()
        {
            new() { Key = IncidentReview, Name = "Supervisor's part",
                Who = Who(FormWhoKind.ClientsTeamLeader, null), Decisions = Full,
                TargetHours = 72 },
            new() { Key = IncidentSignOff, Name = "Sign-off",
                Who = Who(FormWhoKind.SeniorManagementBand, null),
                Decisions = [FormDecision.Approve, FormDecision.SendBack, FormDecision.Ask],
                TargetHours = 120 },
        },
        Sections =
        [
            new() { Key = "staff", Title = "To be completed by Staff Involved", Fields =
            [
                new() { Key = "client", Label = "Client", Kind = FormFieldKind.Client, IsSystem = true,
                    Help = "If a client was involved", Half = true },
                new() { Key = "date", Label = "Date of incident", Kind = FormFieldKind.Date, IsSystem = true, Required = "submit", Half = true,
                    Limits = new() { Latest = "today" } },
                new() { Key = "start", Label = "Start time", Kind = FormFieldKind.Time, Half = true },
                new() { Key = "end", Label = "End time", Kind = FormFieldKind.Time, Half = true },
                new() { Key = "where", Label = "Where it happened", Kind = FormFieldKind.MeetingPlace, IsSystem = true, Required = "submit" },
                new() { Key = "type", Label = "Type of incident", Kind = FormFieldKind.OneChoice,
                    Options = Opts(["Injury", "Aggression", "Epileptic seizure", "Socially offensive behaviour",
                        "Verbal abuse", "Self harm", "Medication error", "Physical assault", "Sexual assault",
                        "Abuse", "Hospital admission", "Theft", "Police arrest", "Death of client", "Fire"]),
                    Required = "submit", Detail = true },
                // The worst level of what the incident caused; some types
                // set a level it can never be below.
                new() { Key = "nature", Label = "Level", Kind = FormFieldKind.Scale, IsSystem = true, Derived = true,
                    Help = "The worst level of what it caused. A reviewer can raise it, never lower it.",
                    ScaleLevels =
                    [
                        new() { Key = "minor", Name = "Minor",
                            Note = "No injury or a scratch. Nothing broken. No change to the day's plan." },
                        new() { Key = "moderate", Name = "Moderate",
                            Note = "First aid, or damage that needs a repair. The day's plan changed." },
                        new() { Key = "major", Name = "Major",
                            Note = "A doctor or hospital, or damage over $1,000, or police called.", Serious = true },
                        new() { Key = "critical", Name = "Critical",
                            Note = "A life at risk, a hospital admission, or someone missing.", Serious = true },
                    ],
                    Minimums = new("type",
                    [
                        new("sexual-assault", "major"),
                        new("hospital-admission", "major"),
                        new("death-of-client", "critical"),
                    ]) },
                new() { Key = "others", Label = "Other people involved",
                    Kind = FormFieldKind.LongText, Size = FormTextSize.Short,
                    MaxLength = 300, Help = "Names, or none" },
                new() { Key = "caused", Label = "What it caused", Kind = FormFieldKind.Consequences,
                    IsSystem = true, Required = "submit", Detail = true },
                new() { Key = "before", Label = "Events before the incident",
                    Kind = FormFieldKind.LongText, Size = FormTextSize.Medium },
                new() { Key = "desc", Label = "Describe the incident", Kind = FormFieldKind.LongText, Size = FormTextSize.Fill, Required = "submit" },
                new() { Key = "acts", Label = "Actions taken", Kind = FormFieldKind.LongText, Size = FormTextSize.Medium, Required = "submit" },
            ] },
            new() { Key = "sup", Title = "To be completed by Supervisors",
                Step = IncidentReview, Fields =
            [
                new() { Key = "guide", Label = "Safety plan followed", Kind = FormFieldKind.YesNo, Half = true },
                new() { Key = "family", Label = "Family contacted", Kind = FormFieldKind.YesNo,
                    Required = IncidentReview, Half = true },
                new() { Key = "famdate", Label = "Date family was contacted", Kind = FormFieldKind.Date,
                    When = Is("family", "yes"), Half = true },
                new() { Key = "fammember", Label = "What family member was contacted",
                    Kind = FormFieldKind.ShortText, MaxLength = 80,
                    When = Is("family", "yes"), Half = true },
                new() { Key = "famc", Label = "Family comments", Kind = FormFieldKind.LongText,
                    Required = IncidentReview,
                    LabelWhen = new("family", "no", "Why was family not contacted") },
                new() { Key = "plan", Label = "Relevant plan", Kind = FormFieldKind.LongText,
                    OfferClientPlans = true },
                new() { Key = "debrief", Label = "Date of debrief", Kind = FormFieldKind.Date, Half = true },
                new() { Key = "further", Label = "Further action required", Kind = FormFieldKind.YesNo, Half = true },
                new() { Key = "furtherc", Label = "Further action comments", Kind = FormFieldKind.LongText },
                new() { Key = "supc", Label = "Supervisor's comments", Kind = FormFieldKind.LongText, Required = IncidentReview },
            ] },
            new() { Key = "sen", Title = "Sign-off", Step = IncidentSignOff, Fields =
            [
                new() { Key = "senc", Label = "Comments", Kind = FormFieldKind.LongText },
            ] },
        ],
        Levels = new()
        {
            Field = "nature",
            Timings = new()
            {
                ["critical"] = new()
                {
                    DueHours = new()
                    {
                        [IncidentReview] = 2,
                        [IncidentSignOff] = 24,
                    },
                    Urgent = true,
                    Told =
                    [
                        Who(FormWhoKind.ClientsTeamLeader, null),
                        Who(FormWhoKind.SeniorManagementBand, null),
                    ],
                    Overdue = Who(FormWhoKind.SeniorManagementBand, null),
                },
                ["major"] = new()
                {
                    DueHours = new()
                    {
                        [IncidentReview] = 24,
                        [IncidentSignOff] = 48,
                    },
                    Urgent = true,
                    Told =
                    [
                        Who(FormWhoKind.ClientsTeamLeader, null),
                        Who(FormWhoKind.SeniorManagementBand, null),
                    ],
                    Overdue = Who(FormWhoKind.SeniorManagementBand, null),
                },
                ["moderate"] = new()
                {
                    DueHours = new()
                    {
                        [IncidentReview] = 72,
                        [IncidentSignOff] = 120,
                    },
                    Actors = new()
                    {
                        [IncidentSignOff] = Who(FormWhoKind.Positions, "Service Manager"),
                    },
                    Told = [Who(FormWhoKind.ClientsTeamLeader, null)],
                    Overdue = Who(FormWhoKind.AuthorsManager, null),
                },
                ["minor"] = new()
                {
                    DueHours = new()
                    {
                        [IncidentReview] = 120,
                    },
                    Told = [Who(FormWhoKind.ClientsTeamLeader, null)],
                    Overdue = Who(FormWhoKind.AuthorsManager, null),
                    Skips = [IncidentSignOff],
                },
            },
        },
        Outcomes = [new() { Key = "closed", Label = "Closed", Result = FormResult.Done, Reach = FormOutcomeReach.Approve }, Withdrawn],
        // The behaviour support plan review and the staff debrief are
        // suggested for aggression only.
        Suggestions =
        [
            new() { Key = "bsp", What = "Review the behaviour support plan",
                When = Is("type", "aggression"),
                Who = Who(FormWhoKind.ClientsTeamLeader, null), DueDays = 7 },
            new() { Key = "debrief", What = "Staff debrief",
                When = Is("type", "aggression"),
                Who = Who(FormWhoKind.ClientsTeamLeader, null), DueDays = 2, Must = true },
        ],
    };

    /// <summary>
    /// Each read returns a new two-element array holding Sil and Quavavan. A caller that changes
    /// the array it gets back does not affect later reads.
    /// </summary>
    private static string[] CommunityServices => [Sil, Quavavan];

    /// <summary>
    /// Each read builds a new dictionary, so edits a caller makes to the returned table do not
    /// carry over to later reads. Keys are lower-case, and each value is a list drawn from five
    /// topic names: Code of Conduct, Escalation and handover, Documentation, Client rights in
    /// action, and Complaints process. Topics repeat across keys. Only coreapplication lists all
    /// five, and communityready and resready list every topic except Complaints process. The
    /// dictionary uses the default string comparer, so lookups are case-sensitive and ordinal:
    /// "Policy" would not find "policy". A missing key throws on the indexer, so use TryGetValue
    /// where the key may be absent.
    /// </summary>
    private static IReadOnlyDictionary<string, string[]> InductionAreas => new Dictionary<string, string[]>
    {
        ["policy"] = ["Code of Conduct", "Escalation and handover"],
        ["attendance"] = ["Documentation", "Code of Conduct"],
        ["communityprep"] = ["Escalation and handover"],
        ["homeprep"] = ["Client rights in action", "Escalation and handover"],
        ["rightsactions"] = ["Client rights in action"],
        ["complaintsroute"] = ["Client rights in action", "Complaints process"],
        ["conductfoundation"] = ["Code of Conduct"],
        ["choice"] = ["Client rights in action"],
        ["silcoach"] = ["Client rights in action"],
        ["ciclcare"] = ["Client rights in action", "Escalation and handover"],
        ["respractice"] = ["Client rights in action"],
        ["documentationpractice"] = ["Documentation", "Escalation and handover"],
        ["complaintsupport"] = ["Client rights in action", "Complaints process"],
        ["conductpractice"] = ["Code of Conduct"],
        ["safeguard"] = ["Client rights in action", "Escalation and handover"],
        ["changingcommunity"] = ["Client rights in action", "Escalation and handover"],
        ["changinghome"] = ["Documentation", "Escalation and handover"],
        ["specialist"] = ["Code of Conduct", "Escalation and handover"],
        ["recordandescalate"] = ["Documentation", "Escalation and handover"],
        ["reviewpractice"] = ["Client rights in action", "Documentation"],
        ["communityready"] = ["Client rights in action", "Documentation",
            "Escalation and handover", "Code of Conduct"],
        ["resready"] = ["Client rights in action", "Documentation",
            "Escalation and handover", "Code of Conduct"],
        ["coreapplication"] = ["Client rights in action", "Complaints process",
            "Documentation", "Escalation and handover", "Code of Conduct"],
    };
}
