/*
 * Defines the appraisal and self assessment form bodies, the catalogue of every seeded system
 * form, and helpers used by other form builders. AppraisalBody and SelfAssessBody use the same
 * ReviewScales, and each manager rating in AppraisalBody names, through its self key, the self
 * assessment line with the same key. The appraisal also links to the self assessment form type.
 * All builds each seed's body once, when the static property is initialised. The remaining helpers
 * build choice conditions, hazard sections that put flagged questions first, and induction
 * activity rating fields filtered by service.
 */
using System.Collections.Generic;
using System.Linq;
using Raldalio.Core.Plan;

namespace Raldalio.Core.Forms;

public static partial class SystemForms
{
    /// <summary>
    /// One entry in the All catalogue. Published defaults to true and Hold to null, so a seed only
    /// spells these out when it differs. In All, only the Leave seed sets Hold, and none sets
    /// Published.
    /// </summary>
    public sealed record Seed(string Key, string Name, FormDefinitionBody Body,
        bool Published = true, string? Hold = null);

    /// <summary>
    /// For is a params array, so a question can list its services inline. The second constructor
    /// accepts any list and copies it into a new array with ToArray, so both ways of building one
    /// store an array in For.
    /// </summary>
    private sealed record IndQuestion(string Key, string Section, string Text, params string[] For)
    {
        /// The induction's shape: Who names the services, as For does.
        public IndQuestion(string Key, string Section, string Text, IReadOnlyList<string> Who)
            : this(Key, Section, Text, For: Who.ToArray()) { }

        /// <summary>
        /// Returns the same array instance that For holds, not a copy, so a change made through Who
        /// is also seen through For.
        /// </summary>
        public string[] Who => For;
    }

    private sealed partial record IndActivity(string Key, string Title, string Learning, string Good,
        bool Critical, bool Buddy, params string[] For);

    /// <summary>
    /// Each Part A and Part B rating passes a self key equal to a SelfAssessLine key in
    /// SelfAssessBody: ana1 to sa1 through ana6 to sa6, anr1 to sar7 through anr4 to sar10, and
    /// anc1 to sac7 through anc4 to sac10. Renaming a key on one side needs the same change on the
    /// other. Part A passes role null on all six ratings. Part B has four Residential and four
    /// Community ratings. ana3 and ana5 are the only Part A ratings marked critical, and only anr2
    /// and anc1 are non-critical in Part B. The Score summary's Parts name the section keys "ana"
    /// and "anb", so those two section keys must stay in step with it. The appraisal prefix is
    /// "PDR", and the form carries one link, to the SelfAssess type, with MustFile set.
    /// </summary>
    private static FormDefinitionBody AppraisalBody() => new()
    {
        Settings = ReviewSettings("PDR"),
        Scales = ReviewScales(),
        Steps = ReviewSteps(),
        Outcomes = Signed(),
        Sections =
        [
            ReviewHead("an", true, new FormFieldDef
            {
                Key = "anper", Label = "Review period", Kind = FormFieldKind.ShortText,
                IsSystem = true, Half = true
            }),
            new()
            {
                Key = "ana", Title = "Part A · Shared competencies",
                Fields =
                [
                    Rate("ana1", "Supporting the person's choices, goals and aspirations",
                        "Finds out what matters to the person, supports choice and control, encourages ambition, and helps turn goals and aspirations into practical actions.",
                        evidence: "Support plans, progress toward goals, examples of new opportunities, and feedback from the person and whānau.",
                        scale: "appr", role: null, critical: false, self: "sa1"),
                    Rate("ana2", "Respecting rights, dignity, culture and identity",
                        "Protects privacy, dignity and rights. Provides support that respects the person's identity, values, tikanga, language, culture and communication needs.",
                        evidence: "Feedback, observed practice, privacy and consent decisions, and examples of culturally respectful support.",
                        scale: "appr", role: null, critical: false, self: "sa2"),
                    Rate("ana3", "Keeping people safe and reporting concerns",
                        "Notices changes, risks, hazards, possible abuse or neglect, and incidents. Acts promptly, follows support plans and reports concerns to the right person.",
                        evidence: "Incident and hazard records, examples of reporting concerns, health and safety observations, and current training.",
                        scale: "appr", role: null, critical: true, self: "sa3"),
                    Rate("ana4", "Communication and accurate record keeping",
                        "Communicates clearly and respectfully. Records accurate, useful and timely information about progress, concerns and follow up actions.",
                        evidence: "Progress notes, handovers, reports and communication with the person, whānau, colleagues, Manager and office.",
                        scale: "appr", role: null, critical: false, self: "sa4"),
                    Rate("ana5", "Being professional, reliable and responsible",
                        "Follows policies and role boundaries, protects confidential information, is dependable, manages time well, takes responsibility for actions and uses feedback to improve.",
                        evidence: "Attendance, records, supervision, following policies, completed actions and examples of learning from feedback.",
                        scale: "appr", role: null, critical: true, self: "sa5"),
                    Rate("ana6", "Teamwork, positive attitude and adapting to change",
                        "Is respectful, compassionate and calm. Shares information, contributes positively, adapts to change and asks for help before a situation becomes unsafe.",
                        evidence: "Feedback and observed examples of teamwork, attitude and adapting to change across the review period.",
                        scale: "appr", role: null, critical: false, self: "sa6")
                ]
            },
            new()
            {
                Key = "anb", Title = "Part B · Role competencies",
                Fields =
                [
                    Rate("anr1", "Supporting health and wellbeing",
                        "Supports healthy eating, physical activity, health appointments and health checks. Notices changes in physical or emotional wellbeing and takes the right action promptly.",
                        evidence: "Health plans, appointments, observations, reports of changes or concerns, feedback and examples of healthy routines including a balanced diet and exercise.",
                        scale: "appr", role: Residential, critical: true, self: "sar7"),
                    Rate("anr2", "Supporting community participation and relationships",
                        "Supports the person to take part in meaningful community activities, build natural relationships and have valued roles based on their choices.",
                        evidence: "Community goals, connections, feedback and examples of increased belonging, confidence or independence.",
                        scale: "appr", role: Residential, critical: false, self: "sar8"),
                    Rate("anr3", "Safe medication support",
                        "Keeps medication training and competency current. Follows the medication plan and procedures for checking, giving or prompting medication, recording, storage, PRN medication and reporting concerns or errors.",
                        evidence: "Medication competency and refresher training records, medication records, checks, observed practice, errors or incidents and follow up actions.",
                        scale: "appr", role: Residential, critical: true, self: "sar9"),
                    Rate("anr4", "Supporting daily living and providing consistent support",
                        "Supports personal care, independence and household routines. Uses agreed positive behaviour strategies and completes clear and useful shift handovers.",
                        evidence: "Observed practice, support records, handovers, household checks, feedback and learning from incidents.",
                        scale: "appr", role: Residential, critical: true, self: "sar10"),
                    Rate("anc1", "Supporting community participation and goals",
                        "Supports the person to take part in valued community opportunities, build natural relationships and make practical progress toward their goals without creating dependence.",
                        evidence: "Progress toward goals, community connections, feedback and examples of increased confidence or independence.",
                        scale: "appr", role: Community, critical: false, self: "sac7"),
                    Rate("anc2", "Working alone, planning sessions and responding to changing risks",
                        "Plans each support session, uses time well and stays alert to changes in the person, environment or situation. Follows check in and emergency procedures, takes safe action and reports concerns promptly.",
                        evidence: "Session notes, risk checks, check in records, incident learning and examples of responding safely when circumstances changed.",
                        scale: "appr", role: Community, critical: true, self: "sac8"),
                    Rate("anc3", "Supporting independent travel and community access",
                        "Encourages and teaches the person to travel and access the community as independently as possible. Supports journey planning, public transport use, reading timetables, staying safe and asking for help. Staff do not transport people in personal vehicles.",
                        evidence: "Examples of greater confidence or independence with journey planning, accessing public transport, safety planning and progress toward community participation goals.",
                        scale: "appr", role: Community, critical: true, self: "sac9"),
                    Rate("anc4", "Supporting independent money handling and financial safety",
                        "Encourages and teaches the person to manage their own purchasing wherever possible. Supports budgeting, making payments and checking change. Staff do not manage the person's money. If approved, cash handling is required, staff follow organisational procedures and obtain and retain receipts.",
                        evidence: "Examples of increased financial independence and budgeting support for clients, retaining receipts where appropriate and compliance with organisational procedures.",
                        scale: "appr", role: Community, critical: true, self: "sac10"),
                    new()
                    {
                        Key = "ans", Label = "Summary", Kind = FormFieldKind.Score,
                        Scale = "appr", IsSystem = true,
                        Parts = [new("ana", "Shared average"), new("anb", "Role average")]
                    }
                ]
            },
            new()
            {
                Key = "ansum", Title = "Review summary and development plan",
                Fields =
                [
                    new()
                    {
                        // Both short answers here have Required set to "submit". The development
                        // plan rows below set no Required value, so they may be left with no
                        // goals.
                        Key = "anwell", Label = "What is going well",
                        Kind = FormFieldKind.LongText, Size = FormTextSize.Short, Required = "submit"
                    },
                    new()
                    {
                        Key = "annext", Label = "Greatest difference next",
                        Kind = FormFieldKind.LongText, Size = FormTextSize.Short, Required = "submit"
                    },
                    new()
                    {
                        Key = "anplan", Label = "Development plan", Kind = FormFieldKind.Rows, RowNoun = "goal",
                        Sub =
                        [
                            new() { Key = "goal", Label = "Development goal", Kind = FormFieldKind.ShortText },
                            new() { Key = "act", Label = "Action and support", Kind = FormFieldKind.ShortText },
                            new() { Key = "by", Label = "By when", Kind = FormFieldKind.ShortText },
                            new() { Key = "know", Label = "How we will know", Kind = FormFieldKind.ShortText }
                        ]
                    }
                ]
            },
            StaffPart("an", "Employee comments on the appraisal")
        ],
        Links = [new FormLinkDef { ToType = SelfAssess, MustFile = true }]
    };

    /// <summary>
    /// Unlike the appraisal, these settings are written out in full: cancellation is off, the form
    /// starts by being sent to staff, the client rule is Never and the prefix is "SAS". It calls
    /// ReviewScales as the appraisal does, so the "appr" scale named by every SelfAssessLine exists
    /// in this body too. No Steps are set here. The single outcome, "handedin", reaches Submit with
    /// a Done result.
    /// </summary>
    private static FormDefinitionBody SelfAssessBody() => new()
    {
        Settings = new FormSettingsDef
        {
            Cancellation = false, Start = FormStart.SendStaff,
            Client = FormClientRule.Never, Prefix = "SAS"
        },
        Scales = ReviewScales(),
        Sections =
        [
            new()
            {
                // The `with` expression copies the field returned by CompetencySet and replaces
                // only its Help text; every other property keeps the value CompetencySet gave it.
                // The fourteen lines in the next section use the same keys that the appraisal's
                // self links point at. Lines sa1 to sa6 pass no role. The sar lines pass
                // Residential and the sac lines pass Community, matching the roles of their
                // appraisal counterparts.
                Key = "sad", Title = "Your review",
                Fields =
                [
                    new() { Key = "sarv", Label = "Review details",
                        Kind = FormFieldKind.SystemPart, IsSystem = true,
                        Text = "Your name, your manager, the review period and the meeting date" },
                    CompetencySet() with { Help = "The role your work is rated against" }
                ]
            },
            new()
            {
                Key = "saq", Title = "Rate your work",
                Sub = "Rate your work across the full review period and add a brief example where you can.",
                Fields =
                [
                    SelfAssessLine("sa1", "Supporting choices, goals and aspirations", "I find out what matters to the person, support choice and control, and help turn goals into practical actions."),
                    SelfAssessLine("sa2", "Respecting rights, dignity, culture and identity", "I protect privacy, dignity and rights and respect the person's identity, culture and communication needs."),
                    SelfAssessLine("sa3", "Keeping people safe and reporting concerns", "I notice risks, hazards and possible abuse or neglect. I act promptly and report concerns to the right person."),
                    SelfAssessLine("sa4", "Communication and accurate record keeping", "I communicate respectfully and record accurate, useful and timely information."),
                    SelfAssessLine("sa5", "Being professional, reliable and responsible", "I follow policies and role boundaries, protect confidential information, take responsibility and use feedback."),
                    SelfAssessLine("sa6", "Teamwork, positive attitude and adapting to change", "I contribute positively, share information, adapt to change and ask for help when needed."),
                    SelfAssessLine("sar7", "Supporting health and wellbeing", "I support healthy routines and appointments, notice changes in wellbeing and take the right action.", Residential),
                    SelfAssessLine("sar8", "Supporting community participation and relationships", "I support meaningful community activities, natural relationships and valued roles based on the person's choices.", Residential),
                    SelfAssessLine("sar9", "Safe medication support", "I keep medication training current, follow medication procedures and report concerns or errors promptly.", Residential),
                    SelfAssessLine("sar10", "Supporting daily living and consistent support", "I support daily living and independence, use agreed strategies and provide clear handovers.", Residential),
                    SelfAssessLine("sac7", "Supporting community participation and goals", "I support valued community opportunities, relationships and progress toward goals without creating dependence.", Community),
                    SelfAssessLine("sac8", "Working alone, planning sessions and responding to changing risks", "I plan sessions, stay alert to changing risks, take safe action and report concerns promptly.", Community),
                    SelfAssessLine("sac9", "Supporting independent travel and community access", "I teach independent travel using options such as public transport. I do not use my personal vehicle.", Community),
                    SelfAssessLine("sac10", "Supporting independent purchasing and financial safety", "I teach independent purchasing and do not manage money. For approved cash purchases, I follow procedure and keep receipts.", Community)
                ]
            },
            new()
            {
                Key = "sar", Title = "My overall reflections",
                Fields =
                [
                    new() { Key = "saproud", Label = "What I am most proud of",
                        Kind = FormFieldKind.LongText, Size = FormTextSize.Short },
                    new() { Key = "salearn", Label = "What I would like to improve or learn",
                        Kind = FormFieldKind.LongText, Size = FormTextSize.Short },
                    new() { Key = "saelse", Label = "Anything else I would like my Manager to know",
                        Kind = FormFieldKind.LongText, Size = FormTextSize.Short }
                ]
            }
        ],
        Outcomes = [new() { Key = "handedin", Label = "Handed in", Result = FormResult.Done,
            Reach = FormOutcomeReach.Submit, IsSystem = true }]
    };

    /// The forms that make up a staff member's reviews.
    public static IReadOnlyList<string> StaffReviews { get; } =
        ["review30", "review60", "reviewfinal", "appraisal", "selfassess"];

    /// <summary>
    /// Lists eighteen seeds. Four keys come from named members (Incident, Leave, Expense, Payroll),
    /// and the rest are string literals. The five keys in StaffReviews appear here as literals, so
    /// renaming any of them here needs the same change there. Each body method is called once,
    /// while this property is being initialised, and the resulting objects are kept for the life of
    /// the type.
    /// </summary>
    public static IReadOnlyList<Seed> All { get; } =
    [
        new(Incident, "Client incident", IncidentBody()),
        new("accident", "Employee accident", AccidentBody()),
        new(Leave, "Leave", LeaveBody(), Hold: "On hold until the roster rework"),
        new(Expense, "Expense", ExpenseBody()),
        new(Payroll, "Payroll information", PayrollBody()),
        new("leavepayout", "Leave cash-out", LeavePayoutBody()),
        new("hazard", "Home hazard assessment", HazardBody()),
        new("review30", "30 day review", Review30Body()),
        new("review60", "60 day review", Review60Body()),
        new("reviewfinal", "Final probation review", ReviewFinalBody()),
        new("appraisal", "Performance and development review", AppraisalBody()),
        new("selfassess", "Self assessment", SelfAssessBody()),
        new("complaint", "Complaint", ComplaintBody()),
        // Notify of a change to personal information and to payroll
        // information
        new("changepersonal", "Change of personal information", ChangePersonalBody()),
        new("changepayroll", "Change of payroll information", ChangePayrollBody()),
        new("induction", "Induction", InductionBody()),
        new("payquery", "Pay query", PayQueryBody()),
        new("leaveadvance", "Leave in advance", LeaveAdvanceBody())
    ];

    /// <summary>
    /// Builds a condition on the field keyed "what" that matches a one-item list holding the given
    /// choice. For example, dau("car") gives Is("what", ["car"]).
    /// </summary>
    internal static FormCondition dau(string choice) =>
        Is("what", [choice]);

    /// <summary>
    /// Has the same body as dau, so for the same argument the two build equal conditions on the
    /// "what" field.
    /// </summary>
    internal static FormCondition dav(string choice) =>
        Is("what", [choice]);

    /// <summary>
    /// The section's StoreId is the id passed in. Questions flagged by
    /// HazardAssessmentRules.AskedFirst sort with key 0 and all others with key 1. OrderBy is a
    /// stable sort, so each group keeps its given order. For example, questions 1, 2 and 3 with
    /// only question 3 flagged come out as 3, 1, 2. Each question is then turned into a field by
    /// HazardQuestion, and ToList fixes the result in that order.
    /// </summary>
    internal static FormSectionDef HazardSection(
        int id, string key, string title, string sub,
        params (int id, string stem)[] questions) => new()
    {
        Key = key, Title = title, Sub = sub, StoreId = id,
        Fields = questions.OrderBy(q => HazardAssessmentRules.AskedFirst(q.id) ? 0 : 1)
            .Select(q => HazardQuestion(q.id, q.stem)).ToList()
    };

    /// <summary>
    /// An empty service list gives a null condition, so the caller's When stays unset. Any other
    /// list is matched against the InductionServices field through Is. For example, ["a", "b"]
    /// gives Is(InductionServices, ["a", "b"]), using the same array that was passed in.
    /// </summary>
    internal static FormCondition? Evaluate(string[] services) =>
        services.Length == 0 ? null : Is(InductionServices, services);

    /// One induction activity, shown only for the services it is for.
    private static FormFieldDef Activity(IndActivity a, string step) => new()
    {
        Key = a.Key, Label = a.Title, Kind = FormFieldKind.Rating, Scale = "ind",
        Standard = a.Good, Evidence = a.Learning, Critical = a.Critical,
        Required = step, When = Evaluate(a.For),
        Areas = InductionAreas.TryGetValue(a.Key, out var ar) ? [.. ar] : []
    };

    /// <summary>
    /// Chooses whom an activity points to: a Buddy activity gives "your buddy", and any other
    /// activity gives "your service manager". Activity, above, fills Standard from Good and
    /// Evidence from Learning. It copies any areas found in InductionAreas into a new collection
    /// for each field, and gives an empty one when the activity's key is absent.
    /// </summary>
    private static string Descriptor(IndActivity a) => a.Buddy ? "your buddy" : "your service manager";

    /// A self assessment line: an own-work rating optioned to a service when
    /// one is named.
    internal static FormFieldDef SelfAssessLine(string key, string label, string standard,
        string? role = null) =>
        Rate(key, label, standard, evidence: null!, scale: "appr", role: role);
}
